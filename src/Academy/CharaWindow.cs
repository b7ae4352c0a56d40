/*
 * A speech-bubble window: a face texture, a nameplate texture and a message label in a window
 * sprite, moved in and out by a MoveCurveAnimation plus alpha, scale and position tweens. Awake
 * hides the panel with alpha 0 and fetches the MoveCurveAnimation. OnEnable makes the panel
 * visible again, pushes the stored texture names into the binders and records the pivot position
 * as the tween start. In runs the curve to point 1 and then plays the tweens forward. Out plays
 * the tweens in reverse while the curve runs back to point 0. Tween durations come from
 * SetDuration, so it should be called before In.
 */
using UnityEngine;
using System.Collections;
using Academy.Common;

namespace Academy
{
	/// <summary>
	/// キャラ吹き出しウィンドウ.
	/// </summary>
	public class CharaWindow : MonoBehaviour
	{
		/// <summary>
		/// かおテクスチャ名.
		/// </summary>
		public string chara_tex_name
		{
			get
			{
				return chara_tex_name_;
			}
			set
			{
				chara_tex_name_ = value;
			}
		}
		
		[SerializeField]
		private string								chara_tex_name_				= null;
		
		/// <summary>
		/// 名前テクスチャ名.
		/// </summary>
		public string chara_name_tex_name
		{
			get
			{
				return chara_name_tex_name_;
			}
			set
			{
				chara_name_tex_name_ = value;
			}
		}

		[SerializeField]
		private string								chara_name_tex_name_		= null;
		
		/// <summary>
		/// メッセージ
		/// </summary>
		public string msg { get; private set; }
		
		/// <summary>
		/// パネル.
		/// </summary>
		public UIPanel panel
		{
			get
			{
				return panel_;
			}
		}

		/// <summary>
		/// 使われているパネル.
		/// </summary>
		[SerializeField]
		private UIPanel								panel_						= null;

		/// <summary>
		/// みためウィンドウのデフォルトサイズ.
		/// </summary>
		public UnityEngine.Vector2 default_window_size
		{
			get
			{
				return default_window_size_;
			}
			set
			{
				default_window_size_ = value;
			}
		}

		[SerializeField]
		private UnityEngine.Vector2					default_window_size_		= UnityEngine.Vector2.one * 100f;

		/// <summary>
		/// 顔.
		/// </summary>
		[SerializeField]
		private SetBinderTexture					chara_tex_					= null;
		
		/// <summary>
		/// 顔下敷き.
		/// </summary>
		[SerializeField]
		private SetBinderTexture					chara_tex_nameplate_		= null;

		/// <summary>
		/// 移動Pivot.
		/// </summary>
		[SerializeField]
		private Transform							pivot_						= null;

		/// <summary>
		/// ウィンドウ.
		/// </summary>
		[SerializeField]
		private UISprite							ui_window_					= null;

		/// <summary>
		/// デフォルトウィンドウに格納するメッセージオブジェクト.
		/// </summary>
		[SerializeField]
		private UILabel								ui_msg_						= null;
		
		/// <summary>
		/// アルファの動きを制御するコンポーネント.
		/// </summary>
		public TweenAlpha							window_alpha
		{
			get
			{
				return window_alpha_;
			}
		}
		
		/// <summary>
		/// スケーリングの動きを制御するコンポーネント.
		/// </summary>
		public TweenScale							window_scale
		{
			get
			{
				return window_scale_;
			}
		}
		
		/// <summary>
		/// 座標の動きを制御するコンポーネント.
		/// </summary>
		public TweenPosition						window_position
		{
			get
			{
				return window_position_;
			}
		}
		
		/// <summary>
		/// ウィンドウのアルファ.
		/// </summary>
		[SerializeField]
		private TweenAlpha							window_alpha_				= null;
		
		/// <summary>
		/// キャラの移動用TweenScale.
		/// </summary>
		[SerializeField]
		private TweenScale							window_scale_				= null;
		
		/// <summary>
		/// キャラの移動用TweenPosition.
		/// </summary>
		[SerializeField]
		private TweenPosition						window_position_			= null;

		/// <summary>
		/// 移動時間.
		/// </summary>
		public float								duration					{ get; private set; }

		/// <summary>
		/// 滑らかな動きをしてくれるコンポーネント.
		/// </summary>
		public MoveCurveAnimation					move_animation				{ get; private set; }
		
		/// <summary>
		/// ソート順を設定.
		/// </summary>
		/// <param name="sorting_order">Sorting order.</param>
		public void SetSortOrder(int sorting_order)
		{
			// The panel's sortingOrder decides which panel renders on top; ChatAlert passes 1000.
			panel_.sortingOrder = sorting_order;			
		}

		/// <summary>
		/// メッセージウィンドウの設定.
		/// </summary>
		/// <param name="in_msg">表示するメッセージ.</param>
		public void SetMsg(string in_msg)
		{
			// A null message becomes empty, so the Length check below cannot throw and the label
			// shows nothing.
			msg = in_msg ?? string.Empty;
			ui_msg_.text = msg;
			// The window is reset to default_window_size for every message; it does not grow with
			// the text.
			_SetDimensions();
			
			// 文字列がなかったら非表示にさせる.
			SetWindow( msg.Length > 0 );
		}

		/// <summary>
		/// 開く.
		/// </summary>
		/// <param name="in_finish">In終了時に呼ばれる.</param>
		public void In(System.Action in_finish)
		{
			// The tweens start only when the curve animation to point 1 completes. They use
			// duration, which stays 0 until SetDuration is called.
			move_animation.enabled = true;
			move_animation.StartAnimation(1, () =>
				{
					window_alpha_.duration = duration;
					window_scale_.duration = duration;
					window_position_.duration = duration;
				
					window_alpha_.PlayForward();
					window_scale_.PlayForward();
					window_position_.PlayForward();
					
					window_alpha_.enabled = true;
					window_scale_.enabled = true;
					window_position_.enabled = true;

					// Invoked right after the tweens start, not when they finish. It is called
					// directly, so it must not be null.
					in_finish();
				}
			);
		}
		
		/// <summary>
		/// 閉じる.
		/// </summary>
		/// <param name="in_finish">Out終了時に呼ばれる.</param>
		public void Out(System.Action in_finish)
		{
			move_animation.enabled = true;
			
			// Unlike In, the tweens reverse at once, running alongside the curve back to point 0.
			// in_finish fires when the curve completes.
			window_alpha_.PlayReverse();
			window_scale_.PlayReverse();
			window_position_.PlayReverse();
			
			window_alpha_.enabled = true;
			window_scale_.enabled = true;
			window_position_.enabled = true;

			move_animation.StartAnimation(0, () =>
				{
					in_finish();
				}
			);
		}

		public void SetDuration(float in_duration)
		{
			// Read only inside In's callback, so a change after In has started does not affect
			// that run or the following Out.
			duration = in_duration;
		}
		
		public IEnumerator SetCharaTex(string in_chara_tex_name)
		{
			// The name is stored so that OnEnable can push it back into the binder's file_name.
			// The coroutine waits for LoadTexture, and its callback applies the loaded result.
			chara_tex_name_ = in_chara_tex_name;
			
			chara_tex_.Initialize();

			yield return StartCoroutine(chara_tex_.LoadTexture( chara_tex_name_
				, ( p ) =>
					{
						p.Apply();		
					}
				, GameSystem.instance
			));		
		}

		public IEnumerator SetCharaNameplateTex(string in_tex_name)
		{
			// The nameplate object is activated before loading so it is visible once the texture
			// arrives.
			chara_tex_nameplate_.gameObject.SetActive(true);
			chara_name_tex_name_ = in_tex_name;
			
			chara_tex_nameplate_.Initialize();

			yield return StartCoroutine(chara_tex_nameplate_.LoadTexture( chara_name_tex_name_
				, ( p ) =>
					{
						p.Apply();		
					}
				, GameSystem.instance
			));					
		}

		/// <summary>
		/// ウィンドウの表示/非表示.
		/// </summary>
		public void SetWindow(bool active)
		{
			ui_window_.gameObject.SetActive(active);
		}

		/// <summary>
		/// サイズを設定.
		/// </summary>
		protected void _SetDimensions()
		{
			// The float size is truncated by the int cast; for example, 140.9 becomes 140.
			ui_window_.SetDimensions(
				((int)default_window_size_.x),
				((int)default_window_size_.y)
			);				
		}

		#region MonoBehaviour function...

		/// <summary>
		/// 初期化.
		/// </summary>
		void Awake()
		{
			// The panel stays transparent until OnEnable sets alpha to 1, and OnDisable sets it
			// back to 0.
			panel_.alpha = 0f;
			// In, Out and OnEnable all use this without a null check, so the same GameObject must
			// carry a MoveCurveAnimation.
			move_animation = GetComponent<MoveCurveAnimation>();
		}
		
		/// <summary>
		/// 有効.
		/// </summary>
		void OnEnable()
		{
			move_animation.enabled = true;
			
			// 更新だけしておく.
			chara_tex_.file_name = chara_tex_name_;
			chara_tex_nameplate_.file_name = chara_name_tex_name_;
			panel_.alpha = 1f;
			
			// The start position is taken from the pivot on every enable, so the reverse play in
			// Out returns the window there.
			window_position_.from = pivot_.localPosition;
		}
		
		/// <summary>
		/// 無効.
		/// </summary>
		void OnDisable()
		{
			panel_.alpha = 0f;
		}
		#endregion
	}
}

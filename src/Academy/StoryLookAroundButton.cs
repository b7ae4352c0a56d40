/*
 * A toggle button that cycles through sprite names and calls a registered delegate. It is linked
 * to the auto button and the Android back key. Presses take effect only when the sprite alpha is
 * above 0.5, so SetTouchable(false), which sets alpha to 0.5, also blocks them. After the delegate
 * runs, the button stays disabled until the scene controller has no iTweens running. It is then
 * re-enabled unless the text window is in seal view mode, and the back key is enabled only in the
 * look-around state.
 */
using Academy.UI;
using System.Collections;
using UnityEngine;


// 幕間、一景を見渡すボタン
namespace Academy
{
	namespace Story
	{
		public class StoryLookAroundButton : MonoBehaviour
		{
			[SerializeField]
			private UISprite sprite_;
			[SerializeField]
			private StoryButtonTemplate button_;
			[SerializeField]
			private TextWindow text_window_;
			[SerializeField]
			private StoryAutoButton auto_button_;

			[SerializeField]
			private AndroidBackKey back_key_;

			[SerializeField]
			private string[] state_sprite_name_ = new string[ 2 ];
			private int sprite_state_index_ = 0;

			private ButtonTemplate.DelegateFlag on_button_decision_ = null;

			public bool daily_print_use_ = false;

			public bool is_lookaround_state { get { return sprite_state_index_ == 1; } }



			// ボタンが有効かどうか取得＆設定
			public bool enabled_button
			{
				get
				{
					return button_.collider.enabled;
				}
				set
				{
					button_.flag = value ? ( 1 ) : ( 0 );
					button_.collider.enabled = value;
				}
			}

			// タッチ判定用の限定関数
			public void SetTouchable( bool enabled )
			{
				enabled_button = enabled;
				sprite_.alpha = enabled ? ( 1.0f ) : ( 0.5f );
			}

			// ボタン押下時の呼出し関数を登録するデリゲート
			public void SetDelegate( ButtonTemplate.DelegateFlag function )
			{
				on_button_decision_ = function;
			}

			// ボタンを押して状態を変更する
			public void OnChangeSprite( int f )
			{
				bool from_button = true;

				// Any press through the button sets this to true, and this class never clears it.
				daily_print_use_ |= from_button;

				ChangeSprite( f, from_button );
			}


			// 操作

			private void ChangeSprite( int f, bool from_button )
			{
				if ( sprite_.alpha > 0.5f )
				{
					if ( from_button )
					{
						// This runs before the index advances, so the delegate and the auto-button
						// check see the state from before this press.
						OnChangeButtonDecision();
					}

					// Example with two names: index 1 plus f 1 gives 2 % 2 = 0. With f 0, as in
					// Start, the state stays the same.
					sprite_state_index_ = ( sprite_state_index_ + f ) % state_sprite_name_.Length;
					sprite_.spriteName = state_sprite_name_[ sprite_state_index_ ];
				}
			}

			private void OnChangeButtonDecision()
			{
				// ボタン押下時に呼び出される関数が設定されているか
				if ( on_button_decision_ != null )
				{
					// タッチ判定無効
					enabled_button = false;
					// デリゲート
					on_button_decision_( sprite_state_index_ );

					// ボタンとの相互間連携呼び出し
					StartCoroutine( OnChangeButtonDecisionCoroutine() );
				}

				// オートボタンとの相互間連携
				auto_button_.SetState( 0 );

				// 見渡しボタンの押下終了とともにオートボタンの状態も変化
				if ( sprite_state_index_ == 0 )
				{
					auto_button_.enabled_button = false;
					auto_button_.alpha = 0;
				}
				else
				{
					auto_button_.enabled_button = true;
					auto_button_.alpha = 1;
				}
			}
			private IEnumerator OnChangeButtonDecisionCoroutine()
			{
				// Polls every frame until no iTween is running on the scene controller's object.
				while ( 0 < iTween.Count( GameSystem.scene_controller.gameObject ) )
				{
					yield return null;
				}

				if ( !text_window_.seal_view_mode )
				{
					enabled_button = true;
				}

				// The back key is active only when the button is enabled and the state index is 1.
				back_key_.enabled = enabled_button && is_lookaround_state;
			}

			// Use this for initialization
			void Start()
			{
				sprite_state_index_ = 0;
				// この値以下だったらボタンの動作を無効にする
				button_.return_flag = 1;
				// ボタン処理追加
				button_.SetDelegate( OnChangeSprite );

				// The back key sends OnClick to the button object, which acts like a tap on the
				// button.
				back_key_.SetSendMessageObject( button_.gameObject, "OnClick" );

				// 初期スプライトで処理を行う
				ChangeSprite( 0, false );

				// タッチ判定無効
				SetTouchable( false );

				// The button starts untouchable, so nothing reacts until SetTouchable(true) is
				// called.
				back_key_.enabled = false;
			}
			// 破棄
			void OnDestroy()
			{
				if ( button_ != null )
				{
					button_.DelegateClear();
				}
				if ( back_key_ != null )
				{
					back_key_.SetSendMessageObject( null, "OnClick" );
				}
				state_sprite_name_ = null;
				sprite_ = null;
				button_ = null;
				text_window_ = null;
				auto_button_ = null;
				on_button_decision_ = null;
				back_key_ = null;
			}
		}
	} // Story
} // Academy

/*
 * Loads one effect as a child object and then controls its visibility, animator and render depth.
 * The effect is either cloned from a template Transform or instantiated from a prefab in an asset
 * bundle cached on the manager. The load coroutine idles until Initialize supplies the manager,
 * and is_loading stays true until OnLoadCompletedTexture finishes. After loading, the effect child
 * stays hidden until Play activates it. A StoryEffectOnEndAnimation component added to that child
 * times the animation and reports back through OnEndAnimation.
 */
using Academy.Common;
using Academy.UI;
using System;
using System.Collections;
using UnityEngine;

// エフェクトオブジェクトクラス(小規模:UI系)
namespace Academy
{
	namespace Story
	{
		public class StoryEffectObject : MonoBehaviour
		{
			private StoryEffectManager			manager_;				// 親参照
			private Animator					animator_;				// アニメーター参照
			private GameObject					effect_game_object_;	// ロードされたエフェクト格納用オブジェクト
			private Transform					effect_transform_;		// ロードされたエフェクトトランスフォーム格納用オブジェクト
			private Transform					transform_;				// 自身のTransform

			private EffectDepthSet				effect_depth_;			// 深度設定クラス
			private StoryEffectOnEndAnimation	on_end_callback_;		// 終了コールバック設定用クラス
			private bool						exist_effect_;			// リソースが作成されていれば真


			public bool is_loading	{ get { return !exist_effect_; } }													// ローディング中か
			/// <summary>
			/// False until loading has added the callback component.
			/// </summary>
			public bool playing		{ get { return on_end_callback_ == null ? ( false ) : ( on_end_callback_.playing_ ); } }		// エフェクト再生中か


			// エフェクトの読み込み
			public void LoadEffect( string filename , Transform target )
			{
				// Coroutines cannot start on an inactive object, and CreateEffect deactivates the
				// instance first.
				gameObject.SetActive( true );
				StartCoroutine( LoadTextureCoroutine( filename, target ) );
			}

			// エフェクトの読み込みコルーチン
			private IEnumerator LoadTextureCoroutine( string filename, Transform target )
			{
				exist_effect_ = false;

				while ( manager_ == null )
				{
					yield return null;
				}



				if ( target != null )
				{
					// エフェクトを複製
					Transform effect = Instantiate( target ) as Transform;

					// エフェクトオブジェクトを親として追加
					effect.parent			= transform_;

					// 初期パスを設定
					effect.localPosition	= Vector3.zero;	// 現在位置
					effect.localRotation	= Quaternion.identity;

					// ロード終了時処理
					OnLoadCompletedTexture( effect.gameObject );
				}
				else
				{
					// No template was found, so the prefab comes from an asset bundle.
					yield return StartCoroutine( LoadEffectAssetBundle( filename, target ) );
				}
			}



			// アセットバンドルからエフェクトを読み込む
			private IEnumerator LoadEffectAssetBundle( string filename, Transform target )
			{
				// The archive is chosen by substring, checked in order. For example, "event_a"
				// gives SpecialEvent_Android.cpk, and a name containing both "battle" and "story"
				// gets the battle archive. A name with none of the substrings keeps the template
				// name unchanged.
				string cpk_name = "***_Android.cpk";

				if ( filename.Contains( "battle" ) )
				{
					cpk_name = "BattleEffectsANDROID.cpk";
				}
				else if ( filename.Contains( "story" ) )
				{
					cpk_name = cpk_name.Replace( "***", "Story" );
				}
				else if ( filename.Contains( "event" ) )
				{
					cpk_name = cpk_name.Replace( "***", "SpecialEvent" );
				}



				// Skipped when any effect has already stored this bundle. Otherwise the load
				// repeats until its callback has stored it.
				while ( !manager_.asset_bundle_list_.ContainsKey( filename ) )
				{
					yield return StartCoroutine
					(
						EffectForAssetBundle.LoadAssetBundle
						(
							GameSystem.binder,
							this,
							cpk_name, 
							filename,
							( AssetBundle ab ) => { manager_.asset_bundle_list_[ filename ] = ab; }
						)
					);
				}

				
				// The prefab inside the bundle must be named after the file name plus ".prefab".
				AssetBundleRequest request_asset = manager_.asset_bundle_list_[ filename ].LoadAssetAsync( filename + ".prefab" );

				while ( !request_asset.isDone )
				{
					yield return null;
				}
				
				GameObject effect = Instantiate( request_asset.asset ) as GameObject;
				request_asset = null;
				

				Transform t = effect.transform;

				// エフェクトオブジェクトを親として追加
				t.parent			= transform_;

				// 初期パスを設定
				t.localPosition		= Vector3.zero;	// 現在位置
				t.localRotation		= Quaternion.identity;


				// ロード終了時処理
				OnLoadCompletedTexture( effect );
			}



			// ロード終了時処理
			private void OnLoadCompletedTexture( GameObject obj )
			{
				name					= "Effect : " + obj.name;

				// エフェクトオブジェクトを参照
				effect_game_object_		= obj;
				effect_transform_		= obj.transform;
				
				// body存在チェック
				Transform body			= effect_transform_.FindChild( "body" );
				// An animator is only taken from a direct child named "body". Without one,
				// pausing, LoopEnd and end timing do nothing.
				animator_				= body != null ? body.GetComponent<Animator>() : null;


				// 拡大率を逆算する
				float reciprocal_parent_y_scale = 1.0f / transform_.lossyScale.x;
				effect_transform_.localScale	= Vector3.one * reciprocal_parent_y_scale;



				// 終了コールバック設定
				SetupOnEndAnimation();

				// 深度クラスが存在していなければ、最奥に配置
				if ( effect_transform_.GetComponent<EffectDepthSet>() == null )
				{
					// This uses this object's own EffectDepthSet to place the effect at the back
					// depth.
					SetDepth( 0 );
				}
				
				// 表示しない
				Hide();

				// 自身を表示
				gameObject.SetActive( true );
				// ロード完了
				exist_effect_ = true;
			}






			// エフェクト再生
			public void Play()
			{
				// Deactivating first and then reactivating fires the callback component's
				// OnDisable and OnEnable, which ends the previous timing and starts a new one.
				Hide();
				Pause( false );

				effect_game_object_.SetActive( true );
			}

			public void Pause( bool pause )
			{
				if ( animator_ != null )
				{
					// The end timer only counts down while the animator is enabled, so pausing
					// also freezes the timer.
					animator_.enabled = !pause;
				}
			}



			// エフェクト非表示
			public void Hide()
			{
				// 子階層を非表示
				if ( effect_game_object_ != null )
				{
					effect_game_object_.SetActive( false );
				}

				// 強制終了
				OnEndAnimation();
			}

			// ループ終了
			public void LoopEnd()
			{
				if ( effect_game_object_ != null && animator_ != null )
				{
					// This sets the animator trigger named "LoopEnd".
					animator_.SetTrigger( "LoopEnd" );
				}
			}

			// 深度設定
			public void SetDepth( int queue_index )
			{
				if ( effect_game_object_ != null )
				{
					// Index mapping: 0 is back, 1 is front, 2 is forefront, and any other value is
					// back. This needs an EffectDepthSet on this object, found in Initialize.
					switch ( queue_index )
					{
						// 奥
						case 0 :
							effect_depth_.ReSetQueue( manager_.depth_back );
							break;

						// 前
						case 1 :
							effect_depth_.ReSetQueue( manager_.depth_front );
							break;

						// 最前面
						case 2 :
							effect_depth_.ReSetQueue( manager_.depth_forefront );
							break;

						default :
							effect_depth_.ReSetQueue( manager_.depth_back );
							break;
					}
				}
			}

			
			// エフェクト終了時処理
			private void SetupOnEndAnimation()
			{
				// 設定されているかチェック
				if ( on_end_callback_ == null )
				{
					// 作成
					on_end_callback_				= effect_game_object_.AddComponent<StoryEffectOnEndAnimation>();
					// 参照を設定
					on_end_callback_.parent_		= this;
				}

				on_end_callback_.animator_			= animator_;
				on_end_callback_.effect_game_object_	= effect_game_object_;
			}
			// エフェクト終了時に呼び出されるコールバック
			public void OnEndAnimation()
			{
				// Only logs; the component clears its playing flag after calling this.
				if ( playing )
				{
					Debug.Log( "OnEndAnimation!" );
				}
			}


			public void Initialize( StoryEffectManager manager )
			{
				// Only the first call takes effect; later calls keep the original manager.
				if ( manager_ == null )
				{
					manager_			= manager;
					transform_			= transform;
					effect_depth_		= GetComponent<EffectDepthSet>();
				}
			}


			// エフェクト破棄時処理
			private void OnDestroy()
			{
				if ( effect_game_object_ != null )
				{
					// The loaded child is destroyed together with this wrapper.
					GameObject.Destroy( effect_game_object_ );
				}

				manager_				= null;
				animator_				= null;
				effect_game_object_		= null;
				effect_transform_		= null;
				transform_				= null;
				effect_depth_			= null;
				on_end_callback_		= null;
			}
		}
	} // Story
} // Academy

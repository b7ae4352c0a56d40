/*
 * Bobs an icon up and down while its object is active. Two 0.3-second iTween value tweens chain to
 * each other on completion, one from 0 to 1 and one from 1 to 0. Each step moves the sprite's
 * local y. Enabling the object resets the position and starts the cycle, and disabling it stops
 * all tweens on the object.
 */
using UnityEngine;

// エンター指示アイコンクラス
namespace Academy
{
	namespace Story
	{
		public class StoryEnterIcon : MonoBehaviour
		{
			[SerializeField] UISprite icon_;					// スプライト参照

			public float alpha { get { return icon_.alpha; } set { icon_.alpha = value; } }		// アルファプロパティ
			public bool visible { get { return gameObject.activeSelf; } set { gameObject.SetActive( value ); } }	// 非表示切替プロパティ

			

			// フェードイン完了
			private void OnCompleteFadeIn()
			{
				iTween.ValueTo( gameObject,
							    iTween.Hash(
									    "from"		, 0.0f,
										"to"		, 1.0f,
										"time"		, 0.3f,
										"onupdate"	, "OnUpdate",
										"oncomplete", "OnCompleteFadeOut"
										)
								);
			}

			// フェードアウト完了
			private void OnCompleteFadeOut()
			{
				iTween.ValueTo( gameObject,
								iTween.Hash(
										"from"		, 1.0f,
										"to"		, 0.0f,
										"time"		, 0.3f,
										"onupdate"	, "OnUpdate",
										"oncomplete", "OnCompleteFadeIn"
										)
								);
			}

			// 位置更新
			private void OnUpdate( float value )
			{
				Vector3		tmp_pos = Vector3.zero;

				// X座標は定位置
				tmp_pos.x = icon_.transform.localPosition.x;
				// Y座標は移動値
				tmp_pos.y += 6.0f * ( value - 0.5f );
				icon_.transform.localPosition = tmp_pos;
			}
		

			
			// 有効時に発生
			private void OnEnable()
			{
				OnUpdate( 0.0f );
				OnCompleteFadeIn();
			}

			// 無効時に発生
			private void OnDisable()
			{
				// Without this, the oncomplete chain would keep restarting itself.
				iTween.Stop( gameObject );
			}

			
			// OnDestroy
			private void OnDestroy()
			{
				icon_ = null;

				if ( gameObject != null ) iTween.Stop( gameObject );
			}
		}
	} // Story
} // Academy

/*
 * Times an effect's animation and reports the end to its StoryEffectObject. Enabling the effect
 * object starts a wait for a layer-0 state with a positive length. That length is then counted
 * down over frames in which the animator is enabled. Looping states restart the countdown, and
 * non-looping states end it. Disabling the object also ends play.
 */
using System.Collections;
using UnityEngine;


// エフェクト終了時コールバッククラス
namespace Academy
{
	namespace Story
	{
		public class StoryEffectOnEndAnimation : MonoBehaviour
		{
			public StoryEffectObject parent_;					// 親参照
			public Animator animator_;							// アニメーター
			public GameObject effect_game_object_;				// エフェクトゲームオブジェクト

			public bool playing_;								// 再生中フラグ



			// アクティブになった瞬間に開始
			private void OnEnable()
			{
				// The timer starts only when the effect object itself is active.
				if ( effect_game_object_ != null && effect_game_object_.activeSelf == true )
				{
					StartCoroutine( SetupStateTimerCoroutine() );
				}
			}

			// 無効時に終了処理を行う
			private void OnDisable()
			{
				OnEndAnimation();
			}


			private IEnumerator SetupStateTimerCoroutine()
			{
				// An effect without a body has no animator to time.
				if ( animator_ == null )
				{
					yield break;
				}

				playing_ = true;

				var state_info = animator_.GetCurrentAnimatorStateInfo( 0 );

				// The wait continues until layer 0 reports a state with a positive length.
				while ( state_info.length <= 0.0f )
				{
					yield return null;
					state_info = animator_.GetCurrentAnimatorStateInfo( 0 );
				}

				StartCoroutine( UpdateStateTimer( state_info.length ) );
			}

			// 再生されているアニメーションの時間を計測する
			private IEnumerator UpdateStateTimer( float state_time )
			{
				var prev_state = animator_.GetCurrentAnimatorStateInfo( 0 );

				while ( state_time > 0.0f ) 
				{
					if ( animator_.enabled == true )
					{
						// A paused (disabled) animator does not use up time.
						state_time -= Time.deltaTime;
					}
					
					// When the object is deactivated, OnDisable has already reported the end, so
					// the timer stops without reporting it again.
					if ( effect_game_object_.activeSelf == false )
					{
						// 終了処理しないように強制終了
						yield break;
					}

					yield return null;
				}

				var new_state = animator_.GetCurrentAnimatorStateInfo( 0 );

				// ループ継続判定
				if ( prev_state.loop == true || new_state.loop == true )
				{
					StartCoroutine( UpdateStateTimer( new_state.length ) );
				}
				else
				{
					OnEndAnimation();
				}
			}

			// エフェクト終了時に呼び出しを行う
			private void OnEndAnimation()
			{
				// The parent is notified before playing_ is cleared, so during the callback it
				// still reads playing as true.
				parent_.OnEndAnimation();
				playing_ = false;
			}



			private void OnDestroy()
			{
				parent_					= null;
				animator_				= null;
				effect_game_object_		= null;
			}
		}
	} // Story
} // Academy

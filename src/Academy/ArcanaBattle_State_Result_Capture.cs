/*
 * Handles the capture-lottery step. On enter it wires the panel's roulette-end, capture-end,
 * new-capture and level-up callbacks and turns off the weak effect. Major battles end the capture
 * and fire NextState at once. Other battles fire Skip when the controller reports the capture can
 * be skipped; otherwise they wait for the callbacks. A finished roulette opens the capture result
 * only on a capture. The capture-end callback fires NextState, or Skip for a new capture.
 */
using UnityEngine;

using Academy;
using Academy.ArcanaBattle;
using Academy.UI;
using Academy.GameData;

namespace Academy
{
	namespace ArcanaBattle
	{
		/// <summary>
		/// ステート：魔法戦結果　キャプチャー抽選結果
		/// </summary>
		public class ArcanaBattle_State_Result_Capture : StateMachine.SceneStateMachine<ArcanaBattleController>
		{
			//----
			public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
			{
				base.OnStateEnter(animator, stateInfo, layerIndex);

				controller_.result.push_roulette_end = new BattleObjectBase.PushBackDelegate<bool>(PushRouletteEnd);
				controller_.result.push_capture_end = new BattleObjectBase.PushDelegate(PushCaptureEnd);

				controller_.result.new_capture_update = new BattleObjectBase.PushBackDelegate<float>(NewCaptureEffect);

				// The level-up callback slot is filled with PushSkip here, which fires Skip and
				// turns off the black backdrop.
				controller_.result.push_level_up_end = new BattleObjectBase.PushDelegate(PushSkip);

				//戦闘結果処理開始
				ArcanaBattleContainer ABC = AppGameData.temporary.arcana_battle_container;

				//抽選前にウィークエフェクトを切る
				controller_.enemy_arcana.ActiveWeekEffect(false);

				//キャプチャ結果で名前を表示する仕様を改修
				if (ABC.battle_environment.battle_type != (int)BattleType.Major)
				{
					controller_.enemy_arcana.NameDisplay(false);
				}

				//グリモアのタイミングにキャプチャがあるので対策
				if (ABC.battle_environment.battle_type == (int)BattleType.Major)
				{
					controller_.result.CaptureEnd();
					_animator.SetTrigger("NextState");
				}
				else
				{
					if (controller_.IsSkipResultCapture())
					{
						controller_.result.CaptureEnd();
						_animator.SetTrigger("Skip");
					}
				}
			}

			public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
			{
				base.OnStateExit(animator, stateInfo, layerIndex);

				// Only the roulette-end and capture-end callbacks are cleared on exit;
				// new_capture_update and push_level_up_end stay set.
				controller_.enemy_arcana.Hide(BattleObjectBase.HideStates.Hide);
				//------------------------------------------------------------
				//ここで終了しておかないと非同期で毒殺シェイクとかしちゃう
				controller_.result.push_roulette_end = null;
				controller_.result.push_capture_end = null;
			}

			//演出スキップ
			private void PushSkip()
			{
				_animator.SetTrigger("Skip");
				GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
			}

			/// <summary>
			/// ルーレット終了時の処理
			/// </summary>
			private void PushRouletteEnd(bool capture)
			{
				if (capture)
				{
					controller_.result.CaptureResultOpen();
				}
			}

			private void PushCaptureEnd()
			{
				if (!controller_.result.is_new_capture)
				{
					_animator.SetTrigger("NextState");
				}
				else
				{
					//新規の場合はSkip
					_animator.SetTrigger("Skip");
				}
			}

			//新規のみのイベント
			private void NewCaptureEffect(float time)
			{
				controller_.enemy_arcana.NewCaptureEffect(time);
			}
		}
	}
}

/*
 * Drives the arcana-mix step of the result. On enter it registers two panel callbacks and starts
 * the mix; the mix-end callback and the skip callback both fire the NextState trigger. Both
 * callbacks are cleared on exit, so later presses no longer reach this state.
 */
using UnityEngine;

using Academy;
using Academy.ArcanaBattle;

namespace Academy
{
	namespace ArcanaBattle
	{
		/// <summary>
		/// ステート：魔法戦at.結果合成処理
		/// </summary>
		public class ArcanaBattle_State_Result_ArcanaMix : StateMachine.SceneStateMachine<ArcanaBattleController>
		{
			public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
			{
				base.OnStateEnter(animator, stateInfo, layerIndex);

				controller_.result.push_arcana_mix_end = new BattleObjectBase.PushDelegate(PushMixEnd);
				controller_.result.push_skip = new BattleObjectBase.PushDelegate(PushSkip);
				controller_.result.ArcanaMixStart();
			}

			public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
			{
				base.OnStateExit(animator, stateInfo, layerIndex);
				controller_.result.push_arcana_mix_end = null;
				controller_.result.push_skip = null;
			}

			/// <summary>
			/// スキップ処理
			/// </summary>
			private void PushSkip()
			{
				_animator.SetTrigger("NextState");
			}

			/// <summary>
			/// 合成処理終了が押された
			/// </summary>
			private void PushMixEnd()
			{
				_animator.SetTrigger("NextState");
			}
		}
	}
}

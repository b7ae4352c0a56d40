/*
 * Battle selection state: on entry it sets the animator's ArcanaType integer to 0, so each visit
 * starts from 0 whatever an earlier state left there. Exit only calls the base class.
 */
using UnityEngine;
using Academy.Arcana;

using Academy.ArcanaBattle;

namespace Academy.ArcanaBattle
{
	public class ArcanaBattle_State_BattleSelect : StateMachine.SceneStateMachine<ArcanaBattleController>
	{
		public ArcanaBattle_State_BattleSelect()
		{
		}
		
		/// <summary>
		/// 状態開始
		/// </summary>
		/// <param name="animator">Animator.</param>
		/// <param name="stateInfo">State info.</param>
		/// <param name="layerIndex">Layer index.</param>
		public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			base.OnStateEnter (animator, stateInfo, layerIndex);
			
			animator.SetInteger("ArcanaType", 0);
		}
		
		public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			base.OnStateExit (animator, stateInfo, layerIndex);
		}
	}
}

/*
 * Lose state of the Animator-driven battle flow: entry shows the lose effect, hooks the continue
 * dialog's two buttons and turns the party's week effect off; continue resets BattleStatus to 0
 * and fires NextState, cancel stops audio and fires Escape.
 */
using UnityEngine;
using Academy;
using CRI;
using StateMachine;
namespace Academy.ArcanaBattle
{
	public class ArcanaBattle_State_Lose : SceneStateMachine<ArcanaBattleController>
	{
		public override void OnStateEnter( Animator animator, AnimatorStateInfo stateInfo, int layerIndex )
		{
			base.OnStateEnter( animator, stateInfo, layerIndex );
			controller_.CreateLoseEff();
			controller_.battle_continue.push_continue = Continue;
			controller_.battle_continue.push_cancel = Cansel;
			controller_.player_party.ActiveBattlePartyWeekEffect( false );
		}
		//続ける
		private void Continue()
		{
			controller_.DeleteLoseEff();
			// BattleStatus is set before the trigger, so the new value is already in place when
			// NextState is acted on.
			_animator.SetInteger("BattleStatus",0);
			_animator.SetTrigger("NextState");
		}
		//戻る
		private void Cansel()
		{
			AtomAudioPlayer.StopAll();
			_animator.SetTrigger("Escape");
		}
	}
}

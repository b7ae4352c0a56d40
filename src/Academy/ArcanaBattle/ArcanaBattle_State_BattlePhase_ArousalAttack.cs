/*
 * Drives the arousal-attack phase of a battle as an Animator state. On entry it either plays
 * queued turns from the shared battle_stack through the controller's ArcanaAction coroutine or,
 * when nothing qualifies, fires the NextState trigger at once. Major battles play only the first
 * queued turn and then remove it from the stack. Other battle types first call the simulator's
 * OpeningArousal and then play every queued turn. Both paths set the round to 1, hide the battle
 * info panel and reset TotalTurn before advancing.
 */
using UnityEngine;
using System.Collections;
using StateMachine;
using Academy.GameData;

namespace Academy.ArcanaBattle
{
	public class ArcanaBattle_State_BattlePhase_ArousalAttack : SceneStateMachine<ArcanaBattleController>
	{
		public ArcanaBattle_State_BattlePhase_ArousalAttack() : base() { }

		public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			base.OnStateEnter(animator, stateInfo, layerIndex);

			// Major battles only attack when startArousal is positive as well as the stack being
			// non-empty; other types run the opening arousal unconditionally.
			if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == (int)BattleType.Major)
			{//覚醒
				if (0 < AppGameData.temporary.arcana_battle_container.startArousal && 0 < AppGameData.temporary.arcana_battle_container.battle_stack.Count)
				{
					controller_.StartCoroutine(AroAttack(AppGameData.temporary.arcana_battle_container.battle_stack[0]));
				}
				else
				{
					_animator.SetTrigger("NextState");
				}
			}
			else
			{
				// The stack count is read after this call, not before it.
				controller_.simulater.OpeningArousal();

				if (0 < AppGameData.temporary.arcana_battle_container.battle_stack.Count)
				{
					controller_.StartCoroutine(AroAttack());
				}
				else
				{
					_animator.SetTrigger("NextState");
				}
			}
		}

		public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			base.OnStateExit(animator, stateInfo, layerIndex);
		}

		IEnumerator AroAttack()
		{
			foreach (var turn_data in AppGameData.temporary.arcana_battle_container.battle_stack)
			{
				yield return controller_.StartCoroutine(controller_.ArcanaAction(turn_data.action_stack));
				AppGameData.temporary.arcana_battle_container.battle_environment.battle_round = 1;
				controller_.RoundUpdateReceiveSkills(turn_data);
			}
			controller_.battle_info.Hide(BattleObjectBase.HideStates.MoveHide);
			controller_.battle_info.Hide(BattleObjectBase.HideStates.MoveDisplay);
			controller_.battle_info.Hide(BattleObjectBase.HideStates.MoveHideFast);
			// Once all turns have played, each card's temp_skill_point_ becomes its current skill
			// point, and every entry in arcana_params gets the same treatment below.
			for (int i = 0; i < controller_.player_party.card_list.Count; i++)
			{
				var p = controller_.player_party.card_list[i].parameter;
				p.SetCurrentSkillPoint(p.temp_skill_point_);
			}
			for (int i = 0; i < AppGameData.temporary.arcana_battle_container.arcana_params.Count; i++)
			{
				var p = AppGameData.temporary.arcana_battle_container.arcana_params[i];
				p.SetCurrentSkillPoint(p.temp_skill_point_);
			}
			_animator.SetInteger("TotalTurn", 0);
			_animator.SetTrigger("NextState");
		}

		IEnumerator AroAttack(BattleTurnStack turn_data)
		{
			yield return controller_.StartCoroutine(controller_.ArcanaAction(turn_data.action_stack));
			AppGameData.temporary.arcana_battle_container.battle_environment.battle_round = 1;
			controller_.RoundUpdateReceiveSkills(turn_data);
			// Unlike the multi-turn path, this one also applies RoundUpdateParameter for the
			// played turn.
			controller_.RoundUpdateParameter(turn_data);
			controller_.battle_info.Hide(BattleObjectBase.HideStates.MoveHide);
			controller_.battle_info.Hide(BattleObjectBase.HideStates.MoveDisplay);
			controller_.battle_info.Hide(BattleObjectBase.HideStates.MoveHideFast);

			// Removes the played turn so it is not replayed; the count check keeps RemoveAt from
			// throwing when the stack is already empty.
			if(0 < AppGameData.temporary.arcana_battle_container.battle_stack.Count)AppGameData.temporary.arcana_battle_container.battle_stack.RemoveAt(0);
			_animator.SetInteger("TotalTurn", 0);
			_animator.SetTrigger("NextState");
		}
	}
}

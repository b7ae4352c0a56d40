/*
 * Animator state that prepares a battle turn. It updates week effects and resets the round to 1
 * when TotalTurn is negative. For battle_type 2 it resets the player's skill choice; for other
 * types it starts the simulater and saves resume data. It then refreshes every arcana's display
 * and advances with BattleStatus 1 and Prophecy false. Under battle_type 2, response code 30022
 * delays that same advance by 0.2 s, and an existing result advances at once with BattleStatus 9.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Academy.ArcanaBattle
{
    public class ArcanaBattle_State_BattlePhase_Simulate : StateMachine.SceneStateMachine<ArcanaBattleController>
    {

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);

            controller_.WeekEffectUpdate();

            // A negative TotalTurn resets both the round and its counter to 1 and relabels the
            // round display.
            if (animator.GetInteger("TotalTurn") < 0)
            {
                AppGameData.temporary.arcana_battle_container.battle_environment.battle_round = 1;
                AppGameData.temporary.arcana_battle_container.battle_environment.battle_round_counter_ = 1;
                controller.RoundLabelSet(1);
            }

            if(AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == 2)
            {
                //semillaドラゴン討伐
                if(AppGameData.temporary.arcana_battle_container.ResponseCode == 30022)
                {
                    controller.StartCoroutine(_30022());
                    return;
                }
                else if(AppGameData.temporary.arcana_battle_container.battle_environment.is_get_result)
                {
                    _animator.SetInteger("BattleStatus", 9);
                    _animator.SetBool("Prophecy", false);
                    _animator.SetTrigger("NextState");
                    return;
                }
                // Resets the skill id to 1 and the target and deathblow lists to new empty lists.
                AppGameData.temporary.arcana_battle_container.playerSkillId = 1;
                AppGameData.temporary.arcana_battle_container.playerSkillTargertArcanaIds = new List<int>();
                AppGameData.temporary.arcana_battle_container.useDeathblowArcanaIds = new List<int>();
            }
            else
            {
                controller.simulater.SimulateStart(0);
            }
            
            if(AppGameData.temporary.arcana_battle_container.battle_environment.battle_type != 2)
            {
                ArcanaBattleResume.BattleSave(BattleResumeState.Battle);
            }
            
            for (int i = 0; i < AppGameData.temporary.arcana_battle_container.arcana_objects.Count; i++)
            {
                AppGameData.temporary.arcana_battle_container.arcana_objects[i].RefreshDisplay(true);
            }

            _animator.SetBool("Prophecy", false);
            _animator.SetInteger("BattleStatus", 1);
            _animator.SetTrigger("NextState");
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateExit(animator, stateInfo, layerIndex);

        }

        /// <summary>
        /// Performs the same advance as the end of OnStateEnter, after 0.2 s, on the controller.
        /// </summary>
        IEnumerator _30022()
        {
            yield return new WaitForSeconds(0.2f);
            _animator.SetBool("Prophecy", false);
            _animator.SetInteger("BattleStatus", 1);
            _animator.SetTrigger("NextState");
        }
    }
}

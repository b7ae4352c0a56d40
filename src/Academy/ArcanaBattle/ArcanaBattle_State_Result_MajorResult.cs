/*
 * Shows either the friend-major result panel or the major result panel. The choice depends on
 * whether battle_friendMajorBattle is 1. The chosen panel's push_end is wired to fire NextState,
 * and the panel is shown, filled and animated. For Major battles, the main result screen is also
 * given the major data. On exit, both panels are hidden and their callbacks cleared, each behind a
 * null check, whichever one was shown.
 */
using LitJson;
using System.Collections;
using UnityEngine;
using Academy.GameData;

namespace Academy.ArcanaBattle
{
    //  Animator . Resultステート にアタッチして使用する
    public class ArcanaBattle_State_Result_MajorResult : StateMachine.SceneStateMachine<ArcanaBattleController>
    {
        public ArcanaBattle_State_Result_MajorResult() : base() { }
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);
            if (AppGameData.temporary.battle_friendMajorBattle == 1)
            {
                controller_.friendmajor_result.push_end = PushEnd;
                controller_.friendmajor_result.Hide(BattleObjectBase.HideStates.Display);
                controller_.friendmajor_result.SetData();
                controller_.friendmajor_result.MoveStart();
            }
            else
            {
                controller_.major_result.push_end = PushEnd;
                controller_.major_result.Hide(BattleObjectBase.HideStates.Display);
                controller_.major_result.SetData();
                controller_.major_result.MoveStart();
                if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == (int)BattleType.Major)
                {
                    controller_.result.SetDataOfMajor();
                }
            }
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateExit(animator, stateInfo, layerIndex);
            if (controller_.major_result != null)
            {
                controller_.major_result.Hide(BattleObjectBase.HideStates.Hide);
                controller_.major_result.push_end = null;
            }
            if (controller_.friendmajor_result != null)
            {
                controller_.friendmajor_result.Hide(BattleObjectBase.HideStates.Hide);
                controller_.friendmajor_result.push_end = null;
            }
        }

        /// <summary>
        /// Waits 0.3 s, fills the result screen with the major data, then advances the Animator the
        /// same way PushEnd does.
        /// </summary>
        IEnumerator friendmajor_goNext()
        {
            yield return new WaitForSeconds(0.3f);
            controller_.result.SetDataOfMajor();
            PushEnd();
        }

        void PushEnd()
        {
            _animator.SetTrigger("NextState");
        }
    }
}

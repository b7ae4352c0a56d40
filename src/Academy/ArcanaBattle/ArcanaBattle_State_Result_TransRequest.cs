/*
 * Runs the trans result step of the battle result and then advances the Animator. Entering the
 * state hooks push_trans_end and starts the trans result display. When that display ends,
 * NextState sets EventBattleResult and fires the trigger.
 */
using LitJson;
using UnityEngine;
using Academy.GameData;

namespace Academy.ArcanaBattle
{
    //  Animator . Resultステート にアタッチして使用する
    public class ArcanaBattle_State_Result_TransRequest : StateMachine.SceneStateMachine<ArcanaBattleController>
    {
        public ArcanaBattle_State_Result_TransRequest() : base() { }
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);
            controller_.result.push_trans_end = PushEnd;
            controller_.result.TransResultStart();
        }
        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateExit(animator, stateInfo, layerIndex);
            controller_.result.push_friend = null;
        }
        void PushEnd()
        {
            NextState();
        }

        /// <summary>
        /// Outside an event battle, the result is 1 only when a stored event arcana (id -1 or
        /// higher) differs from the current battle id; pending presents are not checked here.
        /// Inside an event battle, the result is 2 when presents are pending. Otherwise it stays
        /// -1.
        /// </summary>
        void NextState()
        {
            int event_battle_result = -1;
            var ABC = AppGameData.temporary.arcana_battle_container;
            if (ABC.is_event_battle == false)
            {
                var battle_environment = ABC.battle_environment;
                var event_battle = ABC.event_battle;
                if (event_battle.arcana != null && event_battle.arcana.id > -1)
                    if (event_battle.arcana.id != battle_environment.battle_id)
                        event_battle_result = 1;
            }
            else
            {
                if (ABC.event_present_list != null && ABC.event_present_list.Count > 0)
                    event_battle_result = 2;
            }

            _animator.SetInteger("EventBattleResult", event_battle_result);
            _animator.SetTrigger("NextState");
        }
    }
}

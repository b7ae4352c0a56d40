/*
 * Ties an Animator state to BattleStartAPI through APIStateMachine. Entering and exiting only
 * defer to the base class. SetPostData builds a BattleStartPost whose battleId is -1.
 */
using Academy.Arcana;
using Academy.Popup;
using API;
using LitJson;
using UnityEngine;



namespace Academy.State
{
    public class State_BattleStartAPI : StateMachine.APIStateMachine<BattleStartAPI>
    {
        public State_BattleStartAPI() : base() { }
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);
        }
        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateExit(animator, stateInfo, layerIndex);
        }

        BattleStartPost SetPostData()
        {
            BattleStartPost param = new BattleStartPost();
            param.battleId = -1;

            return param;
        }
    }
}

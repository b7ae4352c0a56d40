/*
 * An Animator state entered at the end of a battle that decides whether an event result sequence
 * must play before the state machine moves on. On entry, mode 1 battles and enemies that are not
 * Jackman battles set ReStart and fire NextState at once. Jackman battles instead start a
 * coroutine chain on the controller. That chain hides the battle UI and shows a damage result
 * panel, then either lists event rewards, reports an event error, or advances. Every path ends by
 * setting ReStart true and firing NextState, and OnStateExit clears ReStart again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Academy;
using Academy.GameData;
using Academy.Popup;
using Academy.UI;
using StateMachine;
using UnityEngine;
using GameTextBank;

namespace Academy.ArcanaBattle
{
    public class ArcanaBattle_State_FinalizeCheck : SceneStateMachine<ArcanaBattleController>
    {
        public ArcanaBattle_State_FinalizeCheck()
        {
        }

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);
            // ReStart starts false on every entry; each exit path below sets it true right before
            // NextState.
            _animator.SetBool("ReStart", false);
            ArcanaBattleContainer abc = AppGameData.temporary.arcana_battle_container;
            // Mode 1 skips the Jackman check entirely, so even a Jackman enemy advances
            // immediately here.
            if (abc.battle_environment.battle_mode == 1)
            {
                _animator.SetBool("ReStart", true);
                animator.SetTrigger("NextState");
                return;
            }
            else
            {
                int enemy_id = abc.battle_enemy.id;
                if (GameSystem.arcana_manager.IsJackmanBattle(enemy_id))
                {
                    // The return leaves the Animator waiting in this state until the coroutine
                    // chain, hosted on controller_, fires NextState itself.
                    controller_.StartCoroutine(JackmanEvent_result());
                    return;
                }
            }
            _animator.SetBool("ReStart", true);
            animator.SetTrigger("NextState");
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateExit(animator, stateInfo, layerIndex);

            // Clearing on exit keeps ReStart false whenever this state is not running.
            _animator.SetBool("ReStart", false);
        }

        private IEnumerator JackmanEvent_result()
        {
            // NextLayer and BackLayer bracket the 0.3 s wait while the battle UI is hidden.
            GameSystem.button_controller.NextLayer();
            CRI.AtomAudioPlayer.StopBGM();
            controller_.StopBGM(2000);
            controller_.player_command.Hide(BattleObjectBase.HideStates.MoveHide);
            controller_.player_command.player_command_panel_.enabled = false;
            controller_.meter.Hide(BattleObjectBase.HideStates.MoveHide);
            controller_.meter.UIPaneloff();
            controller_.RoundLabelUpdate(false);
            controller_.enemy_arcana.InterfaceDisplay(false);
            controller_.enemy_arcana.active_buff_status = false;
            controller_.enemy_arcana.ChangeDisplayStatus(false, false, 0f);
            controller_.enemy_arcana.Hide(BattleObjectBase.HideStates.Hide);
            controller_.enemy_info.Hide(BattleObjectBase.HideStates.Hide);
            controller_.player_party.Hide(BattleObjectBase.HideStates.Hide);
            yield return new WaitForSeconds(0.3f);
            GameSystem.button_controller.BackLayer();

            // ABC is captured here and read later by the push_end callback, after the player
            // closes the result panel.
            ArcanaBattleContainer ABC = AppGameData.temporary.arcana_battle_container;
            int damage = AppGameData.temporary.event_damage;
            controller_.jackmanbattle_result.gameObject.SetActive(true);
            controller_.jackmanbattle_result.Hide(BattleObjectBase.HideStates.Display);
            controller_.jackmanbattle_result.SetData(damage);
            // Runs when the result panel finishes. Rewards take priority over the error popup. The
            // error popup gets is_fade true because no fade has happened on that path yet.
            controller_.jackmanbattle_result.push_end = delegate()
            {
                if (ABC.event_present_list != null && ABC.event_present_list.Count > 0)
                {
                    controller_.StartCoroutine(Event_PresentPopup());
                }
                else
                {
                    if (AppGameData.temporary.event_is_error)
                    {
                        controller_.StartCoroutine(Event_ErrorPopup(true));
                    }
                    else
                    {
                        _animator.SetBool("ReStart", true);
                        _animator.SetTrigger("NextState");
                    }
                }
            };
            controller_.jackmanbattle_result.MoveStart();
            yield break;
        }

        private IEnumerator Event_PresentPopup()
        {
            // Fades out and waits 0.5 s, then switches to a black background before the reward
            // popup opens.
            GameSystem.fade_controller.FadeOut(40, 1f, 0.3f, default(Color));
            yield return new WaitForSeconds(0.5f);
            GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
            ArcanaBattleContainer ABC = AppGameData.temporary.arcana_battle_container;
            string reward_text = string.Empty;
            List<API.SpecialBonusReward> presents = ABC.event_present_list;
            // Each reward name is followed by a newline, so three rewards give three lines in
            // reward_text.
            for (int num = 0; num < presents.Count; num++)
            {
                reward_text = reward_text + presents[num].rewardName + "\n";
            }
            string title = GameTextList.GetTable("Battle", "BATTLE_EVENT_REWARDS").text;
            // reward_text fills the first format slot and an empty string fills the second.
            title = string.Format(title, reward_text, string.Empty);
            float box_height;
            // The popup grows 22 units per reward beyond two. For example, 2 rewards give 350, and
            // 5 rewards give 350 + 22 × 3 = 416.
            if (presents.Count <= 2)
            {
                box_height = 350f;
            }
            else
            {
                box_height = 350f + (22 * (presents.Count - 2));
            }
            // The popup callback clears wait. The do-while then polls once per frame, always
            // yielding at least one frame.
            bool wait = true;
            CRI.AtomAudioPlayer.Play("EVENT_REWARD_POPUP", false, false);
            GameSystem.popup_manager.SetPopup(0, new Vector2(600f, box_height), true, false, title, delegate(int flag)
            {
                wait = false;
            }, null, null, true, 1100, null, default(Color), default(Vector3), false);
            do
            {
                yield return 0;
            }
            while (wait);
            GameSystem.button_controller.NextLayer();
            yield return new WaitForSeconds(0.3f);
            GameSystem.button_controller.BackLayer();

            if (AppGameData.temporary.event_is_error)
            {
                // Passes false because the screen is already faded to black from this coroutine's
                // start.
                yield return controller_.StartCoroutine(Event_ErrorPopup(false));
            }
            else
            {
                _animator.SetBool("ReStart", true);
                _animator.SetTrigger("NextState");
            }
            yield break;
        }

        private IEnumerator Event_ErrorPopup(bool is_fade)
        {
            if (is_fade)
            {
                GameSystem.fade_controller.FadeOut(40, 1f, 0.3f, default(Color));
                yield return new WaitForSeconds(0.5f);
            }
            GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
            bool wait = true;
            string popup_text = GameTextList.GetTable("Battle", "BATTLE_EVENTRESULT_ERROR").text;
            int enemy_id = AppGameData.temporary.arcana_battle_container.battle_enemy.id;
            // Canon and Jackman enemies both get the Jackman-specific error text in place of the
            // generic message.
            if (GameSystem.arcana_manager.IsCanonBattle(enemy_id) || GameSystem.arcana_manager.IsJackmanBattle(enemy_id))
            {
                GameTextBank.TextTable jackman_error = GameTextList.GetTable("Battle", "BATTLE_EVENTRESULT_ERROR_JACKMAN");
                popup_text = jackman_error.text;
            }
            GameSystem.popup_manager.SetPopup(0, new Vector2(600f, 400f), true, false, popup_text, delegate(int flag)
            {
                wait = false;
            }, null, null, true, 1100, null, Color.white, default(Vector3), false);
            do
            {
                yield return 0;
            }
            while (wait);
            // The error flag is cleared after the player closes the popup, so a later pass through
            // this state does not show it again.
            AppGameData.temporary.event_is_error = false;
            _animator.SetTrigger("NextState");
            _animator.SetBool("ReStart", true);
            yield break;
        }
    }
}

/*
 * Runs the friend request step of the battle result and then chooses the Animator's next branch.
 * Entering the state hooks the result screen's friend and skip callbacks. A friend choice waits 1
 * s or 0.3 s with the button layer raised, then runs the same path as skip. NextState sets
 * EventBattleResult to 2 when event presents are pending, to 1 when a different event arcana is
 * waiting, and otherwise leaves it at -1. When a quest still has stages left, the next enemy is
 * loaded instead. On success those loaders fire the trigger themselves, and next_state_fired stops
 * NextState from firing it again.
 */
using LitJson;
using System.Collections;
using UnityEngine;
using Academy.GameData;

namespace Academy.ArcanaBattle
{
    //  Animator . Resultステート にアタッチして使用する
    public class ArcanaBattle_State_Result_FriendRequest : StateMachine.SceneStateMachine<ArcanaBattleController>
    {
        /// <summary>
        /// Starts true and is only ever set false, by the close callback of the error popup, which
        /// ends the wait loop in quest_getNextArcana.
        /// </summary>
        bool is_error_popup_wait_ = true;
        public ArcanaBattle_State_Result_FriendRequest() : base() { }
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);
            controller_.result.push_friend = PushFriendEnd;
            controller_.result.push_skip = PushSkip;
            controller_.result.FriendRequestStart();
        }
        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateExit(animator, stateInfo, layerIndex);
            if (controller_.result != null)
                controller_.result.push_friend = null;
        }

        void PushSkip()
        {
            controller_.StartCoroutine(NextState());
        }

        IEnumerator NextState()
        {
            int event_battle_result = -1;
            bool next_state_fired = false;
            var ABC = AppGameData.temporary.arcana_battle_container;
            // For Major battles, only pending event presents count, giving 2 or -1. Every other
            // type goes through the quest and event checks below.
            switch (ABC.battle_environment.battle_type)
            {
                case (int)BattleType.Major:
                    if (ABC.event_present_list != null && ABC.event_present_list.Count > 0)
                        event_battle_result = 2;
                    break;
                default:
                    if (ABC.battle_environment.battle_mode == (int)BattleMode.Quest)
                    {

                        Academy.GameData.BattleQuestInfo info = ABC.battle_environment.quest_info;
                        // A quest is over once cnt_now reaches cnt_max. For example, with cnt_max
                        // 3, cnt_now 3 ends the quest, while cnt_now 2 loads stage 3.
                        if (info.cnt_max <= info.cnt_now)
                        {
                            ABC.battle_environment.is_questEnd = true;
                            if (ABC.event_present_list != null && ABC.event_present_list.Count > 0)
                                event_battle_result = 2;
                            else if (ABC.is_event_battle == false)
                            {
                                var battle_environment = ABC.battle_environment;
                                var event_battle = ABC.event_battle;
                                // An event arcana whose id equals the battle just fought does not
                                // give 1, so the same arcana is not offered again.
                                if (event_battle.arcana != null && event_battle.arcana.id > -1)
                                    if (event_battle.arcana.id != battle_environment.battle_id)
                                        event_battle_result = 1;
                            }
                        }
                        else
                        {
                            switch (ABC.battle_environment.battle_type)
                            {
                                case (int)BattleType.Story:
                                    // The story load and a quest load that succeeds trigger
                                    // NextState themselves, so the code after the switch does
                                    // not fire the trigger again.
                                    yield return controller_.StartCoroutine(story_getNextArcana());
                                    next_state_fired = true;
                                    break;

                                default:
                                    yield return controller_.StartCoroutine(quest_getNextArcana());
                                    // On 30014 and other failures the quest load fires nothing,
                                    // so the code after the switch still moves on.
                                    next_state_fired = GameSystem.arcana_manager.error_code == 0
                                        || GameSystem.arcana_manager.error_code == 20112;
                                    break;
                            }


                        }
                    }
                    else
                    {
                        // Outside quests and event battles, the waiting event arcana takes
                        // priority over presents. In the quest-end branch above, presents are
                        // checked first.
                        if (ABC.is_event_battle == false)
                        {
                            var battle_environment = ABC.battle_environment;
                            var event_battle = ABC.event_battle;
                            if (event_battle.arcana != null && event_battle.arcana.id > -1
                                && event_battle.arcana.id != battle_environment.battle_id)
                                event_battle_result = 1;
                            else if (ABC.event_present_list != null && ABC.event_present_list.Count > 0)
                                event_battle_result = 2;
                        }
                        else
                        {
                            if (ABC.event_present_list != null && ABC.event_present_list.Count > 0)
                                event_battle_result = 2;
                        }
                    }
                    break;
            }

            // The ArcanaType override is applied even when a loader has already fired NextState.
            if (ABC.is_event_battle || (ABC.battle_environment.battle_type == (int)BattleType.FriendMajor
                && AppGameData.temporary.arcana_battle_container.battle_environment.return_gold == 0))
            {
                _animator.SetInteger("ArcanaType", (int)BattleType.Special);
                
            }


            // Reached when the loaders did not fire the trigger themselves. That covers a quest
            // load that ended with an error code other than 0 or 20112, and every branch that
            // loaded nothing.
            if (!next_state_fired)
            {
                _animator.SetInteger("EventBattleResult", event_battle_result);
                _animator.SetTrigger("NextState");
            }
        }

        /// <summary>
        /// A true argument waits 1 s and false waits 0.3 s before moving on through PushSkip.
        /// </summary>
        void PushFriendEnd(bool isFriend)
        {
            float time = 0.3f;
            if (isFriend)
                time = 1f;
            else
                time = 0.3f;
            controller_.StartCoroutine(Wait(time));
        }
        IEnumerator Wait(float wait_time)
        {
            // Raising the button layer for the duration of the wait blocks the result screen's
            // buttons until BackLayer runs.
            GameSystem.button_controller.NextLayer();
            yield return new WaitForSeconds(wait_time);
            GameSystem.button_controller.BackLayer();
            PushSkip();
        }

        /// <summary>
        /// Loads the enemy for stage cnt_now + 1, passing the tarot flag as 1 only for Tarot
        /// battles. The outcome depends on error_code. At 0 it fires NextState with
        /// EventState.None. At 20112 it saves the resume state, shows a popup, waits for it to
        /// close, and then fires the same trigger. Any other code only logs, and the caller fires
        /// the trigger.
        /// </summary>
        IEnumerator quest_getNextArcana()
        {
            var info = AppGameData.temporary.arcana_battle_container.battle_environment.quest_info;
            int stage_id = info.stage_id;
            int stage_cnt = info.cnt_now + 1;
            int tarot = (AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == (int)BattleType.Tarot) ? 1 : 0;
            GameSystem.scene_manager.ActiveLoadingIcon(true);
            yield return controller_.StartCoroutine(GameSystem.arcana_manager.LoadEnemyData(true, -1, -1, -1, true, true, stage_id, stage_cnt, is_tarot: tarot));

            GameSystem.scene_manager.ActiveLoadingIcon(false);
            if (GameSystem.arcana_manager.error_code == 30014)
            {
                Debug.LogError("==> not_PP");
            }
            else if (GameSystem.arcana_manager.error_code == 20112)
            {
                GameSystem.button_controller.NextLayer();
                var b_temp = AppGameData.temporary.arcana_battle_container;
                // The resume state is written to the container and to the resume save before the
                // popup, so both hold EndAPIResult while the popup is open.
                b_temp.resume_state = (int)BattleResumeState.EndAPIResult;
                ArcanaBattleResume.BattleSave(BattleResumeState.EndAPIResult);
                GameSystem.popup_manager.SetPopup(0, new Vector2(600, 350), true, false, API.ErrorCodeList.ErrorCodeMessage(GameSystem.arcana_manager.error_code), null, null, null, true, 100, delegate (int in_not_use)
                {
                    GameSystem.button_controller.BackLayer();
                    is_error_popup_wait_ = false;
                });
                // The loop checks once per frame until the popup's callback clears the flag.
                while (is_error_popup_wait_)
                    yield return null;

                _animator.SetInteger("EventBattleResult", (int)ArcanaDefine.EventState.None);
                _animator.SetTrigger("NextState");
            }
            else if (GameSystem.arcana_manager.error_code == 0)
            {
                _animator.SetInteger("EventBattleResult", (int)ArcanaDefine.EventState.None);
                _animator.SetTrigger("NextState");
            }
            else if (GameSystem.arcana_manager.error_code != 0)
            {
                Debug.LogError("==> error_code=" + GameSystem.arcana_manager.error_code);
            }
        }

        /// <summary>
        /// Loads the story enemy from resavedBattleList at index (cnt_now - 1) + 1, which equals
        /// cnt_now. For example, with cnt_now 2 it picks element 2, the entry after the one at
        /// cnt_now - 1. The environment fields are captured before the load and written back after
        /// it. cnt_now is incremented, and the mode is set to Quest.
        /// </summary>
        IEnumerator story_getNextArcana()
        {
            var ABC_temp = AppGameData.temporary.arcana_battle_container;
            var info = ABC_temp.battle_environment.quest_info;

            int storyId = ABC_temp.battle_environment.storyId;
            bool enabledDarkShader = ABC_temp.battle_environment.enabledDarkShader;
            bool enabledWinOnly = ABC_temp.battle_environment.enabledWinOnly;
            bool enabledCapture = ABC_temp.battle_environment.enabledCapture;
            var resavedBattleList = ABC_temp.battle_environment.resavedBattleList;
            var quest_members = ABC_temp.battle_environment.quest_members;
            var storyBattleCounter = ABC_temp.battle_environment.storyBattleCounter;

            var enemy = GameSystem.arcana_manager.LoadStoryEnemyData(ABC_temp.battle_environment.storyId, ABC_temp.battle_environment.resavedBattleList[(info.cnt_now - 1) + 1],
                storyBattleCounter);
            yield return controller_.StartCoroutine(enemy);

            var error_code = GameSystem.arcana_manager.error_code;
            if (error_code != 0)
            {
                // On error, no trigger fires here, and NextState has already marked the trigger as
                // fired. Progress therefore waits on the popup's retry, which reruns this whole
                // coroutine.
                API.ErrorCodeList.ErrorCodePopup(error_code, 501, null, RetryLoadStoryEnemyData, 100);
                yield break;
            }

            // The container is read again after the load, and the values captured before the load
            // are written back into it.
            ABC_temp = AppGameData.temporary.arcana_battle_container;
            ABC_temp.battle_environment.storyId = storyId;
            ABC_temp.battle_environment.enabledDarkShader = enabledDarkShader;
            ABC_temp.battle_environment.enabledWinOnly = enabledWinOnly;
            ABC_temp.battle_environment.enabledCapture = enabledCapture;
            ABC_temp.battle_environment.resavedBattleList = resavedBattleList;
            ABC_temp.battle_environment.storyBattleCounter = storyBattleCounter;
            ABC_temp.battle_environment.battle_mode = (int)BattleMode.Quest;
            ABC_temp.battle_environment.quest_info = info;
            ABC_temp.battle_environment.quest_info.cnt_now++;
            ABC_temp.battle_environment.quest_members = quest_members;

            ArcanaBattleResume.BattleSave(BattleResumeState.Start);
            _animator.SetInteger("EventBattleResult", (int)ArcanaDefine.EventState.None);
            _animator.SetTrigger("NextState");
            yield return 0;
        }
        /// <summary>
        /// The int argument from the popup is ignored, and the whole story load is simply run
        /// again.
        /// </summary>
        void RetryLoadStoryEnemyData(int f)
        {
            controller_.StartCoroutine(story_getNextArcana());
        }

    }
}

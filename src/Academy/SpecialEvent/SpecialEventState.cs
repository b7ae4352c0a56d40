/*
 * Drives a special-event scene as a state machine: the nested StateModule classes each run one
 * step, and the owner keeps the data they share, such as API responses, vote and reward queues,
 * donation counts and the talk_data_ settings. Control starts in InitState and passes through a
 * user-info request and a CSLog request to SetupState, where OneOffSetup sends each event kind
 * once to its own setup state. Every setup path ends in AfterSetupState and then MainState, and
 * ResetState fades out and loops back to SetupState. Request states share one pattern: switch the
 * loading icon on, start Request, then choose the next state in RequestSuccess or RequestFailure,
 * often by raising a flag that OnProc polls until the event popup closes. A conversation is set up
 * by writing owner.talk_data_ and entering ProcessTalkState<NEXT>, which plays the talk, writes
 * select_result_ back and hands over to NEXT.
 */
using System;
using System.Text;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using FSM;
using API;
using Academy.UI;
using Academy.Common;
using Academy.Arcana;
using ArcanaData = Academy.Arcana.ArcanaData;
using Academy.ArcanaBattle;
using Academy.GameData;
using Academy.Equipment;
using Academy.CharacterAvatar;

namespace Academy.SpecialEvent
{
    /// <summary>
    /// 特別イベントシーンのステートマシン
    /// </summary>
    public class SpecialEventState : StateMachine<SpecialEventState>
    {

        /// <summary>
        /// シーンコントローラー
        /// </summary>
        [SerializeField] private SpecialEventController scene_controller_;

        /// <summary>
        /// Depth of the main button panel captured in onStart before any state changes it;
        /// ResetState writes it back, which undoes the fixed depth 201 that several reward and
        /// new-year states set without restoring it.
        /// </summary>
        private int default_main_button_depth_ = 0;
        /// <summary>
        /// Whether the event's main button counts as active. Cosplay setup sets it from
        /// specialSummon == 1, new-year setup from forBuyFlag == 1 and vote setup from isEventOpen.
        /// ProcessCosplaySpRewardState and StartVoteSelectionState read it, and
        /// GetPresentEffectState clears it after a reward is shown.
        /// </summary>
        public bool is_active_main_button_ = false;
        /// <summary>
        /// Animator on the "body" child of the button effect; PlayButtonEffect looks it up again on
        /// every call and reads the current clip length from it.
        /// </summary>
        private Animator button_anim_ = null;
        /// <summary>
        /// Rewards waiting to be shown by GetPresentEffectState, which lists their rewardName
        /// values in a popup and then sets this back to null; the bonus, cosplay SP reward and
        /// new-year donation requests fill it.
        /// </summary>
        public List<SpecialBonusReward> present_list_ = null;
        /// <summary>
        /// Last special-bonus response, set to null before each bonus or total-vote reward request
        /// so a failed request cannot leave an older result in place.
        /// </summary>
        private EventSpecialBonus event_special_bonus_data_;
        /// <summary>
        /// Running total of the user's own votes, first taken from the setup data and then raised
        /// by VoteAPIState by the sum of the votes it has just sent.
        /// </summary>
        public int vote_total_num_ = 0;
        /// <summary>
        /// Arcana choices for the vote screen, rebuilt by VoteInfoAPIState on every visit and
        /// sorted by suit before VoteSelectionMainState passes them to OpenVoteSelection.
        /// </summary>
        public List<ArcanaData> vote_list_ = null;
        /// <summary>
        /// Result of the last vote request; ResultVotedState puts an empty object here if it is
        /// still null, so the states after it can read its fields.
        /// </summary>
        private EventVoteResultData vote_result_data_ = null;
        /// <summary>
        /// Queue of vote-total rewards not yet claimed. TotalVoteRewardCheckState sorts it by
        /// achievedVoteNumber and removes the first entry on each pass, and AfterSetupState enters
        /// the reward flow when it is not empty.
        /// </summary>
        public List<EventVoteRewards> rewards_vote_total_list_ = null;
        /// <summary>
        /// Reward entry taken from the head of rewards_vote_total_list_ for the current pass; its
        /// arcanaList feeds the selection book and the check of the chosen card.
        /// </summary>
        public EventVoteRewards current_total_reward_data_ = null;
        /// <summary>
        /// Id of the reward row picked in DecisionTotalVoteRewardSelectionState and sent as
        /// rewardId; it goes back to 0 after a successful claim and when the vote selection is
        /// left.
        /// </summary>
        private int decided_total_reward_id_ = 0;
        /// <summary>
        /// Amount used by both donation flows: new-year setup takes it from useGold, the
        /// fund-raising request sends it as fundAmount, and the confirm talks show it as a text
        /// parameter.
        /// </summary>
        public int donation_amount_ = 0;
        /// <summary>
        /// Total solicitation count from EventGetTaskClearCountAPI; PrintMainState compares it
        /// against the print object's achievement_count to decide whether to fetch the counts
        /// again.
        /// </summary>
        public uint solicitation_total_count_ = 0;
        /// <summary>
        /// Today's fund-raising number as returned by EventGetTaskClearCountAPI.
        /// </summary>
        public uint today_fund_raiging_num_ = 0;
        /// <summary>
        /// True once the user has donated today, either from todayFundRaigingFlag == 1 or after a
        /// successful fund-raising request; it picks the first-time or second-time donation talk.
        /// </summary>
        private bool today_fund_raiging_flag_ = false;
        /// <summary>
        /// Fund-raising response whose presentList and totalGold drive the reward states; it is
        /// cleared before each request and again when donation selection is left.
        /// </summary>
        public EventFundRaisingAPI.ResponseParam donation_rewards_ = null;
        /// <summary>
        /// Cached BRITENIA info response; after the first load, resets reuse it, and
        /// SubscribeMainState reads its status when the web view closes.
        /// </summary>
        public EventBRITENIAInfoAPI.ResponseParam britenia_info_ = null;
        /// <summary>
        /// Set by OneOffSetup the first time it runs so that later passes through SetupState, after
        /// a ResetState, skip the per-event setup request and go straight to AfterSetupState.
        /// SubscribeMainState clears it to force a reload.
        /// </summary>
        private bool one_off_setup_ = false;
        /// <summary>
        /// Makes the back-button slide-in animation run only on the first AfterSetupState pass;
        /// later resets leave the button where it is.
        /// </summary>
        private bool slide_in_backbutton_ = false;
        /// <summary>CS送信通知タイプ</summary>
        private int csLogType = (int)CSLogAPI.NotifyCSLogType.No;

        /// <summary>
        /// Row chosen in the BRITENIA battle list; it is turned into the two-digit suffix of the
        /// text keys that hold ticket cost, enemy type and enemy name. It stays -1 until set.
        /// </summary>
        public int britenia_battle_select_index_ = -1;
        /// <summary>
        /// Ticket cost for the selected BRITENIA row, parsed from event text; it is compared
        /// against the user's tickets, shown in the talk and sent as ticketCnt.
        /// </summary>
        private int britenia_battle_consume_ticket_ = 0;
        /// <summary>
        /// Enemy type for the selected BRITENIA row, parsed from event text and sent as enemyType
        /// with the battle request.
        /// </summary>
        private int britenia_battle_enemy_type_ = 0;

        /// <summary>
        /// Chooses which avatar list keeps the new look in UpdateTitleAPIState: 0 restores the
        /// worn-avatar entry, 1 restores the display entry, and any other value leaves both
        /// changed.
        /// </summary>
        public int select_update_avater_type_ = -1;

        /// <summary>
        /// Ranking response from setup, reused by OpenSortieRankingUserState so that opening the
        /// user's own ranking sends no request.
        /// </summary>
        private SortieRankingResponse user_ranking_data_ = null;
        /// <summary>
        /// While set, ShowPopup uses the examine-battle wording for the out-of-period codes and for
        /// code 70005. CannonBattleAPIState sets it in Init and clears it in Final, and a 70005
        /// popup clears it as well.
        /// </summary>
        private bool vs_cannon_error_ = false;

        /// <summary>
        /// Totaling ranking response from setup, reused each time OpenTotalingRankingState opens
        /// the ranking.
        /// </summary>
        private EventJackmanRankingUserAPI.Response user_totaling_data_ = null;
        /// <summary>
        /// Same role as vs_cannon_error_ for the Jackman battle; JackmanBattleAPIState sets it in
        /// Init and clears it in Final.
        /// </summary>
        private bool vs_jackman_error_ = false;

        /// <summary>
        /// Set after the first BRITENIA load so that SetupBRITENIAState and AfterSetupBRITENIAState
        /// reuse britenia_info_ instead of requesting and building the buttons again.
        /// </summary>
        private bool is_finished_init_ = false;

        /// <summary>
        /// 初期化
        /// </summary>
        protected override void onAwake()
        {
            // Registers this component as the owner that every nested state reaches through
            // state_machine.owner; it has to be done before onStart sets the first state.
            SetOwner(this);
        }

        /// <summary>
        /// 開始
        /// </summary>
        protected override void onStart()
        {
            // Default for the shared talk settings; ProcessTalkState sets this back to true after
            // every conversation, so only a state that wants the balloon kept open has to clear
            // it.
            talk_data_.auto_close_balloon_ = true;
            // Read here, before InitState runs, so the saved value is the panel's depth from the
            // scene and not one raised by a reward effect.
            default_main_button_depth_ = scene_controller_.main_button_panel.depth;

            // InitStateから開始
            SetState<InitState>();
        }

        /// <summary>
        /// Passes each frame to the current state's OnProc; every flag-polling state that waits for
        /// a popup to close depends on this call.
        /// </summary>
        protected override void onUpdate()
        {
            mainState.OnProc();
        }

        protected override void onRelease()
        {
            // Drops the black backdrop when the machine is released, since many states switch it
            // on with BackOn and leave it for a later state to remove.
            GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
        }

        /// <summary>メインステートが各EventのMainIdleである</summary>
        public bool isMainState
        {
            get
            {
                // Compares the exact runtime type, so only MainState itself counts; idle states
                // such as SortieRankingMainState or the generic wrappers return false.
                return mainState != null && mainState.GetType() == typeof(MainState);
            }
        }

        /// <summary>
        /// ボタンのエフェクト再生
        /// </summary>
        /// <returns></returns>
        private IEnumerator PlayButtonEffect()
        {
            // Plays the shared button shine: enables the effect object, waits one frame so the
            // Animator has entered its clip, plays the sound, then counts down the clip length
            // with Time.deltaTime before hiding the object again.
            GameObject button_effect = scene_controller_.button_effect;
            // FindChild throws nothing here when "body" is absent; GetComponent on the null result
            // would then fail, so the effect prefab has to keep that child name.
            button_anim_ = button_effect.transform.FindChild("body").GetComponent<Animator>();
            button_effect.SetActive(true);
            // The one-frame wait makes GetCurrentAnimatorStateInfo below report the clip that has
            // just started rather than the object's inactive state.
            yield return 0;

            CRI.AtomAudioPlayer.Play("EVENT_BUTTON_SHINE", false, false);
            // Length in seconds of the current state on layer 0. For a 1.5 s clip at 60 fps the
            // loop below yields about 90 frames before the effect is hidden.
            float effect_time = button_anim_.GetCurrentAnimatorStateInfo(0).length;
            while (effect_time > 0f)
            {
                effect_time -= Time.deltaTime;
                yield return 0;
            }

            button_effect.SetActive(false);
        }

        /// <summary>
        /// Text lookup by tag through the scene controller; popups and talks across this class
        /// build their messages with it.
        /// </summary>
        private string GetEventTextBack(string tag)
        {
            return scene_controller_.GetEventTextBack(tag);
        }

        /// <summary>
        /// ポップアップ表示後、指定のステートへ遷移
        /// </summary>
        private void ShowPopup<NEXT_STATE>(int error_code, bool is_battle = false) where NEXT_STATE : StateModule, new()
        {
            // Shows the popup for error_code and moves to NEXT_STATE only when the popup's close
            // callback fires, so the current state stays active while the popup is up.
            ShowPopup(error_code, is_battle, f =>
            {
                SetState<NEXT_STATE>();
            });
        }

        /// <summary>
        /// エラーコードに応じたポップアップ表示
        /// </summary>
        private void ShowPopup(int error_code, bool is_battle = false, ButtonTemplate.DelegateFlag close = null)
        {
            // Stays empty for codes without a mapped text (and for 70009), which sends the call to
            // SetApiErrorPopup below instead of SetPopup.
            string text = string.Empty;
            // Maps server codes to event text keys. For the shared codes the cannon and Jackman
            // flags are checked before is_battle, so a pending battle flag decides the wording
            // even for non-battle requests.
            switch (error_code)
            {
                // Out-of-period group: the examine text when vs_cannon_error_ is set, else the
                // Jackman text, else the metal-battle text when is_battle is true, else the
                // generic out-of-period text.
                case 70000:
                case 20153:
                case 20125:
                    if (vs_cannon_error_)
                    {
                        text = GetEventTextBack("EVENT_EXAMINE_BATTLE_OUTSIDE_PERIOD_OF_TIME");
                    }
                    else if (vs_jackman_error_)
                    {
                        text = GetEventTextBack("EVENT_JACKMAN_BATTLE_OUTSIDE_PERIOD_OF_TIME");
                    }
                    else if (is_battle)
                    {
                        text = GetEventTextBack("EVENT_OUTSIDE_METALBATTLE_TIME");
                    }
                    else
                    {
                        text = GetEventTextBack("EVENT_OUTSIDE_PERIOD_OF_TIME");
                    }
                    break;

                // Both codes share the data-exception text.
                case 70001:
                case 25001:
                    text = GetEventTextBack("EVENT_DATA_EXCEPTION");
                    break;

                case 70003:
                    text = GetEventTextBack("EVENT_ALREADY_AGAIN_SPECIAL_PRINT");
                    break;

                case 70004:
                    text = GetEventTextBack("EVENT_NOT_YET_GET_SP_PRINT");
                    break;

                // Ticket shortage: the wording follows the battle flag, and both flags are then
                // cleared so a later popup falls back to the default wording.
                case 70005:
                    if (vs_cannon_error_)
                    {
                        text = GetEventTextBack("EVENT_EXAMINE_BATTLE_READY_SHORTAGE_TICKET");
                    }
                    else if (vs_jackman_error_)
                    {
                        text = GetEventTextBack("EVENT_TOTALING_BATTLE_READY_SHORTAGE_TICKET");
                    }
                    else
                    {
                        text = GetEventTextBack("EVENT_SHORTAGE_METALTICKET");
                    }
                    // Cleared here as well as in the battle states' Final, because a shortage
                    // found before any request (ProcessCannonEventBattleState,
                    // ProcessJackmanEventBattleState) sets the flag without entering a battle
                    // state.
                    vs_jackman_error_ = false;
                    vs_cannon_error_ = false;
                    break;

                case 70006:
                    text = GetEventTextBack("EVENT_ALREADY_SP_REWARD_INFO");
                    break;

                case 70007:
                    text = GetEventTextBack("EVENT_SHORTAGE_AMETHYST");
                    break;

                case 20156:
                    text = GetEventTextBack("EVENT_ALREADY_NEW_YEAR_DONATION");
                    break;

                case 25004:
                    text = GetEventTextBack("EVENT_SHORTAGE_COSPLAY_TICKET");
                    break;

                case 25005:
                    text = GetEventTextBack("EVENT_SHORTAGE_GOLD");
                    break;

                case 20120:
                    text = GetEventTextBack("EVENT_VOTE_ERROR");
                    break;

                // Mapped to an empty text on purpose, so 70009 takes the same SetApiErrorPopup
                // path as any unlisted code.
                case 70009:
                    text = string.Empty;
                    break;
            }

            // A non-empty text means a mapped code: show it with the event popup. Otherwise the
            // controller builds the message from the raw code.
            if (text.Length > 0)
            {
                scene_controller_.SetPopup(text, close);
            }
            else
            {
                scene_controller_.SetApiErrorPopup(error_code, close);
            }
        }

        /// <summary>
        /// Entry check for the repeat special print: decides from save data and daily print
        /// progress whether to refuse, remind, or go on to the recovery request.
        /// </summary>
        public class ProcessAgainSpecialPrintState : StateModule
        {
            public override void OnEnter()
            {
                // Clears the button flags for the whole flow; MainState.MainStart sets them again
                // with ResetButtonFlagAll when the flow returns to the main screen.
                GameSystem.button_controller.OutButtonFlagAll();
                state_machine.StartCoroutine(DirectionSync());
            }

            public override void OnProc() { }

            public override void OnExit() { }

            /// <summary>
            /// 演出制御
            /// </summary>
            /// <returns></returns>
            private IEnumerator DirectionSync()
            {
                // Save-data flags are kept per event number, so the same save object can track
                // several events.
                int event_number = state_machine.owner.scene_controller_.event_number;
                var savedata = state_machine.owner.scene_controller_.savedata;
                bool have_sp_print = savedata.HasTodaySpecialPrint(event_number);
                bool recobaried_sp_print = savedata.IsGotTodaySpecialPrint(event_number);
                // True only when every entry of the daily print list has achieved == 1; an empty
                // list also gives true.
                bool all_clear_print = GameSystem.daily_print.api_print_data.print.TrueForAll(p => p.achieved == 1);

                // Either flag means today's special print is already held or already collected:
                // show the 70003 text, wait for the popup to close, and return to MainState.
                if (have_sp_print || recobaried_sp_print)
                {
                    state_machine.owner.ShowPopup(70003);
                    while (state_machine.owner.scene_controller_.active_event_popup)
                    {
                        yield return 0;
                    }

                    state_machine.owner.SetState<MainState>();
                }
                else if (!all_clear_print)
                {
                    string text = state_machine.owner.GetEventTextBack("EVENT_SP_PRINT_REMIND_INFO");
                    state_machine.owner.scene_controller_.SetPopup(text);
                    while (state_machine.owner.scene_controller_.active_event_popup)
                    {
                        yield return 0;
                    }

                    state_machine.owner.SetState<MainState>();
                }
                else
                {
                    // All prints are achieved and neither flag is set, so the recovery request may
                    // be sent.
                    state_machine.owner.SetState<AgainSpecialPrintAPIState>();
                }
                yield return 0;
            }
        }

        /// <summary>
        /// 特典の取得[API]
        /// </summary>
        private class AgainSpecialPrintAPIState : StateModule
        {
            /// <summary>
            /// Set after a failure whose popup should lead to a retry; OnProc sends the request
            /// again once the popup closes.
            /// </summary>
            private bool enabled_failure_popup_ = false;
            /// <summary>
            /// Set after a failure whose popup should end the flow; OnProc returns to MainState
            /// once the popup closes. This flag is checked before the retry flag.
            /// </summary>
            private bool enabled_non_clear_popup_ = false;

            public override void OnEnter()
            {
                GameSystem.button_controller.OutButtonFlagAll();
                AgainSpecialPrintAPI();
            }

            public override void OnProc()
            {
                // Polled every frame, so the transition happens on the first frame after the popup
                // is gone.
                if (enabled_non_clear_popup_ && !state_machine.owner.scene_controller_.active_event_popup)
                {
                    state_machine.owner.SetState<MainState>();
                }
                else if (enabled_failure_popup_ && !state_machine.owner.scene_controller_.active_event_popup)
                {
                    AgainSpecialPrintAPI();
                }
            }

            public override void OnExit() { }

            private void AgainSpecialPrintAPI()
            {
                // Cleared before sending so OnProc does not start a second request while this one
                // is still running.
                enabled_failure_popup_ = false;

                GameSystem.scene_manager.ActiveLoadingIcon(true);
                // Cleared before the request so no earlier bonus result remains if this one fails.
                state_machine.owner.event_special_bonus_data_ = null;
                API.PrintRecoveryAPI api = new API.PrintRecoveryAPI(state_machine);
                // eventFlag = 1 is the only post value this request sets.
                api.SetPostParam(new API.PrintRecoveryAPI.PostParam() { eventFlag = 1 });
                state_machine.StartCoroutine(Request<API.PrintRecoveryAPI.PostParam, API.PrintRecovery>(api));
            }

            /// <summary>
            /// On success the print is marked as collected and saved, the remaining count is
            /// lowered, and a talk with EVENT_AGAIN_PRINT keys runs before
            /// ResultAgainSpecialPrintState.
            /// </summary>
            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);

                int event_number = state_machine.owner.scene_controller_.event_number;
                var savedata = state_machine.owner.scene_controller_.savedata;
                savedata.SetFlagSpecialPrint(event_number);             // 当日分特典を取得した
                savedata.Save();

                // Lowers the remaining recovery count by one without going below zero: 3 becomes
                // 2, and 0 stays 0.
                GameSystem.user.user_info.eventSpRecovaryRest = Mathf.Max(GameSystem.user.user_info.eventSpRecovaryRest - 1, 0);

                GameSystem.scene_manager.ActiveLoadingIcon(false);

                var owner = state_machine.owner;
                // Talk settings for the result message: no choice buttons, and auto_close_ false
                // so the balloon panel is reset rather than closed when the talk ends.
                owner.scene_controller_.teachers.SetMainPanelPriority(true);
                owner.talk_data_.talkable_state_ = true;
                owner.talk_data_.auto_close_ = false;
                owner.talk_data_.selectable_ = false;
                owner.talk_data_.talk_text_bank_base_ = "EVENT_AGAIN_PRINT";
                owner.SetState<ProcessTalkState<ResultAgainSpecialPrintState>>();

            }

            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);

                // Code 0 shows nothing and sets no flag, so the state stays where it is.
                if (in_response.code != 0)
                {
                    switch (in_response.code)
                    {
                        // These codes leave the event: after the popup, Code70000State loads the
                        // MyRoom scene.
                        case 70000:
                        case 70001:
                        case 70008:
                            state_machine.owner.ShowPopup<Code70000State>(in_response.code);
                            break;

                        // 70002 shows the reminder text, not the mapped error text, and then
                        // returns to MainState through the non-clear flag.
                        case 70002:
                            string text = state_machine.owner.GetEventTextBack("EVENT_SP_PRINT_REMIND_INFO");
                            state_machine.owner.scene_controller_.SetPopup(text);
                            enabled_non_clear_popup_ = true;
                            break;

                        case 70003:
                            state_machine.owner.ShowPopup(in_response.code);
                            enabled_non_clear_popup_ = true;
                            break;

                        // These codes show a popup and set no flag, so nothing follows from this
                        // state when the popup closes.
                        case 20111:
                        case 20112:
                        case 20041:
                            state_machine.owner.ShowPopup(in_response.code);
                            break;

                        // Any other code retries the request after the popup closes.
                        default:
                            state_machine.owner.ShowPopup(in_response.code);
                            enabled_failure_popup_ = true;
                            break;
                    }
                }
            }

        }

        /// <summary>
        /// 特別演出の結果
        /// </summary>
        private class ResultAgainSpecialPrintState : StateModule
        {
            /// <summary>
            /// Plays the result of the repeat special print, then sends a CSLog entry and resets
            /// the scene.
            /// </summary>
            public override void OnEnter()
            {
                state_machine.StartCoroutine(DirectionSync());
            }

            public override void OnProc() { }

            public override void OnExit() { }

            #region 演出

            /// <summary>
            /// 演出制御
            /// </summary>
            /// <returns></returns>
            private IEnumerator DirectionSync()
            {
                // Starts the daily print scene display and waits, one frame per loop, until it
                // reports is_end.
                GameSystem.daily_print.InScene();
                while (!GameSystem.daily_print.is_end)
                {
                    yield return true;
                }

                // Raises the main button panel to the fixed depth 201 only while the button effect
                // plays, then puts the saved depth back.
                int last_depth = state_machine.owner.scene_controller_.main_button_panel.depth;
                state_machine.owner.scene_controller_.main_button_panel.depth = 201;
                yield return state_machine.StartCoroutine(state_machine.owner.PlayButtonEffect());
                state_machine.owner.scene_controller_.main_button_panel.depth = last_depth;

                // OpenPrint is awaited as a coroutine, and the is_end loop after it waits for the
                // print display itself to finish.
                yield return state_machine.StartCoroutine(GameSystem.daily_print.OpenPrint(true));
                while (!GameSystem.daily_print.is_end)
                {
                    yield return true;
                }

                // csLogType is read by CSLogAPIState when it builds its request, so it must be set
                // before the transition.
                state_machine.owner.csLogType = (int)CSLogAPI.NotifyCSLogType.CampaignAgainSpecialPrint;
                state_machine.SetState<CSLogAPIState<ResetState>>();
            }

            #endregion
        }


        /// <summary>
        /// 特典の取得
        /// </summary>
        public class ProcessSpecialEventBonusState : StateModule
        {
            /// <summary>
            /// Entry check for claiming the special event bonus: refuses when today's print is
            /// missing, reminds when prints are unfinished, and otherwise goes on to the bonus
            /// request.
            /// </summary>
            public override void OnEnter()
            {
                GameSystem.button_controller.OutButtonFlagAll();
                state_machine.StartCoroutine(DirectionSync());
            }

            public override void OnProc() { }

            public override void OnExit() { }

            /// <summary>
            /// 演出制御
            /// </summary>
            /// <returns></returns>
            private IEnumerator DirectionSync()
            {
                int event_number = state_machine.owner.scene_controller_.event_number;
                var savedata = state_machine.owner.scene_controller_.savedata;
                // The check below uses OR of the two negations, so the refusal shows unless the
                // save data has both the held flag and the collected flag for today.
                bool not_have_sp_print = !savedata.HasTodaySpecialPrint(event_number);
                bool not_recobaried_sp_print = !savedata.IsGotTodaySpecialPrint(event_number);
                bool all_clear_print = GameSystem.daily_print.api_print_data.print.TrueForAll(p => p.achieved == 1);

                // Refusal path: popup 70004, then ResetState, which rebuilds the scene instead of
                // returning straight to MainState.
                if (not_have_sp_print || not_recobaried_sp_print)
                {
                    state_machine.owner.ShowPopup(70004);
                    while (state_machine.owner.scene_controller_.active_event_popup)
                    {
                        yield return 0;
                    }
                    state_machine.owner.SetState<ResetState>();
                }
                else if (!all_clear_print)
                {
                    string text = state_machine.owner.GetEventTextBack("EVENT_REMIND_INFO");
                    state_machine.owner.scene_controller_.SetPopup(text);
                    while (state_machine.owner.scene_controller_.active_event_popup)
                    {
                        yield return 0;
                    }
                    state_machine.owner.SetState<MainState>();
                }
                else
                {
                    // Both save flags are set and all prints are achieved, so the bonus request
                    // may be sent.
                    state_machine.owner.SetState<EventSpecialBonusAPIState>();
                }

                yield return 0;
            }
        }

        /// <summary>
        /// 特典の取得[API]
        /// </summary>
        private class EventSpecialBonusAPIState : StateModule
        {
            /// <summary>
            /// Retry flag, checked last in OnProc.
            /// </summary>
            private bool enabled_failure_popup_ = false;
            /// <summary>
            /// After the popup closes, go back to MainState; checked first in OnProc.
            /// </summary>
            private bool enabled_non_clear_popup_ = false;
            /// <summary>
            /// After the popup closes, go to ResetState; checked after the non-clear flag.
            /// </summary>
            private bool enabled_popup_goto_reset_ = false;

            public override void OnEnter()
            {
                GameSystem.button_controller.OutButtonFlagAll();
                GetEventSpecialBonusAPI();
            }

            /// <summary>
            /// Only one flag is acted on per frame, and the early returns keep the order non-clear,
            /// then reset, then retry.
            /// </summary>
            public override void OnProc()
            {
                if (enabled_non_clear_popup_ && !state_machine.owner.scene_controller_.active_event_popup)
                {
                    state_machine.owner.SetState<MainState>();
                    return;
                }

                if (enabled_popup_goto_reset_ && !state_machine.owner.scene_controller_.active_event_popup)
                {
                    state_machine.owner.SetState<ResetState>();
                    return;
                }

                if (enabled_failure_popup_ && !state_machine.owner.scene_controller_.active_event_popup)
                {
                    GetEventSpecialBonusAPI();
                    return;
                }
            }

            public override void OnExit() { }

            /// <summary>
            /// Clears the retry flag and the stored bonus before sending, then requests with no
            /// post body.
            /// </summary>
            private void GetEventSpecialBonusAPI()
            {
                enabled_failure_popup_ = false;

                GameSystem.scene_manager.ActiveLoadingIcon(true);
                state_machine.owner.event_special_bonus_data_ = null;
                API.GetEventSpecialBonusAPI api = new API.GetEventSpecialBonusAPI(state_machine);
                state_machine.StartCoroutine(Request<BaseAPIRequest, API.EventSpecialBonus>(api));
            }

            /// <summary>
            /// Marks today's event reward as taken in save data, keeps the response and its present
            /// list, and starts a talk with EVENT_COMPLETE_PRINT keys that leads through the reward
            /// effect to ResetState.
            /// </summary>
            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);

                int event_number = state_machine.owner.scene_controller_.event_number;
                var savedata = state_machine.owner.scene_controller_.savedata;
                savedata.SetFlagTodayEventReward(event_number);             // 当日分イベント報酬を取得した
                savedata.Save();

                GameSystem.scene_manager.ActiveLoadingIcon(false);

                var owner = state_machine.owner;
                // The cast gives null if the response has another type, in which case the next
                // line's presentList access would throw.
                owner.event_special_bonus_data_ = in_response as EventSpecialBonus;
                owner.present_list_ = owner.event_special_bonus_data_.presentList;
                owner.scene_controller_.teachers.SetMainPanelPriority(true);
                owner.talk_data_.talkable_state_ = true;
                owner.talk_data_.auto_close_ = false;
                owner.talk_data_.selectable_ = false;
                owner.talk_data_.talk_text_bank_base_ = "EVENT_COMPLETE_PRINT";
                // Nested generic states chain the steps: the talk runs first, then
                // GetPresentEffectState shows present_list_, then ResetState rebuilds the scene.
                owner.SetState<ProcessTalkState<GetPresentEffectState<ResetState>>>();
            }

            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);

                if (in_response.code != 0)
                {
                    switch (in_response.code)
                    {
                        // Popup, then Code70000State moves to the MyRoom scene.
                        case 70000:
                        case 70001:
                        case 70008:
                            state_machine.owner.ShowPopup<Code70000State>(in_response.code);
                            break;

                        // 70002 uses the general reminder text instead of the mapped error text.
                        case 70002:
                            string text = state_machine.owner.GetEventTextBack("EVENT_REMIND_INFO");
                            state_machine.owner.scene_controller_.SetPopup(text);
                            enabled_non_clear_popup_ = true;
                            break;

                        // Already claimed: popup, then back to MainState.
                        case 70006:
                            state_machine.owner.ShowPopup(in_response.code);
                            enabled_non_clear_popup_ = true;
                            break;

                        // Popup, then ResetState through the reset flag.
                        case 70004:
                        case 20118:
                            state_machine.owner.ShowPopup(in_response.code);
                            enabled_popup_goto_reset_ = true;
                            break;

                        case 20111:
                        case 20112:
                        case 20041:
                            state_machine.owner.ShowPopup(in_response.code);
                            break;

                        // Unlisted codes retry the request once the popup closes.
                        default:
                            state_machine.owner.ShowPopup(in_response.code);
                            enabled_failure_popup_ = true;
                            break;
                    }
                }
            }
        }

        #region 00. 初期化

        /// <summary>
        /// 初期化
        /// </summary>
        public class InitState : StateModule
        {
            /// <summary>
            /// First state: clears the button flags, runs the controller's Initialize, then starts
            /// the coroutine that prepares the print data and waits for the scene to finish
            /// loading.
            /// </summary>
            public override void OnEnter()
            {
                GameSystem.button_controller.OutButtonFlagAll();
                state_machine.owner.scene_controller_.Initialize();
                state_machine.StartCoroutine(DirectionSync());
            }

            public override void OnProc() { }

            public override void OnExit() { }

            #region 演出

            /// <summary>
            /// 演出処理
            /// </summary>
            /// <returns></returns>
            private IEnumerator DirectionSync()
            {
                // キャンペーン印刷のデータをシーン内で保持
                var api_print_data = GameSystem.daily_print.api_print_data;
                // The print data counts as missing when the container is null or its print list is
                // null; in either case PrintSetData is run before anything reads print below.
                bool need_initialize_print = api_print_data != null ? api_print_data.print == null : true;
                if (need_initialize_print)
                {
                    if (api_print_data == null)
                    {
                        Debug.LogWarning("api_print_data is null.");
                    }
                    // FadeOn(49, …) and FadeOn(100, …) bracket the print setup request; SetupState
                    // uses the same pair around the scene setup.
                    GameSystem.fade_controller.FadeOn(49, 1.0f);
                    yield return state_machine.StartCoroutine(GameSystem.daily_print.PrintSetData());
                    GameSystem.fade_controller.FadeOn(100, 1.0f);
                }

                // The back button animation with false is started and waited out before the scene
                // goes on; AfterSetupState later plays it with true once.
                GameSystem.header.BackButtonAnimation(false, null);
                while (GameSystem.header.BackButtonAnimaIsMove())
                {
                    yield return null;
                }

                // Waits until the scene manager component reports is_complete, then one more
                // frame.
                while (!state_machine.owner.scene_controller_.manager.is_complete)
                {
                    yield return 0;
                }

                yield return 0;

                // The CSLog type is set here but sent later: MyRoomInfoConnectionState runs
                // CSLogAPIState<SetupState> after its own request succeeds.
                state_machine.owner.csLogType = (int)CSLogAPI.NotifyCSLogType.MyRoomInSpecialEvent;
                state_machine.SetState<MyRoomInfoConnectionState>();
            }

            #endregion
        }

        /// <summary>
        /// マイルーム情報API
        /// </summary>
        public class MyRoomInfoConnectionState : StateModule
        {
            /// <summary>
            /// Requests the user info before setup; NextLayer here is matched by BackLayer in both
            /// the success path and the failure close callback.
            /// </summary>
            public override void OnEnter()
            {
                GameSystem.scene_manager.ActiveLoadingIcon(true);
                GameSystem.button_controller.NextLayer();

                var api = new UserInfoAPI(state_machine);
                state_machine.StartCoroutine(Request<UserInfoAPI.PostParam, UserInfoDataList>(api));
            }

            public override void OnExit() { }

            /// <summary>
            /// On success the layer pushed in OnEnter is popped, and CSLogAPIState sends the type
            /// stored by InitState before SetupState runs.
            /// </summary>
            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);

                GameSystem.button_controller.BackLayer();
                state_machine.SetState<CSLogAPIState<SetupState>>();
            }

            /// <summary>
            /// On failure the error popup uses ErrorCodePopup with 550 as its second argument; its
            /// close callback pops the layer and enters this state again, which pushes a new layer
            /// and retries.
            /// </summary>
            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);
                ButtonTemplate.DelegateFlag close = (int in_error_code) =>
                {
                    GameSystem.button_controller.BackLayer();
                    state_machine.SetState<MyRoomInfoConnectionState>();
                };
                ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, close);
            }
        }



        /// <summary>
        /// 初回表示時の調整
        /// </summary>
        private class SetupState : StateModule
        {
            /// <summary>
            /// Starts each setup pass, on the first load and after every ResetState: runs the
            /// controller's Setup coroutine, then OneOffSetup decides whether a per-event setup
            /// state is needed.
            /// </summary>
            public override void OnEnter()
            {
                GameSystem.fade_controller.FadeOn(49, 1.0f);
                state_machine.StartCoroutine(DirectionSync());
            }

            public override void OnProc() { }

            public override void OnExit() { }

            #region 演出

            /// <summary>
            /// 演出処理
            /// </summary>
            /// <returns></returns>
            private IEnumerator DirectionSync()
            {
                // Awaited, so OneOffSetup never runs before the controller's Setup has finished.
                yield return state_machine.StartCoroutine(state_machine.owner.scene_controller_.Setup());

                // true means no per-event setup was started, so this state moves on itself; false
                // means OneOffSetup has already switched to a setup state that will end in
                // AfterSetupState.
                if (OneOffSetup())
                {
                    state_machine.SetState<AfterSetupState>();
                }

                yield return 0;
            }


            /// <summary>
            /// Runs the per-event setup only once per scene while one_off_setup_ is false. Checks
            /// are ordered: invitation event, DQ event, then eventNo for cosplay, loneliness,
            /// examine and totaling, then the button function name.
            /// </summary>
            private bool OneOffSetup()
            {
                // On later passes, such as after ResetState, the cached data is reused and
                // AfterSetupState runs directly.
                if (state_machine.owner.one_off_setup_)
                {
                    Debug.Log("OneOffSetup already.");
                    return true;
                }

                // Set before the transition, so a reset started by a setup state's failure popup
                // does not run that setup again.
                state_machine.owner.one_off_setup_ = true;

                var setting = state_machine.owner.scene_controller_.settings;

                // The invitation event loads the task clear counts and then goes straight to
                // AfterSetupState through the generic parameter.
                if (state_machine.owner.scene_controller_.is_invitation_event)
                {
                    state_machine.SetState<SetupEventGetTaskClearCountAPIState<AfterSetupState>>();
                    return false;
                }
                else if (state_machine.owner.scene_controller_.is_dq_event)
                {
                    state_machine.SetState<SetupBRITENIAState>();
                    return false;
                }
                else if (setting.eventNo == (int)SpecialEventController.EventType.kCosplay)
                {
                    state_machine.SetState<SetupCosplayState>();
                    return false;
                }
                else if (setting.eventNo == (int)SpecialEventController.EventType.kLoneliness)
                {
                    state_machine.SetState<SetupLonelinessState>();
                    return false;
                }
                else if (setting.eventNo == (int)SpecialEventController.EventType.kExamine)
                {
                    state_machine.SetState<SetupSortieRankingState>();
                    return false;
                }
                else if (setting.eventNo == (int)SpecialEventController.EventType.kTotaling)
                {
                    state_machine.SetState<SetupTotalingState>();
                    return false;
                }
                else if (setting.buttonInfo != null)
                {
                    switch (setting.buttonInfo.function)
                    {
                        case "OnVote":
                            state_machine.SetState<SetupVoteState>();
                            return false;
                        case "OnHappyNewYear2017":
                            state_machine.SetState<SetupNewYearState>();
                            return false;
                        case "On****":
                            break;
                    }
                }

                Debug.Log("OneOffSetup not correspondence.");
                return true;
            }
            #endregion
        }

        /// <summary>
        /// 初期表示後
        /// </summary>
        private class AfterSetupState : StateModule
        {
            /// <summary>
            /// Fades the scene in after setup, plays the teacher and back button entrances,
            /// refreshes the print counts, shows the major arcana alert when needed, and then picks
            /// the next state from print and vote reward progress.
            /// </summary>
            public override void OnEnter()
            {
                state_machine.StartCoroutine(DirectionSync());
            }

            public override void OnProc() { }

            public override void OnExit() { }

            #region 演出

            /// <summary>
            /// 演出処理
            /// </summary>
            /// <returns></returns>
            private IEnumerator DirectionSync()
            {
                // FadeOn(100) ends the 49-to-100 bracket opened in SetupState; then the fade-in is
                // awaited until the fade stops and alpha reaches 0.
                GameSystem.fade_controller.FadeOn(100, 1.0f);
                GameSystem.scene_manager.ActiveLoadingIcon(false);
                GameSystem.fade_controller.FadeIn(true, 0.3f);
                while (GameSystem.fade_controller.IsFade() || GameSystem.fade_controller.FadeAlpha() > 0.0f)
                {
                    yield return 0;
                }

                var owner = state_machine.owner;

                // StartAnimationMain(1) is the entrance call; ProcessTalkState uses 1 for entering
                // and 0 for leaving as well.
                owner.scene_controller_.teachers.StartAnimationMain(1);

                // slide_in_backbutton_ keeps the back button slide-in to the first pass;
                // ResetState does not clear it.
                if (!owner.slide_in_backbutton_)
                {
                    owner.slide_in_backbutton_ = true;
                    GameSystem.header.BackButtonAnimation(true, null);
                    while (GameSystem.header.BackButtonAnimaIsMove())
                    {
                        yield return null;
                    }
                }
                // Waits for the teacher entrance before the print data is refreshed and overlays
                // appear.
                while (owner.scene_controller_.teachers.is_busy_animation)
                {
                    yield return 0;
                }

                // Captured before PrintClearApi so the check below can tell whether every print
                // became achieved and rewarded during this pass.
                bool last_achieved = GameSystem.daily_print.api_print_data.print.TrueForAll(p => p.achieved == 1 && p.getRewardFlag == 1);

                // Print個数更新を行う
                yield return state_machine.StartCoroutine(GameSystem.daily_print.PrintClearApi(11));
                GameSystem.daily_print.InScene();
                while (!GameSystem.daily_print.is_end)
                {
                    yield return true;
                }

                // When CheckAlert(true) reports an alert, its window is opened and a local flag,
                // cleared by the close callback, holds the coroutine; the do-while yields at least
                // one frame.
                if (GameSystem.instance.major_arcana_arert.CheckAlert(true))
                {
                    bool wait = true;
                    GameSystem.instance.major_arcana_arert.OpenWindow(() =>
                    {
                        wait = false;
                    });

                    do
                    {
                        yield return 0;
                    }
                    while (wait);
                }

                bool new_achieved = false;
                // new_achieved stays false unless the print request reported code 0, so a failed
                // refresh never counts as a new completion.
                if (GameSystem.daily_print.data_api_code == 0)
                {
                    new_achieved = GameSystem.daily_print.api_print_data.print.TrueForAll(p => p.achieved == 1 && p.getRewardFlag == 1);
                }

                // 印刷物の処理
                if (owner.scene_controller_.settings.spPrintFlag && !last_achieved && new_achieved != false)
                {
                    state_machine.SetState<ResetState>();
                }
                else if (owner.rewards_vote_total_list_ != null && owner.rewards_vote_total_list_.Count > 0)
                {
                    state_machine.SetState<StartDirectTotalVoteRewardCheckState>();
                }
                else
                {
                    state_machine.SetState<MainState>();
                }
            }
            #endregion
        }

        /// <summary>
        /// シーンリセット
        /// </summary>
        public class ResetState : StateModule
        {
            /// <summary>
            /// Starts a fade-out unless a fade is already running; OnProc waits for the result.
            /// </summary>
            public override void OnEnter()
            {
                if (!GameSystem.fade_controller.IsFade())
                {
                    GameSystem.fade_controller.FadeOut(0, 1.0f, 0.3f);
                }
            }

            /// <summary>
            /// Waits until no fade is running and the alpha is exactly 1.0 before tearing down, so
            /// panels close while the screen is covered.
            /// </summary>
            public override void OnProc()
            {
                if (!GameSystem.fade_controller.IsFade() && GameSystem.fade_controller.FadeAlpha() == 1.0f)
                {
                    // Removes the black backdrop, puts the main button panel back to the depth
                    // saved in onStart, then closes the balloon, vote selection and battle list.
                    GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);

                    var owner = state_machine.owner;
                    owner.scene_controller_.main_button_panel.depth = owner.default_main_button_depth_;
                    owner.scene_controller_.balloon_obj.Close();
                    owner.scene_controller_.main_button.CloseVoteSelection();
                    owner.scene_controller_.battle_list.Close();

                    // Invitation and cosplay objects exist only for some events, so each is closed
                    // only when present.
                    if (owner.scene_controller_.invitation_obj != null)
                    {
                        owner.scene_controller_.invitation_obj.donation_sp_reward_button_.gameObject.SetActive(false);
                        owner.scene_controller_.invitation_obj.CloseDonation();
                    }
                    if (owner.scene_controller_.cosplay_obj != null)
                    {
                        owner.scene_controller_.cosplay_obj.CloseAll();
                    }

                    // Returns to SetupState, where one_off_setup_ normally makes OneOffSetup skip
                    // the per-event request.
                    state_machine.SetState<SetupState>();
                }
            }

            public override void OnExit() { }
        }

        #endregion

        #region Main

        /// <summary>
        /// メイン
        /// </summary>
        private class MainState : StateModule
        {

            /// <summary>
            /// Enters the idle main screen. For loneliness, examine and totaling events the event
            /// object first shows pending results or presents and calls back when done; other
            /// events unlock the buttons at once.
            /// </summary>
            public override void OnEnter()
            {
                Debug.Log("SpecialEventState MainState");
                var owner = state_machine.owner.scene_controller_;

                switch (owner.event_number)
                {
                    case (int)SpecialEventController.EventType.kLoneliness:    // 今日子さん
                        owner.loneliness_obj.CheckShowResultInfo(MainStart);
                        break;
                    case (int)SpecialEventController.EventType.kExamine:       // 砲雷戦
                        owner.examine_obj.CheckShowPresent(MainStart);
                        break;
                    case (int)SpecialEventController.EventType.kTotaling:      // ジャックマン
                        // Totaling uses CheckBattlePresent as its callback, so any presents still
                        // pending after the first check cause another pass.
                        owner.totaling_obj.CheckShowPresent(CheckBattlePresent);
                        break;
                    default:
                        MainStart();
                        break;
                }
            }

            public override void OnProc() { }

            public override void OnExit() { }

            /// <summary>
            /// An empty or null temporary present list unlocks the buttons; otherwise MainState is
            /// entered again, which calls CheckShowPresent once more.
            /// </summary>
            private void CheckBattlePresent()
            {
                if (AppGameData.temporary.event_present_list == null || AppGameData.temporary.event_present_list.Count == 0)
                {
                    MainStart();
                }
                else
                {
                    state_machine.owner.SetState<MainState>();
                }
            }

            /// <summary>
            /// Restores the button flags that earlier states cleared with OutButtonFlagAll; until
            /// this runs the main screen ignores those buttons.
            /// </summary>
            private void MainStart()
            {
                GameSystem.button_controller.ResetButtonFlagAll();
            }
        }


        #endregion

        #region API共通

        /// <summary>
        /// CSLog送信.API
        /// </summary>
        private class CSLogAPIState<NEXT_STATE> : StateModule where NEXT_STATE : StateModule, new()
        {
            /// <summary>
            /// Retry flag: set when a request fails with a non-zero code and acted on once the
            /// popup closes.
            /// </summary>
            private bool enabled_failure_popup_ = false;

            /// <summary>
            /// Sends a CSLog entry whose type is taken from owner.csLogType, and moves to
            /// NEXT_STATE only after a successful reply.
            /// </summary>
            public override void OnEnter()
            {
                GameSystem.button_controller.OutButtonFlagAll();
                CSLogAPI();
            }

            /// <summary>
            /// Resends after a failure popup closes; there is no limit, so a request that keeps
            /// failing keeps the flow in this state.
            /// </summary>
            public override void OnProc()
            {
                if (enabled_failure_popup_ && !state_machine.owner.scene_controller_.active_event_popup)
                {
                    CSLogAPI();
                    return;
                }
            }

            public override void OnExit() { }

            /// <summary>
            /// csLogType is read at send time, so every retry sends the value stored before this
            /// state was entered.
            /// </summary>
            private void CSLogAPI()
            {
                enabled_failure_popup_ = false;

                GameSystem.scene_manager.ActiveLoadingIcon(true);

                var api = new API.CSLogAPI(state_machine);
                var param = new CSLogPostData();
                param.csLogType = state_machine.owner.csLogType;
                api.SetPostParam(param);
                state_machine.StartCoroutine(Request<API.CSLogPostData, API.CSLogResponseData>(api));
            }

            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);

                state_machine.owner.SetState<NEXT_STATE>();
            }

            /// <summary>
            /// Code 0 sets no flag, so OnProc never acts and the state waits with the loading icon
            /// off.
            /// </summary>
            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);

                if (in_response.code != 0)
                {
                    state_machine.owner.ShowPopup(in_response.code);
                    enabled_failure_popup_ = true;
                }

            }
        }

        #endregion

        #region ProcessTalkState汎用

        /// <summary>
        /// Shared conversation settings that states fill before entering ProcessTalkState. Only
        /// some fields are reset after a talk: auto_close_, yesnotable_, select_reverse_,
        /// select_result_, visible_select_now_amethyst_, show_use_amethyst_num_, is_useBattleTicket
        /// and the text key keep their values until another state writes them.
        /// </summary>
        private struct TalkSetting
        {
            public bool talkable_state_;// 会話フローに入るか
            public bool auto_close_;// バルーンと選択肢類の表示は終了時に閉じる
            public bool auto_close_balloon_;// バルーンの表示は終了時に閉じる
            public bool auto_close_tap_object_;// タップオブジェクトの再生を強制終了する
            public bool selectable_;// 選択肢を使用するか
            public bool yesnotable_;// は　い　いいえ
            public bool select_reverse_;// 選択肢ボタンを左右入れ替え
            public bool select_result_;// 選択肢の結果(右側押下:true)
            public int select_backtype_;// 選択肢ボタンの戻るボタン制御
            public bool active_main_in_animation_;// MainTeacher登場
            public bool active_battle_in_animation_;// BattleTeacher登場
            public bool active_main_out_animation_;// MainTeacher退去
            public bool active_battle_out_animation_;// BattleTeacher退去
            public bool visible_select_now_amethyst_;// 現在のメタトロン表示
            public int show_use_amethyst_num_;// 指定消費メタトロン
            public object[] talk_text_params_; // 会話テキストのフォーマットパラメータ
            /// <summary>
            /// Read by the battle request states to choose useType 1 when true and 2 when false.
            /// </summary>
            public bool is_useBattleTicket;
            public string talk_text_bank_base_;// 会話のテキストバンクのベースキー
        }

        /// <summary>
        /// A struct field, so states change it in place through owner.talk_data_, and
        /// ProcessTalkState copies it into its own field when it enters.
        /// </summary>
        private TalkSetting talk_data_ = new TalkSetting();

        /// <summary>
        /// 会話処理
        /// </summary>
        private class ProcessTalkState<NEXT_STATE> : StateModule where NEXT_STATE : StateModule, new()
        {
            private SpecialEventBalloonObject balloon_obj_ = null;
            private SpecialEventSelectables selectables_ = null;
            private SpecialEventYesnotables yesnotables_ = null;
            /// <summary>
            /// Copy of the owner's settings taken in OnEnter; changes made to owner.talk_data_
            /// during the talk are not seen by this copy, which is why the result callbacks write
            /// to the owner field.
            /// </summary>
            private TalkSetting talk_data_ = new TalkSetting();
            public override void OnEnter()
            {
                balloon_obj_ = state_machine.owner.scene_controller_.balloon_obj;
                selectables_ = state_machine.owner.scene_controller_.selectables;
                yesnotables_ = state_machine.owner.scene_controller_.yesnotables;
                talk_data_ = state_machine.owner.talk_data_;

                state_machine.StartCoroutine(DirectionSync());
            }

            public override void OnProc() { }

            public override void OnExit() { }

            /// <summary>
            /// 会話処理
            /// </summary>
            /// <returns></returns>
            private IEnumerator DirectionSync()
            {
                // With talkable_state_ set, the talk runs on a black backdrop and pushes a button
                // layer. This state never pops that layer, so the state that follows a talk pops
                // it when needed, as DonationMainState does.
                if (talk_data_.talkable_state_)
                {
                    GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack);
                    GameSystem.button_controller.NextLayer();

                    // Entrance animations for the main and/or battle teacher are started together
                    // and awaited before the balloon opens.
                    if (talk_data_.active_main_in_animation_ || talk_data_.active_battle_in_animation_)
                    {
                        SpecialEventTeachers teachers = state_machine.owner.scene_controller_.teachers;
                        if (talk_data_.active_main_in_animation_)
                        {
                            teachers.StartAnimationMain(1);
                        }
                        if (talk_data_.active_battle_in_animation_)
                        {
                            teachers.StartAnimationBattle(1);
                        }

                        while (teachers.is_busy_animation)
                        {
                            yield return 0;
                        }
                    }

                    // まず会話を表示
                    balloon_obj_.Setup(talk_data_.talk_text_bank_base_, talk_data_.selectable_ || talk_data_.yesnotable_ ||
                                       !talk_data_.auto_close_balloon_, talk_data_.talk_text_params_);
                    // Waits until the balloon reports it is no longer busy before any choice
                    // buttons appear.
                    while (balloon_obj_.is_busy)
                    {
                        yield return 0;
                    }

                    // タップオブジェクトの終了
                    if (talk_data_.auto_close_tap_object_)
                    {
                        balloon_obj_.CloseTapObject();
                    }

                    // Yes no
                    if (talk_data_.yesnotable_)
                    {
                        yesnotables_.gameObject.SetActive(true);
                        // The choice callback receives the pressed button; 1 is stored as true. In
                        // the yes/no path select_reverse_ is passed through, so a state that set
                        // it must also clear it.
                        yesnotables_.Setup(talk_data_.select_reverse_, talk_data_.select_backtype_, f =>
                        {
                            state_machine.owner.talk_data_.select_result_ = f == 1;
                        });
                        while (yesnotables_.is_busy)
                        {
                            yield return 0;
                        }

                        // The balloon closes after the answer only when both auto_close_ and
                        // auto_close_balloon_ are set.
                        if (talk_data_.auto_close_ && talk_data_.auto_close_balloon_)
                        {
                            balloon_obj_.CloseBalloon();
                        }
                    }

                    // 選択肢
                    if (talk_data_.selectable_)
                    {
                        // Selection buttons can show the current amount and the cost passed in
                        // show_use_amethyst_num_ next to the choices.
                        selectables_.VisibleAmethyst(talk_data_.visible_select_now_amethyst_, talk_data_.show_use_amethyst_num_);
                        selectables_.Setup(talk_data_.select_reverse_, talk_data_.select_backtype_, f =>
                        {
                            state_machine.owner.talk_data_.select_result_ = f == 1;
                        });
                        while (selectables_.is_busy)
                        {
                            yield return 0;
                        }

                        if (talk_data_.auto_close_ && talk_data_.auto_close_balloon_)
                        {
                            balloon_obj_.CloseBalloon();
                        }
                    }
                    else
                    {
                        // No choice buttons: with auto_close_ the balloon may close; without it
                        // the panel is reset, and the balloon also closes if auto_close_balloon_
                        // is set. A yes/no talk without choices also runs this branch after its
                        // answer.
                        if (talk_data_.auto_close_)
                        {
                            if (talk_data_.auto_close_balloon_)
                            {
                                balloon_obj_.CloseBalloon();
                            }
                        }
                        else
                        {
                            balloon_obj_.ResetPanel();

                            if (talk_data_.auto_close_balloon_)
                            {
                                balloon_obj_.CloseBalloon();
                            }
                        }
                    }

                    // Exit animations run after the talk and are awaited before the backdrop is
                    // removed.
                    if (talk_data_.active_main_out_animation_ || talk_data_.active_battle_out_animation_)
                    {
                        SpecialEventTeachers teachers = state_machine.owner.scene_controller_.teachers;
                        if (talk_data_.active_main_out_animation_)
                        {
                            teachers.StartAnimationMain(0);
                        }
                        if (talk_data_.active_battle_out_animation_)
                        {
                            teachers.StartAnimationBattle(0);
                        }

                        while (teachers.is_busy_animation)
                        {
                            yield return 0;
                        }
                    }

                    // With auto_close_ the backdrop and balloon object are closed here; otherwise
                    // they stay up for NEXT_STATE, which is what the reward and battle flows rely
                    // on.
                    if (talk_data_.auto_close_)
                    {
                        GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
                        balloon_obj_.Close();
                    }
                }
                else
                {
                    // バルーンが表示されていないのに選択肢が有効
                    if (talk_data_.selectable_)
                    {
                        selectables_.VisibleAmethyst(talk_data_.visible_select_now_amethyst_, talk_data_.show_use_amethyst_num_);
                        selectables_.Setup(false, talk_data_.select_backtype_, f =>
                        {
                            state_machine.owner.talk_data_.select_result_ = f == 1;
                        });
                        while (selectables_.is_busy)
                        {
                            yield return 0;
                        }
                    }
                    else
                    {
                        yield return 0;
                    }
                }

                // Resets the per-talk flags listed here before the transition, so the next talk
                // starts from these defaults; all other fields keep their values.
                state_machine.owner.talk_data_.talkable_state_ = false;
                state_machine.owner.talk_data_.selectable_ = false;
                state_machine.owner.talk_data_.auto_close_tap_object_ = false;
                state_machine.owner.talk_data_.auto_close_balloon_ = true;
                state_machine.owner.talk_data_.talk_text_params_ = null;
                state_machine.owner.talk_data_.select_backtype_ = 0;
                state_machine.owner.talk_data_.active_main_in_animation_ = false;
                state_machine.owner.talk_data_.active_battle_in_animation_ = false;
                state_machine.owner.talk_data_.active_main_out_animation_ = false;
                state_machine.owner.talk_data_.active_battle_out_animation_ = false;

                state_machine.SetState<NEXT_STATE>();
            }
        }

        #endregion

        #region エラー関連

        /// <summary>
        /// エラー遷移用.番外編タイトル
        /// </summary>
        private class Code70000State : StateModule
        {
            /// <summary>
            /// Target of the hard error codes: loads the MyRoom scene and leaves the event.
            /// </summary>
            public override void OnEnter()
            {
                GameSystem.scene_manager.NextScene((int)SceneName.MyRoom, true);
            }

            public override void OnProc() { }

            public override void OnExit() { }
        }

        #endregion

        #region そのほか演出

        /// <summary>
        /// 報酬獲得演出
        /// </summary>
        private class GetPresentEffectState<NEXT_STATE> : StateModule where NEXT_STATE : StateModule, new()
        {
            /// <summary>
            /// Plays the reward effect for owner.present_list_, fades to black, resets the main
            /// button state, sends a CSLog entry and moves to NEXT_STATE.
            /// </summary>
            public override void OnEnter()
            {
                state_machine.StartCoroutine(Sync());
            }

            public override void OnProc() { }

            public override void OnExit() { }

            private IEnumerator Sync()
            {
                var owner = state_machine.owner;

                // The panel is raised to the fixed depth 201 for the effect and set back to the
                // saved value only at the end of this coroutine.
                int last_depth = owner.scene_controller_.main_button_panel.depth;
                owner.scene_controller_.main_button_panel.depth = 201;
                yield return state_machine.StartCoroutine(owner.PlayButtonEffect());

                StringBuilder builder = new StringBuilder();
                // Removing "\n{1}" leaves the text with only the {0} slot, which receives the
                // joined reward names.
                string text = owner.GetEventTextBack("EVENT_GET_SP_REWARD").Replace("\n{1}", string.Empty);
                if (owner.present_list_ != null && owner.present_list_.Count > 0)
                {
                    for (int i = 0; i < owner.present_list_.Count; i++)
                    {
                        // AppendLine adds one line terminator per name; with rewards "A" and "B"
                        // and a one-character terminator the builder holds "A\nB\n", and the
                        // Substring below trims the last character to give "A\nB".
                        builder.AppendLine(owner.present_list_[i].rewardName);
                    }

                    string rewards = builder.ToString();
                    text = string.Format(text, rewards.Substring(0, rewards.Length - 1));

                    // The BGM is muted while the reward sound plays and later set back to the
                    // "BGM" player preference, which defaults to 1.
                    CRI.AtomAudioPlayer.SetVolume("bgm", 0f);
                    var se = CRI.AtomAudioPlayer.Play("EVENT_REWARD_POPUP", false, false);

                    owner.scene_controller_.SetPopup(text);
                    while (owner.scene_controller_.active_event_popup)
                    {
                        yield return 0;
                    }

                    // Waits for the popup to be closed and then for the sound to finish, whichever
                    // comes later.
                    while (se.status == CriAtomExPlayback.Status.Playing)
                    {
                        yield return 0;
                    }

                    CRI.AtomAudioPlayer.SetVolume("bgm", PlayerPrefs.GetFloat("BGM", 1f));
                }
                // If no fade is running, starts one and waits until it stops and alpha reaches 1;
                // if a fade is already running, the coroutine does not wait for it.
                if (!GameSystem.fade_controller.IsFade())
                {
                    GameSystem.fade_controller.FadeOut(0, 1.0f, 0.3f);
                    while (GameSystem.fade_controller.IsFade() || GameSystem.fade_controller.FadeAlpha() < 1.0f)
                    {
                        yield return 0;
                    }
                }

                // Clears the shown rewards so a later effect cannot show them again.
                owner.present_list_ = null;
                owner.scene_controller_.main_button_panel.depth = last_depth;
                owner.is_active_main_button_ = false;
                // Run on GameSystem.instance rather than the state machine.
                yield return GameSystem.instance.StartCoroutine(owner.scene_controller_.SetActiveUniqueButton(owner.is_active_main_button_));
                owner.scene_controller_.ActiveMainButtonSprite(owner.is_active_main_button_);

                owner.csLogType = (int)CSLogAPI.NotifyCSLogType.CampaignBonusMain;
                state_machine.SetState<CSLogAPIState<NEXT_STATE>>();
            }
        }

        #endregion

        #region 戦闘用

        /// <summary>
        /// イベント戦闘（仮）
        /// </summary>
        private class EventBattleAPIStateBase : StateModule
        {
            private bool enabled_failure_popup_ = false;
            public override void OnEnter()
            {
                GameSystem.button_controller.OutButtonFlagAll();
                Init();
            }

            public override void OnProc()
            {
                if (enabled_failure_popup_ && !state_machine.owner.scene_controller_.active_event_popup)
                {
                    // A retry calls Init again, so a subclass's flags and panel setup are applied
                    // again before the new request.
                    Init();
                    return;
                }
            }

            public override void OnExit()
            {
                Final();
            }

            public virtual void Init() { }
            public virtual void Final() { }

            /// <summary>
            /// Clears the retry flag and reads is_useBattleTicket from the shared talk settings, so
            /// that value must be set by the state that started the battle.
            /// </summary>
            protected void RequestAPI(uint event_id)
            {
                GameSystem.scene_manager.ActiveLoadingIcon(true);

                enabled_failure_popup_ = false;

                var owner = state_machine.owner;
                var setting = owner.talk_data_;
                bool is_use_ticket = setting.is_useBattleTicket;
                _RequestAPI(event_id, is_use_ticket);
            }
            protected virtual void _RequestAPI(uint event_id, bool is_use_ticket)
            {
                StartEventBattleAPI api = new StartEventBattleAPI(state_machine);
                EventBattlePost post = new EventBattlePost();
                post.eventFlag = event_id;
                // useType 1 when a ticket is used, 2 otherwise.
                post.useType = is_use_ticket ? 1u : 2u;
                api.SetPostParam(post);
                state_machine.StartCoroutine(Request<EventBattlePost, EventBattleResponse>(api));
            }


            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);

                // A successful start goes to ResultEventBattleState, which saves resume data and
                // loads the battle scene.
                state_machine.owner.SetState<ResultEventBattleState>();
            }

            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);

                if (in_response.code != 0)
                {
                    switch (in_response.code)
                    {
                        // Shown with is_battle true, and the close callback removes the backdrop
                        // and returns to MainState. The text depends on the cannon or Jackman flag
                        // set in Init.
                        case 70000:
                        case 70005:
                        case 70007:
                            state_machine.owner.ShowPopup(in_response.code, true, i =>
                            {
                                GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
                                state_machine.owner.SetState<MainState>();
                            });
                            break;
                        // Popup, then Code70000State.
                        case 70001:
                            state_machine.owner.ShowPopup<Code70000State>(in_response.code);
                            break;
                        case 20111:
                        case 20112:
                        case 20041:
                            state_machine.owner.ShowPopup(in_response.code);
                            break;
                        // Unlisted codes retry through Init after the popup.
                        default:
                            state_machine.owner.ShowPopup(in_response.code);
                            enabled_failure_popup_ = true;
                            break;
                    }
                }
            }
        }


        /// <summary>
        /// 戦闘の結果（メタ）
        /// </summary>
        private class ResultEventBattleState : StateModule
        {
            public override void OnEnter()
            {
                GameSystem.button_controller.OutButtonFlagAll();
                // Battle resume data is saved with BattleResumeState.Start before the scene
                // change.
                ArcanaBattleResume.BattleSave(BattleResumeState.Start);
                GameSystem.scene_manager.NextScene((int)SceneName.ArcanaBattle, true);
            }

            public override void OnProc() { }

            public override void OnExit() { }
        }

        /// <summary>
        /// イベント戦闘（仮）
        /// </summary>
        public class ProcessEventBattleState : StateModule
        {
            /// <summary>
            /// Metal ticket battle: with at least one event_metal_ticket, a yes/no talk asks for
            /// confirmation; otherwise popup 70005 and back to MainState.
            /// </summary>
            public override void OnEnter()
            {
                GameSystem.button_controller.OutButtonFlagAll();
                var owner = state_machine.owner;
                // Enables the battle teacher panel and its priority before the talk so the battle
                // teacher's entrance can play.
                owner.scene_controller_.teachers.battle_panel_enabled = true;
                owner.scene_controller_.teachers.SetBattlePanelPriority();

                int have_num = GameSystem.user.item_data.event_metal_ticket;
                if (have_num >= 1)
                {
                    owner.talk_data_.talkable_state_ = true;
                    owner.talk_data_.auto_close_ = false;
                    owner.talk_data_.selectable_ = false;
                    owner.talk_data_.yesnotable_ = true;
                    owner.talk_data_.active_battle_in_animation_ = true;
                    // Read later by EventBattleAPIStateBase.RequestAPI for useType; it stays true
                    // in the shared settings after the talk.
                    owner.talk_data_.is_useBattleTicket = true;
                    owner.talk_data_.talk_text_bank_base_ = "EVENT_BATTLE_READY_ISUSEMETALTICKET";
                    owner.SetState<ProcessTalkState<LastMessage>>();
                }
                else
                {
                    state_machine.owner.ShowPopup<MainState>(70005);
                }
            }

            public override void OnProc() { }

            public override void OnExit() { }
        }

        /// <summary>
        /// 最後の挨拶
        /// </summary>
        private class LastMessage : StateModule
        {
            /// <summary>
            /// After the confirmation talk: a No answer in a yes/no talk removes the backdrop and
            /// returns to MainState; any other case sends the battle request.
            /// </summary>
            public override void OnEnter()
            {
                var owner = state_machine.owner;
                var setting = state_machine.owner.talk_data_;
                if (setting.yesnotable_)
                {
                    // Reads a copy of the settings; select_result_ in it is the value
                    // ProcessTalkState's callback stored on the owner.
                    if (setting.select_result_ == false)
                    {
                        GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
                        owner.SetState<MainState>();
                        return;
                    }
                }

                owner.SetState<EventBattleAPIState>();
            }

            public override void OnProc() { }

            public override void OnExit() { }
        }


        private class EventBattleAPIState : EventBattleAPIStateBase
        {
            /// <summary>
            /// Uses the scene's arcanaId as the event id of the battle request.
            /// </summary>
            public override void Init()
            {
                var owner = state_machine.owner;
                owner.scene_controller_.teachers.battle_panel_enabled = true;
                owner.scene_controller_.teachers.SetBattlePanelPriority();
                RequestAPI((uint)owner.scene_controller_.arcana_info.arcanaId);
            }
        }
        #endregion

        #region コスプレ衣装イベント

        /// <summary>
        /// Loads cosplay event info: the main button follows specialSummon == 1, the cosplay object
        /// builds its banners from the response, and only then is the loading icon hidden and
        /// AfterSetupState entered.
        /// </summary>
        private class SetupCosplayState : StateModule
        {
            public override void OnEnter()
            {
                Debug.Log("SetupCosplayState");
                AgainAPI();
            }
            public override void OnProc() { }
            public override void OnExit() { }

            private void AgainAPI()
            {
                GameSystem.scene_manager.ActiveLoadingIcon(true);

                var api = new EventCosplayInfoAPI(state_machine);
                state_machine.StartCoroutine(Request<BaseAPIRequest, EventCosplayInfoAPI.ResponseParam>(api));
            }

            /// <summary>
            /// The loading icon is left on here and turned off at the end of SetupBanner.
            /// </summary>
            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);

                var response = in_response as EventCosplayInfoAPI.ResponseParam;
                Setup(response);
            }

            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);

                if (in_response.code != 0)
                {
                    switch (in_response.code)
                    {
                        case 20111:
                        case 20112:
                        case 20041:
                            state_machine.owner.ShowPopup(in_response.code);
                            break;
                        case 70000:
                        case 70001:
                        case 20063:
                        case 25001:
                            state_machine.owner.ShowPopup<Code70000State>(in_response.code);
                            break;
                        // Unlisted codes enter this state again after the popup, which sends the
                        // info request again.
                        default:
                            state_machine.owner.ShowPopup<SetupCosplayState>(in_response.code);
                            break;
                    }
                }
            }

            private void Setup(EventCosplayInfoAPI.ResponseParam response)
            {
                var owner = state_machine.owner;
                owner.is_active_main_button_ = response.specialSummon == 1;
                owner.scene_controller_.ActiveMainButtonSprite(response.specialSummon == 1);
                state_machine.StartCoroutine(SetupBanner(response));
            }

            private IEnumerator SetupBanner(EventCosplayInfoAPI.ResponseParam response)
            {
                var owner = state_machine.owner;

                yield return state_machine.StartCoroutine(owner.scene_controller_.cosplay_obj.SetupForAPIResponse(response));

                GameSystem.scene_manager.ActiveLoadingIcon(false);
                owner.SetState<AfterSetupState>();
            }

        }

        /// <summary>
        /// コスプレSp報酬割り振り
        /// </summary>
        public class ProcessCosplaySpRewardState : StateModule
        {

            public override void OnEnter()
            {
                var owner = state_machine.owner;
                if (owner.is_active_main_button_)
                {
                    owner.SetState<EventCosplaySpRewardAPIState>();
                }
                else
                {
                    owner.ShowPopup<MainState>(70006);
                }
            }

            public override void OnProc() { }

            public override void OnExit() { }
        }

        /// <summary>
        /// コスプレSP報酬API
        /// </summary>
        private class EventCosplaySpRewardAPIState : StateModule
        {
            public override void OnEnter()
            {
                AgainAPI();
            }

            public override void OnProc() { }

            public override void OnExit() { }

            private void NextState()
            {
                var owner = state_machine.owner;

                // Non-empty presents: depth 201, the tap object is closed after the talk, and the
                // chain runs ProcessTalkState, GetPresentEffectState,
                // ExitCosplaySpRewardPresentState.
                if (owner.present_list_ != null && owner.present_list_.Count > 0)
                {
                    owner.scene_controller_.main_button_panel.depth = 201;

                    owner.scene_controller_.teachers.SetMainPanelPriority(true);
                    owner.talk_data_.talkable_state_ = true;
                    owner.talk_data_.auto_close_tap_object_ = true;
                    owner.talk_data_.auto_close_ = false;
                    owner.talk_data_.selectable_ = false;
                    owner.talk_data_.yesnotable_ = false;
                    owner.talk_data_.talk_text_bank_base_ = "EVENT_COSPLAY_REWARD";
                    owner.SetState<ProcessTalkState<GetPresentEffectState<ExitCosplaySpRewardPresentState>>>();
                }
                else
                {
                    state_machine.owner.SetState<ExitCosplaySpRewardPresentState>();
                }
            }

            private void AgainAPI()
            {
                GameSystem.scene_manager.ActiveLoadingIcon(true);

                var api = new EventCosplaySpRewardAPI(state_machine);
                state_machine.StartCoroutine(Request<BaseAPIRequest, EventSpecialBonus>(api));
            }

            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);
                var bonus = in_response as EventSpecialBonus;
                state_machine.owner.present_list_ = bonus.presentList;
                NextState();
            }

            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);

                if (in_response.code != 0)
                {
                    switch (in_response.code)
                    {
                        case 20111:
                        case 20112:
                        case 20041:
                            state_machine.owner.ShowPopup(in_response.code);
                            break;

                        case 70000:
                        case 70001:
                        case 25001:
                            state_machine.owner.ShowPopup<Code70000State>(in_response.code);
                            break;

                        // Already claimed: popup, then leave through the reset path.
                        case 70006:
                            state_machine.owner.ShowPopup<ExitCosplaySpRewardPresentState>(in_response.code);
                            break;

                        // Unlisted codes enter this state again, which sends the request again.
                        default:
                            state_machine.owner.ShowPopup<EventCosplaySpRewardAPIState>(in_response.code);
                            break;
                    }
                }
            }

        }

        /// <summary>
        /// Common exit for the cosplay reward flow; it only hands over to ResetState.
        /// </summary>
        public class ExitCosplaySpRewardPresentState : StateModule
        {
            public override void OnEnter()
            {
                var owner = state_machine.owner;
                owner.SetState<ResetState>();
            }

            public override void OnProc() { }

            public override void OnExit() { }
        }

        /// <summary>
        /// コスプレ:次の画面
        /// </summary>
        public class OpenCosplayBannerMainState : StateModule
        {
            /// <summary>
            /// Closes the shop, disables the slider, opens the banner list and waits in
            /// ProcessCosplayBannerMainState.
            /// </summary>
            public override void OnEnter()
            {
                var owner = state_machine.owner;
                var cosplay_obj = owner.scene_controller_.cosplay_obj;

                cosplay_obj.CloseShop();
                cosplay_obj.EnabledSlider(false);
                cosplay_obj.OpenBannerList();
                owner.SetState<ProcessCosplayBannerMainState>();
            }

            public override void OnProc() { }

            public override void OnExit() { }
        }

        /// <summary>
        /// Idle state with no per-frame work; it stays until another SetState replaces it.
        /// </summary>
        private class ProcessCosplayBannerMainState : StateModule
        {
            public override void OnEnter() { }

            public override void OnProc() { }

            public override void OnExit() { }
        }

        /// <summary>
        /// コスプレ:バナー選択
        /// </summary>
        public class OnCosplayBannerState : StateModule
        {
            /// <summary>
            /// Opens the shop for the selected banner when releaseFlag == 1; any other value keeps
            /// the banner list waiting.
            /// </summary>
            public override void OnEnter()
            {
                var owner = state_machine.owner;
                var cosplay_obj = owner.scene_controller_.cosplay_obj;
                var cosplay_data = cosplay_obj.select_cosplay_data;

                if (cosplay_data.releaseFlag == 1)
                {
                    Debug.Log("OnBanner " + cosplay_obj.select_banner_index + " Open");
                    cosplay_obj.CloseBannerList();
                    cosplay_obj.CloseFitting();
                    cosplay_obj.CloseConfirm();
                    state_machine.StartCoroutine(OpenShop());
                }
                else
                {
                    Debug.Log("OnBanner Not yet Opened");
                    owner.SetState<ProcessCosplayBannerMainState>();
                }
            }

            public override void OnProc() { }

            public override void OnExit() { }

            /// <summary>
            /// Spreads the category select, shop open and category refresh over separate frames,
            /// then enters the shop idle state.
            /// </summary>
            private IEnumerator OpenShop()
            {
                var owner = state_machine.owner;
                var cosplay_obj = owner.scene_controller_.cosplay_obj;
                cosplay_obj.SelectCategory(cosplay_obj.select_banner_index);
                yield return 0;
                cosplay_obj.OpenShop();
                yield return 0;
                cosplay_obj.RefreshCategories();
                yield return 0;
                owner.SetState<ProcessCosplayShopMainState>();
            }
        }

        private class ProcessCosplayShopMainState : StateModule
        {
            public override void OnEnter() { }

            public override void OnProc() { }

            public override void OnExit() { }
        }

        /// <summary>
        /// Opens the fitting view; NextLayer here is matched by BackLayer in
        /// ProcessFittingState.OnExit.
        /// </summary>
        public class OnCosplayShopItemSelectState : StateModule
        {
            public override void OnEnter()
            {
                var owner = state_machine.owner;
                var cosplay_obj = owner.scene_controller_.cosplay_obj;

                GameSystem.button_controller.NextLayer();
                cosplay_obj.EnabledSlider(false);
                cosplay_obj.OpenFitting();
                owner.SetState<ProcessFittingState>();
            }

            public override void OnProc() { }

            public override void OnExit() { }
        }

        private class ProcessFittingState : StateModule
        {
            public override void OnEnter() { }

            public override void OnProc() { }

            /// <summary>
            /// Pops the layer pushed by OnCosplayShopItemSelectState whenever fitting is left by
            /// any path.
            /// </summary>
            public override void OnExit()
            {
                GameSystem.button_controller.BackLayer();
            }
        }

        public class OnCosplayFittingCancelState : StateModule
        {
            public override void OnEnter()
            {
                var owner = state_machine.owner;
                var cosplay_obj = owner.scene_controller_.cosplay_obj;
                cosplay_obj.CloseFitting();
                cosplay_obj.CloseConfirm();
                cosplay_obj.OpenShop();
                owner.SetState<ProcessCosplayShopMainState>();
            }

            public override void OnProc() { }

            public override void OnExit() { }
        }

        /// <summary>
        /// Moves from fitting to the purchase confirm; NextLayer is matched by
        /// ProcessBuyState.OnExit, and confirm step 0 is set once the entrance animation 1 ends.
        /// </summary>
        public class OnCosplayFittingDecisionState : StateModule
        {
            public override void OnEnter()
            {
                var owner = state_machine.owner;
                var cosplay_obj = owner.scene_controller_.cosplay_obj;

                GameSystem.button_controller.NextLayer();
                cosplay_obj.CloseFitting();

                cosplay_obj.OpenConfirm();
                SpecialEventCosplayConfirm confirm_obj = cosplay_obj.confirm_obj;
                confirm_obj.StartCaitlynAnimation(1, () =>
                {
                    confirm_obj.SetStep(0);
                });

                owner.SetState<ProcessBuyState>();
            }

            public override void OnProc() { }

            public override void OnExit() { }
        }

        private class ProcessBuyState : StateModule
        {
            public override void OnEnter() { }

            public override void OnProc() { }

            public override void OnExit()
            {
                GameSystem.button_controller.BackLayer();
            }
        }

        /// <summary>
        /// Checks the costume tickets before buying: fewer tickets than buyTicket pops the layer
        /// just pushed and shows the 25004 text, then OnCosplayBuyCancelState.
        /// </summary>
        public class OnCosplayBuyDecisionState : StateModule
        {
            public override void OnEnter()
            {
                var owner = state_machine.owner;
                var cosplay_obj = owner.scene_controller_.cosplay_obj;

                GameSystem.button_controller.NextLayer();
                var data = cosplay_obj.select_shop_item;
                // The check allows equality: 3 tickets for a price of 3 goes on to the request.
                if (GameSystem.user.item_data.costume_ticket < data.buyTicket)
                {
                    GameSystem.button_controller.BackLayer();
                    state_machine.owner.ShowPopup<OnCosplayBuyCancelState>(25004, false);
                    return;
                }

                // The layer pushed above stays on the stack while the request runs.
                owner.SetState<ProcessConfirmAPIState>();
            }

            public override void OnProc() { }

            public override void OnExit() { }
        }

        /// <summary>
        /// Closes the shop balloon and plays the exit animation 0; its callback pops the layer
        /// pushed here and returns to the shop through OnCosplayFittingCancelState.
        /// </summary>
        public class OnCosplayBuyCancelState : StateModule
        {
            public override void OnEnter()
            {
                var owner = state_machine.owner;
                var cosplay_obj = owner.scene_controller_.cosplay_obj;

                GameSystem.button_controller.NextLayer();
                SpecialEventCosplayConfirm confirm_obj = cosplay_obj.confirm_obj;
                confirm_obj.CloseShopBalloon();
                confirm_obj.StartCaitlynAnimation(0, () =>
                {
                    GameSystem.button_controller.BackLayer();
                    owner.SetState<OnCosplayFittingCancelState>();
                });
            }

            public override void OnProc() { }

            public override void OnExit() { }
        }

        /// <summary>
        /// Buys the selected shop item by equipId, then requests the title release.
        /// </summary>
        private class ProcessConfirmAPIState : StateModule
        {
            public override void OnEnter()
            {
                AgainAPI();
            }

            public override void OnProc() { }

            public override void OnExit() { }

            private void NextState()
            {
                var owner = state_machine.owner;
                owner.SetState<ReleaseTitleAPIState>();
            }

            private void AgainAPI()
            {
                GameSystem.scene_manager.ActiveLoadingIcon(true);

                var owner = state_machine.owner;
                var cosplay_obj = owner.scene_controller_.cosplay_obj;
                var api = new EventCosplayItemBuyAPI(state_machine);
                var param = new EventCosplayItemBuyAPI.PostParam();
                param.buyItemId = cosplay_obj.select_shop_item.equipId;
                api.SetPostParam(param);
                state_machine.StartCoroutine(Request<BaseAPIRequest, EventCosplayItemBuyAPI.ResponseParam>(api));
            }

            /// <summary>
            /// Takes the ticket count from the response, marks the item sold out, and adds its
            /// converted equipment data to the temporary equipment list that GetEquipData later
            /// searches.
            /// </summary>
            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);
                var response = in_response as EventCosplayItemBuyAPI.ResponseParam;

                var owner = state_machine.owner;
                var cosplay_obj = owner.scene_controller_.cosplay_obj;
                GameSystem.user.item_data.costume_ticket = response.cosplayTichet;
                cosplay_obj.SetupTicketNum();
                cosplay_obj.select_shop_item.soldout = 1;

                AppGameData.temporary.equipment_data_list.Add(cosplay_obj.ConvertData(cosplay_obj.select_shop_item, true));
                NextState();
            }

            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);

                if (in_response.code != 0)
                {
                    switch (in_response.code)
                    {
                        // Ticket or purchase refusal: two layers are popped before the popup that
                        // leads to OnCosplayBuyCancelState, which pushes and pops its own.
                        case 25004:
                        case 20104:
                            GameSystem.button_controller.BackLayer();
                            GameSystem.button_controller.BackLayer();
                            state_machine.owner.ShowPopup<OnCosplayBuyCancelState>(in_response.code);
                            break;

                        case 20111:
                        case 20112:
                        case 20041:
                            state_machine.owner.ShowPopup(in_response.code);
                            break;

                        // These codes reset the scene after the popup.
                        case 20019:
                        case 20055:
                        case 20093:
                            state_machine.owner.ShowPopup<ResetState>(in_response.code);
                            break;

                        case 70000:
                        case 70001:
                        case 20063:
                        case 25001:
                            state_machine.owner.ShowPopup<Code70000State>(in_response.code);
                            break;

                        // Unlisted codes enter this state again, which sends the purchase again.
                        default:
                            state_machine.owner.ShowPopup<ProcessConfirmAPIState>(in_response.code);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Fetches the user's titles after a purchase, rebuilds the temporary title list, marks the
        /// cosplay complete and moves the confirm view to step 1.
        /// </summary>
        private class ReleaseTitleAPIState : StateModule
        {
            public override void OnEnter()
            {
                AgainAPI();
            }

            public override void OnProc() { }

            public override void OnExit() { }

            private void NextState()
            {
                var owner = state_machine.owner;
                owner.SetState<ProcessFittingConfirmState>();
            }

            private void AgainAPI()
            {
                GameSystem.scene_manager.ActiveLoadingIcon(true);

                var api = new ReleaseTitleAPI(state_machine);
                state_machine.StartCoroutine(Request<BaseAPIRequest, ReleaseTitleData>(api));
            }

            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);
                var response = in_response as ReleaseTitleData;

                // The list is cleared and rebuilt only when userTitle is present; a null list
                // keeps the old titles.
                if (response.userTitle != null)
                {
                    AppGameData.temporary.degree_list.Clear();

                    for (int i = 0; i < response.userTitle.Count; i++)
                    {
                        var src = response.userTitle[i];
                        var gd = new DegreeData();
                        gd.id = (int)src.degreeId;
                        gd.name = src.degreeName;
                        // Server page and sort are one-based and stored zero-based: page 1 becomes
                        // 0, sort 5 becomes 4.
                        gd.consonant_id = src.page - 1;
                        gd.sort_id = src.sort - 1;
                        gd.explanation = src.explanation;
                        AppGameData.temporary.degree_list.Add(gd);
                    }
                }

                // 称号解放完了表示
                var owner = state_machine.owner;
                var cosplay_obj = owner.scene_controller_.cosplay_obj;
                cosplay_obj.SetCompleteCosplay();

                NextState();
            }

            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);

                if (in_response.code != 0)
                {
                    switch (in_response.code)
                    {

                        case 20111:
                        case 20112:
                        case 20041:
                            state_machine.owner.ShowPopup(in_response.code);
                            break;

                        case 20063:
                        case 20067:
                            state_machine.owner.ShowPopup<Code70000State>(in_response.code);
                            break;

                        default:
                            state_machine.owner.ShowPopup<ReleaseTitleAPIState>(in_response.code);
                            break;
                    }
                }
            }
        }

        private class ProcessFittingConfirmState : StateModule
        {
            public override void OnEnter()
            {
                var owner = state_machine.owner;
                var cosplay_obj = owner.scene_controller_.cosplay_obj;
                SpecialEventCosplayConfirm confirm_obj = cosplay_obj.confirm_obj;
                confirm_obj.SetStep(1);
            }

            public override void OnProc() { }

            public override void OnExit() { }
        }

        /// <summary>
        /// Closes the confirm view after exit animation 0, refreshes the item data and reopens the
        /// shop; the layer pushed here is popped in the callback.
        /// </summary>
        public class BackToCosplayShopListState : StateModule
        {
            public override void OnEnter()
            {
                var owner = state_machine.owner;
                var cosplay_obj = owner.scene_controller_.cosplay_obj;

                GameSystem.button_controller.NextLayer();
                SpecialEventCosplayConfirm confirm_obj = cosplay_obj.confirm_obj;
                confirm_obj.CloseShopBalloon();
                confirm_obj.StartCaitlynAnimation(0, () =>
                {
                    GameSystem.button_controller.BackLayer();
                    cosplay_obj.CloseConfirm();
                    cosplay_obj.RefreshItemData();
                    cosplay_obj.OpenShop();
                    owner.SetState<ProcessCosplayShopMainState>();
                });
            }

            public override void OnProc() { }

            public override void OnExit() { }
        }

        public class OnUpdateAvaterSelectState : StateModule
        {
            public override void OnEnter()
            {
                var owner = state_machine.owner;
                var cosplay_obj = owner.scene_controller_.cosplay_obj;
                SpecialEventCosplayConfirm confirm_obj = cosplay_obj.confirm_obj;
                confirm_obj.SetStep(3);
            }

            public override void OnProc() { }

            public override void OnExit() { }
        }

        /// <summary>
        /// Sends the avatar update for a purchased costume. OnEnter backs up the worn and display
        /// entries for the item's category and writes the target look into both; AgainAPI then
        /// restores one of them according to select_update_avater_type_ and sends equip ids for
        /// both lists.
        /// </summary>
        public class UpdateTitleAPIState : StateModule
        {
            private int backup_id_ = -1;
            private int backup_color_ = -1;
            private int display_backup_id_ = -1;
            private int display_backup_color_ = -1;

            private Academy.CharacterAvatar.AvatarData avatar_data_;
            private Academy.CharacterAvatar.AvatarData display_avatar_data_;

            public override void OnEnter()
            {
                var owner = state_machine.owner;
                var cosplay_obj = owner.scene_controller_.cosplay_obj;
                // The category index is read from the converted shop item and used to index both
                // avatar lists.
                int category = cosplay_obj.ConvertData(cosplay_obj.select_shop_item, true).category;

                SpecialEventCosplayObject.CoodinateAvaterData coodinate_data = cosplay_obj.coodinate_data;

                // とりあえず、書き換えて通信
                avatar_data_ = cosplay_obj.coodinate_data.avatar_list_[category];
                display_avatar_data_ = cosplay_obj.coodinate_data.display_avatar_list_[category];

                // Backups are taken on every entry, including retries, so a failed attempt can
                // restore the values seen at that entry.
                backup_id_ = avatar_data_.avatar_id;
                backup_color_ = avatar_data_.avatar_color_id;
                display_backup_id_ = display_avatar_data_.avatar_id;
                display_backup_color_ = display_avatar_data_.avatar_color_id;

                avatar_data_.avatar_id = coodinate_data.to_reflection_id_;
                avatar_data_.avatar_color_id = coodinate_data.to_reflection_color_;
                display_avatar_data_.avatar_id = coodinate_data.to_reflection_id_;
                display_avatar_data_.avatar_color_id = coodinate_data.to_reflection_color_;

                AgainAPI();
            }

            public override void OnProc() { }

            public override void OnExit() { }

            private void NextState()
            {
                var owner = state_machine.owner;
                owner.SetState<UpdateTitleEndState>();
            }


            private void AgainAPI()
            {
                GameSystem.scene_manager.ActiveLoadingIcon(true);

                var owner = state_machine.owner;
                var api = new UpdateTitleAPI(state_machine);
                var param = new API.TitleData();

                // 戻す
                switch (owner.select_update_avater_type_)
                {
                    case 0:
                        avatar_data_.avatar_id = backup_id_;
                        avatar_data_.avatar_color_id = backup_color_;
                        break;
                    case 1:
                        display_avatar_data_.avatar_id = display_backup_id_;
                        display_avatar_data_.avatar_color_id = display_backup_color_;
                        break;
                    case 2:
                    default:
                        break;
                }

                var cosplay_obj = owner.scene_controller_.cosplay_obj;
                var coodinate_data = cosplay_obj.coodinate_data;
                param.equip = GetEquipData(coodinate_data.avatar_list_);
                param.equipDisplay = GetEquipData(coodinate_data.display_avatar_list_);

                // mufflerFlag mirrors the display avatar's muffler setting as 1 or 0.
                if (GameSystem.user.display_avatar.muffler)
                {
                    param.mufflerFlag = 1;
                }
                else
                {
                    param.mufflerFlag = 0;
                }

                api.SetPostParam(param);

                state_machine.StartCoroutine(Request<API.TitleData, API.UserUpdateTitleData>(api));
            }

            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);
                var owner = state_machine.owner;
                var cosplay_obj = owner.scene_controller_.cosplay_obj;

                var avatars = cosplay_obj.coodinate_data.avatar_list_;
                var display_avatars = cosplay_obj.coodinate_data.display_avatar_list_;

                // On success the coordinate lists are assigned to the user's avatar and display
                // avatar.
                GameSystem.user.avatar.avatars = avatars;
                GameSystem.user.display_avatar.avatars = display_avatars;

                NextState();
            }

            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);

                GameSystem.button_controller.BackLayer();
                GameSystem.scene_manager.ActiveLoadingIcon(false);

                // A failure writes the backed-up id and color back to both entries before deciding
                // the follow-up.
                avatar_data_.avatar_id = backup_id_;
                avatar_data_.avatar_color_id = backup_color_;
                display_avatar_data_.avatar_id = display_backup_id_;
                display_avatar_data_.avatar_color_id = display_backup_color_;

                if (in_response.code != 0)
                {
                    switch ((Common.ErrorCode)in_response.code)
                    {
                        // A temporary server outage enters this state again after the popup, which
                        // backs up and rewrites the entries and resends.
                        case Common.ErrorCode.SERVERTEMPORARILYUNAVAILABLE:

                            state_machine.owner.ShowPopup<UpdateTitleAPIState>(in_response.code);
                            break;
                        // Other codes pop two more layers and go back through
                        // OnCosplayBuyCancelState.
                        default:
                            GameSystem.button_controller.BackLayer();
                            GameSystem.button_controller.BackLayer();
                            state_machine.owner.ShowPopup<OnCosplayBuyCancelState>(in_response.code);
                            break;
                    }
                }
            }

            /// <summary>
            /// Builds one equip id per equip category, in the order GetEquipCategorys returns: the
            /// first equipment of the user's sex whose id, category and color match that avatar
            /// entry, or 0 when none matches.
            /// </summary>
            private List<int> GetEquipData(List<AvatarData> avatar_list)
            {
                var ret = new List<int>();

                var categorys = AvatarUtil.GetEquipCategorys();
                // Filtered once by the user's sex so each category only searches that sex's items.
                var all_list = AppGameData.temporary.equipment_data_list.Where(da => da.sex == GameSystem.user.parameter.sex).ToList();

                foreach (int i in categorys)
                {
                    // The category value is used directly as an index into avatar_list, so the
                    // list must have an entry for every returned category.
                    var data = avatar_list[i];
                    List<EquipmentData> line_list = all_list
                        .Where(da => da.id == data.avatar_id)
                        .Where(da => da.category == AvatarUtil.GetAvatarCategory(data.avatar_category_id))
                        .Where(da => da.color == data.avatar_color_id).ToList();

                    // 0 is sent for a category with no matching equipment.
                    int equip_id = 0;

                    if (line_list.Count > 0)
                    {
                        equip_id = line_list.First().equip_id;
                    }

                    ret.Add(equip_id);
                }

                return ret;
            }
        }

        /// <summary>
        /// Moves the confirm view to step 2 after a successful avatar update.
        /// </summary>
        private class UpdateTitleEndState : StateModule
        {
            public override void OnEnter()
            {
                var owner = state_machine.owner;
                var cosplay_obj = owner.scene_controller_.cosplay_obj;
                SpecialEventCosplayConfirm confirm_obj = cosplay_obj.confirm_obj;
                confirm_obj.SetStep(2);
            }

            public override void OnProc() { }

            public override void OnExit() { }
        }

        #endregion

        #region ディスガイア

        /// <summary>
        /// ディスガイアの情報Setup
        /// </summary>
        public class SetupBRITENIAState : StateModule
        {
            public override void OnEnter()
            {
                var owner = state_machine.owner;

                // After the first load, resets reuse the stored britenia_info_ instead of calling the
                // API again.
                if (owner.is_finished_init_)
                {
                    owner.SetState<AfterSetupBRITENIAState>();
                }
                else
                {
                    state_machine.SetState<EventBRITENIAInfoAPIState>();
                }
            }

            public override void OnProc() { }

            public override void OnExit() { }
        }


        /// <summary>
        /// ディスガイア情報（API）
        /// </summary>
        private class EventBRITENIAInfoAPIState : StateModule
        {
            /// <summary>
            /// Set by the hard error codes; OnProc goes to Code70000State once the popup closes,
            /// checked before the retry flag.
            /// </summary>
            private bool enabled_code70000_popup_ = false;
            private bool enabled_failure_popup_ = false;

            public override void OnEnter()
            {
                AgainAPI();
            }

            public override void OnProc()
            {
                if (enabled_code70000_popup_ && !state_machine.owner.scene_controller_.active_event_popup)
                {
                    state_machine.owner.SetState<Code70000State>();
                    return;
                }

                if (enabled_failure_popup_ && !state_machine.owner.scene_controller_.active_event_popup)
                {
                    AgainAPI();
                    return;
                }
            }

            public override void OnExit() { }

            private void AgainAPI()
            {
                enabled_failure_popup_ = false;

                GameSystem.scene_manager.ActiveLoadingIcon(true);

                var api = new EventBRITENIAInfoAPI(state_machine);
                state_machine.StartCoroutine(Request<BaseAPIRequest, EventBRITENIAInfoAPI.ResponseParam>(api));
            }

            /// <summary>
            /// Stores the response on the owner so later resets can rebuild from it without another
            /// request.
            /// </summary>
            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);
                var response = in_response as EventBRITENIAInfoAPI.ResponseParam;

                var owner = state_machine.owner;
                owner.britenia_info_ = response;
                owner.SetState<AfterSetupBRITENIAState>();
            }

            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);

                if (in_response.code != 0)
                {
                    switch (in_response.code)
                    {
                        case 20111:
                        case 20112:
                        case 20041:
                            state_machine.owner.ShowPopup(in_response.code);
                            break;

                        // These codes leave the event after the popup; 20153 is also in
                        // ShowPopup's out-of-period group.
                        case 70000:
                        case 70001:
                        case 20153:
                            state_machine.owner.ShowPopup(in_response.code);
                            enabled_code70000_popup_ = true;
                            break;

                        default:
                            state_machine.owner.ShowPopup(in_response.code);
                            enabled_failure_popup_ = true;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// ディスガイアの情報Setup後
        /// </summary>
        public class AfterSetupBRITENIAState : StateModule
        {
            public override void OnEnter()
            {
                var owner = state_machine.owner;

                // Builds the BRITENIA screen only on the first load: copies the list into user
                // info, creates the subscribe buttons with OnCompleteLoad as the callback, and
                // sets up the theme list tasks.
                if (!owner.is_finished_init_)
                {
                    GameSystem.user.user_info.user_event_britenia_list = owner.britenia_info_.user_event_britenia_list;

                    // 登録ボタンを生成
                    owner.scene_controller_.subscribe_obj.SetSubscribeButtonState(owner.britenia_info_, OnCompleteLoad);

                    owner.scene_controller_.subscribe_obj.subscribe_theme_list.InitScreenButton();
                    owner.scene_controller_.subscribe_obj.subscribe_theme_list.SetupBRITENIATask(GameSystem.user.user_info.user_event_britenia_list);

                    // Set in this call no matter when the SetSubscribeButtonState callback fires,
                    // so any later entry takes the else branch.
                    owner.is_finished_init_ = true; // シーン再起動では読まない
                }
                else
                {
                    // Later entries skip the rebuild and continue to AfterSetupState straight
                    // away.
                    OnCompleteLoad();
                }
            }
            public override void OnProc() { }
            public override void OnExit() { }

            /// <summary>
            /// シーンセットアップが終了した
            /// </summary>
            private void OnCompleteLoad()
            {
                state_machine.SetState<AfterSetupState>();
            }
        }

        /// <summary>
        /// 最初の挨拶
        /// </summary>
        public class SubscribeMainState : StateModule
        {
            public override void OnEnter()
            {
                var owner = state_machine.owner;
                owner.scene_controller_.subscribe_obj.OpenWebview(OnCloseWebView);
            }

            public override void OnProc() { }

            public override void OnExit() { }

            /// <summary>
            /// If the cached status says the application is in progress, both one-time flags are
            /// cleared and the scene is reset, which sends OneOffSetup back to SetupBRITENIAState
            /// and requests the info again; any other status returns to MainState.
            /// </summary>
            private void OnCloseWebView()
            {
                var owner = state_machine.owner;
                var status = (EventBRITENIAInfoAPI.BRITENIAStatus)owner.britenia_info_.status;
                if (status == EventBRITENIAInfoAPI.BRITENIAStatus.kBRITENIAStatusApplicating)
                {
                    // 申し込み済みならデータを初めから読み込む
                    owner.is_finished_init_ = false;
                    owner.one_off_setup_ = false;
                    owner.SetState<ResetState>();
                }
                else
                {
                    owner.SetState<MainState>();
                }

            }
        }

        /// <summary>
        /// ディスガイア：戦闘準備
        /// </summary>
        public class ProcessBRITENIABattleListState : StateModule
        {
            public override void OnEnter()
            {
                // Opens the BRITENIA battle list: black backdrop, battle teacher entrance, and a
                // talk that keeps the balloon open before the list is shown.
                GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack);

                var owner = state_machine.owner;
                owner.scene_controller_.teachers.battle_panel_enabled = true;
                owner.scene_controller_.teachers.SetBattlePanelPriority();

                owner.talk_data_.talkable_state_ = true;
                owner.talk_data_.auto_close_ = false;
                // auto_close_balloon_ false keeps the balloon up over the list;
                // CloseBRITENIABattleListState closes it later.
                owner.talk_data_.auto_close_balloon_ = false;
                owner.talk_data_.active_main_in_animation_ = false;
                owner.talk_data_.active_battle_in_animation_ = true;
                owner.talk_data_.active_main_out_animation_ = false;
                owner.talk_data_.active_battle_out_animation_ = false;
                owner.talk_data_.selectable_ = false;
                owner.talk_data_.yesnotable_ = false;
                owner.talk_data_.select_reverse_ = false;
                owner.talk_data_.visible_select_now_amethyst_ = false;
                owner.talk_data_.talk_text_bank_base_ = "EVENT_BRITENIA_BATTLE_JACKMAN";
                owner.SetState<ProcessTalkState<OpenBRITENIABattleListState>>();
            }

            public override void OnProc() { }

            public override void OnExit() { }
        }

        /// <summary>
        /// ディスガイア：逮捕リストを表示
        /// </summary>
        private class OpenBRITENIABattleListState : StateModule
        {
            /// <summary>
            /// Opens the list and moves at once to the idle list state, where a row selection or
            /// close arrives through SetState.
            /// </summary>
            public override void OnEnter()
            {
                var owner = state_machine.owner;
                owner.scene_controller_.teachers.SetBattlePanelPriority();
                owner.scene_controller_.battle_list.Open();
                OnOpenList();
            }

            public override void OnProc() { }

            public override void OnExit() { }

            private void OnOpenList()
            {
                var owner = state_machine.owner;
                owner.SetState<BRITENIABattleListMainState>();
            }
        }

        /// <summary>
        /// ディスガイア：逮捕リスト選択中
        /// </summary>
        private class BRITENIABattleListMainState : StateModule
        {
            public override void OnEnter() { }

            public override void OnProc() { }

            public override void OnExit() { }
        }

        /// <summary>
        /// ディスガイア：トップへ戻る
        /// </summary>
        public class CloseBRITENIABattleListState : StateModule
        {
            /// <summary>
            /// Closes the balloon, disables the list's buttons, and after the battle teacher's exit
            /// animation removes the backdrop, closes the list and returns to MainState.
            /// </summary>
            public override void OnEnter()
            {
                var owner = state_machine.owner.scene_controller_;
                owner.balloon_obj.CloseBalloon();
                owner.battle_list.EnabledButtonLayer(false);
                owner.teachers.StartAnimationBattle(0, OnCompleteMove);
            }

            public override void OnProc() { }

            public override void OnExit() { }

            private void OnCompleteMove()
            {
                GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);

                var owner = state_machine.owner;
                owner.scene_controller_.balloon_obj.Close();
                owner.scene_controller_.battle_list.Close();
                owner.SetState<MainState>();
            }
        }

        /// <summary>
        /// ディスガイア：逮捕リスト選択
        /// </summary>
        public class BRITENIABattleListSelectState : StateModule
        {
            /// <summary>
            /// Reads the ticket cost and enemy type for the selected row from event text;
            /// vs_metal_tanpora picks the BATTLE or BATTLE2 key family.
            /// </summary>
            public override void OnEnter()
            {
                var owner = state_machine.owner;
                int select_index = owner.britenia_battle_select_index_;
                Debug.Log("BRITENIABattleListSelectState : select " + select_index);

                if (owner.scene_controller_.vs_metal_tanpora)
                {
                    SetBRITENIABattlePostParam("EVENT_BRITENIA_BATTLE_CONSUME_TICKET_", select_index,
                                          ref owner.britenia_battle_consume_ticket_);

                    SetBRITENIABattlePostParam("EVENT_BRITENIA_BATTLE_ENEMY_TYPE_", select_index,
                                          ref owner.britenia_battle_enemy_type_);

                }
                else
                {
                    SetBRITENIABattlePostParam("EVENT_BRITENIA_BATTLE2_CONSUME_TICKET_", select_index,
                                          ref owner.britenia_battle_consume_ticket_);

                    SetBRITENIABattlePostParam("EVENT_BRITENIA_BATTLE2_ENEMY_TYPE_", select_index,
                                          ref owner.britenia_battle_enemy_type_);
                }

                owner.SetState<ProcessBRITENIAEventBattleState>();
            }

            public override void OnProc() { }

            public override void OnExit() { }

            /// <summary>
            /// Builds the key from the tag and a two-digit index, e.g. index 3 gives "…_03", and
            /// parses the text as an int; text that is not a number makes int.Parse throw.
            /// </summary>
            private void SetBRITENIABattlePostParam(string tag, int index, ref int value)
            {
                var owner = state_machine.owner;
                string text = owner.scene_controller_.GetEventTextBack(tag + index.ToString("D2"));
                value = int.Parse(text);
            }
        }

        /// <summary>
        /// ディスガイア：イベント戦闘処理
        /// </summary>
        private class ProcessBRITENIAEventBattleState : StateModule
        {
            private bool enabled_popup_goto_main_ = false;
            /// <summary>
            /// Checks tickets against the row's cost and either starts a yes/no talk whose text
            /// receives the cost and enemy name, or shows the shortage popup and returns to the
            /// list.
            /// </summary>
            public override void OnEnter()
            {
                GameSystem.button_controller.OutButtonFlagAll();
                var owner = state_machine.owner;
                owner.scene_controller_.teachers.battle_panel_enabled = true;
                owner.scene_controller_.teachers.SetBattlePanelPriority();

                int have_num = GameSystem.user.item_data.event_metal_ticket;
                // A BRITENIA battle can cost more than one ticket, so the check compares against the
                // cost read from text for the selected row, not against 1.
                if (have_num >= owner.britenia_battle_consume_ticket_)
                {
                    owner.talk_data_.talkable_state_ = true;
                    owner.talk_data_.auto_close_ = false;
                    owner.talk_data_.auto_close_balloon_ = false;
                    owner.talk_data_.selectable_ = false;
                    owner.talk_data_.yesnotable_ = true;
                    owner.talk_data_.is_useBattleTicket = true;
                    owner.talk_data_.talk_text_bank_base_ = "EVENT_BRITENIA_BATTLE_READY";

                    string target_evname = null;
                    if (owner.scene_controller_.vs_metal_tanpora)
                    {
                        target_evname = "EVENT_BRITENIA_BATTLE_ENEMY_NAME_";
                    }
                    else
                    {
                        target_evname = "EVENT_BRITENIA_BATTLE2_ENEMY_NAME_";
                    }

                    // Uses the same two-digit suffix as SetBRITENIABattlePostParam, so the shown enemy
                    // name matches the ticket cost and enemy type read for that index.
                    target_evname = target_evname + owner.britenia_battle_select_index_.ToString("D2");
                    string target_name = owner.scene_controller_.GetEventTextBack(target_evname);
                    // Format parameters for the talk: {0} is the ticket cost and {1} the enemy
                    // name.
                    object[] post_param = new object[] {
                        owner.britenia_battle_consume_ticket_,
                        target_name,
                    };
                    owner.talk_data_.talk_text_params_ = post_param;

                    owner.SetState<ProcessTalkState<BRITENIALastMessage>>();
                }
                else
                {
                    // The flag makes OnProc reopen the battle list after the popup instead of
                    // going to MainState.
                    enabled_popup_goto_main_ = true;
                    state_machine.owner.ShowPopup(70005);
                }
            }

            public override void OnProc()
            {
                if (enabled_popup_goto_main_ && !state_machine.owner.scene_controller_.active_event_popup)
                {
                    state_machine.owner.SetState<ProcessBRITENIABattleListState>();
                    return;
                }
            }

            public override void OnExit() { }
        }

        /// <summary>
        /// ディスガイア：最後の挨拶
        /// </summary>
        private class BRITENIALastMessage : StateModule
        {
            /// <summary>
            /// A No answer returns to the battle list; otherwise the balloon is closed and the
            /// battle request is sent.
            /// </summary>
            public override void OnEnter()
            {
                var owner = state_machine.owner;
                var setting = state_machine.owner.talk_data_;
                if (setting.yesnotable_)
                {
                    if (setting.select_result_ == false)
                    {
                        owner.SetState<ProcessBRITENIABattleListState>();
                        return;
                    }
                }

                owner.scene_controller_.balloon_obj.CloseBalloon();
                owner.SetState<BRITENIAEventBattleAPIState>();
            }

            public override void OnProc() { }

            public override void OnExit() { }
        }

        /// <summary>
        /// ディスガイア：戦闘
        /// </summary>
        private class BRITENIAEventBattleAPIState : StateModule
        {
            /// <summary>
            /// Four popup follow-ups, checked in OnProc in this order: hard error to
            /// Code70000State, then shortage back to the battle list, then reset, then retry.
            /// </summary>
            private bool enabled_code70000_popup_ = false;
            private bool enabled_failure_popup_ = false;
            private bool enabled_non_clear_popup_ = false;
            private bool enabled_popup_goto_reset_ = false;

            public override void OnEnter()
            {
                GameSystem.button_controller.OutButtonFlagAll();

                var owner = state_machine.owner;
                owner.scene_controller_.teachers.battle_panel_enabled = true;
                owner.scene_controller_.teachers.SetBattlePanelPriority();

                var setting = state_machine.owner.talk_data_;
                bool is_useTicket = setting.is_useBattleTicket;
                EventBattleAPI(is_useTicket);
            }

            public override void OnProc()
            {
                if (enabled_code70000_popup_ && !state_machine.owner.scene_controller_.active_event_popup)
                {
                    state_machine.owner.SetState<Code70000State>();
                    return;
                }

                if (enabled_non_clear_popup_ && !state_machine.owner.scene_controller_.active_event_popup)
                {
                    state_machine.owner.SetState<ProcessBRITENIABattleListState>();
                    return;
                }

                if (enabled_popup_goto_reset_ && !state_machine.owner.scene_controller_.active_event_popup)
                {
                    state_machine.owner.SetState<ResetState>();
                    return;
                }

                if (enabled_failure_popup_ && !state_machine.owner.scene_controller_.active_event_popup)
                {
                    var setting = state_machine.owner.talk_data_;
                    bool is_useTicket = setting.is_useBattleTicket;
                    EventBattleAPI(is_useTicket);
                    return;
                }
            }

            public override void OnExit() { }

            /// <summary>
            /// Like EventBattleAPIStateBase but the post also carries the selected row's ticket
            /// count and enemy type.
            /// </summary>
            private void EventBattleAPI(bool is_useTicket)
            {
                enabled_failure_popup_ = false;

                GameSystem.scene_manager.ActiveLoadingIcon(true);

                var owner = state_machine.owner;
                StartEventBattleAPI api = new StartEventBattleAPI(state_machine);
                EventBattlePost post = new EventBattlePost();
                post.eventFlag = (uint)owner.scene_controller_.arcana_info.arcanaId;
                post.useType = is_useTicket ? 1u : 2u;
                post.ticketCnt = owner.britenia_battle_consume_ticket_;
                post.enemyType = owner.britenia_battle_enemy_type_;
                api.SetPostParam(post);
                state_machine.StartCoroutine(Request<EventBattlePost, EventBattleResponse>(api));
            }


            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);

                state_machine.owner.SetState<ResultEventBattleState>();
            }

            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);

                if (in_response.code != 0)
                {
                    switch (in_response.code)
                    {
                        case 70000:
                        case 70001:
                        case 20153:
                            state_machine.owner.ShowPopup(in_response.code);
                            enabled_code70000_popup_ = true;
                            break;

                        // Ticket shortage codes return to the battle list after the popup.
                        case 70005:
                        case 70007:
                            state_machine.owner.ShowPopup(in_response.code);
                            enabled_non_clear_popup_ = true;
                            break;

                        case 20111:
                        case 20112:
                        case 20041:
                            state_machine.owner.ShowPopup(in_response.code);
                            break;

                        default:
                            state_machine.owner.ShowPopup(in_response.code);
                            enabled_failure_popup_ = true;
                            break;
                    }
                }
            }
        }

        #endregion

        #region 逮捕ランキング

        /// <summary>
        /// ランキング取得API
        /// </summary>
        private class SetupSortieRankingState : StateModule
        {
            /// <summary>
            /// Loads the user's examine ranking once, builds the default tweet text from up to four
            /// ranked arcana, fills the info label and continues to AfterSetupState, which turns
            /// the loading icon off.
            /// </summary>
            public override void OnEnter()
            {
                AgainAPI();
            }

            public override void OnProc() { }

            public override void OnExit() { }

            private void AgainAPI()
            {
                GameSystem.scene_manager.ActiveLoadingIcon(true);
                var api = new API.EventUserSortieRankingAPI(state_machine);
                state_machine.StartCoroutine(Request<BaseAPIRequest, API.SortieRankingResponse>(api));
            }


            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);

                var response = in_response as SortieRankingResponse;
                Setup(response);
            }

            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);

                if (in_response.code != 0)
                {
                    switch (in_response.code)
                    {
                        case 20111:
                        case 20112:
                        case 20041:
                            state_machine.owner.ShowPopup(in_response.code);
                            break;

                        case 70000:
                        case 70001:
                        case 20063:
                            state_machine.owner.ShowPopup<Code70000State>(in_response.code);
                            break;

                        default:
                            // Unlisted codes enter this state again, which requests again.
                            state_machine.owner.ShowPopup<SetupSortieRankingState>(in_response.code);
                            break;
                    }
                }
            }

            private void Setup(SortieRankingResponse response)
            {
                var owner = state_machine.owner;
                owner.user_ranking_data_ = response;

                // ラベル設定
                string base_text = null;
                // A null or empty ranking picks the not-entered format; GetArcanaName then returns
                // empty strings for all four slots.
                if (response.rankingInfo != null && response.rankingInfo.Count > 0)
                {
                    base_text = owner.scene_controller_.GetEventTextBack("EVENT_EXAMINE_TWEET_ENTERY_FMT");
                }
                else
                {
                    base_text = owner.scene_controller_.GetEventTextBack("EVENT_EXAMINE_TWEET_NOT_ENTERY_FMT");
                }

                StringBuilder arcana_name = new StringBuilder();
                // Up to four entries (indices 0 to 3) are joined; missing ones add empty text, so
                // two ranked arcana give two formatted parts.
                arcana_name.Append(GetArcanaName(response.rankingInfo, 0));
                arcana_name.Append(GetArcanaName(response.rankingInfo, 1));
                arcana_name.Append(GetArcanaName(response.rankingInfo, 2));
                arcana_name.Append(GetArcanaName(response.rankingInfo, 3));
                owner.scene_controller_.SetTweetDefaultText(string.Format(base_text, arcana_name.ToString()));

                owner.scene_controller_.examine_obj.SetInfoLabel(response);

                NextState();
            }

            private void NextState()
            {
                state_machine.owner.SetState<AfterSetupState>();
            }

            private string GetArcanaName(List<SortieRankingInfo> rankingInfo, int index)
            {
                // A null list is treated like an empty one.
                if (rankingInfo != null && rankingInfo.Count > index)
                {
                    // アルカナのデータとSuitを取得
                    ArcanaData arcana_data = GameSystem.arcana_manager.GetArcanaData(rankingInfo[index].arcanaId);
                    string arcana_name = arcana_data.name;
                    string suit_name = GameSystem.arcana_manager.GetSuitData(arcana_data.suit).name;
                    string use_rate = rankingInfo[index].useRate;

                    string base_text = state_machine.owner.scene_controller_.GetEventTextBack("EVENT_EXAMINE_TWEET_ENTERY_ARCANA_FMT");
                    // Arcana text format: {0} name, {1} use rate as sent by the server, {2} suit
                    // name.
                    return string.Format(base_text, arcana_name, use_rate, suit_name);
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// ランキングを開く（自分）
        /// </summary>
        public class OpenSortieRankingUserState : StateModule
        {
            /// <summary>
            /// Opens the user's ranking from the data cached at setup, without a request.
            /// </summary>
            public override void OnEnter()
            {
                var owner = state_machine.owner;

                Setup(owner.user_ranking_data_);
            }

            public override void OnProc() { }

            public override void OnExit() { }

            private void Setup(SortieRankingResponse response)
            {
                var owner = state_machine.owner;
                owner.scene_controller_.examine_obj.OpenRanking(response, false, () =>
                {
                    owner.SetState<SortieRankingMainState>();
                });
            }
        }

        /// <summary>
        /// ランキングを開く（全体）
        /// </summary>
        public class OpenSortieRankingAllState : StateModule
        {
            /// <summary>
            /// Requests the overall ranking every time it is opened; the layer pushed in AgainAPI
            /// is popped on both success and failure.
            /// </summary>
            public override void OnEnter()
            {
                AgainAPI();
            }

            public override void OnProc() { }

            public override void OnExit() { }

            private void AgainAPI()
            {
                GameSystem.scene_manager.ActiveLoadingIcon(true);
                GameSystem.button_controller.NextLayer();

                var api = new API.EventAllSortieRankingAPI(state_machine);
                state_machine.StartCoroutine(Request<BaseAPIRequest, API.SortieRankingResponse>(api));
            }


            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);
                GameSystem.button_controller.BackLayer();

                var response = in_response as SortieRankingResponse;
                Setup(response);
            }

            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);
                GameSystem.button_controller.BackLayer();

                if (in_response.code != 0)
                {
                    switch (in_response.code)
                    {
                        case 20111:
                        case 20112:
                        case 20041:
                            state_machine.owner.ShowPopup(in_response.code);
                            break;

                        case 70000:
                        case 70001:
                        case 20063:
                            state_machine.owner.ShowPopup<Code70000State>(in_response.code);
                            break;

                        default:
                            state_machine.owner.ShowPopup<OpenSortieRankingAllState>(in_response.code);
                            break;
                    }
                }
            }

            private void Setup(SortieRankingResponse response)
            {
                var owner = state_machine.owner;
                // true marks the overall ranking, and the callback enters the ranking idle state
                // once it is open.
                owner.scene_controller_.examine_obj.OpenRanking(response, true, () =>
                {
                    owner.SetState<SortieRankingMainState>();
                });
            }
        }

        /// <summary>
        /// ランキング表示中
        /// </summary>
        private class SortieRankingMainState : StateModule
        {
            public override void OnEnter() { }

            public override void OnProc() { }

            public override void OnExit() { }
        }

        /// <summary>
        /// ランキングを閉じる
        /// </summary>
        public class CloseSortieRankingState : StateModule
        {
            /// <summary>
            /// Closes the ranking and returns to MainState when the close callback fires.
            /// </summary>
            public override void OnEnter()
            {
                var owner = state_machine.owner;
                owner.scene_controller_.examine_obj.CloseRanking(() =>
                {
                    owner.SetState<MainState>();
                });
            }

            public override void OnProc() { }

            public override void OnExit() { }
        }

        #endregion

        #region 逮捕戦闘

        /// <summary>
        /// イベント戦闘（本番）
        /// </summary>
        public class ProcessCannonEventBattleState : StateModule
        {
            /// <summary>
            /// Examine battle: at least one examine challenge ticket starts a yes/no talk;
            /// otherwise vs_cannon_error_ is set so popup 70005 uses the examine shortage text, and
            /// the popup returns to MainState.
            /// </summary>
            public override void OnEnter()
            {
                GameSystem.button_controller.OutButtonFlagAll();
                var owner = state_machine.owner;

                int have_num = GameSystem.user.item_data.event_examine_challenge_ticket;
                if (have_num >= 1)
                {
                    owner.scene_controller_.teachers.SetMainPanelPriority();
                    owner.talk_data_.talkable_state_ = true;
                    owner.talk_data_.auto_close_ = false;
                    owner.talk_data_.selectable_ = false;
                    owner.talk_data_.yesnotable_ = true;
                    owner.talk_data_.is_useBattleTicket = true;
                    owner.talk_data_.talk_text_bank_base_ = "EVENT_BATTLE_READY_IS_USE_EXAMINETICKET";
                    owner.SetState<ProcessTalkState<LastCannonMessage>>();
                }
                else
                {
                    state_machine.owner.vs_cannon_error_ = true;
                    state_machine.owner.ShowPopup<MainState>(70005);
                }
            }

            public override void OnProc() { }

            public override void OnExit() { }
        }

        /// <summary>
        /// 最後の挨拶
        /// </summary>
        private class LastCannonMessage : StateModule
        {
            /// <summary>
            /// A No answer removes the backdrop and returns to MainState; otherwise the cannon
            /// battle request is sent.
            /// </summary>
            public override void OnEnter()
            {
                var owner = state_machine.owner;
                var setting = state_machine.owner.talk_data_;
                if (setting.yesnotable_)
                {
                    if (setting.select_result_ == false)
                    {
                        GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
                        owner.SetState<MainState>();
                        return;
                    }
                }

                owner.SetState<CannonBattleAPIState>();
            }

            public override void OnProc() { }

            public override void OnExit() { }
        }


        private class CannonBattleAPIState : EventBattleAPIStateBase
        {
            /// <summary>
            /// Sets the flag before the request so failure popups use the examine wording, then
            /// requests with event id 190.
            /// </summary>
            public override void Init()
            {
                var owner = state_machine.owner;
                owner.scene_controller_.teachers.SetMainPanelPriority();
                owner.vs_cannon_error_ = true;
                RequestAPI(190);
            }

            /// <summary>
            /// Cleared on any exit, success or error, so later popups return to the default
            /// wording.
            /// </summary>
            public override void Final()
            {
                state_machine.owner.vs_cannon_error_ = false;
            }
        }

        #endregion

        #region 募金活動

        /// <summary>
        /// 募金活動関連の情報初期化
        /// </summary>
        /// <typeparam name="NEXT_STATE"></typeparam>
        private class SetupEventGetTaskClearCountAPIState<NEXT_STATE> : StateModule where NEXT_STATE : StateModule, new()
        {
            private bool enabled_failure_popup_ = false;

            public override void OnEnter()
            {
                AgainAPI();
            }

            public override void OnProc()
            {
                if (enabled_failure_popup_ && !state_machine.owner.scene_controller_.active_event_popup)
                {
                    AgainAPI();
                    return;
                }
            }

            public override void OnExit() { }

            private void AgainAPI()
            {
                enabled_failure_popup_ = false;

                GameSystem.scene_manager.ActiveLoadingIcon(true);

                var api = new EventGetTaskClearCountAPI(state_machine);
                state_machine.StartCoroutine(Request<BaseAPIRequest, EventGetTaskClearCountAPI.ResponseParam>(api));
            }

            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);
                var response = in_response as EventGetTaskClearCountAPI.ResponseParam;

                var owner = state_machine.owner;
                owner.solicitation_total_count_ = response.solicitationTotalCount;
                owner.today_fund_raiging_num_ = response.todayFundRaigingNum;
                // 1 means a donation was already made today; any other value means none.
                owner.today_fund_raiging_flag_ = response.todayFundRaigingFlag == 1;

                owner.scene_controller_.invitation_obj.SetupDonationInfo();
                owner.SetState<NEXT_STATE>();
            }

            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);

                if (in_response.code != 0)
                {
                    switch (in_response.code)
                    {
                        case 20111:
                        case 20112:
                        case 20041:
                            state_machine.owner.ShowPopup(in_response.code);
                            break;

                        case 70000:
                        // Hard errors leave the event through Code70000State; 20125 is also in
                        // ShowPopup's out-of-period group.
                        case 70001:
                        case 20125:
                            state_machine.owner.ShowPopup<Code70000State>(in_response.code);
                            break;

                        default:
                            state_machine.owner.ShowPopup(in_response.code);
                            enabled_failure_popup_ = true;
                            break;
                    }
                }

            }
        }

        /// <summary>
        /// 印刷物集計中
        /// </summary>
        public class ProcessDonationState : StateModule
        {
            private SpecialEventInvitationObject dq_obj_ = null;
            private SpecialEventTeachers teachers_ = null;

            /// <summary>
            /// Opens the donation screen: both teachers are moved sideways, then either the
            /// donation panel opens or a talk explains that the account cannot donate.
            /// </summary>
            public override void OnEnter()
            {
                var owner = state_machine.owner;
                dq_obj_ = owner.scene_controller_.invitation_obj;
                teachers_ = owner.scene_controller_.teachers;

                // 送受信中のメッセージの表示バランスのために教師の座標を変えておく
                {
                    Transform transform = teachers_.current_left_teacher.transform;
                    Vector3 pos = transform.localPosition;
                    AdjustPositionByAspectRatio aspect = teachers_.current_left_teacher.GetComponent<AdjustPositionByAspectRatio>();
                    // The x coordinates -140 and 220 are set first and then passed through each
                    // teacher's AdjustPositionByAspectRatio, which returns the position actually
                    // used.
                    pos.x = -140;
                    transform.localPosition = aspect.GetAdjustPosition(pos);

                    transform = teachers_.current_right_teacher.transform;
                    pos = transform.localPosition;
                    aspect = teachers_.current_right_teacher.GetComponent<AdjustPositionByAspectRatio>();
                    pos.x = 220;
                    transform.localPosition = aspect.GetAdjustPosition(pos);
                }

                teachers_.SetMainPanelPriority();
                teachers_.SetBattlePanelPriority(false);
                // Accounts for which is_enrollment_account is false get the not-donationable talk,
                // which ends in ExitDonationSelectionState.
                if (dq_obj_.is_enrollment_account)
                {
                    dq_obj_.OpenDonation(OnCompleteOpen);
                }
                else
                {
                    owner.talk_data_.talkable_state_ = true;
                    owner.talk_data_.auto_close_ = false;
                    owner.talk_data_.auto_close_balloon_ = true;
                    owner.talk_data_.active_main_in_animation_ = false;
                    owner.talk_data_.active_battle_in_animation_ = false;
                    owner.talk_data_.active_main_out_animation_ = false;
                    owner.talk_data_.active_battle_out_animation_ = false;
                    owner.talk_data_.selectable_ = false;
                    owner.talk_data_.yesnotable_ = false;
                    owner.talk_data_.select_reverse_ = false;
                    owner.talk_data_.visible_select_now_amethyst_ = false;
                    owner.talk_data_.talk_text_bank_base_ = "EVENT_NOT_DONATIONABLE_INFO";
                    owner.SetState<ProcessTalkState<ExitDonationSelectionState>>();
                }
            }

            public override void OnProc() { }

            public override void OnExit()
            {
                dq_obj_ = null;
                teachers_ = null;
            }

            /// <summary>
            /// Runs after the donation panel has opened; today_fund_raiging_flag_ chooses the
            /// first-time or second-time talk before DonationMainState.
            /// </summary>
            private void OnCompleteOpen()
            {
                var owner = state_machine.owner;
                owner.talk_data_.talkable_state_ = true;
                owner.talk_data_.auto_close_ = false;
                owner.talk_data_.auto_close_balloon_ = false;
                owner.talk_data_.active_main_in_animation_ = false;
                owner.talk_data_.active_battle_in_animation_ = false;
                owner.talk_data_.active_main_out_animation_ = false;
                owner.talk_data_.active_battle_out_animation_ = false;
                owner.talk_data_.selectable_ = false;
                owner.talk_data_.yesnotable_ = false;
                owner.talk_data_.select_reverse_ = false;
                owner.talk_data_.visible_select_now_amethyst_ = false;
                if (!owner.today_fund_raiging_flag_)
                {
                    owner.talk_data_.talk_text_bank_base_ = "EVENT_DONATION_INFO";
                }
                else
                {
                    owner.talk_data_.talk_text_bank_base_ = "EVENT_DONATION_SECOND_INFO";
                }
                owner.SetState<ProcessTalkState<DonationMainState>>();
            }
        }

        /// <summary>
        /// マルチ集計中
        /// </summary>
        private class DonationMainState : StateModule
        {
            /// <summary>
            /// Pops the layer pushed by the preceding ProcessTalkState and waits for the user's
            /// donation choice.
            /// </summary>
            public override void OnEnter()
            {
                state_machine.owner.scene_controller_.teachers.SetMainPanelPriority();
                GameSystem.button_controller.BackLayer();
            }

            public override void OnProc() { }

            public override void OnExit() { }
        }

        /// <summary>
        /// 印刷物決定
        /// </summary>
        public class DecisionDonationState : StateModule
        {
            /// <summary>
            /// Closes the donation panel and asks for confirmation; the amount is formatted with
            /// group separators, e.g. 12345 becomes "12,345".
            /// </summary>
            public override void OnEnter()
            {
                var owner = state_machine.owner;

                owner.scene_controller_.invitation_obj.CloseDonation();

                owner.talk_data_.talkable_state_ = true;
                owner.talk_data_.auto_close_ = false;
                owner.talk_data_.auto_close_balloon_ = false;
                owner.talk_data_.active_main_in_animation_ = false;
                owner.talk_data_.active_battle_in_animation_ = false;
                owner.talk_data_.active_main_out_animation_ = false;
                owner.talk_data_.active_battle_out_animation_ = false;
                owner.talk_data_.selectable_ = false;
                owner.talk_data_.yesnotable_ = true;
                owner.talk_data_.select_reverse_ = false;
                owner.talk_data_.visible_select_now_amethyst_ = false;
                owner.talk_data_.talk_text_bank_base_ = "EVENT_DONATION_CONFIRM";
                owner.talk_data_.talk_text_params_ = new object[] { owner.donation_amount_.ToString("#,0") };
                owner.SetState<ProcessTalkState<ResultConfirmDonationState>>();
            }

            public override void OnProc() { }

            public override void OnExit() { }
        }

        /// <summary>
        /// Yes sends the donation; No reopens the donation screen through ProcessDonationState.
        /// </summary>
        private class ResultConfirmDonationState : StateModule
        {
            public override void OnEnter()
            {
                var owner = state_machine.owner;
                owner.scene_controller_.teachers.SetMainPanelPriority();

                if (owner.talk_data_.select_result_)
                {
                    owner.SetState<SetupEventFundRaisingAPIState>();
                }
                else
                {
                    owner.SetState<ProcessDonationState>();
                }
            }

            public override void OnProc() { }

            public override void OnExit() { }
        }

        /// <summary>
        /// 印刷物結果取得
        /// </summary>
        private class SetupEventFundRaisingAPIState : StateModule
        {
            public override void OnEnter()
            {
                // Cleared before sending so ResultDecisionDonationState only sees this request's
                // rewards.
                state_machine.owner.donation_rewards_ = null;
                AgainAPI();
            }

            public override void OnProc() { }

            public override void OnExit() { }

            private void AgainAPI()
            {
                GameSystem.scene_manager.ActiveLoadingIcon(true);

                var api = new EventFundRaisingAPI(state_machine);
                var param = new EventFundRaisingAPI.PostParam();
                // donation_amount_ is cast to uint; a negative amount would wrap to a large value.
                param.fundAmount = (uint)state_machine.owner.donation_amount_;
                api.SetPostParam(param);
                state_machine.StartCoroutine(Request<EventFundRaisingAPI.PostParam, EventFundRaisingAPI.ResponseParam>(api));
            }

            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);

                var response = in_response as EventFundRaisingAPI.ResponseParam;
                var owner = state_machine.owner;
                // Stores the rewards, marks today's donation as done, and writes the returned
                // totalGold into the header money before refreshing the header.
                owner.donation_rewards_ = response;
                owner.today_fund_raiging_flag_ = true;
                GameSystem.user.header_data.user_item_.money = (int)response.totalGold;
                GameSystem.header.SetData(false);

                owner.SetState<ResultDecisionDonationState>();
            }

            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);

                if (in_response.code != 0)
                {
                    switch (in_response.code)
                    {
                        case 20111:
                        case 20112:
                        case 20041:
                            state_machine.owner.ShowPopup(in_response.code);
                            break;

                        // These codes close the donation flow after the popup.
                        case 20126:
                        case 20127:
                            state_machine.owner.ShowPopup<ExitDonationSelectionState>(in_response.code);
                            break;

                        case 70000:
                        case 70001:
                        case 20125:
                            state_machine.owner.ShowPopup<Code70000State>(in_response.code);
                            break;

                        default:
                            state_machine.owner.ShowPopup<SetupEventFundRaisingAPIState>(in_response.code);
                            break;
                    }
                }

            }
        }

        private class ResultDecisionDonationState : StateModule
        {
            private bool enable_exit_ = false;

            /// <summary>
            /// With rewards, a talk leads to the reward button state; without them, the screen
            /// fades out and OnProc continues once it is black.
            /// </summary>
            public override void OnEnter()
            {
                var owner = state_machine.owner;
                if (owner.donation_rewards_.presentList != null && owner.donation_rewards_.presentList.Count > 0)
                {
                    owner.scene_controller_.teachers.SetMainPanelPriority();
                    owner.talk_data_.talkable_state_ = true;
                    owner.talk_data_.auto_close_ = false;
                    owner.talk_data_.auto_close_balloon_ = false;
                    owner.talk_data_.selectable_ = false;
                    owner.talk_data_.yesnotable_ = false;
                    owner.talk_data_.talk_text_bank_base_ = "EVENT_DONATION_REWARD";
                    owner.SetState<ProcessTalkState<DonationSpRewardMainState>>();
                }
                else
                {
                    owner.scene_controller_.teachers.SetMainPanelPriority();
                    owner.talk_data_.talkable_state_ = true;
                    owner.talk_data_.auto_close_ = false;
                    owner.talk_data_.selectable_ = false;
                    owner.talk_data_.yesnotable_ = false;
                    owner.talk_data_.talk_text_bank_base_ = "EVENT_DONATION_FINISH";
                    GameSystem.fade_controller.FadeOut(0, 1.0f, 0.3f);
                    enable_exit_ = true;
                }
            }

            public override void OnProc()
            {
                // Waits until the fade is done and alpha is exactly 1.0; the flag is cleared first
                // so the transition fires only once.
                if (enable_exit_ && !GameSystem.fade_controller.IsFade() && GameSystem.fade_controller.FadeAlpha() == 1.0f)
                {
                    enable_exit_ = false;
                    // Fetches the counts again before leaving, so the next visit shows today's
                    // totals.
                    state_machine.owner.SetState<SetupEventGetTaskClearCountAPIState<ExitDonationSelectionState>>();
                }
            }

            public override void OnExit() { }
        }

        /// <summary>
        /// 印刷物報酬受け取り表示
        /// </summary>
        private class DonationSpRewardMainState : StateModule
        {
            /// <summary>
            /// Shows the reward button; DecisionDonationSpRewardState continues when it is pressed.
            /// </summary>
            public override void OnEnter()
            {
                var owner = state_machine.owner;
                owner.scene_controller_.teachers.SetMainPanelPriority();
                owner.scene_controller_.invitation_obj.donation_sp_reward_button_.gameObject.SetActive(true);
                owner.scene_controller_.invitation_obj.donation_sp_reward_button_.ResetLayer();
            }

            public override void OnProc() { }

            public override void OnExit() { }
        }

        /// <summary>
        /// 印刷物報酬受け取り決定
        /// </summary>
        public class DecisionDonationSpRewardState : StateModule
        {
            /// <summary>
            /// Closes the balloon, takes the button out of its layer and plays the shine before the
            /// reward popup.
            /// </summary>
            public override void OnEnter()
            {
                state_machine.owner.scene_controller_.balloon_obj.CloseBalloon();
                state_machine.owner.scene_controller_.invitation_obj.donation_sp_reward_button_.OutLayer();
                state_machine.StartCoroutine(Sync());
            }

            public override void OnProc() { }

            public override void OnExit() { }

            public IEnumerator Sync()
            {
                yield return state_machine.StartCoroutine(state_machine.owner.PlayButtonEffect());
                state_machine.owner.SetState<ResultDonationSpRewardState>();
            }
        }

        /// <summary>
        /// 印刷物報酬受け取り結果
        /// </summary>
        private class ResultDonationSpRewardState : StateModule
        {
            public override void OnEnter()
            {
                state_machine.owner.scene_controller_.teachers.SetMainPanelPriority(102);
                state_machine.StartCoroutine(Sync());
            }

            public override void OnProc() { }

            public override void OnExit() { }

            /// <summary>
            /// Shows up to two reward names in the EVENT_GET_SP_REWARD text, fades to black, sends
            /// a CSLog entry, then fetches the counts again and leaves the donation flow.
            /// </summary>
            private IEnumerator Sync()
            {
                EventFundRaisingAPI.ResponseParam bonus_data = state_machine.owner.donation_rewards_;
                if (bonus_data != null)
                {
                    var presentList = bonus_data.presentList;
                    if (presentList != null)
                    {
                        string text = string.Empty;
                        text = state_machine.owner.GetEventTextBack("EVENT_GET_SP_REWARD");
                        // When the returned text equals the key itself, formatting is skipped and
                        // that text is shown as it is.
                        if (text != "EVENT_GET_SP_REWARD")
                        {
                            // Fixed two slots for {0} and {1}: one reward leaves {1} empty, and
                            // rewards past the second are not shown.
                            string[] reward_text = new string[] { string.Empty, string.Empty };
                            for (int i = 0; i < presentList.Count && i < reward_text.Length; i++)
                            {
                                reward_text[i] = presentList[i].rewardName;
                            }

                            text = string.Format(text, reward_text[0], reward_text[1]);
                        }
                        CRI.AtomAudioPlayer.Play("EVENT_REWARD_POPUP");
                        state_machine.owner.scene_controller_.SetPopup(text);
                        while (state_machine.owner.scene_controller_.active_event_popup)
                        {
                            yield return 0;
                        }
                    }
                }

                // Waits for the fade-out to finish before the CSLog request so the teardown in
                // ResetState happens on a black screen.
                GameSystem.fade_controller.FadeOut(0, 1.0f, 0.3f);
                while (GameSystem.fade_controller.IsFade() || GameSystem.fade_controller.FadeAlpha() < 1.0f)
                {
                    yield return 0;
                }

                state_machine.owner.csLogType = (int)CSLogAPI.NotifyCSLogType.CampaignBonusMain;
                state_machine.SetState<CSLogAPIState<SetupEventGetTaskClearCountAPIState<ExitDonationSelectionState>>>();
            }
        }

        /// <summary>
        /// 印刷物選択を抜ける
        /// </summary>
        public class ExitDonationSelectionState : StateModule
        {
            /// <summary>
            /// Clears the fund-raising rewards and resets the scene.
            /// </summary>
            public override void OnEnter()
            {
                var owner = state_machine.owner;
                owner.donation_rewards_ = null;
                owner.SetState<ResetState>();
            }

            public override void OnProc() { }

            public override void OnExit() { }
        }

        /// <summary>
        /// Opens the invitation print object on a black backdrop, one frame after activating it,
        /// and enters PrintMainState from the open callback.
        /// </summary>
        public class ProcessPrintState : StateModule
        {
            public override void OnEnter()
            {
                state_machine.StartCoroutine(OpenCoroutine());
            }
            public override void OnProc() { }
            public override void OnExit() { }

            private IEnumerator OpenCoroutine()
            {
                var owner = state_machine.owner;
                SpecialEventPrintObject print_obj = owner.scene_controller_.invitation_obj.print_obj;

                GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack);

                print_obj.gameObject.SetActive(true);

                yield return 0;

                print_obj.Open(OnOpen);
            }

            private void OnOpen()
            {
                state_machine.owner.SetState<PrintMainState>();
            }
        }

        /// <summary>
        /// Registers a close callback on the print object while active and removes it on exit, so a
        /// late close cannot reach this state afterwards.
        /// </summary>
        private class PrintMainState : StateModule
        {
            private SpecialEventInvitationObject dq_obj_ = null;

            public override void OnEnter()
            {
                var owner = state_machine.owner;
                dq_obj_ = owner.scene_controller_.invitation_obj;
                dq_obj_.print_obj.SetCloseCallback(OnClosed);
            }

            public override void OnProc() { }

            public override void OnExit()
            {
                dq_obj_.print_obj.SetCloseCallback(null);
                dq_obj_ = null;
            }

            private void OnClosed()
            {
                GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);

                // The uint count is cast to int for the comparison; counts above int.MaxValue
                // become negative.
                int progress = (int)state_machine.owner.solicitation_total_count_;
                // Below the achievement count, the counts are fetched again before MainState;
                // otherwise the buttons are unlocked and MainState is entered directly.
                if (progress < state_machine.owner.scene_controller_.invitation_obj.print_obj.achievement_count)
                {
                    GameSystem.button_controller.OutButtonFlagAll();
                    state_machine.owner.SetState<SetupEventGetTaskClearCountAPIState<MainState>>();
                }
                else
                {
                    GameSystem.button_controller.ResetButtonFlagAll();
                    state_machine.owner.SetState<MainState>();
                }
            }
        }


        #endregion

        #region 今日子イベント

        /// <summary>
        /// 今日子イベントの情報を取得する
        /// </summary>
        private class SetupLonelinessState : StateModule
        {
            /// <summary>
            /// Loads loneliness event info and lets the loneliness object build its display before
            /// AfterSetupState; the loading icon stays on until that build ends.
            /// </summary>
            public override void OnEnter()
            {
                Debug.Log("SetupLonelinessState");
                AgainAPI();
            }
            public override void OnProc() { }
            public override void OnExit() { }

            private void AgainAPI()
            {
                GameSystem.scene_manager.ActiveLoadingIcon(true);
                var api = new EventLonelinessInfoAPI(state_machine);
                state_machine.StartCoroutine(Request<BaseAPIRequest, API.EventLonelinessInfoAPI.Response>(api));
            }


            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);

                var response = in_response as API.EventLonelinessInfoAPI.Response;
                Setup(response);
            }

            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);

                if (in_response.code != 0)
                {
                    switch (in_response.code)
                    {
                        case 20111:
                        case 20112:
                        case 20041:
                            state_machine.owner.ShowPopup(in_response.code);
                            break;

                        // These codes leave the event through Code70000State.
                        case 70000:
                        case 70001:
                        case 20063:
                        case 20162:
                        case 70010:
                            state_machine.owner.ShowPopup<Code70000State>(in_response.code);
                            break;

                        default:
                            state_machine.owner.ShowPopup<SetupLonelinessState>(in_response.code);
                            break;
                    }
                }
            }

            private void Setup(API.EventLonelinessInfoAPI.Response response)
            {
                state_machine.StartCoroutine(SetupBanner(response));
            }

            private IEnumerator SetupBanner(API.EventLonelinessInfoAPI.Response response)
            {
                var owner = state_machine.owner;

                yield return state_machine.StartCoroutine(owner.scene_controller_.loneliness_obj.SetupForAPIResponse(response));

                GameSystem.scene_manager.ActiveLoadingIcon(false);
                owner.SetState<AfterSetupState>();
                yield return 0;
            }
        }

        #endregion

        #region 年始イベント

        /// <summary>
        /// 年始のイベントの情報を取得する
        /// </summary>
        private class SetupNewYearState : StateModule
        {
            /// <summary>
            /// Loads new-year info: forBuyFlag == 1 activates the main button and useGold becomes
            /// the donation amount; the unique button is set up before AfterSetupState.
            /// </summary>
            public override void OnEnter()
            {
                Debug.Log("SetupNewYearState");
                AgainAPI();
            }
            public override void OnProc() { }
            public override void OnExit() { }

            private void AgainAPI()
            {
                GameSystem.scene_manager.ActiveLoadingIcon(true);
                var api = new EventNewYearInfoAPI(state_machine);
                state_machine.StartCoroutine(Request<API.EventNewYearInfoAPI.RequestParam, API.EventNewYearInfoAPI.ResponseParam>(api));
            }

            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);
                var response = in_response as API.EventNewYearInfoAPI.ResponseParam;
                Setup(response.forBuyFlag == 1, response.useGold);
            }

            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);

                if (in_response.code != 0)
                {
                    switch (in_response.code)
                    {
                        case 20111:
                        case 20112:
                        case 20041:
                            state_machine.owner.ShowPopup(in_response.code);
                            break;

                        case 70000:
                        case 70001:
                        case 25001:
                        case 70009:
                            state_machine.owner.ShowPopup<Code70000State>(in_response.code);
                            break;

                        // These codes go through ExitNewYearPresentState to ResetState; since
                        // one_off_setup_ is already set, that reset does not send this request
                        // again.
                        case 20156:
                        case 25005:
                            state_machine.owner.ShowPopup<ExitNewYearPresentState>(in_response.code);
                            break;

                        default:
                            state_machine.owner.ShowPopup<SetupNewYearState>(in_response.code);
                            break;
                    }
                }
            }

            private void Setup(bool active_button, int amount)
            {
                var owner = state_machine.owner;
                owner.is_active_main_button_ = active_button;
                owner.donation_amount_ = amount;
                state_machine.StartCoroutine(SetActiveUniqueButton());
            }

            private IEnumerator SetActiveUniqueButton()
            {
                var owner = state_machine.owner;

                yield return state_machine.StartCoroutine(owner.scene_controller_.SetActiveUniqueButton(owner.is_active_main_button_));

                GameSystem.scene_manager.ActiveLoadingIcon(false);
                owner.SetState<AfterSetupState>();
            }

        }

        /// <summary>
        /// 募金通知
        /// </summary>
        public class StartNewYearDonationState : StateModule
        {
            /// <summary>
            /// With the main button active, asks for confirmation with the amount as {0}; otherwise
            /// shows the already-donated text and returns to MainState when the popup closes.
            /// </summary>
            public override void OnEnter()
            {
                var owner = state_machine.owner;

                if (owner.scene_controller_.main_button.active_button)
                {
                    // Fixed depth 201 for the main button panel during the talk; ResetState
                    // restores the saved depth later.
                    owner.scene_controller_.main_button_panel.depth = 201;

                    owner.scene_controller_.teachers.SetMainPanelPriority();
                    owner.talk_data_.talkable_state_ = true;
                    owner.talk_data_.auto_close_ = false;
                    owner.talk_data_.auto_close_balloon_ = false;
                    owner.talk_data_.selectable_ = false;
                    owner.talk_data_.yesnotable_ = true;
                    owner.talk_data_.select_reverse_ = false;
                    owner.talk_data_.visible_select_now_amethyst_ = false;
                    owner.talk_data_.talk_text_bank_base_ = "EVENT_NEW_YEAR_CONFIRM";
                    owner.talk_data_.talk_text_params_ = new object[] { owner.donation_amount_ };
                    owner.SetState<ProcessTalkState<ResultConfirmNewYearDonationState>>();
                }
                else
                {
                    string text = owner.scene_controller_.GetEventTextBack("EVENT_ALREADY_NEW_YEAR_DONATION");
                    owner.scene_controller_.SetPopup(text, f =>
                    {
                        owner.SetState<MainState>();
                    });
                }
            }

            public override void OnProc() { }

            public override void OnExit() { }
        }

        /// <summary>
        /// Yes sends the donation; No leaves through ExitNewYearPresentState.
        /// </summary>
        private class ResultConfirmNewYearDonationState : StateModule
        {
            public override void OnEnter()
            {
                var owner = state_machine.owner;
                owner.scene_controller_.teachers.SetMainPanelPriority();

                if (owner.talk_data_.select_result_)
                {
                    owner.SetState<NewYearDonationAPIState>();
                }
                else
                {
                    owner.SetState<ExitNewYearPresentState>();
                }
            }

            public override void OnProc() { }

            public override void OnExit() { }
        }

        private class NewYearDonationAPIState : StateModule
        {
            /// <summary>
            /// Sends the new-year request with fundAmount set, takes the presents, lowers the
            /// header money by the amount, then shows the rewards or leaves.
            /// </summary>
            public override void OnEnter()
            {
                AgainAPI();
            }

            public override void OnProc() { }

            public override void OnExit() { }

            private void NextState()
            {
                var owner = state_machine.owner;
                // Non-empty presents run the reward talk and effect before the exit state;
                // otherwise the flow leaves straight away.
                if (owner.present_list_ != null && owner.present_list_.Count > 0)
                {
                    owner.scene_controller_.teachers.SetMainPanelPriority();
                    owner.talk_data_.talkable_state_ = true;
                    owner.talk_data_.auto_close_ = false;
                    owner.talk_data_.selectable_ = false;
                    owner.talk_data_.yesnotable_ = false;
                    owner.talk_data_.talk_text_bank_base_ = "EVENT_NEW_YEAR_REWARD";
                    owner.SetState<ProcessTalkState<GetPresentEffectState<ExitNewYearPresentState>>>();
                }
                else
                {
                    state_machine.owner.SetState<ExitNewYearPresentState>();
                }
            }

            private void AgainAPI()
            {
                GameSystem.scene_manager.ActiveLoadingIcon(true);
                var api = new EventNewYearInfoAPI(state_machine);
                var param = new EventNewYearInfoAPI.RequestParam();
                param.fundAmount = state_machine.owner.donation_amount_;
                api.SetPostParam(param);
                state_machine.StartCoroutine(Request<API.EventNewYearInfoAPI.RequestParam, API.EventNewYearInfoAPI.ResponseParam>(api));
            }

            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);
                var response = in_response as EventNewYearInfoAPI.ResponseParam;
                state_machine.owner.present_list_ = response.presentList;

                // The header money is lowered on the client by the donated amount: 3000 gives
                // IncreaseMoneyNum(-3000).
                GameSystem.header.IncreaseMoneyNum(-state_machine.owner.donation_amount_);

                NextState();
            }

            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);

                if (in_response.code != 0)
                {
                    switch (in_response.code)
                    {
                        case 20111:
                        case 20112:
                        case 20041:
                            state_machine.owner.ShowPopup(in_response.code);
                            break;

                        case 70000:
                        case 70001:
                        case 25001:
                        case 70009:
                            state_machine.owner.ShowPopup<Code70000State>(in_response.code);
                            break;

                        // These codes end the flow through the exit state after the popup.
                        case 20156:
                        case 25005:
                            state_machine.owner.ShowPopup<ExitNewYearPresentState>(in_response.code);
                            break;

                        default:
                            state_machine.owner.ShowPopup<NewYearDonationAPIState>(in_response.code);
                            break;
                    }
                }
            }



        }



        /// <summary>
        /// 報酬受け取り演出を抜ける（年始）
        /// </summary>
        public class ExitNewYearPresentState : StateModule
        {
            /// <summary>
            /// Common exit for the new-year flow; it only hands over to ResetState.
            /// </summary>
            public override void OnEnter()
            {
                var owner = state_machine.owner;
                owner.SetState<ResetState>();
            }

            public override void OnProc() { }

            public override void OnExit() { }
        }

        #endregion

        #region 集計

        /// <summary>
        /// ジャックイベントの情報を取得する
        /// </summary>
        private class SetupTotalingState : StateModule
        {
            /// <summary>
            /// Loads the user's Jackman ranking once, stores it for later openings, sets the info
            /// label and continues to AfterSetupState.
            /// </summary>
            public override void OnEnter()
            {
                AgainAPI();
            }
            public override void OnProc() { }
            public override void OnExit() { }

            private void AgainAPI()
            {
                GameSystem.scene_manager.ActiveLoadingIcon(true);
                var api = new EventJackmanRankingUserAPI(state_machine);
                state_machine.StartCoroutine(
                    Request<BaseAPIRequest, API.EventJackmanRankingUserAPI.Response>(api));
            }

            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);

                var response = in_response as API.EventJackmanRankingUserAPI.Response;
                Setup(response);
            }

            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);

                if (in_response.code != 0)
                {
                    switch (in_response.code)
                    {
                        case 20111:
                        case 20112:
                        case 20041:
                            state_machine.owner.ShowPopup(in_response.code);
                            break;

                        // These codes, 102 included, leave the event through Code70000State.
                        case 70000:
                        case 70001:
                        case 102:
                        case 20063:
                            state_machine.owner.ShowPopup<Code70000State>(in_response.code);
                            break;

                        default:
                            state_machine.owner.ShowPopup<SetupTotalingState>(in_response.code);
                            break;
                    }
                }
            }

            private void Setup(API.EventJackmanRankingUserAPI.Response response)
            {
                var owner = state_machine.owner;
                owner.user_totaling_data_ = response;
                owner.scene_controller_.totaling_obj.SetInfoLabel(response);

                NextState();
            }

            private void NextState()
            {
                state_machine.owner.SetState<AfterSetupState>();
            }
        }

        /// <summary>
        /// ランキングを開く
        /// </summary>
        public class OpenTotalingRankingState : StateModule
        {
            /// <summary>
            /// Opens the ranking with the data cached at setup and enters the idle state from the
            /// open callback.
            /// </summary>
            public override void OnEnter()
            {
                Setup();
            }

            public override void OnProc() { }

            public override void OnExit() { }

            private void Setup()
            {
                var owner = state_machine.owner;
                owner.scene_controller_.totaling_obj.OpenRanking(owner.user_totaling_data_, () =>
                {
                    owner.SetState<TotalingRankingMainState>();
                });
            }
        }

        /// <summary>
        /// ランキング表示中
        /// </summary>
        private class TotalingRankingMainState : StateModule
        {
            public override void OnEnter() { }

            public override void OnProc() { }

            public override void OnExit() { }
        }

        /// <summary>
        /// ランキングを閉じる
        /// </summary>
        public class CloseTotalingRankingState : StateModule
        {
            /// <summary>
            /// Closes the ranking and returns to MainState from the close callback.
            /// </summary>
            public override void OnEnter()
            {
                var owner = state_machine.owner;
                owner.scene_controller_.totaling_obj.CloseRanking(() =>
                {
                    owner.SetState<MainState>();
                });
            }

            public override void OnProc() { }

            public override void OnExit() { }
        }


        /// <summary>
        /// 集計戦闘（本番）
        /// </summary>
        public class ProcessJackmanEventBattleState : StateModule
        {
            /// <summary>
            /// Jackman battle: at least one Jackman challenge ticket starts a yes/no talk;
            /// otherwise vs_jackman_error_ is set so popup 70005 uses the totaling shortage text,
            /// and the popup returns to MainState.
            /// </summary>
            public override void OnEnter()
            {
                GameSystem.button_controller.OutButtonFlagAll();
                var owner = state_machine.owner;

                int have_num = GameSystem.user.item_data.jackman_challenge_ticket;
                if (have_num >= 1)
                {
                    owner.scene_controller_.teachers.SetMainPanelPriority();
                    owner.talk_data_.talkable_state_ = true;
                    owner.talk_data_.auto_close_ = false;
                    owner.talk_data_.selectable_ = false;
                    owner.talk_data_.yesnotable_ = true;
                    owner.talk_data_.is_useBattleTicket = true;
                    owner.talk_data_.talk_text_bank_base_ = "EVENT_BATTLE_READY_VS_JACKMAN";
                    owner.SetState<ProcessTalkState<LastJackmanMessage>>();
                }
                else
                {
                    state_machine.owner.vs_jackman_error_ = true;
                    state_machine.owner.ShowPopup<MainState>(70005);
                }
            }

            public override void OnProc() { }

            public override void OnExit() { }
        }

        /// <summary>
        /// 最後の挨拶
        /// </summary>
        private class LastJackmanMessage : StateModule
        {
            /// <summary>
            /// A No answer removes the backdrop and returns to MainState; otherwise the Jackman
            /// battle request is sent.
            /// </summary>
            public override void OnEnter()
            {
                var owner = state_machine.owner;
                var setting = state_machine.owner.talk_data_;
                if (setting.yesnotable_)
                {
                    if (setting.select_result_ == false)
                    {
                        GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
                        owner.SetState<MainState>();
                        return;
                    }
                }

                owner.SetState<JackmanBattleAPIState>();
            }

            public override void OnProc() { }

            public override void OnExit() { }
        }


        private class JackmanBattleAPIState : EventBattleAPIStateBase
        {
            /// <summary>
            /// Sets the flag so failure popups use the Jackman wording, then requests with event id
            /// 211.
            /// </summary>
            public override void Init()
            {
                state_machine.owner.vs_jackman_error_ = true;
                RequestAPI(211);
            }

            /// <summary>
            /// Cleared on any exit so later popups return to the default wording.
            /// </summary>
            public override void Final()
            {
                state_machine.owner.vs_jackman_error_ = false;
            }
        }

        #endregion

        #region 投票イベント

        /// <summary>
        /// 投票開始
        /// </summary>
        private class SetupVoteState : StateModule
        {
            /// <summary>
            /// Vote setup simply runs the setup data request with AfterSetupState as the next
            /// state.
            /// </summary>
            public override void OnEnter()
            {
                Debug.Log("SetupVoteState");
                state_machine.owner.SetState<SetupEventDataAPIState<AfterSetupState>>();
            }
            public override void OnProc() { }
            public override void OnExit() { }
        }

        /// <summary>
        /// Loads vote setup data into the owner, sets up the unique button from
        /// is_active_main_button_, then moves to NEXT_STATE; the loading icon stays on until the
        /// button is ready.
        /// </summary>
        private class SetupEventDataAPIState<NEXT_STATE> : StateModule where NEXT_STATE : StateModule, new()
        {
            private bool enabled_failure_popup_ = false;

            public override void OnEnter()
            {
                AgainAPI();
            }
            public override void OnProc()
            {
                if (enabled_failure_popup_ && !state_machine.owner.scene_controller_.active_event_popup)
                {
                    AgainAPI();
                    return;
                }
            }
            public override void OnExit() { }

            private void AgainAPI()
            {
                enabled_failure_popup_ = false;

                GameSystem.scene_manager.ActiveLoadingIcon(true);
                var api = new EventSetupDataAPI(state_machine);
                state_machine.StartCoroutine(Request<BaseAPIRequest, API.EventSetupDataAPI.Response>(api));
            }


            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);

                var owner = state_machine.owner;
                var response = in_response as API.EventSetupDataAPI.Response;
                API.EventVoteSetupData data = response.userInfoResponse;
                // A missing userInfoResponse gives an empty reward queue, zero votes and an
                // inactive button, so AfterSetupState goes to MainState.
                if (data != null)
                {
                    owner.rewards_vote_total_list_ = data.rewardsByVoteTotal;
                    owner.vote_total_num_ = data.selfVoteTotalNumber;
                    owner.is_active_main_button_ = data.isEventOpen;
                    // The open contest id is handed to the contest object for later reward
                    // display.
                    owner.scene_controller_.contest_obj.contest_number = data.openContestEventId;
                }
                else
                {
                    owner.rewards_vote_total_list_ = new List<API.EventVoteRewards>();
                    owner.vote_total_num_ = 0;
                    owner.is_active_main_button_ = false;
                }
                state_machine.StartCoroutine(SetActiveUniqueButton());
            }

            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);

                if (in_response.code != 0)
                {
                    switch (in_response.code)
                    {
                        case 20111:
                        case 20112:
                        case 20041:
                            state_machine.owner.ShowPopup(in_response.code);
                            break;

                        case 70000:
                        case 70001:
                            state_machine.owner.ShowPopup<Code70000State>(in_response.code);
                            break;

                        default:
                            state_machine.owner.ShowPopup(in_response.code);
                            enabled_failure_popup_ = true;
                            break;
                    }
                }

            }

            private IEnumerator SetActiveUniqueButton()
            {
                var owner = state_machine.owner;

                yield return state_machine.StartCoroutine(owner.scene_controller_.SetActiveUniqueButton(owner.is_active_main_button_));

                GameSystem.scene_manager.ActiveLoadingIcon(false);
                owner.SetState<NEXT_STATE>();
            }
        }

        /// <summary>
        /// 投票ボタンを押された
        /// </summary>
        public class StartVoteSelectionState : StateModule
        {
            private bool active_popup = false;
            /// <summary>
            /// Vote button: with an active button, starts building the vote book without waiting,
            /// runs the attention talk, loads the vote list and opens the selection; otherwise
            /// shows why voting is unavailable and returns to MainState.
            /// </summary>
            public override void OnEnter()
            {
                GameSystem.button_controller.OutButtonFlagAll();

                var owner = state_machine.owner;

                SpecialEventMainButton main_button = owner.scene_controller_.main_button;

                if (main_button.active_button)
                {
                    // Not awaited; VoteSelectionMainState later waits for is_init_vote before
                    // opening the book.
                    state_machine.StartCoroutine(main_button.SetupVoteSelection());
                    owner.scene_controller_.teachers.SetMainPanelPriority();
                    owner.talk_data_.talkable_state_ = true;
                    owner.talk_data_.auto_close_ = true;
                    owner.talk_data_.selectable_ = false;
                    owner.talk_data_.yesnotable_ = false;
                    // The main teacher leaves at the end of the attention talk, and auto_close_
                    // closes the balloon and backdrop before the vote list request.
                    owner.talk_data_.active_main_out_animation_ = true;
                    owner.talk_data_.talk_text_bank_base_ = "EVENT_CONTEST_ATTENTION";
                    owner.SetState<ProcessTalkState<VoteInfoAPIState<VoteSelectionMainState>>>();
                }
                else if (!owner.is_active_main_button_)
                {
                    string text = state_machine.owner.GetEventTextBack("EVENT_NOT_OPEN_VOTE_SYSTEM");
                    owner.scene_controller_.SetPopup(text);
                    active_popup = true;
                }
                else
                {
                    string text = state_machine.owner.GetEventTextBack("EVENT_SHORTAGE_CONTEST_TICKET");
                    owner.scene_controller_.SetPopup(text);
                    active_popup = true;
                }
            }

            public override void OnProc()
            {
                if (active_popup && !state_machine.owner.scene_controller_.active_event_popup)
                {
                    state_machine.owner.SetState<MainState>();
                    return;
                }
            }

            public override void OnExit() { }
        }

        /// <summary>
        /// 投票選択から抜けた
        /// </summary>
        public class ExitVoteSelectionState : StateModule
        {
            /// <summary>
            /// Clears the vote result and reward fields (vote_list_ and vote_total_num_ are kept)
            /// and resets the scene.
            /// </summary>
            public override void OnEnter()
            {
                var owner = state_machine.owner;

                owner.event_special_bonus_data_ = null;
                owner.vote_result_data_ = null;
                owner.rewards_vote_total_list_ = null;
                owner.current_total_reward_data_ = null;
                owner.decided_total_reward_id_ = 0;
                owner.SetState<ResetState>();
            }

            public override void OnProc() { }

            public override void OnExit() { }
        }

        /// <summary>
        /// 投票アルカナリストを取得する
        /// </summary>
        private class VoteInfoAPIState<NEXT_STATE> : StateModule where NEXT_STATE : StateModule, new()
        {
            private bool enabled_failure_popup_ = false;

            public override void OnEnter()
            {
                AgainAPI();
            }

            public override void OnProc()
            {
                if (enabled_failure_popup_ && !state_machine.owner.scene_controller_.active_event_popup)
                {
                    AgainAPI();
                    return;
                }
            }

            public override void OnExit() { }

            private void AgainAPI()
            {
                enabled_failure_popup_ = false;

                GameSystem.scene_manager.ActiveLoadingIcon(true);
                var api = new EventVoteInfoAPI(state_machine);
                state_machine.StartCoroutine(Request<BaseAPIRequest, API.EventVoteInfoAPI.Response>(api));
            }


            /// <summary>
            /// Builds vote_list_ from the server's vote totals in the order received, then sorts it
            /// by suit.
            /// </summary>
            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);
                var owner = state_machine.owner;

                var response = in_response as API.EventVoteInfoAPI.Response;
                owner.vote_list_ = new List<ArcanaData>();
                List<API.EventVoteData> listsrc = response.infoResponse.votesTotal;

                for (int i = 0; i < listsrc.Count; i++)
                {
                    ArcanaData da = GameSystem.arcana_manager.GetArcanaData(listsrc[i].arcanaId);

                    var special_event = state_machine.owner.scene_controller_;
                    // For contest events, each entry takes its name from the response and its
                    // position as suit, so the sort below keeps the server order: the third entry
                    // gets suit 2.
                    if (special_event.event_number == (int)SpecialEventController.EventType.kContest)
                    {
                        da.name = listsrc[i].name;
                        da.suit = i;
                    }

                    owner.vote_list_.Add(da);
                }

                // Sorts by ascending suit; entries with the same suit are not given a defined
                // order.
                owner.vote_list_.Sort((a, b) => a.suit - b.suit);
                owner.SetState<NEXT_STATE>();
            }

            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);

                if (in_response.code != 0)
                {
                    switch (in_response.code)
                    {
                        case 20111:
                        case 20112:
                        case 20041:
                            state_machine.owner.ShowPopup(in_response.code);
                            break;

                        case 70000:
                        case 70001:
                            state_machine.owner.ShowPopup<Code70000State>(in_response.code);
                            break;

                        // 20120 resets the scene after the popup; ShowPopup maps it to the vote
                        // error text.
                        case 20120:
                            state_machine.owner.ShowPopup<ResetState>(in_response.code);
                            break;

                        default:
                            state_machine.owner.ShowPopup(in_response.code);
                            enabled_failure_popup_ = true;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// 投票選択肢表示
        /// </summary>
        private class VoteSelectionMainState : StateModule
        {
            /// <summary>
            /// Opens the vote book once it has been built: backdrop on, loading icon on until the
            /// list is open.
            /// </summary>
            public override void OnEnter()
            {
                GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack);
                GameSystem.scene_manager.ActiveLoadingIcon(true);
                Debug.Log("SpecialEventState VoteSelectionMainState");
                state_machine.StartCoroutine(Sync());
            }

            public override void OnProc() { }

            public override void OnExit() { }

            private IEnumerator Sync()
            {
                SpecialEventMainButton main_button = state_machine.owner.scene_controller_.main_button;
                while (!main_button.is_init_vote)
                {
                    yield return 0;
                }

                // The book is drawn at depth 210 while choosing and lowered to 100 when a
                // confirmation appears.
                main_button.vote_arcana_book.SetDepth(210);
                main_button.OpenVoteSelection(state_machine.owner.vote_list_, true);
                yield return 0;

                GameSystem.scene_manager.ActiveLoadingIcon(false);
            }
        }

        /// <summary>
        /// 投票アルカナリスト項目を選択
        /// </summary>
        public class DecisionVoteSelectionState : StateModule
        {
            private bool active_popup = false;

            /// <summary>
            /// Confirms the tentative votes: with at least one, a choice talk asks for
            /// confirmation; with none, a popup asks the user to pick someone and reopens the book.
            /// </summary>
            public override void OnEnter()
            {
                var owner = state_machine.owner;

                SpecialEventMainButton main_button = owner.scene_controller_.main_button;
                VoteArcanaList vote_list = main_button.vote_arcana_book;
                // Colliders are switched off so the list cannot be changed while the confirmation
                // is shown.
                vote_list.SetActiveListCollider(false);

                if (vote_list.vote_temp_list_count > 0)
                {
                    vote_list.SetDepth(100);
                    main_button.OpenPop(true);

                    owner.scene_controller_.teachers.SetMainPanelPriority();
                    owner.talk_data_.talkable_state_ = true;
                    owner.talk_data_.auto_close_ = false;
                    owner.talk_data_.selectable_ = true;
                    owner.talk_data_.yesnotable_ = false;
                    owner.talk_data_.select_reverse_ = false;
                    // select_backtype_ 1 is passed to the choice buttons; ProcessTalkState sets it
                    // back to 0 afterwards.
                    owner.talk_data_.select_backtype_ = 1;
                    owner.talk_data_.active_main_in_animation_ = true;
                    owner.talk_data_.visible_select_now_amethyst_ = false;
                    owner.talk_data_.show_use_amethyst_num_ = 0;
                    owner.talk_data_.talk_text_bank_base_ = "EVENT_CONTEST_VOTE";
                    owner.SetState<ProcessTalkState<ReconfirmVoteSelectionState>>();
                }
                else
                {
                    string text = state_machine.owner.GetEventTextBack("EVENT_VOTE_PLEASE_SELECT_SOMEONE");
                    owner.scene_controller_.SetPopup(text);
                    active_popup = true;
                }
            }

            public override void OnProc()
            {
                if (active_popup && !state_machine.owner.scene_controller_.active_event_popup)
                {
                    // Clears the last answer, pops one layer and reopens the book through
                    // VoteSelectionMainState.
                    state_machine.owner.talk_data_.select_result_ = false;
                    GameSystem.button_controller.BackLayer();
                    state_machine.owner.SetState<VoteSelectionMainState>();
                    return;
                }
            }

            public override void OnExit() { }
        }

        private class ReconfirmVoteSelectionState : StateModule
        {
            public override void OnEnter()
            {
                // Closes the confirmation; Yes sends the votes, No plays the main teacher's exit
                // and returns to the book with the tentative votes cleared.
                var main_button = state_machine.owner.scene_controller_.main_button;
                main_button.ClosePop();
                if (state_machine.owner.talk_data_.select_result_)
                {
                    state_machine.owner.SetState<VoteAPIState>();
                }
                else
                {
                    state_machine.owner.scene_controller_.balloon_obj.CloseBalloon();
                    SpecialEventTeachers teachers = state_machine.owner.scene_controller_.teachers;
                    teachers.StartAnimationMain(0, OnEndAnimation);
                }
            }

            public override void OnProc() { }

            public override void OnExit() { }

            /// <summary>
            /// Pops two layers, closes the balloon object and clears the tentative votes before
            /// reopening the book.
            /// </summary>
            public void OnEndAnimation()
            {
                state_machine.owner.scene_controller_.balloon_obj.Close();

                GameSystem.button_controller.BackLayer();
                GameSystem.button_controller.BackLayer();
                var main_button = state_machine.owner.scene_controller_.main_button;
                main_button.vote_arcana_book.ResetVote();
                state_machine.owner.SetState<VoteSelectionMainState>();
            }
        }

        /// <summary>
        /// 投票結果を取得する
        /// </summary>
        private class VoteAPIState : StateModule
        {
            /// <summary>
            /// Retry flag, checked first in OnProc.
            /// </summary>
            private bool enabled_failure_popup_ = false;
            /// <summary>
            /// After a 20120 popup, resets the scene.
            /// </summary>
            private bool enabled_reset_vote_popup_ = false;
            /// <summary>
            /// Sum of the votes in the request being sent, added to vote_total_num_ only on
            /// success.
            /// </summary>
            private int current_total_vote_num_ = 0;

            public override void OnEnter()
            {
                var owner = state_machine.owner;
                owner.vote_result_data_ = null;
                AgainAPI();
            }

            public override void OnProc()
            {
                if (enabled_failure_popup_ && !state_machine.owner.scene_controller_.active_event_popup)
                {
                    AgainAPI();
                    return;
                }
                else if (enabled_reset_vote_popup_ && !state_machine.owner.scene_controller_.active_event_popup)
                {
                    state_machine.owner.SetState<ResetState>();
                    return;
                }
            }

            public override void OnExit() { }

            /// <summary>
            /// Turns each tentative vote into a JSON string of arcanaId and vote count and sums the
            /// counts. Two entries with 3 and 2 votes give two strings and a total of 5.
            /// </summary>
            private void AgainAPI()
            {
                enabled_failure_popup_ = false;
                // Reset before summing so a retry does not count the same votes twice.
                current_total_vote_num_ = 0;

                GameSystem.scene_manager.ActiveLoadingIcon(true);
                var api = new EventVoteAPI(state_machine);
                var param = new EventVoteAPI.RequestParam();
                param.jsonUserVotes = new List<string>();
                List<ArcanaVoteData> time_list = state_machine.owner.scene_controller_.main_button.vote_arcana_book.vote_temp_list;
                foreach (ArcanaVoteData da in time_list)
                {
                    EventVoteData item = new API.EventVoteData();
                    item.arcanaId = da.arcana_id;
                    item.vote = da.number;
                    object element = item;
                    param.jsonUserVotes.Add(JsonMapper.ToJson(element));

                    current_total_vote_num_ += da.number;
                }

                api.SetPostParam(param);
                state_machine.StartCoroutine(Request<API.EventVoteAPI.RequestParam, API.EventVoteAPI.Response>(api));
            }


            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);
                var response = in_response as API.EventVoteAPI.Response;

                var owner = state_machine.owner;
                // Adds the sent votes to the running total and takes the reward queue from the
                // vote result.
                owner.vote_total_num_ += current_total_vote_num_;
                owner.vote_result_data_ = response.voteResponse;
                owner.rewards_vote_total_list_ = owner.vote_result_data_.rewardsByVoteTotal;
                owner.SetState<ResultVotedState>();
            }

            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);

                if (in_response.code != 0)
                {
                    switch (in_response.code)
                    {
                        case 20111:
                        case 20112:
                        case 20041:
                            state_machine.owner.ShowPopup(in_response.code);
                            break;

                        case 70000:
                        case 70001:
                            state_machine.owner.ShowPopup<Code70000State>(in_response.code);
                            break;

                        // 20119 leaves the vote selection after the popup.
                        case 20119:
                            state_machine.owner.ShowPopup<ExitVoteSelectionState>(in_response.code);
                            break;

                        case 20120:
                            state_machine.owner.ShowPopup(in_response.code);
                            enabled_reset_vote_popup_ = true;
                            break;

                        default:
                            state_machine.owner.ShowPopup(in_response.code);
                            enabled_failure_popup_ = true;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// 投票結果（Talk）拡張
        /// </summary>
        private class ResultVotedState : StateModule
        {
            /// <summary>
            /// Deducts the sent votes from contest_ticket by summing the same tentative list, and
            /// makes sure the result and reward queue are not null before the checks that follow.
            /// </summary>
            public override void OnEnter()
            {
                var owner = state_machine.owner;
                List<ArcanaVoteData> list = owner.scene_controller_.main_button.vote_arcana_book.vote_temp_list;
                int previous_vote_num = list.Sum(p => p.number);
                // With tentative votes of 3 and 2, contest_ticket goes down by 5.
                owner.scene_controller_.contest_ticket -= previous_vote_num;

                if (owner.vote_result_data_ == null)
                {
                    owner.vote_result_data_ = new EventVoteResultData();
                }
                if (owner.rewards_vote_total_list_ == null || owner.rewards_vote_total_list_.Count == 0)
                {
                    owner.rewards_vote_total_list_ = new List<EventVoteRewards>();
                }

                owner.SetState<VoteSpRewardCheckState>();
            }

            public override void OnProc() { }

            public override void OnExit() { }
        }

        /// <summary>
        /// 記念受け取りスペシャルが存在するか
        /// </summary>
        private class VoteSpRewardCheckState : StateModule
        {
            /// <summary>
            /// When specialBonusFlag is false, the reward button and the SP reward talk are shown;
            /// when it is true, the completion talk leads to the vote-total reward checks.
            /// </summary>
            public override void OnEnter()
            {
                var owner = state_machine.owner;
                if (!owner.vote_result_data_.specialBonusFlag)
                {
                    owner.scene_controller_.main_button.SetActiveVoteRewardButton(true);
                    owner.scene_controller_.teachers.SetMainPanelPriority();
                    owner.talk_data_.talkable_state_ = true;
                    owner.talk_data_.auto_close_ = false;
                    // The balloon stays open so the reward button can be pressed under it.
                    owner.talk_data_.auto_close_balloon_ = false;
                    owner.talk_data_.selectable_ = false;
                    owner.talk_data_.yesnotable_ = false;
                    owner.talk_data_.talk_text_bank_base_ = "EVENT_CONTEST_VOTE_SP_REWARD";
                    owner.SetState<ProcessTalkState<VoteSpRewardMainState>>();
                }
                else
                {
                    owner.scene_controller_.teachers.SetMainPanelPriority();
                    owner.talk_data_.talkable_state_ = true;
                    owner.talk_data_.auto_close_ = false;
                    owner.talk_data_.selectable_ = false;
                    owner.talk_data_.yesnotable_ = false;
                    owner.talk_data_.talk_text_bank_base_ = "EVENT_CONTEST_VOTE_COMPLETE";
                    owner.SetState<ProcessTalkState<TotalVoteRewardCheckState>>();
                }
            }

            public override void OnProc() { }

            public override void OnExit() { }

        }

        /// <summary>
        /// 記念受取スペシャル報酬表示
        /// </summary>
        private class VoteSpRewardMainState : StateModule
        {
            /// <summary>
            /// Shows the vote reward button with its second argument true;
            /// DecisionVoteSpRewardState runs when it is pressed.
            /// </summary>
            public override void OnEnter()
            {
                Debug.Log("SpecialEventState VoteSpRewardMainState");
                var owner = state_machine.owner;
                owner.scene_controller_.teachers.SetMainPanelPriority();
                owner.scene_controller_.main_button.SetActiveVoteRewardButton(true, true);
            }

            public override void OnProc() { }

            public override void OnExit() { }
        }

        /// <summary>
        /// 記念受取スペシャル報酬受け取り決定
        /// </summary>
        public class DecisionVoteSpRewardState : StateModule
        {
            /// <summary>
            /// Closes the balloon, resets the reward button and plays the shine before the reward
            /// popup.
            /// </summary>
            public override void OnEnter()
            {
                state_machine.owner.scene_controller_.balloon_obj.CloseBalloon();
                state_machine.owner.scene_controller_.main_button.SetActiveVoteRewardButton(true);
                state_machine.StartCoroutine(Sync());
            }

            public override void OnProc() { }

            public override void OnExit() { }

            public IEnumerator Sync()
            {
                yield return state_machine.StartCoroutine(state_machine.owner.PlayButtonEffect());
                state_machine.owner.SetState<ResultVoteSpRewardState>();
            }
        }

        /// <summary>
        /// 記念受取スペシャル報酬受け取り結果
        /// </summary>
        private class ResultVoteSpRewardState : StateModule
        {
            public override void OnEnter()
            {
                state_machine.owner.scene_controller_.teachers.SetMainPanelPriority(102);
                state_machine.StartCoroutine(Sync());
            }

            public override void OnProc() { }

            public override void OnExit() { }

            /// <summary>
            /// Shows the SP reward names in one popup while the BGM is muted, hides the reward
            /// button, sends a CSLog entry and continues with the vote-total rewards.
            /// </summary>
            private IEnumerator Sync()
            {
                var owner = state_machine.owner;

                EventSpecialBonus bonus_data = owner.vote_result_data_.voteSpRewardBonus;
                if (bonus_data != null)
                {
                    StringBuilder builder = new StringBuilder();
                    string text = owner.GetEventTextBack("EVENT_GET_SP_REWARD").Replace("\n{1}", string.Empty);
                    // With an empty present list the text is shown as fetched, without formatting.
                    if (bonus_data.presentList != null && bonus_data.presentList.Count > 0)
                    {
                        for (int i = 0; i < bonus_data.presentList.Count; i++)
                        {
                            builder.AppendLine(bonus_data.presentList[i].rewardName);
                        }

                        string rewards = builder.ToString();
                        // Names are joined with line breaks and the last terminator is trimmed, as
                        // in GetPresentEffectState.
                        text = string.Format(text, rewards.Substring(0, rewards.Length - 1));
                    }

                    CRI.AtomAudioPlayer.SetVolume("bgm", 0f);
                    var se = CRI.AtomAudioPlayer.Play("EVENT_REWARD_POPUP", false, false);

                    owner.scene_controller_.SetPopup(text);
                    while (owner.scene_controller_.active_event_popup)
                    {
                        yield return 0;
                    }

                    // Waits for the sound to end after the popup closes before restoring the BGM
                    // volume.
                    while (se.status == CriAtomExPlayback.Status.Playing)
                    {
                        yield return 0;
                    }

                    CRI.AtomAudioPlayer.SetVolume("bgm", PlayerPrefs.GetFloat("BGM", 1f));
                }

                owner.scene_controller_.main_button.SetActiveVoteRewardButton(false);
                owner.csLogType = (int)CSLogAPI.NotifyCSLogType.CampaignBonusMain;
                owner.SetState<CSLogAPIState<TotalVoteRewardCheckState>>();
            }
        }

        /// <summary>
        /// 投票記念報酬受け取り能動遷移
        /// </summary>
        private class StartDirectTotalVoteRewardCheckState : StateModule
        {
            /// <summary>
            /// Entry from AfterSetupState when vote rewards are pending: backdrop and loading icon
            /// on, then the vote book is built and awaited before the reward loop starts.
            /// </summary>
            public override void OnEnter()
            {
                GameSystem.button_controller.OutButtonFlagAll();
                GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack);
                GameSystem.scene_manager.ActiveLoadingIcon(true);

                state_machine.StartCoroutine(WaitForVoteObject());
            }

            public override void OnProc() { }

            public override void OnExit() { }

            private IEnumerator WaitForVoteObject()
            {
                var owner = state_machine.owner;

                SpecialEventMainButton main_button = owner.scene_controller_.main_button;
                // Awaited here, unlike StartVoteSelectionState, so the book exists before
                // TotalVoteRewardCheckState runs.
                yield return state_machine.StartCoroutine(main_button.SetupVoteSelection());

                GameSystem.scene_manager.ActiveLoadingIcon(false);
                state_machine.SetState<TotalVoteRewardCheckState>();
                yield return 0;
            }
        }

        /// <summary>
        /// 投票記念報酬受け取りStart
        /// </summary>
        private class TotalVoteRewardCheckState : StateModule
        {
            /// <summary>
            /// Each pass takes the lowest reward from the queue and starts its talk; when the queue
            /// is empty the flow leaves through ExitVoteSelectionState.
            /// </summary>
            public override void OnEnter()
            {
                var owner = state_machine.owner;
                var main_button = owner.scene_controller_.main_button;

                // Removes the spawned arcana list if it is still active, so the reward selection
                // starts from an empty book.
                if (main_button.vote_arcana_book.vote_arcana_list.gameObject.activeSelf)
                {
                    main_button.vote_arcana_book.vote_arcana_list.DespownArcanaList();
                }

                if (owner.rewards_vote_total_list_.Count > 0)
                {
                    // Sorted ascending on every pass and the head removed: thresholds 100, 30 and
                    // 50 are taken in the order 30, 50, 100.
                    owner.rewards_vote_total_list_.Sort((a, b) => a.achievedVoteNumber - b.achievedVoteNumber);
                    owner.current_total_reward_data_ = owner.rewards_vote_total_list_[0];
                    owner.rewards_vote_total_list_.RemoveAt(0);

                    Debug.Log("Open TotalVoteReward List : " + owner.current_total_reward_data_.achievedVoteNumber);

                    owner.scene_controller_.teachers.SetMainPanelPriority();
                    owner.talk_data_.talkable_state_ = true;
                    owner.talk_data_.auto_close_ = true;
                    owner.talk_data_.selectable_ = false;
                    owner.talk_data_.yesnotable_ = false;
                    owner.talk_data_.active_main_out_animation_ = true;
                    int acquire_num = owner.current_total_reward_data_.achievedVoteNumber;
                    // The threshold is padded to three digits for the text key: 30 gives
                    // "EVENT_VOTE_ACHIEVED_REWARD_TYPE_030".
                    string acquire_text_key = "EVENT_VOTE_ACHIEVED_REWARD_TYPE_" + acquire_num.ToString("D3");
                    // Talk parameters: {0} is the threshold and {1} the text looked up for it.
                    object[] param = new object[]{
                        acquire_num,
                        owner.scene_controller_.GetEventTextBack(acquire_text_key),
                    };
                    owner.talk_data_.talk_text_params_ = param;
                    owner.talk_data_.talk_text_bank_base_ = "EVENT_VOTE_ACHIEVED_REWARD_PRESENT";
                    owner.SetState<ProcessTalkState<TotalVoteRewardMainState>>();
                }
                else
                {
                    Debug.Log("Finish TotalVoteRewardCheckState");
                    owner.scene_controller_.teachers.SetMainPanelPriority(102);
                    owner.SetState<ExitVoteSelectionState>();
                }
            }

            public override void OnProc() { }

            public override void OnExit() { }
        }

        /// <summary>
        /// 投票記念報酬表示
        /// </summary>
        private class TotalVoteRewardMainState : StateModule
        {
            /// <summary>
            /// Waits for the vote book, creates arcana data for each reward card of the current
            /// entry, sorts them by suit and opens the book for choosing a reward.
            /// </summary>
            public override void OnEnter()
            {
                GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack);
                Debug.Log("SpecialEventState TotalVoteRewardMainState");
                state_machine.StartCoroutine(WaitForVoteObject());
            }

            public override void OnProc() { }

            public override void OnExit() { }

            private IEnumerator WaitForVoteObject()
            {
                var owner = state_machine.owner;

                SpecialEventMainButton main_button = owner.scene_controller_.main_button;
                while (!main_button.is_init_vote)
                {
                    yield return 0;
                }

                List<ArcanaData> get_arcana_list = new List<ArcanaData>();
                foreach (API.EventVoteRewardArcanaData arcana in owner.current_total_reward_data_.arcanaList)
                {
                    ArcanaData data = null;
                    data = GameSystem.arcana_manager.CreateArcanaData(arcana.arcanaId);
                    get_arcana_list.Add(data);
                }

                // A single card needs no sort; two or more are ordered by ascending suit.
                if (get_arcana_list.Count >= 2)
                {
                    get_arcana_list.Sort((a, b) => a.suit - b.suit);
                }

                main_button.vote_arcana_book.SetDepth(210);
                // false opens the book in reward-choice mode instead of the voting mode used by
                // VoteSelectionMainState.
                main_button.OpenVoteSelection(get_arcana_list, false);
                yield return 0;
            }
        }

        /// <summary>
        /// 記念報酬アルカナリスト項目を選択
        /// </summary>
        public class DecisionTotalVoteRewardSelectionState : StateModule
        {
            /// <summary>
            /// Looks up the picked arcana among the current reward's cards; a match stores its id
            /// and asks for confirmation, and no match logs an error and leaves the vote flow.
            /// </summary>
            public override void OnEnter()
            {
                var owner = state_machine.owner;

                SpecialEventMainButton main_button = owner.scene_controller_.main_button;
                VoteArcanaList vote_list = main_button.vote_arcana_book;
                // Find returns null when no card has the selected arcana id.
                API.EventVoteRewardArcanaData reward_data = owner.current_total_reward_data_.arcanaList.Find(
                    p => p.arcanaId == vote_list.select_arcana_id);

                if (reward_data != null)
                {
                    owner.decided_total_reward_id_ = reward_data.id;

                    vote_list.SetActiveListCollider(false);
                    vote_list.SetDepth(100);
                    main_button.OpenPop(false);

                    owner.scene_controller_.teachers.SetMainPanelPriority();
                    owner.talk_data_.talkable_state_ = true;
                    owner.talk_data_.auto_close_ = false;
                    owner.talk_data_.selectable_ = true;
                    owner.talk_data_.yesnotable_ = false;
                    owner.talk_data_.select_reverse_ = false;
                    owner.talk_data_.select_backtype_ = 1;
                    owner.talk_data_.visible_select_now_amethyst_ = false;
                    owner.talk_data_.active_main_in_animation_ = true;
                    owner.talk_data_.show_use_amethyst_num_ = 0;
                    owner.talk_data_.talk_text_bank_base_ = "EVENT_VOTE_ACHIEVED_CONFIRM";
                    owner.SetState<ProcessTalkState<ReconfirmTotalVoteRewardSelectionState>>();
                }
                else
                {
                    Debug.LogError("unauthorized data");
                    owner.SetState<ExitVoteSelectionState>();
                }
            }

            public override void OnProc() { }

            public override void OnExit() { }
        }

        private class ReconfirmTotalVoteRewardSelectionState : StateModule
        {
            /// <summary>
            /// Closes the confirmation; Yes claims the reward, No puts the book back to depth 210
            /// and plays the main teacher's exit before reopening it.
            /// </summary>
            public override void OnEnter()
            {
                var owner = state_machine.owner;
                var main_button = owner.scene_controller_.main_button;
                main_button.ClosePop();
                if (owner.talk_data_.select_result_)
                {
                    owner.SetState<TotalVoteRewardAPIState>();
                }
                else
                {
                    main_button.vote_arcana_book.SetDepth(210);

                    owner.scene_controller_.balloon_obj.CloseBalloon();
                    SpecialEventTeachers teachers = owner.scene_controller_.teachers;
                    teachers.StartAnimationMain(0, OnEndAnimation);
                }
            }

            public override void OnProc() { }

            public override void OnExit() { }

            /// <summary>
            /// Pops one layer and closes the balloon object before the reward book opens again.
            /// </summary>
            public void OnEndAnimation()
            {
                GameSystem.button_controller.BackLayer();
                state_machine.owner.scene_controller_.balloon_obj.Close();
                state_machine.owner.SetState<TotalVoteRewardMainState>();
            }
        }

        private class TotalVoteRewardAPIState : StateModule
        {
            private bool enabled_failure_popup_ = false;

            /// <summary>
            /// Clears the stored bonus and sends the claim for decided_total_reward_id_.
            /// </summary>
            public override void OnEnter()
            {
                state_machine.owner.event_special_bonus_data_ = null;
                AgainAPI();
            }

            public override void OnProc()
            {
                if (enabled_failure_popup_ && !state_machine.owner.scene_controller_.active_event_popup)
                {
                    AgainAPI();
                    return;
                }
            }

            public override void OnExit() { }

            private void AgainAPI()
            {
                enabled_failure_popup_ = false;

                GameSystem.scene_manager.ActiveLoadingIcon(true);

                var api = new EventVoteSpRewardAPI(state_machine);
                var param = new EventVoteSpRewardAPI.RequestParam();
                param.rewardId = state_machine.owner.decided_total_reward_id_;
                api.SetPostParam(param);

                state_machine.StartCoroutine(Request<EventVoteSpRewardAPI.RequestParam, API.EventSpecialBonus>(api));
            }

            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);

                var owner = state_machine.owner;
                // Stores the claimed bonus and clears the decided id so a later pass cannot reuse
                // it.
                owner.event_special_bonus_data_ = in_response as EventSpecialBonus;
                owner.decided_total_reward_id_ = 0;
                owner.SetState<ResultTotalVoteRewardState>();
            }

            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);

                if (in_response.code != 0)
                {
                    switch (in_response.code)
                    {
                        case 20111:
                        case 20112:
                        case 20041:
                            state_machine.owner.ShowPopup(in_response.code);
                            break;

                        case 70000:
                        case 70001:
                            state_machine.owner.ShowPopup<Code70000State>(in_response.code);
                            break;

                        // 20120 resets the scene after the popup.
                        case 20120:
                            state_machine.owner.ShowPopup<ResetState>(in_response.code);
                            break;

                        // These codes leave the vote selection after the popup.
                        case 20121:
                        case 30003:
                            state_machine.owner.ShowPopup<ExitVoteSelectionState>(in_response.code);
                            break;

                        default:
                            state_machine.owner.ShowPopup(in_response.code);
                            enabled_failure_popup_ = true;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// 投票記念報酬受け取り結果演出
        /// </summary>
        private class ResultTotalVoteRewardState : StateModule
        {
            /// <summary>
            /// Shows only the first present through the contest object and continues from its
            /// callback; with no presents it continues at once.
            /// </summary>
            public override void OnEnter()
            {
                EventSpecialBonus present = state_machine.owner.event_special_bonus_data_;
                if (present != null && present.presentList != null && present.presentList.Count > 0)
                {
                    state_machine.owner.scene_controller_.contest_obj.OpenVoteReward(present.presentList[0], OnDecition);
                }
                else
                {
                    OnDecition(0);
                }
            }

            public override void OnProc() { }

            public override void OnExit() { }

            /// <summary>
            /// The callback's argument is not used; every path sends a CSLog entry and returns to
            /// TotalVoteRewardCheckState for the next queued reward.
            /// </summary>
            private void OnDecition(int f)
            {
                state_machine.owner.csLogType = (int)CSLogAPI.NotifyCSLogType.CampaignBonusMain;
                state_machine.SetState<CSLogAPIState<TotalVoteRewardCheckState>>();
            }
        }

        #endregion

    }
}

/*
 * Runs the class room screen as a state machine in which each nested state class is one step:
 * resource loading, a server request, a screen, a fade or a web page. onStart enters Initialize,
 * which loads textures and then chains MyRoomInfoConnectionState, ClassMemberListConnectState,
 * TweetsDataConnection and BoardDataConnection before FadeInState shows the member list. From
 * there, button delegates move between class detail, a member's profile, the class and private
 * rankings, the ranking log and the rule and reward pages. The owner's string fields carry shared
 * routing: next_state_name_ says where a fade leads, return_state_name_ says where a profile goes
 * back to, and current_state names the screen on show. The controller's ranking object carries
 * begin_rank, request_rank_count and the filter from the states that set them to the connection
 * states that send them.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Academy.CharacterDetail;
using Academy.Common;
using Academy.Tutorial;
using Academy.UI;
using FSM;
using GameSystem = Academy.GameSystem;
using Academy.Arcana;
using UnityEngine;

namespace Academy.ClassRoom
{
    /// <summary>
    /// クラスルームのステートマシンクラス
    /// </summary>
    public class ClassRoomState : StateMachine<ClassRoomState>
    {
        /// <summary>
        /// 接続済みか
        /// </summary>
        public bool is_class_room_connect_ = false;

        /// <summary>
        /// クラスルームコントローラクラス
        /// </summary>
        private ClassRoomController controller_;

        /// <summary>
        /// WebViewコントローラークラス
        /// </summary>
        WebViewController web_view_ctr_ = null;

        /// <summary>
        /// エリアの初期化
        /// </summary>
        protected override void onAwake()
        {
            // SetOwner(this) is what makes state_machine.owner inside the nested states refer to
            // this instance. The states reach the controller and the shared name fields through
            // it, so it comes before onStart sets any state.
            SetOwner(this);

            // The explicit cast means this machine only works in a scene whose controller is a
            // ClassRoomController. A controller of any other type makes the cast throw here.
            controller_ = (ClassRoomController)GameSystem.scene_controller;

            // Initialize is called here, before onStart sets the first state, and Final is called
            // in onRelease, so the controller is set up before any state uses it and finalized
            // after the states are released.
            controller_.Initialize();
        }

        /// <summary>
        /// Initialize is entered here rather than in onAwake, so the owner and the controller are
        /// both in place when its OnEnter runs.
        /// </summary>
        protected override void onStart()
        {
            SetState<Initialize>();
        }

        /// <summary>
        /// 更新
        /// </summary>
        protected override void onUpdate()
        {
            // mainState is null until the first state has been set, so the per-frame call is
            // skipped until then. FadeInState and FadeOutState use OnProc to poll the fade
            // controller and change state once the fade is over.
            if (mainState != null)
            {
                mainState.OnProc();
            }
        }

        protected override void onRelease()
        {
            // The base release runs first, then the controller's Final. After that the header back
            // button is set to null, so it no longer refers to a handler belonging to this scene's
            // states.
            base.onRelease();

            controller_.Final();

            GameSystem.header.SetBackButton(null);
        }

#region WebView
        /// <summary>
        /// Webview生成
        /// </summary>
        void CreateWebview(string url, WebViewController.PushCallback in_end, bool in_active = false)
        {
            // The URL is logged, then the view is built in this order: Init, LoadURL, Draw(true),
            // MoveButtonActive with the caller's flag, and the close callback last. Only one
            // controller is held in web_view_ctr_, so a second call replaces the reference.
            Debug.Log("URL:" + url);
            web_view_ctr_ = GameSystem.CreateWebView();
            web_view_ctr_.Init();
            web_view_ctr_.LoadURL(url);
            web_view_ctr_.Draw(true);
            web_view_ctr_.MoveButtonActive(in_active);
            // The close callback is how each web page state learns the page was closed. Every
            // caller passes a lambda that deletes the view, closes the input layer it opened and
            // changes state.
            web_view_ctr_.close_call_back = in_end;
        }

        /// <summary>
        /// Webview削除
        /// </summary>
        void DeleteWebview()
        {
            // GameSystem removes the view and the held reference is dropped. The web page states
            // call this from inside their close callback, before they leave.
            GameSystem.DeleteWebView();
            web_view_ctr_ = null;
        }
#endregion

        ///現在のステート名
        [SerializeField] private string current_state = string.Empty;
        ///クラスルームのリターンステート名
        public string return_state_name_ = string.Empty;
        ///クラスルームの次のステート名
        public string next_state_name_ = string.Empty;

#region BoardDataConnection
        /// <summary>
        /// BoardDataConnection fetches the class board and is the last request of the loading
        /// chain. TweetsDataConnection leads here, and a successful request moves on to
        /// FadeInState.
        /// </summary>
        public class BoardDataConnection : StateModule
        {
            /// <summary>
            /// An input layer is opened here, and one of the two handlers closes it. The post
            /// carries classId, plus graduatingClass sent as period, both taken from the member
            /// list's class room data that ClassMemberListConnectState stored earlier in the chain.
            /// </summary>
            public override void OnEnter()
            {
                //掲示板取得通信
                GameSystem.button_controller.NextLayer();

                ClassRoomController cr_controller = state_machine.owner.controller_;

                API.BoardGetClassBoardAPI.ClassBoardPost param = new API.BoardGetClassBoardAPI.ClassBoardPost();
                param.classId = cr_controller.member_list.class_room_information_data.classId;
                param.period = cr_controller.member_list.class_room_information_data.graduatingClass;

                API.BoardGetClassBoardAPI api = new API.BoardGetClassBoardAPI(state_machine);
                api.SetPostParam(param);
                // Request runs as a coroutine on the state machine and reports back through this
                // module's RequestSuccess or RequestFailure overrides. Its type arguments are the
                // post type and the expected response type.
                state_machine.StartCoroutine(Request<API.BoardGetClassBoardAPI.ClassBoardPost, API.ClassBoardResponse>(api));
            }

            public override void OnExit()
            {
            }

            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                // Each request handler in this file calls its base handler first, before doing its
                // own steps.
                base.RequestSuccess(in_response);

                GameSystem.button_controller.BackLayer();

                // The cast uses as, so a response of another type turns into null here, and that
                // null is what SetBoardData receives.
                var response = in_response as API.ClassBoardResponse;

                //掲示板情報を取得
                ClassSNS sns = state_machine.owner.controller_.sns;

                ClassRoomController crcontroller = state_machine.owner.controller_;

                // classId and graduatingClass are read again from the member list. These are the
                // same values posted in OnEnter, so the board is stored under the class it was
                // requested for.
                int class_id = crcontroller.member_list.class_room_information_data.classId;
                int graduatingClass = crcontroller.member_list.class_room_information_data.graduatingClass;

                sns.SetBoardData(response, class_id, graduatingClass);

                // FadeInState switches on next_state_name_, which ClassMemberListConnectState set
                // to the member list screen, so the loading chain ends on that list.
                state_machine.SetState<FadeInState>();
            }

            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                // The layer opened in OnEnter is closed, then a new layer is opened while the
                // error popup is up.
                base.RequestFailure(in_response);
                GameSystem.button_controller.BackLayer();

                GameSystem.button_controller.NextLayer();
                ButtonTemplate.DelegateFlag callback = (int in_code) =>
                {
                    // The branch is chosen by the failed response's code, not by the value the
                    // popup passes to the callback. Code -1 re-enters this state to send the
                    // request again; any other code leaves the scene through NextScene.
                    switch (in_response.code)
                    {
                        case -1:
                            // The layer opened for the popup is closed, as OnEnter opens another one.
                            GameSystem.button_controller.BackLayer();
                            state_machine.SetState<BoardDataConnection>();
                            break;
                        default:
                            GameSystem.scene_manager.NextScene(4, true, true);
                            break;
                    }
                };
                // The callback above is handed to ErrorCodePopup together with the failed
                // response's code, and it runs when the popup is dismissed.
                API.ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, callback);
            }
        };
#endregion BoardDataConnection

#region ClassDetailState
        /// <summary>
        /// ClassDetailState shows the event menu and the open event panel, points the header back
        /// button at its own BackButton, and waits for one of three ranking buttons. Each button
        /// handler clears the delegates before changing state, and OnExit clears them again.
        /// </summary>
        public class ClassDetailState : StateModule
        {
            public override void OnEnter()
            {
                ClassRoomController cr_controller = state_machine.owner.controller_;

                // The three button delegates are set on entry and nulled by ClearDelegate, so the
                // buttons act through this state only while it is current.
                cr_controller.event_menu.push_class_ranking_button = PushClassRanking;
                cr_controller.event_menu.push_solo_ranking_button = PushPrivateRanking;
                cr_controller.event_menu.push_ranking_rule_button = PushRankingEventButton;

                cr_controller.event_menu.Hide(ClassRoomObjectBase.HideStates.Display);
                cr_controller.open_event.Hide(ClassRoomObjectBase.HideStates.Display);

                GameSystem.header.PageTitleIdSet(Academy.Header.Header.PageTitle.SessionEvent);
                GameSystem.header.SetBackButton(BackButton);
                GameSystem.header.BackButtonAnimation(0);

                GameSystem.button_controller.ResetButtonFlagAll();

                // ClassMenberState.BackButton reads return_state_name_. Setting it to the private
                // ranking here means that a profile opened from a ranking reached through this
                // screen goes back to the private ranking.
                state_machine.owner.return_state_name_ = "PrivateRankingState";

                GameSystem.launcher.ChangeLauncherInformation(Launcher.Launcher.InfomationPage.RankingEvent);
            }

            public override void OnExit()
            {
                // ClearDelegate also runs inside each button handler before the state changes, so
                // here it may run a second time. That only sets the same three fields to null
                // again.
                ClearDelegate();
            }

            private void ClearDelegate()
            {
                ClassRoomRankingButton event_menu = state_machine.owner.controller_.event_menu;

                event_menu.push_class_ranking_button = null;
                event_menu.push_solo_ranking_button = null;
                event_menu.push_ranking_rule_button = null;
            }

#region ButtonDelegate
            /// <summary>
            /// Going back to the member list resets the header back button and sets CanPushHeader
            /// false, then starts ChangeCanPushHeaderOn(3f) on the scene controller. It hides both
            /// event panels and enters ClassMemberListConnectState, which requests the class data
            /// again.
            /// </summary>
            private void BackButton(int flag)
            {
                GameSystem.header.BackButtonAnimation(1);
                GameSystem.header.PageTitleIdSet(Academy.Header.Header.PageTitle.ClassRoom);
                GameSystem.header.ResetBackButton();
                GameSystem.header.CanPushHeader = false;
                GameSystem.scene_controller.StartCoroutine(GameSystem.header.ChangeCanPushHeaderOn(3f));
                state_machine.owner.controller_.open_event.Hide(ClassRoomObjectBase.HideStates.Hide);
                state_machine.owner.controller_.event_menu.Hide(ClassRoomObjectBase.HideStates.Hide);
                state_machine.owner.SetState<ClassMemberListConnectState>();
            }

            /// <summary>
            /// クラスランキング画面に移行
            /// </summary>
            void PushClassRanking()
            {
                // The class rank comes from the detail's data, and the filter from PlayerPrefs,
                // which gives 0 when the key was never saved. begin_rank is two above the player's
                // rank: a classClassRank of 12 gives a start of 10, with 30 entries requested.
                ClearDelegate();
                ClassRoomController cr_controller = state_machine.owner.controller_;
                ClassRoomRanking class_room_ranking = cr_controller.ranking;

                int now_rank = cr_controller.detail.class_room_information_data.classClassRank;
                class_room_ranking.ranking_filter_type = PlayerPrefs.GetInt("ClassRankingFilterType");
                class_room_ranking.begin_rank = now_rank - 2;
                class_room_ranking.request_rank_count = 30;

                // ClassInformationUpdateConnectionState refreshes the class data and then enters
                // ClassRankingConnectionState, which sends the begin_rank, count and filter set
                // above.
                state_machine.SetState<ClassInformationUpdateConnectionState>();
            }

            /// <summary>
            /// プライベートランキング画面に移行
            /// </summary>
            void PushPrivateRanking()
            {
                ClearDelegate();

                ClassRoomController cr_controller = state_machine.owner.controller_;
                ClassRoomRanking class_room_ranking = cr_controller.ranking;

                // The start depends on the saved private filter. If the filter equals the class's
                // classRankId, privateClassRank is used; any other non-zero filter uses 0; filter
                // 0, also the value when nothing was saved, keeps privateRank. For example, filter
                // 0 with a privateRank of 15 gives begin_rank 13, while a filter that matches
                // neither gives 0 - 2 = -2.
                int now_rank = cr_controller.detail.class_room_information_data.privateRank;
                class_room_ranking.ranking_filter_type = PlayerPrefs.GetInt("PrivateRankingFilterType");

                if (class_room_ranking.ranking_filter_type == class_room_ranking.class_room_information_data.classRankId)
                {
                    now_rank = cr_controller.detail.class_room_information_data.privateClassRank;
                }
                else if (class_room_ranking.ranking_filter_type != 0)
                {
                    now_rank = 0;
                }

                class_room_ranking.begin_rank = now_rank - 2;
                class_room_ranking.request_rank_count = 30;

                // The event panels are hidden here because PrivateRankingConnectionState does not
                // hide them. On the class ranking path, ClassInformationUpdateConnectionState
                // hides them when its request succeeds.
                cr_controller.open_event.Hide(ClassRoomObjectBase.HideStates.Hide);
                cr_controller.event_menu.Hide(ClassRoomObjectBase.HideStates.Hide);
                state_machine.owner.SetState<PrivateRankingConnectionState>();
            }

            /// <summary>
            /// ランキングルール画面に移行。
            /// </summary>
            void PushRankingEventButton()
            {
                ClearDelegate();
                // The notice banner is turned off before the rules page opens. RankingRuleState
                // comes back to ClassDetailState both when the web view closes and when the page
                // is opened outside the app.
                state_machine.owner.controller_.open_event.notice_info.NoticeBannerActive(false);
                state_machine.owner.SetState<RankingRuleState>();
            }
#endregion ButtonDelegate
        }
#endregion ClassDetailState

#region FriendRequestState
        /// <summary>
        /// FriendRequestState sends a friend request for the character held by the character detail
        /// controller. It then shows a popup for the result, and closing that popup returns to
        /// ClassMenberState.
        /// </summary>
        public class FriendRequestState : StateModule
        {
            public override void OnEnter()
            {
                GameSystem.scene_manager.ActiveLoadingIcon(true);

                //通信
                CharacterDetailController cdc_controller = state_machine.owner.controller_.character_detail_controller;

                API.FriendRequestAPI api = new API.FriendRequestAPI(state_machine);

                API.FriendRequestAPI.PostData param = new API.FriendRequestAPI.PostData();
                // The target is the friendId of whatever ClassMateData the character detail
                // controller holds when this state is entered.
                param.targetFriendId = cdc_controller.character_detail_data.friendId;

                api.SetPostParam(param);

                // BaseAPIResponse is used as the response type, so only success or failure matters
                // and no response fields are read.
                state_machine.StartCoroutine(Request<API.FriendRequestAPI.PostData, BaseAPIResponse>(api));
            }

            public override void OnExit()
            {
            }

            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);
                GameSystem.scene_manager.ActiveLoadingIcon(false);

                // FadeOn(0) covers the screen behind the popup. On both the success and the
                // failure path, ClosePopup undoes it with FadeOff.
                GameSystem.fade_controller.FadeOn(0);
                // The message is the FRIEND_TEXT_15 entry of the Friend text table, and closing
                // the popup calls ClosePopup.
                GameSystem.popup_manager.SetPopup(0, new Vector2(600, 300), true, false, GameTextBank.GameTextList.GetTable("Friend", "FRIEND_TEXT_15").text, null, null, null, false,
                    100, ClosePopup);
            }

            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);
                GameSystem.scene_manager.ActiveLoadingIcon(false);
                GameSystem.fade_controller.FadeOn(0);

                API.ErrorCodeList.ErrorCodePopup(in_response.code, 100, null, ClosePopup);
            }

            /// <summary>
            /// Both outcomes end here, so whether the request succeeded or failed, the user goes
            /// back to ClassMenberState, whose OnEnter starts the character detail again.
            /// </summary>
            private void ClosePopup(int in_flag)
            {
                GameSystem.fade_controller.FadeOff();
                state_machine.SetState<ClassMenberState>();
            }
        }
#endregion FriendRequestState

#region ClassInformationUpdateConnectionState
        /// <summary>
        /// ClassInformationUpdateConnectionState requests the class room information again and
        /// stores it in the member list, detail and ranking objects. It then hides the event panels
        /// and moves on to ClassRankingConnectionState; the begin_rank set by the caller is left as
        /// it was.
        /// </summary>
        public class ClassInformationUpdateConnectionState : StateModule
        {
            public override void OnEnter()
            {
                GameSystem.scene_manager.ActiveLoadingIcon(true);

                GameSystem.button_controller.NextLayer();

                API.ClassRoomInformationAPI api = new API.ClassRoomInformationAPI(state_machine);
                // The API is built without post parameters, so the post type argument is
                // BaseAPIRequest.
                state_machine.StartCoroutine(Request<BaseAPIRequest, API.ClassRoomInformationData>(api));
            }

            public override void OnExit()
            {
            }

            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);

                GameSystem.button_controller.BackLayer();

                var response = in_response as API.ClassRoomInformationData;

                ClassRoomController cr_controller = state_machine.owner.controller_;

                // The same response goes to three objects, so the member list, detail and ranking
                // all hold the same class data afterwards.
                cr_controller.member_list.SetClassRoomInfoData(response);
                cr_controller.detail.SetClassRoomInfoData(response);
                cr_controller.ranking.SetClassRoomInfoData(response);
                cr_controller.open_event.Hide(ClassRoomObjectBase.HideStates.Hide);
                cr_controller.event_menu.Hide(ClassRoomObjectBase.HideStates.Hide);

                state_machine.owner.SetState<ClassRankingConnectionState>();
            }

            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);
                GameSystem.button_controller.BackLayer();

                // A black back screen is put behind the error popup. The callback removes it
                // first, whatever choice the popup returns.
                GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 299, 0.7f);

                ButtonTemplate.DelegateFlag callback = (int in_code) =>
                {
                    GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);

                    // Here the popup's own result decides. A value of -1 re-enters this state and
                    // requests again; anything else returns to ClassDetailState without a ranking
                    // being shown.
                    if (in_code == -1)
                    {
                        state_machine.SetState<ClassInformationUpdateConnectionState>();
                    }
                    else
                    {
                        state_machine.SetState<ClassDetailState>();
                    }
                };
                API.ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, callback);
            }
        }
#endregion ClassInformationUpdateConnectionState

#region ClassMemberListConnectState
        /// <summary>
        /// ClassMemberListConnectState requests the class room information and hands it to the
        /// member list, detail, ranking and sns objects, then starts the tweets and board requests
        /// on the way to the list. It is entered from MyRoomInfoConnectionState, from
        /// ClassDetailState's back button, from FadeInState, from FadeOutState and from LoadState.
        /// </summary>
        public class ClassMemberListConnectState : StateModule
        {
            public override void OnEnter()
            {
                // is_class_room_connect_ stays true until ClassMenberListState clears it. While it
                // is true, FadeInState goes straight to the list, because the data has just been
                // fetched.
                state_machine.owner.current_state = GetType().Name;
                state_machine.owner.is_class_room_connect_ = true;

                var request = new API.ClassRoomInformationAPI(state_machine);

                GameSystem.button_controller.NextLayer();

                state_machine.StartCoroutine(Request<BaseAPIRequest, API.ClassRoomInformationData>(request));
            }

            public override void OnExit()
            {
            }

            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);

                GameSystem.button_controller.BackLayer();

                var response = in_response as API.ClassRoomInformationData;

                ClassRoomController cr_controller = state_machine.owner.controller_;

                // Besides the three objects that ClassInformationUpdateConnectionState also fills,
                // the sns text is set here from graduatingClass and classId of the same response.
                cr_controller.member_list.SetClassRoomInfoData(response);
                cr_controller.detail.SetClassRoomInfoData(response);
                cr_controller.ranking.SetClassRoomInfoData(response);
                cr_controller.sns.SetSnsText(response.graduatingClass, response.classId);

                GameSystem.scene_manager.ActiveLoadingIcon(false);

                // FadeInState switches on next_state_name_ after the board request succeeds, so
                // the chain ends on the member list.
                state_machine.owner.next_state_name_ = "ClassMenberListState";

                state_machine.owner.SetState<TweetsDataConnection>();
            }

            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);
                GameSystem.button_controller.BackLayer();

                GameSystem.scene_manager.ActiveLoadingIcon(false);

                GameSystem.fade_controller.FadeOn(0);

                // On failure the screen is faded and an error popup is shown. Whatever the popup
                // returns, CloseErrorPopup clears the fade and re-enters this state to request
                // again.
                ButtonTemplate.DelegateFlag callback = CloseErrorPopup;

                API.ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, callback);
            }

            void CloseErrorPopup(int in_flag)
            {
                GameSystem.scene_manager.ActiveLoadingIcon(false);
                GameSystem.fade_controller.FadeOff();
                state_machine.owner.SetState<ClassMemberListConnectState>();
            }
        }
#endregion ClassMemberListConnectState

#region ClassMenberListState
        /// <summary>
        /// ClassMenberListState is the member list screen. After a daily print check it attaches
        /// the member, detail, schedule and sns delegates, shows the panels, runs the major arcana
        /// checks and starts the footer back key handling.
        /// </summary>
        public class ClassMenberListState : StateModule
        {
            public override void OnEnter()
            {
                // Clearing the flag means that a later FadeInState heading for this screen goes
                // through ClassMemberListConnectState and fetches the class data first.
                state_machine.owner.is_class_room_connect_ = false;
                GameSystem.scene_manager.ActiveLoadingIcon(false);
                GameSystem.header.HeaderButtonActive(false);

                state_machine.owner.return_state_name_ = "ClassMenberListState";

                // This layer holds input off during the daily print check. The callback closes it
                // before the delegates are attached.
                GameSystem.button_controller.NextLayer();

                state_machine.StartCoroutine(CheckDailyPrintClassRomm((int code) =>
                {
                    GameSystem.button_controller.BackLayer();
                    SetDelegate();

                    ClassRoomController l_controller = state_machine.owner.controller_;

                    // When this screen is entered from the ranking log, current_state still holds
                    // ClassRankingLogState and this block is skipped. In every other case the
                    // button flags are reset, the header buttons are re-enabled and the three
                    // panels are shown.
                    if (state_machine.owner.current_state != "ClassRankingLogState")
                    {
                        GameSystem.button_controller.ResetButtonFlagAll();

                        GameSystem.header.HeaderButtonActive(true);
                        l_controller.sns.Hide(ClassRoomObjectBase.HideStates.Display);
                        l_controller.member_list.Hide(ClassRoomObjectBase.HideStates.Display);
                        l_controller.detail.Hide(ClassRoomObjectBase.HideStates.Display);
                    }

                    GameSystem.launcher.LauncherBadge(Launcher.Launcher.LauncherScene.ClassRoom, false);
                    GameSystem.launcher.ChangeLauncherInformation(Launcher.Launcher.InfomationPage.ClassRoom);

                    l_controller.member_list.ResetBalloon();

                    MajorArcanaWinPopCheck();   // 大アルカナ勝利ポップを確認

                    // current_state is only updated inside the callback, so during the daily print
                    // check it still names the previous screen. That is what the check above
                    // relies on.
                    state_machine.owner.current_state = GetType().Name;

                    // If the major arcana alert has something to show, the footer Android back key
                    // handling starts only when its window closes; otherwise it starts at once. In
                    // both cases it is skipped while is_schedulePop is set.
                    if (GameSystem.instance.major_arcana_arert.CheckAlert(true))
                    {
                        GameSystem.instance.major_arcana_arert.OpenWindow(() =>
                            {
                                if (!l_controller.is_schedulePop)
                                {
                                    // schedulePopの時は、イベントリスナーエンドする必要がないためここでは実施しない
                                    l_controller.startFooterAndroidBackKey();
                                }
                            }
                        );

                    }
                    else if (!l_controller.is_schedulePop)
                    {
                        l_controller.startFooterAndroidBackKey();
                    }
                }));
            }

            public override void OnExit()
            {
                // OnExit detaches the delegates and ends the footer back key handling started in
                // OnEnter's callback. The BackLayer closes the layer that this ClearDelegate call
                // opens.
                ClearDelegate();

                ClassRoomController cc_controller = state_machine.owner.controller_;
                cc_controller.endFooterAndroidBackKey();

                GameSystem.button_controller.BackLayer();
            }

            /// <summary>
            /// All five delegates are set to null, so every button on the screen is detached. Each
            /// call also opens a new input layer, including the calls made by the button handlers
            /// just before they change state.
            /// </summary>
            private void ClearDelegate()
            {
                ClassRoomController cc = state_machine.owner.controller_;
                cc.member_list.push_member = null;
                cc.detail.push_detail = null;
                cc.detail.pushschedule = null;
                cc.sns.push_press = null;
                cc.sns.push_release = null;

                GameSystem.button_controller.NextLayer();
            }

            /// <summary>
            /// SetDelegate is only called from the daily print callback, so the screen's buttons
            /// have no handlers until that check has finished.
            /// </summary>
            private void SetDelegate()
            {
                ClassRoomController cc = state_machine.owner.controller_;
                cc.member_list.push_member = PushMember;
                cc.detail.push_detail = PushDetail;
                cc.detail.pushschedule = PushSchedule;
                cc.sns.push_press = PushPress;
                cc.sns.push_release = PushRelese;
            }

            /// <summary>
            /// デイリープリントマネージャーのクラスルーム設定
            /// </summary>
            /// <param name="in_end"></param>
            /// <returns></returns>
            private IEnumerator CheckDailyPrintClassRomm(System.Action<int> in_end)
            {
                // The daily print clear request must finish before InScene is given the end
                // callback. ClassRankingState runs the same pattern with another argument.
                yield return state_machine.StartCoroutine(GameSystem.daily_print.PrintClearApi(7));
                //初回確認
                GameSystem.daily_print.InScene(in_end);
            }

#region ButtonDelegate
            void BackButton(int flag)
            {
                GameSystem.scene_manager.NextScene(4, true, true);
            }

            /// <summary>
            /// メンバーボタンの処理。
            /// </summary>
            /// <param name="param">ユーザー情報。</param>
            void PushMember(API.ClassRoomInformationData.UserData param)
            {
                // userId is cast to int and stored as the controller's user_id. ClassMenberState
                // reads it to choose which profile to open and whether that profile is the
                // player's own.
                ClearDelegate();
                state_machine.owner.controller_.user_id = (int)param.userId;

                // return_state_name_ lets ClassMenberState's back button come back to this list,
                // and next_state_name_ sends FadeOutState on to ClassMenberState once the fade out
                // ends.
                state_machine.owner.return_state_name_ = "ClassMenberListState";
                state_machine.owner.next_state_name_ = "ClassMenberState";
                state_machine.owner.SetState<FadeOutState>();
            }

            /// <summary>
            /// クラスデータ表示
            /// </summary>
            void PushDetail()
            {
                ClearDelegate();

                ClassRoomController cc_controller = state_machine.owner.controller_;

                // The panels are hidden, then character_detail_data is replaced with a new
                // ClassMateData built from the player's own parameters and the class detail's
                // data. Only the listed fields are filled; the rest keep their default values.
                cc_controller.sns.Hide(ClassRoomObjectBase.HideStates.Hide);
                cc_controller.member_list.Hide(ClassRoomObjectBase.HideStates.Hide);
                cc_controller.detail.Hide(ClassRoomObjectBase.HideStates.Hide);

                ClassDetail cd_controller = cc_controller.detail;

                CharacterDetailController cdc_controller = cc_controller.character_detail_controller;
                cdc_controller.character_detail_data = new API.ClassMateData();
                cdc_controller.character_detail_data.userId = GameSystem.user.parameter.user_id;
                cdc_controller.character_detail_data.userName = GameSystem.user.parameter.user_name;
                cdc_controller.character_detail_data.sex = GameSystem.user.parameter.sex;
                cdc_controller.character_detail_data.rank = cd_controller.class_room_information_data.rank;
                cdc_controller.character_detail_data.privateRank = cd_controller.class_room_information_data.privateRank;
                cdc_controller.character_detail_data.contribution = cd_controller.class_room_information_data.contribution;
                cdc_controller.character_detail_data.bigArcanaPoint = cd_controller.class_room_information_data.bigArcanaPoint;
                cdc_controller.character_detail_data.classId = cd_controller.class_room_information_data.classId; // クラスランク情報はクラスランク
                cdc_controller.character_detail_data.classRankId = cd_controller.class_room_information_data.classRankId; // クラスランク情報はクラスランク
                cdc_controller.character_detail_data.colorId = cd_controller.class_room_information_data.colorId;

                // user_id is set to the player. PrivateRankingConnectionState later passes this
                // value to ConversionRankingData.
                state_machine.owner.controller_.user_id = GameSystem.user.parameter.user_id;
                state_machine.owner.SetState<ClassDetailState>();
            }

            /// <summary>
            /// クラススケジュール表示
            /// </summary>
            void PushSchedule()
            {
                ClassDetail l_detail = state_machine.owner.controller_.detail;

                // During the big arcana tutorial, a TutorialState component is added to the
                // controller's object. The schedule opens only from the tutorial's second
                // callback, which also turns the fade off and destroys that component. Outside the
                // tutorial, any TutorialState on the object is destroyed and the schedule opens at
                // once.
                if (GameSystem.tutorial_contrller.IsTutorial(TutorialContrller.TutorialSequence.kBigArcana))
                {
                    GameSystem.fade_controller.FadeOn(0);
                    TutorialState tutorial_state = state_machine.owner.controller_.gameObject.AddComponent<TutorialState>();
                    tutorial_state.StartTutorial(TutorialContrller.TutorialSequence.kBigArcana, () =>
                    {
                        GameSystem.fade_controller.FadeOff();
                    }, () =>
                    {
                        GameSystem.fade_controller.FadeOff();
                        UnityEngine.Object.Destroy(state_machine.owner.controller_.GetComponent<TutorialState>());
                        l_detail.OpenSchedule();
                    }, SceneName.ClassRoom, SceneName.ClassRoom);
                }
                else
                {
                    UnityEngine.Object.Destroy(state_machine.owner.controller_.GetComponent<TutorialState>());
                    l_detail.OpenSchedule();
                }
            }

            /// <summary>
            /// プレスボタン
            /// </summary>
            void PushPress()
            {
                // Pressing the sns button opens the member list balloon, and PushRelese closes it
                // on release.
                state_machine.owner.controller_.member_list.OpneBalloon();
            }

            /// <summary>
            /// リリースボタン
            /// </summary>
            void PushRelese()
            {
                state_machine.owner.controller_.member_list.CloseBalloon();
            }
#endregion ButtonDelegate

            #region Tutoroal
            /// <summary>
            /// GameSystemに保存されている大アルカナのポップ情報をチェック。
            /// </summary>
            void MajorArcanaWinPopCheck()
            {
                // When the load returns null, a new MajorPopView is used in its place, and its
                // active_pop_ value then decides whether the popup is shown.
                GameSystem.MajorPopView load_data = GameSystem.instance.LoadMajorArcanaPop();

                if (load_data == null) // 読み込みエラー
                {
                    load_data = new GameSystem.MajorPopView();
                }

                // The popup needs both a big arcana HP of 0 and a saved active_pop_ of 1. The
                // record is saved with SaveMajorArcanaPop(0, 1) before anything else, so it is
                // written even when the arcana lookup below returns null.
                if (GameSystem.user.user_info.bigArcanaHp == 0 && load_data.active_pop_ == 1)  // 大アルカナ勝利ポップ
                {
                    GameSystem.instance.SaveMajorArcanaPop(0, 1);    // 大アルカナ勝利ポップ情報を更新

                    // 大アルカナ
                    ArcanaData l_data = GameSystem.arcana_manager.GetMajorArcanaData(GameSystem.user.user_info.bigArcanaId);

                    if (l_data == null)
                    {
                        Debug.LogWarning("arcana data is null.");
                        return;
                    }

                    // The MAJOR_POP_TEXT_01 format is filled with the suit name, the degree and
                    // the arcana name, in that order.
                    string in_text = string.Format(GameTextBank.GameTextList.GetTable("MyRoom", "MAJOR_POP_TEXT_01").text, GameSystem.arcana_manager.GetSuitData(l_data.suit).name, l_data.degree, l_data.name);

                    // The black back screen opened here is removed by MajorArcanaPopButton when
                    // the popup is closed.
                    GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 499, 0.7f);
                    GameSystem.popup_manager.SetPopup(0, new Vector2(600, 300), true, false, in_text, null, null, null, true, 500, MajorArcanaPopButton);
                }
            }

            void MajorArcanaPopButton(int flag)
            {
                GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
            }
            #endregion
        }
#endregion ClassMenberListState

#region ClassMenberState
        /// <summary>
        /// ClassMenberState opens the character detail for the controller's user_id. Its back
        /// button returns to the member list or to the private ranking, following
        /// return_state_name_.
        /// </summary>
        public class ClassMenberState : StateModule
        {
            public override void OnEnter()
            {
                GameSystem.header.PageTitleIdSet(Academy.Header.Header.PageTitle.ClassmateRoom);
                ClassRoomController l_controller = state_machine.owner.controller_;

                // The launcher page is Profile when the shown user is the player, and ClassMate
                // otherwise.
                if (l_controller.user_id == GameSystem.user.parameter.user_id)
                {
                    GameSystem.launcher.ChangeLauncherInformation(Launcher.Launcher.InfomationPage.Profile);
                }
                else
                {
                    GameSystem.launcher.ChangeLauncherInformation(Launcher.Launcher.InfomationPage.ClassMate);
                }

                // The character detail receives the user id, the player's bigArcanaFound and three
                // callbacks: a lambda calling ChangeBgTexture(false), BackButton, and
                // PushPrivateButton.
                l_controller.character_detail_controller.StartCharacterDetail(l_controller.user_id, true, false, GameSystem.user.user_info.bigArcanaFound,
                    () => { l_controller.ChangeBgTexture(false); },
                    BackButton, PushPrivateButton);
            }

            public override void OnExit()
            {
                /// まれに、他のキャラクター画面と重なって表示されているので
                /// ソートオーダーを追加
                GameSystem.header.SetHeaderSortOrder();
                GameSystem.header.SetPageTitleSortOrder();
            }

#region ButtonDelegate
            /// <summary>
            /// Opening the private ranking from a profile sets begin_rank two above the shown
            /// character's privateRank, so a privateRank of 20 gives 18, and asks for 30 entries.
            /// is_friend_info_state tells PrivateRankingState's back button to return to this
            /// profile.
            /// </summary>
            void PushPrivateButton(API.ClassMateData in_class_mate_data)
            {
                ClassRoomRanking class_room_ranking = state_machine.owner.controller_.ranking;

                //個人ランキング情報を作成
                CharacterDetailController cc_controller = state_machine.owner.controller_.character_detail_controller;
                class_room_ranking.begin_rank = cc_controller.character_detail_data.privateRank - 2;
                class_room_ranking.request_rank_count = 30;
                class_room_ranking.is_friend_info_state = true;

                // next_state_name_ makes FadeInState enter PrivateRankingConnectionState once its
                // fade has ended.
                state_machine.owner.next_state_name_ = "PrivateRankingState";
                GameSystem.header.PageTitleIdSet(Academy.Header.Header.PageTitle.SoloRanking);
                ClassRoomController l_controller = state_machine.owner.controller_;
                l_controller.ChangeBgTexture(true);
                state_machine.owner.SetState<FadeInState>();
            }

            void BackButton(API.ClassMateData in_class_mate_data)
            {
                // The header is reset and made unpushable, and ChangeCanPushHeaderOn(3f) is
                // started on the scene controller, the same sequence ClassDetailState.BackButton
                // uses.
                GameSystem.header.ResetBackButton();

                GameSystem.header.CanPushHeader = false;
                GameSystem.scene_controller.StartCoroutine(GameSystem.header.ChangeCanPushHeaderOn(3f));

                ClassRoomController l_controller = state_machine.owner.controller_;
                l_controller.ChangeBgTexture(true);
                // user_id goes back to the player, whichever profile was open.
                l_controller.user_id = GameSystem.user.parameter.user_id;
                API.ClassMateData l_class_mate = l_controller.character_detail_controller.character_detail_data;

                // When the open profile was the player's own, its introduction is copied to the
                // matching member icons, so the list shows the current text without requesting the
                // class data again.
                if (l_class_mate.userId == GameSystem.user.parameter.user_id)
                {
                    UpdateMyUserIntroduction(l_class_mate.introduction);
                }

                string str = state_machine.owner.return_state_name_;

                // In this file, return_state_name_ is only ever set to these two names. Any other
                // value would leave this method without a state change after the header reset
                // above.
                switch (str)
                {
                    case "ClassMenberListState":
                        state_machine.owner.next_state_name_ = "ClassMenberListState";
                        GameSystem.header.PageTitleIdSet(Academy.Header.Header.PageTitle.ClassRoom);
                        GameSystem.launcher.ChangeLauncherInformation(Launcher.Launcher.InfomationPage.ClassRoom);
                        state_machine.owner.SetState<ClassRoomState.FadeInState>();
                        break;
                    case "PrivateRankingState":
                        state_machine.owner.next_state_name_ = "PrivateRankingState";
                        GameSystem.header.PageTitleIdSet(Academy.Header.Header.PageTitle.SoloRanking);
                        state_machine.owner.SetState<ClassRoomState.FadeInState>();
                        break;
                }
            }
#endregion ButtonDelegate

            /// <summary>
            /// ユーザー情報の更新
            /// </summary>
            /// <param name="in_message">一言メッセージ</param>
            private void UpdateMyUserIntroduction(string in_message)
            {
                // The query matches every icon whose member has the player's userId, and each
                // match gets the new introduction and an UpdateParam call.
                List<CharaIconObject> l_array = state_machine.owner.controller_.member_list.character_icon_object_list;
                var qu = from c in l_array where c.member_param.userId == GameSystem.user.parameter.user_id select c;
                foreach (var l_icon in qu)
                {
                    l_icon.member_param.introduction = in_message;
                    l_icon.UpdateParam();       // 表示画像の更新
                }
            }
        }
#endregion ClassMenberState

#region ClassRankingConnectionState
        /// <summary>
        /// ClassRankingConnectionState requests one page of the class ranking using begin_rank,
        /// request_rank_count and ranking_filter_type as the calling state left them on the ranking
        /// object. It builds the list from the answer and shows ClassRankingState.
        /// </summary>
        public class ClassRankingConnectionState : StateModule
        {
            public override void OnEnter()
            {
                GameSystem.button_controller.NextLayer();
                GameSystem.scene_manager.ActiveLoadingIcon(true);
                ClassRoomRanking l_controller = state_machine.owner.controller_.ranking;

                // The list type is set to the class ranking before the request, because
                // PrivateRankingState switches the same object to the private type.
                l_controller.SetListType(ClassRoomRanking.ListType.ClassRanking);

                API.ClassClassRankingAPI.PostParam param = new API.ClassClassRankingAPI.PostParam();
                param.beginRanking = l_controller.begin_rank;
                param.rankingCount = l_controller.request_rank_count;
                param.type = l_controller.ranking_filter_type;

                API.ClassClassRankingAPI api = new API.ClassClassRankingAPI(state_machine);
                api.SetPostParam(param);
                state_machine.StartCoroutine(Request<API.ClassClassRankingAPI.PostParam, API.ClassClassRnakingData>(api));
            }

            public override void OnExit()
            {
                // This is the only state in the file that calls RequestStop when it is left.
                RequestStop();
            }

            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);

                GameSystem.button_controller.BackLayer();
                GameSystem.scene_manager.ActiveLoadingIcon(false);

                var response = in_response as API.ClassClassRnakingData;

                ClassRoomRanking ranking = state_machine.owner.controller_.ranking;

                // ConversionRankingData converts the response and CreateRankingList builds the
                // rows. The list is not cleared here; ClassRankingState's first and my-rank
                // buttons clear it before they request again.
                ranking.CreateRankingList(ranking.ConversionRankingData(response));

                state_machine.SetState<ClassRankingState>();
            }

            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);

                // Unlike most failure handlers here, this one leaves the layer opened in OnEnter
                // in place; CloseErrorPopup closes it.
                GameSystem.fade_controller.FadeOn(0);
                GameSystem.scene_manager.ActiveLoadingIcon(false);

                ButtonTemplate.DelegateFlag callback = CloseErrorPopup;

                API.ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, callback);
            }

            private void CloseErrorPopup(int in_code)
            {
                GameSystem.fade_controller.FadeOff();
                // A value of -1 retries with the same parameters. Anything else shows
                // ClassRankingState with whatever rows the ranking object already holds.
                if (in_code == -1)
                {
                    GameSystem.button_controller.BackLayer();
                    state_machine.SetState<ClassRankingConnectionState>();
                }
                else
                {
                    // The layer opened in OnEnter is closed here on both paths.
                    GameSystem.button_controller.BackLayer();
                    state_machine.SetState<ClassRankingState>();
                }
            }
        }
#endregion ClassRankingConnectionState

#region ClassRankingLogConnection
        /// <summary>
        /// ClassRankingLogConnection requests the ranking history of the class in the detail's
        /// data, hands the logs to the log panel and then shows ClassRankingLogState.
        /// </summary>
        public class ClassRankingLogConnection : StateModule
        {
            public override void OnEnter()
            {
                GameSystem.scene_manager.ActiveLoadingIcon(true);
                GameSystem.button_controller.NextLayer();

                API.ClassRankingLogAPI api = new API.ClassRankingLogAPI(state_machine);
                API.ClassRankingLogAPI.PostParam param = new API.ClassRankingLogAPI.PostParam();
                param.classId = state_machine.owner.controller_.detail.class_room_information_data.classId;
                api.SetPostParam(param);

                state_machine.StartCoroutine(Request<API.ClassRankingLogAPI.PostParam, API.ClassRankingLogData>(api));
            }

            public override void OnExit()
            {
            }

            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);
                GameSystem.button_controller.BackLayer();

                var response = in_response as API.ClassRankingLogData;

                ClassRoomLogRanking clr_controller = state_machine.owner.controller_.log;
                // The classRankingLogs list goes straight to the log panel, which builds its rows
                // from it.
                clr_controller.CreateRankingLogList(response.classRankingLogs);

                state_machine.SetState<ClassRankingLogState>();
            }

            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);
                GameSystem.button_controller.BackLayer();

                GameSystem.fade_controller.FadeOn(0);
                API.ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, CloseErrorPopup);
            }

            private void CloseErrorPopup(int in_code)
            {
                ClassRoomLogRanking clr_controller = state_machine.owner.controller_.log;

                GameSystem.fade_controller.FadeOff();

                if (in_code == -1)
                {
                    state_machine.SetState<ClassRankingLogConnection>();
                }
                else
                {
                    // When the popup is closed without a retry, the log panel is built from an
                    // empty list, so ClassRankingLogState still opens and shows no rows.
                    List<API.ClassRankingLogData.RankingLogData> l_data = new List<API.ClassRankingLogData.RankingLogData>();
                    clr_controller.CreateRankingLogList(l_data);

                    state_machine.SetState<ClassRankingLogState>();
                }
            }
        }
#endregion ClassRankingLogConnection

#region ClassRankingLogState
        /// <summary>
        /// ClassRankingLogState shows the log panel over a black back screen, with the launcher and
        /// the header buttons turned off. Its back button returns to the screen named by
        /// current_state.
        /// </summary>
        public class ClassRankingLogState : StateModule
        {
            public override void OnEnter()
            {
                state_machine.owner.controller_.log.SetBackButton(PushBackButton);
                // The black back screen is removed in OnExit, so it goes away however the state is
                // left.
                GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 299, 0.7f);

                GameSystem.launcher.ActiveLauncher(false);

                GameSystem.header.HeaderButtonActive(false);

                ClassRoomLogRanking clr_controller = state_machine.owner.controller_.log;
                clr_controller.Hide(ClassRoomObjectBase.HideStates.Display);
            }

            public override void OnExit()
            {
                GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
            }

            void PushBackButton(int in_flag)
            {
                ClassRoomLogRanking clr_controller = state_machine.owner.controller_.log;
                clr_controller.Hide(ClassRoomObjectBase.HideStates.Hide);
                clr_controller.Close();

                // No state on the way to the log sets current_state, so it still names the screen
                // that was showing before. Coming from the member list, the schedule button layer
                // is reset and current_state becomes this state's name, which tells
                // ClassMenberListState to skip its header and panel reset. Otherwise the header
                // and launcher are restored and ClassRankingState is shown.
                if (state_machine.owner.current_state == "ClassMenberListState")
                {
                    state_machine.owner.controller_.detail.class_schedule_list.ResetScheduleButtonLayer();
                    GameSystem.header.BackButtonAnimation(1);
                    state_machine.owner.current_state = GetType().Name;
                    state_machine.owner.SetState<ClassMenberListState>();
                }
                else
                {
                    GameSystem.header.HeaderButtonActive(true);
                    GameSystem.launcher.ActiveLauncher(true);
                    state_machine.owner.SetState<ClassRankingState>();
                }
            }
        }
#endregion ClassRankingLogState

#region ClassRankingState
        /// <summary>
        /// ClassRankingState is the class ranking screen. After a daily print check it wires the
        /// my-rank, first and reward buttons and the filter pulldown, and sets the header back
        /// button. Each button sets begin_rank again and re-enters a connection state.
        /// </summary>
        public class ClassRankingState : StateModule
        {
            /// <summary>
            /// The buttons of this screen ask for 20 entries, while the first request from
            /// ClassDetailState asks for 30.
            /// </summary>
            const int REQUEST_RANKING_COUNT = 20;

            private ClassRoomRanking ranking_;

            public override void OnEnter()
            {
                GameSystem.header.HeaderButtonActive(false);

                // The header buttons stay off until the daily print check calls back. Everything
                // else in OnEnter, including setting current_state, happens inside that callback.
                state_machine.StartCoroutine(RankingPrintCheck((int code) =>
                {
                    GameSystem.header.HeaderButtonActive(true);

                    ranking_ = state_machine.owner.controller_.ranking;
                    ranking_.my_button.SetDelegate(PushMyButton);
                    ranking_.firest_button.SetDelegate(PushFirestButton);
                    ranking_.reward_button.SetDelegate(PushRewardButton);
                    // The saved filter, 0 if it was never saved, is put on the ranking object and
                    // shown on the pulldown as classroom_sort_ followed by the filter in two
                    // digits, so filter 3 gives classroom_sort_03.
                    ranking_.ranking_filter_type = PlayerPrefs.GetInt("ClassRankingFilterType");
                    Common.PulldownButton.ImageInfo info = new Common.PulldownButton.ImageInfo();
                    info.atlas_ = "ClassRoom";
                    info.sprite_name_ = "classroom_sort_" + ranking_.ranking_filter_type.ToString("D2");

                    ranking_.pulldown_button.setButtonLabelImage(info);
                    // The pulldown gets two callbacks. Only the first one acts, passing the chosen
                    // index on as the new filter type.
                    ranking_.pulldown_button.init((int in_index) =>
                    {
                        PushRankingFilterButton(in_index);
                    }, (int in_index) => { });

                    ranking_.Hide(ClassRoomObjectBase.HideStates.Display);

                    GameSystem.header.PageTitleIdSet(Academy.Header.Header.PageTitle.ClassRanking);

                    GameSystem.header.BackButtonAnimation(0);
                    GameSystem.header.SetBackButton(BackButton);

                    GameSystem.launcher.ChangeLauncherInformation(Launcher.Launcher.InfomationPage.ClassRanking);

                    state_machine.owner.current_state = GetType().Name;
                }));
            }

            public override void OnExit()
            {
            }

            private void ClearDelegate()
            {
            }

            private void PushMyRankingItem()
            {
                state_machine.owner.SetState<ClassRankingLogConnection>();
            }

            void BackButton(int flag)
            {
                state_machine.owner.controller_.ranking.Hide(ClassRoomObjectBase.HideStates.Hide);
                ClassRoomRanking l_ranking = state_machine.owner.controller_.ranking;

                // Leaving the ranking resets begin_rank to 1 and the count to 20. It then goes to
                // ClassMenberState if is_class_mate_room is set and to ClassDetailState otherwise,
                // and clears the flag on both paths.
                l_ranking.begin_rank = 1;
                l_ranking.request_rank_count = ClassRankingState.REQUEST_RANKING_COUNT;
                l_ranking.Close();

                ClassRoomController l_controller = state_machine.owner.controller_;
                if (l_controller.is_class_mate_room)
                {
                    l_controller.is_class_mate_room = false;
                    state_machine.owner.SetState<ClassMenberState>();
                }
                else
                {
                    l_controller.is_class_mate_room = false;
                    state_machine.owner.SetState<ClassDetailState>();
                }
            }

            void PushFirestButton(int in_flag)
            {
                ClassRoomRanking l_ranking = state_machine.owner.controller_.ranking;

                l_ranking.Close();
                // The first-page button asks from -1 for 20 entries and clears the list. It goes
                // straight to ClassRankingConnectionState without refreshing the class data.
                l_ranking.begin_rank = -1;
                l_ranking.request_rank_count = ClassRankingState.REQUEST_RANKING_COUNT;
                l_ranking.ClearRankingList();

                state_machine.SetState<ClassRankingConnectionState>();
            }

            void PushMyButton(int in_flag)
            {
                ClassDetail l_detail = state_machine.owner.controller_.detail;
                ClassRoomRanking l_ranking = state_machine.owner.controller_.ranking;
                // The start is two above the player's rank. If the filter equals the class's
                // classRankId, it is two above classClassRank from the ranking object's data; any
                // other non-zero filter uses -1. For example, rank 7 with filter 0 gives 5, and
                // with another non-zero filter it gives -1.
                int l_my_ranking = l_detail.class_room_information_data.rank - 2;

                if (l_ranking.ranking_filter_type == l_detail.class_room_information_data.classRankId)
                {
                    l_my_ranking = state_machine.owner.controller_.ranking.class_room_information_data.classClassRank - 2;
                }
                else if (l_ranking.ranking_filter_type != 0)
                {
                    l_my_ranking = -1;
                }

                l_ranking.Close();
                l_ranking.begin_rank = l_my_ranking;
                l_ranking.request_rank_count = ClassRankingState.REQUEST_RANKING_COUNT;
                l_ranking.ClearRankingList();

                // This goes through ClassInformationUpdateConnectionState, so the class data is
                // fetched again before the ranking request. The begin_rank computed above is sent
                // unchanged.
                state_machine.SetState<ClassInformationUpdateConnectionState>();
            }

            void PushRewardButton(int in_flag)
            {
                // The reward state ends by calling NextState rather than naming a state, and
                // ClassRankingState is passed here as the second type argument.
                state_machine.SetState<ClassRankingRewardWebViewState, ClassRankingState>();
            }

            void PushRankingFilterButton(int in_type)
            {
                // The filter is saved to PlayerPrefs, which is where ClassDetailState and the next
                // entry into this screen read it from. The class's own filter and filter 0 go to
                // the player's position through PushMyButton; other filters go through
                // PushFirestButton.
                PlayerPrefs.SetInt("ClassRankingFilterType", in_type);
                ranking_.ranking_filter_type = in_type;

                ClassRoomController l_controller = state_machine.owner.controller_;
                if (in_type == l_controller.detail.class_room_information_data.classRankId || in_type == 0)
                {
                    PushMyButton(0);
                }
                else
                {
                    PushFirestButton(0);
                }
            }

            private IEnumerator RankingPrintCheck(System.Action<int> in_end)
            {
                yield return state_machine.owner.StartCoroutine(GameSystem.daily_print.PrintClearApi(35));
                //初回確認
                GameSystem.daily_print.InScene(in_end);
            }
        }
#endregion ClassRankingState

#region FadeInState
        /// <summary>
        /// FadeInState shows the panels for the target screen and starts a fade in, unless the
        /// scene was opened with relay data. OnProc waits for the fade to end and then enters the
        /// screen named by next_state_name_.
        /// </summary>
        public class FadeInState : StateModule
        {
            public override void OnEnter()
            {
                ClassRoomController l_controller = state_machine.owner.controller_;

                switch (state_machine.owner.next_state_name_)
                {
                    case "ClassMenberListState":
                        l_controller.member_list.Hide(ClassRoomObjectBase.HideStates.Display);
                        l_controller.detail.Hide(ClassRoomObjectBase.HideStates.Display);
                        l_controller.sns.Hide(ClassRoomObjectBase.HideStates.Display);
                        break;
                }

                // When the scene argument is a ClassRoomRelayData, no fade in starts. Instead, the
                // member delegate is attached and the player's own icon has its button delegate
                // called from code, which leads through PushMember to the player's profile.
                ClassRoomRelayData l_relay_data = GameSystem.scene_manager.scene_argument as ClassRoomRelayData;

                if (l_relay_data == null)
                {
                    GameSystem.fade_controller.FadeIn(0, 0f, 0.3f);
                }
                else
                {
                    l_controller.member_list.push_member = PushMember;
                    // FirstOrDefault picks the first icon whose member userId is the player's.
                    CharaIconObject l_icon = l_controller.member_list.character_icon_object_list.Where(icon => icon.member_param.userId == GameSystem.user.parameter.user_id).FirstOrDefault();
                    l_icon.CallButtonDelegate();
                }
            }

            public override void OnProc()
            {
                // Nothing happens while a fade is running. The state changes in the first frame
                // that reports no fade.
                if (!GameSystem.fade_controller.IsFade())
                {
                    ClassRoomController l_controller = state_machine.owner.controller_;

                    switch (state_machine.owner.next_state_name_)
                    {
                        case "ClassMenberListState":
                            GameSystem.header.PageTitleIdSet(Academy.Header.Header.PageTitle.ClassRoom);
                            // Right after the loading chain the flag is still true, so the list
                            // opens with the data just fetched. Once ClassMenberListState has
                            // cleared it, the class data is requested again first.
                            if (state_machine.owner.is_class_room_connect_)
                            {
                                state_machine.owner.SetState<ClassMenberListState>();
                            }
                            else
                            {
                                state_machine.owner.SetState<ClassMemberListConnectState>();
                            }
                            break;

                        // For a profile, the background is switched before ClassMenberState is
                        // entered.
                        case "ClassMenberState":
                            l_controller.ChangeBgTexture(false);
                            state_machine.owner.SetState<ClassMenberState>();
                            break;

                        case "PrivateRankingState":
                            GameSystem.header.PageTitleIdSet(Academy.Header.Header.PageTitle.SoloRanking);
                            state_machine.owner.SetState<PrivateRankingConnectionState>();
                            break;
                    }
                }
            }

            public override void OnExit()
            {
            }

            /// <summary>
            /// PushMember does the same as ClassMenberListState.PushMember, without ClearDelegate.
            /// Only the relay path in OnEnter attaches it.
            /// </summary>
            void PushMember(API.ClassRoomInformationData.UserData param)
            {
                state_machine.owner.controller_.user_id = (int)param.userId;
                state_machine.owner.return_state_name_ = "ClassMenberListState";
                state_machine.owner.next_state_name_ = "ClassMenberState";
                state_machine.owner.SetState<FadeOutState>();
            }
        }
#endregion FadeInState

#region FadeOutState
        /// <summary>
        /// FadeOutState starts a fade out and, once the fade is over, routes on next_state_name_.
        /// It returns to the list through a fresh class data request, goes on to FadeInState for
        /// the private ranking, or opens a profile after hiding the list panels.
        /// </summary>
        public class FadeOutState : StateModule
        {
            public override void OnEnter()
            {
                GameSystem.fade_controller.FadeOut(100, 1f);
            }

            public override void OnProc()
            {
                if (!GameSystem.fade_controller.IsFade())
                {
                    switch (state_machine.owner.next_state_name_)
                    {
                        case "ClassMenberListState":
                            GameSystem.header.PageTitleIdSet(Academy.Header.Header.PageTitle.ClassRoom);
                            state_machine.owner.controller_.ChangeBgTexture(true);
                            state_machine.owner.SetState<ClassRoomState.ClassMemberListConnectState>();
                            break;

                        case "PrivateRankingState":
                            GameSystem.header.PageTitleIdSet(Academy.Header.Header.PageTitle.SessionEvent);
                            state_machine.owner.controller_.ChangeBgTexture(true);
                            state_machine.owner.SetState<ClassRoomState.FadeInState>();
                            break;

                        case "ClassMenberState":
                            state_machine.owner.controller_.member_list.Hide(ClassRoomObjectBase.HideStates.Hide);
                            state_machine.owner.controller_.detail.Hide(ClassRoomObjectBase.HideStates.Hide);
                            state_machine.owner.controller_.sns.Hide(ClassRoomObjectBase.HideStates.Hide);
                            GameSystem.header.PageTitleIdSet(Academy.Header.Header.PageTitle.ClassmateRoom);
                            state_machine.owner.controller_.ChangeBgTexture(false);
                            state_machine.owner.SetState<ClassRoomState.ClassMenberState>();
                            break;
                    }
                }
            }

            public override void OnExit()
            {
            }
        }
#endregion FadeOutState

#region Finalize
        /// <summary>
        /// Finalize only resets the header back button when it is entered.
        /// </summary>
        public class Finalize : StateModule
        {
            public override void OnEnter()
            {
                GameSystem.header.ResetBackButton();
            }

            public override void OnExit()
            {
            }
        }
#endregion Finalize

#region Initialize
        /// <summary>
        /// Initialize fades on, starts the BGM, opens an input layer and sets the class room title
        /// and launcher page. It then waits for the resources before the first server request.
        /// </summary>
        public class Initialize : StateModule
        {
            public override void OnEnter()
            {
                GameSystem.fade_controller.FadeOn(500, 1f);
                state_machine.owner.current_state = GetType().Name;
                CRI.AtomAudioPlayer.PlayBGM("BGM_MYROOM", true);
                GameSystem.button_controller.NextLayer();
                GameSystem.header.PageTitleIdSet( Academy.Header.Header.PageTitle.ClassRoom );

                GameSystem.launcher.ChangeLauncherInformation(Launcher.Launcher.InfomationPage.ClassRoom);

                // The completion callback sets next_state_name_ and starts
                // MyRoomInfoConnectionState. ClassMemberListConnectState later sets
                // next_state_name_ again before FadeInState reads it.
                LoadBinde(() =>
                {
                    state_machine.owner.next_state_name_ = "ClassMemberListState";
                    state_machine.owner.SetState<MyRoomInfoConnectionState>();
                });
            }

            /// <summary>
            /// The icon bind coroutine is started directly on the state machine. The background,
            /// schedule window and parchment textures are queued on the resource load manager, and
            /// only those queued tasks are handed to LoadStart together with in_complte.
            /// </summary>
            private void LoadBinde(System.Action in_complte)
            {
                ClassRoomController l_controller = state_machine.owner.controller_;
                state_machine.StartCoroutine(l_controller.member_list.character_icon_bind_load.SetCRI());
                GameSystem.instance.resource_load_manager.AddTask(l_controller.LoadBgTexture());

                GameSystem.instance.resource_load_manager.AddTask(l_controller.detail.ScheduleWindowTextureLoad());
                GameSystem.instance.resource_load_manager.AddTask(l_controller.log.LoadParchmentTexture());
                GameSystem.instance.resource_load_manager.LoadStart(in_complte);
            }

            public override void OnProc()
            {
            }

            public override void OnExit()
            {
            }
        }
#endregion Initialize

#region LoadState
        /// <summary>
        /// LoadState goes straight to ClassMemberListConnectState when it is entered.
        /// </summary>
        public class LoadState : StateModule
        {
            public override void OnEnter()
            {
                state_machine.owner.SetState<ClassMemberListConnectState>();
            }

            public override void OnExit()
            {
            }
        }
#endregion LoadState

#region MyRoomInfoConnectionState
        /// <summary>
        /// MyRoomInfoConnectionState requests the user info before the class data. The response is
        /// not read here, and success moves on to ClassMemberListConnectState.
        /// </summary>
        public class MyRoomInfoConnectionState : StateModule
        {
            public override void OnEnter()
            {
                GameSystem.scene_manager.ActiveLoadingIcon(true);
                GameSystem.button_controller.NextLayer();
                API.UserInfoAPI api = new API.UserInfoAPI(state_machine);
                state_machine.StartCoroutine(Request<API.UserInfoAPI.PostParam, API.UserInfoDataList>(api));
            }

            public override void OnExit()
            {
            }

            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);
                GameSystem.scene_manager.ActiveLoadingIcon(false);
                GameSystem.button_controller.BackLayer();
                state_machine.SetState<ClassMemberListConnectState>();
            }

            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);
                GameSystem.scene_manager.ActiveLoadingIcon(false);

                // Whatever the popup returns, the layer from OnEnter is closed and this state is
                // re-entered, so the request is retried every time.
                ButtonTemplate.DelegateFlag callback = (int in_error_code) =>
                {
                    GameSystem.button_controller.BackLayer();
                    state_machine.SetState<MyRoomInfoConnectionState>();
                };

                API.ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, callback);
            }
        }
#endregion MyRoomInfoConnectionState

#region PrivateRankingConnectionState
        /// <summary>
        /// PrivateRankingConnectionState requests one page of the private ranking with the begin,
        /// count and filter left on the ranking object. It rebuilds the list using the controller's
        /// user_id and then shows PrivateRankingState.
        /// </summary>
        public class PrivateRankingConnectionState : StateModule
        {
            ClassRoomRanking class_room_ranking_ = null;
            public override void OnEnter()
            {
                GameSystem.scene_manager.ActiveLoadingIcon(true);
                GameSystem.header.PageTitleIdSet(Academy.Header.Header.PageTitle.SoloRanking);

                // The ranking object is kept in a field for the success handler, and OnExit sets
                // it back to null.
                class_room_ranking_ = state_machine.owner.controller_.ranking;

                API.ClassPrivateRankingAPI api = new API.ClassPrivateRankingAPI(state_machine);

                API.ClassPrivateRankingAPI.PostParam param = new API.ClassPrivateRankingAPI.PostParam();
                param.beginRanking = class_room_ranking_.begin_rank;
                param.rankingCount = class_room_ranking_.request_rank_count;
                param.type = class_room_ranking_.ranking_filter_type;

                api.SetPostParam(param);

                // The input layer opens after the parameters are set, just before the request
                // starts; both handlers close it.
                GameSystem.button_controller.NextLayer();
                state_machine.StartCoroutine(Request<API.ClassPrivateRankingAPI.PostParam, API.ClassPrivateRankingData>(api));
            }

            public override void OnExit()
            {
                class_room_ranking_ = null;
            }

            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);

                GameSystem.button_controller.BackLayer();
                GameSystem.scene_manager.ActiveLoadingIcon(false);

                var response = in_response as API.ClassPrivateRankingData;

                ClassRoomController l_cr_controller = state_machine.owner.controller_;

                // Here the list is cleared before the new rows are built. ConversionRankingData
                // also receives user_id, which is set by ClassMenberListState.PushDetail, by both
                // PushMember handlers and by ClassMenberState's back button.
                class_room_ranking_.ClearRankingList();
                class_room_ranking_.CreateRankingList(class_room_ranking_.ConversionRankingData(l_cr_controller.user_id, response));

                state_machine.SetState<PrivateRankingState>();
            }

            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);

                GameSystem.button_controller.BackLayer();

                GameSystem.scene_manager.ActiveLoadingIcon(false);
                GameSystem.fade_controller.FadeOn(0);

                ButtonTemplate.DelegateFlag callback = CloseErrorPopup;

                API.ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, callback);
            }

            private void CloseErrorPopup(int in_code)
            {
                GameSystem.fade_controller.FadeOff();

                // A value of -1 retries. Any other choice shows PrivateRankingState with the rows
                // the list already holds.
                if (in_code == -1)
                {
                    state_machine.SetState<PrivateRankingConnectionState>();
                }
                else
                {
                    state_machine.SetState<PrivateRankingState>();
                }
            }
        }
#endregion PrivateRankingConnectionState

#region PrivateRankingState
        /// <summary>
        /// PrivateRankingState is the private ranking screen, wired like ClassRankingState but
        /// without a daily print check and with 30 entries per request.
        /// </summary>
        public class PrivateRankingState : StateModule
        {
            private ClassRoomRanking ranking_;
            const int REQUEST_RANK_COUNT = 30;

            public override void OnEnter()
            {
                ranking_ = state_machine.owner.controller_.ranking;
                ranking_.my_button.SetDelegate(PushMyRanking);
                ranking_.firest_button.SetDelegate(PushPrivateFirestRanking);
                ranking_.reward_button.SetDelegate(PushRewardButton);
                // Its own PlayerPrefs key, PrivateRankingFilterType, keeps the private filter
                // apart from the class one.
                ranking_.ranking_filter_type = PlayerPrefs.GetInt("PrivateRankingFilterType");
                Common.PulldownButton.ImageInfo info = new Common.PulldownButton.ImageInfo();
                info.atlas_ = "ClassRoom";
                info.sprite_name_ = "classroom_sort_" + ranking_.ranking_filter_type.ToString("D2");

                ranking_.pulldown_button.setButtonLabelImage(info);
                ranking_.pulldown_button.init((int in_index) =>
                {
                    PushRankingFilterButton(in_index);
                }, (int in_index) => { });

                ranking_.SetListType(ClassRoomRanking.ListType.PrivateRanking);
                ranking_.Hide(ClassRoomObjectBase.HideStates.Display);

                GameSystem.header.PageTitleIdSet(Academy.Header.Header.PageTitle.SoloRanking);
                GameSystem.header.SetBackButton(BackButton);
                GameSystem.header.BackButtonAnimation(0);

                GameSystem.launcher.ChangeLauncherInformation(Launcher.Launcher.InfomationPage.PrivateRanking);
            }

            public override void OnExit()
            {
            }

            private void ClearDelegate()
            {
            }

            private void PushMyRanking(int in_flag)
            {
                ClassRoomRanking l_ranking = state_machine.owner.controller_.ranking;
                // The start uses the privateRank in character_detail_data, which holds either the
                // last opened profile or the player data built by PushDetail. A filter equal to
                // classRankId uses privateClassRank, and other non-zero filters use -1. For
                // example, privateRank 9 with filter 0 gives 7.
                int l_my_ranking = state_machine.owner.controller_.character_detail_controller.character_detail_data.privateRank - 2;

                int l_filter_type = l_ranking.ranking_filter_type;

                if (l_filter_type == l_ranking.class_room_information_data.classRankId)
                {
                    l_my_ranking = state_machine.owner.controller_.ranking.class_room_information_data.privateClassRank - 2;
                }
                else if (l_filter_type != 0)
                {
                    l_my_ranking = -1;
                }

                l_ranking.Close();
                l_ranking.begin_rank = l_my_ranking;
                l_ranking.request_rank_count = REQUEST_RANK_COUNT;
                l_ranking.ClearRankingList();

                state_machine.owner.SetState<ClassRoomState.PrivateRankingConnectionState>();
            }

            private void PushPrivateFirestRanking(int in_flag)
            {
                ClassRoomRanking l_ranking = state_machine.owner.controller_.ranking;

                l_ranking.Close();
                // The first page starts at 1 here, while ClassRankingState's first button uses -1.
                // The list is not cleared here; the connection state clears it when the request
                // succeeds.
                l_ranking.begin_rank = 1;
                l_ranking.request_rank_count = REQUEST_RANK_COUNT;

                state_machine.owner.SetState<PrivateRankingConnectionState>();
            }

            private void BackButton(int flag)
            {
                ClassRoomRanking l_ranking = state_machine.owner.controller_.ranking;
                l_ranking.Close();

                // begin_rank and the count are reset for the next visit. is_friend_info_state
                // decides the way back: when set, the ranking was opened from a profile and
                // FadeOutState returns to it; when unset, ClassDetailState is shown. The flag is
                // cleared after the state change is requested.
                l_ranking.begin_rank = 1;
                l_ranking.request_rank_count = REQUEST_RANK_COUNT;
                l_ranking.Hide(ClassRoomObjectBase.HideStates.Hide);

                if (l_ranking.is_friend_info_state)
                {
                    state_machine.owner.next_state_name_ = "ClassMenberState";
                    state_machine.owner.SetState<FadeOutState>();
                }
                else
                {
                    state_machine.owner.SetState<ClassDetailState>();
                }

                l_ranking.is_friend_info_state = false;
            }

            void PushRewardButton(int in_flag)
            {
                state_machine.SetState<PrivateRankingRewardWebViewState, PrivateRankingState>();
            }

            void PushRankingFilterButton(int in_type)
            {
                PlayerPrefs.SetInt("PrivateRankingFilterType", in_type);
                ranking_.ranking_filter_type = in_type;

                ClassRoomController l_controller = state_machine.owner.controller_;
                // The rule matches the class screen: the class's own filter or 0 goes to the shown
                // character's position, and any other filter goes to the first page.
                if (ranking_.ranking_filter_type == l_controller.detail.class_room_information_data.classRankId || ranking_.ranking_filter_type == 0)
                {
                    PushMyRanking(0);
                }
                else
                {
                    PushPrivateFirestRanking(0);
                }
            }
        }
#endregion PrivateRankingState

#region RankingRuleState
        /// <summary>
        /// RankingRuleState opens the RankingRule entry of URLList after opening an input layer. In
        /// the web view case, that layer stays open until the view's close callback deletes the
        /// view, closes the layer and returns to ClassDetailState.
        /// </summary>
        public class RankingRuleState : StateModule
        {
            public override void OnEnter()
            {
                GameSystem.button_controller.NextLayer();

                URL _webview_url = URLList.GetUrl("RankingRule");
                string _url = _webview_url.GetURL();

                // Outside the web view, the page opens in an external browser, the input layer
                // opened above is released and the screen returns to the class detail page.
                if (_webview_url.GetViewType() == URL.ViewType.Webview)
                {
                    state_machine.owner.CreateWebview(_url, () =>
                        {
                            state_machine.owner.DeleteWebview();
                            GameSystem.button_controller.BackLayer();
                            state_machine.SetState<ClassDetailState>();
                        }
                        , true);
                }
                else
                {
                    Application.OpenURL(_url);
                    GameSystem.button_controller.BackLayer();
                    state_machine.SetState<ClassDetailState>();
                }
            }

            public override void OnExit()
            {
            }
        }
#endregion RankingRuleState

#region ClassRankingRewardWebViewState
        /// <summary>
        /// ClassRankingRewardWebViewState opens the ClassRankReward page. Whether the page closes
        /// in the web view or opens outside, the state ends with NextState, and ClassRankingState
        /// enters it with itself as the second type argument.
        /// </summary>
        public class ClassRankingRewardWebViewState : StateModule
        {
            public override void OnEnter()
            {
                GameSystem.button_controller.NextLayer();

                URL _webview_url = URLList.GetUrl("ClassRankReward");
                string _url = _webview_url.GetURL();

                if (_webview_url.GetViewType() == URL.ViewType.Webview)
                {
                    state_machine.owner.CreateWebview(_url, () =>
                        {
                            state_machine.owner.DeleteWebview();
                            GameSystem.button_controller.BackLayer();
                            state_machine.NextState();
                        }
                        , true);
                }
                else
                {
                    Application.OpenURL(_url);
                    GameSystem.button_controller.BackLayer();
                    state_machine.NextState();
                }
            }

            public override void OnExit()
            {
            }
        }
#endregion ClassRankingRewardWebViewState

#region PrivateRankingRewardWebViewState
        /// <summary>
        /// PrivateRankingRewardWebViewState opens the PersonalRankReward page in the same way and
        /// ends with NextState. PrivateRankingState enters it with itself as the second type
        /// argument.
        /// </summary>
        public class PrivateRankingRewardWebViewState : StateModule
        {
            public override void OnEnter()
            {
                GameSystem.button_controller.NextLayer();

                URL _webview_url = URLList.GetUrl("PersonalRankReward");
                string _url = _webview_url.GetURL();

                if (_webview_url.GetViewType() == URL.ViewType.Webview)
                {
                    state_machine.owner.CreateWebview(_url, () =>
                        {
                            state_machine.owner.DeleteWebview();
                            GameSystem.button_controller.BackLayer();
                            state_machine.NextState();
                        }
                        , true);
                }
                else
                {
                    Application.OpenURL(_url);
                    GameSystem.button_controller.BackLayer();
                    state_machine.NextState();
                }
            }

            public override void OnExit()
            {
            }
        }
#endregion PrivateRankingRewardWebViewState

#region TweetsDataConnection
        /// <summary>
        /// TweetsDataConnection requests the tweets for the member list's classId, stores them in
        /// the sns object and moves on to BoardDataConnection.
        /// </summary>
        public class TweetsDataConnection : StateModule
        {
            public override void OnEnter()
            {
                //ツイートボード情報取得T通信
                GameSystem.button_controller.NextLayer();

                ClassRoomController l_controller = state_machine.owner.controller_;
                API.ClassTweetAPI.PostParam l_post_param = new API.ClassTweetAPI.PostParam();
                l_post_param.classId = l_controller.member_list.class_room_information_data.classId;
                API.ClassTweetAPI l_api = new API.ClassTweetAPI(state_machine);
                l_api.SetPostParam(l_post_param);
                state_machine.StartCoroutine(Request<API.ClassTweetAPI.PostParam, API.ClassTweetData>(l_api));
            }

            public override void OnExit()
            {
            }

            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);

                GameSystem.button_controller.BackLayer();

                var l_response = in_response as API.ClassTweetData;
                ClassSNS l_sns = state_machine.owner.controller_.sns;
                // SetTweetData receives the response as cast with as, so a response of another
                // type arrives as null.
                l_sns.SetTweetData(l_response);

                state_machine.SetState<ClassRoomState.BoardDataConnection>();
            }

            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);
                GameSystem.button_controller.BackLayer();

                GameSystem.button_controller.NextLayer();
                ButtonTemplate.DelegateFlag callback = (int in_code) =>
                {
                    // As in BoardDataConnection, the failed response's code decides. Code -1
                    // closes the popup's layer and retries; any other code leaves the scene
                    // through NextScene.
                    switch (in_response.code)
                    {
                        case -1:
                            GameSystem.button_controller.BackLayer();
                            state_machine.SetState<TweetsDataConnection>();
                            break;
                        default:
                            GameSystem.scene_manager.NextScene(4, true, true);
                            break;
                    }
                };
                API.ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, callback);
            }
        };
#endregion TweetsDataConnection
    };
}

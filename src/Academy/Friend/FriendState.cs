/*
 * Runs the friend screen as a state machine whose steps are nested StateModule classes, all
 * sharing the FriendController fetched in onAwake. Startup chains user info, release titles, the
 * background texture and the friend information request, then a fade-in, the major arcana alert,
 * the present popup, the daily print and the degree popups, before reaching FriendListState and
 * FriendListMainState. Most connection states raise a button layer and the loading icon and post
 * one request. Their success handlers update the controller's list, counters or badges and switch
 * to a display state. On failure an error popup opens, and its close callback either retries the
 * same state or falls back.
 */
using Academy.ArcanaBattle.BattleSelect;
using Academy.CharacterDetail;
using Academy.Header;
using Academy.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Academy.Friend
{
    /// <summary>
    /// Owner of the state machine and a Unity component, since it uses Instantiate, Destroy and
    /// transform. SetOwner(this) in onAwake lets every nested state reach controller_,
    /// current_state_ and EventPrintInstance through state_machine.owner.
    /// </summary>
    public class FriendState : FSM.StateMachine<FriendState>
    {
        /// <summary>
        /// Scene controller shared by every state. It is set in onAwake from
        /// GameSystem.scene_controller and finalized in onRelease, so states may only use it
        /// between those two calls.
        /// </summary>
        private FriendController controller_;
        /// <summary>
        /// Label written by many OnEnter methods. Within this class it is read only by the log in
        /// onAwake, and no transition depends on it.
        /// </summary>
        private string current_state_ = string.Empty;
        /// <summary>
        /// Prefab assigned in the inspector. EventPrintInstance clones it on first use, and
        /// onRelease drops the reference.
        /// </summary>
        [SerializeField]
        private SpecialEvent.SpecialEventPrintObject event_print_prefab_;

        /// <summary>
        /// Clone of the prefab, created on demand and shared by FriendApprovalPendingState and
        /// FriendDailyPrintState through EventPrintInstance. onRelease destroys it.
        /// </summary>
        private SpecialEvent.SpecialEventPrintObject event_print_obj_;
        /// <summary>
        /// Creates the print object on first access and returns the same instance afterwards. It is
        /// parented under this transform with its local position, rotation and scale reset, so it
        /// sits at the owner's origin with unit scale whatever values the prefab was saved with.
        /// </summary>
        private SpecialEvent.SpecialEventPrintObject EventPrintInstance
        {
            get
            {
                // Unity's overloaded == also treats a destroyed object as null, so a clone
                // destroyed elsewhere is recreated here on the next access.
                if (event_print_obj_ == null)
                {
                    event_print_obj_ = Instantiate(event_print_prefab_);
                    // The parent is set before the local values so that they are taken relative to
                    // this object.
                    event_print_obj_.transform.parent = transform;
                    event_print_obj_.transform.localPosition = Vector3.zero;
                    event_print_obj_.transform.localRotation = Quaternion.identity;
                    event_print_obj_.transform.localScale = Vector3.one;
                }
                return event_print_obj_;
            }
        }
        // 初期化
        protected override void onAwake()
        {
            // SetOwner has to come first so nested states can reach this owner. The controller is
            // then initialized here, before onStart picks the first state.
            SetOwner(this);
			// Direct cast of the global scene controller; C# throws InvalidCastException if the
			// active scene controller is not a FriendController.
			controller_ = (FriendController)GameSystem.scene_controller;
            controller_.Initialize();
            Debug.Log(current_state_);
        }

        // 開始
        protected override void onStart()
        {
            // Entry of the startup chain: user info, then release titles, texture load and
            // InitializeState, each step setting the next on success.
            SetState<FriendMyRoomInfoConnectionState>();
        }

        // 更新
        protected override void onUpdate()
        {
            // Only the main state is ticked each frame. States such as FriendFadeInState,
            // FriendStateFadeInState and FriendListMainState depend on this OnProc call for fade
            // polling and timers.
            if (mainState != null)
            {
                mainState.OnProc();
            }
        }

        // 解放
        protected override void onRelease()
        {
            // Releases the base machine first, then finalizes the controller, then destroys the
            // print clone if one was ever created and clears both references.
            base.onRelease();
            controller_.Final();
            event_print_prefab_ = null;
            if (event_print_obj_ != null)
            {
                Destroy(event_print_obj_.gameObject);
                event_print_obj_ = null;
            }
        }

        // ここからステート定義-------------------------------------------------------------------

        #region フレンド一覧表示

        public class FriendApplyingListConnectionState : StateModule
        {
            /// <summary>
            /// Fetches with listType 3 and, on success, builds rows from requestList with
            /// SetFriendData type 4 before moving to FriendApplyingState. The rows already shown
            /// are despawned before the request is sent.
            /// </summary>
            public override void OnEnter()
            {
                state_machine.owner.current_state_ = "FriendListConnectionState";
                // This NextLayer is matched by BackLayer in both RequestSuccess and
                // RequestFailure.
                GameSystem.button_controller.NextLayer();
                GameSystem.scene_manager.ActiveLoadingIcon(true);

                FriendListObject l_friend_object = state_machine.owner.controller_.friend_list_object;
                l_friend_object.friend_list.AllDespown();
                // フレンド一覧用データ受信APIリクエスト
                API.FriendInformationAPI l_api = new API.FriendInformationAPI(state_machine);
                API.FriendInformationAPI.PostData l_post = new API.FriendInformationAPI.PostData();
                l_post.listType = 3;
                l_api.SetPostParam(l_post);
                // The request runs as a coroutine on state_machine. Its result arrives in
                // RequestSuccess or RequestFailure below.
                state_machine.StartCoroutine(Request<API.FriendInformationAPI.PostData, API.FriendInformationData>(l_api));
            }

            public override void OnExit()
            {
                // Leaving this state calls RequestStop, which ties the request's lifetime to the
                // state.
                RequestStop();
            }
            
            #region リクエスト結果

            /// <summary>
            /// Turns the response into FriendData rows, rebuilds the list and sets the applying
            /// badge. A null requestList and an empty one end the same way. Both show empty text
            /// variant 1, hide the slider, set the badge label to "0" and turn the tab badge off.
            /// </summary>
            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);

                API.FriendInformationData l_data = in_response as API.FriendInformationData;
                GameSystem.scene_manager.ActiveLoadingIcon(false);
                GameSystem.button_controller.BackLayer();

                FriendListObject l_friend_object = state_machine.owner.controller_.friend_list_object;
                FriendController l_friend_controler = state_machine.owner.controller_;
                // SetPartner is called from every FriendInformationAPI response handler in this
                // file. The partner display therefore follows whichever list was fetched last.
                l_friend_controler.SetPartner(l_data.partnerCnt, l_data.partnerMax);

                List<FriendData> l_list = new List<FriendData>();

                //リクエストが空か
                if (l_data.requestList != null)
                {
                    foreach (API.FriendInformationData.FriendListData friend in l_data.requestList)
                    {
                        FriendData l_friend_data = new FriendData();
                        // FriendRejectState sends list_type 4 back to
                        // FriendApplyingListConnectionState, which is the same number passed here.
                        l_friend_data.SetFriendData(4, friend);
                        l_list.Add(l_friend_data);
                    }
                    l_friend_object.CreateFriendList(l_list);
                    // Example: with 3 requests the label reads "3" and the tab badge is shown.
                    // With 0 requests it reads "0", and the branch below hides the tab badge.
                    l_friend_controler.applying_list_bach.back_count_label.text = l_list.Count.ToString();

                    // For a count, <= 0 only matches 0. It covers a requestList that is present
                    // but empty.
                    if (l_list.Count <= 0)
                    {
                        l_friend_object.SetNoFriendText(1);
                        l_friend_object.no_friend_text_object.SetActive(true);
                        l_friend_controler.friend_list_object.SetActiveSlider(false);

                        //リクエストバッチ
                        l_friend_controler.applying_list_bach.back_count_label.text = "0";
                        l_friend_controler.applying_list_bach.SetActiveTabBach(false);
                    }
                    else
                    {
                        l_friend_object.no_friend_text_object.SetActive(false);

                        //リクエストバッチ
                        l_friend_controler.applying_list_bach.SetActiveTabBach(true);
                    }
                }
                else
                {
                    // A missing requestList gets the same empty treatment, but CreateFriendList is
                    // not called. The rows despawned in OnEnter are therefore not rebuilt.
                    l_friend_object.SetNoFriendText(1);
                    l_friend_object.no_friend_text_object.SetActive(true);
                    l_friend_controler.friend_list_object.SetActiveSlider(false);

                    //リクエストバッチ
                    l_friend_controler.applying_list_bach.back_count_label.text = "0";
                    l_friend_controler.applying_list_bach.SetActiveTabBach(false);
                }
                // Both branches end in FriendApplyingState, which shows whatever list was built
                // here.
                state_machine.SetState<FriendApplyingState>();
            }

            /// <summary>
            /// Undoes the layer and the loading icon, dims the screen with FadeOn and opens an
            /// error popup. PushErrorPopupClose receives the code of the button that closed it.
            /// </summary>
            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);
                GameSystem.button_controller.BackLayer();
                GameSystem.scene_manager.ActiveLoadingIcon(false);
                GameSystem.fade_controller.FadeOn(0,0.5f);
                Academy.UI.ButtonTemplate.DelegateFlag l_delegate = PushErrorPopupClose;
                API.ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, l_delegate, 100);
            }

            /// <summary>
            /// The fade from RequestFailure is lifted first. A code of -1 then re-enters this state
            /// to retry the request, and any other code falls back to FriendApplyingState.
            /// </summary>
            private void PushErrorPopupClose(int in_code)
            {
                GameSystem.fade_controller.FadeOff();
                bool result;
                if (in_code == -1)
                {
                    result=true;
                }
                else
                {
                    result = false;
                }
                if (result) { state_machine.SetState<FriendApplyingListConnectionState>(); }
                else { state_machine.SetState<FriendApplyingState>(); }
            }

            #endregion リクエスト結果
        }

        /// <summary>
        /// Idle display state for the applying list. It shows the list object on enter and hides it
        /// on exit, and nothing in this class leaves the state.
        /// </summary>
        public class FriendApplyingState : StateModule
        {
            public override void OnEnter()
            {
                state_machine.owner.current_state_ = "FriendApplyingState";
                FriendController l_controller = state_machine.owner.controller_;
                // StartAnimation(1) on the sort button is also played by
                // FriendApprovalPendingState and FriendListState, while FriendSearchState plays 0.
                l_controller.sort_button.animation_.StartAnimation(1);
                l_controller.friend_list_object.Hide(FriendObjectBase.HideStates.Display);
                l_controller.friend_list_object.friend_list.ResetItemListRalyer();
            }
            public override void OnExit()
            {
                FriendController l_controller = state_machine.owner.controller_;
                l_controller.friend_list_object.Hide(FriendObjectBase.HideStates.Hide);
            }
        }

        /// <summary>
        /// Posts the selected row's friendId to FriendApprovalAPI. On success it removes the row
        /// locally, raises the displayed friend count by one and refetches the approval list
        /// through FriendApprovalListConnectionState.
        /// </summary>
        public class FriendApprovalConnectionState : StateModule
		{
			public override void OnEnter()
			{
                state_machine.owner.current_state_ = "FriendApprovalConnectionState";
                GameSystem.button_controller.NextLayer();
                GameSystem.scene_manager.ActiveLoadingIcon(true);

                FriendListObject l_friend_object = state_machine.owner.controller_.friend_list_object;
                //フレンド一覧用データ受信APIリクエスト
                API.FriendApprovalAPI l_api = new API.FriendApprovalAPI(state_machine);
                API.FriendApprovalAPI.PostData l_post = new API.FriendApprovalAPI.PostData();
                // Precondition: a row must already be selected in friend_list. The same selection
                // is matched again by friendId in RequestSuccess.
                l_post.friendRequestId = l_friend_object.friend_list.select_friend_data.friendId;
                l_api.SetPostParam(l_post);
                state_machine.StartCoroutine(Request<API.FriendApprovalAPI.PostData, BaseAPIResponse>(l_api));
            }

            public override void OnExit()
            {
                RequestStop();
            }
            #region リクエスト結果

            /// <summary>
            /// The row is found in item_list by friendId rather than by reference, and is removed
            /// from item_list before ClearList empties the display.
            /// </summary>
            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);
                GameSystem.button_controller.BackLayer();

                FriendController l_controller = state_machine.owner.controller_;
                FriendListObject l_friend_object = state_machine.owner.controller_.friend_list_object;

                //認証待ち一覧から情報を探す
                FriendData l_delete_friend_data = l_friend_object.friend_list.item_list.Find(item =>
                item.friendId == l_friend_object.friend_list.select_friend_data.friendId);

                //認証待ち一覧から削除
                l_friend_object.friend_list.item_list.Remove(l_delete_friend_data);

                //一覧を再作成
                l_friend_object.ClearList();

                //フレンド数更新
                l_controller.friend_now_count.SetNum(l_controller.friend_now_count.GetNum() + 1);
                // Bumps the displayed friend count locally, for example from 12 to 13. Only
                // FriendListConnectionState and InitializeState set it from server data.
                l_controller.friend_now_count.Refresh();

                // Refetches the approval-wait list so the remaining entries and the badge are
                // rebuilt from the server.
                state_machine.SetState<FriendApprovalListConnectionState>();
            }

            /// <summary>
            /// Code 20047 gets a custom message from the Friend text table, and other codes pass
            /// null for the popup's default text. The button layer is lowered just before the popup
            /// opens.
            /// </summary>
            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);
                GameSystem.scene_manager.ActiveLoadingIcon(false);
                GameSystem.fade_controller.FadeOn(0, 0.5f);
                string l_text = null;
                if (in_response.code == 20047)
                {
                    l_text = GameTextBank.GameTextList.GetTable("Friend", "FRIEND_TEXT_13").text;
                }
                GameSystem.button_controller.BackLayer();
                API.ErrorCodeList.ErrorCodePopup(in_response.code, 100, null, PushErrorPopupClose, 50, l_text);
            }

            /// <summary>
            /// -1 retries the approval. Any other code returns to FriendApprovalPendingState
            /// without changing the list.
            /// </summary>
            private void PushErrorPopupClose(int in_code)
            {
                GameSystem.fade_controller.FadeOff();

                if (in_code == -1)
                {
                    state_machine.SetState<FriendApprovalConnectionState>();
                }
                else
                {
                    state_machine.SetState<FriendApprovalPendingState>();
                }
            }
            #endregion リクエスト結果
        }

        /// <summary>
        /// Fetches with listType 4, turns approvalWaitList into rows of type 3 and settles in
        /// FriendApprovalPendingState. FriendRejectState comes back here for rows whose list_type
        /// is 3.
        /// </summary>
        public class FriendApprovalListConnectionState : StateModule
        {
            public override void OnEnter()
            {
                state_machine.owner.current_state_ = "FriendApprovalListConnectionState";
                GameSystem.button_controller.NextLayer();
                GameSystem.scene_manager.ActiveLoadingIcon(true);

                //フレンド一覧用データ受信APIリクエスト
                API.FriendInformationAPI l_api = new API.FriendInformationAPI(state_machine);
                API.FriendInformationAPI.PostData l_post = new API.FriendInformationAPI.PostData();
                l_post.listType = 4;
                l_api.SetPostParam(l_post);
                state_machine.StartCoroutine(Request<API.FriendInformationAPI.PostData, API.FriendInformationData>(l_api));
            }

            public override void OnExit()
            {
                RequestStop();
            }
            #region リクエスト結果

            /// <summary>
            /// Has the same shape as the applying-list handler but drives the approval badge. With
            /// 3 waiting entries it shows "3" and turns the badge on. With none, or with a null
            /// list, it shows "0" and turns the badge off through SetActive rather than
            /// SetActiveTabBach.
            /// </summary>
            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);

                API.FriendInformationData l_data = in_response as API.FriendInformationData;
                GameSystem.scene_manager.ActiveLoadingIcon(false);
                GameSystem.button_controller.BackLayer();

                FriendListObject l_friend_object = state_machine.owner.controller_.friend_list_object;
                FriendController l_friend_controler = state_machine.owner.controller_;
                l_friend_controler.SetPartner(l_data.partnerCnt, l_data.partnerMax);

                List<FriendData> l_list = new List<FriendData>();

                //認証待ち一覧があるか
                if (l_data.approvalWaitList != null)
                {
                    foreach (API.FriendInformationData.FriendListData friend in l_data.approvalWaitList)
                    {
                        FriendData l_friend_data = new FriendData();
                        l_friend_data.SetFriendData(3, friend);
                        l_list.Add(l_friend_data);
                    }

                    l_friend_object.CreateFriendList(l_list);
                    l_friend_controler.approval_pending_bach.back_count_label.text = l_list.Count.ToString();

                    if (l_list.Count <= 0)
                    {
                        // The friend list passes 0 and the applying list passes 1 to
                        // SetNoFriendText. This list passes 2.
                        l_friend_object.SetNoFriendText(2);
                        l_friend_object.no_friend_text_object.SetActive(true);
                        l_friend_controler.friend_list_object.SetActiveSlider(false);

                        //認証待ちバッチ
                        l_friend_controler.approval_pending_bach.back_count_label.text = "0";
                        l_friend_controler.approval_pending_bach.SetActive(false);
                    }
                    else
                    {
                        l_friend_object.no_friend_text_object.SetActive(false);

                        //認証待ちバッチ
                        l_friend_controler.approval_pending_bach.SetActive(true);
                    }
                }
                else
                {
                    // With a null approvalWaitList, CreateFriendList is not called and the list
                    // keeps what the previous state left. FriendApprovalConnectionState and
                    // FriendRejectState both call ClearList before coming here.
                    l_friend_controler.friend_list_object.SetNoFriendText(2);
                    l_friend_controler.friend_list_object.no_friend_text_object.SetActive(true);
                    l_friend_controler.friend_list_object.SetActiveSlider(false);

                    //認証待ちバッチ
                    l_friend_controler.approval_pending_bach.back_count_label.text = "0";
                    l_friend_controler.approval_pending_bach.SetActive(false);
                }

                // Both branches end in FriendApprovalPendingState.
                state_machine.SetState<FriendApprovalPendingState>();
            }

            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);
                GameSystem.button_controller.BackLayer();
                GameSystem.scene_manager.ActiveLoadingIcon(false);
                GameSystem.fade_controller.FadeOn(0, 0.5f);
                Academy.UI.ButtonTemplate.DelegateFlag l_delegate = PushErrorPopupClose;
                API.ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, l_delegate, 100);
            }

            /// <summary>
            /// -1 retries the fetch. Any other code shows FriendApprovalPendingState with whatever
            /// list is present.
            /// </summary>
            private void PushErrorPopupClose(int in_code)
            {
                GameSystem.fade_controller.FadeOff();

                if (in_code == -1)
                {
                    state_machine.SetState<FriendApprovalListConnectionState>();
                }
                else
                {
                    state_machine.SetState<FriendApprovalPendingState>();
                }
            }

            #endregion リクエスト結果
        }

        /// <summary>
        /// Display state for the approval-wait list. Besides showing the list, it starts the
        /// special event print check, which creates the print object through EventPrintInstance on
        /// first use.
        /// </summary>
        public class FriendApprovalPendingState : StateModule
        {
            public override void OnEnter()
            {
                state_machine.owner.current_state_ = "FriendApprovalPendingState";
                FriendController l_controller = state_machine.owner.controller_;
                l_controller.sort_button.animation_.StartAnimation(1);
                l_controller.friend_list_object.Hide(FriendObjectBase.HideStates.Display);
                l_controller.friend_list_object.friend_list.ResetItemListRalyer();

                // The coroutine is not awaited, so the state is already displayed while the print
                // check runs.
                state_machine.owner.StartCoroutine(SpecialEvent.SpecialEventPrintProsess.TaskCheck(state_machine.owner,state_machine.owner.EventPrintInstance));
            }
            /// <summary>
            /// The list object is shared with FriendApplyingState and FriendListState, which show
            /// it again on enter.
            /// </summary>
            public override void OnExit()
            {
                FriendController l_controller = state_machine.owner.controller_;
                l_controller.friend_list_object.Hide(FriendObjectBase.HideStates.Hide);
            }
        }
        # endregion フレンド一覧表示

        /// <summary>
        /// Startup step after FriendMajorPresentState. It shows the daily print, then runs the
        /// special event print check, then moves to FriendDegreeCheckState. The button layer raised
        /// on enter is lowered only after both prints have finished.
        /// </summary>
        public class FriendDailyPrintState : StateModule
        {
            public override void OnEnter()
            {
                GameSystem.button_controller.NextLayer();
                // The code passed to InScene's callback is ignored; whatever it is, the event
                // print check follows.
                GameSystem.daily_print.InScene(
                    (code)
                    =>
                    {
                        state_machine.owner.StartCoroutine(EventPrintTaskCheck());
                    }
                    );
            }
            public override void OnExit()
            {
            }
            IEnumerator EventPrintTaskCheck()
            {
                // Yielding on the nested coroutine holds back BackLayer and the degree check until
                // the event print check completes.
                yield return state_machine.owner.StartCoroutine(SpecialEvent.SpecialEventPrintProsess.TaskCheck(state_machine.owner, state_machine.owner.EventPrintInstance));
                GameSystem.button_controller.BackLayer();
                state_machine.SetState<FriendDegreeCheckState>();
                yield return 0;
            }
        }
        /// <summary>
        /// Shows a pending major arcana alert, then at most one release-degree popup, before
        /// opening the list. Each popup consumes the first entry of release_degree_list. Closing it
        /// goes straight to FriendListState, so any further entries stay queued.
        /// </summary>
        public class FriendDegreeCheckState : StateModule
        {
            public override void OnEnter()
            {
                state_machine.StartCoroutine(ReleaseDegreeCheck());
            }
            public override void OnExit()
            {
            }
            /// <summary>
            /// Polls one frame at a time until OpenWindow's close callback clears l_wait. The
            /// lambda captures the local variable, so the loop sees the change.
            /// </summary>
            IEnumerator ReleaseDegreeCheck()
            {
                //大アルカナ解放チェック
                if (GameSystem.instance.major_arcana_arert.CheckAlert())
                {
                    var l_wait = true;
                    GameSystem.instance.major_arcana_arert.OpenWindow(() => { l_wait = false; });
                    do { yield return 0; } while (l_wait);
                }


                // A count above zero means at least one degree is waiting. Only index 0 is used
                // and removed.
                if (AppGameData.temporary.release_degree_list.Count > 0)
                {
                    //ピース解放タイトルがある場合
                    API.DegreeListData l_data = AppGameData.temporary.release_degree_list[0];

                    // The name is wrapped in bold and italic BBCode-style tags for the popup
                    // label.
                    string l_degree_text = string.Format("[b][i]{0}[/i][/b]", l_data.degreeName);
                    string l_description_text = l_data.explanation;
                    string l_bottom_text = string.Empty;

                    // reward picks the bottom line: the Popup table text when true, an empty
                    // string when false.
                    if (l_data.reward)
                    {
                        l_bottom_text = GameTextBank.GameTextList.GetTable("Popup", "DEGREE_POP_TEXT_01").text;
                    }
                    else
                    {
                        l_bottom_text = string.Empty;
                    }

                    // The entry is removed before the popup opens, so it is not shown again even
                    // if the screen is left before the popup closes.
                    AppGameData.temporary.release_degree_list.RemoveAt(0);
                    // This BackOn and the NextLayer below are undone by BackOff and BackLayer in
                    // ReleaseTitleButton.
                    GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 200, 0.7f);
                    GameSystem.button_controller.NextLayer();
                    FriendController l_ctr = state_machine.owner.controller_;
                    l_ctr.degree_pop.gameObject.SetActive(true);
                    // DegreePopupActive is only called from LoadTexture's completion callback,
                    // after the popup object has been activated.
                    state_machine.StartCoroutine(l_ctr.degree_pop.LoadTexture(() =>
                    {
                        state_machine.owner.controller_.degree_pop.DegreePopupActive(201,
                                l_description_text, l_degree_text, l_bottom_text, ReleaseTitleButton);
                    }));
                }
                else
                {
                    // No pending degrees, so the state goes straight to the list.
                    state_machine.SetState<FriendListState>();
                }
            }
            /// <summary>
            /// Close handler of the degree popup. It ignores the button code and removes the
            /// background and the layer before opening the list.
            /// </summary>
            private void ReleaseTitleButton(int in_notUse)
            {
                GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
                GameSystem.button_controller.BackLayer();
                state_machine.SetState<FriendListState>();
            }
        }
        #region フレンド画面表示
        //フェードイン
        public class FriendFadeInState : StateModule
        {
            /// <summary>
            /// Starts a fade and polls IsFade in OnProc. Once the fade ends, it switches the
            /// background with ChangeBg(false), sets the ClassmateRoom title and opens
            /// FriendInformationState.
            /// </summary>
            public override void OnEnter()
            {
                GameSystem.fade_controller.FadeOut(0, 1.0f, 0.3f);
            }

            public override void OnProc()
            {
                if (!GameSystem.fade_controller.IsFade())
                {
                    FriendController l_controller = state_machine.owner.controller_;
                    l_controller.ChangeBg(false);
                    GameSystem.header.PageTitleIdSet(Academy.Header.Header.PageTitle.ClassmateRoom);
                    state_machine.SetState<FriendInformationState>();
                }
            }

            public override void OnExit()
            {
                
            }
        }
        
        //フェードアウト
        public class FriendFadeOutState : StateModule
        {
            /// <summary>
            /// Polls IsFade in the same way as FriendFadeInState, then makes the same background
            /// and header changes and opens FriendInformationState.
            /// </summary>
            public override void OnEnter()
            {
                GameSystem.fade_controller.FadeOut(0, 1.0f, 0.3f);
            }

            public override void OnProc()
            {
                if (!GameSystem.fade_controller.IsFade())
                {
                    FriendController l_controller = state_machine.owner.controller_;
                    l_controller.ChangeBg(false);
                    GameSystem.header.PageTitleIdSet(Academy.Header.Header.PageTitle.ClassmateRoom);
                    state_machine.SetState<FriendInformationState>();
                }
            }

            public override void OnExit()
            {

            }
        }

        #endregion

        /// <summary>
        /// Joins the selected friend's major arcana room. It loads the battle data through
        /// arcana_manager and, when error_code is 0, changes scene to ArcanaBattle with the
        /// friend's id as the scene argument. Other codes show an error popup whose close code
        /// chooses a retry, the PP recovery popup or a return to the list.
        /// </summary>
        public class FriendFriendMajorStartConnectionState : StateModule
        {
            public override void OnEnter()
            {
                state_machine.StartCoroutine(FriendBigArcanaBattleStartConnection());
            }
            public override void OnExit()
            {
            }
            private IEnumerator FriendBigArcanaBattleStartConnection()
            {
                GameSystem.button_controller.NextLayer();
                GameSystem.scene_manager.ActiveLoadingIcon(true);

                FriendController l_controller = state_machine.owner.controller_;
                FriendData l_friend_data = l_controller.friend_list_object.friend_list.select_friend_data;

                // use_ticket_major_arcana was set by FriendMajorCheckState from the popup choice:
                // 0 for PP, 1 for the right. When neither flag was set, it keeps its previous
                // value.
                yield return state_machine.StartCoroutine(GameSystem.arcana_manager.LoadFriendMajorData(FriendMajorCheckItemPopup.RoomType.Help, true, l_friend_data.friendId, l_controller.use_ticket_major_arcana));

                GameSystem.button_controller.BackLayer();
                GameSystem.scene_manager.ActiveLoadingIcon(false);

                // error_code is read only after the load coroutine has finished, and 0 is the only
                // success value checked here.
                if (GameSystem.arcana_manager.error_code == 0)
                {
                    // yield break ends the coroutine right after the scene change is requested;
                    // the state itself is not changed.
                    GameSystem.scene_manager.NextScene((int)Common.SceneName.ArcanaBattle, true, true, l_friend_data.friendId);
                    yield break;
                }
                else
                {
                    int l_code = GameSystem.arcana_manager.error_code;

                    GameSystem.fade_controller.FadeOn(500, 0.5f);
                    string l_error_message = null;

                    // For 30034 a Battle-table message replaces the default popup text. Any other
                    // code passes null.
                    if (l_code == 30034)
                    {
                        GameTextBank.TextTable l_text = GameTextBank.GameTextList.GetTable("Battle", "FRIENDMAJOR_OUTSIDE_B");
                        l_error_message = l_text.text;
                    }

                    // The popup's close code, not l_code, picks the next step. -1 re-runs this
                    // state and 30014 opens the PP recovery popup. 20139 and any unlisted code
                    // return to FriendListState. 30022 first clears the row's friendBigArcana,
                    // switches its view mode and refreshes the item.
                    API.ErrorCodeList.ErrorCodePopup(l_code, 550, null, (int in_code) =>
                    {
                        switch (in_code)
                        {
                            case -1:
                                state_machine.SetState<FriendFriendMajorStartConnectionState>();
                                break;

                            case 30014:
                                // No state change happens in this case. CallPPRecovery or
                                // PushPPRecoveryCancelButton chooses the next state when the
                                // recovery popup closes.
                                GameSystem.header.PpRecoverPopupStart(Academy.Header.Header.PpPopupType.PpRecovery, CallPPRecovery, PushPPRecoveryCancelButton);
                                break;

                                //helpは部屋がなければ再取得
                            case 20139:
                                state_machine.SetState<FriendListState>();
                                break;

                            case 30022:
                                l_friend_data.friendBigArcana = null;
                                l_friend_data.view_mode = (int)ViewMode.kViewModeFBA;
                                l_controller.friend_list_object.friend_list.UpdateListItem();
                                state_machine.SetState<FriendListState>();
                                break;
                            default:
                                state_machine.SetState<FriendListState>();
                                break;
                        }
                        // The fade set before the popup is lifted after every branch, including
                        // the PP recovery case that leaves the state unchanged.
                        GameSystem.fade_controller.FadeOff();
                    }, 100, l_error_message);

                }
            }

            /// <summary>
            /// After a finished PP recovery the room load is retried by re-entering this state.
            /// </summary>
            private void CallPPRecovery(int in_notUse)
            {
                state_machine.SetState<FriendFriendMajorStartConnectionState>();
            }
            /// <summary>
            /// Cancelling the recovery goes back to the check popup in FriendMajorCheckState.
            /// </summary>
            private void PushPPRecoveryCancelButton(int in_notUse)
            {
                state_machine.SetState<FriendMajorCheckState>();
            }
        }

        /// <summary>
        /// Opens the character detail view for the selected friend's userId and then waits for its
        /// back callback. Nothing else in this state changes the state.
        /// </summary>
        public class FriendInformationState : StateModule
        {
            public override void OnEnter()
            {
                state_machine.owner.current_state_ = "FriendInformationState";
                GameSystem.scene_manager.ActiveLoadingIcon(true);
                FriendController l_controller = state_machine.owner.controller_;
                // キャラクター情報用データ取得
                Int32 user_id = (Int32)l_controller.friend_list_object.friend_list.select_friend_data.friendInfo.userId;
                // An empty lambda is passed as the first callback, so only the back button's
                // callback moves the state on.
                l_controller.character_detail_controller.StartCharacterDetail(user_id, false, false, GameSystem.user.user_info.bigArcanaFound, 
                    ()=> { }, 
                    PusBackButton);
                
            }

            public override void OnExit()
            {

            }

            #region ボタン通知

            /// <summary>
            /// Restores the Friend title and the background, raises a button layer, and returns to
            /// the list through FriendStateFadeInState.
            /// </summary>
            private void PusBackButton(API.ClassMateData in_detail_data)
            {
                GameSystem.header.PageTitleIdSet(Academy.Header.Header.PageTitle.Friend);
                FriendController l_controller = state_machine.owner.controller_;
                l_controller.ChangeBg(true);
                GameSystem.button_controller.NextLayer();
                state_machine.SetState<FriendStateFadeInState>();
            }
            #endregion ボタン通知
        }

        //---------------------------------------------------------------------------------
        //FriendInitializeFadeInState
        //---------------------------------------------------------------------------------
        public class FriendInitializeFadeInState : StateModule
        {
            /// <summary>
            /// Fades in after InitializeState has built the list. Once IsFade reports the fade has
            /// finished, it hands over to the major arcana alert check.
            /// </summary>
            public override void OnEnter()
            {
                GameSystem.fade_controller.FadeIn(0, 0.0f, 0.3f, default(Color));
            }

            public override void OnProc()
            {
                if (!GameSystem.fade_controller.IsFade())
                {
                    state_machine.SetState<FriendMajorAppeardCheckState>();
                }
            }

            public override void OnExit()
            {
            }
        }

        #region フレンド一覧取得
        //フレンド一覧取得接続
        public class FriendListConnectionState : StateModule
        {
            /// <summary>
            /// Refetches the friend list with listType 2. On success it rebuilds rows of type 2,
            /// refreshes the friend and partner counters, and reloads the player's own major arcana
            /// status before entering FriendListState.
            /// </summary>
            public override void OnEnter()
            {
                state_machine.owner.current_state_ = "FriendListConnectionState";
                GameSystem.scene_manager.ActiveLoadingIcon(true);
                GameSystem.button_controller.NextLayer();

                // フレンド一覧用データ受信APIリクエスト
                API.FriendInformationAPI l_api = new API.FriendInformationAPI(state_machine);
                API.FriendInformationAPI.PostData l_post = new API.FriendInformationAPI.PostData();
                l_post.listType = 2;
                l_api.SetPostParam(l_post);
                state_machine.StartCoroutine(Request<API.FriendInformationAPI.PostData, API.FriendInformationData>(l_api));
            }

            public override void OnExit()
            {
                RequestStop();
            }
            #region リクエスト結果

            /// <summary>
            /// Unlike the applying and approval handlers, this one clears the list first and starts
            /// a fade-in straight away.
            /// </summary>
            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);

                GameSystem.button_controller.BackLayer();
                API.FriendInformationData l_data = in_response as API.FriendInformationData;
                GameSystem.scene_manager.ActiveLoadingIcon(false);
                GameSystem.fade_controller.FadeIn(0, 0.0f, 0.3f, default(Color));

                FriendListObject l_friend_object = state_machine.owner.controller_.friend_list_object;

                //一覧を初期化
                l_friend_object.ClearList();

                List<FriendData> l_list = new List<FriendData>();
                
                //フレンド一覧が空か
                if (l_data.friendList != null)
                {
                    foreach (API.FriendInformationData.FriendListData friend in l_data.friendList)
                    {
                        FriendData l_friend_data = new FriendData();
                        l_friend_data.SetFriendData(2, friend);
                        l_list.Add(l_friend_data);
                    }
                    l_friend_object.CreateFriendList(l_list);

                    // A friendList that is present but empty and a null one both show empty text 0
                    // and hide the slider.
                    if (l_list.Count <= 0)
                    {
                        l_friend_object.SetNoFriendText(0);
                        l_friend_object.no_friend_text_object.SetActive(true);
                        l_friend_object.SetActiveSlider(false);
                    }
                    else
                    {
                        l_friend_object.no_friend_text_object.SetActive(false);
                    }
                }
                else
                {
                    l_friend_object.SetNoFriendText(0);
                    l_friend_object.no_friend_text_object.SetActive(true);
                    l_friend_object.SetActiveSlider(false);
                }

                FriendController l_friend_controler = state_machine.owner.controller_;


                //フレンドID
                l_friend_controler.friend_now_count.SetNum((int)l_data.friendCnt);
                // The server's friendCnt replaces any local increment made by
                // FriendApprovalConnectionState.
                l_friend_controler.friend_now_count.Refresh();

                l_friend_controler.friend_max_count.SetNum((int)l_data.maxFriendCnt);
                l_friend_controler.friend_max_count.Refresh();

                l_friend_controler.SetPartner(l_data.partnerCnt, l_data.partnerMax);

                // FriendListState is entered only after MyselfBigArcana_getStatus calls back.
                state_machine.StartCoroutine(l_friend_controler.MyselfBigArcana_getStatus(() =>
                {
                    state_machine.SetState<FriendListState>();
                }));
            }

            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);
                GameSystem.button_controller.BackLayer();
                GameSystem.scene_manager.ActiveLoadingIcon(false);
                GameSystem.fade_controller.FadeOn(0,0.5f);
                //エラーポップアップ
                API.ErrorCodeList.ErrorCodePopup(in_response.code, 100, null, PushErrorPopupClose, 100);
            }

            /// <summary>
            /// -1 retries the fetch. Any other code shows FriendListState with whatever the list
            /// held.
            /// </summary>
            private void PushErrorPopupClose(int in_code)
            {
                GameSystem.fade_controller.FadeOff();
                if (in_code == -1)
                {
                    state_machine.SetState<FriendListConnectionState>();
                }
                else
                {
                    state_machine.SetState<FriendListState>();
                }
            }

            #endregion リクエスト結果
        }
        #endregion フレンド接続確認

        /// <summary>
        /// Entry point of the list screen. It points the header back button at MyRoom, shows the
        /// list, and moves straight on to FriendListMainState, which owns the sort button and the
        /// reload timer.
        /// </summary>
        public class FriendListState : StateModule
        {
            public override void OnEnter()
            {
                state_machine.owner.current_state_ = "FriendListState";
                FriendController l_controller = state_machine.owner.controller_;
                l_controller.sort_button.animation_.StartAnimation(1);

                // ヘッダーの制御
                GameSystem.header.SetBackButton(new Academy.UI.ButtonTemplate.DelegateFlag(PushBackButton), 0, 5);
                GameSystem.header.BackButtonAnimation(Academy.Header.Header.BackButtonAnimationType.kIn, () => { });

                l_controller.friend_list_object.Hide(FriendObjectBase.HideStates.Display);
                l_controller.friend_list_object.friend_list.ResetItemListRalyer();
                // Because the state is switched inside OnEnter, this state is active only for this
                // call. The header back button it set stays registered after it exits, until
                // PushBackButton resets it.
                state_machine.owner.SetState<FriendListMainState>();
            }

            public override void OnProc()
            {
            }

            public override void OnExit()
            {

            }

            #region ヘッダーボタン通知

            /// <summary>
            /// Starts the scene change to MyRoom first, then plays the back button's out animation
            /// and clears the header handler.
            /// </summary>
            private void PushBackButton(int in_flag)
            {
                GameSystem.scene_manager.NextScene((int)Common.SceneName.MyRoom, true, true);

                GameSystem.header.BackButtonAnimation(Academy.Header.Header.BackButtonAnimationType.kOut,null);
                GameSystem.header.ResetBackButton();
            }

            #endregion ヘッダーボタン通知
        }

        /// <summary>
        /// Interactive list state. It enables the header buttons, wires the sort button, and asks
        /// auto_friend_list_state to reload the list each time the timer passes
        /// AOUT_CONNECTION_TIME.
        /// </summary>
        public class FriendListMainState : StateModule
        {
            /// <summary>
            /// Interval in seconds, since timer_ sums Time.deltaTime. A value of 600 means one
            /// reload about every ten minutes spent in this state.
            /// </summary>
            private const float AOUT_CONNECTION_TIME = 600f;
            /// <summary>
            /// Accumulated seconds. OnEnter does not reset it, and it returns to 0 only when a
            /// reload fires.
            /// </summary>
            private float timer_;
            public override void OnEnter()
            {
                state_machine.owner.current_state_ = "FriendListMainState";
                GameSystem.scene_manager.ActiveLoadingIcon(false);
                GameSystem.header.AmethystBuyButtonActive(true);
                GameSystem.header.PpRecoveryButtonActive(true);
                GameSystem.header.PrintButtonActive(true);

                FriendController l_controller = state_machine.owner.controller_;
                l_controller.sort_button.button_.SetDelegate(PushSortButton);

                GameSystem.button_controller.ResetButtonFlagAll();

            }
            public override void OnProc()
            {
                // Example: at 60 fps each frame adds about 0.0167. After about 36,000 frames
                // timer_ passes 600, the reload starts, and timer_ restarts from 0, dropping the
                // overshoot.
                timer_ += Time.deltaTime;
                if (timer_ > AOUT_CONNECTION_TIME)
                {
                    timer_ = 0.0f;
                    state_machine.owner.controller_.auto_friend_list_state.StartAutoFriendListDataLoad();
                }
            }
            /// <summary>
            /// avoid_list_clear keeps the list, its delegates and the auto reload alive across the
            /// exit. Otherwise the delegates are cleared, the empty text and the list are hidden,
            /// and the auto reload is stopped.
            /// </summary>
            public override void OnExit()
            {
                FriendController l_controller = state_machine.owner.controller_;
                if (!l_controller.avoid_list_clear)
                {
                    FriendListObject l_friend_object = state_machine.owner.controller_.friend_list_object;

                    //Delegate初期化
                    l_friend_object.AllDelegateClear();

                    //一覧を文字列非表示
                    l_friend_object.no_friend_text.gameObject.SetActive(false);
                    l_friend_object.Hide(FriendObjectBase.HideStates.Hide);

                    state_machine.owner.controller_.auto_friend_list_state.StopAutoFriendListDataLoad();
                }
            }
            
            private void PushSortButton(int in_flag)
            {
                // Both tables are indexed by sort_type and hold six entries, so SortType.kMax
                // must not exceed 6. The first table names the current sort sprite and the second
                // the next one.
                int[] l_data_0 = new int[] { 6, 7, 5, 8, 9, 5 }; 
                int[] l_data_1 = new int[] { 2, 0, 3, 4, 1, 5 };

                FriendController l_friend_controller  = state_machine.owner.controller_;
                FriendListObject l_friend_object = l_friend_controller.friend_list_object;

                // Cycles sort_type through 0 to kMax-1. Example with kMax 6: sort_type 5 wraps to
                // 0, and 2 becomes 3.
                if (l_friend_object.sort_type + 1 >= (int)FriendListObject.SortType.kMax)
                {
                    l_friend_object.sort_type = 0;
                }
                else
                {
                    l_friend_object.sort_type += 1;
                }

                int l_sort_type = l_friend_object.sort_type;
                // ToString("D2") pads to two digits, so table value 6 gives friend_sort_06 and 0
                // gives friend_sort_00.
                l_friend_controller.sort_button.now_.spriteName = "friend_sort_" + l_data_0[l_sort_type].ToString("D2");
                l_friend_controller.sort_button.next_.spriteName = "friend_sort_" + l_data_1[l_sort_type].ToString("D2");

                // Re-sorting reuses the rows already held in item_list, and no request is sent.
                l_friend_object.ClearList();
                l_friend_object.CreateFriendList(l_friend_object.friend_list.item_list);
            }
        }

        /// <summary>
        /// Startup step between the initial fade-in and FriendMajorPresentState. If CheckAlert
        /// reports an alert, it opens the window and waits for its close callback before
        /// continuing.
        /// </summary>
        public class FriendMajorAppeardCheckState : StateModule
        {
            public override void OnEnter()
            {
                state_machine.StartCoroutine(check());
            }
            public override void OnProc()
            {
            }
            public override void OnExit()
            {
            }
            private IEnumerator check()
            {
                //大アルカナ解放チェック
                if (GameSystem.instance.major_arcana_arert.CheckAlert())
                {
                    var l_wait = true;
                    GameSystem.instance.major_arcana_arert.OpenWindow(() => { l_wait = false; });
                    do { yield return 0; } while (l_wait);
                }
                state_machine.SetState<FriendMajorPresentState>();
            }
        }
        /// <summary>
        /// Shows the check popup for the selected friend's major arcana and routes its result.
        /// Battle goes to FriendFriendMajorStartConnectionState with the ticket choice stored.
        /// Timeout clears the row's arcana and returns to the list, and anything else fades back
        /// into the list.
        /// </summary>
        public class FriendMajorCheckState : StateModule
        {
            public override void OnEnter()
            {
                FriendController l_controller = state_machine.owner.controller_;
                FriendMajorCheckItemPopup l_major_check_popup = l_controller.friend_major_check_item_popup;
				GameSystem.fade_controller.FadeOn(4, 0.5f);
                GameSystem.button_controller.NextLayer();
                // Precondition: the selected row's friendBigArcana must be non-null here. The
                // timeout branch below and error 30022 in FriendFriendMajorStartConnectionState
                // both set it to null.
                API.FriendInformationData.FriendListData.FriendBigArcana l_big_arcana_data = l_controller.friend_list_object.friend_list.select_friend_data.friendBigArcana;
                FriendData l_friend_data = l_controller.friend_list_object.friend_list.select_friend_data;
                // isMasterMode arrives as an int, and only the value 1 becomes true for the popup.
                l_major_check_popup.start(
                    l_big_arcana_data.name,
                    l_big_arcana_data.bigArcanaLv,
                    (l_big_arcana_data.isMasterMode == 1),false,FriendMajorCheckItemPopup.RoomType.Help, l_friend_data, () =>
                {
                    // Runs when the popup closes. The black background, the button layer and the
                    // fade are removed before the next state is chosen.
                    GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
                    GameSystem.button_controller.BackLayer();
                    GameSystem.fade_controller.FadeOff();
                    if (l_major_check_popup.is_goBattle)
                    {
                        // Only the PP and right flags set use_ticket_major_arcana. Other battle
                        // choices leave the previous value in place.
                        if (l_major_check_popup.is_usePP)
                        {
                            l_controller.use_ticket_major_arcana = 0;
                        }
                        else if (l_major_check_popup.is_useRight)
                        {
                            l_controller.use_ticket_major_arcana = 1;
                        }

                         state_machine.SetState<FriendFriendMajorStartConnectionState>();
                    }
                    else if (l_major_check_popup.is_timeout)
                    {
                        l_friend_data.friendBigArcana = null;
                        l_friend_data.view_mode = (int)ViewMode.kViewModeFBA;
                        l_controller.friend_list_object.friend_list.UpdateListItem();
                        state_machine.SetState<FriendListState>();
                    }
                    else
                    {
                        state_machine.SetState<FriendStateFadeInState>();
                    }
                    


                    // Every branch ends by destroying and hiding the popup.
                    l_major_check_popup.destroy();
                    l_major_check_popup.gameObject.SetActive(false);
                }
                , 49);

                GameSystem.popup_manager.PopupIsActive();
            }
            public override void OnExit()
            {

            }
        }
        /// <summary>
        /// Loads the present popup, shows it with argument 3, and continues to
        /// FriendDailyPrintState after it closes.
        /// </summary>
        public class FriendMajorPresentState : StateModule
        {
            public override void OnEnter()
            {
                state_machine.owner.StartCoroutine(check(()=> {

                    state_machine.SetState<FriendDailyPrintState>();
                }));
            }
            public override void OnExit()
            {
            }
            private IEnumerator check(System.Action in_end)
            {
                FriendController ctrl = state_machine.owner.controller_;
                FriendMajorPresentPopup script_ = ctrl.friendmajor_present_popup_;

                var wait = true;
                // Waits first for the load coroutine, then until the load callback has cleared
                // wait. This also covers a callback that fires after the coroutine ends.
                yield return ctrl.StartCoroutine(script_.load(()=> { wait = false; }));
                do { yield return 0; } while (wait);

                GameSystem.button_controller.NextLayer();

                // The layer raised before start is lowered in its completion callback, and then
                // in_end sets the next state.
                yield return ctrl.StartCoroutine(script_.start(3 ,()=> {
                    GameSystem.button_controller.BackLayer();
                    in_end();
                }));
            }
        }

        /// <summary>
        /// Opens the introduction editor on enter. OnKeyBoardResult decides whether the text goes
        /// on to ProsessFriendMessageUpdateAPI.
        /// </summary>
        public class StartMyIntroductionEditState : StateModule
        {
            public override void OnEnter()
            {
                state_machine.owner.controller_.StartEditIntroduction(OnKeyBoardResult);
            }

            public override void OnExit()
            {
            }

            /// <summary>
            /// Newlines are stripped before the comparison. A text that differs only by line breaks
            /// therefore counts as unchanged and ends the edit without a request.
            /// </summary>
            void OnKeyBoardResult(string in_message)
            {
                //改行を削る
                in_message = in_message.Replace("\n", string.Empty);
                if (state_machine.owner.controller_.introduction_text == in_message)
                {
                    FriendController l_controller = state_machine.owner.controller_;
                    Debug.Log("There is not the change of the message.");
                    l_controller.EndEditIntroduction();
                    return;
                }

                //21文字以上の場合はポップアップを表示後に21文字で切る
                if (in_message.Length > 21)
                {
                    //フレンドメッセージを21文字で切った場合に表示されるポップアップを生成
                    string l_error_text = GameTextBank.GameTextList.GetTable("Profile", "PROFILE_TEXT_01").text;
                    // Example: a 25-character message shows the Profile warning and, once the
                    // popup is closed, sends its first 21 characters. A message of exactly 21
                    // characters is sent straight away.
                    GameSystem.popup_manager.SetPopup(
                        0,
                        new Vector2(600.0f, 400.0f),
                        true,
                        false,
                        l_error_text,
                        null,
                        null,
                        null,
                        true,
                        100,
                        (int f) => { GotoUserUpdateAPI(in_message.Substring(0, 21)); }
                    );
                }
                else
                {
                    GotoUserUpdateAPI(in_message);
                }
            }

            /// <summary>
            /// The text is stored on the controller before the state change because
            /// ProsessFriendMessageUpdateAPI reads introduction_text in its OnEnter.
            /// </summary>
            void GotoUserUpdateAPI(string message)
            {
                state_machine.owner.controller_.introduction_text = message;
                state_machine.owner.SetState<ProsessFriendMessageUpdateAPI>();
            }
        }

        // 自己紹介文書き換え
        private class ProsessFriendMessageUpdateAPI : StateModule
        {
            /// <summary>
            /// Copy taken on enter, so a retry from the error popup posts the same message even if
            /// introduction_text changes in the meantime.
            /// </summary>
            string post_introduction_ = string.Empty;

            public override void OnEnter()
            {
                post_introduction_ = state_machine.owner.controller_.introduction_text;
                ExecAPI();
            }

            public override void OnExit()
            {
            }

            /// <summary>
            /// Sends the stored message. It is called from OnEnter and again from the error popup
            /// on code -1. Unlike the other requests in this file, the API object is built with the
            /// controller rather than state_machine.
            /// </summary>
            void ExecAPI()
            {
                GameSystem.scene_manager.ActiveLoadingIcon(true);
                API.FriendMessageUpdateAPI l_api = new API.FriendMessageUpdateAPI(state_machine.owner.controller_);
                API.FriendMessageUpdateAPI.PostData l_post = new API.FriendMessageUpdateAPI.PostData();
                l_post.message = post_introduction_;
                l_api.SetPostParam(l_post);
                state_machine.StartCoroutine(Request<API.FriendMessageUpdateAPI.PostData, BaseAPIResponse>(l_api));
            }

            /// <summary>
            /// On success the text is applied to the display through ReflectionIntroduction, and
            /// the editor is closed.
            /// </summary>
            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);
                GameSystem.scene_manager.ActiveLoadingIcon(false);
                FriendController l_controller = state_machine.owner.controller_;
                l_controller.ReflectionIntroduction(post_introduction_);
                l_controller.ResetViewModeIndex(); // フレンド紹介文でUI見た目モードがjackの場合のCSV参照用モードが取れてないので応急処置
                ExitFriendMessageUpdate();
            }

            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);
                GameSystem.scene_manager.ActiveLoadingIcon(false);
                string l_error_text = null;
                // Code 20168 gets a Profile-table message, and other codes use the default popup
                // text.
                if (in_response.code == 20168)
                {
                    l_error_text = GameTextBank.GameTextList.GetTable("Profile", "FRIEND_MESSAGE_UPDATE_ERROR").text;
                }
                API.ErrorCodeList.ErrorCodePopup(in_response.code, 100, null, PushErrorPopupClose, 50, l_error_text);
            }

            /// <summary>
            /// -1 sends the same stored text again, and any other code closes the editor. No fade
            /// is lifted here because RequestFailure did not add one.
            /// </summary>
            void PushErrorPopupClose(int in_code)
            {
                if (in_code == -1)
                {
                    ExecAPI();
                }
                else
                {
                    ExitFriendMessageUpdate();
                }
            }

            private void ExitFriendMessageUpdate()
            {
                FriendController l_controller = state_machine.owner.controller_;
                l_controller.EndEditIntroduction();
            }
        }

        //---------------------------------------------------------------------------------
        //FriendMyRoomInfoConnectionState
        //---------------------------------------------------------------------------------
        public class FriendMyRoomInfoConnectionState : StateModule
        {
            /// <summary>
            /// First startup step: requests user info and, on success, moves to
            /// FriendReleaseTitleConnectionState.
            /// </summary>
            public override void OnEnter()
            {
                GameSystem.scene_manager.ActiveLoadingIcon(true);
                GameSystem.button_controller.NextLayer();
                API.UserInfoAPI l_api = new API.UserInfoAPI(state_machine);
                // No SetPostParam call is made, so the request goes out with the API object's own
                // parameters.
                state_machine.StartCoroutine(Request<API.UserInfoAPI.PostParam, API.UserInfoDataList>(l_api));
            }

            public override void OnExit()
            {
            }

            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);
                GameSystem.scene_manager.ActiveLoadingIcon(false);
                GameSystem.button_controller.BackLayer();
                state_machine.SetState<FriendReleaseTitleConnectionState>();
            }

            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);
                GameSystem.scene_manager.ActiveLoadingIcon(false);
                // The close callback retries whatever code it receives; this step has no fallback
                // to another scene.
                Academy.UI.ButtonTemplate.DelegateFlag l_delegate = (int in_error_code) =>
                {
                    GameSystem.button_controller.BackLayer();
                    state_machine.SetState<FriendMyRoomInfoConnectionState>();
                };
                API.ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, l_delegate, 100);
            }
        }

        //---------------------------------------------------------------------------------
        // フ自分の大アルカナ状態取得
        //---------------------------------------------------------------------------------
        public class FriendMyselfBigArcanaBattleState : StateModule
        {
            /// <summary>
            /// Starts the player's own major arcana battle after the confirm flow in
            /// FriendMyselfBigArcanaMainState, then routes on arcana_manager.error_code.
            /// </summary>
            public override void OnEnter()
            {
                state_machine.owner.StartCoroutine(loadEnemy());
            }
            public override void OnExit()
            {
            }
            /// <summary>
            /// Chooses the room type. It is TicketCreate when the confirm step picked the free
            /// ticket, In when is_enter accepts the status, and Create otherwise.
            /// </summary>
            private IEnumerator loadEnemy()
            {
                FriendController p = state_machine.owner.controller_;
                FriendController.MyselfBigArcanaConfirm confirm = p.myself_confirm;
                API.BattleGetFriendMajorStatusData status = p.myselfBigArcanaStatus;

                // 絞るパターン
                // ヘルプ封印
                // PP チケット
                // 全開放
                bool is_help = false;
                int useTicket = 0;

                FriendMajorCheckItemPopup.RoomType type = FriendMajorCheckItemPopup.RoomType.Create;

                //フリーチケット
                if (confirm.is_freeTicket)
                {
                    type = FriendMajorCheckItemPopup.RoomType.TicketCreate;
                }
                // 中に入るパターン
                else if ((API.GetFriendMajorStatusAPI.is_enter(status.status)))
                {
                    type = FriendMajorCheckItemPopup.RoomType.In;
                }

                is_help = confirm.confirm_script_.isHelp();
                // checkPpRight_end sets battle_useTicket to 1 when the right was chosen. Any other
                // value sends 0.
                if (AppGameData.temporary.battle_useTicket == 1)
                {
                    useTicket = 1;
                }

                GameSystem.scene_manager.ActiveLoadingIcon(true);
                GameSystem.button_controller.NextLayer();
                // The friend id argument is the fixed string "sample" for the player's own room.
                yield return state_machine.StartCoroutine(GameSystem.arcana_manager.LoadFriendMajorData(type, is_help, "sample", useTicket));
                GameSystem.button_controller.BackLayer();
                GameSystem.scene_manager.ActiveLoadingIcon(false);
                // A new button layer is raised after the load. Most branches lower it again
                // through back(), top() or their own BackLayer, and the success branch leaves it
                // for the scene change.
                GameSystem.button_controller.NextLayer();
                // For 30014 the controller asks about PP. One callback restarts loadEnemy, and the
                // other runs back().
                if (GameSystem.arcana_manager.error_code == 30014)
                {
                    p.MyselfBigArcana_ppError(
                     () =>
                     {
                         state_machine.StartCoroutine(loadEnemy());
                     },
                     () =>
                     {
                         back();
                     }
                     );
                }
                else if (GameSystem.arcana_manager.error_code == 20139)
                {
                    p.MyselfBigArcana_rightError(() =>
                     {
                         back();
                     });
                }
                else if (GameSystem.arcana_manager.error_code == 30025 || GameSystem.arcana_manager.error_code == 30026)
                {
                    // 30025 and 30026 show the standard error popup over a black background and
                    // wait for it to close before back() runs.
                    GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 200, 0.7f, 10);
                    bool wait = true;
                    API.ErrorCodeList.ErrorCodePopup(GameSystem.arcana_manager.error_code, 500, null, (int in_flag) => { wait = false; });
                    do
                    {
                        yield return 0;
                    } while (wait);
                    back();
                }
                else if (GameSystem.arcana_manager.error_code == 30022 ||
                   GameSystem.arcana_manager.error_code == 30034)
                {
                    // 30022 and 30034 share a Battle-table message. After it closes, top() tears
                    // down the confirm screen and reloads the friend list.
                    string l_text = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_72_FRIENDMAJOR").text;
                    GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 499, 0.7f, 10);
                    bool wait = true;
                    GameSystem.popup_manager.SetPopup(
                        0,
                        new Vector2(600.0f, 300.0f),
                        true,
                        false,
                        l_text,
                        null,
                        null,
                        null,
                        true,
                        500,
                        (int in_flag) =>
                        {
                            wait = false;
                        }
                    );
                    do
                    {
                        yield return 0;
                    } while (wait);
                    state_machine.StartCoroutine(top());
                }
                else if (GameSystem.arcana_manager.error_code == 0)
                {
                    // On success the return point is stored both in the temporary data and in the
                    // battle environment, before the launcher is set up and the scene changes.
                    AppGameData.temporary.battle_returnPoint = (int)GameData.BattleReturnPoint.Friend;
                    AppGameData.temporary.arcana_battle_container.battle_environment.return_point = (int)GameData.BattleReturnPoint.Friend;
                    GameSystem.launcher.Setup();
                    GameSystem.scene_manager.NextScene((int)Common.SceneName.ArcanaBattle, true, true);
                }
                else
                {
                    // -2 is rewritten to -1 before the popup, so the popup receives -1. Closing it
                    // with any button restarts loadEnemy.
                    if (GameSystem.arcana_manager.error_code == -2)
                    {
                        GameSystem.arcana_manager.error_code = -1;
                    }
                    GameSystem.button_controller.BackLayer();
                    API.ErrorCodeList.ErrorCodePopup(GameSystem.arcana_manager.error_code, 500, null, (int in_flag) =>
                    {
                        state_machine.StartCoroutine(loadEnemy());
                    });
                }
            }

            /// <summary>
            /// Removes the pooled check popup, clears both references and re-applies the black
            /// background. top_ and the confirm script are left as they are.
            /// </summary>
            private void back()
            {
                FriendController p = state_machine.owner.controller_;
                FriendController.MyselfBigArcanaConfirm confirm = p.myself_confirm;

                GameSystem.button_controller.BackLayer();
                confirm.use_script_.destroy();
                confirm.use_script_.gameObject.SetActive(false);
                p.PoolDespown(confirm.use_trans_);
                confirm.use_trans_ = null;
                confirm.use_script_ = null;
                GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 200, 0.7f, 0);
            }
            /// <summary>
            /// Closes the whole confirm screen. It waits for two callbacks, the confirm script's
            /// end and the jack animation, while wait counts down from 2 to 0. It then hides top_,
            /// lowers two button layers and reloads the friend list.
            /// </summary>
            private IEnumerator top()
            {
                FriendController p = state_machine.owner.controller_;
                FriendController.MyselfBigArcanaConfirm confirm = p.myself_confirm;
                GameSystem.button_controller.NextLayer();
                confirm.use_script_.gameObject.SetActive(false);
                p.PoolDespown(confirm.use_trans_);
                confirm.use_trans_ = null;
                confirm.use_script_ = null;

                // The loop only ends once both callbacks have each run once.
                int wait = 2;
                confirm.confirm_script_.setEnd(() => { wait--; });
                confirm.confirm_script_.close(true);
                confirm.jack_move_.StartAnimation(0, () => { wait--; });
                do { yield return 0; } while (wait != 0);
                confirm.top_.SetActive(false);
                GameSystem.button_controller.BackLayer();
                GameSystem.button_controller.BackLayer();
                GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
                state_machine.SetState<FriendListConnectionState>();
            }
        }

        //---------------------------------------------------------------------------------
        // フレンドアルカナ初期化
        //---------------------------------------------------------------------------------
        public class FriendMyselfBigArcanaInitState : StateModule
        {
            /// <summary>
            /// Fetches the player's own major arcana status. Status 0 shows the server's msg in a
            /// popup and returns to the friend list, and any other status opens
            /// FriendMyselfBigArcanaMainState.
            /// </summary>
            public override void OnEnter()
            {
                state_machine.owner.StartCoroutine(check());
            }
            public override void OnExit()
            {
            }

            private IEnumerator check()
            {
                FriendController l_controller = state_machine.owner.controller_;
                bool wait = true;
                // The status coroutine is not yielded on directly; the loop below waits for its
                // callback instead.
                state_machine.StartCoroutine(l_controller.MyselfBigArcana_getStatus(() => { wait = false; }));

                do { yield return 0; } while (wait);
                int status = l_controller.myselfBigArcanaStatus.status;

                if (status == 0)
                {
                    string text = l_controller.myselfBigArcanaStatus.msg;

                    GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 499, 0.7f, 1);
                    // wait is reused for the popup after the status callback has already cleared
                    // it.
                    wait = true;
                    GameSystem.popup_manager.SetPopup(
                        0,
                        new Vector2(600.0f, 450.0f),
                        true,
                        false,
                        text,
                        null,
                        null,
                        null,
                        true,
                        500,
                        (int in_flag) =>
                        {
                            wait = false;
                        },
                        Color.white
                    );
                    do
                    {
                        yield return 0;
                    } while (wait);
                    GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
                    state_machine.SetState<FriendListConnectionState>();
                }
                else
                {
                    state_machine.SetState<FriendMyselfBigArcanaMainState>();
                }
            }
        }

        //---------------------------------------------------------------------------------
        // フレンドアルカナMAIN
        //---------------------------------------------------------------------------------
        public class FriendMyselfBigArcanaMainState : StateModule
        {
            /// <summary>
            /// Runs the confirm flow for the player's own major arcana. It opens the confirm screen
            /// and, on the result, either closes it or shows the PP or right check popup, which can
            /// lead to FriendMyselfBigArcanaBattleState.
            /// </summary>
            public override void OnEnter()
            {
                state_machine.owner.StartCoroutine(open());
            }
            public override void OnExit()
            {
            }

            /// <summary>
            /// Raises a layer and a black background and waits one frame. It then shows top_ with
            /// jack text 1 when is_create accepts the status, and text 2 otherwise.
            /// </summary>
            private IEnumerator open()
            {
                FriendController l_controller = state_machine.owner.controller_;
                FriendController.MyselfBigArcanaConfirm confirm = l_controller.myself_confirm;
                GameSystem.button_controller.NextLayer();
                GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 499, 0.7f, 2);
                yield return 0;
                confirm.top_.SetActive(true);
                int status = l_controller.myselfBigArcanaStatus.status;

                if (API.GetFriendMajorStatusAPI.is_create(status))
                {
                    confirm.jack_label_.text = GameTextBank.GameTextList.GetTable("Battle", "FRIENDMAJOR_JACK_TEXT_1").text;
                }
                else
                {
                    confirm.jack_label_.text = GameTextBank.GameTextList.GetTable("Battle", "FRIENDMAJOR_JACK_TEXT_2").text;
                }

                confirm.jack_move_.StartAnimation(1);
                // start's callback fires when the confirm step ends, and open_end reads isGo to
                // decide what follows.
                confirm.confirm_script_.start(l_controller.myselfBigArcanaStatus, () =>
                {
                    state_machine.StartCoroutine(open_end());
                });
            }

            /// <summary>
            /// If the player is not going, it plays the jack animation out, removes the background
            /// and a layer, and reloads the friend list. If the player is going, it continues to
            /// checkPpRight with the help choice from the confirm script.
            /// </summary>
            private IEnumerator open_end()
            {
                FriendController l_controller = state_machine.owner.controller_;
                FriendController.MyselfBigArcanaConfirm confirm = l_controller.myself_confirm;
                if (!confirm.confirm_script_.isGo())
                {
                    GameSystem.button_controller.NextLayer();
                    bool wait = true;
                    confirm.jack_move_.StartAnimation(0, () => { wait = false; });
                    do
                    {
                        yield return 0;
                    } while (wait);
                    GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
                    GameSystem.button_controller.BackLayer();
                    state_machine.SetState<FriendListConnectionState>();
                    yield break;
                }
                // 解放 PP ボタン
                else
                {
                    yield return state_machine.StartCoroutine(checkPpRight(confirm.confirm_script_.isHelp()));
                }
            }

            /// <summary>
            /// Waits 0.1 seconds after raising a layer. It then takes a check popup from the pool,
            /// places it under top_ at local y -128, and stores it in confirm so that later steps,
            /// back() and top() can remove it.
            /// </summary>
            private IEnumerator checkPpRight(bool is_help)
            {
                GameSystem.button_controller.NextLayer();
                yield return new WaitForSeconds(0.1f);

                FriendController p = state_machine.owner.controller_;
                FriendController.MyselfBigArcanaConfirm confirm = p.myself_confirm;
                API.BattleGetFriendMajorStatusData status = p.myselfBigArcanaStatus;

                Transform trans = p.PoolObjectCreate(confirm.prefab_FriendMajorCheckItemPopup_);
                trans.SetParent(confirm.top_.transform);
                trans.localScale = Vector3.one;
                trans.localPosition = new Vector3(0, -128, 0);
                confirm.use_trans_ = trans;
                confirm.use_script_ = trans.gameObject.GetComponent<FriendMajorCheckItemPopup>();
                Academy.Arcana.ArcanaData enemy = GameSystem.arcana_manager.GetArcanaData(status.info.arcana_id);
                string suit = GameSystem.arcana_manager.GetSuitData(enemy.suit).name;
                string name = GameTextBank.GameTextList.GetTable("Battle", "FRIENDMAJOR_CONFIRM_ARCANA_NAME").text;
                // The text-table string is a format with two slots, filled with the suit name and
                // the arcana name.
                name = string.Format(name, suit, enemy.name);
                int lv = status.info.arcana_lv;

                // Uses the same room type rule as loadEnemy, except that the free ticket comes
                // from status.free_ticket == 1 instead of confirm.is_freeTicket.
                FriendMajorCheckItemPopup.RoomType type = FriendMajorCheckItemPopup.RoomType.Create;

                if (status.free_ticket == 1)
                {
                    type = FriendMajorCheckItemPopup.RoomType.TicketCreate;
                }
                else if ((API.GetFriendMajorStatusAPI.is_enter(status.status)))
                {
                    type = FriendMajorCheckItemPopup.RoomType.In;
                }

                // No FriendData is passed here, unlike in FriendMajorCheckState. The close
                // callback hands control to checkPpRight_end.
                confirm.use_script_.start(name, lv, status.info.isMasterMode, is_help, type
                    , null
                , () =>
                    {
                        p.StartCoroutine(checkPpRight_end(is_help));
                    },21);
            }

            /// <summary>
            /// Reads the popup's outcome one frame after it closes. A status returned by the popup
            /// replaces myselfBigArcanaStatus, and a timeout closes everything through go_top. A
            /// refusal removes only the popup and keeps the confirm screen, and a battle choice
            /// records the ticket mode and starts go_battle.
            /// </summary>
            private IEnumerator checkPpRight_end(bool is_help)
            {
                FriendController p = state_machine.owner.controller_;
                FriendController.MyselfBigArcanaConfirm confirm = p.myself_confirm;
                yield return 0;
                // 操作一番最初の時
                if (confirm.use_script_.status != null)
                {
                    p.myselfBigArcanaStatus = confirm.use_script_.status;
                }

                // タイムアウトなら
                if (confirm.use_script_.is_timeout)
                {
                    state_machine.StartCoroutine(go_top());
                    yield break;
                }

                // 挑まなければおしまい
                if (!confirm.use_script_.is_goBattle)
                {
                    confirm.use_script_.destroy();
                    confirm.use_script_.gameObject.SetActive(false);
                    p.PoolDespown(confirm.use_trans_);
                    confirm.use_trans_ = null;
                    confirm.use_script_ = null;
                    GameSystem.button_controller.BackLayer();
                    GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 499, 0.7f, 2);
                    yield break;
                }
                else
                {
                    // The flags are set per choice. PP gives is_useTicket false and
                    // battle_useTicket 0, and the right gives true and 1. The free ticket gives
                    // false and 0 and also sets is_freeTicket, which loadEnemy turns into
                    // RoomType.TicketCreate.
                    confirm.is_FriendHelp = is_help;
                    if (confirm.use_script_.is_usePP)
                    {
                        confirm.is_useTicket = false;
                        AppGameData.temporary.battle_useTicket = 0;
                    }
                    else if (confirm.use_script_.is_useRight)
                    {
                        confirm.is_useTicket = true;
                        AppGameData.temporary.battle_useTicket = 1;
                    }
                    else if (confirm.use_script_.is_freeTicket)
                    {
                        confirm.is_freeTicket = true;
                        confirm.is_useTicket = false;
                        AppGameData.temporary.battle_useTicket = 0;
                    }

                    p.StartCoroutine(go_battle());
                }
            }

            private IEnumerator go_top()
            {
                FriendController p = state_machine.owner.controller_;
                FriendController.MyselfBigArcanaConfirm confirm = p.myself_confirm;
                GameSystem.button_controller.NextLayer();
                confirm.use_script_.gameObject.SetActive(false);
                p.PoolDespown(confirm.use_trans_);
                confirm.use_trans_ = null;
                confirm.use_script_ = null;

                int wait = 2;
                confirm.confirm_script_.setEnd(() => { wait--; });
                confirm.confirm_script_.close(true);
                confirm.jack_move_.StartAnimation(0, () => { wait--; });
                do { yield return 0; } while (wait != 0);
                confirm.top_.SetActive(false);
                GameSystem.button_controller.BackLayer();
                GameSystem.button_controller.BackLayer();
                GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
                state_machine.SetState<FriendListConnectionState>();
            }

            private IEnumerator go_battle()
            {
                // Lowers the layer raised in checkPpRight before switching to the battle state,
                // which raises its own layers while loading.
                GameSystem.button_controller.BackLayer();
                state_machine.SetState<FriendMyselfBigArcanaBattleState>();
                yield return 0;
            }
        }

        #region フレンド拒否状態

        /// <summary>
        /// Rejects or releases the selected row with FriendRejectOrReleaseAPI, then refetches the
        /// list the row came from, chosen by the row's list_type.
        /// </summary>
        public class FriendRejectState : StateModule
        {
			public override void OnEnter()
			{
                state_machine.owner.current_state_ = "FriendRejectState";
                GameSystem.button_controller.NextLayer();
                FriendListObject l_friend_object = state_machine.owner.controller_.friend_list_object;
                GameSystem.scene_manager.ActiveLoadingIcon(true);

                API.FriendRejectOrReleaseAPI l_api = new API.FriendRejectOrReleaseAPI(state_machine);
                API.FriendRejectOrReleaseAPI.PostData l_post = new API.FriendRejectOrReleaseAPI.PostData();
                l_post.friendId = l_friend_object.friend_list.select_friend_data.friendId;
                l_api.SetPostParam(l_post);
                state_machine.StartCoroutine(Request<API.FriendRejectOrReleaseAPI.PostData, BaseAPIResponse>(l_api));
            }

            public override void OnExit()
            {
                RequestStop();
            }
            #region リクエスト結果

            /// <summary>
            /// After the row is removed from item_list and the display is cleared, list_type picks
            /// the refetch. 2 goes to FriendListConnectionState, 3 to
            /// FriendApprovalListConnectionState and 4 to FriendApplyingListConnectionState. Any
            /// other value leaves the state unchanged.
            /// </summary>
            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);
                GameSystem.fade_controller.FadeOff();
                GameSystem.button_controller.BackLayer();

                FriendListObject l_friend_object = state_machine.owner.controller_.friend_list_object;

                //一覧から情報を探す
                FriendData l_delete_friend_data = l_friend_object.friend_list.item_list.Find(item =>
                item.friendId == l_friend_object.friend_list.select_friend_data.friendId);

                //情報削除
                l_friend_object.friend_list.item_list.Remove(l_delete_friend_data);

                //一覧を再作成
                l_friend_object.ClearList();

                switch (l_friend_object.friend_list.select_friend_data.list_type)
                {
                    case 2: state_machine.owner.SetState<FriendListConnectionState>(); break;
                    case 3:
                        if (l_friend_object.friend_list.item_list.Count == 0)
                        {
                            //一覧を再作成
                            l_friend_object.ClearList();
                        }
                        state_machine.owner.SetState<FriendApprovalListConnectionState>(); break;
                    case 4: state_machine.owner.SetState<FriendApplyingListConnectionState>(); break;
                }
            }

            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);
                // BackLayer followed by NextLayer leaves the layer count unchanged while the popup
                // is open, and PushErrorPopupClose lowers it afterwards.
                GameSystem.button_controller.BackLayer();
                GameSystem.button_controller.NextLayer();
                GameSystem.scene_manager.ActiveLoadingIcon(false);
                GameSystem.fade_controller.FadeOn(0, 0.5f);
                Academy.UI.ButtonTemplate.DelegateFlag l_delegate = PushErrorPopupClose;
                API.ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, l_delegate, 100);
            }

            /// <summary>
            /// -1 retries the reject. Otherwise list_type returns to the matching display state
            /// without a refetch: 2 to FriendListState, 3 to FriendApprovalPendingState and 4 to
            /// FriendApplyingState.
            /// </summary>
            private void PushErrorPopupClose(int in_code)
            {
                GameSystem.fade_controller.FadeOff();
                GameSystem.button_controller.BackLayer();

                if (in_code == -1)
                {
                    state_machine.SetState<FriendRejectState>();
                }
                else
                {
                    FriendListObject l_friend_object = state_machine.owner.controller_.friend_list_object;

                    switch (l_friend_object.friend_list.select_friend_data.list_type)
                    {
                        case 2: state_machine.SetState<FriendListState>(); break;
                        case 3: state_machine.SetState<FriendApprovalPendingState>(); break;
                        case 4: state_machine.SetState<FriendApplyingState>(); break;
                    }
                }
            }
            #endregion リクエスト結果
        }

        #endregion フレンド拒否状態

        //リリースタイトルリスト取得（フレンドのやつ）
        public class FriendReleaseTitleConnectionState : StateModule
        {
            /// <summary>
            /// Second startup step: fetches the release title data, then loads the background
            /// texture in FriendTextureLoadState. On failure, -1 retries and any other code leaves
            /// for MyRoom.
            /// </summary>
            public override void OnEnter()
            {
                GameSystem.button_controller.NextLayer();
                GameSystem.scene_manager.ActiveLoadingIcon(true);

                API.ReleaseTitleAPI l_api = new API.ReleaseTitleAPI(state_machine);
                state_machine.StartCoroutine(Request<BaseAPIRequest, API.ReleaseTitleData>(l_api));
            }
            public override void OnExit()
            {
            }

            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);
                GameSystem.button_controller.BackLayer();
                GameSystem.scene_manager.ActiveLoadingIcon(false);
                state_machine.SetState<FriendTextureLoadState>();
            }

            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);
                GameSystem.button_controller.BackLayer();
                GameSystem.scene_manager.ActiveLoadingIcon(false);
                Academy.UI.ButtonTemplate.DelegateFlag l_delegate = (int in_code) =>
                {
                    if (in_code == -1)
                    {
                        state_machine.SetState<FriendReleaseTitleConnectionState>();
                    }
                    else
                    {
                        GameSystem.scene_manager.NextScene((int)Common.SceneName.MyRoom, true, true);
                    }
                };
                API.ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, l_delegate, 100);
            }
        }

        #region フレンドリクエスト状態

        /// <summary>
        /// Sends a friend request, with searchFlag 1, for the id found by the search, then returns
        /// to FriendSearchState.
        /// </summary>
        public class FriendRequestConnectionState : StateModule
        {
			public override void OnEnter()
			{
                state_machine.owner.current_state_ = "FriendRequestConnectionState";
                GameSystem.button_controller.NextLayer();
                GameSystem.scene_manager.ActiveLoadingIcon(true);
                FriendSearchObject l_friend_search_object = state_machine.owner.controller_.friend_search_object;
                //フレンド申請用APIリクエスト
                API.FriendRequestAPI l_api = new API.FriendRequestAPI(state_machine);
                API.FriendRequestAPI.PostData l_post = new API.FriendRequestAPI.PostData();
                l_post.targetFriendId = l_friend_search_object.friend_search_data.friendId;
                l_post.searchFlag = 1;

                l_api.SetPostParam(l_post);
                state_machine.StartCoroutine(Request<API.FriendRequestAPI.PostData, BaseAPIResponse>(l_api));
            }

            public override void OnExit()
            {
                RequestStop();
            }
            #region リクエスト結果

            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);

                GameSystem.button_controller.BackLayer();
                GameSystem.scene_manager.ActiveLoadingIcon(false);
                GameSystem.fade_controller.FadeOff();

                FriendController l_controller = state_machine.owner.controller_;

                FriendSearchObject l_friend_object = l_controller.friend_search_object;
                l_friend_object.input_friend_id_label.text = string.Empty;

                //リクエストバッチ
                var l_count = int.Parse(l_controller.applying_list_bach.back_count_label.text) + 1;
                // The applying badge count is parsed back from its own label and incremented, so
                // "2" becomes "3". int.Parse throws unless the label holds an integer, and
                // InitializeState and the applying-list handler always write one.
                l_controller.applying_list_bach.back_count_label.text = l_count.ToString();
                l_controller.applying_list_bach.SetActiveTabBach(false);

                state_machine.SetState<FriendSearchState>();
            }

            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);
                GameSystem.button_controller.BackLayer();
                GameSystem.scene_manager.ActiveLoadingIcon(false);
                GameSystem.fade_controller.FadeOn(0, 0.5f);
                string l_text = null;
                // 20047 gets its own Friend-table text here, FRIEND_TEXT_14, while the approval
                // handler uses FRIEND_TEXT_13 for the same code.
                if(in_response.code == 20047)
                {
                    l_text = GameTextBank.GameTextList.GetTable("Friend", "FRIEND_TEXT_14").text;
                }
                API.ErrorCodeList.ErrorCodePopup(in_response.code, 100, null, PushErrorPopupClose, 50, l_text);
            }

            private void PushErrorPopupClose(int in_code)
            {
                GameSystem.fade_controller.FadeOff();
                if (in_code == -1)
                {
                    state_machine.SetState<FriendRequestConnectionState>();
                }
                else
                {
                    state_machine.SetState<FriendSearchState>();
                }
            }

            #endregion リクエスト結果
        }

        #endregion フレンドリクエスト状態

        #region フレンド検索状態

        /// <summary>
        /// Looks up the typed friend id. On success it opens the search result window with yes and
        /// no buttons. Yes leads to FriendRequestConnectionState, and no leads back to
        /// FriendSearchState.
        /// </summary>
        public class FriendSearchConnectionState : StateModule
        {
			public override void OnEnter()
			{
                state_machine.owner.current_state_ = "FriendSearchConnectionState";
                GameSystem.button_controller.NextLayer();
                GameSystem.scene_manager.ActiveLoadingIcon(true);
                FriendSearchObject l_friend_object = state_machine.owner.controller_.friend_search_object;

                //フレンド検索用APIリクエスト
                API.FriendSearchAPI l_api = new API.FriendSearchAPI(state_machine);
                API.FriendSearchAPI.PostData l_post = new API.FriendSearchAPI.PostData();
                // Commas are removed before posting, so "123,456,789" is sent as "123456789".
                string l_freind_id = string.Copy(l_friend_object.input_friend_id_label.text);
                l_post.searchFriendId = l_freind_id.Replace(",", string.Empty);

                l_api.SetPostParam(l_post);
                state_machine.StartCoroutine(Request<API.FriendSearchAPI.PostData, API.FriendSearchData>(l_api));
            }

            public override void OnExit()
            {
                RequestStop();
            }

            #region リクエスト結果

            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);

                GameSystem.button_controller.BackLayer();
                GameSystem.scene_manager.ActiveLoadingIcon(false);

                FriendController l_controller = state_machine.owner.controller_;
                FriendSearchObject l_friend_object = l_controller.friend_search_object;

                API.FriendSearchData l_data = in_response as API.FriendSearchData;
                // The fade is applied before the window opens. PushNoButton lifts it at once, and
                // SearchYesPopupClose lifts it after the window has closed.
                GameSystem.fade_controller.FadeOn(0, 0.5f);
                l_controller.applying_list_bach.SetActiveTabBach(false);
                l_friend_object.friend_search_window.yes_button.SetDelegate(PushYesButton);
                l_friend_object.friend_search_window.no_button.SetDelegate(PushNoButton);
                l_friend_object.StartSearchFriendWindow(l_data);
            }

            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);
                GameSystem.button_controller.BackLayer();
                GameSystem.scene_manager.ActiveLoadingIcon(false);
                GameSystem.fade_controller.FadeOn(0, 0.5f);
                string l_text = null;
                // Code 10002 replaces the default message with a fixed Japanese prompt, and other
                // codes pass null.
                if(in_response.code == 10002)
                {
                    l_text = "フレンドIDを入力してください。";
                }
                API.ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, PushErrorPopupClose, 100, l_text);
            }

            private void PushErrorPopupClose(int in_code)
            {
                GameSystem.fade_controller.FadeOff();
                if (in_code == -1)
                {
                    state_machine.SetState<FriendSearchConnectionState>();
                }
                else
                {
                    state_machine.SetState<FriendSearchState>();
                }
            }
            #endregion リクエスト結果

            /// <summary>
            /// Called by CloaseSearchWindow once the window has closed, so the state changes only
            /// after the close.
            /// </summary>
            private void SearchYesPopupClose()
            {
                GameSystem.button_controller.BackLayer();
                GameSystem.fade_controller.FadeOff();
                state_machine.SetState<FriendRequestConnectionState>();
            }
            private void SearchNoPopupCloase() 
            {
                GameSystem.button_controller.BackLayer();
                state_machine.SetState<FriendSearchState>();
            }

            private void PushYesButton(int in_flag)
            {
                FriendSearchObject l_friend_object = state_machine.owner.controller_.friend_search_object;
                l_friend_object.CloaseSearchWindow(SearchYesPopupClose);
            }
            private void PushNoButton(int in_flag)
            {
                GameSystem.fade_controller.FadeOff();
                FriendSearchObject l_friend_object = state_machine.owner.controller_.friend_search_object;
                l_friend_object.CloaseSearchWindow(SearchNoPopupCloase);
            }
        }

        /// <summary>
        /// Search screen. It wires the input, search, copy and partner banner buttons on enter and
        /// sets all four to null on exit.
        /// </summary>
        public class FriendSearchState : StateModule
        {
			public override void OnEnter()
			{
                state_machine.owner.current_state_ = "FriendSearchState";
                FriendController l_controller = state_machine.owner.controller_;
                l_controller.sort_button.animation_.StartAnimation(0);
                l_controller.friend_list_object.no_friend_text_object.SetActive(false);

                FriendSearchObject l_search_object = l_controller.friend_search_object;

                l_search_object.input_area_button.SetDelegate(PushInputAreaButton);
                l_search_object.search_button.SetDelegate(PushSearchButton);
                l_search_object.copy_button.SetDelegate(PushCopyButton);
                l_search_object.partner_system_banner_button.SetDelegate(PushPartnerSystemBannerButton);

                l_search_object.ActiveAllButton(true);
                l_search_object.ActiveSNSButton(true);
                l_search_object.Hide(FriendObjectBase.HideStates.Display);

            }

            public override void OnExit()
            {
                FriendSearchObject l_search_object = state_machine.owner.controller_.friend_search_object;
                l_search_object.input_area_button.SetDelegate(null);
                l_search_object.search_button.SetDelegate(null);
                l_search_object.copy_button.SetDelegate(null);
                l_search_object.partner_system_banner_button.SetDelegate(null);
            }

            #region ボタン通知

            private void PushInputAreaButton(int in_flag)
            {
                FriendSearchObject l_friend_object = state_machine.owner.controller_.friend_search_object;
                l_friend_object.StartKeyBoard();
            }

            private void PushSearchButton(int in_flag)
            {
                FriendSearchObject l_friend_object = state_machine.owner.controller_.friend_search_object;
                string l_text = string.Copy(l_friend_object.input_friend_id_label.text);
                string l_freind_id = l_text.Replace(",", string.Empty);

                // Searching for the player's own id, compared after comma removal, shows a
                // Friend-table warning and stays in this state instead of sending a request.
                if (GameSystem.user.parameter.friendId == l_freind_id)
                {
                    string l_error_text = GameTextBank.GameTextList.GetTable("Friend", "FRIEND_TEXT_16").text;
                    GameSystem.button_controller.NextLayer();
                    GameSystem.fade_controller.FadeOn(0, 0.5f);
                    GameSystem.popup_manager.SetPopup(
                        0,
                        new Vector2(600.0f, 300.0f),
                        true,
                        false,
                        l_error_text,
                        null,
                        null,
                        null,
                        true,
                        100,
                        (int in_button) =>
                        {
                            GameSystem.fade_controller.FadeOff();
                            GameSystem.button_controller.BackLayer();
                        }
                    );
                    return;
                }
                state_machine.SetState<FriendSearchConnectionState>();
            }

            /// <summary>
            /// Copies the player's own id, without commas, to the clipboard and confirms with a
            /// popup. ClosePopup lifts the fade.
            /// </summary>
            private void PushCopyButton(int in_flag)
            {
                FriendSearchObject l_friend_object = state_machine.owner.controller_.friend_search_object;
                string l_friend_id_text = string.Copy(l_friend_object.user_friend_id_label.text);
                l_friend_id_text = l_friend_id_text.Replace(",", string.Empty);
                ClipBoard l_clip_board = new ClipBoard();
                l_clip_board.ExportString(l_friend_id_text);
                GameSystem.fade_controller.FadeOn(0, 0.5f);

                GameSystem.popup_manager.SetPopup(
                        0,
                        new Vector2(500.0f, 400.0f),
                        true,
                        false,
                        GameTextBank.GameTextList.GetTable("Friend","FRIEND_TEXT_06").text,
                        null,
                        null,
                        null,
                        true,
                        100,
                        ClosePopup
                    );
            }

            private void ClosePopup(int in_flag)
            {
                GameSystem.fade_controller.FadeOff();
            }

            /// <summary>
            /// The layer raised here is lowered by FriendWebViewState on both the browser and the
            /// web view path.
            /// </summary>
            private void PushPartnerSystemBannerButton(int in_flag)
            {
                GameSystem.button_controller.NextLayer();
                state_machine.SetState<FriendWebViewState>();
            }

            #endregion ボタン通知
        }

        #endregion フレンド検索状態

        #region フレンド画面初期化

        //---------------------------------------------------------------------------------
        //FriendStateFadeInState
        //---------------------------------------------------------------------------------
        public class FriendStateFadeInState : StateModule
        {
            /// <summary>
            /// Fades in and, once IsFade is false, plays offset_move and returns to
            /// FriendListState. It is reached from FriendInformationState's back button and from
            /// FriendMajorCheckState's last branch.
            /// </summary>
            public override void OnEnter()
            {
                GameSystem.fade_controller.FadeIn(0, 0.0f, 0.3f, default(Color));
            }

            public override void OnProc()
            {
                if (!GameSystem.fade_controller.IsFade())
                {
                    FriendController l_controller = state_machine.owner.controller_;
                    l_controller.offset_move.StartAnimation(0);
                    state_machine.SetState<FriendListState>();
                }
            }

            public override void OnExit()
            {

            }

            
        }

        public class FriendTextureLoadState : StateModule
        {
            /// <summary>
            /// Third startup step. It queues the MY_ROOM_BG texture load and starts the resource
            /// loader, whose completion callback sets InitializeState. OnExit lowers the layer
            /// raised here.
            /// </summary>
            public override void OnEnter()
            {
                GameSystem.button_controller.NextLayer();
                FriendController l_controller = state_machine.owner.controller_;

                // テクスチャロード
                GameSystem.instance.resource_load_manager.AddTask(
                    l_controller.binder_texture.LoadTexture(
                        TextureList.GetFileName("MY_ROOM_BG"),
                        (p) =>
                        {
                            // The loaded texture is applied first, and then its mainTexture
                            // becomes the background.
                            p.Apply();
                            l_controller.bg_texture.mainTexture = p.ui_tex.mainTexture;
                        }),
                    null);

                GameSystem.instance.resource_load_manager.LoadStart(() =>
                {
                    state_machine.owner.SetState<InitializeState>();
                });
            }

            public override void OnExit()
            {
                GameSystem.button_controller.BackLayer();
            }
        }

        public class FriendWebViewState : StateModule
        {
            /// <summary>
            /// Opens the partner system page. On the browser path it returns to FriendSearchState
            /// at once. On the web view path it returns only after the view's close callback has
            /// deleted the view.
            /// </summary>
            public override void OnEnter()
            {
                var l_url =URLList.GetUrl("FriendPartnerSystem");

                if (l_url.GetViewType() == URL.ViewType.Browser)
                {
                    GameSystem.button_controller.BackLayer();   //拠点へ戻るため戻るボタン処理
                    Application.OpenURL(l_url.GetURL());
                    state_machine.SetState<FriendSearchState>();
                }
                else
                {
                    GameSystem.CreateOpenWebView(l_url.GetURL(), true, () => {
                        GameSystem.button_controller.BackLayer();
                        GameSystem.DeleteWebView();
                        state_machine.SetState<FriendSearchState>();
                    });
                }
            }
            public override void OnExit() { }
        }
        #endregion


        #region フレンド画面初期化

        //---------------------------------------------------------------------------------
        //InitializeState
        //---------------------------------------------------------------------------------
        public class InitializeState : StateModule
        {
            /// <summary>
            /// Response kept from RequestSuccess for EndLoadBind, which runs later, after the icon
            /// binder has loaded.
            /// </summary>
            private API.FriendInformationData friend_info_data_;

            /// <summary>
            /// Fourth startup step. It sets up pull-downs, BGM, the header and the launcher page,
            /// then fetches with listType 1. The response is read for friendList, requestList and
            /// approvalWaitList.
            /// </summary>
            public override void OnEnter()
            {
				GameSystem.button_controller.NextLayer();
				FriendController l_controller = state_machine.owner.controller_;
				l_controller.InitPullDown();
				l_controller.friend_search_object.ActiveSNSButton(false);
				state_machine.owner.current_state_ = "InitializeState";
                CRI.AtomAudioPlayer.PlayBGM("BGM_MYROOM", true);

                GameSystem.header.PageTitleIdSet(Academy.Header.Header.PageTitle.Friend);
                GameSystem.launcher.ChangeLauncherInformation(Academy.Launcher.Launcher.InfomationPage.Friend, null);

                GameSystem.scene_manager.ActiveLoadingIcon(true);

                // フレンド一覧用データ受信APIリクエスト
                API.FriendInformationAPI l_api = new API.FriendInformationAPI(state_machine);

                API.FriendInformationAPI.PostData l_post = new API.FriendInformationAPI.PostData();
                l_post.listType = 1;
                l_api.SetPostParam(l_post);

                state_machine.StartCoroutine(Request<API.FriendInformationAPI.PostData, API.FriendInformationData>(l_api));
            }

            public override void OnExit()
            {
                RequestStop();
            }
            #region リクエスト結果

            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);
                GameSystem.scene_manager.ActiveLoadingIcon(false);
                GameSystem.button_controller.BackLayer();

                API.FriendInformationData l_data = in_response as API.FriendInformationData;
                friend_info_data_ = l_data;

                FriendListObject l_friend_object = state_machine.owner.controller_.friend_list_object;
                FriendController l_friend_controler = state_machine.owner.controller_;

                //フレンドID
                l_friend_controler.friend_now_count.SetNum((int)l_data.friendCnt);
                l_friend_controler.friend_now_count.Refresh();

                l_friend_controler.friend_max_count.SetNum((int)l_data.maxFriendCnt);
                l_friend_controler.friend_max_count.Refresh();
                l_friend_controler.SetPartner(friend_info_data_.partnerCnt, friend_info_data_.partnerMax);

                // Badge labels show list sizes, so 2 requests and a null wait list give "2" and
                // "0". The labels are then parsed back below to decide visibility.
                l_friend_controler.applying_list_bach.back_count_label.text = (l_data.requestList != null) ? l_data.requestList.Count.ToString() : "0";
                l_friend_controler.approval_pending_bach.back_count_label.text = (l_data.approvalWaitList != null) ? l_data.approvalWaitList.Count.ToString() : "0";

                //申請バッチ
                if (int.Parse(l_friend_controler.applying_list_bach.back_count_label.text) > 0) { l_friend_controler.applying_list_bach.SetActive(true); }
                else { l_friend_controler.applying_list_bach.SetActive(false); }

                //認証待ちバッチ
                if (int.Parse(l_friend_controler.approval_pending_bach.back_count_label.text) > 0) { l_friend_controler.approval_pending_bach.SetActive(true); }
                else { l_friend_controler.approval_pending_bach.SetActive(false); }

                // Both tab badges start off, whatever the counts are.
                l_friend_controler.applying_list_bach.SetActiveTabBach(false);
                l_friend_controler.approval_pending_bach.SetActiveTabBach(false);

                // Two callbacks run in order: first the player's own major arcana status, then the
                // character icon binder. Only after both does EndLoadBind build the list.
                state_machine.StartCoroutine(l_friend_controler.MyselfBigArcana_getStatus(() =>
                {
                    state_machine.StartCoroutine(l_friend_object.character_icon_bind_load.SetCRI(EndLoadBind));
                }));
            }

            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);
                GameSystem.button_controller.BackLayer();
                GameSystem.scene_manager.ActiveLoadingIcon(false);
                GameSystem.fade_controller.FadeOn(0, 0.5f);

                Academy.UI.ButtonTemplate.DelegateFlag l_delegate = PushErrorPopupClose;
                API.ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, l_delegate, 100);
            }

            /// <summary>
            /// -1 retries the whole initialization, and any other code leaves for MyRoom.
            /// </summary>
            private void PushErrorPopupClose(int in_code)
            {
                GameSystem.fade_controller.FadeOff();
                if (in_code == -1)
                {
                    state_machine.SetState<InitializeState>();
                }
                else
                {
                    GameSystem.scene_manager.NextScene((int)Common.SceneName.MyRoom, true, true);
                }
            }

            /// <summary>
            /// Builds the friend list from the saved response. The first loop only finds the
            /// player's own entry by friendId and copies its class, rank and colour ids into
            /// GameSystem.user.parameter. The second loop turns every entry, including that one,
            /// into a row of type 2.
            /// </summary>
            private void EndLoadBind()
            {
                FriendListObject l_friend_object = state_machine.owner.controller_.friend_list_object;
                List<FriendData> l_list = new List<FriendData>();

                //フレンド一覧が空か
                if (friend_info_data_.friendList != null)
                {
                    foreach (API.FriendInformationData.FriendListData friend in friend_info_data_.friendList)
                    {
                        if (friend.friendId != GameSystem.user.header_data.user_param_.friendId) { continue; }
                        GameSystem.user.parameter.class_id = friend.friendInfo.classId;
                        GameSystem.user.parameter.class_rankId = friend.friendInfo.classRankId;
                        GameSystem.user.parameter.class_colorId = friend.friendInfo.colorId;
                        break;
                    }

                    foreach (API.FriendInformationData.FriendListData friend in friend_info_data_.friendList)
                    {
                        FriendData l_friend_data = new FriendData();
                        l_friend_data.SetFriendData(2, friend);
                        l_list.Add(l_friend_data);
                    }
                    l_friend_object.CreateFriendList(l_list);

                    // A non-empty string scene argument names a user whose major arcana item is
                    // centred in the list. The as cast gives null for any other argument type,
                    // which is skipped.
                    string l_on_center_user_id = GameSystem.scene_manager.scene_argument as string;
                    if (!string.IsNullOrEmpty(l_on_center_user_id)) l_friend_object.OnCenterFriendBigArcanaItem(l_on_center_user_id);


                    if (l_list.Count <= 0)
                    {
                        l_friend_object.SetNoFriendText(0);
                        l_friend_object.no_friend_text_object.SetActive(true);
                        l_friend_object.SetActiveSlider(false);
                    }
                    else
                    {
                        l_friend_object.no_friend_text_object.SetActive(false);
                    }
                }
                else
                {
                    // A null friendList hides the slider and shows empty text 0, the same as an
                    // empty list.
                    l_friend_object.SetActiveSlider(false);

                    l_friend_object.SetNoFriendText(0);
                    l_friend_object.no_friend_text_object.SetActive(true);
                }

				state_machine.owner.controller_.character_detail_controller.MakePixelPerfect();                  // 2D-3D差異吸収
                // Continues the startup chain with FriendInitializeFadeInState.
                state_machine.SetState<FriendInitializeFadeInState>();
            }

            #endregion
        }
        #endregion 初期化
    }
}

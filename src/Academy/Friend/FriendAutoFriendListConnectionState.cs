/*
 * Keeps a state machine, owned by itself, that idles until StartAutoFriendListDataLoad moves it
 * into the reload state. Entering that state posts a friend information request with list type 2.
 * A reply rebuilds the controller's friend list object, its friend counts and its partner count,
 * and either outcome returns the machine to idle. onUpdate passes each frame to the current
 * state's OnProc.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Academy.Friend
{
    /// <summary>
    /// Reloads the friend list in the background while the list is shown: no loading icon, no
    /// input lock, and a failed reload is dropped so the list stays as it was.
    /// </summary>
    public class FriendAutoFriendListConnectionState : FSM.StateMachine<FriendAutoFriendListConnectionState>
    {
        private FriendController controller_;

        protected override void onAwake()
        {
            SetOwner(this);
        }

        protected override void onStart()
        {
            // The success handler reaches this controller through the owner set in onAwake.
            controller_ = (FriendController)GameSystem.scene_controller;
            SetState<IdleState>();
        }

        protected override void onUpdate()
        {
            if (mainState != null)
            {
                mainState.OnProc();
            }
        }

        /// <summary>
        /// Starts one reload of the friend list; a reload already running starts over.
        /// </summary>
        public void StartAutoFriendListDataLoad()
        {
            SetState<AutoFriendListConnectionState>();
        }

        /// <summary>
        /// Stops a running reload.
        /// </summary>
        public void StopAutoFriendListDataLoad()
        {
            SetState<IdleState>();
        }

        public class IdleState : StateModule
        {
            public override void OnEnter() { }
            public override void OnExit() { }
        }

        public class AutoFriendListConnectionState : StateModule
        {
            public override void OnEnter()
            {
                API.FriendInformationAPI l_api = new API.FriendInformationAPI(state_machine);
                API.FriendInformationAPI.PostData l_post = new API.FriendInformationAPI.PostData();
                // List type 2 is also the value given to SetFriendData for each row built from the
                // reply.
                l_post.listType = 2;
                l_api.SetPostParam(l_post);
                state_machine.StartCoroutine(Request<API.FriendInformationAPI.PostData, API.FriendInformationData>(l_api));
            }

            public override void OnExit()
            {
                // Any change of state out of this one calls RequestStop on the request started in
                // OnEnter, including StopAutoFriendListDataLoad, a restart and the handlers' own
                // return to idle.
                RequestStop();
            }

            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);

                API.FriendInformationData l_data = in_response as API.FriendInformationData;
                FriendController l_controller = state_machine.owner.controller_;
                FriendListObject l_friend_object = l_controller.friend_list_object;

                List<FriendData> l_list = new List<FriendData>();
                // A null friendList counts as no friends, so the empty list and the no-friend text
                // are shown.
                if (l_data.friendList != null)
                {
                    foreach (API.FriendInformationData.FriendListData friend in l_data.friendList)
                    {
                        FriendData l_friend_data = new FriendData();
                        l_friend_data.SetFriendData(2, friend);
                        l_list.Add(l_friend_data);
                    }
                }

                // Old rows are cleared first, so the reply replaces the list rather than adding to
                // it.
                l_friend_object.ClearList();
                l_friend_object.CreateFriendList(l_list);
                l_friend_object.no_friend_text_object.SetActive(l_list.Count <= 0);
                // With no friends, text variant 0 is set and the slider is turned off; otherwise
                // the slider is left as it was.
                if (l_list.Count <= 0)
                {
                    l_friend_object.SetNoFriendText(0);
                    l_friend_object.SetActiveSlider(false);
                }

                l_controller.friend_now_count.SetNum((int)l_data.friendCnt);
                l_controller.friend_now_count.Refresh();
                l_controller.friend_max_count.SetNum((int)l_data.maxFriendCnt);
                l_controller.friend_max_count.Refresh();
                l_controller.SetPartner(l_data.partnerCnt, l_data.partnerMax);

                // Going idle means the next reload needs another StartAutoFriendListDataLoad call.
                state_machine.SetState<IdleState>();
            }

            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);
                // On failure nothing on screen changes; only the base handler runs.
                state_machine.SetState<IdleState>();
            }
        }
    }
}

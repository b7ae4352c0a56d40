/*
 * Drives a character detail screen as a state machine whose nested StateModule classes share one
 * CharacterDetailController and the owner's press and swipe fields. InitializationState moves to
 * LoadResourceState, which queues texture loads. StartFadeOutState then resets the pages, and
 * CharacterDetailConnectionState fetches the profile for controller.user_id. FadeInState leads to
 * IdleState, which loads the avatar, wires the buttons and turns horizontal drags into page
 * changes. From IdleState the user can send a friend request, edit a title slot through the degree
 * states, enter or update a birthday, or leave through FadeOutState, which passes the fetched data
 * to end_call. Input is gated by NextLayer and BackLayer calls on the button controller, which are
 * paired across the states and their popup callbacks.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Linq;
using API;
using Academy;
using Academy.UI;
using Academy.Common;
using Academy.GameData;
using Launcher = Academy.Launcher.Launcher;
using Academy.CharacterMakeing;
using GameTextBank;

namespace Academy.CharacterDetail
{
    /// <summary>
    /// クラス設定画面管理ステートマシン
    /// </summary>
    public partial class CharacterDetailState : FSM.StateMachine<CharacterDetailState>
    {
        /// <summary>
        /// Scene controller that every nested state reaches as state_machine.owner.controller_. It
        /// holds the fetched profile data, the UI widgets and the start_call and end_call
        /// callbacks. onRelease releases it and sets it to null.
        /// </summary>
        [SerializeField]
        CharacterDetailController controller_ = null;

        /// <summary>
        /// Serialized backing store for the current_state property. Writes through the property's
        /// setter reject empty names.
        /// </summary>
        [SerializeField]
        string current_state_ = string.Empty;
        
        /// <summary>
        /// World-space pointer position at which the current press began. IdleState sets it to its
        /// INVALID_TOUCH_POS sentinel whenever no press is active, so comparing against the
        /// sentinel tells whether a drag is in progress.
        /// </summary>
        Vector3 press_init_pos_avater_;
        /// <summary>
        /// Latest pointer position in world space. OnProc updates it every frame while a press is
        /// active, and IsTouch compares it with press_init_pos_avater_.
        /// </summary>
        Vector3 press_pos_avater_;
        /// <summary>
        /// Set to false on each new press. It becomes true once the horizontal movement since the
        /// press reaches IdleState.INTERVAL_TOUCH, and it decides whether a release selects a page
        /// or only snaps the avatar.
        /// </summary>
        bool swiping_ = false;
        public bool swiping { get{ return swiping_; } }
        
        public string current_state
        {
            get{ return current_state_; }
            set
            {
                // Both null and empty names are rejected with ArgumentException, so current_state_
                // is only changed by a non-empty value.
                if (string.IsNullOrEmpty(value))
                {
                    throw new System.ArgumentException("現在のステート名に空文字は指定出来ません！", "CurrentStateName IsNullOrEmpty");
                }
                
                current_state_ = value;
            }
        }
        #region STATE_MACHINE_METHOD
        protected override void onAwake()
        { 
            // Makes this object its own owner, so the nested state modules can reach private
            // fields such as controller_ and swiping_ through state_machine.owner. As a result,
            // state_machine.SetState and state_machine.owner.SetState act on the same machine.
            this.SetOwner(this);  
        }

        protected override void onStart()
        {

        }

        protected override void onUpdate()
        {
            // Forwards the per-frame update to whichever state is active. FadeInState,
            // FadeOutState, IdleState and StartFadeOutState poll from OnProc.
            if(mainState != null) mainState.OnProc();
        }
        
        protected override void onRelease()
        {
            // The base release runs first. After it, the controller is released once and the
            // reference is cleared, so a second onRelease skips it.
            base.onRelease();
            
            if (controller_ != null)
            {
                controller_.Release();
                controller_ = null;
            }
        }	

        #endregion STATE_MACHINE_METHOD
        #region STATE_MODULE

        /// <summary>
        /// コネクション中ステート
        /// </summary>
        public class CharacterDetailConnectionState : StateModule
        {
            public override void OnEnter()
            {
                // Pushes a button layer and shows the loading icon while the request is pending.
                // Both RequestSuccess and RequestFailure pop the layer and hide the icon before
                // moving on.
                GameSystem.button_controller.NextLayer();
                GameSystem.scene_manager.ActiveLoadingIcon(true);

                ClassMateInformationAPI.PostParam param = new ClassMateInformationAPI.PostParam();
                // Asks for the profile of whichever user the controller was opened for, which may
                // be the local user or another player.
                param.userId = state_machine.owner.controller_.user_id;
                
                ClassMateInformationAPI api = new ClassMateInformationAPI(state_machine);
                api.SetPostParam(param);
                // Runs the request as a coroutine on the state machine. Its outcome arrives in the
                // RequestSuccess or RequestFailure overrides below.
                state_machine.StartCoroutine(Request<ClassMateInformationAPI.PostParam, ClassMateData>(api));
            }
            
            public override void OnExit()
            {
                // Stops the request when this state is left, including when the retry path
                // re-enters the same state.
                RequestStop();
            }

            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);

                GameSystem.button_controller.BackLayer();
                GameSystem.scene_manager.ActiveLoadingIcon(false);

                CharacterDetailController l_controller = state_machine.owner.controller_;
                l_controller.character_detail_data = in_response as ClassMateData;
                // Overwrites the response's userId with the requested id. Every later
                // own-versus-other check compares this value with
                // GameSystem.user.parameter.user_id.
                l_controller.character_detail_data.userId = l_controller.user_id;
                l_controller.user_name_label.text = l_controller.character_detail_data.userName;

                //称号の挙動
                if(l_controller.character_detail_data.degrees != null)
                {
                    // Shows the first title when the degrees list exists. Otherwise the label is
                    // blanked.
                    l_controller.user_degree_label.text = l_controller.character_detail_data.degrees[0].degreeName;
                }
                else
                {
                    l_controller.user_degree_label.text = string.Empty;
                }
                
                //プロフィール挙動
                if(l_controller.character_detail_data.userId == GameSystem.user.parameter.user_id)
                {
                    // Own profile: page 0 is marked active and the degree label is hidden. The
                    // swipe root and the page-0 target are both placed at x = 480, list 1 is
                    // swapped in and the swipe mode becomes PROFILE.
                    l_controller.page_num.SetPageNum(0, false);

                    l_controller.user_name_label.gameObject.SetActive(true);
                    l_controller.user_degree_label.gameObject.SetActive(false);

                    l_controller.swipe_root_center.gameObject.transform.localPosition = new Vector3(480.0f, 0.0f, 0.0f);
                    l_controller.swipe_root_center.GetTargetTransform(0).localPosition = new Vector3(480.0f, 0.0f, 0.0f);
                    l_controller.character_detail_avater.SetAvaterInitPosition(true, true);
                    l_controller.swipe_root_center.SwapList(1);
                    l_controller.SwitchSwipeMode(SwitchSwipeList.SwipeMode.PROFILE, false);

                    //持ちアメシスト数
                    l_controller.user_profile.amethyst_ballon.SetAmethystNum(l_controller.character_detail_data.needAmethyst);
                }
                else
                {
                    // Another player's profile: page 1 is marked active and both labels are shown.
                    // The swipe root sits at x = 0, list 0 is used, and the page-0 target is moved
                    // to x = -480, the mirror of the own-profile offset.
                    l_controller.page_num.SetPageNum(1, false);

                    l_controller.user_name_label.gameObject.SetActive(true);
                    l_controller.user_degree_label.gameObject.SetActive(true);

                    l_controller.character_detail_avater.SetAvaterInitPosition(false, true);

                    l_controller.swipe_root_center.gameObject.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
                    l_controller.swipe_root_center.SwapList(0);
                    l_controller.SwitchSwipeMode(SwitchSwipeList.SwipeMode.FRIEND_PROFILE, false);
                    l_controller.swipe_root_center.GetTargetTransform(0).localPosition = new Vector3(-480.0f, 0.0f, 0.0f);
                }
                
                // Resets the clip offset of the swipe root's UIPanel to zero, so clipping lines up
                // with the positions just assigned rather than with any earlier scroll.
                l_controller.swipe_root_center.gameObject.GetComponent<UIPanel>().clipOffset = Vector2.zero;

                //特別処理 プロフィールの場合は名前と称号は非表示でOK
                if(l_controller.is_profile)
                {
                    l_controller.user_name_label.gameObject.SetActive(false);
                    l_controller.user_degree_label.gameObject.SetActive(false);
                }
                else
                {
                    l_controller.user_name_label.gameObject.SetActive(true);
                    l_controller.user_degree_label.gameObject.SetActive(true);
                }

                state_machine.owner.SetState<FadeInState>();
            }
			
            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);
                
                GameSystem.button_controller.BackLayer();
                GameSystem.scene_manager.ActiveLoadingIcon(false);
                
                // The error popup's close callback gets a code. -1 re-enters this state to repeat
                // the request, and any other code fades out through FadeOutState, which closes the
                // screen.
                ErrorCodeList.ErrorCodePopup(in_response.code, 550, null,
                (int in_code) => {
                    
                    switch (in_code)
                    {
                        case -1://再接続
                            state_machine.SetState<CharacterDetailConnectionState>();
                            break;
                            
                        default://戻る

                            state_machine.SetState<FadeOutState>();
                            break;
                    }
                    
                }, 100);
            }
        }

        /// <summary>
        /// フェードインステート
        /// </summary>
        public class FadeInState : StateModule
        {
            public override void OnEnter()
            {
                // Starts a fade; OnProc below waits for it to end.
                GameSystem.fade_controller.FadeIn(0, 0.0f, 0.3f);
            }
            
            public override void OnProc()
            {
                // Polls every frame and moves to IdleState once the fade controller reports that
                // no fade is running.
                if(GameSystem.fade_controller.IsFade() == false)
                {
                    state_machine.owner.SetState<IdleState>();
                }
            }

            public override void OnExit()
            {
                
            }
        }

        /// <summary>
        /// フェードアウトステート
        /// クラス設定画面を閉じる
        /// </summary>
        public class FadeOutState : StateModule
        {
            public override void OnEnter()
            {
                // Starts the closing fade. The teardown happens in OnProc once it has finished.
                GameSystem.fade_controller.FadeOut(100, 1.0f, 0.3f);
            }
            
            public override void OnProc()
            {
                if(GameSystem.fade_controller.IsFade() == false)
                {
                    CharacterDetailController l_controller = state_machine.owner.controller_;

                    // end_call is assigned by PushBackButton or PushPrivateRankingButton before
                    // they enter this state. The block hides the page indicator, avatar and
                    // labels, disables the avatar collider and clears the background alpha. It
                    // then hands the fetched data to end_call.
                    if(l_controller.end_call != null)
                    {
                        //閉じるボタンで閉じる時はここで戻し処理する
                        l_controller.page_num.gameObject.SetActive(false);
                        l_controller.page_num.ArrorButtonLayer(false);
                        l_controller.character_detail_avater.gameObject.SetActive(false);
                        l_controller.character_detail_avater.box_collider.enabled = false;
                        l_controller.user_name_label.gameObject.SetActive(false);
                        l_controller.user_degree_label.gameObject.SetActive(false);
                        // Marks the avatar for reloading, so the next entry into IdleState takes
                        // the first-load branch and calls LoadResorce again.
                        l_controller.is_first_avater_load = true;
                        l_controller.bg_texture.alpha = 0.0f;
                        l_controller.end_call(l_controller.character_detail_data);
                        // Clears the callback so it fires once. The machine stays in this state,
                        // and OnProc keeps running every frame after the fade ends.
                        l_controller.end_call = null;
                    }
                }
            }
            
            public override void OnExit()
            {
                
            }
        }

        /// <summary>
        /// フレンド申請中ステート
        /// </summary>
        public class FriendRequestConnectionState : StateModule
        {
            public override void OnEnter()
            {
                // Sends a friend request for the friendId from the fetched profile. The button
                // layer and background dim pushed by PushFriendRequestButton stay in effect until
                // this state's popup closes.
                CharacterDetailController l_controller = state_machine.owner.controller_;
                
                FriendRequestAPI.PostData param = new FriendRequestAPI.PostData();
                param.targetFriendId = l_controller.character_detail_data.friendId;
                
                FriendRequestAPI api = new FriendRequestAPI(state_machine);
                api.SetPostParam(param);
                state_machine.StartCoroutine(Request<FriendRequestAPI.PostData, BaseAPIResponse>(api));
            }
            
            public override void OnExit()
            {
                // Stops the friend request if the state is left while the request is still
                // running.
                RequestStop();
            }
            
            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);
                
                GameSystem.scene_manager.ActiveLoadingIcon(false);
                // Dims the screen behind the result popup. The popup's close callback removes the
                // dim with FadeOff and pops the layer pushed by PushFriendRequestButton.
                GameSystem.fade_controller.FadeOn(0, 0.5f);

                GameSystem.popup_manager.SetPopup(0, new Vector2(600.0f, 300.0f), true, false,
                                                  GameTextList.GetTable("Friend", "FRIEND_TEXT_15").text,
                                                  null, null, null, true, 100,
                (int in_flag) => {
                    
                    GameSystem.button_controller.BackLayer();
                    GameSystem.fade_controller.FadeOff();

                    // is_friend_request is still true here, so IdleState.OnEnter takes its short
                    // branch. That branch only restores the back button and does not rerun
                    // PrintWait, which keeps the already bound profile buttons.
                    state_machine.SetState<IdleState>();
                });
            }
			
            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);
                GameSystem.fade_controller.FadeOn(0, 0.5f);
                
                ErrorCodeList.ErrorCodePopup(in_response.code, 100, null,
                (int in_flag) => {
                    
                    // -1 repeats the request by re-entering this state. Any other code undoes the
                    // layer and dim and returns to IdleState, again through the is_friend_request
                    // branch.
                    switch (in_flag)
                    {
                        case -1://再接続
                            state_machine.SetState<FriendRequestConnectionState>();
                            break;
                            
                        default://戻る
                            
                            GameSystem.button_controller.BackLayer();
                            GameSystem.fade_controller.FadeOff();
                            state_machine.SetState<IdleState>();
                            break;
                    }
                }, 100);
            }
        }

        /// <summary>
        /// 通常ステート
        /// </summary>
        [System.Serializable]
        public class IdleState : StateModule
        {
            /// <summary>
            /// Sentinel for "no press active", stored in both press fields when a press ends and
            /// when the state is entered. OnProc does nothing while press_init_pos_avater_ equals
            /// it.
            /// </summary>
            readonly Vector3 INVALID_TOUCH_POS = new Vector3(1000.0f, 1000.0f, 1000.0f);
            /// <summary>
            /// Horizontal world-space distance a press must travel before it counts as a swipe. For
            /// example, a 0.02 move is still a touch, while a 0.03 move turns swiping_ on.
            /// </summary>
            readonly float INTERVAL_TOUCH = 0.025f;
            
            public override void OnEnter()
            {
                CharacterDetailController l_chara_controller = state_machine.owner.controller_;
                CharacterDetailAvater l_avater_controller = l_chara_controller.character_detail_avater;
                // Clears any press left over from an earlier visit, so OnProc ignores input until
                // OnPressScreen records a new start.
                state_machine.owner.press_pos_avater_ = INVALID_TOUCH_POS;
                state_machine.owner.press_init_pos_avater_ = state_machine.owner.press_pos_avater_;

                GameSystem.button_controller.NextLayer();
                
                //初回生成時のみ行う挙動
                if(l_chara_controller.is_first_avater_load == true)
                {
                    GameSystem.scene_manager.ActiveLoadingIcon(true);
                    l_chara_controller.is_first_avater_load = false;
                    state_machine.StartCoroutine(l_avater_controller.LoadResorce(l_chara_controller.character_detail_data, LoadEnd));
                }
                else
                {
                    // Re-entry without a friend request, for example from the degree or birthday
                    // states, skips the reload and calls LoadEnd directly. PrintWait then rebinds
                    // every button that those states cleared.
                    if(l_chara_controller.is_friend_request == false)
                    {
                        l_chara_controller.is_friend_request = false;
                        LoadEnd();
                    }
                    else
                    {
                        // Return from the friend request flow: the flag is reset and the extra
                        // layer just pushed is popped. All button flags are reset and only the
                        // back button is re-armed, while the other bindings from the earlier
                        // PrintWait stay in place.
                        l_chara_controller.is_friend_request = false;
                        GameSystem.button_controller.BackLayer();
                        GameSystem.button_controller.ResetButtonFlagAll();
                        GameSystem.header.SetBackButton(PushBackButton, 0);
                        GameSystem.header.BackButtonAnimation(0);
                    }
                }
            }
            
            /// <summary>
            /// Unbinds the header back button and the profile edit button, so neither can fire
            /// while another state is active. PrintWait or the friend-request branch rebinds them
            /// on the next entry.
            /// </summary>
            public override void OnExit()
            {
                //戻るボタンの無効化
                GameSystem.header.SetBackButton(null);
                //閉じるボタンの無効化
                CharacterDetailController l_chara_controller = state_machine.owner.controller_;
                l_chara_controller.profile_window.edit_button.SetDelegate(null);
            }

            public override void OnProc()
            {
                // The drag logic runs only between OnPressScreen and OnReleaseScreen.
                if(state_machine.owner.press_init_pos_avater_ != INVALID_TOUCH_POS)
                {
                    state_machine.owner.press_pos_avater_ = GameSystem.scene_controller.main_camera.ScreenToWorldPoint(Input.mousePosition);

                    CharacterDetailController l_controller = state_machine.owner.controller_;
                    Transform l_avater_trans = l_controller.character_detail_avater.drag_obj.target;
                    Vector3 pos = l_avater_trans.localPosition;
                    // Keeps the dragged avatar target's x within [DRAG_MIN, DRAG_MAX]. The
                    // following blend depends on this range.
                    pos.x = Mathf.Clamp(pos.x, l_controller.DRAG_MIN, l_controller.DRAG_MAX);
                    l_avater_trans.localPosition = pos;
                    
                    if(state_machine.owner.swiping_ == false)
                    {
                        // Before a swipe starts, every frame checks the horizontal distance since
                        // the press. The first frame that reaches INTERVAL_TOUCH switches to
                        // swiping.
                        if(IsTouch() == false)
                        {
                            state_machine.owner.swiping_ = true;
                        }
                    }
                    else
                    {
                        int l_page_num = l_controller.page_num.active_page;
                        // The neighbouring page index wraps with the modulo: with page_count 2,
                        // page 0 pairs with page 1 and page 1 with page 0.
                        Vector3 l_next_pos = l_controller.swipe_root_center.GetTargetTransform( (l_page_num + 1) % l_controller.page_num.page_count ).localPosition;
                        Vector3 l_now_pos  = l_controller.swipe_root_center.GetTargetTransform( l_page_num ).localPosition;

                        // The blend factor runs in opposite directions for the two pages, so
                        // dragging toward the other page moves the view toward it. For example, if
                        // DRAG_MAX were 100 and the clamped x were 75, page 0 would use t = (100 -
                        // 75) * 0.01 = 0.25. Page 1 would use t = 0.75. Mathf.Lerp clamps t to [0,
                        // 1].
                        if(l_page_num == 1)
                        {
                            l_next_pos.x = Mathf.Lerp( l_now_pos.x, l_next_pos.x, pos.x * 0.01f );
                        }
                        else
                        {
                            l_next_pos.x = Mathf.Lerp( l_now_pos.x, l_next_pos.x, (l_controller.DRAG_MAX - pos.x) * 0.01f );
                        }

                        // Writes the blended position into target 2 and centres on that target, so
                        // the view follows the finger between the two page positions.
                        l_controller.swipe_root_center.GetTargetTransform(2).localPosition = l_next_pos;
                        l_controller.swipe_root_center.CenterOnPage(2);
                    }
                }
            }

            /// <summary>
            /// Completion callback for the avatar load, also called directly on re-entry. It defers
            /// the rest of the setup to the PrintWait coroutine.
            /// </summary>
            void LoadEnd()
            {
                state_machine.StartCoroutine(PrintWait());
            }

            IEnumerator PrintWait()
            {
                //ユーザー情報 + プロフィール項目 + 自分のクラス
                CharacterDetailController l_controller = state_machine.owner.controller_;
                // Runs the introduction print sequence for profile mode, or for class mode on the
                // local user's own data. Both this check and the next can pass for the same entry,
                // for example is_profile together with is_class on another player, and the two
                // sequences then run one after the other.
                if( (l_controller.is_profile == true) || ( (l_controller.is_class == true) && (l_controller.character_detail_data.userId == GameSystem.user.parameter.user_id) ) )
                {
                    yield return state_machine.StartCoroutine(CheckIntroductionPrint());
                }

                //ユーザー情報 + クラスメイトアイコンから起動した時
                if( (l_controller.character_detail_data.userId != GameSystem.user.parameter.user_id) && (l_controller.is_class == true) )
                {
                    yield return state_machine.StartCoroutine(CheckClassMatePrint());
                }

                //戻るボタンの有効化
                GameSystem.header.SetBackButton(PushBackButton, 0);
                GameSystem.header.BackButtonAnimation(0);
                
                // Gives the zoom view the same texture as the on-screen avatar, so tapping the
                // avatar shows the loaded image enlarged.
                l_controller.zoom_object_ctr.ui_texture.mainTexture = l_controller.character_detail_avater.texture.mainTexture;

                l_controller.profile_window.profile_label = l_controller.character_detail_data.introduction;

                // Own profile: the avatar slides in and the profile window is shown afterwards.
                // The user profile panel is started with a copy of the fetched data. Its
                // completion callback binds the avatar and title buttons, enables page changes,
                // sets page 0 and re-enables the header and launcher.
                if(l_controller.character_detail_data.userId == GameSystem.user.parameter.user_id)
                {
                    //自分のプロフィール
                    
                    l_controller.character_detail_avater.move_animation.StartAnimation(1, () => {
                        l_controller.profile_window.gameObject.SetActive(true);
                        l_controller.profile_window.edit_button.ResetLayer();
                        l_controller.SwitchSwipeMode(SwitchSwipeList.SwipeMode.PROFILE, true);
                    });
                    

                    // Field-by-field copy from the response into UserProfileData. Some names
                    // differ, for example colorId goes to class_color, bigArcanaPoint to
                    // class_point and contribution to private_point.
                    UserProfile.UserProfileData user_profile_data = new UserProfile.UserProfileData();
                    user_profile_data.user_id = l_controller.character_detail_data.userId;
                    user_profile_data.class_color = l_controller.character_detail_data.colorId;
                    user_profile_data.class_number = l_controller.character_detail_data.classId;
                    user_profile_data.class_rank_type = l_controller.character_detail_data.classRankId;
                    user_profile_data.class_rank = l_controller.character_detail_data.rank;
                    user_profile_data.class_point = l_controller.character_detail_data.bigArcanaPoint;
                    user_profile_data.private_rank = l_controller.character_detail_data.privateRank;
                    user_profile_data.private_point = l_controller.character_detail_data.contribution;
                    user_profile_data.sex = l_controller.character_detail_data.sex;
                    user_profile_data.maxPrivateRank = l_controller.character_detail_data.maxPrivateRank;
                    user_profile_data.maxClassRank = l_controller.character_detail_data.maxClassRank;
                    user_profile_data.dispPrivateRank = l_controller.character_detail_data.dispPrivateRank;
                    user_profile_data.dispClassRank = l_controller.character_detail_data.dispClassRank;
                    l_controller.user_profile.gameObject.SetActive(true);
                    l_controller.user_profile.StartUserProfile(user_profile_data, PushTodayFotuneButton, PushFirestBirthdayInputButton, PushBirthdayButton,
                    () => {
                        SetAvaterDelegate();
                        l_controller.user_profile.SetDegreeButton(PushDegreeItem);
                        l_controller.SetChangePageCallback(true);
                        l_controller.page_num.gameObject.SetActive(true);
                        l_controller.page_num.ArrorButtonLayer(true);
                        l_controller.page_num.SetPageNum(0, false);
                        GameSystem.header.HeaderButtonActive(true);
                        GameSystem.launcher.ActiveLauncher(true);
                    },
                    l_controller.character_detail_data);
                    
                    // Binds the edit button right away rather than in the panel callback.
                    // IdleState.OnExit clears it again.
                    l_controller.profile_window.edit_button.SetDelegate(PushIntroductionButton);
                }
                else
                {
                    //友達のプロフィール
                    
                    l_controller.character_detail_avater.move_animation.StartAnimation(1, () => { });
                    l_controller.SwitchSwipeMode(SwitchSwipeList.SwipeMode.FRIEND_PROFILE, false);

                    l_controller.friend_profile.StartFriendProfile(l_controller.character_detail_data.userId, l_controller.character_detail_data, PushPrivateRankingButton,
                    () => {
                        SetAvaterDelegate();
                        l_controller.friend_profile.SetDelegateRequestBurron(PushFriendRequestButton);
                        GameSystem.header.HeaderButtonActive(true);
                        GameSystem.launcher.ActiveLauncher(true);
                        l_controller.SetChangePageCallback(true);
                        l_controller.page_num.gameObject.SetActive(true);
                        l_controller.page_num.ArrorButtonLayer(true);
                        l_controller.page_num.SetPageNum(1, false);
                    }, l_controller.is_class);

                }

                // Turned off on every path. The icon was only turned on in the first-load branch
                // of OnEnter.
                GameSystem.scene_manager.ActiveLoadingIcon(false);
            }

            /// <summary>
            /// Binds the zoom close button and the avatar press, release and tap handlers. Only the
            /// swipe buttons of the panel in use drive OnPressScreen and OnReleaseScreen:
            /// user_profile's for the local user, friend_profile's otherwise. The other panel's
            /// swipe buttons are cleared.
            /// </summary>
            void SetAvaterDelegate()
            {
                CharacterDetailController l_controller = state_machine.owner.controller_;
                
                //アバター拡大
                l_controller.zoom_object_ctr.decision_button.SetDelegate((int in_flag) => {
                    
                    GameSystem.button_controller.BackLayer();
                    GameSystem.fade_controller.FadeOff();
                    
                    l_controller.character_detail_avater.gameObject.SetActive(true);
                    l_controller.zoom_object_ctr.gameObject.SetActive(false);

                    GameSystem.header.AmethystBuyButtonActive(true);
                    GameSystem.header.PpRecoveryButtonActive(true);
                    GameSystem.header.PrintButtonActive(true);
                });
                l_controller.zoom_object_ctr.decision_button.ResetLayer();
                
                l_controller.character_detail_avater.avater_button.SetPressDelegate(OnPressScreen);
                l_controller.character_detail_avater.avater_button.SetReleaseDelegate(OnReleaseScreen);
                l_controller.character_detail_avater.avater_button.SetDelegate(PushAvater);
                
                if(l_controller.character_detail_data.userId != GameSystem.user.parameter.user_id)
                {
                    l_controller.user_profile.swipe_left.SetPressDelegate(null);
                    l_controller.user_profile.swipe_right.SetPressDelegate(null);
                    l_controller.user_profile.swipe_left.SetReleaseDelegate(null);
                    l_controller.user_profile.swipe_right.SetReleaseDelegate(null);

                    l_controller.friend_profile.swipe_left.SetPressDelegate(OnPressScreen);
                    l_controller.friend_profile.swipe_right.SetPressDelegate(OnPressScreen);
                    l_controller.friend_profile.swipe_left.SetReleaseDelegate(OnReleaseScreen);
                    l_controller.friend_profile.swipe_right.SetReleaseDelegate(OnReleaseScreen);
                }
                else
                {
                    l_controller.friend_profile.swipe_left.SetPressDelegate(null);
                    l_controller.friend_profile.swipe_right.SetPressDelegate(null);
                    l_controller.friend_profile.swipe_left.SetReleaseDelegate(null);
                    l_controller.friend_profile.swipe_right.SetReleaseDelegate(null);

                    l_controller.user_profile.swipe_left.SetPressDelegate(OnPressScreen);
                    l_controller.user_profile.swipe_right.SetPressDelegate(OnPressScreen);
                    l_controller.user_profile.swipe_left.SetReleaseDelegate(OnReleaseScreen);
                    l_controller.user_profile.swipe_right.SetReleaseDelegate(OnReleaseScreen);
                }
                
                // Resets the layer of all five press-handling buttons after binding. OnPressScreen
                // and OnReleaseScreen then move them back and forth by one layer as a group.
                l_controller.character_detail_avater.avater_button.ResetLayer();
                l_controller.friend_profile.swipe_left.ResetLayer();
                l_controller.friend_profile.swipe_right.ResetLayer();
                l_controller.user_profile.swipe_left.ResetLayer();
                l_controller.user_profile.swipe_right.ResetLayer();
            }

            /// <summary>
            /// Returns true while the pointer has moved less than INTERVAL_TOUCH horizontally since
            /// the press; vertical movement is ignored. For example, a start x of 1.00 and a
            /// current x of 1.02 give 0.02, which still counts as a touch.
            /// </summary>
            bool IsTouch()
            {
                //差分ベクトル
                Vector3 move = state_machine.owner.press_init_pos_avater_ - state_machine.owner.press_pos_avater_;

                //移動量
                if(Mathf.Abs(move.x) < INTERVAL_TOUCH){ return true; }
                
                return false;
            }

            /// <summary>
            /// A tap on the avatar opens the zoom view. It pushes a layer, dims the screen, resets
            /// the zoom size and hides three header buttons. The decision-button delegate bound in
            /// SetAvaterDelegate reverses each of these steps.
            /// </summary>
            void PushAvater(int in_flag)
            {
                GameSystem.button_controller.NextLayer();
                GameSystem.fade_controller.FadeOn(0, 0.5f);
                
                CharacterDetailController l_controller = state_machine.owner.controller_;
                l_controller.zoom_object_ctr.ReSetZoomAvaterSize();
                l_controller.zoom_object_ctr.gameObject.SetActive(true);

                GameSystem.header.AmethystBuyButtonActive(false);
                GameSystem.header.PpRecoveryButtonActive(false);
                GameSystem.header.PrintButtonActive(false);
            }

            void OnPressScreen()
            {
                // Only the first press is recorded. A second press reported while one is active,
                // for example by both the avatar and a swipe button, is ignored because the start
                // position is no longer the sentinel.
                if(state_machine.owner.press_init_pos_avater_ == INVALID_TOUCH_POS)
                {
                    CharacterDetailController l_controller = state_machine.owner.controller_;
                
                    state_machine.owner.press_pos_avater_ = GameSystem.scene_controller.main_camera.ScreenToWorldPoint(Input.mousePosition);
                    state_machine.owner.press_init_pos_avater_ = state_machine.owner.press_pos_avater_;
                    state_machine.owner.swiping_ = false;
                
                    // Page-change callbacks are off for the duration of the drag, and
                    // OnReleaseScreen turns them back on.
                    l_controller.SetChangePageCallback(false);
                
                    // Pushes a global button layer and lowers each of the five press buttons by
                    // one layer. OnReleaseScreen reverses both steps, so every press must be
                    // matched by a release.
                    GameSystem.button_controller.NextLayer();
                    l_controller.character_detail_avater.avater_button.BackLayer();
                    l_controller.friend_profile.swipe_left.BackLayer();
                    l_controller.friend_profile.swipe_right.BackLayer();
                    l_controller.user_profile.swipe_left.BackLayer();
                    l_controller.user_profile.swipe_right.BackLayer();
                }
            }
            
            void OnReleaseScreen()
            {
                CharacterDetailController l_controller = state_machine.owner.controller_;
                
                // Returns both press fields to the sentinel, which stops OnProc's drag handling
                // from the next frame on.
                state_machine.owner.press_pos_avater_ = INVALID_TOUCH_POS;
                state_machine.owner.press_init_pos_avater_ = state_machine.owner.press_pos_avater_;
                
                l_controller.character_detail_avater.avater_button.NextLayer();
                l_controller.friend_profile.swipe_left.NextLayer();
                l_controller.friend_profile.swipe_right.NextLayer();
                l_controller.user_profile.swipe_left.NextLayer();
                l_controller.user_profile.swipe_right.NextLayer();

                GameSystem.button_controller.BackLayer();
                l_controller.profile_window.edit_button.ResetLayer();
                
                l_controller.SetChangePageCallback(true);
                
                Transform l_target = l_controller.character_detail_avater.drag_obj.target;
                // A real swipe picks the page from where the avatar was dropped: x above DRAG_MAX
                // / 2 selects page 0, and anything at or below it selects page 1. With DRAG_MAX at
                // 200, for example, x = 120 selects page 0.
                if(state_machine.owner.swiping_ == true)
                {
                    float x = l_target.localPosition.x;
                    l_controller.SelectPage( (x > (l_controller.DRAG_MAX / 2)) ? 0 : 1 );
                }
                else
                {
                    // A short press that never became a swipe snaps the avatar to whichever end of
                    // the drag range is nearer the midpoint test, DRAG_MAX or DRAG_MIN.
                    Vector3 pos = l_target.localPosition;
                    pos.x = (pos.x > (l_controller.DRAG_MAX / 2)) ? l_controller.DRAG_MAX : l_controller.DRAG_MIN;
                    l_target.localPosition = pos;
                }
                
                // Cleared after the decision above, so the next press starts as a touch until
                // IsTouch says otherwise.
                state_machine.owner.swiping_ = false;
            }
            
            void PushBackButton(int in_flag)
            {
                GameSystem.button_controller.NextLayer();
                GameSystem.header.BackButtonAnimation(1);
                
                CharacterDetailController l_controller = state_machine.owner.controller_;
                // Stores the back callback for FadeOutState to call with the profile data. The
                // exit animation then runs, and its completion pops the layer pushed here before
                // switching to FadeOutState.
                l_controller.end_call = l_controller.push_back_button;
                l_controller.SwitchSwipeMode(SwitchSwipeList.SwipeMode.NEUTRAL, false);
                l_controller.profile_window.SetActive(false);
                l_controller.swipe_root_center.SwapList(0);
                l_controller.character_detail_avater.move_animation.StartAnimation(0, () => {
                    
                    GameSystem.button_controller.BackLayer();
                    state_machine.owner.SetState<FadeOutState>();
                });

                // The profile panels close while the avatar exit animation is still running, not
                // after it.
                l_controller.profile_window.gameObject.SetActive(false);
                l_controller.user_profile.CloseUserProfiel();
                l_controller.friend_profile.CloseFriendProfiel();
            }
            
            void PushIntroductionButton(int in_flag)
            {
                CharacterDetailController l_controller = state_machine.owner.controller_;
                // Opens the introduction editor with the current text. The callback only updates
                // character_detail_data.introduction in memory.
                l_controller.profile_window.StartEditProfile(l_controller.profile_window.profile_label,
                (string message) => 
                {
                    l_controller.character_detail_data.introduction = message;
                });
            }

            void PushFriendRequestButton(int in_flag)
            {
                GameSystem.button_controller.NextLayer();
                    
                GameSystem.fade_controller.FadeOn(0, 0.5f);
                
                CharacterDetailController l_controller = state_machine.owner.controller_;
                
                // Confirmation popup built from the player's name and a table text. Yes sets
                // is_friend_request and enters FriendRequestConnectionState, keeping this layer
                // and dim for that state to remove. No removes them here.
                GameSystem.popup_manager.SetPopup(0, new Vector2(600.0f, 300.0f), true, true,
                                                  l_controller.character_detail_data.userName + GameTextList.GetTable("Friend", "FRIEND_TEXT_12").text,
                (int in_flag2) => {
                    
                    l_controller.is_friend_request = true;
                    state_machine.SetState<FriendRequestConnectionState>();
                    
                },
                (int in_flag3) => {
                    
                    GameSystem.fade_controller.FadeOff();
                    GameSystem.button_controller.BackLayer();

                }, null, false, 100);
            }
            
            void PushTodayFotuneButton(int in_flag)
            {
                // The fortune display runs as a coroutine, so the rest of IdleState keeps running
                // while it waits.
                state_machine.StartCoroutine(TodayDivination());
            }
            
            void PushBirthdayButton(int in_flag)
            {
                // Hides the panels and switches to NEUTRAL swipe mode. After the avatar exit
                // animation it changes scene to CharacterMakeing, passing the current scene id in
                // BasicInfoEditRelayData.
                GameSystem.button_controller.NextLayer();
                
                CharacterDetailController l_controller = state_machine.owner.controller_;
                l_controller.user_profile.CloseUserProfiel();
                l_controller.friend_profile.CloseFriendProfiel();
                l_controller.profile_window.gameObject.SetActive(false);
                l_controller.SwitchSwipeMode(SwitchSwipeList.SwipeMode.NEUTRAL, false);
                l_controller.character_detail_avater.move_animation.StartAnimation(0, () => {
                          
                    // The relay data records the current scene for the CharacterMakeing scene.
                    BasicInfoEditRelayData l_end_call_RelayData = new BasicInfoEditRelayData((SceneName)GameSystem.scene_manager.current_scene_id);

                    GameSystem.scene_manager.NextScene((int)SceneName.CharacterMakeing, true, true, l_end_call_RelayData);
                });
            }
            
            void PushFirestBirthdayInputButton(int in_flag)
            {
                // First-time birthday entry stays in this scene. The panels are closed and, after
                // the avatar exit animation, UserBirthdayInputState takes over.
                GameSystem.button_controller.NextLayer();
                
                CharacterDetailController l_controller = state_machine.owner.controller_;
                l_controller.user_profile.CloseUserProfiel();
                l_controller.friend_profile.CloseFriendProfiel();
                l_controller.profile_window.gameObject.SetActive(false);
                l_controller.character_detail_avater.move_animation.StartAnimation(0, () => {
                          
                    state_machine.SetState<UserBirthdayInputState>();
                });
            }
            
            void PushPrivateRankingButton(int in_flag)
            {
                GameSystem.button_controller.NextLayer();
                
                CharacterDetailController l_controller = state_machine.owner.controller_;
                // Leaves the screen the same way as PushBackButton, but with push_private_ranking
                // as the callback that FadeOutState invokes with the profile data.
                l_controller.end_call = l_controller.push_private_ranking;
                l_controller.character_detail_avater.move_animation.StartAnimation(0, () => {
                    
                    GameSystem.button_controller.BackLayer();
                    state_machine.owner.SetState<FadeOutState>();
                });
                
                l_controller.profile_window.gameObject.SetActive(false);
                l_controller.user_profile.CloseUserProfiel();
                l_controller.friend_profile.CloseFriendProfiel();
            }

            /// <summary>
            /// The argument is the index of the title slot being edited, stored as
            /// selection_border_num. The degree states use it to index degree_id. Header, launcher
            /// and the birthday and fortune buttons are disabled for the duration of the edit.
            /// </summary>
            void PushDegreeItem(int in_selection_border_num)
            {
                GameSystem.header.HeaderButtonActive(false);
                GameSystem.launcher.ActiveLauncher(false);

                CharacterDetailController l_controller = state_machine.owner.controller_;
                l_controller.SwitchSwipeMode(SwitchSwipeList.SwipeMode.NEUTRAL, false);
                l_controller.profile_window.gameObject.SetActive(false);
                l_controller.user_profile.birthday_button.SetDelegate(null);
                l_controller.user_profile.today_fortune_button.SetDelegate(null);
                
                DegreeController l_degree_ctr = l_controller.degree_controller;
                l_degree_ctr.selection_border_num = in_selection_border_num;

                state_machine.SetState<StartDegreeSelectState>();
            }
            
            IEnumerator CheckClassMatePrint()
            {
                // Waits for PrintClearApi to finish, starts the print display, then yields a frame
                // at a time until daily_print reports is_end.
                yield return state_machine.StartCoroutine(GameSystem.daily_print.PrintClearApi(36));
                GameSystem.daily_print.InScene();
                while(GameSystem.daily_print.is_end == false)
                {
                    yield return null;
                }
            }
            
            IEnumerator CheckIntroductionPrint()
            {
                // Same wait as CheckClassMatePrint, but with a different PrintClearApi argument.
                yield return state_machine.StartCoroutine(GameSystem.daily_print.PrintClearApi(37));
                GameSystem.daily_print.InScene();
                while(GameSystem.daily_print.is_end == false)
                {
                    yield return null;
                }
            }
            
            IEnumerator TodayDivination()
            {
                //フェード再設定 
                GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 1499, 0.7f);

                UserProfile l_user_profile = state_machine.owner.controller_.user_profile;
                l_user_profile.daily_divination.SetDepth(1500);
                l_user_profile.daily_divination.Open();
                
                GameSystem.launcher.ChangeLauncherInformation(Launcher.Launcher.InfomationPage.TodayFortune, null);
                
                while(l_user_profile.daily_divination.is_finish == false)
                {
                    yield return null;
                }

                GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
            }
        }

        /// <summary>
        /// 初期ステート
        /// </summary>
        [System.Serializable]
        public class InitializationState : StateModule
        {
            public override void OnEnter()
            {
                // Pushes a button layer and hands straight over to resource loading.
                GameSystem.button_controller.NextLayer();
                state_machine.SetState<LoadResourceState>();
            }
            
            public override void OnExit()
            {
                
            }
        }
        
        /// <summary>
        /// アセットバンドルのロード処理を実行するステート
        /// </summary>
        public class LoadResourceState : StateModule
        {
            public override void OnEnter()
            {
                // Records the start time. The completion lambda captures this local and replaces
                // it with the elapsed seconds: a start at 12.0 and a finish at 12.8 log 0.8.
                float time = Time.realtimeSinceStartup;
                CharacterDetailController l_controller = state_machine.owner.controller_;
                // Queues the background and parchment texture loads with empty per-task callbacks.
                // Only the callback passed to LoadStart continues the flow: it shows the
                // background and moves to StartFadeOutState.
                GameSystem.instance.resource_load_manager.AddTask( new LoadParam(l_controller.LoadBackGroundTexture(), () => {}) );
                GameSystem.instance.resource_load_manager.AddTask( new LoadParam(l_controller.LoadParchmentTexture(), () => {}) );

                GameSystem.instance.resource_load_manager.LoadStart(
                () =>
                {
                    time = Time.realtimeSinceStartup - time;
                    Debug.Log("*************** " + time + " **************");
                    state_machine.owner.controller_.ActiveBg(true);
                    state_machine.SetState<StartFadeOutState>();
                });
            }
            
            public override void OnExit()
            {
            }

            /// <summary>
            /// Runs the controller's LoadResource as a child coroutine and calls in_end when it has
            /// finished.
            /// </summary>
            IEnumerator LoadResource(System.Action in_end)
            {
                yield return state_machine.StartCoroutine( state_machine.owner.controller_.LoadResource(() => { }) );
                in_end();
            }
        }

        /// <summary>
        /// 称号変更開始ステート
        /// </summary>
        public class StartDegreeSelectState : StateModule
        {
            public override void OnEnter()
            {
                CharacterDetailController l_controller = state_machine.owner.controller_;
                
                //ヘッダーを称号変更用にSortOrderを変更
                GameSystem.header.SetHeaderSortOrder(1);
                GameSystem.header.SetPageTitleSortOrder(1);
                GameSystem.header.SetBackButton(null, 2);
                l_controller.profile_window.gameObject.SetActive(false);
                // No-op delegates keep the zoom and avatar buttons from acting while the title
                // list is open. IdleState's PrintWait restores the real handlers later.
                l_controller.zoom_object_ctr.decision_button.SetDelegate(
                    (int in_flag) => {}
                );
                l_controller.character_detail_avater.avater_button.SetDelegate(
                    (int in_flag) => {}
                );
                l_controller.character_detail_avater.SetAvaterSortOrder(1);
                l_controller.SetNamePanelSortOrder(1);

                //現在設定中の称号
                DegreeData l_degree_select_data = GameSystem.degree_list_data.GetDegreeDataList().Where(p => p.id == GameSystem.user.parameter.degree_list.degree_id[l_controller.degree_controller.selection_border_num]).FirstOrDefault();
                if(l_degree_select_data != null)
                {
                    l_controller.degree_controller.degree_list.UpdateSelectDegreeText( l_degree_select_data.name, l_degree_select_data.explanation );
                }
                else
                {
                    l_controller.degree_controller.degree_list.UpdateSelectDegreeText( GameTextList.GetTable("MyRoom", "NON_DEGREE_NAME").text, string.Empty );
                }
                
                // Once the user profile has closed, the title list is destroyed and rebuilt, and
                // its scrollbar alpha is reset. The list then animates in, and only afterwards
                // does input move to SelectDegreeIdleState.
                l_controller.user_profile.CloseUserProfiel( () => {
                    
                    l_controller.degree_controller.DestoryDegreeList();
                    l_controller.degree_controller.CreateDegreeList();
                    l_controller.degree_controller.ScrollBarAlphaReset();
                    l_controller.degree_controller.gameObject.SetActive(true);
                    l_controller.degree_controller.degree_move.StartAnimation(1, () => {
                        
                        state_machine.SetState<SelectDegreeIdleState>();
                    });
                });
            }
            
            public override void OnExit()
            {
            }
        }

        /// <summary>
        /// 称号変更終了ステート
        /// </summary>
        public class EndDegreeSelectState : StateModule
        {
            public override void OnEnter()
            {
                DegreeController l_degree_ctr = state_machine.owner.controller_.degree_controller;
                // Clears the select button and the selected id before the list animates out, so
                // the next edit starts with no selection.
                l_degree_ctr.SetSelectButton(null);
                l_degree_ctr.degree_list.SelectDegreeIDReset();

                l_degree_ctr.degree_move.StartAnimation(0, () => {
                    state_machine.owner.controller_.character_detail_avater.SetAvaterSortOrder(0);
                    state_machine.owner.controller_.SetNamePanelSortOrder(0);
                    GameSystem.fade_controller.FadeOff();
                    GameSystem.header.SetHeaderSortOrder(0);
                    GameSystem.header.SetPageTitleSortOrder(0);
                    l_degree_ctr.gameObject.SetActive(false);
                    GameSystem.header.HeaderButtonActive(true);
                    GameSystem.launcher.ActiveLauncher(true);
                    // Returns to IdleState. With is_first_avater_load and is_friend_request both
                    // false, its OnEnter calls LoadEnd, which rebinds the buttons cleared during
                    // the title edit.
                    state_machine.SetState<IdleState>();

                });
            }

            public override void OnExit()
            {
            }
        }
        
        /// <summary>
        /// 自分の称号変更アイドルステート
        /// </summary>
        public class SelectDegreeIdleState : StateModule
        {
            /// <summary>
            /// Cached in OnEnter and used by the arrow and button handlers and by OnExit, which
            /// unbinds them.
            /// </summary>
            DegreeController degree_ctr_ = null;
            
            public override void OnEnter()
            {
                GameSystem.header.SetBackButton(PushBackButton, 2);
                degree_ctr_ = state_machine.owner.controller_.degree_controller;

                degree_ctr_.page_num_list.SetArrowDelegate(PushBackArrow, PushNextArrow);
                degree_ctr_.push_select = PushDecisionButton;
                degree_ctr_.cancel_button.SetDelegate(PushCancelButton);
                degree_ctr_.SetSelectButton(null);
            }
            
            public override void OnExit()
            {
                degree_ctr_.push_select = null;
                degree_ctr_.cancel_button.SetDelegate(null);
                degree_ctr_.page_num_list.SetArrowDelegate(null, null);
            }
            
            void PushBackButton(int in_flag)
            {
                state_machine.SetState<EndDegreeSelectState>();
            }
            
            void PushBackArrow(int in_flag)
            {
                // Moves the list one page back, updates the indicator and rebuilds the entries for
                // the new page. PushNextArrow mirrors this in the other direction.
                --degree_ctr_.degree_list_page_num;
                UpdatePageNum();

                degree_ctr_.DestoryDegreeList();
                degree_ctr_.CreateDegreeList();
            }
            
            void PushNextArrow(int in_flag)
            {
                ++degree_ctr_.degree_list_page_num;
                UpdatePageNum();

                degree_ctr_.DestoryDegreeList();
                degree_ctr_.CreateDegreeList();
            }

            void UpdatePageNum()
            {
                PageNumList page_num_list = degree_ctr_.page_num_list;
                page_num_list.SetPageNum(degree_ctr_.degree_list_page_num, false);
            }
            
            void PushDecisionButton(int in_flag)
            {
                // Confirming a selection sends the update; cancelling or pressing back closes the
                // list without sending.
                state_machine.SetState<UpdateDegreeConnectionState>();
            }

            void PushCancelButton(int in_flag)
            {
                state_machine.SetState<EndDegreeSelectState>();
            }
        }

        /// <summary>
        /// 称号変更APIコネクション中state
        /// </summary>
        public class UpdateDegreeConnectionState : StateModule
        {
            public override void OnEnter()
            {
                GameSystem.scene_manager.ActiveLoadingIcon(true);
                GameSystem.button_controller.NextLayer();
                
                UpdateTitleAPI api = new UpdateTitleAPI(state_machine);

                //api呼び出し
                DegreeController l_degree_ctr = state_machine.owner.controller_.degree_controller;
                TitleData param = new TitleData();
                // Builds a copy of the current title ids and replaces only the edited slot, so
                // local user data stays unchanged until the server accepts. For example, ids [5,
                // 0, 9] with slot 1 and selection 7 post [5, 7, 9].
                param.title = new System.Collections.Generic.List<int>( GameSystem.user.parameter.degree_list.degree_id );
                param.title[l_degree_ctr.selection_border_num] = l_degree_ctr.degree_list.select_degree_id;
                api.SetPostParam(param);
                state_machine.StartCoroutine(Request<TitleData, UserUpdateTitleData>(api));
            }
            
            public override void OnExit()
            {
                RequestStop();
            }

            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);
                
                DegreeController l_degree_ctr = state_machine.owner.controller_.degree_controller;
                l_degree_ctr.degree_list.UpdateListItem();
                // After success, the edited slot is written into the local title list. The profile
                // slot name and the header label are refreshed from the title data, and both are
                // blanked when no title data exists for the id.
                GameSystem.user.parameter.degree_list.degree_id[l_degree_ctr.selection_border_num] = l_degree_ctr.degree_list.select_degree_id;
                UserProfile l_user_profile = state_machine.owner.controller_.user_profile;
                DegreeData l_degree_select_data = GameSystem.degree_list_data.GetDegreeData(GameSystem.user.parameter.degree_list.degree_id[l_degree_ctr.selection_border_num]);
                if(l_degree_select_data == null)
                {
                    l_user_profile.UpdateDegreeName(l_degree_ctr.selection_border_num, string.Empty);
                    Common.Utility.SetTextAndColor(state_machine.owner.controller_.user_degree_label, string.Empty, Color.white, false);
                }
                else
                {
                    l_user_profile.UpdateDegreeName(l_degree_ctr.selection_border_num, l_degree_select_data.name);
                    Common.Utility.SetTextAndColor(state_machine.owner.controller_.user_degree_label, l_degree_select_data.name, Color.white, false);
                }
                // The main title is always slot 0 of the list, whichever slot was just edited.
                GameSystem.user.parameter.main_degree = GameSystem.user.parameter.degree_list.degree_id[0];
                GameSystem.header.SetDegree();
                l_degree_ctr.UpdateDegreeEquipment();
                // Pops the layer pushed in OnEnter before the list closes.
                GameSystem.button_controller.BackLayer();
                state_machine.SetState<EndDegreeSelectState>();
            }
			
            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);
                
                // Both outcomes pop the OnEnter layer. -1 re-enters this state, which pushes a
                // layer again and resends, and any other code closes the title list.
                Academy.UI.ButtonTemplate.DelegateFlag close_call = (int in_error_code) =>
                {
                    GameSystem.button_controller.BackLayer();

                    if(in_error_code == -1)
                    {
                        state_machine.SetState<UpdateDegreeConnectionState>();
                    }
                    else
                    {
                        state_machine.SetState<EndDegreeSelectState>();
                    }
                };
                
                ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, close_call, 100);
            }
        }

        /// <summary>
        /// 生年月日入力ステート
        /// </summary>
        public class UserBirthdayInputState : StateModule
        {
            /// <summary>
            /// Balloon shown on the OK button of the confirmation popup when a birthday is already
            /// registered. It is destroyed in that popup's close callback.
            /// </summary>
            Academy.Common.AmethystBallon amethyst_ballon_ = null;
            /// <summary>
            /// Records whether the confirmation popup was answered with OK. The close callback
            /// reads it to decide between sending and staying on the input.
            /// </summary>
            bool is_yes_ = false;
            
            public override void OnEnter()
            {
                // Puts the black backing behind the birthday input. The input is set to its
                // MoveDisplay hide state and animated in, and OK and cancel are bound only when
                // that animation completes.
                GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 500, 0.7f);
                
                //生年月日入力開始
                CharacterDetailController l_controller = state_machine.owner.controller_;
                l_controller.user_sex_and_birthday.Hide(CharacterMakeingObjectBase.HideStates.MoveDisplay);
                l_controller.user_sex_and_birthday.move_animation.StartAnimation(1,
                    () =>
                    {
                        l_controller.user_sex_and_birthday.ok_button.SetDelegate(PushBirthdayInputOkButton);
                        l_controller.user_sex_and_birthday.cancel_button.SetDelegate(PushBirthdayInputCancelButton);
                    }
                );
            }
            
            public override void OnExit()
            {
            }
            
            void PushBirthdayInputOkButton(int in_flag)
            {
                GameSystem.button_controller.NextLayer();
                
                //生年月日入力完了表示
                GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 500, 0.7f, 1);
                CharacterDetailController l_controller = state_machine.owner.controller_;
                // Starts with the first-registration text. A user who is already registered gets a
                // different confirmation text instead.
                string message = GameTextList.GetTable("CharacterMake", "CHARACTER_MAKE_TEXT_13").text;

                if(GameSystem.user.IsRegisteredUserPersonalInfo() == true)
                {
                    //0:日にちが同じ場合はもう一度入力を促す
                    if(IsSameBirthday() == true)
                    {
                        message = GameTextList.GetTable("Profile", "PROFILE_TEXT_03").text;

                        GameSystem.popup_manager.SetPopup(0, new Vector2(600.0f, 350.0f), true, false, message, null, null, null, true, 100,
                        (int in_close) => {
                            
                            GameSystem.button_controller.BackLayer();
                            GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 500, 0.7f, 0);
                        }, Color.white);
                        return;
                    }
                    else
                    {
                        message = GameTextList.GetTable("Profile", "PROFILE_TEXT_02").text;
                    }
                }

                // The confirmation popup returns its window transform, which is used below to
                // attach the balloon. OK copies the entered year, month and day into
                // sex_and_birthday_data and sets is_yes_.
                Transform window = GameSystem.popup_manager.SetPopup(0, new Vector2(600.0f, 350.0f), true, true, message,
                //OK
                (int in_flag1) => 
                {
                    UserSexAndBirthday sex_and_birthday = l_controller.user_sex_and_birthday;
                    sex_and_birthday.sex_and_birthday_data.year = sex_and_birthday.birthday_input.year;
                    sex_and_birthday.sex_and_birthday_data.month = sex_and_birthday.birthday_input.month;
                    sex_and_birthday.sex_and_birthday_data.day = sex_and_birthday.birthday_input.day;

                    is_yes_ = true;
                }, 
                (int in_flag2) => { is_yes_ = false; }, null, false, 100,
                (int in_flag3) => { 
                    
                    GameSystem.button_controller.BackLayer();
                    
                    // The close callback relies on is_yes_ having been set by the OK or cancel
                    // callback. A registered user goes to UpdateBirthdayConnectionState and a
                    // first-time user to UserUpdateConnectionState. Cancel only restores the
                    // backing and stays on the input.
                    if(is_yes_ == true  )
                    {
                        //更新
                        if(GameSystem.user.IsRegisteredUserPersonalInfo() == true)
                        {
                            state_machine.SetState<UpdateBirthdayConnectionState>();
                        }
                        else
                        {
                            state_machine.SetState<UserUpdateConnectionState>();
                        }
                    }
                    else
                    {
                        GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 500, 0.7f, 0);
                    }

                    if(amethyst_ballon_ != null)
                    {
                        Destroy(amethyst_ballon_.gameObject);
                        amethyst_ballon_ = null;
                    }
                });

                //返却の印表示
                if(GameSystem.user.IsRegisteredUserPersonalInfo() == true)
                {
                    amethyst_ballon_ = l_controller.user_sex_and_birthday.CreateAmethystBallon();
                    Transform ballon_trans = amethyst_ballon_.transform;
                    ballon_trans.parent = window.FindChild("bace/button/ok").transform;
                    ballon_trans.localPosition = new Vector3(78.0f, 45.0f, 0.0f);
                    ballon_trans.localScale = Vector3.one;
                }
            }
            
            void PushBirthdayInputCancelButton(int in_flag)
            {
                GameSystem.button_controller.NextLayer();
                
                CharacterDetailController l_controller = state_machine.owner.controller_;
                // Cancel animates the input out, hides it, removes the backing and pops the layer
                // just pushed before returning to IdleState.
                l_controller.user_sex_and_birthday.move_animation.StartAnimation(0, () => {
                    
                    l_controller.user_sex_and_birthday.Hide(CharacterMakeingObjectBase.HideStates.Hide);
                    GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
                    GameSystem.button_controller.BackLayer();
                    state_machine.owner.SetState<IdleState>();
                });
            }
            
            //0:日にちが同じ場合はもう一度入力を促す
            bool IsSameBirthday()
            {
                //未登録
                if(GameSystem.user.IsRegisteredUserPersonalInfo() == false){ return false; }

                CharacterDetailController l_controller = state_machine.owner.controller_;

                // The stored birthday must match "yyyy-MM-dd" exactly, otherwise ParseExact throws
                // a FormatException. The parsed year, month and day are compared with the input
                // fields one by one, and the method is true only when all three match.
                DateTime last_input = DateTime.ParseExact(GameSystem.user.personal_info.birthday, "yyyy-MM-dd", null);
                if( (last_input.Year  == l_controller.user_sex_and_birthday.birthday_input.year ) &&
                    (last_input.Month == l_controller.user_sex_and_birthday.birthday_input.month) &&
                    (last_input.Day   == l_controller.user_sex_and_birthday.birthday_input.day  )    )
                {
                    return true;
                }
                
                return false;
            }
        }

        /// <summary>
        /// 初回性別誕生日登録APIステート
        /// </summary>
        public class UserUpdateConnectionState : StateModule
        {
            /// <summary>
            /// Birthday string sent to the server, kept so that RequestSuccess can store the same
            /// text locally.
            /// </summary>
            string birthday_ = string.Empty;

            public override void OnEnter()
            {
                GameSystem.button_controller.NextLayer();
                GameSystem.scene_manager.ActiveLoadingIcon(true);

                CharacterDetailController l_controller = state_machine.owner.controller_;

                UserSexAndBirthday.SexAndBirthdayData sex_and_birthday = l_controller.user_sex_and_birthday.sex_and_birthday_data;
                // The year is used as is, while month and day are zero-padded to two digits with
                // "D2": month 3 and day 7 become "03" and "07", matching the "yyyy-MM-dd" form
                // that IsSameBirthday parses.
                birthday_ = sex_and_birthday.year + "-" + sex_and_birthday.month.ToString("D2") + "-" + sex_and_birthday.day.ToString("D2");
                UserUpdateAPI api = new UserUpdateAPI(state_machine);
                api.UpdateSexAndBirthday(sex_and_birthday.sex, birthday_);
                state_machine.StartCoroutine(Request<BaseAPIRequest, TodayFortuneData>(api));
            }
            
            public override void OnExit()
            {
                RequestStop();
            }
			
            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);
                
                // Pops the OnEnter layer and shows the success popup. The new sex and birthday are
                // then stored as a fresh PersonalInfo on the local user.
                GameSystem.button_controller.BackLayer();
                
                //ポップアップ表示
                string message = GameTextList.GetTable("CharacterMake", "CHARACTER_MAKE_TEXT_14").text;
                GameSystem.popup_manager.SetPopup(0, new Vector2(600, 300), true, false,
                                                  message, null, null, null, true, 100, SuccessClosePopup);

                //ローカルにセット
                CharacterDetailController l_controller = state_machine.owner.controller_;

                UserSexAndBirthday.SexAndBirthdayData birthday_data = l_controller.user_sex_and_birthday.sex_and_birthday_data;
                PersonalInfo info = new PersonalInfo();
                info.birthday = birthday_;
                info.sex = birthday_data.sex;
                GameSystem.user.personal_info = info;
            }
			
            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);
                
                GameSystem.button_controller.BackLayer();
                GameSystem.scene_manager.ActiveLoadingIcon(false);

                // Whatever the error code, closing the error popup removes the backing and returns
                // to UserBirthdayInputState, whose OnEnter shows the backing and the input again.
                Academy.UI.ButtonTemplate.DelegateFlag connection = FailureClosePopup;
                
                ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, connection, 100);
            }
            
            void SuccessClosePopup(int in_flag)
            {
                GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
                
                CharacterDetailController l_controller = state_machine.owner.controller_;
                // After the success popup closes, the backing is removed and the input animates
                // out and is hidden before control returns to IdleState.
                l_controller.user_sex_and_birthday.move_animation.StartAnimation(0, () => {
                    
                    l_controller.user_sex_and_birthday.Hide(CharacterMakeingObjectBase.HideStates.Hide);
                    state_machine.SetState<IdleState>();
                });
            }
            
            void FailureClosePopup(int in_flag)
            {
                GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
                state_machine.SetState<UserBirthdayInputState>();
            }
        }

        /// <summary>
        /// 生年月日更新ステート
        /// </summary>
        public class UpdateBirthdayConnectionState : StateModule
        {
            string birthday_ = string.Empty;
            public override void OnEnter()
            {
                GameSystem.scene_manager.ActiveLoadingIcon(true);
                GameSystem.button_controller.NextLayer();

                CharacterDetailController l_controller = state_machine.owner.controller_;
                UserSexAndBirthday.SexAndBirthdayData sex_and_birthday = l_controller.user_sex_and_birthday.sex_and_birthday_data;
                // Formats the birthday the same way as UserUpdateConnectionState. Only the
                // birthday is posted here, not the sex.
                birthday_ = sex_and_birthday.year + "-" + sex_and_birthday.month.ToString("D2") + "-" + sex_and_birthday.day.ToString("D2");
                UpdateBirthdayAPI.PostParam param = new UpdateBirthdayAPI.PostParam() { birthday = birthday_ };

                UpdateBirthdayAPI api = new UpdateBirthdayAPI(state_machine);
                api.SetPostParam(param);
                state_machine.StartCoroutine(Request<UpdateBirthdayAPI.PostParam, UpdateBirthdayResponse>(api));
            }
            
            public override void OnExit()
            {
                
            }

            /// <summary>
            /// Records the answer to the select popup for code 20150. The popup's close callback
            /// reads it.
            /// </summary>
            bool is_yes_ = false;
            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);
                
                // Updates only the birthday of the existing personal_info. It then hides the
                // loading icon, pops the layer, removes the backing and animates the input away
                // before IdleState.
                GameSystem.user.personal_info.birthday = birthday_;
                GameSystem.scene_manager.ActiveLoadingIcon(false);
                GameSystem.button_controller.BackLayer();
                GameSystem.fade_controller.BackOff(Academy.UI.FadeController.BackType.kBlack);
                CharacterDetailController l_controller = state_machine.owner.controller_;
                l_controller.user_sex_and_birthday.move_animation.StartAnimation(0, () => {
                    
                    l_controller.user_sex_and_birthday.Hide(CharacterMakeingObjectBase.HideStates.Hide);
                    state_machine.SetState<IdleState>();
                });
            }
			
            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);
                // Pops the OnEnter layer and pushes a new one at once, so exactly one layer stays
                // pushed while the error popup is shown.
                GameSystem.button_controller.BackLayer();
                GameSystem.button_controller.NextLayer();
                
                // Code 20150 gets a yes/no popup. Yes opens the amethyst purchase popup, whose
                // callback pops the layer and restores the backing while this state stays active.
                // No pops the layer and returns to the birthday input.
                if(in_response.code == 20150)
                {
                    Academy.UI.ButtonTemplate.DelegateFlag yes_call = (int in_flag) => { is_yes_ = true; };

                    //アメシスト購入処理へ
                    ErrorCodeList.ErrorCodeSelectPopup(in_response.code, 100, yes_call, (int in_flag) => { is_yes_ = false; },
                                                       (int in_flag) => {

                        if(is_yes_)
                        {
                            //アメシスト購入処理へ
                            GameSystem.header.AmethystBuyPopCall( () => { GameSystem.button_controller.BackLayer(); GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 500, 0.7f); }, 5);
                        }
                        else
                        {
                            //戻る
                            GameSystem.button_controller.BackLayer();
                            state_machine.SetState<UserBirthdayInputState>();
                        }

                    }, GameTextList.GetTable("Popup", "PP_RECOVERY_TEXT_07").text);

                }
                else
                {
                    // Any other code shows the standard error popup. Closing it pops the layer and
                    // returns to the birthday input.
                    Academy.UI.ButtonTemplate.DelegateFlag close = (int in_code) =>
                    {
                        GameSystem.button_controller.BackLayer();
                        state_machine.SetState<UserBirthdayInputState>();
                    };

                    ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, close, 100);
                }
            }
        }

        /// <summary>
        /// スタートフェードアウトステート
        /// クラス設定画面をスタートする
        /// </summary>
        public class StartFadeOutState : StateModule
        {
            /// <summary>
            /// Makes the post-fade work in OnProc run once. OnProc keeps being called every frame
            /// while Wait is still running.
            /// </summary>
            bool waiting;
            
            public override void OnEnter()
            {
                // Starts the opening fade and clears the guard. OnProc does the rest once the fade
                // ends.
                GameSystem.fade_controller.FadeOut(100, 1.0f, 0.3f);
                waiting = false;
            }
            
            public override void OnProc()
            {
                if(waiting == false && !GameSystem.fade_controller.IsFade())
                {
                    CharacterDetailController l_controller = state_machine.owner.controller_;
                    if(l_controller.start_call != null)
                    {
                        // Once the fade is over, the optional start_call is invoked and the avatar
                        // and its collider are enabled.
                        l_controller.start_call();
                    }
                    
                    l_controller.character_detail_avater.gameObject.SetActive(true);
                    l_controller.character_detail_avater.box_collider.enabled = true;

                    // ページ情報のリセットが終わるのを待つ
                    l_controller.StartCoroutine(Wait());
                    waiting = true;
                }
            }
            
            public override void OnExit()
            {
                
            }

            IEnumerator Wait()
            {
                CharacterDetailController l_controller = state_machine.owner.controller_;
                
                l_controller.ResetPage();
                
                // Yields one frame at a time while the swipe root is still centring. The
                // connection state is entered only after that, so it places the pages from a
                // settled position.
                while (l_controller.swipe_root_center.active_center)
                {
                    yield return 0;
                }

                state_machine.SetState<CharacterDetailConnectionState>();
            }
        }

        #endregion STATE_MODULE
    }
}

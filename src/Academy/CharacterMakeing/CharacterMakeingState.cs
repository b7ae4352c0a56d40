using System.Collections.Generic;
using UnityEngine;

using Academy.Common;
using Academy.CharacterMakeing;
using Academy.CharacterAvatar;
using Academy.Birthday;
using Academy.Popup;
using Academy.UI;
using static Academy.UI.ButtonTemplate;

namespace Academy.CharacterMakeing {
    //==============================================================
    public class CharacterMakeingState : FSM.StateMachine<CharacterMakeingState> {
        /// <summary>
        /// Shared by every nested module that touches the UI or the pending choices. It is assigned
        /// in onStart or PlayMakeingState and set to null in onRelease, so modules must not run
        /// after release.
        /// </summary>
        private CharacterMakeingController controller_;

        /// <summary>
        /// Name of the last module that recorded itself here; not every module writes it. It is
        /// serialized so it shows in the inspector. UpdateBasicInfoConnectionState reads it to tell
        /// whether it was entered straight from UserInfoUpdateConnectionState.
        /// </summary>
        [SerializeField]
        private string current_state_ = string.Empty;

        public string current_state { get { return current_state_; } set { current_state_ = value; } }

        //==================================================.
        protected override void onAwake()
        {
        }

        /// <summary>
        /// The scene controller is cast with "as", so it must really be a
        /// CharacterMakeingController; any other type gives null and the Initialize call below
        /// fails.
        /// </summary>
        protected override void onStart()
        {
            // Called before SetState so that state_machine.owner, which every module reads in
            // OnEnter, already refers to this component.
            SetOwner( this );

            controller_ = GameSystem.scene_controller as CharacterMakeingController;
            
            controller_.Initialize();
            Debug.Log( current_state_ );

            // Hides the loading icon left from scene loading. The connection states turn it on
            // again while their requests run.
            GameSystem.scene_manager.ActiveLoadingIcon( false );

            // 開始状態を登録（※この処理は必ず行ってください）
            SetState<InitializeState>();
        }

        /// <summary>
        /// Most modules leave OnProc empty and move on through button or animation callbacks. Only
        /// FadeInState and FadeOutState poll here frame by frame.
        /// </summary>
        protected override void onUpdate()
        {
            if (mainState != null) {
                mainState.OnProc();
            }
        }

        /// <summary>
        /// Base release runs first. The controller is then finalised and dropped, so no module may
        /// use controller_ after this.
        /// </summary>
        protected override void onRelease()
        {
            base.onRelease();

            controller_.Final();
            controller_ = null;
        }

        /// <summary>
        /// Second entry point that takes the controller from the caller instead of
        /// GameSystem.scene_controller. It repeats onStart's set-up and starting state but leaves
        /// the loading icon as it is.
        /// </summary>
        public void PlayMakeingState( CharacterMakeingController in_controller ) {
            SetOwner( this );

            controller_ = in_controller;
            controller_.Initialize();

            SetState<InitializeState>();
        }
        //==================================================.

        //! 初期化状態.
        //==============================================================
        public class InitializeState : FSM.StateMachine<CharacterMakeingState>.StateModule {
            public InitializeState() {
            }

            /// <summary>
            /// Chooses the BGM by user status: registered users hear it through the static audio
            /// player, new users through the controller's sound manager. Asset loading then runs as
            /// a coroutine on the state machine component, and the transition waits for it.
            /// </summary>
            public override void OnEnter() {
                state_machine.owner.current_state_ = "InitializeState";

                CharacterMakeingController l_controller = state_machine.owner.controller_;

                if (l_controller.IsCreatedUser() == true) {
                    // BGM再生.
                    CRI.AtomAudioPlayer.PlayBGM("BGM_MYROOM", true);
                } else {
                    // BGM再生.
                    l_controller.sound_manager.PlayBGM("bgm06_Academy_standard", 0, 0);
                }

                l_controller.SetTitleSprite(CharacterMakeingController.SceneType.kCharacterMaking);

                state_machine.StartCoroutine(Load());
            }

            //==================================================.
            private System.Collections.IEnumerator Load() {
                // The two loads run one after the other: the atlas load starts only when
                // LoadAvaterBind has finished, because each is yielded in turn.
                CharacterMakeingController l_controller = state_machine.owner.controller_;

                //読み込み.
                yield return state_machine.StartCoroutine(l_controller.LoadAvaterBind());
                yield return state_machine.StartCoroutine(l_controller.LoadAtlas());

                // A registered user skips the fade-in here, because AvaterMakingInitializeState
                // and GetBasicInfoConnectionState must first load the current avatar and server
                // data; GetBasicInfoConnectionState reaches FadeInState afterwards.
                if (l_controller.IsCreatedUser() == true) {
                    // アバター作成状態へ.
                    state_machine.owner.SetState<AvaterMakingInitializeState>();
                } else {
                    // 状態の変更.
                    state_machine.owner.SetState<FadeInState>();
                }

            }
            //==================================================.
            public override void OnProc() {
            }

            public override void OnExit() {
            }
        }

        //! フェードインイン状態.
        //==============================================================
        public class FadeInState : FSM.StateMachine<CharacterMakeingState>.StateModule {
            public FadeInState() {
            }

            /// <summary>
            /// Reached from InitializeState for new users and from GetBasicInfoConnectionState for
            /// registered users.
            /// </summary>
            public override void OnEnter() {
                GameSystem.fade_controller.FadeIn();
            }

            /// <summary>
            /// Polled each frame until the fade finishes. Registered users go straight to the parts
            /// hub; new users first answer the teacher questions, which lead to sex selection.
            /// </summary>
            public override void OnProc() {
                if (GameSystem.fade_controller.IsFade() == false) {
                    if (state_machine.owner.controller_.IsCreatedUser() == true) {
                        state_machine.owner.SetState<CharacterPartsTypeSelectState>();
                    } else {
                        // 状態の変更.
                        state_machine.owner.SetState<TeacherQuestionState>();
                    }
                }
            }

            public override void OnExit() {
            }
        }

        //! フェードアウト状態.
        //==============================================================
        public class FadeOutState : FSM.StateMachine<CharacterMakeingState>.StateModule {
            public FadeOutState() {
            }

            /// <summary>
            /// Entered when a new user confirms the end popup, or when a registered user accepts
            /// the change question in QuestionChangeAvaterUser.
            /// </summary>
            public override void OnEnter() {
                GameSystem.fade_controller.FadeOut();
            }

            /// <summary>
            /// Moves on during the first frame in which IsFade reports true. Registered users go to
            /// the update requests; new users start the account-creation chain.
            /// </summary>
            public override void OnProc() {
                if (GameSystem.fade_controller.IsFade() == true) {
                    CharacterMakeingController l_controller = state_machine.owner.controller_;

                    if (l_controller.IsCreatedUser() == true) {
                        // When IsFirstBirthdayChange holds, sex and birthday are sent first;
                        // UserInfoUpdateConnectionState then decides whether the basic-info update
                        // is also needed. Otherwise the basic-info update runs alone.
                        if (l_controller.IsFirstBirthdayChange() == true) {
                            // ユーザ情報更新接続状態へ.
                            state_machine.SetState<UserInfoUpdateConnectionState>();
                        } else {
                            // 基本情報更新(変更があれば)状態へ.
                            state_machine.SetState<UpdateBasicInfoConnectionState>();
                        }

                    } else {
                        // BRIDGEトークン取得通信状態へ.
                        state_machine.owner.SetState<GetBridGetTokenConnectionState>();
                    }
                }
            }

            public override void OnExit() {
            }
        }

        //! 終了状態.
        //==============================================================
        public class EndState : FSM.StateMachine<CharacterMakeingState>.StateModule {
            public EndState() {
            }

            /// <summary>
            /// Final state of the new-user path. It stops the BGM, puts the story manager in
            /// tutorial mode and asks the scene manager for scene 14 with both flags set.
            /// </summary>
            public override void OnEnter() {
                state_machine.owner.current_state = "EndState";

                CharacterMakeingController l_controller = state_machine.owner.controller_;
                l_controller.sound_manager.StopBGM(0);

                Academy.Story.StoryManager.SetTutorialMode();
                GameSystem.scene_manager.NextScene(14, true, true, null);
            }

            public override void OnExit() {
            }
        }

        //! BRIDGEトークン取得通信状態.
        //==============================================================
        public class GetBridGetTokenConnectionState : FSM.StateMachine<CharacterMakeingState>.StateModule {
            public GetBridGetTokenConnectionState() {
            }

            /// <summary>
            /// Shows the loading icon for the request. The coroutine's outcome arrives in the
            /// RequestSuccess or RequestFailure overrides below.
            /// </summary>
            public override void OnEnter() {
                GameSystem.scene_manager.ActiveLoadingIcon(true);
                state_machine.owner.current_state_ = "GetBridGetTokenConnectionState";

                API.GetBRIDGETokenAPI l_api = new API.GetBRIDGETokenAPI(state_machine);
                state_machine.StartCoroutine(Request<BaseAPIRequest, API.BridgeData>(l_api));
            }

            public override void OnExit() {
            }

            /// <summary>
            /// Stores the returned native token on the controller.
            /// GatewayNativeSessionCreateConnectionState posts it next.
            /// </summary>
            protected override void RequestSuccess(BaseAPIResponse in_response) {
                base.RequestSuccess(in_response);

                API.BridgeData l_bridge_data = in_response as API.BridgeData;
                state_machine.owner.controller_.native_token = l_bridge_data.nativeToken;

                state_machine.SetState<GatewayNativeSessionCreateConnectionState>();
            }

            /// <summary>
            /// Clears story data for the failure code, hides the icon, darkens the back with
            /// argument 5 and shows the error popup. Closing that popup requests this state again,
            /// so the token request repeats whatever button was used.
            /// </summary>
            protected override void RequestFailure(BaseAPIResponse in_response) {
                base.RequestFailure(in_response);

                state_machine.owner.controller_.ClearStoryData(in_response.code);

                GameSystem.scene_manager.ActiveLoadingIcon(false);
                GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 5);

                API.ErrorCodeList.ErrorCodePopup(in_response.code, 100, null, new DelegateFlag(ErrorPopupClose));
            }

            /// <summary>
            /// Ignores the popup code: any close leads to another token request.
            /// </summary>
            private void ErrorPopupClose(int in_code) {
                state_machine.SetState<GetBridGetTokenConnectionState>();
            }
        }

        //! ネイティブセッション作成通信状態.
        //==============================================================
        public class GatewayNativeSessionCreateConnectionState : FSM.StateMachine<CharacterMakeingState>.StateModule {
            public GatewayNativeSessionCreateConnectionState() {
            }

            /// <summary>
            /// Posts the native token stored by the previous state. On success the loading icon
            /// stays on and CreateUserConnectionState turns it on again for its own request.
            /// </summary>
            public override void OnEnter() {
                GameSystem.scene_manager.ActiveLoadingIcon(true);

                API.GatewayNativeSessionCreateAPI l_api = new API.GatewayNativeSessionCreateAPI(state_machine);
                API.NativeSessionCreateData l_post_data = new API.NativeSessionCreateData {
                    nativeToken = state_machine.owner.controller_.native_token
                };

                l_api.SetPostParam(l_post_data);
                state_machine.StartCoroutine(Request<API.NativeSessionCreateData, API.NativeSessionData>(l_api));
            }

            public override void OnExit() {
            }

            protected override void RequestSuccess(BaseAPIResponse in_response) {
                base.RequestSuccess(in_response);

                state_machine.SetState<CreateUserConnectionState>();
            }

            /// <summary>
            /// Unlike the token state, the loading icon stays visible while the error popup is
            /// open; ErrorPopupClose hides it before retrying.
            /// </summary>
            protected override void RequestFailure(BaseAPIResponse in_response) {
                base.RequestFailure(in_response);

                state_machine.owner.controller_.ClearStoryData(in_response.code);

                GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 5);
                DelegateFlag l_close_callback = new DelegateFlag(ErrorPopupClose);

                API.ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, l_close_callback);
            }

            /// <summary>
            /// Like the token state, every popup close retries the session request.
            /// </summary>
            private void ErrorPopupClose(int in_flag) {
                GameSystem.scene_manager.ActiveLoadingIcon(false);
                state_machine.SetState<GatewayNativeSessionCreateConnectionState>();
            }
        }

        //! アバター作成初期化状態.
        //==============================================================
        public class AvaterMakingInitializeState : FSM.StateMachine<CharacterMakeingState>.StateModule {
            public AvaterMakingInitializeState() {
            }

            /// <summary>
            /// Registered-user entry. The scene argument is cast with "as", so relay_data is null
            /// when the argument has another type. The objects used only by the new-user path are
            /// hidden first.
            /// </summary>
            public override void OnEnter() {
                CharacterMakeingController l_controller = state_machine.owner.controller_;

                l_controller.relay_data = GameSystem.scene_manager.scene_argument as BasicInfoEditRelayData;

                l_controller.teacher_question.gameObject.SetActive(false);
                l_controller.select_sex.gameObject.SetActive(false);

                // Cleared before the avatar reload so code that checks it waits until the new
                // avatar has loaded.
                l_controller.is_avater_load = false;
                l_controller.SetAvaterActive(true);
                l_controller.avater_data.move_animation_.move_type = MoveCurveAnimation.MoveType.kNone;
                l_controller.SetTitleSprite(CharacterMakeingController.SceneType.kAvaterMaking);

                //------------------------------
                // 名前.
                l_controller.character_makeing_data.user_name_ = GameSystem.user.parameter.user_name;
                UserNameInput l_user_name_input = l_controller.user_name_input;
                l_user_name_input.SetUserNameText(GameSystem.user.parameter.user_name);

                //------------------------------
                // 男女と誕生日.
                UserSexAndBirthday l_sex_and_birthday = l_controller.user_sex_and_birthday;

                // 初回誕生日未入力.
                if (GameSystem.user.personal_info == null ||
                    GameSystem.user.personal_info.birthday == null ||
                    GameSystem.user.personal_info.birthday == string.Empty) {

                    // A value of -1 in year, month and day marks "birthday not entered".
                    // PushNextButton, CreateUserConnectionState and IsChangeUserBirthday all test
                    // for it.
                    l_sex_and_birthday.sex_and_birthday_data.year = -1;
                    l_sex_and_birthday.sex_and_birthday_data.month = -1;
                    l_sex_and_birthday.sex_and_birthday_data.day = -1;

                    // Passes true while no birthday is known, and false otherwise. The same
                    // pairing appears in CharacterSexSelectState (true) and in
                    // UserSexAndBirthdaySelectState on confirm (false).
                    l_controller.change_of_clothes.ChangeUserSexAndBirthdaySprite(true);
                } else {

                    // With a stored birthday, ResetBirthDay restores the panel's birthday, and the
                    // stored sex fills the panel data before the sex button is pressed below.
                    l_controller.ResetBirthDay();
                    l_sex_and_birthday.sex_and_birthday_data.sex = GameSystem.user.personal_info.sex;

                    l_controller.change_of_clothes.ChangeUserSexAndBirthdaySprite(false);
                }

                // 性別のチェックマーク.
                l_sex_and_birthday.PushSexButton((CharacterMakeingController.SexType) l_sex_and_birthday.sex_and_birthday_data.sex);

                // 性別のチェックマーク.
                SelectSex l_select_sex = l_controller.select_sex;
                // This check mark follows GameSystem.user.parameter.sex, while the push above
                // follows the personal-info sex, so the two can show different sources.
                l_select_sex.ChangeSexTypeCheckMark((CharacterMakeingController.SexType) GameSystem.user.parameter.sex);

                //------------------------------
                // ApiでGetしてきたリストクリア.
                l_controller.change_of_clothes.list_list_avater_data_list.Clear();
                // The part list is cleared just above because GetBasicInfoConnectionState appends
                // two entries and reads them by sex - 1. Without the clear, that index would still
                // find the entries from an earlier visit. Soft clipping and scrolling are turned
                // on before the current avatar loads; its completion callback moves on to
                // GetBasicInfoConnectionState.
                l_controller.change_of_clothes.change_of_clothes_list.ui_panel.clipping = UIDrawCall.Clipping.SoftClip;
                l_controller.change_of_clothes.change_of_clothes_list.ui_scroll_view.enabled = true;

                //------------------------------
                // 表示アバター読み込み.
                state_machine.StartCoroutine(
                    l_controller.LoadCurrentAvaterResource( new CharacterCoordinator.MakeFinish( LoadEnd ) ) );
            }

            //==================================================.
            private void LoadEnd() {
                // 状態の変更.
                state_machine.owner.SetState<GetBasicInfoConnectionState>();
            }

            //==================================================.
            public override void OnExit() {
            }
        }

        /// <summary>
        /// Fetches the registered user's parts and basic info, builds the selectable part list, and
        /// marks the parts currently worn.
        /// </summary>
        public class GetBasicInfoConnectionState : FSM.StateMachine<CharacterMakeingState>.StateModule {
            public GetBasicInfoConnectionState() {
			}

            /// <summary>
            /// Sends the user's sex with the request. The loading icon stays on until either
            /// callback hides it.
            /// </summary>
            public override void OnEnter() {
                GameSystem.scene_manager.ActiveLoadingIcon(true);

                API.GetBasicInfoAPI.PostRequest l_user_parameter = new API.GetBasicInfoAPI.PostRequest();
                l_user_parameter.userSex = GameSystem.user.parameter.sex;

                API.GetBasicInfoAPI l_api = new API.GetBasicInfoAPI(state_machine);
                l_api.SetPostParam(l_user_parameter);
                state_machine.StartCoroutine(Request<API.GetBasicInfoAPI.PostRequest, API.BasicInfoResponse>(l_api));
            }

            public override void OnExit() {
            }

            /// <summary>
            /// need_amethyst is kept for the cost check in QuestionChangeAvaterUser. The returned
            /// name and birthday become the baseline that later change checks compare against.
            /// </summary>
            protected override void RequestSuccess(BaseAPIResponse in_response) {
                base.RequestSuccess(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);

                CharacterMakeingController l_controller = state_machine.owner.controller_;

                API.BasicInfoResponse l_response = in_response as API.BasicInfoResponse;

                l_controller.need_amethyst = l_response.needAmethyst;

                // 旧情報を保存.
                l_controller.old_user_basic_info.name = l_response.name;
                l_controller.old_user_basic_info.birthday = l_response.birthday;

                // ユーザー名を更新
                GameSystem.user.parameter.user_name = l_response.name;
                // personal_info may be null for a user who has never entered a birthday, so it is
                // updated only when present.
                if (GameSystem.user.personal_info != null) {
                    GameSystem.user.personal_info.birthday = l_response.birthday;
                }

                //パーツ一覧を変換.
                List<ChangeOfClothesData> l_load_parts_list = Convert(l_response.parts_list);
                // The same list object is added twice, so index 0 and index 1 both refer to it and
                // sex - 1 finds it whether sex is 1 or 2.
                l_controller.change_of_clothes.list_list_avater_data_list.Add(l_load_parts_list);
                l_controller.change_of_clothes.list_list_avater_data_list.Add(l_load_parts_list);

                // パーツの初期値を登録.
                foreach (ChangeOfClothesData l_avater_data in l_controller.change_of_clothes.list_list_avater_data_list[GameSystem.user.parameter.sex - 1]) {
                    // Every item is first deselected. At most the items matching the worn face,
                    // eye and hair are then marked, and their ids are copied into both the pending
                    // choice and the baseline.
                    l_avater_data.is_select_item = false;    //選択状態を初期化

                    // Face items are matched on the middle three digits of their id against the
                    // displayed face avatar id. For example, id 12345600 gives "456", so it
                    // matches avatar_id 456. The id's decimal form needs at least six digits for
                    // Substring(3, 3).
                    if (l_avater_data.category == 3) {
                        int id = GameSystem.user.display_avatar.avatars[1].avatar_id;    //表示顔を取得
                        if( int.Parse( l_avater_data.id.ToString().Substring(3, 3) ) == id) {
                            l_controller.character_makeing_data.part_face_ = l_avater_data.id;

                            // 旧情報を保存.
                            l_controller.old_user_basic_info.faceId = l_avater_data.id;

                            l_avater_data.is_select_item = true;
                        }

                    } else if (l_avater_data.category == 4) {
                        List<AvatarData> avaterDataList = GameSystem.user.display_avatar.avatars;
                        // Eye items are matched on their whole id against the face avatar's colour
                        // id, without slicing.
                        int id = avaterDataList[1].avatar_color_id;    //表示目を取得
                        if (l_avater_data.id == id) {
                            l_controller.character_makeing_data.part_eye_ = l_avater_data.id;

                            // 旧情報を保存.
                            l_controller.old_user_basic_info.eyeId = l_avater_data.id;

                            l_avater_data.is_select_item = true;
                        }
                    } else if (l_avater_data.category == 2) {
                        List<AvatarData> avaterDataList = GameSystem.user.display_avatar.avatars;
                        // Hair is read from display avatar index 2 and matched on the middle three
                        // digits, in the same way as the face.
                        int id = avaterDataList[2].avatar_id;    //表示髪を取得
                        if ( int.Parse( l_avater_data.id.ToString().Substring(3, 3) ) == id) {
                            l_controller.character_makeing_data.part_hair_ = l_avater_data.id;

                            // 旧情報を保存.
                            l_controller.old_user_basic_info.hairId = l_avater_data.id;

                            l_avater_data.is_select_item = true;
                        }
                    }

                }

                // 服の名前表示変更.
                l_controller.change_of_clothes.SetSelectClothesName();

                // 状態の変更.
                state_machine.SetState<FadeInState>();
            }

            /// <summary>
            /// The retry code from the error popup repeats the request. Any other code leaves for
            /// the basic-info edit scene, so this screen never opens without server data.
            /// </summary>
            protected override void RequestFailure(BaseAPIResponse in_response) {
                base.RequestFailure(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);

                DelegateFlag l_close_delegate = ((in_code) => {
                    if (in_code == BaseAPIResponse.kCallBackCodeRetry) {
                        state_machine.SetState<GetBasicInfoConnectionState>();
                    } else {
                        state_machine.owner.controller_.BasicInfoEditSceneChange();
                    }
                });

                API.ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, l_close_delegate);
            }

            /// <summary>
            /// Maps each server part into a fresh ChangeOfClothesData. Category 1 becomes 3, and
            /// other categories are kept, so 1→3, 2→2 and 4→4. Every item starts unselected with
            /// colour 0. An empty input gives an empty list.
            /// </summary>
            private List<ChangeOfClothesData> Convert(List<API.BasicInfoResponse.PartsList> in_parts_list) {
                List<ChangeOfClothesData> l_load_change_of_clothes_list = new List<ChangeOfClothesData>();
                foreach (API.BasicInfoResponse.PartsList l_parts_data in in_parts_list) {
                    ChangeOfClothesData l_data = new ChangeOfClothesData();
                    l_data.name = l_parts_data.name;
                    l_data.id = l_parts_data.id;
                    l_data.category = (l_parts_data.category != 1) ? l_parts_data.category : 3; // カテゴリー
                    l_data.is_select_item = false;                                           // 選択状態
                    l_data.color = 0;                                                        // 初期カラー
                    l_load_change_of_clothes_list.Add(l_data);
                }
                return l_load_change_of_clothes_list;
            }
        }

        // アバター変更状態.
        //==============================================================
        public class CharacterPartsSelectState : FSM.StateMachine<CharacterMakeingState>.StateModule {
            /// <summary>
            /// Cached on entry so the button and animation callbacks can use it after OnEnter
            /// returns.
            /// </summary>
            private ChangeOfClothes change_of_clothes_;
            /// <summary>
            /// Set by the avatar move callback and polled by AvaterMoveWait. It is reset to false
            /// afterwards so the next wait starts clean.
            /// </summary>
            private bool is_avater_move_end_ = false;

            /// <summary>
            /// Shows the parts of one category for picking. Back and the small next button get this
            /// state's handlers, and the name button is disabled while parts are chosen.
            /// </summary>
            public override void OnEnter() {
                state_machine.owner.current_state_ = "CharacterPartsSelectState";

                CharacterMakeingController l_controller = state_machine.owner.controller_;
                l_controller.avater_data.move_animation_.move_type = MoveCurveAnimation.MoveType.kNone;
                l_controller.SetBackButton(true, PushBackButton);
                l_controller.SetSmallNextButton(true, PushOkButton);
                l_controller.user_name_input.name_input_area_button.enabled = false;

                change_of_clothes_ = l_controller.change_of_clothes;

                // マイリストから選択カテゴリーのパーツだけ取り出し、表示用リストに登録
                List<ChangeOfClothesData> l_dispatch_category = new List<ChangeOfClothesData>();
                // Keeps only the current sex's parts in the category picked by PushHair, PushFace
                // or PushEye in the hub state. The avatar data is reset before the list is built
                // from them.
                foreach (ChangeOfClothesData l_avater_data in change_of_clothes_.list_list_avater_data_list[GameSystem.user.parameter.sex - 1]) {
                    if (l_avater_data.category == change_of_clothes_.select_category_)
                    {
                        l_dispatch_category.Add( l_avater_data );
                    }
                }

                // 表示用のリスト更新
                ResetSelectAvaterInfo();
                change_of_clothes_.CreateChangeOfClothseList(l_dispatch_category);

                // 表示と描画の更新(①)
                AdjustmentListPosition();

                change_of_clothes_.change_of_clothes_select_animation.StartAnimation(1, null);
            }

            //==================================================.
            public override void OnExit() {
                // The list is cleared, and the selection highlight animates out and is deactivated
                // only when its animation ends, which may be after the next state has started.
                CharacterMakeingController l_controller = state_machine.owner.controller_;

                l_controller.SetSmallNextButton(false, null);
                
                // リストから項目を外す
                change_of_clothes_.ClearChageOfClothseList();

                // キャラメイク中のボタン色消し
                change_of_clothes_.change_of_clothes_select_animation.StartAnimation(0, (()=> {
                     change_of_clothes_.change_of_clothes_select_animation.gameObject.SetActive(false);
                }));
            }

            //==================================================.
            private void PushOkButton(int in_flag) {
                // Ignored while an avatar change is still loading. Otherwise the previewed
                // avatar's id is committed to the hair, face or eye slot chosen by its category
                // id. Any other category id leaves all three slots as they were.
                CharacterMakeingController l_controller = state_machine.owner.controller_;

                // アバターを動かすアニメーションが終了するまで待つ
                if (l_controller.change_of_clothes.change_of_clothes_list.is_avater_load == true) {
                    return;
                }

                AvatarData l_avater_data = l_controller.avater_data.avater_data_;
                switch (l_avater_data.avatar_category_id) {
                    case 2:
                        l_controller.character_makeing_data.part_hair_ = l_avater_data.avatar_id;
                    break;

                    case 3:
                        l_controller.character_makeing_data.part_face_ = l_avater_data.avatar_id;
                    break;

                    case 4:
                        l_controller.character_makeing_data.part_eye_ = l_avater_data.avatar_id;
                    break;
                }

                // 戻し確認用の古いアバター情報を破棄.
                change_of_clothes_.old_avater_data = null;

                // The back button stays visible but loses its handler until
                // CharacterPartsTypeSelectState registers its own.
                state_machine.owner.controller_.SetBackButton(true, null);
                state_machine.SetState<CharacterPartsTypeSelectState>();
            }

            //==================================================.
            private void PushBackButton(int in_flag) {
                // Ignored while an avatar change is loading. With a saved old avatar the preview
                // is reverted, which takes an avatar move and reload before returning to the hub.
                // Without one it goes straight back.
                CharacterMakeingController l_controller = state_machine.owner.controller_;

                // アバターを動かすアニメーションが終了するまで待つ
                if (l_controller.change_of_clothes.change_of_clothes_list.is_avater_load == true) {
                    return;
                }

                GameSystem.button_controller.NextLayer();

                l_controller.SetBackButton(false, null);
                GameSystem.scene_manager.ActiveLoadingIcon(true);

                // 古いアバター情報がある場合はアバター情報を戻す.
                if (change_of_clothes_.old_avater_data != null) {
                    // Decides below whether the list is re-selected by colour id (eye) or by
                    // avatar id (face and hair).
                    bool is_eye = false;
                    switch (change_of_clothes_.old_avater_data.avatar_category_id) {
                        // Hair ids are stored whole, so the old id is restored directly.
                        case 2:
                            l_controller.character_makeing_data.part_hair_ = change_of_clothes_.old_avater_data.avatar_id;
                        break;

                        case 3:
                        case 4:
                            if (change_of_clothes_.old_avater_data.avatar_category_id == 4) {
                                is_eye = true;
                            }

                            // For face or eye, the old id holds face and eye together. For
                            // example, 12345607 restores face 12345600 (first six digits plus
                            // "00") and eye 7 (digits seven and eight). Substring(6, 2) needs an
                            // id with at least eight digits.
                            int l_face_id = change_of_clothes_.old_avater_data.avatar_id;
                            int l_eye_id = change_of_clothes_.old_avater_data.avatar_id;

                            l_controller.character_makeing_data.part_face_ = int.Parse(l_face_id.ToString().Substring(0, 6) + "00");
                            l_controller.character_makeing_data.part_eye_ = int.Parse(l_eye_id.ToString().Substring(6, 2));

                            // ここでカテゴリIDを操作
                            change_of_clothes_.old_avater_data.avatar_category_id = 1;
                        break;
                    }

                    // イメージ画像取得用.
                    // idは全てのパーツにおいて現在3桁で取得出来る.
                    // カテゴリーを保存するためにIDを加工して保存する.
                    string avater_id = change_of_clothes_.old_avater_data.avatar_id.ToString("D8");
                    // D8 pads to eight digits, so 12345607 yields avatar_id 456 and
                    // avatar_color_id 7, and 345607 becomes "00345607", giving 345 and 7. The
                    // category id has already been set to 1 for face and eye.
                    change_of_clothes_.old_avater_data.avatar_id = int.Parse(avater_id.Substring(3, 3));
                    change_of_clothes_.old_avater_data.avatar_color_id = int.Parse(avater_id.Substring(6, 2));

                    // 衣装カテゴリでどのIDを送るか決める.
                    int l_select_id = 0;
                    // For eye the list item is found by colour id; for the other categories it is
                    // found by avatar id.
                    if (is_eye) {
                        l_select_id = change_of_clothes_.old_avater_data.avatar_color_id;
                    } else {
                        l_select_id = change_of_clothes_.old_avater_data.avatar_id;
                    }

                    change_of_clothes_.change_of_clothes_list.SetItemList(l_select_id);

                    // Horizontal movement is set before AvaterMoveWait starts the move-out
                    // animation.
                    l_controller.avater_data.move_animation_.move_type = MoveCurveAnimation.MoveType.kHorizontal;

                    state_machine.StartCoroutine(AvaterMoveWait());

                } else {
                    // 戻し確認用のアバター情報がない場合、バックする.
                    GameSystem.scene_manager.ActiveLoadingIcon(false);
                    // Lowers the layer raised at the top of this method, since no animation will
                    // do it later.
                    GameSystem.button_controller.BackLayer();
                    change_of_clothes_.old_avater_data = null;

                    state_machine.SetState<CharacterPartsTypeSelectState>();
                }
            }

            /// <summary>
            /// Runs after the old avatar has been reloaded. It applies the same size, zoom and
            /// position as the hub state, then slides the avatar in. Only when that finishes does
            /// it hide the icon, lower the layer raised in PushBackButton, drop the saved avatar
            /// and return to the hub.
            /// </summary>
            private void BackLoadEnd() {
                CharacterMakeingController l_controller = state_machine.owner.controller_;
                l_controller.SetAvaterScale(1247, 2027);
                l_controller.AvaterZoomOn(1);

                l_controller.SetAvaterPosition(700f, -530f);
                l_controller.SetAvaterLoaclScale(1f, 1f);

                // アバター移動開始.
                l_controller.avater_data.move_animation_.StartAnimation(1, (()=> {
                    GameSystem.scene_manager.ActiveLoadingIcon(false);
                    GameSystem.button_controller.BackLayer();
                    change_of_clothes_.old_avater_data = null;
                    state_machine.owner.controller_.SetBackButton(true, null);

                    // 状態遷移.
                    state_machine.SetState<CharacterPartsTypeSelectState>();
                }));
            }

            /// <summary>
            /// Starts the move-out and then yields each frame until its callback sets the flag and
            /// clears the move type. Only after that does it reload the modified old avatar, with
            /// BackLoadEnd as completion.
            /// </summary>
            private System.Collections.IEnumerator AvaterMoveWait() {
                CharacterMakeingController l_controller = state_machine.owner.controller_;

                // アバター移動開始.
                l_controller.avater_data.move_animation_.StartAnimation(0, (()=> {
                    l_controller.avater_data.move_animation_.move_type = MoveCurveAnimation.MoveType.kNone;
                    is_avater_move_end_ = true;
                }));

                // アバター移動終了待ち.
                while (is_avater_move_end_ == false) {
                    yield return null;
                }

                is_avater_move_end_ = false;

                //状態戻し.
                state_machine.StartCoroutine(change_of_clothes_.ChangeAvater(change_of_clothes_.old_avater_data, BackLoadEnd));
            }

            /// <summary>
            /// Acts only when the list can scroll, and then moves only the hair grid, to (-18,
            /// 265), the same position PushHair uses for a scrollable list. Other categories keep
            /// the positions set in the hub state.
            /// </summary>
            private void AdjustmentListPosition() {
                if (change_of_clothes_.change_of_clothes_list.is_possible_to_scrolling == false) {
                    return;
                }

                switch (change_of_clothes_.select_category_) {
                case (int) EquipCategory.hair:
                    change_of_clothes_.list_gried_transform.localPosition = new Vector3(-18, 265, 0);
                    break;
                }
            }

            // アバターから情報を取得した状態で表示用を変更
            private void ResetSelectAvaterInfo () {
                // Sets the avatar data to the current pending part. A category id of 2 becomes 1,
                // and any other becomes the selected category. The avatar id is then taken from
                // the hair, face or eye slot for categories 2, 3 or 4.
                CharacterMakeingController l_controller = state_machine.owner.controller_;
                AvatarData avaterData = l_controller.avater_data.avater_data_;
            
                // カテゴリを変更
                avaterData.avatar_category_id = (avaterData.avatar_category_id == 2) ? 1 : change_of_clothes_.select_category_;

                // パーツidを変更
                switch (change_of_clothes_.select_category_) {
                case 2:
                    avaterData.avatar_id = l_controller.character_makeing_data.part_hair_;
                    break;
                case 3:
                    avaterData.avatar_id = l_controller.character_makeing_data.part_face_;
                    break;
                case 4:
                    avaterData.avatar_id = l_controller.character_makeing_data.part_eye_;
                    break;
                }
            }
        }

        //「いずれかの」パーツを変えるか決める状態.
        //==============================================================
        public class CharacterPartsTypeSelectState : FSM.StateMachine<CharacterMakeingState>.StateModule {
            /// <summary>
            /// Cached on entry for the button and animation callbacks.
            /// </summary>
            private ChangeOfClothes change_of_clothes_;
            private UserNameInput user_name_input_;
            /// <summary>
            /// Written by the two button callbacks of the birthday-warning and end popups (0 for
            /// the first, 1 for the second) and read by their close callbacks.
            /// </summary>
            private int touch_button_type_ = 0;

            /// <summary>
            /// Hub state where the user picks what to edit. It clears the dark back, shows the
            /// parts list, re-enables the name area and resets the avatar's size, zoom and motion
            /// before registering buttons.
            /// </summary>
            public override void OnEnter() {
                GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);

                CharacterMakeingController l_controller = state_machine.owner.controller_;

                l_controller.change_of_clothes.ActiveClothesList(true);

                state_machine.owner.current_state_ = "CharacterPartsTypeSelectState";

                change_of_clothes_ = l_controller.change_of_clothes;

                user_name_input_ = l_controller.user_name_input;
                user_name_input_.input_area_collider.enabled = true;
                user_name_input_.warning_popup_animarion.gameObject.SetActive(false);

                l_controller.SetAvaterScale(1247, 2027);
                l_controller.AvaterZoomOn(1);
                l_controller.AvaterCenterZoom(false);
                l_controller.avater_data.move_animation_.move_type = MoveCurveAnimation.MoveType.kNone;

                l_controller.SetBackButton(true, PushBackButton);

                // 本登録かどうかでボタンセット
                if (l_controller.IsCreatedUser()) {
                    // Registered users always get PushChangeAvaterNextButton; the extra true
                    // argument is passed when IsUserBasicInfoChange reports no change.
                    if (l_controller.IsUserBasicInfoChange()) {
                        l_controller.SetSmallNextButton(true, PushChangeAvaterNextButton);
                    } else {
                        l_controller.SetSmallNextButton(true, PushChangeAvaterNextButton, true);
                    }
                } else {
                    // New users get PushNextButton; the extra true argument is passed while the
                    // name still equals the placeholder text CHARACTER_MAKE_TEXT_12.
                    if (l_controller.user_name_input.input_name != GameTextBank.GameTextList.GetTable("CharacterMake", "CHARACTER_MAKE_TEXT_12").text) {
                        l_controller.SetSmallNextButton(true, PushNextButton);
                    } else {
                        l_controller.SetSmallNextButton(true, PushNextButton, true);
                    }
                }

                // 選択時名前入力ボタンにデリゲート登録.
                user_name_input_.name_input_area_button.SetDelegate(PushName);

                // パーツ選択エリア開始.
                change_of_clothes_.gameObject.SetActive(true);

                // 選択ボタンにデリゲート登録.
                change_of_clothes_.hair_button.SetDelegate(PushHair);
                // The hair, face and eye buttons get handlers each time this state is entered;
                // PartsSelectItemDelegateClear removes them before leaving through the
                // sex/birthday or back paths.
                change_of_clothes_.face_button.SetDelegate(PushFace);
                change_of_clothes_.eye_button.SetDelegate(PushEye);

                // 日付と性別の変更ができるか
                if (IsCharaMakingOrSecondChange()) {
                    // The sex and birthday button gets a handler only when
                    // IsCharaMakingOrSecondChange allows it; otherwise its collider is disabled.
                    change_of_clothes_.sex_and_birthday_button.SetDelegate(PushSexAndBirthday);
                } else {
                    change_of_clothes_.sex_and_birthday_button.collider.enabled = false;
                }

                UserSexAndBirthday l_sex_and_birthday = l_controller.user_sex_and_birthday;

                BirthdayInput l_birthday = l_sex_and_birthday.birthday_input;
                // Builds the label from the birthday input and the sex. The male label is used
                // only for kMan, and every other value gets the female label. An unset birthday
                // shows -1 values.
                change_of_clothes_.input_birthday_labe.text = string.Format( "{0}年{1}月{2}日生 {3}",
                                                                             l_birthday.year,
                                                                             l_birthday.month,
                                                                             l_birthday.day,
                                                                             (l_sex_and_birthday.sex_and_birthday_data.sex == (int)CharacterMakeingController.SexType.kMan) ? "男性" : "女性" );

                change_of_clothes_.SetSelectClothesName();

                // Starts the list, name and avatar entry animations and makes the name input
                // visible.
                change_of_clothes_.StartClothesListMove();
                user_name_input_.move_animation.StartAnimation(1, null);
                l_controller.avater_data.move_animation_.StartAnimation(1, null);
                user_name_input_.Hide(CharacterMakeingObjectBase.HideStates.Display);
            }

            /// <summary>
            /// Hides the sex/birthday and small next buttons. The extra true argument is passed
            /// when the typed name is empty.
            /// </summary>
            public override void OnExit() {
                CharacterMakeingController l_controller = state_machine.owner.controller_;

                l_controller.SetSexAndBirthdayButton(false, null);
                if (l_controller.user_name_input.input_name != string.Empty) {
                    l_controller.SetSmallNextButton(false, null);
                } else {
                    l_controller.SetSmallNextButton(false, null, true);
                }

                l_controller.SetBackButton(false, null);
            }

            //=================================================.
            private void PushChangeAvaterNextButton(int in_flag) {

                // Registered users with changes move to the cost question. Without changes, a
                // one-button popup (PROFILE_TEXT_12) opens over a dark back with a raised layer,
                // and closing it lowers the layer and stays in this state.
                CharacterMakeingController l_controller = state_machine.owner.controller_;

                // 名前、誕生日、顔、目、髪、変更されているかを確認
                if (l_controller.IsUserBasicInfoChange()) {
                    state_machine.SetState<QuestionChangeAvaterUser>();
                } else {
                    GameSystem.button_controller.NextLayer();
                    GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 0, 0.7f, 1);
                    GameSystem.popup_manager.SetPopup(
                        (int)PopupManager.PopupType.kChraracterMakeOneButton, (new Vector2(630, 300)),
                        true, false, GameTextBank.GameTextList.GetTable("Profile", "PROFILE_TEXT_12").text, null, null, null, true, 100, 
                        new DelegateFlag((int in_button_flag) => {
                            GameSystem.button_controller.BackLayer();
                            GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
                            return;
                        }));
                    return;
                }
            }

            /// <summary>
            /// New-user confirmation. It raises the layer first; each early exit shows a popup
            /// whose close path lowers it again.
            /// </summary>
            private void PushNextButton(int in_flag) {
                CharacterMakeingController l_controller = state_machine.owner.controller_;
                UserSexAndBirthday l_sex_and_birthday = l_controller.user_sex_and_birthday;

                GameSystem.button_controller.NextLayer();

                // A name equal to the placeholder or empty is rejected with
                // CHARACTER_MAKE_TEXT_06.
                if (l_controller.user_name_input.input_name == GameTextBank.GameTextList.GetTable("CharacterMake", "CHARACTER_MAKE_TEXT_12").text || l_controller.user_name_input.input_name == string.Empty) {
                    GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 0, 0.7f, 1);
                    GameSystem.popup_manager.SetPopup(
                        (int)PopupManager.PopupType.kChraracterMakeOneButton, (new Vector2(630, 300)),
                        true, false, GameTextBank.GameTextList.GetTable("CharacterMake", "CHARACTER_MAKE_TEXT_06").text, null, null, null, true, 100,
                        new DelegateFlag((int in_button_flag) => {
                            GameSystem.button_controller.BackLayer();
                            GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
                            return;
                        }));
                    return;
                }

                // Only the year is checked, since year, month and day are always set to -1
                // together or filled together in the shown code. The warning has two buttons, and
                // BirthdayWarningClose acts on which one was touched.
                if (l_sex_and_birthday.sex_and_birthday_data.year == -1) {
                    GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 0, 0.7f, 1);

                    string l_message = GameTextBank.GameTextList.GetTable("CharacterMake", "CHARACTER_MAKE_TEXT_08").text;
                    GameSystem.popup_manager.SetPopup(
                        (int)PopupManager.PopupType.kChraracterMakeOneButton, (new Vector2(630, 470)),
                        true, true, l_message,
                        ((int in_button_flag) => {
                            GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
                            touch_button_type_ = 0;
                            return;
                        }), ((int in_button_flag) => {
                            GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
                            touch_button_type_ = 1;
                            return;
                        }), null, false,
                        100, BirthdayWarningClose, Color.white, default(Vector3), false );
                    return;
                }

                EndCharacterMakingPopup();
            }

            /// <summary>
            /// 誕生日未入力の警告を閉じる.
            /// </summary>
            /// <param name="in_flag">In_flag.</param>
            private void BirthdayWarningClose(int in_flag) {
                // Lowers the layer from PushNextButton. The first button (0) opens the birthday
                // editor, which raises the layer itself. The second (1) raises it again and shows
                // the end popup, so the name check is not repeated. Other values are only logged.
                GameSystem.button_controller.BackLayer();
                switch (touch_button_type_) {
                    case 0:
                        PushSexAndBirthday(0);
                    break;
                    case 1:
                        GameSystem.button_controller.NextLayer();
                        EndCharacterMakingPopup();
                    break;
                    default:
                        Debug.LogWarning("***** BirthdayWarningClose touch_button_type_ : " + touch_button_type_ + " *****");
                    break;
                }
            }

            /// <summary>
            /// キャラメイクの終了ポップアップを表示.
            /// </summary>
            private void EndCharacterMakingPopup() {
                // Clears the dark back and shows the final two-button popup at offset (0, -430)
                // with a black colour; the buttons record the choice in touch_button_type_.
                GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);

                string l_message = GameTextBank.GameTextList.GetTable("CharacterMake", "CHARACTER_MAKE_TEXT_09").text;
                GameSystem.popup_manager.SetPopup( (int)PopupManager.PopupType.kChraracterMakeOneButton,
                                                   (new Vector2(620, 250)),
                                                   true, true, l_message,
                                                   ((int in_flag) => {
                        touch_button_type_ = 0;
                        return;
                    }),
                                                   ((int in_flag) => {
                        touch_button_type_ = 1;
                        return;
                    }), null, false, 100, EndCharacterMakingPopupClose,
                                                   Color.black, new Vector3(0f, -430f, 0f), false);
            }

            /// <summary>
            /// 終了確認ポップアップの「はい」「戻る」のハンドリング.
            /// </summary>
            /// <param name="in_flag">In_flag.</param>
            private void EndCharacterMakingPopupClose(int in_flag) {
                // The first button (0) starts FadeOutState and the new-user request chain without
                // lowering the layer. The second (1) lowers it and stays in the hub.
                switch (touch_button_type_) {
                    case 0:
                        state_machine.SetState<FadeOutState>();
                    break;
                    case 1:
                        GameSystem.button_controller.BackLayer();
                    break;
                    default:
                        Debug.LogWarning("***** EndCharacterMakingPopupClose touch_button_type_ : " + touch_button_type_ + " *****");
                    break;
                }
            }

            // 名前入力へ遷移
            private void PushName(int in_flag) {
                // Disables the name area and hides back and next, then slides the parts list out;
                // ClothesWindowEndNameInput runs when the slide ends.
                GameSystem.button_controller.NextLayer();

                user_name_input_.input_area_collider.enabled = false;
                CharacterMakeingController l_controller = state_machine.owner.controller_;
                l_controller.SetBackButton(false, null);
                l_controller.SetSmallNextButton(false, null, true);

                change_of_clothes_.EndClothesListMove(ClothesWindowEndNameInput);
            }

            //==================================================.
            // 髪の毛を選択.
            private void PushHair(int in_flag) {
                // Sets the hair title and category, and then the window height and grid position.
                // The grid moves to x -18 when the list can scroll and to x -5 otherwise. The name
                // area slides out and is deactivated by NameInputMoveEnd; ClothesWindowEnd follows
                // the list slide.
                GameSystem.button_controller.NextLayer();

                user_name_input_.input_area_collider.enabled = false;
                change_of_clothes_.change_of_clothse_title.spriteName = "Charam_txt_01";
                change_of_clothes_.select_category_ = (int) EquipCategory.hair;

                change_of_clothes_.EndClothesListMove(ClothesWindowEnd);

                // ウィンドウのサイズを戻す.
                change_of_clothes_.change_of_clothse_window.height = 710;

                change_of_clothes_.change_of_clothse_title.transform.localPosition = new Vector3(-15, 335f, 0);
                if (change_of_clothes_.change_of_clothes_list.is_possible_to_scrolling) {
                    change_of_clothes_.list_gried_transform.localPosition = new Vector3(-18, 265, 0);
                } else {
                    change_of_clothes_.list_gried_transform.localPosition = new Vector3(-5, 265, 0);
                }

                user_name_input_.move_animation.StartAnimation(0, NameInputMoveEnd);
            }

            //==================================================.
            // 顔を選択.
            private void PushFace(int in_flag) {
                // Same as PushHair for faces, but the grid is always placed at (-5, 265).
                GameSystem.button_controller.NextLayer();

                user_name_input_.input_area_collider.enabled = false;
                change_of_clothes_.change_of_clothse_title.spriteName = "Charam_txt_02";
                change_of_clothes_.select_category_ = (int) EquipCategory.face;

                change_of_clothes_.change_of_clothse_window.height = 710;
                change_of_clothes_.change_of_clothse_title.transform.localPosition = new Vector3(-15, 335f, 0);
                change_of_clothes_.list_gried_transform.localPosition = new Vector3(-5, 265, 0);

                change_of_clothes_.EndClothesListMove(ClothesWindowEnd);

                // 名前の表示領域をスライド・名前移動
                user_name_input_.move_animation.StartAnimation(0, NameInputMoveEnd);
            }

            //==================================================.
            // 目を選択.
            private void PushEye(int in_flag) {
                // Same as PushHair for eyes, with the grid always at (13, 265).
                GameSystem.button_controller.NextLayer();

                user_name_input_.input_area_collider.enabled = false;
                change_of_clothes_.change_of_clothse_title.spriteName = "Charam_txt_00";
                change_of_clothes_.select_category_ = (int) EquipCategory.eye;

                change_of_clothes_.change_of_clothse_window.height = 710;
                change_of_clothes_.change_of_clothse_title.transform.localPosition = new Vector3(-15, 335f, 0);
                change_of_clothes_.list_gried_transform.localPosition = new Vector3(13, 265, 0);

                change_of_clothes_.EndClothesListMove(ClothesWindowEnd);

                // 名前の表示領域をスライド・名前移動
                user_name_input_.move_animation.StartAnimation(0, NameInputMoveEnd);
            }

            //==================================================.
            // パーツ選択へ遷移.
            private void ClothesWindowEnd() {
                // Lowers the layer raised by PushHair, PushFace or PushEye. It then hides the list
                // and activates the highlight object that CharacterPartsSelectState animates and
                // later deactivates.
                GameSystem.button_controller.BackLayer();

                ChangeOfClothes l_change_of_clothes = state_machine.owner.controller_.change_of_clothes;
                l_change_of_clothes.ActiveClothesList(false);
                l_change_of_clothes.change_of_clothes_select_animation.gameObject.SetActive(true);
                state_machine.SetState<CharacterPartsSelectState>();
            }

            //==================================================.
            private void NameInputMoveEnd() {
                // The name area stays inactive until NameInputState or CharacterSexSelectState
                // works with it again.
                user_name_input_.gameObject.SetActive(false);
            }

            // 名前を入力
            private void ClothesWindowEndNameInput () {
                // Lowers the layer raised in PushName before NameInputState opens the keyboard.
                GameSystem.button_controller.BackLayer();
                state_machine.SetState<NameInputState>();
            }

            //==================================================.
            private void PushSexAndBirthday(int in_flag) {
                // Also called from BirthdayWarningClose. It clears the part handlers so no other
                // choice can start during the move. The avatar slides out horizontally and the
                // list slides away; SexAndBirthdayButtonAvaterMoveEnd follows the list.
                GameSystem.button_controller.NextLayer();

                user_name_input_.input_area_collider.enabled = false;

                CharacterMakeingController l_controller = state_machine.owner.controller_;
                l_controller.SetBackButton(false, null);
                l_controller.SetSmallNextButton(false, null, true);

                PartsSelectItemDelegateClear();

                l_controller.avater_data.move_animation_.move_type = MoveCurveAnimation.MoveType.kHorizontal;
                l_controller.avater_data.move_animation_.StartAnimation(0, null);
                change_of_clothes_.EndClothesListMove(SexAndBirthdayButtonAvaterMoveEnd);
                user_name_input_.move_animation.StartAnimation(0, null);
            }

            //==================================================.
            private void SexAndBirthdayButtonAvaterMoveEnd() {
                // Fixes the avatar's scale and position, hides the list, highlight and name area,
                // lowers the layer from PushSexAndBirthday, and opens the sex and birthday panel.
                // That panel's close slides the avatar back in.
                CharacterMakeingController l_controller = state_machine.owner.controller_;

                l_controller.SetAvaterLoaclScale(1f, 1f);
                l_controller.SetAvaterPosition(1247, -530);

                l_controller.change_of_clothes.ActiveClothesList(false);
                l_controller.change_of_clothes.change_of_clothes_select_animation.gameObject.SetActive(false);

                l_controller.user_name_input.gameObject.SetActive(false);

                GameSystem.button_controller.BackLayer();
                state_machine.SetState<UserSexAndBirthdaySelectState>();

            }

            //==================================================.
            private void PushBackButton(int in_flag) {
                // Leaves the hub. The counter is reduced by one to undo the increment made by
                // CharacterSexSelectState.PushNextButton, so the teacher questions resume where
                // they were. All buttons and part handlers are cleared before the list slides
                // away.
                GameSystem.button_controller.NextLayer();

                CharacterMakeingController l_controller = state_machine.owner.controller_;

                l_controller.avater_data.move_animation_.move_type = MoveCurveAnimation.MoveType.kHorizontal;
                l_controller.avater_data.move_animation_.StartAnimation(0, null);

                l_controller.teacher_question.teacher_question_counter -= 1;
                l_controller.SetBackButton(false, null);
                l_controller.SetSmallNextButton(false, null, false, true);
                l_controller.SetSexAndBirthdayButton(false, null);
                

                PartsSelectItemDelegateClear();

                change_of_clothes_.EndClothesListMove(PushBackToCharacterFadeOutEnd);

                // 名前の表示領域をスライド
                user_name_input_.move_animation.StartAnimation(0, null);
            }

            /// <summary>
            /// Removes the handlers from the hair, face, eye, sex/birthday and name buttons;
            /// OnEnter registers them again.
            /// </summary>
            private void PartsSelectItemDelegateClear () {
                change_of_clothes_.hair_button.SetDelegate(null);
                change_of_clothes_.face_button.SetDelegate(null);
                change_of_clothes_.eye_button.SetDelegate(null);
                change_of_clothes_.sex_and_birthday_button.SetDelegate(null);

                user_name_input_.name_input_area_button.SetDelegate(null);
            }

            /// <summary>
            /// Lowers the layer from PushBackButton. Registered users leave for the basic-info edit
            /// scene, and new users return to sex selection.
            /// </summary>
            private void PushBackToCharacterFadeOutEnd() {
                GameSystem.button_controller.BackLayer();

                CharacterMakeingController l_controller = state_machine.owner.controller_;
                if (l_controller.IsCreatedUser()) {
                    l_controller.BasicInfoEditSceneChange();
                } else {
                    state_machine.SetState<CharacterSexSelectState>();
                }
            }

            /// <summary>
            /// True for every new user, and for a registered user only when
            /// IsRegisteredUserPersonalInfo holds. So a registered user without stored personal
            /// info cannot open the sex and birthday panel.
            /// </summary>
            private bool IsCharaMakingOrSecondChange() {
                CharacterMakeingController l_controller = state_machine.owner.controller_;

                return ((!l_controller.IsCreatedUser()) || (l_controller.IsCreatedUser() && GameSystem.user.IsRegisteredUserPersonalInfo()));
            }
        }

        //==============================================================
        public class TeacherQuestionState : FSM.StateMachine<CharacterMakeingState>.StateModule {
            public TeacherQuestionState() {
            }

            /// <summary>
            /// Binds the hardware back key to the next button's OnClick so both act alike. The text
            /// is question_list[teacher_question_counter].question_text_list_[quest_text_counter],
            /// so counter 0 with text counter 0 shows the first text of the first question, and the
            /// text counter then becomes 1. The window appears only when the move-in ends.
            /// </summary>
            public override void OnEnter() {
                state_machine.owner.current_state_ = "TeacherQuestionState";
                CharacterMakeingController l_controller  = state_machine.owner.controller_;
                l_controller.SetBackButton(false, null);

                TeacherQuestion l_teacher_question = l_controller.teacher_question;
                l_controller.android_back_key.SetSendMessageObject(l_teacher_question.next_button.gameObject, "OnClick");
                l_teacher_question.push_ok_button = PushOkButton;
                l_teacher_question.move_animation.StartAnimation(1, TeacherInMoveEnd);
                l_teacher_question.next_button_move_animation.StartAnimation(1, null);

                string l_question_text = l_teacher_question.question_list[l_teacher_question.teacher_question_counter].question_text_list_[l_teacher_question.quest_text_counter];
                l_teacher_question.SetQuestionText(l_question_text);

                l_teacher_question.quest_text_counter += 1;
                l_teacher_question.Hide(CharacterMakeingObjectBase.HideStates.Display);
            }

            public override void OnExit() {
                // Resets the text counter to 0 so the next entry starts from the first text. It
                // clears the callbacks and hides the window at once, while the teacher object is
                // deactivated only when its move-out ends.
                TeacherQuestion l_teacher_question = state_machine.owner.controller_.teacher_question;
                l_teacher_question.Hide(CharacterMakeingObjectBase.HideStates.Hide);
                l_teacher_question.quest_text_counter = 0;

                l_teacher_question.push_ok_button = null;
                l_teacher_question.AllDelegateClear();
                l_teacher_question.window_object.SetActive(false);

                l_teacher_question.move_animation.StartAnimation(
                    0, (()=> {
                        l_teacher_question.gameObject.SetActive(false);
                    }));

                l_teacher_question.next_button_move_animation.StartAnimation(0, null);
            }

            private void TeacherInMoveEnd() {
                state_machine.owner.controller_.teacher_question.window_object.SetActive(true);
            }

            //=================================================.
            // ボタンを押したときの選択肢を返す.
            private void PushOkButton() {
                // Unbinds the back key before leaving so it no longer triggers the teacher's next
                // button.
                state_machine.owner.controller_.android_back_key.SetSendMessageObject(null, "OnClick");
                state_machine.SetState<CharacterSexSelectState>();
            }
        }

        //性別選択状態.
        //==============================================================
        public class CharacterSexSelectState : FSM.StateMachine<CharacterMakeingState>.StateModule {
            public CharacterSexSelectState() {
            }

            /// <summary>
            /// Raises the layer, which AvaterInMoveEnd lowers once the avatar has arrived. All
            /// pending choices are reset: empty name, default avatar data, placeholder name text,
            /// birthday -1 and sex buttons cleared. Sex defaults to kWoman, and that avatar is
            /// loaded.
            /// </summary>
            public override void OnEnter() {
                state_machine.owner.controller_.select_sex.gameObject.SetActive(true);

                GameSystem.button_controller.NextLayer();

                state_machine.owner.current_state_ = "CharacterSexSelectState";

                CharacterMakeingController l_controller = state_machine.owner.controller_;

                l_controller.change_of_clothes.gameObject.SetActive(false);
                l_controller.user_name_input.gameObject.SetActive(false);
                l_controller.SetBackButton(false, null);

                // 男女選択用アバター読み込み.
                l_controller.is_avater_load = false;
                l_controller.SetAvaterActive(true);
                l_controller.avater_data.move_animation_.move_type = MoveCurveAnimation.MoveType.kNone;

                //--------------------------
                // ユーザー初期情報初期化.
                l_controller.character_makeing_data.user_name_ = string.Empty;

                ChangeOfClothes l_change_of_clothes = l_controller.change_of_clothes;
                l_change_of_clothes.RestAvaterData();
                l_change_of_clothes.ChangeUserSexAndBirthdaySprite(true);

                UserNameInput l_user_name_input = l_controller.user_name_input;
                l_user_name_input.SetUserNameText(GameTextBank.GameTextList.GetTable("CharacterMake", "CHARACTER_MAKE_TEXT_12").text);

                UserSexAndBirthday l_sex_and_birthday = l_controller.user_sex_and_birthday;
                l_sex_and_birthday.sex_and_birthday_data.year = -1;
                l_sex_and_birthday.sex_and_birthday_data.month = -1;
                l_sex_and_birthday.sex_and_birthday_data.day = -1;

                l_sex_and_birthday.ResetSexButton();

                GameSystem.user.parameter.sex = (int) CharacterMakeingController.SexType.kWoman;
                SelectSex l_select_sex = l_controller.select_sex;
                l_select_sex.ChangeSexTypeCheckMark(CharacterMakeingController.SexType.kWoman);
                GameSystem.scene_manager.ActiveLoadingIcon(true);

                // The enumerator is stored on the select-sex object before it is started, as it is
                // again when the sex changes.
                l_select_sex.enumerator = l_controller.LoadAvaterResource(LoadEnd);
                state_machine.StartCoroutine(l_select_sex.enumerator);
            }

            //==================================================.
            public override void OnProc() {
            }

            //==================================================.
            public override void OnExit() {
            }

            //==================================================.
            private void LoadEnd() {
                // Runs when the first avatar has loaded. It marks loading done, registers both sex
                // buttons, slides the sex buttons in, applies the standard size and position, and
                // slides the avatar in; AvaterInMoveEnd follows.
                GameSystem.scene_manager.ActiveLoadingIcon(false);

                CharacterMakeingController l_controller = state_machine.owner.controller_;
                
                l_controller.is_avater_load = true;
                SelectSex l_select_sex_button = l_controller.select_sex;
                l_select_sex_button.select_man_button.SetSexDelegate(PushSexButton);
                l_select_sex_button.select_woman_button.SetSexDelegate(PushSexButton);
                l_select_sex_button.move_curve_animation.StartAnimation(1, null);

                l_controller.SetAvaterPosition(700f, -530f);
                l_controller.SetAvaterScale(1247, 2027);
                l_controller.SetAvaterLoaclScale(1f, 1f);
                l_controller.AvaterZoomOn(1);
                l_controller.avater_data.move_animation_.StartAnimation(1, AvaterInMoveEnd);
            }

            //=================================================.
            private void PushNextButton(int in_flag) {
                // Raises the counter by one; the hub's back handler subtracts it again. It clears
                // the sex handlers, and the sex panel animates out and deactivates at the end. The
                // raise and lower of the layer here happen back to back before the hub opens.
                GameSystem.button_controller.NextLayer();

                CharacterMakeingController l_controller = state_machine.owner.controller_;
         
                l_controller.teacher_question.teacher_question_counter += 1;
                l_controller.avater_data.move_animation_.  StartAnimation(0, null);

                l_controller.SetNextButton(false, null);

                ChangeOfClothes l_change_of_clothes = l_controller.change_of_clothes;
                l_change_of_clothes.RestAvaterData();
                SelectSex l_select_sex = l_controller.select_sex;
                l_select_sex.select_man_button.SetSexDelegate(null);
                l_select_sex.select_woman_button.SetSexDelegate(null);

                l_select_sex.move_curve_animation.StartAnimation(0, ()=> {
                    l_controller.select_sex.gameObject.SetActive(false);
                });

                GameSystem.button_controller.BackLayer();
                state_machine.SetState<CharacterPartsTypeSelectState>();
            }

            //=================================================.
            //  性別ボタンをタッチ.
            private void PushSexButton(CharacterMakeingController.SexType in_sex_type) {
                // Touching the sex already chosen does nothing; for example, with kWoman set, only
                // the man button reacts. A new choice is saved at once, the check mark moves, and
                // the avatar slides out before reloading.
                if (GameSystem.user.parameter.sex == (int)in_sex_type) {
                    return;
                }

                GameSystem.button_controller.NextLayer();

                GameSystem.user.parameter.sex = (int)in_sex_type;

                CharacterMakeingController l_controller = state_machine.owner.controller_;

                // 選択チェックを変更.
                SelectSex l_select_sex = l_controller.select_sex;
                l_select_sex.ChangeSexTypeCheckMark(in_sex_type);

                // アバターを横に動かす.
                l_controller.avater_data.move_animation_.move_type = MoveCurveAnimation.MoveType.kHorizontal;
                l_controller.avater_data.move_animation_.StartAnimation(0, PushSexButtonAvaterOutMoveEnd);
            }

            //==================================================.
            private void PushSexButtonAvaterOutMoveEnd() {
                // Reloads the avatar for the newly chosen sex under the loading icon;
                // ChangeAvaterEnd follows.
                CharacterMakeingController l_controller = state_machine.owner.controller_;
                SelectSex l_select_sex = l_controller.select_sex;

                GameSystem.scene_manager.ActiveLoadingIcon(true);
                // 表示変更.
                l_select_sex.enumerator = l_controller.LoadAvaterResource(ChangeAvaterEnd);

                state_machine.StartCoroutine(l_select_sex.enumerator);
            }

            //=================================================.
            // アバター表示変更.
            private void ChangeAvaterEnd() {
                // Re-applies the standard size and position for the new avatar and registers the
                // sex buttons. The avatar then slides in, and SelectEndAvaterMoveEnd lowers the
                // layer raised in PushSexButton.
                CharacterMakeingController l_controller = state_machine.owner.controller_;
                l_controller.SetAvaterScale(1247, 2027);
                l_controller.SetAvaterLoaclScale(1f, 1f);
                l_controller.SetAvaterPosition(700f, -530f);
                l_controller.AvaterZoomOn(1);

                SelectSex l_select_sex_button = l_controller.select_sex;
                l_select_sex_button.select_man_button.SetSexDelegate(PushSexButton);
                l_select_sex_button.select_woman_button.SetSexDelegate(PushSexButton);

                l_controller.avater_data.move_animation_.StartAnimation(1, SelectEndAvaterMoveEnd);
            }

            //=================================================.
            // アバターがイン完了.
            private void AvaterInMoveEnd() {
                // Lowers the layer raised in OnEnter, then shows the large next button and routes
                // the hardware back key to it.
                GameSystem.button_controller.BackLayer();

                CharacterMakeingController l_controller = state_machine.owner.controller_;

                l_controller.SetNextButton(true, PushNextButton);
                l_controller.android_back_key.SetSendMessageObject(l_controller.next_button.gameObject, "OnClick");
            }

            //=================================================.
            // アバターアクション.
            private void PushAvaterAction(int in_flag) {
                GameSystem.button_controller.NextLayer();

                SelectSex l_select_sex = state_machine.owner.controller_.select_sex;
                l_select_sex.select_man_button.SetSexDelegate(null);
                l_select_sex.select_woman_button.SetSexDelegate(null);
            }

            //==================================================.
            // アバター寄りズーム.
            private void PushAvaterZoomEnd() {
                GameSystem.button_controller.BackLayer();

                SelectSex l_select_sex = state_machine.owner.controller_.select_sex;
                l_select_sex.select_man_button.SetSexDelegate(PushSexButton);
                l_select_sex.select_woman_button.SetSexDelegate(PushSexButton);
            }

            //==================================================.
            private void SelectEndAvaterMoveEnd() {
                // Resets the move type and hides the icon after the new avatar has arrived.
                CharacterMakeingController l_controller = state_machine.owner.controller_;

                l_controller.avater_data.move_animation_.move_type = MoveCurveAnimation.MoveType.kNone;
                GameSystem.scene_manager.ActiveLoadingIcon(false);

                GameSystem.button_controller.BackLayer();
            }
        }

        public class UserSexAndBirthdaySelectState : FSM.StateMachine<CharacterMakeingState>.StateModule {
            public UserSexAndBirthdaySelectState() {
            }

            public override void OnEnter() {
                // The panel set-up in WarningTextOutMoveEnd runs directly on entry.
                WarningTextOutMoveEnd();
            }

            private void WarningTextOutMoveEnd() {
                // The OK button leads to PushNextButton and cancel to PushBackButton. The
                // teacher's yes and no buttons are hidden before the panel slides in.
                CharacterMakeingController l_controller = state_machine.owner.controller_;

                UserSexAndBirthday l_sex_and_birthday = l_controller.user_sex_and_birthday;
                l_sex_and_birthday.SetActiveOkButton(true, PushNextButton, false);
                l_sex_and_birthday.cancel_button.SetDelegate(PushBackButton);

                l_controller.teacher_question.SetYesButton(false, null);
                l_controller.teacher_question.SetNoButton(false, null);

                l_controller.user_sex_and_birthday.Hide(CharacterMakeingObjectBase.HideStates.Display);
                l_controller.user_sex_and_birthday.move_animation.StartAnimation(1, null);
            }

            public override void OnExit() {
            }

            private void PushNextButton(int in_flag) {

                // The panel's birthday input is copied into the shared data only here. This is the
                // point where year, month and day stop being -1, so the new-user checks and
                // requests see them. Sex is not copied in this method.
                ChangeOfClothes l_change_of_clothes = state_machine.owner.controller_.change_of_clothes;
                l_change_of_clothes.ChangeUserSexAndBirthdaySprite(false);


                UserSexAndBirthday l_sex_and_birthday = state_machine.owner.controller_.user_sex_and_birthday;
                l_sex_and_birthday.sex_and_birthday_data.year = l_sex_and_birthday.birthday_input.year;
                l_sex_and_birthday.sex_and_birthday_data.month = l_sex_and_birthday.birthday_input.month;
                l_sex_and_birthday.sex_and_birthday_data.day = l_sex_and_birthday.birthday_input.day;

                l_sex_and_birthday.move_animation.StartAnimation(0, UserSexAndBirthdayMoveEnd);
            }

            //==================================================.
            private void PushBackButton(int in_flag) {
                // Cancelling discards edits. A new user goes back to an unset birthday (-1) with
                // cleared sex buttons, and a registered user gets the stored birthday from
                // ResetBirthDay.
                CharacterMakeingController l_controller = state_machine.owner.controller_;
                UserSexAndBirthday l_sex_and_birthday = l_controller.user_sex_and_birthday;

                if (l_controller.IsCreatedUser() == false) {
                    ChangeOfClothes l_change_of_clothes = l_controller.change_of_clothes;
                    l_change_of_clothes.ChangeUserSexAndBirthdaySprite(true);
                    l_sex_and_birthday.sex_and_birthday_data.year = -1;
                    l_sex_and_birthday.sex_and_birthday_data.month = -1;
                    l_sex_and_birthday.sex_and_birthday_data.day = -1;
                    l_sex_and_birthday.ResetSexButton();
                } else {
                    l_controller.ResetBirthDay();
                }

                l_sex_and_birthday.move_animation.StartAnimation(0, UserSexAndBirthdayMoveEnd);
            }

            //==================================================.
            private void UserSexAndBirthdayMoveEnd() {
                // Hides the panel, slides the avatar back in, hides the large next button and
                // returns to the hub.
                CharacterMakeingController l_controller = state_machine.owner.controller_;

                l_controller.user_sex_and_birthday.Hide(CharacterMakeingObjectBase.HideStates.Hide);
                l_controller.user_sex_and_birthday.move_animation.StartAnimation(0, null);
                l_controller.avater_data.move_animation_.StartAnimation(1, null);
                l_controller.SetNextButton(false, null, false);

                state_machine.SetState<CharacterPartsTypeSelectState>();
            }
        }


        //==================================================.
        public class MakeingBackState : FSM.StateMachine<CharacterMakeingState>.StateModule {
            public MakeingBackState() {
            }

            public override void OnEnter() {
                state_machine.owner.current_state_ = "MakeingBackState";
                state_machine.SetState<TeacherQuestionState>();
            }

            public override void OnExit() {
            }
        }

        //==============================================================
        public class CreateUserConnectionState : FSM.StateMachine<CharacterMakeingState>.StateModule {
            public CreateUserConnectionState() {
            }

            /// <summary>
            /// Sends the name and a hand-built JSON text. For example, sex 2, hair 12345678, face
            /// 12345600 and eye 7 produce {"sex":2,"hairId":12345678,"faceId":12345607}, where
            /// faceId is the first six face digits followed by the eye as two digits.
            /// </summary>
            public override void OnEnter() {
                state_machine.owner.current_state_ = "CreateUserConnectionState";
                GameSystem.scene_manager.ActiveLoadingIcon(true);

                CharacterMakeingController.CharacterMakeingData l_character_makeing_data = state_machine.owner.controller_.character_makeing_data;

                API.NewUserCreateAPI l_api = new API.NewUserCreateAPI(state_machine);
                API.NewUserCreateAPI.PostData l_post_data = new API.NewUserCreateAPI.PostData {
                    name = l_character_makeing_data.user_name_,
                    charaMakeData = "{\"sex\":" + GameSystem.user.parameter.sex +
                                    ",\"hairId\":" + l_character_makeing_data.part_hair_ +
                                    ",\"faceId\":" + int.Parse(l_character_makeing_data.part_face_.ToString().Substring(0, 6) + l_character_makeing_data.part_eye_.ToString("D2")) + "}"
                };
                
                UserSexAndBirthday.SexAndBirthdayData l_sex_and_birthday = state_machine.owner.controller_.user_sex_and_birthday.sex_and_birthday_data;
                // The birthday is sent only when year, month and day are all set, formatted with
                // zero padding: 2001, 3, 9 becomes "2001-03-09". The sex sent here comes from the
                // panel data, not from GameSystem.user.parameter.sex.
                if (l_sex_and_birthday.year != -1 && l_sex_and_birthday.month != -1 && l_sex_and_birthday.day != -1) {
                    string l_birthday = l_sex_and_birthday.year.ToString() + "-" +
                                        l_sex_and_birthday.month.ToString("D2") + "-" +
                                        l_sex_and_birthday.day.ToString("D2");
                    l_api.SetUserSexAndBirthday(l_sex_and_birthday.sex, l_birthday);
                }

                l_api.SetPostParam(l_post_data);
                state_machine.StartCoroutine(Request<API.NewUserCreateAPI.PostData, API.LoginUserData>(l_api));
            }

            //==================================================.
            public override void OnExit() {
                // Stops the request if the state is left while it is still running.
                RequestStop();
            }

            //==================================================.
            protected override void RequestSuccess(BaseAPIResponse in_response) {
                // Local personal_info is created only when sex and all three date parts are set;
                // sex is not checked when sending. Font, BGM and SE preferences are reset to 1
                // before the options load.
                base.RequestSuccess(in_response);

                UserSexAndBirthday.SexAndBirthdayData l_sex_and_birthday = state_machine.owner.controller_.user_sex_and_birthday.sex_and_birthday_data;
                if (l_sex_and_birthday.sex != -1 && l_sex_and_birthday.year != -1 && l_sex_and_birthday.month != -1 && l_sex_and_birthday.day != -1) {
                    string l_birthday = l_sex_and_birthday.year.ToString() + "-" +
                                        l_sex_and_birthday.month.ToString("D2") + "-" +
                                        l_sex_and_birthday.day.ToString("D2");
                    API.PersonalInfo l_personal_info = new API.PersonalInfo();
                    l_personal_info.birthday = l_birthday;
                    l_personal_info.sex = l_sex_and_birthday.sex;
                    GameSystem.user.personal_info = l_personal_info;
                }

                PlayerPrefs.SetInt("FONT", 1);
                PlayerPrefs.SetFloat("BGM", 1.0f);
                PlayerPrefs.SetFloat("SE", 1.0f);

                GameSystem.scene_manager.ActiveLoadingIcon(false);
                state_machine.SetState<OptionLoadState>();
            }

            /// <summary>
            /// Clears story data for the code, hides the icon, darkens the back and shows the error
            /// popup; PopupClose decides what follows.
            /// </summary>
            protected override void RequestFailure(BaseAPIResponse in_response) {
                base.RequestFailure(in_response);

                state_machine.owner.controller_.ClearStoryData(in_response.code);

                GameSystem.scene_manager.ActiveLoadingIcon(false);
                GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 5);
                DelegateFlag l_close_callback = new DelegateFlag(PopupClose);

                API.ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, l_close_callback);
            }

            /// <summary>
            /// The retry code repeats the creation. Any other code sets the teacher counter to 1,
            /// slides the avatar back, clears the dark back, runs a fade in, and returns to the hub
            /// so the user can edit and confirm again.
            /// </summary>
            private void PopupClose(int in_code) {
                GameSystem.scene_manager.ActiveLoadingIcon(false);

                switch (in_code) {
                    case BaseAPIResponse.kCallBackCodeRetry: // リトライ:-1.
                        state_machine.SetState<CreateUserConnectionState>();
                        break;
					default:
                        CharacterMakeingController l_controller = state_machine.owner.controller_;
                        l_controller.teacher_question.teacher_question_counter = 1;
                        l_controller.avater_data.move_animation_.StartAnimation(1, null);
                        GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
                        GameSystem.fade_controller.FadeOn();
                        GameSystem.fade_controller.FadeIn();
                        state_machine.SetState<CharacterPartsTypeSelectState>();
                        break;
                }
            }
        }


        /// <summary>
        /// Asks a registered user to confirm the changes, which may cost amethyst, and offers a
        /// purchase when the balance is too low.
        /// </summary>
        public class QuestionChangeAvaterUser : FSM.StateMachine<CharacterMakeingState>.StateModule {
            private enum AnswerType {
                kYes,
                kNo
            }

            /// <summary>
            /// Set by the popup's first (yes) or second (no) button before the close callback reads
            /// it.
            /// </summary>
            private AnswerType answer_type_;

            /// <summary>
            /// Balloon showing the cost on the popup's OK button. It is created only for a paid
            /// change and destroyed once the first popup is answered.
            /// </summary>
            AmethystBallon amethyst_ballon_;

            /// <summary>
            /// Raises the layer, which the close callback lowers. On yes, a paid change whose
            /// balance is below need_amethyst opens the purchase question: with need 50 and balance
            /// 30 it asks, and with balance 50 it goes to FadeOutState. On no, it returns to the
            /// hub.
            /// </summary>
            public override void OnEnter() {
                GameSystem.button_controller.NextLayer();
                CharacterMakeingController l_controller = state_machine.owner.controller_;

                string l_message = GetMessage();

                // The purchase question is shown without a cost balloon. Yes opens the buy popup
                // and no skips it, but both end by darkening the back and returning to the hub, so
                // the user must confirm the changes again.
                System.Action l_buy_amethyst_question = (() => {
                    Popup(
                        new Vector2(600, 300),
                          GameTextBank.GameTextList.GetTable("Profile", "PROFILE_TEXT_11").text,
                        ((in_index) => {
                            switch (answer_type_) {
                            case AnswerType.kYes: // はい.
                                GameSystem.header.AmethystBuyPopCall((() => {
                                    GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 500, 0.7f, 0);
                                    state_machine.SetState<CharacterPartsTypeSelectState>();
                                }));
                                break;

                            case AnswerType.kNo: // いいえ.
                                GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 500, 0.7f, 0);
                                state_machine.SetState<CharacterPartsTypeSelectState>();
                                break;
                            }

                            return;
                        }), false);
                });

                Popup(new Vector2(600, 475), l_message, ((in_answer)=> {
                    GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);

                    GameSystem.button_controller.BackLayer();
                    switch (answer_type_) {
                    case AnswerType.kYes:
                        if (IsAmethystFree() == false &&
                            GameSystem.user.header_data.user_item_.amethyst < l_controller.need_amethyst) {
                            l_buy_amethyst_question();
                        } else {
                            state_machine.SetState<FadeOutState>();
                        }
                        break;
                    case AnswerType.kNo:
                        state_machine.SetState<CharacterPartsTypeSelectState>();
                        break;
                    }

                    // Removes the balloon after the first popup, whatever the answer.
                    if (amethyst_ballon_ != null) {
                        UnityEngine.Object.Destroy(amethyst_ballon_.gameObject);
                        amethyst_ballon_ = null;
                    }
                }));

            }

            public override void OnExit() {
            }

            /// <summary>
            /// Darkens the back and shows a two-button popup whose buttons set answer_type_; the
            /// size is passed on as a Vector2, dropping z. For a paid change with the balloon flag
            /// set, the balloon is placed under the popup's "bace/button/ok" child at (78, 45) and
            /// shows need_amethyst.
            /// </summary>
            private void Popup(Vector3 in_window_size, string in_message, DelegateFlag in_close_callback, bool in_is_amethyst_pop = true) {
                GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 0, 0.7f, 1);

                CharacterMakeingController l_controller = state_machine.owner.controller_;

                Transform l_popup = GameSystem.popup_manager.SetPopup((int) PopupManager.PopupType.kChraracterMakeOneButton, (Vector2)in_window_size, true, true, in_message,
                    ((in_flag) => {
                        this.answer_type_ = AnswerType.kYes;
                        return;
                    }),
                   ((in_flag) => {
                        this.answer_type_ = AnswerType.kNo;
                        return;
                    }), null, false, 100, in_close_callback);

                if (IsAmethystFree() == false) {
                    if (in_is_amethyst_pop == true) {
                        amethyst_ballon_ = l_controller.user_sex_and_birthday.CreateAmethystBallon();
                        var l_transform = amethyst_ballon_.transform;
                        l_transform.parent = l_popup.FindChild("bace/button/ok").transform; 
                        l_transform.localPosition = new Vector3(78, 45, 0);
                        l_transform.localScale = Vector3.one;
                        amethyst_ballon_.SetAmethystNum(l_controller.need_amethyst);
                    }
                }

            }

            // メッセージを返す.
            private string GetMessage() {
                // The free and paid messages both receive need_amethyst as their first format
                // argument.
                CharacterMakeingController l_controller = state_machine.owner.controller_;

                string l_message = string.Empty;
                if (IsAmethystFree() == true) {
                    GameTextBank.TextTable l_text_table = GameTextBank.GameTextList.GetTable("Profile", "PROFILE_TEXT_04");
                    l_message = string.Format(l_text_table.text, l_controller.need_amethyst);
                } else {
                    l_message = string.Format(GameTextBank.GameTextList.GetTable("Profile", "PROFILE_TEXT_02").text, l_controller.need_amethyst);
                }

                return l_message;
            }

            // 無料で変更できるかどうか.
            private bool IsAmethystFree() {
                // A change is paid when the name, face or eye changes, or when the birthday
                // changes and this is not the first birthday change. So a hair-only change, or a
                // first birthday entry, stays free.
                CharacterMakeingController l_controller = state_machine.owner.controller_;
                if (l_controller.IsChangeName() == true || l_controller.IsChangeFace() == true || l_controller.IsChangeEye() == true ||
                    (l_controller.IsFirstBirthdayChange() == false && l_controller.IsChangeUserBirthday(l_controller.user_sex_and_birthday.sex_and_birthday_data) == true) ) {
                    return false;
                }

                return true;
            }
        }


        //==============================================================
        public class UpdateBasicInfoConnectionState : FSM.StateMachine<CharacterMakeingState>.StateModule {
            public UpdateBasicInfoConnectionState() {
            }

            /// <summary>
            /// Sends only what changed. The name is null, and faceId and hairId are 0, when
            /// unchanged. faceId combines face and eye as in user creation.
            /// </summary>
            public override void OnEnter() {
                GameSystem.scene_manager.ActiveLoadingIcon(true);

                CharacterMakeingController l_controller = state_machine.owner.controller_;
                CharacterMakeingController.CharacterMakeingData l_character_makeing_data = state_machine.owner.controller_.character_makeing_data;

                API.UpdateBasicInfoAPI l_api = new API.UpdateBasicInfoAPI(state_machine);
                API.UpdateBasicInfoAPI.PostParam l_post_param = new API.UpdateBasicInfoAPI.PostParam();

                //---------------------
                //誕生日.
                UserSexAndBirthday.SexAndBirthdayData l_sex_and_birthday = state_machine.owner.controller_.user_sex_and_birthday.sex_and_birthday_data;
                // The birthday is left out when current_state still holds
                // "UserInfoUpdateConnectionState", because that state has just sent it and this
                // state does not overwrite the name.
                if (IsChangeUserBirthday(l_sex_and_birthday) == true &&
                    state_machine.owner.current_state != "UserInfoUpdateConnectionState") {
                    l_post_param.birthday = l_sex_and_birthday.year.ToString() + "-" +
                                            l_sex_and_birthday.month.ToString("D2") + "-" +
                                            l_sex_and_birthday.day.ToString("D2");
                } else {
                    l_post_param.birthday = null;
                }

                //---------------------
                //名前、顔、目、髪.
                int l_face_and_eye_id = int.Parse(l_character_makeing_data.part_face_.ToString().Substring(0, 6) + l_character_makeing_data.part_eye_.ToString("D2"));
                l_post_param.name = ((l_controller.IsChangeName() == true) ? l_character_makeing_data.user_name_ : null);
                l_post_param.faceId = ((l_controller.IsChangeFace() == true) ? l_face_and_eye_id : 0);
                l_post_param.hairId = ((l_controller.IsChangeHair() == true) ? l_character_makeing_data.part_hair_ : 0);

                l_api.SetPostParam(l_post_param);
                state_machine.StartCoroutine(Request<API.UpdateBasicInfoAPI.PostParam, API.UpdateBasicInfoResponse>(l_api));
            }

            //==================================================.
            // 過去の日付から現在の誕生日に変更することはできないので、.
            // 過去（現在）の日付 == 現在の日付はある得ない.
            private bool IsChangeUserBirthday(UserSexAndBirthday.SexAndBirthdayData in_birthday) {
                // Returns false while any part is -1, or when the date equals the stored
                // "yyyy-MM-dd" birthday. For example, stored "2001-03-09" against 2001/3/9 is
                // false, and against 2001/3/10 is true. The stored text must match that exact
                // format for ParseExact.
                if (in_birthday.year == -1 || in_birthday.month == -1 || in_birthday.day == -1) {
                    return false;
                }

                System.DateTime l_old_date = System.DateTime.ParseExact(GameSystem.user.personal_info.birthday, "yyyy-MM-dd", null);
                if (in_birthday.year == l_old_date.Year &&
                    in_birthday.month == l_old_date.Month &&
                    in_birthday.day == l_old_date.Day ) {
                    return false;
                }

                return true;
            }

            // ==================================================.
            public override void OnExit() {
            }

            // ==================================================.
            protected override void RequestSuccess(BaseAPIResponse in_response) {
                // Copies each changed value into the local user data. The face and hair display
                // ids are the middle three digits, so 12345678 becomes 456, while the eye is
                // stored whole as the colour id. The birthday uses the controller's own change
                // check.
                base.RequestSuccess(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);

                CharacterMakeingController l_controller = state_machine.owner.controller_;
                CharacterMakeingController.CharacterMakeingData l_character_makeing_data = l_controller.character_makeing_data;

                // 変更があったか判定.
                if (l_controller.IsChangeName() == true) {
                    GameSystem.user.fix_data.name = l_character_makeing_data.user_name_;
                    GameSystem.user.parameter.user_name = l_character_makeing_data.user_name_;
                }
                if (l_controller.IsChangeFace() == true) {
                    GameSystem.user.display_avatar.avatars[1].avatar_id = int.Parse(l_character_makeing_data.part_face_.ToString().Substring(3, 3));
                }
                if (l_controller.IsChangeEye() == true) {
                    GameSystem.user.display_avatar.avatars[1].avatar_color_id = l_character_makeing_data.part_eye_;
                }
                if (l_controller.IsChangeHair() == true) {
                    GameSystem.user.display_avatar.avatars[2].avatar_id = int.Parse(l_character_makeing_data.part_hair_.ToString().Substring(3, 3));
                    GameSystem.user.avatar.avatars[2].avatar_id = GameSystem.user.display_avatar.avatars[2].avatar_id;
                }

                UserSexAndBirthday.SexAndBirthdayData l_birthday = l_controller.user_sex_and_birthday.sex_and_birthday_data;
                if (l_controller.IsChangeUserBirthday(l_controller.user_sex_and_birthday.sex_and_birthday_data) == true) {
                    GameSystem.user.personal_info.birthday = l_birthday.year.ToString() + "-" +
                                                             l_birthday.month.ToString("D2") + "-" +
                                                             l_birthday.day.ToString("D2");
                }

                l_controller.BasicInfoEditSceneChange();
            }

            /// <summary>
            /// The retry code repeats the update. Code 20081 clears the dark back, fades in and
            /// returns to the hub. Any other code leaves for the basic-info edit scene.
            /// </summary>
            protected override void RequestFailure(BaseAPIResponse in_response) {
                base.RequestFailure(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);

                CharacterMakeingController l_controller = state_machine.owner.controller_;
                DelegateFlag l_close_callback = new DelegateFlag((int in_code) => {
                    int code = in_code;
                    if (code == BaseAPIResponse.kCallBackCodeRetry) {
                        state_machine.SetState<UpdateBasicInfoConnectionState>();
                    } else if (code == 20081) {
                        GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
                        GameSystem.fade_controller.FadeOn();
                        GameSystem.fade_controller.FadeIn();
                        state_machine.SetState<CharacterPartsTypeSelectState>();
                    } else {
                        l_controller.BasicInfoEditSceneChange();
                    }
                });

                API.ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, l_close_callback);
            }
        }

        //! ユーザ情報（性別・誕生日）更新通信状態.
        //==============================================================
        public class UserInfoUpdateConnectionState : FSM.StateMachine<CharacterMakeingState>.StateModule {
            /// <summary>
            /// Built once in OnEnter and reused on success, so the local personal info holds
            /// exactly the date that was sent.
            /// </summary>
            private string birthday_ = string.Empty;

            public UserInfoUpdateConnectionState() {
            }

            public override void OnEnter() {
                // The recorded name lets the following UpdateBasicInfoConnectionState leave the
                // birthday out.
                state_machine.owner.current_state = "UserInfoUpdateConnectionState";
                GameSystem.scene_manager.ActiveLoadingIcon(true);

                UserSexAndBirthday l_user_sex_and_birthday = state_machine.owner.controller_.user_sex_and_birthday;
                API.UserUpdateAPI l_api = new API.UserUpdateAPI(state_machine);

                UserSexAndBirthday.SexAndBirthdayData l_sex_and_birthday = l_user_sex_and_birthday.sex_and_birthday_data;
                birthday_ = l_sex_and_birthday.year.ToString() + "-" +
                            l_sex_and_birthday.month.ToString("D2") + "-" +
                            l_sex_and_birthday.day.ToString("D2");
                l_api.UpdateSexAndBirthday(l_sex_and_birthday.sex, birthday_);

                state_machine.StartCoroutine(Request<BaseAPIRequest, API.TodayFortuneData>(l_api));
            }

            public override void OnExit() {
            }

            /// <summary>
            /// Replaces personal_info with what was sent, then checks the name, the combined
            /// face-eye id and the hair against the baseline. For example, an old face 12345600
            /// with eye 7 gives 12345607, and a new eye 8 gives 12345608, which triggers the
            /// basic-info update. With no difference it leaves the scene.
            /// </summary>
            protected override void RequestSuccess(BaseAPIResponse in_response) {
                base.RequestSuccess(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);

                CharacterMakeingController l_controller = state_machine.owner.controller_;
                UserSexAndBirthday.SexAndBirthdayData l_sex_and_birthday = l_controller.user_sex_and_birthday.sex_and_birthday_data;

                API.PersonalInfo l_personal_info = new API.PersonalInfo();
                l_personal_info.birthday = birthday_;
                l_personal_info.sex = l_sex_and_birthday.sex;
                GameSystem.user.personal_info = l_personal_info;

                // 名前、顔、目、髪に変更があれば基本情報更新へ.
                CharacterMakeingController.CharacterMakeingData l_character_makeing_data = l_controller.character_makeing_data;
                int l_face_and_eye_id = int.Parse(l_character_makeing_data.part_face_.ToString().Substring(0, 6) + l_character_makeing_data.part_eye_.ToString("D2"));
                int l_old_face_and_eye_id = int.Parse(l_controller.old_user_basic_info.faceId.ToString().Substring(0, 6) + l_controller.old_user_basic_info.eyeId.ToString("D2"));

                if (l_character_makeing_data.user_name_ != GameSystem.user.parameter.user_name ||
                    l_face_and_eye_id != l_old_face_and_eye_id ||
                    l_character_makeing_data.part_hair_ != l_controller.old_user_basic_info.hairId) {
                    state_machine.SetState<UpdateBasicInfoConnectionState>();
                } else {
                    l_controller.BasicInfoEditSceneChange();
                }
            }

            /// <summary>
            /// Only code 10002 gets a message text; other codes show the popup with an empty
            /// message. Closing returns to the sex and birthday panel for another try.
            /// </summary>
            protected override void RequestFailure(BaseAPIResponse in_response) {
                base.RequestFailure(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);

                string l_message = string.Empty;
                if (in_response.code == 10002) {
                    l_message = "不正な生年月日が入力されました。\n入力し直して下さい。";
                }

                GameSystem.popup_manager.SetPopup(
                    (int)PopupManager.PopupType.kChraracterMakeOneButton, (new Vector2(500, 250)),
                    true, false, l_message, null, null, null, false, 100, PopupClose);
            }

            private void PopupClose(int in_flag) {
                state_machine.SetState<UserSexAndBirthdaySelectState>();
            }
        }

        //==============================================================
        public class NcmbRegistConnectionState : FSM.StateMachine<CharacterMakeingState>.StateModule {
            public NcmbRegistConnectionState() {
            }

            /// <summary>
            /// When GameConfig.ObjectId is null, the request is skipped and RequestSuccess runs
            /// directly with a null response.
            /// </summary>
            public override void OnEnter() {
                GameSystem.scene_manager.ActiveLoadingIcon(true);

                state_machine.owner.current_state_ = "NcmbRegistConnectionState";

                API.NCMBRegistAPI l_api = new API.NCMBRegistAPI(state_machine);
                API.NCMBRegistAPI.PostParam l_ncmb_parameter = new API.NCMBRegistAPI.PostParam();
                l_ncmb_parameter.ncmbId = GameConfig.ObjectId;

                if(l_ncmb_parameter.ncmbId == null) {
                    RequestSuccess(null);
                    return;
                }

                l_api.SetPostParam(l_ncmb_parameter);
                state_machine.StartCoroutine(Request<API.NCMBRegistAPI.PostParam, BaseAPIResponse>(l_api));
            }

            public override void OnExit() {
                // Stops the request if the state is left while it is still running.
                RequestStop();
            }

            /// <summary>
            /// Success and failure both lead to EndState, so this registration never stops the new
            /// user from finishing.
            /// </summary>
            protected override void RequestSuccess(BaseAPIResponse in_response) {
                base.RequestSuccess(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);
                state_machine.SetState<EndState>();
            }

            protected override void RequestFailure(BaseAPIResponse in_response) {
                base.RequestFailure(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);
                state_machine.SetState<EndState>();
            }
        }

        //オーディオ設定取得.
        //==============================================================
        public class OptionLoadState : FSM.StateMachine<CharacterMakeingState>.StateModule {
            public OptionLoadState() {
            }

            /// <summary>
            /// Loads the user's options after account creation. Success moves on to registration.
            /// </summary>
            public override void OnEnter() {
                GameSystem.scene_manager.ActiveLoadingIcon(true);
                state_machine.owner.current_state_ = "OptionLoadState";

                API.OptionLoadAPI l_api = new API.OptionLoadAPI(state_machine);
                state_machine.StartCoroutine(Request<BaseAPIRequest, API.OptionData>(l_api));
            }

            //==================================================.
            public override void OnExit() {
                // Stops the request if the state is left before it finishes.
                RequestStop();
            }

            protected override void RequestSuccess(BaseAPIResponse in_response) {
                base.RequestSuccess(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);
                state_machine.SetState<NcmbRegistConnectionState>();
            }

            /// <summary>
            /// Every close of the error popup repeats the load; no close path leaves this state.
            /// </summary>
            protected override void RequestFailure(BaseAPIResponse in_response) {
                base.RequestFailure(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);
                DelegateFlag l_close_callback = new DelegateFlag((int in_code) => {
                    state_machine.SetState<OptionLoadState>();
                });

                API.ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, l_close_callback);
            }
        }

        public class NameInputState : FSM.StateMachine<CharacterMakeingState>.StateModule {
            private UserNameInput user_name_input_;
            /// <summary>
            /// Name held when the state was entered, restored by PushBackButton. It is assigned
            /// only when that name was not empty.
            /// </summary>
            private string old_user_name_ = string.Empty;

            /// <summary>
            /// Hides the parts area and shows the name area. With no name yet, the placeholder is
            /// shown and the small next button stays hidden. Otherwise next is shown and the
            /// current name is saved for cancelling. The keyboard opens at once through
            /// PushNameInputButton(0).
            /// </summary>
            public override void OnEnter() {
                CharacterMakeingController l_controller = state_machine.owner.controller_;

                state_machine.owner.current_state_ = "NameInputState";

                // 不要なオブジェクトの非表示.
                l_controller.change_of_clothes.gameObject.SetActive(false);
                l_controller.user_name_input.gameObject.SetActive(true);
                l_controller.user_name_input.input_area_collider.enabled = true;

                // 以前のを退避.
                // table取得.
                if (l_controller.character_makeing_data.user_name_ == string.Empty) {
                    l_controller.user_name_input.SetUserNameText(GameTextBank.GameTextList.GetTable("CharacterMake", "CHARACTER_MAKE_TEXT_12").text);
                    l_controller.SetSmallNextButton(false, PushOkButton);
                } else {
                    l_controller.SetSmallNextButton(true, PushOkButton);
                    old_user_name_ = l_controller.character_makeing_data.user_name_;
                }

                l_controller.SetBackButton(true, PushBackButton);
                l_controller.AvaterCenterZoom(true);
                l_controller.AvaterZoomOff();


                user_name_input_ = l_controller.user_name_input;
                user_name_input_.name_input_area_button.enabled = true;
                user_name_input_.move_animation.StartAnimation(1, null);

                user_name_input_.warning_popup_animarion.gameObject.SetActive(true);
                user_name_input_.warning_popup_animarion.StartAnimation(1, null);
            
                user_name_input_.name_input_area_button.SetDelegate(PushNameInputButton);
                user_name_input_.name_input_area_button.collider.enabled = true;
                PushNameInputButton(0);
            }

            /// <summary>
            /// Clears back and the large next button, undoes the centre zoom and removes the name
            /// button handler.
            /// </summary>
            public override void OnExit() {
                CharacterMakeingController l_controller = state_machine.owner.controller_;

                l_controller.SetBackButton(false, null);
                l_controller.SetNextButton(false, null);
                l_controller.AvaterCenterZoom(false);

                user_name_input_.name_input_area_button.SetDelegate(null);
            }

            //=================================================.
            private void PushOkButton(int in_flag) {
                // Accepts any non-empty typed text. The warning animates out, and only then is
                // next hidden and the hub entered. An empty input shows the CHARACTER_MAKE_TEXT_11
                // popup and stays here.
                string l_message = GameTextBank.GameTextList.GetTable("CharacterMake", "CHARACTER_MAKE_TEXT_11").text;

                if (user_name_input_.input_name != string.Empty) {
                    CharacterMakeingController l_controller = state_machine.owner.controller_;
                    UserNameInput l_user_name_input_ = l_controller.user_name_input;
                    l_user_name_input_.warning_popup_animarion.StartAnimation(0, (()=> {
                        user_name_input_.warning_popup_animarion.gameObject.SetActive(false);

                        l_controller.SetSmallNextButton(false, null);

                        state_machine.SetState<CharacterPartsTypeSelectState>();
                    }));


                } else {    // 何も入力されていないときに出現するポップアップ.
                    GameSystem.popup_manager.SetPopup(
                        (int)PopupManager.PopupType.kChraracterMakeOneButton, (new Vector2(500, 250)),
                        true, false, l_message, null, null, null, true, 100, null);
                }
            }

            //==================================================.
            private void PushBackButton(int in_flag) {
                // Registered users always get the saved name back. A new user with no saved name
                // returns to the placeholder and an empty name, and otherwise to the saved name.
                // The state changes after the warning animates out.
                CharacterMakeingController l_controller = state_machine.owner.controller_;

                l_controller.SetSmallNextButton(false, null);
                l_controller.SetBackButton(false, null);

                // 前に名前入れたやつを取得する.
                if (l_controller.IsCreatedUser() == true) {
                    l_controller.character_makeing_data.user_name_ = old_user_name_;
                    l_controller.user_name_input.SetUserNameText(old_user_name_);
                } else if (old_user_name_ == string.Empty) {
                    l_controller.user_name_input.SetUserNameText(GameTextBank.GameTextList.GetTable("CharacterMake", "CHARACTER_MAKE_TEXT_12").text);
                    l_controller.character_makeing_data.user_name_ = string.Empty;
                } else {
                    l_controller.user_name_input.SetUserNameText(old_user_name_);
                    l_controller.character_makeing_data.user_name_ = old_user_name_;
                }

                UserNameInput l_user_name_input_ = l_controller.user_name_input;
                l_user_name_input_.warning_popup_animarion.StartAnimation(0, (()=> {
                    user_name_input_.warning_popup_animarion.gameObject.SetActive(false);

                    state_machine.SetState<CharacterPartsTypeSelectState>();
                }));
            }


            //文字入力ボタン.
            private void PushNameInputButton(int in_flag) {
                // Raises the layer, which both result callbacks lower first. The input opens with
                // the current pending name.
                GameSystem.button_controller.NextLayer();

                CharacterMakeingController l_controller = state_machine.owner.controller_;
                user_name_input_.StartUserNameInput(l_controller.character_makeing_data.user_name_,
                                                    InputNameResult, InPictogramResult);
            }

            /// <summary>
            /// Shows the CHARACTER_MAKE_TEXT_10 popup. When it closes, the layer is raised again
            /// and the same text still goes through InputNameResult, which lowers it.
            /// </summary>
            private void InPictogramResult(string in_input_text) {
                GameSystem.button_controller.BackLayer();

                GameSystem.fade_controller.FadeOn();

                GameSystem.popup_manager.SetPopup(
                    (int)PopupManager.PopupType.kChraracterMakeOneButton, (new Vector2(600, 400)),
                    true, false, GameTextBank.GameTextList.GetTable("CharacterMake", "CHARACTER_MAKE_TEXT_10").text, null, null, null, true, 100, ((in_flag)=> {
                        GameSystem.button_controller.NextLayer();

                        GameSystem.fade_controller.FadeOff();

                        InputNameResult(in_input_text);
                    }));
            }

            /// <summary>
            /// An empty result restores the placeholder and hides next without touching the pending
            /// name. A result of only spaces or tabs shows a popup and changes nothing. Both paths
            /// return before back and next are re-registered.
            /// </summary>
            private void InputNameResult(string in_input_text) {
                GameSystem.button_controller.BackLayer();

                CharacterMakeingController l_controller = state_machine.owner.controller_;

                System.Action l_default_process = (()=> {
                    l_controller.SetSmallNextButton(false, null);

                    string defaultMesage = GameTextBank.GameTextList.GetTable("CharacterMake", "CHARACTER_MAKE_TEXT_12").text;
                    user_name_input_.SetUserNameText(defaultMesage);
                });

                if (in_input_text == string.Empty) {
                    l_default_process();
                    return;
                }

                // 空白文字あるいはTabのみかを確認
                if (IsSpaceOrTab(in_input_text) == true) {
                    GameSystem.button_controller.NextLayer();

                    GameSystem.fade_controller.FadeOn();

                    string l_message = GameTextBank.GameTextList.GetTable("CharacterMake", "CHARACTER_MAKE_TEXT_10").text;
                    GameSystem.popup_manager.SetPopup(
                        (int)PopupManager.PopupType.kChraracterMakeOneButton, (new Vector2(600, 400)),
                        true, false, l_message, null, null, null, true, 100, ((int in_flag) => {
                            GameSystem.button_controller.BackLayer();

                            GameSystem.fade_controller.FadeOff();
                        }));
                    return;
                }

                // 文字数
                System.Globalization.StringInfo l_str_count = new System.Globalization.StringInfo(in_input_text);
                // StringInfo.String is the same string, so this comparison always passes. Names
                // longer than 8 text elements are cut to 8 text elements.
                if (l_str_count.String.Length >= in_input_text.Length) {
                    // Length is counted in text elements, so a surrogate pair or combined sequence
                    // counts as one. For example, a 10-letter name "ABCDEFGHIJ" is stored and
                    // shown as "ABCDEFGH".
                    if (l_str_count.LengthInTextElements > 8) {
                        l_controller.character_makeing_data.user_name_ = l_str_count.SubstringByTextElements(0, 8);
                        user_name_input_.SetUserNameText(l_str_count.SubstringByTextElements(0, 8));
                    } else {
                        l_controller.character_makeing_data.user_name_ = in_input_text;
                        user_name_input_.SetUserNameText(in_input_text);
                    }
                } else {
                    l_default_process();
                }

                // Back and next get this state's handlers after any accepted name.
                l_controller.SetBackButton(true, PushBackButton);
                l_controller.SetSmallNextButton(true, PushOkButton);
            }

            // ホワイトスペースもしくは、Tabかどうか判定.
            private bool IsSpaceOrTab(string in_message) {
                // True only when every character is an ASCII space, the full-width space U+3000 or
                // a tab. For example, " \t" is true and " a" is false. An empty string also gives
                // true, but InputNameResult handles empty input before calling this.
                bool l_is_ok = true;

                foreach (char l_text in in_message) {
                    switch (l_text) {
                        case ' ':         // 通常Space.
                        case '　':        // 全角Space.
                        case '\t': {      // Tab.
                            break;
                        }

                        default: {
                            l_is_ok = false;
                            break;
                        }
                    }
                }

                return l_is_ok;
            }
        }
    }
}

/*
 * Runs the character-making scene. Initialize builds the question, clothes, name-input and
 * sex-selection panels from prefabs, then builds the sex-and-birthday panel separately. Every
 * panel gets this controller and starts hidden. The Set*Button methods wire the shared back, next,
 * small-next and sex-and-birthday buttons to delegates and slide them in or out. The avatar
 * texture comes from the character coordinator and can be zoomed by touch. The IsChange* methods
 * compare character_makeing_data_ against old_user_basic_info_ and GameSystem.user. ChangeScene
 * and OnDisable release panels, delegates, textures and BGM.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameTextBank;
using Academy.ArcanaBook;
using Academy.Common;
using Academy.UI;
using Academy.CharacterAvatar;
using API;
using Academy.Story;

namespace Academy.CharacterMakeing
{
    public class CharacterMakeingController : SceneControllerBase
    {
        /// <summary> 先生の質問 prefabs </summary>
        [SerializeField]
        private TeacherQuestion teacher_question_prefab_;
        [SerializeField]
        private ChangeOfClothes change_of_clothes_prefab_;
        [SerializeField]
        private UserNameInput user_name_input_prefab_;
        [SerializeField]
        private SelectSex select_sex_prefab_;
        [SerializeField]
        private UserSexAndBirthday user_sex_and_birthday_prefab_;
        [SerializeField]
        private DecisionButton back_button_;
        [SerializeField]
        private DecisionButton next_button_;
        [SerializeField]
        private DecisionButton sex_and_birthday_button_;
        [SerializeField]
        private DecisionButton small_next_button_;
        [SerializeField]
        private MoveCurveAnimation next_button_animation_;
        [SerializeField]
        private MoveCurveAnimation sex_and_birthday_animation_;
        [SerializeField]
        private MoveCurveAnimation small_next_animation_;
        [SerializeField]
        private MoveCurveAnimation back_button_animation_;
        [SerializeField]
        private UISprite next_sprite_;
        [SerializeField]
        private UISprite ok_sprite_;

        /// <summary>
        /// Inspector-assigned bundle of the avatar's coordinator, display texture, move and scale
        /// animations, and the touch button that triggers zooming.
        /// </summary>
        [System.Serializable]
        public class AvaterData
        {
            public CharacterCoordinator character_coordinator_;
            public UITexture texture_;
            public MoveCurveAnimation move_animation_;
            public AvatarData avater_data_;
            public DecisionButton avater_touch_;
            public ScaleCurveAnimation scale_animation_;
        }
        [SerializeField]
        private AvaterData avater_data_;
        [SerializeField]
        private CharacterMakeingState main_state_;
        [SerializeField]
        private BackRotation back_rotation_;
        [SerializeField]
        private CRISoundManager sound_manager_;
        [SerializeField]
        private AndroidBackKey android_back_key_;
        [SerializeField] private UISprite title_sprite_;
        [SerializeField]
        [Multiline]
        private string warning_text_ = string.Empty;
        /// <summary>
        /// Set true when a touch-triggered zoom starts and cleared by the AvaterZoomMoveEnd
        /// callback, so it stays true while the move animation runs. AvaterCenterZoom never changes
        /// it.
        /// </summary>
        private bool is_avater_move_ = false;
        private int need_amethyst_ = 0;
        /// <summary>
        /// Filled by CreateObject, so it holds every panel built in Initialize, including the
        /// sex-and-birthday panel. ChangeScene destroys everything listed here.
        /// </summary>
        private List<CharacterMakeingObjectBase> object_list_ = new List<CharacterMakeingObjectBase>();
        private CharacterMakeingData character_makeing_data_ = new CharacterMakeingData();
        /// <summary>
        /// Read by SetTitleSprite. Both SceneType values have an entry, so the error branch there
        /// is reached only if a value is added to the enum without a sprite name here.
        /// </summary>
        private Dictionary<SceneType, string> title_sprite_name_map_ = new Dictionary<SceneType, string>()
        {
            {SceneType.kCharacterMaking, "Charam_title"},
            {SceneType.kAvaterMaking, "other_title"},
        };
        /// <summary>
        /// Baseline values that IsChangeFace, IsChangeFaceOnly, IsChangeEye, IsChangeHair and
        /// IsChangeUserBirthday compare the edited data against.
        /// </summary>
        private OldUserBasicInfo old_user_basic_info_ = new OldUserBasicInfo();
        private BasicInfoEditRelayData relay_data_;

        public TeacherQuestion teacher_question { get; private set; }
        public SelectSex select_sex { get; private set; }
        public ChangeOfClothes change_of_clothes { get; private set; }
        public UserNameInput user_name_input { get; private set; }
        public UserSexAndBirthday user_sex_and_birthday { get; private set; }
        public AvaterData avater_data { get { return avater_data_; } }
        public CharacterMakeingState main_state { get { return main_state_; } }
        public CRISoundManager sound_manager { get { return sound_manager_; } }
        public AndroidBackKey android_back_key { get { return android_back_key_; } }
        public DecisionButton next_button { get { return next_button_; } }
        public string warning_text { get { return warning_text_; } }

        public bool is_avater_move { get { return is_avater_move_; } }
        public string native_token { get; set; }

        public OldUserBasicInfo old_user_basic_info { get { return old_user_basic_info_; } }
        public CharacterMakeingData character_makeing_data
        {
            get { return character_makeing_data_; }
            set { character_makeing_data_ = value; }
        }

        public bool is_avater_load { get; set; }
        public int need_amethyst { get{ return need_amethyst_; } set{ need_amethyst_ = value; } }

        public BasicInfoEditRelayData relay_data
        {
            get { return relay_data_; }
            set { relay_data_ = value; }
        }

        public enum SceneType
        {
            kCharacterMaking,
            kAvaterMaking,
        }

        /// <summary>
        /// Prefabsから各種オブジェクトの作成
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            PoolCreate(GetType().ToString(), this.gameObject, true);
            teacher_question = CreateObject(teacher_question_prefab_, transform);
            change_of_clothes = CreateObject(change_of_clothes_prefab_, transform);
            user_name_input = CreateObject(user_name_input_prefab_, transform);
            select_sex = CreateObject(select_sex_prefab_, transform);
            // Each listed panel gets a start depth one higher than the previous one, but
            // SetPanelDepth also counts up across the panel's own UIPanels. For example, a first
            // panel with two UIPanels takes depths 3 and 4, and the next panel then also starts at
            // 4.
            int select_sex_panel_depth = 3;
            foreach (var data in object_list_)
            {
                data.Preparation(this);
                data.SetPanelDepth(select_sex_panel_depth);
                data.Hide(CharacterMakeingObjectBase.HideStates.Hide);
                ++select_sex_panel_depth;
            }
            // Built after the loop, so this panel gets no depth from it and is prepared and hidden
            // on its own. CreateObject still adds it to object_list_, so ChangeScene tears it down
            // too.
            user_sex_and_birthday = CreateObject(user_sex_and_birthday_prefab_, transform);
            user_sex_and_birthday.Preparation(this);
            user_sex_and_birthday.Hide(CharacterMakeingObjectBase.HideStates.Hide);
            avater_data_.character_coordinator_.Init(false);
            back_rotation_.RotationStart();
        }

        public override void ChangeScene()
        {
            base.ChangeScene();
            main_state_ = null;
            // For each panel, delegates are cleared and Close drops its cached panels, buttons and
            // controller before the component is destroyed.
            for (int i = 0; i < object_list_.Count; i++)
            {
                object_list_[i].AllDelegateClear();
                object_list_[i].Close();
                Destroy(object_list_[i]);
            }
            this.AllDespown();
        }

        public void OnDisable()
        {

            // Each button's delegates are cleared and the field is nulled. The Set*Button methods
            // dereference these fields, so they must not be called after this runs.
            if (back_button_ != null)
            {
                back_button_.DelegateClear();
                back_button_ = null;
            }
            if (next_button_ != null)
            {
                next_button_.DelegateClear();
                next_button_ = null;
            }
            if (sex_and_birthday_button_ != null)
            {
                sex_and_birthday_button_.DelegateClear();
                sex_and_birthday_button_ = null;
            }
            if (small_next_button_ != null)
            {
                small_next_button_.DelegateClear();
                small_next_button_ = null;
            }
            if (avater_data_ != null)
            {
                if (avater_data_.texture_ != null)
                {
                    // Destroys the texture object itself before dropping the reference, since
                    // clearing mainTexture alone does not free it.
                    Destroy(avater_data_.texture_.mainTexture);
                    avater_data_.texture_.mainTexture = null;
                }
                if (avater_data_.avater_touch_ != null)
                {
                    avater_data_.avater_touch_.DelegateClear();
                    avater_data_.avater_touch_ = null;
                }
                if (avater_data.character_coordinator_ != null)
                {
                    avater_data.character_coordinator_.Dispose();
                    Destroy(avater_data.character_coordinator_);
                    avater_data.character_coordinator_ = null;
                    Debug.LogWarning("************* character_coordinator_.Dispose() !!! ***************");
                }
            }
            // Goes through the property before the backing field is nulled. Swapping these two
            // lines would dereference null.
            sound_manager.StopBGM(0);
            sound_manager_ = null;
        }

        /// <summary>
        /// Generic over the panel type, so callers get the concrete component back. Assigning
        /// transform.parent keeps the world transform, which can alter the local scale, so the
        /// scale is reset to one afterwards. Adding to object_list_ is what lets Initialize's loop
        /// and ChangeScene reach the object.
        /// </summary>
        public T CreateObject<T>(T prefab, Transform root) where T : CharacterMakeingObjectBase
        {
            var obj = Instantiate(prefab);
            obj.transform.parent = root;
            obj.transform.localScale = Vector3.one;
            object_list_.Add(obj);
            return obj;
        }

        /// <summary>
        /// This method has no yield, so DefalutAvatar runs at the call itself. Only MakeTex's work
        /// waits until the returned enumerator is run as a coroutine. in_make_finish is handed
        /// straight to MakeTex.
        /// </summary>
        public IEnumerator LoadAvaterResource(CharacterCoordinator.MakeFinish in_make_finish)
        {
            avater_data_.character_coordinator_.DefalutAvatar();
            return avater_data_.character_coordinator_.MakeTex(in_make_finish);
        }

        /// <summary>
        /// Same two-step pattern as LoadAvaterResource, but it selects CustomAvatar before building
        /// the texture.
        /// </summary>
        public IEnumerator LoadCurrentAvaterResource(CharacterCoordinator.MakeFinish in_make_finish)
        {
            avater_data_.character_coordinator_.CustomAvatar();
            return avater_data_.character_coordinator_.MakeTex(in_make_finish);
        }

        public IEnumerator LoadAvaterBind()
        {
            return avater_data_.character_coordinator_.LoadBind();
        }

        public void SetAvaterActive(bool in_active)
        {
            avater_data.texture_.gameObject.SetActive(in_active);
        }

        public void SetAvaterPosition(float in_x, float in_y)
        {
            this.avater_data.texture_.transform.localPosition = new Vector3(in_x, in_y, 0f);
        }

        /// <summary>
        /// Sets the transform scale with z fixed at 0. SetAvaterScale instead changes the widget's
        /// pixel dimensions.
        /// </summary>
        public void SetAvaterLoaclScale(float in_w, float in_h)
        {
            avater_data.texture_.transform.localScale = new Vector3(in_w, in_h, 0f);
        }

        public void SetAvaterScale(int in_w, int in_h)
        {
            avater_data.texture_.SetDimensions(in_w, in_h);
        }

        public void SetBackButton(bool in_active, ButtonTemplate.DelegateFlag in_method = null)
        {
            // Also points the Android back key at this button's OnClick, so the hardware key and
            // the on-screen button trigger the same delegate.
            android_back_key_.SetSendMessageObject(back_button_.gameObject, "OnClick");
            back_button_.SetDelegate(in_method);
            // Animation index 1 slides the button in when active and index 0 hides it. The same
            // mapping is used by every Set*Button method.
            back_button_animation_.StartAnimation(!in_active ? 0 : 1, null);
        }

        public void SetNextButton(bool in_active,ButtonTemplate.DelegateFlag in_method = null,bool in_gray=false)
        {
            next_button_.SetDelegate(in_method);
            next_button_animation_.StartAnimation(!in_active ? 0 : 1, null);
            // Grayed means the alternate sprite plus a disabled collider, so the button stays
            // visible but cannot be tapped.
            if (in_gray)
            {
                next_sprite_.spriteName = "Charam_btn_01";
                next_button_.collider.enabled = false;
            }
            else
            {
                next_sprite_.spriteName = "Charam_btn_00";
                next_button_.collider.enabled = true;
            }
        }

        public void SetSmallNextButton(bool in_active,ButtonTemplate.DelegateFlag in_method = null,bool in_gray=false,bool in_no_change=false)
        {
            small_next_button_.SetDelegate(in_method);
            small_next_animation_.StartAnimation(!in_active ? 0 : 1, null);

            // in_no_change keeps whatever sprite is current. Unlike SetNextButton, graying here
            // only swaps the sprite and leaves the collider enabled.
            if (!in_no_change)
            {
                if (in_gray)
                {
                    ok_sprite_.spriteName = "charam_btn_03";
                }
                else
                {
                    ok_sprite_.spriteName = "charam_btn_02";
                }
            }
        }

        public void SetSexAndBirthdayButton(bool in_active,ButtonTemplate.DelegateFlag in_method = null)
        {
            sex_and_birthday_button_.SetDelegate(in_method);
            sex_and_birthday_animation_.StartAnimation(!in_active ? 0 : 1, null);
        }

        /// <summary>
        /// 自キャラの画像をズームしたり元に戻したり
        /// </summary>
        public void AvaterCenterZoom(bool in_is_zoom)
        {
            // Zooming uses scale animation 1 with move animation 3, and restoring uses scale 0
            // with move 1. No completion callback is passed, so is_avater_move_ is untouched.
            if (in_is_zoom)
            {
                avater_data.scale_animation_.PlayScaleAimation(1, null, 0f);
                avater_data.move_animation_.StartAnimation(3, null);
            }
            else
            {
                avater_data.scale_animation_.PlayScaleAimation(0, null, 0f);
                avater_data.move_animation_.StartAnimation(1, null);
            }
        }

        /// <summary>
        /// Touch handler installed by AvaterZoomOn(0). Flag 0 zooms in with move animation 2 and
        /// other values zoom out with move 1. return_flag is set to the opposite value after each
        /// call (1 after zooming in, 0 after zooming out).
        /// </summary>
        private void AvaterZoom(int in_flag)
        {
            is_avater_move_ = true;
            if (in_flag == 0)
            {
                avater_data_.scale_animation_.PlayScaleAimation(1, null, 0f);
                avater_data_.move_animation_.StartAnimation(2, AvaterZoomMoveEnd);
                avater_data_.avater_touch_.return_flag = 1;
            }
            else
            {
                avater_data_.scale_animation_.PlayScaleAimation(0, null, 0f);
                avater_data_.move_animation_.StartAnimation(1, AvaterZoomMoveEnd);
                avater_data_.avater_touch_.return_flag = 0;
            }
        }

        /// <summary>
        /// Identical to AvaterZoom except that zooming in uses move animation 4. It is installed by
        /// AvaterZoomOn(1).
        /// </summary>
        private void PartsTypeSelectAvaterZoom(int in_flag)
        {
            is_avater_move_ = true;
            if (in_flag == 0)
            {
                avater_data_.scale_animation_.PlayScaleAimation(1, null, 0f);
                avater_data_.move_animation_.StartAnimation(4, AvaterZoomMoveEnd);
                avater_data_.avater_touch_.return_flag = 1;
            }
            else
            {
                avater_data_.scale_animation_.PlayScaleAimation(0, null, 0f);
                avater_data_.move_animation_.StartAnimation(1, AvaterZoomMoveEnd);
                avater_data_.avater_touch_.return_flag = 0;
            }
        }

        private void AvaterZoomMoveEnd()
        {
            is_avater_move_ = false;
        }


        /// <summary>
        /// 中央で画像をズームできる様にする
        /// </summary>
        /// <param name="in_zoom_type"></param>
        public void AvaterZoomOn(int in_zoom_type=0)
        {
            // Only types 0 and 1 install a handler. Any other value leaves the touch button's
            // current delegate in place.
            switch (in_zoom_type)
            {
                case 0:
                    avater_data_.avater_touch_.SetDelegate(AvaterZoom);
                    break;
                case 1:
                    avater_data_.avater_touch_.SetDelegate(PartsTypeSelectAvaterZoom);
                    break;
            }
        }

        public void AvaterZoomOff()
        {
            avater_data_.avater_touch_.SetDelegate(null);
        }

        /// <summary>
        /// ボタンのアトラス取得
        /// </summary>
        /// <returns></returns>
        public IEnumerator LoadAtlas()
        {
            // FindObjectsOfType returns only active objects, so sprites on inactive objects are
            // skipped. The single yield lets this be started as a coroutine.
            List<UISprite> active_ui_sprites = new List<UISprite>(FindObjectsOfType<UISprite>());

            foreach (var ui_sprite in active_ui_sprites.FindAll( _ => _.atlas == null))
            {
                ui_sprite.SetAtlasFromName();
            }

            yield return 0;
        }

        /// <summary>
        /// グリモワールの番号をチェックして最初の開始番号のデータなら削除
        /// </summary>
        /// <param name="code">グリモワールの番号</param>
        public void ClearStoryData(int code)
        {
            // Only the four listed codes clear the story and grimoire data and reset the story
            // auto speed to -1. Any other code does nothing.
            switch (code)
            {
                case 20111:
                case 20112:
                case 20113:
                case 20041:
                    StoryExternalData.Instance.ClearData();
                    GurimoireExternalData.Instance.ClearData();
                    AppGameData.temporary.story_auto_speed_ = -1;
                    break;
            }
        }

        public void SetTitleSprite(SceneType in_type)
        {
            if(title_sprite_name_map_.ContainsKey(in_type))
            {
                title_sprite_.spriteName = title_sprite_name_map_[in_type];
                title_sprite_.MakePixelPerfect();
            }
            else
            {
                Debug.LogError("TitleSpriteName Error");
            }
        }

        public bool IsCreatedUser()
        {
            // A user id above zero is taken to mean the account already exists.
            return GameSystem.user.parameter.user_id > 0 ? true : false;
        }
        public bool IsUserBasicInfoChange()
        {
            // IsChangeFace already folds in the eye id, and IsChangeEye checks the eye alone, so
            // an eye-only edit satisfies both.
            if (IsChangeName() || IsChangeFace() || IsChangeHair() || IsChangeEye() || IsChangeUserBirthday(user_sex_and_birthday.sex_and_birthday_data) || IsFirstBirthdayChange())
            {
                return true;
            }
            return false;
        }

        //誕生日の初期値ありか判定
        public bool IsFirstBirthdayChange()
        {
            UserSexAndBirthday.SexAndBirthdayData sex_and_birthday = user_sex_and_birthday.sex_and_birthday_data;
            // A -1 in any date field means the birthday was not fully entered, and that never
            // counts as a change.
            if (sex_and_birthday.year == -1 ||
               sex_and_birthday.month == -1 ||
               sex_and_birthday.day == -1)
            {
                return false;
            }
            //ユーザー情報を持っているなら誕生日もはいっている
            if (GameSystem.user.personal_info != null && GameSystem.user.personal_info.birthday != null)
            {
                return false;
            }
            return true;
        }

        public bool IsChangeName()
        {
            return character_makeing_data_.user_name_ != GameSystem.user.parameter.user_name ? true : false;
        }

        public bool IsChangeFace()
        {
            // Keeps the first six digits of the face id and appends the eye id padded to two
            // digits. For example, face 12345600 with eye 7 gives 12345607. A face id with fewer
            // than six digits makes Substring throw.
            int now_face = int.Parse(character_makeing_data_.part_face_.ToString().Substring(0, 6) + character_makeing_data_.part_eye_.ToString("D2"));
            int old_face = int.Parse(old_user_basic_info.faceId.ToString().Substring(0, 6) + old_user_basic_info.eyeId.ToString("D2"));
            return !(now_face == old_face);
        }

        public bool IsChangeFaceOnly()
        {
            // Replaces everything after the first six digits with 00. For example, 12345607
            // becomes 12345600, which is then compared with the stored faceId.
            int now_face = int.Parse(character_makeing_data_.part_face_.ToString().Substring(0, 6) + "00");
            return !(now_face == old_user_basic_info.faceId);
        }

        public bool IsChangeEye()
        {
            return !(character_makeing_data.part_eye_ == old_user_basic_info_.eyeId);
        }


        public bool IsChangeHair()
        {
            return !(character_makeing_data_.part_hair_ == old_user_basic_info.hairId);
        }

        public bool IsChangeUserBirthday(UserSexAndBirthday.SexAndBirthdayData in_birthday)
        {
            // Returns false for an incomplete entry or a missing old birthday. Otherwise the
            // stored string must match yyyy-MM-dd exactly or ParseExact throws.
            if (in_birthday.year == -1 || in_birthday.month == -1 || in_birthday.day == -1)
            {
                return false;
            }
            if (old_user_basic_info_.birthday == null)
            {
                return false;
            }
            System.DateTime old_birthday = System.DateTime.ParseExact(old_user_basic_info_.birthday, "yyyy-MM-dd", null);
            return !(old_birthday.Year == in_birthday.year && old_birthday.Month == in_birthday.month && old_birthday.Day == in_birthday.day);
        }

        public void BasicInfoEditSceneChange()
        {
            // relay_data must be set before this is called. Profile is sent relay data pointing
            // back to MyRoom, ClassRoom and MyRecord get relay data built with true, and every
            // other scene gets null.
            switch (relay_data.next_scene_name)
            {
                case SceneName.Profile:
                    GameSystem.scene_manager.NextScene((int)relay_data.next_scene_name, true, true, new ProfileRelayData(SceneName.MyRoom));
                    break;
                case SceneName.ClassRoom:
                    GameSystem.scene_manager.NextScene((int)relay_data.next_scene_name, true, true, new ClassRoomRelayData(true));
                    break;
                case SceneName.MyRecord:
                    GameSystem.scene_manager.NextScene((int)relay_data.next_scene_name, true, true, new MyRecodRelayData(true));
                    break;
                default:
                    GameSystem.scene_manager.NextScene((int)relay_data.next_scene_name, true, true, null);
                    break;
            }
        }

        public void ResetBirthDay()
        {
            // Reads from GameSystem.user.personal_info, not old_user_basic_info_, so personal_info
            // and its birthday must be non-null. Both the stored data and the three pull-downs are
            // reset so they agree.
            System.DateTime old_birthday = System.DateTime.ParseExact(GameSystem.user.personal_info.birthday, "yyyy-MM-dd", null);
            user_sex_and_birthday.sex_and_birthday_data.year = old_birthday.Year;
            user_sex_and_birthday.sex_and_birthday_data.month = old_birthday.Month;
            user_sex_and_birthday.sex_and_birthday_data.day = old_birthday.Day;
            user_sex_and_birthday.birthday_input.ResetYearPullDown(old_birthday.Year);
            user_sex_and_birthday.birthday_input.ResetMonthPullDown(old_birthday.Month);
            user_sex_and_birthday.birthday_input.ResetDayPullDown(old_birthday.Day);
        }

        /// <summary>
        /// The user's in-progress choices, edited by the panels and compared by the IsChange*
        /// methods.
        /// </summary>
        public class CharacterMakeingData
        {
            public string user_name_ = string.Empty;
            public int part_hair_ = 0;
            public int part_face_ = 0;
            public int part_eye_ = 0;
        }

        public class OldUserBasicInfo : UpdateBasicInfoAPI.PostParam
        {
            public int eyeId = 0;
        }

        public enum SexType
        {
            kMan = 1,
            kWoman = 2,
        }
    }
}

/*
 * Shows the user's profile panel inside the character detail view: rank and point labels, class
 * icons, degree titles, birthday and sex, and buttons for the fortune, birthday entry and birthday
 * change. Initialize places the panel and adds an amethyst balloon on the birthday change button.
 * StartUserProfile fills the labels from the passed data and the global user, slides the panel in,
 * and wires the button callbacks only when the left slide ends. UpdateProfile refreshes the
 * birthday part after personal info changes, and CloseUserProfiel slides the panel out and
 * deactivates it.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Academy
{
    public class UserProfile : CharacterDetail.CharacterDetailBase
    {
        #region SerializeField
        [SerializeField]
        private UILabel year_label_;
        [SerializeField]
        private UILabel month_label_;
        [SerializeField]
        private UILabel day_label_;
        [SerializeField]
        private UILabel sex_lable_;
        [SerializeField]
        private List<UnityEngine.GameObject> birthday_object_ = new List<UnityEngine.GameObject>();

        [SerializeField]
        private UILabel class_ranking_label_;
        [SerializeField]
        private UILabel class_point_label_;
        [SerializeField]
        private UILabel private_ranking_label_;
        [SerializeField]
        private UILabel private_point_label_;
        [SerializeField]
        private UILabel class_number_label_;
        [SerializeField]
        private UISprite class_icon_frame_;
        [SerializeField]
        private UISprite class_icon_color_;
        [SerializeField]
        private UISprite class_rank_icon_;

        [SerializeField]
        private UI.DecisionButton birthday_button_;
        [SerializeField]
        private UI.DecisionButton today_fortune_button_;
        [SerializeField]
        private UI.DecisionButton birthday_change_button_;

        [SerializeField]
        private List<UI.DecisionButton> degree_button_list_ = new List<UI.DecisionButton>();
        [SerializeField]
        private List<UILabel> degree_label_list_ = new List<UILabel>();

        [SerializeField]
        private Transform daily_divination_obj_;
        [SerializeField]
        private UITexture bg_texture_;
        [SerializeField]
        private Common.AmethystBallon amethyst_ballon_prefab_;

        [SerializeField]
        private CharacterDetail.CharacterDetailUICenterOnChild center_;
        [SerializeField]
        private UI.ButtonTemplate swipe_left_;
        [SerializeField]
        private UI.ButtonTemplate swipe_right_;
        [SerializeField]
        private Common.MoveCurveAnimation left_move_animation_;
        [SerializeField]
        private Common.MoveCurveAnimation right_move_animation_;
        [SerializeField]
        private CharacterDetail.FavoriteArcanaController favorite_arcana_controller_;
        #endregion

        /// <summary>
        /// Created with the component; Awake gives it the transform it creates from.
        /// </summary>
        private DailyDivination.DailyDivination daily_divination_ = new DailyDivination.DailyDivination();

        #region public properties

        public DailyDivination.DailyDivination daily_divination { get { return daily_divination_; } }

        public UITexture bg_texture { get { return bg_texture_; } set { bg_texture_ = value; } }

        public UI.DecisionButton birthday_button { get { return birthday_button_; } }

        public UI.DecisionButton today_fortune_button { get { return today_fortune_button_; } }

        public Common.AmethystBallon amethyst_ballon { get; private set; }
        #endregion
        #region CharacterDetailBase functions

        public override void Initialize()
        {
            // Fixed local placement and unit scale. The balloon is then parented to the birthday
            // change button at a fixed offset.
            transform.localPosition = new Vector3(-440, -60, 0);
            transform.localScale = Vector3.one;
            amethyst_ballon = Instantiate(amethyst_ballon_prefab_);
            Transform amethyst_ballon_obj = amethyst_ballon.transform;
            amethyst_ballon_obj.parent = birthday_change_button_.transform;
            amethyst_ballon_obj.localPosition = new Vector3(110, 46, 0);
            amethyst_ballon_obj.localScale = Vector3.one;
        }

        public override void Release()
        {
        }
        #endregion

        public class UserProfileData
        {
            public int user_id;
            public int class_color;
            public int class_number;
            public int class_rank_type;
            public string birthday;
            public int sex;

            public int class_rank;
            public long class_point;
            public int private_rank;
            public int private_point;

            public string introduction;

            public int dispPrivateRank;
            public int dispClassRank;
            public int maxPrivateRank;
            public int maxClassRank;
        }

        public void StartUserProfile(UserProfileData in_profile_data, UI.ButtonTemplate.DelegateFlag in_today_fortune, UI.ButtonTemplate.DelegateFlag in_ok_button, UI.ButtonTemplate.DelegateFlag in_birthday_change, System.Action in_end, API.ClassMateData in_class_mate_data)
        {
            gameObject.SetActive(true);
            // The three buttons are taken out of their layer during the slide. ResetLayer returns
            // them, and their delegates are set, only in the completion callback of the left
            // animation.
            birthday_button_.OutLayer();
            today_fortune_button_.OutLayer();
            birthday_change_button_.OutLayer();
            // Degree slots follow the label list, so degree_id needs at least as many entries as
            // there are labels. An id of -1 clears that slot's label.
            for (int i = 0; i < degree_label_list_.Count; i++)
            {
                if (GameSystem.user.parameter.degree_list.degree_id[i] == -1)
                {
                    UpdateDegreeName(i, string.Empty);
                    continue;
                }
                Academy.GameData.DegreeData degree_data = GameSystem.degree_list_data.GetDegreeData(GameSystem.user.parameter.degree_list.degree_id[i]);
                
                UpdateDegreeName(i, degree_data.name);
            }
            // With personal info registered, the fortune button replaces the birthday entry
            // button, the change button moves to (0, -100), and sex and birthday are shown.
            // Otherwise the birthday labels are hidden and the change button keeps its position.
            if (GameSystem.user.IsRegisteredUserPersonalInfo())
            {
                birthday_button_.gameObject.SetActive(false);
                today_fortune_button_.gameObject.SetActive(true);
                birthday_change_button_.gameObject.SetActive(true);
                birthday_change_button_.transform.localPosition = new Vector3(0.0f, -100.0f, 0.0f);
                // A sex value of 1 selects CHARACTER_MAKE_TEXT_15; any other value selects
                // CHARACTER_MAKE_TEXT_16.
                sex_lable_.text = GameSystem.user.personal_info.sex == 1 ? GameTextBank.GameTextList.GetTable("CharacterMake", "CHARACTER_MAKE_TEXT_15").text : GameTextBank.GameTextList.GetTable("CharacterMake", "CHARACTER_MAKE_TEXT_16").text;
                UpdateBirthday();
                SetBirthdayLabelObject(true);
            }
            else
            {
                birthday_button_.gameObject.SetActive(true);
                today_fortune_button_.gameObject.SetActive(false);
                birthday_change_button_.gameObject.SetActive(true);
                SetBirthdayLabelObject(false);
            }

            // Display ranks of 0 or below show as "-"; others show with thousands grouping.
            class_ranking_label_.text = in_profile_data.dispClassRank > 0 ? in_profile_data.dispClassRank.ToString("#,0") : "-";
            class_point_label_.text = in_profile_data.class_point.ToString("#,0");
            private_ranking_label_.text = in_profile_data.dispPrivateRank > 0 ? in_profile_data.dispPrivateRank.ToString("#,0") : "-";
            private_point_label_.text = in_profile_data.private_point.ToString("#,0") + "pt";
            class_number_label_.text = in_profile_data.class_number.ToString("#,0") + GameTextBank.GameTextList.GetTable("ClassRoom", "CLASS_ROOM_TEXT_03").text;
            // The rank type is shifted to zero-based and padded to two digits: type 3 gives
            // classroom_rankIcon02 and classroom_classcolor_frame_02, and class color 5 gives
            // classcolor_005.
            class_rank_icon_.spriteName = "classroom_rankIcon" + (in_profile_data.class_rank_type - 1).ToString("D2");
            // NGUI's MakePixelPerfect resizes the icon to the native size of its new sprite.
            class_rank_icon_.MakePixelPerfect();
            class_icon_color_.spriteName = "classcolor_" + in_profile_data.class_color.ToString("D3");
            class_icon_frame_.spriteName = "classroom_classcolor_frame_" + (in_profile_data.class_rank_type - 1).ToString("D2");
            // Both halves slide to position 1, but only the end of the left animation hands
            // control back through in_end.
            left_move_animation_.StartAnimation(1, () =>
            {
                birthday_button_.SetDelegate(in_ok_button);
                birthday_button_.ResetLayer();
                today_fortune_button_.SetDelegate(in_today_fortune);
                today_fortune_button_.ResetLayer();
                birthday_change_button_.SetDelegate(in_birthday_change);
                birthday_change_button_.ResetLayer();
                if (in_end != null) in_end();
            });
            right_move_animation_.StartAnimation(1, null);
            favorite_arcana_controller_.CreateFavoriteArcana(in_class_mate_data);
        }

        public void UpdateProfile()
        {
            // Unlike StartUserProfile, this neither moves the change button nor touches it when
            // personal info is missing, and it sets no delegates.
            if (GameSystem.user.IsRegisteredUserPersonalInfo())
            {
                birthday_button_.gameObject.SetActive(false);
                today_fortune_button_.gameObject.SetActive(true);
                birthday_change_button_.gameObject.SetActive(true);
                UpdateBirthday();
                sex_lable_.text = GameSystem.user.personal_info.sex == 1 ? GameTextBank.GameTextList.GetTable("CharacterMake", "CHARACTER_MAKE_TEXT_15").text : GameTextBank.GameTextList.GetTable("CharacterMake", "CHARACTER_MAKE_TEXT_16").text;
                SetBirthdayLabelObject(true);
            }
            else
            {
                birthday_button_.gameObject.SetActive(true);
                today_fortune_button_.gameObject.SetActive(false);
                SetBirthdayLabelObject(false);
            }
        }

        public void CloseUserProfiel(System.Action in_end = null)
        {
            // Once the left slide back to 0 finishes, in_end runs first and the object is
            // deactivated after it.
            System.Action action = () =>
            {
                if (in_end != null) in_end();
                gameObject.SetActive(false);
            };
            left_move_animation_.StartAnimation(0, action);
            right_move_animation_.StartAnimation(0, null);
        }

        public void SetDegreeButton(UI.ButtonTemplate.DelegateFlag in_push)
        {
            for (int i = 0; i < degree_button_list_.Count; i++)
            {
                // return_flag carries the button's index, so one shared handler can tell which
                // degree slot was pressed.
                degree_button_list_[i].return_flag = i;
                degree_button_list_[i].SetDelegate(in_push);
                degree_button_list_[i].ResetLayer();
            }
        }

        public void UpdateDegreeName(int in_num, string in_degree_name)
        {
            // The text is always white, and in_num must be within the label list.
            Common.Utility.SetTextAndColor(degree_label_list_[in_num], in_degree_name, Color.white, false);
        }

        private void SetBirthdayLabelObject(bool in_active)
        {
            foreach (GameObject obj in birthday_object_)
            {
                obj.SetActive(in_active);
            }
        }

        private void UpdateBirthday()
        {
            // The birthday string must match yyyy-MM-dd or ParseExact throws FormatException. The
            // parts print without zero padding, so a month of 01 shows as 1.
            System.DateTime date = System.DateTime.ParseExact(GameSystem.user.personal_info.birthday, "yyyy-MM-dd", null);
            year_label_.text = date.Year.ToString();
            month_label_.text = date.Month.ToString();
            day_label_.text = date.Day.ToString();
        }

        public CharacterDetail.CharacterDetailUICenterOnChild center { get { return center_; } }
        public UI.ButtonTemplate swipe_left { get { return swipe_left_; } }
        public UI.ButtonTemplate swipe_right { get { return swipe_right_; } }

        void Awake()
        {
            // Passes the serialized transform to the divination object as the prefab it creates
            // from.
            daily_divination_.create_prefab_ = daily_divination_obj_;
        }

        void OnDestroy()
        {
            year_label_ = null;
            month_label_ = null;
            day_label_ = null;
            sex_lable_ = null;
            class_ranking_label_ = null;
            class_point_label_ = null;
            private_ranking_label_ = null;
            private_point_label_ = null;
            class_number_label_ = null;
            class_icon_frame_ = null;
            class_icon_color_ = null;
            class_rank_icon_ = null;
            // Each button's delegate is cleared with DelegateClear before the field is nulled. The
            // degree buttons are cleared too, but their list is kept.
            if (birthday_button_ != null)
            {
                birthday_button_.DelegateClear();
                birthday_button_ = null;
            }
            if (birthday_object_ != null)
            {
                birthday_object_.Clear();
                birthday_object_ = null;
            }
            if (today_fortune_button_ != null)
            {
                today_fortune_button_.DelegateClear();
                today_fortune_button_ = null;
            }
            if (birthday_change_button_ != null)
            {
                birthday_change_button_.DelegateClear();
                birthday_change_button_ = null;
            }
            if (degree_button_list_ != null)
            {
                foreach (UI.DecisionButton button in degree_button_list_)
                {
                    button.DelegateClear();
                }
            }
        }
    }
}

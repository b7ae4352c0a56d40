/*
 * Builds and drives a character detail screen in which a profile page (own or friend) and an
 * avatar page sit side by side and are switched by swiping or by arrow buttons. Initialize must
 * run first: it creates every sub-view, and the loading, page and swipe methods all use them.
 * StartCharacterDetail then stores the viewed user and the caller's callbacks and hands control to
 * the CharacterDetailState machine. Page changes go through SelectPage, which moves both the
 * avatar drag target and the centered page. Every frame, Update runs the swipe handler chosen by
 * SwitchSwipeMode, which moves the avatar and background layers in proportion to the swipe root.
 */
using UnityEngine;
using System.Collections;

namespace Academy.CharacterDetail
{
    public class CharacterDetailController : MonoBehaviour
    {
        [SerializeField]
        Academy.Common.ZoomObjectController zoom_object_ctr_prefab_;

        [SerializeField]
        ProfileWindow profile_window_prefab_;

        [SerializeField]
        UserProfile user_prfile_prefab_;

        [SerializeField]
        Academy.CharacterMakeing.UserSexAndBirthday user_sex_and_birthday_prefab_;

        [SerializeField]
        FriendProfile friend_profile_prefab_;

        [SerializeField]
        CharacterDetailAvater character_detail_avater_prefab_;

        [SerializeField]
        DegreeController degree_controller_prefab_;

        [SerializeField]
        Academy.Common.PageNumList page_num_prefab_;

        /// <summary>
        /// State machine that StartCharacterDetail switches into its initialization state once all
        /// inputs are stored.
        /// </summary>
        [SerializeField]
        CharacterDetailState detail_state_;

        [SerializeField]
        UILabel user_name_label_;

        [SerializeField]
        Academy.Common.SetBinderTexture binder_texture_;

        [SerializeField]
        UITexture bg_texture_;

        [SerializeField]
        Academy.Common.SetBinderTexture user_profile_bg_;

        [SerializeField]
        UIPanel name_panel_;

        [SerializeField]
        UILabel user_degree_label_;

        /// <summary>
        /// Background layer that the swipe handlers move in proportion to the swipe root.
        /// </summary>
        [SerializeField]
        CharacterDetailUICenterOnChild bg_center_;

        /// <summary>
        /// Root that the profile pages are parented to; its x position is the input the swipe
        /// handlers scale for the avatar and background layers.
        /// </summary>
        [SerializeField]
        CharacterDetailUICenterOnChild swipe_root_center_;

        public Academy.Common.ZoomObjectController zoom_object_ctr { get; private set; }

        /// <summary>
        /// Set by SwitchSwipeMode and passed to the swipe handler every frame; only SwipeUser uses
        /// it, to decide whether the profile window may show.
        /// </summary>
        bool can_profile_window_;

        public ProfileWindow profile_window { get; private set; }

        public UserProfile user_profile { get; private set; }

        public DegreeController degree_controller { get; private set; }

        public Academy.CharacterMakeing.UserSexAndBirthday user_sex_and_birthday { get; private set; }

        public FriendProfile friend_profile { get; private set; }

        public Academy.Common.PageNumList page_num { get; private set; }

        public CharacterDetailAvater character_detail_avater { get; private set; }

        public int user_id { get; private set; }

        public API.ClassMateData character_detail_data { get; set; }

        public CharacterDetailEndDelegate end_call { get; set; }

        public CharacterDetailEndDelegate push_private_ranking { get; private set; }

        public CharacterDetailEndDelegate push_back_button { get; private set; }

        public UILabel user_name_label { get { return user_name_label_; } }

        public UILabel user_degree_label { get { return user_degree_label_; } }

        public UITexture bg_texture { get { return bg_texture_; } }

        public CharacterDetailUICenterOnChild swipe_root_center { get { return swipe_root_center_; } }

        public bool is_first_avater_load { get; set; }
        
        /// <summary>
        /// Bounds for the avatar drag target's x in SelectPage: page 0 maps to DRAG_MAX and page 1
        /// to DRAG_MIN.
        /// </summary>
        public readonly int DRAG_MIN = 0;

        public readonly int DRAG_MAX = 100;

        public bool is_class { get; private set; }

        public bool is_profile { get; private set; }

        public System.Action start_call { get; private set; }

        public bool is_friend_request { get; set; }

        public void Initialize()
        {
            // The profile must exist before the profile window, because the window is parented
            // under the profile's "Left" child.
            zoom_object_ctr = CreateObject(zoom_object_ctr_prefab_, transform);
            user_profile = CreateObject(user_prfile_prefab_, swipe_root_center_.transform);
            user_profile.gameObject.SetActive(false);
            user_profile.transform.localPosition = new Vector3(0.0f, -60f, 0.0f);
            profile_window = CreateObject(profile_window_prefab_, user_profile.transform.FindChild("Left"));
            degree_controller = CreateObject(degree_controller_prefab_, transform);
            degree_controller.gameObject.SetActive(false);
            friend_profile = CreateObject(friend_profile_prefab_, swipe_root_center_.transform);
            friend_profile.gameObject.SetActive(false);

            // ページ切り替え用の部品作成
            page_num = (Academy.Common.PageNumList)GameObject.Instantiate(page_num_prefab_);
            page_num.transform.parent = transform;
            page_num.transform.localScale = Vector3.one;
            page_num.transform.localPosition = Vector3.zero;
            // Two pages; starting on page_count - 1 (page 1) matches ResetPage's default page.
            page_num.Initialize(2);
            page_num.SetPageNum(page_num.page_count - 1, false);
            page_num.SetArrowDelegate(OnSelectLeftArrowButton, OnSelectRightArrowButton);
            page_num.IconSpriteSet(3);
            page_num.gameObject.SetActive(false);
            page_num.GetComponent<UIPanel>().depth = 4;

            character_detail_avater = CreateObject(character_detail_avater_prefab_, transform);

            // All four swipe handles drag the same target as the avatar, so a swipe on either
            // profile also moves the avatar drag position.
            friend_profile.swipe_left.GetComponent<UIDragObject>().target = character_detail_avater.drag_obj.target;
            friend_profile.swipe_right.GetComponent<UIDragObject>().target = character_detail_avater.drag_obj.target;
            user_profile.swipe_left.GetComponent<UIDragObject>().target = character_detail_avater.drag_obj.target;
            user_profile.swipe_right.GetComponent<UIDragObject>().target = character_detail_avater.drag_obj.target;

            API.PersonalInfo p = GameSystem.user.personal_info;
            // The sex and birthday entry view is only created when there is no personal info or no
            // birthday yet; it starts hidden and 650 units to the left.
            if (p == null || string.IsNullOrEmpty(p.birthday))
            {
                user_sex_and_birthday = (Academy.CharacterMakeing.UserSexAndBirthday)GameObject.Instantiate(user_sex_and_birthday_prefab_);
                user_sex_and_birthday.transform.parent = transform;
                user_sex_and_birthday.transform.localScale = Vector3.one;
                user_sex_and_birthday.transform.localPosition = new Vector3(-650f, 0f, 0);
                user_sex_and_birthday.Preparation(null);
                user_sex_and_birthday.Hide(Academy.CharacterMakeing.CharacterMakeingObjectBase.HideStates.Hide);
            }

            // Cleared elsewhere once the avatar has loaded; it is only set here.
            is_first_avater_load = true;
        }

        public void ActiveBg(bool in_active)
        {
            // Only alpha changes, so the texture stays loaded while hidden.
            bg_texture_.alpha = in_active ? 1f : 0f;
        }

        public System.Collections.IEnumerator LoadResource(System.Action in_end)
        {
            // Each texture loads only when none is set, so calling this again after a load does no
            // work; in_end runs after both checks, whether or not anything loaded.
            if (binder_texture_.ui_tex.mainTexture == null)
            {
                // The callback swaps bg_texture_ for the loaded texture and makes it transparent,
                // so the background stays hidden until ActiveBg(true) or StartCharacterDetail sets
                // its alpha.
                yield return StartCoroutine(binder_texture_.LoadTexture(TextureList.GetFileName("CLASS_MATE_ROOM_BG"), delegate (Academy.Common.SetBinderTexture p) { p.Apply(); bg_texture_ = p.ui_tex; bg_texture_.alpha = 0f; }, this));
            }

            if (user_profile.bg_texture.mainTexture == null)
            {
                string l_texture_filename = TextureList.GetFileName("PARCHMENT_06");
                // Points the binder at the profile's own texture so the load fills that widget.
                user_profile_bg_.ui_tex = user_profile.bg_texture;
                yield return StartCoroutine(user_profile_bg_.LoadTexture(l_texture_filename, delegate (Academy.Common.SetBinderTexture p) { p.Apply(); user_profile.bg_texture = p.ui_tex; }));
            }

            in_end();
        }

        /// <summary>
        /// Same background load as the first half of LoadResource, without a completion callback.
        /// </summary>
        public System.Collections.IEnumerator LoadBackGroundTexture()
        {
            if (binder_texture_.ui_tex.mainTexture == null)
            {
                yield return StartCoroutine(binder_texture_.LoadTexture(TextureList.GetFileName("CLASS_MATE_ROOM_BG"), delegate (Academy.Common.SetBinderTexture p) { p.Apply(); bg_texture_ = p.ui_tex; bg_texture_.alpha = 0f; }, this));
            }
        }

        /// <summary>
        /// Same parchment load as the second half of LoadResource.
        /// </summary>
        public System.Collections.IEnumerator LoadParchmentTexture()
        {
            if (user_profile.bg_texture.mainTexture == null)
            {
                string l_texture_filename = TextureList.GetFileName("PARCHMENT_06");
                user_profile_bg_.ui_tex = user_profile.bg_texture;
                yield return StartCoroutine(user_profile_bg_.LoadTexture(l_texture_filename, delegate (Academy.Common.SetBinderTexture p) { p.Apply(); user_profile.bg_texture = p.ui_tex; }));
            }
        }

        public void StartCharacterDetail(int in_user_id, bool in_is_class, bool in_is_profile, bool in_is_big_arcana, System.Action in_start, CharacterDetailEndDelegate in_back_button, CharacterDetailEndDelegate in_private_ranking_button = null)
        {
            is_class = in_is_class;
            is_profile = in_is_profile;
            start_call = in_start;
            push_back_button = in_back_button;
            push_private_ranking = in_private_ranking_button;
            // Shows the background and resets paging: the page-change callback is detached and the
            // page indicator hidden until later states turn them on.
            bg_texture_.alpha = 1;
            friend_profile.SetFriendGoal(true);

            SetChangePageCallback(false);
            page_num.gameObject.SetActive(false);
            page_num.ArrorButtonLayer(false);

            // user_id is stored before the state change so the initialization state can read it.
            user_id = in_user_id;
            detail_state_.SetState<CharacterDetailState.InitializationState>();
        }

        public void SetChangePageCallback(bool in_enabled)
        {
            if (in_enabled)
            {
                // While set, each finished centering runs OnFinishedMovePage to re-place the
                // avatar.
                swipe_root_center_.onCenterFinished = OnFinishedMovePage;
            }
            else
            {
                swipe_root_center_.onCenterFinished = null;
            }
        }

        public void ResetPage()
        {
            SelectPage(page_num.page_count - 1);
        }

        void OnSelectLeftArrowButton(int f)
        {
            // Wraps around: with 2 pages, page 0 goes to (0 - 1 + 2) % 2 = 1.
            SelectPage((page_num.active_page - 1 + page_num.page_count) % page_num.page_count);
        }

        void OnSelectRightArrowButton(int f)
        {
            // Unlike the left arrow, no modulo is applied here; the raw next index is passed on.
            SelectPage(page_num.active_page + 1);
        }

        public void SelectPage(int direction)
        {
            // With no pages there is nothing to center on, so the call is ignored.
            if (page_num.page_count <= 0) return;

            page_num.SetPageNum(direction, false);

            // Reads back the page after SetPageNum so the value used below is the one the
            // indicator accepted.
            int active_page = page_num.active_page;

            Debug.Log("OnSelectArrowButton : " + active_page);

            Vector3 target = character_detail_avater.drag_obj.target.localPosition;
            // Maps the page to a drag x: page 0 gives 100 - 0 = 100, page 1 gives 100 - 100 = 0,
            // and page 2 gives -100, which is clamped to 0.
            target.x = Mathf.Clamp(DRAG_MAX - (DRAG_MAX * active_page), DRAG_MIN, DRAG_MAX);
            character_detail_avater.drag_obj.target.localPosition = target;
            swipe_root_center_.CenterOnPage(active_page);
        }

        void OnFinishedMovePage()
        {
            // Ignores centering that finishes while the center is not active.
            if (swipe_root_center_.active_center)
            {
                Debug.Log("OnFinishedMovePage");
                // Places the avatar for the page reached: the first argument is true on every page
                // but 1, and the last tells whether the viewed user is the player.
                character_detail_avater.SetAvaterInitPosition(page_num.active_page != 1, false, GameSystem.user.parameter.user_id == user_id);
            }
        }

        public void Release()
        {
            // Forwards Release to each sub-view created with CreateObject that is listed here.
            zoom_object_ctr.Release();

            profile_window.Release();

            user_profile.Release();

            friend_profile.Release();

            character_detail_avater.Release();
        }

        public void MakePixelPerfect()
        {
            NGUITools.MakePixelPerfect(zoom_object_ctr.transform);
            NGUITools.MakePixelPerfect(profile_window.transform);
            NGUITools.MakePixelPerfect(user_profile.transform);
            NGUITools.MakePixelPerfect(friend_profile.transform);
        }

        T CreateObject<T>(T prefab, Transform root) where T : CharacterDetailBase
        {
            // The parent is set before Initialize so the sub-view's setup runs inside its final
            // hierarchy.
            T t = GameObject.Instantiate(prefab);
            t.transform.parent = root;
            t.Initialize();
            return t;
        }

        public void SetNamePanelSortOrder(int in_sort_order)
        {
            name_panel_.sortingOrder = in_sort_order;
        }

        /// <summary>
        /// Starts as a no-op so Update has something to call before SwitchSwipeMode is used.
        /// </summary>
        System.Action<bool> swipe_action_ = p => { };

        #region swipe_action
        /// <summary>
        /// Mode 0 follows the own-user profile, mode 1 the friend profile, and any other mode stops
        /// the parallax and forbids the profile window.
        /// </summary>
        public void SwitchSwipeMode(int in_mode, bool in_can_profile_window = false)
        {
            can_profile_window_ = in_can_profile_window;

            if (in_mode == 0)
            {
                swipe_action_ = SwipeUser;
            }
            else if (in_mode == 1)
            {
                swipe_action_ = SwipeFriend;
            }
            else
            {
                can_profile_window_ = false;
                swipe_action_ = p => { };
            }
        }

        void OnDestory()
        {
            // Drops the stored callbacks and destroys the page indicator, which Initialize
            // instantiated separately from CreateObject.
            end_call = null;
            start_call = null;
            push_private_ranking = null;
            push_back_button = null;

            if (page_num != null) { Destroy(page_num.gameObject); page_num = null; }

            swipe_action_ = null;
        }

        void Update()
        {
            swipe_action_(can_profile_window_);
        }

        void SwipeFriend(bool in_profile_window)
        {
            // Each layer's first target position is the offset it should reach when the profile is
            // fully swiped, so the ratio scales the swipe root's x onto that layer.
            float user_offset_pos_x = friend_profile.center.GetTargetTransform(0).localPosition.x;
            float avater_copy_offset_pos_x = character_detail_avater.center.GetTargetTransform(0).localPosition.x;
            float bg_offset_pos_x = bg_center_.GetTargetTransform(0).localPosition.x;

            Vector3 swipe_pos = swipe_root_center_.transform.localPosition;
            // For example, with a profile offset of 600 and an avatar offset of 300, a swipe root
            // x of 200 puts the avatar at 200 * 300 / 600 = 100.
            swipe_pos.x = swipe_pos.x * (avater_copy_offset_pos_x / user_offset_pos_x);
            character_detail_avater.transform.localPosition = swipe_pos;

            Vector3 swipe_pos2 = swipe_root_center_.transform.localPosition;
            swipe_pos2.x = swipe_pos2.x * (bg_offset_pos_x / user_offset_pos_x);
            bg_center_.transform.localPosition = swipe_pos2;
        }

        void SwipeUser(bool in_profile_window)
        {
            float user_offset_pos_x = user_profile.center.GetTargetTransform(0).localPosition.x;
            float avater_copy_offset_pos_x = character_detail_avater.center.GetTargetTransform(0).localPosition.x;
            float bg_offset_pos_x = bg_center_.GetTargetTransform(0).localPosition.x;

            Vector3 swipe_pos = swipe_root_center_.transform.localPosition;
            swipe_pos.x = swipe_pos.x * (avater_copy_offset_pos_x / user_offset_pos_x);
            character_detail_avater.transform.localPosition = swipe_pos;
            // The profile window shows only when allowed and the avatar has moved to x 295 or
            // more.
            profile_window.SetActive(in_profile_window && swipe_pos.x >= 295.0f);

            Vector3 swipe_pos2 = swipe_root_center_.transform.localPosition;
            swipe_pos2.x = swipe_pos2.x * (bg_offset_pos_x / user_offset_pos_x);
            bg_center_.transform.localPosition = swipe_pos2;
        }
        #endregion
    }
}

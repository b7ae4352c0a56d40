/*
 * Shows a classmate's profile panel from API.ClassMateData: ranking figures, friend status,
 * equipment names and recommended arcana cards, sliding in as two halves with MoveCurveAnimation.
 * StartFriendProfile fills everything and starts the appear animations. The two tabs call
 * ChangeClothesTab, which swaps between the status and appearance equipment sets.
 * CloseFriendProfiel plays the end animations and deactivates the object once the right half
 * finishes, which lets OnDisable destroy the arcana cards. class_mate_data_ is set in
 * StartFriendProfile and read by ChangeClothesTab, so the tabs rely on that call having run.
 */
using UnityEngine;
using System.Collections.Generic;
using Academy.UI;
using Academy.Common;
using Academy.GameData;
using Academy.CharacterAvatar;

namespace Academy.CharacterDetail
{
    public class FriendProfile : CharacterDetailBase
    {
        /// <summary>
        /// Number of card spots; when there are fewer recommendations, the rest are padded with
        /// face-down cards.
        /// </summary>
        const int ARCANA_CARD_MAX_NUM = 4;

        /// Index of each equipment slot in equipment_label_list_ and equipment_level_list_.
        enum CHARACTER_EQUIPMENT_ARRAY
        {
            WAND,
            OVERCOAT,
            WEAR,
            SHOES,
            ACCESSORY_HAIR,
            ACCESSORY_EYE,
            ACCESSORY,
            MASCOT_TOPR,
            MASCOT_TOPL,
            MASCOTR,
            MASCOTL,
        }

        [SerializeField] MoveCurveAnimation left_move_animation_;
        [SerializeField] MoveCurveAnimation right_move_animation_;
        [SerializeField] UISprite already_friend_sprite_; //すでにそのクラスメイトがフレンドだったときの画像
        [SerializeField] UILabel private_ranking_rank_label_;
        [SerializeField] UILabel private_ranking_point_label_;
        [SerializeField] DecisionButton ranking_button_; //プライベートランキングを見る
        [SerializeField] DecisionButton request_button_; // フレンド申請できる
        /// <summary>
        /// One label per CHARACTER_EQUIPMENT_ARRAY slot, in enum order.
        /// </summary>
        [SerializeField] List<UILabel> equipment_label_list_ = new List<UILabel>();
        [SerializeField] List<UILabel> equipment_level_list_ = new List<UILabel>();
        [SerializeField] UISprite friend_icon_object_; // すでにフレンドだったときにアイコンにつけるタグ
        [SerializeField] GameObject goal_root_;
        [SerializeField] CharacterDetailFavoriteArcana prefab_arcana_; // おすすめアルカナのプレハブ
        [SerializeField] UIGrid arcana_grid_;
        [SerializeField] ButtonTemplate swipe_left_;
        [SerializeField] ButtonTemplate swipe_right_;
        [SerializeField] CharacterDetailUICenterOnChild center_;
        [SerializeField] DecisionButton performance_tab_;
        [SerializeField] DecisionButton appearance_tab_;
        /// <summary>
        /// The classmate currently on display; set by StartFriendProfile.
        /// </summary>
        API.ClassMateData class_mate_data_;
        Texture card_texture_;
        [SerializeField] UISprite coordination_base_sprite_;

        public CharacterDetailUICenterOnChild center { get { return center_; } }
        public ButtonTemplate swipe_left { get { return swipe_left_; } }
        public ButtonTemplate swipe_right { get { return swipe_right_; } }

        public override void Initialize()
        {
            // Only resets placement; StartFriendProfile fills the content.
            transform.localPosition = Vector3.zero;
            transform.localScale = Vector3.one;
        }

        public override void Release()
        {

        }

        public void StartFriendProfile(int in_user_id, API.ClassMateData in_class_mate_data, ButtonTemplate.DelegateFlag in_push, System.Action in_end, bool in_is_already)
        {
            gameObject.SetActive(true);
            class_mate_data_ = in_class_mate_data;

            // ボタンのDelegeteをセットする
            performance_tab_.SetDelegate(ChangeClothesTab);
            // Each tab's return_flag is set to the EquipType value that ChangeClothesTab compares
            // against.
            performance_tab_.return_flag = (int)Equipment.EquipmentData.EquipType.STATUS;
            appearance_tab_.SetDelegate(ChangeClothesTab);
            appearance_tab_.return_flag = (int)Equipment.EquipmentData.EquipType.APPEARANCE;
            //最初は見た目を選択にしておく
            ChangeClothesTab((int)Equipment.EquipmentData.EquipType.APPEARANCE);


            ranking_button_.SetDelegate(in_push);

            string rank_medal;
            GameTextBank.TextTable ranking_text_data = GameTextBank.GameTextList.GetTable("ClassRoom", "CLASS_ROOM_TEXT_05");
            rank_medal = ranking_text_data.text;
            // Ranks of 1 or more get group separators, so 1234 becomes 1,234 followed by the
            // CLASS_ROOM_TEXT_05 suffix; 0 or less shows a dash with the same suffix.
            private_ranking_rank_label_.text = (class_mate_data_.dispPrivateRank >= 1) ? class_mate_data_.dispPrivateRank.ToString("#,0") + rank_medal : "-" + rank_medal;
            // Contribution uses the same #,0 format, followed by the CLASS_ROOM_TEXT_04 text.
            private_ranking_point_label_.text = class_mate_data_.contribution.ToString("#,0") + GameTextBank.GameTextList.GetTable("ClassRoom", "CLASS_ROOM_TEXT_04").text;

            ranking_button_.gameObject.SetActive(in_is_already);
            ranking_button_.gameObject.SetActive(false); // ランキングボタンがいらなくなったので、消しています

            //自分以外の場合
            if (in_user_id != GameSystem.user.parameter.user_id)
            {
                // Both in_is_already branches apply the same settings, so for other users isFriend
                // alone decides the friend display.
                if (in_is_already)
                {
                    if (class_mate_data_.isFriend)
                    {
                        // Friends get partner-specific sprites plus the friend tag and marker, and
                        // the request button's parent is hidden.
                        SetFriendPartner(class_mate_data_.pertner);
                        friend_icon_object_.gameObject.SetActive(true);
                        already_friend_sprite_.gameObject.SetActive(true);
                        request_button_.transform.parent.gameObject.SetActive(false);
                    }

                    else
                    {
                        friend_icon_object_.gameObject.SetActive(false);
                        already_friend_sprite_.gameObject.SetActive(false);
                        request_button_.transform.parent.gameObject.SetActive(true);
                    }
                }

                else
                {
                    if (class_mate_data_.isFriend)
                    {
                        SetFriendPartner(class_mate_data_.pertner);
                        friend_icon_object_.gameObject.SetActive(true);
                        already_friend_sprite_.gameObject.SetActive(true);
                        request_button_.transform.parent.gameObject.SetActive(false);
                    }
                    else
                    {
                        friend_icon_object_.gameObject.SetActive(false);
                        already_friend_sprite_.gameObject.SetActive(false);
                        request_button_.transform.parent.gameObject.SetActive(true);
                    }
                }

            }
            else
            {
                // Own profile: no friend tag, marker or request button.
                friend_icon_object_.gameObject.SetActive(false);
                already_friend_sprite_.gameObject.SetActive(false);
                request_button_.transform.parent.gameObject.SetActive(false);

            }

            // Same card fill as FavoriteArcanaController: one face-up card per recommendation,
            // then reversed cards up to ARCANA_CARD_MAX_NUM.
            int cnt = 0;
            foreach( API.ClassMateData.RecommendArcanaData recommend_arcana_data
                in class_mate_data_.recommendArcanaList)
            {
                CharacterDetailFavoriteArcana _detail_favorite_arcana = Instantiate(prefab_arcana_);      
                arcana_grid_.AddChild(_detail_favorite_arcana.transform);
                _detail_favorite_arcana.transform.localScale = Vector3.one;
                _detail_favorite_arcana.InstantiateCardObject();
                _detail_favorite_arcana.SetArcanaCard(recommend_arcana_data);
                cnt++;
            }

            for( ; cnt < ARCANA_CARD_MAX_NUM; cnt++)
            {
                CharacterDetailFavoriteArcana _detail_favorite_arcana = Instantiate(prefab_arcana_);
                arcana_grid_.AddChild(_detail_favorite_arcana.transform);
                _detail_favorite_arcana.transform.localScale = Vector3.one;
                _detail_favorite_arcana.InstantiateCardObject();
                _detail_favorite_arcana.ReverseArcanaCard();
            }

            // Centers on center_list entry 1; center_.active_center stays true until the spring
            // motion ends.
            center_.CenterOnPage(1);

            left_move_animation_.StartAnimation((int)MoveCurveAnimation.MoveProcessType.Appear, null);
            // Only the right half carries in_end, so the caller is notified when that animation
            // finishes.
            right_move_animation_.StartAnimation((int)MoveCurveAnimation.MoveProcessType.Appear, in_end);


        }

        public void SetDelegateRequestBurron( ButtonTemplate.DelegateFlag callback)
        {
            // ResetLayer is applied before the new callback is set.
            request_button_.ResetLayer();
            request_button_.SetDelegate(callback);
        }

        public void CloseFriendProfiel(System.Action in_end = null)
        {
            // Wraps in_end so the panel deactivates after it runs. Deactivation runs OnDisable,
            // which destroys the arcana cards, so a reopened profile starts with an empty grid.
            System.Action right_end = () =>
            {
                if (in_end != null)
                {
                    in_end();
                }
                gameObject.SetActive(false);
            };

            left_move_animation_.StartAnimation((int)MoveCurveAnimation.MoveProcessType.End, null);
            // As when opening, completion follows the right half only; in_end may be null.
            right_move_animation_.StartAnimation((int)MoveCurveAnimation.MoveProcessType.End, right_end);
        }

        /// ゴールオブジェクトのアクティブON/OFF
        public void SetFriendGoal(bool in_active)
        {
            goal_root_.gameObject.SetActive(in_active);
        }

        /// 装備名をセットする
        void SetEquipLabel(int index, API.ClassMateData.BodyPartData data)
        {
            // Empty slots and the MAN_INNER and WOMAN_INNER ids count as nothing equipped: the
            // name is blank and the level label is hidden.
            if (data == null
                || data.equipId == AvatarUtil.MAN_INNER
                || data.equipId == AvatarUtil.WOMAN_INNER)
            {
                equipment_label_list_[index].text = string.Empty;
                equipment_level_list_[index].gameObject.SetActive(false);
            }
            else
            {
                equipment_label_list_[index].text = data.equipName;
                equipment_level_list_[index].gameObject.SetActive(true);
                equipment_level_list_[index].text = data.plus_level;

                // Without a plus level the name gets the full width of 223; with one it shrinks to
                // 187 to leave room.
                if ( string.IsNullOrEmpty( equipment_level_list_[index].text))
                {
                    equipment_label_list_[index].width = 223;
                }
                else
                {
                    equipment_label_list_[index].width = 187;
                    Vector3 temp_pos = equipment_level_list_[index].transform.localPosition;
                    // The level label sits right after the printed name: a name at x 10 that
                    // prints 120 wide puts the level at x 130.
                    temp_pos.x = equipment_label_list_[index].transform.localPosition.x + equipment_label_list_[index].printedSize.x;
                    equipment_level_list_[index].transform.localPosition = temp_pos;
                }
            }
        }

        /// 服の表示タブを切り替える
        void ChangeClothesTab(int tab)
        {
            // 表示を反転させる
            performance_tab_.gameObject.SetActive(!performance_tab_.gameObject.activeSelf);
            appearance_tab_.gameObject.SetActive(!appearance_tab_.gameObject.activeSelf);

            // The visible tab is the one for the other view. The status view shows the appearance
            // tab and frame 02 and uses equipments; any other value shows the performance tab and
            // frame 01 and uses equipmentsDisplay.
            if (tab == (int)Equipment.EquipmentData.EquipType.STATUS)
            {
                performance_tab_.gameObject.SetActive(false);
                appearance_tab_.gameObject.SetActive(true);
                coordination_base_sprite_.spriteName = "classroom_frame_02";
                UpdateEquipment(class_mate_data_.equipments);
            }
            else
            {
                performance_tab_.gameObject.SetActive(true);
                appearance_tab_.gameObject.SetActive(false);
                coordination_base_sprite_.spriteName = "classroom_frame_01";
                UpdateEquipment(class_mate_data_.equipmentsDisplay);
            }
        }

        void UpdateEquipment( API.ClassMateData.EquipmentsData in_equipment)
        {
            // All name labels are cleared first, so a null set leaves them blank; level labels
            // change only through SetEquipLabel.
            foreach ( var label in equipment_label_list_)
            {
                label.text = string.Empty;
            }

            // 作成
            if (in_equipment != null)
            {
                // Each enum value is the list index for its slot, so both label lists need at
                // least eleven entries in this order.
                SetEquipLabel((int)CHARACTER_EQUIPMENT_ARRAY.WAND, in_equipment.wand);
                SetEquipLabel((int)CHARACTER_EQUIPMENT_ARRAY.OVERCOAT, in_equipment.overcoat);
                SetEquipLabel((int)CHARACTER_EQUIPMENT_ARRAY.WEAR, in_equipment.wear);
                SetEquipLabel((int)CHARACTER_EQUIPMENT_ARRAY.SHOES, in_equipment.shoes);
                SetEquipLabel((int)CHARACTER_EQUIPMENT_ARRAY.ACCESSORY_HAIR, in_equipment.accessory_hair);
                SetEquipLabel((int)CHARACTER_EQUIPMENT_ARRAY.ACCESSORY_EYE, in_equipment.accessory_eye);
                SetEquipLabel((int)CHARACTER_EQUIPMENT_ARRAY.ACCESSORY, in_equipment.accessory);
                SetEquipLabel((int)CHARACTER_EQUIPMENT_ARRAY.MASCOT_TOPR, in_equipment.mascot_topR);
                SetEquipLabel((int)CHARACTER_EQUIPMENT_ARRAY.MASCOT_TOPL, in_equipment.mascot_topL);
                SetEquipLabel((int)CHARACTER_EQUIPMENT_ARRAY.MASCOTR, in_equipment.mascotR);
                SetEquipLabel((int)CHARACTER_EQUIPMENT_ARRAY.MASCOTL, in_equipment.mascotL);
            }
        }

        void OnDisable()
        {
            // Frees card_texture_ if one is held, then drops the reference.
            if (card_texture_ != null)
                Destroy(card_texture_);
            card_texture_ = null;

            // Removes and destroys each card so the next StartFriendProfile builds a fresh set.
            List<Transform> di_list = arcana_grid_.GetChildList();
            for (int i = 0; i < di_list.Count; i++)
            {
                Transform tran = di_list[i];
                arcana_grid_.RemoveChild(tran);
                Destroy(tran.gameObject);          
            }
        }

        void OnDestroy()
        {
            // Clears the delegates on each button still referenced, then drops the reference.
            if (ranking_button_ != null) { ranking_button_.DelegateClear(); ranking_button_ = null;}
            if (request_button_ != null) { request_button_.DelegateClear(); request_button_ = null;}
            if (swipe_left_ != null) { swipe_left_.DelegateClear(); swipe_left_ = null;}
            if (swipe_right_ != null) { swipe_right_.DelegateClear();  swipe_right_ = null;}
            if (ranking_button_ != null) { ranking_button_.DelegateClear();  ranking_button_ = null; }
        }

        /// フレンドのパートナー種別に合わせて画像を切り替える
        void SetFriendPartner(uint pertner)
        {
            // Partners 1 and 2 share the friend_02 tag and differ only in the marker sprite; any
            // other value, including 0, uses the classroom_friend and classmate01 sprites.
            if (pertner == 1)
            {
                friend_icon_object_.spriteName = "classroom_friend_02";
                already_friend_sprite_.spriteName = "classroom_classmate02";
            }
            else if (pertner == 2)
            {
                friend_icon_object_.spriteName = "classroom_friend_02";
                already_friend_sprite_.spriteName = "classroom_classmate03";
            }
            else
            {
                friend_icon_object_.spriteName = "classroom_friend";
                already_friend_sprite_.spriteName = "classroom_classmate01";
            }
        }
    }
}

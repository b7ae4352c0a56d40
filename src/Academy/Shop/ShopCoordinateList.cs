/*
 * Fills one row of the shop list from an EquipmentData record. SetData hides the row, writes its
 * labels, picks the category icons, applies the sold-out rules and then shows the row again.
 * GetCategoryIconName and SetSoldOutSprite choose sprite names by category. SetPriceInfo and
 * SetGlowthType fill the price and bonus areas, and both take a force_hide flag that SetData sets
 * for sold-out rows. All UI references live in the inspector-filled param_obj_, and OnDestroy
 * drops them along with the button's delegate.
 */
namespace Academy.Shop
{
    using System;
    using System.Collections.Generic;
    using GameTextBank;
    using UI;

    public class ShopCoordinateList : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// Scene name passed to the text bank when the Item owned-count format is looked up.
        /// </summary>
        private const string TextBankSceneName = "Shop";

        /// <summary>
        /// Row button; sold-out rows point its delegate at the no-op SoldOutButton.
        /// </summary>
        [UnityEngine.SerializeField]
        protected ButtonTemplate button_;

        /// <summary>
        /// Press-scale effect on the row; SetData only ever turns it off.
        /// </summary>
        [UnityEngine.SerializeField]
        private UIButtonScale button_scale_;

        /// <summary>
        /// One bonus line: the object toggled for visibility and the label that holds text such as
        /// N+5.
        /// </summary>
        [System.Serializable]
        protected class PlusParams
        {
            public UnityEngine.GameObject plus_param_;
            public UILabel plus_name_;
        }

        /// <summary>
        /// Inspector-assigned references for the widgets in the row; SetData and its helpers write
        /// into these and OnDestroy nulls them.
        /// </summary>
        [System.Serializable]
        protected class ParametarObj
        {
            public UILabel name_;
            public UILabel prophecy_status_label_;
            public UILabel gold_num_label_;
            public UILabel amethyst_num_label_;
            public UISprite gold_icon_sprite_;
            public UISprite amethyst_icon_sprite_;
            public UnityEngine.GameObject new_icon_object_;
            public UISprite sold_out_sprite_;
            public UISprite base_sprite_;
            public UISprite icon_sprite_;
            public UnityEngine.GameObject has_count_obj_;
            public UILabel has_count_;
            /// <summary>
            /// Bonus lines, filled by index from the list that ShopUtil returns. It needs at least
            /// as many entries as that list, or SetGlowthType indexes past its end.
            /// </summary>
            public List<PlusParams> plus_param_list_ = new List<PlusParams>();
        }

        [UnityEngine.SerializeField]
        protected ParametarObj param_obj_ = new ParametarObj();
        /// <summary>
        /// Rebuilds the row from data. The object stays inactive while fields change and is
        /// reactivated at the end, so within this call the row is never shown half-updated.
        /// </summary>
        public void SetData(Academy.Equipment.EquipmentData data)
        {
            base.gameObject.SetActive(false);

            param_obj_.name_.text = data.name;
            param_obj_.prophecy_status_label_.text = data.description;
            param_obj_.has_count_obj_.SetActive(false);

			// カテゴリのアイコンを取得する
            string icon_sprite, base_sprite;
            // This call can also turn on has_count_obj_ for Item, so it has to run after the
            // line above that hides it.
            GetCategoryIconName(data, out icon_sprite, out base_sprite);

            // Set before the sold-out test because its sprite depends on category alone; only the
            // overlay's alpha differs between the branches below.
            SetSoldOutSprite(data);

            // For hair, the stored soldout flag is replaced. The row counts as sold out exactly
            // when its id matches the hair avatar_id the user currently displays: a user wearing
            // hair 12 sees only the hair 12 row marked sold out.
            if (data.category == (int)Academy.CharacterAvatar.EquipCategory.hair)
            {
                if (data.id == GameSystem.user.display_avatar.avatars[(int)CharacterAvatar.EquipCategory.hair].avatar_id)
                {
                    data.soldout = 1;
                }
                else
                {
                    data.soldout = 0;
                }
            }

			// 売り切れ表示用の
            if (data.soldout == 1)
            {
                // Presses on a sold-out row go to a handler that does nothing.
                button_.SetDelegate(SoldOutButton);
                param_obj_.new_icon_object_.SetActive(false);
                param_obj_.sold_out_sprite_.alpha = 1.0f;
                // Sold-out rows draw the category's second sprite in place of its first; for
                // Item both are "icon_item_gray".
                param_obj_.icon_sprite_.spriteName = base_sprite;
                // Sold-out rows use the shoplist_03 background and other rows use shoplist_00.
                param_obj_.base_sprite_.spriteName = "shoplist_03";

                // With force_hide true, both prices and every bonus line are hidden whatever their
                // values.
                SetPriceInfo(data, true);
                SetGlowthType(data, true);
                // GrimoireKey, Item and hair keep the press-scale effect even when sold out.
                // Nothing here turns it back on, so a reused row that was once sold out keeps it
                // off.
                if (data.category != (int)Academy.CharacterAvatar.EquipCategory.GrimoireKey &&
                    data.category != (int)Academy.CharacterAvatar.EquipCategory.Item &&
                    data.category != (int)Academy.CharacterAvatar.EquipCategory.hair)
                {
                    button_scale_.enabled = false;
                }

            }
            else
            {
                // The new badge follows data.is_new only for rows that are not sold out; sold-out
                // rows always hide it.
                param_obj_.new_icon_object_.SetActive(data.is_new);
                param_obj_.sold_out_sprite_.alpha = 0.0f;
                param_obj_.icon_sprite_.spriteName = icon_sprite;
                param_obj_.base_sprite_.spriteName = "shoplist_00";

                SetPriceInfo(data, false);
                SetGlowthType(data, false);
            }
            // The sprite names changed above, so both sprites are resized to the native size of
            // their new sprite.
            param_obj_.icon_sprite_.MakePixelPerfect();
            param_obj_.base_sprite_.MakePixelPerfect();

            base.gameObject.SetActive(true);
        }

        /// <summary>
        /// Click handler for sold-out rows; it ignores the int the button passes.
        /// </summary>
        private void SoldOutButton(int flag)
        {
            // この処理はしない
        }

        /// <summary>
        /// Maps data.category to a normal and an alternate sprite name; SetData uses the first for
        /// buyable rows and the second for sold-out rows. Categories with no case, such as
        /// GrimoireKey, leave both names as empty strings.
        /// </summary>
        private void GetCategoryIconName(Academy.Equipment.EquipmentData data, out string icon_sprite, out string base_sprite)
        {
            icon_sprite = string.Empty;
            base_sprite = string.Empty;
            switch ((Academy.CharacterAvatar.EquipCategory)data.category)
            {
                case Academy.CharacterAvatar.EquipCategory.hair:
                    icon_sprite = "icon_hair_00";
                    base_sprite = "icon_hair_01";
                    break;

                case Academy.CharacterAvatar.EquipCategory.Item:
                    // Only Item rows show the owned count. The text is the "SKILL_COUNT"
                    // format with the quantity right-aligned in three places, e.g. 5 becomes "
                    // 5".
                    param_obj_.has_count_obj_.SetActive(true);
                    var type = GameTextBank.GameTextList.GetTable(TextBankSceneName, "SKILL_COUNT").text;
                    // type holds the format string from the text bank; when it is null, the count
                    // label is blanked instead of formatted.
                    if (type != null)
                    {
                        param_obj_.has_count_.text = string.Format(type, string.Format("{0,3}", data.quantity));
                    }
                    else
                    {
                        param_obj_.has_count_.text = string.Empty;
                    }
                    // Item icons are colored by data.color. Any value outside the five listed
                    // colors falls back to the gray icon, which is also the sold-out icon.
                    switch(data.color)
                    {
                        case (int)Academy.CharacterAvatar.AttributeColor.Yellow:
                            icon_sprite = "icon_item_yellow";
                            break;
                        case (int)Academy.CharacterAvatar.AttributeColor.Red:
                            icon_sprite = "icon_item_red";
                            break;
                        case (int)Academy.CharacterAvatar.AttributeColor.Green:
                            icon_sprite = "icon_item_green";
                            break;
                        case (int)Academy.CharacterAvatar.AttributeColor.Blue:
                            icon_sprite = "icon_item_blue";
                            break;
                        case (int)Academy.CharacterAvatar.AttributeColor.Purple:
                            icon_sprite = "icon_item_purple";
                            break;
                        default:
                            icon_sprite = "icon_item_gray";
                            break;
                    }
                    base_sprite = "icon_item_gray";

                    break;

                case Academy.CharacterAvatar.EquipCategory.accessory:
                    icon_sprite = "icon_Accessory_00";
                    base_sprite = "icon_Accessory_01";
                    break;

                case Academy.CharacterAvatar.EquipCategory.cloak:
                    icon_sprite = "icon_cloak_00";
                    base_sprite = "icon_cloak_01";
                    break;

                case Academy.CharacterAvatar.EquipCategory.cloth:
                    icon_sprite = "icon_clothes_00";
                    base_sprite = "icon_clothes_01";
                    break;

                case Academy.CharacterAvatar.EquipCategory.Shoes:
                    icon_sprite = "icon_shoes_00";
                    base_sprite = "icon_shoes_01";
                    break;

                case Academy.CharacterAvatar.EquipCategory.cane:
                    icon_sprite = "icon_wand_00";
                    base_sprite = "icon_wand_01";
                    break;

                case Academy.CharacterAvatar.EquipCategory.accessory_eye:
                    icon_sprite = "icon_eye_00";
                    base_sprite = "icon_eye_01";
                    break;

                case Academy.CharacterAvatar.EquipCategory.accessory_hair:
                    icon_sprite = "icon_head_00";
                    base_sprite = "icon_head_01";
                    break;

                // Right and left mascots share one sprite pair, and the upper variants below use
                // that same pair.
                case Academy.CharacterAvatar.EquipCategory.MascotR:
                case Academy.CharacterAvatar.EquipCategory.MascotL:
                    icon_sprite = "icon_mascot_00";
                    base_sprite = "icon_mascot_01";
                    break;

                case Academy.CharacterAvatar.EquipCategory.MascotRU:
                case Academy.CharacterAvatar.EquipCategory.MascotLU:
                    icon_sprite = "icon_mascot_00";
                    base_sprite = "icon_mascot_01";
                    break;

            }
        }

        /// <summary>
        /// Item rows get their own sold-out overlay, and every other category shares shop_soldout.
        /// The overlay is resized here, while SetData later sets its visibility through alpha.
        /// </summary>
        private void SetSoldOutSprite(Academy.Equipment.EquipmentData data)
        {
            if ((Academy.CharacterAvatar.EquipCategory)data.category == Academy.CharacterAvatar.EquipCategory.Item)
            {
                param_obj_.sold_out_sprite_.spriteName = "shop_itemsoldout";
            }
            else
            {
                param_obj_.sold_out_sprite_.spriteName = "shop_soldout";
            }
            param_obj_.sold_out_sprite_.MakePixelPerfect();
        }

        /// <summary>
        /// Fills the bonus lines, with entry i of the returned list driving line i. A grant_param_
        /// of 0 or below, or force_hide, hides the line. Otherwise the line reads name plus value:
        /// an entry with name_ N and grant_param_ 3 shows N+3, and ArcanaCaptureUp also gets a
        /// trailing percent sign.
        /// </summary>
        protected virtual void SetGlowthType(Academy.Equipment.EquipmentData data, bool force_hide)
        {
            var list = ShopUtil.GetGrantParameterInfo(data.growth_type, data);

            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].grant_param_ <= 0 || force_hide)
                {
                    param_obj_.plus_param_list_[i].plus_param_.SetActive(false);
                }
                else
                {
                    param_obj_.plus_param_list_[i].plus_name_.text = list[i].name_ + "+" + list[i].grant_param_;
                    if (list[i].grant_type_ == Academy.MyRoom.ChangeClothes.ParameterType.ArcanaCaptureUp)
                    {
                        param_obj_.plus_param_list_[i].plus_name_.text += "%";
                    }
                    param_obj_.plus_param_list_[i].plus_param_.SetActive(true);
                }
            }

            for (int i = 0; i < param_obj_.plus_param_list_.Count; i++)
            {
                if (list.Count - 1 < i)
                {
                    param_obj_.plus_param_list_[i].plus_param_.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Shows each price whose amount is above 0, unless force_hide is set, using #,0 grouping:
        /// 1500 gold becomes 1,500G under a culture that groups with commas. Hiding uses alpha, so
        /// the widgets stay active.
        /// </summary>
        protected virtual void SetPriceInfo(Academy.Equipment.EquipmentData data, bool force_hide)
        {
            UnityEngine.Vector3 gold_position = new UnityEngine.Vector3(120.0f, 0f, 0f);
            UnityEngine.Vector3 amethyst_position = new UnityEngine.Vector3(120.0f, -35.0f, 0f);

            if (data.gold_buy <= 0 || force_hide)
            {
                param_obj_.gold_num_label_.alpha = 0.0f;
                param_obj_.gold_icon_sprite_.alpha = 0.0f;
            }
            else
            {
                param_obj_.gold_num_label_.alpha = 1.0f;
                param_obj_.gold_icon_sprite_.alpha = 1.0f;
                param_obj_.gold_num_label_.text = data.gold_buy.ToString("#,0") + "G";
            }

            if (data.amethyst_buy <= 0 || force_hide)
            {
                param_obj_.amethyst_num_label_.alpha = 0.0f;
                param_obj_.amethyst_icon_sprite_.alpha = 0.0f;
            }
            else
            {
                param_obj_.amethyst_num_label_.alpha = 1.0f;
                param_obj_.amethyst_icon_sprite_.alpha = 1.0f;
                param_obj_.amethyst_num_label_.text = data.amethyst_buy.ToString("#,0") + "こ";
            }

            // Sold-out rows skip repositioning, so their icons stay wherever the previous call
            // left them.
            if (force_hide)
            {
                return;
            }

            // Only the icon transforms move. Gold 0 and amethyst 300 takes the first branch, which
            // puts the amethyst icon at y -35. Gold 500 and amethyst 0 takes the second, which
            // moves the gold icon down to y -35. Both positive falls to the third: gold at y 0
            // above amethyst at y -35. Both 0 takes the first branch.
            if (data.gold_buy <= 0 && data.amethyst_buy >= 0)
            {
                param_obj_.amethyst_icon_sprite_.transform.localPosition = amethyst_position;
            }
            else if (data.gold_buy >= 0 && data.amethyst_buy <= 0)
            {
                param_obj_.gold_icon_sprite_.transform.localPosition = amethyst_position;
            }
            else if (data.gold_buy >= 0 && data.amethyst_buy >= 0)
            {
                param_obj_.gold_icon_sprite_.transform.localPosition = gold_position;
                param_obj_.amethyst_icon_sprite_.transform.localPosition = amethyst_position;
            }
        }

        /// <summary>
        /// Releases the widget references when Unity destroys the row, and clears the button's
        /// delegate so it no longer holds a handler on this object.
        /// </summary>
        protected virtual void OnDestroy()
        {
            param_obj_.name_ = null;
            param_obj_.prophecy_status_label_ = null;
            param_obj_.gold_num_label_ = null;
            param_obj_.amethyst_num_label_ = null;
            param_obj_.gold_icon_sprite_ = null;
            param_obj_.amethyst_icon_sprite_ = null;
            param_obj_.new_icon_object_ = null;
            param_obj_.sold_out_sprite_ = null;
            param_obj_.base_sprite_ = null;
            param_obj_.icon_sprite_ = null;
            for(int i = 0; i < param_obj_.plus_param_list_.Count; i++)
            {
                param_obj_.plus_param_list_[i].plus_name_ = null;
                param_obj_.plus_param_list_.Clear();
            }
            param_obj_.plus_param_list_ = null;
            param_obj_ = null;
            button_.DelegateClear();
            button_ = null;
        }
    }
}

/*
 * Fills one equipment entry in a shop view: it picks an icon from a type code inside the equipment
 * id, writes the name with an optional plus-level badge, and fills stat labels. EquipDataSet is
 * the only public entry. It clears every status slot first, then calls EquipParameterText for a
 * single item, or MixidEquipParameterText when a result item is also given. Both stat writers fill
 * slots from index 0 upward and skip stats that are not positive, so a slot holds whichever stat
 * came next in their fixed order.
 */
using UnityEngine;
using API;
using Academy;

namespace Academy.Shop
{
    public class EquipMixidList : MonoBehaviour
    {
        /// <summary>
        /// Type codes are read from the second and third digits of equipId. The values are explicit
        /// because they are compared with those parsed digits, so codes such as 7 or 9 have no
        /// icon.
        /// </summary>
        enum EquipType
        {
            Clothes = 5,
            Cloak = 6,
            Shoes = 8,
            Wand = 10,
            Accessary = 11,
            BackAccessary = 12,
            Background = 13,
            Standing = 15,
            Mascot = 16,
        };
        [SerializeField]
        private UISprite icon_sprite_; // アイコンリソース

        [SerializeField]
        private UILabel[] status_label_; // ステータス表記[名前,数値]

        [SerializeField]
        private UILabel[] status_plus_label_;

        /// <summary>
        /// This array is indexed in parallel with status_plus_label_ and status_label_. Both of
        /// those need at least as many entries as this one, and as many as the number of positive
        /// stats written.
        /// </summary>
        [SerializeField]
        private GameObject[] status_plus_obj_;

        [SerializeField]
        private UILabel equip_name_label_;

        [SerializeField]
        private UILabel equip_name_plus_;

        [SerializeField]
        private GameObject equip_plus_obj_;

        /// <summary>
        /// This is the scene key passed to every GameTextBank lookup in this class.
        /// </summary>
        private const string TextBankSceneName = "Shop";

        /// <summary>
        /// result_equip_data is null for a plain item. When it is given, its level becomes the plus
        /// value and its stats decide which rows appear.
        /// </summary>
        public void EquipDataSet(UserEquipData equip_data, UserEquipData result_equip_data = null)
        {
            // The two-digit type code comes from characters 1 and 2 of the id string. For example,
            // equipId 1050023 gives "05", which becomes 5, Clothes. An id shorter than three
            // digits throws here.
            string tmp = equip_data.equipId.ToString();
            int equipType = 0;
            equipType = int.Parse(tmp[1].ToString() + tmp[2].ToString());

            // A code outside the enum matches no case, so the sprite keeps whatever name an
            // earlier call gave it.
            switch ((EquipType)equipType)
            {
                case EquipType.Accessary:
                    icon_sprite_.spriteName = "icon_Accessory_00";
                    break;

                case EquipType.Cloak:
                    icon_sprite_.spriteName = "icon_cloak_00";
                    break;

                case EquipType.Clothes:
                    icon_sprite_.spriteName = "icon_clothes_00";
                    break;

                case EquipType.Shoes:
                    icon_sprite_.spriteName = "icon_shoes_00";
                    break;

                case EquipType.Wand:
                    icon_sprite_.spriteName = "icon_wand_00";
                    break;

                // These four types share one icon.
                case EquipType.BackAccessary:
                case EquipType.Background:
                case EquipType.Standing:
                case EquipType.Mascot:
                    icon_sprite_.spriteName = "icon_mascot_00";
                    break;
            }

            // Every slot is cleared first so that rows from a previous item don't stay visible
            // when the new item has fewer positive stats.
            for(int count = 0; count < status_plus_obj_.Length; count++)
            {
                status_plus_obj_[count].SetActive(false);
                status_plus_label_[count].text = string.Empty;
                status_label_[count].text = string.Empty;
            }

            if (result_equip_data == null)
            {
                EquipParameterText(equip_data);
                // A level of 0 or less hides the plus badge. Level 3, for example, shows "3" with
                // the badge active.
                if (equip_data.level <= 0)
                {
                    equip_name_label_.text = string.Format(GameTextBank.GameTextList.GetTable(TextBankSceneName, "SHOP_MIXID_ITEM_NAME").text, equip_data.name);
                    equip_name_plus_.text = string.Empty;
                    equip_plus_obj_.SetActive(false);
                }
                else
                {
                    equip_name_label_.text = string.Format(GameTextBank.GameTextList.GetTable(TextBankSceneName, "SHOP_MIXID_ITEM_NAME").text, equip_data.name);
                    equip_name_plus_.text = equip_data.level.ToString();
                    equip_plus_obj_.SetActive(true);
                }

            }
            else
            {
                // The plus badge shows the result item's level, not the base item's.
                MixidEquipParameterText(equip_data, result_equip_data);
                equip_name_label_.text = string.Format(GameTextBank.GameTextList.GetTable(TextBankSceneName, "SHOP_MIXID_ITEM_NAME").text, equip_data.name);
                equip_name_plus_.text = result_equip_data.level.ToString();
                equip_plus_obj_.SetActive(true);
            }
        }

        /// <summary>
        /// Writes one label per positive stat, in the order mp, agility, predictionPower, godPower,
        /// addPp, arcanaCaptureUp. For example, mp 0, agility 4, godPower 2 puts agility in slot 0
        /// and godPower in slot 1. Plus slots stay hidden.
        /// </summary>
        private void EquipParameterText( UserEquipData equip_data)
        {
            int status_label_count = 0;
            if (equip_data.mp > 0)
            {
                status_label_[status_label_count].text = string.Format(GameTextBank.GameTextList.GetTable(TextBankSceneName, "SHOP_COORDINATE_PARAM_04").text, equip_data.mp);
                status_label_count++;
            }

            if (equip_data.agility > 0)
            {
                status_label_[status_label_count].text = string.Format(GameTextBank.GameTextList.GetTable(TextBankSceneName, "SHOP_COORDINATE_PARAM_05").text, equip_data.agility);
                status_label_count++;
            }

            if (equip_data.predictionPower > 0)
            {
                status_label_[status_label_count].text = string.Format(GameTextBank.GameTextList.GetTable(TextBankSceneName, "SHOP_COORDINATE_PARAM_02").text, equip_data.predictionPower);
                status_label_count++;
            }

            if (equip_data.godPower > 0)
            {
                status_label_[status_label_count].text = string.Format(GameTextBank.GameTextList.GetTable(TextBankSceneName, "SHOP_COORDINATE_PARAM_03").text, equip_data.godPower);
                status_label_count++;
            }

            if (equip_data.addPp > 0)
            {
                status_label_[status_label_count].text = string.Format(GameTextBank.GameTextList.GetTable(TextBankSceneName, "SHOP_COORDINATE_PARAM_06").text, equip_data.addPp);
                status_label_count++;
            }

            if (equip_data.arcanaCaptureUp > 0)
            {
                status_label_[status_label_count].text = string.Format(GameTextBank.GameTextList.GetTable(TextBankSceneName, "SHOP_COORDINATE_PARAM_07").text, equip_data.arcanaCaptureUp);
                status_label_count++;
            }
        }

        /// <summary>
        /// result_equip_data's stats decide which rows appear. The main label formats the base
        /// item's value and the plus label shows the result's value, so a stat of 0 on the base and
        /// 5 on the result shows 0 with plus 5. The text keys differ from EquipParameterText's.
        /// </summary>
        private void MixidEquipParameterText(UserEquipData equip_data, UserEquipData result_equip_data)
        {
            int status_label_count = 0;
            if (result_equip_data.mp > 0)
            {
                status_label_[status_label_count].text = string.Format(GameTextBank.GameTextList.GetTable(TextBankSceneName, "SHOP_MIXID_PARAM_03").text, equip_data.mp);
                status_plus_obj_[status_label_count].SetActive(true);
                status_plus_label_[status_label_count].text = result_equip_data.mp.ToString();
                status_label_count++;
            }

            if (result_equip_data.agility > 0)
            {
                status_label_[status_label_count].text = string.Format(GameTextBank.GameTextList.GetTable(TextBankSceneName, "SHOP_MIXID_PARAM_04").text, equip_data.agility);
                status_plus_obj_[status_label_count].SetActive(true);
                status_plus_label_[status_label_count].text = result_equip_data.agility.ToString();
                status_label_count++;
            }

            if (result_equip_data.predictionPower > 0)
            {
                status_label_[status_label_count].text = string.Format(GameTextBank.GameTextList.GetTable(TextBankSceneName, "SHOP_MIXID_PARAM_01").text, equip_data.predictionPower);
                status_plus_obj_[status_label_count].SetActive(true);
                status_plus_label_[status_label_count].text = result_equip_data.predictionPower.ToString();
                status_label_count++;
            }

            if (result_equip_data.godPower > 0)
            {
                status_label_[status_label_count].text = string.Format(GameTextBank.GameTextList.GetTable(TextBankSceneName, "SHOP_MIXID_PARAM_02").text, equip_data.godPower);
                status_plus_obj_[status_label_count].SetActive(true);
                status_plus_label_[status_label_count].text = result_equip_data.godPower.ToString();
                status_label_count++;
            }

            if (result_equip_data.addPp > 0)
            {
                status_label_[status_label_count].text = string.Format(GameTextBank.GameTextList.GetTable(TextBankSceneName, "SHOP_MIXID_PARAM_05").text, equip_data.addPp);
                status_plus_obj_[status_label_count].SetActive(true);
                status_plus_label_[status_label_count].text = result_equip_data.addPp.ToString();
                status_label_count++;
            }

            if (result_equip_data.arcanaCaptureUp > 0)
            {
                status_label_[status_label_count].text = string.Format(GameTextBank.GameTextList.GetTable(TextBankSceneName, "SHOP_MIXID_PARAM_06").text, equip_data.arcanaCaptureUp);
                status_plus_obj_[status_label_count].SetActive(true);
                // Only this stat's plus value gets a percent suffix.
                status_plus_label_[status_label_count].text = result_equip_data.arcanaCaptureUp.ToString() + "%";
                status_label_count++;
            }
        }
    }
}

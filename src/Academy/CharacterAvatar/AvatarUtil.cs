using UnityEngine;

namespace Academy.CharacterAvatar
{
    public class AvatarUtil
    {
        /// <summary>
        /// Eight-digit resource-id form: sex 1 or 2, category 05, id 000, colour 00.
        /// </summary>
        public static int MAN_INNER = 10500000;
        public static int WOMAN_INNER = 20500000;

        /// <summary>
        /// Char_resource.csv で定義されたキャラアバター装備種別と、レアエム/スペシャルエム装備かをチェック
        /// </summary>
        /// <param name="category"></param>
        /// <returns></returns>
        public static bool IsMascotCategory(int category)
        {
            if (category == (int)EquipCategory.UPPER_MASCOT
                || category == (int)EquipCategory.Lower_MASCOT
                || category == (int)EquipCategory.RARE_SPEC_MASCOT_UPPER
                || category == (int)EquipCategory.RARE_SPEC_MASCOT_LOWER
            ) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Char_resource.csv で定義された「UPPER_MASCOT」、「Lower_MASCOT」ならば「12」、「RARE_SPEC_MASCOT_LOWER」ならば、「15」を返す
        /// それ以外の場合は equip_category を返す
        /// </summary>
        /// <param name="equip_category"></param>
        /// <returns></returns>
        public static int GetAvatarCategory(int equip_category)
        {
            // The four mascot categories fold into two: both plain mascots map to UPPER_MASCOT and
            // both rare/special mascots map to RARE_SPEC_MASCOT_UPPER. The result is used as the
            // category part of the image file name, so each pair shares one image set.
            if (IsMascotCategory(equip_category)) {
                if (equip_category == (int)EquipCategory.UPPER_MASCOT
                    || equip_category == (int)EquipCategory.Lower_MASCOT
                ) {
                    return (int)EquipCategory.UPPER_MASCOT;
                }
                else {
                    return (int)EquipCategory.RARE_SPEC_MASCOT_UPPER;
                }
            }
            return equip_category;
        }

        /// <summary>
        /// Char_resource.csv で定義された装備種別のリストを取得
        /// </summary>
        /// <returns></returns>
        public static int[] GetEquipCategorys()
        {
            // A new array is built on every call, so callers may change it without side effects.
            int[] list = {
                (int)EquipCategory.EYE_MASK
                , (int)EquipCategory.HEAD_ACCESSORY
                , (int)EquipCategory.CHEST_ACCESSORY
                , (int)EquipCategory.EAR_ACCESSORY
                , (int)EquipCategory.HAIR
                , (int)EquipCategory.SCARF
                , (int)EquipCategory.UPPER_MASCOT
                , (int)EquipCategory.Lower_MASCOT
                , (int)EquipCategory.RARE_SPEC_MASCOT_UPPER
                , (int)EquipCategory.RARE_SPEC_MASCOT_LOWER
                , (int)EquipCategory.AVATAR_SCHOOL_TATOO
                , (int)EquipCategory.AVATAR_SCHOOL_SCARF
            };
            return list;
        }
    }
}

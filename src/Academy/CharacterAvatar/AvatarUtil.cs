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
            if (category == (int)EquipCategory.MascotR
                || category == (int)EquipCategory.MascotL
                || category == (int)EquipCategory.MascotRU
                || category == (int)EquipCategory.MascotLU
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
            // The four mascot categories fold into two: both plain mascots map to MascotR and
            // both rare/special mascots map to MascotRU. The result is used as the
            // category part of the image file name, so each pair shares one image set.
            if (IsMascotCategory(equip_category)) {
                if (equip_category == (int)EquipCategory.MascotR
                    || equip_category == (int)EquipCategory.MascotL
                ) {
                    return (int)EquipCategory.MascotR;
                }
                else {
                    return (int)EquipCategory.MascotRU;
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
                (int)EquipCategory.cane
                , (int)EquipCategory.hat
                , (int)EquipCategory.cloth
                , (int)EquipCategory.cloak
                , (int)EquipCategory.Shoes
                , (int)EquipCategory.accessory
                , (int)EquipCategory.MascotR
                , (int)EquipCategory.MascotL
                , (int)EquipCategory.MascotRU
                , (int)EquipCategory.MascotLU
                , (int)EquipCategory.accessory_eye
                , (int)EquipCategory.accessory_hair
            };
            return list;
        }
    }
}

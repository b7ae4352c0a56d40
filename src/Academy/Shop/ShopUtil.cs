/*
 * Turns an equipment item's stats into display entries, one per stat the item raises, each holding
 * a label, the amount and the matching ChangeClothes parameter type.
 */
using System;
using System.Collections.Generic;

using Academy.MyRoom;

namespace Academy.Shop
{
    public class ShopUtil
    {
        [Serializable]
        public class GrantParameterInfo
        {
            public string name_ = string.Empty;
            public int grant_param_;
            public ChangeClothes.ParameterType grant_type_;

            public GrantParameterInfo(string in_name, int in_grant_param, ChangeClothes.ParameterType in_grant_type)
            {
                name_ = in_name;
                grant_param_ = in_grant_param;
                grant_type_ = in_grant_type;
            }
        }

        /// <summary>
        /// Null data gives an empty list. Only stats above zero are listed, in the fixed order MP,
        /// prophecy, protection, agility, capture; growth_type is not read. Example: mp 10, agi 3
        /// and the rest 0 give two entries, MP 10 then Agi 3.
        /// </summary>
        public static List<GrantParameterInfo> GetGrantParameterInfo(int growth_type, Equipment.EquipmentData data)
        {
            var info = new List<GrantParameterInfo>();

            if (data == null)
            {
                return info;
            }

            if (data.mp > 0)
            {
                info.Add(new GrantParameterInfo("最大MP", data.mp, ChangeClothes.ParameterType.MP));
            }

            if (data.propecy > 0)
            {
                info.Add(new GrantParameterInfo("予知力", data.propecy, ChangeClothes.ParameterType.Prophecy));
            }

            if (data.protection > 0)
            {
                info.Add(new GrantParameterInfo("神加護", data.protection, ChangeClothes.ParameterType.Protection));
            }

            if (data.agi > 0)
            {
                info.Add(new GrantParameterInfo("素早さ", data.agi, ChangeClothes.ParameterType.Agi));
            }

            if (data.arcanaCaptureUp > 0)
            {
                info.Add(new GrantParameterInfo("捕獲率", data.arcanaCaptureUp, ChangeClothes.ParameterType.ArcanaCaptureUp));
            }

            return info;
        }
    }
}

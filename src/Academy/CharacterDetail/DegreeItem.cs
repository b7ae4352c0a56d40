/*
 * Renders one degree row. The placeholder row (id -1) shows its markup-colored name as it is,
 * while real degrees get their name through SetTextAndColor plus an equipped marker.
 */
using UnityEngine;
using Academy.UI;
using Academy.Common;
using Academy.GameData;

namespace Academy.CharacterDetail
{
    public class DegreeItem : BaseItem<DegreeData>
    {
        [SerializeField] UILabel degree_name_label_; // 称号名ラベル
        [SerializeField] GameObject degree_equipment_obj_; // 装備中のメインオブジェクト
        public UILabel degree_name_label { get { return degree_name_label_; } }  

        public override void SetItem(DegreeData in_item_data, PushItemDelegate in_delegate)
        {
            base.SetItem(in_item_data, in_delegate);

            if (in_item_data.id == -1)
            {
                // The text carries its own NGUI color tags, so the label color is set to white to
                // leave them untinted.
                degree_name_label_.text = in_item_data.name;
                degree_name_label_.color = Color.white;
                degree_equipment_obj_.SetActive(false);
            }
            else
            {
				Common.Utility.SetTextAndColor(degree_name_label_, in_item_data.name, Color.white, false);
                degree_equipment_obj_.SetActive(in_item_data.is_equipment);
            }
            // The main-slot placeholder gets OutLayer; every other row gets ResetLayer.
            if (in_item_data.is_main_degree)
            {
                OutLayer();
            }
            else
            {
                ResetLayer();
            }
        }

        /// <summary>
        /// Empty override, so enabling a row runs no base OnEnable logic.
        /// </summary>
        public override void OnEnable() { }

    }
}

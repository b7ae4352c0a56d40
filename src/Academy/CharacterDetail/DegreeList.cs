/*
 * Handles presses on degree rows for DegreeController, and IsSelectDegree sorts each press. A row
 * that cannot be chosen disables the select button and only updates the preview text. A choosable
 * row recolors the placeholder row, updates the preview, enables the select button with the
 * controller's push_select and stores the pressed id in select_degree_id.
 */
using UnityEngine;
using System.Linq;
using Academy.UI;
using Academy.Common;
using Academy.GameData;

namespace Academy.CharacterDetail
{
    public class DegreeList : BaseList<DegreeData>
    {
        [SerializeField]
        DegreeController degree_ctr_;
        int select_degree_id_; // 選択した称号id
        /// <summary>
        /// Holds the select_degree_id that was current before the last real degree was chosen;
        /// choosing the placeholder does not update it.
        /// </summary>
        int old_select_degree_id_;

        public int select_degree_id{get{return select_degree_id_;}}
        public int old_select_degree_id { get { return old_select_degree_id_; } }

        public void SelectDegreeIDReset()
        {
            select_degree_id_ = 0;
        }

        public void UpdateSelectDegreeText(string in_name , string in_detail)
        {
            degree_ctr_.select_degree_name = in_name;
            degree_ctr_.select_degree_detail = in_detail;
        }

        protected override void PushItemDelegate(DegreeData in_item_data)
        {
            base.PushItemDelegate(in_item_data);

            if (IsSelectDegree(in_item_data) == false)
            {
                // Not choosable: selection is disabled but the preview still updates, and the
                // return below leaves select_degree_id unchanged.
                degree_ctr_.SetSelectButton(null);

                if (in_item_data.id == -1)
                {
                    // First throws when no shown row has id -1, so the current page must contain
                    // the placeholder.
                    var data = item_object_list.Where(p => (p.Key.id == -1)).First();

                    DegreeItem _degree = data.Value.GetComponent<DegreeItem>();
                    Common.Utility.SetTextAndColor(_degree.degree_name_label, "（はずす）", UnityEngine.Color.red, false);
                    UpdateSelectDegreeText(GameTextBank.GameTextList.GetTable("MyRoom", "NON_DEGREE_NAME").text, string.Empty);
                }

                else
                {
                    UpdateSelectDegreeText(in_item_data.name, in_item_data.explanation);
                }
                return;
            }

            else
            {
				if ( in_item_data.id == -1)
				{
					if (degree_ctr_.selection_border_num != 0)
					{
						var data1 = item_object_list.Where(p => (p.Key.id == -1)).First();

						DegreeItem _degree = data1.Value.GetComponent<DegreeItem>();
						Common.Utility.SetTextAndColor(_degree.degree_name_label, "（はずす）", UnityEngine.Color.red, false);
						UpdateSelectDegreeText(GameTextBank.GameTextList.GetTable("MyRoom", "NON_DEGREE_NAME").text, string.Empty);
					}
				}

                else
				{
					// 選択称号がメイン称号の場合「はずす」称号の色を黒にする
					if (degree_ctr_.selection_border_num != 0)
					{
						// item_list[0] is taken as the placeholder; its name loses the color
						// markup and its row is drawn in black.
						item_list[0].name = "（はずす）";

						foreach ( var data2 in item_object_list)
						{
							if ( data2.Key.id == -1)
							{
								Common.Utility.SetTextAndColor(data2.Value.GetComponent<DegreeItem>().degree_name_label, item_list[0].name, UnityEngine.Color.black, false);
								break;
							}
						}
					}

					UpdateSelectDegreeText(in_item_data.name, in_item_data.explanation);
					old_select_degree_id_ = select_degree_id_;
				}

                // Only choosable rows get a live select button.
                degree_ctr_.SetSelectButton(degree_ctr_.push_select);
            }
			select_degree_id_ = in_item_data.id;
        }


        /// <summary>
        /// 選択称号条件
        /// </summary>
        /// <returns></returns>
        bool IsSelectDegree(DegreeData in_degree_data)
        {
            // 押された称号データが装備中の称号か
            if (in_degree_data.is_equipment == true)
                return false;

            // Example: in slot 1 with equipped id 12, pressing id 12 is rejected. An empty slot
            // (-1) rejects the placeholder too, since -1 equals -1.
            int equippted_degree_id = GameSystem.user.parameter.degree_list.degree_id[degree_ctr_.selection_border_num];

            // 選択枠に装備中の称号か
            if (equippted_degree_id == in_degree_data.id)
                return false;

            // メイン称号は「はずす」を選択できない
            if (degree_ctr_.selection_border_num == 0 && in_degree_data.id == -1)
                return false;

            return true;
        }
    }
}

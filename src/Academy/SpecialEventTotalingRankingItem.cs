/*
 * A row of the contribution ranking. With data it shows the rank, the arcana names and the grouped
 * damage, drawing rank 1 at size 40 in yellow and other ranks at size 32 in white. With null data
 * it shows rank index + 1, dash placeholders and white size-32 damage text.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Academy
{
	namespace SpecialEvent
	{
		public class SpecialEventTotalingRankingItem : SpecialEventRankingItemBase
		{
			protected const int TOPRANK_FONTSIZE = 40;
			protected const int UNDERRANK_FONTSIZE = 32;

			[SerializeField]
			List<UILabel> arcanas_label_;
			[SerializeField]
			UILabel damage_label_;

			public void Setup(MonoBehaviour mono, API.EventJackmanRankingUserAPI.TotalingRankingInfo data, int index)
			{
				if (data != null)
				{
					SetupRank(mono, data.rank);
					SetArcanaName(data.arcanas);
					damage_label_.text = data.damage.ToString("#,0");
					damage_label_.fontSize = (data.rank == 1) ? TOPRANK_FONTSIZE : UNDERRANK_FONTSIZE;
					damage_label_.color = (data.rank == 1) ? Color.yellow : Color.white;
				}
				else
				{
					SetupRank(mono, index + 1);
					SetArcanaName(null);
					damage_label_.text = "----";
					damage_label_.fontSize = UNDERRANK_FONTSIZE;
					damage_label_.color = Color.white;
				}
			}

			/// <summary>
			/// Fills the label slots in order, and slots past the id list, or all slots when it is
			/// null, show "----". For example, 3 labels and 2 ids leave the third label as "----".
			/// Ids beyond the label count are not shown.
			/// </summary>
			void SetArcanaName(List<int> arcana_id_list)
			{
				if (arcana_id_list != null)
				{
					for (int i = 0; i < arcanas_label_.Count; ++i)
					{
						if (i < arcana_id_list.Count)
						{
							arcanas_label_[i].text = GameSystem.arcana_manager.GetArcanaData(arcana_id_list[i]).name;
						}
						else
						{
							arcanas_label_[i].text = "----";
						}
					}
				}
				else
				{
					for (int i = 0; i < arcanas_label_.Count; ++i)
					{
						arcanas_label_[i].text = "----";
					}
				}
			}
		}
	}
}

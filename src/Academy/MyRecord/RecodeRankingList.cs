/*
 * After the base handling of a tapped row, forwards that row's data to push_item when a handler is
 * assigned.
 */
using UnityEngine;
using System;

namespace Academy.MyRecord
{
	public class RecodeRankingList : BaseList<API.RecodeRankingData.RecodeData>
	{
		public System.Action<API.RecodeRankingData.RecodeData> push_item { private get; set; }

		protected override void PushItemDelegate(API.RecodeRankingData.RecodeData in_item_data)
		{
			base.PushItemDelegate(in_item_data);
			
			if(push_item != null)
			{
				push_item(in_item_data);
			}
		}
	}
}

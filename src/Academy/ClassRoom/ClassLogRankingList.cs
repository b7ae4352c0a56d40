/*
 * List view over ranking log entries; pressing an item runs the base list handler and then writes
 * a debug log line.
 */
using UnityEngine;

namespace Academy.ClassRoom
{
	/// @brief ランキング─覧用ビュー.
	public class ClassLogRankingList : BaseList<API.ClassRankingLogData.RankingLogData>
	{
		protected override void PushItemDelegate( API.ClassRankingLogData.RankingLogData in_item_data )
		{
			base.PushItemDelegate( in_item_data );
			Debug.Log( "***** ClassRankingList::PushItemDelegate *****" );
		}
	}
}

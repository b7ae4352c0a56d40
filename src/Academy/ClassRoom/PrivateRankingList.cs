/*
 * List view of private ranking records whose item press only runs the base list handler.
 */
namespace Academy.ClassRoom
{
	/// @brief プライベートランキング一覧用ビュー.
	public class PrivateRankingList : BaseList<GameData.PersonRankingData>
	{
		protected override void PushItemDelegate( GameData.PersonRankingData in_item_data )
		{
			base.PushItemDelegate( in_item_data );
		}
	}
}

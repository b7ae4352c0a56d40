namespace Academy.ClassRoom
{
	/// <summary>
	/// Number of the ranking row frame sprite ("classroom_ranking_frame_0N"); the record ranking
	/// uses 03 for other players and 04 for the player's own row.
	/// </summary>
	public enum PartnerBaseType
	{
		kOther = 1,			// 集計対象外
		kPartner = 2,		// 集計対象
		kSelfFalse = 3,		// 自分以外
		kSelfTrue = 4,		// 自分
	}
}

/*
 * Reply for the my-room information: a notice flag, the user's rank figures and a friend big
 * arcana entry, on top of the base response fields.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// マイルームの情報
	/// </summary>
	[Serializable] public class HomeInformationData : BaseAPIResponse
	{
		public bool isNewNotice;
		public RankingInfo rankingInfo;
		public FriendInformationData.FriendListData.FriendBigArcana frendBigArcana;

		[Serializable] public class RankingInfo
		{
			public int classRank;
			public int periodRank;
			public int privateRank;
			public int period_rank;
		}
	}
}

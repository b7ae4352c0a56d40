/*
 * Reply to friend/search. Here lastLoginDate is a string, but in FriendListData it is a uint, so
 * the two cannot share one reading.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// フレンド検索の結果
	/// </summary>
	[Serializable] public class FriendSearchData : BaseAPIResponse
	{
		public string friendId;
		public string name;
		public uint level;
		public string lastLoginDate;
		public FriendInfoData friendInfo;
		public FriendInfoIconData friend;
		public FriendRankingData ranking;
	}
}

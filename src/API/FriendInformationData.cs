namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// フレンド一覧
	/// </summary>
	[Serializable] public class FriendInformationData : BaseAPIResponse
	{
		public int friendCnt;
		public int maxFriendCnt;
		public int partnerCnt;
		public int partnerMax;
		public List<FriendListData> friendList;
		public List<FriendListData> requestList;
		public List<FriendListData> approvalWaitList;

		/// <summary>
		/// フレンド情報
		/// </summary>
		[Serializable] public class FriendListData
		{
			public string friendId;
			public string name;
			public int level;
			public string lastLoginDate;
			public string friendRegistDate;
			public string charaMakeData;
			public FriendInfoData friendInfo;
			public UserInformation.EquipmentData equipment;
			public FriendInfoIconData friend;
			public FriendRankingData ranking;
			public FriendBigArcana friendBigArcana;
			public BigArcanaData toDayFriendBigArcanaData;

			[Serializable] public class FriendBigArcana
			{
			}
		}
	}
}

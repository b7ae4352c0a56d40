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
		public uint partnerCnt;
		public uint partnerMax;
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
			public uint lastLoginDate;
			public string friendRegistDate;
			public string charaMakeData;
			public FriendInfoData friendInfo;
			public UserInformation.EquipmentData equipment;
			public FriendInfoIconData friend;
			public FriendRankingData ranking;
			public FriendBigArcana friendBigArcana;
			public BigArcanaData toDayFriendBigArcanaData;

			/// <summary>
			/// フレンド大アルカナ (the friend's raid)
			/// </summary>
			[Serializable] public class FriendBigArcana
			{
				public string name;
				public int bigArcanaLv;
				public int isMasterMode;		// 1: master mode
				public int hp;
				public int maxHp;
				public int battleNum;
				public int joinHelpCount;
				public int heldCnt;
				public bool allowHelpFlag;		// the player may join and help
				public long startTime;
				public long endTime;
				public long nowTime;			// server time when the data was sent
			}
		}
	}
}

/*
 * Reply describing a class: ids, several rank and total values, points and contribution, a
 * schedule list and the member list. UserData extends Bustup, so each member also carries whatever
 * Bustup declares besides the fields below.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// クラス情報
	/// </summary>
	[Serializable] public class ClassRoomInformationData : BaseAPIResponse
	{
		public int classId;
		public int graduatingClass;
		public List<SchedulesData> schedules;
		public List<UserData> users;
		public int classRankId;
		public int colorId;
		public int rank;
		public int dispClassRank;
		public int classTotal;
		public int classClassRank;
		public int privateRank;
		public int privateClassRank;
		public long bigArcanaPoint;
		public int contribution;


		/// <summary>
		/// 時間割
		/// </summary>
		[Serializable] public class SchedulesData
		{
			/// <summary>
			/// All four schedule times are long values, kept apart from the int user ids that
			/// follow.
			/// </summary>
			public long startTime;
			public long endTime;
			public long nowTime;
			public long blurTime;
			public int foundUserId;
			public int koUserId;
		}

		/// <summary>
		/// クラスのユーザー
		/// </summary>
		[Serializable] public class UserData : Bustup
		{
			public int userId;
			public string userName;
			public string degreeName;
			public int level;
			/// <summary>
			/// degreeOfContribution is a string, unlike the int contribution of the class itself.
			/// </summary>
			public string degreeOfContribution;
			public string introduction;
			public bool isFriend;
			/// <summary>
			/// pertner is int here but uint in ClassMateData.
			/// </summary>
			public int pertner;
		}
	}
}

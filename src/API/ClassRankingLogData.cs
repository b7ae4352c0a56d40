/*
 * Reply with classRankingLogs, one entry per logged user holding name, level, arcana name, three
 * time strings, a result and the arcana's HP.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// クラスランキングの履歴
	/// </summary>
	[Serializable] public class ClassRankingLogData : BaseAPIResponse
	{
		public List<RankingLogData> classRankingLogs;

		[Serializable] public class RankingLogData
		{
			public int userId;
			public string userName;
			public int level;
			public string arcanaName;
			public string actionTime;
			public string appearanceTime;
			public string crushingTime;
			public RankingLogResultData result;
			public int arcanaHp;
		}

		/// <summary>
		/// The result pairs an int type with a damage amount.
		/// </summary>
		[Serializable] public class RankingLogResultData
		{
			public int type;
			public int damage;
		}
	}
}

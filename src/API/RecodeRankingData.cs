/*
 * Record ranking reply: a summary time string and the ranked users. Each user has a rank, ids,
 * name, level, two hit counts, and isFriend and isMy flags.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// 戦績ランキング
	/// </summary>
	[Serializable] public class RecodeRankingData : BaseAPIResponse
	{
		public string summaryTime;
		public List<RecodeData> ranks;

		[Serializable] public class RecodeData
		{
			public int ranking;
			public int userId;
			public int partner;
			public bool isFriend;
			public bool isMy;
			public int id;
			public string userName;
			public int level;
			public int hitCount;
			public int confidenceHitCount;
		}
	}
}

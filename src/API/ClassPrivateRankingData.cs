/*
 * Reply holding a ranks list of personal ranking entries; each has display ranks, class ids,
 * contribution, percent, level, partner, user identity and friend and self flags.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// 個人ランキング
	/// </summary>
	[Serializable] public class ClassPrivateRankingData : BaseAPIResponse
	{
		public List<PrivateRankingData> ranks;

		[Serializable] public class PrivateRankingData
		{
			public int rank;
			public int dispRank;
			public int dispClassRankIdRank;
			public int classId;
			public int classRankId;
			public int classRankIdRank;
			public int colorId;
			public long contribution;
			public float percent;
			public int level;
			public int partner;
			public int userId;
			public string userName;
			/// <summary>
			/// Unlike ClassClassRnakingData entries, these have no bigArcanaPoint or isMyClass
			/// field.
			/// </summary>
			public bool isFriend;
			public bool isMySelf;
		}
	}
}

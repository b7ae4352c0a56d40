/*
 * Reply holding a ranks list; each entry mixes class ranks, ids and points with the listed user's
 * name, level, partner and relation flags.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// クラスランキング
	/// </summary>
	[Serializable] public class ClassClassRnakingData : BaseAPIResponse
	{
		public List<ClassRankingData> ranks;

		[Serializable] public class ClassRankingData
		{
			public int rank;
			public int dispRank;
			public int dispClassRankIdRank;
			public int classId;
			public int classRankId;
			public int classRankIdRank;
			public int colorId;
			public long contribution;
			public long bigArcanaPoint;
			public float percent;
			public int level;
			public int partner;
			public int userId;
			public string userName;
			public bool isFriend;
			/// <summary>
			/// isMyClass appears here but not in the entries of ClassPrivateRankingData.
			/// </summary>
			public bool isMyClass;
			public bool isMySelf;
		}
	}
}

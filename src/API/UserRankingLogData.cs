/*
 * The ranking result for the class, private and term rankings, each with a rank, a percent and a
 * list of RankPresent rewards. The class ranking also carries classRankIdPresent as a string.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// ランキングの結果
	/// </summary>
	[Serializable] public class UserRankingLogData
	{
		public int graduatingClass;
		public int nowClassRankId;
		public int classRank;
		public float classRankPercent;
		public int privateRank;
		public float privateRankPercent;
		public int termRank;
		public float termRankPercent;
		public List<RankPresent> classRankPresent;
		public string classRankIdPresent;
		public List<RankPresent> privateRankPresent;
		public List<RankPresent> termRankPresent;

		/// <summary>
		/// One reward line: an id, a display name, a count and a unit text.
		/// </summary>
		[Serializable] public class RankPresent
		{
			public int id;
			public string name;
			public int num;
			public string unit;
		}
	}
}

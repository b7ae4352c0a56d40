/*
 * Carries the sortie ranking reply: the shared BaseAPIResponse fields plus counters and the
 * SortieRankingInfo rows.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// 出撃ランキング
	/// </summary>
	[Serializable] public class SortieRankingResponse : BaseAPIResponse
	{
		public int dispFlag;
		public int count;
		public int period;
		public long killCount;
		public List<SortieRankingInfo> rankingInfo;
	}
}

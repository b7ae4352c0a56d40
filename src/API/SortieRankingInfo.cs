/*
 * Holds one entry of the sortie ranking that SortieRankingResponse lists in rankingInfo.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// 出撃ランキングの一人分
	/// </summary>
	[Serializable] public class SortieRankingInfo
	{
		public int rank;
		public string name;
		public int arcanaId;
		public string useRate;
	}
}

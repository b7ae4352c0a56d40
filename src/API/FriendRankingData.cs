/*
 * Serializable rank, point and period rank of one friend, nested in the friend list and search
 * replies.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// フレンドのランキング
	/// </summary>
	[Serializable] public class FriendRankingData
	{
		public int rank;
		public int point;
		public int period_rank;
	}
}

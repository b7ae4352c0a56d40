/*
 * One vote total: an arcanaId, its vote count and a name.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// 投票
	/// </summary>
	[Serializable] public class EventVoteData
	{
		public int arcanaId;
		public int vote;
		public string name;
	}
}

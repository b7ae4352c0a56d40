/*
 * Pairs a reward record id with an arcanaId.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// 投票報酬のクラス
	/// </summary>
	[Serializable] public class EventVoteRewardArcanaData
	{
		public int id;
		public int arcanaId;
	}
}

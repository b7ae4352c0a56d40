/*
 * One reward tier: id, presentList, the achievedVoteNumber it belongs to and its arcana entries.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// 投票数に応じた報酬
	/// </summary>
	[Serializable] public class EventVoteRewards
	{
		public int id;
		public List<SpecialBonusReward> presentList;
		public int achievedVoteNumber;
		public List<EventVoteRewardArcanaData> arcanaList;
	}
}

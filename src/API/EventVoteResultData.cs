namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// 投票の結果
	/// </summary>
	[Serializable] public class EventVoteResultData
	{
		public int votesTotal;
		public bool specialBonusFlag;
		public EventSpecialBonus voteSpRewardBonus;
		public List<EventVoteRewards> rewardsByVoteTotal;
	}
}

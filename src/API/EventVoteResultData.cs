namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// 投票の結果
	/// </summary>
	[Serializable] public class EventVoteResultData
	{
		public List<EventVoteData> votesTotal;	// votes of each arcana
		public bool specialBonusFlag;
		public EventSpecialBonus voteSpRewardBonus;
		public List<EventVoteRewards> rewardsByVoteTotal;
	}
}

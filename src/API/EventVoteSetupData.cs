/*
 * Setup record: open flag, contest event id, selfVoteTotalNumber and the reward tiers.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// 投票イベントの準備データ
	/// </summary>
	[Serializable] public class EventVoteSetupData
	{
		public bool isEventOpen;
		public int openContestEventId;
		public int selfVoteTotalNumber;
		public List<EventVoteRewards> rewardsByVoteTotal;
	}
}

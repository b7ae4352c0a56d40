/*
 * One open prediction as listed: flags, end and odds times, a tweet id, the waiting enemy and its
 * answer choices, on top of BaseAnswerDataList.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// 予想対象の情報
	/// </summary>
	[Serializable] public class PredictionData : BaseAnswerDataList
	{
		public int newFlag;
		public int confidenceFlag;
		public string questionEndDate;
		public int endDate;
		public long odsFixingTime;
		public long odsUpdateTime;
		public int onceAnswerFlag;
		public long time;
		public string tweetId;
		public AnswerWaitEnemy enemy;
		public List<AnswerWait> answerlist;
	}
}

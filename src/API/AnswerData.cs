/*
 * Serializable record of one answer: id, type, detail text and a cancel flag, amount counters,
 * lists of old answers, correct entries and user answers, user_info and a friend list.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// 予想の答えの情報
	/// </summary>
	[Serializable] public class AnswerData
	{
		public int id;
		public int type;
		public string detail;
		public bool cancelFlag;

		public int friendBonus;
		public int giveawayAmount;
		public int totalAmount;
		public int predictionOverlapCnt;
		public string janAnswer;
		public List<OldAnswerList> answerList;
		public List<CorrectList> correctList;
		public List<UserAnsList> userAnsList;
		public UserInformation user_info;
		public List<FriendData> friend;
	}
}

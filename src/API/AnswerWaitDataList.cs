/*
 * Extends BaseAnswerDataList with three date strings, a confidence flag, one enemy entry and a
 * list of AnswerWait items.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// 発表待ちの予想対象の情報
	/// </summary>
	[Serializable] public class AnswerWaitDataList : BaseAnswerDataList
	{
		public int confidenceFlag;
		public string questionEndDate;
		public string endDate;
		public string openAnswerDate;
		public AnswerWaitEnemy enemy;
		public List<AnswerWait> answerlist;
	}
}

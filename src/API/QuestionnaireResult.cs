/*
 * One questionnaire choice's result: answer count, percentage and the choice number.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// アンケートの結果
	/// </summary>
	[Serializable] public class QuestionnaireResult
	{
		public uint answerCnt;
		public float answerPer;
		public int number;
	}
}

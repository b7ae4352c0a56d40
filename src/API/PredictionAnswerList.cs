/*
 * Reply with a prediction's answer, a resume flag and the presents for correct answers.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// 予想の答え
	/// </summary>
	[Serializable] public class PredictionAnswerList : BaseAPIResponse
	{
		public AnswerData prediction;
		public bool isResume;
		public List<SpecialQuestionPresent> correctPresent;
	}
}

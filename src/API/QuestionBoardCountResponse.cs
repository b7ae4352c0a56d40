/*
 * Reply mapping string keys to post counts for prediction boards.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// 予想の掲示板の書き込み数
	/// </summary>
	[Serializable] public class QuestionBoardCountResponse : BaseAPIResponse
	{
		public Dictionary<string, int> count;
	}
}

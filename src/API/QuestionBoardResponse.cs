/*
 * Reply with one question's board posts, its id and the total post count.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// 予想の掲示板
	/// </summary>
	[Serializable] public class QuestionBoardResponse : BaseAPIResponse
	{
		public int questionId;
		public int totalCount;
		public List<BoardData> questionBoard;
	}
}

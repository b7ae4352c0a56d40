/*
 * Reply listing board ranks; each entry names a prediction by id and gives its rank numbers,
 * number and title.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// 掲示板ランキング
	/// </summary>
	[Serializable] public class PredictionChatBoardRanking : BaseAPIResponse
	{
		public List<BoardRank> boardRanking;

		[Serializable] public class BoardRank
		{
			public int predictionId;
			public int rank;
			public int ranking;
			public int no;
			public string title;
		}
	}
}

/*
 * Reply giving a rank, a totalCount and the list of board posts.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// クラスの掲示板
	/// </summary>
	[Serializable] public class ClassBoardResponse : BaseAPIResponse
	{
		public int rank;
		public int totalCount;
		public List<BoardData> classBoard;
	}
}

/*
 * Serializable record of a friend's class, class rank, colour, title, message, partner and
 * prediction counts, nested in the friend list and friend search replies.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// フレンドのクラス、称号と成績
	/// </summary>
	[Serializable] public class FriendInfoData
	{
		public uint userId;
		public int classId;
		public int classRankId;
		public int colorId;
		public string degreeName;
		public string message;
		public int notUse;
		public int pertner;
		public int totalPrediction;
		public int hittimes;
	}
}

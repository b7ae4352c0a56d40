/*
 * One answer of a user, with its bet, odds and free-ride fields, as serialized data.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// ユーザーの回答
	/// </summary>
	[Serializable] public class UserAnsList
	{
		public int id;
		public int userId;
		public int number;
		public int bet;
		public double ods;
		public int confidenceFlag;
		public int cntFreeRidden;
		public int freeRideTo;
		public int oneGiveawayAmount;
	}
}

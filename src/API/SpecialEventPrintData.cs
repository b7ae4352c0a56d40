/*
 * One event print task: its text, a reward-taken flag and the reward's type and quantity.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// イベントのプリント課題
	/// </summary>
	[Serializable] public class SpecialEventPrintData
	{
		public int id;
		public string title;
		public string detail;
		public int getRewardFlag;
		public int rewardType;
		public int rewardQuantity;
	}
}

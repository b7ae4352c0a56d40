/*
 * One reward entry; UserInfoDataList.presentList holds a list of these.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// 報酬
	/// </summary>
	[Serializable] public class SpecialBonusReward
	{
		public int rewardId;
		public int rewardType;
		public string rewardName;
		public int rewardQuantity;
	}
}

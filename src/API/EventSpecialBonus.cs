/*
 * Serializable reply carrying only a presentList of SpecialBonusReward entries.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// イベントの特別報酬
	/// </summary>
	[Serializable] public class EventSpecialBonus : BaseAPIResponse
	{
		public List<SpecialBonusReward> presentList;
	}
}

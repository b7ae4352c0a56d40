/*
 * Four long totals making up a reward result, with no base response fields.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// メジャー優勝ランキングの報酬内容
	/// </summary>
	[Serializable] public class MajorResultData
	{
		public long totalDamage;
		public long discoveryPoint;
		public long subjugationPoint;
		public long activebattleBonus;
	}
}

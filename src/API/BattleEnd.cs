/*
 * Reply with an error flag, weekId, an event battle block, two reward lists, a kill count,
 * per-arcana results and two gold amounts.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// バトル終了の結果
	/// </summary>
	[Serializable] public class BattleEnd : BaseAPIResponse
	{
		public bool is_error;
		public int weekId;
		public BattleEndEventBattle eventBattle;
		public List<SpecialBonusReward> presentList;
		public int killCount;
		public List<SpecialBattleBonusReward> eventPresentList;
		public List<BattleEndData> battleResult;
		public int returnGold;
		public int gold;
	}
}

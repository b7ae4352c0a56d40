using System;
using System.Collections.Generic;

namespace Academy.GameData
{
	/// <summary>
	/// One skill use inside a turn action: its hits in order.
	/// </summary>
	[Serializable]
	public class BattleSkillStack
	{
		public bool		use_special_skill;		// 必殺技
		public List<BattleActionStack>	actions = new List<BattleActionStack>();
	}
}

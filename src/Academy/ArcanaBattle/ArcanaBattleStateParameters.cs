/*
 * Holds the string names used by the battle state logic, grouped by the prefixes Tri_, Bool_ and
 * Int_. Each value equals the member name without its prefix, and it has to match wherever that
 * name is looked up.
 */
using UnityEngine;

namespace Academy.ArcanaBattle
{
	public class ArcanaBattleStateParameters
	{
		/// <summary>
		/// Tri_ names are the triggers: cancel, next state, escape and skip.
		/// </summary>
		public const string Tri_Cancel			= "Cancel";
		public const string Tri_NextState		= "NextState";
		public const string Tri_Escape			= "Escape";
		public const string Tri_Skip			= "Skip";

		public const string Bool_Entry			= "Entry";
		public const string Bool_Exit			= "Exit";
		public const string Bool_Prophecy		= "Prophecy";
		public const string Bool_Avoidance		= "Avoidance";
		public const string Bool_IsShopWindowOpen	= "IsShopWindowOpen";
		public const string Bool_EventBattleReStart	= "EventBattleReStart";
		public const string Bool_ReStart	= "ReStart";

		public const string Int_ArcanaType		= "ArcanaType";
		public const string Int_BattleSelect	= "BattleSelect";
		public const string Int_BattleStatus	= "BattleStatus";
		public const string Int_TotalTurn		= "TotalTurn";
		public const string Int_EventBattleResult	= "EventBattleResult";
	}
}

namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// イベントバトル開始の結果
	/// </summary>
	[Serializable] public class EventBattleResponse : BattleStartData
	{
	}
}

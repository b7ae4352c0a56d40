/*
 * Request for an event battle: unsigned flag and use type, stage id and count, enemy type and
 * ticket count.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// イベントバトル開始の送信データ
	/// </summary>
	[Serializable] public class EventBattlePost : BaseAPIRequest
	{
		public uint eventFlag;
		public uint useType;
		public int stage_id;
		public int stage_cnt;
		public int enemyType;
		public int ticketCnt;
	}
}

/*
 * Serializable event battle record: event_id plus a banner holding amethyst and ticket costs and a
 * stage id with a count.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// イベントバトルの情報
	/// </summary>
	[Serializable] public class EventBattleInfo
	{
		public int event_id;
		public BannerData banner;

		[Serializable] public class BannerData
		{
			public int use_amethyst;
			public int use_ticket;
			public BattleInfoData battleInfo;
		}

		[Serializable] public class BattleInfoData
		{
			public int stageId;
			public int num;
		}
	}
}

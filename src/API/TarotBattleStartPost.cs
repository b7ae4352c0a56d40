/*
 * The request body TarotBattleStartAPI posts: a stage count and a use type.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// タロットバトル開始の送信データ
	/// </summary>
	[Serializable] public class TarotBattleStartPost : BaseAPIRequest
	{
		public int stage_cnt;
		public int useType;
	}
}

/*
 * Request naming the saved battle to delete by its int id.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// 保存したバトルを消す送信データ
	/// </summary>
	[Serializable] public class SavedBattleDeletePost : BaseAPIRequest
	{
		public int id;
	}
}

/*
 * Request carrying a saved battle id and an int returnFlag.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// バトル保存の送信データ
	/// </summary>
	[Serializable] public class BattleSavePost : BaseAPIRequest
	{
		public int id;
		public int returnFlag;
	}
}

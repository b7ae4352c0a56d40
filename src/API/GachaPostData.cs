/*
 * Request body shared by both summon APIs: a count and a type.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// 召喚の送信データ
	/// </summary>
	[Serializable] public class GachaPostData : BaseAPIRequest
	{
		public int cnt;
		public int type;
	}
}

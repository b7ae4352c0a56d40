/*
 * Request body for event/getType, made of a single type value.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// イベント種類取得の送信データ
	/// </summary>
	[Serializable] public class GetEventTypeAPIPost : BaseAPIRequest
	{
		public int type;
	}
}

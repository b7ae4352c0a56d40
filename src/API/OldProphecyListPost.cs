/*
 * Request for the past-prediction list, carrying one long timestamp.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// 結果一覧の送信データ
	/// </summary>
	[Serializable] public class OldProphecyListPost : BaseAPIRequest
	{
		public long timeStamp;
	}
}

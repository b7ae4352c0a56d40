/*
 * Request for the prediction list, carrying one long timestamp.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// 予想一覧の送信データ
	/// </summary>
	[Serializable] public class PredictionListPost : BaseAPIRequest
	{
		public long timeStamp;
	}
}

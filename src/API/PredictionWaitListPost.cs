/*
 * Request for the waiting-prediction list, carrying one long timestamp.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// 発表待ち一覧の送信データ
	/// </summary>
	[Serializable] public class PredictionWaitListPost : BaseAPIRequest
	{
		public long timeStamp;
	}
}

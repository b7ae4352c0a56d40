/*
 * Request for a prediction's detail, naming the prediction by id.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// 予想詳細の送信データ
	/// </summary>
	[Serializable] public class PredictionDetailPost : BaseAPIRequest
	{
		public int predictionId;
	}
}

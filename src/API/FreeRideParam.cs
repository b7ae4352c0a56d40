/*
 * Request body for prediction/freeRideFriend, made of a prediction ID and a question ID.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// ただ乗りフレンドの送信データ
	/// </summary>
	[Serializable] public class FreeRideParam : BaseAPIRequest
	{
		public uint predictionId;
		public int questionId;
	}
}

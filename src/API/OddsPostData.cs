/*
 * Request naming, by its id, the prediction whose odds are wanted.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// オッズの送信データ
	/// </summary>
	[Serializable] public class OddsPostData : BaseAPIRequest
	{
		public int predictionId;
	}
}

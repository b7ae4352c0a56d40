/*
 * Request that adds only a predictId to BaseAPIRequest.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// 予想締め切りの送信データ
	/// </summary>
	[Serializable] public class EndPredictPostData : BaseAPIRequest
	{
		public int predictId;
	}
}

/*
 * Request body for present/get, made of a present ID and a flag for taking all presents.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// プレゼント受け取りの送信データ
	/// </summary>
	[Serializable] public class GetPresentPost : BaseAPIRequest
	{
		public int presentId;
		public int allGetFlag;
	}
}

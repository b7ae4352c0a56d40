/*
 * Request that carries one native token string besides the base request fields.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// ネイティブセッション作成の送信データ
	/// </summary>
	[Serializable] public class NativeSessionCreateData : BaseAPIRequest
	{
		public string nativeToken;
	}
}

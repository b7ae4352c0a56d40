namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// ネイティブセッション作成の結果
	/// </summary>
	[Serializable] public class NativeSessionData : BaseAPIResponse
	{
	}
}

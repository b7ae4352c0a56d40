namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// 基本情報の更新結果
	/// </summary>
	[Serializable] public class UpdateBasicInfoResponse : BaseAPIResponse
	{
	}
}

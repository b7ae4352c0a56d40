namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// 誕生日の更新結果
	/// </summary>
	[Serializable] public class UpdateBirthdayResponse : BaseAPIResponse
	{
	}
}

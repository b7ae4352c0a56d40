namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// 称号と装備の更新結果
	/// </summary>
	[Serializable] public class UserUpdateTitleData : BaseAPIResponse
	{
	}
}

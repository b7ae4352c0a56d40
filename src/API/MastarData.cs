namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// マスターデータ
	/// </summary>
	[Serializable] public class MastarData : BaseAPIResponse
	{
		public long androidResVer;
		public string resource;
	}
}

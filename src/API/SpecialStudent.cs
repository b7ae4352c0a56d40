namespace API {
	using System;

	/// <summary>
	/// 特待生の情報
	/// </summary>
	[Serializable] public class SpecialStudent
	{
		public int flag;		// 1:特待生
		public string limit;	// 期限 "yyyy-MM-dd HH:mm:ss"
	}
}

namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// フレンドのアイコン（バストアップ）の情報
	/// </summary>
	[Serializable] public class FriendInfoIconData : Bustup
	{
	}
}

/*
 * One board post: the poster's userName and the post content.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// 掲示板の書き込み
	/// </summary>
	[Serializable] public class BoardData
	{
		public string userName;
		public string content;
	}
}

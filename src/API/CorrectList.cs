/*
 * One correct entry pairing an id with a number.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// 正解
	/// </summary>
	[Serializable] public class CorrectList
	{
		public int id;
		public int number;
	}
}

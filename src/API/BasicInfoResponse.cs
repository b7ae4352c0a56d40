/*
 * Reply carrying a name, a birthday string, a needAmethyst count and parts entries, each with id,
 * category and name.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// 基本情報
	/// </summary>
	[Serializable] public class BasicInfoResponse : BaseAPIResponse
	{
		public string name;
		public string birthday;
		public int needAmethyst;
		public List<PartsList> parts_list;

		[Serializable] public class PartsList
		{
			public int id;
			public int category;
			public string name;
		}
	}
}

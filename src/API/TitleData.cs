/*
 * The request UpdateTitleAPI posts: title, equip and display-equip id lists plus one flag.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// 称号と装備の更新の送信データ
	/// </summary>
	[Serializable] public class TitleData : BaseAPIRequest
	{
		public List<int> title;
		public List<int> equip;
		public List<int> equipDisplay;
		public int mufflerFlag;
	}
}

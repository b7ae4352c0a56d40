/*
 * Reply that wraps the loaded settings in a single optionLoad field.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// 設定の読み込み結果
	/// </summary>
	[Serializable] public class OptionData : BaseAPIResponse
	{
		public OptionLoadData optionLoad;
	}
}

/*
 * Request with a saved battle id and a skill item list that starts as an empty list rather than
 * null.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// 保存したバトルで全滅した送信データ
	/// </summary>
	[Serializable] public class BattleSaveAllDeadPost : BaseAPIRequest
	{
		public int id;
		public List<SkillItemData> skillItemData = new List<SkillItemData>();
	}
}

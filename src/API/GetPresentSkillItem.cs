/*
 * Like GetPresentItem, but it adds a skill item name and has no total quantity field.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// 受け取ったスキルアイテム
	/// </summary>
	[Serializable] public class GetPresentSkillItem
	{
		public int presentId;
		public int itemId;
		public string itemName;
		public int addQuantity;
		public string skillItemName;
		public int failedReceiptFlag;
	}
}

/*
 * Serializable record of one received present: present ID, item ID and name, amount added, failure
 * flag and new total.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// 受け取ったアイテム
	/// </summary>
	[Serializable] public class GetPresentItem
	{
		public int presentId;
		public int itemId;
		public string itemName;
		public int addQuantity;
		public int failedReceiptFlag;
		public int totalQuantity;
	}
}

/*
 * Serializable item ID, quantity and name for one item gained from a summon.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// 召喚で得たアイテム
	/// </summary>
	[Serializable] public class GachaGetItem
	{
		public int itemId;
		public int quantity;
		public string name;
	}
}

/*
 * Summon reply with both amethyst balances, the items and arcana obtained, and the user's arcana.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// 召喚の結果
	/// </summary>
	[Serializable] public class RareGachaData : BaseAPIResponse
	{
		public int amethyst;
		public int freeAmethyst;
		public List<GachaGetItem> get_item;
		public List<ArcanaData> get_arcana;
		public List<ArcanaData> user_arcana;
	}
}

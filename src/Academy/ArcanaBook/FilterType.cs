/*
 * Numbers the book's rarity and garment filters.
 */
namespace Academy.ArcanaBook {
	/// <summary>
	/// フィルターの種類
	/// </summary>
	[System.Serializable]
	public enum FilterType {
		kFilterTypeR1 = 0,
		kFilterTypeR2 = 1,
		kFilterTypeR3 = 2,
		/// <summary>
		/// Shares the value 3 with kFilterTypeGarment0 and acts as the count of the rarity filters
		/// R1 to R3.
		/// </summary>
		_kFilterTypeMaxRarity = 3,
		kFilterTypeGarment0 = 3,
		kFilterTypeGarment1 = 4,
		_kFilterTypeMax = 4,
	}
}

/*
 * Suit codes 0 through 9 are consecutive, while Major is 100 and Test is 500.
 */
namespace Academy.Arcana {
	/// <summary>
	/// アルカナのスート
	/// </summary>
	public enum ArcanaSuit {
		Magic = 0,
		Cup = 1,
		Sword = 2,
		Coin = 3,
		Angel = 4,
		Demon = 5,
		God = 6,
		Mage = 7,
		GuardianTrans = 8,
		Trans = 9,
		Major = 100,
		Test = 500,
	}
}

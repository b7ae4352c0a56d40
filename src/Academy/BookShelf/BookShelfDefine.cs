/*
 * Defines the kinds of book sprite and the open or read state of a book.
 */
namespace Academy.BookShelf {
	/// <summary>
	/// 本のスプライトの種類
	/// </summary>
	public enum BookSpriteType {
		/// <summary>
		/// Values start at 1, so a BookSpriteType of zero matches no named member.
		/// </summary>
		ADV_READABLE = 1,
		ADV_NOT_READABLE = 2,
		ADV_LOCK = 3,
		BATTLE_READABLE = 4,
		BATTLE_NOT_READABLE = 5,
		BATTLE_LOCK = 6,
		TUTORIAL = 7,
		GURIMOIRE_READABLE = 8,
		GURIMOIRE_NOT_READABLE = 9,
		GURIMOIRE_LOCK = 10,
		TUTORIAL_NOT_READABLE = 11,
	}

	/// <summary>
	/// 本の状態
	/// </summary>
	public enum BookStatus {
		None,
		Open,
		ReadEnd,
	}
}

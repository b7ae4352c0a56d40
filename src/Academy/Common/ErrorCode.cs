using API;

namespace Academy.Common {
	/// <summary>
	/// Server reply codes that screens handle by name. Each one is a code of ErrorCodeList.
	/// </summary>
	public enum ErrorCode {
		// Codes that end the daily print check; the summon screen checks the same ones by number.
		UserApiTokenEmpty			= ErrorCodeList.code20112,
		UserApiTokenNothing			= ErrorCodeList.code20113,
		UserApiTokenUnmatch			= ErrorCodeList.code20111,
		UserApiDataExpired			= ErrorCodeList.code20041,	// 日付が変わりました
		UserApiMergeed				= ErrorCodeList.code20111,	// データが別の端末に引き継がれています

		// Story read-start refusals; the story screen leaves on the same four codes.
		StoryApiNotReadable			= ErrorCodeList.code20129,
		LimitItemOver				= ErrorCodeList.code20130,
		AdvApiNotPlayable			= ErrorCodeList.code20131,
		ShopNotEnoughGurimoireKey	= ErrorCodeList.code20132,
		StoryApiNotOpenBook			= ErrorCodeList.code20133,

		ShopNotEnoughAmethyst		= ErrorCodeList.code20150,	// アメジストが不足しています
		StoryApiNotEnoughAmethyst	= ErrorCodeList.code20150,

		SERVERTEMPORARILYUNAVAILABLE	= ErrorCodeList.code30025,	// サーバー混雑のため利用できません
	}
}

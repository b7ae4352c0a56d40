/*
 * Reports Google Play Games achievements from the current user's counters. Each check that passes
 * calls GooglePlayServiceModule.Achievement with the caller's status and an empty callback, so
 * results are ignored. Nothing records what was already sent, so every call re-reports every
 * threshold that is met, and the first-login achievement is sent unconditionally on each call.
 */
using System.Collections.Generic;
using System.Linq;
using Academy;
using Academy.Equipment;

/// <summary>
/// GPGS達成チェック
/// </summary>
public static class GPGSPerformanceCheck
{
	/// <summary>
	/// 日記カテゴリのGPGS達成チェック処理
	/// </summary>
	/// <param name="in_status">向き状態</param>
	public static void GPGSPerformanceClearCheck(GooglePlayServiceModule.AchievementStatus in_status)
	{
		// 初ログイン
		GooglePlayServiceModule.Achievement("ACHIEVEMENT_ID_FIRST_LOGIN", in_status, (bool success) => {});
		// Thresholds are inclusive (>=), so a count of exactly 50 qualifies.
		if (GameSystem.user.user_info.loginCnt >= 50) {
			// ログイン50回
			GooglePlayServiceModule.Achievement("ACHIEVEMENT_ID_FIFTY_LOGINS", in_status, (bool success) => {});
		}

		// 初ヒット
		if (GameSystem.user.user_info.hittimes >= 1) {
			// in_status is passed through unchanged to every call.
			GooglePlayServiceModule.Achievement("ACHIEVEMENT_ID_FIRST_PREDICTION", in_status, (bool success) => {});
		}
		// 100回ヒット
		if (GameSystem.user.user_info.hittimes >= 100) {
			GooglePlayServiceModule.Achievement("ACHIEVEMENT_ID_ONE_HUNDRED_PREDICTIONS", in_status, (bool success) => {});
		}

		// 10回予言
		if (GameSystem.user.user_info.totalPrediction >= 10) {
			// Lower and higher tiers are checked independently, so a count of 100 sends both the
			// 10 and 100 achievements.
			GooglePlayServiceModule.Achievement("ACHIEVEMENT_ID_TEN_PROPHECIES", in_status, (bool success) => {});
		}
		// 100回予言
		if (GameSystem.user.user_info.totalPrediction >= 100) {
			GooglePlayServiceModule.Achievement("ACHIEVEMENT_ID_ONE_HUNDRED_PROPHECIES", in_status, (bool success) => {});
		}

		// 初予言的中
		if (GameSystem.user.user_info.successtimes >= 5) {
			// This achievement is sent once successtimes reaches 5.
			GooglePlayServiceModule.Achievement("ACHIEVEMENT_ID_FIRST_HIT_PROPHECIES", in_status, (bool success) => {});
		}
		// 予言50回的中
		if (GameSystem.user.user_info.successtimes >= 50) {
			GooglePlayServiceModule.Achievement("ACHIEVEMENT_ID_FIFTY_HIT_PROPHECIES", in_status, (bool success) => {});
		}

		// 10回アルカナキャプチャ
		if (GameSystem.user.user_info.arcanaCaptureCnt >= 10) {
			GooglePlayServiceModule.Achievement("ACHIEVEMENT_ID_TEN_ARCANA_CAPTURES", in_status, (bool success) => {});
		}
		// 100回アルカナキャプチャ
		if (GameSystem.user.user_info.arcanaCaptureCnt >= 100) {
			GooglePlayServiceModule.Achievement("ACHIEVEMENT_ID_ONE_HUNDRED_ARCANA_CAPTURES", in_status, (bool success) => {});
		}

		// 初バトル
		if (GameSystem.user.user_info.totalBattle >= 10) {
			// This achievement is sent once totalBattle reaches 10.
			GooglePlayServiceModule.Achievement("ACHIEVEMENT_ID_FIRST_BATTLE", in_status, (bool success) => {});
		}
		// 100回バトル
		if (GameSystem.user.user_info.totalBattle >= 100) {
			GooglePlayServiceModule.Achievement("ACHIEVEMENT_ID_ONE_HUNDRED_BATTLES", in_status, (bool success) => {});
		}

		// 時事予言10回的中		分野ID変えたらここも変更
		if (GameSystem.user.user_info.currentEvents[0] >= 10) {
			// Each category check reads only index 0 of that category's array; an empty array
			// there would throw before the later checks run.
			GooglePlayServiceModule.Achievement("ACHIEVEMENT_ID_CURRENT_AFFAIRS_TEN_HIT", in_status, (bool success) => {});
		}
		// アニメ予言10回的中
		if (GameSystem.user.user_info.anime[0] >= 10) {
			GooglePlayServiceModule.Achievement("ACHIEVEMENT_ID_ANIME_TEN_HIT", in_status, (bool success) => {});
		}
		// エンタメ予言10回的中
		if (GameSystem.user.user_info.Entertainment[0] >= 10) {
			GooglePlayServiceModule.Achievement("ACHIEVEMENT_ID_ENTERTAINMENT_TEN_HIT", in_status, (bool success) => {});
		}
		// スポーツ予言10回的中
		if (GameSystem.user.user_info.sport[0] >= 10) {
			GooglePlayServiceModule.Achievement("ACHIEVEMENT_ID_SPORTS_TEN_HIT", in_status, (bool success) => {});
		}
		// 趣味娯楽10回的中
		if (GameSystem.user.user_info.hobby[0] >= 10) {
			GooglePlayServiceModule.Achievement("ACHIEVEMENT_ID_HOBBY_TEN_HIT", in_status, (bool success) => {});
		}
		// 暮らし予言10回的中
		if (GameSystem.user.user_info.non[0] >= 10) {
			GooglePlayServiceModule.Achievement("ACHIEVEMENT_ID_LIFE_TEN_HIT", in_status, (bool success) => {});
		}
		// 美食予言10回的中
		if (GameSystem.user.user_info.gourmet[0] >= 10) {
			GooglePlayServiceModule.Achievement("ACHIEVEMENT_ID_GOURMET_TEN_HIT", in_status, (bool success) => {});
		}
		// 政治経済予言10回的中
		if (GameSystem.user.user_info.politics[0] >= 10) {
			GooglePlayServiceModule.Achievement("ACHIEVEMENT_ID_POLITICS_TEN_HIT", in_status, (bool success) => {});
		}

		// 防具10種以上所持
		List<EquipmentData> equipment = AppGameData.temporary.equipment_data_list.Where((da) => da.sex == GameSystem.user.parameter.sex).Where((da) => (da.category != 10) && da.category != 12 && da.equip_id != 10500000 && da.equip_id != 20500000).ToList();
		// Counts equipment entries matching the user's sex, excluding categories 10 and 12 and two
		// specific IDs. Ten or more list entries trigger the achievement, whether or not they are
		// distinct items.
		if (equipment.Count >= 10) {
			GooglePlayServiceModule.Achievement("ACHIEVEMENT_ID_TEN_EQUIPMENT", in_status, (bool success) => {});
		}
	}
}

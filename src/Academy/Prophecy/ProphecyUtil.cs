/*
 * Static helpers for the prophecy screens. They test categories on prophecy data, look up answer
 * entries by zero-based choice position, decide whether betting is still open and whether the
 * remaining-count or overlap alerts show, and pick and order friends' answers for one choice. They
 * also delete the cached prophecy list files and format a date shifted back by one day. Friend
 * answers store a one-based choice id in friend_anser_id, so every friend lookup compares against
 * select_num + 1. All members are static constants or methods and keep no state between calls.
 */
using API;
using Academy.GameData;
using FriendAnswerData = Academy.GameData.FriendAnswerData;
using Academy.Common;
using Academy.ProphecyList;
using Academy.Prophecy;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Academy.Prophecy
{
	/// <summary>
	/// 予言で使うメソッド集
	/// </summary>
	public class ProphecyUtil
	{
		/// <summary>
		/// IsSpecialProphecyCategory tests for this value, and IsShowAlarmPossibleCnt uses that
		/// test to hide the remaining-bet alert when only one bet is allowed.
		/// </summary>
		public const int SpecialProphecyCategory = 9;						// 特別カテゴリー（その他のカテゴリーと挙動を変える）

		/// <summary>
		/// IsQuestionnaireProphecyCategory tests for this value; SelectAnswer hides its gold label
		/// for it.
		/// </summary>
		public const int QuestionnaireProphecyCategory = 10;							// アンケートカテゴリー

		/// <summary>
		/// One day in seconds (86400), subtracted from a unix time by the two date formatters at
		/// the end of the class.
		/// </summary>
		public const long kJanAddInfoTimeLimit = 24 * 60 * 60;

		/// <summary>
		/// 特別カテゴリー?
		/// </summary>
		/// <param name="data">予言データ</param>
		/// <returns>結果</returns>
		public static bool IsSpecialProphecyCategory(ProphecyData data)
		{
			// Null data counts as not special instead of throwing.
			if (data == null)
			{
				return false;
			}
			return IsSpecialProphecyCategory(data.category);
		}

		/// <summary>
		/// 特別カテゴリー?
		/// </summary>
		/// <param name="in_category">カテゴリー</param>
		/// <returns>結果</returns>
		public static bool IsSpecialProphecyCategory(int in_category)
		{
			return (in_category == SpecialProphecyCategory);
		}

		/// <summary>
		/// Null-tolerant questionnaire test: null data gives false, otherwise the category is
		/// compared with QuestionnaireProphecyCategory.
		/// </summary>
		public static bool IsQuestionnaireProphecyCategory(ProphecyData data)
		{
			if (data == null)
			{
				return false;
			}
			return IsQuestionnaireProphecyCategory(data.category);

		}
		public static bool IsQuestionnaireProphecyCategory(int in_category)
		{
			return ( in_category == QuestionnaireProphecyCategory );
		}

		/// <summary>
		/// 指定した要素の回答データを取得する
		/// </summary>
		/// <param name="data">予言データ</param>
		/// <param name="select_num">選択された番号</param>
		/// <returns>回答データ</returns>
		public static ProphecyAnswerData GetAnswerDataBySelectNum(ProphecyData data, int select_num)
		{
			// Returns null when any link of the chain is missing or select_num is at or past the
			// end; for example, a list of four entries with select_num 4 gives null.
			if (data == null || 
				data.detail_data == null || 
				data.detail_data.prophecy_answer_data_list == null || 
				data.detail_data.prophecy_answer_data_list.Count <= select_num)
			{
				return null;
			}
			// 指定した要素
			ProphecyAnswerData answer = data.detail_data.prophecy_answer_data_list[select_num];

			return answer;
		}

		/// <summary>
		/// 指定した要素の投票を行ったかどうか調べる
		/// </summary>
		/// <param name="data">予言データ</param>
		/// <param name="select_num">選択された番号</param>
		/// <returns>投票したならば</returns>
		public static bool IsAlreadyAnswer(ProphecyData data, int select_num)
		{
			// 指定した要素
			ProphecyAnswerData answer = GetAnswerDataBySelectNum(data, select_num);
			// A missing entry counts as not yet voted.
			if (answer == null)
			{
				return false;
			}
			return IsAlreadyAnswer(answer);
		}

		/// <summary>
		/// 指定した要素の投票を行ったかどうか調べる
		/// </summary>
		/// <param name="answer">回答データ</param>
		/// <returns>投票したならば</returns>
		public static bool IsAlreadyAnswer(ProphecyAnswerData answer)
		{
			return ProphecyListUtil.IsBet(answer);
		}

		/// <summary>
		/// 投票できる条件を満たしているか調べる
		/// </summary>
		/// <param name="prophecy_data">予言データ</param>
		/// <returns>条件を満たしているならば</returns>
		public static bool HasAnswerChoices(ProphecyData prophecy_data)
		{
			// 有効ではない場合は投票できない
			if (!ProphecyListUtil.IsValidProphecyData(prophecy_data)) return false;

			// 許容できる掛け回数を超えている場合は投票できない
			int total_count = ProphecyListUtil.CountPredictionOverlap(prophecy_data.detail_data.prophecy_answer_data_list);
			// total_count is the number of bets already placed across all choices and answer_count
			// the number allowed; for example, with 3 allowed and 3 placed this returns false.
			int answer_count = ProphecyListUtil.GetPredictionPossibleCnt(prophecy_data);
			if (total_count >= answer_count) return false;

			//１日一回のクイズ予想で1回掛けていれば投票はできない Q4202702
			if ( total_count >= 1 && prophecy_data.onceAnswerFlag == 1 ) return false;

			// Reached only for valid data under the limit, and not when the once-only flag is 1
			// with at least one bet placed.
			return true;
		}

		/// <summary>
		/// 残り掛け回数のアラートを表示するか調べる（投票制限時のみ表示　できない場合はバックログのボタンの説明を表示）
		/// </summary>
		/// <param name="prophecy_data">発生した予言データ</param>
		/// <returns>表示する場合は真</returns>
		public static bool IsShowAlarmPossibleCnt(ProphecyData prophecy_data)
		{
			// 有効ではない場合は表示しない
			if (!ProphecyListUtil.IsValidProphecyData(prophecy_data)) return false;

			// 残り1回しか掛けられない場合は表示する
			int total_count = ProphecyListUtil.CountPredictionOverlap(prophecy_data.detail_data.prophecy_answer_data_list);
			int answer_count = ProphecyListUtil.GetPredictionPossibleCnt(prophecy_data);
			// The alert shows only when exactly one bet remains: with 3 allowed, 2 placed passes
			// this check and 1 or 3 placed returns false.
			if (total_count != answer_count - 1) return false; //残りの数回数をチェック

			//ガチャ予言は詰みが無いので残りの掛け回数の表示は無し
			if (IsSpecialProphecyCategory(prophecy_data) && answer_count == 1) return false;

			// A special-category prophecy with 1 allowed and 0 placed is stopped by the check
			// above; one allowing 2 with 1 placed still returns true.
			return true;
		}

		/// <summary>
		/// 重複のアラートを表示するか調べる（投票制限時のみ表示　できない場合はバックログのボタンの説明を表示）
		/// </summary>
		/// <param name="prophecy_data">発生した予言データ</param>
		/// <returns>表示する場合は真</returns>
		public static bool IsShowAlarmOverlapCnt(ProphecyData prophecy_data, int select_num)
		{
			// 有効ではない場合は表示しない
			if (!ProphecyListUtil.IsValidProphecyData(prophecy_data)) return false;

			// 最大数まで投票を行ったかどうかを調べて最大数まで掛けていない場合は表示しない
			int answer_count = GetAnswerCountBySelectNum(prophecy_data, select_num);
			int overlap_cnt = ProphecyListUtil.GetPredictionOverlapCnt(prophecy_data);
			// answer_count is the bets on this one choice and overlap_cnt the per-choice cap, so
			// the alert waits until the cap is reached; with a cap of 2 and 1 bet it returns
			// false.
			if (answer_count < overlap_cnt) return false;

			//１日一回掛け回数１回限定なら重複警告はしない Q4202702
			int once_answer_flg = prophecy_data.onceAnswerFlag;
			// With the once-only flag set and no bet on this choice, there is no alert even when
			// the cap is 0, since 0 < 0 let it through the check above.
			if (once_answer_flg == 1 && answer_count == 0 ) return false;

			return true;
		}

		/// <summary>
		/// 指定した回答にかけた回数を返す
		/// </summary>
		/// <param name="data">予言データ</param>
		/// <param name="select_num">回答の位置</param>
		/// <returns>回答にかけた回数</returns>
		public static int GetAnswerCountBySelectNum(ProphecyData data, int select_num)
		{
			// Returns 0 when the chain is missing, select_num is at or past the end, or the
			// entry's answer_data_ list is null.
			if (data == null ||
				data.detail_data == null ||
				data.detail_data.prophecy_answer_data_list == null ||
				data.detail_data.prophecy_answer_data_list.Count <= select_num ||
				data.detail_data.prophecy_answer_data_list[select_num].answer_data_ == null)
			{
				return 0;
			}
			return data.detail_data.prophecy_answer_data_list[select_num].answer_data_.Count;
		}

        /// <summary>
        /// 回答数を取得する
        /// </summary>
        public static int GetAnswerCount(ProphecyAnswerData answer)
		{
			// No null checks: answer and its answer_data_ must both be non-null.
			return answer.answer_data_.Count;
		}

		/// <summary>
		/// 指定した回答の友人情報を取得する
		/// 表示する優先度までチェックする
		/// </summary>
		/// <param name="data">予言フレンズデータ</param>
		/// <param name="select_num">回答の位置</param>
		/// <param name="is_default_new">友人情報がない場合に新しく初期データを作るかどうか</param>
		/// <returns>表示する友人情報</returns>
		public static FriendAnswerData GetShowFriendAnswerBySelectNum(FriendProphecyData data, int select_num, bool is_default_new = false)
		{
			List<FriendAnswerData> data_list = null;
			// data and its friend_answer_data must be non-null; this keeps only the answers whose
			// one-based id matches the zero-based select_num.
			data_list = data.
						friend_answer_data.
						Where(da => (da.friend_anser_id == select_num + 1)).
						ToList();

			if (data_list.Count == 0)
			{
				// No answer for this choice gives null, or a default object when is_default_new is
				// true.
				return (!is_default_new) ? null : new FriendAnswerData();
			}
			if (data_list.Count == 1)
			{
				return data_list[0];
			}

			// 期待値がそれぞれ違ったらそれでソートと抽出
			float max_ods_result = data_list.Max(da => da.friend_amount_ods);
			// Keeps the answers tied at the highest friend_amount_ods, but only when that maximum
			// is positive; with odds 0 and 0 the list is empty and selection falls through to the
			// bet amount, while with 2.5 and 2.5 the first of them in list order is returned.
			List<FriendAnswerData> ods_data_list = data_list.Where(da => (max_ods_result > 0 && da.friend_amount_ods == max_ods_result)).ToList();
			if (ods_data_list.Count > 0)
			{
				return ods_data_list[0];
			}

			// 掛けたかどうかで抽出（掛けたのを見せる）
			int max_bet_result = data_list.Max(da => da.friend_amount);
			// At least two answers reach this point, and filtering on the maximum keeps at least
			// one of them.
			data_list = data_list.Where(da => (da.friend_amount == max_bet_result)).ToList();
			if (data_list.Count == 1)
			{
				return data_list[0];
			}
			else if (data_list.Count > 1)
			{
				// 自信があるものを返す
				FriendAnswerData confident_data = data_list.Find(da => da.friend_confident_flg == 1);
				// Among answers tied on amount, one flagged confident wins; otherwise the first in
				// list order.
				if (confident_data != null) return confident_data;

				return data_list[0];
			}

			return (!is_default_new) ? null : new FriendAnswerData();
		}

		/// <summary>
		/// 友人の予言情報が有効かどうか調べる
		/// </summary>
		/// <param name="friend_data">予言情報</param>
		/// <returns>有効な場合は真</returns>
		public static bool IsValidFriendProphecyData(FriendProphecyData friend_data)
		{
			// A friend with no answer list is treated as invalid, so the free-ride checks return
			// false for it.
			if (friend_data == null ||
				friend_data.friend_answer_data == null)
			{
				return false;
			}
			return true;
		}

    /// <summary>
    /// 指定した回答の友人情報を取得する
    /// </summary>
    /// <param name="friend_answer_data_list">友人の回答データ一覧</param>
    /// <param name="select_num">回答の位置</param>
    /// <returns>表示する友人情報</returns>
    public static List<FriendAnswerData> GetFriendAnswerData(List<FriendAnswerData> friend_answer_data_list, int select_num)
		{
			List<FriendAnswerData> show_friend_answer_data_list = new List<FriendAnswerData>();

			if (friend_answer_data_list != null)
			{
				// Converts to the one-based id used in friend answers; a null input list gives an
				// empty list, not null.
				int cmp_num = select_num + 1;
				foreach (var friend_data in friend_answer_data_list)
				{
					if (friend_data.friend_anser_id == cmp_num)
					{
						show_friend_answer_data_list.Add(friend_data);
					}
				}
			}
			return show_friend_answer_data_list;
		}

		/// <summary>
		/// フリーライドが自分に向けられているかをチェック
		/// </summary>
		/// <param name="friend_data">予言情報</param>
		/// <param name="select_num">選択番号</param>
		/// <returns>有効な場合は真</returns>
		public static bool IsFriendFreeRideToMe(FriendProphecyData friend_data, int select_num)
		{
			// 全員のでは無くて一人の友達のデータ
			if (!IsValidFriendProphecyData(friend_data))
			{
				return false;
			}
			// Only the single answer chosen by priority is checked, not every answer the friend
			// gave for this choice.
			FriendAnswerData friend_answer_data = GetShowFriendAnswerBySelectNum(friend_data, select_num);
			return IsFriendFreeRideToMeAnswer(friend_answer_data);
		}

		/// <summary>
		/// フリーライドが自分に向けられているかをチェック
		/// </summary>
		/// <param name="answer_data">回答</param>
		/// <returns>自分に向けられているなら真</returns>
		public static bool IsFriendFreeRideToMeAnswer(FriendAnswerData answer_data)
		{
			if (answer_data == null) return false;
			// Compares against the current user's id from GameSystem.
			if (answer_data.free_ride_to != GameSystem.user.parameter.user_id) return false;
			return true;
		}

		/// <summary>
		/// フリーライドを自分からその友人にしているかをチェック
		/// 複数回答以外は使ってはダメ
		/// </summary>
		/// <param name="data">予言データ</param>
		/// <param name="friend_data">友人の予言情報</param>
		/// <param name="select_num">選択番号</param>
		/// <returns>自分から友人へフリーライドしていたら真</returns>
		public static bool IsMyFreeRideToFriend(ProphecyData data, FriendProphecyData friend_data, int select_num)
		{ 
			// 全員のでは無くて一人の友達のデータなので見る必要はない
			if (!IsValidFriendProphecyData(friend_data))
			{
				return false;
			}
			ProphecyAnswerData prophecy_answer_data = GetAnswerDataBySelectNum(data, select_num);
			if (prophecy_answer_data == null)
			{
				return false;
			}
			// Scans every bet on this choice for a free_ride_id equal to the friend's id.
			for ( int i = 0; i < prophecy_answer_data.answer_data_.Count; ++i)
			{
				if (prophecy_answer_data.answer_data_[i].free_ride_id == friend_data.friend_id )
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// 友人情報をソートする
		/// </summary>
		/// <returns>ソート済み友人情報</returns>
		public static List<FriendProphecyData> SortFriendData(
			List<FriendProphecyData> list,
			int select_num)
		{
			if (list == null)
			{
				return new List<FriendProphecyData>();
			}
			// Sorts a copy so the caller's list keeps its order; a null list gives an empty list.
			FriendProphecyData[] ary = list.ToArray();
			Array.Sort(ary, (lhs, rhs) =>
			{
				// Negating the comparer puts friends first who free-ride to the user, then
				// confident ones, then higher amounts, then higher all_percent; Array.Sort is not
				// stable, so friends that compare equal may come out in any order.
				return -CompareFriendProphecyData(lhs, rhs, select_num);
			});
			return ary.ToList();
		}

		// 友人情報のソート処理用
		static int CompareFriendProphecyData(
			FriendProphecyData lhs,
			FriendProphecyData rhs,
			int select_num)
		{
			// 回答に対応する友人予言情報
			FriendAnswerData lhs_friend_answer_data = GetShowFriendAnswerBySelectNum(lhs, select_num, true);
			// is_default_new is true so neither side is null; a friend with no answer for the
			// choice is compared as a default object.
			FriendAnswerData rhs_friend_answer_data = GetShowFriendAnswerBySelectNum(rhs, select_num, true);

			// フリーライド自分宛がプロフィールより優先
			bool lhs_free_ride = IsFriendFreeRideToMeAnswer(lhs_friend_answer_data);
			bool rhs_free_ride = IsFriendFreeRideToMeAnswer(rhs_friend_answer_data);
			if (lhs_free_ride != rhs_free_ride)
			{
				// Returns positive when only lhs free-rides to the user, which the negation in
				// SortFriendData turns into lhs first.
				return (!lhs_free_ride) ? -1 : 1;
			}

			// 自信があるかどうか
			if (lhs_friend_answer_data.friend_confident_flg !=
				rhs_friend_answer_data.friend_confident_flg)
			{
				// Positive when lhs is the confident one, so after negation confident friends sort
				// earlier.
				return (lhs_friend_answer_data.friend_confident_flg == 0) ? -1 : 1;
			}

			// 掛けた金額
			if (lhs_friend_answer_data.friend_amount !=
				rhs_friend_answer_data.friend_amount)
			{
				// 現時点では掛けた金額
				return (lhs_friend_answer_data.friend_amount <= rhs_friend_answer_data.friend_amount) ? -1 : 1;
			}

			// 的中率
			if (lhs.all_percent != rhs.all_percent)
			{
				// Inside this branch the values differ, so <= acts as <; the higher hit rate sorts
				// earlier after negation.
				return (lhs.all_percent <= rhs.all_percent) ? -1 : 1;
			}

			return 0;
		}

		/// <summary>
		/// 予言一覧データを削除する
		/// </summary>
		public static void DeleteProphecyList()
		{
			// Deletes the four cached list files for the now, wait, old and queue lists.
			DeleteProphecyList(PathManager.DataProphecyListNowFilePath);
			DeleteProphecyList(PathManager.DataProphecyListWaitFilePath);
			DeleteProphecyList(PathManager.DataProphecyListOldFilePath);
			DeleteProphecyList(PathManager.DataProphecyListQueFilePath);
		}

		/// <summary>
		/// 予言一覧データを削除する
		/// </summary>
		/// <param name="path">パス</param>
		static void DeleteProphecyList(string path)
		{
			// A missing file is skipped.
			if (FileUtility.Exists(path))
			{
				try
				{
					FileUtility.DeleteFile(path);
				}
				catch (Exception ex)
				{
					// A failed delete is logged and not rethrown, so the caller still attempts the
					// remaining files.
					Debug.LogException(ex);
				}
			}
		}

		public static string GetJanAddInfoDate(long time)
		{
			// Formats the given unix time minus one day as "yyyy/MM/dd HH:mm".
			return TimeUtility.FromUnixTime(time - kJanAddInfoTimeLimit).ToString("yyyy/MM/dd HH:mm");
		}

		public static string GetJanAddInfoShortDate(long time)
		{
			// Same one-day shift, formatted as month/day only.
			return TimeUtility.FromUnixTime(time - kJanAddInfoTimeLimit).ToString("MM/dd");
		}
	}
}

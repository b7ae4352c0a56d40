/*
 * Static helpers that work out prediction counts for a prophecy from its answer list and from
 * server-provided values, and set the count label and confidence sprite on list buttons. The
 * counts build on each other: GetPredictionPossibleCnt gives the limit, CountPredictionOverlap
 * counts the answers already bet, and GetRestPredictionCnt returns the difference, floored at 0.
 * The prophecy-level methods check IsValidProphecyData first and return 0, or an empty label, when
 * the prophecy, its detail or its answer list is null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Academy.ProphecyList
{
	public class ProphecyListUtil
	{
		public const int DefaultSpecialProphecyPossibleCnt = 1;  // 特別預言の予想可能数のデフォルト値
		public const string SpriteNameFormatConfidence = "prophecytest_confidence_0{0}";  // 自信度スプライト名のフォーマット

        /// <summary>
        /// An answer counts as bet only when it exists and already_answer_word is set; null entries
        /// count as not bet.
        /// </summary>
        public static bool IsBet(Academy.GameData.ProphecyAnswerData answer)
        {
            if (answer == null) return false;
            return answer.already_answer_word;
        }

        /// <summary>
        /// Sums answer_data_ sizes over bet answers only; unbet answers add nothing.
        /// </summary>
        public static int CountPredictionOverlap(List<Academy.GameData.ProphecyAnswerData> answer_data_list)
        {
            if (answer_data_list == null) return 0;

            int used = 0;
            foreach (var answer in answer_data_list)
            {
                if (!IsBet(answer)) continue;
                used += answer.answer_data_.Count;
            }
            return used;
        }

		public static int CountAnswer(List<Academy.GameData.ProphecyAnswerData> answer_data_list)
        {
            if (answer_data_list == null) return 0;
            return answer_data_list.Count;
        }

        // 残り予想可能数を取得
        public static int GetRestPredictionCnt(Academy.GameData.ProphecyData prophecy_data)
        {
			if (!IsValidProphecyData(prophecy_data))
			{
				return 0;
			}
			// Example: a limit of 3 and two bet answers holding one entry each gives 3 - 2 = 1. An
			// overlap above the limit yields 0 rather than a negative value.
			int prediction_possible_cnt = GetPredictionPossibleCnt(prophecy_data);
			int prediction_overlap_cnt = CountPredictionOverlap(prophecy_data.detail_data.prophecy_answer_data_list);
			return UnityEngine.Mathf.Max(0, prediction_possible_cnt - prediction_overlap_cnt);
        }

		// 予想可能数を取得
		public static int GetPredictionPossibleCnt(Academy.GameData.ProphecyData prophecy_data)
		{
			if (!IsValidProphecyData(prophecy_data))
			{
				return 0;
			}

            // サーバからの値が入っていない場合は、回答数が予想可能数
            if (prophecy_data.prediction_possible_cnt <= 0)
            {
				// 特別預言の場合はデフォルト値を返す
				if (Academy.Prophecy.ProphecyUtil.IsSpecialProphecyCategory(prophecy_data))
				{
					return DefaultSpecialProphecyPossibleCnt;
				}

                // Example: with no server value and four answers, the limit is 4.
                return CountAnswer(prophecy_data.detail_data.prophecy_answer_data_list);
            }

			return prophecy_data.prediction_possible_cnt;
        }

		// 予想済み重複数を取得
		public static int GetPredictionOverlapCnt(Academy.GameData.ProphecyData prophecy_data)
        {
			if (!IsValidProphecyData(prophecy_data))
			{
				return 0;
			}

            // Example: an overlap of 5 against a limit of 3 returns 3.
            int prediction_possible_cnt = GetPredictionPossibleCnt(prophecy_data);

            // 予想済み重複数が予想可能数を超えてないか念のためチェック
            return UnityEngine.Mathf.Min(prophecy_data.prediction_overlap_cnt, prediction_possible_cnt);
        }

		public static bool IsValidProphecyData(Academy.GameData.ProphecyData prophecy_data)
		{
			if (prophecy_data == null || 
				prophecy_data.detail_data == null ||
				prophecy_data.detail_data.prophecy_answer_data_list == null)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Chooses one of three text templates by predictCnt: 0 or less, at or above the limit, or
		/// in between. Each is formatted with predictCnt as {0} and the limit as {1}; for example,
		/// 2 of 3 uses the last template. The label must be non-null.
		/// </summary>
		public static void SettingPredictionPossibleCntLabel(Academy.GameData.ProphecyData prophecy_data, UILabel prediction_possible_cnt_label_)
		{
			if (!IsValidProphecyData(prophecy_data))
			{
				prediction_possible_cnt_label_.text = string.Empty;
				return;
			}

			int prediction_cnt = prophecy_data.predictCnt;  // 予想数
			int prediction_possible_cnt = GetPredictionPossibleCnt(prophecy_data);  // 予想可能数

			// 予想数が0
			if (prediction_cnt <= 0)
			{
				prediction_possible_cnt_label_.text = string.Format(GameTextBank.GameTextList.GetTable("ProphecyList", "PROPHECYLIST_PREDICTION_CNT_ZERO").text, prediction_cnt, prediction_possible_cnt);
			}
			// 予想数が上限
			else if (prediction_cnt >= prediction_possible_cnt)
			{
				prediction_possible_cnt_label_.text = string.Format(GameTextBank.GameTextList.GetTable("ProphecyList", "PROPHECYLIST_PREDICTION_CNT_MAX").text, prediction_cnt, prediction_possible_cnt);
			}
			else
			{
				prediction_possible_cnt_label_.text = string.Format(GameTextBank.GameTextList.GetTable("ProphecyList", "PROPHECYLIST_PREDICTION_CNT").text, prediction_cnt, prediction_possible_cnt);
			}
		}

		// いずれかの選択肢で自信度を使っているか
		public static bool IsUsedConfidence(List<Academy.GameData.ProphecyAnswerData> answer_data_list)
		{
			if (answer_data_list == null)
			{
				return false;
			}

			foreach (var item in answer_data_list)
			{
				// Stops at the first answer that uses confidence.
				if (item.IsConfidence())
				{
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Uses suffix 0 when any answer uses confidence and 1 otherwise.
		/// </summary>
		public static void SettingConfidenceSprite(List<Academy.GameData.ProphecyAnswerData> answer_data_list, UISprite confidence_sprite)
		{
			if (IsUsedConfidence(answer_data_list))
			{
				confidence_sprite.spriteName = string.Format(SpriteNameFormatConfidence, 0);
			}
			else
			{
				confidence_sprite.spriteName = string.Format(SpriteNameFormatConfidence, 1);
			}
		}

		/// <summary>
		/// Makes the same choice from a flag: only 1 selects suffix 0, and any other value selects
		/// 1.
		/// </summary>
		public static void SettingConfidenceSprite(int confidenceFlag, UISprite confidence_sprite)
		{
			if (confidenceFlag == 1)
			{
				confidence_sprite.spriteName = string.Format(SpriteNameFormatConfidence, 0);
			}
			else
			{
				confidence_sprite.spriteName = string.Format(SpriteNameFormatConfidence, 1);
			}
		}
	}
}

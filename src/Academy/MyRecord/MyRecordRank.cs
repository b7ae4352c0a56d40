/*
 * Fills the weekly rank panel from the user's weekly info when the object wakes. It sets hit
 * counts, fixed texts from the MyRecord text table, a rank line and the reporting period.
 * SetRankedPosition moves the my_position marker down from height 168 for rank 1 toward -186 in
 * three linear bands, and picks one of two rank texts depending on whether the rank is within 75.
 * On destroy, the ranking button's delegates are cleared.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Academy.MyRecord
{
	// マイレコードのランクのクラス
	public class MyRecordRank : MonoBehaviour
	{
		const int				WEEKLY_NOW_RECORD_MAX = 100;
		const int				EXCELLENCE_MAX = 75;

		const float				THIS_MAX_HEIGHT = 168; 					//あなた記号の一位時の高さ
		const float				THIS_MIN_HEIGHT = -186; 				//あなた記号のビリ時の高さ


		[SerializeField]
		UILabel 				hit_num_label;							//答えられた数
		[SerializeField]
		UILabel 				confidence_hit_num_label;				//自信ある時に答えられた数
		[SerializeField]
		Transform 				my_position;							//自分の位置
		[SerializeField]
		UILabel 				current_text;							//現在のランク
		[SerializeField]
		UILabel 				period_text;							//期間
		[SerializeField]
		UI.DecisionButton 		ranking_button_; 						//ランキングのボタン
		
		[SerializeField] UILabel 					description_label_;										//ラベルへの参照
		[SerializeField] UILabel 					special_label_;
		[SerializeField] UILabel 					excellence_label_;
		[SerializeField] UILabel 					current_label_;
		[SerializeField] UILabel 					update_time_label_;
		[SerializeField] List<UILabel>				reward_label_list_ = new List<UILabel>();
		[SerializeField] UILabel 					scholarship_student_label_;


		//取得
		public UI.DecisionButton ranking_button{ get{ return ranking_button_; } }

		//初期化
		void Awake()
		{
			hit_num_label.text = GameSystem.user.user_info.weekly_info.hitrate.ToString();							//答えられた数のテキストを取得。
			confidence_hit_num_label.text = GameSystem.user.user_info.weekly_info.successtimes.ToString();			//自信ある時に答えられた数のテキストを取得。
			SetRankedPosition();																//ランクインしてる場所を設定。
			
			description_label_.text = GameTextBank.GameTextList.GetTable("MyRecord","MY_RECORD_TEXT_01").text;			//説明テキストを変更。
			special_label_.text = GameTextBank.GameTextList.GetTable("MyRecord","MY_RECORD_TEXT_02").text;				//特別テキストを変更。
			excellence_label_.text = GameTextBank.GameTextList.GetTable("MyRecord","MY_RECORD_TEXT_03").text;			//優秀テキストを変更。
			current_label_.text = GameTextBank.GameTextList.GetTable("MyRecord","MY_RECORD_TEXT_05").text;				//現在テキストを変更。
			update_time_label_.text = GameTextBank.GameTextList.GetTable("MyRecord","MY_RECORD_TEXT_07").text;			//更新時間テキストを変更。
			foreach(var rl in reward_label_list_)																		//それぞれの報酬テキストを変更。
			{		rl.text = GameTextBank.GameTextList.GetTable("MyRecord","MY_RECORD_TEXT_06").text;		}			//報酬テキスト達を変更。
			scholarship_student_label_.text = GameTextBank.GameTextList.GetTable("MyRecord","MY_RECORD_TEXT_11").text; 	//奨学生テキストを変更。

			SetRankedPosition();
		}

		public void OnDestroy()
		{
			// Clears the button's delegates so it no longer calls into this destroyed object.
			if(ranking_button_ != null)
			{
				ranking_button_.DelegateClear();
				ranking_button_ = null;
			}
		}

		//ランクによって、あなたはの相対座標を変更
		void SetRankedPosition()
		{
			//配列の読み込み
			Common.UserParameter.UserInfoData info = GameSystem.user.user_info;
			
			float gold_height = 80.8f;
			float silver_height = -20.0f;

			float gold_index = 50f;
			float silver_index = 25f;

			//変数の初期化
			int current = info.weekly_info.nowRecord;
			float addition = 0; 

			//ランキングによる座標の変更
			for(int i=1; i<current; i++)
			{
				// Each loop step lowers the marker. For i from 1 to 24 the step is (168 - 80.8) /
				// 24 ≈ 3.63, for i from 25 to 50 it is (80.8 + 20) / 25 = 4.032, and for later i
				// it is (-20 + 186) / 49 ≈ 3.39, with i = 99 adding nothing. For example, rank 25
				// takes all 24 first-band steps and puts the marker at exactly 80.8.
				if(i < silver_index)
				{
					//金順位の高さまで
					addition += (THIS_MAX_HEIGHT - gold_height) / (silver_index - 1);
				}
				else if(i <= gold_index)
				{
					//金順位
					addition += (gold_height - silver_height) / (gold_index - silver_index);
				}
				else if(i != (WEEKLY_NOW_RECORD_MAX - 1))
				{
					//銀順位以下
					addition += (silver_height - THIS_MIN_HEIGHT) / (gold_index - 1);
				}
			}
			
			// Ranks of 0 or below use TEXT_01 with 1, and ranks of 100 or more use TEXT_02 with 1.
			// Ranks up to 75 use TEXT_01 with the rank itself, and ranks 76 to 99 use TEXT_02 with
			// 100 minus the rank, so rank 80 shows 20.
			if(current <= 0)
			{
				current_text.text = string.Format(GameTextBank.GameTextList.GetTable("MyRecord","MYRECORD_RANK_TEXT_01").text,
				                                  1);
			}
			else if(current >= WEEKLY_NOW_RECORD_MAX)
			{
				current_text.text = string.Format(GameTextBank.GameTextList.GetTable("MyRecord","MYRECORD_RANK_TEXT_02").text,
				                                  1);
			}
			else if(current <= EXCELLENCE_MAX)
			{
				current_text.text = string.Format(GameTextBank.GameTextList.GetTable("MyRecord","MYRECORD_RANK_TEXT_01").text,
				                                  current.ToString());
			}
			else
			{
				current_text.text = string.Format(GameTextBank.GameTextList.GetTable("MyRecord","MYRECORD_RANK_TEXT_02").text,
				                                  (WEEKLY_NOW_RECORD_MAX - current).ToString());
			}
			
			// The clamp bounds out-of-range ranks. Rank 100 sums to about 354.6, which would give
			// -186.6, so it is held at -186.
			float location_height = THIS_MAX_HEIGHT - addition;
			my_position.localPosition = new Vector3(my_position.localPosition.x, 
			                                        Mathf.Clamp(location_height, THIS_MIN_HEIGHT, THIS_MAX_HEIGHT), 
			                                        0);


			// Both dates go through DateTimeConvert, and the period text is built from their
			// month, day and weekday string along with the user's graduatingClass.
			System.DateTime start_date = DateTimeConvert(info.weekly_info.startDate);
			System.DateTime end_date = DateTimeConvert(info.weekly_info.endDate);
			period_text.text = string.Format(GameTextBank.GameTextList.GetTable("MyRecord","MYRECORD_RANK_TEXT_09").text,
			                                 GameSystem.user.user_info.graduatingClass, start_date.Month, start_date.Day, Common.TimeUtility.GetWeekToString(start_date),
			                                 end_date.Month, end_date.Day, Common.TimeUtility.GetWeekToString(end_date));

		}


		/// <summary>
		/// Swaps '-' separators for '/' before DateTime.Parse, which throws a FormatException on a
		/// string it cannot read.
		/// </summary>
		System.DateTime DateTimeConvert(string in_date)
		{
			string format_date = in_date.Replace("-","/");
			return System.DateTime.Parse(format_date);
		}
	}

}

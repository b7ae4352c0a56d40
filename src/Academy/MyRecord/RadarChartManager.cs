/*
 * Fills the answer-result view from the user's per-category statistics. Each category field is an
 * array indexed by AnswerResult. Initialize reads one slot from the eight categories into three
 * parallel lists that share the same category order. It writes "count/total" text into the
 * prophecy labels and a single count into the confident labels. It then builds two charts, and
 * both use all_result_list as their second input.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

namespace Academy.MyRecord
{
	public class RadarChartManager : MonoBehaviour
	{
		/// <summary>
		/// The values 0, 1 and 2 index each category array, so every category array needs at least
		/// three entries.
		/// </summary>
		enum AnswerResult
		{
			eAnswerCount,
			eProphecyCount,
			eConfidentCount,
		}

		//回答結果
		[SerializeField]
		private MyRecordChart all_chart_;

		//信念予想の回答結果
		[SerializeField]
		private MyRecordChart confident_chart_;
		
		[SerializeField]
		private UILabel description_label_;

		//予見の各項目ラベルのリスト
		[SerializeField]
		private List<UILabel> prophecy_label_list_ = new List<UILabel>();

		//信念の各項目ラベルのリスト
		[SerializeField]
		private List<UILabel> confident_label_list_ = new List<UILabel>();


		//---------------------------------------
		// 初期化
		// 入力：なし
		// 返値：なし
		//---------------------------------------
		public void Initialize()
		{
			// テキスト読み込み
			description_label_.text = GameTextBank.GameTextList.GetTable("MyRecord", "MY_RECORD_TEXT_09").text;


			//自分の解答結果を入れる

			Academy.Common.UserParameter.UserInfoData info = GameSystem.user.user_info;

			// The three lists use the same eight-category order, so index i means the same
			// category in the labels and in both charts.
			List<int> prophecy_list = new List<int>();
			prophecy_list.Add(info.currentEvents[(int)AnswerResult.eAnswerCount]);
			prophecy_list.Add(info.politics[(int)AnswerResult.eAnswerCount]);
			prophecy_list.Add(info.gourmet[(int)AnswerResult.eAnswerCount]);
			prophecy_list.Add(info.non[(int)AnswerResult.eAnswerCount]);
			prophecy_list.Add(info.hobby[(int)AnswerResult.eAnswerCount]);
			prophecy_list.Add(info.sport[(int)AnswerResult.eAnswerCount]);
			prophecy_list.Add(info.Entertainment[(int)AnswerResult.eAnswerCount]);
			prophecy_list.Add(info.anime[(int)AnswerResult.eAnswerCount]);

			List<int> all_result_list = new List<int>();
			all_result_list.Add(info.currentEvents[(int)AnswerResult.eProphecyCount]);
			all_result_list.Add(info.politics[(int)AnswerResult.eProphecyCount]);
			all_result_list.Add(info.gourmet[(int)AnswerResult.eProphecyCount]);
			all_result_list.Add(info.non[(int)AnswerResult.eProphecyCount]);
			all_result_list.Add(info.hobby[(int)AnswerResult.eProphecyCount]);
			all_result_list.Add(info.sport[(int)AnswerResult.eProphecyCount]);
			all_result_list.Add(info.Entertainment[(int)AnswerResult.eProphecyCount]);
			all_result_list.Add(info.anime[(int)AnswerResult.eProphecyCount]);


			List<int> confident_list = new List<int>();
			confident_list.Add(info.currentEvents[(int)AnswerResult.eConfidentCount]);
			confident_list.Add(info.politics[(int)AnswerResult.eConfidentCount]);
			confident_list.Add(info.gourmet[(int)AnswerResult.eConfidentCount]);
			confident_list.Add(info.non[(int)AnswerResult.eConfidentCount]);
			confident_list.Add(info.hobby[(int)AnswerResult.eConfidentCount]);
			confident_list.Add(info.sport[(int)AnswerResult.eConfidentCount]);
			confident_list.Add(info.Entertainment[(int)AnswerResult.eConfidentCount]);
			confident_list.Add(info.anime[(int)AnswerResult.eConfidentCount]);


			//予想のラベルに数値を設定する
			StringBuilder strBuilder = new StringBuilder();

			// The loop is bounded by the label count, so this list may hold at most eight labels.
			for (int i = 0; i < prophecy_label_list_.Count; ++i)
			{
				// For example, 3 and 10 become "[320000]3/10[-]", an NGUI colour tag wrapped
				// around the pair.
				strBuilder.Append("[320000]");
				strBuilder.Append(prophecy_list[i].ToString());
				strBuilder.Append("/");
				strBuilder.Append(all_result_list[i].ToString());
				strBuilder.Append("[-]");

				prophecy_label_list_[i].text = strBuilder.ToString();
				// Setting Length to 0 empties the builder so the next label starts from nothing.
				strBuilder.Length = 0;
			}

			strBuilder.Length = 0;

			//信念予想の項目列で回す
			for (int i = 0; i < confident_label_list_.Count; ++i)
			{
				strBuilder.Append("[5000c8]");
				strBuilder.Append(confident_list[i].ToString());
				strBuilder.Append("[-]");
				
				confident_label_list_[i].text = strBuilder.ToString();
				strBuilder.Length = 0;
			}


			// Both charts receive all_result_list as their second argument, so both are drawn
			// against the same per-category totals.
			all_chart_.CreateChart(prophecy_list, all_result_list);
			confident_chart_.CreateChart(confident_list, all_result_list);
		}
	}
}

/*
 * Reads a birth date from three number rolls: years from 1900 up to the current year starting at
 * 1985, months 1 to 12 and days 1 to 31 whatever the month, each starting at 1. Each value is the
 * number in a roll's centre slot, and pressing any roll's button closes the others before opening
 * it.
 */
using UnityEngine;
using System;
using Academy;
using Academy.UI;

namespace Academy {
	namespace Birthday {
		/// <summary>
		/// Birthday year/month/day picker built from three pull-downs.
		/// </summary>
		public class BirthdayInput : MonoBehaviour {
			private const int min_year_ = 1900;
			private const int default_year_ = 1985;

			[SerializeField] PullDownController year_pull_down_  = null; // プルダウン・年部品
			[SerializeField] PullDownController month_pull_down_ = null; // プルダウン・月部品
			[SerializeField] PullDownController day_pull_down_   = null; // プルダウン・日部品

			public int year {
				// kSelectSlot is the centre slot, the one holding the chosen number.
				get { return year_pull_down_.GetPullDownItemData(PullDownController.kSelectSlot).number; }
			}
			public int month {
				get { return month_pull_down_.GetPullDownItemData(PullDownController.kSelectSlot).number; }
			}
			public int day {
				get { return day_pull_down_.GetPullDownItemData(PullDownController.kSelectSlot).number; }
			}

			public void Init() {
				// The upper year is read from the clock at Init, so the list grows with the
				// current year.
				year_pull_down_.Init(DateTime.Now.Year, min_year_, default_year_);
				month_pull_down_.Init(12, 1, 1);
				day_pull_down_.Init(31, 1, 1);
				year_pull_down_.button.SetDelegate(PushYearRoll);
				month_pull_down_.button.SetDelegate(PushMonthRoll);
				day_pull_down_.button.SetDelegate(PushDayRoll);
			}

			public void ResetYearPullDown(int in_year) {
				// A year outside 1900 to the current year is replaced by 1900, e.g. 1850 gives
				// 1900.
				year_pull_down_.Reset(DateTime.Now.Year, min_year_, in_year);
			}
			public void ResetMonthPullDown(int in_month) {
				month_pull_down_.Reset(12, 1, in_month);
			}
			public void ResetDayPullDown(int in_day) {
				day_pull_down_.Reset(31, 1, in_day);
			}

			/// <summary>
			/// プルダウンを一気に閉じる。
			/// </summary>
			public void AllBirthdayClose() {
				year_pull_down_.NowClose();
				month_pull_down_.NowClose();
				day_pull_down_.NowClose();
			}

			//------------------------------------------

			// Opening one roll closes the others, so at most one list is open.
			void PushYearRoll(int in_flag) {
				CloseOpen(month_pull_down_);
				CloseOpen(day_pull_down_);
				year_pull_down_.Open();
			}
			void PushMonthRoll(int in_flag) {
				CloseOpen(year_pull_down_);
				CloseOpen(day_pull_down_);
				month_pull_down_.Open();
			}
			void PushDayRoll(int in_flag) {
				CloseOpen(year_pull_down_);
				CloseOpen(month_pull_down_);
				day_pull_down_.Open();
			}
			void CloseOpen(PullDownController in_pull_down) {
				// Only an open roll is closed, so a closed one does not replay its close move.
				if (in_pull_down.pull_down_animation.is_close == false) {
					in_pull_down.Close();
				}
			}
		}
	}
}

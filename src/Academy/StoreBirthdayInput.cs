/*
 * Birth year and month pulldowns for the shop. Init enables the component, sets the year range
 * from the current year down to 1900 and the month range from 12 to 1, and wires each button so
 * that opening one roll closes the other if it is open. When is_sort_order_scene_ is set, the
 * input panel gets sortingOrder 12 and each group of list panels is numbered upward from 10. Awake
 * disables the component, and only Init and End toggle it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Academy;
using Academy.UI;
using Academy.Birthday;

namespace Academy {
	namespace Shop {
		public class StoreBirthdayInput : MonoBehaviour {
			[Serializable]
			public class UIPanelList {
				public List<UIPanel> ui_panel_list_ = new List<UIPanel>();
			}
			private const int min_year_ = 1900;

			[SerializeField] PullDownController year_pull_down_       = null; // プルダウン・年部品
			[SerializeField] PullDownController month_pull_down_      = null; // プルダウン・月部品
			[SerializeField] UIPanel ui_panel_                        = null;
			[SerializeField] bool is_sort_order_scene_                = false;
			[SerializeField] List<UIPanelList> ui_panel_list_         = new List<UIPanelList>();

			public int year {
				get {
					// Read from pulldown item 5 at call time rather than from a stored field;
					// month does the same.
					return year_pull_down_.GetPullDownItemData (5).number;
				}
			}
			public int month {
				get {
					return month_pull_down_.GetPullDownItemData (5).number;
				}
			}
			public void Init () {
				enabled = true;
				year_pull_down_.Init (DateTime.Now.Year, min_year_, 0);
				month_pull_down_.Init (12, 1, 0);
				year_pull_down_.Reset (DateTime.Now.Year, min_year_, 1985);
				month_pull_down_.Reset (12, 1, 4);
				year_pull_down_.button.SetDelegate (PushYearRoll);
				month_pull_down_.button.SetDelegate (PushMonthRoll);

				// sortOrderを使用するかの場合
				if (is_sort_order_scene_ == true) {
					// 生年月日Input
					ui_panel_.sortingOrder = 12;
					// 年月プルダウンリスト
					foreach (var ui_panel_list in ui_panel_list_) {
						// Numbering restarts at 10 for each group, so a group of three panels gets
						// 10, 11 and 12, and the third matches the input panel's 12.
						int list_num = 10;
						foreach (var panel in ui_panel_list.ui_panel_list_) {
							panel.sortingOrder = list_num;
							list_num++;
						}
					}
				}
			}

			/// <summary>
			/// プルダウンを一気に閉じる。
			/// </summary>
			public void AllBirthdayClose(){
				year_pull_down_.NowClose();
				month_pull_down_.NowClose();
			}

			/// <summary>
			/// プルダウンのColliderに触れるか
			/// </summary>
			public void PullDownItemCollider(bool active){
				year_pull_down_.PullDownItemCollider (active);
				month_pull_down_.PullDownItemCollider (active);
			}

			//------------------------------------------

			void PushYearRoll(int in_flag){
				// Opening the year roll closes the month roll, but only if its animation reports
				// it open.
				year_pull_down_.Open ();
				if (month_pull_down_.pull_down_animation.is_close == false) {
					month_pull_down_.Close ();
				}
			}
			void PushMonthRoll(int in_flag){
				month_pull_down_.Open ();
				// This test mirrors the year case: the year roll is closed only while its
				// animation reports open.
				if (year_pull_down_.pull_down_animation.is_close == false) {
					year_pull_down_.Close ();
				}
			}

			public void End(){
				enabled = false;
			}

			void Awake() {
				// Stays disabled until Init is called.
				enabled = false;
			}
		}
	}
}

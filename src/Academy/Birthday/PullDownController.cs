using UnityEngine;
using System;
using System.Collections.Generic;
using Academy;
using Academy.UI;
using Academy.Common;

namespace Academy {
	namespace Birthday {
		/// <summary>
		/// Number pull-down: a button that opens a roll of numbered items. The roll's slots hold
		/// consecutive numbers wrapping inside [min, max]; the centre slot (5) is the selected one.
		/// Tapping a slot rolls its number to the centre and closes the list.
		/// </summary>
		public class PullDownController : MonoBehaviour {
			public const int kSelectSlot = 5;

			/// <summary>
			/// One slot of the roll.
			/// </summary>
			[Serializable]
			public class PullDownItemData {
				public int number;
				public UILabel label_;
				public DecisionButton button_;
			}

			/// <summary>
			/// Open/close state of the roll and the move that shows it (index 1 opens, 0 closes).
			/// </summary>
			[Serializable]
			public class PullDownAnimation {
				public MoveCurveAnimation move_;
				public GameObject list_root_;
				bool is_close_ = true;

				public bool is_close { get { return is_close_; } }

				public void Open() {
					is_close_ = false;
					list_root_.SetActive(true);
					move_.StartAnimation(1, null);
				}

				public void Close() {
					is_close_ = true;
					move_.StartAnimation(0, () => {
						// A roll opened again before the close ended stays shown.
						if (is_close_) {
							list_root_.SetActive(false);
						}
					});
				}

				public void NowClose() {
					is_close_ = true;
					list_root_.SetActive(false);
				}
			}

			[SerializeField] DecisionButton button_            = null; // 開閉ボタン
			[SerializeField] UILabel select_label_             = null; // 選択中の数字
			[SerializeField] List<PullDownItemData> item_list_ = new List<PullDownItemData>();
			[SerializeField] PullDownAnimation pull_down_animation_ = new PullDownAnimation();

			int max_;
			int min_;

			public DecisionButton button { get { return button_; } }
			public PullDownAnimation pull_down_animation { get { return pull_down_animation_; } }

			public PullDownItemData GetPullDownItemData(int in_index) {
				return item_list_[in_index];
			}

			/// <summary>
			/// Sets the range, hooks the slots and closes the roll. in_select is the number put in
			/// the centre slot; 0 (out of range) starts the roll at in_min.
			/// </summary>
			public void Init(int in_max, int in_min, int in_select) {
				for (int i = 0; i < item_list_.Count; i++) {
					item_list_[i].button_.return_flag = i;
					item_list_[i].button_.SetDelegate(PushItem);
				}
				Reset(in_max, in_min, in_select);
				pull_down_animation_.NowClose();
			}

			/// <summary>
			/// Sets the range and rolls the list so that in_select is in the centre slot.
			/// </summary>
			public void Reset(int in_max, int in_min, int in_select) {
				max_ = in_max;
				min_ = in_min;
				if (in_select < min_ || max_ < in_select) {
					in_select = min_;
				}
				SetNumbers(in_select);
			}

			public void Open() {
				pull_down_animation_.Open();
			}

			public void Close() {
				pull_down_animation_.Close();
			}

			/// <summary>
			/// アニメーションなしで閉じる
			/// </summary>
			public void NowClose() {
				pull_down_animation_.NowClose();
			}

			/// <summary>
			/// プルダウンのColliderに触れるか
			/// </summary>
			public void PullDownItemCollider(bool active) {
				foreach (var item in item_list_) {
					if (item.button_.collider != null) {
						item.button_.collider.enabled = active;
					}
				}
			}

			//------------------------------------------

			void SetNumbers(int in_select) {
				int range = max_ - min_ + 1;
				for (int i = 0; i < item_list_.Count; i++) {
					// Numbers wrap, so min_ follows max_ and the other way round.
					int offset = ((in_select - min_ + i - kSelectSlot) % range + range) % range;
					item_list_[i].number = min_ + offset;
					if (item_list_[i].label_ != null) {
						item_list_[i].label_.text = item_list_[i].number.ToString();
					}
				}
				if (select_label_ != null) {
					select_label_.text = in_select.ToString();
				}
			}

			void PushItem(int in_flag) {
				SetNumbers(item_list_[in_flag].number);
				Close();
			}

			void OnDestroy() {
				foreach (var item in item_list_) {
					if (item.button_ != null) {
						item.button_.DelegateClear();
					}
				}
				button_ = null;
			}
		}
	}
}

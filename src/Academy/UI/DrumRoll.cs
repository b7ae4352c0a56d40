/*
 * Shows a number as a row of DrumRollNum reels, one per digit place, with element 0 as the least
 * significant place. Awake wires the up and down buttons so that ArrowButtonPush steps the
 * matching reel. GetDrumNum reads the centred values back into an int, and DrumNumSet spreads a
 * number's digits over the reels. InitializeScrollView takes one UIPanel per reel in the same
 * order and re-enables each reel's UICenterOnChild whenever that panel's scroll view stops moving.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Academy.UI
{
    public class DrumRoll : MonoBehaviour
    {
        #region variable

        /** @brief ドラムロールに表示する数字 */
        [SerializeField]
        private DrumRollNum[] drum_roll_num_;

        /** @brief 上昇させるボタン */
        [SerializeField]
        private ButtonTemplate[] up_button_;

        /** @brief　下降させるボタン */
        [SerializeField]
        private ButtonTemplate[] down_button_;

        #endregion variable


        #region function

        /**
		 * @brief スクロールビュー初期化
		 * @param panel_list パネルリスト
		 */
        public void InitializeScrollView(List<UIPanel> panel_list)
        {
            if (panel_list == null)
            {
                Debug.LogWarning("Data is null.");
                return;
            }

            // Panels and reels are paired by index, so their counts must match.
            if (drum_roll_num_ == null || drum_roll_num_.Length != panel_list.Count)
            {
                Debug.LogWarning("Invalid object.");
                return;
            }

            for (int index = 0; index < panel_list.Count; index++)
            {
                UIScrollView temp_scroll = panel_list[index].GetComponent<UIScrollView>();
                if (temp_scroll == null)
                {
                    Debug.LogWarning("Not set component.");
                    return;
                }

                UICenterOnChild center_on_child = drum_roll_num_[index].GetComponent<UICenterOnChild>();
                if (center_on_child == null)
                {
                    Debug.LogWarning("Not set component.");
                    return;
                }

                // Each call adds another handler. A missing component returns early and leaves the
                // handlers already added for earlier indices in place.
                temp_scroll.onStoppedMoving +=
                        () =>
                        {
                            if (!center_on_child.enabled)
                                center_on_child.enabled = true;
                        };
            }
        }

        /**
         * @brief 現在のドラム台の数字を取得
         * @return 数字
         */
        public int GetDrumNum()
        {
            string num_string = string.Empty;

            // Walks from the last reel down, so that reel becomes the leading digit: centres 4, 2
            // and 7 at indices 0, 1 and 2 build "724" and return 724.
            for (int index = drum_roll_num_.Length - 1; index >= 0; index--)
            {
                num_string += drum_roll_num_[index].GetCenterNum().ToString();
            }

            return int.Parse(num_string);
        }

        /**
         * ドラムロールの数値を指定した数値に変更
         * @param num  指定する数値
         * @param is_fast true : 瞬時に移動する false : 徐々に移動する(デフォルト)
         */
        public void DrumNumSet(int num, bool is_fast = false)
        {
            // With three reels, 42 pads to "042". The loop reads characters left to right while
            // set_num_index counts down, so reel 2 gets 0, reel 1 gets 4 and reel 0 gets 2.
            string set_num_string = num.ToString().PadLeft(drum_roll_num_.Length, '0');
            int set_num_index = drum_roll_num_.Length - 1;
            for (int index = 0; index < drum_roll_num_.Length; index++)
            {
                drum_roll_num_[set_num_index].NumSet(int.Parse(set_num_string.Substring(index, 1)), is_fast);
                set_num_index--;
            }
        }

        /**
         * @brief ドラム台の上昇ボタンが押された時の処理
         * @param num ドラム台
         */
        private void ArrowButtonPush(int num)
        {
            CRI.AtomAudioPlayer.Play("PROPHECY_DRUMROLL", false, false);
            // The sign picks the direction, with negative stepping down, and the magnitude is the
            // 1-based reel index, so -2 moves reel 1 down.
            if (num < 0)
            {
                num *= -1;
                drum_roll_num_[num - 1].ReelNumMove(false);
            }
            else
            {
                drum_roll_num_[num - 1].ReelNumMove(true);
            }
        }

        #endregion function


        #region MonoBehaviour

        private void Awake()
        {
            // Indexes down_button_ with the up_button_ count, so both arrays need the same length.
            // Up buttons get return_flag index + 1 and down buttons its negative, the encoding
            // ArrowButtonPush decodes.
            for (int index = 0; index < up_button_.Length; index++)
            {
                up_button_[index].SetDelegate(ArrowButtonPush);
                up_button_[index].return_flag = index + 1;
                down_button_[index].SetDelegate(ArrowButtonPush);
                down_button_[index].return_flag = -(index + 1);
            }
        }

        #endregion MonoBehaviour
    }
}

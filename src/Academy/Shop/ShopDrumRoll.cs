/*
 * Wraps a DrumRoll quantity picker for purchases. Initialize computes an upper bound from the
 * owned count, the buyable amount and the cap, then sets the starting number. While the base
 * object is active, each frame's Update clamps the drum back under that bound. Update also raises
 * the change callback whenever the number differs from the last one reported. Start hands the
 * scroll panels to the drum roll.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using Academy;
using Academy.UI;
using API;

namespace Academy.Shop
{
    public class ShopDrumRoll : MonoBehaviour 
    {
        /// <summary>
        /// Hard upper bound on the picker; SetMaxNum clamps to it.
        /// </summary>
        public const int LimitMaxNum = 99;

		/// <summary>
		/// 魔導書用の限界最大数
		/// </summary>
        public const int GrimoireKeyLimitMaxNum = 999;

        [SerializeField]
        private GameObject base_object_;

        [SerializeField]
        private DrumRoll drum_roll_;

        [SerializeField]
        private List<UIPanel> scroll_view_panel_list_ = new List<UIPanel>();

        private int max_num_ = 99;

        private Action on_value_change_;

        /// <summary>
        /// Last number reported to on_value_change_; -1 means none has been reported yet.
        /// </summary>
        private int pre_num_ = -1;

		//--------------------　■■■ Public Method ■■■　--------------------------

        public void Initialize(int has_count, int init_value, int can_buy_num = 99, int max_num = 99, Action on_value_change = null)
        {
            // Resetting to -1 makes the next Update raise the callback for the starting value,
            // provided the drum never reports -1.
            pre_num_ = -1;
            SetMaxNum(has_count, can_buy_num, max_num);
            SetDrumNum(init_value, true);
            on_value_change_ = on_value_change;
            
        }

		/// <summary>
		/// ドラムロールの最大数を設定する
		/// </summary>
		/// <param name="has_count">アプリオジェクトが保持しているキーの数を取得する</param>
		/// <param name="can_buy_num">購入できる数量</param>
		/// <param name="max_num">最大キー数</param>
        public void SetMaxNum(int has_count = 0, int can_buy_num = 99, int max_num = 99)
        {
            // Takes the room left under max_num, then limits it by what can be bought and by
            // LimitMaxNum. For example, max 99, owned 90 and buyable 20 gives min(20, 9) = 9. Max
            // 999, owned 0 and buyable 500 gives 500, which is capped to 99.
            max_num_ = (max_num - has_count);
            max_num_ = Mathf.Min(can_buy_num, max_num_);

            if (max_num_ > LimitMaxNum)
            {
                max_num_ = LimitMaxNum;
            }
        }

        public int GetDrumNum()
        {
            return drum_roll_.GetDrumNum();
        }

        /// <summary>
        /// Only the upper end is clamped; is_fast goes to the drum unchanged.
        /// </summary>
        public void SetDrumNum(int num, bool is_fast = false)
        {
            if (num > max_num_)
            {
                num = max_num_;
            }
            drum_roll_.DrumNumSet(num, is_fast);
        }

        public bool IsActive()
        {
            return base_object_.activeInHierarchy;
        }

        /// <summary>
        /// Puts both scroll panels back at fixed positions and clip offsets; the list must hold at
        /// least two panels.
        /// </summary>
        public void ShopDrumRollReset()
        {
            scroll_view_panel_list_[0].transform.localPosition = new Vector3(13.0f, 53.0f, 0f);
            scroll_view_panel_list_[0].clipOffset = new Vector2(0, -62.0f);
            scroll_view_panel_list_[1].transform.localPosition = new Vector3(-67.0f, -2f, 0f);
            scroll_view_panel_list_[1].clipOffset = new Vector2(0, -7.0f);
        }

        //--------------------　■■■ Private & Protected Method ■■■　--------------------------

        private void CheckMaxNum()
        {
            if(base_object_ == null || base_object_.activeInHierarchy == false)
            {
                return;
            }

			// 数量の限界値を保持しておいて、これよりも多くなった場合は限界値と同じになるように調整する
			// 限界値に数量を保持する事によって、表現することが出きるので問題はない
            if (drum_roll_.GetDrumNum() > max_num_)
            {
                drum_roll_.DrumNumSet(max_num_);
            }
        }

        private void CheckOnValueChange()
        {
            if (on_value_change_ == null)
            {
                return;
            }

            if(pre_num_ == drum_roll_.GetDrumNum())
            {
                return;
            }

            pre_num_ = drum_roll_.GetDrumNum();

            on_value_change_();

        }

        private void Start()
        {
            drum_roll_.InitializeScrollView(scroll_view_panel_list_);
        }

        private void Update()
        {
            // Clamping runs before the change check within each frame.
            CheckMaxNum();
            CheckOnValueChange();
        }
    }
}

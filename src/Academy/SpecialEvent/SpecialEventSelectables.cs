/*
 * A two-button confirmation dialog. Initialize gives OK the flag 1 and cancel the flag 0, routes
 * both to OnButton, caches the button and amethyst parent objects and hides everything. Setup then
 * stores the caller's callback, places the buttons, picks a background and shows the dialog. A
 * press passes its flag to the callback and hides the dialog, and Release drops the references
 * afterwards.
 */
using UnityEngine;
using System;

using System.Collections.Generic;
using Academy.Common;
using Academy.Battle;

namespace Academy.SpecialEvent
{
    public class SpecialEventSelectables : MonoBehaviour
    {
        [SerializeField]
        UIPanel panel_;
        [SerializeField]
        Academy.UI.DecisionButton ok_button_;
        [SerializeField]
        Academy.UI.DecisionButton cancel_button_;
        [SerializeField]
        Transform button_pos_y_trans_;
        [SerializeField]
        Transform left_trans_;
        [SerializeField]
        Transform right_trans_;
        [SerializeField]
        UILabel now_amethyst_label_;
        [SerializeField]
        UILabel use_amethyst_label_;
        [SerializeField]
        List<BackObject> back_sprite_list_;
        [SerializeField]
        AndroidBackKey android_back_key_;

        Transform ok_parent_trans_;
        Transform cancel_parent_trans_;
        GameObject now_amethyst_parent_obj_;
        GameObject use_amethyst_parent_obj_;
        /// <summary>
        /// Replaced on each Setup, so only the latest caller receives the result.
        /// </summary>
        Academy.UI.ButtonTemplate.DelegateFlag callback_button_;

        ////////////////////////////////////////////////////////////

        [Serializable]
        private struct BackObject
        {
            public UISprite back_sprite_;
            public Transform button_pos_base_trans_;
        };

        ////////////////////////////////////////////////////////////

        public enum BackType
        {
            /// <summary>
            /// These values are used as indexes into back_sprite_list_, so the list order must
            /// match them.
            /// </summary>
            kBackTypePop = 0,
            kBackTypeBlack = 1,

            kBackTypeDefault = kBackTypePop,
        }

        ////////////////////////////////////////////////////////////

        public bool is_busy
        {
            get { return gameObject.activeSelf; }
        }

        public int panel_depth
        {
            set { panel_.depth = value; }
            get { return panel_.depth; }
        }

        ////////////////////////////////////////////////////////////

        public void Initialize()
        {
            ok_button_.return_flag = 1;
            cancel_button_.return_flag = 0;

            ok_button_.SetDelegate(OnButton);
            cancel_button_.SetDelegate(OnButton);

            ok_parent_trans_ = ok_button_.transform.parent;
            cancel_parent_trans_ = cancel_button_.transform.parent;

            now_amethyst_parent_obj_ = now_amethyst_label_.transform.parent.gameObject;
            use_amethyst_parent_obj_ = use_amethyst_label_.transform.parent.gameObject;

            foreach (var item in back_sprite_list_)
            {
                item.back_sprite_.gameObject.SetActive(false);
            }

            gameObject.SetActive(false);
        }

        ////////////////////////////////////////////////////////////

        private void OnButton(int f)
        {
            if (callback_button_ != null)
            {
                // The callback runs before the dialog is hidden, so it still sees is_busy as true.
                callback_button_(f);
            }

            gameObject.SetActive(false);
        }

        public void Setup(bool reverse, int back_type, Academy.UI.ButtonTemplate.DelegateFlag callback)
        {
            callback_button_ = callback;

            ok_button_.ResetLayer();
            cancel_button_.ResetLayer();

            // By default OK sits on the right and cancel on the left, and reverse swaps them.
            // Local positions are zeroed so each button lands exactly on its new anchor.
            ok_parent_trans_.parent = !reverse ? right_trans_ : left_trans_;
            cancel_parent_trans_.parent = !reverse ? left_trans_ : right_trans_;

            ok_parent_trans_.localPosition = Vector3.zero;
            cancel_parent_trans_.localPosition = Vector3.zero;

            int i = 0;
            foreach (var item in back_sprite_list_)
            {
                // Only the background whose index equals back_type stays visible. back_type must
                // be a valid index, because it is also used directly below.
                item.back_sprite_.gameObject.SetActive(i == back_type);
                ++i;
            }

            button_pos_y_trans_.position = back_sprite_list_[back_type].button_pos_base_trans_.position;

            gameObject.SetActive(true);

            // The Android back key clicks cancel, so it reports flag 0 through the same path.
            android_back_key_.SetSendMessageObject(cancel_button_.gameObject, "OnClick");
        }

        public void VisibleAmethyst(bool now_visible, int use_num)
        {
            if (now_visible)
            {
                var num = GameSystem.user.item_data.amethyst;
                now_amethyst_label_.text = num.ToString();
            }

            // A zero or negative count hides the usage group and keeps its old text. The current
            // count is read from the user's item data only when it is shown.
            if (use_num > 0)
            {
                use_amethyst_label_.text = use_num.ToString();
            }

            now_amethyst_parent_obj_.SetActive(now_visible);
            use_amethyst_parent_obj_.SetActive(use_num > 0);
        }

        public void Release()
        {
            ok_button_.DelegateClear();
            cancel_button_.DelegateClear();

            panel_ = null;
            ok_button_ = null;
            cancel_button_ = null;
            now_amethyst_label_ = null;
            use_amethyst_label_ = null;

            ok_parent_trans_ = null;
            cancel_parent_trans_ = null;
            now_amethyst_parent_obj_ = null;
            use_amethyst_parent_obj_ = null;
            callback_button_ = null;
        }
    }
}

/*
 * A reusable two-button confirmation dialog. Initialize sets the OK button's return flag to 1 and
 * cancel's to 0, routes both to OnButton, caches the buttons' parent transforms and the amethyst
 * label containers, and hides everything. Each Setup stores a callback, places OK right and cancel
 * left (swapped when reversed), shows one background from back_sprite_list_, and moves the button
 * row to that background's anchor before showing the dialog. Either press passes its flag to the
 * callback and hides the dialog. Initialize must run before Setup, which uses the cached parents.
 */
using System.Collections.Generic;
using Academy.UI;
using UnityEngine;

namespace Academy
{
    namespace MyRoom
    {
        public class MyRoomSpecialEventSelectables : MonoBehaviour
        {
            /// <summary>
            /// One background variant: the sprite to show and the transform whose world position
            /// the button row moves to.
            /// </summary>
            [System.Serializable]
            private struct BackObject
            {
                public UISprite back_sprite_;
                public UnityEngine.Transform button_pos_base_trans_;
            }
            public enum BackType
            {
                kBackTypePop,
                kBackTypeBlack,

                /// <summary>
                /// kBackTypeDefault equals kBackTypePop, so both select the first list entry when
                /// used as the int back_type.
                /// </summary>
                kBackTypeDefault = kBackTypePop,
            }

            [SerializeField]
            UIPanel panel_ = null;

            [SerializeField]
            DecisionButton ok_button_ = null;

            [SerializeField]
            DecisionButton cancel_button_ = null;

            [SerializeField]
            Transform button_pos_y_trans_ = null;

            [SerializeField]
            Transform left_trans_ = null;

            [SerializeField]
            Transform right_trans_ = null;

			[SerializeField]
			UILabel now_amethyst_label_ = null;
			[SerializeField]
			UILabel use_amethyst_label_ = null;

			[SerializeField]
            List<BackObject> back_sprite_list_ = null;

            Transform ok_parent_trans_ = null;
            Transform cancel_parent_trans_ = null;
			GameObject now_amethyst_parent_obj_ = null;
			GameObject use_amethyst_parent_obj_ = null;

            ButtonTemplate.DelegateFlag callback_button_ = null;

			/// <summary>
			/// Busy means showing: Setup activates the object and any button press deactivates it.
			/// </summary>
			public bool is_busy { get { return (gameObject.activeSelf); } }
			public int panel_depth { get { return (panel_.depth); } set { panel_.depth = value; } }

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

                foreach (BackObject back in back_sprite_list_)
                {
                    back.back_sprite_.gameObject.SetActive(false);
                }

                gameObject.SetActive(false);
            }

            private void OnButton(int f)
            {
                // The callback runs while the dialog is still active, and the dialog is hidden
                // after it returns.
                if (callback_button_ != null)
                    callback_button_(f);

                this.gameObject.SetActive(false);
            }

            public void Setup(bool reverse, int back_type, ButtonTemplate.DelegateFlag callback)
            {
                callback_button_ = callback;

                ok_button_.ResetLayer();
                cancel_button_.ResetLayer();

                // For example, reverse false puts OK under right_trans_ and cancel under
                // left_trans_, and true swaps them; zeroing the local positions puts each exactly
                // on its anchor.
                ok_parent_trans_.parent = (reverse == false) ? right_trans_ : left_trans_;
                cancel_parent_trans_.parent = (reverse == false) ? left_trans_ : right_trans_;
                ok_parent_trans_.localPosition = Vector3.zero;
                cancel_parent_trans_.localPosition = Vector3.zero;

                for (int i = 0; i < back_sprite_list_.Count; ++i)
                {
                    BackObject obj = back_sprite_list_[i];
                    // Only the entry at back_type is activated; an index outside the list leaves
                    // every entry hidden and then throws on the lookup below.
                    obj.back_sprite_.gameObject.SetActive(i == back_type);
                }

                button_pos_y_trans_.position = back_sprite_list_[back_type].button_pos_base_trans_.position;

                this.gameObject.SetActive(true);
            }

			public void VisibleAmethyst(bool now_visible, int use_num)
			{
				if(now_visible == true) {
					int amethyst_num = GameSystem.user.item_data.amethyst;
					now_amethyst_label_.text = amethyst_num.ToString();
				}
				// A use_num of 0 or less hides the cost row and leaves its label text as it was;
				// for example, VisibleAmethyst(true, 50) shows the current amethyst count and a
				// cost of 50.
				if(use_num > 0) {
					use_amethyst_label_.text = use_num.ToString();
				}
				now_amethyst_parent_obj_.SetActive(now_visible);
				use_amethyst_parent_obj_.SetActive(use_num > 0);
			}

            public void Release()
            {
                // Meant for teardown: it clears both button delegates and drops every cached
                // reference, including the pending callback.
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
}

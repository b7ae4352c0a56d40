/*
 * Panel for entering the player name. Preparation fixes its position and fills the warning label
 * from the text table. StartUserNameInput opens the on-screen keyboard with the caller's result
 * callbacks. SetUserNameText shows a name and, for an existing user, tints it red when it differs
 * from the saved one. Its Hide override shows or hides the whole GameObject instead of moving it.
 */
using UnityEngine;
using System.Collections.Generic;
using Academy.ArcanaBook;
using Academy.Common;
using Academy.UI;
using GameTextBank;

namespace Academy.CharacterMakeing
{
    public class UserNameInput : CharacterMakeingObjectBase
    {
        [SerializeField]
        private InputKeyBoard keyboard_;
        [SerializeField]
        private UILabel user_name_label_;
        [SerializeField]
        private DecisionButton name_input_area_button_;
        [SerializeField]
        private BoxCollider input_area_collider_;
        [SerializeField]
        private MoveCurveAnimation move_animation_;
        [SerializeField]
        private MoveCurveAnimation warning_popup_animarion_;
        [SerializeField]
        private UILabel warning_text_label_;

        [SerializeField]
        private List<string> default_man_user_name_list_ = new List<string>();
        [SerializeField]
        private List<string> default_woman_user_name_list_ = new List<string>();

        /// <summary> 入力された名前 </summary>
        public string input_name { get { return user_name_label_.text; } }
        public DecisionButton name_input_area_button { get { return name_input_area_button_; } }
        public MoveCurveAnimation move_animation { get { return move_animation_; } }
        public MoveCurveAnimation warning_popup_animarion { get { return warning_popup_animarion_; } }
        public List<string> default_man_user_name_list { get { return default_man_user_name_list_; } }
        public List<string> default_woman_user_name_list { get { return default_woman_user_name_list_; } }
        public BoxCollider input_area_collider { get { return input_area_collider_; } }

        /// <summary>
        /// 位置・子スクリプトの準備
        /// </summary>
        public override void Preparation(CharacterMakeingController in_controller)
        {
            base.Preparation(in_controller);
            // Fixed local position, applied once when the controller prepares the panel.
            transform.localPosition = new Vector3(-20f, 380f, 0f);
            warning_text_label_.text = GameTextList.GetTable("CharacterMake", "CHARACTER_MAKE_TEXT_07").text;
        }

        /// <summary>
        /// Replaces the base Hide entirely: there is no position offset, hide_status_ is never
        /// updated, and MoveDisplay or MoveHide do nothing.
        /// </summary>
        public override void Hide(CharacterMakeingObjectBase.HideStates hide_status)
        {
            switch (hide_status)
            {
                case CharacterMakeingObjectBase.HideStates.Display:
                    {
                        // Activating the GameObject first ensures the panels and buttons being
                        // reset are actually live.
                        gameObject.SetActive(true);
                        if (ui_panels_ != null)
                        {
                            for (var i = 0; i < ui_panels_.Length; i++)
                            {
                                ui_panels_[i].enabled = true;
                            }
                        }
                        if (buttons_ != null)
                        {
                            for (var i = 0; i < buttons_.Length; i++)
                            {
                                buttons_[i].ResetLayer();
                            }
                        }


                    }
                    break;

                case CharacterMakeingObjectBase.HideStates.Hide:
                    {
                        gameObject.SetActive(false);
                        if (ui_panels_ != null)
                        {
                            for (var i = 0; i < ui_panels_.Length; i++)
                            {
                                ui_panels_[i].enabled = false;
                            }
                        }
                        if (buttons_ != null)
                        {
                            for (var i = 0; i < buttons_.Length; i++)
                            {
                                buttons_[i].OutLayer();
                            }
                        }


                    }
                    break;
            }
        }

        /// <summary>
        /// キーボードの設定
        /// </summary>
        public void StartUserNameInput(string in_message, InputKeyBoard.DelegateResult in_result_method, InputKeyBoard.DelegateResult in_pictogram)
        {
            // Requests a single-line default keyboard with autocorrection. The message and both
            // callbacks pass straight through to the keyboard.
            InputKeyBoard.InputKeyBoardData key_board_data = new InputKeyBoard.InputKeyBoardData();
            key_board_data.messge_text_ = in_message;
            key_board_data.keyboard_type_ = TouchScreenKeyboardType.Default;
            key_board_data.autocorrection_ = true;
            key_board_data.multiline_ = false;
            keyboard_.InputStart(key_board_data, in_result_method, in_pictogram);
        }

        /// <summary>
        /// 名前切り替え表示
        /// </summary>
        /// <param name="in_user_name">名前データ</param>
        public void SetUserNameText(string in_user_name)
        {
            user_name_label_.text = in_user_name;
            // The tint is chosen from the controller's character_makeing_data_, not from
            // in_user_name, so callers should update that data first. New users keep whatever
            // label colors were already set.
            if (contrller_.IsCreatedUser())
            {
                Color col = contrller_.IsChangeName() ? Color.red : Color.white;
                user_name_label_.gradientTop = col;
                user_name_label_.gradientBottom = col;
            }
        }

        /// <summary>
        /// Releases the keyboard reference and the input-area button's delegates when the panel is
        /// destroyed.
        /// </summary>
        private void OnDestroy()
        {
            keyboard_ = null;
            if (name_input_area_button_ != null)
            {
                name_input_area_button_.DelegateClear();
                name_input_area_button_ = null;
            }
        }
    }
}

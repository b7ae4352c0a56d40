/*
 * Shows a profile panel whose introduction text is laid out as at most three lines of seven
 * characters, and lets the user edit and save it. StartEditProfile fades the screen, pushes a
 * button layer, keeps the finish callback and opens the keyboard. KeyBoardResult strips line
 * breaks, cuts input over 21 characters after a popup, and starts UserUpdate. UserUpdate posts the
 * text through UserUpdateAPI; on success it reformats the label and calls the stored callback, and
 * on failure it shows an error popup that can retry with the same text. Each NextLayer along these
 * paths is followed by a BackLayer once its step ends.
 */
using UnityEngine;
using System.Collections;
using System;

namespace Academy
{
    public class ProfileWindow : Academy.CharacterDetail.CharacterDetailBase
    {
        //変数

        /// <summary>
        /// 編集ボタン
        /// </summary>
        [SerializeField]
        private Academy.UI.DecisionButton edit_button_ = null;
        /// <summary>
        /// プロフィールラベル
        /// </summary>
        [SerializeField]
        private UILabel profile_label_ = null;
        /// <summary>
        /// キーボード
        /// </summary>
        [SerializeField]
        private Academy.Common.InputKeyBoard input_ = null;

        /// <summary>
        /// Set by StartEditProfile and called with the formatted label text only after a successful
        /// update.
        /// </summary>
        private Action<string> end_ = null;
        //プロパティ

        /// <summary>
        /// 編集ボタン
        /// </summary>
        public Academy.UI.DecisionButton edit_button { get { return edit_button_; } }

        /// <summary>
        /// プロフィールラベル
        /// </summary>
        public string profile_label
        {
            // The setter strips line breaks and reformats through Profile, so the getter returns
            // text with the inserted breaks.
            set { profile_label_.text = Profile(value.Replace("\n", string.Empty)); }
            get { return profile_label_.text; }
        }

        //関数


        /// <summary>
        /// 初期化処理
        /// </summary>
        public override void Initialize()
        {
            transform.localPosition = new Vector3(125, 0, 0);
            transform.localScale = Vector3.one;
        }

        /// <summary>
        /// 解放処理
        /// </summary>
        public override void Release()
        {
        }
        /// <summary>
        /// プロフィールメッセージのラベルに変えます
        /// </summary>
        /// <param name="in_message"> 変更前のプロフィールメッセージ </param>
        public string Profile(string in_message)
        {
            // Example: a 16-character message gives its first 7 characters plus a break, the next
            // 7 plus a break, then the last 2. Characters past 21 are dropped, and an empty
            // message returns an empty string.
            string ret = string.Empty;
            in_message = in_message.Replace("\n", string.Empty);

            if (in_message.Length > 0)
            {
                ret += in_message.Substring(0, (in_message.Length < 7) ? in_message.Length : 7) + "\n";
            } 
            if (in_message.Length > 7)
            {
                // The second line takes length − 7 characters when the message is shorter than 14,
                // e.g. 3 for a 10-character message, and otherwise exactly 7.
                ret += in_message.Substring(7, (in_message.Length < 14) ? in_message.Length - 7 : 7) + "\n";
            }
            if (in_message.Length > 14)
            {
                ret += in_message.Substring(14, (in_message.Length < 21) ? in_message.Length - 14 : 7);
            }
            return ret;
        }

        public void StartEditProfile(string in_troduction, Action<string> in_end)
        {
            GameSystem.fade_controller.FadeOn(0);
            GameSystem.button_controller.NextLayer();
            end_ = in_end;
            Academy.Common.InputKeyBoard.InputKeyBoardData config = new Academy.Common.InputKeyBoard.InputKeyBoardData();
            config.messge_text_ = in_troduction.Replace("\n", string.Empty);
            // KeyBoardResult runs when input ends and pops the layer pushed above.
            input_.InputStart(config, KeyBoardResult);
        }

        /// <summary>
        /// アクティブ設定処理
        /// </summary>
        /// <param name="in_active"> 設定するアクティブ情報 </param>
        public void SetActive(bool in_active)
        {
            if (gameObject.activeSelf != in_active)
            {
                gameObject.SetActive(in_active);
            }
        }

        /// <summary>
        /// キーボードの入力が終了した際に結果が入ったメッセージで呼ばれます
        /// </summary>
        /// <param name="in_message"> 入力結果 </param>
        private void KeyBoardResult(string in_message)
        {
            in_message = in_message.Replace("\n", string.Empty);
            // Input longer than the 21 characters Profile can show is cut after the popup closes.
            // For example, 25 characters post only the first 21.
            if (in_message.Length > 21)
            {
                GameSystem.fade_controller.FadeOn(0);
                GameSystem.popup_manager.SetPopup(0, new Vector2(600, 400), true, false, GameTextBank.GameTextList.GetTable("Profile", "PROFILE_TEXT_01").text, null, null, null, true, 100,
                (int in_flag) => {
                    GameSystem.button_controller.BackLayer();
                    GameSystem.fade_controller.FadeOff();
                    StartCoroutine(UserUpdate(in_message.Substring(0, 21)));
                });
            }
            else
            {
                GameSystem.fade_controller.FadeOff();
                GameSystem.button_controller.BackLayer();
                StartCoroutine(UserUpdate(in_message));
            }
        }

        /// <summary>
        /// Buttons stay blocked and the loading icon stays on until the request finishes.
        /// </summary>
        private IEnumerator UserUpdate(string in_message)
        {
            GameSystem.button_controller.NextLayer();
            GameSystem.scene_manager.ActiveLoadingIcon(true);
            API.UserUpdateAPI api = new API.UserUpdateAPI(this);
            string t_message = in_message.Replace("\n", string.Empty);
            api.UpdateIntroduction(t_message);
            // Waiting here is required because api.data is only read after the post completes.
            yield return StartCoroutine(api.RequestToPost());

            GameSystem.scene_manager.ActiveLoadingIcon(false);
            // Success requires both a response and code 0; a missing response counts as failure.
            if (api.data != null && api.data.code == 0)
            {
                profile_label_.text = Profile(t_message);
                GameSystem.button_controller.BackLayer();
                if(end_!=null)
                    end_(profile_label_.text);
            }
            else
            {
                string error_message = null;
                // For any other code, error_message stays null.
                if (api.data == null || api.data.code == 10002) // データ取得ネットワークエラー
                {
                    error_message = GameTextBank.GameTextList.GetTable("Profile", "PROFILE_TEXT_01").text;
                }
                GameSystem.button_controller.BackLayer();
                GameSystem.fade_controller.FadeOn(0);
                GameSystem.button_controller.NextLayer();
                // A missing response is reported as code -1.
                API.ErrorCodeList.ErrorCodePopup((api.data == null) ? (int)(-1) : api.data.code, 100,
                    null,
                   (int in_flag) =>
                   {
                       switch (in_flag)
                       {
                           // Only flag -1 retries, and it reuses the same text. Whatever the flag,
                           // the fade is cleared and the layer pushed before the popup is popped.
                           case -1:
                               StartCoroutine(UserUpdate(in_message));
                               break;
                       }
                       GameSystem.fade_controller.FadeOff();
                       GameSystem.button_controller.BackLayer();
                   }, 50, error_message);
            }
        }

        private void OnDestroy()
        {
            // Clearing the edit button's delegate stops presses from reaching this destroyed
            // window.
            if (edit_button_ != null)
            {
                edit_button_.DelegateClear();
                edit_button_ = null;
            }
            if (edit_button_ != null)
            {
                edit_button_.DelegateClear();
                edit_button_ = null;
            }
            edit_button_ = null;
            profile_label_ = null;
        }
    }
}

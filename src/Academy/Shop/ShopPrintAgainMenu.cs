/*
 * Runs the shop's offer to reprint the daily print for amethyst. PrintPopViewActive(true) picks
 * the teacher's line and a button pair based on whether all stamps are cleared. When they are, it
 * shows the again pair, 314 wide; otherwise the yes/no pair, 236 wide, whose Yes only switches to
 * the again pair. The again Yes checks for 250 amethyst and either posts a print recovery request
 * or opens the not-enough-amethyst popup, whose callbacks here reopen this popup or close it for a
 * purchase. The Android back key follows whichever cancel button is showing and is detached when
 * the popup is left.
 */
using UnityEngine;
using System.Collections;

using GameTextBank;

namespace Academy.Shop
{
    public class ShopPrintAgainMenu : MonoBehaviour
    {
        [System.Serializable]
        private class PrintAgainObj
        {
            public GameObject           base_object_    = null;
            public UI.ButtonTemplate    yes_button_     = null;
            public UI.ButtonTemplate    no_button_      = null;
            public UI.ButtonTemplate    again_yes_button_  = null;
            public UI.ButtonTemplate    again_no_button_   = null;
            public UISprite             yes_button_sprite_  = null;
            public UISprite             no_button_sprite_   = null;
        }

        /// <summary>
        /// Inspector references. The yes/no pair and the again pair are separate buttons, and the
        /// two sprites are the ones UpdatePrintAgainButtonScale resizes.
        /// </summary>
        [SerializeField] private PrintAgainObj print_again_obj_ = new PrintAgainObj();

        /// <summary>
        /// Back key whose SendMessage target moves to the visible cancel button. ShopNonAmethystPop
        /// also clears it through the public getter.
        /// </summary>
        [SerializeField]
        private AndroidBackKey android_back_key_;
        public AndroidBackKey android_back_key
        {
            get { return android_back_key_; }
        }

        [System.Serializable]
        private struct BinderFile
        {
            public string                   tag_;
            public Common.SetBinderTexture binder_;
        }

        private ShopManager     manager_    = null;

        public void Initialize(ShopManager manager)
        {
            manager_ = manager;
        }

        /// <summary>
        /// Showing fills in the text and buttons before the base object is turned on. Hiding
        /// restores the yes/no pair at 236 by 68, so the next showing starts from the default
        /// layout.
        /// </summary>
        public void PrintPopViewActive(bool active)
        {
            if (active == true)
            {
                // Balloon height for the not-cleared line; the cleared-stamps line uses 545.
                int height = 500;

                var speechstr = "";

                if (GameSystem.daily_print.StampAllCrear() == true)
                {
                    TextTable data = GameTextList.GetTable(manager_.TextBankSceneName, "SHOP_CAITLYN_TEXT_06");
                    // 250 is filled into the line, the same amount PrintAgainButton requires.
                    speechstr = string.Format(data.text, 250);

                    height = 545;
                }
                else
                {
                    TextTable data = GameTextList.GetTable(manager_.TextBankSceneName, "SHOP_CAITLYN_TEXT_07");
                    speechstr = string.Format(data.text);
                }

                PrintAgainDataSet();

                manager_.shop_teacher.speech_balloon.Open(speechstr, height, 150, null);
                // Animation 1 is the talk move; the empty callback means nothing waits for it to
                // end.
                manager_.shop_teacher.StartAnimation(1, () =>
                    {
                    });
                
            }
            else
            {
                GameSystem.header.BackButtonLayer(true);
                print_again_obj_.yes_button_.gameObject.SetActive(true);
                print_again_obj_.no_button_.gameObject.SetActive(true);
                UpdatePrintAgainButtonScale(236, 68);
            }

            print_again_obj_.base_object_.SetActive(active);

            print_again_obj_.yes_button_sprite_.MakePixelPerfect();
            print_again_obj_.no_button_sprite_.MakePixelPerfect();
        }

        /// <summary>
        /// Applies one size to both sprites. These two are the only sprites resized, whichever pair
        /// is showing.
        /// </summary>
        private void UpdatePrintAgainButtonScale(int in_width, int in_height) 
        {
            print_again_obj_.yes_button_sprite_.width = in_width;
            print_again_obj_.yes_button_sprite_.height = in_height;
            print_again_obj_.no_button_sprite_.width = in_width;
            print_again_obj_.no_button_sprite_.height = in_height;
        
        }

        private void ActiveAgainButton(bool in_active) 
        {
            print_again_obj_.again_yes_button_.gameObject.SetActive(in_active);
            print_again_obj_.again_no_button_.gameObject.SetActive(in_active);
        }

        private void ActiveYesNoButton(bool in_active)
        {
            print_again_obj_.yes_button_.gameObject.SetActive(in_active);
            print_again_obj_.no_button_.gameObject.SetActive(in_active);
        }


        /// <summary>
        /// Sets the visible pair, its width and its callbacks from the stamp state each time the
        /// popup is shown. Example: with all stamps cleared, the again pair shows at 314 by 68 and
        /// Yes goes straight to PrintAgainButton. Otherwise yes/no shows at 236 by 68 and Yes goes
        /// to PrintNotAchievedRepeat.
        /// </summary>
        private void PrintAgainDataSet()
        {
            if (GameSystem.daily_print.StampAllCrear() == true)
            {
                ActiveAgainButton(true);
                ActiveYesNoButton(false);
                UpdatePrintAgainButtonScale(314, 68);
                print_again_obj_.again_yes_button_.SetDelegate(PrintAgainButton);
                print_again_obj_.again_no_button_.SetDelegate(PrintAgainCancelButton);

                // Pointing the back key at the visible No button makes a back press run
                // PrintAgainCancelButton.
                android_back_key_.SetSendMessageObject(print_again_obj_.again_no_button_.gameObject, "OnClick");
            }
            else
            {
                ActiveAgainButton(false);
                ActiveYesNoButton(true);
                UpdatePrintAgainButtonScale(236, 68);
                print_again_obj_.yes_button_.SetDelegate(PrintNotAchievedRepeat);
                print_again_obj_.no_button_.SetDelegate(PrintAgainCancelButton);

                android_back_key_.SetSendMessageObject(print_again_obj_.no_button_.gameObject, "OnClick");
            }
        }

        /// <summary>
        /// Yes from the not-cleared layout swaps to the again pair and a longer line at height 560,
        /// so the player confirms once more before paying.
        /// </summary>
        void PrintNotAchievedRepeat(int flag)
        {
            ActiveAgainButton(true);
            ActiveYesNoButton(false);
            UpdatePrintAgainButtonScale(314, 68);

            manager_.shop_teacher.speech_balloon.Open(string.Format(GameTextList.GetTable(manager_.TextBankSceneName, "SHOP_CAITLYN_TEXT_08").text, 250),
                                                560, 150, null);

            print_again_obj_.again_yes_button_.SetDelegate(PrintAgainButton);
            print_again_obj_.again_no_button_.SetDelegate(PrintAgainCancelButton);

            android_back_key_.SetSendMessageObject(print_again_obj_.again_no_button_.gameObject, "OnClick");
        }

        /// <summary>
        /// The check is inclusive: 250 amethyst proceeds, 249 opens the shortage popup.
        /// </summary>
        void PrintAgainButton(int flag)
        {
            if (GameSystem.user.item_data.amethyst >= 250)
            {
                // Back key is detached before the request starts.
                android_back_key_.SetSendMessageObject(null, "OnClick");

                StartCoroutine(PrintAgainSet());
            }
            else
            {
                // Shortage path resets the button flags and opens a new button layer for the
                // popup; NonAmethystEnd resets the flags again when the popup closes.
                GameSystem.button_controller.ResetButtonFlagAll();
                GameSystem.button_controller.NextLayer();

                // No, or backing out of the amethyst menu, leads to NonAmethystEnd; Yes leads to
                // AmethystBuySelect.
                manager_.non_amethyst_pop.ActivePopView(true, NonAmethystEnd, AmethystBuySelect);
                manager_.amethyst_menu.SetBackButtonDelegate(NonAmethystEnd);

                android_back_key_.SetSendMessageObject(manager_.non_amethyst_pop.non_button_obj, "OnClick");
                // Darkens the screen behind the popup. NonAmethystEnd and the popup's Yes path
                // both remove it again.
                GameSystem.fade_controller.BackOn(UI.FadeController.BackType.kBlack, 0, 4, 0.7f);
            }
        }

        /// <summary>
        /// Return from the shortage popup: hides the main menu base, removes the backdrop and shows
        /// this popup again, which reruns PrintAgainDataSet and points the back key at the cancel
        /// button.
        /// </summary>
        void NonAmethystEnd(int flag)
        {
            manager_.shop_main_menu.MenuBaseActive(false);
            manager_.print_again_menu.PrintPopViewActive(true);
            android_back_key_.SetSendMessageObject(null, "OnClick");

            GameSystem.fade_controller.BackOff(UI.FadeController.BackType.kBlack);
            GameSystem.button_controller.ResetButtonFlagAll();

            PrintPopViewActive(true);
        }

        /// <summary>
        /// Yes in the shortage popup closes this popup, while the popup itself goes on to open the
        /// amethyst menu.
        /// </summary>
        void AmethystBuySelect(int flag)
        {
            android_back_key_.SetSendMessageObject(null, "OnClick");
            PrintPopViewActive(false);
        }

        /// <summary>
        /// Switches the screen back to the main menu first, then waits for the recovery request.
        /// </summary>
        IEnumerator PrintAgainSet()
        {
            PrintPopViewActive(false);
            manager_.shop_main_menu.MenuBaseActive(true);
            manager_.shop_main_menu.MainMenuView();

            //print API 받아 오기
            yield return StartCoroutine(PrintRecoveryApi());
        }

        IEnumerator PrintRecoveryApi()
        {
            // Opens a button layer and shows the loading icon while the request runs; both are
            // undone as soon as it returns, whatever the result.
            GameSystem.button_controller.NextLayer();

            GameSystem.scene_manager.ActiveLoadingIcon(true);
            API.PrintRecoveryAPI print_api = new API.PrintRecoveryAPI(this);

            API.PrintRecoveryAPI.PostParam param = new API.PrintRecoveryAPI.PostParam();

            print_api.SetPostParam(param);

            yield return StartCoroutine(print_api.RequestToPost());

            GameSystem.scene_manager.ActiveLoadingIcon(false);
            GameSystem.button_controller.BackLayer();

            // Success needs both a response and code 0. Anything else, including no response,
            // takes the error popup path.
            if (print_api.data != null && print_api.data.code == 0)
            {
                manager_.shop_teacher.speech_balloon.Open(GameTextList.GetTable("Shop", "SHOP_CAITLYN_TEXT_04").text,
                    255, 150, null);

                manager_.scene_controller_.startFooterAndroidBackKey();
                GameSystem.button_controller.NextLayer();

                // Resets the reprint state and then opens the print, waiting for each step in
                // turn.
                yield return StartCoroutine(GameSystem.daily_print.ResetPrintAgain());

                yield return StartCoroutine(GameSystem.daily_print.OpenPrint(true, false));
            }
            else
            {
                GameSystem.fade_controller.FadeOn(0, 0.5f);

                // Closing the error popup calls ClosePrintRecoveryConnectErrorPopup, which
                // retries.
                API.ErrorCodeList.ErrorCodePopup(print_api.error_data.code, 100, null, ClosePrintRecoveryConnectErrorPopup, 100);
            }
        }

        /// <summary>
        /// Cancel from either layout resets the teacher's line, closes the popup, shows the main
        /// menu and hands the back key back to the footer.
        /// </summary>
        void PrintAgainCancelButton(int flag)
        {
            manager_.shop_teacher.speech_balloon.Open(GameTextList.GetTable("Shop", "SHOP_CAITLYN_TEXT_04").text,
                            255, 150, null);

            android_back_key_.SetSendMessageObject(null, "OnClick");

            PrintPopViewActive(false);

            manager_.shop_main_menu.MenuBaseActive(true);
            manager_.shop_main_menu.MainMenuView();

            manager_.scene_controller_.startFooterAndroidBackKey();

            android_back_key_.SetSendMessageObject(null, "OnClick");
        }

        /// <summary>
        /// Removes the fade and runs PrintAgainButton again, so the amethyst check repeats before
        /// the request is posted a second time.
        /// </summary>
        void ClosePrintRecoveryConnectErrorPopup(int in_code) {
            GameSystem.fade_controller.FadeOff();
            
            PrintAgainButton(0);
        }


        /// <summary>
        /// Clears the button callbacks before dropping the references they hang off.
        /// </summary>
        void OnDestroy()
        {
            print_again_obj_.base_object_ = null;

            print_again_obj_.yes_button_.DelegateClear();
            print_again_obj_.no_button_.DelegateClear();

            print_again_obj_.yes_button_ = null;
            print_again_obj_.no_button_ = null;

            print_again_obj_.again_yes_button_.DelegateClear();
            print_again_obj_.again_no_button_.DelegateClear();

            print_again_obj_.again_yes_button_ = null;
            print_again_obj_.again_no_button_ = null;

            print_again_obj_.yes_button_sprite_ = null;
            print_again_obj_.no_button_sprite_ = null;

            print_again_obj_ = null;

            android_back_key_ = null;

            manager_ = null;
        }
    }
}

/*
 * Runs the amethyst purchase entry flow in the shop. It asks the server for the user's birth year
 * and month through BridgeGetBirthAPI and shows the age popup when none is registered; otherwise
 * it opens the store through GameSystem.store_manager. Initialize must come first, because it
 * stores the ShopManager that every closing path dereferences and registers BackButton on the
 * header. The back, cancel and error paths all close the store, restore the shop main menu and
 * header title, and fire the one-shot delegate from SetBackButtonDelegate, clearing it afterwards.
 * A request that returns no usable code is retried; a server error code goes back to the main
 * menu.
 */
using UnityEngine;
using System.Collections;
using Academy.Header;
using Academy.UI;
using Academy.GameData;
using System.Collections.Generic;
using API;
using GameTextBank;

namespace Academy.Shop
{
    public class ShopAmethystMenu : MonoBehaviour
    {
        /// <summary>
        /// Assigned only by Initialize, and read by every teardown path and the
        /// unregistered-birthday branch.
        /// </summary>
        private ShopManager manager_
        {
            get;
            set;
        }
        private List<Transform> amethyst_data_trans_list_ = new List<Transform>();

        [SerializeField]
        private AccountingAgePopup accounting_age_;

        /// <summary>
        /// One-shot callback: each close path invokes it with 0 and then sets it to null, so it
        /// fires once per SetBackButtonDelegate call.
        /// </summary>
        private ButtonTemplate.DelegateFlag call_end_delegate_ = null;

		private const string TextBankSceneName = "Shop";

		public void Initialize(ShopManager manager)
		{
			this.manager_ = manager;
            GameSystem.header.SetBackButton(BackButton);

		}
        public void AmethystMenuView(ButtonTemplate.DelegateFlag end_delegate = null)
        {
            StartCoroutine(GetBirthApi());
        }

        public void SetBackButtonDelegate(ButtonTemplate.DelegateFlag set_back_delegate)
        {
            call_end_delegate_ = set_back_delegate;
		}

        //生年月日の取得
        IEnumerator GetBirthApi()
        {
            // The loading icon and NextLayer block input while the request runs; the success
            // branch and the retry path pop that layer again with BackLayer.
            var api = new BridgeGetBirthAPI(this);
            GameSystem.scene_manager.ActiveLoadingIcon(true);
            GameSystem.button_controller.NextLayer();
            yield return StartCoroutine(api.RequestToPost());

            GameSystem.scene_manager.ActiveLoadingIcon(false);

            // Resolves a single code: data.code when data exists, otherwise error_data.code,
            // otherwise -1 when neither came back.
            int error_code = 0;
            if (api == null)
            {
                error_code = -1;
            }
            else if (api.data != null)
            {
                error_code = api.data.code;
            }
            else if (api.error_data != null)
            {
                error_code = api.error_data.code;
            }
            else
            {
                error_code = -1;
            }

            // Code 0 means success; the layer pushed before the request is popped before any popup
            // or store UI opens.
            if (error_code == 0)
            {
                GameSystem.button_controller.BackLayer();
                //未登録
                if (api.data.birthYearMonth == null)
                {
                    manager_.print_again_menu.android_back_key.SetSendMessageObject(null, "OnClick");
                    accounting_age_.SetBirthPopupActive(600, CancelBirth, SetBirthFinish, 0);
                }
                else
                {
                    GameSystem.header.BackButtonAnimation(true);
                    GameSystem.header.PrintButtonActive(false);
                    // Store failures are routed to AmethystListError so they surface as an error
                    // popup.
                    GameSystem.store_manager.end_product_ = AmethystListError;
					GameSystem.store_manager.Open(false, BackButton, 600, 0, true);
                }
            }
            else if (error_code == -1)
            {
                ErrorCodeList.ErrorCodePopup(error_code, 100, null, ErrorPopButton, 100);
            }
            else
            {
                ErrorCodeList.ErrorCodePopup(error_code, 100, null, PushErrorEnd, 100);
            }
        }
        /// <summary>
        /// A null error is ignored; any other value shows a generic -1 popup whose close clears
        /// end_product_ again.
        /// </summary>
        void AmethystListError(string error)
        {
            if (error != null)
            {
                ErrorCodeList.ErrorCodePopup(-1, 550, null, AmethystListErrorEnd, 100);
            }
        }
        void AmethystListErrorEnd(int flag)
        {
            GameSystem.store_manager.end_product_ = null;
        }
        void ErrorPopButton(int flag)
        {
            GameSystem.button_controller.BackLayer();
            StartCoroutine(GetBirthApi());
        }
        void PushErrorEnd(int flag)
        {
            StartCoroutine(ErrorEnd());
        }
        /// <summary>
        /// Waits one frame before tearing the menu down with BackButton.
        /// </summary>
        IEnumerator ErrorEnd()
        {
            yield return true;
            BackButton(0);
        }

        /// <summary>
        /// The header back button is cleared at once, and the teardown is deferred to the end of
        /// the frame.
        /// </summary>
        void CancelBirth(int flag)
        {
            //誕生日の登録をキャンセルし、課金メニューを閉じる
            GameSystem.header.SetBackButton(null);
            StartCoroutine(CancelBirth_());
        }

        /// <summary>
        /// Performs the same teardown as BackButton, but without the header animation, the teacher
        /// speech or restarting the footer Android back key.
        /// </summary>
        IEnumerator CancelBirth_()
        {
            yield return new WaitForEndOfFrame();
            GameSystem.button_controller.BackLayer();
            GameSystem.store_manager.InfometionClose();
            GameSystem.store_manager.Close();
            GameSystem.button_controller.ResetButtonFlagAll();
            manager_.shop_main_menu.MenuBaseActive(true);
            manager_.shop_main_menu.MainMenuView();
            GameSystem.header.PrintButtonActive(true);
            GameSystem.header.PageTitleIdSet(Header.Header.PageTitle.Shop);

            if (call_end_delegate_ != null)
            {
                call_end_delegate_(0);
                call_end_delegate_ = null;
            }
        }

        /// <summary>
        /// After registration, the header back button is replaced by a closure that does the plain
        /// teardown, and then the store opens; unlike the registered path, end_product_ is not set
        /// here.
        /// </summary>
        void SetBirthFinish(int flag)
        {
            GameSystem.header.PrintButtonActive(false);
            GameSystem.header.SetBackButton(delegate (int in_flag)
            {
                GameSystem.header.BackButtonAnimation(false, BackButtonAnimationEnd);
                GameSystem.button_controller.BackLayer();
                GameSystem.store_manager.InfometionClose();
                GameSystem.store_manager.Close();
                GameSystem.button_controller.ResetButtonFlagAll();
                manager_.shop_main_menu.MenuBaseActive(true);
                manager_.shop_main_menu.MainMenuView();
                GameSystem.header.PrintButtonActive(true);
                GameSystem.header.PageTitleIdSet(Header.Header.PageTitle.Shop);

                if (call_end_delegate_ != null)
                {
                    call_end_delegate_(0);
                    call_end_delegate_ = null;
                }
            });
            GameSystem.header.BackButtonAnimation(true);
			GameSystem.store_manager.Open(false, BackButton, 600, 0, true);
        }

        //戻るボタン
        public void BackButton(int flag)
        {
            GameSystem.header.BackButtonAnimation(false, BackButtonAnimationEnd);
            GameSystem.button_controller.BackLayer();
            GameSystem.store_manager.InfometionClose();
            GameSystem.store_manager.Close();

            GameSystem.button_controller.ResetButtonFlagAll();
            manager_.shop_main_menu.MenuBaseActive(true);
            manager_.shop_main_menu.MainMenuView();
            GameSystem.header.PrintButtonActive(true);
            GameSystem.header.PageTitleIdSet(Header.Header.PageTitle.Shop);

			manager_.shop_teacher.StartAnimation(1, ()=>{
				manager_.shop_teacher.speech_balloon.Open(GameTextList.GetTable(TextBankSceneName, "SHOP_CAITLYN_TEXT_04").text,
					255, 150);

				if (call_end_delegate_ != null)
				{
					call_end_delegate_(0);
					call_end_delegate_ = null;
				}
				manager_.scene_controller_.startFooterAndroidBackKey();
			});
        }
        /// <summary>
        /// An empty completion callback that satisfies BackButtonAnimation's parameter.
        /// </summary>
        void BackButtonAnimationEnd()
        {
        }
    }
}

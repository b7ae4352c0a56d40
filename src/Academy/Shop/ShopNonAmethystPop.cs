/*
 * Shows the popup offered when the player lacks amethyst, with the shop teacher speaking over it,
 * and leaves what each answer does to the caller. ActivePopView(true, ...) stores an end callback
 * and a yes callback. No hides the popup and runs the end callback. Yes disables the header and
 * plays the teacher's curtsy; when the curtsy ends it runs the yes callback and opens the amethyst
 * menu with the end callback as its way back. The header back button set during Yes closes the
 * store and then follows the same No path.
 */
using UnityEngine;
using System.Collections;

using GameTextBank;

namespace Academy.Shop
{
    public class ShopNonAmethystPop : MonoBehaviour
    {
        [System.Serializable]
        private class ParameterObj
        {
            public GameObject           base_object_    = null;
            public UI.ButtonTemplate    yes_button_     = null;
            public UI.ButtonTemplate    no_button_      = null;
        }

        /// <summary>
        /// Scene references set in the Inspector; OnDestroy clears the button callbacks and then
        /// these references.
        /// </summary>
        [SerializeField] private ParameterObj param_obj_ = new ParameterObj();

        [System.Serializable]
        private struct BinderFile
        {
            public string                   tag_;
            public Common.SetBinderTexture binder_;
        }

        private ShopManager     manager_            = null;
        /// <summary>
        /// Caller callbacks from the latest ActivePopView(true, ...). Hiding the popup keeps them,
        /// which is why NoButton can still call end_delegate_ after hiding.
        /// </summary>
        private UI.ButtonTemplate.DelegateFlag  end_delegate_       = null;
        private UI.ButtonTemplate.DelegateFlag  yes_delegate_       = null;

        /// <summary>
        /// Exposed so a caller can point the Android back key at the No button, making a back press
        /// act like No.
        /// </summary>
        public GameObject non_button_obj    { get { return param_obj_.no_button_.gameObject; } }

        public void Initialize(ShopManager manager)
        {
            manager_ = manager;

            param_obj_.yes_button_.SetDelegate(YesButton);
            param_obj_.no_button_.SetDelegate(NoButton);
        }

        public void ActivePopView(bool active, UI.ButtonTemplate.DelegateFlag end_delegate = null, UI.ButtonTemplate.DelegateFlag yes_delegate = null)
        {
            param_obj_.base_object_.SetActive(active);

            if (active == true)
            {
                // The second argument, 500 here, is the value ShopPrintAgainMenu names height when
                // it opens the same balloon.
                manager_.shop_teacher.speech_balloon.Open(GameTextList.GetTable(manager_.TextBankSceneName, "SHOP_CAITLYN_TEXT_05").text, 500, 150, null);

                // Yes and No call these without a null check, so any path the player can take
                // needs a non-null callback here.
                end_delegate_ = end_delegate;
                yes_delegate_ = yes_delegate;
            }
        }

        void YesButton(int flag)
        { 
            // The header back button is replaced by a handler that first clears itself and then
            // runs backButton once.
            GameSystem.header.SetBackButton((in_flag) =>
                {
                    GameSystem.header.SetBackButton(null, 0, 2);
                    StartCoroutine(backButton());
                }, 0, 2);
            // Takes the Android back key off the print-again menu so it no longer clicks a button
            // there.
            manager_.print_again_menu.android_back_key.SetSendMessageObject(null, "OnClick");

            GameSystem.header.HeaderButtonActive(false);

            // Animation 0 is the curtsy, which also closes the teacher's balloon. Everything in
            // the callback waits until that animation finishes.
            manager_.shop_teacher.StartAnimation(0, delegate()
                                   {
                                       GameSystem.header.HeaderButtonActive(true);

                                       yes_delegate_(0);
                                       ActivePopView(false);
                                       GameSystem.fade_controller.BackOff(UI.FadeController.BackType.kBlack);

                                       manager_.amethyst_menu.AmethystMenuView(end_delegate_);
                                   });
        }

        private IEnumerator backButton()
        {
            // Closes the store views after the frame ends, hides the main menu base, then takes
            // the No path so end_delegate_ runs just as if No had been pressed.
            yield return new WaitForEndOfFrame();
            GameSystem.store_manager.InfometionClose();
            GameSystem.store_manager.Close();
            manager_.shop_main_menu.MenuBaseActive(false);
            NoButton(0);
            GameSystem.header.BackButtonAnimation(1, null);
            GameSystem.header.HeaderButtonActive(true);
        }

        void NoButton(int flag)
        {
            ActivePopView(false);
            end_delegate_(0);
        }

        void OnDestroy()
        {
            param_obj_.base_object_ = null;

            param_obj_.yes_button_.DelegateClear();
            param_obj_.no_button_.DelegateClear();

            param_obj_.yes_button_ = null;
            param_obj_.no_button_ = null;

            param_obj_ = null;

            manager_ = null;
            end_delegate_ = null;
            yes_delegate_ = null;
        }
    }
}

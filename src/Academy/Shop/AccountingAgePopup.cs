using System.Collections;
using UnityEngine;
using Academy;
using Academy.UI;

namespace Academy.Shop
{
    /// <summary>
    /// Asks for the birth year and month before the first purchase and registers it, so the store
    /// can apply the age limits. The cancel button (and, when asked, the header back button) gives
    /// up without registering.
    /// </summary>
    public class AccountingAgePopup : MonoBehaviour
    {
        [SerializeField]
        private GameObject root_;

        [SerializeField]
        private UIPanel panel_;

        [SerializeField]
        private StoreBirthdayInput birthday_input_;

        [SerializeField]
        private DecisionButton ok_button_;

        [SerializeField]
        private DecisionButton cancel_button_;

        [SerializeField]
        private AndroidBackKey android_back_key_;

        private ButtonTemplate.DelegateFlag cancel_;
        private ButtonTemplate.DelegateFlag finish_;
        private bool header_back_;

        /// <summary>
        /// Opens the popup at in_depth and in_sort_order. in_cancel runs when the player gives up,
        /// in_finish once the birth month is registered. in_header_back also binds the header back
        /// button to cancel.
        /// </summary>
        public void SetBirthPopupActive(int in_depth, ButtonTemplate.DelegateFlag in_cancel, ButtonTemplate.DelegateFlag in_finish, int in_sort_order, bool in_header_back = true)
        {
            cancel_ = in_cancel;
            finish_ = in_finish;
            header_back_ = in_header_back;

            panel_.depth = in_depth;
            panel_.sortingOrder = in_sort_order;
            root_.SetActive(true);

            birthday_input_.Init();
            ok_button_.SetDelegate(PushOk);
            cancel_button_.SetDelegate(PushCancel);
            ok_button_.ResetLayer();
            cancel_button_.ResetLayer();
            android_back_key_.SetSendMessageObject(cancel_button_.gameObject, "OnClick");
            if (header_back_)
            {
                GameSystem.header.SetBackButton(PushCancel);
            }
        }

        private void PushOk(int flag)
        {
            birthday_input_.AllBirthdayClose();
            StartCoroutine(SetBirthApi());
        }

        private void PushCancel(int flag)
        {
            ButtonTemplate.DelegateFlag cancel = cancel_;
            Close();
            if (cancel != null)
            {
                cancel(flag);
            }
        }

        private IEnumerator SetBirthApi()
        {
            GameSystem.button_controller.NextLayer();
            GameSystem.scene_manager.ActiveLoadingIcon(true);

            API.BridgeSetBirthAPI api = new API.BridgeSetBirthAPI(this);
            API.BridgeSetBirthAPI.PostParam post = new API.BridgeSetBirthAPI.PostParam();
            // The server keeps the birth month as YYYY-MM.
            post.birthYearMonth = string.Format("{0:0000}-{1:00}", birthday_input_.year, birthday_input_.month);
            api.SetPostParam(post);
            yield return StartCoroutine(api.RequestToPost());

            GameSystem.scene_manager.ActiveLoadingIcon(false);
            GameSystem.button_controller.BackLayer();

            int error_code = 0;
            if (api.data != null)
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

            if (error_code == 0)
            {
                ButtonTemplate.DelegateFlag finish = finish_;
                Close();
                if (finish != null)
                {
                    finish(0);
                }
            }
            else
            {
                // The popup stays open so the player can send again or cancel.
                API.ErrorCodeList.ErrorCodePopup(error_code, panel_.depth + 1, null, null);
            }
        }

        private void Close()
        {
            ok_button_.DelegateClear();
            cancel_button_.DelegateClear();
            android_back_key_.SetSendMessageObject(null, "OnClick");
            if (header_back_)
            {
                GameSystem.header.SetBackButton(null);
            }
            birthday_input_.End();
            root_.SetActive(false);
            cancel_ = null;
            finish_ = null;
        }

        void OnDestroy()
        {
            cancel_ = null;
            finish_ = null;
        }
    }
}

using UnityEngine;

namespace AppPurchase
{
    /// <summary>
    /// 課金ハンドラ基底
    /// Shared state of a store handler: whether billing is usable, the last product asked for,
    /// and the message dialog shown after restoring purchases.
    /// </summary>
    public abstract class PurchaseBase<T> : MonoBehaviour where T : class
    {
        /// <summary>
        /// Set once the store reports billing as supported.
        /// </summary>
        public static bool _is_active = false;

        /// <summary>
        /// The product id of the last purchase request.
        /// </summary>
        public static string last_purchase_id = null;

        private static PurchaseDialog dialog_ = null;

        public static PurchaseDialog dialog
        {
            get
            {
                if (dialog_ == null)
                {
                    dialog_ = new PurchaseDialog();
                }
                return dialog_;
            }
        }

        /// <summary>
        /// True when billing has been initialized; logs when it has not.
        /// </summary>
        public static bool CheckInitialize()
        {
            if (!_is_active)
            {
                Debug.LogWarning("Purchase is not initialized.");
            }
            return _is_active;
        }

        protected abstract void Entry();

        protected abstract void Exit();

        protected virtual void Start()
        {
            Entry();
        }

        protected virtual void OnDestroy()
        {
            Exit();
        }
    }

    /// <summary>
    /// A message with one OK button; the close action runs when it is pressed.
    /// </summary>
    public class PurchaseDialog
    {
        private string message_ = string.Empty;
        private System.Action on_close_ = null;

        public void Setup(string in_message, System.Action in_on_close)
        {
            message_ = in_message;
            on_close_ = in_on_close;
        }

        public void Open()
        {
            System.Action on_close = on_close_;
            Academy.GameSystem.popup_manager.SetPopup(0, new Vector2(600, 300), true, false, message_, (int flag) =>
            {
                if (on_close != null)
                {
                    on_close();
                }
            });
        }
    }
}

/*
 * Wraps the GoogleIAB plugin behind static calls. Each request stores a single pending callback in
 * a static field and then calls the plugin. While the component is enabled, it listens to
 * GoogleIABManager events, and each handler invokes the matching pending callback once and clears
 * it. Init must come first: the billing-supported event sets _is_active, which CheckInitialize
 * gates the purchase and consume calls on. There is one slot per kind, so a second request made
 * before the first one's result replaces the earlier callback.
 */
using UnityEngine;
using System.Collections.Generic;

namespace AppPurchase
{
    /// <summary>
    /// Googleプレイハンドラ
    /// </summary>
    public class GooglePlayPurchase : PurchaseBase<GooglePurchase>
    {
        /// <summary>
        /// 課金アイテム情報コールバック
        /// errorがnullでなければ失敗
        /// </summary>
        public delegate void QueryInventoryCallback(string error, List<GooglePurchase> purchases, List<GoogleSkuInfo> skus);

        /// <summary>
        /// 課金可能状態コールバック
        /// errorがnullで課金が可能
        /// nullでなければ課金ができない理由が入る
        /// 失敗した場合は、Init時引数で処理が必要
        /// </summary>
        public delegate void BillingSupportedCallback(string error);

        /// <summary>
        /// 課金コールバック
        /// errorがnullでなければ失敗
        /// </summary>
        public delegate void PurchaseCallback(string error, int response, GooglePurchase purchase);

        /// <summary>
        /// アイテム消費コールバック
        /// errorがnullでなければ失敗
        /// </summary>
        public delegate void ConsumePurchaseCallback(string error, GooglePurchase purchase);

        /// <summary>
        /// One pending callback per operation kind, each cleared after its result event fires.
        /// </summary>
        private static BillingSupportedCallback billingSupportedCallback = null;
        private static QueryInventoryCallback queryInventoryCallback = null;
        private static PurchaseCallback purchaseCallback = null;
        private static ConsumePurchaseCallback consumePurchaseCallback = null;

        /// <summary>
        /// 初期化
        /// </summary>
        /// <parameter name="callback">初期化終了コールバック</parameter>
        public static void Init(BillingSupportedCallback in_callback = null)
        {
            // Returns immediately once billing is active, and then in_callback is neither stored
            // nor called.
            if (PurchaseBase<GooglePurchase>._is_active) { return; }

            //Googleはオートロード未対応なのでoffにする事で手動ロードさせる
            GoogleIAB.setAutoVerifySignatures(false);

            Debug.Log("GoogleIAB.init.");
            // Stored before init, because both the supported and not-supported events report
            // through it.
            billingSupportedCallback = in_callback;
            GoogleIAB.init("YOUR_GOOGLE_PLAY_LICENSE_PUBLIC_KEY");
            GoogleIAB.enableLogging(false);
        }

        /// <summary>
        /// 商品購入(デベロッパー独自のパラメータ付き)
        /// </summary>
        /// <parameter name="in_sku">ゲーム内部名</parameter>
        /// <parameter name="in_developer_payload">デベロッパー独自のパラメータ</parameter>
        /// <parameter name="in_callback">購入API終了コールバック</parameter>
        public static void PurchaseProduct(string in_sku, string in_developer_payload, PurchaseCallback in_callback)
        {
            // Without initialization it returns silently, and the callback never runs.
            if (!PurchaseBase<GooglePurchase>.CheckInitialize()) { return; }

            Debug.Log("GoogleIAB.purchaseProduct.");
            purchaseCallback = in_callback;
            // Records the SKU before handing it to the plugin.
            PurchaseBase<GooglePurchase>.last_purchase_id = in_sku;
            // The developer payload is passed to the plugin along with the SKU.
            GoogleIAB.purchaseProduct(in_sku, in_developer_payload);
        }

        /// <summary>
        /// 商品購入
        /// </summary>
        /// <parameter name="in_sku">ゲーム内部名</parameter>
        /// <parameter name="in_callback">購入API終了コールバック</parameter>
        public static void PurchaseProduct(string in_sku, PurchaseCallback in_callback)
        {
            if (!PurchaseBase<GooglePurchase>.CheckInitialize()) { return; }

            Debug.Log("GoogleIAB.purchaseProduct. sku : " + in_sku);
            purchaseCallback = in_callback;
            PurchaseBase<GooglePurchase>.last_purchase_id = in_sku;
            GoogleIAB.purchaseProduct(in_sku);
        }

        /// <summary>
        /// アイテム消費
        /// </summary>
        /// <parameter name="in_sku">ゲーム内部名</parameter>
        /// <parameter name="in_callback">消費API終了コールバック</parameter>
        public static void ConsumeProduct(string in_sku, ConsumePurchaseCallback in_callback)
        {
            if (!PurchaseBase<GooglePurchase>.CheckInitialize()) { return; }

            Debug.Log("GoogleIAB.consumeProducts.");
            // Replaces any consume callback that has not yet been answered.
            consumePurchaseCallback = in_callback;
            GoogleIAB.consumeProduct(in_sku);
        }

        /// <summary>
        /// アイテム消費(複数)
        /// </summary>
        /// <parameter name="in_skus">ゲーム内部名</parameter>
        /// <parameter name="in_callback">消費API終了コールバック</parameter>
        public static void ConsumeProducts(string[] in_skus, ConsumePurchaseCallback in_callback)
        {
            if (!PurchaseBase<GooglePurchase>.CheckInitialize()) { return; }

            Debug.Log("GoogleIAB.consumeProducts.");
            // A single callback is stored for the whole batch, and the first consume event clears
            // it.
            consumePurchaseCallback = in_callback;
            GoogleIAB.consumeProducts(in_skus);
        }

        /// <summary>
        /// アイテム情報取得
        /// </summary>
        /// <parameter name="in_skus">ゲーム内部名</parameter>
        /// <parameter name="in_callback">取得完了コールバック</parameter>
        public static void QueryInventory(string[] in_skus, QueryInventoryCallback in_callback)
        {
            Debug.Log("GoogleIAB.queryInventory.");
            // Stored before the check so that the not-initialized failure is reported
            // synchronously through the same callback.
            queryInventoryCallback = in_callback;
            if (!PurchaseBase<GooglePurchase>.CheckInitialize())
            {
                queryInventoryCallback("Not Initialize", null, null);
                return;
            }

            GoogleIAB.queryInventory(in_skus);
        }

        /// <summary>
        /// 開始処理(IAPからの呼び出し)
        /// </summary>
        protected override void Entry()
        {
            // Re-initializes only when billing is not active; no callback is set on this path.
            if (!PurchaseBase<GooglePurchase>._is_active)
            {
                Debug.Log("GoogleIAB.init.");
                GoogleIAB.init("YOUR_GOOGLE_PLAY_LICENSE_PUBLIC_KEY");
            }
        }

        /// <summary>
        /// 終了処理(IAPからの呼び出し)
        /// </summary>
        protected override void Exit()
        {
            // Unbinds only while active; _is_active is left as it is.
            if (PurchaseBase<GooglePurchase>._is_active)
            {
                Debug.Log("GoogleIAB.unbindService.");
                GoogleIAB.unbindService();
            }
        }

        void OnEnable()
        {
            // Subscribed only while enabled, so plugin results that arrive while the component is
            // disabled reach none of the stored callbacks.
            GoogleIABManager.billingSupportedEvent += billingSupportedEvent;
            GoogleIABManager.billingNotSupportedEvent += billingNotSupportedEvent;
            GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
            GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
            GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += purchaseCompleteAwaitingVerificationEvent;
            GoogleIABManager.purchaseSucceededEvent += purchaseSucceededEvent;
            GoogleIABManager.purchaseFailedEvent += purchaseFailedEvent;
            GoogleIABManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
            GoogleIABManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;
        }

        void OnDisable()
        {
            // Remove all event handlers
            GoogleIABManager.billingSupportedEvent -= billingSupportedEvent;
            GoogleIABManager.billingNotSupportedEvent -= billingNotSupportedEvent;
            GoogleIABManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
            GoogleIABManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;
            GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= purchaseCompleteAwaitingVerificationEvent;
            GoogleIABManager.purchaseSucceededEvent -= purchaseSucceededEvent;
            GoogleIABManager.purchaseFailedEvent -= purchaseFailedEvent;
            GoogleIABManager.consumePurchaseSucceededEvent -= consumePurchaseSucceededEvent;
            GoogleIABManager.consumePurchaseFailedEvent -= consumePurchaseFailedEvent;
        }

        void billingSupportedEvent()
        {
            Debug.Log("billingSupportedEvent");
            // The one assignment of _is_active in this class, and the flag CheckInitialize relies
            // on.
            PurchaseBase<GooglePurchase>._is_active = true;
            if (billingSupportedCallback != null)
            {
                // Called once, then cleared, so later events without a new Init reach nothing.
                billingSupportedCallback(null);
                billingSupportedCallback = null;
            }
        }

        /// <summary>
        /// Leaves _is_active unchanged and passes the plugin's error text on.
        /// </summary>
        void billingNotSupportedEvent(string error)
        {
            Debug.Log("billingNotSupportedEvent: " + error);
            if (billingSupportedCallback != null)
            {
                billingSupportedCallback(error);
                billingSupportedCallback = null;
            }
        }

        void queryInventorySucceededEvent(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
        {
            // Logs the totals, then every purchase and SKU field, before reporting.
            Debug.Log(string.Format("queryInventorySucceededEvent. total purchases: {0}, total skus: {1}", purchases.Count, skus.Count));
            Debug.Log(string.Format("Purchases Total {0}", purchases.Count));
            foreach (var item in purchases)
            {
                Debug.Log(string.Format("productId:{0}\npurchaseState:{1}\nsignature:{2}\npurchaseToken:{3}\npurchaseTime:{4}\norderId:{5}\noriginalJson:{6}",
                            item.productId, item.purchaseState, item.signature, item.purchaseToken, item.purchaseTime, item.orderId, item.originalJson));
            }
            Debug.Log(string.Format("GoogleSkuInfo Total {0}", skus.Count));
            foreach (var item in skus)
            {
                Debug.Log(string.Format("productId:{0}\ntitle:{1}\nprice:{2}\ntype:{3}\ndescription:{4}\npriceAmountMicros:{5}",
                            item.productId, item.title, item.price, item.type, item.description, item.priceAmountMicros));
            }
            // Success is reported with a null error.
            queryInventoryCallback(null, purchases, skus);
            queryInventoryCallback = null;
        }

        void queryInventoryFailedEvent(string error)
        {
            Debug.Log("queryInventoryFailedEvent: " + error);
            queryInventoryCallback(error, null, null);
            queryInventoryCallback = null;
        }

        /// <summary>
        /// Only logs, so the purchase callback keeps waiting for the succeeded or failed event.
        /// </summary>
        void purchaseCompleteAwaitingVerificationEvent(string purchaseData, string signature)
        {
            Debug.Log("purchaseCompleteAwaitingVerificationEvent. purchaseData: " + purchaseData + ", signature: " + signature);
        }

        void purchaseSucceededEvent(GooglePurchase purchase)
        {
            Debug.Log("purchaseSucceededEvent: " + purchase);
            // The success event carries no response code, so -1 is passed in its place.
            purchaseCallback(null, -1, purchase);
            purchaseCallback = null;
        }

        void purchaseFailedEvent(string error, int response)
        {
            Debug.Log("purchaseFailedEvent: " + error + ", response: " + response);
            Debug.Log("purchaseCallback: " + purchaseCallback);
            // Passes the plugin's error and response code, with a null purchase.
            purchaseCallback(error, response, null);
            purchaseCallback = null;
        }

        void consumePurchaseSucceededEvent(GooglePurchase purchase)
        {
            Debug.Log("consumePurchaseSucceededEvent: " + purchase);
            // Success is reported with a null error and the consumed purchase.
            consumePurchaseCallback(null, purchase);
            consumePurchaseCallback = null;
        }

        void consumePurchaseFailedEvent(string error)
        {
            Debug.Log("consumePurchaseFailedEvent: " + error);
            // Failure is reported with the error and a null purchase.
            consumePurchaseCallback(error, null);
            consumePurchaseCallback = null;
        }
    }
}

// Stand-in for the Google In-App Billing plug-in (GoogleIAB, GoogleIABManager): billing is supported, each requested product is listed by its id at a price of 0, nothing is owned, and a purchase ends as cancelled unless a test has queued its result.
using System;
using System.Collections.Generic;

public static class GoogleIAB
{
	/// <summary>
	/// The store's response code for a purchase the user cancelled.
	/// </summary>
	const int kResponseUserCanceled = 1;

	static readonly Queue<GooglePurchase> queued_purchases_ = new Queue<GooglePurchase>();
	static readonly List<GooglePurchase> owned_purchases_ = new List<GooglePurchase>();

	/// <summary>
	/// For tests only: the next purchaseProduct call succeeds with this purchase, which is then
	/// owned until it is consumed.
	/// </summary>
	public static void QueuePurchaseResultForTest(GooglePurchase purchase)
	{
		queued_purchases_.Enqueue(purchase);
	}

	public static void init(string publicKey)
	{
		GoogleIABManager.RaiseBillingSupported();
	}

	public static void enableLogging(bool shouldEnable)
	{
	}

	public static void setAutoVerifySignatures(bool shouldVerify)
	{
	}

	public static void unbindService()
	{
	}

	/// <summary>
	/// Answers with the purchases owned and one product per requested id. The store is not reached,
	/// so a product is titled by its id in the store's "title (app)" form and priced 0, which the
	/// shop's restore reads as a number.
	/// </summary>
	public static void queryInventory(string[] skus)
	{
		GoogleIABManager.RaiseQueryInventorySucceeded(new List<GooglePurchase>(owned_purchases_), new List<GoogleSkuInfo>(Array.ConvertAll(skus, sku => new GoogleSkuInfo { productId = sku, title = sku + " ()", price = "0" })));
	}

	public static void purchaseProduct(string sku)
	{
		purchaseProduct(sku, "");
	}

	public static void purchaseProduct(string sku, string developerPayload)
	{
		if (queued_purchases_.Count == 0)
		{
			GoogleIABManager.RaisePurchaseFailed("User canceled.", kResponseUserCanceled);
			return;
		}
		GooglePurchase purchase = queued_purchases_.Dequeue();
		owned_purchases_.Add(purchase);
		GoogleIABManager.RaisePurchaseSucceeded(purchase);
	}

	public static void consumeProduct(string sku)
	{
		GooglePurchase purchase = owned_purchases_.Find(p => p.productId == sku);
		if (purchase == null)
		{
			GoogleIABManager.RaiseConsumePurchaseFailed("Item not owned: " + sku);
			return;
		}
		owned_purchases_.Remove(purchase);
		GoogleIABManager.RaiseConsumePurchaseSucceeded(purchase);
	}

	public static void consumeProducts(string[] skus)
	{
		foreach (string sku in skus)
		{
			consumeProduct(sku);
		}
	}
}

public class GoogleIABManager
{
	public static event Action billingSupportedEvent;
	public static event Action<string> billingNotSupportedEvent;
	public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static event Action<string> queryInventoryFailedEvent;
	public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
	public static event Action<GooglePurchase> purchaseSucceededEvent;
	public static event Action<string, int> purchaseFailedEvent;
	public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
	public static event Action<string> consumePurchaseFailedEvent;

	internal static void RaiseBillingSupported()
	{
		if (billingSupportedEvent != null)
		{
			billingSupportedEvent();
		}
	}

	internal static void RaiseQueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
	{
		if (queryInventorySucceededEvent != null)
		{
			queryInventorySucceededEvent(purchases, skus);
		}
	}

	internal static void RaisePurchaseSucceeded(GooglePurchase purchase)
	{
		if (purchaseSucceededEvent != null)
		{
			purchaseSucceededEvent(purchase);
		}
	}

	internal static void RaisePurchaseFailed(string error, int response)
	{
		if (purchaseFailedEvent != null)
		{
			purchaseFailedEvent(error, response);
		}
	}

	internal static void RaiseConsumePurchaseSucceeded(GooglePurchase purchase)
	{
		if (consumePurchaseSucceededEvent != null)
		{
			consumePurchaseSucceededEvent(purchase);
		}
	}

	internal static void RaiseConsumePurchaseFailed(string error)
	{
		if (consumePurchaseFailedEvent != null)
		{
			consumePurchaseFailedEvent(error);
		}
	}
}

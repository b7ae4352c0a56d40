// Stand-in for the Google In-App Billing plug-in's purchase and product records (GooglePurchase, GoogleSkuInfo).

public class GooglePurchase
{
	public enum GooglePurchaseState
	{
		Purchased,
		Canceled,
		Refunded,
	}

	public string packageName { get; set; }
	public string orderId { get; set; }
	public string productId { get; set; }
	public string developerPayload { get; set; }
	public string type { get; set; }
	public long purchaseTime { get; set; }
	public GooglePurchaseState purchaseState { get; set; }
	public string purchaseToken { get; set; }
	public string signature { get; set; }
	public string originalJson { get; set; }
}

public class GoogleSkuInfo
{
	public string title { get; set; }
	public string price { get; set; }
	public string type { get; set; }
	public string description { get; set; }
	public string productId { get; set; }
	public string priceCurrencyCode { get; set; }
	public long priceAmountMicros { get; set; }
}

/*
 * An on-screen test harness for Google Play purchases. Start fades the screen in, opens the store
 * manager and initialises the purchase plugin. OnGUI draws a button that queries six product ids.
 * Once the query callback has filled the list, OnGUI also draws one button per returned product;
 * each starts a purchase, and the result is logged.
 */
using UnityEngine;
using Academy;
using System.Collections.Generic;

public class PurchaseTest : MonoBehaviour {

	/// <summary>
	/// the text format string.
	/// </summary>
	private const string TEXT_FORMAT = "<size={0}>{1}</size>";
	
	/// <summary>
	/// the text size.
	/// </summary>
	private static int SIZE = Screen.height / 30;

	/// <summary>
	/// Filled by QueryInventory; each entry becomes a purchase button.
	/// </summary>
	List<GoogleSkuInfo > list = new List<GoogleSkuInfo>();

	void Start () {
		Debug.Log("PurchaseTest" );
		GameSystem.fade_controller.FadeOff();
		GameSystem.store_manager.Open( false, null, 600, 0, false );
		AppPurchase.GooglePlayPurchase.Init(null);
	}

	void OnGUI ()
	{
		GUILayout.Label("<size=50>**********************************</size>");

		if (GUILayout.Button("<size=50>RequestProduct</size>"))
		{
			this.Purchase();
		}
		
		// Until a query returns, only the request button is drawn.
		if (this.list.Count <= 0) { return; }
		
		foreach (GoogleSkuInfo sku in this.list)
		{
      // Each button is 100 pixels tall and shows the product id at text size 50.
      if (GUILayout.Button("<size=50>" + sku.productId + "</size>", GUILayout.Height(100)))
      {
        AppPurchase.GooglePlayPurchase.PurchaseProduct( sku.productId, this.PurchaseCallback );
      }
    }
	}

  private void Purchase()
  {
    Debug.Log("CALL Purchase.");

    string[]  SKU_IDENTIFIER = { "jp.sytetor.amethyst_0001",
                                 "jp.sytetor.amethyst_0002",
                                 "jp.sytetor.amethyst_0003",
                                 "jp.sytetor.amethyst_0004",
                                 "jp.sytetor.amethyst_0005",
                                 "jp.sytetor.amethyst_0006",
                               };

    // The results arrive in QueryInventory.
    AppPurchase.GooglePlayPurchase.QueryInventory (SKU_IDENTIFIER, this.QueryInventory);
  }

  private void QueryInventory(string error, List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
  {
    // The error string is logged even when the query succeeds.
    Debug.Log("RequestProduct Error : " + error );

    foreach (GoogleSkuInfo sku in skus)
    {
      Debug.Log(string.Format("Title:{0} Price:{1} productId:{2} ", sku.title, sku.price , sku.productId ) );
      // Products are appended, so pressing RequestProduct again lists the same products a second
      // time.
      list.Add( sku );
    }
  }

  private void PurchaseCallback(string error, int response, GooglePurchase purchase)
  {
    Debug.Log( "PurchaseProduct Error : " + error );
    // Logs the package name of the returned purchase after the error text.
    Debug.Log("PackageName:" + purchase.packageName);
  }

}

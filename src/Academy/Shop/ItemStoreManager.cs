using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Academy.UI;

namespace Academy.Shop
{
	/// <summary>
	/// The amethyst store window. It lists the store's products with their prices and buys one:
	/// the purchase is started on the server, paid through the store, kept in the game settings
	/// until the server has confirmed it, and then consumed. A failure is handed to end_product_.
	/// </summary>
	public class ItemStoreManager : MonoBehaviour
	{
		/// <summary>
		/// Called with the store's error text when a product request or purchase fails.
		/// </summary>
		public delegate void RequestProductErrorCallbackRequestProductErrorCallback(string error);

		/// <summary>
		/// Kinds of rewards handed out (matches the reward types of the server).
		/// </summary>
		public enum DistributionItemType
		{
			kNone = 0,
			kAmethyst = 1,
			kMoney = 2,
			kItem = 3,
		}

		[Serializable]
		public class ProductItem
		{
			public string product_id;
			public ButtonTemplate buy_button;
			public UILabel price_label;
		}

		[SerializeField]
		private GameObject root_ = null;
		[SerializeField]
		private UIPanel panel_ = null;
		[SerializeField]
		private ButtonTemplate close_button_ = null;
		[SerializeField]
		private GameObject information_ = null;
		[SerializeField]
		private UILabel amethyst_label_ = null;
		[SerializeField]
		private List<ProductItem> products_ = new List<ProductItem>();

		public RequestProductErrorCallbackRequestProductErrorCallback end_product_ = null;

		private ButtonTemplate.DelegateFlag close_method_ = null;
		private bool is_buying_ = false;

		/// <summary>
		/// Opens the window. in_close_method runs when it is closed by its button; in_information
		/// also shows the legal notice.
		/// </summary>
		public void Open(bool in_popup, ButtonTemplate.DelegateFlag in_close_method, int in_panel_depth, int in_sort_order, bool in_information)
		{
			close_method_ = in_close_method;
			panel_.depth = in_panel_depth;
			panel_.sortingOrder = in_sort_order;
			root_.SetActive(true);
			if (information_ != null)
			{
				information_.SetActive(in_information);
			}
			close_button_.SetDelegate(PushCloseButton);
			close_button_.gameObject.SetActive(in_popup || in_close_method != null);
			amethyst_label_.text = GameSystem.user.item_data.amethyst.ToString();

			for (int i = 0; i < products_.Count; ++i)
			{
				products_[i].buy_button.return_flag = i;
				products_[i].buy_button.SetDelegate(PushBuyButton);
			}

			if (AppPurchase.GooglePlayPurchase._is_active)
			{
				BillingSupported(null);
			}
			else
			{
				AppPurchase.GooglePlayPurchase.Init(BillingSupported);
			}
		}

		/// <summary>
		/// Asks the server for the user's birth month first; with none set yet it is asked for,
		/// then the window opens. A failed request goes to in_error.
		/// </summary>
		public void BirthCheckOpen(bool in_popup, ButtonTemplate.DelegateFlag in_close_method, int in_panel_depth, int in_sort_order, bool in_information, ButtonTemplate.DelegateFlag in_error)
		{
			StartCoroutine(BirthCheck(in_popup, in_close_method, in_panel_depth, in_sort_order, in_information, in_error));
		}

		private IEnumerator BirthCheck(bool in_popup, ButtonTemplate.DelegateFlag in_close_method, int in_panel_depth, int in_sort_order, bool in_information, ButtonTemplate.DelegateFlag in_error)
		{
			API.BridgeGetBirthAPI api = new API.BridgeGetBirthAPI(this);
			GameSystem.scene_manager.ActiveLoadingIcon(true);
			GameSystem.button_controller.NextLayer();
			yield return StartCoroutine(api.RequestToPost());
			GameSystem.button_controller.BackLayer();
			GameSystem.scene_manager.ActiveLoadingIcon(false);

			int error_code = (api.data != null) ? api.data.code : (api.error_data != null ? api.error_data.code : -1);
			if (error_code != 0)
			{
				API.ErrorCodeList.ErrorCodePopup(error_code, 550, null, in_error);
				yield break;
			}
			Open(in_popup, in_close_method, in_panel_depth, in_sort_order, in_information);
		}

		public void Close()
		{
			is_buying_ = false;
			if (root_ != null)
			{
				root_.SetActive(false);
			}
			close_method_ = null;
		}

		/// <summary>
		/// Hides the legal notice.
		/// </summary>
		public void InfometionClose()
		{
			if (information_ != null)
			{
				information_.SetActive(false);
			}
		}

		private void PushCloseButton(int flag)
		{
			ButtonTemplate.DelegateFlag close_method = close_method_;
			if (close_method != null)
			{
				close_method(flag);
			}
			else
			{
				Close();
			}
		}

		private void BillingSupported(string error)
		{
			if (error != null)
			{
				ProductError(error);
				return;
			}
			var ids = new List<string>();
			foreach (var product in products_)
			{
				ids.Add(product.product_id);
			}
			AppPurchase.GooglePlayPurchase.QueryInventory(ids.ToArray(), QueryInventory);
		}

		private void QueryInventory(string error, List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
		{
			if (error != null)
			{
				ProductError(error);
				return;
			}
			foreach (var product in products_)
			{
				GoogleSkuInfo sku = skus.Find(p => p.productId == product.product_id);
				product.price_label.text = (sku != null) ? sku.price : string.Empty;
				product.buy_button.gameObject.SetActive(sku != null);
			}
		}

		private void PushBuyButton(int index)
		{
			if (is_buying_ || index < 0 || index >= products_.Count)
			{
				return;
			}
			is_buying_ = true;
			GameSystem.button_controller.NextLayer();
			GameSystem.scene_manager.ActiveLoadingIcon(true);
			StartCoroutine(Buy(products_[index].product_id));
		}

		private IEnumerator Buy(string in_product_id)
		{
			// The server hands out the transaction id that goes with the store payment.
			API.BuyAmethystStartAPI start_api = new API.BuyAmethystStartAPI(this);
			API.BuyAmethystStartAPI.PostData start_data = new API.BuyAmethystStartAPI.PostData();
			start_data.productId = in_product_id;
			start_api.SetPostParam(start_data);
			yield return StartCoroutine(start_api.RequestToPost());
			if (start_api.data == null || start_api.data.code != 0)
			{
				EndBuy();
				yield break;
			}

			bool wait = true;
			string purchase_error = null;
			GooglePurchase purchase = null;
			AppPurchase.GooglePlayPurchase.PurchaseProduct(in_product_id, start_api.data.bridgeTransId.ToString(), (error, response, google_purchase) =>
			{
				purchase_error = error;
				purchase = google_purchase;
				wait = false;
			});
			while (wait)
			{
				yield return null;
			}
			if (purchase_error != null || purchase == null)
			{
				EndBuy();
				ProductError(purchase_error);
				yield break;
			}

			// Kept until the server has confirmed, so a restore can finish it after a stop.
			var param = new GameConfigData.PurchaseParameter()
			{
				product_id = in_product_id,
				bridge_trans_id = start_api.data.bridgeTransId.ToString(),
				purchase = purchase,
			};
			GameConfig.game_config_data.purchase_trans_list.Add(param);
			GameConfig.SaveGameData();

			API.BuyAmethystEndAPI end_api = new API.BuyAmethystEndAPI(this);
			API.BuyAmethystEndAPI.PostData end_data = new API.BuyAmethystEndAPI.PostData();
			end_data.bridgeTransId = start_api.data.bridgeTransId;
			end_data.purchaseData = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(purchase.originalJson ?? string.Empty));
			end_data.dataSignature = purchase.signature;
			end_api.SetPostParam(end_data);
			yield return StartCoroutine(end_api.RequestToPost());
			if (end_api.data == null || end_api.data.code != 0)
			{
				EndBuy();
				yield break;
			}

			GameConfig.game_config_data.purchase_trans_list.Remove(param);
			GameConfig.SaveGameData();

			wait = true;
			AppPurchase.GooglePlayPurchase.ConsumeProduct(in_product_id, (error, consumed) => { wait = false; });
			while (wait)
			{
				yield return null;
			}

			amethyst_label_.text = GameSystem.user.item_data.amethyst.ToString();
			if (GameSystem.header != null)
			{
				GameSystem.header.SetData(false);
			}
			EndBuy();
		}

		private void EndBuy()
		{
			is_buying_ = false;
			GameSystem.scene_manager.ActiveLoadingIcon(false);
			GameSystem.button_controller.BackLayer();
		}

		private void ProductError(string error)
		{
			if (end_product_ != null)
			{
				end_product_(error);
			}
		}
	}
}

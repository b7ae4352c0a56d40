/*
 * Runs the shop scene as a chain of nested state modules, each doing one step and then calling
 * SetState to hand control to the next. On start the machine enters RestoreState, which settles
 * in-app purchases still pending with the store and the server. It then requests the item list,
 * banners and user info, loads textures, fades in, plays the opening animation and runs the daily
 * print check before settling in IdleState. States share data through state_machine.owner.shop,
 * the ShopController taken from the scene controller in onStart, and through GameSystem singletons
 * such as the header, the button layer stack and the loading icon. Most request states show the
 * loading icon and push a button layer on entry, then undo both in their success or failure
 * handlers; failures open an error popup whose callback retries by re-entering the state or, in
 * some states, goes to the title scene.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Academy;
using Academy.UI;
using Academy.Shop;
using Academy.Battle;
using Academy.Arcana;
using Academy.CharacterAvatar;
using Academy.GameData;

namespace Academy.Shop
{
	/// <summary>
	/// The machine is its own owner (see onAwake), so every nested StateModule reaches shared
	/// fields such as shop and current_state through state_machine.owner; onUpdate forwards each
	/// frame to the active state's OnProc.
	/// </summary>
	public class ShopState : FSM.StateMachine<ShopState>
	{
		/// <summary>
		/// Assigned in onStart, so it is still null during onAwake; the first SetState also happens
		/// in onStart after this assignment, and the states below dereference it without a null
		/// check.
		/// </summary>
		private ShopController shop = null;

		// 現在の状態
		[SerializeField]
		private string current_state = string.Empty;

		public enum EventFlag : int
		{
			FINISH,
		};

		protected override void onAwake()
		{
			// Makes this object the owner, so states can read private fields like shop through
			// state_machine.owner.
			SetOwner(this);
			Debug.Log(current_state);
		}

		protected override void onStart()
		{
			// The cast throws InvalidCastException if the active scene controller is not a
			// ShopController; it must run before SetState because later states read shop.
			shop = (ShopController)GameSystem.scene_controller;
			// RestoreState is the entry point, so purchase recovery finishes before any shop data
			// is requested.
			SetState<RestoreState>();
		}

		protected override void onUpdate()
		{
			// Null until the first state is set.
			if (mainState != null)
			{
				mainState.OnProc();
			}
		}

		/// <summary>
		/// Fetches banner data, builds the tappable banner row and moves on to
		/// MyRoomInfoConnectionState without waiting for the banners to finish building.
		/// </summary>
		public class BannerInfoConnectionState : StateModule
		{
			private const string SHOP_BANNER_TYPE = "6";

			public override void OnEnter()
			{
				// The loading icon and the extra button layer set here are undone in both
				// RequestSuccess and RequestFailure.
				GameSystem.scene_manager.ActiveLoadingIcon(true);
				GameSystem.button_controller.NextLayer();

				API.BannerInfoAPI api = new API.BannerInfoAPI(state_machine);
				API.BannerInfoAPI.PostParam post_data = new API.BannerInfoAPI.PostParam()
				{
					type = SHOP_BANNER_TYPE
				};
				api.SetPostParam(post_data);
				state_machine.StartCoroutine(Request<API.BannerInfoAPI.PostParam, API.BannerInfoData>(api));
			}

			public override void OnExit()
			{

			}

			protected override void RequestSuccess(BaseAPIResponse in_response)
			{
				base.RequestSuccess(in_response);

				GameSystem.scene_manager.ActiveLoadingIcon(false);
				GameSystem.button_controller.BackLayer();
				API.BannerInfoData api = in_response as API.BannerInfoData;

				ShopController l_contrller = state_machine.owner.shop;
				l_contrller.banner_info_data_list = api.openInfo;
				// The banner coroutine runs on GameSystem.instance rather than the state machine,
				// so it carries on past the state change below; the tap callback can fire later,
				// whatever state is then active.
				GameSystem.instance.StartCoroutine(l_contrller.shop_manager.shop_main_menu.designer_bunner.CreateBanner(l_contrller.banner_info_data_list, (API.BannerInfoData.OpenInfoData banner_data) =>
				{
					// Taps are ignored while any fade is still partly visible, for example during
					// FadeInState, so the web view cannot open mid-transition.
					if (GameSystem.fade_controller.FadeAlpha() > 0.0f)
					{
						return;
					}
					// This layer is popped by OpenShopWebViewState.CloseDesignerWebView when the
					// web view closes.
					GameSystem.button_controller.NextLayer();
					l_contrller.webview_url = banner_data.webViewURL;
					state_machine.SetState<OpenShopWebViewState>();
				}));
				// Runs right after CreateBanner is started, not after it completes.
				state_machine.SetState<MyRoomInfoConnectionState>();
			}
			protected override void RequestFailure(BaseAPIResponse in_response)
			{
				base.RequestFailure(in_response);

				GameSystem.scene_manager.ActiveLoadingIcon(false);
				// The request's layer is popped, then a new one is pushed under a dark backdrop
				// for the error popup; the popup callback pops it and removes the backdrop.
				GameSystem.button_controller.BackLayer();
				GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 500, 0, 0.7f, 1);
				GameSystem.button_controller.NextLayer();

				ButtonTemplate.DelegateFlag event_retry_popup = (in_code) =>
				{
					GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
					GameSystem.button_controller.BackLayer();
					// A code of -1 re-enters this state and sends the request again; any other
					// code leaves for the title scene.
					if (in_code == -1)
					{
						state_machine.SetState<BannerInfoConnectionState>();
					}
					else
					{
						GameSystem.scene_manager.NextScene((int)Common.SceneName.Title, true, true);
					}
				};

				API.ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, event_retry_popup);
			}
		}

		/// <summary>
		/// Runs the daily print check for the shop and goes to IdleState when it reports back,
		/// whatever code it reports.
		/// </summary>
		public class DailyPrintState : StateModule
		{
			public override void OnEnter()
			{
				state_machine.StartCoroutine(CheckDailyPrintShop((code) =>
				{
					state_machine.SetState<IdleState>();
				}));
			}

			public override void OnExit()
			{

			}

			private System.Collections.IEnumerator CheckDailyPrintShop(System.Action<int> in_end)
			{
				// The clear request finishes before the daily print screen is shown; in_end is
				// passed to InScene, and the callback given in OnEnter ignores its code.
				yield return state_machine.StartCoroutine(GameSystem.daily_print.PrintClearApi(5));
				GameSystem.daily_print.InScene(in_end, null, 1);
			}
		}

		/// <summary>
		/// Starts a fade-in and polls it in OnProc each frame, moving to StartStagingState once
		/// IsFade reports false.
		/// </summary>
		public class FadeInState : StateModule
		{
			public override void OnEnter()
			{
				GameSystem.fade_controller.FadeIn(0);
			}

			public override void OnProc()
			{
				if (!GameSystem.fade_controller.IsFade())
				{
					state_machine.SetState<StartStagingState>();
				}
			}

			public override void OnExit()
			{

			}
		}

		/// <summary>
		/// Resting state of the main menu: re-enables header presses and the menu view, shows the
		/// major arcana alert first when it applies, and arms the footer back key after a short
		/// delay.
		/// </summary>
		public class IdleState : StateModule
		{
			public override void OnEnter()
			{
				ShopIdleReset();
				// When the alert applies, the back key is armed only from the callback passed to
				// OpenWindow, so it is not armed while the alert window is being opened.
				if (GameSystem.instance.major_arcana_arert.CheckAlert(true))
				{
					GameSystem.instance.major_arcana_arert.OpenWindow(() =>
					{
						state_machine.StartCoroutine(view_AndroidBackKey());
					});
				}
				else
				{
					state_machine.StartCoroutine(view_AndroidBackKey());
				}
			}

			public override void OnExit()
			{
				ShopController l_controller = state_machine.owner.shop;
				// Disarms the back key armed by view_AndroidBackKey, so leaving idle for a
				// sub-menu or the web view turns it off.
				l_controller.endFooterAndroidBackKey();
			}

			private System.Collections.IEnumerator view_AndroidBackKey()
			{
				// Waits 0.3 seconds before arming the footer back key.
				yield return new UnityEngine.WaitForSeconds(0.3f);
				ShopController l_controller = state_machine.owner.shop;
				l_controller.startFooterAndroidBackKey();
			}

			private void ShopIdleReset()
			{
				GameSystem.header.CanPushHeader = true;
				state_machine.owner.shop.shop_manager.shop_main_menu.MainMenuView();
			}
		}

		/// <summary>
		/// Prepares the controller and header, hides the back button, and continues to
		/// BannerInfoConnectionState once the hide animation calls back.
		/// </summary>
		public class InitializeState : StateModule
		{
			public override void OnEnter()
			{
				state_machine.owner.current_state = this.GetType().FullName;
				state_machine.owner.shop.Initialize();
				GameSystem.header.HeaderButtonActive(false);
				GameSystem.launcher.ChangeLauncherInformation(Launcher.Launcher.InfomationPage.Purchase);
				// Header presses stay blocked until IdleState.ShopIdleReset turns them back on.
				GameSystem.header.CanPushHeader = false;
				GameSystem.header.BackButtonAnimation(false, () =>
				{
					GameSystem.header.ResetBackButton();
					state_machine.SetState<BannerInfoConnectionState>();
				});
			}

			public override void OnExit()
			{

			}
		}

		/// <summary>
		/// Queues texture and binder loads on the shared resource load manager and enters
		/// FadeInState from the LoadStart completion callback.
		/// </summary>
		public class LoadResourceState : StateModule
		{
			public override void OnEnter()
			{
				GameSystem.scene_manager.ActiveLoadingIcon(true);
				ShopController l_controller = state_machine.owner.shop;
				CharacterCoordinator l_coordinator = l_controller.shop_manager.coordinate_buy_menu.character_coordinator;
				// Sets up the avatar coordinator, takes the mascots out of the button system, then
				// applies the custom avatar.
				l_coordinator.Init(true);
				MascotTouchOff(l_coordinator.mascot_coordinat);
				l_coordinator.CustomAvatar();
				// Four tasks are queued before LoadStart; the next state is set only in
				// LoadStart's callback.
				GameSystem.instance.resource_load_manager.AddTask(l_controller.LoadBinder(), null);
				GameSystem.instance.resource_load_manager.AddTask(l_controller.shop_manager.shop_teacher.LoadTexture(state_machine), null);
				GameSystem.instance.resource_load_manager.AddTask(LoadResource(), null);
				GameSystem.instance.resource_load_manager.AddTask(l_controller.shop_manager.shop_buy_list_object.LoadTexture(), null);
				GameSystem.instance.resource_load_manager.LoadStart(() =>
				{
					// The menu base is shown and snapped to pixel-perfect sizes after loading and
					// before the fade-in reveals it.
					state_machine.owner.shop.shop_manager.coordinate_buy_menu.AvaterTextuteLoadEnd();
					l_controller.shop_manager.shop_main_menu.MenuBaseActive(true);
					NGUITools.MakePixelPerfect(l_controller.shop_manager.shop_main_menu.transform);
					state_machine.SetState<FadeInState>();
				});
			}

			public override void OnExit()
			{
				// Hides the icon shown in OnEnter on any exit.
				GameSystem.scene_manager.ActiveLoadingIcon(false);
			}

			/// <summary>
			/// Runs the three coordinator steps in order, each waiting for the previous one:
			/// binding load, texture creation, then the teacher textures.
			/// </summary>
			private System.Collections.IEnumerator LoadResource()
			{
				ShopController l_controller = state_machine.owner.shop;
				yield return GameSystem.instance.StartCoroutine(l_controller.shop_manager.coordinate_buy_menu.character_coordinator.LoadBind());
				yield return GameSystem.instance.StartCoroutine(l_controller.shop_manager.coordinate_buy_menu.character_coordinator.MakeTex());
				yield return state_machine.StartCoroutine(l_controller.shop_manager.coordinate_buy_menu.TeacherTextureLoad());
			}

			/// <summary>
			/// Makes the four mascot buttons (r, l, ru, lu) untappable by removing them from the
			/// button controller list and disabling both their colliders and their components; a
			/// null coordinator is skipped.
			/// </summary>
			private void MascotTouchOff(MascotCoordinator in_coordinator)
			{
				if (in_coordinator != null)
				{
					GameSystem.button_controller.RemoveButtonList(in_coordinator.mascot_params_r.button_mascot_);
					GameSystem.button_controller.RemoveButtonList(in_coordinator.mascot_params_l.button_mascot_);
					GameSystem.button_controller.RemoveButtonList(in_coordinator.mascot_params_ru.button_mascot_);
					GameSystem.button_controller.RemoveButtonList(in_coordinator.mascot_params_lu.button_mascot_);

					in_coordinator.mascot_params_r.button_mascot_.collider.enabled = false;
					in_coordinator.mascot_params_l.button_mascot_.collider.enabled = false;
					in_coordinator.mascot_params_ru.button_mascot_.collider.enabled = false;
					in_coordinator.mascot_params_lu.button_mascot_.collider.enabled = false;

					in_coordinator.mascot_params_r.button_mascot_.enabled = false;
					in_coordinator.mascot_params_l.button_mascot_.enabled = false;
					in_coordinator.mascot_params_ru.button_mascot_.enabled = false;
					in_coordinator.mascot_params_lu.button_mascot_.enabled = false;
				}
			}
		}

		/// <summary>
		/// Posts a shop item buy request with a default PostParam and only hides the loading icon
		/// on its result; it changes no state itself.
		/// </summary>
		public class MascotShopBuyState : StateModule
		{
			public override void OnEnter()
			{
				GameSystem.scene_manager.ActiveLoadingIcon(true);
				API.ShopItemBuyAPI.PostParam param = new API.ShopItemBuyAPI.PostParam();
				API.ShopItemBuyAPI api = new API.ShopItemBuyAPI(state_machine);
				api.SetPostParam(param);
				state_machine.StartCoroutine(Request<API.ShopItemBuyAPI.PostParam, API.SkillBuyData>(api));
			}

			public override void OnExit()
			{

			}

			protected override void RequestSuccess(BaseAPIResponse in_response)
			{
				base.RequestSuccess(in_response);
				GameSystem.scene_manager.ActiveLoadingIcon(false);
			}

			protected override void RequestFailure(BaseAPIResponse in_response)
			{
				base.RequestFailure(in_response);
				GameSystem.scene_manager.ActiveLoadingIcon(false);
			}
		}

		/// <summary>
		/// Passes straight through to MascotShopBuyState.
		/// </summary>
		public class MascotShopFittingState : StateModule
		{
			public override void OnEnter()
			{
				state_machine.SetState<MascotShopBuyState>();
			}

			public override void OnExit()
			{

			}
		}

		/// <summary>
		/// Hides the main menu base and opens the mascot category picker.
		/// </summary>
		public class MascotShopInitState : StateModule
		{
			public override void OnEnter()
			{
				ShopManager l_manager = state_machine.owner.shop.shop_manager;
				l_manager.shop_main_menu.MenuBaseActive(false);
				state_machine.SetState<MascotShopSelectMascotCategoryState>();
			}

			public override void OnExit()
			{

			}
		}

		/// <summary>
		/// After the teacher animation, builds the buy list from equipment_list_map at
		/// select_buy_type, which must be a key there or the lookup throws; the header back button
		/// closes the list and returns to the category picker.
		/// </summary>
		public class MascotShopListOpenState : StateModule
		{
			public override void OnEnter()
			{
				ShopController l_controller = state_machine.owner.shop;
				ShopManager l_manager = l_controller.shop_manager;
				l_manager.shop_teacher.StartAnimation(0, () =>
				{
					l_manager.shop_buy_list_object.CreateShopBuyList(l_manager.coordinate_buy_menu.equipment_list_map[l_manager.coordinate_buy_menu.select_buy_type]);
				});
				// A back press first hides the back button; only in that animation's callback is
				// the list closed and the state change scheduled.
				GameSystem.header.SetBackButton((p) =>
				{
					GameSystem.header.BackButtonAnimation(false, () =>
				{
					l_manager.shop_buy_list_object.CloseShopBuyList();
					state_machine.StartCoroutine(WaitBack());
				});
				}, 0, (int)Common.SceneName.Shop);
				GameSystem.header.BackButtonAnimation(true, () =>
				{
				});
			}

			public override void OnExit()
			{

			}

			private System.Collections.IEnumerator WaitBack()
			{
				// Waits one frame so the state change runs outside the header animation callback.
				yield return null;
				state_machine.SetState<MascotShopSelectMascotCategoryState>();
			}
		}

		/// <summary>
		/// Shows the mascot tab, offers two category buttons on the cash register list and binds
		/// the back button so it returns to IdleState.
		/// </summary>
		public class MascotShopSelectMascotCategoryState : StateModule
		{
			public override void OnEnter()
			{
				ShopManager l_manager = state_machine.owner.shop.shop_manager;
				l_manager.coordinate_buy_menu.ActiveEquipmentTab(false);
				l_manager.coordinate_buy_menu.ActiveMascotTab(true);
				l_manager.coordinate_buy_menu.coordinate_category_tab.ResetPageCount();
				l_manager.coordinate_buy_menu.coordinate_category_tab.Initialize(2);
				// Order matters here: entry i lines up with mascot_new_list[i] below.
				List<KeyValuePair<string, ButtonTemplate.DelegateFlag>> l_list = new List<KeyValuePair<string, ButtonTemplate.DelegateFlag>>();
				// Each button closes the teacher's balloon and plays animation 0; only then are
				// the register list closed and the coordinate buy list opened, so the list appears
				// after the animation.
				l_list.Add(new KeyValuePair<string, ButtonTemplate.DelegateFlag>("shop_mascotbtn_00", (ButtonTemplate.DelegateFlag)((int p) =>
				{
					l_manager.shop_teacher.speech_balloon.Close();
					l_manager.shop_teacher.StartAnimation(0, () =>
						{
							l_manager.shop_cash_register.CloseCashRegisterButtonList();
							l_manager.coordinate_buy_menu.CoordinateBuyListView(Academy.CharacterAvatar.EquipCategory.MascotLU, 7, 0);
						});
				})));
				l_list.Add(new KeyValuePair<string, ButtonTemplate.DelegateFlag>("shop_mascotbtn_01", (ButtonTemplate.DelegateFlag)((int p) =>
				{
					l_manager.shop_teacher.speech_balloon.Close();
					l_manager.shop_teacher.StartAnimation(0, () =>
						{
							l_manager.shop_cash_register.CloseCashRegisterButtonList();
							l_manager.coordinate_buy_menu.CoordinateBuyListView(Academy.CharacterAvatar.EquipCategory.MascotL, 8, 1);
						});
				})));
				// The balloon opens only if it is not already open, so coming back from the buy
				// list does not reopen it.
				l_manager.shop_teacher.StartAnimation(1, () =>
				{
					if (!l_manager.shop_teacher.speech_balloon.IsOpen())
					{
						l_manager.shop_teacher.speech_balloon.Open();
					}
				});
				// A back press restores the greeting text and the main menu, then moves to
				// IdleState one frame later through WaitIdleState.
				GameSystem.header.SetBackButton((p) =>
				{
					l_manager.shop_cash_register.CloseCashRegisterButtonList();
					l_manager.shop_teacher.StartAnimation(1, () =>
						{
							l_manager.shop_teacher.speech_balloon.Open(GameTextBank.GameTextList.GetTable("Shop", "SHOP_CAITLYN_TEXT_04").text);
							l_manager.shop_main_menu.MenuBaseActive(true);
							state_machine.StartCoroutine(WaitIdleState());
						});
					GameSystem.header.BackButtonAnimation(false, null);
				}, 0, (int)Common.SceneName.Shop);
				// New flags are recomputed before is_new_mascot_upper and is_new_mascot_lower are
				// read, so the markers match the current equipment.
				l_manager.scene_controller_.EquipNewCheck();
				l_manager.shop_main_menu.UpdateCoordinateNew();
				// Ordered to match l_list: upper for the MascotLU button, lower for the MascotL
				// button.
				List<bool> mascot_new_list = new List<bool> {
				    l_manager.scene_controller_.is_new_mascot_upper,
				    l_manager.scene_controller_.is_new_mascot_lower
				};
				GameSystem.header.BackButtonAnimation(true, () =>
				{
					// The buttons appear only after the back button's show animation finishes.
					l_manager.shop_cash_register.OpenCashRegisterButtonList(l_list, 65, mascot_new_list);
				});
			}

			public override void OnExit()
			{

			}

			private System.Collections.IEnumerator WaitIdleState()
			{
				yield return null;
				state_machine.SetState<IdleState>();
			}
		}

		/// <summary>
		/// Requests user info and moves on to LoadResourceState.
		/// </summary>
		public class MyRoomInfoConnectionState : StateModule
		{
			public override void OnEnter()
			{
				GameSystem.scene_manager.ActiveLoadingIcon(true);
				GameSystem.button_controller.NextLayer();

				API.UserInfoAPI api = new API.UserInfoAPI(state_machine);
				state_machine.StartCoroutine(Request<API.UserInfoAPI.PostParam, API.UserInfoDataList>(api));
			}

			public override void OnExit()
			{

			}

			protected override void RequestSuccess(BaseAPIResponse in_response)
			{
				base.RequestSuccess(in_response);

				GameSystem.scene_manager.ActiveLoadingIcon(false);
				GameSystem.button_controller.BackLayer();
				state_machine.SetState<LoadResourceState>();
			}

			protected override void RequestFailure(BaseAPIResponse in_response)
			{
				base.RequestFailure(in_response);

				GameSystem.scene_manager.ActiveLoadingIcon(false);

				// The callback pops the layer pushed by OnEnter before re-entering, and OnEnter
				// pushes a new one, so the layer count stays balanced; every popup result retries
				// here.
				ButtonTemplate.DelegateFlag retry_end = (int in_error_code) =>
				{
					GameSystem.button_controller.BackLayer();
					state_machine.SetState<MyRoomInfoConnectionState>();
				};
				API.ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, retry_end);
			}
		}

		/// <summary>
		/// Opens the URL stored by the banner tap handler and returns to IdleState when the view is
		/// closed.
		/// </summary>
		public class OpenShopWebViewState : StateModule
		{
			public override void OnEnter()
			{
				ShopController l_contrller = state_machine.owner.shop;
				GameSystem.CreateOpenWebView(l_contrller.webview_url, true, CloseDesignerWebView);
			}

			public override void OnExit()
			{

			}

			private void CloseDesignerWebView()
			{
				// Pops the layer pushed by the banner tap handler before removing the view.
				GameSystem.button_controller.BackLayer();
				GameSystem.DeleteWebView();
				state_machine.SetState<IdleState>();
			}
		}

		/// <summary>
		/// Recovers purchases: loads the product list from the server, asks Google Play for
		/// inventory and prices, settles pending and unconsumed purchases with the server, then
		/// reports the recovered amethyst total before moving to SetupState. A failure to get the
		/// store list or the inventory goes straight to SetupState.
		/// </summary>
		public class RestoreState : StateModule
		{
			/// <summary>
			/// Product data keyed by store product id; GetStoreListAPI fills it,
			/// QueryInventoryCallback adds store titles and prices, and BuyAmethystEndAPI reads it
			/// for reporting and totals.
			/// </summary>
			private Dictionary<string, GameData.ShopAmethystBuyData> prodict_list = new Dictionary<string,GameData.ShopAmethystBuyData>();
			/// <summary>
			/// Set after the first successful end request so oncomplete_spstudent runs once;
			/// OnEnter does not reset it.
			/// </summary>
			private bool already_specialStudents_window_;
			/// <summary>
			/// Sum of base plus bonus amethyst granted during this restore; reset on each OnEnter.
			/// </summary>
			private int restore_amethyst_total_ = 0;

			public override void OnEnter()
			{
				// Billing is initialized before Main queries the inventory.
				AppPurchase.GooglePlayPurchase.Init();
				restore_amethyst_total_ = 0;
				Main();
			}

			public override void OnExit()
			{

			}

			private void Main()
			{
				state_machine.StartCoroutine(GetStoreListAPI(()=>
				{
					// Only ids the server listed are queried, so each returned sku is expected to
					// be a key of prodict_list.
					AppPurchase.GooglePlayPurchase.QueryInventory(prodict_list.Select(p => p.Value.product_name).ToArray(), QueryInventoryCallback);
				}, (e) =>
				{
					state_machine.SetState<SetupState>();
				})
				);
			}

			private void QueryInventoryCallback(string error, List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
			{
				if (error != null)
				{
					Debug.Log("Error:" + error + "\n");
					state_machine.SetState<SetupState>();
					return;
				}
				foreach (GoogleSkuInfo sku in skus)
				{
					// Drops the last parenthesised suffix and the character before it from the
					// store title: for "100 Gems (My App)" the last '(' is at 9, so Substring(0,
					// 8) gives "100 Gems".
					prodict_list[sku.productId].title = sku.title.Substring(0, sku.title.LastIndexOf('(')-1);
					// The number text taken from the price is parsed as an int for buy_money and
					// also kept as text in price, which BuyAmethystEndAPI parses as a double.
					prodict_list[sku.productId].buy_money = int.Parse(Utility.GetTextForOnlyNumber(sku.price));
					prodict_list[sku.productId].active = true;
					prodict_list[sku.productId].price = Utility.GetTextForOnlyNumber(sku.price);
					prodict_list[sku.productId].currencyCode = sku.priceCurrencyCode;
				}
				state_machine.StartCoroutine(ReStore(purchases));
			}

			private System.Collections.IEnumerator ReStore(List<GooglePurchase> purchases)
			{
				Debug.Log("-----------------ReStore-----------------------");
				// Drops saved entries that have no purchase, walking backwards so RemoveAt does
				// not shift indexes not yet visited, then saves the pruned list.
				for (int i = GameConfig.game_config_data.purchase_trans_list.Count() - 1; i >= 0; --i)
				{
					if (GameConfig.game_config_data.purchase_trans_list[i].purchase == null)
					{
						GameConfig.game_config_data.purchase_trans_list.RemoveAt(i);
					}
				}
				GameConfig.SaveGameData();

				List<GooglePurchase> list = purchases ?? new List<GooglePurchase>();
				// The store reports no owned purchases, so only previously saved pending entries
				// can still be settled.
				if (list.Count <= 0)
				{
					if (GameConfig.game_config_data.purchase_trans_list.Count() == 0)
					{
						state_machine.SetState<SetupState>();
						yield break;
					}

					for (int i = GameConfig.game_config_data.purchase_trans_list.Count() - 1; i >= 0; --i)
					{
						if (GameConfig.game_config_data.purchase_trans_list[i].purchase != null)
						{
							Debug.Log("Academy.GameConfig.game_config_data.purchase_trans_list[i].purchase:" + GameConfig.game_config_data.purchase_trans_list[i].purchase.ToString());
							// Each pending entry is retried with the end request in restore mode;
							// errors are ignored, and entries stay saved unless the end request
							// removes them.
							yield return state_machine.StartCoroutine(BuyAmethystEndAPI(GameConfig.game_config_data.purchase_trans_list[i], (e) =>
							{
							},true));
						}
					}
					GameConfig.SaveGameData();
				}
				else
				{
					Debug.Log("Academy.GameConfig.game_config_data.purchase_trans_list Count : " + GameConfig.game_config_data.purchase_trans_list.Count);
					//付与されていないAmethyst End叩いてないやつを先にやる
					for (int i = 0; i < list.Count; ++i)
					{
						if (string.IsNullOrEmpty(list[i].orderId))
						{
							// A store purchase with no order id is matched by purchase token,
							// otherwise by order id; matching saved entries are removed because
							// BuyAmethystAPI below runs that purchase again from the start.
							GameConfig.game_config_data.purchase_trans_list.RemoveAll(a => (a.purchase.purchaseToken == list[i].purchaseToken));
						}
						else
						{
							GameConfig.game_config_data.purchase_trans_list.RemoveAll(a => (a.purchase.orderId == list[i].orderId));
						}
					}

					// The remaining pending entries have no owned store purchase and are retried
					// with the end request, highest index first.
					for (int i = GameConfig.game_config_data.purchase_trans_list.Count - 1; 0 <= i; --i)
					{
						yield return state_machine.StartCoroutine(BuyAmethystEndAPI(GameConfig.game_config_data.purchase_trans_list[i], (e) =>
						{
							return;
						}, true));
					}
					GameConfig.SaveGameData();

					// Each still-owned store purchase runs the full start, consume and end
					// sequence.
					foreach (GooglePurchase google_purchase in list)
					{
						yield return state_machine.StartCoroutine(BuyAmethystAPI(google_purchase));
					}
					GameConfig.SaveGameData();
				}

				// Waits until no popup is open, so the restore dialog does not stack on popups
				// raised while settling.
				while (GameSystem.popup_manager.AnyPopupIsActive())
				{
					yield return null;
				}

				// Only a positive total opens the dialog; for example restored purchases of 100 +
				// 10 bonus and 50 + 0 show 160.
				if (this.restore_amethyst_total_ > 0)
				{
					string tmp = string.Empty;
					GameTextBank.GameTextList.GetText("Purchase", "RESTORE_MSG_ANDROID", ref tmp);
					// The dialog's callback, not this coroutine, moves on to SetupState.
					AppPurchase.PurchaseBase<GooglePurchase>.dialog.Setup(string.Format(tmp, this.restore_amethyst_total_),
						() =>
						{
							state_machine.SetState<SetupState>();
						}
					);
					AppPurchase.PurchaseBase<GooglePurchase>.dialog.Open();
				}
				else
				{
					state_machine.SetState<SetupState>();
				}
			}

			/// <summary>
			/// Posts the product id request and reduces the result to one code: the response's
			/// code, else the error payload's code, else kUnknown. Anything but kNone calls error
			/// and stops; otherwise each product is added to prodict_list before sucssec runs.
			/// </summary>
			private System.Collections.IEnumerator GetStoreListAPI(System.Action sucssec, System.Action<int> error)
			{
				API.GetIdAndroid api = new API.GetIdAndroid(state_machine);
				yield return state_machine.StartCoroutine(api.RequestToPost());
				Debug.LogWarning("GetStoreListAPI");
				int error_code = 0;

				if (api == null)
				{
					error_code = (int)API.ApiErrorCode.kUnknown;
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
					error_code = (int)API.ApiErrorCode.kUnknown;
				}
				Debug.LogWarning("GetStoreListAPI error_code = " + error_code);

				switch (error_code)
				{
					case (int)API.ApiErrorCode.kNone:
						break;
					default:
						error(error_code);
						yield break;
				}

				for (int i = 0; i < api.data.products.Count; ++i)
				{
					GameData.ShopAmethystBuyData data = new GameData.ShopAmethystBuyData();
					data.product_name = api.data.products[i].productId;
					data.amethyst_num = api.data.products[i].amethyst;
					data.bonus_amethyst_num = api.data.products[i].bonus;
					// Dictionary.Add throws if a product id is already present.
					prodict_list.Add(data.product_name, data);
				}
				sucssec();
			}

			/// <summary>
			/// Runs one purchase through the server start request, records it as pending, consumes
			/// it on the store, then sends the end request. The pending record is saved before
			/// consuming, so if consumption or the end request does not complete, the entry remains
			/// in purchase_trans_list for a later ReStore to retry.
			/// </summary>
			private System.Collections.IEnumerator BuyAmethystAPI(GooglePurchase google_purchase)
			{
				// Stays true until either the start request's error callback or the consume
				// callback clears it.
				bool is_ConsumeProduct = true;
				bool is_ConsumeProduct_error = false;
				GameConfigData.PurchaseParameter pp = null;
				yield return state_machine.StartCoroutine(BuyAmethystStartAPI(google_purchase.productId, (api) =>
				{
					pp = new GameConfigData.PurchaseParameter()
					{
						product_id = api.post_data.productId,
						bridge_trans_id = api.data.bridgeTransId.ToString(),
						purchase = google_purchase,
					};
					GameConfig.game_config_data.purchase_trans_list.Add(pp);
					GameConfig.SaveGameData();

					AppPurchase.GooglePlayPurchase.ConsumeProduct(pp.product_id, (error, purchase) =>
					{
						Debug.LogError(string.Format("Error:{0}", error));
						if (error == null)
						{
							Debug.Log(purchase.ToString());
						}
						is_ConsumeProduct_error = error != null;

						is_ConsumeProduct = false;
					});
				}, (error_code) =>
				{
					is_ConsumeProduct = false;
					is_ConsumeProduct_error = true;
				}));
				// Polls once per frame until a callback clears the flag.
				while (is_ConsumeProduct)
				{
					yield return null;
				}

				// A failed start request or consume stops here, so the end request is sent only
				// for consumed purchases; a failed consume leaves the saved pending entry in
				// place.
				if (is_ConsumeProduct_error)
				{
					yield break;
				}

				yield return state_machine.StartCoroutine(BuyAmethystEndAPI(pp, (e) =>
				{
					return;
				}, true));
			}

			/// <summary>
			/// Posts the product id and reduces the result to one code as GetStoreListAPI does;
			/// kNone hands the API object, with its post data and bridgeTransId, to api_finish, and
			/// any other code goes to error.
			/// </summary>
			private System.Collections.IEnumerator BuyAmethystStartAPI(string productId, System.Action<API.BuyAmethystStartAPI> api_finish, System.Action<int> error)
			{
				API.BuyAmethystStartAPI api = new API.BuyAmethystStartAPI(state_machine);
				API.BuyAmethystStartAPI.PostData data = new API.BuyAmethystStartAPI.PostData();
				data.productId = productId;
				api.SetPostParam(data);
				yield return state_machine.StartCoroutine(api.RequestToPost());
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
					error_code = (int)API.ApiErrorCode.kUnknown;
				}

				switch (error_code)
				{
				case (int)API.ApiErrorCode.kNone:
					break;
				default:
					error(error_code);
					yield break;
				}
				if (api_finish != null)
				{
					api_finish(api);
				}
			}

			/// <summary>
			/// Sends the store's signed purchase data with the bridge transaction id and decides
			/// from the returned code whether the saved pending entry is removed.
			/// </summary>
			private System.Collections.IEnumerator BuyAmethystEndAPI(GameConfigData.PurchaseParameter param, System.Action<int> error, bool restore = false)
			{
				// Waits one second before every end request.
				yield return new WaitForSeconds(1f);
				API.BuyAmethystEndAPI api = new API.BuyAmethystEndAPI(state_machine);
				API.BuyAmethystEndAPI.PostData data = new API.BuyAmethystEndAPI.PostData();
				try
				{
					GooglePurchase purchase = param.purchase;
					// Encodes originalJson with the platform default encoding and then Base64; any
					// exception here is logged and ends the coroutine without calling error.
					data.purchaseData = System.Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(purchase.originalJson));
					data.dataSignature = purchase.signature;
				}
				catch (Exception ec)
				{
					Debug.LogException(ec);
					yield break;
				}

				// The id is saved as text, parsed with int.Parse, which throws for text outside
				// the int range, and then cast to uint.
				data.bridgeTransId = (uint)int.Parse(param.bridge_trans_id);
				Debug.LogWarning("StoreEndAPI ");

				api.SetPostParam(data);
				yield return state_machine.StartCoroutine(api.RequestToPost());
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
					error_code = (int)API.ApiErrorCode.kUnknown;
				}

				Debug.LogWarning("EndAPI param = " + param);

				//Purchase id 不整合
				if (error_code == 20039)
				{
					// In restore mode the entry is dropped and handling stops; otherwise this code
					// goes on through the switch to error.
					if (restore)
					{
						Debug.LogWarning("API.ErrorCodeList.code20039");
						GameConfig.game_config_data.purchase_trans_list.Remove(param);
						GameConfig.SaveGameData();
						yield break;
					}
				}

				switch (error_code)
				{
					case (int)API.ApiErrorCode.kNone:
					{
						// The entry is removed and saved first, then the payment is reported with
						// quantity 1 and the price text parsed as a double, and base plus bonus
						// amethyst is added to the total; these lookups need the product id to be
						// in prodict_list.
						GameConfig.game_config_data.purchase_trans_list.Remove(param);
						GameConfig.SaveGameData();
						Debug.Log(string.Format("Item Name:{0}\nItem Num:{1}\ncurrencyCode:{2}\nprice:{3}", param.purchase.productId, 1, prodict_list[param.purchase.productId].currencyCode, double.Parse(prodict_list[param.purchase.productId].price)));
						Partytrack.sendPayment(param.purchase.productId, 1, prodict_list[param.purchase.productId].currencyCode, double.Parse(prodict_list[param.purchase.productId].price));
						AddRestoreTotalAmethyst(this.prodict_list[param.purchase.productId].amethyst_num, this.prodict_list[param.purchase.productId].bonus_amethyst_num);
						if (!this.already_specialStudents_window_)
						{
							this.already_specialStudents_window_ = true;
							api.oncomplete_spstudent(api.data);
						}
						yield break;
					}

					case (int)API.ApiErrorCode.apierr_existspurchase:
					{
						// A purchase the server already has is removed from the pending list
						// without adding to the total, then goes on to error with its code.
						GameConfig.game_config_data.purchase_trans_list.Remove(param);
						GameConfig.SaveGameData();
						Debug.Log(string.Format("Item Name:{0}\nItem Num:{1}\ncurrencyCode:{2}\nprice:{3}", param.purchase.productId, 1, prodict_list[param.purchase.productId].currencyCode, double.Parse(prodict_list[param.purchase.productId].price)));
						break;
					}
				}
				// Reached for every code except kNone and the restore-mode 20039 case.
				error(error_code);
			}
			private void AddRestoreTotalAmethyst(int cnt, int bouns)
			{
				// For example 100 base and 20 bonus add 120.
				restore_amethyst_total_ += cnt + bouns;
			}

			/// <summary>
			/// Falls back to SetupState when billing reports an error; with no error the state is
			/// left as it is.
			/// </summary>
			private void BillingSupportedCallback(string error)
			{
				if (error != null)
				{
					state_machine.SetState<SetupState>();
				}
			}
		}

		/// <summary>
		/// Passes straight to ShopGetItemConnectionState.
		/// </summary>
		public class SetupState : StateModule
		{
			public override void OnEnter()
			{
				state_machine.SetState<ShopGetItemConnectionState>();
			}

			public override void OnExit()
			{

			}
		}

		/// <summary>
		/// Requests the shop item list, stores it on the controller as shop_list_api_data and
		/// enters InitializeState.
		/// </summary>
		public class ShopGetItemConnectionState : StateModule
		{
			public override void OnEnter()
			{
				GameSystem.scene_manager.ActiveLoadingIcon(true);
				GameSystem.button_controller.NextLayer();

				API.ShopGetItemAPI api = new API.ShopGetItemAPI(state_machine);
				state_machine.StartCoroutine(Request<API.ShopGetItemAPI.PostParam, API.ShopGetItemList>(api));
			}

			public override void OnExit()
			{
				// This is the one request state here that calls RequestStop on exit.
				RequestStop();
			}

			protected override void RequestSuccess(BaseAPIResponse in_response)
			{
				base.RequestSuccess(in_response);

				GameSystem.scene_manager.ActiveLoadingIcon(false);
				GameSystem.button_controller.BackLayer();
				API.ShopGetItemList api = in_response as API.ShopGetItemList;
				state_machine.owner.shop.shop_list_api_data = api;
				state_machine.SetState<InitializeState>();
			}

			protected override void RequestFailure(BaseAPIResponse in_response)
			{
				base.RequestFailure(in_response);
				GameSystem.scene_manager.ActiveLoadingIcon(false);
				GameSystem.button_controller.BackLayer();

				ButtonTemplate.DelegateFlag retry_popup_end = (int in_retry_code) =>
				{
					// -1 re-enters this state to retry; any other code goes to the title scene.
					if (in_retry_code == -1)
					{
						state_machine.SetState<ShopGetItemConnectionState>();
					}
					else
					{
						GameSystem.scene_manager.NextScene((int)Common.SceneName.Title, true, true);
					}
				};

				API.ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, retry_popup_end);
			}
		}

		/// <summary>
		/// Enter and update are empty; its helpers wait for the coordinate menu textures and then
		/// may show the major arcana popup.
		/// </summary>
		public class Initialize : StateModule
		{
			public override void OnEnter()
			{

			}

			public override void OnProc()
			{

			}

			public override void OnExit()
			{
				GameSystem.scene_manager.ActiveLoadingIcon(false);
			}

			private System.Collections.IEnumerator LoadResource()
			{
				// All button input is switched off while waiting; MajorArcanaPopButton resets it.
				GameSystem.button_controller.OutButtonFlagAll();
				while (!state_machine.owner.shop.shop_manager.coordinate_buy_menu.load_texture_flag)
				{
					yield return null;
				}
				MajorArcanaWinPopCheck();
			}

			private void MajorArcanaWinPopCheck()
			{
				GameSystem.MajorPopView l_data = GameSystem.instance.LoadMajorArcanaPop();
				// A missing saved record is treated as a default MajorPopView.
				if (l_data == null)
				{
					l_data = new GameSystem.MajorPopView();
				}
				// Shown only when the major arcana HP is 0 and the saved record marks the popup as
				// active; SaveMajorArcanaPop runs before the popup opens.
				if (GameSystem.user.user_info.bigArcanaHp == 0 && l_data.active_pop_ == 1)
				{
					GameSystem.button_controller.OutButtonFlagAll();
					GameSystem.instance.SaveMajorArcanaPop(0, 1);
					ArcanaData l_major_arcana_data = GameSystem.arcana_manager.GetMajorArcanaData(GameSystem.user.user_info.bigArcanaId);
					if (l_major_arcana_data == null)
					{
						Debug.LogWarning("arcana data is null.");
						return;
					}
					// Fills the text with the suit name, degree and arcana name, in that order.
					string l_text = string.Format(GameTextBank.GameTextList.GetTable("MyRoom", "MAJOR_POP_TEXT_01").text,
						GameSystem.arcana_manager.GetSuitData(l_major_arcana_data.suit).name,
						l_major_arcana_data.degree,
						l_major_arcana_data.name
					);
					GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 499, 0.7f);
					GameSystem.popup_manager.SetPopup(0, new Vector2(600f, 300f), true, false, l_text, null, null, null, true, 500, MajorArcanaPopButton);
				}
			}

			private void MajorArcanaPopButton(int flag)
			{
				// Removes the backdrop set in MajorArcanaWinPopCheck and restores button input,
				// whatever flag the popup passes.
				GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
				GameSystem.button_controller.ResetButtonFlagAll();
			}
		}

		/// <summary>
		/// Records its type name in current_state and does nothing else.
		/// </summary>
		public class MainMenu : StateModule
		{
			public override void OnEnter()
			{
				state_machine.owner.current_state = this.GetType().FullName;
			}

			public override void OnProc()
			{

			}

			public override void OnExit()
			{

			}
		}

		/// <summary>
		/// Plays teacher animation 1, opens the greeting balloon, then starts the daily print check
		/// in DailyPrintState.
		/// </summary>
		public class StartStagingState : StateModule
		{
			public override void OnEnter()
			{
				ShopController l_controller = state_machine.owner.shop;
				l_controller.shop_manager.shop_teacher.StartAnimation(1, () =>
				{
					l_controller.shop_manager.shop_teacher.speech_balloon.Open(GameTextBank.GameTextList.GetTable("Shop", "SHOP_CAITLYN_TEXT_04").text);
					state_machine.SetState<DailyPrintState>();
				});
			}

			public override void OnExit()
			{

			}
		}
	}
}

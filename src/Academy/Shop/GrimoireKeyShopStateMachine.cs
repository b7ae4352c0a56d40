/*
 * Runs the purchase flow for one shop item priced in amethyst or gold, as nested state classes
 * switched by SetState. StartState stores the item and enters the init state, which sets up the
 * cost panel, labels and quantity drum before the open state shows them. A buy press stores the
 * drum quantity, checks the amethyst balance, then asks for confirmation. SkillBuyApi then posts
 * the purchase and on success stores api.data.value as the user's grimoire_key and shows the
 * completion panel. Cancel paths return to the open state, and the exit state restores the main
 * shop menu.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using API;
using Academy;
using Academy.UI;

namespace Academy.Shop
{
	public class GrimoireKeyShopStateMachine : FSM.StateMachine<GrimoireKeyShopStateMachine>
	{
		[SerializeField]
		private GameObject item_base_object_;

		[SerializeField]
		private ShopDrumRoll drum_;

		[SerializeField]
		private GameObject amethyst_base_;

		[SerializeField]
		private UILabel amethyst_label_;

		[SerializeField]
		private ButtonTemplate amethyst_button_;

		[SerializeField]
		private GameObject gold_base_;

		[SerializeField]
		private UILabel gold_label_;

		[SerializeField]
		private ButtonTemplate gold_button_;

		[SerializeField]
		private ButtonTemplate cancel_button_;

		[SerializeField]
		private UILabel name_;

		[SerializeField]
		private UILabel description_;

		[SerializeField]
		private UILabel count_;

		[SerializeField]
		private GameObject cost_base_;

		[SerializeField]
		private ButtonTemplate cost_ok_button_;

		[SerializeField]
		private ButtonTemplate cost_cancel_button_;

		[SerializeField]
		private GameObject complete_base_;

		[SerializeField]
		private ButtonTemplate complete_ok_button_;

		[SerializeField]
		private GameObject base_object_;

		[SerializeField]
		private UIPanel base_object_panel_;

		[SerializeField]
		private GameObject avater_zoom_;

		/// <summary>
		/// Each state points this at its own cancel or OK button so the hardware back key presses
		/// it, and sets it to null before leaving.
		/// </summary>
		[SerializeField]
		private AndroidBackKey android_back_key_;

		/// <summary>
		/// This is cast from GameSystem.scene_controller in onStart, so the scene controller must
		/// be a ShopController.
		/// </summary>
		private ShopController shop_controller_;

		/// <summary>
		/// Holds the quantity read from the drum when a buy button is pressed. It is reset to 0 on
		/// init and used for the confirmation text, the cost check and the post.
		/// </summary>
		private int buy_count_;

		/// <summary>
		/// Set only by StartState. Every state and price calculation reads it, so StartState must
		/// run before any state is entered.
		/// </summary>
		private API.ShopItemData grimoire_shop_data_;

		/// <summary>
		/// Shows the loading icon and raises the button layer, posts the id, item id, cost type and
		/// quantity, then branches on the returned error code.
		/// </summary>
		IEnumerator SkillBuyApi()
		{
			GameSystem.scene_manager.ActiveLoadingIcon(true);
			GameSystem.button_controller.NextLayer();
			ShopItemBuyAPI api = new ShopItemBuyAPI(this);
			
			ShopItemBuyAPI.PostParam post_param = new ShopItemBuyAPI.PostParam();
			post_param.id = grimoire_shop_data_.id;
			post_param.buyItemId = grimoire_shop_data_.itemId;
			// The cost type follows IsBuyAmethyst, the same test that drives the price display.
			post_param.buyType = IsBuyAmethyst() ? (uint)API.Define.ItemCostType.AMETHYST : (uint)API.Define.ItemCostType.MONEY;
			post_param.value = buy_count_;
			api.SetPostParam(post_param);
			yield return StartCoroutine(api.RequestToPost());
			GameSystem.scene_manager.ActiveLoadingIcon(false);
			int error_code = api.GetErrorCode();
			if (error_code == (int)API.Define.ErrorCode.SUCCESS)
			{
				cost_base_.SetActive(false);
				// The user's key count is replaced with the server's value, not incremented
				// locally.
				GameSystem.user.item_data.grimoire_key = api.data.value;
				SetState<GrimoireKeyShopBuyCompleteState>();
			} 
			else if (error_code == (int)API.Define.ErrorCode.REQUEST_ERROR)
			{
				// The layer raised above is lowered before each popup. On REQUEST_ERROR the popup
				// gets SkillBuyCodeErrorButton, which reruns this coroutine and raises the layer
				// again.
				GameSystem.button_controller.BackLayer();
				API.ErrorCodeList.ErrorCodePopup(error_code, 100, null, SkillBuyCodeErrorButton);
			}
			else
			{
				GameSystem.button_controller.BackLayer();
				// Any other error passes SkillBuyErrorButton, which returns to the confirmation
				// state instead of retrying.
				API.ErrorCodeList.ErrorCodePopup(error_code, 100, SkillBuyErrorButton);
			}
		}
		
		void SkillBuyCodeErrorButton(int flag)
		{
			StartCoroutine(SkillBuyApi());
		}
		
		void SkillBuyErrorButton(int flag)
		{
			SetState<GrimoireKeyShopCheckBuyState>();
		}

		/// <summary>
		/// This is the entry point and must receive the item before any state runs. Calling it
		/// again restarts from the init state.
		/// </summary>
		public void StartState(API.ShopItemData grimoire_shop_data)
		{
			grimoire_shop_data_ = grimoire_shop_data;
			SetState<GrimoireKeyShopInitState>();
		}

		/// <summary>
		/// Registers this instance as owner, so the nested states reach its private members through
		/// state_machine.owner.
		/// </summary>
		protected override void onAwake()
		{
			SetOwner(this);
		}

		protected override void onStart()
		{
			shop_controller_ = (ShopController)GameSystem.scene_controller;
		}

		/// <summary>
		/// Forwards each frame to the current state. Every state here has an empty OnProc, so
		/// transitions come only from button callbacks and the purchase coroutine.
		/// </summary>
		protected override void onUpdate()
		{
			if (mainState != null)
			{
				mainState.OnProc();
			}
		}

		/// <summary>
		/// Shows only the panel for the item's currency and binds its buy button. Either button
		/// reads the drum at press time and enters GrimoireKeyShopCheckAmthystState, which checks
		/// the balance only for amethyst items.
		/// </summary>
		void OnAmethyst()
		{
			if (IsBuyAmethyst())
			{
				amethyst_base_.SetActive(true);
				gold_base_.SetActive(false);
				amethyst_button_.SetDelegate((int flag) => 
				{
					buy_count_ = drum_.GetDrumNum();
					SetState<GrimoireKeyShopCheckAmthystState>();
				});
			}
			else
			{
				amethyst_base_.SetActive(false);
				gold_base_.SetActive(true);
				gold_button_.SetDelegate((int flag) => 
				{
					buy_count_ = drum_.GetDrumNum();
					SetState<GrimoireKeyShopCheckAmthystState>();
				});
			}
		}
		
		/// <summary>
		/// アイテムの購入がアメジストか
		/// </summary>
		bool IsBuyAmethyst()
		{
			// A negative buyGold marks an amethyst-priced item; 0 or more means gold.
			return grimoire_shop_data_.buyGold < 0;
		}
		
		void InitItemData()
		{
			name_.text = grimoire_shop_data_.name;
			
			description_.text = grimoire_shop_data_.description;
			count_.text = GameSystem.user.item_data.grimoire_key.ToString("#,0") + "こ";
		}
		
		void InitDrum()
		{	
			drum_.ShopDrumRollReset();
			int limit_number = 999;
			// For gold items the drum is capped at how many the user can afford, at most 999. For
			// example, money 2500 and buyGold 300 give 8. A gold price of 0 skips the division and
			// keeps 999, as do amethyst items.
			if (!IsBuyAmethyst() && grimoire_shop_data_.buyGold > 0)
			{
				limit_number = GameSystem.user.item_data.money / grimoire_shop_data_.buyGold;
				limit_number = Mathf.Min(limit_number, 999);
			}
			drum_.Initialize(GameSystem.user.item_data.grimoire_key, 1, limit_number, 999, CheckDrumRoll);
		}
		
		/// <summary>
		/// This is the drum change callback. It recomputes the total price and updates the active
		/// currency's label and button. For example, 3 at 50 amethyst each shows 150こ.
		/// </summary>
		void CheckDrumRoll()
		{
			if (!drum_.IsActive())
			{
				return;
			}
			int count_num = drum_.GetDrumNum();
			int price = 0;
			if (IsBuyAmethyst())
			{
				price = count_num * grimoire_shop_data_.buyAmethyst;
				amethyst_label_.text = price.ToString("#,0") + "こ";
				CheckCanBuyItemByAmethyst(price, count_num);
			}
			else
			{
				price = count_num * grimoire_shop_data_.buyGold;
				gold_label_.text = price.ToString("#,0") + "G";
				CheckCanBuyItemByGold(price, count_num);
			}
		}
		
		/// <summary>
		/// Only a zero quantity disables the amethyst button. A short balance is handled later by
		/// GrimoireKeyShopCheckAmthystState with a popup.
		/// </summary>
		void CheckCanBuyItemByAmethyst(int price, int count_num = -1)
		{
			if (count_num == 0)
			{
				amethyst_button_.ui_sprite.spriteName = "shop_buybtn_03";
				amethyst_button_.OutLayer();
			}
			else
			{
				amethyst_button_.ui_sprite.spriteName = "shop_buybtn_01";
				amethyst_button_.ResetLayer();
			}
		}
		
		/// <summary>
		/// The gold button is disabled when the total exceeds the user's money or the quantity is
		/// 0.
		/// </summary>
		void CheckCanBuyItemByGold(int price, int count_num = -1)
		{
			if (GameSystem.user.item_data.money < price || count_num == 0)
			{
				gold_button_.ui_sprite.spriteName = "shop_buybtn_04";
				gold_button_.OutLayer();
			}
			else
			{
				gold_button_.ui_sprite.spriteName = "shop_buybtn_02";
				gold_button_.ResetLayer();
			}
		}
		
		void SelectGrimoireKeyBackButton(int flag)
		{
			SetState<GrimoireKeyShopExitState>();
		}

		/// <summary>
		/// Looks up the key in the Shop table and formats it with values, then opens the balloon
		/// only in the teacher animation's callback. With no extra arguments, values is an empty
		/// array rather than null, so string.Format still runs.
		/// </summary>
		void OpenTeacherMessage(string key, int width, int height, params string[] values)
		{
			string message = GameTextBank.GameTextList.GetTable("Shop", key).text;
			if (values != null)
			{
				message = string.Format(message, values);
			}

			shop_controller_.shop_manager.shop_teacher.StartAnimation(1, () =>
			{
				shop_controller_.shop_manager.shop_teacher.speech_balloon.Open(message, width, height);
			});
		}
		
		/// <summary>
		/// Entered from the shortage popup's SelectAmethystList. The header back button and the
		/// amethyst menu's back button both return to the open state, and the header one first
		/// closes the store views.
		/// </summary>
		public class GrimoireKeyShopBuyAmthystState : StateModule
		{
			public override void OnEnter()
			{
				Debug.LogWarning("SelectAmethystList");

				state_machine.owner.OpenTeacherMessage("SHOP_CAITLYN_TEXT_04", 255, 150);
				GameSystem.button_controller.ResetButtonFlagAll();
				GameSystem.header.SetBackButton((int in_flag) =>
				{
					GameSystem.store_manager.InfometionClose();
					GameSystem.store_manager.Close();
					GameSystem.header.BackButtonAnimation();
					GameSystem.header.HeaderButtonActive(true);
					OnBack(0);
				});
				state_machine.owner.shop_controller_.shop_manager.amethyst_menu.SetBackButtonDelegate(OnBack);
			}
			
			void OnBack(int flag)
			{
				state_machine.SetState<GrimoireKeyShopOpenState>();
			}
			
			public override void OnProc()
			{}
			
			public override void OnExit()
			{}
		}
		
		public class GrimoireKeyShopBuyCompleteState : StateModule
		{
			public override void OnEnter()
			{
				// Lowers the button layer that SkillBuyApi raised before its request.
				GameSystem.button_controller.BackLayer();
				state_machine.owner.OpenTeacherMessage("SHOP_CAITLYN_TEXT_10", 500, 150);
				state_machine.owner.complete_base_.SetActive(true);
				state_machine.owner.complete_ok_button_.SetDelegate(OnClickOK);
				// The hardware back key acts as this OK button, which leads to the exit state.
				state_machine.owner.android_back_key_.SetSendMessageObject(state_machine.owner.complete_ok_button_.gameObject);
			}
			
			public override void OnProc()
			{}
			
			public override void OnExit()
			{}
			
			void OnClickOK(int flag)
			{
				state_machine.owner.android_back_key_.SetSendMessageObject(null);
				state_machine.SetState<GrimoireKeyShopExitState>();
			}
		}
		
		/// <summary>
		/// Only starts the purchase coroutine; SkillBuyApi chooses the next state from the result.
		/// </summary>
		public class GrimoireKeyShopBuyState : StateModule
		{
			public override void OnEnter()
			{
				state_machine.StartCoroutine(state_machine.owner.SkillBuyApi());
			}
			
			public override void OnProc()
			{}
			
			public override void OnExit()
			{}
		}
		
		public class GrimoireKeyShopCheckAmthystState : StateModule
		{
			public override void OnEnter()
			{
				// The item panel is hidden before either the shortage popup or the confirmation
				// appears.
				state_machine.owner.base_object_.SetActive(false);
				if (state_machine.owner.IsBuyAmethyst())
				{
					// The total is the unit price times the stored quantity. For example, 20 × 5 =
					// 100, and a balance of 99 opens the shortage popup instead of confirming.
					int cost = state_machine.owner.grimoire_shop_data_.buyAmethyst * state_machine.owner.buy_count_;
					if (GameSystem.user.item_data.amethyst < cost)
					{
						OpenBuyCheckAmethyst();
						return;
					}
				}
				state_machine.SetState<GrimoireKeyShopCheckBuyState>();
			}
			
			void OpenBuyCheckAmethyst()
			{
				var owner = state_machine.owner;
				owner.shop_controller_.shop_manager.non_amethyst_pop.ActivePopView(true, CancelBuyAmethyst, SelectAmethystList);
				owner.android_back_key_.SetSendMessageObject(owner.shop_controller_.shop_manager.non_amethyst_pop.non_button_obj);
			}
			
			void CancelBuyAmethyst(int flag)
			{
				state_machine.owner.android_back_key_.SetSendMessageObject(null);
				state_machine.owner.shop_controller_.shop_manager.shop_teacher.speech_balloon.Close();
				state_machine.SetState<GrimoireKeyShopOpenState>();
			}
			
			void SelectAmethystList(int flag)
			{
				state_machine.owner.android_back_key_.SetSendMessageObject(null);
				state_machine.SetState<GrimoireKeyShopBuyAmthystState>();
			}
			
			public override void OnProc()
			{}
			
			public override void OnExit()
			{}
		}
		
		public class GrimoireKeyShopCheckBuyState : StateModule
		{
			public override void OnEnter()
			{
				// The stored quantity and the total price become the two format values of the
				// message, for example 5 and 1,500.
				int count_num = state_machine.owner.buy_count_;
				int price = 0;
				string message_key = string.Empty;
				if (state_machine.owner.IsBuyAmethyst())
				{
					price = state_machine.owner.grimoire_shop_data_.buyAmethyst * count_num;
					message_key = "BUY_AMETHYST_NUMBER_COST_CHECK";
				}
				else
				{
					price = state_machine.owner.grimoire_shop_data_.buyGold * count_num;

					message_key = "BUY_GOLD_NUMBER_COST_CHECK";
				}

				state_machine.owner.OpenTeacherMessage(message_key, 375, 150, count_num.ToString("#,0"), price.ToString("#,0"));
				state_machine.owner.cost_base_.SetActive(true);
				state_machine.owner.cost_ok_button_.SetDelegate(CostCheckOkButton);
				state_machine.owner.cost_cancel_button_.SetDelegate(CostCheckNoButton);
				// The hardware back key acts as cancel here, returning to the open state.
				state_machine.owner.android_back_key_.SetSendMessageObject(state_machine.owner.cost_cancel_button_.gameObject);
			}
			
			public override void OnProc()
			{}
			
			public override void OnExit()
			{}
			
			void CostCheckOkButton(int flag)
			{
				state_machine.owner.android_back_key_.SetSendMessageObject(null);
				state_machine.SetState<GrimoireKeyShopBuyState>();
			}
			
			void CostCheckNoButton(int flag)
			{
				state_machine.owner.android_back_key_.SetSendMessageObject(null);
				state_machine.SetState<GrimoireKeyShopOpenState>();
			}
		}
		
		/// <summary>
		/// Clears the cancel delegate and the back-key target, hides the purchase panels, and
		/// restores panel alpha to 1, the page title and the main menu. Footer back-key handling
		/// restarts on the shop controller 0.3 s later through wait.
		/// </summary>
		public class GrimoireKeyShopExitState : StateModule
		{
			public override void OnEnter()
			{
				state_machine.owner.cancel_button_.SetDelegate(null);
				state_machine.owner.android_back_key_.SetSendMessageObject(null);
				state_machine.owner.base_object_.SetActive(false);
				state_machine.owner.base_object_panel_.alpha = 1;
				state_machine.owner.item_base_object_.SetActive(false);
				state_machine.owner.complete_base_.SetActive(false);
				GameSystem.header.PageTitleIdSet(Academy.Header.Header.PageTitle.Shop);
				state_machine.owner.shop_controller_.shop_manager.shop_main_menu.MenuBaseActive(true);
				
				state_machine.owner.OpenTeacherMessage("SHOP_CAITLYN_TEXT_04", 255, 150);
				GameSystem.button_controller.ResetButtonFlagAll();
				state_machine.StartCoroutine(wait());
			}

			IEnumerator wait()
			{
				yield return new WaitForSeconds(0.3f);

				var con = state_machine.owner.shop_controller_;
				con.startFooterAndroidBackKey();
			}
			
			public override void OnProc()
			{}
			
			public override void OnExit()
			{}
		}
		
		public class GrimoireKeyShopInitState : StateModule
		{
			public override void OnEnter()
			{
				state_machine.owner.shop_controller_.shop_manager.shop_main_menu.MenuBaseActive(false);
				state_machine.owner.OnAmethyst();
				state_machine.owner.InitItemData();
				state_machine.owner.InitDrum();
				
				// The quantity is reset after the drum is set up; a real value is stored only when
				// a buy button is pressed.
				state_machine.owner.buy_count_ = 0;
				state_machine.SetState<GrimoireKeyShopOpenState>();
			}
			
			public override void OnProc()
			{}
			
			public override void OnExit()
			{}
		}
		
		/// <summary>
		/// Entered after init and after each cancel. Each entry raises the button layer, hides the
		/// cost panel and routes the cancel button and hardware back key to the exit state.
		/// </summary>
		public class GrimoireKeyShopOpenState : StateModule
		{
			public override void OnEnter()
			{
				GameSystem.button_controller.NextLayer();
				GameSystem.header.PageTitleIdSet(Academy.Header.Header.PageTitle.None);
				state_machine.owner.OpenTeacherMessage("SHOP_CAITLYN_TEXT_12", 275, 150);
				state_machine.owner.cancel_button_.SetDelegate(state_machine.owner.SelectGrimoireKeyBackButton);
				state_machine.owner.android_back_key_.SetSendMessageObject(state_machine.owner.cancel_button_.gameObject);
				state_machine.owner.avater_zoom_.SetActive(false);
				state_machine.owner.base_object_.SetActive(true);
				state_machine.owner.item_base_object_.SetActive(true);
				state_machine.owner.cost_base_.SetActive(false);
				state_machine.owner.shop_controller_.shop_manager.shop_main_menu.MenuBaseActive(false);
			}
			
			public override void OnProc()
			{}
			
			public override void OnExit()
			{}
		}
	}
}

/*
 * Tests on the SceneTests set-up for the amethyst store and the shop's restore with Google Play
 * billing active, friend list sorting and a refused reject, the profile's introduction post, and
 * the targets of the battle's MP actions. FriendScene builds the friend controller, its pool and a
 * list with a template row. The friend tests and the sprite-number test in another part of the
 * class build on it. Friend makes the friend records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Academy.ArcanaBattle;
using Academy.Friend;
using Academy.GameData;
using Academy.Shop;
using Academy.Skill;
using Academy.UI;
using UnityEngine;
using Xunit;

namespace Academy.Tests
{
	/// <summary>
	/// The amethyst store and the shop's restore, the friend list and a failed reject, the profile's introduction, and the battle's MP action,
	/// on the set-up of SceneTests.
	/// </summary>
	public partial class SceneTests
	{
		// ---- amethyst store ----

		[Fact]
		public void AmethystStoreShowsABuyButtonPerProductAndATapEndsCancelledWhenBillingIsAlreadyActive()
		{
			// The balance is set first, so the asserts at the end can show that a cancelled buy
			// leaves both the balance and its label at 50.
			GameSystem.user.item_data.amethyst = 50;
			using ApiServer api = Api(@"{""code"":0,""bridgeTransId"":7}");
			string error = null;
			try
			{
				// Making the purchase object and running one frame marks billing active, which is
				// what makes the later tap end cancelled.
				Make<AppPurchase.GooglePlayPurchase>();
				RunFrames(1);
				Assert.True(AppPurchase.GooglePlayPurchase._is_active);
				ItemStoreManager shop = Make<ItemStoreManager>(s =>
				{
					List<ItemStoreManager.ProductItem> products = Get<List<ItemStoreManager.ProductItem>>(s, "products_");
					// The four products after the first two are dropped, and the two kept each get
					// an id and a buy button.
					products.RemoveRange(2, 4);
					for (int i = 0; i < 2; i++)
					{
						products[i].product_id = "amethyst_" + (i + 1);
						// In the prefab a buy button runs its delegate when tapped.
						products[i].buy_button = Child("buy" + i, s.transform).AddComponent<DecisionButton>();
					}
				});
				// The store reports how a buy ended through this callback, and the test waits on
				// it.
				shop.end_product_ = e => error = e;
				shop.Open(true, null, 10, 10, false);

				List<ItemStoreManager.ProductItem> shown = Get<List<ItemStoreManager.ProductItem>>(shop, "products_");
				Assert.All(shown, p => Assert.True(p.buy_button.gameObject.activeSelf));
				shown[1].buy_button.SendMessage("OnClick");
				RunUntil(() => error != null);

				// Only the start request reaches the server, and it names the tapped second
				// product.
				Assert.EndsWith("/buy/amethystAndroidStart", Assert.Single(api.paths));
				Assert.Equal("amethyst_2", (string)api.Posted(0)["productId"]);
				Assert.Equal("User canceled.", error);
				Assert.Equal(50, GameSystem.user.item_data.amethyst);
				Assert.Equal("50", Text(shop, "amethyst_label_"));
			}
			finally
			{
				// The active flag is static, so it is cleared even when an assert fails. Otherwise
				// a later test would start with billing active.
				AppPurchase.GooglePlayPurchase._is_active = false;
			}
		}

		[Fact]
		public void ShopRestoreReadsTheStoresProductsAndGoesOnToTheShop()
		{
			using ApiServer api = Api(@"{""code"":0,""products"":[{""productId"":""amethyst_1"",""amethyst"":10,""bonus"":0}]}");
			try
			{
				Make<AppPurchase.GooglePlayPurchase>();
				RunFrames(1);
				ShopState state = Make<ShopState>(s => s.enabled = false);
				state.SetState<ShopState.RestoreState>();
				// The restore must go on to the state that loads the shop's items once the store's
				// products are read.
				RunUntil(() => state.mainState is ShopState.ShopGetItemConnectionState, 5);
				Assert.IsType<ShopState.ShopGetItemConnectionState>(state.mainState);
			}
			finally
			{
				AppPurchase.GooglePlayPurchase._is_active = false;
			}
		}

		// ---- friends ----

		static FriendData Friend(string in_id, uint in_login, int in_list_type = 2)
		{
			// The name is the id, and every nested object is filled in. friendInfo matters here
			// because the hit-rate test sets its figures.
			return new FriendData { friendId = in_id, lastLoginDate = in_login, list_type = in_list_type, name = in_id, friendInfo = new API.FriendInfoData { userId = 1 },
				equipment = new API.UserInformation.EquipmentData(), friend = new API.FriendInfoIconData(), ranking = new API.FriendRankingData() };
		}

		/// <summary>The friend scene's controller with its pool and its list, as the scene prepares them.</summary>
		FriendController FriendScene()
		{
			FriendController controller = Make<FriendController>();
			// The pool is created here because the level's digit sprites come from it.
			controller.PoolCreate("FriendController", controller.gameObject, true);
			Set(system_, "scene_controller_", controller);
			FriendListObject list = Make<FriendListObject>();
			FriendItem row = Get<FriendItem>(list, "friend_item_master_");
			// The level's digit prefab is a sprite; the row's buttons have colliders.
			Get<Transform>(Get<Common.NumberSprite>(row, "lv_number_"), "sprite_obj_").gameObject.AddComponent<UISprite>();
			foreach (string button in new[] { "friend_button_", "denial_button_" }) Get<FriendItem.ButtonData>(row, button).button_.gameObject.AddComponent<BoxCollider>();
			// The list takes the prepared row as the template for every row it builds.
			list.friend_list.Init<FriendItem>(row);
			Set(controller, "friend_list_object_", list);
			return controller;
		}

		[Fact]
		public void FriendListSortsTenDigitIdsNewestLoginFirstAndTiesByTheId()
		{
			FriendListObject list = FriendScene().friend_list_object;

			// Login 200 comes first. The two at login 100 tie and are ordered by id: 2500000000
			// before 3000000001. Both ids are above int.MaxValue.
			list.CreateFriendList(new List<FriendData> { Friend("3000000001", 100), Friend("1234567890", 200), Friend("2500000000", 100) });

			Assert.Equal(new[] { "1234567890", "2500000000", "3000000001" }, list.friend_data_list.Select(f => f.friendId).ToArray());
			Assert.Equal(3, list.friend_list.item_object_list.Count);
		}

		[Fact]
		public void FriendListResortedByThePulldownAndTheSortButtonKeepsItsRows()
		{
			FriendController controller = FriendScene();
			FriendListObject list = controller.friend_list_object;
			// Both friends have 10 predictions. aki hits 5 and bea hits 0, so by hit rate aki
			// ("1") leads, while by login bea ("2", 200) leads.
			FriendData aki = Friend("1", 100), bea = Friend("2", 200);
			aki.friendInfo.totalPrediction = bea.friendInfo.totalPrediction = 10;
			aki.friendInfo.hittimes = 5;
			list.sort_type = (int)FriendListObject.SortType.kHitRate;
			list.CreateFriendList(new List<FriendData> { aki, bea });
			FriendState state = Make<FriendState>(null, false);
			Set(state, "controller_", controller);
			typeof(FriendState).GetProperty("owner").SetValue(state, state);
			Set(system_, "header_", Make<Header.Header>());
			state.SetState<FriendState.FriendListMainState>();

			// The pull-down's item 0 is the login sort: newest login first.
			typeof(FriendController).GetMethod("pulldown_yes", kAll).Invoke(controller, new object[] { 0 });
			// The rows themselves are reordered, not only the data list.
			Assert.Equal(new[] { "2", "1" }, list.friend_list.item_object_list.Select(p => p.Key.friendId).ToArray());

			// The sort button steps on to the hit-rate sort.
			controller.sort_button.button_.CallDelegate();
			// Under the hit-rate sort, aki's 5 of 10 beats bea's 0 of 10.
			Assert.Equal(new[] { "1", "2" }, list.friend_list.item_object_list.Select(p => p.Key.friendId).ToArray());
		}

		[Fact]
		public void FailedRejectGoesBackToTheListTheFriendWasIn()
		{
			FriendController controller = FriendScene();
			FriendListObject list = controller.friend_list_object;
			FriendState state = Make<FriendState>(null, false);
			Set(state, "controller_", controller);
			typeof(FriendState).GetProperty("owner").SetValue(state, state);

			// Each pass rejects a friend from a different list, and the error's OK must return to
			// that list's state.
			foreach (int list_type in new[] { 3, 4 })
			{
				Set(list.friend_list, "select_friend_data_", Friend("3000000001", 100, list_type));
				state.SetState<FriendState.FriendRejectState>();
				// The server refuses the reject; the state is handed its reply as the request would.
				typeof(FSM.StateMachine<FriendState>.StateModule).GetMethod("RequestCallBack", kAll).Invoke(state.mainState, new object[] { new BaseAPIResponse { code = 500 } });
				Popup.Popup popup = Get<Popup.Popup>(GameSystem.popup_manager, "popup_");
				// The error popup carries the server's code.
				Assert.Contains("500", Text(popup, "text_"));
				// In the prefab the OK button closes the popup it sits on.
				Set(Get<Popup.PopupButton>(popup, "ok_button_"), "popup_", popup);
				Get<Popup.PopupButton>(popup, "ok_button_").Click();

				// List type 3 returns to approval pending, and list type 4 returns to applying.
				Assert.IsType(list_type == 3 ? typeof(FriendState.FriendApprovalPendingState) : typeof(FriendState.FriendApplyingState), state.mainState);
			}
		}

		// ---- profile ----

		[Fact]
		public void ProfileIntroductionUpdatePostsTheTextWithoutAName()
		{
			using ApiServer api = Api(@"{""code"":0}");
			ProfileWindow window = Make<ProfileWindow>();
			string ended = null;
			// The keyboard stand-in closes at once with the text it opened with.
			window.StartEditProfile("Hello there", m => ended = m);
			RunUntil(() => ended != null);

			Assert.EndsWith("/user/updateInfo", Assert.Single(api.paths));
			LitJson.JsonData sent = api.Posted(0);
			Assert.Equal("Hello there", (string)sent["introduction"]);
			// Only the introduction is posted. An update without a name must not send a name key.
			Assert.False(sent.ContainsKey("name"));
			// The label breaks the text after its seventh character and ends each line with a
			// newline. The callback receives this wrapped form, not the posted text.
			Assert.Equal("Hello t\nhere\n", window.profile_label);
			Assert.Equal(window.profile_label, ended);
		}

		// ---- battle ----

		[Fact]
		public void BattleMpActionsTargetTheEnemyAsAPlayersAttackDoes()
		{
			AppGameData.temporary.arcana_battle_container = new ArcanaBattleContainer();
			ArcanaBattle_State_BattlePhase_Action phase = new ArcanaBattle_State_BattlePhase_Action();
			// What the simulator gives a party card's plain attack, which goes to the enemy (id 4).
			int attack = SimulateCommon.GetTargetType(0, new SkillData());

			// Both the action that does nothing and the MP recover for card 10001 must give their
			// first skill's first action the plain attack's target type and the enemy, id 4, as
			// their only target.
			foreach (BattleTurnActionStack stack in new[] { phase.SetPlayerNoneAction(), phase.SetPlayerMPrecoverAction(10001) })
			{
				BattleActionStack action = stack.skills[0].actions[0];
				Assert.Equal(attack, action.target_type);
				Assert.Equal(new List<int> { 4 }, action.targets);
			}
		}
	}
}

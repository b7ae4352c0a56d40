using System.Collections.Generic;
using Academy.Common;
using Academy.Shop;
using Academy.Story;
using Academy.UI;
using UnityEngine;
using Xunit;

namespace Academy.Tests
{
	/// <summary>
	/// A story effect's load and the shop's amethyst menu retry, on the set-up of SceneTests.
	/// </summary>
	public partial class SceneTests
	{
		[Fact]
		public void StoryEffectTheScriptCreatesFinishesLoading()
		{
			StoryEffectManager manager = Make<StoryEffectManager>(m =>
			{
				// The effect prefab carries its depth set; the scene holds the effect template.
				GameObject prefab = Child("prefab", m.transform);
				prefab.AddComponent<EffectDepthSet>();
				Set(m, "prefab_", prefab.AddComponent<StoryEffectObject>());
				Transform template = Child("story_effect_01", m.transform).transform;
				Child("body", template).AddComponent<Animator>();
				Set(m, "effects_", new List<Transform> { template });
			});

			StoryEffectObject effect = manager.CreateEffect("story_effect_01");
			RunFrames(2);

			Assert.False(effect.is_loading);
			Assert.True(effect.gameObject.activeSelf);
		}

		[Fact]
		public void AmethystMenuRetriedAfterAFailedBirthCheckLeavesTheShopButtonsTappable()
		{
			Set(system_, "header_", Make<Header.Header>());
			ButtonTemplate shop_button = Make<ButtonTemplate>();
			int requests = 0;
			using (ApiServer server = new ApiServer(request => ApiServer.Seal(requests++ == 0 ? "{\"code\":-1}" : "{\"code\":0}")))
			{
				GameConfig.SetSharedSecurityKey(ApiServer.kSharedKey);
				GameConfig.SetConnectServer(server.url, string.Empty, 0);
				ShopAmethystMenu menu = Make<ShopAmethystMenu>();
				ShopManager manager = Make<ShopManager>(null, false);
				// The menus the shop manager spawns from its prefabs.
				Set(manager, "print_again_menu_", Make<ShopPrintAgainMenu>(null, false));
				menu.Initialize(manager);

				menu.AmethystMenuView();
				RunUntil(() => Get<Popup.Popup>(GameSystem.popup_manager, "popup_") != null && PopupText().Contains("-1"));
				// The player taps the error popup's button, which asks again; the second answer has no
				// birthday yet, so the birthday input opens.
				Popup.Popup popup = Get<Popup.Popup>(GameSystem.popup_manager, "popup_");
				// In the prefab the OK button closes the popup it sits on.
				Set(Get<Popup.PopupButton>(popup, "ok_button_"), "popup_", popup);
				Get<Popup.PopupButton>(popup, "ok_button_").Click();
				RunUntil(() => Get<ButtonTemplate.DelegateFlag>(Get<AccountingAgePopup>(menu, "accounting_age_"), "cancel_") != null);

				Assert.Equal(1, shop_button.flag);
			}
		}
	}
}

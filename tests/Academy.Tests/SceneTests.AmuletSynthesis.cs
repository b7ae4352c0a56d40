/*
 * Two checks run on the SceneTests set-up. In the first, the local API server answers a synthesis
 * with code 500. The test closes the confirmation popup and then the error popup, and the player's
 * 1200 money must still be there. In the second, an equip is given to the shop's equip mix list,
 * and its first two status labels must use the PP and capture texts.
 */
using System.Collections.Generic;
using Academy.ArcanaBook;
using Xunit;

namespace Academy.Tests
{
	/// <summary>
	/// The amulet synthesis and the shop's equip mix list, on SceneTests's scene set-up.
	/// </summary>
	public partial class SceneTests
	{
		[Fact]
		public void SynthesisRefusedByTheServerKeepsThePlayersMoney()
		{
			using ApiServer api = Api(@"{""code"":500}");
			GameTextBank.GameTextList.Load(@"[{""scene"":""ArcanaBook"",""tag"":""-"",""text"":""""}]");
			Set(system_, "header_", Make<Header.Header>());
			GameSystem.user.item_data.money = 1200;
			SynthesisGarments synthesis = Make<SynthesisGarments>(s =>
			{
				Set(s, "item_list_", new List<ArcanaItemIconButton>());
				Get<UI.DecisionButton>(s, "synthesis_button_").gameObject.AddComponent<UnityEngine.BoxCollider>();
			});
			RunFrames(1);

			// The player taps synthesize and says yes; the server refuses and its error is closed.
			Get<UI.DecisionButton>(synthesis, "synthesis_button_").CallDelegate();
			Popup.Popup popup = Get<Popup.Popup>(GameSystem.popup_manager, "popup_");
			// Each popup's OK button is given the popup it sits on before it is clicked, so the
			// click can close it. This is done again for the error popup.
			Set(Get<Popup.PopupButton>(popup, "ok_button_"), "popup_", popup);
			Get<Popup.PopupButton>(popup, "ok_button_").Click();
			// A yes only counts as answered once a new popup shows the server's code 500.
			RunUntil(() => Get<Popup.Popup>(GameSystem.popup_manager, "popup_") != null && PopupText().Contains("500"));
			popup = Get<Popup.Popup>(GameSystem.popup_manager, "popup_");
			Set(Get<Popup.PopupButton>(popup, "ok_button_"), "popup_", popup);
			Get<Popup.PopupButton>(popup, "ok_button_").Click();

			Assert.Equal(1200, GameSystem.user.item_data.money);
		}

		[Fact]
		public void AnEquipWithoutAResultShowsItsPpAndArcanaCaptureRowsWithTheirOwnTexts()
		{
			GameTextBank.GameTextList.Load(@"[{""scene"":""Shop"",""tag"":""SHOP_COORDINATE_PARAM_03"",""text"":""luck {0}""},
{""scene"":""Shop"",""tag"":""SHOP_COORDINATE_PARAM_06"",""text"":""pp {0}""},{""scene"":""Shop"",""tag"":""SHOP_COORDINATE_PARAM_07"",""text"":""capture {0}""}]");
			Shop.EquipMixidList list = Make<Shop.EquipMixidList>();

			// The luck text is loaded, but this equip has no luck value. So the rows shown start
			// with PP and then capture, and label 0 is not luck.
			list.EquipDataSet(new API.UserEquipData { equipId = 1050001, name = "robe", addPp = 3, arcanaCaptureUp = 5 });

			UILabel[] labels = Get<UILabel[]>(list, "status_label_");
			Assert.Equal("pp 3", labels[0].text);
			Assert.Equal("capture 5", labels[1].text);
		}
	}
}

using Academy.UI;
using Xunit;

namespace Academy.Tests
{
	/// <summary>
	/// The prophecy push opt-in against a server that rejects the save, and the mutation effect of a
	/// major battle when its bundle is missing, on SceneTests's scene set-up.
	/// </summary>
	public partial class SceneTests
	{
		[Fact]
		public void TheProphecyPushOptInStopsResendingASaveTheServerKeepsRejecting()
		{
			Prophecy.ProphecyPopup popup = AnsweredProphecyPopup();
			using (Api(@"{""code"":0,""optionLoad"":{""bigArcanaPushNoticeFlag"":1,""openAnswerPushNoticeFlag"":0,""friendBigArcanaPushNoticeFlag"":2}}"))
			{
				API.OptionLoadAPI load = new API.OptionLoadAPI(system_);
				system_.StartCoroutine(load.RequestToPost());
				RunUntil(() => load.data != null);
			}
			popup.AnswerMoveEndPopup();
			RunFrames(30);

			// Code 20147 (no morning or afternoon time checked) comes back for the same settings each time.
			using ApiServer api = Api(@"{""code"":20147}");
			Get<ButtonTemplate>(Get<object>(popup, "push_state_param_"), "push_button_").CallDelegate();
			Get<ButtonTemplate>(Get<Prophecy.AnswerPopupChoices>(popup, "popup_button_"), "next_button_").CallDelegate();
			RunUntil(() => api.paths.Count > 2, 3);

			Assert.Equal(2, api.paths.Count);
			Assert.All(api.paths, path => Assert.EndsWith("/option/save", path));
			Assert.Equal(0, AppGameData.temporary.open_answer_push_notice_flag_);
		}

		[Fact]
		public void AMutationEffectWhoseBundleIsMissingStillLetsTheBattleGoOn()
		{
			Arcana.MutateEffect effect = Make<Arcana.MutateEffect>();
			bool created = false;
			effect.Create(3002, () => created = true);
			RunUntil(() => created, 5);

			Assert.True(created);
		}
	}
}

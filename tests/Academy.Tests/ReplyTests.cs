using Xunit;

namespace Academy.Tests
{
	/// <summary>
	/// Replies that the API classes apply themselves, through a local API server, on JobTestsA's
	/// set-up.
	/// </summary>
	public partial class JobTestsA
	{
		[Fact]
		public void AUserInfoReplyReachesTheUserAndTheHeader()
		{
			using ApiServer server = Api("{\"code\":0,\"user_info\":{\"name\":\"Mika\",\"level\":12,\"pp\":7,\"maxPp\":20,\"gold\":3400,\"amethyst\":55}," +
				"\"user_ranking_log\":{\"graduatingClass\":3,\"classRankIdPresent\":\"moon shard x1\"}}");
			Header.Header header = Make<Header.Header>();
			Set(system_, "header_", header);

			API.GetUserInfoAPI api = new API.GetUserInfoAPI(system_);
			system_.StartCoroutine(api.RequestToPost());
			RunUntil(() => api.data != null);
			RunFrames(60);

			Assert.EndsWith("/user/getInfo", Assert.Single(server.paths));
			Assert.Equal("Mika", Text(header, "name_label_"));
			Assert.Equal("12", Text(header, "level_label_"));
			Assert.Equal("7/20", Text(header, "pp_label_"));
			Assert.Equal("3400", Text(header, "money_label_"));
			Assert.Equal("55", Text(header, "amethyst_label_"));
			Assert.Equal(3400, GameSystem.user.item_data.money);
			// The class-change popup of the next my room reads the ranking log.
			Assert.Equal("moon shard x1", AppGameData.temporary.ranking_log_data.classRankIdPresent);
		}
	}
}

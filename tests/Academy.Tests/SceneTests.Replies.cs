/*
 * Two SceneTests facts drive API classes against a local ApiServer that answers every request with
 * one sealed reply, and check the state those classes write for themselves. The first posts a user
 * info request and reads the header labels, the user's money and the ranking log. The second runs
 * the arcana manager's friend major start twice, first accepted and then refused with code 30022.
 * Each test points GameConfig at the server through Api, starts the request as a coroutine on
 * system_, and pumps frames with RunUntil until the result shows.
 */
using System.Collections.Generic;
using Xunit;

namespace Academy.Tests
{
	/// <summary>
	/// Replies that the API classes apply themselves, through a local API server, on SceneTests's
	/// set-up.
	/// </summary>
	public partial class SceneTests
	{
		[Fact]
		public void AUserInfoReplyReachesTheUserAndTheHeader()
		{
			using ApiServer server = Api("{\"code\":0,\"user_info\":{\"name\":\"Mika\",\"level\":12,\"pp\":7,\"maxPp\":20,\"gold\":3400,\"amethyst\":55}," +
				"\"user_ranking_log\":{\"graduatingClass\":3,\"classRankIdPresent\":\"moon shard x1\"}}");
			Header.Header header = Make<Header.Header>();
			// The header is installed before the request so the reply has a header to fill.
			Set(system_, "header_", header);

			API.GetUserInfoAPI api = new API.GetUserInfoAPI(system_);
			system_.StartCoroutine(api.RequestToPost());
			RunUntil(() => api.data != null);
			// The data arriving does not end the test; these extra frames give the header time to
			// show the values.
			RunFrames(60);

			Assert.EndsWith("/user/getInfo", Assert.Single(server.paths));
			Assert.Equal("Mika", Text(header, "name_label_"));
			Assert.Equal("12", Text(header, "level_label_"));
			// The label is pp over maxPp from the reply, 7 and 20.
			Assert.Equal("7/20", Text(header, "pp_label_"));
			Assert.Equal("3400", Text(header, "money_label_"));
			Assert.Equal("55", Text(header, "amethyst_label_"));
			Assert.Equal(3400, GameSystem.user.item_data.money);
			// The class-change popup of the next my room reads the ranking log.
			Assert.Equal("moon shard x1", AppGameData.temporary.ranking_log_data.classRankIdPresent);
		}

		[Fact]
		public void AFriendMajorStartIsSetUpAsAFriendBattle()
		{
			// Major arcana 300 in suit slot 1 and its other form 301, neither held yet.
			Temporary temporary = AppGameData.temporary;
			temporary.arcana_data = new List<Arcana.BattleArcanaData> { new Arcana.BattleArcanaData { id = 300, suit = 1, rank = 9 }, new Arcana.BattleArcanaData { id = 301, suit = 1, rank = 10 } };
			temporary.arcana_suit_data = new List<GameData.SuitData> { new GameData.SuitData { id = 1, suit = 100, number = 1 } };
			// Both lists start with two empty slots, marked by arcanaId -1, so the test can tell
			// which slot the start fills.
			temporary.major_arcana_list = new List<API.BigArcanaData> { new API.BigArcanaData { arcanaId = -1 }, new API.BigArcanaData { arcanaId = -1 } };
			temporary.sp_major_arcana_list = new List<API.BigArcanaData> { new API.BigArcanaData { arcanaId = -1 }, new API.BigArcanaData { arcanaId = -1 } };
			temporary.arcana_battle_container = new GameData.ArcanaBattleContainer();
			Set(system_, "arcana_manager_", new Arcana.ArcanaDataManager());
			typeof(GameSystem).GetProperty("major_arcana_arert").SetValue(system_, Make<MajorArcanaAlert>(null, false));

			using (ApiServer server = Api("{\"code\":0,\"weekId\":5,\"token\":\"t\",\"arcana\":{\"id\":9,\"arcanaId\":300,\"type\":2,\"hp\":3000,\"maxHp\":3000,\"actionCount\":\"1\",\"skills\":[1]}," +
				"\"barrier\":{\"id\":1,\"hp\":10,\"maxHp\":10}}"))
			{
				system_.StartCoroutine(GameSystem.arcana_manager.LoadFriendMajorData(ArcanaBattle.BattleSelect.FriendMajorCheckItemPopup.RoomType.Create, false, "sample", 0));
				RunUntil(() => temporary.battle_friendMajorBattle == 1);
				Assert.EndsWith("/battle/friendMajorStart", Assert.Single(server.paths));
			}

			Assert.True(GameSystem.user.user_info.opend_major_info);
			// Arcana 300 fills slot 1 of the normal list only, and the special list keeps -1.
			Assert.Equal(300, temporary.major_arcana_list[1].arcanaId);
			Assert.Equal(-1, temporary.sp_major_arcana_list[1].arcanaId);
			// A refused start leaves no friend battle behind.
			using (Api("{\"code\":30022}"))
			{
				system_.StartCoroutine(GameSystem.arcana_manager.LoadFriendMajorData(ArcanaBattle.BattleSelect.FriendMajorCheckItemPopup.RoomType.In, false, "sample", 0));
				RunUntil(() => GameSystem.arcana_manager.error_code == 30022);
			}
			// The flag was 1 after the accepted start, so this 0 shows that the refused start
			// cleared it.
			Assert.Equal(0, temporary.battle_friendMajorBattle);
		}
	}
}

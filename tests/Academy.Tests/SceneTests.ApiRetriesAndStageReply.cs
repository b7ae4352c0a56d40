/*
 * Tests two API paths on SceneTests' coroutine set-up. GetUserInfoAPI gets a retry code, sends
 * once more, and then ends with error -1 when the server gives no reply. BattleStage's stage load
 * uses maxHp when a major arcana's hp is 0. Each test starts coroutines on system_ and runs frames
 * until a flag or reply shows the work is done.
 */
using System.Collections;
using System.Collections.Generic;
using Academy.ArcanaBattle;
using Xunit;

namespace Academy.Tests
{
	/// <summary>
	/// API retries and a major arcana's stage reply, on SceneTests's set-up.
	/// </summary>
	public partial class SceneTests
	{
		[Fact]
		public void AnHttpErrorAfterARetryCodeEndsTheRequest()
		{
			// The server asks for a retry once and then fails.
			int replies = 0;
			// The first request gets a sealed retry code (10006); every later one gets a null
			// reply from the server.
			using (ApiServer server = new ApiServer(request => ++replies == 1 ? ApiServer.Seal("{\"code\":10006}") : null))
			{
				GameConfig.SetSharedSecurityKey(ApiServer.kSharedKey);
				GameConfig.SetConnectServer(server.url, string.Empty, 0);
				API.GetUserInfoAPI api = new API.GetUserInfoAPI(system_);
				bool done = false;
				system_.StartCoroutine(Await(api.RequestToPost(), () => done = true));
				RunUntil(() => done, 10);

				Assert.True(done);
				// Two requests: the first and a single retry. The failure sends no third.
				Assert.Equal(2, server.paths.Count);
				// -1 is the error code after the failed second request.
				Assert.Equal(-1, api.GetErrorCode());
			}
		}

		/// <summary>
		/// Waits for in_job to finish as a nested coroutine, then runs in_then, so the caller can
		/// poll a flag.
		/// </summary>
		IEnumerator Await(IEnumerator in_job, System.Action in_then)
		{
			yield return system_.StartCoroutine(in_job);
			in_then();
		}

		[Fact]
		public void AFreshMajorArcanaFromTheStageListStartsAtFullHp()
		{
			// Major arcana 300 in suit slot 1; hp 0 marks one nobody has fought yet.
			Temporary temporary = AppGameData.temporary;
			temporary.arcana_data = new List<Arcana.BattleArcanaData> { new Arcana.BattleArcanaData { id = 300, suit = 1, rank = 9 }, new Arcana.BattleArcanaData { id = 301, suit = 1, rank = 10 } };
			temporary.arcana_suit_data = new List<GameData.SuitData> { new GameData.SuitData { id = 1, suit = 100, number = 1 } };
			temporary.arcana_battle_container = new GameData.ArcanaBattleContainer();
			Set(system_, "arcana_manager_", new Arcana.ArcanaDataManager());
			BattleStage stage = Make<BattleStage>();

			using (Api("{\"code\":0,\"getStageResponse\":{\"arcana\":{\"id\":9,\"arcanaId\":300,\"type\":2,\"hp\":0,\"maxHp\":3000,\"actionCount\":\"1\",\"skills\":[1]}," +
				"\"barrier\":{\"id\":1,\"hp\":10,\"maxHp\":10},\"stageList\":[]}}"))
			{
				system_.StartCoroutine(stage.loadStageData(0, false));
				// getList turns non-null only once the stage reply has been handled.
				RunUntil(() => stage.getList() != null);
			}

			Assert.Equal(0, stage.getErrorCode());
			GameData.ArcanaBattleContainer container = AppGameData.temporary.arcana_battle_container;
			// The reply's hp is 0, so both values take maxHp, 3000.
			Assert.Equal(3000, container.battle_environment.enemy_hp);
			Assert.Equal(3000, container.battle_enemy.hp);
		}
	}
}

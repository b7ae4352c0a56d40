using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Academy.Common;
using UnityEngine;
using Xunit;

namespace Academy.Tests
{
	/// <summary>
	/// Replies that the API classes apply themselves, through a local API server.
	/// </summary>
	public class ReplyTests
	{
		[Fact]
		public void AUserInfoReplyReachesTheUserAndTheHeader()
		{
			using (ApiServer server = new ApiServer(request => ApiServer.Seal(
				"{\"code\":0,\"user_info\":{\"name\":\"Mika\",\"level\":12,\"pp\":7,\"maxPp\":20,\"gold\":3400,\"amethyst\":55}," +
				"\"user_ranking_log\":{\"graduatingClass\":3,\"classRankIdPresent\":\"moon shard x1\"}}")))
			{
				if (AppGameData.instance == null) new GameObject("AppGameData").AddComponent<AppGameData>().Initialize();
				AppGameData.instance.temporary_ = new Temporary();
				typeof(GameConfig).GetProperty("game_config_data").SetValue(null, new GameConfigData());
				GameConfig.SetSharedSecurityKey(ApiServer.kSharedKey);
				GameConfig.SetConnectServer(server.url, string.Empty, 0);

				GameSystem system = new GameObject("GameSystem").AddComponent<GameSystem>();
				typeof(GameSystem).GetField("instance_", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, system);
				GameObject loading = new GameObject("SceneManager");
				SceneManager scenes = loading.AddComponent<SceneManager>();
				BattleWorld.SetField(scenes, "loading_text_", loading.AddComponent<LoadingText>());
				BattleWorld.SetField(scenes, "loading_icon", new GameObject("LoadingIcon"));
				Header.Header header = new GameObject("Header").AddComponent<Header.Header>();
				Dictionary<string, UILabel> labels = new Dictionary<string, UILabel>();
				foreach (string label in new[] { "level", "name", "pp", "pp_time", "money", "amethyst" })
				{
					labels[label] = header.gameObject.AddComponent<UILabel>();
					BattleWorld.SetField(header, label + "_label_", labels[label]);
				}
				foreach (object[] field in new[] { new object[] { "user_", new UserParameter() }, new object[] { "debug_command_", new GameSystem.DebugCommand() },
					new object[] { "scene_manager_", scenes }, new object[] { "header_", header } })
				{
					BattleWorld.SetField(system, (string)field[0], field[1]);
				}

				API.GetUserInfoAPI api = new API.GetUserInfoAPI(system);
				system.StartCoroutine(api.RequestToPost());
				DateTime end = DateTime.Now.AddSeconds(20);
				while (api.data == null && DateTime.Now < end)
				{
					EngineLoop.RunFrame();
					Thread.Sleep(1);
				}
				for (int i = 0; i < 60; i++) EngineLoop.RunFrame();

				Assert.EndsWith("/user/getInfo", Assert.Single(server.paths));
				Assert.Equal("Mika", labels["name"].text);
				Assert.Equal("12", labels["level"].text);
				Assert.Equal("7/20", labels["pp"].text);
				Assert.Equal("3400", labels["money"].text);
				Assert.Equal("55", labels["amethyst"].text);
				Assert.Equal(3400, GameSystem.user.item_data.money);
				// The class-change popup of the next my room reads the ranking log.
				Assert.Equal("moon shard x1", AppGameData.temporary.ranking_log_data.classRankIdPresent);

				foreach (GameObject root in new[] { system.gameObject, loading, header.gameObject }) UnityEngine.Object.DestroyImmediate(root);
			}
		}
	}
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Academy.Title;
using Academy.UI;
using UnityEngine;
using Xunit;

namespace Academy.Tests
{
	/// <summary>
	/// The title's resource download, the options save and the prophecy push opt-in, against the
	/// local API server, on SceneTests's scene set-up.
	/// </summary>
	public partial class SceneTests
	{
		/// <summary>Points the game at an API server that answers every request with in_reply, sealed.</summary>
		static ApiServer Api(string in_reply, string in_cdn = "")
		{
			ApiServer api = new ApiServer(request => ApiServer.Seal(in_reply));
			GameConfig.SetSharedSecurityKey(ApiServer.kSharedKey);
			GameConfig.SetConnectServer(api.url, in_cdn, 0);
			return api;
		}

		static void RunUntil(Func<bool> in_done, int in_seconds = 20)
		{
			DateTime end = DateTime.Now.AddSeconds(in_seconds);
			while (!in_done() && DateTime.Now < end)
			{
				EngineLoop.RunFrame();
				Thread.Sleep(1);
			}
		}

		// ---- title ----

		/// <summary>A CDN on 127.0.0.1 that serves the given files by path, a byte a char, and 404 for others.</summary>
		sealed class Cdn : IDisposable
		{
			public readonly string url;
			readonly HttpListener listener_ = new HttpListener();

			public Cdn(Dictionary<string, string> in_files)
			{
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
				listener_.Prefixes.Add(url + "/");
				listener_.Start();
				new Thread(() =>
				{
					try
					{
						while (true)
						{
							HttpListenerContext context = listener_.GetContext();
							string body;
							context.Response.StatusCode = in_files.TryGetValue(context.Request.Url.PathAndQuery, out body) ? 200 : 404;
							byte[] bytes = Encoding.Latin1.GetBytes(body ?? string.Empty);
							context.Response.OutputStream.Write(bytes, 0, bytes.Length);
							context.Response.Close();
						}
					}
					catch (Exception) { }
				}) { IsBackground = true }.Start();
			}

			public void Dispose() { listener_.Close(); }
		}

		[Fact]
		public void TitleDownloadInstallsEachFileOfTheMasterDataListFromTheCdn()
		{
			// After the install the title reads its five bind rules, each a comma list sealed with its
			// entry's key; empty lists here.
			Encryption.AES aes = new Encryption.AES();
			aes.SetAesKey("0123456789abcdef", "fedcba9876543210");
			Dictionary<string, string> files = new Dictionary<string, string> { { "/a.cpk?2", "first" }, { "/sub/b.cpk?5", "second" } };
			string rules = string.Empty;
			foreach (string rule in new[] { "rule_avatar", "rule_bustup", "rule_arcana", "rule_sound", "rule_texture" })
			{
				files.Add("/" + rule + "?0", Encoding.Latin1.GetString(aes.EncryptToByte(string.Empty)));
				rules += @",{""file_name"":""" + rule + @""",""init_vector"":""0123456789abcdef"",""pass_key"":""fedcba9876543210""}";
			}
			using Cdn cdn = new Cdn(files);
			using ApiServer api = Api(@"{""code"":0,""androidResVer"":9,""resource"":[
{""file_name"":""a.cpk"",""version"":2,""os"":0,""size"":5},{""file_name"":""sub/b.cpk"",""version"":5,""os"":0,""size"":6}" + rules + "]}", cdn.url);
			GameConfig.game_config_data.resourceCode = "0123456789abcdef0123456789abcdef";
			Make<DownloadManager>();
			TitleState title = Title();
			RunUntil(() => title.mainState is TitleState.MainState);

			// The native session's success goes on to the download; the test starts it there.
			title.SetState<TitleState.DownloadState>();
			RunUntil(() => Get<UISprite>(title, "touch_icon_").gameObject.activeSelf);

			Assert.IsType<TitleState.DownloadState>(title.mainState);
			Assert.Equal("first", File.ReadAllText(Path.Combine(CRI.BindModule.installTargetPath, "a.cpk")));
			Assert.Equal("second", File.ReadAllText(Path.Combine(CRI.BindModule.installTargetPath, "sub/b.cpk")));
			Assert.False(Get<UIProgressBar>(title, "progress_bar_").gameObject.activeSelf);
			RunUntil(() => GameConfig.game_config_data.resVer == 9);
			Assert.Equal(9L, GameConfig.game_config_data.resVer);
		}

		// ---- options ----

		[Fact]
		public void OptionsLoadedAndSavedFromTheOtherScreenReturnToItsMenu()
		{
			using ApiServer api = Api(@"{""code"":0,""optionLoad"":{""bigArcanaPushNoticeFlag"":1,""friendBigArcanaPushNoticeFlag"":2,
""scheduleList"":[{""id"":3,""startAppearTime"":100,""endAppearTime"":200,""checkFlag"":true}]}}");
			Set(GameSystem.instance, "header_", Make<Header.Header>());
			Set(GameSystem.instance, "launcher_", Make<Launcher.Launcher>());
			GameTextBank.GameTextList.Load(@"[{""scene"":""Other"",""tag"":""-"",""text"":""""}]");
			// The screen's start loads its textures and the my room data; the test opens the options
			// at once. The menu slides between two points and its toggles are tapped through colliders.
			Other.OtherState other = Make<Other.OtherState>(o =>
			{
				o.enabled = false;
				Common.MoveCurveAnimation slide = Get<Other.OptionMenu>(o, "option_menu_").move_animation;
				Set(slide, "animation_", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.1f, 1f)));
				Set(slide, "point_list_", new List<Vector3> { new Vector3(0f, -900f, 0f), Vector3.zero });
				foreach (UIToggle toggle in o.GetComponentsInChildren<UIToggle>(true)) toggle.gameObject.AddComponent<BoxCollider>();
			});
			Set(other, "controller", Make<Other.OtherController>(null, false));
			other.SetState<Other.OtherState.OptionLoadConnectionState>();
			RunUntil(() => other.mainState is Other.OtherState.OptionState);
			Assert.Equal(2, AppGameData.temporary.option_setting_.friendBigArcanaPushNoticeFlag);

			Get<DecisionButton>(Get<Other.OptionMenu>(other, "option_menu_"), "select_button_").CallDelegate();
			RunUntil(() => other.mainState is Other.OtherState.MainState);

			Assert.IsType<Other.OtherState.MainState>(other.mainState);
			Assert.EndsWith("/option/save", api.paths[api.paths.Count - 1]);
			Assert.False(Get<GameObject>(GameSystem.scene_manager, "loading_icon").activeSelf);
			Assert.Equal(3, AppGameData.temporary.option_setting_.scheduleList[0].id);
		}

		/// <summary>The answered popup as the prophecy scene shows it; its character slides in before the layout.</summary>
		Prophecy.ProphecyPopup AnsweredProphecyPopup()
		{
			GameTextBank.GameTextList.Load(@"[{""scene"":""Prophecy"",""tag"":""-"",""text"":""""},{""scene"":""Battle"",""tag"":""-"",""text"":""""},
{""scene"":""Twitter"",""tag"":""-"",""text"":""""},{""scene"":""LINE"",""tag"":""-"",""text"":""""},{""scene"":""Facebook"",""tag"":""-"",""text"":""""}]");
			CRI.AtomAudioPlayer.SetSoundData(kCues, @"[{""sheet_name"":""PROPHECY_BATTLE_LIGHT"",""cue_name"":""bell""}]", "[]");
			AppGameData.temporary.select_prophecy_data = new GameData.ProphecyData();
			Prophecy.ProphecyManager manager = Make<Prophecy.ProphecyManager>(null, false);
			typeof(Common.ManagerBase<Prophecy.ProphecyController>).GetProperty("scene_controller_").SetValue(manager, Make<Prophecy.ProphecyController>(null, false));
			return Make<Prophecy.ProphecyPopup>(p =>
			{
				Set(p, "manager_", manager);
				Set(p, "answer_data_", new List<GameData.ProphecyAnswerData> { new GameData.ProphecyAnswerData { answer_word = "yes" } });
				// The answer's effect, which the scene makes hidden from its effect bundle.
				GameObject effect = Child("effect", p.transform);
				effect.SetActive(false);
				Set(Get<Prophecy.SelectAnswer>(p, "select_answer_"), "answer_view_eff_obj_", effect);
				Set(p.jyan_popup.jyan_move, "animation_", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.1f, 1f)));
				Set(p.jyan_popup.jyan_move, "point_list_", new List<Vector3> { Vector3.zero, Vector3.one });
			});
		}

		[Fact]
		public void TheProphecyPushOptInResendsTheNotificationSettingsOfTheOptionLoad()
		{
			Prophecy.ProphecyPopup popup = AnsweredProphecyPopup();
			object push = Get<object>(popup, "push_state_param_");
			// The scene's End state shows the popup once the answer has moved, after an option load of the given answer-notice flag.
			ApiServer Answered(string in_open_answer)
			{
				ApiServer server = Api(@"{""code"":0,""optionLoad"":{""bigArcanaPushNoticeFlag"":1,""openAnswerPushNoticeFlag"":" + in_open_answer + @",""friendBigArcanaPushNoticeFlag"":2}}");
				API.OptionLoadAPI load = new API.OptionLoadAPI(system_);
				system_.StartCoroutine(load.RequestToPost());
				RunUntil(() => load.data != null);
				popup.AnswerMoveEndPopup();
				RunFrames(30);
				return server;
			}

			// A player who already takes the answer notices is not asked again.
			using (Answered("1")) Assert.False(Shown(push, "push_obj_"));
			using ApiServer api = Answered("0");
			Assert.True(Shown(push, "push_obj_"));
			Get<ButtonTemplate>(push, "push_button_").CallDelegate();
			Get<ButtonTemplate>(Get<Prophecy.AnswerPopupChoices>(popup, "popup_button_"), "next_button_").CallDelegate();
			RunUntil(() => api.paths.Count > 1);

			Assert.EndsWith("/option/save", api.paths[1]);
			LitJson.JsonData post = api.Posted(1);
			Assert.Equal(new[] { 1, 1, 2 }, new[] { (int)post["bigArcanaPushNoticeFlag"], (int)post["openAnswerPushNoticeFlag"], (int)post["friendBigArcanaPushNoticeFlag"] });
		}
	}
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Academy.GameData;
using Academy.Story;
using Xunit;

namespace Academy.Tests
{
	/// <summary>
	/// The story, answer, prophecy, prophecy list, book shelf, summon and special
	/// event screens, each through the screen's own code.
	/// </summary>
	public class ScreenScriptTests
	{
		#region set-up
		const BindingFlags kAll = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;

		static FieldInfo Field(Type type, string name)
		{
			for (; type != null; type = type.BaseType)
				if (type.GetField(name, kAll) != null) return type.GetField(name, kAll);
			throw new MissingFieldException(name);
		}

		/// <summary>Sets fields by (name, value) pairs, as a prefab holds them.</summary>
		static void Set(object target, params object[] fields)
		{
			for (int i = 0; i < fields.Length; i += 2) Field(target.GetType(), (string)fields[i]).SetValue(target, fields[i + 1]);
		}
		static T Get<T>(object target, string name) { return (T)Field(target.GetType(), name).GetValue(target); }
		static object Call(object target, string name, params object[] args) { return target.GetType().GetMethod(name, kAll).Invoke(target, args); }

		static void RunUntil(Func<bool> done, int max_frames) { for (int i = 0; i < max_frames && !done(); i++) EngineLoop.RunFrame(); }

		/// <summary>
		/// Adds T on a new child of parent with its serialized fields; under an inactive parent it
		/// wakes when the parent is activated.
		/// </summary>
		static T Part<T>(GameObject parent, params object[] fields) where T : Component
		{
			GameObject go = new GameObject(typeof(T).Name);
			go.transform.parent = parent.transform;
			T part = go.AddComponent<T>();
			Set(part, fields);
			return part;
		}

		/// <summary>
		/// The system objects the screens reach and a fresh user: id 7, a boy named Ren.
		/// </summary>
		static void MakeSystem()
		{
			if (AppGameData.instance == null) new GameObject("AppGameData").AddComponent<AppGameData>().Initialize();
			AppGameData.instance.temporary_ = new Temporary();
			if (!CRI.AtomAudioPlayer.isInit) CRI.AtomAudioPlayer._registerAcf(null, "academy.acf");
			// The key the first start makes for the game's own encrypted files.
			if (!GameConfig.IsResourceKey()) GameConfig.game_config_data.resourceCode = "0123456789abcdef0123456789abcdef";
			GameSystem system = new GameObject("GameSystem").AddComponent<GameSystem>();
			Field(typeof(GameSystem), "instance_").SetValue(null, system);
			var user = new Common.UserParameter();
			user.fix_data.name = user.parameter.user_name = "Ren";
			user.parameter.user_id = 7;
			user.parameter.sex = 1;
			var fade = system.gameObject.AddComponent<UI.FadeController>();
			fade.enabled = false;
			Set(system, "user_", user, "debug_command_", new GameSystem.DebugCommand(), "fade_controller_", fade,
				"button_controller_", system.gameObject.AddComponent<UI.ButtonController>());
		}
		#endregion

		#region story
		/// <summary>
		/// The story screen, set up with the root script the test writes (it adds Adv:SetSealStoryRate).
		/// </summary>
		class StoryScene
		{
			public StoryController ctrl;
			public StoryManager manager;
			public AdvLuaController lua;
			public UILabel name, text, rate;
			public StoryChoiceController choice;
			public List<StoryChoiceController.ChoiceItem> items = new List<StoryChoiceController.ChoiceItem>();

			public StoryScene(int auto_speed)
			{
				MakeSystem();
				AppGameData.temporary.story_auto_speed_ = auto_speed;
				string root_script = Path.Combine(CRI.BindModule.installTargetPath, "lua", "Adv", "_adv_root.lua");
				Directory.CreateDirectory(Path.GetDirectoryName(root_script));
				File.WriteAllText(root_script, "Adv = {}\nfunction Adv:SetSealStoryRate(seal) " +
					"CSharp.AdvLuaController.GetController():GetTextWindow():SetSealStoryRate(seal) end\n");

				GameObject root = new GameObject("Story");
				root.SetActive(false);
				GameObject Child(string child_name) { var go = new GameObject(child_name); go.transform.parent = root.transform; return go; }
				ctrl = root.AddComponent<StoryController>();
				name = Part<UILabel>(root);
				text = Part<UILabel>(root);
				rate = Part<UILabel>(root);
				for (int i = 0; i < 2; i++)
					items.Add(new StoryChoiceController.ChoiceItem { button = Part<StoryButtonTemplate>(root), label = Part<UILabel>(root) });
				choice = Part<StoryChoiceController>(root, "root_", Child("choices"), "items_", items);
				var auto = Part<StoryAutoButton>(root, "button_", Part<StoryButtonTemplate>(root), "sprite_", Part<UISprite>(root), "rate_label_", rate);
				var window = Part<TextWindow>(root, "root_", Child("window"), "name_label_", name, "text_label_", text,
					"back_log_", Part<StoryBackLog>(root, "root_", Child("log")), "auto_button_", auto, "scene_controller_", ctrl);
				lua = Part<AdvLuaController>(root, "text_window_", window, "choice_controller_", choice);
				manager = Part<StoryManager>(root,
					"effect_manager_", Part<StoryEffectManager>(root, "effect_parent_", Child("effects").transform, "effects_", new List<Transform>()),
					"picture_manager_", Part<StoryPictureManager>(root, "picture_parent_", Child("pictures").transform));
				Set(ctrl, "manager_", manager, "lua_controller_", lua, "text_window_", window, "auto_button_", auto,
					"choice_controller_", choice, "text_input_system_", Part<StoryTextInput>(root, "root_", Child("input")),
					"return_button_", Part<StoryButtonTemplate>(root), "main_camera_", Child("camera"), "scroll_", Child("scroll").transform,
					"back_transform_", Child("back").transform, "characters_root_transform_", Child("characters").transform);
				root.SetActive(true);

				ctrl.Initialize();
				ctrl.StartCoroutine(lua.SetupCoroutine());
				RunUntil(() => lua.is_completed, 10);
			}

			/// <summary>
			/// Plays a script as the story does once the episode is downloaded: the file is in the
			/// install folder and listed among the episode's resources.
			/// </summary>
			public void Play(string path, string script, params object[] arguments)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(CRI.BindModule.installTargetPath, path)));
				File.WriteAllText(Path.Combine(CRI.BindModule.installTargetPath, path), script);
				Get<Dictionary<string, ResourceManager.ResourceCode>>(manager, "resource_code_list_")[path] =
					new ResourceManager.ResourceCode(path, 1, null, null, false, 0, 0);
				lua.PlayLua(CRI.BindModule.installTargetPath, path, arguments);
			}
		}

		[Fact]
		public void StoryScriptReachesTheWindowAndTheStoryThroughTheLuaGlue()
		{
			var scene = new StoryScene(2);
			GameSystem.user.story_data.chapters_info_.Add(new API.Chapter { id = 1, storys = new List<API.Episode> {
				new API.Episode { id = 2, status = 1 }, new API.Episode { id = 3, status = 0 } } });
			// Resumed at the second page.
			scene.lua.text_window.current_text_index = 1;

			scene.Play("story/event/01/story_event_01_02.lua",
				"local chapter, part = ...\n" +
				"local adv = CSharp.AdvLuaController.GetController()\n" +
				"local win = adv:GetTextWindow()\n" +
				"adv:ResaveOpenStory(chapter - 1, part + 1) adv:ResaveOpenStory(chapter - 1, part + 1)\n" +
				"adv:ResaveOpenStory(chapter - 1, part)\n" +
				"-- win:SetText('commented<tap>')\n" +
				"--[[ win:SetText('commented<tap>')\n--]]\n" +
				"Adv:SetSealStoryRate(true)\n" +
				"win:SetText('Sealed<tap>') while win:IsBusy() do coroutine.yield() end\n" +
				"Adv:SetSealStoryRate(false)\n" +
				"win:SetName('Sarah')\n" +
				"win:SetText('Morning, <Player>, <1:sir.><2:madam!<tap>><tap>Ready?<tap>') while win:IsBusy() do coroutine.yield() end\n" +
				"adv:AddChoiceItem('Yes', 1) adv:AddChoiceItem('No', 2) adv:SetupChoice()\n" +
				"while adv:IsBusyChoice() do coroutine.yield() end\n" +
				"win:SetName('picked ' .. adv:GetChoiceResult())\n" +
				"win:SetText('Bye<tap>') while win:IsBusy() do coroutine.yield() end\n",
				1, 2);
			RunUntil(() => scene.choice.is_busy, 2000);

			// Three pages count: comments go, the sealed page and the girl's lines don't count.
			Assert.Equal(3, scene.lua.max_tap_counter);
			Assert.Equal("33%", scene.rate.text);
			Assert.Equal("Ready?", scene.text.text);
			Assert.Equal(new[] { "Sealed", "Sarah\nMorning, Ren, sir.", "Sarah\nReady?" }, scene.lua.text_window.back_log.list);
			// Only the unopened next story is queued for opening, once.
			var release = Assert.Single(scene.ctrl.release_story_list);
			Assert.Equal((1, 3), (release.chapter, release.story));
			Assert.Equal(new[] { "Yes", "No" }, scene.items.Select(i => i.label.text));

			// The reader taps "No": the script goes on with its value, which is kept for a resume.
			scene.items[1].button.gameObject.SendMessage("OnClick");
			RunUntil(() => scene.name.text != "Sarah", 5);
			Assert.Equal("picked 2", scene.name.text);
			Assert.Equal(new List<int> { 2 }, scene.manager.select_list);
			UnityEngine.Object.DestroyImmediate(scene.ctrl.gameObject);
		}

		[Fact]
		public void ResumedStoryPassesTheSavedPagesAndReplaysTheSavedChoice()
		{
			var scene = new StoryScene(0);
			scene.manager.continue_text_index = 3;
			scene.manager.select_list.Add(2);

			scene.Play("story_resume.lua",
				"local adv = CSharp.AdvLuaController.GetController()\n" +
				"local win = adv:GetTextWindow()\n" +
				"win:SetText('a<tap>b<tap>') while win:IsBusy() do coroutine.yield() end\n" +
				"adv:AddChoiceItem('Left', 1) adv:AddChoiceItem('Right', 2) adv:SetupChoice()\n" +
				"while adv:IsBusyChoice() do coroutine.yield() end\n" +
				"win:SetName('saved ' .. adv:GetChoiceResult())\n" +
				"win:SetText('c<tap>') while win:IsBusy() do coroutine.yield() end\n");
			RunUntil(() => scene.text.text == "c", 100);

			// The saved pages passed at once and the choice was never shown.
			Assert.Equal(new[] { "a", "b", "saved 2\nc" }, scene.lua.text_window.back_log.list);
			Assert.Equal(new[] { "", "" }, scene.items.Select(i => i.label.text));
			Assert.Equal(1, scene.manager.continue_choice_index);
			// From the first unsaved page on, the story waits for the reader again.
			Assert.Equal(0, scene.manager.continue_text_index);
			Assert.True(scene.lua.text_window.is_busy);
			Assert.Equal(2, scene.lua.text_window.current_text_index);
			UnityEngine.Object.DestroyImmediate(scene.ctrl.gameObject);
		}
		#endregion

		#region answers
		static API.UserAnsList Bet(int number, int bet, int free_ride_to = 0) =>
			new API.UserAnsList { userId = 7, number = number, bet = bet, freeRideTo = free_ride_to };

		/// <summary>
		/// The answer screen once its state has stored the result reply: choices 1 to 3, 2 correct.
		/// </summary>
		static Answer.AnswerController AnswerFor(params API.UserAnsList[] bets)
		{
			MakeSystem();
			AppGameData.temporary.prediction_answer_data = new API.PredictionAnswerList { prediction = new API.AnswerData {
				user_info = new API.UserInformation { exp = 30 },
				answerList = new List<API.OldAnswerList> { new API.OldAnswerList { number = 1, text = "Sun\\nrises" },
					new API.OldAnswerList { number = 2, text = "Rain" }, new API.OldAnswerList { number = 3, text = "Snow" } },
				correctList = new List<API.CorrectList> { new API.CorrectList { number = 2 } },
				userAnsList = bets.ToList(), friend = new List<API.FriendData>() } };
			var answer = new GameObject("Answer").AddComponent<Answer.AnswerController>();
			answer.MyRoomAnswerDataSet();
			return answer;
		}

		[Fact]
		public void AnswerResultMarksTheHitAndTheMissedBetsFromTheReply()
		{
			var answer = AnswerFor(Bet(1, 100), Bet(2, 50), Bet(2, 10, 12));

			Assert.Equal("Sun\nrises", answer.GetAnswerData()[0].answer_word);
			Assert.Equal(2, answer.GetAnswerData()[1].answer_data_.Count);
			Assert.True(answer.AnswerHitCheck());
			Assert.Equal(new List<int> { 1 }, answer.AnswerHitNumber());
			Assert.Equal(new List<int> { 0 }, answer.AnswerMissNumber());
			Assert.Equal(30, answer.GetAnswerExp());
			// A hit is never a hard prophecy; a miss on the user's own stake is, bets riding on a friend are not.
			Assert.False(answer.TransClanCheck());
			Assert.True(AnswerFor(Bet(1, 100), Bet(3, 20)).TransClanCheck());
			Assert.False(AnswerFor(Bet(1, 100, 12)).TransClanCheck());
			Assert.False(AnswerFor().AnswerHitCheck());
		}

		[Fact]
		public void FriendsListedForAFreeRideAreThoseRiddenOnAHitStrongestFirst()
		{
			var answer = AnswerFor(Bet(2, 10, 12), Bet(2, 10, 13), Bet(1, 10, 14));
			API.FriendAnswerData On(int answer_id, int amount, int confident = 0) =>
				new API.FriendAnswerData { friendAnserId = answer_id, friendAmount = amount, friendOds = 3.0, friendConfidentFlg = confident };
			API.FriendData Friend(int id, params API.FriendAnswerData[] answers) => new API.FriendData { friendId = id, friendAnswers = answers.ToList() };
			AppGameData.temporary.prediction_answer_data.prediction.friend.AddRange(new[] {
				Friend(12, On(2, 5)), Friend(13, On(2, 5, 1), On(2, 1)), Friend(14, On(1, 50)), Friend(15, On(2, 90)) });

			var friends = (List<Answer.AnswerFriendData>)Call(answer, "GetFreeRideToFriendsList");

			// 14 was ridden on a miss and 15 not at all; 13's strongest (confident) answer puts it first.
			Assert.Equal(new[] { 13, 12 }, friends.Select(f => f.friend_.friendId));
			Assert.Equal(1, friends[0].answer_.friendConfidentFlg);
		}
		#endregion

		#region prophecy
		/// <summary>
		/// The prophecy popup's friend list for choice select_num of an open prophecy with three
		/// choices, two bets allowed and one bet per choice.
		/// </summary>
		static Prophecy.ProphecyFriendList FriendListFor(int select_num, int once_answer_flag, params int[] bet_choices)
		{
			MakeSystem();
			var answers = Enumerable.Range(0, 3).Select(i => new ProphecyAnswerData()).ToList();
			foreach (int choice in bet_choices)
			{
				answers[choice].already_answer_word = true;
				answers[choice].answer_data_.Add(new ProphecyAnswerData.Data());
			}
			AppGameData.temporary.select_prophecy_data = new ProphecyData { prediction_possible_cnt = 2, prediction_overlap_cnt = 1,
				onceAnswerFlag = once_answer_flag, detail_data = new ProphecyDetailData { prophecy_answer_data_list = answers } };
			var list = new GameObject("FriendList").AddComponent<Prophecy.ProphecyFriendList>();
			Set(list, "select_num_", select_num);
			return list;
		}

		[Fact]
		public void ProphecyFriendListShowsFriendsOnTheChoiceRidingOnTheUserFirst()
		{
			var list = FriendListFor(0, 0);
			FriendProphecyData Friend(int id, int answer_id, int amount, int confident = 0, int ride_to = 0) =>
				new FriendProphecyData { friend_id = id, friend_answer_data = new List<FriendAnswerData> { new FriendAnswerData {
					friend_anser_id = answer_id, friend_amount = amount, friend_confident_flg = confident, free_ride_to = ride_to } } };
			AppGameData.temporary.select_prophecy_friend_data = new List<FriendProphecyData> {
				Friend(21, 1, 10), Friend(22, 1, 5, 1), Friend(23, 2, 90), Friend(24, 1, 1, 0, 7) };

			Call(list, "GetFriendData");

			// 23 answered another choice; riding on the user beats confidence, which beats the amount.
			Assert.Equal(new[] { 24, 22, 21 }, Get<List<FriendProphecyData>>(list, "friend_data_list_").Select(f => f.friend_id));
		}

		[Fact]
		public void ProphecyVoteCanBeLentOnlyWhileBetsAndTheChoicesOverlapAllowIt()
		{
			Assert.True((bool)Call(FriendListFor(0, 0), "CanAnswer"));
			// A choice bet on up to the overlap limit, and every choice once the bets run out.
			Assert.False((bool)Call(FriendListFor(0, 0, 0), "CanAnswer"));
			Assert.True((bool)Call(FriendListFor(1, 0, 0), "CanAnswer"));
			Assert.False((bool)Call(FriendListFor(2, 0, 0, 1), "CanAnswer"));
			// A once-a-day prophecy allows a single bet; a closed one none.
			Assert.False((bool)Call(FriendListFor(1, 1, 0), "CanAnswer"));
			var closed = FriendListFor(0, 0);
			AppGameData.temporary.select_prophecy_data.answer_list_type = 1;
			Assert.False((bool)Call(closed, "CanAnswer"));
		}
		#endregion

		#region prophecy list
		[Fact]
		public void ProphecyListMergesTheReplyIntoItsCacheAndPutsQuestionnairesAndSpecialsFirst()
		{
			const int normal = 1, special = Prophecy.ProphecyUtil.SpecialProphecyCategory, question = Prophecy.ProphecyUtil.QuestionnaireProphecyCategory;
			API.PredictionData Prediction(int id, int type, long time, int release, int possible = 0) =>
				new API.PredictionData { id = id, type = type, time = time, releaseDate = release, predictionPossibleCnt = possible, head = "old" };
			MakeSystem();
			var list = new GameObject("ProphecyList").AddComponent<ProphecyList.ProphecyListController>();
			API.PredictionData kept = Prediction(1, normal, 9000, 30);
			// Without a limit from the server each choice can be answered once.
			API.PredictionData answered = Prediction(3, question, 9000, 90, -1);
			answered.answerlist = new List<API.AnswerWait> { new API.AnswerWait(), new API.AnswerWait() };
			answered.predictCnt = 2;
			Set(list, "now_cache_", new Prophecy.ProphecyNowListCacheData { cache_unixtime = 1000,
				data = new List<API.PredictionData> { kept, Prediction(2, normal, 1500, 40), answered } });

			// What the list API completes with: the changes since the cached time, ended ids, the server time.
			API.PredictionData update = Prediction(1, normal, 9500, 30);
			update.head = "new";
			Call(list, "UpdateNowListCache", new List<API.PredictionData> { update, Prediction(4, normal, 9000, 50),
				Prediction(5, special, 9000, 10), Prediction(6, normal, 9000, 60), Prediction(7, question, 9000, 5, 1) },
				new List<int> { 6 }, 2000L);

			// 2 ran out by the server time, 3 is answered to its limit and 6 has ended.
			var cache = Get<Prophecy.ProphecyNowListCacheData>(list, "now_cache_");
			Assert.Equal(2000, cache.cache_unixtime);
			Assert.Equal(new[] { 1, 4, 5, 7 }, cache.data.Select(d => d.id));
			Assert.Same(kept, cache.data[0]);
			Assert.Equal(("new", 9500L), (kept.head, kept.time));

			// The next visit reads the saved cache back, and the list shows it in the chosen order.
			var next = new GameObject("ProphecyList").AddComponent<ProphecyList.ProphecyListController>();
			next.StartCoroutine(next.LoadCache(null));
			RunUntil(() => Get<Prophecy.ProphecyQueListCacheData>(next, "que_cache_") != null, 60);
			var loaded = Get<Prophecy.ProphecyNowListCacheData>(next, "now_cache_").data;
			Set(next, "prediction_api_data_", loaded);
			next.SortPredictionData(ProphecyList.ProphecyListController.SortType.ReleaseDateDesc, false);
			Assert.Equal(new[] { 7, 5, 4, 1 }, loaded.Select(d => d.id));
			next.SortPredictionData(ProphecyList.ProphecyListController.SortType.ReleaseDateAsc, false);
			Assert.Equal(new[] { 7, 5, 1, 4 }, loaded.Select(d => d.id));
		}
		#endregion

		#region book shelf
		[Fact]
		public void BookShelfSellsALockedStoryOnlyOnceTheOneBeforeItIsOpen()
		{
			MakeSystem();
			API.Episode E(int id, int status) => new API.Episode { id = id, status = status };
			var first = new API.Chapter { id = 1, storys = new List<API.Episode> { E(1, 0), E(2, 2) } };
			var second = new API.Chapter { id = 2, storys = new List<API.Episode> { E(1, 0), E(2, 0), E(3, 1) } };
			GameSystem.user.story_data.chapters_info_.AddRange(new[] { first, second });
			// The shelf is not started: only its rule is used.
			GameObject go = new GameObject("BookShelf");
			go.SetActive(false);
			var shelf = go.AddComponent<BookShelf.BookShelfState>();
			bool Buyable(API.Chapter chapter, API.Episode episode)
			{
				Set(shelf, "click_chapter_data_", chapter);
				return (bool)Call(shelf, "IsBuyable", episode);
			}

			// A chapter's first story looks at the last story of the chapter before; an opened story is not sold.
			Assert.Equal(new[] { true, false, true, false }, new[] { Buyable(second, second.storys[0]),
				Buyable(second, second.storys[1]), Buyable(first, first.storys[0]), Buyable(second, second.storys[2]) });
			second.storys[0].status = 1;
			Assert.True(Buyable(second, second.storys[1]));
			second.storys[1].introductionFlag = 1;
			Assert.False(Buyable(second, second.storys[1]));

			// A story that may skip its reading is sold once opened, for an item or amethyst.
			API.Episode Skip(int status, int items, int amethyst) =>
				new API.Episode { id = 9, status = status, skipReadEndFlag = 1, itemId = 3, itemQuantity = items, amethyst = amethyst };
			Assert.Equal(new[] { true, false, true, false }, new[] { Buyable(second, Skip(1, 1, 0)),
				Buyable(second, Skip(1, 0, 0)), Buyable(second, Skip(1, 0, 100)), Buyable(second, Skip(0, 1, 100)) });
		}
		#endregion

		#region summon and special event
		[Fact]
		public void SummonOffersTheDrawsTheAmethystsCover()
		{
			MakeSystem();
			API.GachaCost Cost(int count, int amount) => new API.GachaCost { cnt = count, itemType = 1, itemAmount = amount };
			int[] Offer(Summon.CostData cost, int amethyst)
			{
				GameSystem.user.item_data.amethyst = amethyst;
				return new[] { Summon.SummonUtility.GetSummonCount(cost), Summon.SummonUtility.GetSummonAmount(cost),
					Summon.SummonUtility.EnableSummon(cost) ? 1 : 0, Summon.SummonUtility.EnableMultiSummon(cost) ? 1 : 0,
					Summon.SummonUtility.IsOverMaxAmount(cost) ? 1 : 0 };
			}
			// As the summon popup reads a gacha's costs: single draws for 5, a set of ten for 50.
			var ten = new Summon.CostData(0, new List<API.GachaCost> { Cost(10, 50), Cost(1, 5) });

			// Draws, their price, single, multi, the full set.
			Assert.Equal(new[] { 4, 20, 1, 1, 0 }, Offer(ten, 23));
			Assert.Equal(new[] { 10, 50, 1, 1, 1 }, Offer(ten, 60));
			Assert.Equal(new[] { 1, 5, 1, 0, 0 }, Offer(ten, 9));
			Assert.Equal(new[] { 0, 0, 0, 0, 0 }, Offer(ten, 4));
			// When the set is two draws, a multi draw costs the set's price.
			var pair = new Summon.CostData(0, new List<API.GachaCost> { Cost(1, 5), Cost(2, 9) });
			Assert.Equal((1, 0), (Offer(pair, 9)[3], Offer(pair, 8)[3]));
			Assert.Equal(new[] { 0, 0, 0, 0, 0 }, Offer(new Summon.CostData(0, null), 100));
		}

		[Fact]
		public void SpecialEventDailyPrintAndRewardLastTheDayAndStayWithTheirUser()
		{
			MakeSystem();
			var save = SpecialEvent.SpecialEventExternalData.Instance;
			save.SetupCurrentEventData(41);
			Assert.False(save.HasTodaySpecialPrint(41));
			save.SetFlagSpecialPrint(41);
			Assert.True(save.HasTodaySpecialPrint(41));
			save.SetFlagTodayEventReward(41);
			save.CheckSpecialPrintParam(41);
			Assert.False(save.HasTodaySpecialPrint(41));
			Assert.True(save.IsGotTodayEventReward(41));

			// On a later day the reward may be taken again; the flags are kept in the save.
			save.current_event_data.againSpecialPrintDate = DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd");
			save.CheckSpecialPrintParam(41);
			save.SetReadEventStory(41);
			save.Save();
			save.Load();
			Assert.False(save.IsGotTodayEventReward(41) || save.IsGotTodaySpecialPrint(41));
			Assert.True(save.IsReadEventStory(41));
			Assert.False(save.IsReadEventStory(42));

			// Another user's save is dropped.
			string user = GameConfig.game_config_data.user_id;
			GameConfig.game_config_data.user_id = "someone else";
			try { save.Load(); }
			finally { GameConfig.game_config_data.user_id = user; }
			Assert.False(save.IsReadEventStory(41));
		}
		#endregion
	}
}

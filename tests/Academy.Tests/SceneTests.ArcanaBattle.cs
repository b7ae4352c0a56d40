using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Academy.Arcana;
using Academy.ArcanaBattle;
using Academy.GameData;
using Academy.UI;
using UnityEngine;
using Xunit;

namespace Academy.Tests
{
	/// <summary>
	/// The arcana battle through its scene's states (member select, command select, action phase,
	/// result) against the local API server, on the set-up of SceneTests. No animator asset joins
	/// the states, so a test enters each one as the scene's animator does.
	/// </summary>
	public partial class SceneTests
	{
		/// <summary>
		/// The server's replies: an enemy of 3000 HP (in_enemy_pow, in_enemy_actions a round, slower than
		/// the party) and the player's deck of two cards, 1000 and 800 HP, hitting for in_card_pow each.
		/// </summary>
		static string BattleReply(int in_enemy_pow, int in_enemy_actions, int in_card_pow)
		{
			return "{\"code\":0,\"arcana\":{\"id\":77,\"arcanaId\":99,\"type\":1,\"maxHp\":3000,\"pow\":" + in_enemy_pow + ",\"speed\":10,\"actionCount\":\"" + in_enemy_actions
				+ "\",\"skills\":[36,36,36,36,36,36,36]},\"deck\":{\"best\":[],\"recommend\":[],\"self\":[{\"arcanaId\":11,\"hp\":1000,\"pow\":" + in_card_pow
				+ ",\"speed\":100},{\"arcanaId\":12,\"hp\":800,\"pow\":" + in_card_pow + ",\"speed\":90}],\"selection\":[{\"deck_no\":1,\"arcanas\":[{\"arcanaId\":11},{\"arcanaId\":12}]}]}}";
		}

		/// <summary>
		/// The battle scene as its prefab stands, after the battle select's start: it loads the decks,
		/// the member select takes the first one and the battle starts.
		/// </summary>
		ArcanaBattleController BattleScene()
		{
			// The master tables: the two cards and the enemy with a plain attack.
			AppGameData.SetArcanaData(@"[{""id"":11,""suit"":2},{""id"":12,""suit"":3},{""id"":99,""suit"":1,""skill_data"":[36]}]");
			AppGameData.SetSkillData(@"[{""id"":36,""target"":1,""attack_count"":1,""value"":100,""normal_attack"":true}]");
			AppGameData.SetSuitData(@"[{""id"":1},{""id"":2},{""id"":3}]");
			AppGameData.SetExpData(@"{""tables"":[{""table"":[{""total"":0,""need"":100},{""total"":100,""need"":100}]}]}");
			AppGameData.SetGrowData(@"[{""lebel"":1,""growth"":[1000]}]");
			AppGameData.SetRankData(@"[{""need_evp"":100}]");
			AppGameData.SetUserData("[]");
			AppGameData.temporary.login_date_ = "2024-01-01 10:00:00";
			GameTextBank.GameTextList.Load(@"[{""scene"":""Battle"",""tag"":""FRIENDMAJOR_MAX_JOINNUM"",""text"":""4""},{""scene"":""Common"",""tag"":""-"",""text"":""""}]");
			string sounds = "";
			foreach (string sound in new[] { "BGM_BATTLE_ENEMY_VIEW", "BATTLE_DAMAGE", "BATTLE_MY_ARCANA_DIE", "BATTLE_WIN", "BATTLE_LOSE", "BATTLE_RINSEN_EFFECT" })
			{
				sounds += ",{\"sheet_name\":\"" + sound + "\",\"cue_name\":\"bell\"}";
			}
			CRI.AtomAudioPlayer.SetSoundData(kCues, "[" + sounds.Substring(1) + "]", "[]");
			string rules = Path.Combine(CRI.BindModule.installTargetPath, "Battle", "battle_simulate.lua");
			Directory.CreateDirectory(Path.GetDirectoryName(rules));
			File.WriteAllText(rules, BattleWorld.kRules);
			ArcanaDataManager arcana = new ArcanaDataManager();
			arcana.Initialize();
			Set(arcana, "default_texture_", new Texture2D(1, 1));
			Set(system_, "arcana_manager_", arcana);
			Set(system_, "arcana_garment_", new ArcanaGarmentManager());
			AppGameData.temporary.arcana_battle_container = new ArcanaBattleContainer();
			system_.StartCoroutine(arcana.LoadEnemyData(false));
			RunUntil(() => !arcana.is_enemy_data_loading);

			ArcanaBattleController controller = Make<ArcanaBattleController>(c =>
			{
				// A party card: its face tweens and has a material of its own.
				Transform prefab = Get<Transform>(Get<BattleParty>(c, "player_party_"), "card_prefab_");
				ArcanaCardObject card = prefab.gameObject.AddComponent<ArcanaCardObject>();
				Wire(card, prefab, 1);
				BattleArcanaIcon face = Get<BattleArcanaIcon>(card, "card");
				face.gameObject.AddComponent<TweenPosition>();
				face.gameObject.AddComponent<TweenScale>();
				face.texture_.material = new Material(Shader.Find("card"));
				// A card button belongs to the select it sits in.
				foreach (ArcanaBattleSelectButton button in c.GetComponentsInChildren<ArcanaBattleSelectButton>(true))
				{
					BattleArcanaSelect owner = button.GetComponentInParent<BattleArcanaSelect>();
					if (button._BattleArcanaSelect != null && button._BattleArcanaSelect != owner) Object.DestroyImmediate(button._BattleArcanaSelect.gameObject);
					button._BattleArcanaSelect = owner;
				}
				// A deck page of the member select is four card buttons with colliders.
				BattleArcanaSelect select = Get<BattleArcanaSelect>(c, "arcana_select_");
				Transform page = Get<Transform>(select, "members_prefab_selectArcanaList_");
				List<ArcanaBattleSelectButton> buttons = new List<ArcanaBattleSelectButton>();
				for (int i = 0; i < 4; i++)
				{
					ArcanaBattleSelectButton button = Child("card" + i, page).AddComponent<ArcanaBattleSelectButton>();
					button._BattleArcanaSelect = select;
					button.gameObject.AddComponent<BoxCollider>();
					Wire(button, button.transform, 2);
					buttons.Add(button);
				}
				BattleMember member = page.gameObject.AddComponent<BattleMember>();
				Set(member, "buttons_", buttons);
				Wire(member, page, 1);
				Get<UIWrapContent>(select, "members_wrap_").gameObject.AddComponent<UICenterOnChild>();
				Get<SelectArcanaList>(select, "arcana_list_").gameObject.AddComponent<UIScrollView>();
				Common.PageNumList pages = Get<Common.PageNumList>(select, "page_num_");
				foreach (string sprite in new[] { "left_arrow_", "right_arrow_" }) Get<GameObject>(pages, sprite).AddComponent<UISprite>();
				Get<Transform>(pages, "icon_obj_").gameObject.AddComponent<UISprite>();
				// The auto-select buttons each sit in a frame of their own.
				foreach (string auto in new[] { "auto_button0_", "auto_button1_" }) Get<Component>(select, auto).transform.parent = Child(auto, select.transform).transform;
				// The result lists the four party slots; digits are sprites.
				Get<List<ResultArcana>>(Get<BattleResultObject>(c, "result_"), "result_arcana_").RemoveRange(4, 2);
				foreach (Common.SpriteNumber number in c.GetComponentsInChildren<Common.SpriteNumber>(true)) Get<Transform>(number, "sprite_obj_")?.gameObject.AddComponent<UISprite>();
			});
			Animator animator = controller.gameObject.AddComponent<Animator>();
			// The scene's first state: the controller, then the decks among the files it loads.
			typeof(StateMachine.SceneStateMachine<ArcanaBattleController>).GetField("controller_", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, controller);
			Set(system_, "scene_controller_", controller);
			controller.Initialize();
			system_.StartCoroutine(controller.arcana_select.LoadDeckSelect());
			RunUntil(() => controller.arcana_select.error_code == 0 && !controller.arcana_select.is_card_loading);

			new ArcanaBattle_State_ArcanaSelect().OnStateEnter(animator, default, 0);
			Get<ButtonTemplate>(controller.arcana_select, "members_button_").CallDelegate();
			RunUntil(() => animator.GetInteger("BattleStatus") == -1);
			new ArcanaBattle_State_BattlePhase_BattleStart().OnStateEnter(animator, default, 0);
			RunUntil(() => animator.GetBool("NextState"));
			return controller;
		}

		/// <summary>Opens a round's command select.</summary>
		static ArcanaBattle_State_BattlePhase_CommandSelect CommandSelect(Animator in_animator)
		{
			ArcanaBattle_State_BattlePhase_CommandSelect command = new ArcanaBattle_State_BattlePhase_CommandSelect();
			command.OnStateMachineEnter(in_animator, 0);
			command.OnStateEnter(in_animator, default, 0);
			RunFrames(60);
			return command;
		}

		/// <summary>Taps the attack and plays the action phase until it moves on or offers a continue.</summary>
		static void Attack(ArcanaBattleController in_controller, Animator in_animator, ArcanaBattle_State_BattlePhase_CommandSelect in_command)
		{
			in_animator.ResetTrigger("NextState");
			Get<ButtonTemplate>(in_controller.player_command, "watch_button_").CallDelegate();
			RunUntil(() => in_animator.GetBool("NextState"));
			in_command.OnStateMachineExit(in_animator, 0);
			in_animator.ResetTrigger("NextState");
			ArcanaBattle_State_BattlePhase_Action action = new ArcanaBattle_State_BattlePhase_Action();
			action.OnStateEnter(in_animator, default, 0);
			RunUntil(() => in_animator.GetBool("NextState") || in_controller.battle_continue.hide == BattleObjectBase.HideStates.Display);
			if (in_animator.GetBool("NextState")) action.OnStateExit(in_animator, default, 0);
		}

		/// <summary>The party's cards and the enemy as shown, in the order of a turn's parameters.</summary>
		static int[] ShownHp(ArcanaBattleController in_controller)
		{
			List<ArcanaCardObject> cards = in_controller.player_party.card_list;
			return new[] { cards[0].parameter.GetTempHp(), cards[1].parameter.GetTempHp(), in_controller.enemy_arcana.parameter.GetTempHp() };
		}

		[Fact]
		public void ArcanaBattleWhoseEnemyNeedsTwoRoundsShowsRoundOnesHpAndIsWonInTheSecond()
		{
			// The party deals 1500 a round; the enemy's one hit a round takes 20.
			using ApiServer api = Api(BattleReply(20, 1, 750));
			ArcanaBattleController controller = BattleScene();
			Animator animator = controller.GetComponent<Animator>();
			ArcanaBattleContainer ABC = AppGameData.temporary.arcana_battle_container;

			Attack(controller, animator, CommandSelect(animator));
			List<ArcanaObject.Parameter> first = ABC.battle_stack[0].param_stack;
			Assert.True(animator.GetBool("NextState"));
			// Round 1 plays to its end, each of its three hits with a damage pop.
			Assert.Equal(3, controller.spawn_pool.GetPrefabPool(Get<Transform>(controller.damage_pop, "damage_pop"))?.totalCount);
			Assert.Equal("2", Text(controller, "round_label_"));
			ArcanaBattle_State_BattlePhase_CommandSelect command = CommandSelect(animator);

			Assert.Equal(new[] { first[0].current_hp, first[1].current_hp, 1500 }, ShownHp(controller));
			Assert.Equal(1780, first[0].current_hp + first[1].current_hp);
			Attack(controller, animator, command);
			Assert.Equal((int)ArcanaDefine.BattleStatus.kArcanaBattleEnd, animator.GetInteger("BattleStatus"));
			animator.ResetTrigger("NextState");
			new ArcanaBattle_State_Result().OnStateMachineEnter(animator, 0);
			// A tap skips the win effect.
			RunUntil(() => controller.screen_button.GetDelegate() != null);
			controller.screen_button.CallDelegate();
			RunUntil(() => animator.GetBool("NextState"));

			Assert.True(ABC.battle_environment.is_win);
			Assert.EndsWith("/battle/end", api.paths[api.paths.Count - 1]);
			Assert.Equal(99, (int)api.Posted(api.requests.Count - 1)["arcanaId"]);
			Assert.Equal(BattleObjectBase.HideStates.Display, controller.result.hide);
		}

		[Fact]
		public void ArcanaBattleWhosePartyFallsToTheSecondRoundsLastHitEndsAsALoss()
		{
			// The enemy's two hits of 500 a round take both cards to 0 with its last hit of round 2.
			using ApiServer api = Api(BattleReply(500, 2, 100));
			ArcanaBattleController controller = BattleScene();
			Animator animator = controller.GetComponent<Animator>();

			Attack(controller, animator, CommandSelect(animator));
			List<ArcanaObject.Parameter> first = AppGameData.temporary.arcana_battle_container.battle_stack[0].param_stack;
			ArcanaBattle_State_BattlePhase_CommandSelect command = CommandSelect(animator);
			Assert.Equal(new[] { first[0].current_hp, first[1].current_hp, 2800 }, ShownHp(controller));
			Attack(controller, animator, command);

			Assert.Equal(BattleObjectBase.HideStates.Display, controller.battle_continue.hide);
			Assert.True(controller.player_party.card_list.TrueForAll(c => c.parameter.IsDie()));
			Get<ButtonTemplate>(Get<object>(controller.battle_continue, "popup_param_"), "no_button_").CallDelegate();
			RunUntil(() => animator.GetBool("Escape"));
			Assert.EndsWith("/battle/end", api.paths[api.paths.Count - 1]);
			Assert.Equal((int)ArcanaDefine.BattleWinFlag.kLose, (int)api.Posted(api.requests.Count - 1)["winFlag"]);
			Assert.Equal((int)ArcanaDefine.BattleStatus.kArcanaBattleFarewell, animator.GetInteger("BattleStatus"));
		}
	}
}

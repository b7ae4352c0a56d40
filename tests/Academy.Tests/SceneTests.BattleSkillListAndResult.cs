using System.Collections.Generic;
using Academy.ArcanaBattle;
using Academy.UI;
using UnityEngine;
using Xunit;

namespace Academy.Tests
{
	/// <summary>
	/// The arcana battle's skill list and result, on the battle scene of SceneTests.ArcanaBattle.cs.
	/// </summary>
	public partial class SceneTests
	{
		[Fact]
		public void SkillListWithAnItemSkillTheBattleHoldsNoneOfShowsItAsZeroHeld()
		{
			using ApiServer api = Api(BattleReply(20, 1, 750));
			ArcanaBattleController controller = BattleScene();
			Animator animator = controller.GetComponent<Animator>();
			// The player's one skill is an item; the battle's item list has no entry for it.
			AppGameData.SetSkillData(@"[{""id"":36,""target"":1,""attack_count"":1,""value"":100,""normal_attack"":true},
{""id"":50,""name"":""potion"",""type"":25,""target"":1,""playerItem"":true,""color"":1}]");
			AppGameData.temporary.arcana_battle_container.player_skills.Add(50);
			CommandSelect(animator);
			// A card's select arrow is a sprite.
			foreach (ArcanaCardObject card in controller.player_party.card_list) Get<GameObject>(card, "arrow").AddComponent<UISprite>();

			// The skill list is opened and closed by a tap outside it, which builds it again.
			Get<ButtonTemplate>(controller.player_command, "skill_button_").CallDelegate();
			Get<ButtonTemplate>(controller.player_command, "skill_out_area_").CallDelegate();

			List<SkillPanel> panels = Get<List<SkillPanel>>(controller.player_command, "skill_panels_");
			Assert.Single(panels);
			Assert.Equal("x0", Text(panels[0], "use_mp_"));
		}

		[Fact]
		public void ArcanaBattleWonWithoutATapLeavesTheWinEffectAfterItsFourSeconds()
		{
			// The party deals 1500 a round against 3000 HP, so the second round wins.
			using ApiServer api = Api(BattleReply(20, 1, 750));
			ArcanaBattleController controller = BattleScene();
			Animator animator = controller.GetComponent<Animator>();
			Attack(controller, animator, CommandSelect(animator));
			Attack(controller, animator, CommandSelect(animator));
			Assert.Equal((int)ArcanaDefine.BattleStatus.kArcanaBattleEnd, animator.GetInteger("BattleStatus"));
			animator.ResetTrigger("NextState");
			new ArcanaBattle_State_Result().OnStateMachineEnter(animator, 0);
			RunUntil(() => controller.screen_button.GetDelegate() != null);
			float start = Time.time;

			RunUntil(() => animator.GetBool("NextState"), 60);

			Assert.True(animator.GetBool("NextState"));
			Assert.InRange(Time.time - start, 3.9f, 8f);
		}
	}
}

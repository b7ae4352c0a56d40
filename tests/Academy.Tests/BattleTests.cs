/*
 * Builds a small battle around the game's simulator and checks the turn records it produces.
 * BattleWorld sets up the shared game data and a GameSystem reached through reflection. It also
 * builds a battle container holding four party slots and one enemy, writes the rule script to
 * disk, then creates and initialises the controller. Dispose destroys the scene and system objects
 * again. Each test builds one world with a using declaration and may alter skills, parameters or
 * script rules. It then runs the simulation and asserts HP, action order, hit damage and the
 * victory result read from full_stacks.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Academy.Arcana;
using Academy.ArcanaBattle;
using Academy.GameData;
using Academy.Skill;
using UnityEngine;
using Xunit;

namespace Academy.Tests
{
	/// <summary>
	/// A battle scene with two decks: the rule script, the master tables and the container the
	/// simulator reads, and a controller initialised as the scene does.
	/// </summary>
	public class BattleWorld : System.IDisposable
	{
		// The rule values the battle script gives: no swing, no critical, no avoid or miss, no
		// arousal, neutral suits and weekdays, poison of 10 / 20 / 30, states lasting 3 turns.
		public const string kRules = @"
function GetDamageSwing() return 100, 100, 100, 100, 100, 100 end
function GetArousalValue() return 50, 100, 100, 0, 10 end
function GetProtectValue() return 1, 10 end
function GetCriticalRate() return 200, 200 end
function GetChargeUpValue() return 25, 0 end
function GetRinsenValue() return 50 end
function GetDayOfWeekValue() return 100 end
function IsChainSkill(id) return false end
function GetAutoRecoveryIds() return end
function CalcAvoidanceValue(p, n) return 0 end
function CalcChargeValue(p, n) return 0 end
function CalcCriticalValue(p, n) return 0 end
function CalcMissValue(p, n) return 0 end
function IsAutoRecovery(p, n) return false end
function CalcArousalValue(p, n) return 0 end
function CalcOpeningArousalValue(p, n) return 0 end
function CalcSurvivalValue(p, n) return 0 end
function CheckProtectionArcana(p, n, s) return 100 end
function CheckNormalSuit(p, n, s) return 100 end
function CheckWeek(p, n, w) return 100 end
function GetSkillTurn(t) return 3, 3 end
function GetBuffValue(t, n) return 0 end
function GetPoisonDamage() return 10, 11, 20, 21, 30, 31 end
function IsResaveDouble(id) return false end
function GetWGuard(id) return false end
function GetShiningId(id) return -1 end
";

		/// <summary>
		/// Id of the only skill in the world: every Card lists it, and the constructor puts a
		/// SkillData with this id in the skill table. Tests therefore change every attack at once
		/// by editing skill_data[0].
		/// </summary>
		public const int Attack = 36;
		public ArcanaBattleController controller;
		public ArcanaBattleContainer container;
		GameSystem system;
		GameObject scene;

		/// <summary>The scene ends: its objects (and the "ArcanaBattle" spawn pool) go.</summary>
		public void Dispose()
		{
			UnityEngine.Object.DestroyImmediate(scene);
			UnityEngine.Object.DestroyImmediate(system.gameObject);
		}

		/// <summary>
		/// Makes a card with the given HP, power, defence and speed and the shared attack as its
		/// only skill. Its suit id 1 is the entry the constructor's suit table maps to suit 0.
		/// </summary>
		public static BattleArcanaData Card(int id, int hp, int pow, int def, int agi)
		{
			BattleArcanaData data = new BattleArcanaData();
			data.id = id;
			data.suit = 1;
			data.hp = hp;
			data.pow = pow;
			data.def = def;
			data.agi = agi;
			data.skill_data = new List<int> { Attack };
			return data;
		}

		public BattleWorld(BattleArcanaData[] party, BattleArcanaData enemy, string rules = "")
		{
			// AppGameData is created only when no instance exists and is reused after that. Its
			// Temporary is replaced on every construction, so skill, suit and container tables
			// from an earlier world do not carry over.
			if (AppGameData.instance == null)
			{
				new GameObject("AppGameData").AddComponent<AppGameData>().Initialize();
			}
			AppGameData.instance.temporary_ = new Temporary();
			Temporary temporary = AppGameData.temporary;

			// The one attack has target 1, one hit, value 100 and the normal-attack flag. Under
			// the neutral rules the tests expect it to deal power less half the defence.
			SkillData attack = new SkillData();
			attack.id = Attack;
			attack.type = (int)SkillType.None;
			attack.target = 1;
			attack.attack_count = 1;
			attack.value = 100;
			attack.normal_attack = true;
			temporary.skill_data = new List<SkillData> { attack };
			SuitData suit = new SuitData();
			suit.id = 1;
			suit.suit = 0;
			SuitData sword = new SuitData();
			sword.id = 2;
			sword.suit = (int)ArcanaSuit.Sword;
			temporary.arcana_suit_data = new List<SuitData> { suit, sword };

			system = new GameObject("GameSystem").AddComponent<GameSystem>();
			// GameSystem's static instance_ field is set directly so code reading the instance
			// finds this object. The user and arcana manager are private fields set the same way.
			typeof(GameSystem).GetField("instance_", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, system);
			Common.UserParameter user = new Common.UserParameter();
			user.fix_data.name = "player";
			user.parameter.level = 10;
			SetField(system, "user_", user);
			SetField(system, "arcana_manager_", new ArcanaDataManager());

			container = new ArcanaBattleContainer();
			temporary.arcana_battle_container = container;
			container.resume_state = 0;
			container.battle_environment.battle_type = (int)BattleType.Minor;
			container.SetEnemyArcana(enemy);
			// The party comes first and the enemy last. With four party slots, nulls included, the
			// enemy sits at index and battle_id 4, which is why the tests read Param(turn, 4).
			container.battle_arcana_entry_list.AddRange(party);
			container.battle_arcana_entry_list.Add(enemy);
			// Each entry gets a parameter whose battle_id equals its list index.
			for (int i = 0; i < container.battle_arcana_entry_list.Count; i++)
			{
				container.AddArcanaParameter(i);
				container.arcana_params[i].battle_id = i;
			}

			// Functions in rules come later in the script, so they replace the neutral ones.
			string path = Path.Combine(CRI.BindModule.installTargetPath, "Battle", "battle_simulate.lua");
			// The script goes to battle_simulate.lua under the install path, overwriting any
			// earlier world's file. It is written before the controller is created and
			// initialised.
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, kRules + rules);

			scene = new GameObject("ArcanaBattle");
			controller = scene.AddComponent<ArcanaBattleController>();
			controller.Initialize();
			// The PlayerCommand component is attached to the scene and set into the controller's
			// private field after Initialize.
			SetField(controller, "player_command_", scene.AddComponent<PlayerCommand>());
		}

		/// <summary>
		/// Initialize must come before SimulateStart. Tests that change a skill or the prior attack
		/// in between call the two steps themselves; preemptive is passed through and is 0 in every
		/// test.
		/// </summary>
		public BattleSimulate Simulate(int preemptive = 0)
		{
			controller.simulater.Initialize();
			controller.simulater.SimulateStart(preemptive);
			return controller.simulater;
		}

		/// <summary>
		/// Sets a private instance field declared on the object's own runtime type. A misspelt name
		/// makes GetField return null, so SetValue throws NullReferenceException.
		/// </summary>
		public static void SetField(object target, string name, object value)
		{
			target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
		}
	}

	public class BattleTests
	{
		/// <summary>
		/// param_stack is indexed by battle id: 0 to 3 for the party slots, 4 for the enemy.
		/// </summary>
		static ArcanaObject.Parameter Param(BattleTurnStack turn, int id)
		{
			return turn.param_stack[id];
		}

		[Fact]
		public void SimulatedBattleFromTwoDecksEndsWithThePlayerWinning()
		{
			// 300 power against 100 defence hits for 300 - 100 / 2 = 250, the enemy's whole HP; the
			// faster party card acts first, so the enemy never acts.
			using BattleWorld world = new BattleWorld(
				new[] { BattleWorld.Card(11, 500, 300, 0, 100), null, null, null },
				BattleWorld.Card(99, 250, 50, 100, 10));

			BattleSimulate simulate = world.Simulate();

			// One round is enough, because the first hit takes the enemy's 250 HP to zero.
			Assert.Single(simulate.full_stacks);
			BattleTurnStack turn = simulate.full_stacks[0];
			Assert.Equal(0, Param(turn, 4).current_hp);
			Assert.Equal(500, Param(turn, 0).current_hp);
			Assert.DoesNotContain(turn.action_stack, a => a.id == 4);
			BattleReactionStack hit = turn.action_stack.Single(a => a.id == 0).skills[0].actions[0].reactions.Single();
			Assert.Equal(4, hit.id);
			Assert.Equal(250, hit.fix_damage);
			Assert.Equal(1, hit.is_die);
			Assert.Equal(100, simulate.GetVictoryPercentage());
		}

		[Fact]
		public void EnemyThatWipesTheDeckWinsWithTheEnemyUnhurt()
		{
			using BattleWorld world = new BattleWorld(
				new[] { BattleWorld.Card(11, 100, 10, 0, 10), BattleWorld.Card(12, 100, 10, 0, 10), null, null },
				BattleWorld.Card(99, 10000, 500, 0, 100));
			// Initialize runs on its own so the shared attack can be set to target 4 before
			// SimulateStart. Both sides use that skill, and the assertions below show the enemy's
			// hit reaching both cards.
			world.controller.simulater.Initialize();
			SkillData attack_all = AppGameData.temporary.skill_data[0];
			attack_all.target = 4;

			world.controller.simulater.SimulateStart(0);
			BattleSimulate simulate = world.controller.simulater;

			Assert.Single(simulate.full_stacks);
			BattleTurnStack turn = simulate.full_stacks[0];
			Assert.Equal(0, Param(turn, 0).current_hp);
			Assert.Equal(0, Param(turn, 1).current_hp);
			Assert.Equal(10000, Param(turn, 4).current_hp);
			// The dead cards never act; the enemy's one hit reached both of them.
			Assert.Equal(new[] { 4 }, turn.action_stack.Select(a => a.id).ToArray());
			Assert.Equal(2, turn.action_stack[0].skills[0].actions[0].reactions.Count);
			Assert.Equal(0, simulate.GetVictoryPercentage());
		}

		[Fact]
		public void EachRoundDealsPowerLessHalfTheDefenceUntilTheTurnLimitIsADraw()
		{
			using BattleWorld world = new BattleWorld(
				new[] { BattleWorld.Card(11, 1000, 120, 20, 100), null, null, null },
				BattleWorld.Card(99, 5000, 30, 40, 10));

			BattleSimulate simulate = world.Simulate();

			// Ten rounds: the card loses 30 - 20 / 2 = 20 a round, the enemy 120 - 40 / 2 = 100.
			Assert.Equal(10, simulate.full_stacks.Count);
			for (int round = 0; round < 10; round++)
			{
				Assert.Equal(1000 - 20 * (round + 1), Param(simulate.full_stacks[round], 0).current_hp);
				Assert.Equal(5000 - 100 * (round + 1), Param(simulate.full_stacks[round], 4).current_hp);
			}
			// GetVictoryPercentage gives -1 for this drawn battle, beside 100 for the win and 0
			// for the loss in the tests above.
			Assert.Equal(-1, simulate.GetVictoryPercentage());
		}

		[Fact]
		public void PoisonTakesItsDamageAtTheEndOfEachRound()
		{
			using BattleWorld world = new BattleWorld(
				new[] { BattleWorld.Card(11, 1000, 120, 20, 100), null, null, null },
				BattleWorld.Card(99, 5000, 30, 40, 10));
			// A three-turn poison is placed straight on the enemy's parameter. The expected first
			// damage of 10 is the first figure of the script's GetPoisonDamage, and 5000 - 100 -
			// 10 adds the card's hit of 100.
			SkillData poison = new SkillData();
			poison.type = (int)SkillType.Poison;
			poison.turn = 3;
			world.container.arcana_params[4].receive_skills.Add(poison);

			BattleSimulate simulate = world.Simulate();

			BattleEndStack end = simulate.full_stacks[0].end_stack.Single(e => e.id == 4);
			Assert.Equal(10, end.poison_damage);
			Assert.Equal(1, end.poison_type);
			Assert.Equal(5000 - 100 - 10, Param(simulate.full_stacks[0], 4).current_hp);
			// Poison counts down at each round's end before it hurts: three turns hurt twice.
			Assert.Equal(10, simulate.full_stacks[1].end_stack.Single(e => e.id == 4).poison_damage);
			Assert.Equal(0, simulate.full_stacks[2].end_stack.Single(e => e.id == 4).poison_damage);
		}

		[Fact]
		public void AnEnemyPreemptiveAttackLeavesThePartyOutOfTheFirstRound()
		{
			using BattleWorld world = new BattleWorld(
				new[] { BattleWorld.Card(11, 1000, 120, 20, 100), null, null, null },
				BattleWorld.Card(99, 5000, 30, 40, 10));
			world.controller.simulater.Initialize();
			// The prior attack goes to the enemy side, and SetPriorAttack runs in place of
			// SimulateStart.
			world.container.SetPrior((int)TargetType.enemy);

			world.controller.simulater.SetPriorAttack();
			BattleSimulate simulate = world.controller.simulater;

			Assert.Equal(new[] { 4 }, simulate.full_stacks[0].action_stack.Select(a => a.id).ToArray());
			// The enemy hits for 30 - 20 / 2 = 20, and the party never acts, so the enemy stays at
			// 5000.
			Assert.Equal(1000 - 20, Param(simulate.full_stacks[0], 0).current_hp);
			Assert.Equal(5000, Param(simulate.full_stacks[0], 4).current_hp);
			// From the second round both sides act again.
			Assert.Contains(simulate.full_stacks[1].action_stack, a => a.id == 0);
		}

		[Fact]
		public void TheFasterCardActsFirstAndTheSlowEnemyLast()
		{
			using BattleWorld world = new BattleWorld(
				new[] { BattleWorld.Card(11, 1000, 120, 20, 50), BattleWorld.Card(12, 1000, 120, 20, 100), null, null },
				BattleWorld.Card(99, 5000, 30, 40, 10));

			BattleSimulate simulate = world.Simulate();

			// Speed decides the order (within its +-10% swing these never cross): 100, 50, then 10.
			Assert.Equal(new[] { 1, 0, 4 }, simulate.full_stacks[0].action_stack.Select(a => a.id).ToArray());
			// Both cards hit for 120 - 40 / 2 = 100.
			Assert.Equal(5000 - 200, Param(simulate.full_stacks[0], 4).current_hp);
		}

		[Fact]
		public void APhysicalHitOnAnEnemyThatEnduresHalfOfItDoesHalfTheDamage()
		{
			BattleArcanaData enemy = BattleWorld.Card(99, 5000, 30, 40, 10);
			// Enduring 50 halves the physical hit: 120 - 40 / 2 = 100 becomes 50.
			enemy.physical_attr_endure = 50;
			using BattleWorld world = new BattleWorld(
				new[] { BattleWorld.Card(11, 1000, 120, 20, 100), null, null, null }, enemy);
			// This is set after the world is built because the constructor creates the attack
			// afresh without the physical flag.
			AppGameData.temporary.skill_data[0].physics_attack = true;

			BattleSimulate simulate = world.Simulate();

			BattleReactionStack hit = simulate.full_stacks[0].action_stack.Single(a => a.id == 0).skills[0].actions[0].reactions.Single();
			Assert.Equal(50, hit.fix_damage);
			Assert.Equal(5000 - 50, Param(simulate.full_stacks[0], 4).current_hp);
		}

		[Fact]
		public void TheScriptsSuitAndCriticalRulesScaleTheHit()
		{
			// Property 7 is strong against swords (x1.5); property 9 always hits critically, and a
			// critical doubles the hit.
			const string rules = @"
function CheckNormalSuit(p, n, s) if n > 0 and p[1] == 7 and s == 2 then return 150 end return 100 end
function CalcCriticalValue(p, n) if n > 0 and p[1] == 9 then return 100 end return 0 end
function GetDamageSwing() return 200, 200, 100, 100, 100, 100 end
";
			// The rules are appended after kRules, so they replace its CheckNormalSuit,
			// CalcCriticalValue and GetDamageSwing. Expected: the suited card's 100 becomes 150
			// and the critical card's 100 becomes 200, 350 off the enemy in all.
			BattleArcanaData suited = BattleWorld.Card(11, 1000, 120, 20, 100);
			suited.propertys.Add(7);
			BattleArcanaData critical = BattleWorld.Card(12, 1000, 120, 20, 50);
			critical.propertys.Add(9);
			BattleArcanaData enemy = BattleWorld.Card(99, 5000, 30, 40, 10);
			// Suit id 2 is the entry the constructor's suit table maps to ArcanaSuit.Sword.
			enemy.suit = 2;
			using BattleWorld world = new BattleWorld(new[] { suited, critical, null, null }, enemy, rules);

			BattleSimulate simulate = world.Simulate();

			BattleTurnStack turn = simulate.full_stacks[0];
			BattleReactionStack suit_hit = turn.action_stack.Single(a => a.id == 0).skills[0].actions[0].reactions.Single();
			BattleReactionStack critical_hit = turn.action_stack.Single(a => a.id == 1).skills[0].actions[0].reactions.Single();
			Assert.Equal(150, suit_hit.fix_damage);
			Assert.False(suit_hit.is_critical);
			Assert.Equal(200, critical_hit.fix_damage);
			Assert.True(critical_hit.is_critical);
			Assert.Equal(5000 - 350, Param(turn, 4).current_hp);
		}
	}
}

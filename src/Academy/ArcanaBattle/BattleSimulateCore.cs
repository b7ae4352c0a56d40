/*
 * Rules of one simulated battle turn: action order by speed, planned actions and skills, target
 * choice, avoidance, miss, damage, critical, guard, status effects, survival, arousal, and
 * round-end poison and SP. Tuning numbers are read once from Lua functions. Randomness comes from
 * independent Rand streams, plus per-turn base seeds drawn from UnityEngine.Random. SetPrior,
 * SetAction and SetEnd plan turn_stacks_ and list_id_priority_ ahead. SimulateAttack then changes
 * simulate_param_list_ and records every outcome in reaction stacks for display.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Academy.Arcana;
using Academy.GameData;
using Academy.Skill;
using static Academy.ArcanaBattle.SimulateCommon;

namespace Academy.ArcanaBattle
{
	/// <summary>
	/// シミュレートクラス
	/// The rules of one turn: action order, planned skills, hits, damage, states and the round end.
	/// </summary>
	public partial class BattleSimulate : SimulateParameter
	{
		//! 乱数の系統数
		private const int random_num = 20;

		//! 乱数の系統 (randoms_ の添字)
		private const int rand_action = 0;		// 行動数・スキル選択
		/// <summary>
		/// Each constant selects its own stream, so draws for one purpose do not shift another's
		/// sequence. For example, an extra target roll leaves the critical rolls unchanged.
		/// </summary>
		private const int rand_target = 1;		// 対象選択
		private const int rand_critical = 2;	// 会心
		private const int rand_status = 3;		// 状態異常付与
		private const int rand_difficulty = 4;	// 難易度
		private const int rand_minimum = 5;		// 下限値補正
		private const int rand_swing = 7;		// ダメージの振れ幅
		private const int rand_miss = 8;		// ミス
		private const int rand_arousal = 10;	// 覚醒
		private const int rand_sleep = 13;		// 眠りの解除
		private const int rand_survival = 14;	// くすの木
		private const int rand_chain = 16;		// 輪舞

		/// <summary>
		/// ベースシードの種類
		/// </summary>
		public enum RandmeName
		{
			/// <summary>
			/// Each value indexes one list in base_seeds_, and MaxNum is the number of lists
			/// InitSeed builds.
			/// </summary>
			Speed,				// 行動速度
			RoundSkillPointUp,	// ラウンド毎のSP上昇
			Skill,				// スキル判定
			MaxNum,
		}

		/// <summary>
		/// くすの木の発動記録 (一戦闘に一度)
		/// </summary>
		[Serializable]
		public class Surcicals
		{
			/// <summary>
			/// ApplyDamage checks this id, so each arcana is spared by survival at most once while
			/// the record stays in surcicals_.
			/// </summary>
			public int id;
			public int turn;
		}

		/// <summary>
		/// Deep copy through the binary formatter; every type in the graph is [Serializable].
		/// </summary>
		public static class CopyUtility
		{
			/// <summary>
			/// A null target is returned as is. Otherwise the graph is serialized into memory and
			/// read back, giving objects that share no references with the input.
			/// </summary>
			public static T DeepCopy<T>(T target)
			{
				if (target == null)
				{
					return target;
				}
				BinaryFormatter formatter = new BinaryFormatter();
				using (MemoryStream stream = new MemoryStream())
				{
					formatter.Serialize(stream, target);
					stream.Position = 0;
					return (T)formatter.Deserialize(stream);
				}
			}
		}

		//! 使用済みのベースシード数
		private int used_base_seed_ = 0;

		#region 初期化

		/// <summary>
		/// 共通の値をLuaから取得
		/// </summary>
		private void SetCommonValueFromLua()
		{
			// The indices follow the order of the Lua return values; fewer than six values would
			// make the indexing below throw.
			LuaResult = Controller_.env.GetFunction("GetDamageSwing").Call();
			damage_swing_critical_min = Convert.ToInt32(LuaResult[0]);
			damage_swing_critical_max = Convert.ToInt32(LuaResult[1]);
			damage_swing_min = Convert.ToInt32(LuaResult[2]);
			damage_swing_max = Convert.ToInt32(LuaResult[3]);
			damage_swing_critical2_min = Convert.ToInt32(LuaResult[4]);
			damage_swing_critical2_max = Convert.ToInt32(LuaResult[5]);

			LuaResult = Controller_.env.GetFunction("GetArousalValue").Call();
			arousal_pow_up = Convert.ToInt32(LuaResult[0]);
			arousal_def_up = Convert.ToInt32(LuaResult[1]);
			arousal_beauty_up = Convert.ToInt32(LuaResult[2]);
			arousal_hp_percent = Convert.ToInt32(LuaResult[3]);
			arousal_hp_limit = Convert.ToInt32(LuaResult[4]);

			LuaResult = Controller_.env.GetFunction("GetProtectValue").Call();
			damage_guard_cond_of_charge = Convert.ToInt32(LuaResult[0]);
			damage_min_cond_of_charge = Convert.ToInt32(LuaResult[1]);

			LuaResult = Controller_.env.GetFunction("GetCriticalRate").Call();
			magic_critical_rate = Convert.ToInt32(LuaResult[0]);
			coin_critical_rate = Convert.ToInt32(LuaResult[1]);

			LuaResult = Controller_.env.GetFunction("GetChargeUpValue").Call();
			arousal_chageup_value = Convert.ToInt32(LuaResult[0]);
			avoid_chageup_value = Convert.ToInt32(LuaResult[1]);

			// 輪舞達成の確率は回数分並ぶ
			LuaResult = Controller_.env.GetFunction("GetRinsenValue").Call();
			// The list length is set by the script, one entry per chain step. SimulateAttack
			// reuses the last entry for longer chains.
			rinsen_value = LuaResult.Select(v => Convert.ToInt32(v)).ToList();

			LuaResult = Controller_.env.GetFunction("GetDayOfWeekValue").Call();
			dayofweek_value = LuaResult.Select(v => Convert.ToInt32(v)).ToList();

			is_Lua = true;
		}

		/// <summary>
		/// 乱数生成用クラスを系統数分作成
		/// </summary>
		private void InitRandom()
		{
			randoms_.Clear();
			for (int i = 0; i < random_num; i++)
			{
				// Stream i is seeded with random_seed + i; for example, a seed of 500 gives
				// streams seeded 500 through 519.
				randoms_.Add(new Rand(random_seed + i));
			}
			// Each Rand reseeds the shared generator; it goes back to the base seed so the
			// draws that follow depend on random_seed only.
			UnityEngine.Random.seed = random_seed;
		}

		/// <summary>
		/// ターン毎のベースシードを作成
		/// </summary>
		private void InitSeed()
		{
			base_seeds_.Clear();
			used_base_seed_ = 0;
			for (int i = 0; i < (int)RandmeName.MaxNum; i++)
			{
				List<int> seeds = new List<int>();
				for (int turn = 0; turn < GetSimulateTurn(); turn++)
				{
					// Each list receives one value from 0 to 9999 per simulated turn. Every Speed
					// seed is drawn before any RoundSkillPointUp seed, so the loop order decides
					// which values each list gets.
					seeds.Add(UnityEngine.Random.Range(0, 10000));
				}
				base_seeds_.Add(seeds);
			}
		}

		/// <summary>
		/// ベースシードを取得 (進んだターン分ずらす)
		/// </summary>
		private long GetBaseSeed(int offset, int turn, RandmeName name)
		{
			List<int> seeds = base_seeds_[(int)name];
			// For example, after two UsedBaseSeed calls, turn 1 with offset 0 reads index 3.
			// Indices past the end are filled with fresh draws, which never throws but does
			// consume further UnityEngine.Random values.
			int index = used_base_seed_ + offset + turn;
			while (seeds.Count <= index)
			{
				seeds.Add(UnityEngine.Random.Range(0, 10000));
			}
			return seeds[index];
		}

		/// <summary>
		/// ターンが進んだのでシードを一つ進める
		/// </summary>
		private void UsedBaseSeed()
		{
			// This shifts every later GetBaseSeed lookup by one, in all three lists at once.
			used_base_seed_++;
		}

		/// <summary>
		/// シミュレートするターン数
		/// </summary>
		private int GetSimulateTurn()
		{
			return is_major ? major_simulate_turn : simulate_turn;
		}

		#endregion

		#region アルカナ・パラメータ

		/// <summary>
		/// 魔法陣のアルカナを取得 (プレイヤーとクラスメイトは空のデータ)
		/// </summary>
		private BattleArcanaData GetArcanaData(int index)
		{
			// Indices past arcana_list_ get a fresh, empty BattleArcanaData. A null stored in the
			// list is returned as null, which callers use to skip empty circles.
			if (index < arcana_list_.Count)
			{
				return arcana_list_[index];
			}
			return new BattleArcanaData();
		}

		/// <summary>
		/// 魔法陣のアルカナを差し替える
		/// </summary>
		private void SetArcanaData(BattleArcanaData arcana, int index)
		{
			// The container's arcana and its parameter are both replaced, and battle_id is set to
			// the slot index.
			AppGameData.temporary.arcana_battle_container.CheangeArcana(index, arcana);
			AppGameData.temporary.arcana_battle_container.SetArcanaParameter(index, new ArcanaObject.Parameter().SetData(arcana));
			AppGameData.temporary.arcana_battle_container.arcana_params[index].battle_id = index;
		}

		/// <summary>
		/// シミュレート結果のパラメータを戦闘に反映
		/// </summary>
		private void SetParamete(List<ArcanaObject.Parameter> param_stack)
		{
			List<ArcanaObject.Parameter> arcana_params = AppGameData.temporary.arcana_battle_container.arcana_params;
			for (int i = 0; i < param_stack.Count && i < arcana_params.Count; i++)
			{
				if (param_stack[i] == null)
				{
					continue;
				}
				// A null in the stack leaves that container parameter unchanged, and only the
				// overlap of the two lists is copied. Cloning keeps later simulation from writing
				// into the battle's parameters.
				arcana_params[i] = param_stack[i].Clone();
			}
		}

		#endregion

		#region 行動順

		/// <summary>
		/// 全ターンの行動順を作成
		/// </summary>
		private void SetPrior()
		{
			list_id_priority_.Clear();
			for (int turn = 0; turn < GetSimulateTurn(); turn++)
			{
				ActionOrder(turn, 0);
			}
		}

		/// <summary>
		/// ターンの行動順を作成. preemptive_type 1: 味方の先制 (敵は動かない) 2: 敵の先制 (敵だけ動く)
		/// </summary>
		private void ActionOrder(int turn, int preemptive_type)
		{
			// The list is padded so that list_id_priority_[turn] exists even when turns are built
			// out of order.
			while (list_id_priority_.Count <= turn)
			{
				list_id_priority_.Add(new TurnActionOrder());
			}

			int seed = (int)GetBaseSeed(0, turn, RandmeName.Speed);
			// Death flags come from the simulation parameters once they exist, and from the battle
			// container's parameters before that.
			List<ArcanaObject.Parameter> params_ = simulate_param_list_.Count > 0
				? simulate_param_list_ : AppGameData.temporary.arcana_battle_container.arcana_params;

			TurnActionOrder order = new TurnActionOrder();
			// プレイヤーとクラスメイトが先
			order.datas.Add(new ActionOrderParameter { id = player_id, default_agi = float.MaxValue, agi = float.MaxValue });
			if (turn_stacks_.Count > classmait_id)
			{
				order.datas.Add(new ActionOrderParameter { id = classmait_id, default_agi = float.MaxValue / 2f, agi = float.MaxValue / 2f });
			}

			for (int id = 0; id <= enemy_id && id < arcana_list_.Count; id++)
			{
				BattleArcanaData arcana = GetArcanaData(id);
				if (arcana == null)
				{
					continue;
				}
				// The speed varies by -10% to +10% with the turn's seed, e.g. agi 200 gives 180 to 220.
				float swing = ((seed + id * 7) % 21 - 10) / 100f;
				ActionOrderParameter p = new ActionOrderParameter();
				p.id = id;
				p.default_agi = arcana.agi * (1f + swing);
				p.agi = p.default_agi;
				p.is_die = (id < params_.Count && params_[id] != null) ? params_[id].IsDie() : false;
				order.datas.Add(p);
			}

			if (preemptive_type == (int)TargetType.player)
			{
				order.datas = order.datas.Where(a => a.id != enemy_id).ToList();
			}
			else if (preemptive_type == (int)TargetType.enemy)
			{
				order.datas = order.datas.Where(a => a.id == enemy_id).ToList();
			}

			// LINQ ordering is stable, so equal speeds keep the insertion order: player,
			// classmate, then ascending id.
			order.datas = order.datas.OrderByDescending(a => a.agi).ToList();
			list_id_priority_[turn] = order;
		}

		/// <summary>
		/// 現在のステータスで行動順を並び替え (優先権 → すばやさ)
		/// </summary>
		private void CurrentActionOrder(int turn)
		{
			foreach (ActionOrderParameter p in list_id_priority_[turn].datas)
			{
				// The player and classmate keep their fixed speeds. For an arcana, AgiUp 30 and
				// AgiDown 10 give a rate of 120, so 200 becomes 240; a negative rate clamps speed
				// to 0.
				if (p.id >= player_id || simulate_param_list_[p.id] == null)
				{
					continue;
				}
				List<SkillData> skills = simulate_param_list_[p.id].receive_skills;
				int rate = 100 + SkillManager.GetBuffValue(skills, SkillType.AgiUp) - SkillManager.GetBuffValue(skills, SkillType.AgiDown);
				p.agi = p.default_agi * Mathf.Max(rate, 0) / 100f;
			}

			// Lower priority values act first, with -1 putting the player and classmate ahead.
			// Ties fall back to speed, and the stable sort keeps the previous order after that.
			list_id_priority_[turn].datas = list_id_priority_[turn].datas
				.OrderBy(a => GetOrderPriority(a.id, turn))
				.ThenByDescending(a => a.agi)
				.ToList();
		}

		/// <summary>
		/// 最初に撃つスキルの優先権 (プレイヤーとクラスメイトは常に先)
		/// </summary>
		private int GetOrderPriority(int id, int turn)
		{
			if (id >= player_id)
			{
				return -1;
			}
			// A turn with no plan, or whose first skill has no actions, counts as Normal priority.
			if (turn_stacks_[id].action_stack.Count <= turn)
			{
				return (int)SkillPriorityType.Normal;
			}
			BattleTurnActionStack stack = turn_stacks_[id].action_stack[turn];
			if (stack.skills.Count <= 0 || stack.skills[0].actions.Count <= 0)
			{
				return (int)SkillPriorityType.Normal;
			}
			return stack.skills[0].actions[0].priority;
		}

		#endregion

		#region 行動予定

		/// <summary>
		/// 全ターン分の行動予定を作成
		/// </summary>
		private void SetAction()
		{
			for (int id = 0; id <= enemy_id; id++)
			{
				// 空いている魔法陣には予定を作らない
				if (GetArcanaData(id) == null)
				{
					continue;
				}
				// Only the missing turns are appended, each using the current count as its turn
				// number, so plans that already exist are kept.
				while (turn_stacks_[id].action_stack.Count < GetSimulateTurn())
				{
					turn_stacks_[id].action_stack.Add(GetTurnActionOnec(id, turn_stacks_[id].action_stack.Count));
				}
			}
		}

		/// <summary>
		/// 全ターン分のラウンド終了処理を作成
		/// </summary>
		private void SetEnd()
		{
			for (int id = 0; id <= enemy_id; id++)
			{
				if (GetArcanaData(id) == null)
				{
					continue;
				}
				// Adds one empty end entry per turn; SimulateTurnEnd fills in the values.
				while (turn_stacks_[id].end_stack.Count < GetSimulateTurn())
				{
					BattleEndStack end = new BattleEndStack();
					end.id = id;
					turn_stacks_[id].end_stack.Add(end);
				}
			}
		}

		/// <summary>
		/// 一ターン分の行動を作る. 行動数は最小～最大で、最大は確率で出る
		/// </summary>
		private BattleTurnActionStack GetTurnActionOnec(int id, int turn)
		{
			BattleTurnActionStack stack = new BattleTurnActionStack();
			stack.id = id;

			BattleArcanaData arcana = GetArcanaData(id);
			if (arcana == null)
			{
				return stack;
			}

			// Example with min 1, max 3 and probability 30: a roll below 30 gives 3 actions, any
			// other roll gives 1. A minimum of 0 still yields 1 action.
			int count = Mathf.Max(arcana.min_action_count, 1);
			if (arcana.max_action_count > count && randoms_[rand_action].genrand_N(0, max_skill_point) < arcana.max_action_probability)
			{
				count = arcana.max_action_count;
			}
			stack.action_count = count;
			// The stack uses offset 0, while each action uses its action number as the offset. So
			// action 1 of turn t reads the same seed as action 0 of turn t+1.
			stack.skill_seed = (int)GetBaseSeed(0, turn, RandmeName.Skill);

			for (int i = 0; i < count; i++)
			{
				stack.skills.Add(GetSkillOnec(id, turn, i, -1, -1));
			}
			return stack;
		}

		/// <summary>
		/// スキルを一つ作る. skill_index -1: 通常スキルからランダム 6: 必殺技. hit_count -1: スキルの攻撃回数
		/// </summary>
		private BattleSkillStack GetSkillOnec(int id, int turn, int action_num, int skill_index, int hit_count)
		{
			BattleArcanaData arcana = GetArcanaData(id);
			// A missing skill list is treated as empty, which leads to normal_skill_id.
			List<int> skill_ids = arcana.skill_data ?? new List<int>();

			int skill_num = skill_index;
			if (skill_num < 0)
			{
				// 通常スキル (0～5) のうち設定されているもの
				List<int> nums = new List<int>();
				// The candidates are the slots below special_skill that hold a nonzero id. When
				// there are none, slot 0 is used.
				for (int i = 0; i < special_skill && i < skill_ids.Count; i++)
				{
					if (skill_ids[i] != 0)
					{
						nums.Add(i);
					}
				}
				skill_num = nums.Count > 0 ? nums[randoms_[rand_action].genrand_N(0, nums.Count)] : 0;
			}

			// An empty or out-of-range slot falls back to normal_skill_id; for example, slot 0
			// holding 0 uses the normal skill.
			int skill_id = (skill_num < skill_ids.Count && skill_ids[skill_num] != 0) ? skill_ids[skill_num] : normal_skill_id;
			SkillData skill = SkillManager.GetSkillData(skill_id);

			// A positive hit_count overrides the skill. Otherwise the skill's attack_count is
			// used, with at least one hit.
			int count = hit_count > 0 ? hit_count : Mathf.Max(skill.attack_count, 1);

			BattleSkillStack skill_stack = new BattleSkillStack();
			skill_stack.use_special_skill = (skill_num == special_skill);
			for (int i = 0; i < count; i++)
			{
				BattleActionStack action = new BattleActionStack();
				action.skill_num = skill_num;
				action.skill_id = skill_id;
				action.skill_seed = (int)GetBaseSeed(action_num, turn, RandmeName.Skill);
				action.skill_difficulty = randoms_[rand_difficulty].genrand_N(0, max_skill_point);
				// A roll below 50 enables the damage floor that CalcDamage applies.
				action.damage_minimum = 50 > randoms_[rand_minimum].genrand_N(0, max_skill_point);
				action.target_type = SimulateCommon.GetTargetType(id, skill);
				// Each hit draws its own swing percent, which CalcDamage later applies as damage ×
				// swing / 100.
				action.damage_swing = randoms_[rand_swing].genrand_N(damage_swing_min, damage_swing_max + 1);
				action.priority = SkillManager.GetPriority(skill);
				// Adds one zero per circle from 0 to enemy_id, so SimulateHit can index both lists
				// by target id.
				for (int j = 0; j <= enemy_id; j++)
				{
					action.avoid_probability.Add(0);
					action.critical_probability.Add(0);
				}
				skill_stack.actions.Add(action);
			}
			return skill_stack;
		}

		/// <summary>
		/// 輪舞 (連鎖) スキルか
		/// </summary>
		private bool isChainSkill(int skill_id)
		{
			LuaResult = Controller_.env.GetFunction("IsChainSkill").Call(skill_id);
			return Convert.ToBoolean(LuaResult[0]);
		}

		/// <summary>
		/// ロールバックを撃つ別のアルカナを探す (いなければ-1)
		/// </summary>
		private int search_RewindArcana(int turn, int current)
		{
			// Scans ids below ActionRole.Player, skipping the current arcana and any missing or
			// dead one. The lowest matching id wins.
			for (int i = 0; i < (int)ActionSelect.ActionRole.Player; i++)
			{
				if (i == current || simulate_param_list_[i] == null || simulate_param_list_[i].IsDie())
				{
					continue;
				}
				if (turn_stacks_[i].action_stack.Count > turn && isRewindSkill(turn_stacks_[i].action_stack[turn], i))
				{
					return i;
				}
			}
			return -1;
		}

		#endregion

		#region 攻撃

		/// <summary>
		/// 行動を一つ実行する. 実行されなかったとき (行動なし・死亡) は負の値
		/// </summary>
		private int SimulateAttack(BattleTurnActionStack stack, int turn, int order)
		{
			if (stack == null)
			{
				return -1;
			}

			int attacker = stack.id;
			// Only arcana are checked for missing or dead parameters; the player and classmate
			// always act.
			if (attacker < player_id)
			{
				if (simulate_param_list_[attacker] == null || simulate_param_list_[attacker].IsDie())
				{
					return -1;
				}
			}

			int hit = 0;
			foreach (BattleSkillStack skill_stack in stack.skills)
			{
				if (attacker < player_id && simulate_param_list_[attacker].IsDie())
				{
					break;
				}
				if (skill_stack.use_special_skill && attacker < player_id)
				{
					// 必殺技はSPを使い切る
					simulate_param_list_[attacker].SetCurrentSkillPoint(0);
				}

				int chain = 0;
				foreach (BattleActionStack action in skill_stack.actions)
				{
					// 輪舞の二回目以降は確率で途切れる
					if (chain > 0 && isChainSkill(action.skill_id) && rinsen_value.Count > 0)
					{
						// For example, with rinsen_value [80, 50], chain step 1 uses 80, and steps
						// 2 and later use 50. A roll at or above the value ends the rest of this
						// skill's hits.
						int prob = rinsen_value[Mathf.Min(chain - 1, rinsen_value.Count - 1)];
						if (randoms_[rand_chain].genrand_N(0, max_skill_point) >= prob)
						{
							break;
						}
					}
					chain++;

					// Player and classmate actions that already carry reactions replay their
					// recorded damage without targeting or rolls.
					if (attacker >= player_id && action.reactions.Count > 0)
					{
						// プレイヤーとクラスメイトの結果は決まっている
						foreach (BattleReactionStack reaction in action.reactions)
						{
							if (reaction.fix_damage > 0)
							{
								ApplyDamage(reaction, reaction.id, reaction.fix_damage, turn);
							}
						}
						hit++;
						continue;
					}

					SkillData skill = SkillManager.GetSkillData(action.skill_id);
					action.reactions.Clear();
					// Arcana choose new targets on every hit. The player side keeps the targets it
					// was given unless that list is empty.
					if (action.targets.Count <= 0 || attacker < player_id)
					{
						action.targets = SelectTargets(attacker, skill, action.target_type);
					}
					action.target_count = action.targets.Count;

					foreach (int target in action.targets)
					{
						// Out-of-range or empty targets are skipped and get no reaction.
						if (target < 0 || target > enemy_id || simulate_param_list_[target] == null)
						{
							continue;
						}
						BattleReactionStack reaction = new BattleReactionStack();
						reaction.id = target;
						SimulateHit(attacker, target, skill, action, reaction, turn);
						action.reactions.Add(reaction);
					}
					hit++;
				}
			}

			return hit;
		}

		/// <summary>
		/// スキルの対象を選ぶ. target_type 1: 味方 (0～3) 2: 敵 (4)
		/// </summary>
		private List<int> SelectTargets(int attacker, SkillData skill, int target_type)
		{
			List<int> targets = new List<int>();

			// 魅了されていると攻撃が味方に向かう
			if (attacker < player_id && !skill.buff_only && !SkillManager.IsSelfSkill(skill)
				&& SkillManager.IsResaveSkill(simulate_param_list_[attacker].receive_skills, SkillType.Admire))
			{
				// Charm swaps side 1 and side 2; any other value becomes 1.
				target_type = target_type == 1 ? 2 : 1;
			}

			// Self-only skills used by an arcana hit just the user. The player side falls through
			// to side selection.
			if (SkillManager.IsSelfSkill(skill) && !skill.target_ally && attacker < player_id)
			{
				targets.Add(attacker);
				return targets;
			}

			bool revive = skill.type == (int)SkillType.Resuscitation;
			List<int> candidates = new List<int>();
			// Side 1 covers ids 0 to enemy_id - 1, and any other side means enemy_id alone.
			int first = target_type == 1 ? 0 : enemy_id;
			int last = target_type == 1 ? enemy_id - 1 : enemy_id;
			for (int i = first; i <= last; i++)
			{
				if (i >= simulate_param_list_.Count || simulate_param_list_[i] == null)
				{
					continue;
				}
				ArcanaObject.Parameter p = simulate_param_list_[i];
				// Revival targets dead arcana with a positive max HP; every other skill targets
				// living ones.
				if (revive ? (p.IsDie() && p.GetMaxHp() > 0) : !p.IsDie())
				{
					candidates.Add(i);
				}
			}

			// 対象数が0以下か4以上なら全員
			if (skill.target <= 0 || skill.target >= 4 || candidates.Count <= skill.target)
			{
				return candidates;
			}
			for (int i = 0; i < skill.target; i++)
			{
				int pick = randoms_[rand_target].genrand_N(0, candidates.Count);
				targets.Add(candidates[pick]);
				candidates.RemoveAt(pick);
			}
			return targets;
		}

		/// <summary>
		/// 一人に対する一撃
		/// </summary>
		private void SimulateHit(int attacker, int target, SkillData skill, BattleActionStack action, BattleReactionStack reaction, int turn)
		{
			ArcanaObject.Parameter defender = simulate_param_list_[target];
			BattleArcanaData defender_data = GetArcanaData(target);
			BattleArcanaData attacker_data = attacker < player_id ? GetArcanaData(attacker) : null;
			ArcanaObject.Parameter attacker_param = attacker < player_id ? simulate_param_list_[attacker] : null;
			// This is true when exactly one of attacker and target is below enemy_id.
			bool enemy_side = (attacker < enemy_id) != (target < enemy_id);

			reaction.max_damage = defender.current_hp;
			reaction.damage_swing = action.damage_swing;

			// 回復
			if (skill.type == (int)SkillType.Recovery)
			{
				// Example with max HP 1000 and value 25: the heal is 250, then capped at the
				// missing HP, so a target at full HP heals 0.
				int heal = Mathf.Max(defender.GetMaxHp() * skill.value / 100, 1);
				heal = Mathf.Min(heal, defender.GetMaxHp() - defender.current_hp);
				defender.current_hp += heal;
				reaction.fix_damage = -heal;
				reaction.buff_only_hit = true;
				return;
			}
			// 蘇生
			if (skill.type == (int)SkillType.Resuscitation)
			{
				if (defender.IsDie())
				{
					defender.current_hp = Mathf.Max(defender.GetMaxHp() * skill.value / 100, 1);
					defender.skip_round = -2;
					reaction.is_resuscitation = 1;
					reaction.fix_damage = -defender.current_hp;
				}
				reaction.buff_only_hit = true;
				return;
			}

			// バフ・デバフのみのスキル
			if (skill.buff_only || !enemy_side)
			{
				reaction.buff_only_hit = true;
				if (skill.type != (int)SkillType.None && skill.type != (int)SkillType.Miss)
				{
					GiveSkill(attacker_data, defender, defender_data, skill, reaction, enemy_side);
				}
				return;
			}

			// 回避 (難易度が回避率を下回ったら回避)
			int avoid = 0;
			// Only arcana targets can dodge; the player side keeps an avoid value of 0.
			if (defender_data != null && target < player_id)
			{
				avoid = ArcanaProperty.Avoidance(defender_data) + defender_data.avoid
					+ SkillManager.GetBuffValue(defender.receive_skills, SkillType.AvoidanceUp)
					- SkillManager.GetBuffValue(defender.receive_skills, SkillType.AvoidanceDown);
				// 眠り・麻痺・脅しの間は避けられない
				if (SkillManager.IsResaveSkill(defender.receive_skills, SkillType.Sleep)
					|| SkillManager.IsResaveSkill(defender.receive_skills, SkillType.Paralysis)
					|| SkillManager.IsResaveSkill(defender.receive_skills, SkillType.Threat))
				{
					avoid = 0;
				}
				// For example, a property of 10, data avoid 5, AvoidanceUp 20 and AvoidanceDown 5
				// give 30, so a difficulty below 30 dodges.
				avoid = Mathf.Clamp(avoid, 0, max_skill_point);
			}
			action.avoid_probability[target] = avoid;
			if (action.skill_difficulty < avoid)
			{
				reaction.avoid = true;
				// 避けた側は稀にSPが上がる
				defender.AddCurrentSkillPoint(avoid_chageup_value);
				reaction.add_skill_point = avoid_chageup_value;
				return;
			}

			// ミス
			if (attacker_data != null && randoms_[rand_miss].genrand_N(0, max_skill_point) < ArcanaProperty.Miss(attacker_data))
			{
				reaction.is_miss = 1;
				return;
			}

			int damage;
			if (attacker_data == null)
			{
				// プレイヤーとクラスメイトは固定値
				damage = action.damage;
				reaction.base_damage = damage;
			}
			else
			{
				damage = CalcDamage(attacker, target, skill, action, reaction, attacker_param, attacker_data, defender, defender_data);
			}

			ApplyDamage(reaction, target, damage, turn);

			if (attacker_param != null)
			{
				// 攻撃した側もSPが貯まる
				attacker_param.AddCurrentSkillPoint(skillpoint_.Attack(GetCharge(attacker_data, attacker_param)));
			}

			// 状態異常・デバフも付く
			if (!defender.IsDie() && skill.type != (int)SkillType.None && skill.type != (int)SkillType.Miss)
			{
				GiveSkill(attacker_data, defender, defender_data, skill, reaction, enemy_side);
			}
		}

		/// <summary>
		/// ダメージ計算
		/// (攻撃力 × 威力 - 防御力 / 2) × 振れ幅 × 会心 × 属性 × スート × 属性日
		/// </summary>
		private int CalcDamage(int attacker, int target, SkillData skill, BattleActionStack action, BattleReactionStack reaction,
			ArcanaObject.Parameter attacker_param, BattleArcanaData attacker_data, ArcanaObject.Parameter defender, BattleArcanaData defender_data)
		{
			bool attacker_arousal = SkillManager.IsResaveSkill(attacker_param.receive_skills, SkillType.Arousal);
			bool defender_arousal = SkillManager.IsResaveSkill(defender.receive_skills, SkillType.Arousal);

			// Rates are percents around 100. For example, PowUp 20 with an arousal bonus of 30
			// gives 150, and a negative total clamps attack to 0 below.
			int pow_rate = 100 + SkillManager.GetBuffValue(attacker_param.receive_skills, SkillType.PowUp)
				- SkillManager.GetBuffValue(attacker_param.receive_skills, SkillType.PowDown)
				+ (attacker_arousal ? arousal_pow_up : 0);
			if (skill.magic_attack)
			{
				pow_rate += SkillManager.GetBuffValue(attacker_param.receive_skills, SkillType.MagicAtkUp);
			}
			if (skill.coin_attack)
			{
				pow_rate += SkillManager.GetBuffValue(attacker_param.receive_skills, SkillType.CoinAtkUp);
			}
			int def_rate = 100 + SkillManager.GetBuffValue(defender.receive_skills, SkillType.DefUp)
				- SkillManager.GetBuffValue(defender.receive_skills, SkillType.DefDown)
				+ (defender_arousal ? arousal_def_up : 0);

			float pow = attacker_data.pow * Mathf.Max(pow_rate, 0) / 100f;
			float def = (defender_data != null ? defender_data.def : 0) * Mathf.Max(def_rate, 0) / 100f;
			int power = skill.value > 0 ? skill.value : 100;

			// Example with pow 150, power 120 and def 60: 180 - 30 = 150, and a swing of 95 gives
			// 142.5. A result below zero clamps to 0.
			float damage = Mathf.Max(pow * power / 100f - def / 2f, 0f);
			damage = damage * action.damage_swing / 100f;

			// 会心
			int critical = ArcanaProperty.Critical(attacker_data)
				+ SkillManager.GetBuffValue(attacker_param.receive_skills, SkillType.CriticalUp)
				- SkillManager.GetBuffValue(attacker_param.receive_skills, SkillType.CriticalDown);
			critical = Mathf.Clamp(critical, 0, max_skill_point);
			action.critical_probability[target] = critical;
			// The critical roll and, for skills that are neither magic nor coin, the rate roll
			// both draw from rand_critical. So the rate draw shifts the next critical roll.
			if (randoms_[rand_critical].genrand_N(0, max_skill_point) < critical)
			{
				int rate;
				if (skill.magic_attack)
				{
					rate = magic_critical_rate;
				}
				else if (skill.coin_attack)
				{
					rate = coin_critical_rate;
				}
				else if (SkillManager.IsContinueCritical(skill))
				{
					rate = randoms_[rand_critical].genrand_N(damage_swing_critical2_min, damage_swing_critical2_max + 1);
				}
				else
				{
					rate = randoms_[rand_critical].genrand_N(damage_swing_critical_min, damage_swing_critical_max + 1);
				}
				// Continuing the example, a rate of 150 turns 142.5 into 213.75.
				damage = damage * rate / 100f;
				reaction.is_critical = true;
				reaction.critical_pow = 1;
			}

			if (defender_data != null)
			{
				// Attribute, suit and day-of-week are percent multipliers; the attribute is
				// skipped when there is no defender data.
				damage = damage * ArcanaProperty.AttackAttributeArcana(skill, defender_data) / 100f;
			}
			damage = damage * ArcanaProperty.Suit(attacker_data, target) / 100f;
			damage = damage * ArcanaProperty.Week(attacker_data, target) / 100f;

			// The value is floored once, after every multiplier: 213.75 becomes 213.
			int result = Mathf.FloorToInt(damage);
			reaction.base_damage = result;

			// 下限値補正
			if (result < action.damage_min && action.damage_minimum)
			{
				result = action.damage_min;
				reaction.is_minimum = 1;
			}

			// ガード中はダメージが下がる. SPが足りていれば最低保証だけ
			List<SkillData> guards = SkillManager.GetResaveSkills(defender.receive_skills, SkillType.Guard);
			// When the defender has at least damage_guard_cond_of_charge SP, that SP is spent and
			// the damage is capped at damage_min_cond_of_charge. Otherwise the first guard's value
			// is taken as a percent cut; for example, 40 gives 213 × 60 / 100 = 127.
			if (guards.Count > 0 && result > 0)
			{
				reaction.guard_atatus = (int)GuadStatus.Defend_0;
				if (defender.GetCurrentSkillPoint() >= damage_guard_cond_of_charge)
				{
					result = Mathf.Min(result, damage_min_cond_of_charge);
					reaction.guard_skill_point = damage_guard_cond_of_charge;
					defender.AddCurrentSkillPoint(-damage_guard_cond_of_charge);
				}
				else
				{
					result = result * Mathf.Clamp(100 - guards[0].value, 0, 100) / 100;
				}
			}
			return result;
		}

		/// <summary>
		/// ダメージを与える. 倒れるときはくすの木を試す
		/// </summary>
		private void ApplyDamage(BattleReactionStack reaction, int target, int damage, int turn)
		{
			ArcanaObject.Parameter defender = simulate_param_list_[target];
			// Zero or negative damage, or a missing defender, records max(damage, 0) and changes
			// nothing else: no sleep roll and no SP.
			if (defender == null || damage <= 0)
			{
				reaction.fix_damage = Mathf.Max(damage, 0);
				return;
			}

			reaction.max_damage = defender.current_hp;
			// Capping at current HP keeps HP from going below 0, so fix_damage is the HP actually
			// lost.
			damage = Mathf.Min(damage, defender.current_hp);
			reaction.fix_damage = damage;
			defender.current_hp -= damage;

			// 攻撃を受けると眠りが解けることがある
			defender.receive_skills = SkillManager.SleepAttackCure(defender.receive_skills, randoms_[rand_sleep].genrand_N(0, max_skill_point));

			BattleArcanaData data = GetArcanaData(target);
			if (defender.IsDie())
			{
				// The survival roll is drawn on every lethal hit, even when the arcana has already
				// survived once.
				int difficulty = randoms_[rand_survival].genrand_N(0, max_skill_point);
				if (data != null && !surcicals_.Exists(s => s.id == target) && ArcanaProperty.Survival(data, difficulty))
				{
					// くすの木: HP1で踏みとどまる
					defender.current_hp = 1;
					// One HP remains, so the recorded damage drops by 1; for example, 80 HP taking
					// 80 records 79.
					reaction.fix_damage = damage - 1;
					reaction.survival_difficulty = difficulty;
					SkillData survival = SkillManager.GetSurvivalSkill();
					reaction.r_receive_skills.Add(survival);
					reaction.receive_skill_type.Add(survival.type);
					surcicals_.Add(new Surcicals { id = target, turn = turn });
				}
				else
				{
					reaction.is_die = 1;
					// A dead arcana loses all its states and use_skill, and gets no SP or arousal
					// check.
					defender.receive_skills.Clear();
					defender.use_skill = false;
					return;
				}
			}

			// 受けた側のSP
			int add = skillpoint_.Damage(damage, defender.GetMaxHp(), GetCharge(data, defender));
			defender.AddCurrentSkillPoint(add);
			reaction.add_skill_point += add;

			// 残りHPが少ないと覚醒することがある
			if (target < enemy_id && data != null && !arousals_[target].arousal)
			{
				int percent = defender.GetMaxHp() > 0 ? defender.current_hp * 100 / defender.GetMaxHp() : 0;
				// Example with max HP 1000 and 150 left: the percent is 15, using integer
				// division. With arousal_hp_percent at 20, the arcana qualifies if 150 is at least
				// arousal_hp_limit.
				if (percent <= arousal_hp_percent && defender.current_hp >= arousal_hp_limit)
				{
					reaction.arousal_probability = data.arousal_probability;
					reaction.arousal_seed = randoms_[rand_arousal].seed;
					reaction.arousal_seed_count = randoms_[rand_arousal].count;
					// SetArousal consumes this pending flag and clears it.
					arousals_[target].arousal = ArcanaProperty.Arousal(data);
				}
			}
		}

		/// <summary>
		/// 状態異常・バフ・デバフを付ける. 敵からの付与は耐性ときれいさで確率が下がる
		/// </summary>
		private void GiveSkill(BattleArcanaData attacker_data, ArcanaObject.Parameter defender, BattleArcanaData defender_data, SkillData skill, BattleReactionStack reaction, bool enemy_side)
		{
			if (enemy_side && defender_data != null)
			{
				// The base chance is skill.value when it lies strictly between 0 and
				// max_skill_point, and max_skill_point otherwise.
				float prob = skill.value > 0 && skill.value < max_skill_point ? skill.value : max_skill_point;
				// 耐性は100で1倍、高いほど掛かりにくい
				prob = prob / Mathf.Max(ArcanaProperty.StatusEndure(defender_data, skill.type), 0.01f) / ArcanaProperty.StatusDisorder(defender_data, skill.type);
				if (attacker_data != null && defender_data.beauty > 0)
				{
					prob = prob * Mathf.Clamp((float)attacker_data.beauty / defender_data.beauty, 0.5f, 1.5f);
				}
				int probability = Mathf.Clamp(Mathf.FloorToInt(prob), 0, max_skill_point);
				reaction.beauty_probability = probability;
				reaction.manage_probability = probability;
				// A roll at or above the chance resists. Effects given from the same side skip
				// this check and always land.
				if (randoms_[rand_status].genrand_N(0, max_skill_point) >= probability)
				{
					return;
				}
			}

			// Cloning lets this defender's turn count be set without touching the shared skill
			// data.
			SkillData give = skill.clone();
			give.turn = SkillManager.GetSkillTurn(skill.type);
			defender.receive_skills = SkillManager.AddResaveSkill(defender.receive_skills, give);
			reaction.r_receive_skills.Add(give);
			reaction.receive_skill_type.Add(give.type);

			if (skill.type == (int)SkillType.RoundSkip || skill.type == (int)SkillType.SpecialSkip)
			{
				// This raises skip_round to at least 1 and never lowers a higher value.
				defender.skip_round = Mathf.Max(defender.skip_round, 1);
			}
		}

		/// <summary>
		/// チャージ補正 (プロパティ + バフ)
		/// </summary>
		private int GetCharge(BattleArcanaData data, ArcanaObject.Parameter param)
		{
			// Without data the property counts as 0, and only the buffs apply.
			int charge = data != null ? ArcanaProperty.Charge(data) : 0;
			return charge + SkillManager.GetBuffValue(param.receive_skills, SkillType.ChargeUP)
				- SkillManager.GetBuffValue(param.receive_skills, SkillType.ChargeDown);
		}

		#endregion

		#region ラウンド終了

		/// <summary>
		/// ラウンド終了: 毒のダメージとSPの上昇. ロールバックしたラウンドは何もしない
		/// </summary>
		private void SimulateTurnEnd(BattleEndStack end_stack, bool is_back)
		{
			// The fields are cleared first, so a skipped or dead round records zeros.
			end_stack.poison_damage = 0;
			end_stack.poison_type = 0;
			end_stack.end_skill_point = 0;

			ArcanaObject.Parameter param = simulate_param_list_[end_stack.id];
			if (param == null || param.IsDie() || is_back)
			{
				return;
			}

			// Poison is capped at the current HP. EvilPoison records type 2, any other poison type
			// 1, and a poison kill clears states and skips the round SP.
			int poison = Mathf.Min(SkillManager.GetPoisonDamage(param.receive_skills), param.current_hp);
			if (poison > 0)
			{
				end_stack.poison_damage = poison;
				end_stack.poison_type = SkillManager.IsResaveSkill(param.receive_skills, SkillType.EvilPoison) ? 2 : 1;
				param.current_hp -= poison;
				if (param.IsDie())
				{
					param.receive_skills.Clear();
					return;
				}
			}

			// Adding the id to the round seed gives each arcana its own roll.
			int sp = skillpoint_.Round(battle_stack_.chargeByRoundRandSeed + end_stack.id, GetCharge(GetArcanaData(end_stack.id), param));
			param.AddCurrentSkillPoint(sp);
			end_stack.end_skill_point = sp;
		}

		/// <summary>
		/// 行動後の全員の状態を表示用に残す
		/// </summary>
		private void SetDisplaySkills(List<List<SkillData>> t_receive_skills, int id)
		{
			// The snapshot covers ids 0 to enemy_id, with cloned skills, so later changes do not
			// alter it. Missing entries get empty lists.
			t_receive_skills.Clear();
			for (int i = 0; i <= enemy_id; i++)
			{
				List<SkillData> skills = new List<SkillData>();
				if (i < simulate_param_list_.Count && simulate_param_list_[i] != null)
				{
					foreach (SkillData s in simulate_param_list_[i].receive_skills)
					{
						skills.Add(s.clone());
					}
				}
				t_receive_skills.Add(skills);
			}
		}

		/// <summary>
		/// 自動回復 (最大HPに対する%). 死亡中・HP満タンなら何もしない
		/// </summary>
		private BattleTurnActionStack AutoSelfRecover(int value, int id)
		{
			ArcanaObject.Parameter param = simulate_param_list_[id];
			// Returns null when there is nothing to heal, so callers must check for null.
			if (param == null || param.IsDie() || param.current_hp >= param.GetMaxHp() || value <= 0)
			{
				return null;
			}

			int heal = Mathf.Max(param.GetMaxHp() * value / 100, 1);
			heal = Mathf.Min(heal, param.GetMaxHp() - param.current_hp);
			param.current_hp += heal;

			SkillData skill = SkillManager.GetAutoSelfRecoverSkill();
			BattleActionStack action = new BattleActionStack();
			action.skill_id = skill.id;
			action.target_type = SimulateCommon.GetTargetType(id, skill);
			action.targets.Add(id);
			action.damage_swing = max_skill_point;
			BattleReactionStack reaction = new BattleReactionStack();
			reaction.id = id;
			reaction.fix_damage = -heal;
			reaction.buff_only_hit = true;
			action.reactions.Add(reaction);

			BattleSkillStack skill_stack = new BattleSkillStack();
			skill_stack.actions.Add(action);
			BattleTurnActionStack stack = new BattleTurnActionStack();
			stack.id = id;
			stack.action_count = 1;
			stack.skills.Add(skill_stack);
			return stack;
		}

		#endregion

		#region 覚醒

		/// <summary>
		/// 覚醒のスタックを作る (反応の先頭は覚醒したアルカナ)
		/// </summary>
		private BattleTurnActionStack GetArousalAction(int id)
		{
			SkillData skill = SkillManager.GetArousalSkill();

			BattleActionStack action = new BattleActionStack();
			action.skill_id = skill.id;
			action.skill_num = 0;
			action.target_type = SimulateCommon.GetTargetType(id, skill);
			action.targets.Add(id);
			action.damage_swing = max_skill_point;
			action.skill_difficulty = max_skill_point;
			BattleReactionStack self = new BattleReactionStack();
			self.id = id;
			self.buff_only_hit = true;
			action.reactions.Add(self);

			BattleSkillStack skill_stack = new BattleSkillStack();
			skill_stack.actions.Add(action);
			BattleTurnActionStack stack = new BattleTurnActionStack();
			stack.id = id;
			stack.action_count = 1;
			stack.skills.Add(skill_stack);
			return stack;
		}

		/// <summary>
		/// 覚醒させる: 覚醒スキルが付き、is_heal なら HP が全快する
		/// </summary>
		private void SetArousal(BattleTurnStack battle_stack, int id, BattleTurnActionStack current_action_stack, bool is_heal)
		{
			// The flag is cleared before the death check, so a dead arcana loses its pending
			// arousal.
			arousals_[id].arousal = false;
			ArcanaObject.Parameter param = simulate_param_list_[id];
			if (param == null || param.IsDie())
			{
				return;
			}

			BattleTurnActionStack action = GetArousalAction(id);
			// Reaction 0 is the self reaction that GetArousalAction built.
			BattleReactionStack reaction = action.skills[0].actions[0].reactions[0];
			reaction.arousal_probability = arousals_[id].arousal_probability;
			reaction.arousal_seed = randoms_[rand_arousal].seed;
			reaction.arousal_seed_count = randoms_[rand_arousal].count;

			SkillData skill = SkillManager.GetArousalSkill();
			param.receive_skills = SkillManager.AddResaveSkill(param.receive_skills, skill);
			reaction.r_receive_skills.Add(skill);
			reaction.receive_skill_type.Add(skill.type);
			if (is_heal)
			{
				// 回復した分をダメージ欄に入れる (開幕の覚醒と同じ)
				reaction.fix_damage = param.GetMaxHp() - param.current_hp;
				param.current_hp = param.GetMaxHp();
			}
			foreach (SkillData s in param.receive_skills)
			{
				action.receive_skill_type.Add(s.type);
			}
			SetDisplaySkills(action.t_receive_skills, id);
			battle_stack.action_stack.Add(action);
		}

		/// <summary>
		/// ロールバック後の覚醒SP
		/// </summary>
		private int GetArousalChageupValue(int id)
		{
			// The sum is clamped to 0 through max_skill_point; for example, 70 + 40 becomes
			// max_skill_point if that is 100.
			return Mathf.Clamp(simulate_param_list_[id].GetCurrentSkillPoint() + arousal_chageup_value, 0, max_skill_point);
		}

		#endregion
	}
}

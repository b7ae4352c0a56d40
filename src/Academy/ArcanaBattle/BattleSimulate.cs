/*
 * Runs and steers a turn-based battle simulation over shared state in
 * AppGameData.temporary.arcana_battle_container. Initialize must run first: it fills the
 * table_reset_ and arousals_ lists, seeds the random generators from the current time, and builds
 * the per-slot turn stacks. Event handlers (formation change, prophecy, victory, support,
 * continue) clear the computed tables with ResetTable, raise a reset flag, and often re-run
 * SimulateStart and save through ArcanaBattleResume. SetStackOnec then commits the first simulated
 * turn and drops it from every parallel list, so index 0 always refers to the next turn.
 */
using Academy;
using Academy.Arcana;
using Academy.GameData;
using Academy.Skill;
using LitJson;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static Academy.ArcanaBattle.SimulateCommon;

namespace Academy.ArcanaBattle
{
	[AddComponentMenu("ArcanaBattle/BattleSimulate")]
	public partial class BattleSimulate : SimulateParameter
	{
		private const int major_simulate_turn = 2;
		/// <summary>
		/// enemy_id serves as the enemy's index in arcana_params and turn_stacks_, and as the id
		/// that marks enemy actions inside action stacks.
		/// </summary>
		private const int enemy_id = 4;
		private const int player_id = 5;
		private const int classmait_id = 6;
		public const int special_skill = 6;
		private const int normal_skill_num = 7;
		/// <summary>
		/// Used as the upper bound of the 0 to 100 rolls in OpeningArousal and SetProphecyQueue,
		/// and as the forced roll when a prophecy is declared right.
		/// </summary>
		private const int max_skill_point = 100;
		private const int normal_skill_id = 36;

		/// <summary>
		/// Four flags created by Initialize. Index 0 is raised by Continue and ReSimulate, 1 by
		/// SetChangeArcanaData and SetSupport, and 2 by OpeningArousal; isUserControll reads 3.
		/// Indexing before Initialize throws.
		/// </summary>
		private List<bool> table_reset_ = new List<bool>();

		private int simulate_turn = 10;
		private List<BattleArcanaData> arcana_list_ = new List<BattleArcanaData>();
		private List<ArcanaObject.Parameter> simulate_param_list_ = new List<ArcanaObject.Parameter>();

		private bool is_arousal_;
		/// <summary>
		/// One flag per slot 0 to 4, created in Initialize. OpeningArousal sets and then clears a
		/// slot's flag, so it is false again once that method returns.
		/// </summary>
		private List<ArousalFlag> arousals_ = new List<ArousalFlag>();
		public ArcanaBattleController Controller_ { get; set; }
		public List<ArcanaBattleContainer.SkillItem> repair_playerskills_;
		public int repair_player_mp;
		private bool is_player_win_;
		private bool is_enemy_win_;
		public bool ProphecyResult;

		private List<Surcicals> surcicals_ = new List<Surcicals>();

		/// <summary>
		/// Rebuilt by InitRandom. Entry 11 supplies the prophecy rolls, and entry rand_arousal
		/// supplies the awakening rolls.
		/// </summary>
		private List<Rand> randoms_ = new List<Rand>();
		private List<List<int>> base_seeds_ = new List<List<int>>();
		public int random_seed; //!< 乱数生成ベースシード値

		//!あらかじめシミュレートしておく分
		private BattleTurnStack battle_stack_;
		private BattleTurnActionStack reseve_player_action_;
		private int battle_prior_;
		private bool is_back_skill;
		private int use_back_skill_arcana;
		private object[] LuaResult = new object[] { };
		public bool is_Lua;

		#region ダメージ計算用変数
		//! 補正式の定数群
		private int damage_swing_critical_min = 100;
		private int damage_swing_critical_max = 100;
		private int damage_swing_min = 100;
		private int damage_swing_max = 100;
		private int damage_swing_critical2_min = 100;
		private int damage_swing_critical2_max = 100;
		#endregion

		#region 覚醒判定用変数
		private int arousal_pow_up = 50;
		private int arousal_def_up = 100;
		private int arousal_beauty_up = 100;
		#endregion

		#region プロテクト判定用変数
		private int damage_guard_cond_of_charge = 1;
		private int damage_min_cond_of_charge = 10;
		#endregion

		#region アロウザル判定用変数
		//! 異常覚醒を発動させる残りHP(%)
		private int arousal_hp_percent = 40;

		//! 異常覚醒を発動させる最低限のHP
		private int arousal_hp_limit = 10;
		#endregion

		// 会心に関する値
		private int magic_critical_rate = 200;
		private int coin_critical_rate = 200;

		// 印詠使用時に稀に覚醒値を上昇させる処理に関わるスキルフィルター
		private int arousal_chageup_value = 25;

		// アイがスキルを受けた時に稀に回避値が上昇する処理に関わる回避フィルター
		private int avoid_chageup_value = 10;

		// 輪舞達成が成功する確率のリスト
		private List<int> rinsen_value = new List<int> { };

		// 記憶成功の確率のリスト
		private List<int> dayofweek_value = new List<int> { };

		private GetSkillPoint skillpoint_ = new GetSkillPoint();

		/// <summary>
		/// Returns the live list, not a copy. ResetTable(true) swaps the field for a new list, so a
		/// caller holding an older reference keeps the old stacks.
		/// </summary>
		public List<TurnStackData> turn_stacks
		{
			get
			{
				return turn_stacks_;
			}
		}

		public List<TurnActionOrder> action_order
		{
			get
			{
				return list_id_priority_;
			}
		}

		// メジャーバトルフラグ
		private bool is_major
		{
			get
			{
				// Reads the battle type on every access, so it tracks changes made to the
				// container.
				return AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == (int)BattleType.Major;
			}
		}
		#region シミュレート開始
		/// <summary>
		/// 初期化
		/// </summary>
		public void Initialize()
		{
			//魔法陣リスト取得
			arcana_list_ = AppGameData.temporary.arcana_battle_container.battle_arcana_entry_list;

			for (int i = 0; i < 4; i++)
			{
				table_reset_.Add(false);
			}

			// Five flags with ids 0 to 4, one for each arcana slot plus the enemy slot.
			for (int i = 0; i <= 4; i++)
			{
				// 覚醒フラグ格納
				ArousalFlag arousal = new ArousalFlag();
				arousal.arousal = false;
				arousal.id = i;
				arousals_.Add(arousal);
			}

			SetCommonValueFromLua();

			// 現在時刻をUTCにして時間差を取得->ベースシードに使用
			DateTime base_datetime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			// Seconds since the Unix epoch, truncated to int. The same value seeds both
			// random_seed and Unity's global generator, so two Initialize calls in the same second
			// get the same seed.
			double ntime = (DateTime.Now.ToUniversalTime() - base_datetime).TotalSeconds;
			random_seed = (int)ntime;
			UnityEngine.Random.seed = (int)ntime;

			// 乱数生成用クラスを戦闘数分作成
			InitRandom();

			// 乱数を生成しておく
			InitSeed();

			for (int i = 0; i <= 4; i++)
			{
				ArcanaProperty.makePropertyParam(i, arcana_list_);
			}

			//メジャーバトルの時はシミュレートしない
			if (AppGameData.temporary.arcana_battle_container.resume_state < 2)
			{
				battle_type = AppGameData.temporary.arcana_battle_container.battle_environment.battle_type;

				//ターンスタックの作成
				for (int i = 0; i <= 5; i++)
				{
					TurnStackData stack = new TurnStackData();
					turn_stacks_.Add(stack);
				}

				if (is_major == true)
				{
					TurnStackData stack = new TurnStackData();
					turn_stacks_.Add(stack);
				}

				//行動順のプライオリティリストを作成
				if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_type != (int)BattleType.Major)
				{
					SetPrior();
				}
			}
		}
		#endregion

		#region シミュレート再開
		/// <summary>
		/// 魔法陣を組み替えたとき
		/// </summary>
		public void SetChangeArcanaData(BattleArcanaData arcana, int index)
		{
			SetArcanaData(arcana, index);
			// Clears the computed stacks but keeps the current list. Flag 1 is then raised and the
			// whole simulation reruns from step 0 before the state is saved.
			ResetTable(false);
			table_reset_[1] = true;
			SimulateStart(0);
			ArcanaBattleResume.BattleSave(BattleResumeState.Battle);
		}

		/// <summary>
		/// プロフェシー系が付加した時
		/// </summary>
		public void SetPriorAttack()
		{
			battle_prior_ = AppGameData.temporary.arcana_battle_container.prior;
			// The stored prior is read and then reset through SetPrior(0), so it is consumed by a
			// single call.
			AppGameData.temporary.arcana_battle_container.SetPrior(0);

			switch ((TargetType)battle_prior_)
			{
				//自身の攻撃
				case TargetType.player:
					ResetTable(false);
					ActionOrder(0, 0);
					// After the first turn's order is computed, enemy entries are dropped so only
					// the player side acts. The enemy case below keeps only enemy entries instead.
					// Both then simulate through Controller_.simulater.
					list_id_priority_[0].datas = list_id_priority_[0].datas.Where(a => a.id != enemy_id).ToList();
					Controller_.simulater.SimulateStart(1);
					ArcanaBattleResume.BattleSave(BattleResumeState.InBattle);
					break;
				//敵の攻撃
				case TargetType.enemy:
					ResetTable(false);
					ActionOrder(0, 0);
					list_id_priority_[0].datas = list_id_priority_[0].datas.Where(a => a.id == enemy_id).ToList();
					Controller_.simulater.SimulateStart(2);
					ArcanaBattleResume.BattleSave(BattleResumeState.InBattle);
					break;
				case TargetType.none:
					return;
				default:
					return;
			}
		}
		
		/// <summary>
		/// 勝利時
		/// </summary>
		public void SetVictory()
		{
			// Stores the same full_stacks list, not a copy, and takes the final turn's param_stack
			// as the battle's parameters. This throws if full_stacks is empty.
			AppGameData.temporary.arcana_battle_container.battle_stack = full_stacks;
			AppGameData.temporary.arcana_battle_container.arcana_params = full_stacks[full_stacks.Count - 1].param_stack;
			SetParamete(AppGameData.temporary.arcana_battle_container.arcana_params);
		}

		/// <summary>
		/// 応援要請時
		/// </summary>
		public void SetSupport()
		{
            // Unlike SetChangeArcanaData, this also empties the action-order list and does not
            // re-simulate.
            list_id_priority_.Clear ();
			ResetTable(false);
			table_reset_[1] = true;
		}
		
		/// <summary>
		/// 五行結果返し
		/// </summary>
		public void Continue()
		{
			ResetTable(false);
			table_reset_[0] = true;
			// Clears use_skill only for the four arcana slots 0 to 3; the enemy slot is left
			// alone.
			for (int i = 0; i < 4; i++)
			{
				AppGameData.temporary.arcana_battle_container.arcana_params[i].use_skill = false;
			}
		}
		#endregion

		/// <summary>
		/// テーブルをリセットして
		/// </summary>
		public void ResetTable(bool first_table_resarve)
		{
			// Returns early when the enemy has no simulated action, meaning nothing has been
			// computed yet.
			if (turn_stacks_[enemy_id].action_stack.Count <= 0)
			{
				return;
			}
			List<TurnStackData> stack = new List<TurnStackData>();
			//テーブル再構築のためスキル覚えるレベル、受けたスキルの引き継ぎ
			for (int i = 0, j = 5; i <= j; i++)
			{
				// Keeps a deep copy of the first action of each slot 0 to 5, so learned and
				// received skills carry over into a rebuilt table.
				stack.Add(new TurnStackData());
				if (turn_stacks_[i].action_stack.Count > 0)
				{
					stack[i].action_stack.Add(CopyUtility.DeepCopy(turn_stacks_[i].action_stack[0]));
				}
			}

			for (int i = 0; i < turn_stacks_.Count; i++)
			{
				turn_stacks_[i].action_stack = new List<BattleTurnActionStack>();
				turn_stacks_[i].end_stack = new List<BattleEndStack>();
			}
			full_stacks.Clear();

			// The preserved first actions are used only when first_table_resarve is true;
			// otherwise they are discarded and the emptied stacks stay. The replacement list holds
			// six entries.
			if (first_table_resarve == true)
			{
				turn_stacks_ = stack;
			}
		}

		/// <summary>
		/// 勝率を取得
		/// </summary>
		public int GetVictoryPercentage()
		{
			// Simulates lazily when nothing is computed, except in major battles, which return
			// victory_percentage_ unchanged.
			if (full_stacks.Count <= 0 && AppGameData.temporary.arcana_battle_container.battle_environment.battle_type != (int)BattleType.Major)
			{
				SimulateStart(0);
				ArcanaBattleResume.BattleSave(BattleResumeState.Battle);
			}
			return victory_percentage_;
		}

		/// <summary>
		/// 前説の覚醒判定
		/// </summary>
		public void OpeningArousal()
		{
			// Skipped on resume (state 2 or above) and for users below level 5.
			if (AppGameData.temporary.arcana_battle_container.resume_state >= 2 || GameSystem.user.parameter.level < 5)
			{
				return;
			}
			//3行動分のランダムを作成しておく
			InitRandom();
			InitSeed();

			List<ArcanaObject.Parameter> arcana_params = new List<ArcanaObject.Parameter>();
			// This is the container's own list, so the HP and skill changes below modify the live
			// parameters.
			arcana_params = AppGameData.temporary.arcana_battle_container.arcana_params;
			battle_stack_ = new BattleTurnStack();

			for (int i = 0; i < 4; i++)
			{
				BattleArcanaData arcana = GetArcanaData(i);
				if (arcana == null)
				{
					continue;
				}
				if (arcana_params[i].IsDie() == true)
				{
					continue;
				}
				int prob = 0;
				prob = ArcanaProperty.OpeningArousal(arcana);

				int rand = randoms_[rand_arousal].genrand_N(0, max_skill_point);

				//覚醒発動判定
				arousals_[i].arousal = prob > rand;

				//覚醒が発動したら
				if (arousals_[i].arousal == true)
				{
					//アロウザルのフラグをtrueにする
					arousals_[i].arousal = true;

					//アロウザルのスキルストックを作る
					BattleTurnActionStack action = GetArousalAction(i);
					// The roll, seed and draw count of randoms_[rand_arousal] are stored with the action so
					// the same awakening result can be reproduced from the saved stack.
					action.skills[0].actions[0].reactions[0].arousal_probability = rand;
					action.skills[0].actions[0].reactions[0].arousal_seed = randoms_[rand_arousal].seed;
					action.skills[0].actions[0].reactions[0].arousal_seed_count = randoms_[rand_arousal].count;
					// HP is restored to max, and the restored amount is recorded as fix_damage on
					// the slot's own reaction. For example, max 200 and current 150 give damage 50
					// and HP 200.
					int damage = arcana_params[i].GetMaxHp() - arcana_params[i].current_hp;
					arcana_params[i].current_hp = arcana_params[i].GetMaxHp();

					// 与えたアロウザルスキルを取得
					SkillData skill = new SkillData();
					skill = SkillManager.GetArousalSkill();
					skill.turn++;
					arcana_params[i].receive_skills.Add(skill);
					arcana_params[i].t_receive_skills.Add(skill);

					// 与えたスキルのデータを入れる(バイアスどころのため)
					for (int r_skill_num = 0; r_skill_num < arcana_params[i].receive_skills.Count; r_skill_num++)
					{
						int stand_num = SkillManager.GetResaveSkills(arcana_params[i].receive_skills, (SkillType)arcana_params[i].receive_skills[r_skill_num].type).Count;
						for (int j = 0; j < stand_num; j++)
						{
							action.receive_skill_type.Add(arcana_params[i].receive_skills[r_skill_num].type);
						}
					}

					action.id = i;

					//覚醒の効果を相手に与える
					BattleReactionStack reaction = new BattleReactionStack();
					// Adds one reaction per parameter entry. Only the awakened slot's reaction
					// carries the damage and skill; the others stay empty.
					for (int j = 0; j < arcana_params.Count; j++)
					{
						reaction = new BattleReactionStack();
						reaction.id = j;

						//自身であれば覚醒スキルを付加
						if (j == i)
						{
							//回復した分ダメージを与える
							reaction.fix_damage = damage;
							reaction.r_receive_skills.Add(skill);
							reaction.receive_skill_type.Add(skill.type);
							reaction.buff_only_hit = true;
						}
						action.skills[0].actions[0].reactions.Add(reaction);
					}

					//ストックに追加
					battle_stack_.action_stack.Add(action);
				}
				//アロウザルのフラグをfalse
				arousals_[i].arousal = false;
			}

			//開始時点の覚醒値があるときに
			if (battle_stack_.action_stack.Count > 0)
			{
				for (int i = 0; i < arcana_params.Count; i++)
				{
					battle_stack_.param_stack.Add(CopyUtility.DeepCopy(arcana_params[i]));
				}
				full_stacks.Clear();
				AppGameData.temporary.arcana_battle_container.battle_stack.Clear();
				AppGameData.temporary.arcana_battle_container.battle_stack.Add(battle_stack_);

				//計算前のテーブルをリセット
				table_reset_[2] = true;
			}
		}

		/// <summary>
		/// 予言の書の自動使用
		/// </summary>
		public bool AutoProphecyAuthority()
		{
			//敵のストックが無いとき
			int my_enemy_full_stack = full_stacks[0].action_stack.Count(a => a.id == enemy_id);
			//デスクレイ帽子をかぶっていない
			List<ArcanaObject.Parameter> params_ = AppGameData.temporary.arcana_battle_container.arcana_params;

			// Returns false when the enemy has no action or already holds a received skill of type
			// 10, 7, 8, 5 or 6.
			if (my_enemy_full_stack <= 0 || params_[enemy_id].receive_skills.Exists(s => s.type == 10) || params_[enemy_id].receive_skills.Exists(s => s.type == 7) || params_[enemy_id].receive_skills.Exists(s => s.type == 8) || params_[enemy_id].receive_skills.Exists(s => s.type == 5) || params_[enemy_id].receive_skills.Exists(s => s.type == 6))
			{
				return false;
			}
			// The chance is prophecy × 0.04 + 10 percent. For example, prophecy 500 gives 30
			// against a float roll from 0 to 100.
			float prb = GameSystem.user.parameter.prophecy * 0.04f + 10;
			bool result = prb > randoms_[11].genrand_N(0f, 100f);
			return result;
		}

		/// <summary>
		/// プロフェシーの実行
		/// </summary>
		/// <param name="is_right"></param>
		public int SetProphecyQueue(bool is_right)
		{
			//魔書依存の命中率補正
			int min = Mathf.FloorToInt(50 + GameSystem.user.parameter.prophecy * 0.1f + GameSystem.user.parameter.protection * 0.05f);
			min = Mathf.Clamp(min, 0, 90);

			//ランダムを求め
			int rand = -1;
			//的中したときは100を入れる
			if (is_right == true)
			{
				rand = max_skill_point;
			}
			else
			{
				//90の可能性はできるだけ減らすように割合をずらす
				rand = randoms_[11].genrand_N(min, 101);
			}
			//的中か不発かを判定
			is_right = (rand > randoms_[11].genrand_N(0, max_skill_point));

			BattleTurnActionStack stack;
			if (is_right == true)
			{
				//敵の攻撃ストック
				ProphecyResult = true;
				// On a hit, the enemy's first action of the next turn is copied, or null when
				// there is none.
				var f = full_stacks[0].action_stack.FirstOrDefault(a => a.id == enemy_id);
				if (f != null)
				{
					stack = CopyUtility.DeepCopy(f);
				}
				else
				{
					stack = null;
				}
			}
			else
			{
				ProphecyResult = false;
				//シミュレートを記録しておく
				simulate_param_list_ = new List<ArcanaObject.Parameter>();
				for (int i = 0; i <= 4; i++)
				{
					if (GetArcanaData(i) == null)
					{
						simulate_param_list_.Add(null);
					}
					else
					{
						simulate_param_list_.Add(CopyUtility.DeepCopy(AppGameData.temporary.arcana_battle_container.arcana_params[i]));
					}
				}
				//一つだけ敵の攻撃ストックを作る
				stack = GetTurnActionOnec(4, 0);
				SimulateAttack(stack, 0, 0);
			}

			AppGameData.temporary.arcana_battle_container.prophecy_turn_action = stack;
			AppGameData.temporary.arcana_battle_container.prophecy_nope = !ProphecyResult;
			// The result is stored in the container with prophecy_nope set to the inverse of
			// ProphecyResult. The method returns rand, not the outcome.
			return rand;
		}

		/// <summary>
		/// 次にうたれるストックデータを取得
		/// </summary>
		public BattleTurnStack GetNextTurnData()
		{
			// Throws if full_stacks is empty.
			return full_stacks[0];
		}

		/// <summary>
		/// ターンを一つ進める
		/// </summary>
		public void SetStackOnec()
		{
			// Commits one turn: the container keeps only this turn, the base seed usage is
			// advanced, and its parameters are applied. Then the head of full_stacks, the action
			// order, enemy_skill_wait_turns_ (if any) and each slot's stacks are removed together
			// to keep them aligned.
			AppGameData.temporary.arcana_battle_container.battle_stack.Clear();
			AppGameData.temporary.arcana_battle_container.battle_stack.Add(full_stacks[0]);

			//使ったシードのカウントを増やしておく
			UsedBaseSeed();

			SetParamete(full_stacks[0].param_stack);

			//最初のデータを削除
			full_stacks.RemoveAt(0);
			list_id_priority_.RemoveAt(0);
			if (enemy_skill_wait_turns_.Count > 0)
			{
				enemy_skill_wait_turns_.RemoveAt(0);
			}
			//テーブル再計算後の先頭データを削除
			for (int i = 0; i < turn_stacks_.Count; i++)
			{
				if (turn_stacks_[i].action_stack.Count > 0)
				{
					turn_stacks_[i].action_stack.RemoveAt(0);
				}
				if (turn_stacks_[i].end_stack.Count > 0)
				{
					turn_stacks_[i].end_stack.RemoveAt(0);
				}
			}
		}
		
		public void SetStackAll()
		{
			// Commits every remaining turn as a copied list and applies the last turn's
			// parameters. Only full_stacks loses its head; the other parallel lists are untouched.
			AppGameData.temporary.arcana_battle_container.battle_stack = full_stacks.ToList();
			AppGameData.temporary.arcana_battle_container.arcana_params = full_stacks[full_stacks.Count - 1].param_stack;
			SetParamete(full_stacks[full_stacks.Count - 1].param_stack);

			//最初のデータを削除
			full_stacks.RemoveAt(0);
		}

		/// <summary>
		/// 応援要請の判定
		/// </summary>
		public void SupportStandby()
		{
			//メジャー時は救援をよぶ
			if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == (int)BattleType.Major)
			{
				// Major battles always allow support.
				AppGameData.temporary.arcana_battle_container.battle_environment.is_support = true;
				return;
			}

			//クエストで応援可能ならはじく
			var environment_ = AppGameData.temporary.arcana_battle_container;
			if (environment_.battle_environment.battle_mode == (int)BattleMode.Quest && environment_.battle_environment.is_questSupport == true)
			{
				// A quest that already allows support returns here, leaving is_support unchanged.
				return;
			}

			// The chance is 25 + total protection × 0.05, scaled by 100 to compare with
			// support_rate. For example, protection 100 gives 30, and 3000 is compared with the
			// rate.
			float prb = 25 + GameSystem.user.GetTotalProtection() * 0.05f;
			bool result = (prb * 100f) > AppGameData.temporary.arcana_battle_container.battle_environment.support_rate;

			AppGameData.temporary.arcana_battle_container.battle_environment.is_support = result;
		}

		//シミュレーション再開
		public void ReSimulate()
		{
			// Raises flag 0 and re-simulates without saving.
			table_reset_[0] = true;
			SimulateStart(0);
		}

		/// <summary>
		/// プレイヤー操作が可能かどうか
		/// </summary>
		public bool isUserControll()
		{
			int arcana_num = 0;
			// The counter keeps only the first four parameters, the arcana slots 0 to 3, before
			// checking use_skill.
			List<ArcanaObject.Parameter> arcana_params = AppGameData.temporary.arcana_battle_container.arcana_params.Where(a => arcana_num++ < 4).ToList();
			bool use_skill = arcana_params.Exists(p => p.use_skill == true);

			//テーブルをリセットしていたら
			bool table_reset = table_reset_[3];

			// Control is allowed when any of those slots has use_skill set or flag 3 is raised.
			if (use_skill || table_reset)
			{
				return true;
			}
			return false;
		}
	}
}

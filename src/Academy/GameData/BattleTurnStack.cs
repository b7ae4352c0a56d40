/*
 * Describes a battle turn as nested animation-stack data. A BattleTurnStack holds per-arcana
 * BattleTurnActionStack entries, end-of-turn BattleEndStack entries and parameter snapshots, plus
 * the random seeds and probabilities for that turn. An action stack lists BattleSkillStack entries
 * and received skills. BattleActionStack describes one attack with its targets and one
 * BattleReactionStack per reaction. BattleTurnStackBarrier has the same shape with barrier
 * parameters. ArcanaBattleContainer keeps lists of BattleTurnStack as battle_stack and
 * prophecy_turn_stack.
 */
using System;
using System.Collections.Generic;
using Academy.ArcanaBattle;

namespace Academy.GameData
{
	// アニメーションスタック
	public class BattleTurnStack
	{
		/// <summary>
		/// Every list field in these classes starts as an empty list, so a fresh stack can be
		/// appended to without null checks; the seed fields start at 0.
		/// </summary>
		public List<BattleTurnActionStack>	action_stack = new List<BattleTurnActionStack>();
		public List<BattleEndStack>			end_stack = new List<BattleEndStack>();	
		public List<ArcanaObject.Parameter>		param_stack = new List<ArcanaObject.Parameter>();
		public int 				preemptiveAttack;				// 先制攻撃判定
		public int				predictCharge;			// オーバーチャージ発動確率
		public int				skillRandSeed = 0;			//スキル使用判定用乱数
		public int				damageRandSeed = 0;			//与ダメ用乱数
		public int				avoidRandSeed = 0;			//回避判定用乱数
		public int				arousalRandSeed = 0;			//混乱判定用乱数
		public int				preemptiveAttackRandSeedc = 0;			//先制攻撃判定用乱数
		public int				chargeByDamageRandSeed = 0;	//オーバーチャージ用乱数
		public int				chargeByRoundRandSeed = 0;	//オーバーチャージ用乱数
		public int				predictChargeRandSeed = 0;		//オーバーチャージ発動確率の上昇判定用乱数
		public int				speedRandSeed = 0;		//行動速度
		public bool is_rollback = false;	// アイテム復元に使用するのだ

	}
	/// <summary>
	/// Same shape as BattleTurnStack without the seeds and rollback flag, holding ParameterBarrier
	/// snapshots instead of Parameter ones.
	/// </summary>
	public class BattleTurnStackBarrier
	{
		public List<BattleTurnActionStack>	action_stack = new List<BattleTurnActionStack>();
		public List<BattleEndStack>			end_stack = new List<BattleEndStack>();	
		public List<ArcanaObject.ParameterBarrier>		param_stack = new List<ArcanaObject.ParameterBarrier>();
	}
	
	[Serializable]
	public class BattleTurnActionStack
	{
		public int	id;				// 味方のID
		public int	action_count;	// 行動数
		public int	skill_seed;		// スキル確定に使用する乱数
		public int	damage_seed;	// ダメージ計算に使用する乱数
		public int	damageMin_seed;	// ダメージ計算(win only)に使用する乱数
		public int	avoid_seed;		// 回避演出

		public List<int>	receive_skill_type = new List<int>();
		public List<BattleSkillStack>	skills = new List<BattleSkillStack>();
		/// <summary>
		/// A list of skill lists; the outer list starts empty, so inner lists must be added before
		/// indexing into it.
		/// </summary>
		public List<List<Academy.Skill.SkillData>>		t_receive_skills=new List<List<Academy.Skill.SkillData>>();
	}
	
	[Serializable]
	public class BattleActionStack
	{
		public int	damage;				// 与ダメージ
		/// <summary>
		/// Starts at 1, whereas the other numeric fields here start at 0.
		/// </summary>
		public int	damage_min = 1;			// 最低保証ダメージ
		public int	damage_seed;		// 与ダメージ計算用乱数
		public int	damage_seed_count;	// 与ダメージ計算用乱数
		public int	damage_swing;		// ダメージ変動幅
		public int	skill_num;			// スキル時に消費するスキルの数
		public int	skill_id;			// 使用スキルID
		public int	skill_seed;			// スキル判定用乱数
		public int	target_type;		// スキルターゲット
		public int	skill_difficulty;	// 難易度
		public bool	damage_minimum;		// 最低ダメージ
		public int	priority;			// 優先権
		public int	damageMin_probability;	// 最低ダメージ(win only)確率
		public int	damageMin_seed;		// 与ダメージ(win only)乱数seed
		public int	target_count;		//	targetの数　




		/// <summary>
		/// These four lists are independent; nothing here keeps their lengths equal, so code that
		/// pairs them by index has to keep them aligned itself.
		/// </summary>
		public List<int>	critical_probability = new List<int>();
		public List<int>	avoid_probability = new List<int>();	//回避確率
		public List<int>	targets = new List<int>();	// 対象アルカナ
		public List<BattleReactionStack>	reactions = new List<BattleReactionStack>();	// 対象に対する演出
	}
	
	[Serializable]
	public class BattleReactionStack
	{
		public int	id;						// 対象のID
		public int	max_damage;				// 攻撃行動用に残しておいた参照アルカナの体力
		public int	fix_damage;				// 固定ダメージ
		public int	base_damage;			// 基礎ダメージ
		public bool	buff_only_hit;			// バフ効果のみ適用
		public bool	avoid;					// 回補
		public int	add_skill_point;		// 対象に付与するSP
		public int	damage_skill_point;		// 対象から減少するSP
		public int	guard_skill_point;		// バリア消費
		public int	guard_break_skill_point;// バリア破壊
		public int	arousal_probability;	// 混乱が発生する確立
		public int	arousal_seed;			// 混乱判定用乱数
		public int	arousal_seed_count;		// 混乱判定用乱数
		public int	beauty_probability;		// 驚愕確率
		public int	survival_difficulty;	// 生存状況
		public int	is_miss;				// ミスフラグ
		public int	is_die;					// 死亡フラグ
		public int	is_resuscitation;				// 蘇生フラグ
				
		public bool	is_critical;			// クリティカルフラグ
		public int	critical_pow;			// クリティカル強度
		
		public int	guard_atatus;			// 防御状態

		public int	barrier_status;			// バリア状態
		public int	barrier_damage;			// バリアダメージ
		
		public List<int>	receive_skill_type = new List<int>();
		public List<Academy.Skill.SkillData>	r_receive_skills = new List<Academy.Skill.SkillData>();
		
		public int	manage_probability;		// 対応確率
		
		public int	damage_swing;			// ダメージの回り込み値
		
		public int	barriar_hp;				// バリアアルカナのHP
		
		public int	is_minimum;				// 最低保障ダメージか
		
	}

	public class BattleEndStack
	{
		public int       id;                     // 対象アルカナのID
		public int       end_skill_point;        // 減退による増減値
		public int		 poison_damage;
		public int		 poison_type;		// 1 poison	2 burn
		/// <summary>
		/// MemberwiseClone copies the four int fields, so the clone shares no state with the
		/// original.
		/// </summary>
		public BattleEndStack clone()
		{
			return (BattleEndStack)(MemberwiseClone());
		}
	}
}

using System;
using System.Collections.Generic;

namespace Academy.Arcana
{
	/// <summary>
	/// アルカナデータ
	/// One card: the definition fields read from the arcana sheet and the owned values
	/// (exp, evp, garments, ...) that ArcanaDataManager keeps per suit.
	/// </summary>
	[Serializable]
	public class ArcanaData
	{
		public int		id;					// アルカナID
		public string	name = string.Empty;	// 名前
		public string	degree = string.Empty;	// 称号
		public string	description = string.Empty;	// 説明
		public string	designer = string.Empty;	// イラストレーター
		public int		designer_degree;	// イラストレーター区分
		public int		type;				// 種類 (1: 大アルカナ)
		public int		suit;				// スート
		public int		number;				// スート内の番号
		public int		rank;				// ランク
		public int		level;				// レベル
		public int		appearance_id;		// 見た目ID
		public int		sprite_id;			// 画像ID
		public int		week_type;			// 属性日
		public string	start_movie = string.Empty;	// 出現ムービー
		public string	wait_movie = string.Empty;	// 待機ムービー
		public string	effect_movie = string.Empty;	// 攻撃ムービー
		public int		major_attack_wait;	// 大アルカナの攻撃待ち(ms)

		// ステータス
		public int		hp;
		public int		pow;
		public int		def;
		public int		agi;
		public int		beauty;

		// 成長タイプ
		public int		hp_growth;
		public int		pow_growth;
		public int		def_growth;
		public int		agi_growth;
		public int		beauty_growth;

		// 経験値
		public int		exp;
		public int		max_exp;
		public int		evp;
		public int		max_evp;
		public int		eval_point;

		// 行動数
		public int		min_action_count = 1;
		public int		max_action_count = 1;
		public int		max_action_probability;

		// 必殺技の待機ラウンド
		public int		min_deathblow;
		public int		max_deathblow;
		public int		major_max_turn = -1;	// ターン制限 (-1: なし)

		public List<int>	skill_data = new List<int>();	// スキルID (6番目が必殺技)
		public List<int>	propertys = new List<int>();	// プロパティID
		public List<int>	garments = new List<int>();		// 装備中の着物ID

		// 所持データ
		public int		isNew;
		public int		isEvolve;
		public int		dispArcanaId;				// 表示するアルカナID
		public List<int>	allDispArcana = new List<int>();	// 表示できるアルカナID
		public string	all_disp_arcana = string.Empty;

		// 着物の補正値
		public int		arousal_probability;	// 覚醒発動確率
		public int		opening_arousal;		// 序盤覚醒
		public int		avoid;					// 回避
		public int		paralysis_avoid = 100;
		public int		sleep_avoid = 100;
		public int		threat_avoid = 100;
		public int		curse_avoid = 100;
		public int		poison_avoid = 100;
		public int		bewitching_avoid = 100;
		public int		admire_avoid = 100;
		public int		powdown_avoid = 100;
		public int		defdown_avoid = 100;
		public int		physical_attr_endure = 100;
		public int		magic_attr_endure = 100;
		public int		coin_attr_endure = 100;
		public int		none_attr_endure = 100;
	}

	/// <summary>
	/// 戦闘向けに整理されたアルカナデータ
	/// Adds the values ArcanaProperty works out from the card's properties before a battle.
	/// </summary>
	[Serializable]
	public class BattleArcanaData : ArcanaData
	{
		public int		simulate_avoidance;
		public int		simulate_charge;
		public int		simulate_critical;
		public int		simulate_miss;
		public bool		simulate_haveRecovery;
		public int[][]	simulate_recoveryList;
		public int		simulate_arousal;
		public int		simulate_openingArousal;
		public int		simulate_survival;
		public int[]	simulate_suits = new int[5];
		public int[]	simulate_week = new int[5];

		/// <summary>
		/// A copy whose lists and arrays are new, so changing the copy leaves the original as it is.
		/// </summary>
		public BattleArcanaData Clone()
		{
			BattleArcanaData data = (BattleArcanaData)MemberwiseClone();
			data.skill_data = skill_data != null ? new List<int>(skill_data) : null;
			data.propertys = propertys != null ? new List<int>(propertys) : null;
			data.garments = garments != null ? new List<int>(garments) : null;
			data.allDispArcana = allDispArcana != null ? new List<int>(allDispArcana) : null;
			data.simulate_suits = simulate_suits != null ? (int[])simulate_suits.Clone() : null;
			data.simulate_week = simulate_week != null ? (int[])simulate_week.Clone() : null;
			if (simulate_recoveryList != null)
			{
				data.simulate_recoveryList = new int[simulate_recoveryList.Length][];
				for (int i = 0; i < simulate_recoveryList.Length; i++)
				{
					data.simulate_recoveryList[i] = (int[])simulate_recoveryList[i].Clone();
				}
			}
			return data;
		}
	}
}

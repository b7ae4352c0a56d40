using System;

namespace Academy.Skill
{
	/// <summary>
	/// スキルデータ
	/// Filled from the skill sheet (AppGameData.SetSkillData) and built in code by SkillManager.
	/// </summary>
	[Serializable]
	public class SkillData
	{
		public int		id;					// スキルID
		public string	name = string.Empty;	// 名前
		public string	description = string.Empty;	// 説明
		public int		type;				// スキルの種類 (SkillType)
		public int		turn;				// 継続ターン
		public int		min_turn;			// 継続ターン最小
		public int		max_turn;			// 継続ターン最大
		public int		target;				// 対象数 (SkillTarget)
		public int		attack_count;		// 攻撃回数
		public int		value;				// 効果値
		public int		min_value;			// 効果値の振れ幅 最小
		public int		max_value;			// 効果値の振れ幅 最大
		public int		mp;					// 消費MP
		public int		color;				// スキルパネルの色
		public int		barrier_id;			// 障壁攻撃が使える戦闘ID
		public int		newFlag;

		public bool		normal_attack;		// 通常攻撃
		public bool		buff_only;			// バフのみ
		public bool		physics_attack;		// 物理攻撃
		public bool		magic_attack;		// 魔法攻撃
		public bool		coin_attack;		// コイン攻撃
		public bool		none_attr_attack;	// 無属性攻撃
		public bool		target_ally;		// 味方が対象
		public bool		target_mine_onry;	// 自分の陣営のみ

		public bool		playerItem;			// プレイヤーのアイテムスキル
		public int		playerItemCount;	// アイテムの所持数

		public SkillData clone()
		{
			return (SkillData)MemberwiseClone();
		}
	}
}

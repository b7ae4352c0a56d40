using UnityEngine;

namespace Academy.ArcanaBattle
{
	/// <summary>
	/// SP (スキルポイント) の上昇量. チャージ補正は%で、0で等倍
	/// </summary>
	public class GetSkillPoint
	{
		private const int attack_point = 5;			// 攻撃一回の上昇量
		private const int damage_point = 50;		// 最大HP分のダメージを受けたときの上昇量
		private const int round_point_min = 5;		// ラウンド毎の上昇量 最小
		private const int round_point_max = 10;		// ラウンド毎の上昇量 最大

		/// <summary>
		/// 攻撃した側の上昇量
		/// </summary>
		public int Attack(int charge)
		{
			return Charge(attack_point, charge);
		}

		/// <summary>
		/// ダメージを受けた側の上昇量. 最大HPに対する割合で、例えば最大HP200に100のダメージで25
		/// </summary>
		public int Damage(int damage, int max_hp, int charge)
		{
			if (damage <= 0 || max_hp <= 0)
			{
				return 0;
			}
			return Charge(Mathf.CeilToInt((float)damage_point * damage / max_hp), charge);
		}

		/// <summary>
		/// ラウンド終了時の上昇量. シードで 5～10
		/// </summary>
		public int Round(int seed, int charge)
		{
			int point = round_point_min + Mathf.Abs(seed) % (round_point_max - round_point_min + 1);
			return Charge(point, charge);
		}

		private int Charge(int point, int charge)
		{
			return Mathf.Max(point * (100 + charge) / 100, 0);
		}
	}
}

using System;
using UnityEngine;
using System.Collections.Generic;

namespace Academy.Summon
{
	/// <summary>
	/// Plain serializable holders with Unity-serialized public fields and no logic.
	/// </summary>
	[Serializable]
	public class SummonArcanaData
	{
		/// <summary>
		/// ガチャで手に入れた
		/// </summary>
		public List<GetSummonArcanaData> get_summon_arcana_data;

		/// <summary>
		/// もっている
		/// </summary>
		public List<UserSummonArcanaData> user_summon_arcana_data;
	}

	[Serializable]
	public class GetSummonArcanaData
	{
		/// <summary>
		/// ArcanaID
		/// </summary>
		public int arcana_id;

		/// <summary>
		/// ランク
		/// </summary>
		public int rank;

		/// <summary>
		/// レベル
		/// </summary>
		public int level;

		/// <summary>
		/// 経験値
		/// </summary>
		public int exp;

		/// <summary>
		/// Evp
		/// </summary>
		public int evp;

		/// <summary>
		/// スート
		/// </summary>
		public int suit;

		/// <summary>
		/// 数字
		/// </summary>
		public int number;

		/// <summary>
		/// 新規フラグ
		/// </summary>
		public int new_flag;

		/// <summary>
		/// 前原人id.
		/// </summary>
		public int beforeArcanaId;
	}

	/// <summary>
	/// Owned-card form of the drawn-card fields; appearanceIds holds one ID, the last entry of the
	/// server's comma list.
	/// </summary>
	[Serializable]
	public class UserSummonArcanaData : GetSummonArcanaData
	{
		/// <summary>
		/// 各アルカナ合成回数.
		/// </summary>
		public int mixid_count;

		/// <summary>
		/// 進化フラグ.
		/// </summary>
		public int evolution_flag;

		/// <summary>
		/// 外見アルカナID.
		/// </summary>
		public int appearanceIds;
	}
}

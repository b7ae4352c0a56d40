/*
 * Serializable battle record for one arcana: stats held as long, evaluation and display rank,
 * appearanceIds, new and evolve flags, rest timers, weekFlag and a garment id list.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// バトルに出るクラスの情報
	/// </summary>
	[Serializable] public class BattleArcana
	{
		public int arcanaId;
		public long hp;
		public long exp;
		public long evp;
		public long pow;
		public long def;
		public long beauty;
		public long speed;
		public long totalEval;
		public long evalPoint;
		public int dispRank;
		public string appearanceIds;
		public int isNew;
		public int isEvolve;
		public long restTime;
		public long restRecoverTime;
		public long weekFlag;
		public List<int> garmentList;
	}
}

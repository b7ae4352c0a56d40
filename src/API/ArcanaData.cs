/*
 * Serializable record of one owned arcana: ids, growth counters held as long, evolution and merge
 * state, an appearanceIds string and a new flag.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// ユーザーの持つクラスの情報
	/// </summary>
	[Serializable] public class ArcanaData
	{
		public int id;
		public int arcanaId;
		public long exp;
		public long evp;
		public long level;
		public long number;
		public long rank;
		public long suitId;
		public int beforeArcanaId;
		public int evolutionFlag;
		public int mixedCnt;		// times merged

		public string appearanceIds;
		public int newFlag;
	}
}

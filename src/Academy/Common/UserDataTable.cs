using System;
using System.Collections.Generic;

namespace Academy.Common
{
	/// <summary>
	/// One row of the user level table: what a player of this level has.
	/// </summary>
	[Serializable]
	public class UserDataTable
	{
		public int			level;			// レベル
		public int			exp;			// このレベルから次までの経験値
		public int			total_exp;		// このレベルまでの経験値の合計
		public int			agi;			// 素早さ
		public int			propecy_pow;	// 未来予知
		public int			protection;		// 守護度
		public int			max_friend;		// フレンドの上限
		public int			max_mp;			// 最大MP
		public List<int>	skills;			// このレベルで覚えるスキル
	}
}

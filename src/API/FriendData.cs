namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// A friend's entry in a prophecy's detail and result: who the friend is, their hit rates, and
	/// the answers they bet on. The bust-up fields come from Bustup.
	/// </summary>
	[Serializable] public class FriendData : Bustup {
		// 自信ありで賭けたか（FriendAnswerData.friendConfidentFlg の値）
		public enum CONFIDENT_FLG {
			OFF,
			ON,
		}

		public int						friendId;			// フレンドID
		public string					friendName;			// 名前
		public int						friendLevel;		// レベル
		public double					friendAllPercent;	// 全体の的中率
		public double					friendJanePercent;	// ジャンルの的中率
		public int						friendPertner;		// パートナー
		public List<FriendAnswerData>	friendAnswers;		// 読心リスト
	}
}

namespace Academy.Common {
	/// <summary>
	/// Values of the master data that the server and the screens share.
	/// </summary>
	public static class Master {
		/// <summary>
		/// 魔女マフラー: mufflerFlag of the title update (1: in use, 0: not used).
		/// </summary>
		public enum Muffler {
			NONE = 0,
			ON = 1,
		}

		/// <summary>
		/// ユーザーステータス: the stats equipment adds, numbered in the order the shop lists
		/// them (MP, speed, prophecy, protection, PP, capture rate).
		/// </summary>
		public enum UserStatus {
			arcanaCaptureUp = 5,
		}
	}
}

namespace Academy {
	/// <summary>
	/// 接続先サーバー
	/// </summary>
	public enum ConnectServer {
		/// <summary>
		/// Rel is zero, so a default-initialised field selects this server.
		/// </summary>
		Rel,
		Dev,
	}
}

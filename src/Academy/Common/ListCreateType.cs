namespace Academy.Common {
	/// <summary>
	/// リスト作成方法
	/// </summary>
	public enum ListCreateType {
		/// <summary>
		/// eCreate is zero, so an unset field means creating the list anew.
		/// </summary>
		eCreate,
		eInsert,
		eAdd,
	}
}

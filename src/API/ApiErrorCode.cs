namespace API
{
	/// <summary>
	/// Reply codes of the purchase calls.
	/// </summary>
	public enum ApiErrorCode
	{
		kUnknown = ErrorCodeList.codeError,	// 返答が得られなかった
		kNone = ErrorCodeList.code0,		// 成功
		apierr_existspurchase = ErrorCodeList.code20110,	// 購入はすでにサーバーに記録されている
	}
}

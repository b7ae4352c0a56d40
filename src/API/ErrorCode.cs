namespace API
{
	/// <summary>
	/// Reply codes compared with the code of a reply.
	/// </summary>
	public static class ErrorCode
	{
		public const int Success = 0;		// 成功
		public const int Other = ErrorCodeList.codeError;	// 通信できなかった（リトライできる）
	}
}

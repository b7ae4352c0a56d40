namespace API
{
	/// <summary>
	/// Codes shown for errors that do not come from a reply.
	/// </summary>
	public enum CodeType
	{
		kNone = ErrorCodeList.code0,
	}
}

namespace API
{
	/// <summary>
	/// csLogType values of CSLogPostData.
	/// </summary>
	public static class CsLog
	{
		public const int Skill = 66;		// バトルで使ったスキル（ArcanaBattle_State_Finalize と同じ値）
	}
}

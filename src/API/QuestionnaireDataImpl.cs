namespace API
{
	/// <summary>
	/// Values of a questionnaire prophecy as the server sends them.
	/// </summary>
	public class QuestionnaireDataImpl
	{
		// 結果の見せ方（questionResultDisp の値）
		public static class QuestionResultDisp
		{
			public const int NotReleased = 1;		// 結果非表示
			public const int Percent = 2;			// 結果表示
			public const int PercentAndVote = 3;	// 結果＋参加人数表示
		}
	}
}

namespace API
{
	/// <summary>
	/// Log kinds sent by the common buttons.
	/// </summary>
	public enum CommonApiLogTypeEnum
	{
		kEventTweetButton,		// イベントのツイートボタン
	}
}

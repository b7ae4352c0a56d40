namespace API
{
	/// <summary>
	/// Slots of BattleTokenBuffer.is_exec.
	/// </summary>
	public static class BattleTokenDefine
	{
		public enum Command
		{
			kArenaBattleStart = 0,		// battle/end の処理を済ませたか
		}
	}
}

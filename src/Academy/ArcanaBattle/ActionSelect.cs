namespace Academy.ArcanaBattle
{
	/// <summary>
	/// 行動の選択
	/// </summary>
	public class ActionSelect
	{
		/// <summary>
		/// 行動する役割 (魔法陣の位置). Player は戦っている相手のアルカナ (4)
		/// </summary>
		public enum ActionRole
		{
			Arcana_0,
			Arcana_1,
			Arcana_2,
			Arcana_3,
			Player,
		}
	}
}

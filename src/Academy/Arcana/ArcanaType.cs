namespace Academy.Arcana
{
	/// <summary>
	/// アルカナの種類 (ArcanaData.type)
	/// </summary>
	public enum ArcanaType
	{
		BigArcana = 1,	// 大アルカナ
	}

	/// <summary>
	/// 所持アルカナの印 (ArcanaData.isNew / isEvolve)
	/// </summary>
	public class ArcanaManagerHelper
	{
		public enum New
		{
			ON = 1,	// 新しく手に入れた
		}

		public enum Evolve
		{
			ON = 1,	// 進化した
		}
	}
}

namespace Academy.Common
{
	/// <summary>
	/// 定数データ
	/// </summary>
	public class ConstantData
	{
		/// <summary>
		/// 確率
		/// </summary>
		public class Probability
		{
			public const int Unit = 100;	// 100で1倍
		}
	}
}

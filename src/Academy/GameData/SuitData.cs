using System;

namespace Academy.GameData
{
	/// <summary>
	/// スートデータ
	/// One row of the suit sheet (AppGameData.SetSuitData): a card's suit index points to it by id.
	/// </summary>
	[Serializable]
	public class SuitData
	{
		public int		id;						// スートID
		public int		suit;					// スートの種類 (ArcanaSuit)
		public int		number;					// スート内の番号
		public string	name = string.Empty;	// 名前
	}
}

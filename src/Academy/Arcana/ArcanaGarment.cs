using System;
using System.Collections.Generic;

namespace Academy.Arcana
{
	/// <summary>
	/// 着物データ
	/// One row of the garment sheet (AppGameData.SetArcanaGarment).
	/// </summary>
	[Serializable]
	public class ArcanaGarment
	{
		public int		id;						// 着物ID
		public string	name = string.Empty;	// 名前
		public string	desctiption = string.Empty;	// 補正内容
		public int		category;				// 装備部位
		public int		kubun;					// 区分
		public int		rarity;					// レア度
		public int		special;				// 特別製 (1)
		public int		action_count;			// 行動数の補正(%)

		/// <summary>
		/// The column rows of this garment from the column sheet, in sheet order.
		/// </summary>
		public List<GarmentColumnView> columnView
		{
			get
			{
				List<GarmentColumnView> views = new List<GarmentColumnView>();
				List<GarmentColumn> columns = AppGameData.temporary.arcana_garment_column;
				if (columns == null)
				{
					return views;
				}
				for (int i = 0; i < columns.Count; i++)
				{
					if (columns[i] != null && columns[i].garment_id == id)
					{
						views.Add(new GarmentColumnView(columns[i]));
					}
				}
				return views;
			}
		}
	}

	/// <summary>
	/// 着物カラムデータ
	/// One row of the garment column sheet (AppGameData.SetArcanaGarmentColumn): a value that a
	/// garment adds to one column (ArcanaGarmentManager.Column) of the card that wears it.
	/// </summary>
	[Serializable]
	public class GarmentColumn
	{
		public int		id;
		public int		garment_id;		// 着物ID
		public int		type;			// 補正の種類 (ArcanaGarmentManager.Column)
		public int		value;			// 補正値
	}

	/// <summary>
	/// 着物カラムの表示用
	/// </summary>
	public class GarmentColumnView
	{
		public int		type;
		public int		value;

		public GarmentColumnView(GarmentColumn column)
		{
			type = column.type;
			value = column.value;
		}
	}
}

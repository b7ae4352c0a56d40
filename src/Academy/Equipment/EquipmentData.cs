namespace Academy.Equipment
{
	public class EquipmentBaseData
	{
		public string name;
		public int category;
		public int id;
		public int color;
	}

	/// <summary>
	/// Stat fields at 0 or below are treated as absent when building comparison rows.
	/// </summary>
	public class EquipmentData : EquipmentBaseData
	{
		/// <summary>
		/// Which set of equipment is meant: the worn set that gives the stats or the set shown on
		/// the avatar. The values are the set numbers ChangeClothes saves with.
		/// </summary>
		public enum EquipType
		{
			STATUS = 1,
			APPEARANCE = 2,
		}

		//! データベースのIDを保持するように変更
		public int equip_id;
		public int sex;
		public int growth_type;
		public int level;
		public int arcanaCaptureUp;
		public int mp;
		public int addPp;
		public int propecy;
		public int protection;
		public int agi;
		public int skill;
		public int gold_buy;
		public int amethyst_buy;
		public int sell;
		public int soldout;
		public string description;
		public bool is_new;
		public int quantity; //  装備の所持数をカウントするようにした
		public int skill_id;
		public int buy_ticket;
		public string plus_level
		{
			get
			{
				// Level 0 or below shows no text; level 3 shows "+3".
				if ( level <= 0 )
				{
					return string.Empty;
				}
				return "+" + level;
			}
		}
	}
}

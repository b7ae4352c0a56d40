namespace Academy.ArcanaBattle
{
	/// <summary>
	/// 状態異常 as the battle message band (BattleInfomation.SetAbnormalStatusInfomation) tests them.
	/// The statuses the simulation also knows share the ArcanaStatus numbers, so a list of
	/// ArcanaStatus values can be passed straight in; the ones ArcanaStatus has no entry for
	/// follow after its last value.
	/// </summary>
	public enum StatusAilment
	{
		STATUS_AILMENT_NONE = ArcanaStatus.None,
		STATUS_AILMENT_POISON = ArcanaStatus.Poison,				// 毒
		STATUS_AILMENT_PLAGUE = ArcanaStatus.DeadlyPoison,			// 猛毒
		STATUS_AILMENT_PARALYSIS = ArcanaStatus.Paralysis,			// 麻痺
		STATUS_AILMENT_SLEEP = ArcanaStatus.Sleep,					// 睡眠
		STATUS_AILMENT_UP_ATTACK = ArcanaStatus.PowUp,				// ATK UP
		STATUS_AILMENT_UP_DEFENCE = ArcanaStatus.DefUp,				// DEF UP

		STATUS_AILMENT_LOCK_ESCAPE = ArcanaStatus.AutoRecover + 1,	// 逃走不可
		STATUS_AILMENT_DARKNESS,									// 暗闇
		STATUS_AILMENT_NIGHTMARE,									// 悪夢
		STATUS_AILMENT_STUN,										// スタン
		STATUS_AILMENT_ELEMENT_FIRE,								// 火属性付与
	}
}

namespace Academy.Skill
{
	/// <summary>
	/// スキルの種類
	///	この順番は依存してるので変更しない
	/// </summary>
	public enum SkillType
	{
		None,				//なしスキル ダメージも防御もしないスキル
		Miss,				//ミスマジック関係
		Arousal,			//奮起
		Poison,				//毒
		DeadlyPoison,		//猛毒
		Paralysis,			//麻痺
		Threat,				//脅し
		Sleep,				//眠り
		Curse,				//のろい
		Bewitching,			//魔眼
		Admire,				//魅了
		PoisonCure,			//毒回復
		DeadlyPoisonCure,	//猛毒回復
		ParalysisCure,		//麻痺回復
		ThreatCure,			//脅し回復
		SleepCure,			//眠り回復
		CurseCure,			//のろい回復
		BewitchingCure,		//魔眼回復
		AdmireCure,			//魅了回復
		PowDown,			//ちから下げる
		DefDown,			//まもり下げる	
		AgiDown,			//すばやさ下げる
		BeautyDown,			//きれいさ下げる
		AvoidanceDown,		//かいひ下げる
		CounterDown,		//反撃下げる
		ChargeDown,			//チャージ下げる
		PowUp,				//ちから上げる
		DefUp,				//まもり上げる	
		AgiUp,				//すばやさ上げる
		BeautyUp,			//きれいさ上げる
		AvoidanceUp,		//かいひ上げる
		CounterUp,			//反撃上げる
		ChargeUP,			//チャージ上げる
		Recovery,			//体力回復
		Resuscitation,		//蘇生
		Guard,				//ガード
		BarrierAttack,		//障壁攻撃
		BarrierRemoval,		//障壁除去
		BarrierRepair,		//障壁回復
		CriticalDown,		//クリティカル下げる	
		CriticalUp,			//クリティカル上げる	
		Rewind,				//ロールバック
		AutoRecover,		//オートリカバー
		ClassmateAttack,	//1Rに1回だけ実行できる特殊攻撃
		RoundSkip,			//ラウンドスキップ
		DieRoundSkip,		//死者復活ラウンドスキップ
		Survival,			//かみのしれん発動スキル
		MPRecovery,			//MP回復	
		EvilPoison,			//邪毒	
		BarrierRemoval2,	//障壁除去2	
		MagicAtkUp ,		//魔法攻撃上昇
		CoinAtkUp ,			//コイン攻撃上昇
		SpecialSkip,		//ヒコミネが必ず死亡する特殊スキップ
		MaxNum,				//最大スキル数!!！この前までの数字を使用するべし
	}
	
	/// <summary>
	/// スキルの対象数 (SkillData.target). 4以上と0以下は全員
	/// </summary>
	public enum SkillTarget
	{
		SINGLE_ALL = 4,
	}

	/// <summary>
	/// スキルの攻撃方法 (SimulateCommon.GetTargetType の値)
	/// </summary>
	public enum SkillTargetType
	{
		ONLY_ME = 1,	// 自分だけ
		ENEMY = 2,		// the enemy (a player's attack)
	}

	/// <summary>
	/// スキルの効果を表すエフェクトの種類
	/// </summary>
	public enum EffectType
	{
		Center,	// 中心に表示する
		Mine,	// 効果を受けた自分に表示する
		This,	// 効果を受けた相手に表示する
		
		MaxNum
	}
}

namespace Academy.GameData
{
	/// <summary>
	/// バトルの種類
	/// </summary>
	public enum BattleType
	{
		None,	// なし
		Minor,	// マイナー
		Major,	// メジャー
		Reserve,// 予備
		Story,	// ストーリ
		Trans,	// 移転
		Special,//スペシャル
		Tarot,	// タロット
		FriendMajor,	// フレンドメジャー
		// Kinds of another version that BattleEndAPI still remaps; no battle of this game has them.
		JOIN_CHIEF,
		ARCANA_CHIEF,
		COLISEUM,
	}

	/// <summary>
	/// バトルの戻る先
	/// </summary>
	public enum BattleReturnPoint
	{
		None,	// なし
		Search,	// 捜索
		Reserve,// 予備
		Prophecy,//予言
		Answer,	// 解答
		Story,	// ストーリー
		Event,	// イベント
		ProphecyList,//予言リスト
		StageSelect,	//クエストファイトへ
		MajorAlert,		// MAJORアラートへ
		Friend,		// フレンドへ
		BattleFriendBanner,
	}

	/// <summary>
	/// 敵エフェクトの再生アニメーションの種類
	/// </summary>
	public enum BattleLuaNumber
	{
		Arousal			= 0,	//奮起
		NormalAttack	= 36,	//通常攻撃
		Admire			= -1,	//魅了
		AutoRecovery	= -2,	//AutoRecovery
		ClassmateAttack = -3,	//ClassmateAttack
		Survival		= -4,	//Survival
		SpecialSkill	= -5,	//SpecialSkill
		SpecialSkip		= -6,	//SpecialSkip(実際のスキルは食らわせない)
	}

	/// <summary>
	/// バトルのモードタイプ
	/// </summary>
	public enum BattleMode
	{
		Normal,
		Quest,
		Grimoire,
	}

	/// <summary>
	///	ガードの状態
	/// </summary>
	public enum GuadStatus
	{
		None,
		Start,
		Defend_0,
		Defend_1,
		Defend_2,
		Defend_3,
		DefendBreak_0,
		DefendBreak_1,
		DefendBreak_2,
		Breaking_0,
		Breaking_1,
		Breaking_2,
		Barrier_0,
		Barrier_1,
		Barrier_2,
		Barrier_3,
		BarrierBreak,
	}

	/// <summary>
	/// 使用するキャラクターを限定する場合に使用する。
	/// </summary>
	public enum TargetType
	{
		none,		// 無視
		player,		// プレイヤーのみ
		enemy,		// 敵のみ
	}

	/// <summary>
	/// バリアヘルスの種類
	/// </summary>
	public enum BarrierStatus
	{
		Perfect,	//バリア　パーフェクト
		S_Damage,	//バリア　ダメージ小
		M_Damage,	//バリア　ダメージ中
		L_Damage,	//バリア　ダメージ大
		Broken,		//バリア　破壊状態
	}

	/// <summary>
	/// バトルの友達のタイプ
	/// </summary>
	public enum FriendType
	{
		Friend,		//友達
		ClassMate,	//クラスメート
		OtherUser,	//その人以外
	}

	/// <summary>
	/// スキル実行優先フェーズ
	/// </summary>
	public enum SkillPriorityType
	{
		First,			//最初
		Normal,			//普通
		Last,			//最後
	}
}

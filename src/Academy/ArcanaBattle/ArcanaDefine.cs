namespace Academy.ArcanaBattle
{
	/// <summary>
	/// アルカナ攻防戦の定数
	/// </summary>
	public class ArcanaDefine
	{
		/// <summary>
		/// プレイヤーの行動
		/// </summary>
		public enum ActType
		{
			kNormalAttack = 1,	// 通常 (スキルなし)
		}

		/// <summary>
		/// アニメーターの BattleStatus
		/// </summary>
		public enum BattleStatus
		{
			kArcanaBattleAction = 0,	// 戦闘を続ける
			kArcanaBattleEnd = 1,		// 決着
			kArcanaBattleFarewell = 2,	// 逃走・中断で終わり
		}

		/// <summary>
		/// 行動の演出 (skill_num)
		/// </summary>
		public enum EffectType
		{
			kNormal = 0,
		}

		/// <summary>
		/// 必ず当たる難易度
		/// </summary>
		public enum NormalAttackDifficulyty
		{
			kMeinArcana = 100,
		}

		public enum CONSTANTS
		{
			kConstant_0 = 0,
			kConstant_1 = 1,
			kConstant_100 = 100,
		}

		/// <summary>
		/// 行動する側 (行動スタックの id)
		/// </summary>
		public enum AttackSide
		{
			kPlayer = 5,
		}

		/// <summary>
		/// battle/end の勝敗
		/// </summary>
		public enum BattleWinFlag
		{
			kLose = 0,
		}

		public enum BattleEndFlag
		{
			kEnd = 1,
		}

		public enum BattleEscapedFlag
		{
			kEscape = 1,
		}

		/// <summary>
		/// 開幕の覚醒 (startArousal)
		/// </summary>
		public enum ArousalFlag
		{
			No_Start = 0,	// 覚醒なし
		}

		/// <summary>
		/// アニメーターの EventBattleResult
		/// </summary>
		public enum EventState
		{
			None = -1,	// 続きなし
		}
	}

	/// <summary>
	/// アルカナ選択の結果 (決定ボタンの return_flag)
	/// </summary>
	public enum SelectEndFlag
	{
		SelectOk = 1,
	}

	/// <summary>
	/// 通信結果
	/// </summary>
	public enum Consts
	{
		SUCCESS = API.ErrorCodeList.code0,
		RECONNECTED = API.ErrorCodeList.code10006,	// 待ってからやり直す
	}

	/// <summary>
	/// 演出の定義
	/// </summary>
	public static class Define
	{
		public static class SkillMotion
		{
			public enum Kind
			{
				ATTACK = 0,								// 通常の攻撃
				USE_SP_ATTACK = 6,						// 必殺技
				ARCANA_SKILL = 6,						// アルカナスキル (クラスメイトの位置)
				HEAL_ALL = (int)Academy.Skill.SkillType.Recovery,	// 全体回復
			}
		}

		public enum Position
		{
			IsClassmate = Academy.GameData.ArcanaBattleContainer.ClassmateIndex,
		}
	}

	/// <summary>
	/// プレイヤーの行動の予約
	/// </summary>
	public enum BattleOrder
	{
		kCANSEL = 0,		// 取り消し
		kARCANA_SKILL = 4,	// これより前は味方のアルカナ
	}

	/// <summary>
	/// 行動の種類 (skill_num)
	/// </summary>
	public enum BattleLitAction
	{
		usearcana = BattleSimulate.special_skill,	// 必殺技
	}

	/// <summary>
	/// 確認ダイアログの結果 (SkillConfirmation の return_flag)
	/// </summary>
	public enum RequestState
	{
		CANCEL = 0,
	}

	/// <summary>
	/// 描画の順 (パネルの depth)
	/// </summary>
	public enum DepthBase
	{
		ArcanaSkillConfirmation = 20,
		POPUP = 30,
	}
}

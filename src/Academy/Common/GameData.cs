namespace Academy.Common
{
	/// <summary>
	/// Shared constants and enums; several enum orders are used as array indexes elsewhere in this
	/// file.
	/// </summary>
	public class GameData
	{
		// アルカナ大アルカナの枚数
		public const int Arcanabook_MajorCount = 22;

        /// <summary>
        /// アルカナのランク
        /// </summary>
        /// <remarks>半分マスタで管理（個別に管理が必要）</remarks>
		public enum ArcanaRank
		{
			/// <summary>
			/// The first nine ranks line up by position with RankNameList and with the table in
			/// GetLimitLevel, so reordering breaks both.
			/// </summary>
			C,			//	DL
			B,			//	DL
			A,			//	DL
			S,			//	DL
			SS,			//	DL
			S3,			//	DL
			S4,			//	DL
			S5,			//	DL
			S6,			//	DL
			Normal,
			Mutation,

			/// <summary>
			/// MaxNum stays last so that its value equals the number of ranks before it.
			/// </summary>
			MaxNum		//	最大数
		};

        /// <summary>
        /// アルカナのランクの文字列
        /// </summary>
		public class ArcanaRankString
		{
			/// <summary>
			/// Names are read by ArcanaRank position: entry 9 is Normal and entry 10 is Mutation.
			/// </summary>
			public string[] RankNameList = new string[]{
				"C",			//	DL
				"B",			//	DL
				"A",			//	DL
				"S",			//	DL
				"SS",			//	DL
				"S3",			//	DL
				"S4",			//	DL
				"S5",			//	DL
				"S6",			//	DL
				"通常",
				"変異",
			};
		}


        /// <summary>
        /// アルカナの枚数
        /// </summary>
		public class ArcanaCount
		{
			public const int Minor = 56;		// マイナー
			public const int Defense = 56;	// 守護
			public const int Major = 24;		// メジャー
			public const int Mage = 10;		// 術師
			public const int Trans = 8;		// 変異
			public const int SpMinor = 12;		// スペシャルマイナー
			/// <summary>
			/// Total is a fixed figure, not the sum of the counts above.
			/// </summary>
			public const int Total = 638;		// 全アルカナ抽出可能枚数
		}

        /// <summary>
        /// アメジストの消費量
        /// </summary>
		public class AmethystCostData
		{
			public const int PpRecovery = 100;
			public const int BattleContinue = 100;
			public const int BattleRoulette = 50;
			public const int PrintAgain = 250;
			public const int BattleEndResave = 100;
			public const int BattleRestRecover = 30;
			public const int BattleSearch = 8;
		}

        /// <summary>
        /// アルカナのポリシー
        /// </summary>
		public enum ArcanaPersonality
		{
			Normal,			// 普通
			ShortTemper,		// 短気
			Calm,			// 沈着
		}

        /// <summary>
        /// アルカナの最大レベル
        /// </summary>
        /// <remarks>マスタデータにて管理（サーバー側でもこの値は定義されているはず！）</remarks>
		public class ArcanaLimitLevel
		{
			public const int RankC = 20;	//	Cランク
			public const int RankB = 30;	//	Bランク
			public const int RankA = 40;	//	Aランク
			public const int RankS = 50;	//	Sランク
			public const int RankSS = 60;	//	SSランク
			public const int RankS3 = 70;	//	S3ランク
			public const int RankS4 = 80;	//	S4ランク
			public const int RankS5 = 90;	//	S5ランク
			public const int RankS6 = 100;	//	S6ランク

			/// <summary>
			/// Rank is an ArcanaRank value taken as an int; for example, 3 (S) gives 50.
			/// </summary>
			public static int GetLimitLevel (int rank)
			{
				int[] arcana_limit = {
					RankC,		//	Cランク
					RankB,		//	Bランク
					RankA,		//	Aランク
					RankS,		//	Sランク
					RankSS,		//	SSランク
					RankS3,		//	S3ランク
					RankS4,		//	S4ランク
					RankS5,		//	S5ランク
					RankS6		//	S6ランク
				};
				
				// Normal, Mutation, negative values and anything past S6 get a limit of 1 instead
				// of throwing.
				if (rank < 0 || rank >= arcana_limit.Length)
				{
					return 1;
				}
				else
				{
					return arcana_limit[rank];
				}
			}
		}

        // スキルに対応するアイテム情報
        public class SkillItem
		{
			public int	itemId;				// 	スキルアイテムID
			public int	skillId;			// 	対応するスキルID
			public int	quantity;			// 	所持数
			public int	use;				// 使用数
		};

		// 可変参照画像
		public class ArcanabookGardianTexture
		{
			public const int width = 938;
			public const int height = 1250;
		}

        /// <summary>
        /// サモンの種類
        /// </summary>
		public enum SummonType
		{
			Normal,
			Accounting,			// 会計係厳選版
			Artemis,			// 会計アルテミス厳選版
		};

        /// <summary>
        /// ボタンのタグ
        /// </summary>
		public enum ButtonTag
		{
			Default,        // DefaultSE

			Launcher,       // LauncherSE

			Battle,         // BattleSE
			BattleCommand,  // BattleCommandSE
			PopUp,          // PopUpSE

			Adventure,      // AdventureSE
			UI,             // UISE

			MaxSize,        // MaxSize
		};

		//	優しい先輩/厳しい後輩設定状態
		public enum UserDegreeSetState
		{
			/// <summary>
			/// Only the -1 and 5 markers are named; the count values in between are plain ints.
			/// </summary>
			NonSet = -1,		// 未登録
			MaxSetNum = 5,		// 最大設定数
		}

		//  お気に入り予言者タイプ
		public enum FriendPartnerType
		{
			kNone = 0,	// おきにある予言者
			kSenior,	// 優しい先輩
			kJunior,	// 厳しい後輩
		}

        /// <summary>
        /// 予言一覧で表示するリストのタイプ
        /// 表示するたびにリクエストしている・・・
        /// </summary>
		public enum ProphecyListType
        {
			Normal,			// 一般公開（予言番号）
            Wait,			// 後で投票（リクエスト中に一旦ローカルで保存して、リクエストが成功した時にローカルのデータを削除する）
			Old,
			Questionnaire,	// アンケート式決戦投票
        }

		public enum QuestionResultDisp
		{
			/// <summary>
			/// The stored values are one higher than these enum values, so a 1 maps to kNon at 0.
			/// </summary>
			kNon,					//	1=結果非表示
			kPercentage,			//	2=結果表示
			kPercentageAndVote,		//	3=結果＋参加人数表示
		}
    }
}

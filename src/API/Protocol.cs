namespace API {
	using System.Collections.Generic;
	using System;

	//*****************************************************************

	/// <summary>占い対象・結果の基底クラス</summary>
	[Serializable] public class BaseAnswerDataList
	{
		public int			id;					// 占い対象ID
		public int			type;				// 占い対象タイプ
		public string		head;				// 占い対象見出し
		public string		detail;				// 占い対象詳細
		/// <summary>
		/// Possible and overlap counts are separate limits on how many times a fortune can be told.
		/// </summary>
		public int			predictionPossibleCnt;	// 占い可能回数
		public int			predictionOverlapCnt;	// 占い重複回数
		public int			predictCnt;			// 参加人数
		public int			releaseDate;		// 公開日
		public long			isEditJan;			// 編集JAN
		public int			isComic;			// 漫画フラグ
		public int			showBoard;			// 発表ボード表示フラグ
	}

	//*****************************************************************

	/// <summary>
	/// 結果（占い対象）情報
	/// </summary>
	[Serializable] public class QueAnswerDataList : BaseAnswerDataList
	{
		/// <summary>締切日</summary>
		public string questionEndDate;
		/// <summary>締切日を"MM月dd日(曜日) HH:mm"の形式にした日付</summary>
		public int endDate;
		public int questionResultDisp;

		/// <summary> 結果配列 </summary>
		public List<OldAnswerList> answerList;
	}
	
	//*****************************************************************
	
	/// <summary>
	/// 結果
	/// </summary>
	[Serializable] public class OldAnswerData : BaseAPIResponse {
		public List<OldAnswerDataList> prediction;
		public List<QueAnswerDataList> resultQuestion;
		public long serverTime;
	}
	
	//*****************************************************************
	
	/// <summary>
	/// 結果（占い対象ID）情報
	/// </summary>
	[Serializable] public class OldAnswerId {
		/// <summary>
		/// Per the comment, IDs here never go above 255, even though the field is an int.
		/// </summary>
		public int				id;				//	占い対象ID		最大値 = 255
	}
	
	//*****************************************************************
	
	/// <summary>
	/// 結果（結果）情報
	/// </summary>
	[Serializable] public class OldAnswerList {
		public int				id;					//	占い対象ID
		public int				number;				//	回答番号 (matched against UserAnsList.number)

		public string			text;				//	回答
		public double			ods;				//	オッズ
	}
	
	//*****************************************************************
	
	/// <summary>
	/// 発表待ち情報
	/// </summary>
	[Serializable] public class AnswerWaitData : BaseAPIResponse {
		public List<AnswerWaitDataList>	prediction;		//	シティー一覧
		/// <summary>
		/// When one of these IDs reaches the time after which its vote result can no longer be
		/// fetched, the API has to be called again.
		/// </summary>
		public List<int>		requestTimeIds;		// 投票結果を取得できなくなる時間になったらAPIを投げなおす占い対象ID
		/// <summary>
		/// This is a Unix time in UTC. Compare deadlines against this server value rather than the
		/// device clock.
		/// </summary>
		public long		serverTime;			// 現在の時間（Unix Time UTCで取得）
	}
	
	//*****************************************************************
	
	/// <summary>
	/// 発表待ち対象情報
	/// </summary>
	[Serializable] public class AnswerWait {
		public int 				id;					//	占い対象ID
		public int				number;				//	決戦位置
		public string			text;				//	見出し
	}
	
	[Serializable] public class FriendAnswerData {
		public int 				friendAnserId;			// 読心ID
		public int				friendAnswerNumberId;	//	番号ID
		public int				friendAmount;			//	賭けた数
		public double			friendOds;				//	利率
		public int				freeRideTo;				//	無料でかけることができた
		public int				friendConfidentFlg;		//	確信していたか
		public int 				friendFreeRidden;		//　友達に無料で乗せてもらったかどうか
	}
	
	/// <summary>
	/// 発表待ち対象情報
	/// </summary>
	[Serializable] public class AnswerWaitEnemy {
		public int				number;				//	大アルカナ
		public int				rank;				//	ランク
		public int				suit;				//	スート
	}

	//*****************************************************************

	/// <summary>ログボの情報</summary>
	[Serializable] public class DailyPrintDataList : BaseAPIResponse {
		/// <summary>日付 "2013-12-19"</summary>
		public string date;			// 例 2013-10-09
		/// <summary>通常ログボで一ヶ月分のデータ配列</summary>
		public List<DailyPrintData> print;
		/// <summary>累計報酬情報</summary>
		public DailyRewardData reward;
		/// <summary>開放ストーリー一覧</summary>
		public List<DailyOpenStory> story;
	}

	/// <summary>毎月のログボの進捗状況</summary>
	[Serializable] public class DailyPrintData {
		/// <summary>ID history テーブルのID 下2桁+年月日</summary>
		public int id;
		/// <summary>チャレンジ対象キャラクターID</summary>
		public int challengeId;
		/// <summary>ログボの名前 例：11日目</summary>
		public string note;
		/// <summary>ログボの受取文章 例：リンコロをプレゼント</summary>
		public string detail;
		/// <summary>チェックマークを入れるかどうか 0 : チェックマークなし , 1 : チェックマーク付き</summary>
		public int achieved;
		/// <summary>ログIDの報酬ID history.reward</summary>
		public int rewardType;
		/// <summary>ログIDの報酬数 history.reward_quantity</summary>
		public int rewardQuantity;
		/// <summary> 報酬受け取り済みかどうか</summary>
		public int getRewardFlag;
		/// <summary>ストーリーを開放するかどうか[0 : 開放しない、1 : 開放する]</summary>
		public int openStoryFlag;
		/// <summary>回復アイテムを使用済みかどうか[0: 使用してない、1 : 使用済]</summary>
		public int refillFlag;
		/// <summary>特別報酬かどうか 0 : 通常ログボ 1 : 特別報酬</summary>
		public int type;
		/// <summary>復活アイテムを使った時にもらえる報酬 history.addReward</summary>
		public int rewardAddQuantity;
		/// <summary>特別報酬の日付 特別報酬の表示正解判定を行うための日時 例：2013-11-01 特別報酬を表示しない場合は 0 が渡される</summary>
		public int specialPrintDay;
	}

	/// <summary>ログボの累計報酬</summary>
	[Serializable] public class DailyRewardData {
		/// <summary>累計報酬 アメジストの総数</summary>
		public int totalAmethyst;
		/// <summary>累計報酬 ゴールドの総数</summary>
		public int totalGold;
	}

	/// <summary>毎月のログボ開放ストーリー</summary>
	[Serializable] public class DailyOpenStory {
		/// <summary>章番号</summary>
		public int chapter;
		/// <summary>話番号</summary>
		public int story;
	}

	/// <summary>ログボの進捗状況</summary>
	[Serializable] public class PrintRecovery : BaseAPIResponse {
		/// <summary>更新されたアメジスト残高</summary>
		public int amethyst = -1;
		/// <summary>更新された無料アメジスト残高</summary>
		public int freeAmethyst = -1;
		/// <summary>今回のログボの配列</summary>
		public List<DailyPrintData> print_info;
	}

	/// <summary>
	/// Unlike the other response classes, this one has no summary. All three balances start at -1,
	/// so any balance the reply leaves out stays at -1 after LitJson fills the object. Treat -1 as
	/// "not sent", not as a real balance.
	/// </summary>
	[Serializable] public class AmethystData : BaseAPIResponse {
		/// <summary>更新されたアメジスト残高</summary>
		public int amethyst = -1;
		/// <summary>更新された無料アメジスト残高</summary>
		public int freeAmethyst = -1;
		/// <summary>更新されたゴールド残高</summary>
		public int gold = -1;
	}

	/// <summary>スキルを追加で購入</summary>
	[Serializable] public class SkillBuyData : BaseAPIResponse {
		/// <summary>更新されたアメジスト残高</summary>
		public int amethyst = -1;
		/// <summary>更新された無料アメジスト残高</summary>
		public int freeAmethyst = -1;
		/// <summary>更新されたゴールド残高</summary>
		public int gold = -1;
		/// <summary>使用したスキルを持っていたら更新された値がここに入る ない時は-1</summary>
		public int value = -1;
	}

	[Serializable] public class ItemReward {
		public int rewardType;		//	ReWard
		public int rewardId;		//	ReWardID
		public int rewardQuantity;	//	ReWard数
		public string rewardName;	//	報酬名
	}

	[Serializable] public class StoryList : BaseAPIResponse {
		public List<Chapter> chapters;
		/// <summary>
		/// The name starts with a capital letter while the other fields in this file start in lower
		/// case. It still has to match the reply's key as written for LitJson to fill it.
		/// </summary>
		public List<int> NotDelivered;
	}

	/// <summary>
	/// Because this extends ItemReward, every chapter also carries the reward fields rewardType,
	/// rewardId, rewardQuantity and rewardName.
	/// </summary>
	[Serializable] public class Chapter : ItemReward {
		public int	id;						//	章ID history.chapter_id
		/// <summary>
		/// This number is converted to a string for display as a chapter heading, so it has to be a
		/// chapter number starting from 1.
		/// </summary>
		public int	chapterDisp;			//	はじめからIDの表示				文字列に変換して 「第一章 」と表示
		public string	chapterTitle;		//	章のタイトル				 history.title
		public List<Episode> storys;
	}

	[Serializable] public class Episode {
		public int id; //sql name original.
		public int status; //sql name history_user.status_id.
		public int battleFlag;			// 章内に戦闘があるかどうかのフラグ
		/// <summary>
		/// This is 0 when the episode has no opponent.
		/// </summary>
		public int arcanaId;			//　章の対戦相手に対応したアルカナID		ないばあい 0
		public int tutorialFlag;		//	無料ガチャ解放判定用フラグ
		public int introductionFlag;		//改めて読み直すでメッセージ表示に必要なフラグ
		public int eventFlag;			// 終了時のイベント情報なしフラグ
		public string openCharacter;

		/* 芸人版独自 */
		public string	dataUrl;			//	このページのURL
		public int	storyId;				//	漫画君にわたすパラメータ。
		public int	skipReadEndFlag;		// スキップして解放させる処理を行れたら１

		/* 報酬部分 */
		public int	itemId;						// ReWardID
		public int	itemQuantity;				// ReWard数
		public int	amethyst;					// アメジスト
		public int	amethystBuyStory;			// 購入した時にもらえるアメジスト
		/// <summary>
		/// This is 0 when the server does not send it.
		/// </summary>
		public int	readingFlag;				// ストーリーを読む毎に１のフラグが必要 サーバーから送られてこない場合は0を表示

		/** 敵の情報 */
		public List<int> enemyList;

		/*　報酬部分  */
		public ItemReward rewardGurimore;
	}

	/// <summary>
	/// 対戦中クラス情報
	/// </summary>
	/// 
	[Serializable] public class SavedBattle : BaseAPIResponse{
		public List<API.SaveArcanaData> savedBattle;	//対戦中クラス情報
	}

	[Serializable] public class SaveArcanaData {
		public int arcanaId;			//アルカナID
		public int hp;			//クラスの現在のHP
		public int id;
		public int number;
		public int rank;
		public int appearance_id;
		public int suit;
		public int captureRate;
		public string	savedDate;
		public int		upsideDownFlag;		// せいいんが逆位置であるかどうかのフラグ
        public int notUse;
        /// <summary>
        /// This starts at 1, so capture is shown unless the reply explicitly sends 0.
        /// </summary>
        public int is_viewCapture=1;
	}
	
	[Serializable] public class BattleEndData {
		public int arcanaId;		//	アルカナID id競合を回避
		public int exp;				//	獲得経験値
	}
	
	/// <summary>
	/// バトル終了イベントバトル情報
	/// </summary>
	/// 
	[Serializable] public class BattleEndEventBattle {
		public BattleEndEventArcana arcana;	// 捕獲できるクラス情報
		public BattleEndUserInfo user_info;	// PP情報
	}
	
	[Serializable] public class BattleEndUserInfo {
		public int pp;						//	PP値
		public int maxPp;					//	PP最大値
		public int ppRecoveryTime;			//	PP回復残り時間
		public int onePpRecoveryTime;		//	PP回復残り時間
	}

	[Serializable] public class SkillItem {
		public int itemId;					//	アイテムID
		public int quantity;				//	アイテム数
		public int skillId;					//	スキルID
	}
	
	/// <summary>
	/// バトル終了イベントバトルアルカナ情報
	/// </summary>
	[Serializable] public class BattleEndEventArcana {
		/// <summary>
		/// id starts at -1, so a reply without an id leaves it at -1 and a real id of 0 stays
		/// distinguishable. arcanaId is a separate field and does not have this default.
		/// </summary>
		public int id = -1;			//	アルカナID
		public int arcanaId;		//	アルカナID = 1
		public int number;			//	決戦位置 = 1
		public int type;			//	アルカナタイプ 0:属性ボーナスなし
		public string name;			//	アルカナ名 = 奇跡の道化師
		public  int upsideDownFlag;		// 正逆フラグ（１で逆位置）→攻撃側の場合も渡してOK
		public int captureRate;		//	捕獲率
		/// <summary>
		/// These stats are uint while most counts in this file are int, so any value read from the
		/// reply has to fit an unsigned range.
		/// </summary>
		public uint maxHp;			//	最大値 = 450
		public uint pow;			//	魔力 = 116
		public uint def;			//	守備 = 165
		public uint speed;			//	素早さ = 61
		public uint beauty;			//	美しさ = 324
		/// <summary>
		/// The list starts out empty rather than null, so code can loop over skills without a null
		/// check when the reply leaves them out. If the reply sends an explicit null, that replaces
		/// the empty list.
		/// </summary>
		public List<int> skills = new List<int>();			//	スキル
		public string actionCount;	//	行動原理 = 【信頼】自分が対戦に出場する際の行動原理。
		/// <summary>
		/// Per the note below, this is the sum of beauty, pow, def and speed. With the example
		/// values in the comments that is 324 + 116 + 165 + 61 = 666. All four are uint, so the sum
		/// cannot go negative.
		/// </summary>
		public uint totalEval;
		// beauty + pow + def + speed
		public int suit;
		public int rank;
	}

	/// <summary>
	/// PPデータ
	/// </summary>
	[Serializable] public class UserInfoPpData : BaseAPIResponse{
		public int pp;
		public int maxPp;
		public int ppRecoveryTime;
		public int onePpRecoveryTime;
		public List<SpecialQuestionPresent> joinPresent;		//WEBのみ
	}
	[Serializable] public class SpecialQuestionPresent
	{
		public int rewardType;					// 報酬タイプ
		public int rewardQuantity	;			// 報酬数
		public string rewardName;				// 報酬名
		public int totalAmethyst;				// 購入時の累計アメジスト合計値
		/// <summary>
		/// The comment is copied from totalAmethyst, but this field holds the gold total.
		/// </summary>
		public int totalGold;					// 購入時の累計アメジスト合計値
		public PresentArcanaData getArcana;		// 今回獲得したアルカナ情報
		public PresentArcanaData userArcana;	// ユーザー持ってるアルカナ情報
		public PresentEquipData getEquip;		// 今回獲得したアルカナ情報
	}

	[Serializable] public class PresentArcanaData
	{
		public int arcanaId;					// アルカナID
		public int suitId;						// スートID
		public int number;						// アルカナ位
		public int rank;						// ランク
	}
	[Serializable] public class PresentEquipData
	{
		public int equipId;						// 装備ID
		public string name;						// 装備名
	}

	/// <summary>
	/// スペシャルバトルクリア時のボーナス
	/// </summary>
	/// 
	[Serializable] public class SpecialBattleBonusReward : SpecialBonusReward {
		public int rewardAchievementValue;
	}

	/// <summary>
	/// チーム決定API
	/// </summary>
	[Serializable] public class DeckDecision : BaseAPIResponse {
		public SupportDeck			deck;					//	応援チーム情報
		public BattleResponseV2		rv2;
		public List<SpecialBonusReward>	presentList;
		public int					weekId;					//	ウィークランキング用ID
		public long 				currentTime;			//現在時刻
		public long 				appearTimeEndUNIXTime;	//倒した旗が消える時刻
		/// <summary>
		/// This starts at 1, so a reply without the field counts as a single-player battle, not
		/// zero players.
		/// </summary>
		public int battlePlayerCount = 1;
	}

	/// <summary>応援チーム情報</summary>
	[Serializable] public class SupportDeck{
		public BattleArcana			help;				//	お助けクラス情報
		public Academy.GameData.BattleFriendData	friendData;			//	読心クラス情報
	}

	/// <summary>
	/// V2化により大幅に中身が変更
	/// 
	/// V1を踏襲し、ネーミングだけ変更したものは除く
	/// 
	/// </summary>
	[Serializable] public class BattleResponseV2 {
		public int				add_mp;				// 補助器具
		public List<BattleTurnStack>	all_stack;			// ターンが終了するまでの敵味方双方のスキル情報
		public int autoProphecy;
		public int autoProphecyProbability;
		public int startArousal;
		public int preemptiveAttack;
		public int prophecyCount;
		public bool isUseSkill;
		/// <summary>
		/// This has the same default of 1 as DeckDecision.battlePlayerCount, so a missing value
		/// still means one player.
		/// </summary>
		public int battlePlayerCount = 1;
		
	}
	
	[Serializable] public class BattleTurnStack {
		public List<BattleTurnActionStack> action_stack;
		public List<BattleEndStack> end_stack;
		public List<ArcanaParameter> param_stack;
	}
	
	[Serializable] public class BattleTurnActionStack {
		public int id;
		public List<BattleSkillStack> skills;
		public List<SkillData> receive_skill_type;		//攻撃対象が持っている特殊効果（巻き込み、自動タゲ以外はスキル名称表示と effect 発動を行ってください）
		/// <summary>
		/// This is a list of lists, one inner list for each target that follows the first one,
		/// unlike the flat receive_skill_type.
		/// </summary>
		public List<List<SkillData>> t_receive_skills;		// 攻撃対象の次に攻撃対象が持っている特殊効果
		/// <summary>
		/// When this is 1, the client has to call /battle/resume before /battle/end. The resume
		/// reply comes back wrapped in BattleTurnResume.
		/// </summary>
		public int is_rollback;						// 最後の捨て身が決まらなかった時のロールバック実行のフラグ（引数：0 or 1）/ 1の場合、/battle/resume を追加で呼び出し、その後 /battle/end を呼び出してください
	}
	
	[Serializable] public class BattleSkillStack {
		public int id;
		public int use_special_skill;
		public List<BattleActionStack> actions;
	}

	[Serializable] public class BattleActionStack {
		public int skill_id;
		public List<BattleReactionStack> reactions;
	}
	
	[Serializable] public class BattleReactionStack {
		public int id;

		public int fix_damage;		// 発生した固定ダメージ値（二人称攻撃後の生存時＆常時固定ダメージスキル使用時）

		public int buff_only_hit;	// 無効無し最現状態チェック
		public int avoid;			// 回避状態

		public int add_skill_point;
		public List<SkillData> r_receive_skills;	// ＊ユーザーの行動対象に与えた特殊効果
		/// <summary>
		/// The comment gives the order in which guard effects apply: the minimum-damage guard
		/// first, then the 30% cut, then the tank's 0.75x damage. Keep that order if the client
		/// recalculates damage.
		/// </summary>
		public int guard_atatus;	// ガードしていたかどうか（1：ガード中 , 0：ガードしていない） guard スキル（ダメージ最小）→ amethyst/guard スキル(３割カット)→ タンク（0.75倍ダメージ）の順に優先に適用
		/// <summary>
		/// Damage is taken from the barrier first and only reaches HP once the barrier is used up,
		/// so barrier_damage and the HP loss should not be added together as two separate hits.
		/// </summary>
		public int barrier_damage;	// 残っていればバリアから、残っていなければHPから減算
		public int barriar_hp;
		// 上０＝重複できない最大ダメージか、１＝重複でき最大ダメージスキルか(決定打なしに設定) /＝最大を決定しようとしたら1だったが、決定打によって変化したかどうか
		public int critical;
	}
	
	[Serializable] public class SkillData{
		// 値渡しのみ
		public int type;	// スキルID
		public int turn;	// 効果ターン数
	}
	
	[Serializable] public class BattleEndStack {
		public int id;					// 攻撃したクラスに設定されている ID
		public int end_skill_point;		// スキルの残りターンを反映させるためにバトルの終了時にスキルポイントを計算
		/// <summary>
		/// Values are totals per id, so add them up by the attacker id rather than once per entry.
		/// </summary>
		public int poison_damage;		// 毒がダメージに影響するクラス分反映させること、 idごとに合計値
		public int poison_type;		// 毒が回復に影響するかどうか、 idごとに合計値
	}
	
	[Serializable] public class ArcanaParameter {
		public int current_hp;			// 現在HP
		public int battle_id;
		public int skip_round;
		public List<SkillData> t_receive_skills;
		public int temp_hp_;
		public int max_hp_;
		public int current_skill_point_;	// 現在のスキルポイント
		public int temp_skill_point_;
		public int use_skill;
	}
	
	/// <summary>
	/// バトル応答情報
	/// </summary>
	[Serializable] public class BattleTurn : BaseAPIResponse {
		public string				token;				//	一時的に発行される認証用ITEM
		public string				classmate;			//	クラスメートID情報
		public int					classmateDamage;	//	クラスメートダメージ
		public List<string>			newmember;			//	新入生ID情報
		
		public BattleResponseV2		rv2;				// V２用データ
		
		
		// メジャー優勝関連
		public int					totalMyDamage;		// 	自分の攻撃
		public int					totalOtherDamage;	// 受けたダメージ
		public int					totalAllDamage;		// 合計ダメージ
		public bool					lastAttackBonus;	// 最後の敵に行ったかどうか
		
		//API1.2.4から追加
		public List<BattleEndData>	battleResult;		// 戦闘中の味方キャラが敵にダメージを与えた時にパラメータ
		public MajorResultData		giveaway;			// ユーザーに与えられたメジャ優勝ランキングの報酬内容
		public BattleArcana			arcana;				//ユーザーが使用するお助けクラス情報
		/// <summary>
		/// 0 means a loss and 1 means a win.
		/// </summary>
		public int					winFlag;			//勝負の勝敗 0:負け 1:勝ち
		//API1.3.5から追加
		public int					timeBonus;			// タイマーボーナスフラグ	0...未実装時は0を送ること
		
		public int					personalPoint;		//	個人ポイント
		public int					personalPointTotal;	//	個人ポイント合計
		public int					classPoint;			//	クラスポイント
		public int					classPointTotal;	//	クラスポイント合計
		// クエストイベント
		public BattleEndEventBattle	eventBattle;		// PP情報	情報クエスト、年末年始等、イベントクエストが終了したときにイベント情報を返す
		
		// クエストイベント バトル情報(eventBattleでくくらない)
		public List<SpecialBonusReward> presentList;	//	WEB WEB1号の少女隊	バトル毎、獲得できるユニークアイテム情報	＊先勝奇跡バトルと同じ Reward（モジュールを追加して利用すること）
		public List<SkillItem>		skillItem;			//WEB WEB1号の少女隊	バトル毎、獲得できるスキルアイテム情報	＊先勝奇跡バトルと同じ Reward（モジュールを追加して利用すること）
		public long currentTime;						//　現在時刻
		public long appearTimeEndUNIXTime;				//　危機、ショット連射、裏ルート開放の強い旗設定期限
	}
	
	/// <summary>
	/// /battle/resume応答情報
	/// </summary>
	[Serializable] public class BattleTurnResume : BaseAPIResponse {
		public string apiName;
		/// <summary>
		/// This holds a complete BattleTurn reply, so it is read the same way as a direct
		/// battle-turn reply.
		/// </summary>
		public BattleTurn response;
	}

	/// <summary>
	/// 休憩アイテム使用
	/// </summary>
	[Serializable] public class RestRecovery : BaseAPIResponse {
		public BattleArcana arcanaRest;									//	休憩クラス情報
	}

	/// <summary>bridgeの結果</summary>
	[Serializable] public class BridgeData : BaseAPIResponse {
		public string nativeToken;	// ネイティブアプリに送るトークン
		public string sessionId;
	}

	/// <summary>接続情報API</summary>
	[Serializable] public class ConnectServer : BaseAPIResponse {
		public string url;
		public string cdnUrl;
		public int release;
	}
	
	/// <summary>
	/// ユーザー情報
	/// </summary>
	[Serializable] public class LoginUserData : BaseAPIResponse{
		public uint sendFreeGachaTicket;	//　無料ガチャチケットを今日送っているかどうか
		public uint sendFreeRideTicket;	//無料で賭けられるチケットを今日送っているかどうか
		
		public UserInformation	user_info;			//ユーザー情報
		public List<BannerInformationData>	banner_info;		//バナー情報
		public PersonalInfo		personal_info;		//リセット関連のユーザー情報
		public List<ArcanaData>		user_arcana;		//ユーザークラス情報
		public List<BigArcanaData>	user_big_arcana;	//ユーザー大アルカナ情報
		public TodayFortune		today_fortune;		//今日の占い情報
		public UserRankingLogData	user_ranking_log;	//ランキングログ情報
		public List<LauncherInfoData>	launcher_info;	//ランチャー情報
		public bool				firstLoginFlag;		//初回ログインか
		public string				date;				// 現在時刻
		public int eventPrintCount;	// ログインイベント参加数	＊見世物小屋スペシャルクイズ
		public List<SpecialEventPrintData> user_solicitation;	//ユーザースペシャルクイズの状態
	}
	
	/// <summary>
	/// ユーザー情報
	/// </summary>
	[Serializable] public class UserInformation{
		public string			name;				//	名前
		public string			introduction;		//	自己紹介
		public int				sex;				//	性別
		public string				className;				//	クラス名
		public uint				level;				//	占い師レベル
		public int				exp;				//	占い師経験値
		public int				nextExp;				//	占い師経験値
		public uint				pp;					//	占いポイント
		public uint				maxPp;				//	PP最大値
		/// <summary>
		/// This is in minutes and is marked as no longer needed. ppRecoveryTime below is in
		/// seconds, so do not mix the two.
		/// </summary>
		public uint				onePpRecoveryTime;	//	PP回復残り時間(分単位)※不要になりました
		public uint				graduatingClass;	//	卒業クラス
		public uint				classRankId;		//	クラスランクID
		/// <summary>
		/// This is in seconds, while onePpRecoveryTime is in minutes.
		/// </summary>
		public uint				ppRecoveryTime;		//	PP回復残り時間(秒単位) WEB向けも同じはず
		public uint				gold;				//ゴールド所持数
		public uint				amethyst;			//アメジスト所持数
		public uint				getAmethyst;		// amethyst given for the level up
		public uint				userId;				//ユーザーID

		public string				friendId;			//フレンドID
		public int mufflerFlag;		// 魔女マフラーを助継続使用中かどうか(1:使用中 , 0:未使用)
		public List<DegreeListData>		degree;				//スキル（メモ２してるのでなくなるかも）
		public List<DegreeListData>		degreeList;			//現在所持スキル
		public List<MyItemLists>	myItemList;			//現在所持アイテム
		public List<EquipListsData>	myEquipLists;		//現在所持装備
		public List<UserGarmentData>	garmentList;		//所持している服
		public List<UserGarmentData>	amuletList;			//所持しているアミュレット
		public EquipmentData			equipment;			//現在装備中の装備
		public EquipmentData			equipmentDisplay;	// 別ワールド装備データ
		public int				ppRecovery;				//Pp 回復Ver
		public string				ppRecoveryRate;			// Pp回復倍率
		public int				hairId;
		public int				faceId;
		public int				colorId;

		// 露出装備表示
		public bool             wand;
		public bool             wear;
		public bool             overcoat;
		public bool             shoes;
		public bool             accessory_head;		// 帽子アクセサリー(髪の毛の方着けてください。帽子に見えますが)
		public bool             accessory_eye;			// 眼鏡
		public bool             accessory_other;		// その他
		public bool             mascotRU;
		public bool             mascotLU;
		public bool             mascotR;
		public bool             mascotL;


		public int tarot_battle_free_privilege;	// タロット交換ボタン無料特権 1..無料 0..有料
		public int tarot_battle_use_amethyst;	// 一度に支払ったアメジスト数
		public int tarot_battle_max_stage_id;





		/// <summary>装備情報</summary>
		public class EquipmentData
		{
			public EquipmentPartData	wand;			//ワンド
			public EquipmentPartData	hat;			//帽子
			public EquipmentPartData	wear;			//ウェア
			public EquipmentPartData	overcoat;		//オーバーコート
			public EquipmentPartData	shoes;			//シューズ
			public EquipmentPartData	accessory;		//アクセサリー
			public EquipmentPartData	accessory_eye;	//アクセサリー
			public EquipmentPartData	accessory_hair;	//アクセサリー
			/// <summary>
			/// A value of 1 means the shape version is used.
			/// </summary>
			public EquipmentPartData	hair;			// 髪型 1..図形を利用する
			public EquipmentPartData	face;			// まゆ毛、したまつげ 1..図形を利用する
			public EquipmentPartData	mascotR;
			public EquipmentPartData	mascotL;
			public EquipmentPartData	mascot_topR;
			public EquipmentPartData	mascot_topL;
		}

		public class EquipmentPartData
		{
			public int		equipId;			//装備ID
			public string	equipName;			//装備名
		}
	}

	[Serializable] public class UserGarmentData {
		/// <summary>
		/// The same shape is used for both garments and amulets. Which list it sits in decides
		/// which ID this is.
		/// </summary>
		public int id;		//衣装ID または アミュレットID
		public int quantity;// 衣装数 または アミュレット数
	}

	/// <summary>
	/// ユーザー情報[personalInfo]
	/// </summary>
	[Serializable] public class PersonalInfo {
		public int		sex;				//	性別
		public string	birthday;			//	生年月日
	}
	
	/// <summary>
	/// バナー情報
	/// </summary>
	[Serializable] public class BannerInformationData {
		public string			big;				//	大バナー画像名
		public string			small;				//	小バナー黒象徴面
		public string			summon;				//	召喚バナー画像名
		/// <summary>
		/// 1 means the banner opens in the app and 2 means it opens on the web.
		/// </summary>
		public int				type;				//	バナータイプ (1 : アプリ内から, 2 : WEBから)
		public string			url;				//	URL

		/// <summary>
		/// Values of type; an event banner that leads to a battle has type 2.
		/// </summary>
		public enum BannerInfoTypes {
			kBanner_Type_Event_Battle = 2,
		}
	}
	
	/// <summary>
	/// ランチャー情報
	/// </summary>
	[Serializable] public class LauncherInfoData {
	 	public int				index;				//	表示順
	 	public bool				bigarcanaFlag;		//	大アルカナ（大アルカナの表か、タロットかどうか）
	 	/// <summary>
	 	/// page starts empty and message starts as string.Empty, so a reply that leaves them out
	 	/// never leaves them null.
	 	/// </summary>
	 	public List <int>			page = new List<int>();				//	ページ
	 	public int				priority;
	 	/// <summary>
	 	/// type is 0 when there is a report to show the user.
	 	/// </summary>
	 	public int				type;				//	処理ID	＊ユーザーへの報告がある場合にはtype=0
	 	/// <summary>
	 	/// For news and regional-gacha types this holds a URL rather than notice text.
	 	/// </summary>
	 	public string				message = string.Empty;			//	情報(通知の詳細)タイプがニュース、地方ガチャの場合には、URL
	}
	
	/// <summary>
	/// スキル（ユーザースキル）情報
	/// </summary>
	[Serializable] public class DegreeListData {
		public int				id;					//	スキルID
		public string				degreeName;				//	スキル名
		public uint				degreeId;				//	スキルダミーID
		public int				page;				//	ページ情報
		public int				sort;				//	ソート順
		public string				explanation;			//	説明文
		public bool				reward;				// 達成報酬
	}
	
	/// <summary>
	/// 今日の運勢情報
	/// </summary>
	[Serializable] public class TodayFortuneData : BaseAPIResponse {
		public TodayFortune today_fortune;					// 運勢情報
	}

	[Serializable] public class TodayFortune : BaseAPIResponse{
		public uint			id;
		public string			number;					//	数字が一致
		public string			arcanaName;					//	名前が一致
		public uint			position;				//	位置が一致
		public string			keyword;				//	連れこれから君が運勢な状況を読み解くための、姿キーワード
		public string			detail;					//	傍らより先のことまで君は根据か？運勢の詳細が決まる
		public uint			rewardRank;				// 報酬
		public string			poComment;				// 応援メッセージ
	}

	/// <summary>
	/// 所持アイテム情報
	/// </summary>
	[Serializable] public class MyItemLists {
		public string			itemName;	// アイテム名
		public uint			itemId;		// アイテムID
		public int			quantity;	//所持数
		public int			quantityMax;	//最大所持数
	}
	
	/// <summary>
	/// 所持装備情報
	/// </summary>
	[Serializable] public class EquipListsData {
		public int			agility;		//	敏捷値
		public int			arcanaCaptureUp;		//	捕獲上昇値
		public int			barrierBreak;		//	破壊上昇値
		public int			buyAmethyst;		//	アメジスト価格
		public int			buyGold;		//	ゴールド価格
		public string			description;		//	説明
		public int			equipId;		//	装備ID
		public int			godPower;		//	神秘値
		public int			growthType;		//	成長タイプ
		public int			level;		//	強化レベル
		public int			mp;		//	補助用レベル
		public int			addPp;		//	PP最大値
		public string			name;		//	装備名
		public int			predictionPower;		//	予言力
		public int			rank;		//	ランク
		public int			takeOffAmount;		//	剥ぎ取り用価格
		public int			soldout;		//	ソールドアウトフラグ
		public int			newFlag;		//	Newフラグ
	}

	/// <summary>
	/// 大アルカナスケジュール情報
	/// </summary>
	[Serializable] public class BigArcanaData {
		public int				arcanaId;			//	大アルカナID
		/// <summary>
		/// This is 1 the first time the big arcana is used.
		/// </summary>
		public int				isNew;				//　大アルカナを初めて使う場合は１
		public string			name;				//	大アルカナ名
		public int				bigArcanaLv;		//	大アルカナレベル
		public int				isMasterMode;		//	1: master mode
	}

	/// <summary>
	/// /janの応答
	/// </summary>
	[Serializable] public class JanText : BaseAPIResponse {
		public string jan;
		public string janAnswer;
		public string janUrl;
		public string janAnswerUrl;
	}
	
	//*****************************************************************
	
	/// <summary>
	/// アメジスト・ゴールド一覧情報
	/// </summary>
	[Serializable] public class GetIDAmethystDataList : BaseAPIResponse {
		public List<GetIDAmethystData> products;
	}
	
	//*****************************************************************
	
	/// <summary>
	/// アメジスト・ゴールド一覧情報
	/// </summary>
	[Serializable] public class GetIDAmethystData	{
		public int				amethyst;			//	アメジスト数
		public int				bonus;				// ボーナス
		public string				productId;			//	アメジストプロダクトID
	};
	
	/// <summary>
	/// ショップ売却系アイテム取得情報Response
	/// </summary>
	[Serializable] public class ShopGetItemList : BaseAPIResponse{
		public List<EquipListsData>		equip;		//装備一覧
		public List<EquipHairData>		hair;		//ヘア一覧
		public List<EquipSkillData>		skill;		//スキル一覧
		public List<EquipUserSkillItem>	userSkillItem;	//次ラウンド開始時にそのターンのスキルアイテムを指定個数消費して使用できる
		public List<ShopItemData>		item;		//アイテム一覧
		public List<UserItemData>		userItem;	//条件を満たすとゲット出来るアイテム
	}
	
	/// <summary>
	/// ショップ売却系アイテム取得情報ベースクラス
	/// </summary>
	[Serializable] public class ShopBaseData {
		public int		buyAmethyst;	//アメジスト価格	（Item使えるかは現在未定です、、）
		public int		buyGold;		//ゴールド価格
		public int		id;				//商品ID
		public string		name;		//商品名
		public int	newFlag;		//Newフラグ
		public string	description;	//商品詳細、もしくは装備
	}
	
	/// <summary>
	/// ショップ売却系ヘア情報クラス
	/// </summary>
	[Serializable] public class EquipHairData : ShopBaseData {
		public string		sellTime;		//ヘア売出終了期限
	}
	
	/// <summary>
	/// ショップ売却系スキル情報クラス
	/// </summary>
	[Serializable] public class EquipSkillData : ShopBaseData {
		public int		skillId;		//スキルID
	}
	
	/// <summary>
	/// ショップ売却系アイテム情報クラス
	/// </summary>
	[Serializable] public class ShopItemData : ShopBaseData {
		public int		itemId;			//アイテムID
	}
	
	/// <summary>
	/// ショップ売却系アイテム情報クラス
	/// </summary>
	[Serializable] public class EquipUserSkillItem {
		public int		itemId;			//アイテムID
		public int		quantity;		//付属スキルアイテム数
	}

	
	/// <summary>
	/// ショップ売却系アイテム情報クラス
	/// </summary>
	[Serializable] public class UserItemData {
		public int		itemId;			// itemId		// 受け取るアイテムID
		public int		quantity;		//獲得数		// 獲得数
	}
	
	/// <summary>
	/// 引き継ぎAPI
	/// </summary>
	[Serializable] public class TakeOverData : BaseAPIResponse {
		public int		userId;			// 引き継ぎユーザーID、記録しておく
	}
	
	/// <summary>
	/// /report/penalty結果クラス
	/// </summary>
	[Serializable] public class GetBirthData : BaseAPIResponse {
		public string			birthYearMonth;				//誕生日 YYYY-MM
		public int	chargeMoneyThisMonth;	//今月の課金額
	}
	
	/// <summary>
	/// ショップ購入結果
	/// </summary>
	[Serializable] public class ShopBuyData : BaseAPIResponse {
		/// <summary>
		/// Balances default to -1 so a field missing from the reply can be told apart from a real
		/// balance of 0. Check for -1 before you overwrite the cached gold or amethyst value.
		/// </summary>
		public int gold = -1;// 累積ゴールド残高
		public int amethyst = -1;// アメジスト残高
		public int freeAmethyst = -1;//  無料アメジスト保有量
		public UserEquipData get_equip;		// 	新しく取得した装備情報
		public UserEquipData user_equip;	// ユーザー装備情報
		/// <summary>
		/// This is either null or an equip record. Null means no previous equip was turned into
		/// gold.
		/// </summary>
		public UserEquipData old_equip;		// 	ゴールドに換金された過去の装備情報 ＊nullかnumberがあるか
		public int result;
		public UserInfo user_info;// ユーザー情報

		/// <summary>
		/// 体力が変化した場合に必要な項目だけ
		/// </summary>
		/// 
		public class UserInfo{
			public uint maxPp;					//	PP最大値
			public uint ppRecoveryTime;					//	PP回復残り時間
		}
	};
	
	/// <summary>
	/// ユーザー装備アイテム情報
	/// </summary>
	[Serializable] public class UserEquipData {
		public int agility;	// 敏捷値
		public int equipId;	// 守備ID
		public int godPower;	// 良運値
		public int gold;	// ゴールド価格
		public int growthType;	// 成長タイプ
		public int level;	// 経験値
		public int mp;	// 補助器具回復値
		public int addPp;	// PP最大値
		public int predictionPower;	// 魔力値
		/// <summary>
		/// addGold and totalGold default to -1, so -1 means the reply did not include them. The
		/// other numeric fields default to 0, which cannot be told apart from a sent 0.
		/// </summary>
		public int addGold = -1;
		public int totalGold = -1;
		public string name;	// 装備名
		public int arcanaCaptureUp;
		public int barrierBreak;
		public string description;
	}

	/// <summary>
	/// ユーザー称号情報取得Response
	/// </summary>
	[Serializable] public class ReleaseTitleData : BaseAPIResponse {
		public List<DegreeListData>		releaseTitle;		//スキル（メモ２してるのでなくなるかも）
		public List<DegreeListData>		userTitle;			//現在所持スキル
	}
	
	/// <summary>
	/// ユーザー表示ロック情報
	/// </summary>
	[Serializable] public class DispLockData : BaseAPIResponse
	{
		public bool ret;										//表示データ	
	}

	/// <summary>
	/// ガチャ情報
	/// </summary>
	[Serializable] public class GachaList : BaseAPIResponse {
		public List<GachaListData> gachaList;
	}
	
	/// <summary>
	/// ガチャの情報
	/// </summary>
	[Serializable] public class GachaListData {
		public int id;
		public string name;
		public int normalGacha;
		public int rareGacha;
		public int artemisGacha;
		public int limitedGacha;
		public int guardianGacha;
		public string banner;
		public string startDate;
		public string endDate;
		public string[] campaign_info;
		public string info;
		public List<GachaRate> gachaRate;
		public List<GachaRateDetail> gachaRateDetail;
		public List<GachaCost> cost;
	}
	
	/// <summary>
	/// ガチャの排出率情報
	/// </summary>
	[Serializable] public class GachaRate {
		public int rank;
		public string rate;
		public int dispOrder;
		public int appearanceId;
	}
	
	/// <summary>
	/// ガチャのレート詳細情報
	/// </summary>
	[Serializable] public class GachaRateDetail {
		public int arcanaId;
		public int rank;
		public int appearanceId;
		public int suitId;
		public int number;
		public string name;
		public string rate;
		public int correction;
		public int attributeId;
	}
	
	/// <summary>
	/// ガチャ消耗品
	/// </summary>
	[Serializable] public class GachaCost {
		public int cnt;
		public int itemType;
		public int itemId;
		public int itemAmount;
	}

	/// <summary>
	/// ガチャ履歴情報
	/// </summary>
	[Serializable] public class GachaHistoryResponse : BaseAPIResponse
	{
		public List<GachaHistoryData> gachaHistory;
	}

	/// <summary>
	/// ガチャ履歴の情報
	/// </summary>
	[Serializable] public class GachaHistoryData {
		public string date;
		public string gachaType;
		public List<GachaHistoryArcanaData> arcana;
	}
	
	[Serializable] public class GachaHistoryArcanaData {
		public int arcanaId;
		public int number;
		public int rank;
		public int suit;
	}
	
	//*****************************************************************
	
	/// <summary>
	/// 予想にツイート情報
	/// </summary>
	[Serializable] public class PredictionTweetData : BaseAPIResponse {
		public List<PredictionTweet> tweets;
	}
	
	//*****************************************************************
	
	/// <summary>
	/// 予想にツイート情報
	/// </summary>
	[Serializable] public class PredictionTweet {
		public string name;		//ツイート名
		public string account;	//アカウント名
		public string text;		//ツイート内容
		public int tweetDate;	//ツイートした日付
	}

	/// <summary>
	/// プレゼントリストAPI
	/// </summary>
	[Serializable] public class PresentList : BaseAPIResponse {
		public List<PresentListData> present_list;
	}
	
	/// <summary>
	/// プレゼントリストAPI
	/// </summary>
	[Serializable] public class PresentListData {
		public int presentId;
		public int presentType;
		public int presentTypeId;
		public int presentQuantity;
		/// <summary>
		/// Unlike the other date fields here, which are strings or Unix-time numbers, these are
		/// DateTime. The JSON value has to be converted into a DateTime to fill them.
		/// </summary>
		public System.DateTime presentDate;
		public System.DateTime presentEndDate;
		public string title;
		public string message;
		public int received;
	}

//*****************************************************************
	
	/// <summary>
	/// プレゼント受取API
	/// </summary>
	[Serializable] public class GetPresentList : BaseAPIResponse {
		public List<GetPresentAmethyst> get_amethyst;
		public List<GetPresentGold> get_gold;
		public List<GetPresentItem> get_item;
		public List<GetPresentArcanaData> get_arcana;
		public List<GetPresentEquipData> get_equip;
		public List<GetPresentSkillItem> get_skill_item;
		public List<GetPresentGarment> get_garment;
		public List<GetPresentAmulet> get_amulet;
		public UserInfo user_info;
		
		// 体力が変化した場合に必要な項目だけ
		public class UserInfo{
			public uint maxPp;						// PP最大値
			public uint ppRecoveryTime;				// PP回復残り時間	
		}
	};
	
	/// <summary>
	/// プレゼント受取APIのアメジスト情報
	/// </summary>
	[Serializable] public class GetPresentAmethyst {
		public int amethyst;			// 累計アメジスト
		public int addAmethyst;		// 獲得アメジスト数
	}
	
	/// <summary>
	/// プレゼント受取APIのゴールド情報
	/// </summary>
	[Serializable] public class GetPresentGold {
		public int gold;			// 累計ゴールド
		/// <summary>
		/// The comment's own example value is 0.
		/// </summary>
		public int addGold;			// 獲得ゴールド数 = 0
	}
	
	/// <summary>
	/// プレゼント受取APIのアルカナ情報
	/// </summary>
	[Serializable] public class GetPresentArcanaData {
		public GetPresentArcana get_arcana;		// 獲得クラス情報
		public GetPresentUserArcana user_arcana;	// ユーザークラス情報
	}
	
	/// <summary>
	/// プレゼント受取APIのアルカナ情報
	/// </summary>
	[Serializable] public class GetPresentArcana {
		public int arcanaId;		// アルカナID　＊GachaItemの値を利用できる
		public int suitId;			// スートID
		public int number;			// アルカナ位
		public int rank;			// ランク
		public int exp;				// 経験値
		public int evp;				// 合成値
		public int level;			// アルカナレベル
		public int allDispRank;		// 表示ランク結果
		/// <summary>
		/// This is typed as object because the JSON value's type is not fixed. Code that reads it
		/// has to check the runtime type before casting. appearanceIds next to it holds the string
		/// form.
		/// </summary>
		public object appearanceId;			// appearanceId
		public string appearanceIds;
	}
	
	/// <summary>
	/// プレゼント受取APIのユーザーアルカナ情報
	/// </summary>
	[Serializable] public class GetPresentUserArcana {
		public int arcanaId;	// アルカナID	＊GachaItemの値を利用できる
		public int suitId;		// スートID
		public int number;		// アルカナ位
		public int rank;		// ランク
		public int exp;			// 経験値
		public int evp;			// 合成値
		public int level;		// アルカナレベル
		public int mixedCnt;	// １０００体合成が出来てへんクーポンを所持すると(1or0:フラグ)
		public int evolutionFlag;// 進化素材がゲットで出来てへんクーポンを所持すると(1or0:フラグ)
		public int allDispRank;	// 表示ランク結果
		public string appearanceIds;
	}
	
	/// <summary>
	/// プレゼント受取アイテム基底クラス
	/// </summary>
	[Serializable] public class GetPresentItemBase {
		public int presentId;			// プレゼントID
		public int addQuantity;
		/// <summary>
		/// On a failed receipt this is 0, and failedReceiptFlag is set to 1 when the receipt went
		/// over a limit. Check the flag before you trust the total.
		/// </summary>
		public int totalQuantity;		// 合計数	　＊失敗時は0
		/// <summary>
		/// 0 means the item was received. 1 means the limit was exceeded and nothing was added.
		/// </summary>
		public int failedReceiptFlag;	// 0...大丈夫 1...超えた
	}

	/// <summary>
	/// プレゼント受取APIの装備情報
	/// </summary>
	[Serializable] public class GetPresentEquipData {
		public UserEquipData get_equip;		// 	新しく取得した装備情報		＊同上
		public UserEquipData user_equip;		// ユーザー装備情報
		/// <summary>
		/// As in ShopBuyData, this is null when no previous equip was turned into gold.
		/// </summary>
		public UserEquipData old_equip;		// 	ゴールドに換金された過去の装備情報 ＊nullかnumberがあるか
	}

	/// <summary>
	/// プレゼント受取	衣装
	/// </summary>
	[Serializable] public class GetPresentGarment : GetPresentItemBase{
		public int garmentId;				// 	ユーザー衣装数
	}
	
	/// <summary>
	/// プレゼント受取	アミュレット
	/// </summary>
	[Serializable] public class GetPresentAmulet : GetPresentItemBase {
		public int amuletId;				// 新しく取得したアミュレットID
	}

	//*****************************************************************
	
	/// <summary>
	/// ログボ全部請け取った時のお知らせ
	/// </summary>
	[Serializable] public class PrintClear : BaseAPIResponse {
		public bool printClear;						//	アメジスト数
	}
//*****************************************************************
	
	/// <summary>
	/// 大アルカナスケジュール情報
	/// </summary>
	[Serializable] public class BigArcanaSchedule {
		public int id;						//アルカナID
		public int startAppearTime;				//出現開始時間
		public int endAppearTime;				//出現終了時間
		public bool checkFlag;				//未閲覧フラグ
	}

	/// <summary>
	/// タダノリの買った一覧
	/// </summary>
	[Serializable]public class FriendAnsNum : BaseAPIResponse	{
		public FriendAnsNumData tadanori;				//	タダノリの中身
	}

	[Serializable]public class FriendAnsNumData {
		public uint frendId;			// フレンドID
		public uint num;			// 射幸心を煽る数
		public List<FriendAnsNumsData> nums;// タダノリの一覧
	}

	[Serializable]public class FriendAnsNumsData {
		public int answerId;					//	占い対象ID
		public int num;					//	番号ID
	}
}

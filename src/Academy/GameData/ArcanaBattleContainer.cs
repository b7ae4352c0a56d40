//----------------------------------------------------------
// @file ArcanaBattleContainer.cs
// @brief アルカナ攻防戦を行うために必要な要素を容器化する
//----------------------------------------------------------
using System;
using System.Collections.Generic;
using Academy.Arcana;
using Academy.ArcanaBattle;
using Academy.Skill;

namespace Academy.GameData
{
	/// <summary>
	/// Holds one arcana battle's state: party, support and enemy arcana, per-action parameters,
	/// animation stacks, prophecy flags and the BattleEnvironment. BattleEnd, BattleFinal and
	/// BattleContinue each clear a different subset of this state.
	/// </summary>
	[Serializable]
	public class ArcanaBattleContainer
	{
		/// <summary>
		/// Four player arcana plus one support make MaxParty 5, and the one enemy brings MaxArcana
		/// to 6; the lists below do not enforce these limits and only start with MaxParty capacity.
		/// </summary>
		public const UInt32 MaxArcana_Player = 4;
		public const UInt32	MaxArcana_Support = 1;
		public const UInt32 MaxArcana_Enemy = 1;
		public const UInt32	MaxParty = 5;
		public const UInt32 MaxArcana = 6;//	MaxParty + MaxEnemy


		/// <summary>
		/// EnemyIndex equals MaxArcana_Player, the slot right after the four player arcana;
		/// CheangeArcana recomputes this slot of battle_arcana_entry_list after every replacement.
		/// </summary>
		public const int EnemyIndex = 4;
		public const int PlayerIndex = 5;
		public const int ClassmateIndex = 6;	// ClassmateIndexを含め、3ケタの奇数を追加指定する。
		//ダミー
		public const int PlayerItemSkillIndex = 10001;
		// 怨嗟のプライド効果で攻撃無効化ダミーID
		public const int SKILL_HIKARInoPIPEOLGAM = 232;	

		/// <summary>
		/// Filled by SetPartyArcana and patched by SetSupportArcana; BattleEnd sets it to null and
		/// BattleContinue recreates it empty, so any index or Count access between those two calls
		/// throws.
		/// </summary>
		public List<Arcana.BattleArcanaData>	battle_arcana_list	{ get;private set; }				//戦闘向けに整理されたアルカナデータリスト
		public Arcana.BattleArcanaData			battle_support		{ get;set; }						//戦闘向けに整理されたアルカナデータリスト
		public Arcana.BattleArcanaData			battle_enemy		{ get;private set; }				//戦闘向けに整理されたアルカナデータリスト
		/// <summary>
		/// Kept apart from battle_arcana_list: CheangeArcana and AddArcanaParameter work on this
		/// list, not on the party list.
		/// </summary>
		public List<Arcana.BattleArcanaData>	battle_arcana_entry_list	{ get;set; }				//戦闘向けに整理されたアルカナデータリスト
		public int								prior				{ get;set; }

		public int								use_player_skill	{ get;set; }						//使用スキルID
		public int								player_mp_recovery	{ get;set; }	                    //プレイヤーユーザーMPの回復量
		public List<ArcanaObject>				arcana_objects		{ get;private set;}					//アルカナのアニメーション用要素

		public bool							prophecy_play		{ get;set; }						//預言演出
		public bool							is_prophecy_probability			{ get; set; }						//預言猶予があるのかどうか
		public int							prophecy_probability	{ get;set; }
		// 預言するかどうか
		public bool							prophecy_nope { get; set; }						        // 預言果たして
		public BattleTurnActionStack		prophecy_turn_action { get; set; }						// 預言果たして
		public bool							prophecy_skip		{ get; set; }						// 預言skip

		public bool		is_none_resume;
		public bool		is_event_battle;
		public int		stop_probability;

		public int		startArousal;
		public int		autoProphecy;
		public int		autoProphecyProbability;
		public int		prophecyCount;
		public int		useProphecy;
		public bool		is_add_prophecyCount;

		public int		ResponseCode = 0;
		/// <summary>
		/// Starts at -1, so IsStateEndAPI and IsStateRoulette both return false until it is set.
		/// </summary>
		public int resume_state = -1;

		public bool 	abs_prophecy_authority	{ get; set; }							// 預言実行権限
		public Arcana.BattleArcanaData	capture_arcana	{ get;private set; }
		public BattleFriendData			friend_data		{ get;set; }
		public bool						startproduction_skiped	{ get;set; }
		public bool is_victory=false;	//	勝利リザルトを行うかどうか
		public bool is_restart=false;	//	再挑戦AfterDemoを行うかどうか
		public bool is_finalize=false;	//	敗北リザルトを行うかどうか

		public bool is_fast_skip=false;	//	推奨更新を行うかどうか
		public int playerItemRollBackSkillID=0;	// アイテムスキル復元ダミー用
		public int	battleActiveCount;	// 戦闘に参加する人数

		public bool	BigArcanaBattleSupportCancel=false;
		public bool	is_startGetProphecyAPI = false;
		public long	BigArcanaCurrentTime;
		public long	BigArcanaEndTime;

		public Academy.Skill.SkillData play_skillData;
		public int			play_skillId;
		public int			play_skillNum;

		public ArcanaBattleContainer()
		{
			// MaxParty is only the starting capacity here; nothing stops these lists from growing
			// past five entries.
			battle_arcana_list = new List<Arcana.BattleArcanaData>((int)MaxParty);
			battle_arcana_entry_list = new List<Arcana.BattleArcanaData>((int)MaxParty);
			// battle_environment is created here and this class never sets it back to null, so
			// BattleFinal and BattleContinue write its lists without a null check.
			battle_environment = new BattleEnvironment();
			arcana_objects = new List<Academy.ArcanaBattle.ArcanaObject>();
		}
		//--------------------------------------------
		public void SetPartyArcana(List<Arcana.BattleArcanaData> in_list)
		{
			// Replaces the contents with in_list followed by battle_support, which is appended
			// even when null. With four player arcana the support lands at index 4, the slot
			// SetSupportArcana overwrites. With three it lands at index 3, which SetSupportArcana
			// then leaves alone because Count is only 4. A null in_list makes AddRange throw
			// ArgumentNullException.
			battle_arcana_list.Clear();
			battle_arcana_list.AddRange(in_list);
			battle_arcana_list.Add(battle_support);
		}

		/// <summary>
		/// Once the list holds more than four entries, slot 4 is overwritten so the list and
		/// battle_support stay in step; with four or fewer entries only battle_support is set.
		/// </summary>
		public void SetSupportArcana(Arcana.BattleArcanaData in_list)
		{
			if (battle_arcana_list.Count > MaxArcana_Player)
				battle_arcana_list[(int)MaxArcana_Player] = in_list;

 			battle_support = in_list;
		}

		public void SetEnemyArcana(Arcana.BattleArcanaData in_data)
		{
			battle_enemy = in_data;
		}

		/// <summary>
		/// Replaces one entry of battle_arcana_entry_list and then reruns
		/// ArcanaProperty.makePropertyParam, first for that index and then for EnemyIndex; the
		/// index must already exist, or the indexer throws ArgumentOutOfRangeException.
		/// </summary>
		public void CheangeArcana(int index,Arcana.BattleArcanaData arcana)
		{
		    battle_arcana_entry_list[index] = arcana;
			ArcanaProperty.makePropertyParam(index, battle_arcana_entry_list);
			ArcanaProperty.makePropertyParam((int)ArcanaBattleContainer.EnemyIndex, battle_arcana_entry_list);
		}

		public Arcana.BattleArcanaData GetArcana(int index)
		{
			// Returns what Clone() produces for the stored arcana rather than the stored object
			// itself, or null for a null slot; an index outside the list throws.
			return battle_arcana_list[index] != null ? battle_arcana_list[index].Clone() : null;
		}

		public void SetPrior(int prior_num)
		{
			// Setting a new priority also restarts the animation round counter at 1;
			// battle_round_counter_ is left as it is.
			battle_environment.battle_round = 1;	// 戦闘ラウンド数の初期化
			this.prior = prior_num;
		}

		public void SetPlayerAction(int skill_id)
		{
			this.use_player_skill = skill_id;
		}

		public void SetArcanaObject(ArcanaObject arcana)
		{
			arcana_objects.Add(arcana);
		}


		//--------------------------------------------
		//
		// パラメータ計算
		//

		//  スキル確定後行動直前に該当アルカナのパラメータを取得する

		public void AddArcanaParameter (int index )
		{
			// Stops adding once arcana_params holds more than four entries, so this method brings
			// the list to at most five: at Count 4 it adds a fifth, and at Count 5 it returns. The
			// data comes from battle_arcana_entry_list at index, so that list must be filled
			// first.
			if (arcana_params.Count > (int)MaxArcana_Player)
				return;

			ArcanaObject.Parameter newParam = new ArcanaObject.Parameter();
			ArcanaObject.Parameter param = newParam.SetData(battle_arcana_entry_list[(int)index]);

			arcana_params.Add(param);
		}

		/// <summary>
		/// Like SetBarrierParameter below, this overwrites a slot that must already exist;
		/// otherwise the List indexer throws ArgumentOutOfRangeException.
		/// </summary>
		public void SetArcanaParameter(int index, ArcanaObject.Parameter param)
		{
			arcana_params[(int)index] = param;
		}


		public void SetBarrierParameter(int index, ArcanaObject.ParameterBarrier param)
		{
			barrier_params[index] = param;
		}

		/// <summary>
		/// Both overloads leave barrier_params holding exactly one entry built from the arcana cast
		/// to ArcanaData. This one looks the enemy up by index through
		/// GameSystem.arcana_manager.GetEnemyArcanaData; the other takes the arcana directly.
		/// </summary>
		public void AddBarrierParameter(int index)
		{
			barrier_params.Clear();			// Clearを挟むと中身が被る

			Arcana.BattleArcanaData data = GameSystem.arcana_manager.GetEnemyArcanaData(index);

			ArcanaObject.ParameterBarrier param = new ArcanaObject.ParameterBarrier((Academy.Arcana.ArcanaData) data);

			barrier_params.Add(param);
		}
		public void AddBarrierParameter(BattleArcanaData arcana)
		{
			barrier_params.Clear();			// Clearを挟むと中身が被る

			ArcanaObject.ParameterBarrier param = new ArcanaObject.ParameterBarrier((Academy.Arcana.ArcanaData) arcana);

			barrier_params.Add(param);

		}

	    //--------------------------------------------
		public void SetCaptureArcana(Academy.Arcana.BattleArcanaData in_data)
		{
			capture_arcana = in_data;
		}

		//--------------------------------------------
		public void BattleEnd()
		{
			//Partyとスキルだけ消す
			battle_arcana_list	= null;
			// BattleEnd nulls the party lists, animation stacks and parameter lists but keeps
			// battle_support, capture_arcana, friend_data and battle_environment. BattleContinue
			// later recreates battle_arcana_list, battle_arcana_entry_list and arcana_objects. In
			// this class battle_stack, arcana_params and barrier_params are created only by their
			// field initializers, so they remain null after BattleEnd unless assigned from
			// outside.
			battle_enemy = null;
			battle_arcana_entry_list = null;
			arcana_objects = null;

			prophecy_turn_action = null;
			battle_stack = null;
			arcana_params = null;
			barrier_params = null;
		}
		//--------------------------------------------
		public void BattleFinal()
		{
			//サポートと捕獲関連以外消す
			battle_support = null;
			// BattleFinal clears support, capture and friend data and sets the three environment
			// lists to null without replacing them, so code that reads battle_end_data_list_,
			// player_skills or new_members afterwards must handle null.
			capture_arcana = null;
			friend_data = null;

			battle_environment.battle_end_data_list_ = null;
			battle_environment.player_skills = null;
			battle_environment.new_members = null;
		}
		
		//--------------------------------------------
		public void BattleContinue()
		{
			//捕獲データ、フレンド消す
			// サポート消すのは大アルカナだけでいい

			battle_support = null;
			capture_arcana = null;
			friend_data = null;

			// BattleContinue clears the same three references as BattleFinal, but it gives the
			// environment fresh empty lists, recreates the party, entry and object lists and
			// resets prior to 0.
			battle_environment.battle_end_data_list_ = new List<API.BattleEndData>();
			battle_environment.player_skills = new List<int>();
			battle_environment.new_members = new List<string>();

			battle_arcana_list = new List<Arcana.BattleArcanaData>((int)MaxParty);
			battle_arcana_entry_list = new List<Arcana.BattleArcanaData>((int)MaxParty);
			arcana_objects = new List<Academy.ArcanaBattle.ArcanaObject>();
			prior = 0;
		}

		//--------------------------------------------
		public List<int>	GetPlayerSkills()
		{
			// Uses the container's own player_skills, not battle_environment.player_skills; only
			// when that list is empty does it fall back to UserDataManager.GetSkills().
			if (player_skills.Count > 0)
				return player_skills;

			return UserDataManager.GetSkills();
		}



		public bool IsStateEndAPI()
		{
			// True only when resume_state is 5 or 6.
			bool ret = true;
			ret &= resume_state >= 5;
			ret &= resume_state <= 6;

			return ret;
		}
		public bool IsStateRoulette()
		{
			// True only when resume_state is 7, 8 or 9; the default of -1 and the values 5 and 6
			// give false.
			bool ret = true;
			ret &= resume_state >= 7;
			ret &= resume_state < 10;

			return ret;
		}
		public void clearEnemy()
		{
			battle_enemy = null;
		}
		[Serializable]
		public class UseSkillCounter
		{
			public int id;
			public int count;
		}
		public class ArcanaTex
		{
			public byte[]	body;
			public byte[]	card;
		}
		/// <summary>
		/// Container-level skill list read by GetPlayerSkills; this is a different list from
		/// battle_environment.player_skills, which BattleFinal and BattleContinue reset.
		/// </summary>
		public List<int>    player_skills = new List<int>();	//スキル情報　プレイヤーのスキルリスト

		public int			player_mp = -1;	//プレイヤーのMP
		public List<BattleTurnStack>	battle_stack = new List<BattleTurnStack>();	//演出用情報　残り１ラウンド分強制
		public List<GameData.BattleTurnStack>	prophecy_turn_stack = new List<GameData.BattleTurnStack>();

		/// <summary>
		/// AddArcanaParameter fills arcana_params and caps it at five entries; AddBarrierParameter
		/// keeps barrier_params at a single entry.
		/// </summary>
		public List<ArcanaObject.Parameter> arcana_params = new List<ArcanaObject.Parameter>();
		public List<ArcanaObject.ParameterBarrier> barrier_params = new List<ArcanaObject.ParameterBarrier>();


		public API.BattleEndEventBattle	event_battle = new API.BattleEndEventBattle();	//マテリアル獲得減少数
		public List<API.SpecialBonusReward>	event_present_list=new List<API.SpecialBonusReward>();	//	報酬

		public List<UseSkillCounter> used_skill_id_list=new List<UseSkillCounter>(); 
		public int			playerSkillId = 1;
		public List<int>	playerSkillTargertArcanaIds = new List<int>();
		public List<int>	useDeathblowArcanaIds = new List<int>();
		public int			helpArcanaDeckPos = -1;
		public int			current_prophecyCount = 1;
		public List<SkillItem> skillItem = new List<SkillItem>();
		public BattleEnvironment	battle_environment;
		[Serializable]
		public class SkillItem
		{
			public SkillItem clone()
			{
				// MemberwiseClone copies the four int fields, so the copy shares no state with the
				// original.
				return (SkillItem)(this.MemberwiseClone());
			}
			public int itemId;
			public int quantity;
			public int skillId;
			public int use;			//0:使われていない 1:使われた 2:未反映

		}
		[Serializable]
		public class BattleEnvironment
		{
			public string		message=string.Empty;

			//勝率
			public bool reverse;		//勝率が低いかどうか
			public int  capture;		//捕獲率
			//ルーレット
			public int	roulette_up_count;	// ルーレットアップカウント
			public int	decision_roulette_up_count;	// ルーレットアップカウント
			//戦闘情報
			public int	battle_id;
			public int	battle_type; //DB MstBattleType 5:弱っている攻防戦 6:大アルカナ攻防戦 11:イベント攻防戦
			public bool	tarot_select;	//占い使用済みかどうか
			//再戦闘情報
			public bool saved;		//保存状態かどうか
			public bool	battole_to_saved;	//攻防戦から保存へ
			public int	before_battle_id;	//攻防戦へ遷移前の戦闘ID
			public int	pp_recovery_time;	// 戦闘準備工程で取得するPP回復時間
			public int	one_pp_recovery_time;	// 戦闘準備工程で取得するPP回復時間
			public int	after_amethyst;	// 攻防戦後石の数
			public int	return_gold;	// 戦闘通過ゴールド
			public int	gold;	// スキップしたときのゴールド
			public int	prophecy_id;
			public int	round_total_damage;
			public int	round_start_hp;
			public int	total_damage;
			//enemy
			public string	major_barriar_name=string.Empty;	//大アルカナ攻防戦の攻撃アルカナ名前
			public int	major_barriar_hp;		//大アルカナ攻防戦の攻撃アルカナHP
			public int	major_barriar_max_hp;	//大アルカナ攻防戦の攻撃アルカナの最大HP
			public int	major_barriar_type;		//大アルカナ攻防戦の攻撃アルカナのタイプ
			public int	major_turn;				//大アルカナ攻防戦で攻撃アルカナを兼ねているか
			public float	major_attack_wait;		//大アルカナ攻防戦での攻撃アルカナの待機時間
			public bool	major_kill;				//大アルカナ攻防戦で攻撃アルカナが倒されているか
			public int	major_lv;				//大アルカナ攻防戦の攻撃アルカナのレベル
			public int	major_lvMax = 15;			//大アルカナ攻防戦の攻撃アルカナのレベルマックス
			public bool	major_isMasterMode;		//大アルカナ攻防戦の攻撃アルカナの二度戦闘イベント先を分別
			public int	enemy_hp;				//消費したプレイヤーの体力
			public int	enemy_max_hp;			//元の体力
			//classmate
			public string	classmate_name;			//支援してくれたアルカナの名前
			public int	classmate_damage;		//支援してくれたアルカナの与ダメ量
			//discovery
			public bool	discovery;				//捕縛したか
			//結果
			public int	win_flag;	//	勝敗フラグ 1:win 2:lose 3:流れ 4:未取得
			public bool	is_win;		//勝利しているかどうか
			//チュートリアル
			public bool	is_tutorial;	//チュートリアルかどうか
			//帰還
			public int	return_point;	//帰還した時の出現地点
			//ラウンド
			public int current_round; //現在のラウンド
			/// <summary>
			/// SetPrior resets battle_round to 1; battle_round_counter_ also starts at 1, but
			/// nothing in this file resets it.
			/// </summary>
			public int battle_round = 1; //アニメーション用
			public int battle_round_counter_ = 1; //カウント用
			//演出
			public bool is_get_result; //リザルトを取得してきたかどうか
			public bool is_support; //大アルカナを使用しているかどうか	
			public int support_rate;//サポートレート
			public int bigArcanaPlayerCount = 1;// 大アルカナが参加したかどうか
			//player
			public int max_mp;//スキルポイント
			//enemy
			public int enemy_evol; //進化度
			//再戦闘
			public int resave_battle_num;
			//プレイヤーのユーザー情報
			public bool player_isUseSkill;	//プレイヤーがスキルを使用するかどうか
			//ルーレット結果
			public API.GetRouletteResponse	roulette_result;
			//供物情報
			public BattleGetProphecyResponse getprophecy_recv = null;
			public List<API.BattleEndData> battle_end_data_list_ = new List<API.BattleEndData>();
			public List<int> player_skills = new List<int>();
			public List<string> new_members = new List<string>();
			public string token = string.Empty;
			public List<Academy.Arcana.RestData> rest_list  =new List<Academy.Arcana.RestData>();

			public int battle_mode;//1安全地帯運搬　2物語運搬
			public BattleQuestInfo quest_info=new BattleQuestInfo();
			public List<int> quest_members=new List<int>();
			public QuestTakeoverData quest_takeover=new QuestTakeoverData();

			// 物語
			public bool is_questEnd;
			public bool is_cutAppeardProduct;
			public bool is_questSupport;
			public bool is_avoidBigArcana;

			public int storyId;
			public int storyBattleCounter;
			public List<List<int>>	storyEenemyList =new List<List<int>>();
			public List<int>	resavedBattleList =new List<int>();	// 誰が戻ってきたか

			// なんかもろもろ
			public bool	enabledDarkShader;
			public bool	enabledWinOnly;
			public bool	enabledCapture;
			// BOSS
			public bool	is_BossAppeardMovie;
			//  占いのアルカナ
			public List<API.BattleArcana> tarot_members;
			public int support_target = -1;
			public int support_index = -1;
			public int support_status = 1;	// 0 win　１press 2lose



			public bool	is_godChallenge;
			public BattleEnvironment()
			{
			}
			/// <summary>
			/// True only in battle_mode 2 while storyBattleCounter is below the entry count of
			/// AppGameData.temporary.story_battle_enemy_list_. With a counter of 2 and three
			/// entries the result is true; with a counter of 3 it is false. AppGameData must be
			/// initialized first.
			/// </summary>
			public bool	GRIMOIRE_isZakoBattle()
			{
				if (this.battle_mode == 2) {
					if (storyBattleCounter < AppGameData.temporary.story_battle_enemy_list_.Count)
						return true;
				}
				return false;
			}
			public bool	QUEST_isZakoBattle()
			{
				// True only in battle_mode 1 while quest_info.cnt_now is below cnt_max; with the
				// BattleQuestInfo defaults of 0 and 1 the result is true.
				if (this.battle_mode == 1) {
					if (quest_info.cnt_now <quest_info.cnt_max)
						return true;
				}
				return false;
			}

			public bool isTarotBattle()
			{
				// Compares the int battle_type with the BattleType.Tarot enum value cast to int.
				if (battle_type == (int)BattleType.Tarot)
					return true;
				return false;
			}

			public bool isTarotSelect()
			{
				return tarot_select;
			}

			public bool isGodChallenge()
			{
				return is_godChallenge;
			}
		}
	}
}

/*
 * Holds the game's shared runtime data behind one MonoBehaviour, and every static accessor reads
 * through the instance stored by Initialize. Each Set…Data method passes a string to
 * JsonControl.ToObject and replaces the matching field of the Temporary object with the typed list
 * or table it returns. Every static setter and getter here therefore needs Initialize to have run
 * first. The Temporary object is a serializable bag of fields that screens and battles read and
 * write across scenes, including the weekday that SetWeekId stores and IsWeekEffectActiveDay
 * checks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Academy.Common;

namespace Academy
{
	public class AppGameData : MonoBehaviour
	{
		/// <summary>
		/// A public field of a [Serializable] type, so Unity serializes it with the component; the
		/// static temporary property returns this object from the registered instance only.
		/// </summary>
		public Temporary temporary_;
		private  static AppGameData	instance_;
		/// <summary>
		/// Null until Initialize runs on some component; every static property below dereferences
		/// it, so calling any of them earlier throws NullReferenceException.
		/// </summary>
		public static AppGameData instance { get{ return instance_; } }
		[SerializeField] private Font font_;

		public static Temporary temporary {
			get{ return instance_.temporary_;}
		}

		public static Font ui_font {
			get{ return instance_.font_;}
		}
		/// <summary>
		/// アプリケーションデータを読み込み、用意する
		/// </summary>
		public void Initialize()
		{
			// Only the first component to call Initialize becomes the shared instance; later calls
			// on other components change nothing, so their own temporary_ and font_ are never
			// reached through the static accessors.
			if (instance_ == null) {
				instance_ = this;
			}
		}
		/// <summary>
		/// Each setter below replaces the whole field with the converted result rather than merging
		/// into it, so a second call discards what the first loaded; the expected string format and
		/// the handling of bad input belong to JsonControl.ToObject.
		/// </summary>
		public static void SetArcanaData (string str)
		{			
			temporary.arcana_data = JsonControl.ToObject<List<Arcana.BattleArcanaData>> (str);
		}
		public static void SetSkillData (string str)
		{			
			temporary.skill_data = JsonControl.ToObject<List<Skill.SkillData>> (str);
		}
		public static void SetUserData (string str)
		{			
			temporary.user_data_table = JsonControl.ToObject<List<UserDataTable>> (str);
		}
		public static void SetSuitData (string str)
		{			
			temporary.arcana_suit_data = JsonControl.ToObject<List<GameData.SuitData>> (str);
		}
		public static void SetExpData (string str)
		{			
			temporary.arcana_exp_table = JsonControl.ToObject<GameData.ArcanaExpTable> (str);
		}
		public static void SetRankData (string str)
		{			
			temporary.arcana_rank_table = JsonControl.ToObject<List<GameData.RankData>> (str);
		}
		public static void SetGrowData (string str)
		{			
			temporary.arcana_growth_table = JsonControl.ToObject<List<GameData.ArcanaGrowthData>> (str);
		}
		public static void SetPropertyData (string str)
		{			
			temporary.arcana_property_data = JsonControl.ToObject<List<Academy.GameData.NameData>> (str);
		}
		public static void SetGameDefineData (string str)
		{			
			temporary.game_define_data = JsonControl.ToObject<Academy.GameData.GameDefineData> (str);
		}
		public static void SetArcanaGarment (string str)
		{			
			temporary.arcana_garment = JsonControl.ToObject<List<Arcana.ArcanaGarment>> (str);
		}
		public static void SetArcanaGarmentColumn (string str)
		{			
			temporary.arcana_garment_column = JsonControl.ToObject<List<Arcana.GarmentColumn>> (str);
		}

		/// <summary>
		/// Compares the stored weekday as its System.DayOfWeek integer, where Sunday is 0 and
		/// Monday to Saturday are 1 to 6, so week_type must use that numbering: after SetWeekId(7)
		/// the day is Sunday and only a week_type of 0 matches. A null arcana gives false.
		/// </summary>
		public static bool IsWeekEffectActiveDay (Arcana.ArcanaData in_arcana_data)
		{
			if (in_arcana_data == null) {
				return false;
			}
			return (int)temporary.day_of_the_week_ == in_arcana_data.week_type;
		}
		public static void SetWeekId(int id)
		{
			// Takes the 1–7 numbering with Monday as 1 and Sunday as 7; any other id leaves
			// day_of_the_week_ unchanged, which starts as Monday on a fresh Temporary.
			if (1<= id && id <= 7){
				switch (id)
				{
				case 1:
					temporary.day_of_the_week_ = DayOfWeek.Monday;
					break;
				case 2:
					temporary.day_of_the_week_ = DayOfWeek.Tuesday;
					break;
				case 3:
					temporary.day_of_the_week_ = DayOfWeek.Wednesday;
					break;
				case 4:
					temporary.day_of_the_week_ = DayOfWeek.Thursday;
					break;
				case 5:
					temporary.day_of_the_week_ = DayOfWeek.Friday;
					break;
				case 6:
					temporary.day_of_the_week_ = DayOfWeek.Saturday;
					break;
				case 7:
					temporary.day_of_the_week_ = DayOfWeek.Sunday;
					break;
				default:
					break;
				}
			}
		}
	}

	/// <summary>
	/// Shared state kept between scenes; the table fields start null until their AppGameData setter
	/// runs, while fields given initializers here start non-null on a fresh instance.
	/// </summary>
	[Serializable]
	public class Temporary
	{
		//サポート関連
		public List<API.BigArcanaData> major_arcana_list;	//あなたのサポート
		public List<API.BigArcanaData> sp_major_arcana_list;	//あなたのサポート
		public bool is_maintenance;
		public GameData.ProphecyData select_prophecy_data;
		public List<GameData.FriendProphecyData> select_prophecy_friend_data;
		public ProphecyList.ProphecyListController.SortType	prophecy_list_sort_type;
		public int prophecy_chat_ranking;
		//装備関連
		public List<Equipment.EquipmentData> equipment_data_list;
		//user
		public List<UserDataTable>	user_data_table;
		//	Arcana
		public List<GameData.NameData>				arcana_property_data;
		public List<Academy.GameData.SuitData>		arcana_suit_data;	//Suitデータ
		public List<Arcana.BattleArcanaData>		arcana_data;	//アルカナデータ
		public List<Arcana.ArcanaGarment>			arcana_garment;	//ガーメントデータ		
		public List<Arcana.GarmentColumn>			arcana_garment_column;	//ガーメントカラムデータ
		public List<Academy.Skill.SkillData>		skill_data;	//スキルデータ
		/// <summary>
		/// Unlike the neighbouring table fields, which stay null until their setter runs,
		/// degree_list starts as an empty list.
		/// </summary>
		public List<GameData.DegreeData>			degree_list=new List<GameData.DegreeData>(); //人脈
		public GameData.ArcanaExpTable				arcana_exp_table;
		public List<GameData.RankData>				arcana_rank_table;	//ランクテーブル

		public List<GameData.ArcanaGrowthData>	arcana_growth_table;	//成長率テーブル
		public GameData.GameDefineData	game_define_data;

		public API.UserRankingLogData ranking_log_data;
		public bool fix_book_shelf_scroll_=false; // 本棚で戻ってきたときに、スクロール位置を固定する
		public bool fix_book_shelf_header_scroll_=false; // 本棚ヘッダーで戻ってきたときに、スクロール位置を固定する
		public List<API.ReadEndReward>	story_chapter_reward_temp_list_; // 報酬表示
		public List<int>	open_character_introduce_temp_list_; // キャラクター紹介用
		public List<List<int>>	story_battle_enemy_list_=new List<List<int>>();

		public int story_auto_speed_=-1;
		public bool is_from_battle_in_story_ = false; // 物語から戦闘へ行くときTrueに
		public int	event_kill_count=-1;		// イベント撃破数
		public string	major_arcana_win_name_ = string.Empty;		// 大アルカナ中に勝利したアルカナの名前を保存しておく
		public API.PredictionAnswerList prediction_answer_data;

		public GameData.ArcanaBattleContainer	arcana_battle_container;
		public bool	is_none_resume_event_battle = false;
		public int	current_event_banner_index_;
		public int	pp_recovery_push_notice_flag_ = 1;
		public GameData.DailyFortuneData daily_fortune = null;

		public float pp_recovery_rate;	// PP回復倍率
		public int pp_recovery;	// PP回復量
		/// <summary>
		/// Read by IsWeekEffectActiveDay and written only through SetWeekId in this code.
		/// </summary>
		public DayOfWeek day_of_the_week_ = DayOfWeek.Monday;

		public API.OptionLoadData	 option_setting_=new API.OptionLoadData(); // 設定loadで取得したデータを保持する

		public string		login_date_;
		public bool 		login_flag;			//ログインボーナス受け取りフラグ
		public bool is_answer_matching_block_ = false;
		//イベント関連
		public bool	is_present_button =false;		//プレゼントボタンを表示
		public int	event_damage;		//イベント戦で与えたダメージ
		public API.SavedBattle battle_reserveList = new API.SavedBattle();		//戦闘予約リスト
		public bool	event_is_error = false;	//戦闘APIでエラー
		public List<API.SpecialBattleBonusReward> event_present_list = null;
		//ランキング機能
		public bool major_arcana_win_=false; // 勝利アルカナがいる場合ランキングに反映

		public int big_arcana_push_notice_flag_; 
		public int open_answer_push_notice_flag_; 
		public int prophecy_testquestion_push_notice_flag_; 
		public int prophecy_testdeadline_push_notice_flag_; 
		public int friend_big_arcana_push_notice_flag_; // あなたに挑戦者が現れる
		//戦闘ジャンプ処理用
		public int battle_returnPoint;
		public int battle_useTicket;
		public int battle_bigArcanaEscape;
		public int battle_friendMajorBattle;
		public string battle_friendMajor_friendId;
		public API.BattleStageInfo battle_selectStageInfo;

		/// <summary>
		/// Starts empty, so reading a FilterType that was never stored through the indexer throws
		/// KeyNotFoundException; TryGetValue or ContainsKey avoids that.
		/// </summary>
		public Dictionary<ArcanaBook.FilterType, bool>	equip_garment_filter = new Dictionary<ArcanaBook.FilterType, bool>(); // フィルターメニューの値を保存しておく

		public BookShelf.TemporaryLastBookData	last_select_book_data_ = new BookShelf.TemporaryLastBookData(-1,-1);	// 本棚で最後に配置したアルカナデータ

		public List<API.DegreeListData> release_degree_list = new List<API.DegreeListData>();	//コネ取得リスト
		// 配置画面で使用している印刷したアルカナマークを表示するかどうか
		public bool print_arcana_select_;

		// ユーザー情報戦闘関連
		public List<API.SpecialBonusReward> presentList = null;
		// マテリアルアイテム
		public List<Academy.Common.GameData.SkillItem> skillItem = new List<Academy.Common.GameData.SkillItem>();
		//LauncherInfo用
		public List<API.LauncherInfoData> launcher_info_ = new List<API.LauncherInfoData>();

	}

}   // namespace Academy

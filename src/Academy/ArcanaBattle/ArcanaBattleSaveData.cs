/*
 * Record that ArcanaBattleResume serialises as JSON to resume a battle. Its fields mirror the
 * battle container, the player command and the simulator. Its defaults matter: the fresh record
 * written by DeleteSave has battle_state 0, which IsSaveData rejects, and it keeps player_mp and
 * support_index at -1.
 */
using System.Collections.Generic;
using Academy.GameData;
using Academy.Arcana;

namespace Academy.ArcanaBattle {

	public class ArcanaBattleSaveData{
		/// <summary>
		/// Compared exactly against BuildSetting.GetVersion(false) when loading.
		/// </summary>
		public string app_version;
		/// <summary>
		/// BattleResumeState stored as an int; values below 1 mark the record as unusable.
		/// </summary>
		public int battle_state;
		public List<ArcanaObject.Parameter> arcana_params = new List<ArcanaObject.Parameter>();

		public SimulateParameter simulater;						// 試行データバックアップ用
		public BattleFriendData friend_data;					// 協力者のアルカナ
		public Academy.GameData.ArcanaBattleContainer.BattleEnvironment battle_environment;
		public List<Academy.Arcana.BattleArcanaData> battle_arcana_list;
		public BattleArcanaData battle_support;
		public BattleArcanaData battle_enemy;

		public List<BattleArcanaData> battle_arcana_entry_list;

		public bool is_event_battle;
		public API.BattleEndEventBattle event_battle = new API.BattleEndEventBattle();
		public List<API.SpecialBonusReward> event_present_list = new List<API.SpecialBonusReward>();

		public List<int> player_skills;							// プレイヤー選択スキル
		public List<ArcanaBattleContainer.UseSkillCounter> used_skill_id_list = new List<ArcanaBattleContainer.UseSkillCounter>();
		public PlayerCommand.PrintFlags print_flags = new PlayerCommand.PrintFlags();
		public bool use_prophecy;
		public int prophecy_count;
		/// <summary>
		/// Stays -1 in saves made at Start, because controller values are only copied past that
		/// state.
		/// </summary>
		public int player_mp = -1;
		public int stop_probability;

		public int battle_mode;
		public BattleQuestInfo quest_info = new BattleQuestInfo();
		public List<int> quest_members = new List<int>();
		public bool is_questEnd;
		public QuestTakeoverData quest_takeover = new QuestTakeoverData();
		public bool is_questSupport;
		public int support_index = -1;
		public bool is_BossAppeardMovie;
		public List<ArcanaBattleContainer.SkillItem> skillItem = new List<ArcanaBattleContainer.SkillItem>();

		/// <summary>
		/// Finalizer clearing the listed reference fields when the record is collected.
		/// </summary>
		~ArcanaBattleSaveData() {
			this.friend_data				= null;
			this.battle_environment			= null;
			this.battle_support				= null;
			this.battle_enemy				= null;
			this.battle_arcana_list			= null;
			this.battle_arcana_entry_list	= null;
			this.arcana_params				= null;
			this.player_skills				= null;
			this.event_battle				= null;
			this.event_present_list			= null;
			this.used_skill_id_list			= null;
			this.quest_info					= null;
			this.quest_members				= null;
			this.quest_takeover	   			= null;
		}
	}
}

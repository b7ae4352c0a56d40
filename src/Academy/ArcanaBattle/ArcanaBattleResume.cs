/*
 * Saves an in-progress arcana battle to an AES-encrypted JSON file named BattleData and restores
 * it later. BattleSave copies the battle container in AppGameData.temporary into an
 * ArcanaBattleSaveData, and past the Start state it also copies the scene controller's player
 * command and simulator. BattleLoad reverses this into a fresh container and simulator. IsSaveData
 * gates loading: the file must exist, decrypt, hold a battle_state of at least 1 and match the
 * running app version, and a version mismatch also deletes it. DeleteSave overwrites the file with
 * an empty record, whose battle_state of 0 makes later checks fail.
 */
using System;
using System.IO;

using Encryption;
using Academy.GameData;
using Academy.Arcana;

namespace Academy.ArcanaBattle {
	public class ArcanaBattleResume {

		public const string SettingFileName = "BattleData";
		public const string dummy_file_name = "Temp";
		public const int file_size = 5;

		/// <summary>
		/// Directory that BattleSave writes to and DeleteSave overwrites; loading may also read
		/// from the install path.
		/// </summary>
		public static string file_path {
			get { return CRI.BindModule.saveDataTargetPath; }
		}

		// データを外部ファイルに保存
		public static void BattleSave(BattleResumeState battle_state) {
			// Major battles are never saved. A null container passes this test and is reported
			// just below.
			if (AppGameData.temporary.arcana_battle_container != null && AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == (int)Academy.GameData.BattleType.Major) {
				return;
			}

			var data = AppGameData.temporary.arcana_battle_container;

			if (data == null) {
				Debug.LogError("BattleContainer is null");
				return;
			}

			if (data.battle_environment.battle_type == (int)Academy.GameData.BattleType.Major) {
				return;
			}

			// コンティニュー実行中は上書きせず終了
			if (data.resume_state >= 0) {
				return;
			}

			// The roulette result is cleared on the live container before its environment is
			// stored.
			if (BattleResumeState.Start == battle_state) {
				data.battle_environment.roulette_result = null;
			}

			var resume = new ArcanaBattleSaveData();
			resume.app_version = BuildSetting.GetVersion(false);
			resume.battle_state = (int)battle_state;

			// 戦闘開始時はセーブしない
			if (battle_state != BattleResumeState.Start) {
				// The current scene controller must be an ArcanaBattleController here, or the cast
				// throws.
				var controller = ((ArcanaBattleController)GameSystem.scene_controller);
				resume.player_mp = controller.player_command.current_mp;
				resume.prophecy_count = controller.player_command.current_prophecy_point;
				resume.use_prophecy = controller.player_command.used_prophecy;
				resume.player_skills = controller.pcskills;
				resume.simulater = new SimulateParameter();
				resume.simulater.battle_type = controller.simulater.battle_type;
				resume.simulater.list_id_priority_ = controller.simulater.list_id_priority_;
				resume.simulater.turn_stacks_ = controller.simulater.turn_stacks_;
				resume.simulater.victory_turn = controller.simulater.victory_turn;
				resume.simulater.CurrentTurn = controller.simulater.CurrentTurn;
				resume.simulater.enemy_skill_wait_turn_ = controller.simulater.enemy_skill_wait_turn_;
				resume.simulater.enemy_skill_wait_turns_ = controller.simulater.enemy_skill_wait_turns_;
				resume.simulater.victory_percentage_ = controller.simulater.victory_percentage_;
				resume.simulater.victory_unnown_num_ = controller.simulater.victory_unnown_num_;
				resume.simulater.full_stacks = controller.simulater.full_stacks;

				resume.arcana_params = data.arcana_params;
				resume.print_flags = controller.player_command.print_flags;
				resume.event_battle = data.event_battle;
				resume.event_present_list = data.event_present_list;
				resume.used_skill_id_list = data.used_skill_id_list;
			}
			resume.skillItem = data.skillItem;
			resume.friend_data = data.friend_data;
			// The live container's support_rate is rerolled to a value from 0 to 9999 on every
			// save.
			data.battle_environment.support_rate = UnityEngine.Random.Range(0, 10000);
			resume.battle_environment = data.battle_environment;
			resume.battle_arcana_list = data.battle_arcana_list;
			resume.battle_support = data.battle_support;
			resume.battle_enemy = data.battle_enemy;
			resume.battle_arcana_entry_list = data.battle_arcana_entry_list;
			resume.is_event_battle = data.is_event_battle;
			resume.stop_probability = data.stop_probability;
			// Records the user's current amethyst count, which BattleLoad writes back to the user.
			resume.battle_environment.after_amethyst = GameSystem.user.item_data.amethyst;

			if (resume.is_event_battle) {
				var bain = data.battle_environment;
				resume.battle_environment.is_tutorial = bain.is_tutorial;
				resume.battle_environment.return_point = bain.return_point;
			}
			var return_point = data.battle_environment.return_point;
			switch (return_point) {
			case 1:
			case 2:
			case 3:
			case 8:
				resume.battle_environment.return_point = return_point;
				break;
			}
			// Only return point 2 marks the environment as saved.
			if (return_point == 2) {
				resume.battle_environment.saved = true;
			}

			resume.battle_mode = data.battle_environment.battle_mode;
			resume.quest_info = data.battle_environment.quest_info;
			resume.quest_members = data.battle_environment.quest_members;
			resume.is_questEnd = data.battle_environment.is_questEnd;
			resume.quest_takeover = data.battle_environment.quest_takeover;
			resume.is_questSupport = data.battle_environment.is_questSupport;
			resume.support_index = data.battle_environment.support_index;
			resume.is_BossAppeardMovie = data.battle_environment.is_BossAppeardMovie;

			// SaveResourceList writes straight into this directory, so it has to exist first.
			if (Directory.Exists(file_path) == false) {
				Directory.CreateDirectory(file_path);
			}

			SaveResourceList(resume, SettingFileName);
			Debug.LogWarningFormat("battle save data: {0}, state : {1}", SettingFileName, battle_state);
		}

		public static void BattleLoad() {
			var data = AppGameData.temporary.arcana_battle_container;

			ArcanaBattleSaveData resume;
			// && binds tighter than ||: loading stops when there is no usable save, or when an
			// existing container is flagged is_none_resume.
			if (IsSaveData(out resume) == false || data != null && data.is_none_resume) {
				Debug.LogWarning("not battle save data");
				return;
			}

			// Read before the container is replaced so the tutorial flag can be restored at the
			// end.
			var is_tutorial = data != null && data.battle_environment.is_tutorial;

			AppGameData.temporary.arcana_battle_container = new ArcanaBattleContainer();
			data = AppGameData.temporary.arcana_battle_container;

			// From here on the container has a resume_state of 1 or more, which blocks BattleSave
			// from overwriting the file.
			data.resume_state = resume.battle_state;
			// 戦闘開始時はロードしない
			if (resume.battle_state != (int)BattleResumeState.Start) {
				var controller = ((ArcanaBattleController)GameSystem.scene_controller);
				controller.player_command.current_mp = resume.player_mp;
				controller.player_command.current_prophecy_point = resume.prophecy_count;
				controller.player_command.used_prophecy = resume.use_prophecy;
				controller.pcskills = resume.player_skills;
				// A fresh simulator is filled field by field from the saved copy.
				controller.simulater = new Academy.ArcanaBattle.BattleSimulate();
				controller.simulater.battle_type = resume.simulater.battle_type;
				controller.simulater.list_id_priority_ = resume.simulater.list_id_priority_;
				controller.simulater.turn_stacks_ = resume.simulater.turn_stacks_;
				controller.simulater.victory_turn = resume.simulater.victory_turn;
				controller.simulater.CurrentTurn = resume.simulater.CurrentTurn;
				controller.simulater.enemy_skill_wait_turn_ = resume.simulater.enemy_skill_wait_turn_;
				controller.simulater.enemy_skill_wait_turns_ = resume.simulater.enemy_skill_wait_turns_;
				controller.simulater.victory_percentage_ = resume.simulater.victory_percentage_;
				controller.simulater.victory_unnown_num_ = resume.simulater.victory_unnown_num_;
				controller.simulater.full_stacks = resume.simulater.full_stacks;

				data.player_skills = resume.player_skills;
				data.player_mp = resume.player_mp;
				controller.player_command.print_flags = resume.print_flags;
				data.friend_data = resume.friend_data;
				data.SetSupportArcana(resume.battle_support);
				data.SetPartyArcana(resume.battle_arcana_list);
				data.battle_arcana_entry_list = resume.battle_arcana_entry_list;
				data.arcana_params = resume.arcana_params;
				data.event_battle = resume.event_battle;
				data.event_present_list = resume.event_present_list;
				data.used_skill_id_list = resume.used_skill_id_list;
			}
			data.skillItem = resume.skillItem;
			GameSystem.user.item_data.amethyst = resume.battle_environment.after_amethyst;
			data.is_event_battle = resume.is_event_battle;
			data.battle_environment = resume.battle_environment;
			data.battle_environment.battle_mode = resume.battle_mode;
			data.battle_environment.quest_info = resume.quest_info;
			data.battle_environment.quest_members = resume.quest_members;
			data.battle_environment.is_questEnd = resume.is_questEnd;
			data.battle_environment.quest_takeover = resume.quest_takeover;
			data.battle_environment.is_questSupport = resume.is_questSupport;
			data.battle_environment.support_index = resume.support_index;
			// Only battle mode 1 assigns battle_support directly; in other modes it is set only
			// through SetSupportArcana, and only when the save is past Start.
			if (data.battle_environment.battle_mode == 1) {
				data.battle_support = resume.battle_support;
			}
			data.battle_environment.is_BossAppeardMovie = resume.is_BossAppeardMovie;
			// has_none is set by a tutorial or by return point 3. For event battles, the temporary
			// is_none_resume_event_battle flag clears it. It survives only when the previous scene
			// id is 2 or 3. For example, a tutorial save with previous scene 5 leaves the
			// environment untouched, while with scene 2 it becomes a non-tutorial with return
			// point 7.
			var has_none = false;

			has_none |= data.battle_environment.is_tutorial;
			has_none |= data.battle_environment.return_point == 3;
			if (data.is_event_battle) {
				has_none &= !AppGameData.temporary.is_none_resume_event_battle;
			}
			switch (GameSystem.scene_manager.before_scene_id) {
			case 2:
			case 3:
				break;
			default:
				has_none = false;
				break;
			}
			if (has_none) {
				data.battle_environment.is_tutorial = false;
				data.battle_environment.return_point = 7;
			}
			// A tutorial flag held by the container that existed before loading wins over the
			// clearing above.
			if (is_tutorial) {
				data.battle_environment.is_tutorial = true;
			}
			AppGameData.temporary.story_battle_enemy_list_ = data.battle_environment.storyEenemyList;
			data.stop_probability = resume.stop_probability;
			data.SetEnemyArcana(resume.battle_enemy);

			Debug.LogWarningFormat("resume load end: {0}, state : {1}", SettingFileName, (BattleResumeState)resume.battle_state);
		}

		// バトルセーブデータが存在するか
		public static bool IsSaveData() {
			ArcanaBattleSaveData data;
			// The install path is checked first, then the save-data path. DeleteSave on a version
			// mismatch always targets the save-data path.
			if (IsSaveData(out data, CRI.BindModule.installTargetPath)) {
				return true;
			}
			return IsSaveData(out data);
		}
		private static bool IsSaveData(out ArcanaBattleSaveData save_data) {
			return IsSaveData(out save_data, ArcanaBattleResume.file_path);
		}
		private static bool IsSaveData(out ArcanaBattleSaveData save_data, string path) {
			var file_path = System.IO.Path.Combine(path, ArcanaBattleResume.SettingFileName);
			if (System.IO.File.Exists(file_path) == false) {
				save_data = null;
				return false;
			}

			save_data = LoadSaveData(ArcanaBattleResume.SettingFileName, path);
			if (save_data == null) {
				return false;
			}

			// 戦闘状態が無効であるかチェック。
			if (save_data.battle_state < 1) {
				save_data = null;
				return false;
			}

			var version = save_data.app_version;
			// The stored version must equal the running one exactly; any other string deletes the
			// save.
			if (string.Equals(version, BuildSetting.GetVersion(false)) == false) {
				Debug.LogWarning("disagreement \"app_version\".");
				save_data = null;
				DeleteSave();
				return false;
			}

			return true;

		}

		// バトルセーブデータの状態取得
		public static int GetState() {
			// -1 signals that no valid save exists, including invalid or mismatched files.
			var state = -1;
			ArcanaBattleSaveData data;
			if (IsSaveData(out data)) {
				state = data.battle_state;
			} else {
				Debug.Log("none save data state");
			}

			return state;
		}

		// セーブデータ削除
		public static void DeleteSave() {
			Debug.LogWarning("delete start : save data");
			// The empty record's null app_version and battle_state of 0 make IsSaveData reject it.
			SaveResourceList(new ArcanaBattleSaveData(), ArcanaBattleResume.SettingFileName);
		}

		static ArcanaBattleSaveData LoadSaveData(string file_name, string path) {
			// Any exception during decryption or parsing is logged, and the method returns null.
			try {
				using (var file = new SecureFile()) {
					// The resource key is split into two 16-character halves, so it needs at least
					// 32 characters or Substring throws.
					var file_key_high = GameConfig.ResourceKey.Substring( 0 , 16 );
					var file_key_low  = GameConfig.ResourceKey.Substring( 16 , 16 );
					var key = new AES();
					key.SetAesKey( file_key_high , file_key_low );

					byte[] data;
					file.Load( path +"/"+ file_name , key , out data );
					if ( data == null ) {
						Debug.LogWarning("faild load data.");
						return null;
					}
					var resume = file.GetJson<ArcanaBattleSaveData>();
					return resume;

				}
			} catch {
				Debug.LogWarning("faild load data.");
			}
			return null;
		}

		static void SaveResourceList( object save_data , string file_name ) {
			try {
				using ( var file = new SecureFile() ) {
					var file_key_high = GameConfig.ResourceKey.Substring( 0 , 16 );
					var file_key_low  = GameConfig.ResourceKey.Substring( 16 , 16 );
					var key = new AES();
					key.SetAesKey( file_key_high , file_key_low );

					file.SetJson( save_data );
					// Saving always goes to file_path, unlike loading, which uses the path it is
					// given.
					file.Save( ArcanaBattleResume.file_path +"/"+ file_name , key , false );
				}
			} catch {
				Debug.LogWarning( "faild save data." );
			}
		}
	}
}

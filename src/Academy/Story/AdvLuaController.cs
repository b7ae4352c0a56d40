/*
 * Runs story scenes written as Lua scripts and gives those scripts the C# calls they use for
 * characters, scrolling, fades, dialogs, text input, choices and battles. PlayAdv starts a chain:
 * PreLoadStoryResouces downloads the resource list, OnLoadLua builds the script path, and
 * PlayLuaCoroutine loads the text. OnPlayAdvCoroutineComplete then strips comments, keeps only the
 * lines for the player's sex, counts taps and starts the inherited Lua thread. While skipping,
 * most calls return at once or replay answers the story manager recorded, instead of waiting on
 * the UI. Initialize must run before SetupCoroutine, and Final drops every reference and clears
 * the static instance.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using Academy.Story.BaseClass;
using Academy.UI;
using API;
using CRI;

namespace Academy.Story
{
    /// <summary>
    /// One active instance is stored in instance_ by Initialize and returned by GetInstance, so
    /// other code can reach the controller that the running script talks to.
    /// </summary>
    public class AdvLuaController : LuaThreadController
    {
        /// <summary>
        /// Matches a sealed passage from SetSealStoryRate(true) to the next
        /// SetSealStoryRate(false), allowing one optional whitespace character inside each pair of
        /// parentheses. These passages are removed before taps are counted, so their taps do not
        /// count toward the progress percentage.
        /// </summary>
        const string story_rate_fmt_ = @"Adv:SetSealStoryRate\(\s?true\s?\)(?<seal>.+?)Adv:SetSealStoryRate\(\s?false\s?\)";

        /// <summary>
        /// Root script run once by InitLua through ConvFileName; a successful run is what sets
        /// adv_init_.
        /// </summary>
        const string adv_root_path_ = "Adv/_adv_root.lua";
        /// <summary>
        /// The chapter number is used for both the folder and the file name. For example, chapter
        /// 3, part 5 gives "03/story_event_03_05.lua", which OnLoadLua joins under "story/event".
        /// </summary>
        const string event_filepath_ = "{0:00}/story_event_{0:00}_{1:00}.lua";
        /// <summary>
        /// Only the part number is used; part 7 gives "Introduce/introduce_event_07.lua".
        /// </summary>
        const string introduce_filepath_ = "Introduce/introduce_event_{0:00}.lua";
        /// <summary>
        /// Used when StoryManager.is_event_story is set; part 2 gives "SP/special_event_02.lua".
        /// </summary>
        const string special_filepath_ = "SP/special_event_{0:00}.lua";

        [SerializeField]
        AdvCharacter character_prefab_;
        [SerializeField]
        TextWindow text_window_;
        [SerializeField]
        StoryShakeObject screen_shake_;
        [SerializeField]
        MonoToneEffect monotone_effect_;
        [SerializeField]
        StoryChoiceController choice_controller_;
        [SerializeField]
        DialogObject dialog_;
        [SerializeField]
        StoryColliderEnabled collider_enabled_;

        /// <summary>
        /// Set in Initialize from the scene controller and cleared in Final, so almost every method
        /// here expects Initialize to have run first.
        /// </summary>
        StoryController story_ctrl_;
        StoryManager story_manager_;
        UI.FadeController fade_controller_ = null;

        /// <summary>
        /// Initialize and OnEndThread set this to the empty string, which means no script is
        /// playing; PlayLuaCoroutine waits for that before it starts the next script.
        /// </summary>
        string playing_lua_path_;
        /// <summary>
        /// Extra arguments passed to the Lua thread; they are only forwarded when the array has at
        /// least one entry.
        /// </summary>
        object[] lua_arguments_;

        /// <summary>
        /// Advances in MakeResumeSection and in LoadStoryEnemyData before a battle save; Lua can
        /// also read and write it through section_index.
        /// </summary>
        int section_index_;
        /// <summary>
        /// Number of "&lt;tap&gt;" markers in the current script outside sealed passages, found in
        /// OnPlayAdvCoroutineComplete.
        /// </summary>
        int max_tap_counter_;
        /// <summary>
        /// Set to -1 before the replay question, then to 1 by the Yes handler or to 0 by the No
        /// handler; it stays -1 if neither runs.
        /// </summary>
        int dialog_result_;
        /// <summary>
        /// Read by scripts as battle_status. 0 means pending (set by SetupEncounter and InitLua)
        /// and 1 means a battle was started. 2 means the story after a battle while skipping, 3
        /// means a battle counted as won without fighting, and -1 is set while skipping otherwise.
        /// </summary>
        int battle_status_;
        int battle_arcana_id_;
        bool adv_init_;
        bool is_ready_other_action_;

        /// <summary>
        /// Holds the running loop-scroll coroutine. While it is non-null, scrolling reports false.
        /// The loop coroutines stop themselves once a later call sets it back to null.
        /// </summary>
        IEnumerator auto_scroll_function_ = null;

        List<AdvCharacter> character_list_ = null;

        /// <summary>
        /// Opponents for the next battle. Filled by AddEncounterList, or rebuilt with one id in
        /// SetupEncounterCoroutine, then handed to the battle as resavedBattleList.
        /// </summary>
        List<int> battle_run_arcana_list_ = null;

        bool enabledDarkShader = false;
        bool enabledCapture = false;
        bool is_BossAppeardMovie = false;

        /// <summary>
        /// Singleline lets the sealed-passage match run across line breaks.
        /// </summary>
        Regex regex_story_rate_ = new Regex(story_rate_fmt_, RegexOptions.Singleline);
        /// <summary>
        /// Matches "&lt;1:...&gt;" spans whose text ends with a non-letter character just before
        /// "&gt;". For "&lt;1:he said.&gt;" the captured text is "he said.". Male players keep this
        /// text, and female players lose the whole span.
        /// </summary>
        Regex regex_male_ = new Regex(@"<(?<sex>1):(?<text>.+?[^a-zA-Z])>", RegexOptions.Singleline);
        Regex regex_female_ = new Regex(@"<(?<sex>2):(?<text>.+?[^a-zA-Z])>", RegexOptions.Singleline);
        /// <summary>
        /// Without Singleline, "." stops at a line break, so this removes from "--" to the end of
        /// that line.
        /// </summary>
        Regex regex_comment_single_ = new Regex(@"--.*");
        /// <summary>
        /// Must run before the single-line rule. Otherwise "--[[" alone would be cut, and the
        /// block's body would stay in the script.
        /// </summary>
        Regex regex_comment_multi_ = new Regex(@"--\[\[.+?--\]\]", RegexOptions.Singleline);


        #region Functions - is any statement return true

        /// <summary>
        /// ロード中かどうか
        /// </summary>
        public new bool is_completed { get { return is_complete_lua_root && adv_init_; } }

        /// <summary>
        /// 再生しているLUAファイル名
        /// </summary>
        public string playing_lua_path { get { return playing_lua_path_; } }
        /// <summary>
        /// テキストの最大タップ数
        /// </summary>
        public int max_tap_counter { get { return max_tap_counter_; } }
        /// <summary>
        /// 目的の座標位置
        /// </summary>
        public float scroll_target_x { get { return scene_controller_.scroll_target_x; } }
        /// <summary>
        /// 座標位置はコントローラーの中心位置から計算
        /// </summary>
        public bool scroll_center { get { return scene_controller_.scroll_center; } }
        /// <summary>
        /// 体験版かどうか(ゲームをロードしていない時はtrueを返す)
        /// </summary>
        public bool is_not_user { get { return GameSystem.user.parameter.user_id == -1; } }
        /// <summary>
        /// 初回プロローグストーリーかどうか
        /// </summary>
        public bool is_tutorial_mode { get { return StoryManager.is_prologue; } }
        /// <summary>
        /// 男かどうか
        /// </summary>
        public bool is_player_male { get { return GameSystem.user.parameter.sex == 1; } }
        /// <summary>
        /// スキップ中かどうか
        /// </summary>
        public bool is_continue_skipping { get { return manager_.is_continue_skipping; } }
        /// <summary>
        /// 振動中かどうか
        /// </summary>
        public bool shaking { get { return screen_shake_.is_shake; } }
        /// <summary>
        /// スクロール中かどうか
        /// </summary>
        public bool scrolling { get { return scene_controller_.scrolling && auto_scroll_function_ == null; } }
        /// <summary>
        /// セーブ状態の確認
        /// </summary>
        public bool is_completed_reading { get { API.Episode e = story_manager_.api_episode_data; ; return e != null && e.status == 2; } }
        /// <summary>
        /// 選択したキャラクターIDを返す
        /// </summary>
        public int select_character_id { get { return story_ctrl_.select_character_id; } }

        /// <summary>
        /// Answer from the most recent text input, read straight from the input system.
        /// </summary>
        public string input_text { get { return story_ctrl_.text_input_system.prev_input_text; } }

        public int battle_status { get { return battle_status_; } }

        /// <summary>
        /// Looks up the result of the battle just fought, using continue_battle_index minus one.
        /// </summary>
        public int battle_result
        {
            get
            {
                // For example, continue_battle_index 2 reads entry 1. It returns 0 when the list
                // is null, the index is past the end, or the index is -1.
                List<int> battle_result = story_ctrl_.story_manager.battle_result_list;
                int index = story_ctrl_.story_manager.continue_battle_index - 1;
                if (battle_result != null && battle_result.Count > index && index > -1) return battle_result[index];
                return 0;
            }
        }

        /// <summary>
        /// A script may go on only when a thread is playing, no created character is busy, and the
        /// flag last set by the script is true.
        /// </summary>
        public bool is_ready_other_action
        {
            get
            {
                if (!is_playing) return false;

                if (character_list_ != null && character_list_.Count > 0)
                {
                    // An empty or null character list skips this check, so only the stored flag
                    // decides.
                    if (!character_list_.TrueForAll(p => !p.busy)) return false;
                }
                return this.is_ready_other_action_;
            }
            set
            {
                this.is_ready_other_action_ = value;
            }
        }

        /// <summary>
        /// セクション番号(from Lua)
        /// </summary>
        public int section_index
        {
            get { return section_index_; }
            set { section_index_ = value; }
        }
        /// <summary>
        /// セクションタイプ(from Lua)
        /// </summary>
        public bool is_section_type_story { get; set; }


        /// <summary>
        /// テキストウインドウ
        /// </summary>
        public TextWindow text_window { get { return text_window_; } }
        /// <summary>
        /// 背景オブジェクト
        /// </summary>
        public AdvBackground background { get { return scene_controller_.background; } }

        public StorySoundManager sound_manager { get { return manager_.sound_manager; } }

        public StoryChoiceController choice_controller { get { return choice_controller_; } }
        #endregion

        /// <summary>
        /// 前ページへ戻って再データセーブが必要な時
        /// </summary>
        public void ResaveOpenStory(int chapter_disp_id, int story_id)
        {
            // Chapter ids are one more than the display id; display 0 refers to chapter 1.
            int chapter_id = chapter_disp_id + 1;
            // A chapter/story pair already queued is not added a second time.
            if (story_ctrl_.release_story_list.Find(p => p.chapter == chapter_id && p.story == story_id) != null) return;

            List<API.Chapter> chapter_list = GameSystem.user.story_data.chapters_info_;

            API.Chapter chapter_info = chapter_list.Find(p => p.id == chapter_id);
            API.Episode story_info = chapter_info != null ? chapter_info.storys.Find(p => p.id == story_id) : null;

            // Only an episode whose status is 0 is queued. A missing chapter or episode queues
            // nothing, and nothing is sent from this method.
            if (story_info != null && story_info.status == 0)
            {
                API.StoryOpenBookAPI.Post post = new API.StoryOpenBookAPI.Post();

                post.chapter = chapter_id;
                post.story = story_id;

                story_ctrl_.release_story_list.Add(post);
                UnityEngine.Debug.LogWarningFormat("ResaveOpenStory:\nchapter_id:{0}, chapter_disp_id:{1}, story_id:{2}", chapter_id, chapter_disp_id, story_id);
            }

        }
        /// <summary>
        /// セクションIndexの保存（LUAから呼ぶ）
        /// </summary>
        public void MakeResumeSection()
        {
            // While skipping, the counter and the saved data stay unchanged, so replaying sections
            // does not move the resume point.
            if (manager_.is_continue_skipping) return;
            section_index_++;
            // The save follows the increment, so resume data points at the next section rather
            // than the one that just ended.
            story_manager_.SaveResumeData();
        }
        /// <summary>
        /// 戦闘前、暗黒の陣背景へ切り替え
        /// </summary>
        public void EnabledBattleDarkArcana(bool enabled)
        {
            enabledDarkShader = enabled;
        }

        /// <summary>
        /// 戦闘前、勝利ムービーのみ再生
        /// </summary>
        public void EnabledBattleWinOnly(bool enabled)
        {
        }
        /// <summary>
        /// 戦闘前、捕獲抽選を行うかどうか
        /// </summary>
        public void EnabledBattleCapture(bool enabled)
        {
            enabledCapture = enabled;
        }

        public void EnabledBattleBossEffect(bool enabled)
        {
            is_BossAppeardMovie = enabled;
        }

        public void AddEncounterList(int arcana_id)
        {
            // The list is created on first use; ids rejected by the arcana manager are not added.
            if (battle_run_arcana_list_ == null) battle_run_arcana_list_ = new List<int>();
            if (GameSystem.arcana_manager.CheckArcanaID(arcana_id)) battle_run_arcana_list_.Add(arcana_id);
        }
        /// <summary>
        /// シナリオの戦闘開始時に呼ぶ
        /// 追加データのロードやセーブデータに関わる処理を行う
        /// _arcana_resourcesへ遷移後BattleStart()を呼び出す
        /// </summary>
        public void SetupEncounter(int arcana_id)
        {
            // Reset at once, before the coroutine's first frame, so a script polling battle_status
            // sees 0 until the setup reaches a result.
            battle_status_ = 0;

            StartCoroutine(SetupEncounterCoroutine(arcana_id));
        }
        /// <summary>
        /// The normal path picks an opponent, checks it and starts enemy loading. It may end early
        /// if a finished episode's battle is skipped or the id is invalid.
        /// </summary>
        IEnumerator SetupEncounterCoroutine(int arcana_id)
        {
            if (manager_.is_continue_skipping == false)
            {
                while (story_ctrl_.is_busy_camera_effect) yield return 0;

                // Current blur and vertex values are kept so they can be restored if the battle is
                // skipped below.
                float blur = story_ctrl_.blur_iterations;
                float vertex = story_ctrl_.vertex_angle;

                story_ctrl_.StartCameraEffectBlurVertex(0f, 0f, 0f);

                // Asks about skipping the battle only when the episode is already read (status 2)
                // and the chapter number is below 1000.
                if (is_completed_reading && StoryManager.chapter_number < 1000)
                {
                    dialog_result_ = -1;

                    GameTextBank.TextTable tt = GameTextBank.GameTextList.GetTable("Story", "READ_COMPLETED_BEFORE_BATTLE");
                    string att_text = tt.text;
                    dialog_.SetDelegateYesButton(OnScriptDialogYes);
                    dialog_.SetDelegateNoButton(OnScriptDialogNo);
                    dialog_.Open(att_text, DialogObject.DialogType.kDialogTypeYesAndNo);
                    while (dialog_.is_open) yield return 0;
                    // 0 comes from the No button. The battle is recorded as a win (1), and the
                    // external section index is advanced and saved.
                    if (dialog_result_ == 0)
                    {
                        GameSystem.fade_controller.BackOff(UI.FadeController.BackType.kBlack);
                        battle_status_ = 3;                     // 復刻シナリオ戦闘勝利
                        // The text index is raised only around SaveResumeData, so the saved
                        // position is one line past the battle, and then put back.
                        text_window_.current_text_index += 1;

                        story_manager_.battle_result_list.Add(1);

                        StoryExternalData ext = StoryExternalData.Instance;
                        ext.data.currentSectionIndex++;
                        ext.Save();
                        story_manager_.SaveResumeData();
                        text_window_.current_text_index -= 1;

                        story_ctrl_.StartCameraEffectBlurVertex(0f, blur, vertex);
                        yield break;
                    }
                }
                // Special stories ignore both the passed id and any queued encounters, and pick
                // from the story enemy list instead.
                if (StoryManager.is_special_story)
                {
                    battle_run_arcana_list_ = null;                             // 特殊ストーリーはバトル番号積まれないように
                    arcana_id = -1;
                }

                // An id of -1 is resolved in order. First comes the first queued encounter, then
                // the story enemy list entry at continue_battle_index. If neither exists, it stays
                // -1 for the check below.
                if (arcana_id == -1)
                {
                    if (battle_run_arcana_list_ != null && battle_run_arcana_list_.Count > 0) arcana_id = battle_run_arcana_list_[0];
                    else
                    {
                        int now = story_ctrl_.story_manager.continue_battle_index;

                        if (AppGameData.temporary.story_battle_enemy_list_.Count > now)
                        {
                            List<int> battle_list = AppGameData.temporary.story_battle_enemy_list_[now];

                            if (battle_list.Count > 1)
                            {
                                // Random.Range with integers leaves out the upper bound, so any of
                                // the Count candidates can be picked; for 3 candidates the index
                                // is 0, 1 or 2.
                                arcana_id = battle_list[UnityEngine.Random.Range(0, battle_list.Count)];
                                battle_run_arcana_list_ = new List<int>();
                                battle_run_arcana_list_.Add(arcana_id);
                            }
                            else
                            {
                                arcana_id = battle_list[0];
                                battle_run_arcana_list_ = new List<int>();
                                battle_run_arcana_list_.Add(arcana_id);
                            }
                        }
                    }
                }
                else
                {
                    battle_run_arcana_list_ = new List<int>();
                    battle_run_arcana_list_.Add(arcana_id);                     // 添付無し敵はここ
                }
                // An unknown id shows a notice and moves to the next scene instead of starting a
                // battle.
                if (!GameSystem.arcana_manager.CheckArcanaID(arcana_id))
                {
                    while (story_ctrl_.is_busy_camera_effect) yield return 0;

                    story_ctrl_.StartCameraEffectBlurVertex(0f, 0f, 0f);
                    string card_loss = GameTextBank.GameTextList.GetTable("BookShelf", "BOOK_SHELF_INCONSISTENCY_RESOURCE").text;
                    dialog_.SetDelegateYesButton(OnScriptDialogYes);
                    dialog_.Open(card_loss, DialogObject.DialogType.kDialogTypeYesOnly);
                    while (dialog_.is_open) yield return 0;
                    story_ctrl_.GotoNextScene(); // 抜けられなくならないように
                    yield break;
                }

                // Kept in a field because LoadStoryEnemyData takes no argument and is restarted
                // from the error retry callback.
                battle_arcana_id_ = arcana_id;
                StartCoroutine(LoadStoryEnemyData());
            }
            else
            {
                // While skipping, a return from a battle with continue_text_index equal to 1 marks
                // the story after the battle and clears the index, so this happens once.
                if (AppGameData.temporary.is_from_battle_in_story_)
                {
                    int bri = story_manager_.continue_text_index;
                    if (bri > 0 && story_manager_.continue_text_index == 1)
                    {
                        battle_status_ = 2;                     // 戦闘後ストーリー
                        story_manager_.continue_text_index = 0;
                        yield break;
                    }
                }
                battle_status_ = -1;                    // while文でずっと回るようにするためです
            }
        }
        void OnScriptDialogYes()
        {
            dialog_result_ = 1;
        }

        void OnScriptDialogNo()
        {
            dialog_result_ = 0;

            // The No button also resets the dialog's collider; Yes only records its value.
            dialog_.ResetCollider();
        }
        /// <summary>
        /// Loads enemy data, fills the battle environment, saves resume state and leaves the scene.
        /// Without episode data, only the save and scene change run.
        /// </summary>
        IEnumerator LoadStoryEnemyData()
        {
            if (story_manager_.api_episode_data != null)
            {
                GameSystem.scene_manager.ActiveLoadingIcon(true);
                // One-based battle counter sent with the request; the first battle (index 0) sends
                // 1.
                int storyBattleCounter = story_manager_.continue_battle_index + 1;             // 再送
                var enemy = GameSystem.arcana_manager.LoadStoryEnemyData(story_manager_.api_episode_data.storyId, battle_arcana_id_, storyBattleCounter);

                yield return StartCoroutine(enemy);
                GameSystem.scene_manager.ActiveLoadingIcon(false);

                int error_code = GameSystem.arcana_manager.error_code;
                if (error_code != 0)
                {
                    // On failure a popup is shown, and its retry callback starts this coroutine
                    // again from the top; nothing below runs in this attempt.
                    API.ErrorCodeList.ErrorCodePopup(error_code, 501, null, RetryLoadStoryEnemyData);
                    yield break;
                }
                // LoadStoryEnemyDataが成功したときはこのあたり
                Academy.GameData.ArcanaBattleContainer ABC = AppGameData.temporary.arcana_battle_container;

                ABC.battle_environment.storyId = story_manager_.api_episode_data.storyId;                     // 設定外でも
                ABC.battle_environment.storyEenemyList = AppGameData.temporary.story_battle_enemy_list_;                     // 今回のストーリーの敵一覧
                ABC.battle_environment.enabledDarkShader = enabledDarkShader;                                 // 暗黒の陣背景　trueを設定した場合新しい背景を使用
                ABC.battle_environment.enabledWinOnly = true;                                 // いったん常に動画は飛ばすように
                ABC.battle_environment.enabledCapture = enabledCapture;                                 // 捕獲確認するかどうか
                ABC.battle_environment.is_BossAppeardMovie = is_BossAppeardMovie; // ボス出現演出
                ABC.battle_environment.resavedBattleList = battle_run_arcana_list_;                       // 再送させるかもしれない敵一覧
                ABC.battle_environment.storyBattleCounter = storyBattleCounter;

                // More than one queued opponent turns on quota mode, starting at 1 and ending at
                // the list count. A single opponent leaves the default mode.
                if (battle_run_arcana_list_.Count > 1)                                                          // 戦闘ノルマ設定
                {
                    ABC.battle_environment.battle_mode = 1;
                    ABC.battle_environment.quest_info = new Academy.GameData.BattleQuestInfo();
                    ABC.battle_environment.quest_info.cnt_now = 1;
                    ABC.battle_environment.quest_info.cnt_max = battle_run_arcana_list_.Count;
                }
            }

            // バトル再開対応　バトル開始記録をとる
            ArcanaBattle.ArcanaBattleResume.BattleSave(ArcanaBattle.BattleResumeState.Start);

            // backも含む 戦闘が行われている場合はinterruptedは正しいが、 戦闘にチェーンジしていないならそのバトル勝利として進めてください
            story_manager_.continue_battle_index += 1;                                                 // スキップ中は戻る
            // Both counters are advanced before the interrupted-state save, so a resumed story
            // starts after the battle line.
            section_index_ += 1;                                                // スキップ中は戻る
            text_window_.current_text_index += 1;                               // スキップ中は戻る

            story_manager_.SaveInterruptedForBattle();                          // ここでStoryManagerの状態を保存
            if (StoryManager.is_special_story)
            {
                story_manager_.SaveResumeData(true);
            }
            // The auto button state is kept in temporary data so it lasts past the scene change.
            AppGameData.temporary.story_auto_speed_ = story_ctrl_.auto_button.sprite_state_index;

            battle_status_ = 1;                                                 // 戦闘発生
            // Status 1 is set just before leaving the story scene for the battle.
            story_ctrl_.ReturnScene(false);
        }
        void RetryLoadStoryEnemyData(int f)
        {
            StartCoroutine(LoadStoryEnemyData());
        }


        #region Functions - 連絡=補助

        /// <summary>
        /// キャラクター選択モードに移行
        /// </summary>
        public void StartSelectCharacter()
        {
            story_ctrl_.StartSelectCharacter();
        }

        public void ActiveTextInputSystem(int question_id, string question)
        {
            // While skipping, no input UI opens; the answer comes from the recorded input list
            // instead.
            if (is_continue_skipping) return;

            story_ctrl_.text_input_system.ActiveInput(question_id, question, true);
        }

        public bool IsBusyTextInputSystem()
        {
            if (is_continue_skipping) return false;

            return story_ctrl_.text_input_system.is_busy;
        }

        /// <summary>
        /// While skipping, this reads the recorded entry at continue_input_index without advancing
        /// it. IsSuccessTextInputSystem advances it, so it must be called second for the same
        /// entry.
        /// </summary>
        public string GetTextInputResult()
        {
            string answer = string.Empty;
            if (!is_continue_skipping)
            {
                answer = story_ctrl_.text_input_system.prev_input_text;
            }
            else
            {
                answer = story_manager_.input_list[story_manager_.continue_input_index].text;
            }
            // The answer is also handed to the text window as its replace string, so later text
            // can show it.
            text_window_.SetReplaceString(answer);
            return answer;
        }

        public bool IsSuccessTextInputSystem()
        {
            if (!is_continue_skipping)
            {
                return story_ctrl_.text_input_system.success;
            }
            bool success = story_manager_.input_list[story_manager_.continue_input_index].sucsess;
            story_manager_.continue_input_index += 1;
            return success;
        }

        /// <summary>
        /// 選択肢の結果を返す
        /// </summary>
        public int GetChoiceResult()
        {
            if (!is_continue_skipping)
            {
                return choice_controller_.result_id;
            }
            // Post-increment uses up one recorded choice per call, so calls must match the order
            // the choices were made.
            return story_manager_.select_list[story_manager_.continue_choice_index++];
        }
        /// <summary>
        /// 本日のご予約一覧を開く
        /// </summary>
        public void OpenTodayPrint()
        {
            if (manager_.is_continue_skipping) return;

            // 本日のご予約一覧を開く前にボタンのコライダーをOFFにしておきます。
            collider_enabled_.Save(false);

            // IsBusyTodayPrint turns the colliders back on only when it is polled and finds the
            // print closed, so scripts must poll it until it returns false.
            StartCoroutine(GameSystem.daily_print.OpenPrint(false, true));
        }

        /// <summary>
        /// 本日のご予約一覧が開閉中であるか
        /// </summary>
        public bool IsBusyTodayPrint()
        {
            // Always not busy while skipping, because OpenTodayPrint opened nothing.
            if (manager_.is_continue_skipping) return false;

            var busy = !GameSystem.daily_print.is_end;

            // 本日のご予約一覧が終わったらH画面切り替え用にボタンをONにしておきます。
            if (!busy)
            {
                collider_enabled_.Load();
            }
            return busy;
        }
        /// <summary>
        /// ボタンのみ表示切替
        /// </summary>
        public void SetVisibleLookAroundButton(bool visible)
        {
        }
        
        /// <summary>
        /// キャラクター再利用可
        /// </summary>
        public AdvCharacter CreateCharacter(string character_name, int id, bool init_visible)
        {
            // Each call makes a new instance from the prefab. It is placed under the characters
            // root with its local transform reset and added to character_list_. That list is what
            // is_ready_other_action waits on and what Final destroys.
            AdvCharacter ch = GameObject.Instantiate<AdvCharacter>(character_prefab_);
            
            ch.name = character_name;
            ch.id = id;
            ch.scene_controller = scene_controller_;
            
            Transform t = ch.transform;
            t.parent = scene_controller_.characters_root_transform;
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;

            // The material comes from a cast to StoryManager, so manager_ must be that type here.
            ch.LoadSprite(character_name, id, init_visible, ((StoryManager)manager_).CreateMaterial());
            
            character_list_.Add(ch);

            return ch;
        }

        /// <summary>
        /// フェードイン
        /// </summary>
        public void FadeIn(Color color, float fade_time, bool change_button_layer)
        {
            if (manager_.is_continue_skipping) return;

            // Fading in runs as a coroutine because it first waits for the loading animation to
            // hide.
            StartCoroutine(FadeInCoroutine(color, fade_time, change_button_layer));
        }
        /// <summary>
        /// フェードアウト
        /// </summary>
        public void FadeOut(Color color, float fade_time, bool change_button_layer)
        {
            if (manager_.is_continue_skipping) return;

            // フェード前にボタンのコライダーをOFFにしておきます。
            if (change_button_layer)
            {
                collider_enabled_.Save(false);
            }

            // Colliders switched off here come back only in FadeInCoroutine when its own
            // change_button_layer is true, so fade-outs and fade-ins should use the same flag.
            fade_controller_.FadeOut(0, 1f, fade_time, color);
        }
        /// <summary>
        /// 演出ロード中（ｺﾙｰﾁﾝ完了まで待機出来ない処理用）
        /// </summary>
        public bool IsFade()
        {
            return fade_controller_.IsFade();
        }
        private IEnumerator FadeInCoroutine(Color color, float fade_time, bool change_button_layer)
        {

            scene_controller_.loading_animation.Visible(this, false);
            while (scene_controller_.loading_animation.busy) yield return 0;

            fade_controller_.FadeIn(0, 0f, fade_time, color, false);
            while (fade_controller_.IsFade()) yield return 0;

            // The return button is usable only if its sprite is fully opaque, so a hidden button
            // stays off after the fade.
            story_ctrl_.return_button.enabled_button = (story_ctrl_.return_button_object.sprite_alpha == 1f);
            // Look-around stays untouchable in seal view mode or while the text window is not
            // ready.
            story_ctrl_.look_around_button.SetTouchable(!text_window.seal_view_mode && text_window.is_ready_other_action);
            story_ctrl_.auto_button.enabled_button = true;

            // フェードアウトでボタンのコライダーをOFFにしていた場合、ボタンの入力操作を復活させます。
            if (change_button_layer)
            {
                collider_enabled_.Load();
            }
        }
        /// <summary>
        /// カメラ雰囲気効果イン
        /// </summary>
        public void VertexIn(float vertex_time, bool change_button_layer)
        {
            if (manager_.is_continue_skipping) return;

            StartCoroutine(VertexInCoroutine(vertex_time, change_button_layer));
        }

        /// <summary>
        /// カメラ雰囲気効果アウト
        /// </summary>
        public void VertexOut(float vertex_time, float blur, float vertex, bool change_button_layer)
        {
            // While skipping, the target blur and vertex are still applied with zero time, so the
            // camera ends in the right state after the skip. Colliders are left alone.
            if (manager_.is_continue_skipping)
            {
                StartCoroutine(VertexOutCoroutine(0f, blur, vertex));
                return;
            }

            // アウト前にボタンのコライダーをOFFにしておきます。
            if (change_button_layer)
            {
                collider_enabled_.Save(false);
            }

            StartCoroutine(VertexOutCoroutine(vertex_time, blur, vertex));
        }

        /// <summary>
        /// カメラ雰囲気効果イン
        /// </summary>
        private IEnumerator VertexInCoroutine(float vertex_time, bool change_button_layer)
        {
            scene_controller_.loading_animation.Visible(this, false);
            while (scene_controller_.loading_animation.busy) yield return 0;

            story_ctrl_.StartCameraEffectBlurVertex(vertex_time, 0f, 0f);
            // Colliders come back only after the full effect time has passed.
            yield return new WaitForSeconds(vertex_time);

            // カメラ雰囲気効果インでボタンのコライダーをOFFにしていた場合、ボタンの入力操作を復活させます。
            if (change_button_layer)
            {
                collider_enabled_.Load();
            }
        }

        /// <summary>
        /// カメラ雰囲気効果アウト
        /// </summary>
        private IEnumerator VertexOutCoroutine(float vertex_time, float blur, float vertex)
        {
            scene_controller_.loading_animation.Visible(this, false);
            while (scene_controller_.loading_animation.busy) yield return 0;

            story_ctrl_.StartCameraEffectBlurVertex(vertex_time, blur, vertex);

            yield return 0;
        }

        public void ShakeAll(int shake_type, float shake_power, float shake_time)
        {
            if (manager_.is_continue_skipping) return;

            screen_shake_.ShakeStart((StoryShakeObject.ShakeType)shake_type, shake_power, shake_time);
        }

        public void EnableMonoTone(bool enable)
        {
        }

        public void EnableSepiaTone(bool enable)
        {

        }
        /// <summary>
        /// エフェクトの生成
        /// </summary>
        public StoryEffectObject CreateEffect(string effect_name)
        {
            return story_manager_.effect_manager.CreateEffect(effect_name);
        }

        /// <summary>
        /// ピクチャの生成
        /// </summary>
        public AdvPictureObject CreatePicture(string picture_name)
        {
            return story_manager_.picture_manager.CreatePicture(picture_name);
        }

        /// <summary>
        /// キャラクター指定のスクロール
        /// </summary>
        public void ScrollToCharacter(int character_id, float time, bool center, float adjust_x)
        {
            // An unknown character id does nothing and leaves the current attention character
            // unchanged.
            AdvCharacter ch = scene_controller_.FindCharacter(character_id);
            if (ch == null) return;

            float x = ch.transform.localPosition.x;

            ScrollToPositionX(x, time, center, adjust_x);

            // Set after the scroll, because ScrollToPositionX clears the attention id to -1.
            scene_controller_.attention_character_id = character_id;
        }
        /// <summary>
        /// 座標位置指定のスクロール
        /// </summary>
        public void ScrollToPositionX(float position_x, float time, bool center, float adjust_x)
        {
            scene_controller_.attention_character_id = -1;
            // The adjustment is added to the target; position 100 with adjust_x -20 scrolls to 80
            // using curve level -5.
            ScrollToFree(position_x + adjust_x, time, center, -5);
        }
        /// <summary>
        /// 歩いてきた感じのスクロール
        /// </summary>
        public void ScrollToFree(float position_x, float time, bool center, int curve_level)
        {
            // Any loop scroll is stopped first, so it cannot send the camera back after this
            // scroll.
            if (auto_scroll_function_ != null)
            {
                StopCoroutine(auto_scroll_function_);
                auto_scroll_function_ = null;
            }
            scene_controller_.ScrollTo(position_x, time, center, curve_level);
        }
        /// <summary>
        /// 独自のスライド表現（LUA用）
        /// </summary>
        public void SetAutoLoopScroll(float amount_x, float interval_time)
        {
            scene_controller_.attention_character_id = -1;

            if (auto_scroll_function_ != null)
            {
                StopCoroutine(auto_scroll_function_);
                auto_scroll_function_ = null;
            }

            auto_scroll_function_ = AutoLoopScrollCoroutine(amount_x, interval_time);
            StartCoroutine(auto_scroll_function_);
        }
        /// <summary>
        /// Swings around a base point. It first moves to base plus amount, then goes back and forth
        /// between base minus amount and base plus amount. Each full swing takes twice the
        /// interval.
        /// </summary>
        private IEnumerator AutoLoopScrollCoroutine(float amount_x, float interval_time)
        {
            // base_xは、例えば１枚絵スライド演出で使いたいレイヤー外の座標があった場合は
            // ここに適切なベース値を設けます。(スライド演出での現在座標を取得にすると誤り)
            float rate = 0.75f;
            // The base is the current scroll offset divided by -0.75; a local x of -150 gives
            // base_x 200.
            float base_x =  scene_controller_.scroll.transform.localPosition.x / -rate;
            scene_controller_.ScrollTo(base_x + amount_x, interval_time, true, -7);

            while (scene_controller_.scrolling)
            {
                // Each wait checks the field, so clearing it ends the loop at the next frame.
                if (auto_scroll_function_ == null) yield break;
                yield return 0;
            }
            while (auto_scroll_function_ != null)
            {
                scene_controller_.ScrollTo(base_x - amount_x, interval_time * 2f, true, -7);

                // If ScrollTo did not start a scroll, one frame is still yielded, so the loop
                // never spins without yielding.
                if (scene_controller_.scrolling)
                {
                    while (scene_controller_.scrolling)
                    {
                        if (auto_scroll_function_ == null) yield break;
                        yield return 0;
                    }
                }
                else
                {
                    yield return 0;
                }

                scene_controller_.ScrollTo(base_x + amount_x, interval_time * 2f, true, -7);

                if (scene_controller_.scrolling)
                {
                    while (scene_controller_.scrolling)
                    {
                        if (auto_scroll_function_ == null) yield break;
                        yield return 0;
                    }
                }
                else
                {
                    yield return 0;
                }
            }
        }
        /// <summary>
        /// 独自のスライド表現（LUA用）
        /// </summary>
        public void SetAutoLoopScroll(float from_x, float to_x, float interval_time)
        {
            scene_controller_.attention_character_id = -1;

            if (auto_scroll_function_ != null)
            {
                StopCoroutine(auto_scroll_function_);
                auto_scroll_function_ = null;
            }


            auto_scroll_function_ = AutoLoopScrollCoroutine(from_x, to_x, interval_time);
            StartCoroutine(auto_scroll_function_);
        }
        /// <summary>
        /// Jumps at once to from_x with zero time, then goes back and forth between to_x and
        /// from_x, each leg taking interval_time.
        /// </summary>
        private IEnumerator AutoLoopScrollCoroutine(float from_x, float to_x, float interval_time)
        {
            scene_controller_.ScrollTo(from_x, 0f, true, 0);

            yield return 0;

            while (auto_scroll_function_ != null)
            {
                scene_controller_.ScrollTo(to_x, interval_time, true, -7);
                while (scene_controller_.scrolling)
                {
                    if (auto_scroll_function_ == null) yield break;
                    yield return 0;
                }
                yield return 0;

                scene_controller_.ScrollTo(from_x, interval_time, true, -7);
                while (scene_controller_.scrolling)
                {
                    if (auto_scroll_function_ == null) yield break;
                    yield return 0;
                }
                yield return 0;
            }
        }

        /// <summary>
        /// LUAファイルの再生
        /// </summary>
        public void PlayAdv(int chapter, int part)
        {
            // Always loads the script after the download; load_lua false would pass no
            // continuation to DownloadList.
            StartCoroutine(PreLoadStoryResouces(chapter, part, true));
        }

        /// <summary>
        /// The download list name follows the story kind: event part 2 gives "special_02",
        /// introduction part 2 gives "introduce_02", and chapter 3, part 5 gives "story_03-05".
        /// </summary>
        private IEnumerator PreLoadStoryResouces(int chapter, int part, bool load_lua)
        {
            string file_name = string.Empty;
            if (StoryManager.is_event_story)
            {
                file_name = string.Format("special_{0:00}", part);
                yield return StartCoroutine(manager_.DownloadList(file_name, load_lua ? OnLoadLua(chapter, part) : null));
            }
            else if (StoryManager.is_introduce_story)
            {
                file_name = string.Format("introduce_{0:00}", part);
                yield return StartCoroutine(manager_.DownloadList(file_name, load_lua ? OnLoadLua(chapter, part) : null));
            }
            else
            {
                file_name = string.Format("story_{0:00}-{1:00}", chapter, part);
                yield return StartCoroutine(manager_.DownloadList(file_name, load_lua ? OnLoadLua(chapter, part) : null));
            }
        }

        IEnumerator OnLoadLua(int chapter, int part)
        {
            // Scripts are read from the CRI install folder; the story path below is relative to
            // it.
            string in_directory_path = CRI.BindModule.installTargetPath;
            string in_root_path = "story/event";
            // ローディングのグルグルを非表示にする下記の行を設定しない場合は、OnLoadLuaの直前にグルグルが表示されます。
            story_ctrl_.loading_animation.visible_progress_icon = false;

            yield return 0;

            string lua_path = string.Empty;
            if (StoryManager.is_event_story) lua_path = Path.Combine(in_root_path, string.Format(special_filepath_, part));
            else if (StoryManager.is_introduce_story) lua_path = Path.Combine(in_root_path, string.Format(introduce_filepath_, part));
            else lua_path = Path.Combine(in_root_path, string.Format(event_filepath_, chapter, part));

            // Path.Combine can insert a backslash on Windows, so separators are changed to forward
            // slashes.
            lua_path = (lua_path.Replace("\\", "/"));

            PlayLua(in_directory_path, lua_path, chapter, part);
        }

        public void PlayLua(string in_directory_path, string lua_path, params object[] arguments)
        {
            StartCoroutine(PlayLuaCoroutine(in_directory_path, lua_path, arguments));
        }
        /// <summary>
        /// Waits for the root script and initialization, then for any playing script to end,
        /// because OnEndThread clears playing_lua_path_. Only then is the path claimed and the file
        /// loaded.
        /// </summary>
        private IEnumerator PlayLuaCoroutine(string in_directory_path, string lua_path, params object[] arguments)
        {
            while (is_completed == false) yield return 0;
            while (playing_lua_path_ != string.Empty) yield return 0;

            playing_lua_path_ = lua_path;
            lua_arguments_ = arguments;
            manager_.LoadEncryptTextData(in_directory_path, lua_path, OnPlayAdvCoroutineComplete);
        }
        /// <summary>
        /// Order matters: comments go first, then placeholders are hidden, and then the spans for
        /// the other sex are dropped before the remaining ones are unwrapped.
        /// </summary>
        private void OnPlayAdvCoroutineComplete(string path, string text)
        {
            text = regex_comment_multi_.Replace(text, string.Empty);
            text = regex_comment_single_.Replace(text, string.Empty);

            // These placeholders use angle brackets like the sex tags, so they are swapped to
            // slash form while the sex regexes run and restored right after.
            text = text.Replace("<Player>", "/Player/");
            text = text.Replace("<tap>", "/tap/");
            text = text.Replace("<InputResult>", "/InputResult/");
            // A male player loses every "<2:...>" span and keeps only the text of "<1:...>" spans;
            // a female player gets the reverse.
            if (is_player_male == true)
            {
                text = regex_female_.Replace(text, string.Empty);
                text = regex_male_.Replace(text, "${text}");
            }
            else
            {
                text = regex_male_.Replace(text, string.Empty);
                text = regex_female_.Replace(text, "${text}");
            }
            text = text.Replace("/Player/", "<Player>");
            text = text.Replace("/tap/", "<tap>"); 
            text = text.Replace("/InputResult/", "<InputResult>"); 
            string pattern = "<tap>";

            // Sealed passages are removed only from this copy for counting; the script that runs
            // keeps them.
            string text_replace = regex_story_rate_.Replace(text, string.Empty);

            // Removing every "<tap>" shortens the text by five characters per marker. A
            // 15-character drop gives a max_tap_counter_ of 3.
            int all_count = (text_replace.Length - text_replace.Replace(pattern, string.Empty).Length);
            max_tap_counter_ = all_count / pattern.Length;

            if(story_ctrl_ != null)
            {
                // For example, text index 12 with 40 taps gives 0.3, shown as "30%". Mathf.Min
                // stops the label from going over 100%.
                float story_rate = (float)text_window_.current_text_index / (float)max_tap_counter_;
                story_ctrl_.auto_button.story_rate_text = (Mathf.Min(1f, story_rate) * 100f).ToString("0") + "%";
            }

            if (lua_arguments_ != null && lua_arguments_.Length > 0)
            {
                DoPlayThreadFromString(path, text, lua_arguments_);
            }
            else
            {
                DoPlayThreadFromString(path, text);
            }
        }

        #endregion

        public void OnAdvPause(bool pause)
        {
            SetPauseCharacters(pause);
        }

        /// <summary>
        /// Walks every child of the characters root, not just character_list_, so characters added
        /// some other way are paused too.
        /// </summary>
        void SetPauseCharacters(bool pause)
        {
            AdvCharacter adv;

            foreach (Transform trans in scene_controller_.characters_root_transform)
            {
                adv = trans.GetComponent<AdvCharacter>();
                if(adv != null)
                {
                    adv.SetPauseAutoChangePose(pause);
                    adv.SetPauseMoveing(pause);
                }
            }
        }

        /// <summary>
        /// Registers the glue types for the Lua state, so scripts can call into these classes.
        /// </summary>
        protected override void UnityClassesToLoad()
        {
            base.UnityClassesToLoad();

            lua.Require<NLuaGlue.CSharp.AdvCharacter>();
            lua.Require<NLuaGlue.CSharp.AdvLuaController>();
            lua.Require<NLuaGlue.CSharp.TextWindow>();
            lua.Require<NLuaGlue.CSharp.AdvBackground>();
            lua.Require<NLuaGlue.CSharp.StoryEffectObject>();
            lua.Require<NLuaGlue.CSharp.AdvPictureObject>();
        }

        /// <summary>
        /// Runs the root script rather than the given path. Only success sets adv_init_, which
        /// is_completed and PlayLuaCoroutine wait on.
        /// </summary>
        protected override void InitLua(string lua_path)
        {
            if (lua.DoFile(ConvFileName(adv_root_path_)))
            {
                adv_init_ = true;
                battle_status_ = 0;

                auto_scroll_function_ = null;
            }
        }
        protected override void OnEndThread()
        {
            base.OnEndThread();
            scene_controller_.OnEndThread();
            // Clearing the path lets a waiting PlayLuaCoroutine start the next script.
            lua_arguments_ = null;
            playing_lua_path_ = string.Empty;
        }

        
        #region MONOBEHAVIOUR
        //! 開始処理
        /// <summary>
        /// 開始処理
        /// </summary>
        public virtual void Initialize(StorySceneControllerBase ctrl)
        {
            // Sets every reference the other methods use. It must run before SetupCoroutine or any
            // script call, and it also creates the character list CreateCharacter adds to.
            instance_ = this;

            scene_controller_ = ctrl;
            manager_ = ctrl.manager;
            story_ctrl_ = ctrl.GetDerived<StoryController>();
            story_manager_ = ctrl.GetDerivedManager<StoryManager>();
            transform_ = this.transform;

            gameObject.SetActive(true);
            fade_controller_ = GameSystem.fade_controller;

            character_list_ = new List<AdvCharacter>();
            lua_arguments_ = null;
            playing_lua_path_ = string.Empty;
            max_tap_counter_ = 0;
        }
        /// <summary>
        /// 開始処理（LateUpdate終了後）
        /// </summary>
        public virtual IEnumerator SetupCoroutine()
        {
            // The base start-up runs here instead of in Start, then this waits until the root
            // script has loaded and initialized.
            base.Start();

            while (is_completed == false)
            {
                yield return 0;
            }
        }

        //! 終了処理
        /// <summary>
        /// 終了処理
        /// </summary>
        public virtual void Final()
        {
            // Stops tweens, destroys created characters and drops scene references. The static
            // instance is cleared only if it still points here, so a newer controller's
            // registration is kept.
            if (gameObject != null) iTween.Stop(gameObject);

            if(character_list_ != null)
            {
                foreach(AdvCharacter ch in character_list_)
                {
                    if (ch != null) Destroy(ch.gameObject);
                }
                character_list_.Clear();
            }

            character_prefab_ = null;
            text_window_ = null;
            screen_shake_ = null;
            monotone_effect_ = null;
            choice_controller_ = null;
            dialog_ = null;

            collider_enabled_ = null;

            story_ctrl_ = null;
            story_manager_ = null;
            fade_controller_ = null;
            lua_arguments_ = null;

            transform_ = null;
            scene_controller_ = null;
            manager_ = null;

            if (auto_scroll_function_ != null) StopCoroutine(auto_scroll_function_);
            auto_scroll_function_ = null;

            if (instance_ == this) instance_ = null;
        }

        /// <summary>
        /// Left empty so Unity's own Start call does not run the base start-up; SetupCoroutine does
        /// that in a set order.
        /// </summary>
        protected override void Start()
        {
            // forbidden
        }

        //! フレーム処理
        /// <summary>
        /// フレーム処理
        /// </summary>
        private void Update()
        { 

        }

        /// <summary>
        /// Set in Initialize and cleared in Final; null before the first Initialize and after
        /// Final.
        /// </summary>
        private static AdvLuaController instance_;

        public static AdvLuaController GetInstance()
        {
            return instance_;
        }

        /// <summary>
        /// These three are assigned only in Initialize and cleared in Final; outside code can read
        /// them but not set them.
        /// </summary>
        public Transform transform_ { get; private set; }
        public StorySceneControllerBase scene_controller_ { get; private set; }
        public StoryManagerBase manager_ { get; private set; }

        #endregion
    }
}

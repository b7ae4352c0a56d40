/*
 * Plays one story episode, choosing it from static state set before the scene loads: chapter,
 * part, the prologue and resume flags, and the return scenes. After Initialize binds the
 * StoryController, SetupCoroutine fetches chapter info for ordinary chapters and runs the
 * introduction API for chapter 999. It then calls SetupStoryContinue, which restores saved
 * progress. _SaveInterrupted writes the current position, sound, choice lists and party into
 * StoryExternalData or GurimoireExternalData, and _SetupStoryContinue reads the same Data shape
 * back. The static fields outlive the scene, while Final destroys the materials made by
 * CreateMaterial and resets the return scenes to -1.
 */
using System.Collections.Generic;
using System.Collections;
using Academy.Common;
using UnityEngine;
using API;
namespace Academy {
namespace Story {
public class StoryManager : BaseClass.StoryManagerBase {
  // 特別イベントの章番号
  const int event_chapter_number_ = -1000;
  [SerializeField] private Material dark_shader_;
  /// <summary>
  /// Created on the first CreateMaterial call; Final destroys every material in it.
  /// </summary>
  private List<Material> generate_mat_list_;
  private StoryController scene_controller_;
  private API.Episode api_episode_data_;
  /// <summary>
  /// _SaveInterrupted stores this same list object in the saved data, and _SetupStoryContinue
  /// replaces it with the list held there.
  /// </summary>
  private List<int> select_list_;
  private List<InputText> input_list_;
  private List<int> battle_result_list_;
  /// <summary>
  /// Read index to resume from; any value above 0 makes is_continue_skipping true, which mutes
  /// StorySoundManager.
  /// </summary>
  private int continue_text_index_;
  private int continue_choice_index_;
  private int continue_input_index_;
  private int continue_battle_index_;
  /// <summary>
  /// The static fields survive scene changes; -1 means no chapter, part or return scene has been
  /// set.
  /// </summary>
  private static int story_chapter_ = -1;
  private static int story_part_ = -1;
  private static int return_complete_ = -1;
  private static int return_interrupt_ = -1;
  private static bool prologue_mode_ = false;
  private static bool resume_continue_ = false;

  public List<int> select_list {
    get { return select_list_; }
  }

  public List<InputText> input_list {
    get { return input_list_; }
  }

  public List<int> battle_result_list {
    get { return battle_result_list_; }
  }

  public int continue_text_index {
    get { return continue_text_index_; }
    set { continue_text_index_ = value; }
  }

  public int continue_choice_index {
    get { return continue_choice_index_; }
    set { continue_choice_index_ = value; }
  }

  public int continue_input_index {
    get { return continue_input_index_; }
    set { continue_input_index_ = value; }
  }

  public int continue_battle_index {
    get { return continue_battle_index_; }
    set { continue_battle_index_ = value; }
  }

  public override bool is_continue_skipping {
    get { return continue_text_index_ > 0; }
  }

  public API.Episode api_episode_data {
    get { return api_episode_data_; }
  }

  public void Initialize(StoryController ctrl) {
    base.Initialize();
    scene_controller_ = ctrl;
    select_list_ = new List<int>();
    input_list_ = new List<InputText>();
    battle_result_list_ = new List<int>();
    continue_text_index_ = 0;
    continue_choice_index_ = 0;
    continue_input_index_ = 0;
    continue_battle_index_ = 0;
  }

  public override IEnumerator SetupCoroutine() {
    yield return StartCoroutine(base.SetupCoroutine());
    // チュートリアル or イベントじゃない && プロローグでもない
    if (!prologue_mode_ && !is_event_story && !is_introduce_story &&
        story_chapter_ > -1 && story_part_ > -1) {
      // Polls once per frame until at least one chapter has arrived, because GetStoryInfo searches
      // that list.
      yield return StartCoroutine(scene_controller_.StoryInfoAPI());
      while (GameSystem.user.story_data.chapters_info_.Count == 0) {
        yield return 0;
      }
      GetStoryInfo();
    }
    // CSログイントロダクション
    if (is_introduce_story) {
      yield return StartCoroutine(scene_controller_.CSLogIntrocudeAPI(story_part_));
      while (scene_controller_.is_busy_cslog_introduce) {
        yield return 0;
      }
    }
    // Runs for every kind of story, after the info and introduction steps, so restored sound and
    // indexes are applied last.
    SetupStoryContinue();
  }

  public override void ChangeScene() {
    base.ChangeScene();
  }

  public override void Final() {
    base.Final();
    if (generate_mat_list_ != null) {
      foreach (var mat in generate_mat_list_) {
        Destroy(mat);
      }
      generate_mat_list_.Clear();
    }
    generate_mat_list_ = null;
    dark_shader_ = null;
    api_episode_data_ = null;
    // The return scenes go back to -1, so the next entry must call SetReturnScene again.
    AppGameData.temporary.is_from_battle_in_story_ = false;
    return_complete_ = -1;
    return_interrupt_ = -1;
  }

  /// <summary>
  /// Finds the chapter whose chapterDisp equals story_chapter_, then the episode whose id equals
  /// story_part_; if either is missing, api_episode_data_ stays null and a warning is logged. Part
  /// 0 passes the guard in SetupCoroutine but is stopped here.
  /// </summary>
  void GetStoryInfo() {
    if (prologue_mode_ || story_chapter_== -1 || story_part_ <= 0) {
      return;
    }
    var steroe_info_chapters = GameSystem.user.story_data.chapters_info_;
    var chapter = steroe_info_chapters.Find((p) => p.chapterDisp == story_chapter_);
    api_episode_data_ = chapter == null ? null : chapter.storys.Find((p) => p.id == story_part_);
    if (api_episode_data_ == null) {
      Debug.LogWarning("存在しない番号です.");
    }
  }

  bool SaveInterrupted(bool in_battle) {
    return _SaveInterrupted(in_battle, true, StoryExternalData.Instance);
  }

  /// <summary>
  /// Fills ext.data with the current position and state and returns whether a bookmark already
  /// existed for this chapter and part before the write. Sound volume is stored as an int percent,
  /// truncated: 0.755 becomes 75.
  /// </summary>
  bool _SaveInterrupted(bool in_battle, bool auto_save, StoryExternalDataBase ext) {
    var data = ext.data;
    var exist = ext.IsExistBookmarkData(story_chapter_, story_part_);
    data.chapter = story_chapter_;
    data.part = story_part_;
    // Both indexes start equal; the section branch below can change currentReadIndex to -1 while
    // backupReadIndex keeps the real position for _SetupStoryContinue.
    data.currentReadIndex = scene_controller_.lua_controller.text_window.current_text_index;
    data.backupReadIndex = scene_controller_.lua_controller.text_window.current_text_index;
    data.currentSectionIndex = scene_controller_.lua_controller.section_index;
    data.battleIndex = continue_battle_index_;
    data.battleMode = in_battle;
    data.inBattle = in_battle;
    data.enabledSection = scene_controller_.lua_controller.is_section_type_story;
    data.bgm.name = sound_manager_.GetPlayingBGMCueName();
    data.bgm.fadeTime = sound_manager_.GetPlayingBGMFadeOut();
    data.bgm.volume= (int)(sound_manager_.GetPlayingBGMVolume() * 100);
    data.me.name = sound_manager_.GetPlayingMECueName();
    data.me.fadeTime = sound_manager_.GetPlayingMEFadeOut();
    data.me.volume = (int)(sound_manager_.GetPlayingMEVolume() * 100);
    data.selectList = select_list_;
    data.inputList = input_list_;
    data.battleResultList = battle_result_list_;
    data.entryEnemyList = AppGameData.temporary.story_battle_enemy_list_;
    data.entryAllyList = quest_members;
    ResourceManager.ResourceCode resource_code = new ResourceManager.ResourceCode();
    // luaVersion is written only when a resource code containing "story/event" is found; otherwise
    // the old value stays in data.
    if (GetResourceCode(resource_code_list.Find(s => s.Contains("story/event")), ref resource_code)) {
      data.luaVersion = resource_code.version;
    }
    // 強制テキストモード（基本バックログ用）
    if (scene_controller_.lua_controller.is_section_type_story) {
      // With forceReadIndex set, resuming uses backupReadIndex - 1 and the saved back log instead
      // of currentReadIndex.
      data.currentReadIndex = -1;
      data.forceReadIndex = true;
      data.backLog = scene_controller_.lua_controller.text_window.back_log.list;
    }
    if (scene_controller_.lua_controller.text_window.seal_story_rate) {
      // data.selectList and data.inputList are the same list objects as select_list_ and
      // input_list_, so clearing them here also empties the manager's own lists.
      data.selectList.Clear();
      data.inputList.Clear();
    }
    // auto_save false lets SaveResumeData finish changing the data before it is written.
    if (auto_save) {
      ext.Save();
    }
    return exist;
  }

  public bool SaveInterrupted() {
    return SaveInterrupted(false);
  }

  /// <summary>
  /// Setting resume_continue_ makes the next SetupStoryContinue restore from saved data when the
  /// story scene is entered again.
  /// </summary>
  public bool SaveInterruptedForBattle() {
    prologue_mode_ = false;
    resume_continue_ = true;
    return SaveInterrupted(true);
  }

  /// <summary>
  /// Fills GurimoireExternalData without saving, then overwrites back log, read index, force flag
  /// and inBattle with StoryExternalData's in-memory values, which this call does not write. In
  /// battle it calls ExchangeData instead of Save.
  /// </summary>
  public bool SaveResumeData(bool in_battle = false) {
    GurimoireExternalData ext = GurimoireExternalData.Instance;
    bool exist = _SaveInterrupted(in_battle, false, ext);
    StoryExternalData story_ext = StoryExternalData.Instance;
    ext.data.backLog = story_ext.data.backLog;
    ext.data.currentReadIndex = story_ext.data.currentReadIndex;
    ext.data.forceReadIndex = story_ext.data.forceReadIndex;
    ext.data.inBattle = story_ext.data.inBattle;
    if (in_battle) {
      ext.ExchangeData();
    }
    else {
      ext.Save();
    }
    return exist;
  }

  /// <summary>
  /// Loads both stores. When resuming, GurimoireExternalData is tried first and StoryExternalData
  /// second, and each is used only if it holds temporary data for the same chapter and part.
  /// </summary>
  void SetupStoryContinue() {
    StoryExternalData ext = StoryExternalData.Instance;
    ext.Load(true);
    GurimoireExternalData ext_g = GurimoireExternalData.Instance;
    ext_g.Load(true);
    // Computed before resume_continue_ is cleared: a special story (chapter >= 1000) entered fresh
    // gets a resume save at once.
    bool save_data = !resume_continue_ && is_special_story;
    if (resume_continue_) {
      if (ext_g.IsExistTemporaryData() && ext_g.data.chapter == story_chapter_ && ext_g.data.part == story_part_) {
        if (ext_g.data.battleMode) {
          Debug.LogWarning("SetupStoryContinue : resume from Battle");
          AppGameData.temporary.is_from_battle_in_story_ = true;
        }
        else {
          Debug.LogWarning("SetupStoryContinue : resume from Loading");
        }
        _SetupStoryContinue(ext_g.data);
      }
      else if (ext.IsExistTemporaryData() && ext.data.chapter == story_chapter_ && ext.data.part == story_part_) {
        if (ext.data.battleMode) {
          Debug.LogWarning("SetupStoryContinue : continue from Battle");
          AppGameData.temporary.is_from_battle_in_story_ = true;
        }
        else {
          Debug.LogWarning("SetupStoryContinue : continue from BookShelf");
        }
        _SetupStoryContinue(ext.data);
      }
      // Cleared even when no matching data was found, so a later entry does not try to resume
      // again.
      resume_continue_ = false;
    }
    // チュートリアル中断はParseの前
    if (is_prologue && !scene_controller_.lua_controller.is_not_user) {
      scene_controller_.lua_controller.text_window.current_text_index = ext.data.currentReadIndex;
    }
    // Story data is kept only for the prologue or an introduction story; every other story clears
    // it here.
    if (!is_prologue && !is_introduce_story) {
      ext.ClearData();
    }
    // ユーザー以外のないじ時には保存しない。
    else if (scene_controller_.lua_controller.is_not_user) {
      ext.ClearData();
    }
    if (save_data) {
      SaveResumeData(false);
    }
    ext_g.BackupData();
    return;
  }

  /// <summary>
  /// Restores the sound, indexes, lists and party from a saved Data. For example, a saved volume of
  /// 80 plays at 0.8 with a fixed 750 fade-in.
  /// </summary>
  void _SetupStoryContinue(Data data) {
    SoundData sound_data = null;
    sound_data = data.bgm;
    if (sound_data.name != string.Empty) {
      Debug.Log("SetupStoryContinue BGM[" + sound_data.name + "]");
      float volume = sound_data.volume * 0.01f;
      sound_manager_.PlayBGM(sound_data.name, 750, sound_data.fadeTime, volume);
    }
    sound_data = data.me;
    if (sound_data.name != string.Empty) {
      Debug.Log("SetupStoryContinue ME[" + sound_data.name + "]");
      float volume = sound_data.volume * 0.01f;
      sound_manager_.PlayME(sound_data.name, 750, sound_data.fadeTime, volume, 0f);
    }
    continue_text_index_ = data.currentReadIndex;
    continue_battle_index_ = data.battleIndex;
    scene_controller_.lua_controller.section_index = data.currentSectionIndex;
    if (data.forceReadIndex) {
      // Steps back one line, clamped at -1: a backupReadIndex of 10 gives 9, and 0 gives -1.
      scene_controller_.lua_controller.text_window.current_text_index = Mathf.Max(-1, data.backupReadIndex - 1);
    }
    if (data.enabledSection) {
      // Section stories resume one text earlier as well: 5 becomes 4, and 0 becomes -1.
      continue_text_index_ = Mathf.Max(-1, continue_text_index_ - 1);
      scene_controller_.lua_controller.text_window.back_log.SetLog(data.backLog);
    }
    AppGameData.temporary.story_battle_enemy_list_ = data.entryEnemyList;
    quest_members = data.entryAllyList;
    select_list_ = data.selectList;
    input_list_ = data.inputList;
    battle_result_list_ = data.battleResultList;
    AppGameData.temporary.last_select_book_data_ = new BookShelf.TemporaryLastBookData(data.chapter, data.part);
  }

  /// <summary>
  /// Each call clones dark_shader_ and records the copy, so Final can destroy it.
  /// </summary>
  public Material CreateMaterial() {
    if (generate_mat_list_ == null) {
      generate_mat_list_ = new List<Material>();
    }
    Material mat = Instantiate(dark_shader_) as Material;
    generate_mat_list_.Add(mat);
    return mat;
  }

  static public int chapter_number {
    get { return story_chapter_; }
  }

  static public int part_number {
    get { return story_part_; }
  }

  static public int return_complete {
    get { return return_complete_; }
  }

  static public int return_interrupt {
    get { return return_interrupt_; }
  }

  /// <summary>
  /// Chapter conventions: 0 is the tutorial book, 999 an introduction, -1000 a special event, and
  /// 1000 or more special. SetTutorialMode uses chapter 1, so is_tutorial_book is false in prologue
  /// mode.
  /// </summary>
  static public bool is_tutorial_book {
    get { return story_chapter_ == 0; }
  }

  static public bool is_introduce_story {
    get { return story_chapter_ == 999; }
  }
  static public bool is_event_story {
    get { return story_chapter_ == event_chapter_number_; }
  }

  static public bool is_special_story {
    get { return story_chapter_ >= 1000; }
  }

  static public void SetStoryNumber(int chapter, int part) {
    SetStoryNumber(chapter, part, false);
  }

  /// <summary>
  /// Selects an ordinary episode and leaves prologue mode; resume_continue decides whether
  /// SetupStoryContinue restores saved progress.
  /// </summary>
  static public void SetStoryNumber(int chapter, int part, bool resume_continue) {
    story_chapter_ = chapter;
    story_part_ = part;
    prologue_mode_ = false;
    resume_continue_ = resume_continue;
    Debug.LogFormat("SetStoryNumber\nchapter:{0}, episode:{1}", story_chapter_, story_part_);
  }

  static public void SetReturnScene(SceneName complete, SceneName interrupt) {
    return_complete_ = (int)complete;
    return_interrupt_ = (int)interrupt;
  }

  /// <summary>
  /// Prologue mode makes SetupCoroutine skip the chapter info fetch and makes SetupStoryContinue
  /// apply the stored read index.
  /// </summary>
  static public void SetTutorialMode() {
    story_chapter_ = 1;
    story_part_ = 1;
    prologue_mode_ = true;
    resume_continue_ = false;
  }

  static public void SetIntroduceStory(int part) {
    story_chapter_ = 999;
    story_part_ = part;
    prologue_mode_ = false;
    resume_continue_ = false;
    Debug.LogFormat("SetIntroduceStory\nepisode:{0}", story_part_);
  }
  static public void SetSpecialEventStory(int part) {
    story_chapter_ = event_chapter_number_;
    story_part_ = part;
    prologue_mode_ = false;
    resume_continue_ = false;
    Debug.LogFormat("SetSpecialEventStory\nepisode:{0}", story_part_);
  }

  static public bool is_prologue {
    get { return prologue_mode_; }
  }

  static public bool is_resume_continue {
    set { resume_continue_ = value; }
    get { return resume_continue_; }
  }

  /// <summary>
  /// Changes only StoryExternalData's in-memory data, without saving; SetupStoryContinue reads it
  /// back in prologue mode.
  /// </summary>
  static public int tutorial_mode_read_index {
    set {
      StoryExternalData ext = StoryExternalData.Instance;
      ext.data.currentReadIndex = value;
      ext.data.forceReadIndex = true;
    }
  }

  /// <summary>
  /// Every get and set calls Load(false) on GurimoireExternalData first, and a set saves at once.
  /// </summary>
  static public List<int> quest_members {
    get {
      GurimoireExternalData.Instance.Load(false);
      return GurimoireExternalData.Instance.data.entryAllyList;
    }
    set {
      GurimoireExternalData.Instance.Load(false);
      GurimoireExternalData.Instance.data.entryAllyList = value;
      GurimoireExternalData.Instance.Save();
    }
  }

  /// <summary>
  /// Recursively removes the story and LuaRoot directories, then deletes the introduce_*, special_*
  /// and story_* files from the install path.
  /// </summary>
  static public void DeleteAllStoryResouceData() {
    string install_path = CRI.BindModule.installTargetPath;
    var install_dir_info = new System.IO.DirectoryInfo(install_path);
    // story
    string story_path = System.IO.Path.Combine(install_path, "story");
    var story_dir_info = new System.IO.DirectoryInfo(story_path);
    if (story_dir_info.Exists) {
      story_dir_info.Delete(true);
    }
    string lua_path = System.IO.Path.Combine(install_path, "LuaRoot");
    var lua_dir_info = new System.IO.DirectoryInfo(lua_path);
    if (lua_dir_info.Exists) {
      lua_dir_info.Delete(true);
    }
    // txt
    foreach (var f in install_dir_info.GetFiles("introduce_*")) {
      f.Delete();
    }
    // txt
    foreach (var f in install_dir_info.GetFiles("special_*")) {
      f.Delete();
    }
    // bin
    foreach (var f in install_dir_info.GetFiles("story_*")) {
      f.Delete();
    }
    {
      // Each file is checked with File.Exists, so one already deleted by the story_* pattern above
      // is skipped.
      var f_path = System.IO.Path.Combine(CRI.BindModule.installTargetPath, "story_temp_main.bin");
      if (System.IO.File.Exists(f_path)) {
        System.IO.File.Delete(f_path);
      }
      f_path = System.IO.Path.Combine(CRI.BindModule.installTargetPath, "story_temp_btl.bin");
      if (System.IO.File.Exists(f_path)) {
        System.IO.File.Delete(f_path);
      }
      f_path = System.IO.Path.Combine(CRI.BindModule.installTargetPath, "story_data");
      if (System.IO.File.Exists(f_path)) {
        System.IO.File.Delete(f_path);
      }
    }
  }
}
} // namespace Story
} // namespace Academy

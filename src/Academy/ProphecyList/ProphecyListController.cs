/*
 * Drives a screen of four prediction lists (current, waiting for an answer, past results and
 * questionnaire results), keeping each one as an encrypted JSON cache on disk and refreshing it
 * from the server. LoadCache reads the four caches. The API coroutines send each cache's stored
 * server time, merge the reply into the cache and save it. The Display methods then sort the
 * cached lists and hand them to a pooled ProphecyListManager. The *_api_data_ fields point at the
 * cache lists themselves, so sorting reorders the cached data in place. InitializeProphecyList
 * must create the manager before any Display, Sort or scroll call runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Academy.Arcana;
using Academy.Common;
using Academy.CsLog;
using Academy.GameData;
using Academy.Header;
using Academy.Popup;
using Academy.Tutorial;
using Academy.UI;
using Academy.Prophecy;
using ProphecyListType = Academy.Common.GameData.ProphecyListType;


using API;

using UnityEngine;
using CRI;

namespace Academy.ProphecyList {

  public class ProphecyListController : SceneControllerBase {

    /// <summary>
    /// Prefab spawned through the object pool in InitializeProphecyList; its ProphecyListManager
    /// component builds and scrolls the rows.
    /// </summary>
    [SerializeField] Transform prophecy_list_manager_prefab_;

    /// <summary>
    /// Sort orders shared by all four lists; every Sort method handles None exactly like
    /// ReleaseDateDesc.
    /// </summary>
    public enum SortType {
      None = 0, 
      TimeLimitDesc, TimeLimitAsc, ReleaseDateDesc, ReleaseDateAsc,
    };

    /// <summary>
    /// Pairs a texture tag with the binder that receives it; Initialize resolves each tag through
    /// TextureList and starts one load coroutine per entry.
    /// </summary>
    [Serializable] struct BinderFile { public string tag_; public SetBinderTexture binder_; }
    [SerializeField] List<BinderFile> binders_;

    [SerializeField] CsLogController cs_log_controller_;
    public CsLogController cs_log_controller { get { return cs_log_controller_; } }

    [SerializeField] public AndroidBackKey android_back_key_;
    [SerializeField] public DecisionButton android_back_button_;

    /// <summary>
    /// Null until InitializeProphecyList spawns it; OnDisable returns it to the pool.
    /// </summary>
    private ProphecyListManager prophecy_list_manager_ = null;
    private PredictionListAPI prediction_api_ = null;
    /// <summary>
    /// Each of these four holds the list last passed to its Display method. When CreateAllList is
    /// the caller, that is the cache's own data list, so sorting these also reorders the cache.
    /// </summary>
    private List<PredictionData> prediction_api_data_ = null;
    private List<AnswerWaitDataList> wait_api_data_ = null;
    private List<OldAnswerDataList> old_api_data_ = null;
    private List<QueAnswerDataList> que_api_data_ = null;
    /// <summary>
    /// Error code for the past-list and board-count requests. It is reset to 0 at the start of each
    /// result check, and a nonzero value leads to an error popup.
    /// </summary>
    private int api_error_code_ = 0;
    /// <summary>
    /// Cap on stored past results. UpdateOldListCache replaces the cache when a reply has at least
    /// this many entries, and trims to this many after a merge.
    /// </summary>
    const int kOldListMax = 30;
    /// <summary>
    /// Server code that the prediction API coroutines treat as a normal empty result rather than an
    /// error.
    /// </summary>
    const int kHasntProphecyErrorCode = 20008;

    /// <summary>
    /// Count per key from the board-count request. It is replaced whole on success and pushed to
    /// the manager by SetBoardData.
    /// </summary>
    private Dictionary<string, int> board_count_dict_ = new Dictionary<string, int>();
    /// <summary>
    /// Ranking passed to every CreateList call. It is only replaced when the ranking request
    /// returns a non-null list, so a failed request keeps the previous one.
    /// </summary>
    private List<PredictionChatBoardRanking.BoardRank> chat_rank_list_ = new List<PredictionChatBoardRanking.BoardRank>();

    /// <summary>
    /// Caches filled by LoadCache, or created empty by the API coroutines when missing. Each keeps
    /// the server time of its last update in cache_unixtime, which is sent back as the request
    /// timestamp.
    /// </summary>
    private ProphecyNowListCacheData now_cache_ = null;
    private ProphecyWaitListCacheData wait_cache_ = null;
    private ProphecyOldListCacheData old_cache_ = null;
    private ProphecyQueListCacheData que_cache_ = null;

    #region text
    private string text_limit_header_ = string.Empty;
    public string text_limit_header { get { return text_limit_header_; } }

    private string text_rest_unit_minute_ = string.Empty;
    public string text_rest_unit_minute { get { return text_rest_unit_minute_; } }

    private string text_rest_unit_hour_ = string.Empty;
    public string text_rest_unit_hour { get { return text_rest_unit_hour_; } }

    private string text_rest_unit_day_ = string.Empty;
    public string text_rest_unit_day { get { return text_rest_unit_day_; } }

    private string text_next_update_odds_fmt_ = string.Empty;
    public string text_next_update_odds_fmt { get { return text_next_update_odds_fmt_; } }
    #endregion
    
    /// <summary>
    /// Starts one texture load per binder, sets the header title, creates the answer-check state
    /// machine as a child object and reads the localized strings. It does not call base.Initialize;
    /// InitializeProphecyList does that later.
    /// </summary>
    public override void Initialize() {
      foreach (var file in binders_) {
        var tex_name = TextureList.GetFileName(file.tag_);
        base.StartCoroutine(file.binder_.LoadTexture(tex_name, p => p.Apply(), null));
      }
      GameSystem.header.PageTitleIdSet(Header.Header.PageTitle.PropecyList);
    
      #region 占い集計チェック generate CheckAnswerStateMachine
      // The guard makes a second Initialize reuse the existing machine instead of adding another
      // child object.
      if (null == answer_state_machine_) {
        var go = new GameObject("CheckAnswerStateMachine");
        answer_state_machine_ = go.AddComponent<CheckAnswerStateMachine>();
        go.transform.SetParent(transform, false);
      }
      #endregion

      #region Text Initialize
      // Read from the text bank once; the getters return empty strings until Initialize has run.
      text_limit_header_ = GameTextBank.GameTextList.GetTable("ProphecyList", "PROPHECYLIST_TEXT_01").text;
      text_rest_unit_minute_ = GameTextBank.GameTextList.GetTable("ProphecyList", "PROPHECYLIST_TEXT_02").text;
      text_rest_unit_hour_ = GameTextBank.GameTextList.GetTable("ProphecyList", "PROPHECYLIST_TEXT_03").text;
      text_rest_unit_day_ = GameTextBank.GameTextList.GetTable("ProphecyList", "PROPHECYLIST_TEXT_04").text;
      text_next_update_odds_fmt_ = GameTextBank.GameTextList.GetTable("Prophecy", "PROPHECY_ODDS_FIXING_FMT").text;
      #endregion
    }
        
    #region 占い集計チェック CheckAnswerStateMachine
    /// <summary>
    /// Stays null until Initialize. While it is null, IsEndAnswerCheck reports the check as
    /// finished.
    /// </summary>
    private CheckAnswerStateMachine answer_state_machine_ = null;
    #endregion

    public void StartAnswerCheck()
    {
    if (null != answer_state_machine_) {
      answer_state_machine_.StartState();
    }
    }
    
    /// <summary>
    /// Returns true when no machine exists, so the wait loops in the API error paths cannot stall
    /// before Initialize.
    /// </summary>
    public bool IsEndAnswerCheck()
    {
    return (null == answer_state_machine_ || answer_state_machine_.IsEnd());
    }

    public void OnEnableScroll()
    {
      prophecy_list_manager_.OnEnableScroll();
    }

    /// <summary>
    /// Builds the list UI. After a short delay it runs the base initialization, creates a pool
    /// named after the concrete class, spawns the manager prefab and initializes it with this
    /// controller. It then resets the scroll, shows every loading icon, raises the background panel
    /// and starts the list music before calling on_end.
    /// </summary>
    public System.Collections.IEnumerator InitializeProphecyList(Action on_end) {
      yield return new WaitForSeconds(0.1f);

      base.Initialize();

      //スクロールリストのプールを準備
      var class_name = GetType().Name;
      // The pool is named with GetType().Name, so a subclass gets a pool under its own name.
      PoolCreate(class_name, gameObject, true);
      var prefab_pool = new PathologicalGames.PrefabPool(prophecy_list_manager_prefab_);
      PrefabPoolCreate(prefab_pool);

      //スクロールリスト
      prophecy_list_manager_ = PoolObjectCreate(prophecy_list_manager_prefab_).GetComponent<ProphecyListManager>();
      prophecy_list_manager_.Initialize(this);

      yield return new WaitForSeconds(0.03f);
      prophecy_list_manager_.ReturnDiplayScroll(-1);
      // Loading icons stay on until each Display method hides the icon for its own list.
      prophecy_list_manager_.SetActiveAllLoadingIcon(true);

      // Paired with the BackOff call in OnDestroy.
      GameSystem.fade_controller.BackOn(FadeController.BackType.kNonePanel, 0, 1, 0.7f, 0);

      GameSystem.header.ResetBackButton();

      AtomAudioPlayer.PlayBGM("BGM_PROPHECY_LIST", true);
      if (null != on_end) {
        on_end();
      }
    }
    #region data remove
    /// <summary>
    /// Drops entries whose time is at or before the cache time. UpdateNowListCache first moves that
    /// time to a positive server time. For example, with server time 1000 an entry with time 1000
    /// is removed and one with 1001 stays.
    /// </summary>
    private void RemoveEndTimeNowListData() {
      if (now_cache_ == null || now_cache_.data == null) {
        return;
      }
      now_cache_.data.RemoveAll(a => a.time <= now_cache_.cache_unixtime);
    }

    /// <summary>
    /// Removes questionnaire entries that can no longer be answered, as decided by
    /// IsRemoveQuestionnaireNow.
    /// </summary>
    private void RemoveQuestionnaireNowListData() {
      if (now_cache_ == null || now_cache_.data == null) {
        return;
      }
      now_cache_.data.RemoveAll(a => IsRemoveQuestionnaireNow(a));
    }

    /// <summary>
    /// Removes each id the server reports as ended; ids not in the cache are ignored.
    /// </summary>
    private void RemoveEndPredictionNowListData(List<int> end_prediction_id) {
      if (now_cache_ == null || now_cache_.data == null || end_prediction_id == null) {
        return;
      }
      foreach (var id in end_prediction_id) {
        now_cache_.data.RemoveAll(a => a.id == id);
      }
    }

    /// <summary>
    /// Non-questionnaire entries are never removed here. A possible count of -1 makes the number of
    /// answer choices the limit: with 3 choices, predictCnt 3 removes the entry, and a missing
    /// answer list removes it at once. Otherwise the possible count is the limit: possible 2 with
    /// predictCnt 2 removes it, and predictCnt 1 keeps it.
    /// </summary>
    private bool IsRemoveQuestionnaireNow(PredictionData data) {
      if (false == ProphecyUtil.IsQuestionnaireProphecyCategory(data.type)) {
        return false;
      }

      if (data.predictionPossibleCnt == -1) {
        return (data.answerlist == null || data.predictCnt >= data.answerlist.Count);
      }
      return data.predictCnt >= data.predictionPossibleCnt;
    }

    /// <summary>
    /// Removes every current entry that now appears in the waiting reply. It returns true only when
    /// something was removed, so the caller saves the current cache only then.
    /// </summary>
    private bool RemoveWaitDataFromNowListData(AnswerWaitData data) {
      if (now_cache_ == null || now_cache_.data == null) {
        return false;
      }
      List<int> remove_id_list = new List<int>();

      if (data.prediction != null) {
        remove_id_list = (from a in data.prediction select a.id).ToList();
      }

      int delete_num = 0;
      if (remove_id_list != null) {
        delete_num = now_cache_.data.RemoveAll(a => remove_id_list.Contains(a.id));
      }
      return (0 != delete_num);
    }

    /// <summary>
    /// Works like the waiting variant, but also collects the questionnaire result ids, so entries
    /// listed in either past list leave the current list.
    /// </summary>
    private bool RemoveOldDataFromNowListData(OldAnswerData data) {
      if (now_cache_ == null || now_cache_.data == null) {
        return false;
      }
      List<int> remove_id_list = new List<int>();

      if (data.prediction != null) {
        remove_id_list = (from a in data.prediction select a.id).ToList();
      }

      if (data.resultQuestion != null) {
        for (int i = 0; i < data.resultQuestion.Count; i++) {
          remove_id_list.Add(data.resultQuestion[i].id);
        }
      }

      int delete_num = 0;
      if (remove_id_list != null) {
        delete_num = now_cache_.data.RemoveAll(a => remove_id_list.Contains(a.id));
      }
      return (0 != delete_num);
    }

    #endregion


    /// <summary>
    /// キャッシュしていたデータを使ってリストを再構築
    /// </summary>
    public void CreateAllList(bool reset_pos) {
      // Each list is redrawn only if its cache exists; reset_pos then returns all four scrolls
      // through ReturnDisplayScrollItem.
      if (now_cache_ != null) {
        DisplayProphecyNowList(now_cache_.data);
      }
      if (wait_cache_ != null) {
        DisplayProphecyWaitList(wait_cache_.data);
      }
      if (old_cache_ != null) {
        DisplayProphecyOldList(old_cache_.data);
      }
      if (que_cache_ != null) {
        DisplayProphecyQueList(que_cache_.data);
      }

      if (reset_pos) {
        ReturnDisplayScrollItem();
      }
    }

    /// <summary>
    /// Loads the four caches in turn, yielding a frame or 0.09 s between them. A missing or
    /// unreadable file is logged and leaves that cache null. The matching API coroutine then starts
    /// a fresh cache and leaves the request timestamp unset. on_end runs after all four loads.
    /// </summary>
    public System.Collections.IEnumerator LoadCache(Action on_end) {
      var wait_time = new WaitForSeconds(0.09f);
      yield return null;

      // Cleared first so that a failed load cannot leave the previous cache in place.
      now_cache_ = null;
      try {
        now_cache_ = FileUtility.DecryptLoadJsonData<ProphecyNowListCacheData>(PathManager.DataProphecyListNowFilePath);
      }
      catch (Exception e) {
        Debug.LogException(e);
      }

      yield return null;

      wait_cache_ = null;
      try {
        wait_cache_ = FileUtility.DecryptLoadJsonData<ProphecyWaitListCacheData>(PathManager.DataProphecyListWaitFilePath);
      }
      catch (Exception e) {
        Debug.LogException(e);
      }

      yield return wait_time;

      old_cache_ = null;
      try {
        old_cache_ = FileUtility.DecryptLoadJsonData<ProphecyOldListCacheData>(PathManager.DataProphecyListOldFilePath);
      }
      catch (Exception e) {
        Debug.LogException(e);
      }

      yield return wait_time;

      que_cache_ = null;

      try {
        que_cache_ = FileUtility.DecryptLoadJsonData<ProphecyQueListCacheData>(PathManager.DataProphecyListQueFilePath);
      }
      catch (Exception e) {
        Debug.LogException(e);
      }

      yield return wait_time;


      if (null != on_end) { on_end(); }
    }

    /// <summary>
    /// Sorts by the saved sort type without reloading, then builds the rows. It reads
    /// now_cache_.cache_unixtime, so now_cache_ must be set whenever prediction_api_data_ is.
    /// </summary>
    public void CreateList() {
      if (prediction_api_data_ == null) {
        return;
      }
      SortPredictionData(AppGameData.temporary.prophecy_list_sort_type, false);
      prophecy_list_manager_.CreateList(prediction_api_data_, now_cache_.cache_unixtime, chat_rank_list_);
    }
    /// <summary>
    /// The waiting, past and questionnaire builders follow the same pattern, each with its own
    /// cache time.
    /// </summary>
    public void WaitCreateList() {
      if (wait_api_data_ == null) {
        return;
      }
      SortWaitPredictionData(AppGameData.temporary.prophecy_list_sort_type, false);
      prophecy_list_manager_.WaitCreateList(wait_api_data_, wait_cache_.cache_unixtime, chat_rank_list_);
    }
    public void OldCreateList() {
      if (old_api_data_ == null) {
        return;
      }
      SortOldPredictionData(AppGameData.temporary.prophecy_list_sort_type, false);
      prophecy_list_manager_.OldCreateList(old_api_data_, old_cache_.cache_unixtime, chat_rank_list_);
    }
    public void QueCreateList() {
      if (que_api_data_ == null) {
        return;
      }
      SortQuePredictionData(AppGameData.temporary.prophecy_list_sort_type, false);
      prophecy_list_manager_.QueCreateList(que_api_data_, que_cache_.cache_unixtime, chat_rank_list_);
    }
    
    /// <summary>
    /// Removes the background panel raised in InitializeProphecyList.
    /// </summary>
    public override void OnDestroy()
    {
    base.OnDestroy();

    GameSystem.fade_controller.BackOff(FadeController.BackType.kNonePanel);
    }

    /// <summary>
    /// Orders the list as questionnaires first, then special predictions, then the rest, sorting
    /// each group separately. For example, [N1, S1, Q1, N2] splits into que [Q1], special [S1] and
    /// normal [N1, N2]. Inserting special at 0 and then que at 0 yields [Q1, S1, N1, N2]. With
    /// is_reload the manager re-sorts its existing rows; CreateList passes false because it
    /// rebuilds them anyway.
    /// </summary>
    public void SortPredictionData(SortType sort_type, bool is_reload = true) {
      if (prediction_api_data_ == null) {
        return;
      }

      //アンケート分離
      var que = prediction_api_data_.FindAll(d => ProphecyUtil.IsQuestionnaireProphecyCategory(d.type));
      //特別占い分離
      var special = new List<PredictionData>();
      special = prediction_api_data_.FindAll(d => ProphecyUtil.IsSpecialProphecyCategory(d.type));
      //通常と別にするため、指定のやつは消しとく
      prediction_api_data_.RemoveAll(d => ProphecyUtil.IsSpecialProphecyCategory(d.type)
        || ProphecyUtil.IsQuestionnaireProphecyCategory(d.type));

      switch (sort_type) {
        case SortType.None:
        case SortType.ReleaseDateDesc:
          prediction_api_data_.Sort(ProphecyListSort.SortNowReleaseDateDesc);
          special.Sort(ProphecyListSort.SortNowReleaseDateDesc);
          que.Sort(ProphecyListSort.SortNowReleaseDateDesc);
          break;
        case SortType.ReleaseDateAsc:
          prediction_api_data_.Sort(ProphecyListSort.SortNowReleaseDateAsc);
          special.Sort(ProphecyListSort.SortNowReleaseDateAsc);
          que.Sort(ProphecyListSort.SortNowReleaseDateAsc);
          break;
        case SortType.TimeLimitDesc:
          prediction_api_data_.Sort(ProphecyListSort.SortNowTimeLimitDesc);
          special.Sort(ProphecyListSort.SortNowTimeLimitDesc);
          que.Sort(ProphecyListSort.SortNowTimeLimitDesc);
          break;
        case SortType.TimeLimitAsc:
          prediction_api_data_.Sort(ProphecyListSort.SortNowTimeLimitAsc);
          special.Sort(ProphecyListSort.SortNowTimeLimitAsc);
          que.Sort(ProphecyListSort.SortNowTimeLimitAsc);
          break;
      }
      prediction_api_data_.InsertRange(0, special);
      // Questionnaires are inserted last so they end up ahead of the special group.
      prediction_api_data_.InsertRange(0, que);

      if (is_reload) {
        prophecy_list_manager_.ProphecySortData(prediction_api_data_, now_cache_.cache_unixtime);
      }
    }


    /// <summary>
    /// Same grouping and final order as SortPredictionData, using the waiting-list comparers.
    /// </summary>
    public void SortWaitPredictionData(SortType sort_type, bool is_reload = true) {
      if (wait_api_data_ == null) {
        return;
      }

      //アンケート分離
      var que = wait_api_data_.FindAll(d => ProphecyUtil.IsQuestionnaireProphecyCategory(d.type));
      //特別占い分離
      var special = new List<AnswerWaitDataList>();
      special = wait_api_data_.FindAll(d => ProphecyUtil.IsSpecialProphecyCategory(d.type));
      //通常と別にするため、指定のやつは消しとく
      wait_api_data_.RemoveAll(d => ProphecyUtil.IsSpecialProphecyCategory(d.type)
        || ProphecyUtil.IsQuestionnaireProphecyCategory(d.type));

      switch (sort_type) {
        case SortType.None:
        case SortType.ReleaseDateDesc:
          wait_api_data_.Sort(ProphecyListSort.SortWaitReleaseDateDesc);
          special.Sort(ProphecyListSort.SortWaitReleaseDateDesc);
          que.Sort(ProphecyListSort.SortWaitReleaseDateDesc);
          break;
        case SortType.ReleaseDateAsc:
          wait_api_data_.Sort(ProphecyListSort.SortWaitReleaseDateAsc);
          special.Sort(ProphecyListSort.SortWaitReleaseDateAsc);
          que.Sort(ProphecyListSort.SortWaitReleaseDateAsc);
          break;
        case SortType.TimeLimitDesc:
          wait_api_data_.Sort(ProphecyListSort.SortWaitTimeLimitDesc);
          special.Sort(ProphecyListSort.SortWaitTimeLimitDesc);
          que.Sort(ProphecyListSort.SortWaitTimeLimitDesc);
          break;
        case SortType.TimeLimitAsc:
          wait_api_data_.Sort(ProphecyListSort.SortWaitTimeLimitAsc);
          special.Sort(ProphecyListSort.SortWaitTimeLimitAsc);
          que.Sort(ProphecyListSort.SortWaitTimeLimitAsc);
          break;
      }
      wait_api_data_.InsertRange(0, special);
      wait_api_data_.InsertRange(0, que);

      if (is_reload) {
        prophecy_list_manager_.WaitProphecySortData(wait_api_data_, wait_cache_.cache_unixtime);
      }
    }

    /// <summary>
    /// Same grouping as SortPredictionData, except that the time-limit orders sort the
    /// questionnaire group by end date.
    /// </summary>
    public void SortOldPredictionData(SortType sort_type, bool is_reload = true) {
      if (old_api_data_ == null) {
        return;
      }

      //アンケート分離
      var que = old_api_data_.FindAll(d => ProphecyUtil.IsQuestionnaireProphecyCategory(d.type));
      //特別占い分離
      var special = new List<OldAnswerDataList>();
      special = old_api_data_.FindAll(d => ProphecyUtil.IsSpecialProphecyCategory(d.type));
      //通常と別にするため、指定のやつは消しとく
      old_api_data_.RemoveAll(d => ProphecyUtil.IsSpecialProphecyCategory(d.type)
        || ProphecyUtil.IsQuestionnaireProphecyCategory(d.type));

      switch (sort_type) {
        case SortType.None:
        case SortType.ReleaseDateDesc:
          old_api_data_.Sort(ProphecyListSort.SortOldReleaseDateDesc);
          special.Sort(ProphecyListSort.SortOldReleaseDateDesc);
          que.Sort(ProphecyListSort.SortOldReleaseDateDesc);
          break;
        case SortType.ReleaseDateAsc:
          old_api_data_.Sort(ProphecyListSort.SortOldReleaseDateAsc);
          special.Sort(ProphecyListSort.SortOldReleaseDateAsc);
          que.Sort(ProphecyListSort.SortOldReleaseDateAsc);
          break;
        case SortType.TimeLimitDesc:
          old_api_data_.Sort(ProphecyListSort.SortOldTimeLimitDesc);
          special.Sort(ProphecyListSort.SortOldTimeLimitDesc);
          que.Sort(ProphecyListSort.SortOldEndDateDesc);
          break;
        case SortType.TimeLimitAsc:
          old_api_data_.Sort(ProphecyListSort.SortOldTimeLimitAsc);
          special.Sort(ProphecyListSort.SortOldTimeLimitAsc);
          que.Sort(ProphecyListSort.SortOldEndDateAsc);
          break;
      }
      old_api_data_.InsertRange(0, special);
      old_api_data_.InsertRange(0, que);

      if (is_reload) {
        prophecy_list_manager_.OldProphecySortData(old_api_data_, old_cache_.cache_unixtime);
      }
    }

    /// <summary>
    /// The questionnaire list is not split into groups; its time-limit orders sort by end date.
    /// </summary>
    public void SortQuePredictionData(SortType sort_type, bool is_reload = true) {
      if (que_api_data_ == null) {
        return;
      }
      switch (sort_type) {
        case SortType.None:
        case SortType.ReleaseDateDesc:
          que_api_data_.Sort(ProphecyListSort.SortQueReleaseDateDesc);
          break;
        case SortType.ReleaseDateAsc:
          que_api_data_.Sort(ProphecyListSort.SortQueReleaseDateAsc);
          break;
        case SortType.TimeLimitDesc:
          que_api_data_.Sort(ProphecyListSort.SortQueEndDateDesc);
          break;
        case SortType.TimeLimitAsc:
          que_api_data_.Sort(ProphecyListSort.SortQueEndDateAsc);
          break;
      }

      if (is_reload) {
        prophecy_list_manager_.QueProphecySortData(que_api_data_, que_cache_.cache_unixtime);
      }
    }

    /// <summary>
    /// Button handler for the popup of non-retryable errors; whichever button is pressed, it asks
    /// the scene manager for scene 4.
    /// </summary>
    private void ErrorPopButton(int flag) {
      GameSystem.scene_manager.NextScene(4, true, true, null);
    }

    /// <summary>
    /// Requests current predictions with the cached server time, then merges the reply through
    /// UpdateNowListCache. Codes accepted by IsIgnoreErrorCode restart this coroutine with the same
    /// on_end and end this run. Any other code except the no-prediction one waits for open popups
    /// and the answer check, then shows a popup. For -1 the popup offers a retry that restarts the
    /// coroutine; other codes leave the scene. on_end is not called on error paths.
    /// </summary>
    public System.Collections.IEnumerator PredictionApi(Action on_end) {
      prediction_api_ = new PredictionListAPI(this);

      // 投稿データを作成
      var post_data = new PredictionListPost();

      // Without a cache, the request keeps its default timestamp and a new empty cache is created
      // to merge into.
      if (now_cache_ != null) {

        // 端末のタイムスタンプ
        post_data.timeStamp = now_cache_.cache_unixtime;
      }
      else {
        // キャッシュがなければ、作成
        now_cache_ = new ProphecyNowListCacheData();
      }

      if (now_cache_.data == null) {
        now_cache_.data = new List<PredictionData>();
      }

      // 投稿データを設定
      prediction_api_.SetPostParam(post_data);

      // API通信を開始
      GameSystem.scene_manager.ActiveLoadingIcon(true);
      yield return StartCoroutine(prediction_api_.RequestToPost());

      GameSystem.scene_manager.ActiveLoadingIcon(false);

      int error_code = prediction_api_.GetErrorCode();
      int api_error_code = 0;

      if (ErrorCodeList.IsIgnoreErrorCode(error_code)) {
        StartCoroutine(PredictionApi(on_end));
        yield break;
      }
      if (error_code != kHasntProphecyErrorCode) {
        api_error_code = error_code;
      }
      //ポップアップ出してたら終わるの待つ（アンケート包含ログインボーナスでアンケート出しの対策）
      if (api_error_code != 0) {
        while (GameSystem.popup_manager.AnyPopupIsActive()) {
          yield return null;
        }

        while (!IsEndAnswerCheck()) {
          yield return null;
        }

        if (api_error_code == -1) {
          ErrorCodeList.ErrorCodePopup(api_error_code, 550, a => {
            StartCoroutine(PredictionApi(on_end));
          }, null);
        }
        else {
          ErrorCodeList.ErrorCodePopup(api_error_code, 550, ErrorPopButton);
        }
        yield break;
      }

      // The server time from the reply becomes the new cache time inside the merge.
      UpdateNowListCache(prediction_api_.GetPredictionData(), prediction_api_.GetEndPredictionIds(), prediction_api_.data.serverTime);

      if (null != on_end) { on_end(); }
    }
    /// <summary>
    /// Merges a reply into the current cache and saves it; the cache time before the call decides
    /// the mode. If that time is 0 or below, the reply replaces the cache. Otherwise expired
    /// entries go, matching ids are updated in place and new ids are appended. For example, cache
    /// [1, 2] with reply [2, 3] gives [1, 2, 3] with entry 2 refreshed. Ended ids and finished
    /// questionnaires are removed afterwards, and a null reply only applies these removals.
    /// </summary>
    private void UpdateNowListCache(List<PredictionData> update_data_list, List<int> end_prediction_id, long timestamp) {
      //キャッシュタイムスタンプ一時保存
      var old_unixtime = now_cache_.cache_unixtime;
      //タイムスタンプを更新していたら、値をキャッシュにセット
      if (0 < timestamp) {
        // A reply without a positive server time keeps the old cache time.
        now_cache_.cache_unixtime = timestamp;
      }


      if (0 >= old_unixtime && update_data_list != null) {
        // First fill: there is no merge and no expiry pass; only finished questionnaires are
        // dropped.
        now_cache_.data = update_data_list;
        RemoveQuestionnaireNowListData();
        SaveNowCacheData();
        return;
      }
      //期間でキャッシュしてる奴の削除
      RemoveEndTimeNowListData();
      if (update_data_list == null) {
        RemoveEndPredictionNowListData(end_prediction_id);
        RemoveQuestionnaireNowListData();
        SaveNowCacheData();
        return;
      }

      List<int> id_list = new List<int>();
      for (int i = 0; i < update_data_list.Count; i++) {
        id_list.Add(update_data_list[i].id);
      }

      //idで一致かつキャッシュ上にある部分
      List<PredictionData> tmp_list = (from a in now_cache_.data
                                       where id_list.Contains(a.id)
                                       select a).ToList();

      if (tmp_list != null) {
        for (int i = 0; i < tmp_list.Count; i++) {
          // Matched entries are removed from update_data_list, so only unseen ids remain for the
          // append loop below. The cached object stays in the list, and only the fields listed
          // here are copied from the reply.
          var data = update_data_list.Find(a => a.id == tmp_list[i].id);
          if (data == null) {
            continue;
          }
          update_data_list.Remove(data);

          tmp_list[i].id = data.id;
          tmp_list[i].newFlag = data.newFlag;
          tmp_list[i].type = data.type;
          tmp_list[i].time = data.time;
          tmp_list[i].head = data.head;
          tmp_list[i].detail = data.detail;
          tmp_list[i].releaseDate = data.releaseDate;
          tmp_list[i].tweetId = data.tweetId;
          tmp_list[i].odsFixingTime = data.odsFixingTime;
          tmp_list[i].onceAnswerFlag = data.onceAnswerFlag;
          tmp_list[i].answerlist = data.answerlist;
          tmp_list[i].enemy = data.enemy;
          tmp_list[i].predictionPossibleCnt = data.predictionPossibleCnt;
          tmp_list[i].predictionOverlapCnt = data.predictionOverlapCnt;
          tmp_list[i].predictCnt = data.predictCnt;
          tmp_list[i].confidenceFlag = data.confidenceFlag;
          tmp_list[i].isEditJan = data.isEditJan;
          tmp_list[i].questionEndDate = data.questionEndDate;
          tmp_list[i].odsUpdateTime = data.odsUpdateTime;
          tmp_list[i].isComic = data.isComic;
          tmp_list[i].showBoard = data.showBoard;
        }
      }

      // Remaining new ids are appended at the end; the display order comes from sorting later.
      for (int i = 0; i < update_data_list.Count; i++) {
        now_cache_.data.Add(update_data_list[i]);
      }

      RemoveEndPredictionNowListData(end_prediction_id);
      RemoveQuestionnaireNowListData();
      SaveNowCacheData();
    }

    /// <summary>
    /// prophecy_list_manager_で画面リストを作成します
    /// </summary>    
    public void DisplayProphecyNowList(List<PredictionData> data) {
      // A null or empty list shows the no-prediction text. The list is then stored and built, and
      // this list's loading icon is hidden.
      bool is_empty = !(data != null && data.Count > 0);
      prophecy_list_manager_.NonProphecyTextActive(ProphecyListType.Normal, is_empty);

      prediction_api_data_ = data;
      CreateList();

      prophecy_list_manager_.SetActiveLoadingIcon(ProphecyListType.Normal, false);
    }


    /// <summary>
    /// Same request and error flow as PredictionApi, for the waiting list. A reply without data
    /// ends with on_end and no cache change. After the merge, entries that are now waiting are
    /// dropped from the current cache, which is saved only if something was removed.
    /// </summary>
    public System.Collections.IEnumerator PredictionWaitApi(Action on_end) {
      var prediction_wait_api = new PredictionWaitList(this);

      // 投稿データを作成
      var post_data = new PredictionWaitListPost();

      if (wait_cache_ != null) {
        // 端末のタイムスタンプ
        post_data.timeStamp = wait_cache_.cache_unixtime;
      }
      else {
        // キャッシュがなければ、作成
        wait_cache_ = new ProphecyWaitListCacheData();
      }

      if (wait_cache_.data == null) {
        wait_cache_.data = new List<AnswerWaitDataList>();
      }

      // 投稿データを設定
      prediction_wait_api.SetPostParam(post_data);

      // API通信を開始
      GameSystem.scene_manager.ActiveLoadingIcon(true);
      yield return StartCoroutine(prediction_wait_api.RequestToPost());

      GameSystem.scene_manager.ActiveLoadingIcon(false);

      int error_code = prediction_wait_api.GetErrorCode();
      int api_error_code = 0;

      if (ErrorCodeList.IsIgnoreErrorCode(error_code)) {
        StartCoroutine(PredictionWaitApi(on_end));
        yield break;
      }
      if (error_code != kHasntProphecyErrorCode) {
        api_error_code = error_code;
      }
      //ポップアップ出してたら終わるの待つ（アンケート包含ログインボーナスでアンケート出しの対策）
      if (api_error_code != 0) {
        while (GameSystem.popup_manager.AnyPopupIsActive()) {
          yield return null;
        }

        while (!IsEndAnswerCheck()) {
          yield return null;
        }

        if (api_error_code == -1) {
          ErrorCodeList.ErrorCodePopup(api_error_code, 550, a => {
            StartCoroutine(PredictionWaitApi(on_end));
          }, null);
        }
        else {
          ErrorCodeList.ErrorCodePopup(api_error_code, 550, ErrorPopButton);
        }
        yield break;
      }

      if (prediction_wait_api.data == null) {
        if (null != on_end) { on_end(); }
        yield break;
      }
      // A missing prediction list becomes empty so that the merge below is not given null.
      if (prediction_wait_api.data != null && prediction_wait_api.data.prediction == null) {
        prediction_wait_api.data.prediction = new List<AnswerWaitDataList>();
      }
      UpdateWaitListCache(prediction_wait_api.data.prediction, prediction_wait_api.data.requestTimeIds, prediction_wait_api.data.serverTime);
      if (RemoveWaitDataFromNowListData(prediction_wait_api.data)) {
        SaveNowCacheData();
      }

      if (null != on_end) { on_end(); }
    }

    /// <summary>
    /// Fetches the chat board ranking without titles. The error code is not checked: the ranking is
    /// replaced only when the reply has one, and on_end is called in every case.
    /// </summary>
    public System.Collections.IEnumerator GetPredictionChatBoardRankingAPI(Action on_end) {
      var api = new GetPredictionChatBoardRankingAPI(this);

      // 投稿データを作成
      var post_data = new GetPredictionChatBoardRankingAPI.PostParam();
      post_data.isGetTitle = false;

      // 投稿データを設定
      api.SetPostParam(post_data);

      GameSystem.scene_manager.ActiveLoadingIcon(true);

      // APIを使ってランキング情報取得
      yield return StartCoroutine(api.RequestToPost());

      GameSystem.scene_manager.ActiveLoadingIcon(false);

      if (api.data != null && api.data.boardRanking != null) {
        chat_rank_list_ = api.data.boardRanking;
      }

      if (null != on_end) { on_end(); }
    }


    /// <summary>
    /// Merges the waiting cache like UpdateNowListCache, but uses explicit delete ids instead of an
    /// expiry pass. A cache time of 0 or below lets the reply replace the cache. Otherwise the
    /// listed ids are removed, matching ids are updated in place and new ids are appended before
    /// saving.
    /// </summary>
    private void UpdateWaitListCache(List<AnswerWaitDataList> update_data_list, List<int> delete_id_list, long timestamp) {
      //キャッシュタイムスタンプ一時保存
      var old_unixtime = wait_cache_.cache_unixtime;
      //タイムスタンプを更新していたら、値をキャッシュにセット
      if (0 < timestamp) {
        wait_cache_.cache_unixtime = timestamp;
      }

      if (0 >= old_unixtime && update_data_list != null) {
        wait_cache_.data = update_data_list;
        SaveWaitCacheData();
        return;
      }

      //期限切れの占いを消す
      if (delete_id_list != null && 0 < delete_id_list.Count) {
        wait_cache_.data.RemoveAll(a => delete_id_list.Contains(a.id));
      }

      // With no new entries and no deletions, the cache is saved with only its time changed.
      if (update_data_list == null || 0 >= update_data_list.Count) {
        if (delete_id_list == null || 0 >= delete_id_list.Count) {
          SaveWaitCacheData();
          return;
        }
      }
      List<int> id_list = new List<int>();
      for (int i = 0; i < update_data_list.Count; i++) {
        id_list.Add(update_data_list[i].id);
      }

      //idで一致かつキャッシュ上にある部分
      List<AnswerWaitDataList> tmp_list = (from a in wait_cache_.data
                                           where id_list.Contains(a.id)
                                           select a).ToList();
      if (tmp_list != null) {
        for (int i = 0; i < tmp_list.Count; i++) {
          var data = update_data_list.Find(a => a.id == tmp_list[i].id);
          if (data == null) {
            continue;
          }
          update_data_list.Remove(data);

          tmp_list[i].id = data.id;
          tmp_list[i].type = data.type;
          tmp_list[i].head = data.head;
          tmp_list[i].detail = data.detail;
          tmp_list[i].releaseDate = data.releaseDate;
          tmp_list[i].answerlist = data.answerlist;
          tmp_list[i].enemy = data.enemy;
          tmp_list[i].predictionPossibleCnt = data.predictionPossibleCnt;
          tmp_list[i].predictionOverlapCnt = data.predictionOverlapCnt;
          tmp_list[i].endDate = data.endDate;
          tmp_list[i].predictCnt = data.predictCnt;
          tmp_list[i].confidenceFlag = data.confidenceFlag;
          tmp_list[i].isEditJan = data.isEditJan;
          tmp_list[i].isComic = data.isComic;
          tmp_list[i].showBoard = data.showBoard;
        }
      }

      for (int i = 0; i < update_data_list.Count; i++) {
        wait_cache_.data.Add(update_data_list[i]);
      }

      SaveWaitCacheData();
    }

    /// <summary>
    /// prophecy_list_manager_で画面リストを作成します
    /// </summary>    
    public void DisplayProphecyWaitList(List<AnswerWaitDataList> data) {
      bool is_empty = !(data != null && data.Count > 0);
      prophecy_list_manager_.NonProphecyTextActive(ProphecyListType.Wait, is_empty);

      wait_api_data_ = data;
      WaitCreateList();

      prophecy_list_manager_.SetActiveLoadingIcon(ProphecyListType.Wait, false);
    }

    /// <summary>
    /// Requests past results and questionnaire results in one call. The two caches share one
    /// timestamp, which is sent only when both caches exist with equal times. Otherwise both are
    /// recreated empty so the reply fills them from scratch. For example, an old time of 500 and a
    /// questionnaire time of 480 reset both, and the timestamp stays at its default.
    /// </summary>
    public System.Collections.IEnumerator PredictionOldApi(Action on_end) {
      var prophecy_old_api = new OldProphecyListAPI(this);

      // 投稿データを作成
      var post_data = new OldProphecyListPost();
      if (old_cache_ != null && que_cache_ != null) {
        if (old_cache_.cache_unixtime == que_cache_.cache_unixtime) {
          // 端末のタイムスタンプ
          post_data.timeStamp = old_cache_.cache_unixtime;
        }
        else {
          old_cache_ = new ProphecyOldListCacheData();
          que_cache_ = new ProphecyQueListCacheData();
        }
      }
      else {
        old_cache_ = new ProphecyOldListCacheData();
        que_cache_ = new ProphecyQueListCacheData();
      }

      if (old_cache_.data == null) {
        old_cache_.data = new List<OldAnswerDataList>();
      }

      if (que_cache_.data == null) {
        que_cache_.data = new List<QueAnswerDataList>();
      }
      // 投稿データを設定
      prophecy_old_api.SetPostParam(post_data);

      // API通信を開始
      GameSystem.scene_manager.ActiveLoadingIcon(true);
      yield return StartCoroutine(prophecy_old_api.RequestToPost());

      GameSystem.scene_manager.ActiveLoadingIcon(false);

      int error_code = prophecy_old_api.GetErrorCode();
      api_error_code_ = 0;

      // Code 0 hides both no-result texts, the no-prediction code leaves them as they were, and
      // retryable codes restart the coroutine. For any other code, a reply without data shows both
      // texts and raises the error. An empty prediction list shows both texts without an error,
      // and anything else raises the error.
      if (error_code == 0) {
        //非表示
        prophecy_list_manager_.NonProphecyTextActive(ProphecyListType.Old, false);
        //非表示
        prophecy_list_manager_.NonProphecyTextActive(ProphecyListType.Questionnaire, false);
      }
      else if (error_code == kHasntProphecyErrorCode) {
        //占い０件("登録された過去の占いはありません");
      }
      else if (ErrorCodeList.IsIgnoreErrorCode(error_code)) {
        StartCoroutine(PredictionOldApi(on_end));
        yield break;
      }
      else {
        //"占い履歴取得処理でエラー件数発生";
        if (prophecy_old_api.data == null) {
          //errorログ
          prophecy_list_manager_.NonProphecyTextActive(ProphecyListType.Old, true);
          prophecy_list_manager_.NonProphecyTextActive(ProphecyListType.Questionnaire, true);
          api_error_code_ = error_code;
        }
        else if (prophecy_old_api.data.prediction == null || prophecy_old_api.data.prediction.Count <= 0) {
          prophecy_list_manager_.NonProphecyTextActive(ProphecyListType.Old, true);
          prophecy_list_manager_.NonProphecyTextActive(ProphecyListType.Questionnaire, true);
        }
        else if (api_error_code_ == 0) {
          api_error_code_ = error_code;
        }
      }


      //ポップアップ出してたら終わるの待つ（アンケート包含ログインボーナスでアンケート出しの対策）
      if (api_error_code_ != 0) {
        while (GameSystem.popup_manager.AnyPopupIsActive()) {
          yield return null;
        }

        while (!IsEndAnswerCheck()) {
          yield return null;
        }

        if (api_error_code_ == -1) {
          ErrorCodeList.ErrorCodePopup(api_error_code_, 550, a => {
            StartCoroutine(PredictionOldApi(on_end));
          }, null);
        }
        else {
          ErrorCodeList.ErrorCodePopup(api_error_code_, 550, ErrorPopButton);
        }
        yield break;
      }

      // Null lists become empty so both merges receive a list.
      if (prophecy_old_api.data != null && prophecy_old_api.data.prediction == null) {
        prophecy_old_api.data.prediction = new List<OldAnswerDataList>();
      }
      if (prophecy_old_api.data != null && prophecy_old_api.data.resultQuestion == null) {
        prophecy_old_api.data.resultQuestion = new List<QueAnswerDataList>();
      }

      // Both caches take the same server time, keeping their timestamps equal for the next
      // request.
      UpdateOldListCache(prophecy_old_api.data.prediction, prophecy_old_api.data.serverTime);
      UpdateQueListCache(prophecy_old_api.data.resultQuestion, prophecy_old_api.data.serverTime);

      // Entries now in either past list leave the current cache, which is saved only when
      // something was removed.
      if (RemoveOldDataFromNowListData(prophecy_old_api.data)) {
        SaveNowCacheData();
      }

      if (null != on_end) { on_end(); }
    }

    /// <summary>
    /// Fetches counts for a set of question ids. Null or empty ids end at once with on_end.
    /// Duplicates are sent once, in first-seen order, so [5, 7, 5] becomes "5,7". Error handling
    /// follows PredictionOldApi. On success the dictionary from the reply replaces
    /// board_count_dict_, and SetBoardData has to be called to show it.
    /// </summary>
    public System.Collections.IEnumerator BoardGetQuestionBoardCountAPI(List<int> ids, Action on_end) {
      var board_api = new BoardGetQuestionBoardCountAPI(this);
      var post_data = new BoardGetQuestionBoardCountAPI.PostData();

      if (ids == null || ids.Count == 0) {
        if (null != on_end) { on_end(); }
        yield break;
      }

      List<int> add_ids = new List<int>();
      string questionIds = string.Empty;
      for (int i = 0; i < ids.Count; i++) {
        if (add_ids.Contains(ids[i])) {
          continue;
        }
        add_ids.Add(ids[i]);
        if (!string.IsNullOrEmpty(questionIds)) {
          questionIds += ",";
        }
        questionIds += ids[i].ToString();
      }
      post_data.questionIds = questionIds;

      // 投稿データを設定
      board_api.SetPostParam(post_data);

      // API通信を開始
      GameSystem.scene_manager.ActiveLoadingIcon(true);
      yield return StartCoroutine(board_api.RequestToPost());

      GameSystem.scene_manager.ActiveLoadingIcon(false);

      int error_code = board_api.GetErrorCode();
      api_error_code_ = 0;

      if (error_code == 0) {
      }
      else if (ErrorCodeList.IsIgnoreErrorCode(error_code)) {
        StartCoroutine(BoardGetQuestionBoardCountAPI(ids, on_end));
        yield break;
      }
      else {
        if (api_error_code_ == 0) {
          api_error_code_ = error_code;
        }
      }


      //ポップアップ出してたら終わるの待つ（アンケート包含ログインボーナスでアンケート出しの対策）
      if (api_error_code_ != 0) {
        while (GameSystem.popup_manager.AnyPopupIsActive()) {
          yield return null;
        }

        while (!IsEndAnswerCheck()) {
          yield return null;
        }

        if (api_error_code_ == -1) {
          ErrorCodeList.ErrorCodePopup(api_error_code_, 550, a => {
            StartCoroutine(BoardGetQuestionBoardCountAPI(ids, on_end));
          }, null);
        }
        else {
          ErrorCodeList.ErrorCodePopup(api_error_code_, 550, ErrorPopButton);
        }
        yield break;
      }

      if (board_api.data != null) {
        board_count_dict_ = board_api.data.count;
      }

      if (null != on_end) { on_end(); }
    }

    /// <summary>
    /// Collects ids from all four caches in the order current, waiting, past, questionnaire. The
    /// same id can appear more than once; the board-count request drops repeats.
    /// </summary>
    public List<int> GetProphecyIds() {
      List<int> ids = new List<int>();

      if (now_cache_ != null && now_cache_.data != null) {
        foreach (var d in now_cache_.data) {
          ids.Add(d.id);
        }
      }
      if (wait_cache_ != null && wait_cache_.data != null) {
        foreach (var d in wait_cache_.data) {
          ids.Add(d.id);
        }
      }
      if (old_cache_ != null && old_cache_.data != null) {
        foreach (var d in old_cache_.data) {
          ids.Add(d.id);
        }
      }
      if (que_cache_ != null && que_cache_.data != null) {
        foreach (var d in que_cache_.data) {
          ids.Add(d.id);
        }
      }
      return ids;
    }

    /// <summary>
    /// Merges past results. A cache time of 0 or below lets the reply replace the cache. An empty
    /// reply returns without saving, so a new cache time stays only in memory. A reply of 30 or
    /// more entries replaces the cache. Otherwise matching ids are updated in place, new ones are
    /// appended and the cache is trimmed to 30.
    /// </summary>
    private void UpdateOldListCache(List<OldAnswerDataList> update_data_list, long timestamp) {

      //キャッシュタイムスタンプ一時保存
      var old_unixtime = old_cache_.cache_unixtime;
      //タイムスタンプを更新していたら、値をキャッシュにセット
      if (0 < timestamp) {
        old_cache_.cache_unixtime = timestamp;
      }

      if (0 >= old_unixtime && update_data_list != null) {
        old_cache_.data = update_data_list;
        SaveOldCacheData();
        return;
      }

      if (update_data_list == null || 0 >= update_data_list.Count) {
        Debug.Log("dont update OldListCache");
        return;
      }

      if (kOldListMax <= update_data_list.Count) {
        //今回保存数以上の場合、直に置き換える。
        old_cache_.data = update_data_list;
        SaveOldCacheData();
        return;
      }

      List<int> id_list = new List<int>();
      for (int i = 0; i < update_data_list.Count; i++) {
        id_list.Add(update_data_list[i].id);
      }

      //idで一致かつキャッシュ上にある部分
      List<OldAnswerDataList> tmp_list = (from a in old_cache_.data
                                          where id_list.Contains(a.id)
                                          select a).ToList();
      if (tmp_list != null) {
        for (int i = 0; i < tmp_list.Count; i++) {
          var data = update_data_list.Find(a => a.id == tmp_list[i].id);
          if (data == null) {
            continue;
          }
          update_data_list.Remove(data);

          tmp_list[i].id = data.id;
          tmp_list[i].type = data.type;
          tmp_list[i].head = data.head;
          tmp_list[i].detail = data.detail;
          tmp_list[i].releaseDate = data.releaseDate;
          tmp_list[i].answerList = data.answerList;
          tmp_list[i].predictionPossibleCnt = data.predictionPossibleCnt;
          tmp_list[i].predictionOverlapCnt = data.predictionOverlapCnt;
          tmp_list[i].answerId = data.answerId;
          tmp_list[i].openAnswerDate = data.openAnswerDate;
          tmp_list[i].questionEndDate = data.questionEndDate;
          tmp_list[i].predictCnt = data.predictCnt;
          tmp_list[i].confidenceFlag = data.confidenceFlag;
          tmp_list[i].isEditJan = data.isEditJan;
          tmp_list[i].isComic = data.isComic;
          tmp_list[i].showBoard = data.showBoard;
        }
      }

      // After the append, a cache above 30 entries is sorted newest first and cut to 30. The sort
      // key is questionEndDate for questionnaires and openAnswerDate otherwise, compared as text.
      // For example, 28 cached plus 5 new gives 33, and the 3 oldest are dropped. This relies on
      // the date strings sorting chronologically as text.
      for (int i = 0; i < update_data_list.Count; i++) {
        old_cache_.data.Add(update_data_list[i]);
      }

      //保存前に、もし上限値を超えていたら古い日付の物を削除。
      if (kOldListMax < old_cache_.data.Count) {
        //占い日で降順
        old_cache_.data.Sort((a, b) => string.Compare(ProphecyUtil.IsQuestionnaireProphecyCategory(b.type) ? b.questionEndDate : b.openAnswerDate, ProphecyUtil.IsQuestionnaireProphecyCategory(a.type) ? a.questionEndDate : a.openAnswerDate));
        //30件に絞る
        old_cache_.data = (from a in old_cache_.data select a).Take(kOldListMax).ToList();
      }

      SaveOldCacheData();
    }

    /// <summary>
    /// Merges questionnaire results like UpdateOldListCache, without the size cap. On the merge
    /// path, entries whose end date cannot be parsed or is at or before the server time are removed
    /// before saving. For example, server time 1000 drops an entry ending at 1000.
    /// </summary>
    public void UpdateQueListCache(List<QueAnswerDataList> update_data_list, long timestamp) {

      //キャッシュタイムスタンプ一時保存
      var old_unixtime = que_cache_.cache_unixtime;
      //タイムスタンプを更新していたら、値をキャッシュにセット
      if (0 < timestamp) {
        que_cache_.cache_unixtime = timestamp;
      }

      if (0 >= old_unixtime && update_data_list != null) {
        que_cache_.data = update_data_list;

        SaveQueCacheData();
        return;
      }

      if (update_data_list == null || 0 >= update_data_list.Count) {
        Debug.Log("dont update QueListCache");
        return;
      }

      List<int> id_list = new List<int>();
      for (int i = 0; i < update_data_list.Count; i++) {
        id_list.Add(update_data_list[i].id);
      }

      //idで一致かつキャッシュ上にある部分
      List<QueAnswerDataList> tmp_list = (from a in que_cache_.data
                                          where id_list.Contains(a.id)
                                          select a).ToList();
      if (tmp_list != null) {
        for (int i = 0; i < tmp_list.Count; i++) {
          var data = update_data_list.Find(a => a.id == tmp_list[i].id);
          if (data == null) {
            continue;
          }
          update_data_list.Remove(data);

          tmp_list[i].id = data.id;
          tmp_list[i].type = data.type;
          tmp_list[i].head = data.head;
          tmp_list[i].detail = data.detail;
          tmp_list[i].questionEndDate = data.questionEndDate;
          tmp_list[i].releaseDate = data.releaseDate;
          tmp_list[i].predictionPossibleCnt = data.predictionPossibleCnt;
          tmp_list[i].predictionOverlapCnt = data.predictionOverlapCnt;
          tmp_list[i].endDate = data.endDate;
          tmp_list[i].isEditJan = data.isEditJan;
          tmp_list[i].questionResultDisp = data.questionResultDisp;
          tmp_list[i].answerList = data.answerList;
          tmp_list[i].predictCnt = data.predictCnt;
          tmp_list[i].isComic = data.isComic;
          tmp_list[i].showBoard = data.showBoard;
        }
      }

      for (int i = 0; i < update_data_list.Count; i++) {
        que_cache_.data.Add(update_data_list[i]);
      }

      // 期限切れを表示しない
      que_cache_.data.RemoveAll(a => {
        DateTime dt;
        // An end date that cannot be parsed counts as expired.
        if (false == DateTime.TryParse(a.questionEndDate, out dt)) {
          return true;
        }
        return (timestamp >= TimeUtility.FromDateTime(dt));
      });

      SaveQueCacheData();
    }

    /// <summary>
    /// prophecy_list_manager_で画面リストを作成します
    /// </summary>    
    public void DisplayProphecyOldList(List<OldAnswerDataList> data) {
      bool is_empty = !(data != null && data.Count > 0);
      prophecy_list_manager_.NonProphecyTextActive(ProphecyListType.Old, is_empty);

      old_api_data_ = data;
      OldCreateList();

      prophecy_list_manager_.SetActiveLoadingIcon(ProphecyListType.Old, false);
    }

    public void DisplayProphecyQueList(List<QueAnswerDataList> data) {
      bool is_empty = !(data != null && data.Count > 0);
      prophecy_list_manager_.NonProphecyTextActive(ProphecyListType.Questionnaire, is_empty);

      que_api_data_ = data;
      QueCreateList();

      prophecy_list_manager_.SetActiveLoadingIcon(ProphecyListType.Questionnaire, false);
    }

    /// <summary>
    /// Pushes the counts from the last successful board-count request; before that, the dictionary
    /// is empty.
    /// </summary>
    public void SetBoardData() {
      prophecy_list_manager_.SetBoardData(board_count_dict_);
    }

    /// <summary>
    /// Passes all four current lists so the manager can reposition each scroll.
    /// </summary>
    public void ReturnDisplayScrollItem() {
      prophecy_list_manager_.ReturnDisplayScrollItem(prediction_api_data_, wait_api_data_, old_api_data_, que_api_data_);
    }

    /// <summary>
    /// 大アルカナのレベルアップポップアップ確認
    /// </summary>
    public void MajorArcanaWinPopCheck(Action in_end) {
      //アルカナレベルアップ
      var pop_view = GameSystem.instance.LoadMajorArcanaPop();
      // With no saved popup state, a default view is used and the check runs on its values.
      if (null == pop_view) {
        pop_view = new GameSystem.MajorPopView();
      }

      // The popup is shown only when the big arcana HP is 0 and the saved popup value is 1. The
      // popup state is recorded before the popup opens. If no arcana data is found, in_end runs
      // without a popup.
      if (IsBigArcanaWin(pop_view.active_pop_)) {
        GameSystem.instance.SaveMajorArcanaPop(0, 1);

        var data = GameSystem.arcana_manager.GetMajorArcanaData(GameSystem.user.user_info.bigArcanaId);
        if (null == data) {
          if (null != in_end) { in_end(); }
          return;
        }

        var text = string.Format(GameTextBank.GameTextList.GetTable
          ("MyRoom", "MAJOR_POP_TEXT_01").text,
                                   GameSystem.arcana_manager.GetSuitData(data.suit).name, data.degree, data.name);
        // The black background raised here is lowered when the popup closes, just before in_end.
        GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 299, 0.7f, 0);
        GameSystem.popup_manager.SetPopup(0, new Vector2(600, 300), true, false, text, a => {
          GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
          if (null != in_end) {
            in_end();
          }
        }, null, null, true);
      }
      else if (null != in_end) {
        in_end();
      }
    }

    /// <summary>
    /// Moves buttons to a new layer, then either runs the lounge tutorial or darkens the screen and
    /// opens the chat popup through ChatPopupWait. If the tutorial ends abnormally, the fade is
    /// lowered, all button flags are reset and this method runs again with the same id.
    /// </summary>
    public void OnClickChatButton(int id) {
      GameSystem.button_controller.NextLayer();

      if (GameSystem.tutorial_contrller.IsTutorial(TutorialContrller.TutorialSequence.kLounge)) {
        GameSystem.fade_controller.FadeOn();
        // Tutorial
        TutorialState tutorial_state = gameObject.AddComponent<TutorialState>();
        tutorial_state.StartTutorial(TutorialContrller.TutorialSequence.kLounge,
         () => {
           // 正常終了
           GameSystem.fade_controller.FadeOff();
         },
        () => {
          // 異常終了（チュートリアル初めからやり直し）
          GameSystem.fade_controller.FadeOff();
          GameSystem.button_controller.ResetButtonFlagAll();
          OnClickChatButton(id);
        },
        (SceneName)GameSystem.scene_manager.current_scene_id, (SceneName)GameSystem.scene_manager.current_scene_id);
      }
      else {
        GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 299, 0.7f, 0);
        StartCoroutine(ChatPopupWait(id));
      }
    }

    /// <summary>
    /// Waits one second, returns the button layer raised in OnClickChatButton and opens the
    /// question chat popup. It needs a scene object named "Camera" with a Camera component. Closing
    /// the popup lowers the black background.
    /// </summary>
    System.Collections.IEnumerator ChatPopupWait(int id) {
      yield return new WaitForSeconds(1.0f);
      GameSystem.button_controller.BackLayer();
      GameSystem.popup_manager.SetChatPopup(in_flag => {
        GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
        Debug.LogWarningFormat("Closed chat popup t:{0}", Time.time);
      }, 302, UnityEngine.GameObject.Find("Camera").GetComponent<Camera>(), ChatPopup.ChatKind.Question, id);
    }
    
    bool IsBigArcanaWin(int in_major_pop_) {
      return (0 == GameSystem.user.user_info.bigArcanaHp && 1 == in_major_pop_);
    }

    /// <summary>
    /// Every cache type derives from ProphecyBaseListCacheData and is written encrypted to its own
    /// path.
    /// </summary>
    private void SaveCacheData<T>(string file_path, T cache) where T : ProphecyBaseListCacheData {
      //キャッシュに保存
      FileUtility.EncryptSaveJsonData(file_path, cache);
    }


    private void SaveNowCacheData() {
      SaveCacheData(PathManager.DataProphecyListNowFilePath, now_cache_);
    }

    /// <summary>
    /// Questionnaire entries are stripped from the waiting cache on every save, in the in-memory
    /// list as well as the file.
    /// </summary>
    private void SaveWaitCacheData() {
      if (wait_cache_ != null && wait_cache_.data != null) {
        //質問付き占いを待ちに保存しない
        wait_cache_.data.RemoveAll(a => ProphecyUtil.IsQuestionnaireProphecyCategory(a.type));
      }
      SaveCacheData(PathManager.DataProphecyListWaitFilePath, wait_cache_);
    }

    private void SaveOldCacheData() {
      SaveCacheData(PathManager.DataProphecyListOldFilePath, old_cache_);
    }

    private void SaveQueCacheData() {
      SaveCacheData(PathManager.DataProphecyListQueFilePath, que_cache_);
    }



    /// <summary>
    /// When the controller is disabled, the manager's spawned items are cleared and its object is
    /// returned to the pool.
    /// </summary>
    void OnDisable() {
      if (null != prophecy_list_manager_) {
        prophecy_list_manager_.DespownProphecyListPrefab();
        if (null != prophecy_list_manager_.transform) {
          //オブジェクトプールに戻す
          PoolDespown(prophecy_list_manager_.transform);
        }
      }
    }
  }
}

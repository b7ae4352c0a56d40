/*
 * Drives the launcher bar: six LauncherButtons are wired in Awake to fixed scenes, and a push
 * either offers a pending tutorial or moves to that scene. Badges on the buttons are refreshed
 * from user and item data in SetUpdataUserInfo. The scrolling info line is rebuilt from a
 * page-to-message list made by CreateLauncherInformationMap, plus temporary launcher info and
 * optional extra messages, filtered by the current page. Setup starts a user-info request
 * coroutine whose handle is kept in api_update_. Hiding, destroying or leaving the scene stops it.
 * Buttons are addressed by the numeric value of LauncherScene, so button_list_ order must match
 * that enum.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Academy.UI;
using System.Linq;
using Academy.Common;
using Academy.Tutorial;

namespace Academy.Launcher
{
  public class Launcher : MonoBehaviour
  {
    /// <summary>
    /// Indexed by LauncherScene value (MyRoom 0 to ProphecyTest 5); SetButtonList and ActiveButton
    /// both assume at least six entries.
    /// </summary>
    [SerializeField]
    private List<LauncherButton> button_list_ = new List<LauncherButton>();
    [SerializeField]
    private TimeLineScroll time_line_ = null;
    [SerializeField]
    private GameObject fade_object_ = null;
    [SerializeField]
    private List<UISprite> header_sprite_list_ = new List<UISprite>();
    [SerializeField]
    private UIPanel info_panel_ = null;
    [SerializeField]
    private UIPanel info_text_panel_ = null;

    [SerializeField]
    private SummonLauncherButton summon_launcher_ = null;

    //お告げの未回答アンサー数バッジ
    [SerializeField]
    private BadgeNum prophect_num_badge_ = null;

    //お告げの無料チケットを所持している場合に表示するバッジ
    [SerializeField]
    private GameObject free_ticket_badge_ = null;

    //チュートリアル時お告げボタン用背景
    [SerializeField]
    private UITexture prophect_tutorial_ = null;

    //　画面更新
    private IEnumerator api_update_;

    //　現在の情報ページ
    private InfomationPage current_infomation_ = InfomationPage.MyRoom;

    //　選択中のチュートリアル
    private TutorialContrller.TutorialSequence tutorial_sequence_;

    //　ランチャーに表示する情報リスト
    private List<KeyValuePair<InfomationPage, API.LauncherInfoData>> launcher_information_map_list_
      = new List<KeyValuePair<InfomationPage, API.LauncherInfoData>>();

    //　現在の追加表示メッセージ。ゲームからお知らせするメッセージ
    private List<string> current_add_message_list;

    public TimeLineScroll time_line { get { return this.time_line_; } }

    public List<LauncherButton> button_list { get { return this.button_list_; } }

    [Serializable]
    public class ButtonData
    {
      public LauncherButton button_;

      public string name_;

      public Sprite sprite_;
    }

    /// <summary>
    /// The member names also build sprite names in LauncherButton.Init, e.g. Gacha becomes
    /// launcher_gacha and launcher_gacha_on, so renaming one changes which sprite is loaded.
    /// </summary>
    public enum LauncherScene
    {
      MyRoom = 0,
      ClassRoom,
      //　なれの果て
      Other,
      ///ここから追加シーン
      //ガチャシーン
      Gacha,
      //ショップシーン
      Shop,
      //お告げシーン
      ProphecyTest,

      /// <summary>
      /// Equals 6, the count of real entries; ActiveButton uses it as the loop bound.
      /// </summary>
      MaxSize
    }

    /// <summary>
    /// 入れ物
    /// </summary>
    public enum InfomationPage
    {
      //　マイルーム
      MyRoom = 1,
      //　ストーリー
      Story,
      //　バトル
      Battle,
      //　魔書棚
      ArcanaBook,
      //　事由占星術
      CausativeArcana,
      //　守護占星術
      ProtectionArcana,
      //　大アルカナ事由
      BigArcana,
      //　大アルカナ変化
      BigVariationArcana,
      //　友人
      Friend,
      //　私の記録
      MyRecord,
      //　お告げ記録
      PeriodProphecyRecord,
      //　クラス
      ClassRoom,
      //　プロフィール
      Profile,
      //　オトモダチの様子
      ClassMate,
      //　行動力ランキング
      RankingEvent,
      //　クラス内ランキング
      ClassRanking,
      //　私だけのランキング
      PrivateRanking,
      //　召喚
      Summons,
      //　購入
      Purchase,
      //　ムーンアメジスト購入
      PurchaseAmethyst,
      //　服飾購入
      ClothesBuy,
      //　ヘアアレンジ
      HairArrange,
      //　魔女印購入
      PrintBuy,
      //　その他
      Other,
      //　お知らせ一覧
      Notice,
      //　設定
      Option,
      //　今日の運勢
      TodayFortune,
      //　予言のテスト
      ProphecyTest,
      /// <summary>
      /// Values count on implicitly from MyRoom = 1 (this member is 29), and page numbers from data
      /// are cast straight to this enum. Inserting or reordering members therefore changes which
      /// page a number maps to.
      /// </summary>
      PredictionSelection,
      //　お告げの答え合わせ
      CheckAnswerList,
      CheckAnswerDetail,
      OldQuestionList,
      OldQuestionDetail,
      //　季節イベント
      SeasonEvents,
      // スキルアイテム
      SkillItem,
      // 魔導書ガチャ
      GrimoireBuy,
      // 天体合成
      GarmentMix,
      // アミュレット交換
      AmuleetExChange,
    }

    /// <summary>
    /// ランチャーの表示をリセット
    /// </summary>
    /// <param name="active"></param>
    public void LauncherActive(bool active)
    {
      // Deactivating the GameObject already stops its coroutines in Unity; the handle is cleared
      // too, so later null checks see that no update is running.
      this.gameObject.SetActive(active);

      // 更新表示の終了処理
      if (this.api_update_ != null && active == false)
      {
        StopCoroutine(this.api_update_);
        this.api_update_ = null;
      }
    }

    /// <summary>
    /// Battle uses the Other slot (index 2), which SetButtonList binds to SceneName.BattleSelect;
    /// the badge shows the battle-right count against its maximum and hides at 0.
    /// </summary>
    public void BattleBadgeUpdate()
    {
      Int32 cnt = GameSystem.user.item_data.battle_right;

      Int32 cnt_max
        = AppGameData.temporary.game_define_data.spstudent_battle_right_max;

      this.button_list_[(Int32)Launcher.LauncherScene.Other].badg.BadgeMaxSet(cnt_max);
      this.button_list_[(Int32)Launcher.LauncherScene.Other].badg.BadgeNumSet(cnt);
      this.button_list_[(Int32)Launcher.LauncherScene.Other].badg.BadgeActiveSet((cnt > 0));
    }

    /// <summary>
    /// Moves the bar off screen to y 10000 instead of deactivating it, so its coroutines and
    /// components keep running while it is hidden.
    /// </summary>
    public void LauncherActiveNonDisable(bool active)
    {
      if (active)
      {
        this.gameObject.transform.localPosition = new Vector3(0, 0, 0);
      }
      else
      {
        this.gameObject.transform.localPosition = new Vector3(0, 10000, 0);
      }
    }

    
    public void SetButtonList()
    {
      // Paired by index with button_list_ and LauncherScene: slot 2 (Other) opens BattleSelect,
      // and slot 5 (ProphecyTest) opens ProphecyList.
      List<Int32> scene_list = new List<Int32>() { 
        (Int32)SceneName.MyRoom,
        (Int32)SceneName.ClassRoom,
        (Int32)SceneName.BattleSelect,
        (Int32)SceneName.Gacha,
        (Int32)SceneName.Shop,
        (Int32)SceneName.ProphecyList,
      };
      for (int i = 0; i < scene_list.Count; ++i)
      {
        // Every button reports to PushButton, and its index i becomes the button id that Init uses
        // for sprite names.
        this.button_list_[i].push_event = this.PushButton;
        this.button_list_[i].Init(i, scene_list[i]);
      }
    }

    public void ActiveButton()
    {
      // Loops to MaxSize rather than the list count, so the list needs at least six buttons.
      for (int i = 0; i < (Int32)Launcher.LauncherScene.MaxSize; ++i)
      {
        button_list_[i].ResetLayer();
      }
    }

    //　全てのランチャのボタン表示再設定。
    public void ActiveLauncher(bool in_active)
    {
      foreach (LauncherButton button in button_list_)
      {
        if (in_active)
        {
          button.ResetLayer();
        }
        else
        {
          button.OutLayer();
        }
      }
    }

    //　ランチャーの共通ブラックマスク
    public void LauncherBlackActive(bool active)
    {
      this.fade_object_.SetActive(active);
    }

    public void SetTimeLineDepth(int depth)
    {
      // The text panel sits one depth above the info panel so the text draws over its background.
      this.info_panel_.depth = depth;
      this.info_text_panel_.depth = depth + 1;
    }

    public void SetLauncherButtonSprite()
    {
      for (int i = 0; i < button_list_.Count; ++i)
      {
        button_list_[i].SetSprite();
      }
    }

    // バッジ
    public void LauncherBadge(LauncherScene in_launcher_scene, bool in_active)
    {
      int value = (int)in_launcher_scene;

      this.button_list_[value].badg.BadgeActiveSet(in_active);
    }

    public void CalcBadgeNum(LauncherScene launcher_scene, int calcNum)
    {
      int num = 0;
      switch(launcher_scene)
      {
        //　お告げボタンのバッジ
        case LauncherScene.ProphecyTest:
          num = GameSystem.user.user_info.newPredictionBadge;
          // Example: a stored count of 98 plus 3 clamps to 99, and 2 minus 5 clamps to 0, which
          // hides the badge. The stored user value is not changed. Only ProphecyTest is handled;
          // other scenes do nothing.
          num = (int)Mathf.Clamp(num + calcNum, 0, 99);

          button_list_[(int)LauncherScene.ProphecyTest].badg.BadgeNumSet(num);
          button_list_[(int)LauncherScene.ProphecyTest].badg.BadgeActiveSet((int)num > 0 ? true : false);

          break;
      }
    }

    //　ランチャーの再設定
    public void Setup()
    {
      // Only one user-info request may run: the previous one is stopped before all buttons are
      // pushed out and a new one starts.
      if (api_update_ != null)
      {
        this.StopCoroutine(api_update_);
        api_update_ = null;
      }
      
      for (int i = 0;i < button_list_.Count; ++i)
      {
        button_list_[i].OutLayer();
      }

      // The handle is kept so LauncherActive, NextScene and OnDestroy can stop this exact
      // coroutine.
      api_update_ = this._UpdateUserInfo();
      StartCoroutine(api_update_);
    }

    // ランチャーの表示情報を生成
    public void CreateLauncherInformationMap(List<API.LauncherInfoData> in_launcher_info_data_list)
    {
      // Each data item yields one pair per page number, e.g. pages [1, 3] add MyRoom and Battle
      // entries. The new list replaces the old one whole, and page numbers are not checked against
      // the enum.
      this.time_line_.ResetAll();
      // 種まき
      launcher_information_map_list_.Clear();

      List<KeyValuePair<InfomationPage, API.LauncherInfoData>> launcher_information_map_list
        = new List<KeyValuePair<InfomationPage, API.LauncherInfoData>>();

      // データ
      foreach (API.LauncherInfoData data in in_launcher_info_data_list)
      {
        foreach (int page in data.page)
        {
          launcher_information_map_list.Add(new KeyValuePair<InfomationPage,API.LauncherInfoData>((InfomationPage)page,data));
        }
      }

      this.launcher_information_map_list_ = launcher_information_map_list;
    }

    // 表示情報を変更
    public void ChangeLauncherInformation(InfomationPage in_page, List<string> in_add_message_list = null)
    {
      // Page and extra messages are kept so UpdateLauncherInformation can rebuild the same ticker
      // later without arguments.
      this.current_infomation_ = in_page;
      this.current_add_message_list = in_add_message_list;

      this.UpdateLauncherInformation();
    }

    // 現在の表示ページの情報を更新
    public void UpdateLauncherInformation()
    {
      this.time_line_.SetTextList(this.GetLauncherInformationList(this.current_infomation_, this.current_add_message_list));
    }

    // ボタンを押したときのイベント
    public void SetPushOffEvent(int launcher_scene, LauncherButton.PushEvent push_event)
    {
      // 範囲外の番号を指定
      if (launcher_scene < 0 || launcher_scene >= button_list_.Count)
      {
        // An out-of-range index is ignored without error.
        return;
      }

      // This handler runs only when the button belongs to the current scene (see
      // LauncherButton.Click); NextScene clears it again.
      this.button_list_[launcher_scene].push_off_event = push_event;
    }

    public void SetAtlasFromName()
    {
      for (int i = 0; i < this.header_sprite_list_.Count; ++i)
      {
        this.header_sprite_list_[i].SetAtlasFromName();
      }

      for (int i = 0;i < this.button_list_.Count; ++i)
      {
        this.button_list_[i].SetAtlasFromName();
      }

      this.summon_launcher_.SetAtlasFromName();
    }




    //-------------------------------------------
    //　privateメソッド
    //-------------------------------------------

    /// <summary>
    /// info情報を取得する
    /// </summary>
    /// <param name="in_page"></param>
    /// <returns></returns>
    private List<UI.TimeLineScrollText> GetLauncherInformationList(InfomationPage in_page, List<string> in_add_message_list)
    {
      // Collects messages in this order: matching entries from the map list, then matching
      // temporary launcher info, then the extra messages. Entries with bigarcanaFlag set are
      // skipped while the user has no bigArcana.
      this.time_line_.ResetAll();

      // 表示するメッセージ情報を抜き出す
      List<API.LauncherInfoData> information_list
        = new List<API.LauncherInfoData>();

      foreach (KeyValuePair<InfomationPage, API.LauncherInfoData> data in this.launcher_information_map_list_)
      {
        if (data.Key == in_page)
        {
          if (data.Value.bigarcanaFlag == true &&
            GameSystem.user.user_info.bigArcana == null)
          {
            continue;
          }

          information_list.Add(data.Value);
        }
      }

      if (AppGameData.temporary.launcher_info_ != null)
      {
        foreach (API.LauncherInfoData data in AppGameData.temporary.launcher_info_)
        {
          if (data.page.Contains((int)in_page) == true)
          {
            if (data.bigarcanaFlag == true &&
              GameSystem.user.user_info.bigArcana == null)
            {
              continue;
            }

            information_list.Add(data);
          }
        }
      }

      // アドバンススクロール用に変換
      List<UI.TimeLineScrollText> time_line_scroll_text_list
        = new List<UI.TimeLineScrollText>();

      // 生成
      foreach (API.LauncherInfoData info in information_list)
      {
        time_line_scroll_text_list.Add(new TimeLineScrollText(info.message, info.priority));
      }

      // 追加メッセージ
      if (null != in_add_message_list)
      {
        foreach (string add_message in in_add_message_list)
        {
          // Extra game messages always get priority 5.
          time_line_scroll_text_list.Add(new TimeLineScrollText(add_message, 5));
        }
      }

      return time_line_scroll_text_list;
    }

    /// <summary>
    /// Buttons are wired in Awake so their push events exist before any click or Setup.
    /// </summary>
    void Awake()
    {
      SetButtonList();
    }

    void OnDestroy()
    {
      //　画面更新
      if (api_update_ != null)
      {
        this.StopCoroutine(api_update_);
        api_update_ = null;
      }
    }

    /// <summary>
    /// MyRoom and any unmapped scene get kNone. If the mapped tutorial is pending, the player is
    /// asked first: Yes plays the story and No finishes the tutorial and then enters the scene.
    /// Otherwise the scene opens directly.
    /// </summary>
    void PushButton(int id)
    {
      tutorial_sequence_ = TutorialContrller.TutorialSequence.kNone;
      switch ((SceneName)id)
      {
        case SceneName.Gacha:
          tutorial_sequence_ = TutorialContrller.TutorialSequence.kSummon;
          break;
        case SceneName.Shop:
          tutorial_sequence_ = TutorialContrller.TutorialSequence.kShop;
          break;
        case SceneName.ProphecyList:
          tutorial_sequence_ = TutorialContrller.TutorialSequence.kProphecy;
          break;
        case SceneName.ClassRoom:
          tutorial_sequence_ = TutorialContrller.TutorialSequence.kClassRoom;
          break;
        case SceneName.BattleSelect:
          tutorial_sequence_ = TutorialContrller.TutorialSequence.kBattle;
          break;
        default:
          tutorial_sequence_ = TutorialContrller.TutorialSequence.kNone;
          break;
      }

      if (GameSystem.tutorial_contrller.IsTutorial(tutorial_sequence_))
      {
        GameSystem.tutorial_contrller.QuestionTutorialPopup(tutorial_sequence_, PushTutorialYes, PushTutorialNo);
        return;
      }

      this.NextScene(id);
    }

    void PushTutorialYes(int in_flag)
    {
      // The story number and return scene must be set before switching to the Story scene; Title
      // is the fallback return scene when no case matches.
      Story.StoryManager.SetStoryNumber(0, (int)this.tutorial_sequence_);
      GameSystem.tutorial_contrller.previous_sequence = tutorial_sequence_;

      SceneName return_scene = SceneName.Title;
      switch (tutorial_sequence_)
      {
        case TutorialContrller.TutorialSequence.kBattle:
          return_scene = SceneName.BattleSelect;
          break;
        case TutorialContrller.TutorialSequence.kSummon:
          return_scene = SceneName.Gacha;
          break;
        case TutorialContrller.TutorialSequence.kShop:
          return_scene = SceneName.Shop;
          break;
        case TutorialContrller.TutorialSequence.kProphecy:
          return_scene = SceneName.ProphecyList;
          break;
        case TutorialContrller.TutorialSequence.kClassRoom:
          return_scene = SceneName.ClassRoom;
          break;
      }

      Story.StoryManager.SetReturnScene(return_scene, return_scene);

      this.NextScene((int)SceneName.Story);
    }

    void PushTutorialNo(int in_flag)
    {
      // PushTutorialNo is passed as the retry method, so retrying a failed finish request restarts
      // this same path.
      StartCoroutine(this.TutorialFinish(this.PushTutorialNo));
    }

    IEnumerator TutorialFinish(ButtonTemplate.DelegateFlag in_retry_method)
    {
      yield return StartCoroutine(GameSystem.tutorial_contrller.TutorialFinishConnection(this.CloseRePlayOrientation, in_retry_method, this.tutorial_sequence_));
    }

    void CloseRePlayOrientation(int in_flag)
    {
      GameSystem.fade_controller.FadeOff();
      // MaxSize is passed on to NextScene when the sequence matches no case.
      SceneName return_scene = SceneName.MaxSize;
      switch (tutorial_sequence_)
      {
        case TutorialContrller.TutorialSequence.kProphecy:
          return_scene = SceneName.ProphecyList;
          break;
        case TutorialContrller.TutorialSequence.kShop:
          return_scene = SceneName.Shop;
          break;
        case TutorialContrller.TutorialSequence.kSummon:
          return_scene = SceneName.Gacha;
          break;
        case TutorialContrller.TutorialSequence.kClassRoom:
          return_scene = SceneName.ClassRoom;
          break;
        case TutorialContrller.TutorialSequence.kBattle:
          return_scene = SceneName.BattleSelect;
          break;
        default:
          return_scene = SceneName.MaxSize;
          break;
      }
      this.NextScene((int)return_scene);
    }

    /// <summary>
    /// Stops the user-info coroutine and clears every push_off_event, so handlers set for this
    /// scene cannot fire after the transition.
    /// </summary>
    void NextScene(int scene_id)
    {
      // 画面更新
      if (api_update_ != null)
      {
        this.StopCoroutine(api_update_);
        api_update_ = null;
      }

      for (Int32 i = 0; i < button_list_.Count; ++i)
      {
        button_list_[i].push_off_event = null;
      }

      GameSystem.scene_manager.NextScene(scene_id);
    }

    // ユーザ更新
    public void SetUpdataUserInfo(API.UserInfoAPI user_info_api)
    {
      // お告げシーンの記録
      this.button_list_[(int)Launcher.LauncherScene.ProphecyTest].badg.BadgeNumSet
        (GameSystem.user.user_info.newPredictionBadge);

      // The prophecy badge is shown only when the count is above 0.
      this.button_list_[(int)Launcher.LauncherScene.ProphecyTest].badg.BadgeActiveSet
        ((GameSystem.user.user_info.newPredictionBadge <= 0 ? false : true));

      // クラスシーンの記録
      this.button_list_[(int)Launcher.LauncherScene.ClassRoom].badg.BadgeActiveSet(GameSystem.user.user_info.classBadge);

      // ショップシーンの記録
      this.button_list_[(int)Launcher.LauncherScene.Shop].badg.BadgeActiveSet(user_info_api.data.shopBadge);

      //召喚ボタンのバッジ更新
      this.summon_launcher_.SummonBadgeSet(user_info_api.data);
      //　お告げバッジ更新
      this.UpdateWaitBadgeNum();
      //　無料チケットバッジ更新
      this.UpdateFreeTicketBadge();
      //　お告げ背景点滅更新
      this.UpdateProphectTutorial();

      //　プレゼントがあったら保存
      if (user_info_api.data.presentList != null
        && user_info_api.data.presentList.Count > 0)
      {
        // Only a non-empty list overwrites the stored presents; a null or empty list keeps the
        // previous one.
        AppGameData.temporary.presentList = user_info_api.data.presentList;
      }

      // バトルバッジ更新
      BattleBadgeUpdate();
    }

    /// <summary>
    /// activeSelf is checked, not activeInHierarchy, so a launcher that is active but off screen
    /// through LauncherActiveNonDisable still sends the request.
    /// </summary>
    public IEnumerator UpdateUserInfo()
    {
      // 非表示のときは通信しない
      if (this.gameObject.activeSelf == false)
      {
        yield break;
      }

      API.UserInfoAPI user_info_api = new API.UserInfoAPI(GameSystem.instance);

      yield return StartCoroutine(user_info_api.RequestToPost());
    }

    //　残りバッジ数の更新
    public void UpdateWaitBadgeNum()
    {
      if (GameSystem.user.user_info.answerWaitBadge > 0)
      {
        // The display is capped at 99, e.g. 150 waiting answers shows 99.
        this.prophect_num_badge_.BadgeNumSet
          (GameSystem.user.user_info.answerWaitBadge > 99
          ? 99
          : GameSystem.user.user_info.answerWaitBadge);
        this.prophect_num_badge_.BadgeActiveSet(true);
      }
      else
      {
        this.prophect_num_badge_.BadgeActiveSet(false);
      }
    }

    //　無料チケットバッジの更新
    public void UpdateFreeTicketBadge()
    {
      this.free_ticket_badge_.SetActive(GameSystem.user.item_data.ticket > 0);
    }

    //　お告げ画面用の背景用
    public void UpdateProphectTutorial()
    {
      // The highlight needs both a pending prophecy tutorial and the loaded image. The texture is
      // built once and cached in mainTexture. LoadImage replaces the 1x1 placeholder size, and
      // Apply(false, true) uploads it and drops the CPU-side copy.
      if (GameSystem.tutorial_contrller.IsTutorial(TutorialContrller.TutorialSequence.kProphecy)
        && GameSystem.binder.load_files.ContainsKey("my_balloon_00.png") == true)
      {
        if (null == prophect_tutorial_.mainTexture)
        {
          Texture2D tex = new Texture2D(1, 1, TextureFormat.ARGB32, false);
          tex.LoadImage(GameSystem.binder.load_files["my_balloon_00.png"]);

          tex.wrapMode = TextureWrapMode.Clamp;
          tex.Apply(false, true);

          prophect_tutorial_.mainTexture = tex;
          prophect_tutorial_.MakePixelPerfect();
        }
        prophect_tutorial_.cachedGameObject.SetActive(true);
      }
      else
      {
        prophect_tutorial_.cachedGameObject.SetActive(false);
      }
    }

    /// <summary>
    /// Wraps UpdateUserInfo so Setup holds a single IEnumerator it can later pass to StopCoroutine.
    /// </summary>
    private IEnumerator _UpdateUserInfo()
    {
      yield return StartCoroutine(this.UpdateUserInfo());
    }
  }
}

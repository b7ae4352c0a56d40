/*
 * Shows the special-student badge icon with a balloon that counts down the days left on the
 * assignment, and opens a help popup or tutorial when the icon is clicked. init stores the flag
 * and expiry string, and setup must follow it, because setup reads _flag to pick sprites, wire the
 * click and decide whether to fade the balloon in. While _flag is 1, update_limit parses the
 * expiry, works out the remaining whole days and writes them into the balloon label. It then
 * re-schedules itself every 10 seconds through Invoke. When the days go negative it calls init(0,
 * ...), which drops back to the non-special icon and ends the refresh loop.
 */
using System;
using UnityEngine;
using Academy.UI;
using Academy.Common;
using Academy.Tutorial;

namespace Academy.Header
{
  /// <summary>
  /// スペシャル担当生徒のアイコン
  /// </summary>
  public class StudentIcon : MonoBehaviour
  {
    // デリゲートボタン
    [SerializeField]
    private DecisionButton icon_btn_ = null;

    // アイコン
    [SerializeField]
    private UISprite icon_spr_ = null;

    // アイコン動く
    [SerializeField]
    private UISprite icon_anm_spr_ = null;



    // フキダシ
    [SerializeField]
    private GameObject balloon_ = null;

    // フキダシのラベル
    [SerializeField]
    private UILabel balloon_label_ = null;

    // フキダシの背景
    [SerializeField]
    private UISprite balloon_sprite_ = null;



    // フラグ
    private int _flag = 0;

    // 担当継続の期限
    private string _limit_str;
    /// <summary>
    /// Re-parsed from _limit_str on every update_limit call; _sa holds the whole days of sa_, which
    /// TimeSpan.Days truncates toward zero.
    /// </summary>
    private DateTime _limit;
    private int _sa = 0;

    // 情報を受け取る方のシーン
    private int _now_scene_id = 0;

    // 期限までの残り時間
    private TimeSpan sa_;


    /// <summary>
    /// UI初期化
    /// </summary>
    /// <param name="flag"></param>
    /// <param name="limit"></param>
    public void init(int flag, string limit)
    {
      // Cancels every pending Invoke on this behaviour, including the update_limit loop and a
      // queued balloon_out, so a re-init never leaves old timers firing.
      CancelInvoke();

      this._flag = flag;
      this._limit_str = limit;

      this.balloon_label_.text = String.Empty;

      // Only flag 1 carries an expiry; any other value leaves the label empty and skips parsing.
      if (flag == 1)
      {
        this.update_limit();
      }

      // アイコンスプライトの設定
      this.update_icon();
    }

    /// <summary>
    /// ふきだしのactive設定
    /// </summary>
    /// <param name="in_active"></param>
    public void ActiveBallon(bool in_active)
    {
      this.balloon_.SetActive(in_active);
    }

    /// <summary>
    /// UI表示時のイニシャライズ
    /// </summary>
    public void setup()
    {
      // フキダシの消えてる状態から
      this.ActiveBallon(false);
      // The balloon starts fully transparent so balloon_in can fade it from 0.
      this.balloon_sprite_.alpha = 0.0f;

      // ボタン処理
      icon_btn_.SetDelegate(this.icon_click);

      // update_limit must run before is_limit_day, because is_limit_day reads sa_, which only
      // update_limit sets.
      if (this._flag == 1)
      {
        this.update_limit();

        this.update_icon();

        if (this.is_limit_day() == true)
        {
          this.ActiveBallon(true);
          // A zero delay still runs balloon_in through Invoke rather than inline in this call.
          this.Invoke("balloon_in", 0.0f);
        }
        else
        {
          this.balloon_sprite_.alpha = 0.0f;
          this.ActiveBallon(false);
        }
      }
      else
      {
        // フラグの方からアイコン一色に使用するするスプライトを設定する
        this.update_icon();
      }
    }

    /// <summary>
    /// Balloon表示イン
    /// </summary>
    void balloon_in()
    {
      // トゥイーンコンポーネント
      TweenAlpha tweetComponent;

      // Timeline: the fade-in waits 3 s and lasts 1 s, so it ends 4 s after this call; balloon_out
      // is queued at 5 s, leaving about 1 s fully visible before a 1 s fade-out.
      tweetComponent = this.balloon_.GetComponent<TweenAlpha>();

      tweetComponent.from = 0.0f;
      tweetComponent.to = 1.0f;
      tweetComponent.duration = 1.0f;
      tweetComponent.delay = 3.0f;
      tweetComponent.enabled = true;
      // Restarts the tween at its from value (0) so a repeated setup replays the fade from the
      // start.
      tweetComponent.ResetToBeginning();
      tweetComponent.enabled = true;
      this.Invoke("balloon_out", 5.0f);
    }

    /// <summary>
    /// Balloon表示アウト
    /// </summary>
    void balloon_out()
    {
      // トゥイーンコンポーネント
      TweenAlpha tweetComponent;

      tweetComponent = this.balloon_.GetComponent<TweenAlpha>();

      tweetComponent.from = 1.0f;
      tweetComponent.to = 0.0f;
      tweetComponent.duration = 1.0f;
      // Plays forward from 1 to 0; delay is not reset here, so it keeps the 3 s set by balloon_in.
      tweetComponent.Play(true);
      tweetComponent.ResetToBeginning();
      tweetComponent.enabled = true;
    }

    /// <summary>
    /// 残り日数表記
    /// </summary>
    void update_limit()
    {
      DateTime time;

      // 現在時刻から
      if (this._flag == 1)
      {
        time = System.DateTime.Now;

        // 有効期限を取得
        this._limit = DateTime.ParseExact(this._limit_str, @"yyyy-MM-dd HH:mm:ss", null);

        // Example: an expiry 2 days 5 hours ahead gives Days 2. An expiry 3 hours past gives Days
        // 0, which is still treated as valid; only a full day past yields -1 and resets.
        this.sa_ = (this._limit - time);
        this._sa = this.sa_.Days;

        // 残り日数が有効だったら
        if (0 <= this._sa)
        {
          GameTextBank.TextTable tx;
          String str;

          // String.Format inserts _sa into the placeholders of this text-bank entry.
          tx = GameTextBank.GameTextList.GetTable("MyRoom", "MYROOM_STUDENT_LIMIT");

          str = tx.text;
          str = String.Format(str, this._sa);
          this.balloon_label_.text = str;

          // Cancelling before re-queueing keeps at most one pending refresh, even though init,
          // setup and icon_click all call update_limit.
          this.CancelInvoke("update_limit");
          
          this.Invoke("update_limit", 10.0f);
        }
        else if (this._sa < 0)
        {
          // 初期化
          this.init(0, String.Empty);
        }
      }
    }

    /// <summary>
    /// アイコンとそれが被るスプライトのアトラス名を設定
    /// </summary>
    void update_icon()
    {
      // Flag 1 and every other flag each get their own pair of base and animated sprites.
      if (this._flag == 1)
      {
        this.icon_spr_.spriteName = "badge_02";
        this.icon_anm_spr_.spriteName = "badge_03";
      }
      else
      {
        this.icon_spr_.spriteName = "badge_00";
        this.icon_anm_spr_.spriteName = "badge_01";
      }

      // The sprite names change, so both sprites are resized to the new sprite's native size.
      this.icon_spr_.MakePixelPerfect();
      this.icon_anm_spr_.MakePixelPerfect();
    }


    /// <summary>
    /// ボタンを押したらスペシャル担当生徒に関するヘルプを出す
    /// </summary>
    /// <param name="flag"></param>
    void icon_click(int flag)
    {
      // While the special-student tutorial is pending, the click plays it instead of showing help.
      // Both callbacks remove the fade; the second also resets button flags and re-enters
      // icon_click, which reaches the popup once IsTutorial is false. The return keeps the popup
      // from opening under the tutorial.
      if (GameSystem.tutorial_contrller.IsTutorial(TutorialContrller.TutorialSequence.kPreferredStudent))
      {
        GameSystem.fade_controller.FadeOn(0, 0.5f);
        TutorialState tutorial_state = gameObject.AddComponent<TutorialState>();
        tutorial_state.StartTutorial(TutorialContrller.TutorialSequence.kPreferredStudent
          , () =>
          {
            GameSystem.fade_controller.FadeOff();
          }
          , () =>
          {
            GameSystem.fade_controller.FadeOff();
            GameSystem.button_controller.ResetButtonFlagAll();
            this.icon_click(0);
          }
          , (SceneName)GameSystem.scene_manager.current_scene_id, (SceneName)GameSystem.scene_manager.current_scene_id);
        return;
      }

      // Refreshes _sa before it is formatted; if the assignment has just expired, this also sets
      // _flag to 0, so the flag-0 text is chosen below.
      this.update_limit();

      // スペシャル担当時のテキスト
      String TEXT_NAME = "MYROOM_STUDENT_HELP_1";

      // 所持人数の上限
      Int32 USER_MANAGE_STUDENT = GameSystem.user.parameter.max_friend;
      // Special capacity is the user's own maximum plus a bonus from game data, e.g. max_friend 50
      // plus a bonus of 10 gives 60.
      Int32 SP_MANAGE_STUDENT =
        USER_MANAGE_STUDENT +
        AppGameData.temporary.game_define_data.spstudent_friend_waku_max;
      // バックアップ対象数
      Int32 USER_DECK_STUDENT = 10;
      Int32 SP_DECK_STUDENT =
        AppGameData.temporary.game_define_data.spstudent_battle_waku_max;
      // 箒対象数
      Int32 USER_BROOM = 2;
      Int32 SP_BROOM =
        AppGameData.temporary.game_define_data.spstudent_select_waku_max;
      // 上限任命札の数
      Int32 USER_ARROINTMENT_TICKET = 100;
      Int32 SP_ARROINTMENT_TICKET =
        AppGameData.temporary.game_define_data.spstudent_battle_right_max;
      // ユーザエールの上限
      Int32 ORG_USER_PP =
        AppGameData.temporary.game_define_data.user_pp_max;
      Int32 SP_USER_PP =
        AppGameData.temporary.game_define_data.user_pp_max +
        AppGameData.temporary.game_define_data.spstudent_user_pp_max;

      // スペシャル担当していない場合
      if (this._flag == 0)
      {
        TEXT_NAME = "MYROOM_STUDENT_HELP_2";
      }

      // テキストを取得
      String txt;
      GameTextBank.TextTable tx;

      tx = GameTextBank.GameTextList.GetTable("MyRoom", TEXT_NAME);

      txt = tx.text;

      // The flag-0 text receives 10 arguments and the flag-1 text 11, with _sa at index 8, so from
      // index 8 on the two entries number their placeholders differently.
      if (this._flag == 0)
      {

        txt = string.Format(txt, USER_MANAGE_STUDENT, SP_MANAGE_STUDENT,
          USER_DECK_STUDENT, SP_DECK_STUDENT, USER_BROOM, SP_BROOM,
          USER_ARROINTMENT_TICKET, SP_ARROINTMENT_TICKET, ORG_USER_PP,
          SP_USER_PP);
      }
      else
      {
        txt = string.Format(txt, USER_MANAGE_STUDENT, SP_MANAGE_STUDENT,
          USER_DECK_STUDENT, SP_DECK_STUDENT, USER_BROOM, SP_BROOM,
          USER_ARROINTMENT_TICKET, SP_ARROINTMENT_TICKET, this._sa, ORG_USER_PP,
          SP_USER_PP);
      }

      // ポップアップの表示
      GameSystem.popup_manager.SetPopup(0,
        new Vector2(600.0f, 700.0f), true, false, txt,
        null, null, null, true, 700);
    }


    /// <summary>
    /// 残り一週間かどうか
    /// </summary>
    /// <returns></returns>
    private Boolean is_limit_day()
    {
      // 残りがちょうど7日
      if (this.sa_.Days == 7 && this.sa_.Hours <= 0 &&
          this.sa_.Minutes <= 0 && this.sa_.Seconds <= 0 &&
          this.sa_.Milliseconds <= 0)
      {
        // Exactly 7 days with no hours, minutes, seconds or milliseconds counts as the last week;
        // 7 days and 1 second does not. Any Days below 7, including negative values, also returns
        // true.
        return true;
      }

      // 残りが7日未満
      return (this.sa_.Days < 7);
    }


    static Action dot;


    /// <summary>
    /// 終了処理
    /// </summary>
    public void close()
    {
      // 参照を解放
      this.icon_btn_ = null;
      // After close these references are null, so init, setup and clicks must not run afterwards.
      this.icon_spr_ = null;
      this.icon_anm_spr_ = null;

      this.balloon_ = null;
      this.balloon_label_ = null;
    }
  }
}

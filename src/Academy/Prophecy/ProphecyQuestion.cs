/*
 * Drives one prophecy question panel. Initialize stores the manager and question data, loads
 * text-bank strings, fills the labels and sprites through QuestionDataSet and ProphecyTypeDataSet,
 * and wires the button delegates. While the question is still being answered, Update recomputes
 * the remaining answer time and the time until the odds update every frame. It switches the limit
 * label between those two readouts with alpha fades. Buttons that start asynchronous work (jan
 * text API and web popup, chat, daily print, friend invite, ticket balloon) push a
 * button-controller layer first and pop or reset it when the work ends.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Academy;
using Academy.Common;
using Academy.Launcher;
using Academy.UI;
using Academy.Popup;
using Academy.Prophecy;
using Academy.GameData;
using Academy.ProphecyList;
using Academy.Tutorial;
using Academy.Sound;

namespace Academy.Prophecy
{
    /// <summary>
    /// Initialize must run before the first Update, because Update reads question_data_ without a
    /// null check.
    /// </summary>
    public class ProphecyQuestion: MonoBehaviour
    {
        /// <summary>
        /// Pairs a texture-list tag with the binder that receives the texture; LoadTexture turns
        /// the tag into a file name.
        /// </summary>
        [System.Serializable]
        struct BinderFile
        {
            public string tag_;
            public SetBinderTexture binder_;
        }
        
        /// <summary>
        /// Seconds each jan sprite stays fully visible in DrawJanButton, and the delay before
        /// ChatPopupWait opens the chat popup.
        /// </summary>
        private const float kJanButtonShowTime  = 1f;
        /// <summary>
        /// Wait used between steps in DrawJanButton; it matches ToggleFadeTime, the length of the
        /// tweens being waited on.
        /// </summary>
        private const float kJanButtonFadeTime  = 0.5f;
        private const float ToggleFadeTime      = 0.5f;
        /// <summary>
        /// ToggleTimeCount starts the fade-out when toggle_timer_ reaches ToggleDisplayTime -
        /// ToggleFadeTime = 1.5 s. With the 0.5 s fade, the label content switches about 2 s into
        /// each cycle.
        /// </summary>
        private const float ToggleDisplayTime   = 2f;
        /// <summary>
        /// Text-bank scene holding the limit header and the minute, hour and day unit strings.
        /// </summary>
        private const string TextBankSceneName  = "ProphecyList";
        
        [SerializeField] private UILabel question_label_;
        [SerializeField] private ButtonTemplate detile_button_;
        [SerializeField] private ButtonTemplate official_button_;
        [SerializeField] private UILabel limit_time_label_;
        [SerializeField] private ButtonTemplate frend_prophecy_button_;
        [SerializeField] private UISprite category_line_;
        [SerializeField] private UISprite category_name_;
        [SerializeField] private UISprite ticket_sprite_;
        [SerializeField] private UISprite add_information_;
        [SerializeField] private UILabel add_info_date_;
        [SerializeField] private UISprite comic_;
        [SerializeField] private SpriteNumber index_sprite_num_;
        [SerializeField] private GameObject non_friend_pop_obj_;
        [SerializeField] private UISprite friend_button_sprite_;
        [SerializeField] private SNSButton twitter_button_;
        [SerializeField] private SNSButton line_button_;
        [SerializeField] private SNSButton face_book_button_;
        [SerializeField] private ProphecyChatButton chat_button_;
        [SerializeField] private MoveCurveAnimation jyan_button_curve_;
        [SerializeField] private MoveCurveAnimation official_button_curve_;
        [SerializeField] private BinderFile binders_;
        [SerializeField] private ButtonTemplate ticket_button_;
        [SerializeField] private GameObject ticket_balloon_obj_;
        [SerializeField] private ButtonTemplate balloon_close_button_;
        [SerializeField] private UILabel balloon_label_;
        [SerializeField] private AnimationCurve pop_scale_curve_;
        [SerializeField] private AnimationCurve label_curve_;
        [SerializeField] private UILabel release_datetime_label_;  // 的中発表日時表記
        
        /// <summary>
        /// Last drawn "number + unit" string. TimeLimitCount and SetStartTime rewrite the label
        /// only when it differs, so clearing it forces a redraw.
        /// </summary>
        private string show_limit_time_ = string.Empty;
        /// <summary>
        /// Cached WaitForSeconds objects, reused on every pass of the DrawJanButton loop.
        /// </summary>
        protected WaitForSeconds jan_button_show__ = new WaitForSeconds(kJanButtonShowTime);
        protected WaitForSeconds jan_button_fade_ = new WaitForSeconds(kJanButtonFadeTime);
        /// <summary>
        /// Sprites cycled by DrawJanButton, rebuilt by QuestionDataSet: add_information_ first when
        /// shown, then comic_.
        /// </summary>
        protected List<UISprite> jan_button_list_ = new List<UISprite>();
        private string text_limit_header_ = string.Empty;
        private string text_rest_unit_minute_ = string.Empty;
        private string text_rest_unit_hour_ = string.Empty;
        private string text_rest_unit_day_ = string.Empty;
        private string text_next_update_odds_fmt_ = string.Empty;

        private WebViewController webViewObject;
        private ProphecyManager manager_ = null;
        private GameData.ProphecyData question_data_ = null;
        /// <summary>
        /// Deadline on the same time base as TimeUtility.Now(); CalcNowLimit subtracts the current
        /// time from it.
        /// </summary>
        private long limit_count_time_ = 0;
        /// <summary>
        /// Seconds until odds_update_time, clamped at 0 by CalcNextUpdateOddsTime.
        /// </summary>
        private long next_update_time_ = 0;
        /// <summary>
        /// Remaining answer time in seconds, clamped at 0 by CalcNowLimit.
        /// </summary>
        private float now_time_ = 0f;
        private float toggle_timer_ = 0f;
        /// <summary>
        /// False while the label shows the answer deadline, true while it shows the odds-update
        /// countdown.
        /// </summary>
        private bool toggle_flag_ = false;
        /// <summary>
        /// Set while the fade-out runs, so ToggleTimeCount does not start another fade every frame.
        /// </summary>
        private bool fade_out_flag_ = false;
        private TweenAlpha label_alpha_tween_;
        /// <summary>
        /// URL returned by the jan text API. Once set, JanTextApi returns at once and the popup
        /// reuses it without a new request.
        /// </summary>
        private string jyan_text_url_ = null;
        /// <summary>
        /// Result of the last jan text request: 0 on success, -1 on no response or a missing URL,
        /// else the server code.
        /// </summary>
        private int jyan_api_error_;
        private TweenScale ballon_scale_;
        private GameObject ef_answer_jan_hint_object_;

        /// <summary>
        /// Handler given to chat_button_. If the lounge tutorial is due, it plays the tutorial
        /// first; the tutorial's second callback resets all button flags and calls this method
        /// again. Otherwise it darkens the background and opens the chat popup after a delay.
        /// </summary>
        private void DebugChatPopup(int flag)
        {
            // ChatPopupWait pops this layer before it opens the popup.
            GameSystem.button_controller.NextLayer();

            if (GameSystem.tutorial_contrller.IsTutorial(TutorialContrller.TutorialSequence.kLounge))
            {
                GameSystem.fade_controller.FadeOn(0, 0.5f, Color.clear);
                var tutorial = gameObject.AddComponent<TutorialState>();
                tutorial.StartTutorial(
                    TutorialContrller.TutorialSequence.kLounge, () =>
                    {
                        GameSystem.fade_controller.FadeOff();
                    }, delegate
                    {
                        GameSystem.fade_controller.FadeOff();
                        GameSystem.button_controller.ResetButtonFlagAll();
                        DebugChatPopup(0);
                    }, (SceneName)GameSystem.scene_manager.current_scene_id,
                    (SceneName)GameSystem.scene_manager.current_scene_id, 0);
            }
            else
            {
                // Black background removed again by EndChatPopup when the chat popup closes.
                GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 299);
                StartCoroutine(ChatPopupWait());
            }
        }

        private void EndChatPopup()
        {
            GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
        }

        /// <summary>
        /// Waits kJanButtonShowTime (1 s), pops the layer pushed by DebugChatPopup, then opens the
        /// chat popup for this question's index on the scene object named "Camera".
        /// </summary>
        private IEnumerator ChatPopupWait()
        {
            yield return new WaitForSeconds(kJanButtonShowTime);
            GameSystem.button_controller.BackLayer();

            GameSystem.popup_manager.SetChatPopup(delegate(int in_flag)
            {
                EndChatPopup();
                Debug.LogWarningFormat("Closed chat popup t:{0}", Time.time);
            }, 302, GameObject.Find("Camera").GetComponent<Camera>(), ChatPopup.ChatKind.Question,
                question_data_.index);
        }
        /// <summary>
        /// Registers DebugChatPopup on the chat button; if the button is not assigned, it only logs
        /// a warning.
        /// </summary>
        private void DebugChat()
        {
            if (chat_button_ == null)
            {
                Debug.LogWarning("DebugChat is null.");
                return;
            }
            chat_button_.Init(DebugChatPopup);
        }

        public void Initialize(ProphecyManager manager, GameData.ProphecyData data)
        {
            manager_ = manager;
            question_data_ = data;

            text_limit_header_ = GameTextBank.GameTextList.GetTable(TextBankSceneName, "PROPHECYLIST_TEXT_01").text;
            text_rest_unit_minute_ = GameTextBank.GameTextList.GetTable(TextBankSceneName, "PROPHECYLIST_TEXT_02").text;
            text_rest_unit_hour_ = GameTextBank.GameTextList.GetTable(TextBankSceneName, "PROPHECYLIST_TEXT_03").text;
            text_rest_unit_day_ = GameTextBank.GameTextList.GetTable(TextBankSceneName, "PROPHECYLIST_TEXT_04").text;
            text_next_update_odds_fmt_ =
                GameTextBank.GameTextList.GetTable("Prophecy", "PROPHECY_ODDS_FIXING_FMT").text;

            // An empty cache makes the first TimeLimitCount write the label.
            show_limit_time_ = string.Empty;
            QuestionDataSet();
            frend_prophecy_button_.SetDelegate(FrendProphecyButton);
            SnsButtonTextSet();
            balloon_label_.text = GameTextBank.GameTextList.GetTable("Prophecy", "FREE_RIDE_TEXT_01").text;
            ticket_button_.SetDelegate(BalloonPopAnimation);
            balloon_close_button_.SetDelegate(PrintDetilePopClose);
            string strDate = GameTextBank.GameTextList.GetTable("Prophecy", "PROPHECY_RELEASE_DATETIME_FMT").text;

            /* 発表日時 */
            System.DateTime releaseDt = TimeUtility.FromUnixTime(question_data_.release_date);
            string settingTxt = string.Format(strDate, releaseDt.Month, releaseDt.Day, TimeUtility.GetWeekToString(releaseDt), releaseDt.Hour, releaseDt.Minute);
            release_datetime_label_.text = settingTxt;

            DebugChat();
            var ranking = AppGameData.temporary.prophecy_chat_ranking;

            API.QuestionBoardResponse boardData = manager.scene_controller_.GetBoardApiData();
            
            // With no board data from the scene, the chat button gets a total count of 0.
            int totalCount = 0;
            if(boardData != null)
            {
                totalCount = boardData.totalCount;
            }

            chat_button_.Reload(question_data_.index, ranking, totalCount, question_data_.showBoard);
            CreateEffect();
            ef_answer_jan_hint_object_.SetActive(true);

            // Questionnaire questions show no SNS or official buttons. MoveOfficialButton skips
            // those questions for the same reason.
            if (ProphecyUtil.IsQuestionnaireProphecyCategory(data.category))
            {
                twitter_button_.gameObject.SetActive(false);
                line_button_.gameObject.SetActive(false);
                face_book_button_.gameObject.SetActive(false);
                official_button_.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Coroutine. It resolves the binder tag to a file name, waits for the binder to load it,
        /// and applies the texture in the load callback.
        /// </summary>
        public IEnumerator LoadTexture()
        {
            string filename = TextureList.GetFileName(binders_.tag_);

            yield return StartCoroutine(binders_.binder_.LoadTexture(filename, delegate(SetBinderTexture in_self)
                {
                    in_self.Apply();
                }));
        }

        /// <summary>
        /// Animates the jan button and the official button to the same index together.
        /// </summary>
        public void MoveButton(int index)
        {
            JyanButtonMovePlay(index);
            MoveOfficialButton(index);
        }

        /// <summary>
        /// The curve callback starts the DrawJanButton loop only for index 0, and only when at
        /// least two jan sprites exist (both add information and comic shown). A single sprite is
        /// left as set by QuestionDataSet.
        /// </summary>
        public void JyanButtonMovePlay(int index)
        {
            jyan_button_curve_.StartAnimation(index,
                delegate()
                {
                    if (2 <= jan_button_list_.Count)
                    {
                        if (index == 0)
                        {
                            StartCoroutine(DrawJanButton());
                        }
                    }
                });
        }

        /// <summary>
        /// Questionnaire questions skip the animation because Initialize hides their official
        /// button.
        /// </summary>
        public void MoveOfficialButton(int index)
        {
            if (!ProphecyUtil.IsQuestionnaireProphecyCategory(question_data_))
            {
                official_button_curve_.StartAnimation(index);
            }
        }

        /// <summary>
        /// Three cases. A questionnaire question and a user with zero or fewer tickets both get a
        /// fixed sprite and a disabled button. Their collider is destroyed, so the button no longer
        /// receives taps. Otherwise the ticket sprite is set and the button stays active.
        /// </summary>
        public void SetTicket()
        {
            if (ProphecyUtil.IsQuestionnaireProphecyCategory(question_data_))
            {
                ticket_sprite_.spriteName = "prophecytest_ticket_05";
                ticket_button_.enabled = false;
                Destroy(ticket_button_.collider);
            }
            else if (GameSystem.user.item_data.ticket <= 0)
            {
                ticket_button_.enabled = false;
                Destroy(ticket_button_.collider);
                ticket_sprite_.spriteName = "prophecytest_ticket_01";
            }
            else
            {
                ticket_sprite_.spriteName = "prophecytest_ticket";
            }
        }

        /// <summary>
        /// Fills the static parts of the panel from question_data_, then hands the
        /// answer-state-specific parts to ProphecyTypeDataSet.
        /// </summary>
        private void QuestionDataSet()
        {
            limit_count_time_ = question_data_.time_limit_second;
            now_time_ = CalcNowLimit();
            show_limit_time_ = String.Empty;
            // The title is wrapped in a [000000]…[-] colour tag, so it renders black whatever
            // colour the label has.
            question_label_.text = "[000000]" + question_data_.test_title + "[-]";
            index_sprite_num_.SetNum(question_data_.index);
            // Categories start at 1 but sprite suffixes at 0: category 1 gives
            // "prophecytest_bar2_00" and category 3 gives "prophecytest_bar2_02".
            category_line_.spriteName = "prophecytest_bar2_0" + (question_data_.category - 1);
            category_name_.spriteName = "prophecytest_genre_0" + (question_data_.category - 1);
            category_name_.MakePixelPerfect();
            detile_button_.SetDelegate(ProphecyDetileButton);
            official_button_.SetDelegate(PushOfficialButton);
            SetTicket();
            // Cleared first, so a second Initialize does not add the sprites twice.
            jan_button_list_.Clear();

            add_information_.gameObject.SetActive(question_data_.isEditJan);
            if(add_information_.gameObject.activeSelf) {
                jan_button_list_.Add(add_information_);
                add_info_date_.text = ProphecyUtil.GetJanAddInfoShortDate(question_data_.add_jan_time_);
            }

            comic_.gameObject.SetActive(question_data_.isComic);
            if(comic_.gameObject.activeSelf) {
                // The comic starts visible only when it is the only jan sprite. Example: with add
                // information shown, the count is 1 here, so the comic starts at alpha 0 and waits
                // for DrawJanButton to fade it in.
                comic_.alpha = (jan_button_list_.Count == 0) ? 1f : 0f;
                jan_button_list_.Add(comic_);
            }

            ProphecyTypeDataSet();
        }

        /// <summary>
        /// Detail button. The layer pushed here is popped in JyanTextApiStart once a URL is known.
        /// </summary>
        private void ProphecyDetileButton(int flag)
        {
            GameSystem.button_controller.NextLayer();
            StartCoroutine(JyanTextApiStart());
        }

        /// <summary>
        /// Answer states 0 and 1 (still answering) request flag 0, which yields janUrl. States 2
        /// and 3 request flag 1, which yields janAnswerUrl. The web popup opens only when the last
        /// request ended with code 0.
        /// </summary>
        private IEnumerator JyanTextApiStart()
        {
            if (question_data_.answer_list_type == 0 || question_data_.answer_list_type == 1)
            {
                yield return StartCoroutine(JanTextApi(0));
            }
            else
            {
                yield return StartCoroutine(JanTextApi(1));
            }

            // The URL can already be cached from an earlier tap. In that case JanTextApi returns
            // at once, jyan_api_error_ keeps its earlier 0, and the popup reopens without a
            // request.
            if (jyan_text_url_ != null)
            {
                GameSystem.button_controller.BackLayer();
            }

            if (jyan_api_error_ == 0)
            {
                GameSystem.header.HeaderActiveNonDisable(false);
                GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 10);
                // PopupEnd is the close callback; it undoes the header, background and effect
                // changes made here.
                GameSystem.popup_manager.SetCaraPopup(jyan_text_url_, PopupEnd, 105,
                    manager_.scene_controller_.main_camera, false);
                manager_.SetArcanaWeekEffect(true);
            }
        }

        /// <summary>
        /// Restores the header, black background and arcana effect set by JyanTextApiStart, then
        /// runs the daily print check.
        /// </summary>
        private void PopupEnd(int flag)
        {
            GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
            GameSystem.header.HeaderActiveNonDisable(true);
            manager_.SetArcanaWeekEffect(false);

            StartCoroutine(PrintCheck());
        }

        /// <summary>
        /// Opens the official prediction page in the external browser after the CS-log connection
        /// callback fires. Against the release server, the URL is built from the "dev." prefix
        /// (when the API path contains "app-api") and the question index. Otherwise the plain URL
        /// is used.
        /// </summary>
        private void PushOfficialButton(int flag)
        {
            string type = string.Empty;

            if(GameConfig.APIServerPath.Contains("app-api"))
            {
                type = "dev.";
            }

            GameSystem.button_controller.NextLayer();
            manager_.scene_controller_.cs_log_controller.CsLogConnectionStart(delegate
            {
                URL url = URLList.GetUrl("OfficialPrediction");

                if (GameConfig.ConnectReleaseServer == ConnectServer.Rel)
                {
                    Application.OpenURL(url.GetURL(type, question_data_.index));
                }
                else
                {
                    Application.OpenURL(url.GetURL());
                }

                GameSystem.button_controller.BackLayer();
            }, 71);
        }

        
        /// <summary>
        /// Blocks input while the daily print scene runs, polling is_end once per frame.
        /// ResetButtonFlagAll then clears every layer, including ones pushed before this coroutine.
        /// </summary>
        private IEnumerator PrintCheck()
        {
            GameSystem.button_controller.NextLayer();
            GameSystem.daily_print.InScene();

            while(!GameSystem.daily_print.is_end)
            {
                yield return null;
            }

            GameSystem.button_controller.ResetButtonFlagAll();
        }
        
        /// <summary>
        /// Only state 0 (answering, before the deadline) needs the live countdown and toggle. The
        /// other states show fixed text.
        /// </summary>
        private void Update()
        {
            if (question_data_.answer_list_type == 0)
            {
                ToggleTimeCount();
            }
        }

        /// <summary>
        /// State 0 draws the countdown at once. State 1 hides the ticket button. States 2 and 3
        /// show open_answer_data in white and disable the friend button. Any other value leaves the
        /// panel unchanged.
        /// </summary>
        private void ProphecyTypeDataSet()
        {
            switch (question_data_.answer_list_type)
            {
                //プレイヤーが解答中(制限時間に引っかからず、解答していない未解答回答中)
                case 0:
                    limit_time_label_.text = string.Empty;
                    TimeLimitCount();

                    if (ProphecyUtil.IsQuestionnaireProphecyCategory(question_data_))
                    {
                        OffFriendProphecyButton();
                    }
                    break;

                //プレイヤーが解答中(占い師回答後)
                case 1:
                    GameSystem.launcher.ChangeLauncherInformation(Launcher.Launcher.InfomationPage.OldQuestionDetail);
                    limit_time_label_.text = string.Empty;
                    ticket_button_.gameObject.SetActive(false);

                    if (ProphecyUtil.IsQuestionnaireProphecyCategory(question_data_))
                    {
                        OffFriendProphecyButton();
                    }
                    break;

                //プレイヤー解答後
                case 2:
                    GameSystem.launcher.ChangeLauncherInformation(Launcher.Launcher.InfomationPage.OldQuestionList);
                    limit_time_label_.color = Color.white;
                    limit_time_label_.text = question_data_.open_answer_data;
                    OffFriendProphecyButton();
                    ticket_button_.gameObject.SetActive(false);
                    break;

                //占いおわり
                case 3:
                    GameSystem.launcher.ChangeLauncherInformation(Launcher.Launcher.InfomationPage.OldQuestionList);
                    limit_time_label_.color = Color.white;
                    limit_time_label_.text = question_data_.open_answer_data;
                    OffFriendProphecyButton();
                    ticket_button_.gameObject.SetActive(false);
                    break;
            }
        }

        /// <summary>
        /// Greys out the friend button and destroys its collider, so it can no longer receive taps.
        /// </summary>
        private void OffFriendProphecyButton()
        {
            friend_button_sprite_.spriteName = "button_others_Grey";
            frend_prophecy_button_.enabled = false;
            Destroy(frend_prophecy_button_.collider);
        }

        /// <summary>
        /// Picks unit and colour by remaining time: under 3600 s gives red minutes, under 86400 s
        /// orange hours, otherwise white days. Example: 5400 s gives 1 hour in orange, 90000 s
        /// gives 1 day, 59 s gives 0 minutes. The text is integer-divided, so it rounds down.
        /// </summary>
        private void TimeLimitCount()
        {
            string show_unit = string.Empty;
            Color color = Color.white;
            int show_limit = 0;

            if (now_time_ < 3600f)
            {
                color = new Color(1f, 0.135f, 0.135f);
                show_limit = (int)now_time_ / 60;
                show_unit = text_rest_unit_minute_;
            }
            else if (now_time_ >= 3600f && now_time_ < 86400f)
            {
                color = new Color(1f, 0.745f, 0.192f);
                show_limit = (int)now_time_ / 3600;
                show_unit = text_rest_unit_hour_;
            }
            else if (now_time_ >= 86400f)
            {
                color = Color.white;
                show_limit = (int)now_time_ / 86400;
                show_unit = text_rest_unit_day_;
            }

            // The label is written only when the number or unit changes, not on every frame.
            if (show_limit_time_ != (show_limit + show_unit))
            {
                show_limit_time_ = show_limit + show_unit;
                limit_time_label_.text = text_limit_header_ + show_limit_time_;
                limit_time_label_.color = color;
            }
        }

        /// <summary>
        /// Shows the odds-update countdown in cyan, through the odds-fixing format string.
        /// Examples: 0 s and 59 s both give 0 minutes, 125 s gives 2 minutes, and 7200 s gives 2
        /// hours.
        /// </summary>
        private void SetStartTime()
        {
            long show_limit = 0;
            string show_unit = string.Empty;

            if (next_update_time_ == 0)
            {
                show_limit = 0;
                show_unit = text_rest_unit_minute_;
            }
            else if (next_update_time_ < 60L)
            {
                show_limit = next_update_time_ / 60L;
                show_unit = text_rest_unit_minute_;
            }
            else if (next_update_time_ >= 60L && next_update_time_ < 3600L)
            {
                show_limit = next_update_time_ / 60L;
                show_unit = text_rest_unit_minute_;
            }
            else if (next_update_time_ >= 3600L)
            {
                show_limit = next_update_time_ / 3600L;
                show_unit = text_rest_unit_hour_;
            }

            if (show_limit_time_ != (show_limit + show_unit))
            {
                show_limit_time_ = show_limit + show_unit;
                limit_time_label_.text = string.Format(text_next_update_odds_fmt_, show_limit_time_);
                limit_time_label_.color = Color.cyan;
            }
        }

        /// <summary>
        /// Seconds left until limit_count_time_, never negative, returned as a float for now_time_.
        /// </summary>
        private float CalcNowLimit()
        {
            var now_limit = limit_count_time_ - TimeUtility.Now();
            return now_limit <= 0L ? 0L : now_limit;
        }

        /// <summary>
        /// Same clamping as CalcNowLimit, applied to odds_update_time.
        /// </summary>
        private void CalcNextUpdateOddsTime()
        {
            long now_next_update = 0L;
            now_next_update = question_data_.odds_update_time - TimeUtility.Now();
            now_next_update = now_next_update <= 0L ? 0L : now_next_update;
            next_update_time_ = now_next_update;
        }

        /// <summary>
        /// Decides whether the label may switch to the odds countdown; questionnaire questions
        /// never switch. Both times are put into buckets: for the deadline, 1 for minutes, 2 for
        /// hours and 3 for days; for the odds update, 1 for minutes and 2 for hours. Switching is
        /// allowed only when the deadline is in a coarser bucket, or in the same bucket with a
        /// larger number. Example: deadline 3 h (2, 3) against odds 2 h (2, 2) allows it. Deadline
        /// 30 min (1) against odds 2 h (2) does not.
        /// </summary>
        private bool IsEnabledToggle()
        {
            if (next_update_time_ < 0L)
            {
                return false;
            }
            if (ProphecyUtil.IsQuestionnaireProphecyCategory(question_data_))
            {
                return false;
            }
            
            long limit_show = 0L;
            int limit_state = 0;

            if (now_time_ < 3600f)
            {
                limit_show = (int)now_time_ / 60;
                limit_state = 1;
            }
            else if (now_time_ >= 3600f && now_time_ < 86400f)
            {
                limit_show = (int)now_time_ / 3600;
                limit_state = 2;
            }
            else if (now_time_ >= 86400f)
            {
                limit_show = (int)now_time_ / 86400;
                limit_state = 3;
            }

            long next_limit = 0L;
            int next_state = 0;

            if (next_update_time_ < 3600L)
            {
                next_limit = next_update_time_ / 60L;
                next_state = 1;
            }
            else if (next_update_time_ >= 3600L)
            {
                next_limit = next_update_time_ / 3600L;
                next_state = 2;
            }

            if (limit_state < next_state || limit_state == next_state && limit_show <= next_limit)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs every frame in state 0. It refreshes both countdowns, draws whichever one
        /// toggle_flag_ selects, and starts a fade-out once the display time is up and
        /// IsEnabledToggle allows switching.
        /// </summary>
        private void ToggleTimeCount()
        {
            now_time_ = CalcNowLimit();
            CalcNextUpdateOddsTime();
            toggle_timer_ += Time.deltaTime;

            if (!toggle_flag_)
            {
                TimeLimitCount();
            }
            else
            {
                SetStartTime();
            }

            if (!fade_out_flag_ && toggle_timer_ >= (ToggleDisplayTime - ToggleFadeTime) && IsEnabledToggle() )
            {
                ToggleFadeOut();
            }
        }

        /// <summary>
        /// Flips the shown countdown, but the AND with IsEnabledToggle forces it back to the
        /// deadline when switching is no longer allowed. The cache is cleared so the next draw
        /// writes the newly selected text.
        /// </summary>
        private void RefreshToggle()
        {
            bool act = true;
            toggle_flag_ ^= act;
            toggle_flag_ &= IsEnabledToggle();
            show_limit_time_ = String.Empty;
        }

        /// <summary>
        /// Fades the limit label from 1 to 0 over ToggleFadeTime along label_curve_. from and to
        /// are set after Begin so the tween runs from full opacity.
        /// </summary>
        private void ToggleFadeOut()
        {
            fade_out_flag_ = true;
            label_alpha_tween_ = TweenAlpha.Begin(limit_time_label_.gameObject, ToggleFadeTime, 1f);
            label_alpha_tween_.from = 1f;
            label_alpha_tween_.to = 0f;
            label_alpha_tween_.animationCurve = label_curve_;

            label_alpha_tween_.SetOnFinished(OnFinishedToggleFade);
        }

        private void ToggleFadeIn()
        {
            label_alpha_tween_ = TweenAlpha.Begin(limit_time_label_.gameObject, ToggleFadeTime, 1f);
            label_alpha_tween_.from = 0f;
            label_alpha_tween_.to = 1f;
            label_alpha_tween_.animationCurve = label_curve_;

            label_alpha_tween_.SetOnFinished(OnFinishedToggleFade);
        }

        /// <summary>
        /// Tells the two fades apart by their target alpha. After the fade-out, it switches the
        /// content and fades back in. After the fade-in, it clears the fade flag and zeroes the
        /// timer, which starts the next 2 s cycle.
        /// </summary>
        private void OnFinishedToggleFade()
        {
            if (label_alpha_tween_.to == 0f)
            {
                RefreshToggle();
                ToggleFadeIn();
            }
            else if (label_alpha_tween_.to == 1f)
            {
                fade_out_flag_ = false;
                toggle_timer_ = 0f;
            }
        }

        /// <summary>
        /// Friend-invite button. The flag chooses between showing the invite balloon (0) and hiding
        /// it and running the daily-clear flow (1).
        /// </summary>
        private void FrendProphecyButton(int flag)
        {
            GameSystem.button_controller.NextLayer();
            StartCoroutine(PrintClearApi(flag));
        }

        /// <summary>
        /// For flag 1, it reports the friend-invite daily clear and waits for the daily print scene
        /// to end. It then runs the special-event task check before resetting all button flags and
        /// the button's own layer.
        /// </summary>
        private IEnumerator PrintClearApi(int flag)
        {
            if (flag == 0)
            {
                manager_.AnswerFrendBalloonActive(true);
            }
            else if (flag == 1)
            {
                manager_.AnswerFrendBalloonActive(false);
            }

            if (flag == 1)
            {
                GameSystem.button_controller.NextLayer();
                frend_prophecy_button_.OutLayer();
                yield return StartCoroutine(GameSystem.daily_print.PrintClearApi(DailyPrint.DailyPrint.DailyClearKey.Daily_Clear_ProphecyInviteFriend)
);
                GameSystem.daily_print.InScene();

                while(!GameSystem.daily_print.is_end)
                {
                    yield return null;
                }

                yield return manager_.StartCoroutine(SpecialEvent.SpecialEventPrintProsess.TaskCheck(manager_, manager_.EventPrintInstance));
                GameSystem.button_controller.ResetButtonFlagAll();
                frend_prophecy_button_.ResetLayer();
            }
        }

        /// <summary>
        /// Coroutine that fetches the jan text URL for the given answer flag. Its result is left in
        /// jyan_text_url_ and jyan_api_error_ for JyanTextApiStart to read.
        /// </summary>
        private IEnumerator JanTextApi(int type)
        {
            if (jyan_text_url_ != null)
            {
                yield break;
            }

            GameSystem.button_controller.NextLayer();
            API.PredictionJanTextAPI api = new API.PredictionJanTextAPI(this);
            API.PredictionJanTextAPI.PostData post_param = new API.PredictionJanTextAPI.PostData();
            post_param.answerFlag = type;
            post_param.predictionId = question_data_.index;
            api.SetPostParam(post_param);
            GameSystem.scene_manager.ActiveLoadingIcon(true);
            yield return StartCoroutine(api.RequestToPost());
            GameSystem.scene_manager.ActiveLoadingIcon(false);
            // The code comes from the success data, else from error_data. When both are null, it
            // is -1.
            int error_code = 0;

            if (api.data != null)
            {
                error_code = api.data.code;
            }
            else if (api.error_data != null)
            {
                error_code = api.error_data.code;
            }
            else
            {
                error_code = -1;
            }

            jyan_api_error_ = error_code;

            // On success, this pops the layer pushed here, then picks janUrl for flag 0 or
            // janAnswerUrl for flag 1.
            if (error_code == 0)
            {
                GameSystem.button_controller.BackLayer();

                if (type == 0)
                {
                    jyan_text_url_ = api.data.janUrl;
                }
                else if(type == 1)
                {
                    jyan_text_url_ = api.data.janAnswerUrl;
                }

                // WebViewを表示するURLがなければエラー
                if (jyan_text_url_ == null)
                {
                    GameSystem.button_controller.BackLayer();
                    // Setting -1 stops JyanTextApiStart from opening the web popup with a null
                    // URL.
                    jyan_api_error_ = -1;

                    string PopupMessage = GameTextBank.GameTextList.GetTable("Popup", "JYAN_NON_WEBVIEW_TEXT_01").text;
                    GameSystem.popup_manager.SetPopup(0, new Vector2(GameSystem.popup_manager.width_size, 300), true, false,
                        PopupMessage);
                    yield break;
                }
            }
            else
            {
                GameSystem.button_controller.BackLayer();

                switch (error_code)
                {
                    // A -1 code gets a popup whose button calls CodeErrorPopButton, which retries.
                    // Both branches wait one frame, then wait while any popup is active.
                    case -1:
                        API.ErrorCodeList.ErrorCodePopup(error_code, 100, null, CodeErrorPopButton, 100);
                        yield return null;

                        while (GameSystem.popup_manager.PopupIsActive())
                        {
                            yield return null;
                        }
                        break;
                    // Every other server code gets a popup whose button sends the user to the
                    // title scene.
                    default:
                        API.ErrorCodeList.ErrorCodePopup(error_code, 100, ErrorPopButton);
                        yield return null;

                        while (GameSystem.popup_manager.PopupIsActive())
                        {
                            yield return null;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Leaves the scene for Title after a server error popup is dismissed.
        /// </summary>
        private void ErrorPopButton(int flag)
        {
            GameSystem.scene_manager.NextScene((int)SceneName.Title, true, true);
        }

        /// <summary>
        /// Retries the whole jan text flow after a -1 error popup.
        /// </summary>
        private void CodeErrorPopButton(int flag)
        {
            StartCoroutine(JyanTextApiStart());
        }

        /// <summary>
        /// iTween.ScaleFrom animates from the given scale back to the object's current scale. So
        /// true grows the popup from 0 to 1, and false shrinks it from 1 to 0, both over 0.2 s. In
        /// both cases the object stays active.
        /// </summary>
        public void NonFriendPopAnima(bool active)
        {
            if (active)
            {
                non_friend_pop_obj_.SetActive(true);
                non_friend_pop_obj_.transform.localScale = Vector3.one;
                Hashtable param = new Hashtable();
                param.Clear();
                param.Add("islocal", true);
                param.Add("scale", Vector3.zero);
                param.Add("time", 0.2f);
                param.Add("easetype", iTween.EaseType.easeOutQuint);
                iTween.ScaleFrom(non_friend_pop_obj_, param);
            }
            else
            {
                non_friend_pop_obj_.SetActive(true);
                non_friend_pop_obj_.transform.localScale = Vector3.zero;
                Hashtable param = new Hashtable();
                param.Clear();
                param.Add("islocal", true);
                param.Add("scale", Vector3.one);
                param.Add("time", 0.2f);
                param.Add("easetype", iTween.EaseType.easeOutQuint);
                iTween.ScaleFrom(non_friend_pop_obj_, param);
            }
        }

        /// <summary>
        /// Builds the share text for the three SNS buttons from the question index and the title.
        /// BBCode is removed from the title first, so colour tags like the one QuestionDataSet adds
        /// are not posted.
        /// </summary>
        private void SnsButtonTextSet()
        {
            string removedBracketTitle = InterdictionTextCheck.RemoveBBCode(question_data_.test_title);
            twitter_button_.snsType = SNSButton.SNSType.Twitter;
            twitter_button_.cs_log_param = question_data_.index;
            twitter_button_.SetText(
                string.Format(GameTextBank.GameTextList.GetTable("Twitter", "TW_PROPHECY").text, question_data_.index,
                    removedBracketTitle));
            line_button_.cs_log_param = question_data_.index;
            line_button_.SetText(
                string.Format(GameTextBank.GameTextList.GetTable("LINE", "LINE_PROPHECY").text, question_data_.index,
                    removedBracketTitle));
            face_book_button_.cs_log_param = question_data_.index;
            face_book_button_.SetText(string.Format(GameTextBank.GameTextList.GetTable("Facebook", "FB_PROPHECY").text,
                question_data_.index, removedBracketTitle));
        }

        /// <summary>
        /// Pops the ticket balloon from scale 0 to 1 over 0.1 s and pushes a layer that
        /// DetilePopClose pops. Removing DetilePopClose keeps a handler left by an earlier close
        /// from firing when this tween finishes.
        /// </summary>
        private void BalloonPopAnimation(int flag)
        {
            GameSystem.button_controller.NextLayer();
            ticket_balloon_obj_.SetActive(true);

            ballon_scale_ = TweenScale.Begin(ticket_balloon_obj_, 0.1f, Vector3.zero);
            ballon_scale_.from = Vector3.zero;
            ballon_scale_.to = Vector3.one;
            ballon_scale_.animationCurve = pop_scale_curve_;
            ballon_scale_.onFinished.Add(new EventDelegate(PopBalloonActive));
            ballon_scale_.RemoveOnFinished(new EventDelegate(DetilePopClose));
        }

        /// <summary>
        /// Shown only after the pop-in finishes, so the close button cannot be tapped
        /// mid-animation.
        /// </summary>
        private void PopBalloonActive()
        {
            balloon_close_button_.gameObject.SetActive(true);
        }

        /// <summary>
        /// Reverses the balloon tween from 1 to 0. The close button is hidden at once, and
        /// DetilePopClose runs when the tween ends.
        /// </summary>
        private void PrintDetilePopClose(int flag)
        {
            balloon_close_button_.gameObject.SetActive(false);
            ballon_scale_ = TweenScale.Begin(ticket_balloon_obj_, 0.1f, Vector3.one);
            ballon_scale_.from = Vector3.one;
            ballon_scale_.to = Vector3.zero;
            ballon_scale_.animationCurve = pop_scale_curve_;
            ballon_scale_.RemoveOnFinished(new EventDelegate(PopBalloonActive));
            ballon_scale_.onFinished.Add(new EventDelegate(DetilePopClose));
        }

        /// <summary>
        /// Final step of closing: it hides the balloon and pops the layer pushed by
        /// BalloonPopAnimation.
        /// </summary>
        private void DetilePopClose()
        {
            balloon_close_button_.gameObject.SetActive(false);
            ticket_balloon_obj_.SetActive(false);
            GameSystem.button_controller.BackLayer();
        }

        /// <summary>
        /// Creates the jan hint effect only once, hidden and parented at the origin of the detail
        /// button. Initialize activates it after this returns.
        /// </summary>
        private void CreateEffect()
        {
            Transform effect = null;

            if (ef_answer_jan_hint_object_ == null)
            {
                effect = manager_.scene_controller_.effect_manager.Create("ef_answer_jan_hint");
                effect.gameObject.SetActive(false);
                effect.parent = detile_button_.transform;
                effect.localPosition = Vector3.zero;
                effect.localScale = new Vector3(568f, 568f, 568f);
                ef_answer_jan_hint_object_ = effect.gameObject;
                effect = null;
            }
        }

        /// <summary>
        /// Endless cycle over the jan sprites. The first sprite shows for 1 s and fades out; each
        /// later sprite fades in, holds 1 s and fades out; then the first fades back in. With two
        /// sprites, one cycle takes 1 + 0.5 + 2 + 0.5 = 4 s. Each wait matches the 0.5 s tween it
        /// follows.
        /// </summary>
        private IEnumerator DrawJanButton()
        {
            jan_button_list_[0].alpha = 1f;
            for (int i = 1; i < jan_button_list_.Count; i++)
            {
                jan_button_list_[i].alpha = 0f;
            }
            
            yield return jan_button_show__;
            
            TweenAlpha alpha = TweenAlpha.Begin(jan_button_list_[0].gameObject, ToggleFadeTime, 1f);
            alpha.from = 1f;
            alpha.to = 0f;
            alpha.animationCurve = label_curve_;
            
            yield return jan_button_fade_;
            
            for (int i = 1; i < jan_button_list_.Count; i++)
            {
                alpha = TweenAlpha.Begin(jan_button_list_[i].gameObject, ToggleFadeTime, 0f);
                alpha.from = 0f;
                alpha.to = 1f;
                alpha.animationCurve = label_curve_;
                
                yield return jan_button_fade_;
                
                yield return jan_button_show__;
                
                alpha = TweenAlpha.Begin(jan_button_list_[i].gameObject, ToggleFadeTime, 1f);
                alpha.from = 1f;
                alpha.to = 0f;
                alpha.animationCurve = label_curve_;
                
                yield return jan_button_fade_;
            }

            alpha = TweenAlpha.Begin(jan_button_list_[0].gameObject, ToggleFadeTime, 0f);
            alpha.from = 0f;
            alpha.to = 1f;
            alpha.animationCurve = label_curve_;
            
            yield return jan_button_fade_;
            
            // The next cycle is a new coroutine, and this one ends. The loop runs until the
            // coroutines on this component stop.
            StartCoroutine(DrawJanButton());
        }

        /// <summary>
        /// If any popup is active when the panel is destroyed, it is released, even one not opened
        /// by this class.
        /// </summary>
        void OnDestroy()
        {
            if (GameSystem.popup_manager.PopupIsActive())
            {
                GameSystem.popup_manager.Release();
            }
        }
    }
}

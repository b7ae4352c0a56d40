/*
 * Drives one answer button of a prophecy question. Initialize stores the answer, its index, the
 * friend ride count and the questionnaire result, then builds the hit effect, fills labels and
 * sprites, and lays out the overlap icons; SetOdds later rewrites only the gold label. The label
 * text cycles in a FadeAnimation coroutine: for each placed answer it fades the bet text and its
 * flag and ticket sprites in and out, then restarts itself. Clicks go to the manager with this
 * button's index, and the balloon shows a friend name that iTween scales in or out.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Academy.Prophecy
{
    //--------------------------------------------------------------
    //! @brief 占い回答ボタン
    //--------------------------------------------------------------
    public class AnswerButton : UI.ButtonTemplate
    {
        /// <summary>
        /// Both sizes are 24, so switching between them leaves the font size unchanged.
        /// </summary>
        private const int non_toglle_font_size_ = 24;
        private const int toglle_font_size_ = 24;
        /// <summary>
        /// Length in seconds of every alpha fade, and of the wait after each fade in FadeAnimation.
        /// </summary>
        private const float fade_time_ = 0.5f;

        #region serialize fields
        [SerializeField]
        UILabel ui_label_;
        [SerializeField]
        UILabel gold_label_;
        [SerializeField]
        UISprite answer_num_sprite_;
        [SerializeField]
        UnityEngine.GameObject prophecy_balloon_object_;
        [SerializeField]
        UILabel balloon_name_label_;
        [SerializeField]
        UnityEngine.AnimationCurve label_curve_;
        [SerializeField]
        UISprite ticket_sprite_;
        [SerializeField]
        UISprite flag_sprite_;
        [SerializeField]
        Common.BadgeNum ride_badge_;
        [SerializeField]
        UISprite ride_badge_sprite_;
        [SerializeField]
        UISprite overlap_sprite_;
        [SerializeField]
        Transform overlap_root_;
        #endregion
        #region member fields

        /// <summary>
        /// Replaced in Initialize by the manager's current question. The overlap icons, gold label
        /// and fade text read it.
        /// </summary>
        private Academy.GameData.ProphecyData question_data_ = new Academy.GameData.ProphecyData();
        /// <summary>
        /// Icons for the overlap slots. Entry 0 is the serialized template itself, later entries
        /// are clones, and the list only grows.
        /// </summary>
        private List<UISprite> overlap_sprite_list_ = new List<UISprite>();
        private UnityEngine.GameObject answer_hit_effect_ = null;
        private TweenAlpha label_alpha_tween_;
        Academy.GameData.ProphecyAnswerData answer_data_;
        ProphecyManager manager_;
        int answer_num_;
        int badge_num_;
        API.QuestionnaireResult que_data_;
        /// <summary>
        /// Handle of the running FadeAnimation, kept so ButtonDataSet can stop it before starting a
        /// new one.
        /// </summary>
        UnityEngine.Coroutine fade_cor_;
        #endregion

        #region methods

        /// <summary>
        /// 初期化
        /// </summary>
        public void Initialize(ProphecyManager manager, Academy.GameData.ProphecyAnswerData data, int num, API.FriendAnsNumsData ride_data, API.QuestionnaireResult que_data)
        {
            // Initialize may run more than once on the same button. The data fields are
            // overwritten each time, while the hit effect, the template entry in the icon list and
            // manager_ are set only on the first call.
            answer_data_ = data;
            answer_num_ = num;
            que_data_ = que_data;
            // Reads the question through the manager passed in, even on later calls where manager_
            // keeps the first one.
            question_data_ = manager.scene_controller_.GetQuestionData();
            if (ProphecyUtil.IsQuestionnaireProphecyCategory(question_data_))
            {
                // For questionnaire questions the label shows only when the selected prophecy's
                // answer_list_type is 3; for all other questions it always shows.
                gold_label_.gameObject.SetActive(AppGameData.temporary.select_prophecy_data.answer_list_type == 3);
            }
            else
            {
                gold_label_.gameObject.SetActive(true);
            }
            // Without ride data the button acts as if no friend picked this answer, so the badge
            // count is 0.
            if (ride_data == null)
            {
                ride_data = new API.FriendAnsNumsData();
                ride_data.answerId = num;
                ride_data.num = 0;
            }
            badge_num_ = ride_data.num;
            // Checked by instance ID so that repeated Initialize calls don't add the template
            // twice.
            if (!overlap_sprite_list_.Exists(p => p.GetInstanceID() == overlap_sprite_.GetInstanceID()))
            {
                overlap_sprite_list_.Add(overlap_sprite_);
            }
            if (manager_ == null)
            {
                manager_ = manager;
            }
            // Order matters: ButtonDataSet reads badge_num_ and que_data_ set above, and its
            // coroutine uses manager_ for text lookups.
            EffectCreate();
            ButtonDataSet();
            SetOverlapIcon();
        }
        public void SetOdds(double new_odds)
        {
            // Updates the stored answer in place, so later gold labels and the next fade cycle use
            // the new odds.
            answer_data_.odds_rate = new_odds;
            SetGoldLabel();
        }

        /// <summary>
        /// 重複免疫アイコン設定
        /// </summary>
        public void SetOverlapIcon()
        {
            // An answer_list_type of 3 hides the overlap icons entirely.
            if (question_data_.answer_list_type != 3)
            {
                overlap_root_.gameObject.SetActive(true);
                // When onceAnswerFlag is 1 no clones are made, and only the icons already in the
                // list are shown.
                if (question_data_.onceAnswerFlag != 1)
                {
                    // 重複免疫のアイコン数
                    int overlap_count = ProphecyList.ProphecyListUtil.GetPredictionOverlapCnt(question_data_);
                    // Clones are laid out left to right, 0.8 of a sprite width apart: with width
                    // 40, the icon added while the list holds 2 sits at x = 64. The list never
                    // shrinks, so a later question that needs fewer slots keeps the extra icons.
                    while (overlap_count > overlap_sprite_list_.Count)
                    {
                        UISprite overlap = Instantiate(overlap_sprite_);
                        overlap.transform.parent = overlap_root_;
                        overlap.transform.localPosition = UnityEngine.Vector3.right * (overlap.width * 0.8f) * (float)overlap_sprite_list_.Count;
                        overlap.transform.localRotation = UnityEngine.Quaternion.identity;
                        overlap.transform.localScale = UnityEngine.Vector3.one;
                        overlap_sprite_list_.Add(overlap);
                    }
                }
                // Slots below the answer count get the confident sprite (_02) or the plain one
                // (_01), and the rest get the empty one (_00). With 2 answers and 4 icons, two are
                // filled and two show _00.
                int data_max = ProphecyUtil.GetAnswerCount(answer_data_);
                for (int i = 0; i < overlap_sprite_list_.Count; i++)
                {
                    if (data_max > i)
                    {
                        if (answer_data_.answer_data_[i].confidence_flag == 1)
                        {
                            overlap_sprite_list_[i].spriteName = "prophecytest_pre_02";
                        }
                        else
                        {
                            overlap_sprite_list_[i].spriteName = "prophecytest_pre_01";
                        }
                    }
                    else
                    {
                        // 空き
                        overlap_sprite_list_[i].spriteName = "prophecytest_pre_00";
                    }
                }
            }
            else
            {
                overlap_root_.gameObject.SetActive(false);
            }
        }
        public void BalloonNameSet(List<Academy.GameData.FriendProphecyData> friend_data, int select_num)
        {
            // An empty text makes BalloonActive do nothing, so a button with no friends never
            // shows the balloon.
            if (friend_data == null || friend_data.Count == 0)
            {
                balloon_name_label_.text = string.Empty;
                return;
            }
            string send_name = string.Empty;
            // With two or more friends, the suffix is the PROPHECY_FRIEND_01 text filled with the
            // number of other friends: 3 friends give 2.
            if (friend_data.Count >= 2)
            {
                send_name = string.Format(GameTextBank.GameTextList.GetTable(manager_.TextBankSceneName, "PROPHECY_FRIEND_01").text, friend_data.Count - 1);
            }
            // Only the first entry after sorting by select_num is named.
            List<Academy.GameData.FriendProphecyData> sorted_data = ProphecyUtil.SortFriendData(friend_data, select_num);
            balloon_name_label_.text = string.Format("{0}{1}", sorted_data[0].name, send_name);
        }

        /// <summary>
        /// 吹き出し表示
        /// </summary>
        /// <param name="active">適用</param>
        public void BalloonActive(bool active)
        {
            // Skips the tween entirely when BalloonNameSet left no name.
            if (balloon_name_label_.text == string.Empty) return;
            if (active)
            {
                // Opening: the balloon starts at zero and scales up to one over 0.2 s in local
                // space.
                prophecy_balloon_object_.transform.localScale = UnityEngine.Vector3.zero;
                System.Collections.Hashtable hashTable = new System.Collections.Hashtable();
                hashTable.Clear();
                hashTable.Add("islocal", true);
                hashTable.Add("scale", UnityEngine.Vector3.one);
                hashTable.Add("time", 0.2f);
                hashTable.Add("easetype", iTween.EaseType.easeOutQuint);
                iTween.ScaleTo(prophecy_balloon_object_, hashTable);
            }
            else
            {
                // Closing: iTween's ScaleFrom jumps to the given scale and animates back to the
                // current one, so with the current scale set to zero the balloon shrinks from one
                // to zero. BalloonActiveEnd then sets zero again when the tween completes.
                prophecy_balloon_object_.transform.localScale = UnityEngine.Vector3.zero;
                System.Collections.Hashtable hashTable = new System.Collections.Hashtable();
                hashTable.Clear();
                hashTable.Add("islocal", true);
                hashTable.Add("scale", UnityEngine.Vector3.one);
                hashTable.Add("time", 0.2f);
                hashTable.Add("easetype", iTween.EaseType.easeOutQuint);
                // iTween calls this method by name on the target object, so renaming
                // BalloonActiveEnd breaks the callback.
                hashTable.Add("oncomplete", "BalloonActiveEnd");
                hashTable.Add("oncompletetarget", gameObject);
                iTween.ScaleFrom(prophecy_balloon_object_, hashTable);
            }
        }

        /// <summary>
        /// 回答時エフェクト表示
        /// </summary>
        /// <param name="active">適用</param>
        public void AnswerHieEffectActive(bool active)
        {
            // The effect exists only after Initialize has called EffectCreate.
            answer_hit_effect_.SetActive(active);
        }

        public override void Click()
        {
            // Sends this button's index; the manager decides what the press means.
            manager_.PushAnswerButton(answer_num_);
        }
        #endregion
        #region private methods

        /// <summary>
        /// エフェクト作成
        /// </summary>
        private void EffectCreate()
        {
            UnityEngine.Transform effect_object = null;
            // Created once per button; later Initialize calls keep the existing effect.
            if (answer_hit_effect_ == null)
            {
                effect_object = manager_.scene_controller_.effect_manager.Create("ef_answer_flameflash");
                effect_object.gameObject.SetActive(false);
                // Parented under the button's sprite and kept hidden until AnswerHieEffectActive
                // turns it on.
                effect_object.parent = ui_sprite_.gameObject.transform;
                effect_object.localScale = UnityEngine.Vector3.one;
                effect_object.localPosition = UnityEngine.Vector3.zero;
                answer_hit_effect_ = effect_object.gameObject;
                effect_object = null;
            }
        }

        /// <summary>
        /// 吹き出し表示終了
        /// </summary>
        private void BalloonActiveEnd()
        {
            prophecy_balloon_object_.transform.localScale = UnityEngine.Vector3.zero;
        }

        /// <summary>
        /// ボタン初期化
        /// </summary>
        void ButtonDataSet()
        {
            // Sprite names are one-based with two digits: answer index 0 selects
            // number_question_01.
            answer_num_sprite_.spriteName = string.Format("number_question_{0:00}", answer_num_ + 1);
            ui_label_.fontSize = non_toglle_font_size_;
            // The [000000] and [-] tags are NGUI color markup that draw the answer word in black.
            ui_label_.text = "[000000]" + answer_data_.answer_word + "[-]";
            ride_badge_.BadgeNumSet(badge_num_);
            SetGoldLabel();
            // The ticket, flag and ride badge start invisible; only FadeAnimation fades them in.
            ticket_sprite_.alpha = 0;
            flag_sprite_.alpha = 0;
            ride_badge_sprite_.alpha = 0;

            // The background sprite is _04 when IsConfidence reports a confident answer, _00 for
            // other placed answers, and _01 when nothing has been placed.
            if (answer_data_.answer_data_.Count > 0)
            {
                if (answer_data_.IsConfidence())
                {
                    SetSprite("prophecytest_choices_04");
                }
                else
                {
                    SetSprite("prophecytest_choices_00");
                }
            }
            else
            {
                // 未回答
                SetSprite("prophecytest_choices_01");
            }
            // Stopping the previous loop keeps a repeated Initialize from running two fade cycles
            // on the same label.
            if (fade_cor_ != null)
            {
                StopCoroutine(fade_cor_);
            }
            fade_cor_ = StartCoroutine(FadeAnimation());
        }


        /// <summary>
        /// ゴールドラベル表示
        /// </summary>
        void SetGoldLabel()
        {
            // Questionnaire questions show server results in the form chosen by
            // questionResultDisp; other questions show the odds.
            if (ProphecyUtil.IsQuestionnaireProphecyCategory(question_data_))
            {
                float current_answer_par = 0.0f;
                uint current_answer_count = 0;
                // サーバーから取得した情報
                if (que_data_ != null)
                {
                    current_answer_par = que_data_.answerPer;
                    current_answer_count = que_data_.answerCnt;
                }

                string show_str = string.Empty;

                switch (question_data_.questionResultDisp)
                {
                    case API.QuestionnaireDataImpl.QuestionResultDisp.Percent:
                        GameTextBank.GameTextList.GetText("Prophecy", "QUESTION_RESULT_PERCENT", ref show_str);
                        gold_label_.text = string.Format(show_str, current_answer_par);
                        break;
                    case API.QuestionnaireDataImpl.QuestionResultDisp.PercentAndVote:
                        GameTextBank.GameTextList.GetText("Prophecy", "QUESTION_RESULT_PERCENT_AND_VOTE", ref show_str);
                        // The count is grouped by thousands, so 12345 votes show as 12,345 in a
                        // culture that uses commas.
                        gold_label_.text = string.Format(show_str, current_answer_count.ToString("#,0"), current_answer_par);
                        break;
                    case API.QuestionnaireDataImpl.QuestionResultDisp.NotReleased:
                    default:
                        gold_label_.text = string.Empty;
                        break;
                }
            }
            else
            {
                gold_label_.text = "[000000]×";
                string odds = answer_data_.odds_rate.ToString("f1");
                // Odds of 10 or more are colored red: 12.34 gives [000000]×[ff0000]12.3[-][-],
                // while 3.0 gives [000000]×3.0[-].
                if (answer_data_.odds_rate >= 10)
                {
                    odds = "[ff0000]" + answer_data_.odds_rate.ToString("f1") + "[-]";
                }
                gold_label_.text += odds + "[-]";
            }
        }

        /// <summary>
        /// テキスト演出
        /// </summary>
        IEnumerator FadeAnimation()
        {
            // Each cycle starts from the plain answer word. With no placed answers the coroutine
            // ends here and the word stays.
            ui_label_.fontSize = non_toglle_font_size_;
            ui_label_.text = "[000000]" + answer_data_.answer_word + "[-]";
            if (answer_data_.answer_data_.Count == 0)
            {
                yield break;
            }
            // A cycle with n answers lasts 1.5 + 0.5 + 2.5 n + 0.5 seconds, so two answers give
            // 7.5 s before the coroutine starts again.
            yield return new WaitForSeconds(1.5f);
            // TweenAlpha.Begin returns the tween, and its from, to and curve are overwritten so
            // the fade runs from 1 to 0 along label_curve_.
            label_alpha_tween_ = TweenAlpha.Begin(ui_label_.gameObject, fade_time_, 1.0f);
            label_alpha_tween_.from = 1;
            label_alpha_tween_.to = 0;
            label_alpha_tween_.animationCurve = label_curve_;
            yield return new WaitForSeconds(fade_time_);
            // When friends chose this answer, the ride badge fades in once per cycle and fades out
            // with the last answer below.
            if (badge_num_ > 0)
            {
                label_alpha_tween_ = TweenAlpha.Begin(ride_badge_.gameObject, fade_time_, 1.0f);
                label_alpha_tween_.from = 0;
                label_alpha_tween_.to = 1;
                label_alpha_tween_.animationCurve = label_curve_;
            }
            GameTextBank.TextTable answer_text = GameTextBank.GameTextList.GetTable(manager_.TextBankSceneName, "PROPHECY_ANSWER_01");
            string text_format = answer_text.text;
            // For each answer: fade in the bet text and its flag or ticket, hold for 1.5 s, then
            // fade them out.
            for (int i = 0; i < answer_data_.answer_data_.Count; i++)
            {
                ui_label_.fontSize = toglle_font_size_;
                if (ProphecyUtil.IsQuestionnaireProphecyCategory(question_data_))
                {
                    // Questionnaire questions show one fixed text instead of the bet details.
                    ui_label_.text = GameTextBank.GameTextList.GetTable(manager_.TextBankSceneName, "PROPHECY_ANSWER_02").text;
                }
                else
                {
                    // Fills the PROPHECY_ANSWER_01 format with the bet price grouped by thousands,
                    // the odds at one decimal and the one-based answer number.
                    ui_label_.text = string.Format(text_format, answer_data_.answer_data_[i].bet_price.ToString("#,0"),
                        answer_data_.answer_data_[i].bet_odds_rate.ToString("f1"), i + 1);
                }
                label_alpha_tween_ = TweenAlpha.Begin(ui_label_.gameObject, fade_time_, 1.0f);
                label_alpha_tween_.from = 0;
                label_alpha_tween_.to = 1;
                label_alpha_tween_.animationCurve = label_curve_;
                if (answer_data_.answer_data_[i].confidence_flag == 1)
                {
                    label_alpha_tween_ = TweenAlpha.Begin(flag_sprite_.gameObject, fade_time_, 1.0f);
                    label_alpha_tween_.from = 0;
                    label_alpha_tween_.to = 1;
                    label_alpha_tween_.animationCurve = label_curve_;
                }
                // フリーライドステータスの場合
                if (answer_data_.answer_data_[i].free_ride_id > 0)
                {
                    label_alpha_tween_ = TweenAlpha.Begin(ticket_sprite_.gameObject, fade_time_, 1.0f);
                    label_alpha_tween_.from = 0;
                    label_alpha_tween_.to = 1;
                    label_alpha_tween_.animationCurve = label_curve_;
                }
                yield return new WaitForSeconds(fade_time_);
                yield return new WaitForSeconds(1.5f);
                label_alpha_tween_ = TweenAlpha.Begin(ui_label_.gameObject, fade_time_, 1.0f);
                label_alpha_tween_.from = 1;
                label_alpha_tween_.to = 0;
                label_alpha_tween_.animationCurve = label_curve_;
                if (answer_data_.answer_data_[i].confidence_flag == 1)
                {
                    label_alpha_tween_ = TweenAlpha.Begin(flag_sprite_.gameObject, fade_time_, 1.0f);
                    label_alpha_tween_.from = 1;
                    label_alpha_tween_.to = 0;
                    label_alpha_tween_.animationCurve = label_curve_;
                }
                // フリーライドステータスの場合
                if (answer_data_.answer_data_[i].free_ride_id > 0)
                {
                    label_alpha_tween_ = TweenAlpha.Begin(ticket_sprite_.gameObject, fade_time_, 1.0f);
                    label_alpha_tween_.from = 1;
                    label_alpha_tween_.to = 0;
                    label_alpha_tween_.animationCurve = label_curve_;
                }
                if (badge_num_ > 0 && i == answer_data_.answer_data_.Count - 1)
                {
                    label_alpha_tween_ = TweenAlpha.Begin(ride_badge_.gameObject, fade_time_, 1.0f);
                    label_alpha_tween_.from = 1;
                    label_alpha_tween_.to = 0;
                    label_alpha_tween_.animationCurve = label_curve_;
                }
                yield return new WaitForSeconds(fade_time_);
            }
            ui_label_.fontSize = non_toglle_font_size_;
            ui_label_.text = "[000000]" + answer_data_.answer_word + "[-]";
            label_alpha_tween_ = TweenAlpha.Begin(ui_label_.gameObject, fade_time_, 1.0f);
            label_alpha_tween_.from = 0;
            label_alpha_tween_.to = 1;
            label_alpha_tween_.animationCurve = label_curve_;
            yield return new WaitForSeconds(fade_time_);
            // Starts a fresh cycle and stores its handle, so StopCoroutine in ButtonDataSet
            // targets the newest run.
            fade_cor_ = StartCoroutine(FadeAnimation());
        }
        #endregion
    }
}

/*
 * Drives the daily print panel. SetData fills each theme row from the server print data, OpenStart
 * plays the grow-in animation once the base texture loads, and CloseStart shrinks the panel away
 * and ends in Close or RecoveryClose. ClearTheme stamps newly achieved themes and can lead to the
 * story popup. Tapping a theme opens its detail balloon, and the recovery button spends amethyst
 * through PrintRecoveryApi and reopens a new print. Steps push an input layer with NextLayer and
 * pop it with BackLayer when the matching animation or request ends, so these pairs must stay
 * balanced. iTween calls its callbacks by method name.
 */
namespace Academy.DailyPrint
{
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;
	using Academy.Common;
	using API;
	using Academy.UI;
	using Academy.BookShelf;
    using CRI;

    //=====================================
    /// <summary>
    /// デイリープリント画面.
    /// </summary>
    //=====================================
    public class DailyPrintObject : MonoBehaviour
    {
        /// <summary>
        /// Pairs a texture tag with the binder that loads it. LoadBaseTexture resolves tag_ to a
        /// file name through TextureList.
        /// </summary>
        [System.Serializable]
        struct BinderFile
        {
            public string tag_;
            public SetBinderTexture binder_;
        }

        /// <summary>
        /// Slots per entry for GetText. MaxNum is the stride, 3.
        /// </summary>
        enum TextType
        {
            Difficulty = 0,
            Theme, //Keyword
            Detail, //Read
            MaxNum,
        }

        /// <summary>
        /// Collapsed position where the panel starts opening and ends closing. default_pos_* is the
        /// fully open position.
        /// </summary>
        private const float header_pos_x = -240.0f;
        private const float header_pos_y = 420.0f;

        private const float default_pos_x = -300.0f;
        private const float default_pos_y = 280.0f;

        /// <summary>
        /// Scene key passed to GameTextBank for every text lookup in this class.
        /// </summary>
        private const string TextBankSceneName = "Print";

        [SerializeField]
        private ButtonTemplate back_button_;
        [SerializeField]
        private GameObject scaling_obj_;
        [SerializeField]
        private AnimationCurve pop_scale_curve_;
        [SerializeField]
        private ButtonTemplate ballon_close_button_;
        [System.Serializable]
        private class ThemeObject
        {
            public GameObject stamp;
            public UISprite stamp_sprite;
            public UILabel theme;
            public UILabel detail;
            public UILabel detail_bonus_;
            public ButtonTemplate theme_button_;
            public UILabel pop_label_;
            public GameObject pop_obj_;
            public UISprite icon_sprite_;
            public UISprite number;
            public UISprite line;
            public UISprite frame;
            public Transform icon_;
        }
        [SerializeField]
        private UILabel special_raito_label_;
        [SerializeField]
        private UILabel special_day_label_;
        [SerializeField]
        private UILabel print_time_label_;
        [SerializeField]
        private UILabel print_change_label_;
        [SerializeField]
        private List<ThemeObject> themes_ = new List<ThemeObject>();
        [SerializeField]
        private UISprite print_text_sprite_;
        [SerializeField]
        private GameObject print_refill_obj_;
        [SerializeField]
        private UISprite title_sprite_;
        [SerializeField]
        private GameObject special_obj_;
        [SerializeField]
        private ButtonTemplate recovery_button_;
        [SerializeField]
        private SpriteNumber print_amethyst_num_;

        [SerializeField]
        UITexture base_texture_;
        [SerializeField]
        List<DecisionButton> back_areas_ = new List<DecisionButton>();
        [SerializeField]
        BinderFile binders_;

        [SerializeField]
        UIPanel panel_;
        [SerializeField]
        AndroidBackKey android_back_key_;

        private string[] text_datas_;

        /// <summary>
        /// Holds one balloon tween per theme index. themes_ may hold at most three rows, because
        /// PrintDetileButton and DetilePopClose index this array by row.
        /// </summary>
        private TweenScale[] ballon_scale_ = new TweenScale[3];
        private DailyPrint daily_print_;

        private bool is_animation_;

        /// <summary>
        /// アニメーション中フラグ.
        /// </summary>
        public bool is_animation
        {
            get { return is_animation_; }
        }

        /// <summary>
        /// Theme index whose balloon is currently open. PrintDetilePopClose closes this one.
        /// </summary>
        private int open_balloon_num_;

        /// <summary>
        /// Kept so the iTween callbacks StampAlpha and StampAlphaEnd can see which rows ClearTheme
        /// animated.
        /// </summary>
        private List<API.DailyPrintData> clear_theme_list_ = new List<API.DailyPrintData>();

        /// <summary>
        /// True only when SetData allowed recovery and every print was achieved. Open shows the
        /// recovery button from this flag.
        /// </summary>
        private bool print_recovery_flag_;
        /// <summary>
        /// Close calls this once with 0 and then clears it.
        /// </summary>
        private System.Action<int> print_close_action_;

        // クリアテーマパネル処理.
        public void ClearTheme(List<API.DailyPrintData> clear_theme_list)
        {
            // Blocks input during the stamp animation. StampAlphaEnd or StoryPopWait pops this
            // layer.
            GameSystem.button_controller.NextLayer();

            clear_theme_list_ = clear_theme_list;
            Hashtable table;
            bool story_flag = false;
            for (int i = 0; i < clear_theme_list_.Count; i++)
            {
                // Only rows that are achieved but whose reward is not yet taken get a new stamp.
                // Other rows keep the state SetData gave them.
                if (clear_theme_list[i].achieved != 1) { continue; }
                if (clear_theme_list[i].getRewardFlag != 0) { continue; }
                if (clear_theme_list[i].openStoryFlag == 1)
                {
                    story_flag = true;
                }

                themes_[i].stamp.SetActive(true);
                var stamp_scale = Vector3.one;
                stamp_scale *= 2.0f;
                // The stamp starts at twice its size and shrinks to 1 over 0.5 s after a 0.5 s
                // delay. iTween calls StampPlaySe by name when this tween starts.
                themes_[i].stamp.transform.localScale = stamp_scale;

                table = new Hashtable();
                table.Clear();
                table.Add("x", 1);
                table.Add("y", 1);
                table.Add("delay", 0.5f);
                table.Add("time", 0.5f);
                table.Add("onstart", "StampPlaySe");
                table.Add("onstarttarget", gameObject);
                table.Add("easetype", iTween.EaseType.easeOutCubic);
                iTween.ScaleTo(themes_[i].stamp, table);

                // Made invisible here so the shared fade below can bring every new stamp in
                // together.
                themes_[i].stamp_sprite.alpha = 0;
            }

            // フェードアニメーション.
            table = new Hashtable();
            // The fade runs even when no row qualified, so StampAlphaEnd always pops the layer
            // pushed above. story_flag reaches it as the completion parameter.
            table.Clear();
            table.Add("from", 0.0f);
            table.Add("to", 1.0f);
            table.Add("delay", 0.5f);
            table.Add("time", 0.5f);
            table.Add("onupdate", "StampAlpha");
            table.Add("oncomplete", "StampAlphaEnd");
            table.Add("oncompleteparams", story_flag);
            table.Add("oncompletetarget", gameObject);
            table.Add("easetype", iTween.EaseType.easeOutCubic);
            iTween.ValueTo(this.gameObject, table);
        }

        public void SetData(DailyPrint daily_print, bool enabled_recovery = true)
        {
            // The Android back key sends OnClick to the back button, so it closes the panel
            // through the same CloseStart path.
            android_back_key_.SetSendMessageObject(back_button_.gameObject, "OnClick");

            daily_print_ = daily_print;
            back_button_.SetDelegate(CloseStart);
            foreach (var back_area in back_areas_)
            {
                back_area.SetDelegate(CloseStart);
            }
            ballon_close_button_.SetDelegate(PrintDetilePopClose);
            recovery_button_.SetDelegate(PrintRecoveryButton);
            recovery_button_.gameObject.SetActive(false);

            // Shows the recovery price. PrintRecoveryButton checks and quotes the same 250.
            print_amethyst_num_.SetNum(250);

			// Dashes become slashes before parsing, so a value in yyyy-MM-dd form is read as
			// yyyy/MM/dd. A string DateTime.Parse cannot read throws an exception here.
			string data_str = daily_print_.api_print_data.date.Replace("-", "/");

			System.DateTime data_time = System.DateTime.Parse(data_str);
            print_time_label_.text = data_time.ToString("yyyy/MM/dd");
			// Appends the Japanese day-of-week mark, in parentheses, after the date.
			switch (data_time.DayOfWeek)
			{
			case System.DayOfWeek.Sunday: print_time_label_.text += "(日)"; break;
			case System.DayOfWeek.Monday: print_time_label_.text += "(月)"; break;
			case System.DayOfWeek.Tuesday: print_time_label_.text += "(火)"; break;
			case System.DayOfWeek.Wednesday: print_time_label_.text += "(水)"; break;
			case System.DayOfWeek.Thursday: print_time_label_.text += "(木)"; break;
			case System.DayOfWeek.Friday: print_time_label_.text += "(金)"; break;
			case System.DayOfWeek.Saturday: print_time_label_.text += "(土)"; break;
			}

			// 変更点情報
			print_change_label_.text = string.Empty;

			// カテゴリ名.
			for (int i = 0; i < themes_.Count; i++)
			{
				// print must hold at least themes_.Count entries. A stamp is shown only when the
				// reward was taken and the theme was achieved. ClearTheme handles achieved rows
				// whose reward is still pending.
				bool is_stamp = false;
				if (daily_print_.api_print_data.print[i].getRewardFlag > 0 &&
					daily_print_.api_print_data.print[i].achieved > 0)
				{
					is_stamp = true;
				}
                themes_[i].stamp.SetActive(is_stamp);

				// テーマのテキストを設定.
				themes_[i].theme.width = 100;
				// Width is reset to 100 first, so MakePixelPerfect sizes the label from this text
				// and not from a width left by an earlier call.
				themes_[i].theme.text = daily_print_.api_print_data.print[i].note;
				// テキストサイズを文字数に合わせる.
				themes_[i].theme.MakePixelPerfect();
				// フレームの横幅に合わせて表示位置を調整.
				var icon_transform = themes_[i].icon_.localPosition;
				// Places the reward icon 13 units past the label's end. For example, a label at x
				// 20 with width 180 puts the icon at x 213.
				icon_transform.x = themes_[i].theme.transform.localPosition.x + themes_[i].theme.width + 13;
				themes_[i].icon_.localPosition = icon_transform;

				// 報酬アイコン表示.
				string unit_str = PrintUnitString(daily_print_.api_print_data.print[i].rewardType);
				// The balloon text is built up in order: the story line first when openStoryFlag
				// is 1, then the reward quantity.
				string ballon_detail = string.Empty;

                // 報酬アイコン.
                if( daily_print_.api_print_data.print[i].rewardType == 1 )
                {
                    // こあくま.
                    themes_[i].icon_sprite_.spriteName = "icon_amethyst";
                }
                else if( daily_print_.api_print_data.print[i].rewardType == 2 )
                {
                    // ゴールド.
                    themes_[i].icon_sprite_.spriteName = "icon_gold";
                }

                // Story rows get an extra line of text, so the icon and the bonus label move down
                // 25 units to make room.
                if ( daily_print_.api_print_data.print[i].openStoryFlag == 1)
                {
                    ballon_detail += GameTextBank.GameTextList.GetTable(TextBankSceneName, "PRINT_DETAIL_TEXT_01").text;
                    themes_[i].icon_sprite_.transform.localPosition = new Vector3(-135.0f, -40.0f, 0);
                    themes_[i].detail_bonus_.gameObject.transform.localPosition = new Vector3(80.0f, -25.0f, 0);
                }
                else
                {
                    themes_[i].icon_sprite_.transform.localPosition = new Vector3(-135.0f, -15.0f, 0);
                    themes_[i].detail_bonus_.gameObject.transform.localPosition = new Vector3(80.0f, 0, 0);
                }

                // The base reward line is added in both branches. Only the bonus label depends on
                // rewardAddQuantity, and it is emptied when that value is zero or less.
                if ( daily_print_.api_print_data.print[i].rewardAddQuantity > 0)
                {
                    ballon_detail += string.Format(GameTextBank.GameTextList.GetTable(TextBankSceneName, "PRINT_DETAIL_TEXT_03").text, daily_print_.api_print_data.print[i].rewardQuantity, unit_str);
                    themes_[i].detail_bonus_.text = string.Format(GameTextBank.GameTextList.GetTable(TextBankSceneName, "PRINT_DETAIL_TEXT_02").text, daily_print_.api_print_data.print[i].rewardAddQuantity, unit_str);
                }
                else
                {
                    ballon_detail += string.Format(GameTextBank.GameTextList.GetTable(TextBankSceneName, "PRINT_DETAIL_TEXT_03").text, daily_print_.api_print_data.print[i].rewardQuantity, unit_str);
                    themes_[i].detail_bonus_.text = string.Empty;
                }
				// 報酬テキスト.
				themes_[i].detail.text = ballon_detail;

				// ボタンのデリゲートセット.
				themes_[i].theme_button_.return_flag = i; // プリントの番号を渡す.
				// return_flag makes the button pass i back, so PrintDetileButton knows which
				// balloon to open.
				themes_[i].theme_button_.SetDelegate(PrintDetileButton);
                themes_[i].pop_label_.text = daily_print_.api_print_data.print[i].detail;
            }

            special_raito_label_.text = GameTextBank.GameTextList.GetTable(TextBankSceneName, "PRINT_TEXT_05").text;

            // スペシャル画像に対しての処理.
            int special_day = daily_print_.api_print_data.print[0].specialPrintDay;
            // Only print[0] decides the look of every row. A non-zero specialPrintDay picks the
            // story_pri sprites and hides special_obj_; zero picks story_prisp and shows it.
            if( special_day != 0)
            {
                // スペシャルプリント
                special_day_label_.text = string.Format(GameTextBank.GameTextList.GetTable(TextBankSceneName, "PRINT_TEXT_02").text, special_day);
                print_text_sprite_.spriteName = "story_pri_info";
                title_sprite_.spriteName = "story_pri_02";
                for ( int i = 0; i < themes_.Count; ++i )
                {
                    themes_[i].line.spriteName = "story_pri_03";
                    themes_[i].frame.spriteName = "story_pri_04";
                    // Row numbers in sprite names start at 1, so row 0 uses story_pri_n_1.
                    themes_[i].number.spriteName = "story_pri_n_" + (i + 1);
                }
                special_obj_.SetActive(false);
            }
            else
            {
                // フラッシュプリント.
                special_day_label_.text = string.Format(GameTextBank.GameTextList.GetTable(TextBankSceneName, "PRINT_TEXT_03").text);
                print_text_sprite_.spriteName = "story_prisp_info";
                title_sprite_.spriteName = "story_prisp_02";
                for (int i = 0; i < themes_.Count; ++i)
                {
                    themes_[i].line.spriteName = "story_prisp_03";
                    themes_[i].frame.spriteName = "story_prisp_04";
                    themes_[i].number.spriteName = "story_prisp_n_" + (i + 1);
                }
                special_obj_.SetActive(true);
            }

            // refillFlag 0 hides the refill mark and 1 shows it. Any other value leaves the mark
            // as it was.
            if ( daily_print_.api_print_data.print[0].refillFlag == 0 )
            {
                print_refill_obj_.SetActive(false);
            }
            else if ( daily_print_.api_print_data.print[0].refillFlag == 1)
            {
                print_refill_obj_.SetActive(true);
            }

            print_recovery_flag_ = enabled_recovery;
            // Any print with achieved 0 turns recovery off, whatever enabled_recovery said.
            for (int i = 0; i < daily_print_.api_print_data.print.Count;i++)
            {
                if (daily_print_.api_print_data.print[i].achieved == 0)
                {
                    print_recovery_flag_ = false;
                }
            }
		}

        private void StampPlaySe()
        {
			AtomAudioPlayer.Play("PRINT_STAMP", false, false);
		}

        /// <summary>
        /// Unit suffix for reward type 1 or 2. Any other type yields an empty string, so the
        /// formatted texts then show no unit.
        /// </summary>
        private string PrintUnitString( int type )
        {
			string unit_str = string.Empty;
			switch ( type )
  			{
			case 1:
				unit_str = "こ";
  				break;
			case 2:
				unit_str = "G";
				break;
  			}

            return unit_str;
        }

        //-------------------------------------
		/// <summary>
		/// プリント画面を開く開始処理.
		/// </summary>
        public void OpenStart( System.Action<int> print_close = null)
        {
            print_close_action_ = print_close;
            // 背景暗転再生.
            GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 201, 0.7f, 0);

            // is_animation_ stays true until Open runs, and the layer pushed next is popped there
            // too.
            is_animation_ = true;
            // 残場処理.
            GameSystem.button_controller.NextLayer();

			StartCoroutine(LoadBaseTexture());
        }

		//-------------------------------------
		/// <summary>
		/// ベーステクスチャの読み込み.
		/// </summary>
		private System.Collections.IEnumerator LoadBaseTexture()
		{
			// The texture stays invisible until the binder has loaded and applied it.
			base_texture_.alpha = 0;
			string file_name = TextureList.GetFileName(binders_.tag_);
			yield return StartCoroutine(
				binders_.binder_.LoadTexture(file_name, (SetBinderTexture p) => { p.Apply(); })
			);
			base_texture_.alpha = 1;

			//--------------------
			Vector3 scale = Vector3.one;
			// Opening starts from a thin 0.02 sliver at the header position. Width grows to 1
			// while the panel moves to the default position over 0.25 s; then height grows to 1
			// over 0.1 s after a 0.25 s delay.
			scale.x = 0.02f;
			scale.y = 0.02f;
			scaling_obj_.transform.localScale = scale;

			Vector3 pos = Vector3.one;
			pos.x = header_pos_x;
			pos.y = header_pos_y;
			scaling_obj_.transform.localPosition = pos;

			//--------------------

			Hashtable table = new Hashtable();
			table.Add("x", 1.0f);
			table.Add("y", 0.02f);
			table.Add("time", 0.250f);
			table.Add("easetype", iTween.EaseType.easeInQuad);
			iTween.ScaleTo(scaling_obj_, table);

			table.Clear();
			table.Add("x", default_pos_x);
			table.Add("y", default_pos_y);
			table.Add("time", 0.250f);
			table.Add("islocal", true);
			table.Add("easetype", iTween.EaseType.easeInQuad);
			iTween.MoveTo(scaling_obj_, table);

			var delay = 0.250f;
			table.Clear();
			table.Add("x", 1.0f);
			table.Add("y", 1.0f);
			table.Add("delay", delay);
			table.Add("time", 0.100f);
			table.Add("easetype", iTween.EaseType.easeOutQuint);
			iTween.ScaleTo(scaling_obj_, table);

			// Open fires at 0.5 s, after the last tween has ended at 0.35 s.
			Invoke("Open", 0.250f + delay);
		}

        /// <summary>
        /// iTween calls this each frame of the fade with a value from 0 to 1. It uses the same row
        /// filter as ClearTheme, so only the new stamps fade in.
        /// </summary>
        private void StampAlpha(float value)
        {
            for (int i = 0; i < clear_theme_list_.Count; i++)
            {
                if (clear_theme_list_[i].achieved != 1) { continue; }
                if (clear_theme_list_[i].getRewardFlag != 0) { continue; }
                themes_[i].stamp_sprite.alpha = value;
            }
        }
        /// <summary>
        /// Sets getRewardFlag on the entries of the list given to ClearTheme, so those entries are
        /// skipped if stamped again. Then it either waits for the story popup or pops the layer
        /// ClearTheme pushed.
        /// </summary>
        private void StampAlphaEnd(bool story_flag)
        {
            for (int i = 0; i < clear_theme_list_.Count; i++)
            {
                if (clear_theme_list_[i].achieved != 0 ||
                    clear_theme_list_[i].getRewardFlag != 0)
                {
                    clear_theme_list_[i].getRewardFlag = 1;
                }
            }
            if ( story_flag )
            {
                StartCoroutine(StoryPopWait());
            }
            else
            {
                GameSystem.button_controller.BackLayer();
            }

        }

        private IEnumerator StoryPopWait()
        {
            // The one-second wait lets the stamps settle first. The ClearTheme layer is popped
            // before the popup appears.
            yield return new WaitForSeconds(1.0f);
            GameSystem.button_controller.BackLayer();
            GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 201, 0.7f, 0);
            string pop_text = GameTextBank.GameTextList.GetTable(TextBankSceneName, "PRINT_TEXT_04").text;
            GameSystem.popup_manager.SetPopup(0, new Vector2(600, 300), true, true, pop_text, StoryReadButton, NotStoryReadButton, null, false, 100, null, default(Color), new Vector3(0, 0, 0));
        }

        private void StoryReadButton(int flag)
        {
            GameSystem.daily_print.DeletePrintObject();

            recovery_button_.OutLayer();

            // Resets the remembered book selection before the scene change.
            AppGameData.temporary.last_select_book_data_ = new TemporaryLastBookData(-1, -1);
            GameSystem.scene_manager.NextScene(13, true, true);
            GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
        }

        private void NotStoryReadButton(int flag)
        {
        }

        private string GetText(int id, int type)
        {
            // Entries are stored three per id, so id 2 with Detail (2) reads index 2 * 3 + 2 = 8.
            int no = id * (int)(TextType.MaxNum) + type;
            return text_datas_[no];
        }

        private void Open()
        {
            is_animation_ = false;
            // Pops the layer pushed in OpenStart, so the panel starts taking input.
            GameSystem.button_controller.BackLayer();

            if (print_recovery_flag_)
            {
                recovery_button_.gameObject.SetActive(true);
            }
        }

        private void CloseStart( int flag )
        {
            // Detaches the back key so it cannot start a second close while this one runs.
            android_back_key_.SetSendMessageObject(null, "OnClick");
            is_animation_ = true;

            // 残場処理.
            GameSystem.button_controller.NextLayer();

            // Closing mirrors opening. Height flattens to 0.02 in 0.1 s; then, after a 0.05 s
            // delay, the whole panel shrinks to 0.02 and returns to the header position over 0.2
            // s.
            Hashtable table = new Hashtable();
            table.Add("y", 0.02f);
            table.Add("time", 0.100f);
            table.Add("oncomplete", "Close");
            table.Add("easetype", iTween.EaseType.easeOutQuint);
            iTween.ScaleTo(scaling_obj_, table);

			var delay = 0.050f;
			table.Clear();
			table.Add("x", 0.02f);
			table.Add("y", 0.02f);
			table.Add("delay", delay);
			table.Add("time", 0.200f);
			table.Add("oncomplete", "Close");
			table.Add("easetype", iTween.EaseType.easeOutQuint);
			iTween.ScaleTo(scaling_obj_, table);

			table.Clear();
			table.Add("x", header_pos_x);
			table.Add("y", header_pos_y);
			table.Add("islocal", true);
			table.Add("delay", delay);
			table.Add("time", 0.200f);
			table.Add("easetype", iTween.EaseType.easeOutQuint);
			iTween.MoveTo(scaling_obj_, table);


            // flag 1 comes from PrintRecoveryApi and ends in RecoveryClose, which keeps the dark
            // background for the reopened print. The Invoke lands at 0.25 s, when the shrink ends.
            if (flag == 1)
            {
                Invoke("RecoveryClose", 0.200f + delay);
            }
            else
            {
                Invoke("Close", 0.200f + delay);
            }

		}

        // プリント詳細ボタンの処理.
        void PrintDetileButton(int flag)
        {
            // flag is the theme index taken from return_flag. The layer pushed here is popped in
            // DetilePopClose.
            open_balloon_num_ = flag;
            GameSystem.button_controller.NextLayer();
            themes_[flag].pop_obj_.SetActive(true);
            // TweenScale.Begin can return a tween already on the balloon. So the finish handler
            // left by an earlier close is removed and the open handler is added, and the close
            // button appears only once the balloon is full size.
            ballon_scale_[flag] = TweenScale.Begin(themes_[flag].pop_obj_, 0.1f, Vector3.zero);
            ballon_scale_[flag].from = Vector3.zero;
            ballon_scale_[flag].to = Vector3.one;
            ballon_scale_[flag].animationCurve = pop_scale_curve_;
            ballon_scale_[flag].onFinished.Add(new EventDelegate(PrintPopBalloonActive));
            ballon_scale_[flag].RemoveOnFinished(new EventDelegate(DetilePopClose));
        }

        private void PrintPopBalloonActive()
        {
            ballon_close_button_.gameObject.SetActive(true);
        }

        // 再考クローズボタン処理.
        void PrintDetilePopClose( int flag )
        {
            // The close button hides at once, so it cannot be pressed again during the 0.1 s
            // shrink. DetilePopClose runs when the shrink ends.
            ballon_close_button_.gameObject.SetActive(false);
            ballon_scale_[open_balloon_num_] = TweenScale.Begin(themes_[open_balloon_num_].pop_obj_, 0.1f, Vector3.one);
            ballon_scale_[open_balloon_num_].from = Vector3.one;
            ballon_scale_[open_balloon_num_].to = Vector3.zero;
            ballon_scale_[open_balloon_num_].animationCurve = pop_scale_curve_;
            ballon_scale_[open_balloon_num_].RemoveOnFinished(new EventDelegate(PrintPopBalloonActive));
            ballon_scale_[open_balloon_num_].onFinished.Add(new EventDelegate(DetilePopClose));
        }

        /// <summary>
        /// Hides every balloon, not just the open one, and forgets all tweens before popping the
        /// balloon layer.
        /// </summary>
        void DetilePopClose()
        {
            ballon_close_button_.gameObject.SetActive(false);
            for (int i = 0; i < themes_.Count;++i)
            {
                themes_[i].pop_obj_.SetActive(false);
                ballon_scale_[i] = null;
            }
            GameSystem.button_controller.BackLayer();
        }

        // 閉じる.
        private void Close()
        {
            // Pops two layers, one of them the layer CloseStart pushed.
            GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);

            is_animation_ = false;
            GameSystem.button_controller.BackLayer();
            GameSystem.button_controller.BackLayer();

			// is_end tells the daily print manager the panel has finished. iTween.Stop ends any
			// tween still running on the panel.
			GameSystem.daily_print.is_end = true;
			iTween.Stop(scaling_obj_);

            if (print_close_action_ != null)
            {
                print_close_action_(0);
                // Cleared after the call, so a repeated Close does not run the callback twice.
                print_close_action_ = null;
            }
            GameSystem.daily_print.PrintEndDelegateClear();
		}

        /// <summary>
        /// Used by the recovery path. It pops only the CloseStart layer, keeps the dark background
        /// and the close callback, and clearing is_animation_ releases the wait loop in
        /// PrintRecoveryApi.
        /// </summary>
        private void RecoveryClose()
        {
            is_animation_ = false;
            GameSystem.button_controller.BackLayer();

            GameSystem.daily_print.is_end = true;
            iTween.Stop(scaling_obj_);
        }

        private void PrintRecoveryButton(int flag)
        {
            // The price of 250 matches the number shown by SetData. With enough amethyst, the
            // confirm popup leads to PrintRecoveryOkButton; otherwise the buy popup leads to
            // AmethystBuyButton. Both cancel through PrintRecoveryCancelButton.
            if ( GameSystem.user.item_data.amethyst >= 250 )
            {
                GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 203, 0.7f, 0);
                string pop_text = string.Format("アメジスト {0}こで新しい\nプリントにできます。\nプリントの内容は選べません。\nおかわりしますか？", 250);
                GameSystem.popup_manager.SetPopup(0, new Vector2(600, 300), true, true, pop_text, PrintRecoveryOkButton, PrintRecoveryCancelButton, null, false, 204, null, default(Color), new Vector3(0, 0, 0));
            }
            else
            {
                //アメジストが足りないポップアップ
                GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 203, 0.7f, 0);
                string pop_text = string.Format("アメジストが足りません。\nアメジストを購入しますか？");
                GameSystem.popup_manager.SetPopup(0, new Vector2(600, 300), true, true, pop_text, AmethystBuyButton, PrintRecoveryCancelButton, null, false, 204, null, default(Color), new Vector3(0, 0, 0));
            }
        }

        /// <summary>
        /// Each answer to a popup sets the black background back to 201, the value OpenStart uses,
        /// in place of the 203 set for the popup.
        /// </summary>
        private void AmethystBuyButton(int flag)
        {
            GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 201, 0.7f, 0);
            GameSystem.header.AmethystBuyPopCall(null);
        }

        private void PrintRecoveryOkButton(int flag)
        {
            GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 201, 0.7f, 0);
            StartCoroutine(PrintRecoveryApi());
        }

        private void PrintRecoveryCancelButton( int flag )
        {
            GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 201, 0.7f, 0);
        }

        IEnumerator PrintRecoveryApi()
        {
			// Input is blocked and the loading icon shown for as long as the request runs.
			GameSystem.button_controller.NextLayer();
			GameSystem.scene_manager.ActiveLoadingIcon(true);
			PrintRecoveryAPI print_api = new PrintRecoveryAPI(this);
			PrintRecoveryAPI.PostParam param = new PrintRecoveryAPI.PostParam();
			print_api.SetPostParam(param);
			yield return StartCoroutine(print_api.RequestToPost());
			// error_code is the response code, the error response code, or -1 when neither came
			// back.
			int error_code = 0;
			if (print_api.data != null)
			{
				error_code = print_api.data.code;
			}

			else if (print_api.error_data != null)
			{
				error_code = print_api.error_data.code;
			}
			else
			{
				error_code = -1;
			}
			GameSystem.scene_manager.ActiveLoadingIcon(false);
			GameSystem.button_controller.BackLayer();

			// エラーなし.
			if (error_code == 0)
			{
                // On success the print data is reset, the panel closes through RecoveryClose, and
                // once is_animation_ turns false a new print is opened.
                yield return StartCoroutine(GameSystem.daily_print.ResetPrintAgain());
                CloseStart(1);
                while (is_animation_)
                {
                    yield return null;
                }
                yield return StartCoroutine(GameSystem.daily_print.OpenPrint(true, false));
			}
			// 失敗しているのでエラー表示.
			else
			{
				// サーバー上のエラーである.
				if (error_code != -1)
				{
					// A server error gets a plain popup. A -1 gets a popup whose close callback
					// retries the whole request.
					API.ErrorCodeList.ErrorCodePopup(error_code);
				}
				// アプリのエラーである.
				else
				{
					API.ErrorCodeList.ErrorCodePopup(error_code, 100, null, ClosePrintRecoveryConnectErrorPopup);
				}
			}
		}

		// プリント補充接続エラーのポップアップを閉じる
		private void ClosePrintRecoveryConnectErrorPopup(int flag)
		{
			// Each dismissal of the connection error starts the request again, so retries continue
			// for as long as no response arrives.
			StartCoroutine(PrintRecoveryApi());
		}

        public void setSortOrder(int value)
        {
            panel_.sortingOrder = value;
        }
    }
}

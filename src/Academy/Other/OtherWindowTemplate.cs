/*
 * Drives the panels of an "Other" menu: a purchase history list, a list of purchase-campaign
 * entries and an options screen. BuyHistoryObject fills BuyHistoryList with BuyHistoryItemData
 * rows, each drawn by BuyHistoryItem, and slides the panel in and out with MoveCurveAnimation.
 * BuySpecialPresentController does the same for campaign data drawn by BuySpecialPresentItem.
 * OptionMenu binds sliders and toggles to PlayerPrefs, the audio player and an OptionData set from
 * outside. Initialization and Initialize register each list's item template, so they must run
 * before any list is created.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using API;
using Academy.Common;

namespace Academy.Other
{
	/// <summary>
	/// One row of the purchase history, filled from a BuyHistoryItemData.
	/// </summary>
	public class BuyHistoryItem : BaseItem<BuyHistoryItemData>
	{
        [SerializeField] private UILabel buy_date_title_label_;
        [SerializeField] private UILabel buy_item_title_label_;
        [SerializeField] private UILabel buy_date_label_;
        [SerializeField] private UILabel buy_time_label_;
        [SerializeField] private UILabel buy_item_label_;
        [SerializeField] private UILabel buy_price_label_;
        [SerializeField] private UILabel buy_item_num_lable_;

        /// <summary>
        /// Month, Day and Minute are read through item_data_ from the base class rather than the
        /// parameter, so the base call must stay first.
        /// </summary>
        public override void SetItem(BuyHistoryItemData in_item_data, PushItemDelegate in_delegate)
        {
            base.SetItem(in_item_data, in_delegate);
            
            buy_date_title_label_.text = GameTextBank.GameTextList.GetTable("Other", "OTHER_TEXT_05").text;
            buy_item_title_label_.text = GameTextBank.GameTextList.GetTable("Other", "OTHER_TEXT_06").text;
            // Month and day are not zero-padded, so month 4 and day 5 give "year/4/5".
            buy_date_label_.text = in_item_data.date_.Year + "/" + item_data_.date_.Month + "/" + item_data_.date_.Day.ToString();
            // Only minutes are padded to two digits: 9 hours 5 minutes shows as "9:05".
            buy_time_label_.text = in_item_data.date_.Hour + ":" + item_data_.date_.Minute.ToString("D2");
            buy_item_label_.text = in_item_data.item_name_;
            // "#,0" groups thousands, so 12000 becomes "12,000"; the Replace swaps the separator
            // character in the literal for an ASCII comma; the OTHER_TEXT_07 text is put in front.
            buy_price_label_.text = GameTextBank.GameTextList.GetTable("Other", "OTHER_TEXT_07").text + string.Format("{0:#,0}", in_item_data.price_).Replace("٬", ",");

            // The count line is hidden when both counts are zero.
            if (in_item_data.amethyst_ == 0 && in_item_data.bonus_ == 0) {
                buy_item_num_lable_.cachedGameObject.SetActive(false);       
            } else {
                // 備考書類
                string buy_item_num_text = string.Empty;
                // The template comes back through the ref argument; if it is null or empty, the
                // label is hidden.
                GameTextBank.GameTextList.GetText("Other", "OTHER_TEXT_10", ref buy_item_num_text);

                if (string.IsNullOrEmpty(buy_item_num_text)) {
                    buy_item_num_lable_.cachedGameObject.SetActive(false);
                } else {
                    buy_item_num_lable_.cachedGameObject.SetActive(true);

                    int amethyst_total = in_item_data.amethyst_ + in_item_data.bonus_;
                    // The template gets the total as {0}, the base count as {1} and the bonus as
                    // {2}: amethyst 1500 with bonus 100 passes "1,600", "1,500", "100".
                    buy_item_num_lable_.text = string.Format(buy_item_num_text, amethyst_total.ToString("#,0"), in_item_data.amethyst_.ToString("#,0"), in_item_data.bonus_.ToString("#,0"));
                
                }

                
            }
        }
	}

    /// <summary>
    /// Plain data for one purchase row; every field is public and set by the caller.
    /// </summary>
    public class BuyHistoryItemData
    {
     
        public DateTime date_;
        public uint price_;
        public string item_name_;
        public int amethyst_;
        public int bonus_;
    }

    /// <summary>
    /// History list whose clipping and scroll settings change with the screen it is shown on.
    /// </summary>
    public class BuyHistoryList : BaseList<BuyHistoryItemData>
    {
        /// <summary>
        /// Mode values for SwitchViewMode; any other value gets the default layout.
        /// </summary>
        public const int DefaultMode = -1;
        public const int TarotCampaignMode = 0;

        public void SwitchViewMode(int mode)
        {
            // Starts from the panel's current final clip region, so x and z are kept; only the
            // centre y and height w are replaced before the result goes to baseClipRegion.
            Vector4 clip_region = ui_panel.finalClipRegion;
            // Every branch of the switch below overwrites this value.
            int line_release_num = 490;

            switch (mode) {
                case DefaultMode:
                // Unknown modes share the default branch, so they never leave the layout
                // unchanged.
                default:
                    // A centre of -245 with height 490 spans from 0 down to -490.
                    clip_region.y = -245;
                    clip_region.w = 490;
                    line_release_num = 480;
                    scroll_height     = 510;
                    scroll_offset     = 30;
                    reflesh_offset    = 300;
                    spawn_offset      = 200;
                    scroll_bar.foregroundWidget.gameObject.transform.localPosition = new Vector3(-40, -100);
                    scroll_bar.foregroundWidget.SetDimensions(42, 380);
                    break;
                case TarotCampaignMode:
                    // A centre of -130 with height 265 gives a shorter window than the default for
                    // the campaign layout.
                    clip_region.y = -130;
                    clip_region.w = (float)(265);
                    line_release_num = 280;
                    scroll_height = 275;
                    scroll_offset = 20;
                    reflesh_offset = 300;
                    spawn_offset = 200;
                    scroll_bar.foregroundWidget.gameObject.transform.localPosition = new Vector3(-40, 0);
                    scroll_bar.foregroundWidget.SetDimensions(42, 184);
                    break;
            }

            ui_panel.baseClipRegion = clip_region;
            // Only the scroll bar background's height changes, to line_release_num; its width is
            // kept.
            scroll_bar.backgroundWidget.SetDimensions(scroll_bar.backgroundWidget.width, line_release_num);

        }

    }

	/// <summary>
	/// Purchase history panel: owns the list, the row template, the slide animation and the tarot
	/// campaign block.
	/// </summary>
	public class BuyHistoryObject : MonoBehaviour
	{
        [SerializeField] private UILabel toll_number_label_;
        [SerializeField] private UILabel free_number_label_;
        [SerializeField] private MoveCurveAnimation animation_;
        [SerializeField] private BuyHistoryList buy_history_list_;
        [SerializeField] private BuyHistoryItem buy_history_item_master_;
        [SerializeField] private SetBinderTexture binder_texture_;
        [SerializeField] private TarotCampaign tarot_campaign_;

        /// <summary>
        /// Write-only: the label shows the value with the COMMON_TEXT_001 text appended, e.g. "500"
        /// plus that suffix.
        /// </summary>
        public string toll_number
        {
            set
            {
                toll_number_label_.text = value + GameTextBank.GameTextList.GetTable("Common", "COMMON_TEXT_001").text;
            }
        }

        public string free_number
        { 
            set
            {
                free_number_label_.text = value + GameTextBank.GameTextList.GetTable("Common", "COMMON_TEXT_001").text;
            }
        }

        public List<BuyHistoryItemData> deposit_data_list
        {
            get;
            set;
        }

        public SetBinderTexture binder_texture
        {
            get
            {
                return binder_texture_;
            }
        }

        public BuyHistoryList buy_history_list
        {
            get
            {
                return buy_history_list_;
            }
        }

        public TarotCampaign tarot_campaign
        {
            get
            {
                return tarot_campaign_;
            }
        }

        /// <summary>
        /// Registers the row template, applies the default layout and initialises the tarot
        /// campaign; call this once before CreateBuyHistoryList.
        /// </summary>
        public void Initialization()
        {
            buy_history_list_.Init<BuyHistoryItem>(buy_history_item_master_);
            buy_history_list_.SwitchViewMode(BuyHistoryList.DefaultMode);
            tarot_campaign_.Init();

        }

		/// <summary>
		/// The object is activated before the animation starts. BACKWARD is the opening direction,
		/// and in_end is called without a null check, so it must be non-null.
		/// </summary>
		public void OpenBuyHistory(Action in_end)
		{
			gameObject.SetActive(true);

			animation_.StartAnimation(MoveCurveAnimation.DIRECTION.BACKWARD, () => {
				in_end();
                // After the caller's callback, the campaign buttons are reset once the panel is
                // fully open.
                tarot_campaign_.ButtonActiveReset();
			});

		}

		public void CloseBuyHistory(Action in_end)
		{
            // Rows are despawned before the slide-out, and the object is deactivated only after
            // in_end runs.
            buy_history_list_.AllDespown();

			animation_.StartAnimation(MoveCurveAnimation.DIRECTION.FORWARD, () => {
				in_end();
				gameObject.SetActive(false);
			});
		}

		public void CreateBuyHistoryList(List<BuyHistoryItemData> in_deposit_data_list)
		{
			// The list is built directly from the passed rows; the deposit_data_list property is
			// not used here.
			buy_history_list_.CreateList(in_deposit_data_list);
		}

	}

    /// <summary>
    /// Campaign list panel: the same register, create, slide and despawn pattern as the history
    /// panel, built from CampaignInfoData entries.
    /// </summary>
    public class BuySpecialPresentController : MonoBehaviour
    {
        [SerializeField] BuySpecialPresentList buy_special_present_list_;
        [SerializeField] BuySpecialPresentItem buy_special_present_item_prefab_;
    
		[SerializeField] private MoveCurveAnimation move_curve_animation_;

		/// <summary>
		/// The list transform's scale and position are forced back to identity after the template
		/// is registered.
		/// </summary>
		public void Initialize()
        {
            buy_special_present_list_.Init<BuySpecialPresentItem>(buy_special_present_item_prefab_);

            //親スクロールのオブジェクトのズレを修正
            Transform buy_special_present_obj = buy_special_present_list_.transform;
            buy_special_present_obj.localScale = Vector3.one;
            buy_special_present_obj.localPosition = Vector3.zero;
        }

		/// <summary>
		/// BACKWARD slides the list in and FORWARD slides it out, matching the history panel.
		/// </summary>
		public void MoveInBuySpecialPresentList(Action in_move_end)
        {
            move_curve_animation_.StartAnimation(MoveCurveAnimation.DIRECTION.BACKWARD, in_move_end);
        }

		public void MoveOutBuySpecialPresentList(Action in_move_end)
        {
            move_curve_animation_.StartAnimation(MoveCurveAnimation.DIRECTION.FORWARD, in_move_end);
        }

		public void CreateBuySpecialPresentList(List<CampaignInfoResponse.CampaignInfoData> in_buy_special_present_item_data_list)
        {
        
            // The list component is enabled before it is filled, and CloseBuySpecialPresentList
            // disables it again before despawning.
            buy_special_present_list_.enabled = true;
            buy_special_present_list_.CreateList(in_buy_special_present_item_data_list);
        }

        public void CloseBuySpecialPresentList()
        {
            buy_special_present_list_.enabled = false;
            buy_special_present_list_.AllDespown();
        }

        void OnDestroy()
        {
            // The item list is cleared first, then any spawned rows are despawned.
            buy_special_present_list_.ItemListClear();
            buy_special_present_list_.AllDespown();
        }

    }

    /// <summary>
    /// One campaign entry: banner texture, title, warnings, unique code and three buttons.
    /// </summary>
    public class BuySpecialPresentItem : BaseItem<CampaignInfoResponse.CampaignInfoData>
    {
        [SerializeField] private SetBinderTexture set_binder_texture_;
        [SerializeField] private UI.DecisionButton copy_button_;
        [SerializeField] private UI.DecisionButton apply_button_;
        [SerializeField] private UILabel title_label_;
        [SerializeField] private UILabel uniq_code_label_;
        [SerializeField] private UILabel warning_label_;
        [SerializeField] private UILabel apply_warning_label_;
        [SerializeField] private GameObject[] mode_list_;
        [SerializeField] private UI.DecisionButton banner_button_;
    
        public override void SetItem(CampaignInfoResponse.CampaignInfoData in_item_data, PushItemDelegate in_delegate)
        {
            base.SetItem(in_item_data, in_delegate);


            // D2 pads the id, so campaign 3 loads
            // "BuySpecialRewardTexture/03/buy_special_reward_03.png".
            string s_no = in_item_data.campaignId.ToString("D2");
            // The load runs as a coroutine on this item; when the texture is ready, it is applied
            // and the widget is resized to the texture's pixel size.
            StartCoroutine(set_binder_texture_.LoadTexture(
                "BuySpecialRewardTexture/" + s_no + "/buy_special_reward_" + s_no + ".png", 
                (p) => {
                    p.Apply();
                    p.ui_tex.MakePixelPerfect();
                }));
        
            title_label_.text = in_item_data.campaignName; 

            // The campaign's mustEntryMoney fills {0} of the unapproved-entry message.
            warning_label_.text = string.Format(GameTextBank.GameTextList.GetTable("Campaign", "CAMPAIGN_TAROT_MSG_UNAPPROV").text, in_item_data.mustEntryMoney);
            apply_warning_label_.text = GameTextBank.GameTextList.GetTable("Campaign", "CAMPAIGN_TAROT_HELP").text;
            uniq_code_label_.text = in_item_data.uniqueCode;

            // The button delegates receive an int they ignore; each handler reads item_data_ from
            // the base class.
            copy_button_.SetDelegate(PushCopyButton);
            apply_button_.SetDelegate(PushApplyButton);
            banner_button_.SetDelegate(PushBannerButton);

            //ユニークコードが存在する場合はそれを表示
            if (string.IsNullOrEmpty(in_item_data.uniqueCode)) {
                // mode_list_ needs at least two entries: index 0 is shown when a code exists,
                // index 1 when it does not.
                mode_list_[0].SetActive(false);
                mode_list_[1].SetActive(true);
            } else {
                mode_list_[0].SetActive(true);
                mode_list_[1].SetActive(false);
            }

            banner_button_.ResetLayer();
            copy_button_.ResetLayer();
            apply_button_.ResetLayer();
        }

        private void PushCopyButton(int in_notUse)
        {
            ClipBoard clip_board = new ClipBoard();    
            // The entry's uniqueCode is written to the device clipboard.
            clip_board.ExportString(item_data_.uniqueCode);
        }

        private void PushApplyButton(int in_notUse)
        {
            // Opens webViewUrl outside the app through Application.OpenURL.
            Application.OpenURL(item_data_.webViewUrl);
        }

        private void PushBannerButton(int in_notUse)
        {
            // NextLayer before opening the web view is paired with BackLayer in its close
            // callback, so button input returns to this layer after the view is deleted.
            GameSystem.button_controller.NextLayer();
            GameSystem.CreateOpenWebView(item_data_.bridgeUrl, true
                , () => {
                    GameSystem.button_controller.BackLayer();
                    GameSystem.DeleteWebView();
                }
            );
        }
    }

    public class BuySpecialPresentItemData
    {
        public int buy_amount_;
		public string uniqueCode = string.Empty;
		public string present_name_ = string.Empty;
		public string description_ = string.Empty;
		public string banner_name_ = string.Empty;
	}

    public class BuySpecialPresentList : BaseList<CampaignInfoResponse.CampaignInfoData>
    {
		/// <summary>
		/// Adds nothing and forwards straight to the base class.
		/// </summary>
		protected override void PushItemDelegate(CampaignInfoResponse.CampaignInfoData in_item_data)
		{
			base.PushItemDelegate(in_item_data);
		}
    }

	/// <summary>
	/// Options screen: BGM and SE volume, story font choice, push notification toggles and big
	/// arcana schedule toggles.
	/// </summary>
	public class OptionMenu : MonoBehaviour
	{
		/// <summary>
		/// Values of the "FONT" preference; StoryFontTypeSwitcher reads 2 as the gothic font.
		/// </summary>
		public enum LanguageSetting
		{
			kMM = 1,	// 明朝
			kGM = 2,	// ゴシック
		}


		[SerializeField] private UISlider bgm_;
		[SerializeField] private UISlider se_;
		[SerializeField] private UIToggle mm_font_;
		[SerializeField] private UIToggle gm_font_;
        [SerializeField] private UIToggle push_major_arcana_;
        [SerializeField] private UIToggle push_prodict_answer_;
        [SerializeField] private List<BigArcanaAppearToggleItme> toggle_big_arcana_appear_list_ = new List<BigArcanaAppearToggleItme>();
        [SerializeField] private UILabel push_major_arcana_text_;
        [SerializeField] private UILabel push_prodict_answer_text_;
        [SerializeField] private UILabel push_pp_recovery_text_;
        [SerializeField] private UILabel push_question_text_;
        [SerializeField] private UILabel push_deadine_text_;
        [SerializeField] private UILabel push_friend_major_always_text_;
        [SerializeField] private UILabel push_friend_major_interval_text_;
        [SerializeField] private UILabel push_friend_major_none_text_;
		[SerializeField] private MoveCurveAnimation move_animation_;
		[SerializeField] private UILabel warning_push_text_;
		[SerializeField] private UILabel big_arcana_schedule_warning_text_;
        [SerializeField] private UI.DecisionButton select_button_;
        [SerializeField] private UI.DecisionButton all_schedule_ok_button_;
        [SerializeField] private UI.DecisionButton all_schedule_not_button_;
        [SerializeField] private UIToggle push_friend_major_always_;
        [SerializeField] private UIToggle push_friend_major_interval_;
        [SerializeField] private UIToggle push_friend_major_none_;

        [SerializeField] private UIToggle push_pp_recovery_;
        [SerializeField] private UIToggle push_question_;
        [SerializeField] private UIToggle push_deadine_;

        /// <summary>
        /// Stays null until the option_data setter runs; the friend toggle handlers check for null,
        /// but UpdateOptionCheck and friend_big_arcana_interval_flag do not, so set it before
        /// calling them.
        /// </summary>
        OptionData option_data_;

        public UIToggle push_major_arcana { get { return push_major_arcana_; } }

        public UIToggle push_prodict_answer { get { return push_prodict_answer_; } }

        public UIToggle push_pp_recovery { get { return push_pp_recovery_; } }

        public List<BigArcanaAppearToggleItme> toggle_big_arcana_appear_list { get { return toggle_big_arcana_appear_list_; } }

        public UISlider bgm { get { return bgm_; } }

        public UISlider se { get { return se_; } }

        public UIToggle mm_font { get { return mm_font_; } }

        public UIToggle gm_font { get { return gm_font_; } }

        public MoveCurveAnimation move_animation { get { return move_animation_; } }

        public UI.DecisionButton select_button { get { return select_button_; } }

        public UI.DecisionButton all_schedule_ok_button { get { return all_schedule_ok_button_; } }

        public UI.DecisionButton all_schedule_not_button { get { return all_schedule_not_button_; } }

        public int friend_big_arcana_interval_flag { get { return option_data_.optionLoad.friendBigArcanaPushNoticeFlag; } }

		public OptionData option_data { set { option_data_ = value; } }

		// Use this for initialization
		private void Start ()
		{
            // フォント種別切り替え処理登録
            mm_font_.onChange.Add(new EventDelegate(() => {
				mm_font_.Set(true);
				gm_font_.Set(false);
                mm_font_.GetComponent<BoxCollider>().enabled = false;
                gm_font_.GetComponent<BoxCollider>().enabled = true;
                Story.StoryFontTypeSwitcher.RefreshAll();
            }));
            gm_font_.onChange.Add(new EventDelegate(() => {
				mm_font_.Set(false);
				gm_font_.Set(true);
                mm_font_.GetComponent<BoxCollider>().enabled = true;
                gm_font_.GetComponent<BoxCollider>().enabled = false;
                Story.StoryFontTypeSwitcher.RefreshAll();
            }));

            // Three-way friend notification choice, written as 1 for always, 2 for interval and 0
            // for none into optionLoad, and only when option data is present.
            push_friend_major_always_.onChange.Add(new EventDelegate(() => {
                push_friend_major_always_.Set(true);
                push_friend_major_interval_.Set(false);
                push_friend_major_none_.Set(false);
                push_friend_major_always_.GetComponent<BoxCollider>().enabled = false;
                push_friend_major_interval_.GetComponent<BoxCollider>().enabled = true;
                push_friend_major_none_.GetComponent<BoxCollider>().enabled = true;
                if (option_data_ != null) {
                    option_data_.optionLoad.friendBigArcanaPushNoticeFlag = 1;
                }
            }));

            push_friend_major_interval_.onChange.Add(new EventDelegate(() => {
                push_friend_major_always_.Set(false);
                push_friend_major_interval_.Set(true);
                push_friend_major_none_.Set(false);
                push_friend_major_always_.GetComponent<BoxCollider>().enabled = true;
                push_friend_major_interval_.GetComponent<BoxCollider>().enabled = false;
                push_friend_major_none_.GetComponent<BoxCollider>().enabled = true;
                if (option_data_ != null) {
                    option_data_.optionLoad.friendBigArcanaPushNoticeFlag = 2;
                }
            }));

            push_friend_major_none_.onChange.Add(new EventDelegate(() => {
                push_friend_major_always_.Set(false);
                push_friend_major_interval_.Set(false);
                push_friend_major_none_.Set(true);
                push_friend_major_always_.GetComponent<BoxCollider>().enabled = true;
                push_friend_major_interval_.GetComponent<BoxCollider>().enabled = true;
                push_friend_major_none_.GetComponent<BoxCollider>().enabled = false;
                if (option_data_ != null) {
                    option_data_.optionLoad.friendBigArcanaPushNoticeFlag = 0;
                }
            }));

            // BGM,SE保存データのロードと適用
            bgm_.value = PlayerPrefs.GetFloat("BGM", 1f);
			se_.value = PlayerPrefs.GetFloat("SE", 1f);
            CRI.AtomAudioPlayer.SetVolume("bgm", bgm_.value);
            CRI.AtomAudioPlayer.SetVolume("se", se_.value);

			// ゲームテキストを取得
            warning_push_text_.text = GameTextBank.GameTextList.GetTable("Other", "OTHER_TEXT_08").text;
            big_arcana_schedule_warning_text_.text = GameTextBank.GameTextList.GetTable("Other", "OTHER_TEXT_09").text;
            push_major_arcana_text_.text = GameTextBank.GameTextList.GetTable("Other", "OTHER_TEXT_13").text;
            push_prodict_answer_text_.text = GameTextBank.GameTextList.GetTable("Other", "OTHER_TEXT_14").text;
            push_pp_recovery_text_.text = GameTextBank.GameTextList.GetTable("Other", "OTHER_TEXT_15").text;
            push_question_text_.text = GameTextBank.GameTextList.GetTable("Other", "OTHER_TEXT_16").text;
            push_deadine_text_.text = GameTextBank.GameTextList.GetTable("Other", "OTHER_TEXT_17").text;
            push_friend_major_always_text_.text = GameTextBank.GameTextList.GetTable("Other", "OTHER_TEXT_19").text;
            push_friend_major_interval_text_.text = GameTextBank.GameTextList.GetTable("Other", "OTHER_TEXT_20").text;
            push_friend_major_none_text_.text = GameTextBank.GameTextList.GetTable("Other", "OTHER_TEXT_21").text;

		}

		// 選択肢を表示する前に呼ばれる
		private void OnEnable ()
		{
			// Handlers are added on every enable and removed in OnDisable, so they never build up
			// over repeated show and hide cycles.
			bgm_.onChange.Add(new EventDelegate(() => {
				CRI.AtomAudioPlayer.SetVolume("bgm", bgm_.value);
			}));
			se_.onChange.Add(new EventDelegate(() => {
				CRI.AtomAudioPlayer.SetVolume("se", se_.value);
			}));
			// Plays a sample sound once the SE slider drag ends, so the new volume can be heard.
			se_.onDragFinished = () => {
				CRI.AtomAudioPlayer.Play(CRI.AtomAudioPlayer.GetSheetName("adv_ward"), "adv_ward");
			};
		}

		// 選択肢を非表示にした後に呼ばれる
		private void OnDisable ()
		{
			// 後始末
			bgm_.onChange.Clear();
			// Clear removes every onChange handler on these sliders, including any added by other
			// code.
			se_.onChange.Clear();
			se_.onDragFinished = null;
		}

		// 破棄されるときに呼ばれる
		private void OnDestroy()
		{
			// 後始末
			bgm_ = null;
			se_ = null;
			mm_font_ = null;
			gm_font_ = null;

            push_major_arcana_ = null;
            push_prodict_answer_ = null;
            push_pp_recovery_ = null;
            push_question_ = null;
            push_deadine_ = null;

            option_data_ = null;
            toggle_big_arcana_appear_list_ = null;

		}

        public void UpdateOptionCheck()
        {
            // Any nonzero flag counts as on: 2 turns the toggle on just as 1 does.
            int bi_arcana_num = option_data_.optionLoad.bigArcanaPushNoticeFlag == 0 ? 0 : 1;
            bool major_arcana_flag = bi_arcana_num == 0 ? false : true;
            push_major_arcana_.Set(major_arcana_flag);
            
            int open_arcana_num = option_data_.optionLoad.openAnswerPushNoticeFlag == 0 ? 0 : 1;
            bool prodict_answer_arcana_flag = open_arcana_num == 0 ? false : true;
            push_prodict_answer_.Set(prodict_answer_arcana_flag);

            // ToList forces the lazy Select to run; without it, no schedule toggle would be
            // updated. The result list itself is discarded.
            toggle_big_arcana_appear_list_.Select((p) =>
                {
                    bool flag = p.big_arcana_schedule.checkFlag;
                    // Each toggle is set from its schedule's checkFlag.
                    p.toggle.value = flag; 
                    return flag;
                }).ToList();

            // Exactly one of the three toggles is on for 0, 1 or 2; any other value turns all
            // three off.
            int interval_arcana_flag = option_data_.optionLoad.friendBigArcanaPushNoticeFlag;
            push_friend_major_always_.value = interval_arcana_flag == 1;
            push_friend_major_always_.Set(push_friend_major_always_.value);
            push_friend_major_interval_.value = interval_arcana_flag == 2;
            push_friend_major_interval_.Set(push_friend_major_interval_.value);
            push_friend_major_none_.value = interval_arcana_flag == 0;
            push_friend_major_none_.Set(push_friend_major_none_.value);

        }

        public void ActiveAllScheduleToggle(bool in_active)
        {
            foreach (BigArcanaAppearToggleItme big_arcana_schedule_item in toggle_big_arcana_appear_list_) {
                // Sets every schedule toggle to the same state, for the all-on and all-off
                // buttons.
                big_arcana_schedule_item.toggle.Set(in_active);        
            }
        }
	}

	/// <summary>
	/// Holds only inspector references to the menu buttons and the option menu; it has no behaviour
	/// of its own.
	/// </summary>
	public class OtherButtonList : MonoBehaviour
	{
		[SerializeField] private UI.ButtonTemplate notice_button_;
		[SerializeField] private UI.ButtonTemplate school_guidanec_;
        [SerializeField] private UI.ButtonTemplate option_button_;
        [SerializeField] private UI.ButtonTemplate contact_button_;
        [SerializeField] private UI.ButtonTemplate back_up_button_;
        [SerializeField] private UI.ButtonTemplate title_button_;
        [SerializeField] private UI.ButtonTemplate profile_button_;
        [SerializeField] private UI.ButtonTemplate buy_history_button_;
		[SerializeField] private OptionMenu option_menu_;
	}

}

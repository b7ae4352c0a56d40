using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Academy.UI;
using Academy.Common;

namespace Academy.Header
{
	/// <summary>
	/// The bar at the top of every screen: level, name, degree, PP with its recovery timer, money
	/// and amethyst, the page title, the back button and the shortcut buttons (amethyst purchase,
	/// PP recovery, daily print).
	/// </summary>
	public class Header : MonoBehaviour
	{
		public enum PageTitle
		{
			None,
			MyRoom,
			ClassRoom,
			ClassmateRoom,
			ClassRanking,
			SoloRanking,
			DeadlineRanking,
			SessionEvent,
			BookShelf,
			Tutorial,
			ArcanaBook,
			MajorArcana,
			MinorArcana,
			SpMajorArcana,
			SpMinorArcana,
			GarmentsSynthesis,
			Gurimoire,
			Shop,
			ItemBuy,
			HairBuy,
			CoordinateBuy,
			Gasha,
			Present,
			Profile,
			Friend,
			MyRecord,
			Othet,
			PropecyList,
			PropecyQue,
			AnswerList,
			PastProblem,
			AmuletExChange,
			BattleSelect,
		}

		public enum PpPopupType
		{
			PpRecovery,		// 回復の確認
			ShortagePp,		// PP不足からの回復
		}

		public enum BackButtonAnimationType
		{
			kIn = 0,
			kOut = 1,
		}

		/// <summary>
		/// The look of the back button.
		/// </summary>
		public enum ButtonType
		{
			kBackButton = 0,
			kPresentBuyHistory = 1,
		}

		/// <summary>
		/// How the back button is handled: Special screens keep their own back button look.
		/// </summary>
		public enum OperationState
		{
			Normal = 0,
			Special = 3,
		}

		private const float BackButtonMoveTime = 0.2f;
		private const float MoneyCountTime = 0.5f;
		private const int PpRecoveryAmethyst = 50;

		[SerializeField]
		private UIPanel header_panel_ = null;
		[SerializeField]
		private UIPanel page_title_panel_ = null;
		[SerializeField]
		private UILabel level_label_ = null;
		[SerializeField]
		private UILabel name_label_ = null;
		[SerializeField]
		private UILabel degree_label_ = null;
		[SerializeField]
		private UILabel pp_label_ = null;
		[SerializeField]
		private UILabel pp_time_label_ = null;
		[SerializeField]
		private UILabel money_label_ = null;
		[SerializeField]
		private UILabel amethyst_label_ = null;
		[SerializeField]
		private UISprite page_title_sprite_ = null;
		[SerializeField]
		private List<string> page_title_sprite_names_ = new List<string>();
		[SerializeField]
		private BackButton back_button_ = null;
		[SerializeField]
		private UISprite back_button_sprite_ = null;
		[SerializeField]
		private List<string> back_button_sprite_names_ = new List<string>();
		[SerializeField]
		private Vector3 back_button_in_position_ = new Vector3(-260f, 0f, 0f);
		[SerializeField]
		private Vector3 back_button_out_position_ = new Vector3(-420f, 0f, 0f);
		[SerializeField]
		private ButtonTemplate amethyst_buy_button_ = null;
		[SerializeField]
		private ButtonTemplate pp_recovery_button_ = null;
		[SerializeField]
		private ButtonTemplate print_button_ = null;
		[SerializeField]
		private GameObject pp_push_notice_ = null;
		[SerializeField]
		private StudentIcon student_icon_ = null;
		[SerializeField]
		private Academy.Popup.AmethystBuyMenuPop amethyst_buy_menu_prefab_ = null;

		private PageTitle page_title_ = PageTitle.None;
		private ButtonTemplate.DelegateFlag back_method_ = null;
		private int back_return_flag_ = 0;
		private int operation_state_ = 0;
		// The back button setting before the last SetBackButton, for LaterBackButton.
		private ButtonTemplate.DelegateFlag later_back_method_ = null;
		private int later_back_return_flag_ = 0;
		private int later_operation_state_ = 0;

		private bool back_button_moving_ = false;
		private IEnumerator back_button_move_ = null;
		private bool can_push_header_ = true;

		private int pp_ = 0;
		private int pp_recovery_time_ = 0;
		private int one_pp_recovery_time_ = 0;

		private long money_display_ = 0;
		private IEnumerator money_count_ = null;
		private Academy.Popup.AmethystBuyMenuPop amethyst_buy_menu_ = null;

		/// <summary>
		/// Whether the header's buttons take presses.
		/// </summary>
		public bool CanPushHeader
		{
			get { return can_push_header_; }
			set
			{
				can_push_header_ = value;
				HeaderButtonActive(value);
			}
		}

		public PageTitle page_title
		{
			get { return page_title_; }
		}

		public void Initialize()
		{
			back_button_.SetDelegate(PushBackButton);
			back_button_.transform.localPosition = back_button_out_position_;
			back_button_.gameObject.SetActive(false);
			amethyst_buy_button_.SetDelegate(PushAmethystBuyButton);
			pp_recovery_button_.SetDelegate(PushPpRecoveryButton);
			print_button_.SetDelegate(PushPrintButton);
			if (pp_push_notice_ != null)
			{
				pp_push_notice_.SetActive(false);
			}
			PageTitleIdSet(PageTitle.None);
			can_push_header_ = true;
		}

		/// <summary>
		/// Shows the user's current values. With in_init the money is shown at once, otherwise it
		/// counts to the new amount.
		/// </summary>
		public void SetData(bool in_init)
		{
			var user = GameSystem.user;
			level_label_.text = user.parameter.level.ToString();
			name_label_.text = user.parameter.user_name;
			SetDegree();
			ApiPpDataSet(user.parameter.pp, user.parameter.pp_recovery_time_, user.parameter.one_pp_recovery_time_);
			amethyst_label_.text = user.header_data.user_item_.amethyst.ToString();
			SetMoney(user.header_data.user_item_.money, in_init);
		}

		/// <summary>
		/// Shows the name of the user's main degree.
		/// </summary>
		public void SetDegree()
		{
			if (degree_label_ == null || GameSystem.degree_list_data == null)
			{
				return;
			}
			degree_label_.text = GameSystem.degree_list_data.GetDegree(GameSystem.user.parameter.main_degree);
		}

		/// <summary>
		/// Takes the PP values from a server reply: the current PP, the time (unix seconds) at which
		/// PP is full again and the seconds one PP takes.
		/// </summary>
		public void ApiPpDataSet(int in_pp, int in_pp_recovery_time, int in_one_pp_recovery_time)
		{
			pp_ = in_pp;
			pp_recovery_time_ = in_pp_recovery_time;
			one_pp_recovery_time_ = in_one_pp_recovery_time;
			UpdatePp();
		}

		/// <summary>
		/// Adds to the money shown (a negative amount subtracts) and counts the label to it.
		/// </summary>
		public void IncreaseMoneyNum(int in_add)
		{
			var item = GameSystem.user.header_data.user_item_;
			item.money += in_add;
			SetMoney(item.money, false);
		}

		#region page title
		public void PageTitleIdSet(PageTitle in_title)
		{
			page_title_ = in_title;
			int index = (int)in_title;
			bool visible = in_title != PageTitle.None && index < page_title_sprite_names_.Count;
			page_title_sprite_.gameObject.SetActive(visible);
			if (visible)
			{
				page_title_sprite_.spriteName = page_title_sprite_names_[index];
				page_title_sprite_.MakePixelPerfect();
			}
		}

		public void PageTitleDelete()
		{
			PageTitleIdSet(PageTitle.None);
		}

		/// <summary>
		/// Clears what the title screen left in the header before the game data is loaded again.
		/// </summary>
		public void ResetLoadTitle()
		{
			PageTitleDelete();
			ResetBackButton();
			later_back_method_ = null;
			back_button_.transform.localPosition = back_button_out_position_;
			back_button_.gameObject.SetActive(false);
			CanPushHeader = true;
		}

		public void SetHeaderSortOrder(int in_sort_order = 0)
		{
			header_panel_.sortingOrder = in_sort_order;
		}

		public void SetPageTitleSortOrder(int in_sort_order = 0)
		{
			page_title_panel_.sortingOrder = in_sort_order;
		}
		#endregion

		#region back button
		/// <summary>
		/// Sets what the back button does: in_method gets in_return_flag when it is pressed, and
		/// in_operation_state picks the button's look. The setting it replaces is kept for
		/// LaterBackButton.
		/// </summary>
		public void SetBackButton(ButtonTemplate.DelegateFlag in_method, int in_return_flag = 0, int in_operation_state = 0)
		{
			later_back_method_ = back_method_;
			later_back_return_flag_ = back_return_flag_;
			later_operation_state_ = operation_state_;

			back_method_ = in_method;
			back_return_flag_ = in_return_flag;
			operation_state_ = in_operation_state;
			SetBackButtonLook(in_operation_state);
		}

		/// <summary>
		/// Puts back the back button setting from before the last SetBackButton.
		/// </summary>
		public void LaterBackButton()
		{
			back_method_ = later_back_method_;
			back_return_flag_ = later_back_return_flag_;
			operation_state_ = later_operation_state_;
			SetBackButtonLook(operation_state_);
		}

		public void ResetBackButton()
		{
			back_method_ = null;
			back_return_flag_ = 0;
			operation_state_ = 0;
			SetBackButtonLook(0);
		}

		/// <summary>
		/// Puts the back button on the current input layer (true) or takes it off (false).
		/// </summary>
		public void BackButtonLayer(bool in_active)
		{
			if (in_active)
			{
				back_button_.ResetLayer();
			}
			else
			{
				back_button_.OutLayer();
			}
		}

		public bool BackButtonAnimaIsMove()
		{
			return back_button_moving_;
		}

		/// <summary>
		/// Slides the back button in (true) or out (false); in_end runs when it arrives.
		/// </summary>
		public void BackButtonAnimation(bool in_in = true, Action in_end = null)
		{
			BackButtonAnimation(in_in ? BackButtonAnimationType.kIn : BackButtonAnimationType.kOut, in_end);
		}

		/// <summary>
		/// 0 slides the back button in, 1 slides it out.
		/// </summary>
		public void BackButtonAnimation(int in_type, Action in_end = null)
		{
			BackButtonAnimation((BackButtonAnimationType)in_type, in_end);
		}

		/// <summary>
		/// Gives the back button the look of in_type and slides it in.
		/// </summary>
		public void BackButtonAnimation(ButtonType in_type)
		{
			SetBackButtonLook((int)in_type);
			BackButtonAnimation(BackButtonAnimationType.kIn, null);
		}

		public void BackButtonAnimation(BackButtonAnimationType in_type, Action in_end)
		{
			if (back_button_move_ != null)
			{
				StopCoroutine(back_button_move_);
			}
			back_button_move_ = MoveBackButton(in_type == BackButtonAnimationType.kIn, in_end);
			StartCoroutine(back_button_move_);
		}

		private IEnumerator MoveBackButton(bool in_in, Action in_end)
		{
			back_button_moving_ = true;
			back_button_.gameObject.SetActive(true);

			Vector3 from = back_button_.transform.localPosition;
			Vector3 to = in_in ? back_button_in_position_ : back_button_out_position_;
			float time = 0f;
			while (time < BackButtonMoveTime)
			{
				time += Time.deltaTime;
				back_button_.transform.localPosition = Vector3.Lerp(from, to, Mathf.Clamp01(time / BackButtonMoveTime));
				yield return null;
			}
			back_button_.transform.localPosition = to;
			if (!in_in)
			{
				back_button_.gameObject.SetActive(false);
			}

			back_button_moving_ = false;
			back_button_move_ = null;
			if (in_end != null)
			{
				in_end();
			}
		}

		private void SetBackButtonLook(int in_state)
		{
			if (back_button_sprite_ == null || in_state < 0 || in_state >= back_button_sprite_names_.Count)
			{
				return;
			}
			back_button_sprite_.spriteName = back_button_sprite_names_[in_state];
		}

		private void PushBackButton(int flag)
		{
			if (!can_push_header_ || back_button_moving_ || back_method_ == null)
			{
				return;
			}
			back_method_(back_return_flag_);
		}
		#endregion

		#region header buttons
		/// <summary>
		/// Puts every header button on the current input layer, or takes them off.
		/// </summary>
		public void HeaderButtonActive(bool in_active)
		{
			AmethystBuyButtonActive(in_active);
			PpRecoveryButtonActive(in_active);
			PrintButtonActive(in_active);
			BackButtonLayer(in_active);
		}

		/// <summary>
		/// Shows or hides the header without disabling its object, so its coroutines keep running.
		/// </summary>
		public void HeaderActiveNonDisable(bool in_active)
		{
			header_panel_.alpha = in_active ? 1f : 0f;
			page_title_panel_.alpha = in_active ? 1f : 0f;
			HeaderButtonActive(in_active && can_push_header_);
		}

		public void AmethystBuyButtonActive(bool in_active)
		{
			SetButtonLayer(amethyst_buy_button_, in_active);
		}

		public void PpRecoveryButtonActive(bool in_active)
		{
			SetButtonLayer(pp_recovery_button_, in_active);
		}

		public void PrintButtonActive(bool in_active)
		{
			SetButtonLayer(print_button_, in_active);
		}

		/// <summary>
		/// Turns header presses back on after in_wait seconds.
		/// </summary>
		public IEnumerator ChangeCanPushHeaderOn(float in_wait)
		{
			yield return new WaitForSeconds(in_wait);
			CanPushHeader = true;
		}

		private static void SetButtonLayer(ButtonTemplate in_button, bool in_active)
		{
			if (in_button == null)
			{
				return;
			}
			if (in_active)
			{
				in_button.ResetLayer();
			}
			else
			{
				in_button.OutLayer();
			}
		}

		private void PushAmethystBuyButton(int flag)
		{
			GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 201, 0.7f, 0);
			AmethystBuyPopCall(() => GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack));
		}

		private void PushPpRecoveryButton(int flag)
		{
			PpRecoverPopupStart(PpPopupType.PpRecovery, null, null);
		}

		private void PushPrintButton(int flag)
		{
			GameSystem.scene_controller.StartCoroutine(GameSystem.daily_print.OpenPrint(true));
		}
		#endregion

		#region amethyst / pp popups
		/// <summary>
		/// Opens the amethyst purchase menu above the header; in_end runs when it closes.
		/// </summary>
		public void AmethystBuyPopCall(Action in_end = null, int in_sort_order = 0)
		{
			if (amethyst_buy_menu_ == null)
			{
				amethyst_buy_menu_ = Instantiate(amethyst_buy_menu_prefab_);
				amethyst_buy_menu_.transform.parent = GameSystem.center_anchor;
				amethyst_buy_menu_.transform.localScale = Vector3.one;
				amethyst_buy_menu_.transform.localPosition = Vector3.zero;
			}
			amethyst_buy_menu_.AmethystMenuActive(header_panel_.depth + 1, (int f) =>
			{
				SetData(false);
				if (in_end != null)
				{
					in_end();
				}
			}, in_sort_order);
		}

		/// <summary>
		/// Asks whether to recover PP with amethyst. in_yes runs on yes, in_no on no. Without
		/// enough amethyst it offers the amethyst purchase instead, and in_no follows it.
		/// </summary>
		public void PpRecoverPopupStart(PpPopupType in_type, ButtonTemplate.DelegateFlag in_yes, ButtonTemplate.DelegateFlag in_no)
		{
			var user = GameSystem.user;
			if (user.item_data.amethyst < PpRecoveryAmethyst)
			{
				string buy_text = GameTextBank.GameTextList.GetTable("Popup", "PP_RECOVERY_TEXT_07").text;
				GameSystem.popup_manager.SetPopup(0, new Vector2(600, 300), true, true, buy_text,
					(int f) => AmethystBuyPopCall(() =>
					{
						if (in_no != null) in_no(0);
					}),
					(int f) =>
					{
						if (in_no != null) in_no(0);
					});
				return;
			}

			string tag = (in_type == PpPopupType.ShortagePp) ? "PP_RECOVERY_TEXT_02" : "PP_RECOVERY_TEXT_01";
			string text = string.Format(GameTextBank.GameTextList.GetTable("Popup", tag).text, PpRecoveryAmethyst);
			bool pp_excess = user.parameter.pp > 0;
			GameSystem.popup_manager.SetPpPopup(new Vector2(600, 360), true, true, false, pp_excess, text, in_yes, in_no);
		}
		#endregion

		#region push notice / student icon
		public void SetPPPushNotice()
		{
			pp_push_notice_.SetActive(true);
		}

		public void ResetPPPushNotice()
		{
			pp_push_notice_.SetActive(false);
		}

		/// <summary>
		/// Shows the special student icon for the current user and its balloon.
		/// </summary>
		public void SetUpStudentIconBallon()
		{
			var sp_student = GameSystem.user.user_info.spStudent;
			student_icon_.init(sp_student != null ? sp_student.flag : 0, sp_student != null ? sp_student.limit : string.Empty);
			student_icon_.setup();
		}

		public void CloseStudentIconBallon()
		{
			student_icon_.ActiveBallon(false);
		}
		#endregion

		#region pp / money display
		private void SetMoney(long in_money, bool in_at_once)
		{
			if (money_count_ != null)
			{
				StopCoroutine(money_count_);
				money_count_ = null;
			}
			if (in_at_once || !gameObject.activeInHierarchy)
			{
				money_display_ = in_money;
				money_label_.text = money_display_.ToString();
				return;
			}
			money_count_ = CountMoney(money_display_, in_money);
			StartCoroutine(money_count_);
		}

		private IEnumerator CountMoney(long in_from, long in_to)
		{
			float time = 0f;
			while (time < MoneyCountTime)
			{
				time += Time.deltaTime;
				money_display_ = in_from + (long)((in_to - in_from) * Mathf.Clamp01(time / MoneyCountTime));
				money_label_.text = money_display_.ToString();
				yield return null;
			}
			money_display_ = in_to;
			money_label_.text = money_display_.ToString();
			money_count_ = null;
		}

		/// <summary>
		/// Works out the PP now from the full-recovery time and shows it with the time to the next
		/// point. A PP that has come back is written to the user's parameter.
		/// </summary>
		private void UpdatePp()
		{
			var parameter = GameSystem.user.parameter;
			int max_pp = parameter.max_pp;
			int pp = pp_;
			int remain = pp_recovery_time_ - (int)TimeUtility.Now();
			if (pp < max_pp && one_pp_recovery_time_ > 0)
			{
				if (remain <= 0)
				{
					pp = max_pp;
				}
				else
				{
					int missing = (remain + one_pp_recovery_time_ - 1) / one_pp_recovery_time_;
					pp = Mathf.Max(pp, max_pp - missing);
				}
			}
			if (pp != parameter.pp && pp > pp_)
			{
				parameter.pp = pp;
			}

			pp_label_.text = string.Format("{0}/{1}", pp, max_pp);
			if (pp >= max_pp || remain <= 0 || one_pp_recovery_time_ <= 0)
			{
				pp_time_label_.text = string.Empty;
			}
			else
			{
				int next = remain % one_pp_recovery_time_;
				if (next == 0) next = one_pp_recovery_time_;
				pp_time_label_.text = string.Format("{0:00}:{1:00}", next / 60, next % 60);
			}
		}
		#endregion

		void Update()
		{
			UpdatePp();
		}

		void OnDestroy()
		{
			if (amethyst_buy_menu_ != null)
			{
				Destroy(amethyst_buy_menu_.gameObject);
				amethyst_buy_menu_ = null;
			}
			back_method_ = null;
			later_back_method_ = null;
		}
	}
}

/*
 * Binds one friend-list row to its FriendData and keeps it live: SetItem fills the labels, rank
 * badge, class icon, ranking text, buttons and portrait, then SetViewMode picks which of four
 * detail panels is visible. Button taps are relayed as named messages to send_object, carrying the
 * row's data (or the row itself for the introduction editor). While the data holds a
 * friendBigArcana, Update refreshes its countdown every frame from a server-time snapshot plus
 * local elapsed time. The portrait load runs as a coroutine whose handle is kept, so a rebind or
 * destruction can stop it first.
 */
using System.Collections;
using UnityEngine;
using Academy.Common;

namespace Academy.Friend
{
	public class FriendItem : BaseItem<FriendData>
	{
		/// <summary>
		/// FriendData.list_type: which list a row came from.
		/// </summary>
		public enum ListType
		{
			kWait = 2,		// フレンド一覧
			kApply = 3,		// 承認待ち (requests from others)
			kApplyBig = 4,	// 申請中 (the player's own requests)
		}

		[System.Serializable]
		public class ButtonData
		{
			/// <summary>
			/// Rendered face of the button; SetActive toggles it together with the button's
			/// collider.
			/// </summary>
			public UISprite sprite_;
			public Academy.UI.DecisionButton button_;
			public UISprite ng_balloon_;

			public ButtonData() { }

			/// <summary>
			/// Turns off both the sprite and the collider, so a hidden button also cannot receive
			/// taps.
			/// </summary>
			public void SetActive(bool in_active)
			{
				sprite_.enabled = in_active;
				button_.collider.enabled = in_active;
			}

			/// <summary>
			/// Clears before adding, so rebinding a reused row leaves only the newest handler on
			/// the button.
			/// </summary>
			public void SetDelegate(Academy.UI.ButtonTemplate.DelegateFlag in_delegate)
			{
				button_.DelegateClear();
				button_.SetDelegate(in_delegate);
			}

			public void viewNGBalloon(bool flag)
			{
				ng_balloon_.gameObject.SetActive(flag);
			}
		}

		[System.Serializable]
		public class FriendBigArcanaInfo
		{
			public GameObject base_object_;
			public UIProgressBar hp_bar_;
			public UILabel big_arcana_name_label_;
			public UILabel big_arcana_lv_label_;
			public UILabel remaining_time_label_;
			public UILabel remaining_time_text_label_;
			public UILabel battle_num_label_;
			public UILabel battle_num_text_label_;
			public GameObject join_help_count_balloon_;
			public UILabel join_help_count_label_;
			public UILabel join_help_count_text_label_;
			public UISprite balloon_sprite_;

			/// <summary>
			/// Server end time and server "now" captured by Set; UpdateRemainingTime measures the
			/// countdown from their difference.
			/// </summary>
			long end_tiem_;
			long now_time_;

			public FriendBigArcanaInfo()
			{
			}

			/// <summary>
			/// A null arcana hides both the panel and the help-count balloon and leaves the labels
			/// untouched; otherwise every label is filled and the panel is shown. friend_id is not
			/// read.
			/// </summary>
			public void Set(string friend_id, API.FriendInformationData.FriendListData.FriendBigArcana in_friend_big_arcana, float in_elapsed_time)
			{
				if (in_friend_big_arcana == null)
				{
					base_object_.SetActive(false);
					join_help_count_balloon_.SetActive(false);
					return;
				}

				// Fill ratio as a float division, e.g. hp 250 of maxHp 1000 gives 0.25.
				hp_bar_.value = (float)in_friend_big_arcana.hp / (float)in_friend_big_arcana.maxHp;
				big_arcana_name_label_.text = in_friend_big_arcana.name;
				// Master-mode arcana show the FRIEND_TEXT_26 text in place of the numeric level,
				// inserted into the FRIEND_TEXT_21 pattern.
				big_arcana_lv_label_.text = string.Format(GameTextBank.GameTextList.GetTable("Friend", "FRIEND_TEXT_21").text, in_friend_big_arcana.isMasterMode != 0 ? GameTextBank.GameTextList.GetTable("Friend", "FRIEND_TEXT_26").text : in_friend_big_arcana.bigArcanaLv.ToString());
				UpdateRemainingTime(in_elapsed_time);
				remaining_time_text_label_.text = GameTextBank.GameTextList.GetTable("Friend", "FRIEND_TEXT_22").text;
				battle_num_label_.text = in_friend_big_arcana.battleNum.ToString();
				battle_num_text_label_.text = GameTextBank.GameTextList.GetTable("Friend", "FRIEND_TEXT_23").text;
				join_help_count_label_.text = in_friend_big_arcana.joinHelpCount.ToString() + GameTextBank.GameTextList.GetTable("Friend", "FRIEND_TEXT_25").text;
				join_help_count_text_label_.text = GameTextBank.GameTextList.GetTable("Friend", "FRIEND_TEXT_24").text;
				end_tiem_ = in_friend_big_arcana.endTime;
				now_time_ = in_friend_big_arcana.nowTime;
				// The help-count balloon is shown only when the arcana allows help.
				join_help_count_balloon_.SetActive(in_friend_big_arcana.allowHelpFlag);
				base_object_.SetActive(true);
			}

			/// <summary>
			/// Remaining seconds are end minus server-now at fetch time, minus the seconds since
			/// the in_elapsed_time snapshot of realtimeSinceStartup. Example: end 10000, now 9400,
			/// 100 s elapsed gives 500 s, shown as minutes and seconds; a negative result shows
			/// "00:00".
			/// </summary>
			public void UpdateRemainingTime(float in_elapsed_time)
			{
				long current_time = end_tiem_ - now_time_ - (long)(Time.realtimeSinceStartup - in_elapsed_time);
				remaining_time_label_.text = current_time >= 0 ? TimeUtility.FromUnixTime(current_time).ToString("mm:ss") : "00:00";
			}
		}

		[SerializeField]
		private UILabel name_label_;
		[SerializeField]
		private UILabel degree_name_label_;
		[SerializeField]
		private UILabel hit_number_label_;
		[SerializeField]
		private UILabel last_login_time_label_;
		[SerializeField]
		private ButtonData denial_button_;
		[SerializeField]
		private ButtonData friend_button_;
		[SerializeField]
		private NumberSprite lv_number_;
		[SerializeField]
		private GameObject closer_;
		[SerializeField]
		private GameObject textImg_;
		[SerializeField]
		private UILabel spstudent_text_;
		[SerializeField]
		private GameObject datanormal_obj_;
		[SerializeField]
		private GameObject datarank_obj_;
		[SerializeField]
		private UILabel hit_rate_title_label_;
		[SerializeField]
		private UILabel login_title_label_;
		[SerializeField]
		private UILabel rank_title_label_;
		[SerializeField]
		private UILabel ranking_title_label_;
		[SerializeField]
		private UILabel point_title_label_;
		[SerializeField]
		private UILabel rank_label_;
		[SerializeField]
		private UILabel ranking_label_;
		[SerializeField]
		private UILabel point_label_;
		[SerializeField]
		private Academy.UI.DecisionButton swbutton_;
		[SerializeField]
		private UISprite sort_spr_;
		[SerializeField]
		private UILabel sort_label_;
		[SerializeField]
		private UISprite base_;
		[SerializeField]
		private UISprite iconbase_;
		[SerializeField]
		private UISprite classicon_bg_;
		[SerializeField]
		private UISprite classicon_col_;
		[SerializeField]
		private UILabel classicon_id_;
		[SerializeField]
		private BustupMix bustup_;
		[SerializeField]
		private UISprite friend_type_;

		[SerializeField]
		private FriendBigArcanaInfo friend_big_arcana_info_;
		[SerializeField]
		private Transform balloon_trans_;
		[SerializeField]
		private FriendBigArcanaPlanDispatcher friend_bgi_arcana_plan_dispatcher_;

		[SerializeField]
		private UILabel introduction_label_;

		[SerializeField]
		private Academy.UI.DecisionButton introduction_editor_;

		/// <summary>
		/// Handle of the running portrait-load coroutine, kept so SetItem and OnDestroy can stop
		/// it.
		/// </summary>
		private IEnumerator enumerator_icon_;
		private IEnumerator enumerator_acce_;

		public UnityEngine.Color base_color
		{
			set { base_.color = value; }
		}

		public uint userId
		{
			get { return item_data_.friendInfo.userId; }
		}

		/// <summary>
		/// True when the row has a friendBigArcana and either belongs to the logged-in player or
		/// its allowHelpFlag is set; false whenever friendBigArcana is null.
		/// </summary>
		public bool is_friend_bigarcna
		{
			get
			{
				if (item_data_.friendBigArcana != null)
				{
					if (GameSystem.user.parameter.user_id == (long)item_data_.friendInfo.userId)
					{
						return true;
					}
					else
					{
						return item_data_.friendBigArcana.allowHelpFlag;
					}
				}
				else
				{
					return false;
				}
			}
		}

		public string friend_massage
		{
			get { return item_data_.friendInfo.message; }
		}

		//FBAの表示中か？
		public bool is_show_friend_big_arcana
		{
			// Reads the panel's own active flag, so it reflects whatever SetViewMode or
			// FriendBigArcanaInfo.Set last did.
			get { return friend_big_arcana_info_.base_object_.activeSelf; }
		}

		/* ==================================
		 * アイテムを作る。
		 * in_item_data：アイテムのデータ
		 * ================================== */
		public override void SetItem(FriendData in_item_data, PushItemDelegate in_delegate)
		{
			// UpdateTodayFriendBigArcanaData reads item_data_ next, so the base binding runs
			// first.
			base.SetItem(in_item_data, in_delegate);

			UpdateTodayFriendBigArcanaData();

			// Rows with notUse == 1 are rebound with a null delegate, so tapping the row itself
			// does nothing.
			if (in_item_data.friendInfo.notUse == 1)
			{
				base.SetItem(in_item_data, null);
			}
			else 
			{
				base.SetItem(in_item_data, in_delegate);
			}

			lv_number_.gameObject.SetActive(true);

			// Any portrait load still running from a previous binding is stopped before a new one
			// can start.
			if (enumerator_icon_ != null)
			{
				StopCoroutine(enumerator_icon_);
				enumerator_icon_ = null;
			}

			if (enumerator_acce_ != null)
			{
				StopCoroutine(enumerator_acce_);
				enumerator_acce_ = null;
			}

			// When the arcana allows help, the row is switched to the first open-arcana view mode
			// and that mode is stored in the data.
			if (IsMajorArcanaEmergence(item_data_))
			{
				UpdateItemData(item_data_);
			}

			// Fills the arcana panel; SetViewMode further down decides whether it stays visible.
			friend_big_arcana_info_.Set(in_item_data.friendId, in_item_data.friendBigArcana, item_data_.elapsed_time);

			// Outside select mode the tint is reset to white; in select mode the colour set
			// through base_color is kept.
			if (item_data_.view_mode != (int)ViewMode.kViewModeSelect)
			{
				base_.color = UnityEngine.Color.white;
			}

			name_label_.text = item_data_.name;

			lv_number_.SetNum((int)item_data_.level);

			UnityEngine.Color tmp_color = UnityEngine.Color.white;
			Academy.Common.Utility.SetTextAndColor(degree_name_label_, item_data_.friendInfo.degreeName, tmp_color);

			string tmp_text = string.Empty;

			GameTextBank.GameTextList.GetText("Friend", "INFO_HIT_RATE_TITLE", ref tmp_text);
			hit_rate_title_label_.text = !string.IsNullOrEmpty(tmp_text) ? tmp_text : string.Empty;;

			tmp_text = string.Empty;
			GameTextBank.GameTextList.GetText("Friend", "INFO_LAST_LOGINT_TITLE", ref tmp_text);
			login_title_label_.text = !string.IsNullOrEmpty(tmp_text) ? tmp_text : string.Empty; ;

			// Either count being zero shows 0.00% and skips the division.
			if (item_data_.friendInfo.totalPrediction == 0 || item_data_.friendInfo.hittimes == 0)
			{
				hit_number_label_.text = "0.00%";
				item_data_.hit_rate_ = 0f;
			}
			else
			{
				// Example: 37 hits in 120 predictions gives 30.8333, shown as "30.83%"; hit_rate_
				// keeps the unrounded value.
				float rate = ((float)item_data_.friendInfo.hittimes / (float)item_data_.friendInfo.totalPrediction) * 100f;
				hit_number_label_.text = Utility.ToRoundDown(rate, 2).ToString("0.00") + "%";
				item_data_.hit_rate_ = rate;
			}
			
			// Seconds since last login, split into whole days, remaining hours and remaining
			// minutes. Example: 200000 s gives 2 days, 7 hours, 33 minutes.
			uint last_login_time = (uint)TimeUtility.Now() - item_data_.lastLoginDate;
			int days = (int)last_login_time / 86400;
			int hours = (int)(last_login_time % 86400) / 3600;
			int minute = (int)(last_login_time % 86400 % 3600) / 60;

			last_login_time_label_.text = string.Empty;
			// Only the largest non-zero unit is shown: 200000 s shows just the day count, and
			// under an hour the minute count is shown even when it is 0.
			if (days > 0)
			{
				last_login_time_label_.text = days + GameTextBank.GameTextList.GetTable("Friend", "FRIEND_TEXT_17").text;
			}
			else if (hours > 0)
			{
				last_login_time_label_.text += hours + GameTextBank.GameTextList.GetTable("Friend", "FRIEND_TEXT_18").text;
			}
			else if (minute >= 0)
			{
				last_login_time_label_.text += minute + GameTextBank.GameTextList.GetTable("Friend", "FRIEND_TEXT_19").text;
			}

			sort_spr_.gameObject.SetActive(false);
			sort_label_.gameObject.SetActive(false);
			// The rank badge appears only on the kWait list; both badge parts are hidden first so
			// other lists show neither.
			if (in_item_data.list_type == (int)ListType.kWait)
			{
				// Rank is zero-based: 0 to 2 use medal sprites, higher ranks show rank + 1 as
				// text, e.g. rank 5 shows "6".
				if (in_item_data.rank == 0)
				{
					sort_spr_.gameObject.SetActive(true);
					sort_spr_.spriteName = "friend_rank_00";
				}
				else if (in_item_data.rank == 1)
				{
					sort_spr_.gameObject.SetActive(true);
					sort_spr_.spriteName = "friend_rank_01";
				}
				else if (in_item_data.rank == 2)
				{
					sort_spr_.gameObject.SetActive(true);
					sort_spr_.spriteName = "friend_rank_02";
				}
				else
				{
					sort_label_.gameObject.SetActive(true);
					sort_label_.text = string.Empty + (in_item_data.rank + 1);
				}
			}

			// The frame sprite index is classRankId - 1 in two digits, e.g. classRankId 3 gives
			// "classroom_classcolor_frame_02"; colorId 7 gives "classcolor_007".
			classicon_bg_.spriteName = "classroom_classcolor_frame_" + (in_item_data.friendInfo.classRankId - 1).ToString("D2");
			classicon_col_.spriteName = "classcolor_" + in_item_data.friendInfo.colorId.ToString("D3");
			string classid_txt = GameTextBank.GameTextList.GetTable("Friend", "CLASSID_OTHER").text;
			// The "same class" text is used only when class id, rank id and colour id all match
			// the player's.
			if (GameSystem.user.parameter.class_id == in_item_data.friendInfo.classId &&
				GameSystem.user.parameter.class_rankId == in_item_data.friendInfo.classRankId &&
				GameSystem.user.parameter.class_colorId == in_item_data.friendInfo.colorId)
			{
				classid_txt = GameTextBank.GameTextList.GetTable("Friend", "CLASSID_SAME").text;
			}
			classid_txt = string.Format(classid_txt, in_item_data.friendInfo.classId);
			classicon_id_.text = classid_txt;


			string rank_title_txt = GameTextBank.GameTextList.GetTable("Friend", "RANKINFO_PERIODRANK_TITLE").text;
			rank_title_label_.text = rank_title_txt;

			string rank_txt = GameTextBank.GameTextList.GetTable("Friend", "RANKINFO_PERIODRANK").text;
			// A period rank of zero or below is shown as "-".
			if (in_item_data.ranking.period_rank <= 0)
			{
				rank_txt = string.Format(rank_txt, "-");
			}
			else
			{
				rank_txt = string.Format(rank_txt, in_item_data.ranking.period_rank);
			}
			rank_label_.text = rank_txt;


			string ranking_title_txt = GameTextBank.GameTextList.GetTable("Friend", "RANKINFO_RANK_TITLE").text;
			ranking_title_label_.text = ranking_title_txt;

			string ranking_txt = GameTextBank.GameTextList.GetTable("Friend", "RANKINFO_RANK").text;
			// An overall rank of zero or below is shown as "-".
			if (in_item_data.ranking.rank <= 0)
			{
				ranking_txt = string.Format(ranking_txt, "-");
			}
			else
			{
				ranking_txt = string.Format(ranking_txt, in_item_data.ranking.rank);
			}
			ranking_label_.text = ranking_txt;


			string point_title_txt = GameTextBank.GameTextList.GetTable("Friend", "RANKINFO_POINT_TITLE").text;
			point_title_label_.text = point_title_txt;

			string point_ranking_txt = GameTextBank.GameTextList.GetTable("Friend", "RANKINFO_POINT").text;
			point_ranking_txt = string.Format(point_ranking_txt, in_item_data.ranking.point);
			point_label_.text = point_ranking_txt;

			// Delegates are bound before the switch below, which only sets button visibility and
			// sprite.
			SetButtonDelegate(in_item_data);

			switch (in_item_data.list_type)
			{
				case (int)ListType.kWait:
					friend_button_.SetActive(true);
					denial_button_.SetActive(true);
					// The arcana check comes first, and it is true for the player's own row
					// whenever arcana data exists, so friend_btn_07 appears only for the own row
					// without it.
					if (is_friend_bigarcna == true)
					{
						denial_button_.sprite_.spriteName = "friend_btn_04";
					}
					else if (in_item_data.friendInfo.userId == GameSystem.user.parameter.user_id)
					{
						denial_button_.sprite_.spriteName = "friend_btn_07";
					}
					else
					{
						denial_button_.sprite_.spriteName = "friend_btn_01";
					}
					break;
				case (int)ListType.kApplyBig:
					friend_button_.SetActive(true);
					denial_button_.SetActive(true);
					denial_button_.sprite_.spriteName = "friend_btn_02";
					break;
				case (int)ListType.kApply:
					friend_button_.SetActive(true);
					denial_button_.SetActive(true);
					denial_button_.sprite_.spriteName = "friend_btn_03";
					break;
			}

			denial_button_.sprite_.MakePixelPerfect();
			denial_button_.ng_balloon_.gameObject.SetActive(false);

			// The player's own row hides the friend button and uses the "my list" frame sprites.
			if (in_item_data.friendId == GameSystem.user.header_data.user_param_.friendId)
			{
				friend_button_.SetActive(false);
				base_.spriteName = "friend_mylist";
				iconbase_.spriteName = "friend_friendbase";
			}
			else
			{
				base_.spriteName = "friend_friendlist";
				iconbase_.spriteName = "friend_friendbase2";
			}

			SetViewMode((ViewMode)in_item_data.view_mode);

			// Without a friend character the method stops here, so the portrait, the
			// unusable-student overlay, the partner icon and the introduction are not updated on
			// this pass.
			if (in_item_data.friend == null)
			{
				return;
			}

			bustup_.LoadingTex(-15.0f);

			// The handle is stored before starting, so a later SetItem or OnDestroy can stop this
			// load.
			enumerator_icon_ = bustup_.SetBustup((Bustup)in_item_data.friend);
			StartCoroutine(enumerator_icon_);

			// Unusable rows get the covering overlay with the BATTLE_TEXT_81 text, and the denial
			// button is hidden, matching the no-op delegates from SetButtonDelegate.
			if (in_item_data.friendInfo.notUse == 1)
			{
				closer_.SetActive(true);
				textImg_.SetActive(true);
				spstudent_text_.text = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_81").text;
				denial_button_.SetActive(false);
			}
			else
			{
				closer_.SetActive(false);
				textImg_.SetActive(false);
			}

			// friend_type_ may be unassigned; when present, pertner 1 and 2 select the two icons
			// and any other value hides it.
			if (null != friend_type_)
			{
				if (in_item_data.friendInfo.pertner == 1)
				{
					friend_type_.cachedGameObject.SetActive(true);
					friend_type_.spriteName = "friend_icn_00";
				}
				else if (in_item_data.friendInfo.pertner == 2)
				{
					friend_type_.cachedGameObject.SetActive(true);
					friend_type_.spriteName = "friend_icn_01";
				}
				else
				{
					friend_type_.cachedGameObject.SetActive(false);
				}

			}

			SetIntroduction(in_item_data.friendInfo.message);
		}

		public override void DestroyItem()
		{
			lv_number_.Despown();
		}

		/// <summary>
		/// Unusable rows get no-op handlers and lose the switch button. Otherwise the own row wires
		/// only the denial button, to the own-arcana handler, and other rows wire both buttons. The
		/// introduction editor is enabled only on the logged-in player's row.
		/// </summary>
		private void SetButtonDelegate(FriendData in_item_data)
		{
			if (in_item_data.friendInfo.notUse == 1)
			{
				friend_button_.SetDelegate(
					delegate(int flag)
					{
						return;
					}
				);
				denial_button_.SetDelegate(
					delegate(int flag)
					{
						return;
					}
				);

				swbutton_.gameObject.SetActive(false);
			}
			else
			{
				if(in_item_data.friendId == GameSystem.user.header_data.user_param_.friendId)
				{
					denial_button_.SetDelegate(PushMyselfBigArcana);
				}
				else
				{
					friend_button_.SetDelegate(PushFriendButton);
					denial_button_.SetDelegate(PushDenialButton);
				}

				swbutton_.DelegateClear();
				swbutton_.SetDelegate(PushSwitchButton);
				swbutton_.gameObject.SetActive(true);
			}

			if ((long)in_item_data.friendInfo.userId == GameSystem.user.parameter.user_id)
			{
				introduction_editor_.gameObject.SetActive(true);
				introduction_editor_.SetDelegate(PushIntroductionEditButton);
			}
			else
			{
				introduction_editor_.gameObject.SetActive(false);
				introduction_editor_.SetDelegate(null);
			}
		}

		/// <summary>
		/// Each listed mode shows exactly one of the four panels (plan dispatcher, normal data,
		/// rank data, arcana info) and hides the rest; a value not listed leaves all of them as
		/// they were.
		/// </summary>
		public void SetViewMode(ViewMode _mode)
		{
			switch (_mode)
			{
				case ViewMode.kViewModeFBA:
					datanormal_obj_.SetActive(false);
					datarank_obj_.SetActive(false);
					friend_big_arcana_info_.base_object_.SetActive(false);
					friend_bgi_arcana_plan_dispatcher_.SetActive(true);
					break;
				//友達データ
				case ViewMode.kViewModeUserData:
					datanormal_obj_.SetActive(true);
					datarank_obj_.SetActive(false);
					friend_big_arcana_info_.base_object_.SetActive(false);
					friend_bgi_arcana_plan_dispatcher_.SetActive(false);
					break;
				//友達ランキングデータ
				case ViewMode.kViewModeDegreeData:
					datanormal_obj_.SetActive(false);
					datarank_obj_.SetActive(true);
					friend_big_arcana_info_.base_object_.SetActive(false);
					friend_bgi_arcana_plan_dispatcher_.SetActive(false);
					break;
				case ViewMode.kViewModeFBAOpen:
					datarank_obj_.SetActive(false);
					datanormal_obj_.SetActive(false);
					friend_bgi_arcana_plan_dispatcher_.SetActive(false);
					friend_big_arcana_info_.base_object_.SetActive(true);
					break;
			}
		}

		/// <summary>
		/// Resets the row's own layer first, then the switch, denial and friend buttons.
		/// </summary>
		public void ResetButtonLayer()
		{
			ResetLayer();

			swbutton_.ResetLayer();
			denial_button_.button_.ResetLayer();
			friend_button_.button_.ResetLayer();
		}

		public void UpdateBalloon(Vector3 in_local_pos)
		{
			// Only the y of the given position is taken; x is kept, and the two-argument Vector3
			// constructor sets z to 0.
			balloon_trans_.localPosition = new Vector3(balloon_trans_.localPosition.x, in_local_pos.y);
		}

		/// <summary>
		/// Rebinds the current data and delegate, re-running the whole of SetItem.
		/// </summary>
		public void UpdateItem()
		{
			SetItem(item_data_, push_item_delegate_);
		}

		public void viewNGBalloon(bool flag)
		{
			denial_button_.viewNGBalloon(flag);
		}

		/// <summary>
		/// Applies only on the logged-in player's row; other rows ignore the message.
		/// </summary>
		public void ReflectionIntroduction(string message)
		{
			if ((long)item_data_.friendInfo.userId == GameSystem.user.parameter.user_id)
			{
				SetIntroduction(message);
			}
		}

		/// <summary>
		/// Writes the message back into the row's data, so a later rebind through UpdateItem shows
		/// it. An empty message on the player's own row shows a grey edit hint instead.
		/// </summary>
		public void SetIntroduction(string message)
		{
			item_data_.friendInfo.message = message;

			if (string.IsNullOrEmpty(message) && (long)item_data_.friendInfo.userId == GameSystem.user.parameter.user_id)
			{
				introduction_label_.color = new UnityEngine.Color(0.3f, 0.3f, 0.3f);
				introduction_label_.text = GameTextBank.GameTextList.GetTable("Friend", "FRIEND_MESSAGE_EDIT_INFO").text;
			}
			else
			{
				introduction_label_.color = UnityEngine.Color.black;
				introduction_label_.text = Academy.Common.Utility.ConvFriendMessage(message);
			}
		}

		/// <summary>
		/// Stores and applies the first entry of the chosen view-mode array. When help is not
		/// allowed the arcana data is cleared, so Update and is_friend_bigarcna then see none.
		/// </summary>
		private void UpdateItemData(FriendData in_item_data)
		{
			ViewMode[] select_view_mode = null;

			if (IsMajorArcanaEmergence(in_item_data))
			{
				select_view_mode = FriendListObject.OPEN_FBA_VIEW_MODE;
			}
			else
			{
				select_view_mode = FriendListObject.NORMAL_VIEW_MODE;
				ClearFriendBigArcanaData();
			}

			in_item_data.view_mode = (int)select_view_mode[0];
			SetViewMode(select_view_mode[0]);
		}

		private bool IsMajorArcanaEmergence(FriendData in_item_data)
		{
			return in_item_data.friendBigArcana != null && in_item_data.friendBigArcana.allowHelpFlag;
		}

		private void ClearFriendBigArcanaData()
		{
			item_data_.friendBigArcana = null;
		}

		/// <summary>
		/// Each handler forwards the tap by method name to send_object, passing the row's data.
		/// </summary>
		private void PushFriendButton(int in_flag)
		{
			send_object.SendMessage("PushFriendButton", item_data_);
		}

		private void PushDenialButton(int in_flag)
		{
			send_object.SendMessage("PushDenialButton", item_data_);
		}

		private void PushMyselfBigArcana(int in_flag)
		{
			send_object.SendMessage("PushMyselfBigArcana", item_data_);
		}

		private void PushFriendBigArcana(int in_not_use)
		{
			send_object.SendMessage("PushFriendBigArcana", item_data_);
		}

		/// <summary>
		/// Sends no argument, unlike the other handlers.
		/// </summary>
		private void PushSwitchButton(int flag)
		{
			send_object.SendMessage("PushSwitchButton");
		}

		/// <summary>
		/// Passes the row itself rather than its data.
		/// </summary>
		void PushIntroductionEditButton(int in_flag)
		{
			send_object.SendMessage("PushIntroductionEditButton", this);
		}

		private void TextureApply(Academy.Common.SetBinderTexture tex)
		{
			tex.Apply();
			tex.ui_tex.alpha = 1f;
			tex.ui_tex.MakePixelPerfect();
			tex.ui_tex.SetDimensions(110, 157);
			tex.ui_tex.aspectRatio = 70.093f / 100f;
		}

		/// <summary>
		/// Fills the plan dispatcher from today's arcana data, using the same level formatting as
		/// FriendBigArcanaInfo.Set; without data or today's entry nothing changes.
		/// </summary>
		private void UpdateTodayFriendBigArcanaData()
		{
			if (item_data_ == null || item_data_.toDayFriendBigArcanaData == null)
			{
				return;
			}

			friend_bgi_arcana_plan_dispatcher_.sub_title_text = string.Empty;
			friend_bgi_arcana_plan_dispatcher_.big_arcana_name = item_data_.toDayFriendBigArcanaData.name;


			var lv = string.Empty;
			if (item_data_.toDayFriendBigArcanaData.isMasterMode == 0)
			{
				lv = item_data_.toDayFriendBigArcanaData.bigArcanaLv.ToString();
			}
			else
			{
				GameTextBank.TextTable text_table = GameTextBank.GameTextList.GetTable("Friend", "FRIEND_TEXT_26");
				lv = text_table.text;
			}

			friend_bgi_arcana_plan_dispatcher_.big_arcana_lv = string.Format(GameTextBank.GameTextList.GetTable("Friend", "FRIEND_TEXT_21").text, lv);
		}

		/// <summary>
		/// Refreshes the countdown every frame while arcana data is present.
		/// </summary>
		void Update()
		{
			if (item_data_ == null || item_data_.friendBigArcana == null)
			{
				return;
			}

			friend_big_arcana_info_.UpdateRemainingTime(item_data_.elapsed_time);
		}

		/// <summary>
		/// Stops both coroutines, then clears the button delegates and drops the references,
		/// checking each for null first.
		/// </summary>
		public override void OnDestroy()
		{
			base.OnDestroy();
			
			if (enumerator_icon_ != null)
			{
				StopCoroutine(enumerator_icon_);
				enumerator_icon_ = null;
			}

			if (enumerator_acce_ != null)
			{
				StopCoroutine(enumerator_acce_);
				enumerator_acce_ = null;
			}

			if (denial_button_ != null && denial_button_.button_ != null)
			{
				denial_button_.button_.DelegateClear();
				denial_button_.button_ = null;
			}

			if (friend_button_ != null && friend_button_.button_ != null)
			{
				friend_button_.button_.DelegateClear();
				friend_button_.button_ = null;
			}

			if (swbutton_ != null)
			{
				swbutton_.DelegateClear();
				swbutton_ = null;
			}
		}
	}
}

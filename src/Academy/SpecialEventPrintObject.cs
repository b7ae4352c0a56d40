/*
 * Drives a stamp-card style task panel for a special event. SpecialEventPrintBase slides a panel
 * in and out with a position tween, binds one SpecialEventPrintTheme row per task entry, and after
 * opening compares the cached task list with a server response to stamp newly rewarded rows.
 * SpecialEventPrintObject fills that cache from the user's solicitation list and, when Open got no
 * response, posts EventPrintTaskCheckAPI itself before animating. SpecialEventPrintProsess runs
 * the same request up front and opens the panel only when something new was achieved. Shared state
 * is local_task_data_, print_task_ and the opening_/closing_/connecting_ flags, and button layers
 * are pushed out during animations or requests and reset by OnCheckedSucsess.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Academy.UI;
using API;

namespace Academy
{
	namespace SpecialEvent
	{
		/// <summary>
		/// Concrete print panel backed by the user's solicitation list. Setup must run before Open
		/// so local_task_data_ and the rows are filled; otherwise PlayTaskAchievement treats every
		/// entry as newly achieved.
		/// </summary>
		public class SpecialEventPrintObject : SpecialEventPrintBase
		{
			[SerializeField] UILabel sp_print_info_label_;

			/// <summary>
			/// Counts entries whose getRewardFlag is 1 in the live user list, not in
			/// local_task_data_. OnFinished compares it with the number of rows to decide whether
			/// to run a check.
			/// </summary>
			public override int achievement_count {
				get {
					return GameSystem.user.user_info.userSolicitation.FindAll(p => (p.getRewardFlag == 1)).Count;
				}
			}

			/// <summary>
			/// Runs its body once: after local_task_data_ is set, later calls do nothing, so the
			/// label and rows are not rebuilt. If the user list is null the field stays null and a
			/// later call tries again. The field holds the same list reference as the user info, so
			/// sorting one sorts the other.
			/// </summary>
			public void Setup()
			{
				if (local_task_data_ == null)
				{
					local_task_data_ = GameSystem.user.user_info.userSolicitation;
					if (local_task_data_ != null)
					{
						sp_print_info_label_.text = GameTextBank.GameTextList.GetTable("Event", "EVENT_PRINT_INFO").text;
						SetupTaskObject(local_task_data_);
					}
				}
			}

			/// <summary>
			/// With a response from Open, the base replays it; otherwise the panel asks the server
			/// itself.
			/// </summary>
			public override void RunAchievement()
			{
				if (print_task_ != null)
				{
					base.RunAchievement();
					return;
				}

				// チェック接続.
				StartCoroutine(CheckTaskAPI());
			}

			/// <summary>
			/// Sets connecting_ first so OpenCoroutine keeps waiting and the buttons stay out of
			/// layer until OnCheckedSucsess runs, either directly or by being passed as the popup's
			/// callback. The code is read from data, then error_data, and is -1 when the request
			/// produced neither.
			/// </summary>
			private IEnumerator CheckTaskAPI()
			{
				connecting_ = true;

				GameSystem.scene_manager.ActiveLoadingIcon(true);
				EventPrintTaskCheckAPI api = new EventPrintTaskCheckAPI(this);
				yield return StartCoroutine(api.RequestToPost());
				GameSystem.scene_manager.ActiveLoadingIcon(false);

				int error_code = -1;
				if (api.data != null) {
					error_code = api.data.code;
				} else if (api.error_data != null) {
					error_code = api.error_data.code;
				} else {
					error_code = -1;
				}

				// A successful response is animated through the override below, then flag 1
				// restores the input layers.
				if (error_code == 0)
				{
					yield return StartCoroutine(PlayTaskAchievement(api.data));
					OnCheckedSucsess(1);
				}
				else if (error_code == -1 || error_code == 20128)
				{
					// エラー&リトライ.
					ErrorCodeList.ErrorCodePopup(error_code, 550, null, OnCheckedSucsess, 100, null, default(Color));
				}
				else if (error_code == 20125)
				{
					// イベント終了.
					OnCheckedSucsess(0);
				}
				else
				{
					// その他のエラー.
					ErrorCodeList.ErrorCodePopup(error_code, 550, null, OnCheckedSucsess, 100, null, default(Color));
				}

				yield return 0;
			}
			/// <summary>
			/// Always replaces the caller's list with a fresh one and passes it to the base, so
			/// this method can read back which rows the base stamped. The base sets
			/// local_task_data_ to the response list, which is then written back to the user info
			/// so later counts see the new flags.
			/// </summary>
			protected override IEnumerator PlayTaskAchievement(EventPrintTaskCheckAPI.ResponseParam print_task, List<int> achievements = null)
			{
				// 更新タスクを表示して更新.
				achievements = new List<int>();
				yield return StartCoroutine(base.PlayTaskAchievement(print_task, achievements));

				GameSystem.user.user_info.userSolicitation = local_task_data_;

				// プレゼント獲得を知らせるポップアップを表示する.
				if (achievements.Count > 0)
				{
					yield return new WaitForSeconds(1.0f);

					string msg = GameTextBank.GameTextList.GetTable("Event", "EVENT_PRINT_REWARD_INFO_FMT").text;

					// Five slots because the reward format takes five placeholders; names past
					// the fifth are left out, and unused slots stay empty strings.
					string[] reward_text = { "", "", "", "", "" };
					// Example: three presents fill slots 0 to 2 and slots 3 and 4 format as empty
					// text; seven presents use only the first five names.
					for (int i = 0; i < print_task.presentList.Count && i < reward_text.Length; i++) {
						reward_text[i] = print_task.presentList[i].rewardName;
					}

					msg = string.Format(msg, reward_text[0], reward_text[1], reward_text[2], reward_text[3], reward_text[4]);

					// active_popup is captured by the popup delegate; the loop below polls it each
					// frame, so this coroutine, and whatever yields on it, does not finish until
					// that delegate runs.
					bool active_popup = true;
					CRI.AtomAudioPlayer.Play("EVENT_REWARD_POPUP");
					GameSystem.popup_manager.SetPopup(0, new Vector2(600, 450), true, false, msg, null, null, null, true, 400, delegate (int i) { active_popup = false; }, default(Color));
					while (active_popup)
					{
						// 終了待ち.
						yield return 0;
					}
				}

				yield return 0;
			}

			protected override void Start ()
			{
				base.Start ();
			}

			/// <summary>
			/// Runs the base cleanup first, then drops the label reference held here.
			/// </summary>
			protected override void OnDestroy()
			{
				base.OnDestroy();

				sp_print_info_label_ = null;
			}
		}

		/// <summary>
		/// Static helper that runs the task check before the panel is shown and opens the panel
		/// only when the response holds a reward not yet set in the user list.
		/// </summary>
		public static class SpecialEventPrintProsess
		{
			/// <summary>
			/// Shared by every TaskCheck call, including the retries it starts, so the outer call
			/// can wait on a retry's result.
			/// </summary>
			static bool success_ = false;

			/// <summary>
			/// Public entry point: waits until some check, following any retries, sets success_.
			/// </summary>
			public static IEnumerator TaskCheck(MonoBehaviour mono, SpecialEventPrintObject print_obj)
			{
				return TaskCheck(mono, print_obj, true);
			}

			/// <summary>
			/// wait_until_succeed is true only for the outer call; retries pass false so they end
			/// on their own while the outer call keeps polling success_. Returns without a request
			/// if the user list is null or achievement_count equals 5.
			/// </summary>
			static IEnumerator TaskCheck(MonoBehaviour mono, SpecialEventPrintObject print_obj, bool wait_until_succeed)
			{
				if (GameSystem.user.user_info.userSolicitation == null)
				{
					Debug.Log("Have not userSolicitation.");
					yield break;
				}

				if (print_obj.achievement_count == 5)
				{
					Debug.Log("All completed userSolicitation.");
					yield break;
				}

				// Setup fills the rows and local_task_data_ from the user list before the request,
				// so the panel first shows the old state and then stamps the difference.
				print_obj.Setup();

				success_ = false;

				// 接続情報.
				GameSystem.button_controller.NextLayer();
				GameSystem.scene_manager.ActiveLoadingIcon(true);
				EventPrintTaskCheckAPI api = new EventPrintTaskCheckAPI(mono);
				yield return mono.StartCoroutine(api.RequestToPost());
				GameSystem.scene_manager.ActiveLoadingIcon(false);
				GameSystem.button_controller.BackLayer();

				int error_code = -1;
				if (api.data != null) {
					error_code = api.data.code;
				} else if (api.error_data != null) {
					error_code = api.error_data.code;
				} else {
					error_code = -1;
				}

				if (error_code == 0)
				{
					EventPrintTaskCheckAPI.ResponseParam print_task = null;
					
					/// ローカルタスクデータと比較して表示.
					api.data.user_solicitation.Sort(delegate(API.SpecialEventPrintData a, API.SpecialEventPrintData b) {
						return a.id - b.id;
					});
					
					GameSystem.user.user_info.userSolicitation.Sort(delegate(API.SpecialEventPrintData a, API.SpecialEventPrintData b) {
						return a.id - b.id;
					});
					
					bool new_achievement = false;
					
					// In the MyRoom scene with both login flags set, the panel opens without
					// comparing flags.
					if (
						GameSystem.scene_manager.current_scene_id == (int)Common.SceneName.MyRoom &&
						AppGameData.temporary.login_flag &&
						GameSystem.user.is_first_login
					)
					{
						new_achievement = true;
					}
					else
					{
						// Example: user flags [1,0,0] and response flags [1,1,0] match at i = 1,
						// so the panel opens; identical flags leave it closed.
						for (int i = 0; i < GameSystem.user.user_info.userSolicitation.Count; ++i)
						{
							// 新規の達成があるか.
							if (GameSystem.user.user_info.userSolicitation[i].getRewardFlag == 0 &&
								api.data.user_solicitation[i].getRewardFlag == 1)
							{
								new_achievement = true;
								break;
							}
						}
					}
					
					// プレゼント獲得を知らせるポップアップを表示する.
					if (new_achievement)
					{
						print_task = api.data;
					}

					// Fades the screen, opens the panel with the response so base.RunAchievement
					// replays it after the slide-in, and waits until the panel is neither open,
					// opening nor closing.
					if (print_task != null)
					{
						// 演出フェードの追加.
						GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 300, 0.7f, 0);
						GameSystem.button_controller.NextLayer();
						yield return 0;

						print_obj.Open(null, print_task);

						while (print_obj.is_open || print_obj.is_opening || print_obj.is_closing)
						{
							yield return 0;
						}

						GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
						GameSystem.button_controller.BackLayer();
					}
					else
					{
						Debug.Log("Is not achieved themes.");
					}

					// success_ is set only after the panel has closed, so the outer call resumes
					// afterwards.
					success_ = true;
				}
				else if (error_code == -1)
				{
					// エラー＆リトライ.
					Debug.Log("Retry TaskCheck.");
					// With no data and no error_data, a fresh check starts in a new coroutine that
					// does not wait; this call keeps polling success_ until a retry sets it. Any
					// other error code ends the check as success without opening the panel.
					success_ = false;
					mono.StartCoroutine( TaskCheck(mono, print_obj, false) );
				}
				else
				{
					// イベント終了 その他.
					success_ = true;
				}

				if (wait_until_succeed)
				{
					while (!success_)
					{
						yield return 0;
					}
				}

				yield return 0;
			}
		}
		
		/// <summary>
		/// One stamp row: shows a task's title, reward quantity and stamp state, plus a detail
		/// balloon. Each OnFinish method lowers playing_tween_counter_ and must run once per
		/// finished tween, or is_stamp_animation stays true and PlayTaskAchievement keeps waiting.
		/// </summary>
		public class SpecialEventPrintTheme : MonoBehaviour
		{
			[SerializeField] GameObject stamp_obj_;
			[SerializeField] UILabel theme_label_;
			[SerializeField] UILabel reward_label_;
			[SerializeField] DecisionButton theme_button_;
			[SerializeField] Transform theme_icon_trans_;
			[SerializeField] GameObject balloon_obj_;
			[SerializeField] UILabel balloon_label_;

			/// <summary>
			/// Set only on the first Setup call; later calls with a different callback keep the
			/// first one.
			/// </summary>
			Action<bool> callback_complete_balloon_ = null;
			
			TweenAlpha tween_stamp_alpha_;
			TweenScale tween_stamp_scale_;
			TweenScale tween_balloon_scale_;
			/// <summary>
			/// Tweens still running: Achievement sets 2 (alpha and scale), the balloon methods set
			/// 1, and each finish handler subtracts 1.
			/// </summary>
			int playing_tween_counter_ = 0;
			bool is_init_ = false;

			public bool is_stamp_animation {
				get {
					return playing_tween_counter_ > 0;
				}
			}

			public bool is_visible_balloon {
				get {
					return (balloon_obj_.activeSelf);
				}
			}
			
			public DecisionButton theme_button {
				get {
					return theme_button_;
				}
			}

			/// <summary>
			/// Tween components are looked up once on the first call; texts and stamp visibility
			/// refresh on every call, which PlayTaskAchievement uses to redraw rows after stamping.
			/// </summary>
			public void Setup(API.SpecialEventPrintData data, Action<bool> callback_complete_balloon)
			{
				if (!is_init_)
				{
					is_init_ = true;
					tween_stamp_alpha_ = stamp_obj_.GetComponent<TweenAlpha>();
					tween_stamp_scale_ = stamp_obj_.GetComponent<TweenScale> ();

					tween_balloon_scale_ = balloon_obj_.GetComponent<TweenScale> ();

					callback_complete_balloon_ = callback_complete_balloon;
				}
				
				// Width is reset to 100 before the new text and MakePixelPerfect, and
				// SetVisibleThemeIcon then places the icon from the resulting width.
				theme_label_.width = 100;
				theme_label_.text = data.title;
				theme_label_.MakePixelPerfect();
				balloon_label_.text = data.detail;

				string msg = GameTextBank.GameTextList.GetTable("Print", "PRINT_DETAIL_TEXT_03").text;
				reward_label_.text = string.Format(msg, data.rewardQuantity, "こ");

				// Only a reward flag of exactly 1 shows the stamp.
				stamp_obj_.SetActive(data.getRewardFlag == 1);

				SetVisibleThemeIcon(true);
			}

			public void SetVisibleThemeIcon(bool visible)
			{
				if (theme_icon_trans_ != null) {
					if (visible) {
						Vector3 local_pos = theme_icon_trans_.localPosition;
						// Example: label at x = 20 with width 150 puts the icon at x = 20 + 150 +
						// 13 = 183. Does nothing when no icon transform is assigned.
						local_pos.x = theme_label_.transform.localPosition.x + theme_label_.width + 13.0f;
						theme_icon_trans_.localPosition = local_pos;
						theme_icon_trans_.gameObject.SetActive(true);
					}
					else {
						theme_icon_trans_.gameObject.SetActive(false);
					}
				}
			}
			
			/// <summary>
			/// Shows the stamp and plays its fade and scale tweens together; the counter of 2 keeps
			/// is_stamp_animation true until both finish handlers run.
			/// </summary>
			public void Achievement()
			{
				stamp_obj_.SetActive(true);
				playing_tween_counter_ = 2;
				tween_stamp_alpha_.PlayForward();
				tween_stamp_scale_.PlayForward();
			}

			/// <summary>
			/// The stamp sound plays when the scale tween ends.
			/// </summary>
			public void OnFinishScaleTween()
			{
				playing_tween_counter_--;
				CRI.AtomAudioPlayer.Play("PRINT_STAMP");
			}
			
			public void OnFinishTween()
			{
				playing_tween_counter_--;
			}

			public void ShowBalloon()
			{
				balloon_obj_.SetActive(true);
				playing_tween_counter_ = 1;
				tween_balloon_scale_.PlayForward();
			}

			/// <summary>
			/// Plays the balloon scale tween backwards; OnFinishTweenballoon hides the object once
			/// the scale is no longer 1.
			/// </summary>
			public void HideBalloon()
			{
				balloon_obj_.SetActive(true);
				playing_tween_counter_ = 1;
				tween_balloon_scale_.PlayReverse();
			}

			/// <summary>
			/// Open or closed is decided from the final x scale: exactly 1.0 counts as opened,
			/// anything else hides the balloon. The result goes to the callback from the first
			/// Setup, OnCompleteBalloon when set up by SpecialEventPrintBase.
			/// </summary>
			public void OnFinishTweenballoon()
			{
				playing_tween_counter_--;
				bool is_opend = balloon_obj_.transform.localScale.x == 1.0f;

				if (!is_opend)
				{
					balloon_obj_.SetActive(false);
				}

				if (callback_complete_balloon_ != null)
				{
					callback_complete_balloon_(is_opend);
				}
			}

			void OnDestroy()
			{
				callback_complete_balloon_ = null;
			}
		}
		
		/// <summary>
		/// Shows a ranking record and tweet text from an info API response and opens a
		/// questionnaire URL. Init must run first, since the other methods use controller_, and
		/// CheckShowResultInfo needs response_ from SetupForAPIResponse.
		/// </summary>
		public class SpecialEventLoneliness : MonoBehaviour
		{
			[SerializeField] private SpecialEventTexButtonObject questionnaire_;
			[SerializeField] private SNSButton tweet_button_;
			[SerializeField] private Academy.Common.SetBinderTexture record_tex_;
			[SerializeField] private UILabel record_rank_label_;
			[SerializeField] private UILabel record_point_label_;
			[SerializeField] private UILabel record_rank_value_label_;
			[SerializeField] private UILabel record_point_value_label_;
			[SerializeField] private UILabel record_date_label_;
			[SerializeField] private UILabel record_twtter_label_;

			private SpecialEventController controller_;
			private URL result_url_ = null;
			private URL tweet_url_ = null;
			private API.EventLonelinessInfoAPI.Response response_;
			/// <summary>
			/// Limits the result popup to once per response; SetupForAPIResponse clears it.
			/// </summary>
			private bool actived_popup_;

			public void Init(SpecialEventController controller)
			{
				controller_ = controller;

				result_url_ = URLList.GetUrl("EventLonelinessResult");
				tweet_url_ = URLList.GetUrl("EventLonelinessTweet");

				actived_popup_ = false;

				questionnaire_.button.SetDelegate(OnQuestionnaire);

				record_rank_label_.text = controller_.GetEventTextBack("EVENT_LONELINESS_RECORD_RANK");
				record_point_label_.text = controller_.GetEventTextBack("EVENT_LONELINESS_RECORD_POINT");
				record_twtter_label_.text = controller_.GetEventTextBack("EVENT_LONELINESS_TWEET_INFO");
				tweet_button_.cs_log_param = 76;
			}

			/// <summary>
			/// Waits until both textures report End or Error, so a failed load also lets setup
			/// continue.
			/// </summary>
			public IEnumerator Setup(MonoBehaviour mono)
			{
				// ロード待ち.
				while (!controller_.IsMatchLoadEnd(questionnaire_.tex))
				{
					yield return 0;
				}
				while (!controller_.IsMatchLoadEnd(record_tex_))
				{
					yield return 0;
				}

				yield return 0;
			}

			public IEnumerator SetupForAPIResponse(API.EventLonelinessInfoAPI.Response response)
			{
				response_ = response;
				actived_popup_ = false;

				// ツイート文面の設定.
				string tweet = controller_.GetEventTextBack("EVENT_LONELINESS_TWEET_TEMPLATE_FMT");
				// A rank of zero or below shows as "-" in both the tweet and the record label.
				// Points use "#,0.0", e.g. 1234.5 becomes 1,234.5 under an en-US style culture.
				if (response.lonelinessRank > 0)
				{
					tweet_button_.SetText(string.Format(tweet, response.lonelinessRank, response.lonelinessPoint.ToString("#,0.0"), tweet_url_.GetURL()));
				}
				else
				{
					tweet_button_.SetText(string.Format(tweet, "-", response.lonelinessPoint.ToString("#,0.0"), tweet_url_.GetURL()));
				}
				
				// ユーザーの記録.
				string rank = controller_.GetEventTextBack("EVENT_LONELINESS_RECORD_RANK_UINT_FMT");
				record_rank_value_label_.text = string.Format(rank, response.lonelinessRank <= 0 ? "-" : response.lonelinessRank.ToString());

				string point = controller_.GetEventTextBack("EVENT_LONELINESS_RECORD_POINT_UINT_FMT");
				record_point_value_label_.text = string.Format(point, response.lonelinessPoint.ToString("#,0.0"));

				DateTime last;
				// If lastUpdateTime does not parse, the date label keeps its previous text.
				if (DateTime.TryParse(response.lastUpdateTime, out last))
				{
					string datetime = controller_.GetEventTextBack("EVENT_LONELINESS_RECORD_DATETIME_FMT");
					record_date_label_.text = last.ToString(datetime);
				}
				
				yield return 0;
			}

			void OnDestroy()
			{
				questionnaire_.button.DelegateClear();
				controller_ = null;
				tweet_url_ = null;
				result_url_ = null;
				response_ = null;
			}

			/// <summary>
			/// Calls callback at once unless an unshown popup message has a positive answerRank or
			/// isEnd == 1; then callback is passed to the popup's delegate instead.
			/// </summary>
			public void CheckShowResultInfo(Action callback)
			{
				// この回の結果を表示する.
				if (!actived_popup_ && response_.popupMsg != null)
				{
					if (response_.popupMsg.answerRank > 0 || response_.popupMsg.isEnd == 1)
					{
						API.EventLonelinessInfoAPI.ResultPopup res = response_.popupMsg;

						string msg = null;
						string res_body = null;
									
						// With isEnd 0 the body uses the _T_ key only when getPoint and
						// lastPresentAmount are both positive; getPoint 0.5 with lastPresentAmount
						// 0 picks the _F_ key. The header then wraps question id, answer count,
						// rank and body.
						if (res.isEnd == 0)
						{
							if (res.getPoint > 0.0f && res.lastPresentAmount > 0)
							{	
								res_body = controller_.GetEventTextBack("EVENT_LONELINESS_RESULT_BODY_T_FMT");
							}
							else
							{
								res_body = controller_.GetEventTextBack("EVENT_LONELINESS_RESULT_BODY_F_FMT");
							}
							
							res_body = string.Format(res_body, res.getPoint.ToString("#,0.0"), res.lastPresentAmount);
							msg = controller_.GetEventTextBack("EVENT_LONELINESS_RESULT_HEADER_FMT");
							msg = string.Format(msg, res.questionId, res.answerListCnt, res.answerRank, res_body);
						}
						else
						{
							// 集計待ち.
							msg = controller_.GetEventTextBack("EVENT_LONELINESS_RECORD_KEEP_WAIT");
						}

						actived_popup_ = true;
						controller_.SetPopup(msg, delegate(int f) { callback(); });
					}
					else
					{
						callback();
					}
				}
				else
				{
					callback();
				}
			}

			/// <summary>
			/// Opens the result URL in the external browser when its view type is Browser,
			/// otherwise in the controller's webview.
			/// </summary>
			void OnQuestionnaire(int i)
			{
				if (result_url_.GetViewType() == URL.ViewType.Browser)
				{
					Application.OpenURL(result_url_.GetURL());
				}
				else
				{
					controller_.ShowWebview(result_url_.GetURL());
				}
			}
		}

		/// <summary>
		/// Base panel: Start hides the contents and binds the close areas, Open and Close run the
		/// slide tween, and OnFinished clears the transition state and either runs the stamp check
		/// or restores input.
		/// </summary>
		public class SpecialEventPrintBase : MonoBehaviour
		{
			#region InspectorPrams
			[SerializeField] protected UIPanel contents_panel_;
			[SerializeField] protected DecisionButton back_button_;
			[SerializeField] private DecisionButton top_area_;
			[SerializeField] private DecisionButton bottom_area_;
			[SerializeField] private DecisionButton left_area_;
			[SerializeField] private DecisionButton right_area_;
			[SerializeField] protected DecisionButton screen_area_;
			[SerializeField] private TweenPosition tween_pos_;

			[SerializeField] protected List<Academy.Common.SetBinderTexture> tex_list_;
			[SerializeField] protected List<SpecialEventPrintTheme> theme_list_;
			[SerializeField] protected AndroidBackKey back_key_;
			#endregion
			
			#region Params

			protected GameObject contents_obj_ = null;

			/// <summary>
			/// The running open or close coroutine; Open and Close each stop it before starting
			/// their own, so the two never run together.
			/// </summary>
			private IEnumerator prosess_ = null;
			
			protected Action closed_callback_ = null;
			protected EventPrintTaskCheckAPI.ResponseParam print_task_ = null;

			protected List<API.SpecialEventPrintData> local_task_data_ = null;

			/// <summary>
			/// Open moves the panel here before tweening in, and CloseCoroutine returns it here
			/// after hiding.
			/// </summary>
			private readonly Vector3 DefaultPosition = new Vector3(0.0f, 1010.0f, 0.0f);

			protected bool opening_ = false;
			protected bool closing_ = false;
			/// <summary>
			/// True while a check or stamp replay runs; OpenCoroutine waits on it and
			/// OnCheckedSucsess clears it.
			/// </summary>
			protected bool connecting_ = false;

			protected int panel_default_depth_ = 0;
			#endregion

			public bool is_opening {
				get {
					return opening_;
				}
			}

			public bool is_closing {
				get {
					return closing_;
				}
			}

			/// <summary>
			/// Open means active and not in a transition; needs contents_obj_ set by Start.
			/// </summary>
			public bool is_open {
				get {
					return (contents_obj_.activeSelf && !opening_ && !closing_);
				}
			}

			public bool is_connecting {
				get {
					return connecting_;
				}
			}

			/// <summary>
			/// The base count is 0, so without an override OnFinished checks whenever there is at
			/// least one row.
			/// </summary>
			public virtual int achievement_count {
				get {
					return 0;
				}
			}

			public int panel_depth {
				get {
					return contents_panel_.depth;
				}
				set {
					contents_panel_.depth = value;
				}
			}

			public void SetCloseCallback(Action callback)
			{
				closed_callback_ = callback;
			}

			/// <summary>
			/// Moves every button out of its layer so nothing can be pressed while opening;
			/// OnCheckedSucsess brings them back but not screen_area_. A non-null print_task is
			/// kept for RunAchievement to replay; null makes the subclass request one.
			/// </summary>
			public virtual void Open(Action callback, EventPrintTaskCheckAPI.ResponseParam print_task = null)
			{
				if (prosess_ != null)
				{
					StopCoroutine(prosess_);
					prosess_ = null;
				}
				
				contents_obj_.SetActive(true);
				this.transform.localPosition = DefaultPosition;
				back_button_.OutLayer();
				top_area_.OutLayer();
				right_area_.OutLayer();
				left_area_.OutLayer();
				bottom_area_.OutLayer();
				screen_area_.OutLayer();

				opening_ = true;
				closing_ = false;
				print_task_ = print_task;
				prosess_ = OpenCoroutine(callback);
				StartCoroutine(prosess_);
			}

			/// <summary>
			/// Snaps to zero position before reversing the tween; clearing opening_ makes
			/// OnFinished skip the check afterwards.
			/// </summary>
			public virtual void Close()
			{
				if (prosess_ != null)
				{
					StopCoroutine(prosess_);
					prosess_ = null;
				}
				
				this.transform.localPosition = Vector3.zero;
				opening_ = false;
				closing_ = true;
				prosess_ = CloseCoroutine();
				StartCoroutine(prosess_);
			}

			/// <summary>
			/// Waits a frame, repeats the OutLayer calls, then loads each texture that is neither
			/// loaded nor failed, one at a time. It slides in and proceeds only once the tween
			/// component is disabled and no request runs, then calls callback and points the back
			/// key at the back button.
			/// </summary>
			private IEnumerator OpenCoroutine(Action callback)
			{
				yield return 0;
				back_button_.OutLayer();
				top_area_.OutLayer();
				right_area_.OutLayer();
				left_area_.OutLayer();
				bottom_area_.OutLayer();
				screen_area_.OutLayer();
				
				foreach (Academy.Common.SetBinderTexture tex in tex_list_)
				{
					if (!IsMatchLoadEnd(tex))
					{
						yield return StartCoroutine(tex.LoadTexture(tex.file_name, delegate (Academy.Common.SetBinderTexture p) { p.Apply(); }));
					}
				}

				tween_pos_.PlayForward();

				while (tween_pos_.enabled || connecting_)
				{
					yield return 0;
				}

				if (callback != null)
				{
					callback();
				}
				
				back_key_.SetSendMessageObject(back_button_.gameObject, "OnClick");

				yield return 0;
			}

			/// <summary>
			/// The closed callback runs before the contents are hidden and the position reset.
			/// </summary>
			private IEnumerator CloseCoroutine()
			{
				tween_pos_.PlayReverse();

				while (tween_pos_.enabled)
				{
					yield return 0;
				}

				if (closed_callback_ != null)
				{
					closed_callback_();
				}
				
				this.transform.localPosition = DefaultPosition;
				contents_obj_.SetActive(false);
				
				back_key_.SetSendMessageObject(null, "OnClick");

				yield return 0;
			}

			public void OnFinished()
			{
				bool was_opening = opening_;
				opening_ = false;
				closing_ = false;
				prosess_ = null;

				// Example: with 3 rows and 1 achieved after an open, RunAchievement starts; with 3
				// achieved, or after a close, only OnCheckedSucsess(0) runs.
				if (was_opening && achievement_count < theme_list_.Count)
				{
					RunAchievement();
				}
				else
				{
					OnCheckedSucsess(0);
				}
			}

			/// <summary>
			/// The base does nothing without a stored response; SpecialEventPrintObject overrides
			/// it to request one.
			/// </summary>
			public virtual void RunAchievement()
			{
				if (print_task_ != null)
				{
					StartCoroutine(CheckTaskAchievement());
				}
			}

			/// <summary>
			/// print_task_ is cleared after the replay so a later open without a response makes a
			/// new request.
			/// </summary>
			protected IEnumerator CheckTaskAchievement()
			{
				connecting_ = true;
			
				yield return StartCoroutine(PlayTaskAchievement(print_task_));
				
				OnCheckedSucsess(1);
				print_task_ = null;
			}
			
			/// <summary>
			/// Sorts both lists by id and marks index i as new when the cached flag is 0 and the
			/// response flag is 1; indexes past the cache, or all of them without a cache, count as
			/// new. Example: cached [1,0], response [1,1,0] gives [1,2]. Every marked index needs a
			/// theme row.
			/// </summary>
			protected virtual IEnumerator PlayTaskAchievement(EventPrintTaskCheckAPI.ResponseParam print_task, List<int> achievements = null)
			{
				if (achievements == null)
				{
					achievements = new List<int>();
				}

				if (local_task_data_ != null)
				{
					local_task_data_.Sort(delegate(API.SpecialEventPrintData a, API.SpecialEventPrintData b) {
						return a.id - b.id;
					});
				}

				print_task.user_solicitation.Sort(delegate(API.SpecialEventPrintData a, API.SpecialEventPrintData b) {
					return a.id - b.id;
				});
				
				for (int i = 0; i < print_task.user_solicitation.Count; ++i)
				{
					if (local_task_data_ != null && i < local_task_data_.Count)
					{
						// 新規の達成があるか.
						if (local_task_data_[i].getRewardFlag == 0 &&
							print_task.user_solicitation[i].getRewardFlag == 1)
						{
							achievements.Add(i);
						}
					}
					else
					{
						achievements.Add(i);
					}
				}
				
				// 演出を表示.
				foreach (int index in achievements)
				{
					theme_list_[index].Achievement();
				}

				// 演出終了待ち.
				while (!theme_list_.TrueForAll(p => (!p.is_stamp_animation)))
				{
					yield return 0;
				}

				// The response list becomes the cache, then each row is redrawn from it so stamps
				// match the new flags.
				local_task_data_ = print_task.user_solicitation;

				// 演出終了後に表示を更新.
				for (int i = 0; i < theme_list_.Count && i < local_task_data_.Count; ++i)
				{
					theme_list_[i].Setup(local_task_data_[i], OnCompleteBalloon);
				}
				
				yield return 0;
			}
			
			/// <summary>
			/// Restores the back button and the four close areas; screen_area_ and the theme
			/// buttons keep their state.
			/// </summary>
			protected void OnCheckedSucsess(int flag)
			{
				connecting_ = false;
				back_button_.ResetLayer();
				top_area_.ResetLayer();
				bottom_area_.ResetLayer();
				right_area_.ResetLayer();
				left_area_.ResetLayer();
			}

			private void OnCloseButton(int flag)
			{
				// 閉じる.
				Close();
			}
			
			/// <summary>
			/// Locks all rows and close areas, opens the chosen balloon and stores its index in
			/// screen_area_.return_flag, so OnScreenButton hides that same balloon on the next tap.
			/// The back key stays detached until the balloon finishes opening.
			/// </summary>
			protected virtual void OnOpenBalloonButton(int balloon_index)
			{
				for (int i = 0; i < theme_list_.Count; ++i)
				{
					theme_list_[i].theme_button.OutLayer();
				}
				back_button_.OutLayer();
				top_area_.OutLayer();
				bottom_area_.OutLayer();
				right_area_.OutLayer();
				left_area_.OutLayer();

				theme_list_[balloon_index].ShowBalloon();

				screen_area_.return_flag = balloon_index;
				back_key_.SetSendMessageObject(null, "OnClick");
			}
			
			/// <summary>
			/// Runs when a balloon tween ends: opened enables the screen area and routes the back
			/// key to it; closed unlocks rows and close areas, locks the screen area and routes the
			/// back key to the back button.
			/// </summary>
			protected virtual void OnCompleteBalloon(bool is_opend)
			{
				if (is_opend)
				{
					screen_area_.ResetLayer();
					back_key_.SetSendMessageObject(screen_area_.gameObject, "OnClick");
				}
				else
				{
					for (int i = 0; i < theme_list_.Count; ++i)
					{
						theme_list_[i].theme_button.ResetLayer();
					}
					back_button_.ResetLayer();
					top_area_.ResetLayer();
					bottom_area_.ResetLayer();
					right_area_.ResetLayer();
					left_area_.ResetLayer();
					screen_area_.OutLayer();
					back_key_.SetSendMessageObject(back_button_.gameObject, "OnClick");
				}
			}
			
			protected void OnScreenButton(int balloon_index)
			{
				theme_list_[balloon_index].HideBalloon();
			}

			/// <summary>
			/// A failed load counts as finished, so a failed texture ends the wait instead of
			/// blocking it.
			/// </summary>
			protected bool IsMatchLoadEnd(Academy.Common.SetBinderTexture tex)
			{
				if (tex.Status == Academy.Common.SetBinderTexture.LoadStatus.End)
				{
					return true;
				}
				else if (tex.Status == Academy.Common.SetBinderTexture.LoadStatus.Error)
				{
					return true;
				}

				return false;
			}
			
			/// <summary>
			/// Caches the contents object, hides it and binds close handlers; the depth read here
			/// is kept in panel_default_depth_.
			/// </summary>
			protected virtual void Start()
			{
				contents_obj_ = contents_panel_.gameObject;

				contents_obj_.SetActive(false);
				back_button_.SetDelegate(OnCloseButton);				
				top_area_.SetDelegate(OnCloseButton);
				bottom_area_.SetDelegate(OnCloseButton);
				right_area_.SetDelegate(OnCloseButton);
				left_area_.SetDelegate(OnCloseButton);

				if (back_key_ != null) {
					back_key_.SetSendMessageObject(back_button_.gameObject, "OnClick");
				}

				screen_area_.return_flag = 0;
				screen_area_.SetDelegate(OnScreenButton);

				panel_default_depth_ = this.panel_depth;
			}

			/// <summary>
			/// Rows beyond the task count are hidden; each visible row gets its index as
			/// return_flag so OnOpenBalloonButton knows which balloon to open. The list is stored
			/// as local_task_data_ by reference.
			/// </summary>
			protected void SetupTaskObject(List<API.SpecialEventPrintData> task_data)
			{
				for (int i = 0; i < theme_list_.Count; ++i)
				{
					if (i < task_data.Count)
					{
						theme_list_[i].gameObject.SetActive (true);
						theme_list_ [i].Setup (task_data [i], OnCompleteBalloon);
						theme_list_ [i].theme_button.return_flag = i;
						theme_list_ [i].theme_button.SetDelegate (OnOpenBalloonButton);
					}
					else
					{
						theme_list_[i].gameObject.SetActive (false);
					}
				}

				local_task_data_ = task_data;
			}

			/// <summary>
			/// Clears the delegates set in Start and drops references; screen_area_ and the theme
			/// buttons keep their delegates.
			/// </summary>
			protected virtual void OnDestroy()
			{
				back_button_.DelegateClear();
				top_area_.DelegateClear();
				bottom_area_.DelegateClear();
				right_area_.DelegateClear();
				left_area_.DelegateClear();

				if (back_key_ != null) {
					back_key_.SetSendMessageObject (null, "OnClick");
				}
				tex_list_ = null;
				contents_panel_ = null;
				back_button_ = null;
				top_area_ = null;
				bottom_area_ = null;
				right_area_ = null;
				left_area_ = null;
				tween_pos_ = null;
				theme_list_ = null;
				contents_obj_ = null;
				prosess_ = null;
				closed_callback_ = null;
				print_task_ = null;
				local_task_data_ = null;
				back_key_ = null;
			}
		}
	}
}

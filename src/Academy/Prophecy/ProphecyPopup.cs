/*
 * Runs the answer popup of a prophecy screen, from choosing a bet to the share and continue step
 * after the answer is decided. ActivePopup checks the selected prophecy and friends' answers and
 * may show a warning popup, then ExecuteActivePopup picks a starting ProphecyState and
 * StateControl draws that state. Next and back buttons step state_ by enum order; the confirm step
 * deducts the bet locally and posts the prediction. Animation callbacks driven by iTween and the
 * scene FSM move the answer sprite and end in the share state. From there the popup goes to
 * battle, keeps the battle, or ends a questionnaire, saving push settings first when asked. Shared
 * fields such as button_num_, confident_flag_, use_ride_ticket_ and friend_answer_data_ are
 * written by earlier steps and read by the API calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CRI;
using UnityEngine;

namespace Academy.Prophecy
{
	public class ProphecyPopup : MonoBehaviour
	{
		[SerializeField] private PropStateParam prop_state_param_ = new PropStateParam();
		[SerializeField] private SnsShareParam sns_share_param_ = new SnsShareParam();
		[SerializeField] private PushStateParam push_state_param_ = new PushStateParam();
		[SerializeField] private AnswerPopupGold popup_gold_ = null;
		[SerializeField] private AnswerPopupChoices popup_button_ = null;
		[SerializeField] private SelectAnswer select_answer_ = null;
		[SerializeField] private AnswerPopupJyan jyan_popup_ = null;
		[SerializeField] private ProphecyFriendList prophecy_friend_list_ = null;
		[SerializeField] private UI.ButtonTemplate back_button_ = null;
		[SerializeField] private Common.MoveCurveAnimation back_button_anima_ = null;
		[SerializeField] private AnimationCurve answer_curve_ = null;
		[SerializeField] private SNSButton twitter_button_ = null;
		[SerializeField] private SNSButton line_button_ = null;
		[SerializeField] private SNSButton face_book_button_ = null;
		[SerializeField] private UITexture header_title_ = null;
		[SerializeField] private AndroidBackKey android_back_key_ = null;
		[SerializeField] private PushCheckParam push_param_ = new PushCheckParam();
		[SerializeField] private GameObject battle_ticket_obj_ = null;
		[SerializeField] private GameObject select_root_ = null;
		[SerializeField] private UI.ButtonTemplate select_ok_ = null;
		[SerializeField] private UI.ButtonTemplate select_no_ = null;
		[SerializeField] private GameObject back_sprite_ = null;
		/// <summary>
		/// Zero-based index of the chosen answer; it indexes answer_data_, and every id sent to the
		/// server or matched against friend answers is button_num_ + 1.
		/// </summary>
		private int button_num_ = 0;
		private ProphecyManager manager_ = null;
		/// <summary>
		/// Current step of the popup. NextStateButton, BackStateButton and PopupPpRecoveryEnd move
		/// it with ++ and --, so it depends on the declaration order of ProphecyState.
		/// </summary>
		private ProphecyState state_ = ProphecyState.BET;
		private List<GameData.ProphecyAnswerData> answer_data_ = new List<GameData.ProphecyAnswerData>();
		/// <summary>
		/// True when the answer reuses a friend's bet through a ticket; it switches the bet amount,
		/// friend id and ticket use in the API posts and in AnswerDataSave.
		/// </summary>
		private bool use_ride_ticket_ = false;
		private int answer_pp_cost_ = 10;
		/// <summary>
		/// Number of friends with at least one answer on the chosen choice, counted in ActivePopup;
		/// zero sends StateCheck to BET, more to FREE_RIDE.
		/// </summary>
		private int friend_answer_counter_ = 0;
		/// <summary>
		/// Set by FreeRideNext once the friend list has been used; while true, StartState leaves
		/// the back button wired to return to the friend list.
		/// </summary>
		private bool free_ride_access_ = false;
		private GameData.FriendProphecyData select_friend_data_ = new GameData.FriendProphecyData();
		private GameData.FriendAnswerData friend_answer_data_ = new GameData.FriendAnswerData();
		private API.PredictionPredictAPI predict_api_ = null;
		/// <summary>
		/// Confidence choice sent as confidentFlag and saved with the answer: 1 when checked, 0
		/// when not. StartState and StateFreeRide reset it to 0.
		/// </summary>
		private int confident_flag_ = 0;
		/// <summary>
		/// True when any answer in the list already carries a confidence mark, so StateDefinition
		/// hides the confidence toggle.
		/// </summary>
		private bool confident_select_flag_ = false;
		/// <summary>
		/// 1 when the push toggle is checked; BattleOkButton and ContinueButton call PushSaveApi
		/// only when this is 1 and the stored notice flag is still 0.
		/// </summary>
		private int push_flag_ = 0;
		private int category_ = 0;
		private bool is_sns_share_ = false;
		private bool end_questionnaire_ = false;
		/// <summary>
		/// Carries the yes or no from the PROPHECY_POP_TEXT_07 popup into the next StateDefinition,
		/// which reads it once and clears it.
		/// </summary>
		private bool use_confident_flag_ = false;

		/// <summary>
		/// Looping sound started in StateSnsShare; each path that leaves the scene stops it first.
		/// </summary>
		private CriAtomExPlayback loop_se_ = new CriAtomExPlayback();

		public AnswerPopupJyan jyan_popup
		{
			get { return jyan_popup_; }
		}
		
		/// <summary>
		/// Forwards the skip state of the answer sprite; the move animations divide their durations
		/// by ProphecyController.SKIP_SPEED while it is true.
		/// </summary>
		public bool is_skip
		{
			get { return select_answer_.is_skip; }
		}

		/// <summary>
		/// ポップアップ生成時初期化
		/// </summary>
		public void Initialize(ProphecyManager manager, int category)
		{
			manager_ = manager;
			category_ = category;

			// The object is activated before StartCoroutine because Unity does not run coroutines
			// on an inactive GameObject.
			gameObject.SetActive (true);
			
			//表示位置初期化
			gameObject.transform.localPosition = new Vector3(0.0f, 10000.0f);
			// The y of 10000 keeps the popup off screen while LoadTitle runs; LoadTitle hides it
			// and moves it back to zero once the texture has been fetched.
			StartCoroutine(LoadTitle());
		}
		
		
		/// <summary>
		/// Waits on the texture load of the character popup, run on the caller's MonoBehaviour.
		/// </summary>
		public IEnumerator LoadResorce(MonoBehaviour in_mono)
		{
			yield return in_mono.StartCoroutine(jyan_popup_.LoadTexture(in_mono));
		}
		
		/// <summary>
		/// ポップアップ起動
		/// </summary>
		public void ActivePopup(List<GameData.ProphecyAnswerData> data, int button_num)
		{
			// Stores the choice and resets the confidence and push toggles. It may then show one
			// of several warning popups, each of which calls ExecuteActivePopup when closed;
			// without a warning it calls ExecuteActivePopup directly.
			button_num_ = button_num;
			answer_data_ = data;
			confident_flag_ = 0;//自信度UIリセット
			push_flag_ = 0;		//プッシュUIリセット

			//フレンド数取得
			friend_answer_counter_ = 0;
			if (ProphecyUtil.IsQuestionnaireProphecyCategory(category_) == false)
			{
				List<GameData.FriendProphecyData> friend_data = AppGameData.temporary.select_prophecy_friend_data;
				for (var i = 0; i < friend_data.Count; i++)
				{
					// friend_anser_id is one-based, so a button_num of 2 matches answers with id
					// 3; a friend counts once no matter how many matching answers they have.
					List<GameData.FriendAnswerData> friend_answer = friend_data[i].friend_answer_data.Where(da => da.friend_anser_id == button_num + 1).ToList();
					if (friend_answer.Count > 0)
					{
						friend_answer_counter_++;
					}
				}
			}

			//初期化
			free_ride_access_ = false;
			use_ride_ticket_ = false;

			//フリーライドチケット確認が必要かどうかのチェック
			//質問予見の場合は行わない
			if (AppGameData.temporary.select_prophecy_data.answer_list_type == 0)
			{
				//選択肢が用意されていない予見はスキップ
				if (!ProphecyUtil.HasAnswerChoices(AppGameData.temporary.select_prophecy_data))
				{
					// The no-choice check comes first; when it fires, ExecuteActivePopup is still
					// called after the message, but CanAnswer is then false, so the popup opens
					// only when StateCheck picks FREE_RIDE.
					GameTextBank.TextTable ask_data = GameTextBank.GameTextList.GetTable(manager_.TextBankSceneName, "PROPHECY_POP_TEXT_03");
					string message = ask_data.text;
					GameSystem.fade_controller.BackOn(UI.FadeController.BackType.kBlack,0, 299, 0.7f);
					// Closing the message removes the black backdrop in ClosePopup and then
					// continues to ExecuteActivePopup with the same data.
					GameSystem.popup_manager.SetPopup(0, new Vector2(600.0f, 350.0f), true, false, message, null, null, null, true, 300, flag => {
						ClosePopup(flag);
						ExecuteActivePopup(data);
					});
					return;
				}
				//当たる確率があるかどうかを確認
				else if (ProphecyUtil.IsShowAlarmOverlapCnt(AppGameData.temporary.select_prophecy_data, button_num_))
				{
					// Same flow as the no-choice case: CanAnswer also fails on this overlap check,
					// so after the message only the FREE_RIDE path opens the popup.
					GameTextBank.TextTable ask_data = GameTextBank.GameTextList.GetTable(manager_.TextBankSceneName, "PROPHECY_POP_TEXT_06");
					string message = ask_data.text;
					GameSystem.fade_controller.BackOn(UI.FadeController.BackType.kBlack,0, 299, 0.7f);
					GameSystem.popup_manager.SetPopup(0, new Vector2(600.0f, 350.0f), true, false, message, null, null, null, true, 300, flag => {
						ClosePopup(flag);
						ExecuteActivePopup(data);
					});
					return;
				}
				//ベット上限を認識させる
				else if (ProphecyUtil.IsShowAlarmPossibleCnt(AppGameData.temporary.select_prophecy_data))
				{
					string message = string.Empty;
					GameSystem.fade_controller.BackOn(UI.FadeController.BackType.kBlack,0, 299, 0.7f);
					// A plain message is used when an answer already has confidence, or when the
					// prophecy is a questionnaire or special category; otherwise a two-button
					// popup lets the user opt into confidence.
					if (IsInEvenOneConfidenceFlag(data) ||
						ProphecyUtil.IsQuestionnaireProphecyCategory(AppGameData.temporary.select_prophecy_data) ||
						ProphecyUtil.IsSpecialProphecyCategory(AppGameData.temporary.select_prophecy_data))
					{
						GameTextBank.TextTable ask_data = GameTextBank.GameTextList.GetTable(manager_.TextBankSceneName, "PROPHECY_POP_TEXT_04");
						message = ask_data.text;
						GameSystem.popup_manager.SetPopup(0, new Vector2(600.0f, 350.0f), true, false, message, null, null, null, true, 300, flag => {
							ClosePopup(flag);
							ExecuteActivePopup(data);
						});	
					}
					else
					{
						GameTextBank.TextTable ask_data = GameTextBank.GameTextList.GetTable(manager_.TextBankSceneName, "PROPHECY_POP_TEXT_07");
						message = ask_data.text;
						// The two button callbacks only set use_confident_flag_; the close
						// callback is what moves on, so StateDefinition later reads the stored
						// choice.
						GameSystem.popup_manager.SetPopup(0, new Vector2(600.0f, 350.0f), true, true, message, flag =>
						{
							use_confident_flag_ = true;
						}, flag => {
							use_confident_flag_ = false;
						},null, false, 300, flag =>
						{
							ClosePopup(flag);
							ExecuteActivePopup(data);
						});
					}
					return;
				}
			}
			//付き添いが存在
			else
			{
				// When answer_list_type is not 0, the popup continues only if a friend answered
				// this choice; otherwise nothing is shown.
				if (friend_answer_counter_ <= 0)
				{
					return;
				}
			}
			
			// Reached when answer_list_type is 0 and no warning applied, or when friends answered
			// the chosen choice.
			ExecuteActivePopup(data);
		}
		
		/// <summary>
		/// ２つ以上表示出来る事を認識させる為の自信度フラグ
		/// </summary>
		bool IsInEvenOneConfidenceFlag(List<GameData.ProphecyAnswerData> in_data_list)
		{
			// True as soon as one answer with non-null answer_data_ reports IsConfidence; a null
			// list or an all-null list gives false.
			if (in_data_list == null)
			{
				return false;
			}
			
			foreach (GameData.ProphecyAnswerData in_data in in_data_list)
			{
				if (in_data.answer_data_ == null)
				{
					continue;
				}
				
				if (in_data.IsConfidence())
				{
					return true;
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// データブックの所持がMAXなので表示を行わない
		/// </summary>
		/// <returns>The right max.</returns>
		private bool checkBattleRightMax(List<GameData.ProphecyAnswerData> data)
		{
			//プロフェシービンゴかどうか
			if (ProphecyUtil.IsQuestionnaireProphecyCategory(AppGameData.temporary.select_prophecy_data))
			{
				//アンケートビンゴの場合はデータブック不要
				return false;
			}
			
			//所有量が上限値以上なら表示
			int battle_count = GameSystem.user.item_data.battle_right; // アドベンチャー回数
			// The item's quantityMax is the cap, but sp students use the cap from the game define
			// data instead.
			int battle_max = GameSystem.user.item_data.GetItem(Common.UserParameter.UserItemData.ITEM_ID.KITEM_ID_BATTLE_RIGHT).quantityMax;
			if (GameSystem.user.user_info.is_spStudent)
			{
				battle_max = AppGameData.temporary.game_define_data.spstudent_battle_right_max;
			}
			// Reaching the cap shows PROPHECY_POP_TEXT_05 and returns true; the popup's close
			// callback still goes on to ExecuteActivePopup.
			if (battle_max <= battle_count)
			{
				GameTextBank.TextTable ask_data = GameTextBank.GameTextList.GetTable(manager_.TextBankSceneName, "PROPHECY_POP_TEXT_05");
				string message = ask_data.text;
				GameSystem.fade_controller.BackOn(UI.FadeController.BackType.kBlack, 0, 299, 0.7f);
				GameSystem.popup_manager.SetPopup(0, new Vector2(600.0f, 350.0f), true, false, message, null, null, null, true, 300, flag => {
					ClosePopup(flag);
					ExecuteActivePopup(data);
				});
				return true;
			}

			return false;
		}
		
		/// <summary>
		/// 選択可能チェック
		/// 選択不可の場合は、フリーライドの選択画面に遷移
		/// </summary>
		private bool CanAnswer()
		{
			// Answering needs answer_list_type 0, no overlap alarm for this choice, and at least
			// one answer choice; any failed check returns false.
			if (AppGameData.temporary.select_prophecy_data.answer_list_type != 0)
			{
				return false;
			}

			//確定して抽選確定まで条件変化がないかチェック
			//そう変化が無かった場合は選択不可
			if (ProphecyUtil.IsShowAlarmOverlapCnt(AppGameData.temporary.select_prophecy_data, button_num_))
			{
				return false;
			}

			//選択肢が用意されていない予見は選択肢表示不可
			if (!ProphecyUtil.HasAnswerChoices(AppGameData.temporary.select_prophecy_data))
			{
				return false;
			}

			//選択可
			return true;
		}
		
		private void ExecuteActivePopup(List<GameData.ProphecyAnswerData> data)
		{
			//自信度選択確認
			confident_select_flag_ = false;
			// The flag is not reset inside the loop, so one confident answer anywhere in the list
			// is enough to set it.
			for (int i = 0; i < data.Count; i++)
			{
				if(data[i].IsConfidence())
				{
					confident_select_flag_ = true;
				}
			}

			// StateCheck must run first because the guard below lets a non-answerable prophecy
			// through only in FREE_RIDE.
			StateCheck();

			//付き添いも見つからないし、
			//確定してても選択不可の場合がある
			//その場合はこのままポップアップ表示
			if (CanAnswer() == false && 
				state_ != ProphecyState.FREE_RIDE)
			{
				return;
			}

			// ActivePopupSet draws the starting state; the Android back key is then routed to the
			// back button's OnClick.
			ActivePopupSet();

			android_back_key_.SetSendMessageObject(back_button_.gameObject, "OnClick");
		}
		
		private void ClosePopup(int flag)
		{
			// Used as the close callback of the warning popups; the flag argument is ignored.
			GameSystem.fade_controller.BackOff(UI.FadeController.BackType.kBlack);
		}

		/// <summary>
		/// 予見決定エフェクト開始
		/// </summary>
		public void ProphecyEffectStart()
		{
			//エフェクトのスタートはここから
			//スキップフラグ立て
			AtomAudioPlayer.Play("PROPHECY_SQUARE_EFFECT");
			// Shows the scene's effect object and turns on skip for the answer sprite, which
			// shortens the following move tweens.
			manager_.scene_controller_.prophecy_effect_object.SetActive(true);
			select_answer_.skipOn();
		}

		/// <summary>
		/// 予見答え移動演出
		/// </summary>
		public void ProphecyAnswerMoveStart()
		{
			ProphecyAnswerCenterMoveAnima();
		}

		/// <summary>
		/// 答え決定エフェクト
		/// </summary>
		public void AnswerFlashAnima()
		{
			// Puts the scale back to 1, the value AnswerScaleCurve changes during the move, before
			// swapping the sprite for the chosen confidence.
			select_answer_.base_object.transform.localScale = Vector3.one;
			select_answer_.AnswerSpriteChange(true, confident_flag_);
			select_answer_.AnswerMoveEndEffect();

		}

		/// <summary>
		/// 答え移動終了時にアンサーポップアップを表示
		/// </summary>
		public void AnswerMoveEndPopup()
		{
			// A stored notice flag of 1 goes to the share state, 0 goes to the push-check state;
			// any other value keeps state_ as it was before StateControl.
			GameSystem.fade_controller.BackOn(UI.FadeController.BackType.kBlack,-2,3,0.7f);

			//SNSのウリダシポップアップは表示のみ
			if (AppGameData.temporary.open_answer_push_notice_flag_ == 1)
			{
				state_ = ProphecyState.SNS_SELECT;
			}
			//ポップアップを表示しているだけでOK
			else if (AppGameData.temporary.open_answer_push_notice_flag_ == 0)
			{
				state_ = ProphecyState.PUSH_CHECK;
			}
			StateControl();
		}

		/// <summary>
		/// Order matters: state_++ from BET gives DEFINITION and from DEFINITION gives
		/// ANSWER_EFFECT, so inserting or reordering members changes where the next and back
		/// buttons lead.
		/// </summary>
		[Serializable]
		enum ProphecyState
		{
			BET = 0,			//予見ベット
			DEFINITION,			//予見確定画面
			ANSWER_EFFECT,		//予見エフェクト
			SNS_SELECT,			//SNS通知選択
			BATTLE_SELECT,		//データブック
			NON_PP,				//PP不足
			NON_AMETHYST,		//アメジストを持っていない
			FREE_RIDE,			//フリーライド
			PUSH_CHECK,			//SNS通知初回
		}

		/// <summary>
		/// Serialized groups of scene objects, filled in the inspector; the popup only toggles and
		/// positions them.
		/// </summary>
		[Serializable]
		private class PropStateParam
		{
			public GameObject confident_obj_ = null;
			public GameObject confident_check_obj_ = null;
			public UI.ButtonTemplate confident_button_ = null;
			public GameObject free_ride_obj_ = null;
		}
		
		[Serializable]
		private class PushCheckParam
		{
			public GameObject base_obj_ = null;
			public UI.ButtonTemplate ok_button_ = null;
			public UI.ButtonTemplate no_button_ = null;
		}

		[Serializable]
		private class SnsShareParam
		{
			public UI.ButtonTemplate next_button_ = null;
			public UI.ButtonTemplate continue_button_ = null;
			public GameObject line_next_button_ = null;
			public GameObject sns_group_ = null;
		}

		[Serializable]
		private class PushStateParam
		{
			public GameObject push_obj_ = null;
			public GameObject push_check_obj_ = null;
			public UI.ButtonTemplate push_button_ = null;
		}
		
		/// <summary>
		/// 予見ステート別ポップアップ制御
		/// </summary>
		public void FreeRideNext(bool ticket_use, GameData.FriendProphecyData friend_data = null)
		{
			//予見Ⅲチケット使用かどうか
			use_ride_ticket_ = ticket_use;

			//友達IDを保存しておき、APIに渡す
			if (friend_data != null)
			{
				// The friend's answer for this choice supplies the bet amount and friend id later
				// sent by PridictApiData and keepBattle.
				select_friend_data_ = friend_data;
				friend_answer_data_ = ProphecyUtil.GetShowFriendAnswerBySelectNum(select_friend_data_, button_num_);
			}

			//付き添いを見ることが出来る
			//予見Ⅲ選択画面から表示
			free_ride_access_ = true;

			//チケットを使わないと確定後のステートが飛ばされる
			if (!ticket_use)
			{
				// Without a ticket the flow restarts at BET; with one it starts at DEFINITION,
				// where the friend's amount replaces the bet.
				state_ = ProphecyState.BET;
			}
			else
			{
				state_ = ProphecyState.DEFINITION;
			}

			// StateControl runs before the back button is rewired, because StartState may set its
			// own delegate when free_ride_access_ was still false.
			StateControl();
			popup_gold_.BedGoldDefault();
			GameSystem.launcher.LauncherBlackActive(false);

			//ボタンのデリゲート入れ替え
			back_button_.SetDelegate(BackFreeRide);
			back_button_.transform.localPosition = new Vector3(-390.0f, 378.0f);
			// The button slides in from x -268 to -390; ResetLayer runs when that animation ends.
			back_button_anima_.StartAnimation(0, () =>
			{
				back_button_.ResetLayer();
			});
		}

		/// <summary>
		/// 中央に移動させる
		/// </summary>
		void ProphecyAnswerCenterMoveAnima()
		{
			// Moves the answer sprite to the local origin; iTween then calls
			// ProphecyAnswerMoveAnima by name through SendMessage, so renaming that method breaks
			// the chain.
			select_answer_.BaseSpriteAlpha(1.0f);
			
			Hashtable table = new Hashtable();

			float time = 0.5f;
			if(select_answer_.is_skip)
			{
				// With skip on, the half second is divided by SKIP_SPEED.
				time /= ProphecyController.SKIP_SPEED;
			}

			table.Clear();
			table.Add("islocal", true);
			table.Add("position", Vector3.zero);
			table.Add("time", time);
			table.Add("easetype", iTween.EaseType.easeOutQuint);
			// Both callbacks are looked up by name on this GameObject.
			table.Add("oncomplete", "ProphecyAnswerMoveAnima");
			table.Add("oncompletetarget", gameObject);
			table.Add("onupdate", "ProphecyAnswerCenterMoveAnimaUpdate");
			table.Add("onupdatetarget", gameObject);
			iTween.MoveTo(select_answer_.base_object, table);
		}

		/// <summary>
		/// Per-frame hook of the centre tween; it only logs while skip is on.
		/// </summary>
		void ProphecyAnswerCenterMoveAnimaUpdate()
		{
			if(select_answer_.is_skip)
			{
				Debug.Log("Skip!!");
			}
		}

		/// <summary>
		/// 答えの移動アニメーション
		/// </summary>
		void ProphecyAnswerMoveAnima()
		{
			StartCoroutine(ProphecyAnswerMoveAnima_());
		}

		IEnumerator ProphecyAnswerMoveAnima_()
		{
			select_answer_.AnswerViewEffect();

			// The answer is shown for up to 1.3 seconds. Pressing skip during the wait ends the
			// view effect early and leaves the loop.
			float delay = 1.3f;
			if(select_answer_.is_skip == false)
			{
				while(true)
				{
					if(select_answer_.is_skip)
					{
						select_answer_.AnswerViewEffectEnd();
						break;
					}

					delay -= Time.deltaTime;
					if(delay <= 0.0f)
					{
						break;
					}

					yield return 0;
				}
				// On the waiting path the delay is spent, so the move tween starts at once. When
				// skip was already on at entry, the loop is bypassed and 1.3 divided by SKIP_SPEED
				// becomes the tween delay instead.
				delay = 0.0f;
			}

			Vector3 manager_pos = manager_.transform_.localPosition;
			// The slots form columns of four: button_num_ / 4 picks the column, 280 apart, and
			// button_num_ % 4 picks the row, 110 down. For example, button 5 lands at x + 280 and
			// y - 110 from the manager's position.
			Vector3 pos = new Vector3(
				manager_pos.x + (280.0f * (button_num_ / 4)),
				manager_pos.y + -110.0f * (button_num_ % 4),
				0.0f);

			// The move lasts 0.4 seconds, also divided by SKIP_SPEED when skipping.
			float time = 0.4f;
			if(select_answer_.is_skip)
			{
				time /= ProphecyController.SKIP_SPEED;
				delay /= ProphecyController.SKIP_SPEED; 
			}

			// One Hashtable is cleared and reused; iTween reads its arguments when MoveTo is
			// called, so the second setup starts empty.
			Hashtable table = new Hashtable();

			table.Clear();
			table.Add("islocal", true);
			table.Add("position", pos);
			table.Add("time", time);
			table.Add("delay", delay);
			table.Add("easetype", iTween.EaseType.easeOutQuint);
			table.Add("oncomplete", "AnswerMoveEndEvent");
			table.Add("oncompletetarget", gameObject);
			iTween.MoveTo(select_answer_.base_object, table);

			// The scale tween uses the same time and delay as the move, so growth and travel
			// finish together; values run 0 to 1 into AnswerScaleCurve.
			table.Clear();
			table.Add("islocal", true);
			table.Add("from", 0.0f);
			table.Add("to", 1.0f);
			table.Add("time", time);
			table.Add("delay", delay);
			table.Add("onupdate", "AnswerScaleCurve");
			table.Add("onupdatetarget", gameObject);
			iTween.ValueTo(select_answer_.base_object, table);
		}

		void AnswerScaleCurve(float value)
		{
			// The tween value from 0 to 1 is mapped through the inspector curve and applied
			// uniformly to all three axes.
			float scale = answer_curve_.Evaluate(value);
			select_answer_.base_object.transform.localScale = new Vector3(scale, scale, scale);
		}

		/// <summary>
		/// 予見Ⅲ画面に戻る戻るボタンの処理
		/// </summary>
		private void BackFreeRide(int flag)
		{
			//フキダシしまってから切替を行う
			jyan_popup_.CloseBalloonPopAnima(() =>
			{
				// The character slides out without waiting; the back button returns to x -268 and
				// the state becomes FREE_RIDE, which redraws the friend list.
				jyan_popup_.jyan_move.StartAnimation(0, () =>
				{
				});
				back_button_.transform.localPosition = new Vector3(-268.0f, 378.0f);
				state_ = ProphecyState.FREE_RIDE;

				StateControl();
			});
		}

		/// <summary>
		/// 予見シールを持っていて、なおかつ付添いを持っているなら
		/// 予見Ⅲ選択画面に遷移する
		/// </summary>
		private void StateCheck()
		{
			// A questionnaire category starts straight at DEFINITION; otherwise friend answers
			// decide between BET and the friend list.
			if (ProphecyUtil.IsQuestionnaireProphecyCategory(category_))
			{
				state_ = ProphecyState.DEFINITION;
			}
			else if (friend_answer_counter_ == 0)
			{
				state_ = ProphecyState.BET;
			}
			else
			{
				state_ = ProphecyState.FREE_RIDE;
			}
		}

		/// <summary>
		/// ポップアップのアクティブと値初期化
		/// </summary>
		private void ActivePopupSet()
		{
			// The effect object is hidden while the choice is being made; ProphecyEffectStart
			// shows it again later.
			manager_.scene_controller_.prophecy_effect_object.SetActive(false);
			gameObject.SetActive(true);
			select_answer_.AnswerTextSpriteActive(true);
			// Resets the answer sprite to its popup position, since the move animations leave it
			// at the answer slot.
			select_answer_.base_object.transform.localPosition = new Vector3(-132f, 233f, 0.0f);
			GameSystem.fade_controller.BackOn(UI.FadeController.BackType.kBlack,-2,3,0.7f);
			// answer_data_ must have an entry at button_num_; the sprite is bound to that entry.
			select_answer_.Initialize(answer_data_[button_num_], button_num_, manager_, category_);
			// StateControl runs before BetGoldReset, so the gold drum is reset after StateGoldBet
			// has loaded its data.
			StateControl();
			popup_gold_.BetGoldReset();
		}

		private void AnswerMoveEndEvent()
		{
			// Called by name from the final move tween; it tells the scene FSM that the move
			// ended.
			manager_.scene_controller_.FsmEvent(Academy.Prophecy.ProphecyState.EventFlag.MoveEnd);
		}
		
		/// <summary>
		/// ステートに合わせたポップアップ制御
		/// </summary>
		private void StateControl()
		{
			// Only the listed states have drawing code; each one also refreshes the character text
			// below.
			switch (state_)
			{
				case ProphecyState.BET:			StateGoldBet();		break;
				case ProphecyState.DEFINITION:	StateDefinition();	break;
				case ProphecyState.ANSWER_EFFECT:StateAnswerEffect();break;
				case ProphecyState.SNS_SELECT: StateSnsShare();	break;
				case ProphecyState.BATTLE_SELECT: StateBattleSelect();	break;
				case ProphecyState.NON_PP: StateNonPp();	break;
				case ProphecyState.FREE_RIDE: StateFreeRide();	break;
				case ProphecyState.PUSH_CHECK: StateSnsShare(true);	break;
			}
			// Text is set after the state handler because the handlers do not set it themselves.
			JyanStateTextSet();
		}
		
		/// <summary>
		/// ステート開始時共通処理
		/// </summary>
		private void StartState()
		{
			// Each state start opens a new button layer and clears the confidence flag, so
			// StateDefinition sets confident_flag_ again from the toggles.
			GameSystem.button_controller.NextLayer();
			confident_flag_ = 0;
			jyan_popup_.SetBasePanelDepth(4);
			back_button_.gameObject.SetActive(true);

			//付き添いが存在する場合は常に返信可能
			if (free_ride_access_ == false)
			{
				// Outside the friend-list flow the back button closes the whole popup: the balloon
				// closes, the character slides out, then WaitClosePopup runs.
				back_button_.SetDelegate(in_flag =>
				{
					GameSystem.button_controller.OutButtonFlagAll();
					back_button_.transform.localPosition = new Vector3(-268.0f, 378.0f);
					jyan_popup_.CloseBalloonPopAnima(() =>
					{
						jyan_popup_.jyan_move.StartAnimation(0,()=>
						{
							WaitClosePopup();
						});
						back_button_anima_.StartAnimation(1);
					});
				});
				back_button_.transform.localPosition = new Vector3(-390.0f, 378.0f);
				back_button_anima_.StartAnimation(0);
				back_button_.ResetLayer();
			}
		}

		/// <summary>
		/// ベットのステート
		/// </summary>
		private void StateGoldBet()
		{
			// Shows the gold drum and hides the finish and share buttons, so only betting is
			// possible.
			StartState();
			
			popup_gold_.SetGoldActive(true);
			popup_gold_.GoldDataSet();
			
			popup_button_.SetProphecyEndActive(false);
			popup_button_.SetSnsButtonActive (false);

			jyan_popup_.BookBaseActive(true);
			jyan_popup_.JyanBaseActive(true);
			select_answer_.AnswerTextSpriteActive(true);
			select_answer_.AnswerActive(true);
			
			// Buttons are locked during the character slide-in and unlocked once the balloon
			// opens.
			GameSystem.button_controller.NextLayer();
			jyan_popup_.jyan_move.StartAnimation(1, () =>
			{
				jyan_popup_.BalloonPopAnima();
				GameSystem.button_controller.BackLayer();
			});
		}

		/// <summary>
		/// 予見確定のステート
		/// </summary>
		private void StateDefinition()
		{
			// StartState is only called here for questionnaires, because other prophecies reach
			// DEFINITION from BET or the friend list, whose start was already run.
			if (ProphecyUtil.IsQuestionnaireProphecyCategory(category_))
			{
				StartState();
			}

			popup_gold_.SetGoldActive(false);

			popup_button_.SetProphecyEndActive(true);
			popup_button_.SetSnsButtonActive (false);
			
			jyan_popup_.BookBaseActive(true);
			jyan_popup_.JyanBaseActive(true);
			select_answer_.AnswerTextSpriteActive(true);
			select_answer_.AnswerActive(true);

			//自信度は２つ以上表示
			if (!use_ride_ticket_ && confident_select_flag_ == false && ProphecyUtil.IsQuestionnaireProphecyCategory(category_) == false)
			{
				// The wider confidence layout is used only for a plain bet on a non-questionnaire
				// prophecy where no answer already has confidence.
				popup_button_.SwitchLayoutByConfident(true);
			}
			else
			{
				popup_button_.SwitchLayoutByConfident(false);
			}

			// A plain bet shows the drum amount; a ticket answer shows the friend's amount and the
			// ticket marker instead of the confidence toggle.
			if (use_ride_ticket_ == false)
			{
				select_answer_.GoldLabelSet(popup_gold_.GetBetDrumNum());
				prop_state_param_.free_ride_obj_.SetActive(false);

				//２つ以上で自信度表示しない
				if (confident_select_flag_ == true || ProphecyUtil.IsQuestionnaireProphecyCategory(category_) == true)
				{
					prop_state_param_.confident_obj_.SetActive(false);
				}
				else
				{
					prop_state_param_.confident_obj_.SetActive(true);

					// 必ず自信度がありの場合は自信度をチェック済みにする
					if (ProphecyUtil.IsSpecialProphecyCategory(AppGameData.temporary.select_prophecy_data))
					{
						// Special-category prophecies always answer with confidence, so the flag
						// is forced to 1 and the check is shown.
						confident_flag_ = 1;
						prop_state_param_.confident_check_obj_.SetActive(true);
					}
					else
					{
						// Otherwise the choice from the earlier warning popup decides the starting
						// check; it is cleared so a later visit starts unchecked.
						if (use_confident_flag_)
						{
							confident_flag_ = 1;
							prop_state_param_.confident_check_obj_.SetActive(true);
						}
						else
						{
							confident_flag_ = 0;
							prop_state_param_.confident_check_obj_.SetActive(false);
						}

						use_confident_flag_ = false;
					}
				}
			}
			else
			{
				select_answer_.GoldLabelSet(friend_answer_data_.friend_amount);
				prop_state_param_.confident_obj_.SetActive(false);
				prop_state_param_.free_ride_obj_.SetActive(true);
			}

			//ボタンスプライト初期化
			popup_button_.FinishSpriteSet(use_ride_ticket_);
			// Questionnaires need the character slide-in because they start here; the other paths
			// only reopen the balloon.
			if (ProphecyUtil.IsQuestionnaireProphecyCategory(category_))
			{
				GameSystem.button_controller.NextLayer();
				jyan_popup_.jyan_move.StartAnimation(1, () =>
				{
					GameSystem.button_controller.BackLayer();
					jyan_popup_.BalloonPopAnima();
				});
			}
			else
			{
				jyan_popup_.BalloonPopAnima();
			}
		}

		/// <summary>
		/// 予見エフェクトのステート
		/// </summary>
		private void StateAnswerEffect()
		{
			// The bet is deducted from the header money only after the balloon has closed, while
			// the prediction request starts at once in parallel.
			jyan_popup_.CloseBalloonPopAnima(() =>
			{
				if (is_sns_share_ == false)
				{
					jyan_popup_.jyan_move.StartAnimation(0);
				}
				ProphecyDataSet();
			});

			// PridictApiData posts the answer; any error popups come from there.
			StartCoroutine(PridictApiData());
		}

		/// <summary>
		/// SNSボタンのステート
		/// </summary>
		void StateSnsShare(bool push_check_flag = false)
		{
			// Set before the slide-in so a StateAnswerEffect running meanwhile does not slide the
			// character out; cleared once the callback finishes.
			is_sns_share_ = true;

			jyan_popup_.JyanBaseActive(true);
			jyan_popup_.jyan_move.StartAnimation(1, () =>
			{
				push_param_.base_obj_.SetActive(false);


				popup_button_.SetSnsButtonActive (true);

				jyan_popup_.BookBaseActive(true);
				select_answer_.AnswerViewReset();
				select_answer_.AnswerActive(true);
				select_answer_.AnswerTextSpriteActive(true);
				select_answer_.base_object.transform.localPosition = new Vector3(-132f, 233f, 0.0f);
				// The looping sound runs until a scene change or EndContinue stops it.
				loop_se_ = AtomAudioPlayer.Play("PROPHECY_BATTLE_LIGHT", true);

				//集計データ作成
				int ans_id = button_num_ + 1;
				// Line breaks are removed in two steps so "\r\n" does not leave a stray "\r":
				// "A\r\nB" becomes "A\nB" and then "AB". BBCode is then stripped.
				string ans_trait = answer_data_[button_num_].answer_word;
				//改行を削除
				ans_trait = ans_trait.Replace("\r\n", "\n").Replace("\n", string.Empty);
				//BBCodeを取り除く
				ans_trait = Common.InterdictionTextCheck.RemoveBBCode(ans_trait);

				//SNS用テキストセット
				//Twitter
				twitter_button_.snsType = SNSButton.SNSType.Twitter;
				//集計データを入れ込み
				twitter_button_.cs_log_param = AppGameData.temporary.select_prophecy_data.index;
				// Each share button gets the prophecy index as its log value and a text formatted
				// from its own table with index, one-based answer id and answer text.
				twitter_button_.SetText(
					string.Format(GameTextBank.GameTextList.GetTable("Twitter", "TW_ANSWER").text, AppGameData.temporary.select_prophecy_data.index, ans_id, ans_trait));
				//LINE
				//集計データを入れ込み
				line_button_.cs_log_param = AppGameData.temporary.select_prophecy_data.index;
				line_button_.SetText(
					string.Format(GameTextBank.GameTextList.GetTable("LINE", "LINE_ANSWER").text, AppGameData.temporary.select_prophecy_data.index, ans_id, ans_trait));
				//フェイスブック
				//集計データを入れ込み
				face_book_button_.cs_log_param = AppGameData.temporary.select_prophecy_data.index;
				face_book_button_.SetText(
					string.Format(GameTextBank.GameTextList.GetTable("Facebook", "FB_ANSWER").text, AppGameData.temporary.select_prophecy_data.index, ans_id, ans_trait));

				// The push toggle starts unchecked each time this state is shown.
				push_flag_ = 0;						//プッシュのフラグ初期化
				push_state_param_.push_check_obj_.SetActive(false);	//プッシュのチェックを確認
				ActiveBattleTicket(true);
				// Questionnaires hide the ticket, push and share groups and only lay out the next
				// and continue buttons, which depend on whether choices exist.
				if (ProphecyUtil.IsQuestionnaireProphecyCategory(category_))
				{
					ActiveBattleTicket(false);
					push_state_param_.push_obj_.SetActive(false);
					//次へボタンの表示位置を変更
					if (ProphecyUtil.HasAnswerChoices(AppGameData.temporary.select_prophecy_data))
					{
						sns_share_param_.next_button_.gameObject.SetActive(true);    //次へボタンを表示
						sns_share_param_.next_button_.SetSprite("prophecybranch_11");
                        sns_share_param_.next_button_.ui_sprite.MakePixelPerfect();
                        sns_share_param_.continue_button_.SetSprite("prophecybranch_10");
                        sns_share_param_.continue_button_.ui_sprite.MakePixelPerfect();
                        sns_share_param_.next_button_.transform.localPosition = new Vector3(50.0f, -200.0f);
						sns_share_param_.continue_button_.transform.localPosition = new Vector3(-50.0f, -320.0f);
					}
					//選択肢が用意されていない予見は次へボタンを表示しない
					else
					{
						sns_share_param_.next_button_.gameObject.SetActive(false);    //次へボタンを非表示
						sns_share_param_.continue_button_.SetSprite("prophecybranch_11");
                        sns_share_param_.continue_button_.ui_sprite.MakePixelPerfect();
                        sns_share_param_.continue_button_.transform.localPosition = new Vector3(0.0f, -250.0f);
					}
					sns_share_param_.line_next_button_.gameObject.SetActive(false);    //アンケート用はラインボタンを除いてる
					sns_share_param_.sns_group_.gameObject.SetActive(false);
				}
				else if (push_check_flag)
				{
					// The push-check layout shows the push toggle and pushes the share group and
					// buttons lower, and hides the extra next button.
					push_state_param_.push_obj_.SetActive(true);
					push_state_param_.push_obj_.transform.localPosition = new Vector3(0.0f, -120.0f);
					sns_share_param_.sns_group_.transform.localPosition = new Vector3(0.0f, -50.0f, 0.0f);
					sns_share_param_.next_button_.gameObject.SetActive(true);    //次へボタンを表示
					sns_share_param_.next_button_.transform.localPosition = new Vector3(25.0f, -185.0f);
					sns_share_param_.continue_button_.transform.localPosition = new Vector3(-21.0f, -300.0f);
					sns_share_param_.line_next_button_.transform.localPosition = new Vector3(0.0f, -310.0f);
					sns_share_param_.line_next_button_.gameObject.SetActive(false);
				}
				else
				{
					// The plain share layout hides the push toggle and shows the extra next
					// button.
					push_state_param_.push_obj_.SetActive(false);
					sns_share_param_.sns_group_.transform.localPosition = new Vector3(0.0f, -40.0f, 0.0f);
					sns_share_param_.next_button_.gameObject.SetActive(true);    //次へボタンを表示
					sns_share_param_.next_button_.transform.localPosition = new Vector3(25.0f, -150.0f);
					sns_share_param_.continue_button_.transform.localPosition = new Vector3(-21.0f, -270.0f);
					sns_share_param_.line_next_button_.transform.localPosition = new Vector3(0.0f, -320.0f);
					sns_share_param_.line_next_button_.gameObject.SetActive(true);
				}
				jyan_popup_.BalloonPopAnima();
				is_sns_share_ = false;
			});
		}

		/// <summary>
		/// 戦いのデータブックのステート
		/// </summary>
		void StateBattleSelect()
		{
			// Only hides the share buttons and reopens the balloon.
			popup_button_.SetSnsButtonActive (false);
			jyan_popup_.BalloonPopAnima();
		}

		/// <summary>
		/// PP不足のステート
		/// </summary>
		void StateNonPp()
		{
			// Opens the header's PP recovery popup; recovery advances the state and cancel only
			// restores the backdrop.
			GameSystem.header.PpRecoverPopupStart(
				Header.Header.PpPopupType.ShortagePp, PopupPpRecoveryEnd, PopupCancel);
		}

		/// <summary>
		/// フリーチケット選択のステート
		/// </summary>
		void StateFreeRide()
		{
			// Sets up the friend list: the back button closes the whole popup, and the friend list
			// balloon opens once the character has slid in.
			GameSystem.button_controller.NextLayer();
			back_button_.gameObject.SetActive(true);

			back_button_.SetDelegate(in_flag =>
			{
				GameSystem.button_controller.OutButtonFlagAll();
				back_button_.transform.localPosition = new Vector3(-268.0f, 378.0f);
				prophecy_friend_list_.CloseBalloonPopAnima(() =>
				{
					GameSystem.button_controller.NextLayer();
					jyan_popup_.jyan_move.StartAnimation(0, () =>
					{
						GameSystem.button_controller.BackLayer();
						WaitClosePopup();
					});
					back_button_anima_.StartAnimation(1);
				});
			});
			back_button_.transform.localPosition = new Vector3(-390.0f, 378.0f);
			back_button_anima_.StartAnimation(0);
			back_button_.ResetLayer();

			// Cleared because a ticket answer never sends confidence.
			confident_flag_ = 0;

			jyan_popup_.JyanBaseActive(true);
			jyan_popup_.jyan_move.StartAnimation(1, () =>
			{
				prophecy_friend_list_.BalloonPopAnima();
			});
			// The list is filled for this choice; picking an entry leads back through
			// FreeRideNext.
			prophecy_friend_list_.FriendListView(this, button_num_);
			popup_gold_.SetGoldActive(false);
			popup_button_.SetProphecyEndActive(false);
			popup_button_.SetSnsButtonActive (false);

			jyan_popup_.BookBaseActive(false);
			select_answer_.AnswerTextSpriteActive(false);
			select_answer_.AnswerActive(false);
		}

		IEnumerator PushSaveApi(System.Action success_action = null, bool in_error = false)
		{
			// Buttons are locked and the loading icon is shown for the request.
			GameSystem.button_controller.NextLayer();
			GameSystem.scene_manager.ActiveLoadingIcon(true);
			API.OptionSaveAPI api = new API.OptionSaveAPI(this);

			API.OptionSaveAPI.PostParam send_param = new API.OptionSaveAPI.PostParam();
			send_param.bigArcanaPushNoticeFlag = AppGameData.temporary.big_arcana_push_notice_flag_;
			send_param.openAnswerPushNoticeFlag = 1;		//必ず１になる
			send_param.friendBigArcanaPushNoticeFlag = AppGameData.temporary.friend_big_arcana_push_notice_flag_;
			// Only checked schedule entries whose id is not -1 are sent, joined with commas, for
			// example ids 3 and 7 give "3,7".
			send_param.wishBigArcanaAppearList = string.Join(",", AppGameData.temporary.option_setting_.scheduleList
				.Where(p => p.checkFlag && p.id != -1)
				.Select(p => p.id.ToString())
				.ToArray());
			api.SetPostParam(send_param);
			
			//通信開始
			yield return StartCoroutine(api.RequestToPost());
			GameSystem.scene_manager.ActiveLoadingIcon(false);

			//終了
			int error_code = 0;
			// The code comes from the response body, else from the error body, and is -1 when
			// neither exists.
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

			GameSystem.button_controller.BackLayer();

			if (error_code == 0)
			{
				// The local copy of the notice flag is updated only on success, so the next call
				// skips the save.
				AppGameData.temporary.open_answer_push_notice_flag_ = 1;
				if (success_action != null)
				{
					success_action();
				}
			}
			else
			{
				// With code -1, the error popup's return goes to BattleOkButton, which tries the
				// save again.
				if (error_code == -1)
				{
					UI.ButtonTemplate.DelegateFlag return_func = BattleOkButton;
					API.ErrorCodeList.ErrorCodePopup(error_code, 550, null, return_func);
				}
				else if (error_code == 20147 && !in_error)
				{
					// A first code 20147 goes straight back into BattleOkButton with the error flag
					// set and shows no popup; a repeated one shows the error popup.
					BattleOkButton(1);
				}
				else
				{
					UI.ButtonTemplate.DelegateFlag return_func = in_code =>
					{
						return;
					};
					API.ErrorCodeList.ErrorCodePopup(error_code, 550, null, return_func);
				}
			}
		}

		/// <summary>
		/// PP回復のキャンセル
		/// </summary>
		/// <param name="flag"></param>
		void PopupCancel(int flag)
		{
			// Only puts the black backdrop back; the state is unchanged and the user stays on
			// DEFINITION.
			GameSystem.fade_controller.BackOn(UI.FadeController.BackType.kBlack,-2,3,0.7f);
		}

		/// <summary>
		/// PP回復終了時
		/// </summary>
		/// <param name="flag"></param>
		void PopupPpRecoveryEnd(int flag)
		{
			GameSystem.fade_controller.BackOn(UI.FadeController.BackType.kBlack,-2,3,0.7f);

			// StateNonPp is called from DEFINITION without changing state_, so this increment
			// moves DEFINITION to ANSWER_EFFECT and starts the prediction.
			state_++;
			back_button_.SetDelegate(BackStateButton);
			back_button_.transform.localPosition = new Vector3(-390.0f, 378.0f);
			back_button_anima_.StartAnimation(0);
			back_button_.ResetLayer();
			StateControl();
		}

		/// <summary>
		/// 予見Ⅲのジャンテキストイベント
		/// </summary>
		void JyanStateTextSet()
		{
			// States without a case leave the text empty.
			string text = string.Empty;
			switch (state_)
			{
				case ProphecyState.BET:
					GameTextBank.TextTable ask_data = GameTextBank.GameTextList.GetTable(manager_.TextBankSceneName, "PROPHECY_JAN_TEXT_04");
					text = ask_data.text;
					break;
				
				case ProphecyState.DEFINITION:
					if(ProphecyUtil.IsQuestionnaireProphecyCategory(category_))
					{
						GameTextBank.TextTable ans_data = GameTextBank.GameTextList.GetTable(manager_.TextBankSceneName, "PROPHECY_JAN_TEXT_14");
						text = ans_data.text;
					}
					else
					{
						GameTextBank.TextTable ans_data = GameTextBank.GameTextList.GetTable(manager_.TextBankSceneName, "PROPHECY_JAN_TEXT_05");
						text = ans_data.text;
					}
					break;
				
				case ProphecyState.SNS_SELECT:
					if(ProphecyUtil.IsQuestionnaireProphecyCategory(category_))
					{
						GameTextBank.TextTable sns_data = GameTextBank.GameTextList.GetTable(manager_.TextBankSceneName, "PROPHECY_JAN_TEXT_12");
						text = sns_data.text;
					}
					else
					{
						GameTextBank.TextTable sns_data = GameTextBank.GameTextList.GetTable(manager_.TextBankSceneName, "PROPHECY_JAN_TEXT_06");
						text = sns_data.text;
					}
					break;
				case ProphecyState.PUSH_CHECK:
					if(ProphecyUtil.IsQuestionnaireProphecyCategory(category_))
					{
						GameTextBank.TextTable sns_data = GameTextBank.GameTextList.GetTable(manager_.TextBankSceneName, "PROPHECY_JAN_TEXT_12");
						text = sns_data.text;
					}
					else
					{
						GameTextBank.TextTable push_data = GameTextBank.GameTextList.GetTable(manager_.TextBankSceneName, "PROPHECY_JAN_TEXT_08");
						text = push_data.text;
					}
					break;
			}
			jyan_popup_.SetJyanText(text);
		}

		/// <summary>
		/// ボタンデリゲートセット
		/// </summary>
		private void ButtonDelegateSet()
		{
			// Called once from Start. The drum and finish buttons share NextStateButton and
			// AnswerCancelButton.
			popup_gold_.ButtonDelegateSet(NextStateButton,AnswerCancelButton);
			popup_button_.CancelButtonDelegate(AnswerCancelButton);
			popup_button_.FinidhButtonDelegate(NextStateButton);

			//アンケートビンゴは次へ遷移でAPIを投げる
			if (ProphecyUtil.IsQuestionnaireProphecyCategory(AppGameData.temporary.select_prophecy_data))
			{
				// The choice between ending the questionnaire and going to battle is made from the
				// prophecy selected when Start runs.
				popup_button_.NextSnsButtonDelegate(CheckEndQuestionnaire);
			}
			//通常の予見はデータブック
			else
			{
				popup_button_.NextSnsButtonDelegate(BattleOkButton);
			}

			popup_button_.ContinueSnsButtonDelegate(ContinueButton);
			
			popup_button_.viewBadge();

			// The toggle handlers only flip their check objects and mirror the result into the
			// flags.
			prop_state_param_.confident_button_.SetDelegate(ConfidentCheckButton);
			push_state_param_.push_button_.SetDelegate(PushCheckButton);
		}

		/// <summary>
		/// 自信度ボタンが押された際の処理
		/// </summary>
		/// <param name="flag">Flag.</param>
		void ConfidentCheckButton (int flag)
		{
			// The flag follows the check object's state after the flip, so repeated presses
			// alternate between 1 and 0.
			prop_state_param_.confident_check_obj_.SetActive(!prop_state_param_.confident_check_obj_.activeSelf);

			//チェックされている時のフラグは1
			//確定時に送られる情報
			if (prop_state_param_.confident_check_obj_.activeSelf == true)
			{
				confident_flag_ = 1;
			}
			//チェック外した場合は0
			else
			{
				confident_flag_ = 0;
			}
		}

		/// <summary>
		/// 通知ボタンが押された際の処理
		/// </summary>
		/// <param name="flag">Flag.</param>
		void PushCheckButton(int flag)
		{
			// Same toggle pattern as the confidence check, mirrored into push_flag_.
			push_state_param_.push_check_obj_.SetActive(!push_state_param_.push_check_obj_.activeSelf);

			//チェックされている時のフラグは1
			//確定時に送られる情報
			if (push_state_param_.push_check_obj_.activeSelf == true)
			{
				push_flag_ = 1;
			}
			//チェック外した場合は0
			else
			{
				push_flag_ = 0;
			}
		}

		/// <summary>
		/// 次へボタン
		/// </summary>
		/// <param name="flag"></param>
		void NextStateButton(int flag)
		{
			// From DEFINITION, a ticket answer always advances; otherwise PP is checked first and
			// a shortage opens recovery without changing state_.
			if(state_ == ProphecyState.DEFINITION)
			{

				//予見Ⅲチケット所有でそのまま答えを選択することが可能
				if (use_ride_ticket_)
				{
					state_++;
					back_button_.SetDelegate(BackStateButton);
					back_button_.transform.localPosition = new Vector3(-390.0f, 378.0f);
					back_button_anima_.StartAnimation(0);
					back_button_.ResetLayer();
					StateControl();
				}
				//PP不足の場合
				else if (!ProphecyPpCheck())
				{
					// Recovery ends in PopupPpRecoveryEnd, which does the increment this path
					// skips.
					StateNonPp();
				}
				else
				{
					// This branch does not move or animate the back button, unlike the other two.
					state_++;
					back_button_.SetDelegate(BackStateButton);
					back_button_.ResetLayer();
					StateControl();
				}
			}
			else
			{
				// Any other state simply advances by one, for example BET to DEFINITION.
				state_++;
				back_button_.SetDelegate(BackStateButton);
				back_button_.transform.localPosition = new Vector3(-390.0f, 378.0f);
				back_button_anima_.StartAnimation(0);
				back_button_.ResetLayer();
				StateControl();
			}
		}
		
		/// <summary>
		/// 戻るボタン
		/// </summary>
		/// <param name="flag"></param>
		void BackStateButton(int flag)
		{
			// The back button first slides away; the state handler then decides whether it comes
			// back.
			back_button_.transform.localPosition = new Vector3(-268.0f, 378.0f);
			back_button_anima_.StartAnimation(1);
			
			if (!use_ride_ticket_)
			{
				// Without a ticket the previous enum member is shown, for example DEFINITION back
				// to BET; with a ticket the friend list is shown.
				state_--;
			}
			else
			{
				// A ticket answer cannot return to betting, so back always reopens the friend
				// list.
				state_ = ProphecyState.FREE_RIDE;
			}
			
			StateControl();
			
			//ボタンのデリゲート入れ替え
			if (free_ride_access_ == true)
			{
				// After a visit to the friend list the back button is rewired to BackFreeRide and
				// shown again on a new layer.
				back_button_.SetDelegate(BackFreeRide);
				back_button_.transform.localPosition = new Vector3(-390.0f, 378.0f);
				back_button_.ResetLayer();
				back_button_.NextLayer();
				back_button_anima_.StartAnimation(0);
			}
		}

		/// <summary>
		/// 予見キャンセルボタン
		/// </summary>
		/// <param name="flag"></param>
		void AnswerCancelButton(int flag)
		{
			// Buttons are disabled before the close animations so nothing is pressed mid-close.
			GameSystem.button_controller.OutButtonFlagAll();
			back_button_.transform.localPosition = new Vector3(-268.0f, 378.0f);
			//キャンセル前にふきだしと本を移動させる
			jyan_popup_.CloseBalloonPopAnima(() =>
			{
				// The popup closes only after the balloon and the character slide have both
				// finished.
				jyan_popup_.jyan_move.StartAnimation(0, () =>
				{
					WaitClosePopup();
				});
				back_button_anima_.StartAnimation(1);
			});
		}

		/// <summary>
		/// ポップアップを閉じるまちになる
		/// </summary>
		void WaitClosePopup()
		{
			// Single exit used by every close path.
			AnswerPopupClose();
		}

		/// <summary>
		/// pushの確認
		/// </summary>
		/// <param name="in_error"></param>
		void BattleOkButton(int in_error)
		{
			// The push setting is saved first only when it was never saved and the toggle is on;
			// in_error == 1 marks a second attempt for PushSaveApi.
			if (AppGameData.temporary.open_answer_push_notice_flag_ == 0 && push_flag_ == 1)
			{
				StartCoroutine(PushSaveApi(()=>
				{
					GotoNextScene();
				}, in_error == 1));
			}
			else
			{
				GotoNextScene();
			}
		}

		/// <summary>
		/// アンケートビンゴの終了チェック
		/// </summary>
		/// <param name="flag"></param>
		private void CheckEndQuestionnaire(int flag)
		{
			// The flag is set before OnCloseCheckEndQuestionnaire, which ignores calls while it is
			// false.
			end_questionnaire_ = true;
			
			OnCloseCheckEndQuestionnaire(0);
		}

		/// <summary>
		/// アンケートビンゴの終了確認処理
		/// </summary>
		/// <param name="flag">Flag.</param>
		private void OnCloseCheckEndQuestionnaire(int flag)
		{
			// Hides the back sprite and, when the end was requested, posts the end of the
			// questionnaire.
			back_sprite_.SetActive(false);
			if (end_questionnaire_)
			{
				StartCoroutine(ConnectEndPredict());
			}
		}

		/// <summary>
		/// アンケートビンゴの終了確認
		/// </summary>
		private IEnumerator ConnectEndPredict()
		{
			// Buttons stay locked for the end request and are released before the result is
			// handled.
			GameSystem.button_controller.NextLayer();
			GameSystem.scene_manager.ActiveLoadingIcon(true);
			API.PredictionEndPredictAPI endpredict_api = new API.PredictionEndPredictAPI(this);
			API.EndPredictPostData send_param = new API.EndPredictPostData();
			send_param.predictId = AppGameData.temporary.select_prophecy_data.index;
			endpredict_api.SetPostParam(send_param);
			yield return StartCoroutine(endpredict_api.RequestToPost());
			GameSystem.scene_manager.ActiveLoadingIcon(false);
			
			int errorCode = endpredict_api.GetErrorCode();
			GameSystem.button_controller.BackLayer();
			// Success stops the loop sound, clears the selected prophecy and changes scene; any
			// error only shows a popup.
			if (errorCode == 0)
			{
				loop_se_.Stop();
				AppGameData.temporary.select_prophecy_data = null;
				GameSystem.scene_manager.NextScene(11);
			}
			else
			{
				API.ErrorCodeList.ErrorCodePopup(errorCode, 550);
				yield break;
			}
		}

		/// <summary>
		/// 継続ボタン
		/// </summary>
		/// <param name="in_error"></param>
		void ContinueButton(int in_error)
		{
			//アイコン表示
			GameSystem.button_controller.NextLayer();
			// The button layer and loading icon are raised before every path, including the early
			// return below.
			GameSystem.scene_manager.ActiveLoadingIcon(true);
			
			//選択肢の無いアンケートビンゴはここで戻る
			if (ProphecyUtil.IsQuestionnaireProphecyCategory(AppGameData.temporary.select_prophecy_data) &&
				!ProphecyUtil.HasAnswerChoices(AppGameData.temporary.select_prophecy_data))
			{
				// A questionnaire without choices has nothing to keep, so it leaves the scene at
				// once.
				loop_se_.Stop();
				AppGameData.temporary.select_prophecy_data = null;
				GameSystem.scene_manager.NextScene(11);
				return;
			}

			// Same push-save rule as BattleOkButton, then the continue flow.
			if (AppGameData.temporary.open_answer_push_notice_flag_ == 0 && push_flag_ == 1)
			{
				StartCoroutine(PushSaveApi(() =>
				{
					GotoContinueScene();
				}, in_error == 1));
			}
			else
			{
				GotoContinueScene();
			}
		}

		/// <summary>
		/// バトルにいく
		/// </summary>
		private void GotoNextScene()
		{
			//チュートリアル時はチュートリアルを起動し次シーンに進む
			if (GameSystem.tutorial_contrller.IsTutorial(Tutorial.TutorialContrller.TutorialSequence.kBattle))
			{
				// During the battle tutorial a question popup decides the route, see
				// PushTutorialYesButton and PushTutorialNoButton.
				GameSystem.tutorial_contrller.QuestionTutorialPopup(Tutorial.TutorialContrller.TutorialSequence.kBattle, PushTutorialYesButton, PushTutorialNoButton);
			}
			else
			{
				GameSystem.button_controller.NextLayer();
				loop_se_.Stop();
				// The effect object is kept across the scene load before the battle data is
				// prepared.
				DontDestroyOnLoad(manager_.scene_controller_.prophecy_effect_object);
				StartCoroutine(GotoNextScene_keepBattle());
			}
		}
		
		private IEnumerator GotoNextScene_keepBattle()
		{
			// ProphecyDataSetApi loads the battle data; only on success does the callback set the
			// return point and change scene.
			GameSystem.scene_manager.ActiveLoadingIcon(true);
			yield return StartCoroutine(ProphecyDataSetApi(false, () =>
			{
				// The container is created here when null, and the return point is set on it and
				// on battle_returnPoint.
				if (AppGameData.temporary.arcana_battle_container != null)
				{
					AppGameData.temporary.arcana_battle_container.battle_environment.return_point = 3;
				}
				else
				{
					AppGameData.temporary.arcana_battle_container = new GameData.ArcanaBattleContainer();
					AppGameData.temporary.arcana_battle_container.battle_environment.return_point = 3;
				}
				AppGameData.temporary.battle_returnPoint = 3;
				loop_se_.Stop();
				GameSystem.scene_manager.NextScene(12);
			}));
		}

		private void GotoContinueScene()
		{
			// next_battle is false here, so code 20140 asks the user before EndContinue runs.
			StartCoroutine(keepBattle(false, EndContinue));
		}

		/// <summary>
		/// 継続する場合、バトルを保持
		/// </summary>
		private IEnumerator keepBattle(bool next_battle, System.Action on_end)
		{
			//アンケート予見の場合はこの処理をスキップ
			if (ProphecyUtil.IsQuestionnaireProphecyCategory(category_))
			{
				// Questionnaires keep no battle and go straight to the end action.
				if (on_end != null)
				{
					on_end();
				}
				yield break;
			}
			
			GameSystem.button_controller.NextLayer();
			// The keep request carries the same prediction id, one-based answer id, confidence and
			// amount as the prediction itself.
			API.PredictionKeepBattleAPI keep_api = new API.PredictionKeepBattleAPI(this);

			API.PredictionPredictAPI.PostParam send_param = new API.PredictionPredictAPI.PostParam();
			send_param.predictionId = AppGameData.temporary.select_prophecy_data.index;
			send_param.answerId = button_num_ + 1;
			send_param.confidentFlag = confident_flag_;

			//予見繰り返し使用
			if (use_ride_ticket_)
			{
				// Ticket answers send the friend's amount and id; plain answers send the drum
				// value.
				send_param.investmentAmount = friend_answer_data_.friend_amount;
				send_param.friendId = select_friend_data_.friend_id;
			}
			//通常使用
			else
			{
				send_param.investmentAmount = popup_gold_.GetBetDrumNum();
			}
			keep_api.SetPostParam(send_param);
			yield return StartCoroutine(keep_api.RequestToPost());


			// Same code resolution as the other requests: response code, else error code, else -1.
			int error_code = 0;
			if (keep_api.data != null)
			{
				error_code = keep_api.data.code;
			}
			else if (keep_api.error_data != null)
			{
				error_code = keep_api.error_data.code;
			}
			else
			{
				error_code = -1;
			}

			GameSystem.button_controller.BackLayer();
			GameSystem.scene_manager.ActiveLoadingIcon(false);
			// Code 20140 ends at once when next_battle is true; otherwise a yes or no panel is
			// shown with PROPHECY_JAN_TEXT_13.
			if (error_code == 20140)
			{
				if (next_battle)
				{
					if (on_end != null)
					{
						on_end();
					}
					yield break;
				}
				string text = GameTextBank.GameTextList.GetTable(manager_.TextBankSceneName, "PROPHECY_JAN_TEXT_13").text;
				jyan_popup_.SetJyanText(text);
				
				// Yes runs the end action; no restores the share text and releases the layer
				// raised in ContinueButton.
				OpenSelect(a =>
				{
					if (a)
					{
						if (on_end != null)
							on_end();
					}
					else
					{
						string ans_data = GameTextBank.GameTextList.GetTable(manager_.TextBankSceneName, "PROPHECY_JAN_TEXT_06").text;
						jyan_popup_.SetJyanText(ans_data);
						GameSystem.button_controller.BackLayer();
					}
				});
				yield break;
			}

			// Codes 0 and 20141 both run the end action, but only code 0 adds one battle right
			// locally and refreshes both badges.
			if (error_code == 0 ||
			    error_code == 20141)
			{
				if (error_code != 20141)
				{
					GameSystem.user.item_data.battle_right += 1;
					popup_button_.viewBadge();
					GameSystem.launcher.BattleBadgeUpdate();
				}

				if (on_end != null)
				{
					on_end();
				}
			}
			else
			{
				// Any other code shows an error popup whose close retries keepBattle with the same
				// arguments.
				GameSystem.fade_controller.BackOn(UI.FadeController.BackType.kBlack, 0, 299, 0.7f);
				API.ErrorCodeList.ErrorCodePopup(error_code, 300, null, flag =>
				{
					GameSystem.scene_manager.ActiveLoadingIcon(true);
					StartCoroutine(keepBattle(next_battle, on_end));
				});
			}
		}
		
		private void EndContinue()
		{
			// Stops the loop sound, hides the effect, and closes the popup through the same
			// animation as a cancel.
			loop_se_.Stop();
			manager_.scene_controller_.prophecy_effect_object.SetActive(false);
			AnswerCancelButton(0);
		}

		/// <summary>
		/// バトルデータ初期化
		/// </summary>
		private IEnumerator ProphecyDataSetApi(bool go_tutorial, System.Action on_end)
		{
			// The tutorial flag is passed to the battle container and to the enemy load.
			bool is_tutorial = go_tutorial;
			GameSystem.scene_manager.ActiveLoadingIcon(true);
			GameSystem.button_controller.NextLayer();
			// The return point and tutorial flag are written into the battle container before the
			// enemy load. GotoNextScene_keepBattle sets return_point to 3 again afterwards, and
			// the container is created here first if it is null.
			AppGameData.temporary.battle_useTicket = 1;
			if (AppGameData.temporary.arcana_battle_container == null)
			{
				AppGameData.temporary.arcana_battle_container = new GameData.ArcanaBattleContainer();
			}
			AppGameData.temporary.arcana_battle_container.battle_environment.return_point = 3;
			AppGameData.temporary.arcana_battle_container.battle_environment.is_tutorial = is_tutorial;
			yield return StartCoroutine(GameSystem.arcana_manager.LoadEnemyData(true, -1,
				AppGameData.temporary.select_prophecy_data.index, -1, false, true, -1, -1, 1, 0, is_tutorial));
			GameSystem.scene_manager.ActiveLoadingIcon(false);
			
			// A failed enemy load shows an error popup whose close retries this whole method with
			// the same arguments.
			int ret = GameSystem.arcana_manager.error_code;
			if (ret != 0)
			{
				GameSystem.button_controller.BackLayer();
				API.ErrorCodeList.ErrorCodePopup(ret, 499, null, in_flag =>
				{
					StartCoroutine(ProphecyDataSetApi(go_tutorial, on_end));
				});
				yield break;
			}

			// On success a stage id and number of 1 are stored with the ticket flag before on_end
			// runs.
			API.BattleStageInfo stageInfo = new API.BattleStageInfo();
			stageInfo.stage_id = 1;
			stageInfo.stage_num = 1;
			AppGameData.temporary.battle_selectStageInfo = stageInfo;
			AppGameData.temporary.battle_useTicket = 1;
			
			if (on_end != null)
			{
				on_end();
			}
		}

		/// <summary>
		/// 戦うボタンの「はい」が押された
		/// </summary>
		/// <param name="in_flag">In flag.</param>
		private void PushTutorialYesButton(int in_flag)
		{
			// Loads the battle data with the tutorial flag on, then goes to the story scene with
			// the battle as its return scene.
			GameSystem.button_controller.NextLayer();
			StartCoroutine(ProphecyDataSetApi(true, () =>
			{
				AppGameData.temporary.battle_returnPoint = 3;
				Story.StoryManager.SetReturnScene(Common.SceneName.ArcanaBattle, Common.SceneName.ArcanaBattle);
				Story.StoryManager.SetStoryNumber(0, 2);
				loop_se_.Stop();
				GameSystem.scene_manager.NextScene(14);
			}));
		}

		/// <summary>
		/// 戦うボタン選択時に出るポップアップで「おわる」を選択時に呼ばれる
		/// </summary>
		/// <param name="in_flag">In flag.</param>
		private void PushTutorialNoButton(int in_flag)
		{
			// Ends the tutorial on the server and then goes to battle as usual; a failure calls
			// this method again.
			StartCoroutine(TutorialFinish(flag =>
			{
				DontDestroyOnLoad(manager_.scene_controller_.prophecy_effect_object);
				StartCoroutine(GotoNextScene_keepBattle());
			}, PushTutorialNoButton));
		}
		
		/// <summary>
		/// チュートリアル終われた場合の通信
		/// </summary>
		/// <returns>The battle finish.</returns>
		/// <param name="in_complete_method">Complete method.</param>
		/// <param name="in_retry_method">Retry method.</param>
		private IEnumerator TutorialFinish(UI.ButtonTemplate.DelegateFlag in_complete_method
			, UI.ButtonTemplate.DelegateFlag in_retry_method)
		{
			// The completion callback releases the layer, stops the sound and runs
			// in_complete_method; the retry callback releases the layer and calls in_retry_method.
			GameSystem.button_controller.NextLayer();
			yield return StartCoroutine(GameSystem.tutorial_contrller.TutorialFinishConnection(in_flag =>
			{
				GameSystem.button_controller.BackLayer();
				loop_se_.Stop();
				if (in_complete_method != null)
				{
					in_complete_method(0);
				}
			}, in_flag =>
			{
				GameSystem.button_controller.BackLayer();
				in_retry_method(0);
				
			}, Tutorial.TutorialContrller.TutorialSequence.kBattle));
		}

		/// <summary>
		/// 蓄積の押下
		/// </summary>
		/// <param name="flag"></param>
		void BattleNoButton(int flag)
		{
			// Restores the prophecy BGM, saves the answer locally and closes the popup without a
			// battle.
			AtomAudioPlayer.PlayBGM("BGM_PROPHECY", true);

			AnswerDataSave();
			manager_.AnswerButtonDataReflection();
			GameSystem.button_controller.BackLayer();
			if (manager_.scene_controller_.prophecy_effect_object != null)
			{
				manager_.scene_controller_.prophecy_effect_object.SetActive(false);
			}
			gameObject.SetActive(false);
		}

		/// <summary>
		/// 予見回答時のデータ保存
		/// </summary>
		private void AnswerDataSave()
		{
			// Marks the choice as answered, then appends one bet record to that answer's list.
			answer_data_[button_num_].already_answer_word = true;
			GameData.ProphecyAnswerData.Data data = new GameData.ProphecyAnswerData.Data();

			//通常ではない場合は、友達の情報を参照
			if (!use_ride_ticket_)
			{
				data.bet_price = popup_gold_.GetBetDrumNum();
			}
			else
			{
				//友達が投入した金額をそのまま上乗せ
				data.bet_price = friend_answer_data_.friend_amount;
				// A ticket answer records the friend's id and removes one free ticket from the
				// user.
				data.free_ride_id = select_friend_data_.friend_id;

				//予見Ⅲチケットを一枚消費
				GameSystem.user.IncreaseFreeTicketNum(-1);
			}
			// The odds and confidence are copied at save time, so later changes to the toggle do
			// not affect this record.
			data.bet_odds_rate = answer_data_[button_num_].odds_rate;
			data.confidence_flag = confident_flag_;
			// The list is saved locally for this choice before the remaining count is recomputed.
			answer_data_[button_num_].answer_data_.Add (data);

			//ローカルデータに保存
			manager_.SaveAnswerData(answer_data_, button_num_);

			//残り回数を設定
			manager_.SetRestCount();
		}

		/// <summary>
		/// 予見Apiアクセス
		/// </summary>
		private IEnumerator PridictApiData()
		{
			// Buttons are locked and the stored prophecy list is cleared before the request.
			GameSystem.button_controller.NextLayer();

			// Deleting the list before posting means a failed request also leaves it cleared.
			ProphecyUtil.DeleteProphecyList();

			predict_api_ = new API.PredictionPredictAPI(this);
			API.PredictionPredictAPI.PostParam send_param = new API.PredictionPredictAPI.PostParam();
			send_param.predictionId = AppGameData.temporary.select_prophecy_data.index;
			send_param.answerId = button_num_ + 1;
			send_param.confidentFlag = confident_flag_;

			//予見繰り返し使用
			if (use_ride_ticket_)
			{
				send_param.investmentAmount = friend_answer_data_.friend_amount;
				send_param.friendId = select_friend_data_.friend_id;
			}
			//通常使用
			else
			{
				send_param.investmentAmount = popup_gold_.GetBetDrumNum();
			}

			predict_api_.SetPostParam(send_param);

			//アイコン表示
			GameSystem.scene_manager.ActiveLoadingIcon(true);
			yield return StartCoroutine(predict_api_.RequestToPost());
			GameSystem.scene_manager.ActiveLoadingIcon(false);
			
			// Same code resolution as the other requests.
			int error_code = 0;
			if (predict_api_.data != null)
			{
				error_code = predict_api_.data.code;
			}
			else if (predict_api_.error_data != null)
			{
				error_code = predict_api_.error_data.code;
			}
			else
			{
				error_code = -1;
			}

			GameSystem.button_controller.BackLayer();
			// Codes 20011 and 20017 show an error popup whose handler leaves the scene through
			// ProdictionErrorPopup.
			if (error_code == 20011 || error_code == 20017)
			{
				GameSystem.fade_controller.BackOn(UI.FadeController.BackType.kBlack, 0, 299, 0.7f);
				API.ErrorCodeList.ErrorCodePopup(error_code, 300, ProdictionErrorPopup);
				yield break;

			}
			else if (error_code == 20010)
			{
				// Code 20010 shows a text from the Prophecy table and cancels the popup.
				string error_message = GameTextBank.GameTextList.GetTable("Prophecy", "PROPHECY_ERROR_EXCESS_FREE_RIDE").text;
				GameSystem.fade_controller.BackOn(UI.FadeController.BackType.kBlack, 0, 299, 0.7f);
				API.ErrorCodeList.ErrorCodePopup(error_code, 300, AnswerCancelButton, null, 100, error_message);
				yield break;
			}
			//通信エラー
			else if (error_code == -1)
			{
				// A missing response retries the request when its popup closes.
				GameSystem.fade_controller.BackOn(UI.FadeController.BackType.kBlack, 0, 299, 0.7f);
				API.ErrorCodeList.ErrorCodePopup(error_code, 300, null, ProdictionCodeErrorPopup);
				yield break;
			}
			//予見Apiの失敗
			else if (error_code != 0)
			{
				// Any other nonzero code closes the popup through AnswerCancelButton.
				GameSystem.fade_controller.BackOn(UI.FadeController.BackType.kBlack, 0, 299, 0.7f);
				API.ErrorCodeList.ErrorCodePopup(error_code, 300, null, AnswerCancelButton);
				yield break;
			}
			
			// The answer is saved locally only after the server accepted it.
			AnswerDataSave();

			// この関数を使って、予見APIが終了時をコールバックを受ける
			System.Action on_end_battle_start_api = () => {
				// The final step hides the popup parts, fades the backdrop and tells the scene FSM
				// to start the prophecy effect.
				System.Action on_end_predict_api = () =>
				{
					android_back_key_.SetSendMessageObject(null, "OnClick");
					back_button_.gameObject.SetActive(false);
					popup_button_.SetProphecyEndActive(false);
					jyan_popup_.BookBaseActive(false);
					jyan_popup_.JyanBaseActive(false);
					select_answer_.AnswerTextSpriteActive(false);
					GameSystem.fade_controller.BackFadeIn(UI.FadeController.BackType.kBlack, -2, 0.7f, 0f, 3, 0.5f, true);
					manager_.scene_controller_.FsmEvent(Academy.Prophecy.ProphecyState.EventFlag.Prophecy);	
				};
				
				// A join-present message is shown first when the response lists rewards; otherwise
				// the final step runs at once.
				string join_present_text = string.Empty;
				if (predict_api_.data != null
					&& predict_api_.data.joinPresent != null
					&& predict_api_.data.joinPresent.Count > 0)
				{
					join_present_text = GetJoinPresentText(predict_api_.data.joinPresent);
				}
				if (string.IsNullOrEmpty(join_present_text))
				{
					on_end_predict_api();
				}
				else
				{
					GameSystem.popup_manager.SetPopup(0, new Vector2(600.0f, 350.0f), true, false, join_present_text, null, null, null, true, 400, in_flag =>
					{
						on_end_predict_api();
					});
				}
			};
			
			// アンケートビンゴの場合は待たずに進める
			if (ProphecyUtil.IsQuestionnaireProphecyCategory(category_))
			{
				// Questionnaires move on without waiting; other prophecies lock buttons and wait
				// one second first.
				on_end_battle_start_api();
			}
			else
			{
				GameSystem.button_controller.NextLayer();
				yield return new WaitForSeconds(1.0f);
				on_end_battle_start_api();
			}
		}
		
		private void ProdictionCodeErrorPopup(int flag)
		{
			// Retries the whole prediction request, including a fresh DeleteProphecyList.
			StartCoroutine(PridictApiData());
		}
		
		private void ProdictionErrorPopup(int flag)
		{
			// Clears the selected prophecy before changing scene, as the other exits do.
			GameSystem.fade_controller.BackOff(UI.FadeController.BackType.kBlack);
			AppGameData.temporary.select_prophecy_data = null;
			GameSystem.scene_manager.NextScene(11);
		}
		
		private void AnswerPopupClose()
		{
			// Resets all button flags, clears the backdrop, resets the friend list and hides the
			// popup, which also sends the Back event through OnDisable.
			GameSystem.button_controller.ResetButtonFlagAll();
			GameSystem.fade_controller.BackOff(UI.FadeController.BackType.kBlack);
			GameSystem.launcher.LauncherBlackActive(false);
			prophecy_friend_list_.FriendListViewReset();//予見ⅢUI初期化
			back_button_.gameObject.SetActive(false);
			popup_gold_.SetGoldActive(false);
			popup_button_.SetProphecyEndActive(false);
			gameObject.SetActive(false);
		}

		// PPチェック
		private bool ProphecyPpCheck()
		{
			// 必ず自信度のみPPを消費しない
			// アンケートビンゴもPPを消費しない
			if (ProphecyUtil.IsSpecialProphecyCategory(AppGameData.temporary.select_prophecy_data) ||
			    ProphecyUtil.IsQuestionnaireProphecyCategory(AppGameData.temporary.select_prophecy_data))
			{
				return true;
			}
			// 通常判定
			else if (GameSystem.user.parameter.pp >= answer_pp_cost_)
			{
				// Special and questionnaire categories need no PP; otherwise pp must reach
				// answer_pp_cost_, so with a cost of 10, pp 10 passes and pp 9 fails.
				return true;
			}
			else
			{
				return false;
			}
		}
		
		/// <summary>
		/// 予見のデータ更新
		/// </summary>
		private void ProphecyDataSet()
		{
			//フリーライドじゃない場合
			if (use_ride_ticket_ == false)
			{
				// Ticket answers use the friend's bet, so money is deducted only for plain bets.
				GameSystem.header.IncreaseMoneyNum(-popup_gold_.GetBetDrumNum());
			}
		}
		
		/// <summary>
		/// 予見Ⅲのタイトル画像ロード
		/// </summary>
		/// <returns></returns>
		private IEnumerator LoadTitle()
		{
			//ロゴ画像がnullの場合のみ
			if (header_title_.mainTexture == null)
			{
				//数字から画像名を取得しURL作成
				string sprite_name = string.Format ("title_{0:D2}.png", 5);

				// The format makes "title_05.png"; the file is only loaded when the title texture
				// is still empty.
				yield return GameSystem.instance.StartCoroutine(GameSystem.binder.LoadFile(GameSystem.instance, sprite_name));
				if (GameSystem.binder.load_files.ContainsKey(sprite_name))
				{
					// The texture starts at 0 by 0 and LoadImage resizes it to the file data; the
					// loaded bytes are then removed from the binder.
					Texture2D tex = new Texture2D(0, 0, TextureFormat.ARGB32, false);
					tex.LoadImage(GameSystem.binder.load_files[sprite_name]);
					tex.name = sprite_name;
					header_title_.mainTexture = tex;
					header_title_.MakePixelPerfect ();
					GameSystem.binder.RemoveFile(sprite_name);
				}

				//表示していると邪魔なので非表示にしておく
				gameObject.SetActive (false);
				// The popup is hidden and recentered only in this branch; deactivating it also
				// triggers OnDisable, which sends the Back event since manager_ is already set.
				gameObject.transform.localPosition = Vector3.zero;
			}
		}

		string GetJoinPresentText(List<API.SpecialQuestionPresent> join_present)
		{
			// Null and empty lists give an empty string, which PridictApiData treats as no popup.
			if (join_present == null)
			{
				return string.Empty;
			}

			if (join_present.Count <= 0)
			{
				return string.Empty;
			}

			// Names are joined with newlines, skipping null entries, so "A", null, "B" gives
			// "A\nB".
			string reward_name = string.Empty;
			foreach (API.SpecialQuestionPresent present in join_present)
			{
				if (present == null)
				{
					continue;
				}

				if (!string.IsNullOrEmpty(reward_name))
				{
					reward_name += "\n";
				}

				reward_name += present.rewardName;
			}
			
			return string.Format(GameTextBank.GameTextList.GetTable(
				manager_.TextBankSceneName,
				"PROPHECY_POP_JOIN_PRESENT").text, reward_name);
		}

		void OpenSelect(System.Action<bool> on_select)
		{
			// Both buttons are rewired on every call; the callback runs before the panel is
			// closed.
			select_root_.SetActive(true);
			
			select_ok_.SetDelegate(_ =>
			{
				on_select(true);
				CloseSelect();
			});

			select_no_.SetDelegate(_ =>
			{
				on_select(false);
				CloseSelect();
			});
		}

		void CloseSelect()
		{
			select_root_.SetActive(false);
		}

		private void Start()
		{
			// Delegates are set once when the object first starts.
			ButtonDelegateSet();
		}

		void ActiveBattleTicket(bool in_active)
		{
			// Shows or hides the battle ticket in the share layout.
			battle_ticket_obj_.SetActive(in_active);
		}
		
		private void OnDisable()
		{
			// Every deactivation after Initialize sends the Back event, and the Android back key
			// is unhooked in all cases.
			if (null != manager_)
			{
				manager_.scene_controller_.FsmEvent(Academy.Prophecy.ProphecyState.EventFlag.Back);
			}
			android_back_key_.SetSendMessageObject(null, "OnClick");
		}

		private void OnDestroy()
		{
			// Removes the black backdrop so it does not outlive the popup.
			GameSystem.fade_controller.BackOff(UI.FadeController.BackType.kBlack);
		}
	}
}

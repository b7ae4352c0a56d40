/*
 * Runs the scene as a chain of nested states. It first downloads the prediction answer data and a
 * text set, loads resources and effects, and then plays answer animations, hit or miss branches,
 * reward and level-up popups. It ends by posting completion and then either leaving for scene 11,
 * reloading, or going through a user info refresh to scene 12 or a transition animation. States
 * communicate through one shared field, the controller's next_state. Most OnEnter methods set it
 * to WAIT, other code sets NEXT, FINISH or SKIP, and OnProc polls it every frame. Network states
 * send in OnEnter and branch in RequestSuccess or RequestFailure.
 */
using FSM;
using Academy.ArcanaBattle;
using Academy.UI;
using CRI;

namespace Academy.Answer
{
	/// <summary>
	/// Owner of every nested state. onAwake registers this instance as owner, so each state reaches
	/// the scene controller through state_machine.owner.answer, and onStart begins at
	/// PredictionAnswerConnectionState.
	/// </summary>
	public class AnswerState : StateMachine<AnswerState>
	{
		/// <summary>
		/// Filled in onStart by casting GameSystem.scene_controller. Every state dereferences it,
		/// so the current scene controller must be an AnswerController before the first state runs.
		/// </summary>
		private AnswerController answer;

		/// <summary>
		/// イベントフラグ
		/// </summary>
		public enum EventFlag
		{
			/// <summary>
			/// Each OnProc reacts only to a subset of these values and ignores the rest, so a flag
			/// that a state does not check simply leaves that state waiting.
			/// </summary>
			FINISH,			// 完了
			TRUE,			// 正解
			FALSE,			// 不正解
			WAIT,			// 待機状態
			SKIP,			// スキップ
			NEXT,			// 次に進む
			NONE,			// no event yet

		}


		/// <summary>
		/// アウェイク関数
		/// </summary>
		protected override void onAwake()
		{
			// オーナーにこのスクリプトを登録
			SetOwner(this);
		}

		/// <summary>
		/// スタート関数
		/// </summary>
		protected override void onStart()
		{
			// アンサーコントローラー登録
			answer = GameSystem.scene_controller as AnswerController;

			// 初期ステート
			SetState<PredictionAnswerConnectionState>();
		}

		/// <summary>
		/// Forwards each frame to the current state's OnProc. This per-frame poll is how a flag
		/// written by a button, popup or production callback turns into a state change.
		/// </summary>
		protected override void onUpdate()
		{
			mainState.OnProc();
		}

		/// <summary>
		/// 最終予言完了通信ステート
		/// </summary>
		public class AnswerDoneConnectionState : StateModule
		{
			/// <summary>
			/// Shows the loading icon and posts the current prediction id. The result arrives later
			/// in RequestSuccess or RequestFailure, once the Request coroutine completes.
			/// </summary>
			public override void OnEnter()
			{
				GameSystem.scene_manager.ActiveLoadingIcon(true);

				API.AnswerDoneAPI.PostParam param = new API.AnswerDoneAPI.PostParam();
				// Reads the id from the prediction answer data stored by
				// PredictionAnswerConnectionState, so that data must still be present whenever
				// this state is entered.
				param.predictionId = AppGameData.temporary.prediction_answer_data.prediction.id;

				API.AnswerDoneAPI api = new API.AnswerDoneAPI(state_machine);
				api.SetPostParam(param);
				state_machine.StartCoroutine(Request<BaseAPIRequest, BaseAPIResponse>(api));
			}

			public override void OnExit()
			{
			}

			protected override void RequestSuccess(BaseAPIResponse in_response) {
				base.RequestSuccess(in_response);
				GameSystem.scene_manager.ActiveLoadingIcon(false);

				// The branches are tested in order: cancel flag, questionnaire category, hit, then
				// clan transition. For example, a cancelled answer that would also count as a hit
				// still goes to the answer count update.
				var l_controller = state_machine.owner.answer;

				if (l_controller.GetAnswerCancelFlag()) {
					l_controller.TemporaryResetData();
					state_machine.SetState<UpdateAnswerCountConnectionState>();
				} else if (l_controller.IsQuestionnaireProphecyCategory()) {
					l_controller.TemporaryResetData();
					state_machine.SetState<UpdateAnswerCountConnectionState>();
				}else if (l_controller.AnswerHitCheck()) {
					// セーブ開始
					Academy.ArcanaBattle.ArcanaBattleResume.BattleSave(BattleResumeState.Start);

					// The hit and transition branches save resume data and do not call
					// TemporaryResetData here; ArcanaBattleState and TransClanState call it
					// themselves once the user info refresh has handed control on.
					state_machine.SetState<MyRoomInfoConnectionState, ArcanaBattleState>();
				} else if (l_controller.TransClanCheck()) {
					// セーブ開始
					Academy.ArcanaBattle.ArcanaBattleResume.BattleSave(BattleResumeState.Start);

					state_machine.SetState<MyRoomInfoConnectionState, TransClanState>();
				} else {
					// Fallback when the answer is neither cancelled, a questionnaire, a hit nor a
					// transition. It is handled the same way as the first two branches.
					l_controller.TemporaryResetData();
					state_machine.SetState<UpdateAnswerCountConnectionState>();
				}
			}

			protected override void RequestFailure(BaseAPIResponse in_response) {
				base.RequestFailure(in_response);

				GameSystem.scene_manager.ActiveLoadingIcon(false);

				// Retry-or-leave callback, the same shape as in every connection state here. Code
				// -1 re-enters this state, whose OnEnter resends the request; any other code
				// leaves for scene 11.
				Academy.UI.ButtonTemplate.DelegateFlag func = (int in_code) => {
					if (in_code == -1) {
						state_machine.SetState<AnswerDoneConnectionState>();
					} else {
						GameSystem.scene_manager.NextScene(11);
					}
				};

				API.ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, func);
			}
		}

		/// <summary>
		/// 演出ステート
		/// </summary>
		public class ProductionState : StateModule
		{
			/// <summary>
			/// Starts the opening production and shows the answer panel, the list and the skip
			/// button. next_state is reset to WAIT first, so only a FINISH or SKIP written after
			/// entry ends this state.
			/// </summary>
			public override void OnEnter()
			{
				state_machine.owner.answer.answer_manager.answer_production.AnswerProductionStart();

				state_machine.owner.answer.next_state = EventFlag.WAIT;

				state_machine.owner.answer.answer_manager.question_panel.AnswerPanelActiveSet(true);
				state_machine.owner.answer.answer_manager.question_panel.AnswerPanelJyanActiveSet(true);
				state_machine.owner.answer.answer_manager.AnswerListActive(true);

				state_machine.owner.answer.answer_manager.SkipStateButtonActive(true);
			}

			public override void OnProc()
			{
				// The natural end (FINISH) and the skip button (SKIP) both lead to the list view,
				// and OnExit stops the production in either case.
				if (state_machine.owner.answer.next_state == EventFlag.FINISH ||
					state_machine.owner.answer.next_state == EventFlag.SKIP) {
					state_machine.owner.SetState<AnswerListViewState>();
				}
			}

			/// <summary>
			/// The skip button is switched on only here and in AnswerListRouletteState, and each of
			/// those states turns it off on exit.
			/// </summary>
			public override void OnExit()
			{
				state_machine.owner.answer.answer_manager.answer_production.AnswerProductionExit();
				state_machine.owner.answer.answer_manager.SkipStateButtonActive(false);
			}
		}

		/// <summary>
		/// 回答リスト表示ステート
		/// </summary>
		public class AnswerListViewState : StateModule
		{
			/// <summary>
			/// Shows the next button that ends this state. On NEXT the state picks the roulette for
			/// a normal answer, or a cancel or questionnaire effect when the cancel flag is set.
			/// </summary>
			public override void OnEnter()
			{
				state_machine.owner.answer.next_state = EventFlag.WAIT;

				state_machine.owner.answer.answer_manager.question_panel.AnswerPanelActiveSet(true);
				state_machine.owner.answer.answer_manager.NextStateButtonActive(true);
				state_machine.owner.answer.answer_manager.question_panel.JyanSlideInAnima();
				AtomAudioPlayer.PlayBGM("BGM_ANSWER", true);
			}

			public override void OnProc()
			{
				if (state_machine.owner.answer.next_state == EventFlag.NEXT)
				{
					// Without the cancel flag the roulette runs even for a questionnaire
					// prediction; the questionnaire category is only checked once the cancel flag
					// is set.
					if(!state_machine.owner.answer.GetAnswerCancelFlag()) {
						state_machine.owner.SetState<AnswerListRouletteState>();
					} else {
						if(state_machine.owner.answer.IsQuestionnaireProphecyCategory()){
							state_machine.owner.SetState<AnswerQuestionnaireState>();
						} else {
							state_machine.owner.SetState<AnswerCancelState>();
						}
					}
				}
			}

			public override void OnExit()
			{
			}
		}

		/// <summary>
		/// 回答キャンセルステート
		/// </summary>
		public class AnswerCancelState : StateModule
		{
			/// <summary>
			/// Hides the jyan panel and the next button while the cancel effect plays. NEXT has to
			/// be written by code outside this state before it moves on to AnswerJyanTextState.
			/// </summary>
			public override void OnEnter()
			{
				UnityEngine.Debug.LogWarning("" + "AnswerCancelState OnEnter");

				state_machine.owner.answer.next_state = EventFlag.WAIT;

				state_machine.owner.answer.answer_manager.question_panel.AnswerPanelJyanActiveSet(false);
				state_machine.owner.answer.answer_manager.NextStateButtonActive(false);

				state_machine.owner.answer.answer_manager.answer_production.AnswerCancelEffect();
			}

			public override void OnProc()
			{
				if (state_machine.owner.answer.next_state == EventFlag.NEXT)
				{
					state_machine.owner.SetState<AnswerJyanTextState>();
				}
			}

			public override void OnExit()
			{
				state_machine.owner.answer.answer_manager.NextStateButtonActive(false);
			}

		}

		/// <summary>
		/// アンケート予言演出ステート
		/// </summary>
		public class AnswerQuestionnaireState : StateModule
		{
			/// <summary>
			/// Follows the same flow as AnswerCancelState but plays the questionnaire effect. Both
			/// skip the roulette and the hit check, and AnswerJyanTextState then routes them to
			/// AnswerResetState as long as the cancel flag is still set.
			/// </summary>
			public override void OnEnter()
			{
				UnityEngine.Debug.LogWarning("" + "AnswerQuestionnaireState OnEnter");

				state_machine.owner.answer.next_state = EventFlag.WAIT;

				state_machine.owner.answer.answer_manager.question_panel.AnswerPanelJyanActiveSet(false);
				state_machine.owner.answer.answer_manager.NextStateButtonActive(false);

				state_machine.owner.answer.answer_manager.answer_production.AnswerQuestionnaireEffect();
			}
			
			public override void OnProc()
			{
				if (state_machine.owner.answer.next_state == EventFlag.NEXT)
				{
					state_machine.owner.SetState<AnswerJyanTextState>();
				}
			}
			
			public override void OnExit()
			{
				state_machine.owner.answer.answer_manager.NextStateButtonActive(false);
			}
			
		}

		/// <summary>
		/// 回答リストルーレットステート
		/// </summary>
		public class AnswerListRouletteState : StateModule
		{
			/// <summary>
			/// Starts the flash roulette. Unlike ProductionState it handles FINISH and SKIP
			/// separately, because a skip must call AnswerFlashSkipExit to end the flash before the
			/// hit check starts.
			/// </summary>
			public override void OnEnter()
			{
				state_machine.owner.answer.next_state = EventFlag.WAIT;

				state_machine.owner.answer.answer_manager.question_panel.AnswerPanelJyanActiveSet(false);
				state_machine.owner.answer.answer_manager.answer_production.AnswerFlashStart();
				state_machine.owner.answer.answer_manager.NextStateButtonActive(false);
				state_machine.owner.answer.answer_manager.SkipStateButtonActive(true);
			}

			public override void OnProc()
			{
				if (state_machine.owner.answer.next_state == EventFlag.FINISH)
				{
					state_machine.owner.SetState<AnswerHitCheckState>();
				} else if (state_machine.owner.answer.next_state == EventFlag.SKIP) {
					state_machine.owner.answer.answer_manager.answer_production.AnswerFlashSkipExit();
					state_machine.owner.SetState<AnswerHitCheckState>();
				}
			}

			public override void OnExit()
			{
				state_machine.owner.answer.answer_manager.SkipStateButtonActive(false);
			}
		}


		/// <summary>
		/// 回答的中判定ステート
		/// </summary>
		public class AnswerHitCheckState : StateModule
		{
			/// <summary>
			/// Turns AnswerHitCheck into a TRUE or FALSE flag during OnEnter, so the first OnProc
			/// call already moves on. The WAIT written just before is overwritten immediately.
			/// </summary>
			public override void OnEnter()
			{
				
				state_machine.owner.answer.next_state = EventFlag.WAIT;
				
				if(state_machine.owner.answer.AnswerHitCheck()) {
					state_machine.owner.answer.next_state = EventFlag.TRUE;
				} else {
					state_machine.owner.answer.next_state = EventFlag.FALSE;
				}
			}

			public override void OnProc()
			{
				if (state_machine.owner.answer.next_state == EventFlag.TRUE)
				{
					state_machine.owner.SetState<AnswerHitTrueState>();
				} else if(state_machine.owner.answer.next_state == EventFlag.FALSE) {
					state_machine.owner.SetState<AnswerHitFalseState>();
				}
			}
			
			public override void OnExit()
			{
			}

		}

		/// <summary>
		/// 回答的中ステート
		/// </summary>
		public class AnswerHitTrueState : StateModule
		{
			/// <summary>
			/// Plays the hit effect and then waits for NEXT or for the production to report that no
			/// effect is running.
			/// </summary>
			public override void OnEnter()
			{
				state_machine.owner.answer.next_state = EventFlag.WAIT;

				state_machine.owner.answer.answer_manager.answer_production.AnswerHitEffectStart();

			}

			public override void OnProc()
			{
				// エフェクトが無いときの処置
				if (state_machine.owner.answer.next_state == EventFlag.NEXT
				   || state_machine.owner.answer.answer_manager.answer_production.IsStateNonEffect()) {
					// Every hit passes through AnswerFreeRideCheckState before the hit wait state,
					// whether or not any free ride friends exist.
					state_machine.owner.SetState<AnswerFreeRideCheckState>();
				}
			}

			public override void OnExit()
			{
			}

		}

		/// <summary>
		/// 回答的中お待ちステート
		/// </summary>
		public class AnswerHitTrueWaitState : StateModule
		{
			/// <summary>
			/// Enables the friend list, the friend button and the next button. OnExit disables the
			/// friend controls again, fades the avatar in and turns the black back fade on before
			/// the odds result.
			/// </summary>
			public override void OnEnter()
			{
				// 上段ボタン活性化
				state_machine.owner.answer.answer_manager.SetFriendListTouchable(true);
				state_machine.owner.answer.answer_manager.SetFriendButtonActive(true);
				state_machine.owner.answer.answer_manager.NextStateButtonActive(true);

			}

			public override void OnProc()
			{
				if (state_machine.owner.answer.next_state == EventFlag.NEXT)
				{
					state_machine.owner.SetState<AnswerOddsResultState>();
				}
			}

			public override void OnExit()
			{
				// 上段ボタン非活性化
				state_machine.owner.answer.answer_manager.SetFriendListTouchable(false);
				state_machine.owner.answer.answer_manager.SetFriendButtonActive(false);
				state_machine.owner.answer.answer_manager.answer_production.AvaterFadeIn();
				GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 8, 0.7f);
				
			}
		}

		/// <summary>
		/// 回答外れステート
		/// </summary>
		public class AnswerHitFalseState : StateModule
		{
			/// <summary>
			/// Miss counterpart of AnswerHitTrueState. It plays the miss effect and advances on
			/// NEXT or when no effect is present, but it goes to the miss wait state without any
			/// free ride check.
			/// </summary>
			public override void OnEnter()
			{
				state_machine.owner.answer.next_state = EventFlag.WAIT;

				state_machine.owner.answer.answer_manager.answer_production.AnswerMissEffectStart();

			}
			
			public override void OnProc()
			{
				if (state_machine.owner.answer.next_state == EventFlag.NEXT
				   || state_machine.owner.answer.answer_manager.answer_production.IsStateNonEffect()) {
					state_machine.owner.SetState<AnswerHitFalseWaitState>();
				}
			}

			public override void OnExit()
			{
			}
		}

		/// <summary>
		/// 回答外れお待ちステート
		/// </summary>
		public class AnswerHitFalseWaitState : StateModule
		{
			/// <summary>
			/// Unlike the hit wait state, it does not switch the next button on at entry. It only
			/// switches it off on exit, together with the friend controls.
			/// </summary>
			public override void OnEnter()
			{
				// 上段ボタン活性化
				state_machine.owner.answer.answer_manager.SetFriendListTouchable(true);
				state_machine.owner.answer.answer_manager.SetFriendButtonActive(true);
				
			}
			
			public override void OnProc()
			{
				if (state_machine.owner.answer.next_state == EventFlag.NEXT)
				{
					state_machine.owner.SetState<AnswerHitFalseAvaterState>();
				}
			}
			
			public override void OnExit()
			{
				// 上段ボタン非活性化
				state_machine.owner.answer.answer_manager.SetFriendListTouchable(false);
				state_machine.owner.answer.answer_manager.SetFriendButtonActive(false);
				state_machine.owner.answer.answer_manager.answer_production.AvaterFadeIn();
				GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 8, 0.7f);
				state_machine.owner.answer.answer_manager.NextStateButtonActive(false);

			}
		}

		/// <summary>
		/// 回答外れアバターステート
		/// </summary>
		public class AnswerHitFalseAvaterState : StateModule
		{
			/// <summary>
			/// Writes FINISH itself in OnEnter, so its first OnProc moves straight to
			/// AnswerPlayerResultState. Misses therefore never reach the odds result or the reward
			/// popup.
			/// </summary>
			public override void OnEnter()
			{
				state_machine.owner.answer.next_state = EventFlag.FINISH;
			}
			
			public override void OnProc()
			{
				if (state_machine.owner.answer.next_state == EventFlag.FINISH)
				{
					state_machine.owner.SetState<AnswerPlayerResultState> ();
				}
			}
			
			public override void OnExit()
			{
				state_machine.owner.answer.answer_manager.NextStateButtonActive(false);
			}
		}

		/// <summary>
		/// オッズ結果ステート
		/// </summary>
		public class AnswerOddsResultState : StateModule
		{
			/// <summary>
			/// Entered only from AnswerHitTrueWaitState, so only hits reach the odds result and the
			/// reward popup. It pushes a button layer, swaps the congratulation effect for the
			/// just-effect depth, starts the odds display from the prediction data, and only then
			/// resets next_state.
			/// </summary>
			public override void OnEnter()
			{
				GameSystem.button_controller.NextLayer();

				state_machine.owner.answer.answer_manager.NextStateButtonActive(false);

				//エフェクト
				state_machine.owner.answer.answer_manager.answer_production.CongratulationEffectDisable();
				state_machine.owner.answer.answer_manager.answer_production.SetJustEffectDepth();

				state_machine.owner.answer.answer_manager.AnswerOddsResultStart(AppGameData.temporary.prediction_answer_data);

				state_machine.owner.answer.next_state = EventFlag.WAIT;
			}

			public override void OnProc()
			{
				if (state_machine.owner.answer.next_state == EventFlag.NEXT)
				{
					state_machine.owner.SetState<AnswerPopupCorrectPresentState> ();
				}
			}

			/// <summary>
			/// Hides the next and detail buttons, the confetti effect and the odds view, so none of
			/// them stay on screen behind the reward popup.
			/// </summary>
			public override void OnExit()
			{
				state_machine.owner.answer.answer_manager.NextStateButtonActive(false);
				state_machine.owner.answer.answer_manager.DetailButtonActive(false);
				//エフェクト削除
				state_machine.owner.answer.answer_manager.answer_production.ConfettiEffectDisable();

				state_machine.owner.answer.answer_manager.odds_result.AnswerOddsDesable();
			}

		}

		/// <summary>
		/// 報酬ステート
		/// </summary>
		public class AnswerPopupCorrectPresentState : StateModule
		{

			/// <summary>
			/// Builds reward text only when correctPresent holds at least one item. Empty text
			/// covers null data, a missing list, an empty list, or GetCorrectPresentText returning
			/// empty; in that case NEXT is set at once and the state is passed through on its first
			/// OnProc.
			/// </summary>
			public override void OnEnter()
			{
				UnityEngine.Debug.LogWarning("" + "AnswerPopupCorrectPresentState OnEnter");

				var l_correct_text = string.Empty;
				
				if (AppGameData.temporary.prediction_answer_data != null && 
				    AppGameData.temporary.prediction_answer_data.correctPresent != null && 
				    AppGameData.temporary.prediction_answer_data.correctPresent.Count > 0)
				{
					l_correct_text = state_machine.owner.answer.answer_manager.GetCorrectPresentText(
						AppGameData.temporary.prediction_answer_data.correctPresent);

				}

				if (string.IsNullOrEmpty (l_correct_text))
				{
					state_machine.owner.answer.next_state = EventFlag.NEXT;

				} else {
					
					state_machine.owner.answer.next_state = EventFlag.WAIT;

					// In the non-empty case, this OK callback is the only thing that sets NEXT.
					// Its int argument is ignored.
					var l_func = new ButtonTemplate.DelegateFlag((int in_flag) =>
					                                             {
						state_machine.owner.answer.next_state = EventFlag.NEXT;
					});

					GameSystem.popup_manager.SetPopup(0, new UnityEngine.Vector2(600.0f, 350.0f), use_ok:true, use_cancel:false, text:l_correct_text, ok_method:l_func, ok_button_text:true, panel_depth:400);
				}
			}
			
			public override void OnProc()
			{
				if (state_machine.owner.answer.next_state == EventFlag.NEXT)
				{
					state_machine.owner.SetState<AnswerPlayerResultState>();
				}
			}
			
			public override void OnExit()
			{
			}
		}

		/// <summary>
		/// 予言者経験値獲得ステート
		/// </summary>
		public class AnswerPlayerResultState : StateModule
		{
			/// <summary>
			/// Level-up result from the player result panel. OnProc uses it to choose the level-up
			/// popup, and OnExit uses it to decide whether to close the panel.
			/// </summary>
			private bool displayable_levelup_; //レベルアップの状態
			/// <summary>
			/// True when the user's current level is already the maximum. In that case no
			/// experience display is started and the state jumps to AnswerJyanTextState.
			/// </summary>
			private bool counter_stop_level_;  //レベルがマックスかどうか

			/// <summary>
			/// Entry has three outcomes: max level goes to AnswerJyanTextState, resume data goes to
			/// ResumeAnswerPopupState, and otherwise PlayerResultStart runs and the state waits for
			/// NEXT. For example, at max level with isResume true, the max-level branch wins and no
			/// resume popup is shown.
			/// </summary>
			public override void OnEnter()
			{
				AnswerState l_state = state_machine.owner;
				AnswerPlayerResult l_player_result = l_state.answer.answer_manager.player_result;

				//挑戦者が現在のレベルの時にマックスかどうか
				counter_stop_level_ = GameSystem.user.IsMaxLevel(GameSystem.user.parameter.level);

				displayable_levelup_ = l_player_result.UserLevelUpCheck();

				if(counter_stop_level_)
				{
					state_machine.owner.SetState<AnswerJyanTextState>();
				}
				else
				{
					if(AppGameData.temporary.prediction_answer_data.isResume)
					{
						state_machine.SetState<ResumeAnswerPopupState>();
					}
					else
					{
						l_player_result.PlayerResultStart();
						l_state.answer.next_state = EventFlag.WAIT;
					}
				}

				//再代入
				displayable_levelup_ = l_player_result.UserLevelUpCheck();

			}

			public override void OnProc()
			{
				if (state_machine.owner.answer.next_state == EventFlag.NEXT)
				{
					// With a level-up the result panel and the black fade stay up for the level-up
					// popup; otherwise OnExit closes them.
					if (displayable_levelup_)
					{
						state_machine.owner.SetState<AnswerPlayerLevelUpState>();
					}
					else
					{
						state_machine.owner.SetState<AnswerJyanTextState>();
					}
				}
			}

			public override void OnExit()
			{
				// レジュームで不正解の場合はまだ解放しないため
				if(AppGameData.temporary.prediction_answer_data.isResume)
				{
					return;
				}

				// Only without a pending level-up are the next button, the result panel and the
				// black fade closed here. When a level-up follows, AnswerPlayerLevelUpState or
				// AnswerPlayerNewSkillState closes them later.
				AnswerState l_state = state_machine.owner;
				if (!displayable_levelup_)
				{
					l_state.answer.answer_manager.NextStateButtonActive(false);
					l_state.answer.answer_manager.player_result.SetActive(false);
					GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
				}
			}
			
		}

		/// <summary>
		/// 予言者レベルアップステート
		/// </summary>
		public class AnswerPlayerLevelUpState : StateModule
		{
			/// <summary>
			/// Shows the USER_LEVELUP_TEXT_01 text with the amethyst amount passed as format
			/// argument 0, over a black fade. The popup's OK button writes NEXT through
			/// PopupNextButton.
			/// </summary>
			public override void OnEnter()
			{
				UnityEngine.Debug.LogWarning("" + "AnswerPlayerLevelUpState OnEnter");

				state_machine.owner.answer.answer_manager.NextStateButtonActive(false);

				state_machine.owner.answer.next_state = EventFlag.WAIT;

				
				var l_amethyst   = AppGameData.temporary.prediction_answer_data.prediction.user_info.getAmethyst;

				var level_up_description_text = GameTextBank.GameTextList.GetTable("AnswerOn", "USER_LEVELUP_TEXT_01").text;
				var l_description = string.Format(level_up_description_text, l_amethyst);

				GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 299, 0.7f);
				GameSystem.popup_manager.SetPopup(0, new UnityEngine.Vector2(600.0f, 400.0f), use_ok:true, use_cancel:false, text:l_description, ok_method:PopupNextButton, ok_button_text:true, panel_depth:300);
			}

			public override void OnProc()
			{
				if (state_machine.owner.answer.next_state == EventFlag.NEXT)
				{
					// UserNewSkillCheck is asked again in OnExit. Both answers must agree so that
					// the panel stays open exactly when the new skill state follows.
					if(state_machine.owner.answer.answer_manager.player_result.UserNewSkillCheck())
					{
						state_machine.owner.SetState<AnswerPlayerNewSkillState>();
					}
					else
					{
						state_machine.owner.SetState<AnswerJyanTextState>();
					}
				}
			}

			public override void OnExit()
			{
				AnswerState l_state = state_machine.owner;
				if (!l_state.answer.answer_manager.player_result.UserNewSkillCheck())
				{
					l_state.answer.answer_manager.NextStateButtonActive(false);
					l_state.answer.answer_manager.player_result.SetActive(false);
					GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
				}
			}

			/// <summary>
			/// OK callback of the level-up popup. It sets NEXT whatever flag value it receives.
			/// </summary>
			private void PopupNextButton(int flag)
			{
				state_machine.owner.answer.next_state = EventFlag.NEXT;
			}

		}

		/// <summary>
		/// 予言者スキル獲得ステート
		/// </summary>
		public class AnswerPlayerNewSkillState : StateModule
		{

			/// <summary>
			/// Skills still to be shown. Each entry shows the first item and removes it, the state
			/// re-enters itself while items remain, and the list is reloaded from GetNewSkillData
			/// only when it is empty on entry.
			/// </summary>
			private System.Collections.Generic.List<Skill.SkillData> skill_data = new System.Collections.Generic.List<Skill.SkillData>();

			public override void OnEnter()
			{
				UnityEngine.Debug.LogWarning("" + "AnswerPlayerNewSkillState OnEnter");

				state_machine.owner.answer.answer_manager.NextStateButtonActive(false);

				state_machine.owner.answer.next_state = EventFlag.WAIT;

				// Entry reads skill_data[0] unconditionally, so GetNewSkillData must return at
				// least one skill whenever this state is entered with an empty list.
				if (skill_data.Count == 0)
				{
					skill_data = state_machine.owner.answer.answer_manager.player_result.GetNewSkillData();
				}

				var level_up_skill_description_text = GameTextBank.GameTextList.GetTable("AnswerOn", "USER_LEVELUP_TEXT_02").text;
				// Appends the skill name and the description, each wrapped in a hex colour tag and
				// closed with [-], to the localized header text.
				var l_description = string.Format(level_up_skill_description_text + "\n\n\n[0000ff]{0}[-]\n\n[000000]{1}[-]", skill_data[0].name, skill_data[0].description);

				GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 299, 0.7f);
				GameSystem.popup_manager.SetPopup(0, new UnityEngine.Vector2(600.0f, 400.0f), true, false, l_description, null, null, null, true, 300, PopupNextButton, UnityEngine.Color.white);

				// The item is removed only after the popup text is built, so Count then means
				// skills not yet shown. With two new skills, the first pass shows A and leaves
				// one, so OnProc re-enters; the second shows B and leaves zero, so OnProc goes to
				// AnswerJyanTextState and OnExit closes the panel.
				skill_data.Remove(skill_data[0]);
				
			}

			public override void OnProc()
			{
				if (state_machine.owner.answer.next_state == EventFlag.NEXT)
				{
					if(skill_data.Count == 0)
					{
						state_machine.owner.SetState<AnswerJyanTextState>();
					}
					else
					{
						state_machine.owner.SetState<AnswerPlayerNewSkillState>();
					}
				}
			}

			public override void OnExit()
			{
				if(skill_data.Count == 0)
				{
					state_machine.owner.answer.answer_manager.NextStateButtonActive(false);
					state_machine.owner.answer.answer_manager.player_result.SetActive(false);
					GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
				}
			}

			private void PopupNextButton(int flag)
			{
				state_machine.owner.answer.next_state = EventFlag.NEXT;
			}
			
		}

		/// <summary>
		/// じゃん文演出ステート
		/// </summary>
		public class AnswerJyanTextState : StateModule
		{
			/// <summary>
			/// Resets the production, opens the answer comment popup and waits. NEXT then routes
			/// with the same priority order as AnswerDoneConnectionState's success handler: cancel,
			/// questionnaire, hit, clan transition, and otherwise reset.
			/// </summary>
			public override void OnEnter()
			{
				state_machine.owner.answer.answer_manager.answer_production.ProductionReset();

				state_machine.owner.answer.AnswerCommentPopup ();

				state_machine.owner.answer.next_state = EventFlag.WAIT;
			}

			public override void OnProc()
			{
				if (state_machine.owner.answer.next_state == EventFlag.NEXT)
				{	
					if(state_machine.owner.answer.GetAnswerCancelFlag()) {
						
						state_machine.owner.SetState<AnswerResetState>();
						
					} else if(state_machine.owner.answer.IsQuestionnaireProphecyCategory()) {
						
						state_machine.owner.SetState<AnswerResetState>();
						
					} else if(state_machine.owner.answer.AnswerHitCheck()) {
						//回答的中

						state_machine.owner.SetState<ReviewState>();
						
					} else if(state_machine.owner.answer.TransClanCheck()) {

						// A clan transition skips ReviewState and goes straight to the battle
						// start request; a hit shows ReviewState first.
						state_machine.owner.SetState<BattleStartConnectionState>();

					} else {
						
						state_machine.owner.SetState<AnswerResetState>();

					}
				}
			}
			
			public override void OnExit()
			{

			}

		}

		/// <summary>
		/// 見直し演出ステート
		/// </summary>
		public class ReviewState : StateModule
		{
			
			/// <summary>
			/// Shows the review popup, the prophecy effect and the battle lighting, and replaces
			/// the jingle with the lighting sound. On the hit path, ArcanaBattleState later stops
			/// that sound with LightingSeStop.
			/// </summary>
			public override void OnEnter()
			{
				UnityEngine.Debug.LogWarning("" + "ReviewState OnEnter");

				state_machine.owner.answer.answer_manager.NextStateButtonActive (false);
				state_machine.owner.answer.answer_manager.answer_production.ReviewJyanPopupSetActive (true);
				state_machine.owner.answer.prophecy_effect_object.SetActive (true);
				state_machine.owner.answer.BattleLightEffectSet();
				state_machine.owner.answer.answer_manager.answer_production.JingleSeStop();
				state_machine.owner.answer.LightingSePlay();

				state_machine.owner.answer.next_state = EventFlag.WAIT;
			}

			public override void OnProc()
			{
				if (state_machine.owner.answer.next_state == EventFlag.NEXT)
				{
					state_machine.owner.SetState<BattleStartConnectionState>();
				}
			}

			public override void OnExit()
			{
				state_machine.owner.answer.answer_manager.NextStateButtonActive(false);
				state_machine.owner.answer.answer_manager.answer_production.ReviewJyanPopupSetActive(false);
			}
		}

		/// <summary>
		/// 回答的中ライティングステート
		/// </summary>
		public class ArcanaBattleLightingState : StateModule
		{

			/// <summary>
			/// Seconds to wait before switching to the black-and-white jyan popup.
			/// </summary>
			private const float Wait = 2.0f;
			/// <summary>
			/// Accumulated frame time. It is reset to zero just before leaving, so the next wait
			/// starts from zero.
			/// </summary>
			private float time_count_;

			public override void OnEnter()
			{
				UnityEngine.Debug.LogWarning("" + "ArcanaBattleLightingState OnEnter");

				state_machine.owner.answer.prophecy_effect_object.SetActive (true);

				state_machine.owner.answer.BattleLightEffectSet();

				state_machine.owner.answer.answer_manager.answer_production.JingleSeStop();
				state_machine.owner.answer.LightingSePlay();

				state_machine.owner.answer.next_state = EventFlag.WAIT;
			}

			/// <summary>
			/// Timer-driven and ignores next_state. At 60 fps about 0.0167 s is added per frame, so
			/// roughly 120 frames pass before the switch to ArcanaBattleJyanPopupState.
			/// </summary>
			public override void OnProc()
			{
				if(time_count_ < Wait) {
					time_count_ += UnityEngine.Time.deltaTime;
					return;
				}

				time_count_ = 0.0f;

				state_machine.owner.SetState<ArcanaBattleJyanPopupState>();
			}

			public override void OnExit()
			{
			}
		}

		/// <summary>
		/// 回答的中白黒のじゃん文表示ステート
		/// </summary>
		public class ArcanaBattleJyanPopupState : StateModule
		{
			/// <summary>
			/// BattleJyanPopupSetActive returns a coroutine, which runs on the state machine. NEXT
			/// must be written elsewhere before the battle start request is sent.
			/// </summary>
			public override void OnEnter()
			{
				UnityEngine.Debug.LogWarning("" + "ArcanaBattleJyanPopupState OnEnter");

				state_machine.StartCoroutine (state_machine.owner.answer.answer_manager.answer_production.BattleJyanPopupSetActive (true));

				state_machine.owner.answer.next_state = EventFlag.WAIT;

			}

			public override void OnProc()
			{
				if (state_machine.owner.answer.next_state == EventFlag.NEXT)
				{
					state_machine.owner.SetState<BattleStartConnectionState>();
				}
			}
			
			public override void OnExit()
			{
			}

		}

		/// <summary>
		/// 回答的中演出ステート
		/// </summary>
		public class ArcanaBattleState : StateModule
		{

			/// <summary>
			/// Reached through MyRoomInfoConnectionState after a hit. It sets the scene id to 11,
			/// resets temporary data, stops the lighting sound and the effects, and then requests
			/// scene 12.
			/// </summary>
			public override void OnEnter()
			{
				GameSystem.scene_manager.current_scene_id = 11;
				state_machine.owner.answer.TemporaryResetData();
				state_machine.owner.answer.LightingSeStop();
				state_machine.owner.answer.answer_manager.DespownCreateEffect();
				state_machine.owner.answer.answer_manager.answer_production.AvaterDestory();

				// 正解の場合、女王舞踏会に向かう
				GameSystem.scene_manager.NextScene(12);
				state_machine.owner.answer.next_state = EventFlag.WAIT;
			}

			public override void OnProc()
			{
				// Waits while the arcana manager is loading enemy data. After that, every frame
				// calls BackOff on the black fade.
				if (GameSystem.arcana_manager.is_enemy_data_loading) {
					return;
				}

				// 白黒を解除
				GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
			}
			
			public override void OnExit()
			{

			}
			
		}

		/// <summary>
		/// 変わっていく演出ステート
		/// </summary>
		public class TransClanState : StateModule
		{
			/// <summary>
			/// Stops the jingle, resets temporary data, hides the answer panel and starts the
			/// transition animation. OnProc is empty, so this state contains no transition out.
			/// </summary>
			public override void OnEnter()
			{
				UnityEngine.Debug.LogWarning("" + "TransClanState OnEnter");

				state_machine.owner.answer.answer_manager.answer_production.JingleSeStop();

				state_machine.owner.answer.TemporaryResetData ();

				state_machine.owner.answer.answer_manager.question_panel.AnswerPanelActiveSet (false);
				state_machine.owner.answer.answer_manager.trans_production.TransAnimaStart ();
				state_machine.owner.answer.next_state = EventFlag.WAIT;

			}
			
			public override void OnProc()
			{

			}
			
			public override void OnExit()
			{
			}
			
		}

		/// <summary>
		/// リセットステート
		/// </summary>
		public class AnswerResetState : StateModule
		{
			/// <summary>
			/// Pass-through state. It stops the jingle, writes FINISH and switches to
			/// AnswerDoneConnectionState during OnEnter, and it has no OnProc override.
			/// </summary>
			public override void OnEnter()
			{
				state_machine.owner.answer.answer_manager.answer_production.JingleSeStop();

				state_machine.owner.answer.next_state = EventFlag.FINISH;

				state_machine.owner.SetState<AnswerDoneConnectionState>();
			}
			
			public override void OnExit()
			{

			}

		}
		
		/// <summary>
		/// Posts a battle start for the current prediction. After success, when TransClanCheck
		/// holds, it waits for TransClanLoad before posting the answer done request.
		/// </summary>
		public class BattleStartConnectionState : StateModule
		{
			public override void OnEnter()
			{
				GameSystem.scene_manager.ActiveLoadingIcon(true);

				API.BattleStartPost param = new API.BattleStartPost();
				param.predictId = AppGameData.temporary.prediction_answer_data.prediction.id;
				param.storyId = -1;     // 無指定
				param.escape = -1;      // 無指定
				param.battleId = -1;    // 無指定
				param.bigArcanaEscapeFlag = 1;	// フラグON

				API.BattleStartAPI api = new API.BattleStartAPI(state_machine);
				api.SetPostParam(param);
				state_machine.StartCoroutine(Request<API.BattleStartPost, API.BattleStartData>(api));
			}
			
			public override void OnExit()
			{
				
			}
			
			protected override void RequestSuccess(BaseAPIResponse in_response) {				
				base.RequestSuccess(in_response);
				GameSystem.scene_manager.ActiveLoadingIcon(false);

				// The answer done request is sent only from TransClasnLoad's completion callback,
				// so any required load has finished first.
				state_machine.StartCoroutine(
					TransClasnLoad(() =>
					{
						state_machine.SetState<AnswerDoneConnectionState>();
					})
				);
			}
			
			protected override void RequestFailure(BaseAPIResponse in_response) {				
				base.RequestFailure(in_response);
				
				GameSystem.scene_manager.ActiveLoadingIcon(false);
				
				Academy.UI.ButtonTemplate.DelegateFlag func = (int in_code) => {
					if (in_code == -1) {
						// Code -1 resends the battle start request; any other code leaves for
						// scene 11.
						state_machine.SetState<BattleStartConnectionState>();
					} else {
						GameSystem.scene_manager.NextScene(11);
					}
				};
				
				API.ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, func);
			}

			/// <summary>
			/// Runs TransClanLoad to completion only for a clan transition and then calls in_end.
			/// For a hit, in_end runs immediately when StartCoroutine first steps this coroutine.
			/// </summary>
			private System.Collections.IEnumerator TransClasnLoad(System.Action in_end) {
				
				var l_controller = state_machine.owner.answer;
				
				if(l_controller.TransClanCheck()) {
					// ワールドのロードなので、非同期ではなく同期で行う
					yield return state_machine.StartCoroutine(l_controller.TransClanLoad());
				}
				
				in_end();
				yield return 0;
			}

		}
		
		/// <summary>
		/// 初期化ステート
		/// </summary>
		public class InitializeState : StateModule
		{
			/// <summary>
			/// Entered after the jan text arrives. It initializes the controller and loads the
			/// answer effects; details are set and ProductionState started only in the load
			/// callback, so the production cannot begin before the effects exist.
			/// </summary>
			public override void OnEnter()
			{
				GameSystem.scene_manager.SetLoadingText();
				GameSystem.scene_manager.ActiveLoadingIcon(true);

				var l_controller = state_machine.owner.answer;

				l_controller.Initialize();
				
				state_machine.StartCoroutine(l_controller.answer_manager.LoadAnswerEffect(()=>
				{					
					l_controller.answer_manager.SetDetail(AppGameData.temporary.prediction_answer_data);
					GameSystem.scene_manager.ActiveLoadingIcon(false);
					state_machine.owner.SetState<ProductionState>();
				}));
				
			}
			
			public override void OnExit()
			{

			}

		}

		/// <summary>
		/// リソースロードステート
		/// </summary>
		public class LoadResourceState : StateModule
		{
			/// <summary>
			/// When load_atlas_flag is already set, it moves straight to
			/// PredictionJanTextConnectionState without loading. Otherwise it stops the BGM and
			/// starts LoadResource with NextState as its completion callback.
			/// </summary>
			public override void OnEnter()
			{
				//もし既にロードしている場合はロード終了
				if(state_machine.owner.answer.load_atlas_flag) {

					NextState();

				} else {

					AtomAudioPlayer.StopBGM();


					state_machine.owner.answer.next_state = EventFlag.WAIT;
					state_machine.StartCoroutine(ResourceCoroutine());

				}

			}
			
			public override void OnExit()
			{
				
			}

			/// <summary>
			/// Wrapper coroutine. The state change comes from LoadResource's callback, not from
			/// anything after the yield.
			/// </summary>
			private System.Collections.IEnumerator ResourceCoroutine() {
				
				var l_controller = state_machine.owner.answer;
				
				yield return state_machine.StartCoroutine(l_controller.LoadResource(NextState));

			}

			/// <summary>
			/// Both paths through OnEnter end here, so the jan text request always follows resource
			/// loading.
			/// </summary>
			private void NextState() {
				state_machine.SetState<PredictionJanTextConnectionState>();
			}

		}

		/// <summary>
		/// マイルーム情報コネクションステート
		/// </summary>
		public class MyRoomInfoConnectionState : StateModule
		{
			/// <summary>
			/// Refreshes user info with a new button layer pushed and the loading icon shown. Both
			/// are undone on success and on failure alike.
			/// </summary>
			public override void OnEnter()
			{
				GameSystem.button_controller.NextLayer();
				GameSystem.scene_manager.ActiveLoadingIcon(true);

				API.UserInfoAPI api = new API.UserInfoAPI(state_machine);
				state_machine.StartCoroutine(Request<API.UserInfoAPI.PostParam, API.UserInfoDataList>(api));
			}
			
			public override void OnExit()
			{
				
			}
			
			/// <summary>
			/// On success, control goes to state_machine.NextState(). This state is first entered
			/// through the two-argument SetState calls in AnswerDoneConnectionState, which name
			/// ArcanaBattleState or TransClanState as the second type.
			/// </summary>
			protected override void RequestSuccess(BaseAPIResponse in_response) {				
				base.RequestSuccess(in_response);
				
				GameSystem.scene_manager.ActiveLoadingIcon(false);
				GameSystem.button_controller.BackLayer();

				// 次ステート
				state_machine.NextState();
			}
			
			protected override void RequestFailure(BaseAPIResponse in_response) {				
				base.RequestFailure(in_response);
				
				GameSystem.scene_manager.ActiveLoadingIcon(false);
				GameSystem.button_controller.BackLayer();
				
				Academy.UI.ButtonTemplate.DelegateFlag func = (int in_code) => {
					if (in_code == -1) {
						state_machine.SetState<MyRoomInfoConnectionState>();
					} else {
						GameSystem.scene_manager.NextScene(11);
					}
				};
				
				API.ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, func);
			}
		}

		/// <summary>
		/// 予言データ取得コネクションステート
		/// </summary>
		public class PredictionAnswerConnectionState : StateModule
		{
			/// <summary>
			/// First state of the scene, set in onStart, and also re-entered from the answer count
			/// popup. It clears is_answer_matching_block_ and then requests the answer list.
			/// </summary>
			public override void OnEnter()
			{
	
				AppGameData.temporary.is_answer_matching_block_ = false;

				API.ProphecyAnswerAPI api = new API.ProphecyAnswerAPI(state_machine);
				state_machine.StartCoroutine(Request<BaseAPIRequest, API.PredictionAnswerList>(api));
				
			}

			public override void OnExit()
			{
			}

			protected override void RequestSuccess(BaseAPIResponse in_response) {				
				base.RequestSuccess(in_response);

				// The response becomes the shared prediction_answer_data that almost every later
				// state reads. If the as cast fails, the stored value is null and the user is sent
				// to scene 11 instead.
				API.PredictionAnswerList l_list = in_response as API.PredictionAnswerList;
				//apiと同じ型
				AppGameData.temporary.prediction_answer_data = l_list;

				if (AppGameData.temporary.prediction_answer_data != null)
				{
					state_machine.owner.answer.MyRoomAnswerDataSet ();

					state_machine.SetState<LoadResourceState>();
				} else {
					// 予言応答に失敗したら予言場に戻る
					GameSystem.scene_manager.NextScene(11);
				}
				

			}
			
			protected override void RequestFailure(BaseAPIResponse in_response) {				
				base.RequestFailure(in_response);

				// Codes accepted by IsIgnoreErrorCode resend the request immediately, with no
				// popup.
				if (API.ErrorCodeList.IsIgnoreErrorCode(in_response.code)) {
					state_machine.SetState<PredictionAnswerConnectionState>();
					return;
				}

				Academy.UI.ButtonTemplate.DelegateFlag func = (int in_code) => {
					if (in_code == -1) {
						state_machine.SetState<PredictionAnswerConnectionState>();
					} else {
						GameSystem.scene_manager.NextScene(11);
					}
				};
				
				API.ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, func);
			}
		}

		/// <summary>
		/// じゃん文取得コネクションステート
		/// </summary>
		public class PredictionJanTextConnectionState : StateModule
		{
			/// <summary>
			/// Requests the jan text for the current prediction. On success it stores the text on
			/// the controller as jan_text_data and continues to InitializeState.
			/// </summary>
			public override void OnEnter()
			{
				API.PredictionJanTextAPI.PostData param = new API.PredictionJanTextAPI.PostData ();
				param.answerFlag = 2;//回答の時はanswerFlagは2
				param.predictionId = AppGameData.temporary.prediction_answer_data.prediction.id;
				
				API.PredictionJanTextAPI api = new API.PredictionJanTextAPI(state_machine);
				api.SetPostParam(param);
				state_machine.StartCoroutine(Request<API.PredictionJanTextAPI.PostData, API.JanText>(api));
				
			}

			public override void OnExit()
			{
			}
			
			protected override void RequestSuccess(BaseAPIResponse in_response) {				
				base.RequestSuccess(in_response);
				
				API.JanText l_list = in_response as API.JanText;
				state_machine.owner.answer.jan_text_data = l_list;

				state_machine.SetState<InitializeState>();

			}
			
			protected override void RequestFailure(BaseAPIResponse in_response) {				
				base.RequestFailure(in_response);

				// As in PredictionAnswerConnectionState, ignorable codes retry silently and all
				// other codes show the retry-or-leave popup.
				if (API.ErrorCodeList.IsIgnoreErrorCode(in_response.code)) {
					state_machine.SetState<PredictionJanTextConnectionState>();
					return;
				}

				Academy.UI.ButtonTemplate.DelegateFlag func = (int in_code) => {
					if (in_code == -1) {
						state_machine.SetState<PredictionJanTextConnectionState>();
					} else {
						GameSystem.scene_manager.NextScene(11);
					}
				};

				API.ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, func);
			}
			
		}

		/// <summary>
		/// レジュームの不正解ポップアップステート
		/// </summary>
		public class ResumeAnswerPopupState : StateModule
		{
			/// <summary>
			/// Reached from AnswerPlayerResultState when the answer data is a resume. It pushes a
			/// button layer and the black fade; the OK callback pops both before going to
			/// AnswerJyanTextState, so this popup opens and closes its own layer and fade.
			/// </summary>
			public override void OnEnter()
			{
				GameSystem.button_controller.NextLayer();
				GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 8, 0.7f);

				Academy.UI.ButtonTemplate.DelegateFlag func = 
					(int in_not_use)=>
				{
					GameSystem.button_controller.BackLayer();
					GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
					state_machine.owner.SetState<AnswerJyanTextState>();
				};

				var str = GameTextBank.GameTextList.GetTable("AnswerOn", "RESUME_ANSWER").text;
				GameSystem.popup_manager.SetPopup(0, new UnityEngine.Vector2(600.0f, 350.0f), use_ok:true, use_cancel:false,
				                                               text:str, ok_method:func, ok_button_text:true, panel_depth:100);


			}

			public override void OnExit()
			{

			}
			
		}

		/// <summary>
		/// フリーライドチェック（全員分）ステート
		/// </summary>
		private class AnswerFreeRideCheckState : StateModule
		{
			/// <summary>
			/// Entered only from AnswerHitTrueState. It decides in OnEnter by the size of
			/// free_ride_friends: one or more friends shows SuccessFreeRideState first, and zero
			/// goes straight to AnswerHitTrueWaitState.
			/// </summary>
			public override void OnEnter()
			{
				UnityEngine.Debug.Log("AnswerFreeRideCheckState OnEnter");

                AnswerController l_controller = state_machine.owner.answer;

				l_controller.answer_manager.NextStateButtonActive(false);

				// フリーライド成功ならフリーライドを報告する
				if (l_controller.free_ride_friends.Count > 0)
                {
                    state_machine.owner.SetState<SuccessFreeRideState>();
				}
				else
                {
                    state_machine.owner.SetState<AnswerHitTrueWaitState>();
				}
			}

			public override void OnExit()
			{

			}
			
			public override void OnProc()
			{
			}

		}

		/// <summary>
		/// フリーライド成功ステート
		/// </summary>
		private class SuccessFreeRideState : StateModule
		{
			/// <summary>
			/// Opens the free ride panel over a black fade and shows the next button. It raises the
			/// next-button panel depth from 99 to 101 while the panel is open, and OnExit restores
			/// 99.
			/// </summary>
			public override void OnEnter()
			{
				UnityEngine.Debug.Log("SuccessFreeRideState OnEnter");

				GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 8, 0.7f);

				AnswerManager l_answer_manager = state_machine.owner.answer.answer_manager;
				l_answer_manager.NextStateButtonActive(true);
				
				l_answer_manager.SetDepthForNextStateButtonPanel(101);
				
				l_answer_manager.freeride.Open();
			}

			public override void OnExit()
			{
				// Resets next_state on exit, so the NEXT that closed this state does not carry
				// into AnswerHitTrueWaitState, whose OnEnter does not reset it.
				state_machine.owner.answer.next_state = EventFlag.WAIT;

				GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);

				AnswerManager l_answer_manager = state_machine.owner.answer.answer_manager;
				l_answer_manager.freeride.Close();
				l_answer_manager.SetDepthForNextStateButtonPanel(99);
			}
			
			public override void OnProc()
			{
				if (state_machine.owner.answer.next_state == EventFlag.NEXT)
				{
					state_machine.owner.SetState<AnswerHitTrueWaitState>();
				}
			}

		}

		/// <summary>
		/// Refreshes user info after a non-battle ending and then checks answerWaitBadge. A
		/// positive count offers a two-button popup; zero or less leaves for scene 11.
		/// </summary>
		public class UpdateAnswerCountConnectionState : StateModule {

			public override void OnEnter()
			{
				GameSystem.button_controller.NextLayer();
				GameSystem.scene_manager.ActiveLoadingIcon(true);
				
				API.UserInfoAPI api = new API.UserInfoAPI(state_machine);
				state_machine.StartCoroutine(Request<API.UserInfoAPI.PostParam, API.UserInfoDataList>(api));
			}
			
			public override void OnExit()
			{

			}
			
			protected override void RequestSuccess(BaseAPIResponse in_response) {				
				base.RequestSuccess(in_response);
				
				GameSystem.scene_manager.ActiveLoadingIcon(false);
				GameSystem.button_controller.BackLayer();

				// チェック
				if (GameSystem.user.user_info.answerWaitBadge > 0)
				{
					GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 299, 0.7f);

					// OK and cancel only store 0 or 1 through SetCode. The final callback branches
					// on in_flag: 0 sets scene id 11 and reloads from
					// PredictionAnswerConnectionState, 1 blocks matching and leaves for scene 11,
					// and any other value just leaves.
					GameSystem.popup_manager.SetPopup(0, new UnityEngine.Vector2(600.0f, 350.0f), true, true
					                                  , GameTextBank.GameTextList.GetTable("ProphecyList", "PROPHECYLIST_TEXT_07").text, 
					                                  (int in_flag) => {
						GameSystem.popup_manager.SetCode(0);
					},
					                                  (int in_flag) => {
						GameSystem.popup_manager.SetCode(1);
					},
					                                  null,
					                                  false, 548, 
					                                  (int in_flag) => {
						GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);

						GameSystem.button_controller.BackLayer();

						switch (in_flag)
						{
						case 0:
							GameSystem.scene_manager.current_scene_id = 11;
							state_machine.SetState<PredictionAnswerConnectionState>();
							break;
						case 1:
							// Set only here, and cleared again in
							// PredictionAnswerConnectionState.OnEnter.
							AppGameData.temporary.is_answer_matching_block_ = true;
							GameSystem.scene_manager.NextScene(11);
							break;
						default:
							GameSystem.scene_manager.NextScene(11);
							break;
						}

						GameSystem.popup_manager.SetCode (0);
					});
				}
				else
				{
					GameSystem.scene_manager.NextScene(11);
				}
			}

			protected override void RequestFailure(BaseAPIResponse in_response) {				
				base.RequestFailure(in_response);

				GameSystem.scene_manager.ActiveLoadingIcon(false);
				GameSystem.button_controller.BackLayer();

				Academy.UI.ButtonTemplate.DelegateFlag func = (int in_code) => {
					if (in_code == -1) {
						// Code -1 resends the user info request; any other code leaves for scene
						// 11.
						state_machine.SetState<UpdateAnswerCountConnectionState>();
					} else {
						GameSystem.scene_manager.NextScene(11);
					}
				};
				
				API.ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, func);
			}
		}

	}

}

/*
 * Runs the battle-select screen as a state machine. Each nested state module does one step, mostly
 * as a coroutine, and delegates loading, views and popups to the shared BattleSelectController in
 * scene_controller_. The entry chain is Init, Load, Fadein, CheckDegreeRelease,
 * FriendMajorPresentPopup, CheckBigArcana, CheckDailyPrint and FriendMajorLoad. FriendMajorLoad
 * then picks the stage, stage-number, select or friend-major flow from
 * AppGameData.temporary.battle_returnPoint. Steps block taps with
 * GameSystem.button_controller.NextLayer and release them with BackLayer, so these calls must stay
 * paired on each path. Choices that outlive the scene travel through
 * AppGameData.temporary.battle_returnPoint and battle_useTicket, and arcana_manager loads report
 * their outcome through arcana_manager.error_code rather than a return value.
 */
using System;
using System.Collections;
using UnityEngine;
using Academy;
using Academy.UI;
using GameTextBank;
using Academy.Common;
using Academy.Tutorial;
using System.Collections.Generic;
using FSM;

namespace Academy.ArcanaBattle.BattleSelect
{
	// ステートマシン.
	public class BattleSelectState: StateMachine<BattleSelectState>
	{
		/// <summary>
		/// Serialized controller that every state reaches through
		/// state_machine.owner.scene_controller_. It must be assigned before onStart runs, because
		/// InitState calls Initialize on it straight away.
		/// </summary>
		[SerializeField]
		private BattleSelectController scene_controller_;		// シーンコントローラ.

		/// <summary>
		/// Raises the awake event.
		/// </summary>
		protected override void onAwake()
		{
			// Registers this component as the owner that nested states read through
			// state_machine.owner. This runs in onAwake so it is in place before onStart selects
			// the first state.
			SetOwner(this);
		}

		/// <summary>
		/// Raises the start event.
		/// </summary>
		protected override void onStart()
		{
			// The screen always begins in InitState. Each later state of the entry chain is chosen
			// by the one before it.
			SetState<InitState>();
		}

		/// <summary>
		/// Raises the update event.
		/// </summary>
		protected override void onUpdate()
		{
			// Forwards the per-frame update to the current state. SpArcanaState, ShortageTicket
			// and EventBattleAPIState rely on this to poll popup flags. The null check skips
			// frames with no current state.
			if(null != mainState) {
				mainState.OnProc();
			}
		}

		/// <summary>
		/// Raises the release event.
		/// </summary>
		protected override void onRelease()
		{
		}

		/// <summary>
		/// One-shot setup state that initializes the controller, launcher and header, then hands
		/// over to LoadState.
		/// </summary>
		public class InitState : StateMachine<BattleSelectState>.StateModule
		{
			/// <summary>
			/// Raises the enter event.
			/// </summary>
			public override void
			OnEnter()
			{
				// The setup runs as a coroutine on the state machine component, so OnEnter returns
				// at once and the state change happens from inside _load.
				state_machine.StartCoroutine(_load());
			}

			/// <summary>
			/// Raises the exit event.
			/// </summary>
			public override void
			OnExit()
			{
			}
	
			/// <summary>
			/// 初期化.
			/// </summary>
			private IEnumerator _load()
			{
				// Blocks taps while the controller initializes. The BackLayer after the one-frame
				// yield releases this block before LoadState begins.
				GameSystem.button_controller.NextLayer();
				state_machine.owner.scene_controller_.Initialize();
				GameSystem.launcher.ChangeLauncherInformation(
					Academy.Launcher.Launcher.InfomationPage.Battle);
				// Yields one frame. The header title is set, and the tap block released, only on
				// the following frame, after Initialize and the launcher change.
				yield return 0;
				GameSystem.header.PageTitleIdSet(Academy.Header.Header.PageTitle.BattleSelect);
				GameSystem.button_controller.BackLayer();
				state_machine.SetState<LoadState>();
			}
		}

		/// <summary>
		/// Loads the selection data and binder, then moves to FadeinState.
		/// </summary>
		public class LoadState : StateMachine<BattleSelectState>.StateModule
		{
			/// <summary>
			/// Raises the enter event.
			/// </summary>
			public override void
			OnEnter()
			{
				Debug.Log("======== LoadState ========");
				// The load runs on the controller's coroutine host. The callback advances to
				// FadeinState only after every load in Load has finished.
				state_machine.owner.scene_controller_.StartCoroutine(Load(()=> {
					state_machine.SetState<FadeinState>();
				}));
			}

			/// <summary>
			/// Raises the exit event.
			/// </summary>
			public override void
			OnExit()
			{
			}

			/// <summary>
			/// Load.
			/// </summary>
			private IEnumerator
			Load(System.Action in_end)
			{
				BattleSelectController controller = state_machine.owner.scene_controller_;
				GameSystem.button_controller.NextLayer();
				// LoadSelectData must finish before anything else starts, because LoadBinder and
				// ViewSelectData are only started after it completes.
				yield return state_machine.StartCoroutine(controller.LoadSelectData());
				// LoadBinder and ViewSelectData run at the same time. The two yields below wait
				// for both handles before the tap block is released and in_end is called.
				Coroutine corutine1= state_machine.StartCoroutine(controller.LoadBinder());
				Coroutine corutine2= state_machine.StartCoroutine(controller.ViewSelectData());
				yield return corutine1;
				yield return corutine2;
				GameSystem.button_controller.BackLayer();
				in_end();
			}
		}

		/// <summary>
		/// Waits for the controller's fade-in, then moves to the title-release check.
		/// </summary>
		public class FadeinState : StateMachine<BattleSelectState>.StateModule
		{
			/// <summary>
			/// Raises the enter event.
			/// </summary>
			public override void
			OnEnter()
			{
				Debug.Log("======== FadeinState ========");
				state_machine.owner.scene_controller_.StartCoroutine(Load(()=> {
					// 称号解放チェック.
					state_machine.SetState<CheckDegreeReleaseState>();
				}));
			}

			/// <summary>
			/// Raises the exit event.
			/// </summary>
			public override void
			OnExit()
			{
			}

			private IEnumerator
			Load(System.Action in_end)
			{
				BattleSelectController controller = state_machine.owner.scene_controller_;
				// CheckDegreeReleaseState starts only once Fadein has completed.
				yield return state_machine.StartCoroutine(controller.Fadein());
				in_end();
			}
		}

		/// <summary>
		/// 称号解放チェック.
		/// </summary>
		public class CheckDegreeReleaseState : StateMachine<BattleSelectState>.StateModule
		{
			/// <summary>
			/// Raises the enter event.
			/// </summary>
			public override void
			OnEnter()
			{
				// Blocks taps and shows the loading icon for the title request. Both are undone in
				// RequestSuccess or RequestFailure, whichever the Request helper calls.
				Debug.Log("======== CheckDegreeReleaseState ========");
				GameSystem.button_controller.NextLayer();
				GameSystem.scene_manager.ActiveLoadingIcon(true);

				// 称号の解放状態を取得する.
				API.ReleaseTitleAPI api = new API.ReleaseTitleAPI(state_machine);
				// The request result comes back through the RequestSuccess and RequestFailure
				// overrides below, not through this coroutine.
				state_machine.StartCoroutine(
					Request<BaseAPIRequest, API.ReleaseTitleData>(api));
			}

			/// <summary>
			/// Raises the exit event.
			/// </summary>
			public override void
			OnExit()
			{
			}

			/// <summary>
			/// Requests the success.
			/// </summary>
			protected override void
			RequestSuccess(BaseAPIResponse in_response)
			{
				// On success, the loading icon is hidden before the release check starts. The tap
				// block stays on until checkDegreeRelease has finished.
				base.RequestSuccess(in_response);
				GameSystem.scene_manager.ActiveLoadingIcon(false);
				// Stores the response on the controller for checkDegreeRelease to use. The as cast
				// gives null if the response is not a ReleaseTitleData.
				state_machine.owner.scene_controller_.degree =
					in_response as API.ReleaseTitleData;

				// The BackLayer in this callback releases the block pushed in OnEnter, then the
				// chain continues to FriendMajorPresentPopupState.
				state_machine.StartCoroutine(load(()=> {
					GameSystem.button_controller.BackLayer();
					state_machine.SetState<FriendMajorPresentPopupState>();
				}));
			}
			
			/// <summary>
			/// Requests the failure.
			/// </summary>
			protected override void
			RequestFailure(BaseAPIResponse in_response)
			{
				// On failure, the tap block and loading icon from OnEnter are released first, so
				// the error popup below can be tapped.
				base.RequestFailure(in_response);
				GameSystem.button_controller.BackLayer();
				GameSystem.scene_manager.ActiveLoadingIcon(false);
				// Dims the screen behind the error popup. The popup's callback removes this
				// dimming before retrying.
				GameSystem.fade_controller.BackOn(
					FadeController.BackType.kBlack, 0, 299, 0.7f, 0);
				
				// 通信エラーメッセージ.
				ButtonTemplate.DelegateFlag deleg = 
					delegate(int in_error_code) {
						GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
						state_machine.SetState<CheckDegreeReleaseState>();
					};
				
				// When the popup is closed, CheckDegreeReleaseState is set again so the title
				// request is repeated. There is no other way forward from a failed request.
				API.ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, deleg);
			}

			/// <summary>
			/// 状態取得.
			/// </summary>
			private IEnumerator
			load(System.Action in_end)
			{
				// Waits for the controller to release any titles, using the data stored in degree,
				// before calling in_end.
				BattleSelectController controller = state_machine.owner.scene_controller_;
				// 称号を解放する必要があれば解放する.
				yield return state_machine.StartCoroutine(controller.checkDegreeRelease());
				in_end();
			}
		}

		/// <summary>
		/// Shows the controller's friend-major present popup, then continues to
		/// CheckBigArcanaState.
		/// </summary>
		public class FriendMajorPresentPopupState : StateMachine<BattleSelectState>.StateModule
		{
			/// <summary>
			/// Popup script borrowed from the controller while this state is active. OnExit clears
			/// the reference.
			/// </summary>
			private FriendMajorPresentPopup	script_;

			/// <summary>
			/// Raises the enter event.
			/// </summary>
			public override void
			OnEnter()
			{
				Debug.Log("======== FriendMajorPresentPopupState ========");
				GameSystem.button_controller.NextLayer();

				// The end callback releases the tap block pushed in OnEnter just above, then moves
				// on.
				state_machine.StartCoroutine(check(()=> {
					GameSystem.button_controller.BackLayer();
					state_machine.SetState<CheckBigArcanaState>();
				}));
			}

			/// <summary>
			/// Raises the exit event.
			/// </summary>
			public override void
			OnExit()
			{
				script_ = null;
			}

			private IEnumerator
			check(System.Action in_end)
			{
				BattleSelectController ctrl = state_machine.owner.scene_controller_;
				script_= ctrl.friendmajor_popup_script_;

				// The load coroutine is awaited, and then the loop also waits for its completion
				// callback. The step goes on only when both have happened, even if the callback
				// fires after the coroutine ends.
				bool wait = true;
				yield return ctrl.StartCoroutine(script_.load(()=> {
														wait = false;
													}));
				while (wait) {
					yield return 0;
				}
				// A second block covers the popup's display. The start callback releases it before
				// in_end releases the first block from OnEnter.
				GameSystem.button_controller.NextLayer();
				yield return ctrl.StartCoroutine(script_.start(
													3,
													()=>  {
														GameSystem.button_controller.BackLayer();
														in_end();
													}));
			}
		}


		/// <summary>
		/// 大アルカナのバトル開始.
		/// </summary>
		public class BigArcanaState : StateMachine<BattleSelectState>.StateModule
		{
			/// <summary>
			/// Raises the enter event.
			/// </summary>
			public override void OnEnter ()
			{
				// Starts the big arcana battle load. The empty callback means this state ends only
				// through a scene change or the error popups in load.
				state_machine.StartCoroutine(load(()=> {
				}));
			}

			/// <summary>
			/// Raises the exit event.
			/// </summary>
			public override void OnExit ()
			{
			}

			/// <summary>
			/// バトル開始.
			/// </summary>
			private IEnumerator
			load(System.Action in_end)
			{
				GameSystem.button_controller.NextLayer();

				BattleSelectController p = state_machine.owner.scene_controller_;
				// Both values stay -1 here. StageAPIState is the path that fills them from a
				// chosen stage.
				int stage_id = -1;
				int stage_cnt = -1;
				int useTicket = 0;
				// useTicket is 1 only when the temporary battle_useTicket is exactly 1. Any other
				// value sends 0.
				if (AppGameData.temporary.battle_useTicket == 1) {
					useTicket = 1;
				}

				// LoadEnemyData reports its outcome through arcana_manager.error_code, which the
				// branches below read after it finishes.
				yield return state_machine.StartCoroutine(
					GameSystem.arcana_manager.LoadEnemyData(true,
					                                        -1,
					                                        -1,
					                                        -1,
					                                        true,
					                                        true,
					                                        stage_id,
					                                        stage_cnt,
					                                        useTicket,
					                                        0));

				// The tap block is released before any branch runs, so the error popups can be
				// answered.
				GameSystem.button_controller.BackLayer();

				// Code 30014 goes to the controller's PP error. Its first callback restarts load
				// with the same in_end, and its second does nothing.
				if (30014 == GameSystem.arcana_manager.error_code) {
					p.BigArcana_ppError(
						()=> state_machine.StartCoroutine(load(in_end))
						,
						()=> {
						});
				} else if (20139 == GameSystem.arcana_manager.error_code) {
					p.BigArcana_rightError(
						()=> {
						});
				} else if (0 == GameSystem.arcana_manager.error_code) {
					GameSystem.launcher.Setup();
					GameSystem.scene_manager.NextScene((int)SceneName.ArcanaBattle, true, true, null);
				} else if (0 != GameSystem.arcana_manager.error_code) {
					// A code of -2 is rewritten to -1 before the popup, so ErrorCodePopup never
					// receives -2 from this path.
					if (-2 == GameSystem.arcana_manager.error_code) {
						GameSystem.arcana_manager.error_code = -1;
					}
					// Closing the error popup restarts load, which blocks taps again and repeats
					// the enemy-data request.
					API.ErrorCodeList.ErrorCodePopup(GameSystem.arcana_manager.error_code,
						500,
						null,
						(int in_flag)=> {
							state_machine.StartCoroutine(load(in_end));
						});
				}
			}
		}


		/****************************************/
		/** 大アルカナボタン押下時の挙動を再現 **/
		public class CheckBigArcanaState : StateMachine<BattleSelectState>.StateModule
		{
			/// <summary>
			/// Ons the enter.
			/// </summary>
			public override void OnEnter ()
			{
				Debug.Log("======== CheckBigArcanaState ========");

				// ボタン操作を止める
				GameSystem.button_controller.NextLayer();

				/* 必要データのロード */

				state_machine.StartCoroutine(check( ()=> 
				{
					// 挑戦中であれば強制移動が入る
					MajorArcanaAlert script = GameSystem.instance.major_arcana_arert;
					// When the alert's is_goBattle is set, no BackLayer is called and no state is
					// set, so the block from OnEnter stays on until the scene changes.
					if (script.is_goBattle) {

						// 強制移動が入るので、直ぐにシーン遷移が発生

					} else {

						// ボタン操作動かす
						GameSystem.button_controller.BackLayer();

						// The daily-print step follows only when no forced move is pending.
						state_machine.SetState<CheckDailyPrintState>();

					}

				}));
			}
			
			/// <summary>
			/// Ons the exit.
			/// </summary>
			public override void OnExit ()
			{

			}
			
			/// <summary>
			/// Check the specified in_end.
			/// </summary>
			/// <param name="in_end">In end.</param>
			private IEnumerator check(System.Action in_end)
			{
				BattleSelectController ctrl = state_machine.owner.scene_controller_;

				// The three controller checks run strictly one after another, each waiting for the
				// one before it.
				yield return state_machine.StartCoroutine(ctrl.bigarcana_checkPresent());
				yield return state_machine.StartCoroutine(ctrl.bigarcana_checkBigarcana());
				// in_end is handed to bigarcana_checkWin, so the OnEnter callback runs only if and
				// when that method calls it.
				yield return state_machine.StartCoroutine(ctrl.bigarcana_checkWin(in_end));
			}

		}/** 大アルカナボタン押下時の挙動を再現 **/


		public class CheckDailyPrintState : StateMachine<BattleSelectState>.StateModule
		{
			public override void OnEnter ()
			{
				Debug.Log("======== CheckDailyPrintState ========");

				state_machine.StartCoroutine(load( ()=> 
				{
					state_machine.SetState<FriendMajorLoadState>();
				}));
			}

			public override void OnExit ()
			{
			}
			
			private IEnumerator load(System.Action in_end)
			{
				GameSystem.button_controller.NextLayer();
				// InScene is given a callback instead of being waited on. The callback releases
				// the tap block and calls in_end, which sets FriendMajorLoadState.
				GameSystem.daily_print.InScene(
					(code)=> {
						GameSystem.button_controller.BackLayer();
						in_end();
					});
				// The coroutine ends after one frame. Moving to the next state depends only on
				// daily_print calling the callback.
				yield return 0;
			}

		}


		public class FriendMajorLoadState : StateMachine<BattleSelectState>.StateModule
		{
			public override void OnEnter ()
			{
				Debug.Log("======== FriendMajorLoadState ========");

				GameSystem.button_controller.NextLayer();

				// After the status is loaded and shown, the tap block is released and _switch
				// picks the next state.
				state_machine.StartCoroutine(load( ()=> {
					GameSystem.button_controller.BackLayer();
					_switch();
				}));
			}

			public override void OnExit ()
			{
			}

			private IEnumerator
			load(System.Action in_end)
			{
				BattleSelectController ctrl = state_machine.owner.scene_controller_;

				
				// loadStatus calls its callback only on success. This loop therefore holds the
				// step until a status has been stored on the controller.
				bool wait = true;
				yield return ctrl.StartCoroutine(loadStatus( ()=>{
					wait = false;
				}));
				while(wait) {
					yield return 0;
				}

				// The friend-major view is built only after friendmajor_.status_ has been set.
				yield return ctrl.StartCoroutine(ctrl.view_friendMajorLoadState());
				in_end();
			}

			private IEnumerator
			loadStatus(System.Action in_end)
			{
				BattleSelectController p = state_machine.owner.scene_controller_;

				API.GetFriendMajorStatusAPI api = new API.GetFriendMajorStatusAPI(p);
				API.BattleGetFriendMajorStatusPost post_data = new API.BattleGetFriendMajorStatusPost();

				api.SetPostParam(post_data);
				yield return p.StartCoroutine(api.RequestToPost());

				// The code is taken from data when present, then from error_data, and is otherwise
				// -1. For example, a response whose data.code is 0 counts as success.
				int error_code = 0;
				if (null == api) {
					error_code = -1;
				}
				else if (null != api.data) {
					error_code = api.data.code;
				}
				else if (null != api.error_data) {
					error_code = api.error_data.code;
				}
				else {
					error_code = -1;
				}

				// Only code 0 stores the status and continues. Any other code shows an error popup
				// instead.
				if (0 == error_code) {
					p.friendmajor_.status_ = api.data;
					in_end();
				}
				else {
					API.ErrorCodeList.ErrorCodePopup(error_code, 500, null,
						(int flag)=> {
							// Closing the popup restarts load with the same in_end, which issues a
							// new status request.
							p.StartCoroutine(load(in_end));
						});
				}
			}

			/// <summary>
			/// SPアルカナの事前に遷移したものによって遷移先を決める
			/// </summary>
			private void
			_switch(
			)
			{
				BattleSelectController p = state_machine.owner.scene_controller_;

				// Picks the next state from the temporary return point. Cases 8 and 11 reset it to
				// 0, while the default path leaves it for SelectState to read and clear.
				switch(AppGameData.temporary.battle_returnPoint) {
				// For return point 8, is_stageListView chooses between the stage list and the
				// stage-number view.
				case 8:
					AppGameData.temporary.battle_returnPoint = 0;
					if (p.is_stageListView) {
						state_machine.SetState<StageState>();
					} else {
						state_machine.SetState<StageNoState>();
					}
					break;
				case 9:
				case 10:
				default:
					// Return point 3 opens the stage list when is_stageListView is set. Any other
					// value, such as 2, goes to SelectState, whose load clears it and may open the
					// reserve list.
					if (AppGameData.temporary.battle_returnPoint == 3)
					{
						if (p.is_stageListView) {
							state_machine.SetState<StageState>();
						} else {
							state_machine.SetState<SelectState>();
						}
					}
					else
					{
						state_machine.SetState<SelectState>();
					}
					break;
				// Return point 11 is set by FriendMajorArcanaState just before its battle.
				// Returning from that battle reopens the friend-major flow if the stored status
				// still passes is_enter.
				case 11:
					AppGameData.temporary.battle_returnPoint = 0;
					int stauts= p.friendmajor_.status_.status;
					if (API.GetFriendMajorStatusAPI.is_enter(stauts)) {
						p.StartCoroutine(p._goFriendMajorMainState());
					}
					else {
						state_machine.SetState<SelectState>();
					}
					break;
				}

			}
		}
		
		public class FriendMajorMainState : StateMachine<BattleSelectState>.StateModule
		{
			public override void OnEnter ()
			{
				BattleSelectController p = state_machine.owner.scene_controller_;
				// OnEnter does nothing unless the controller's confirm_load flag is set.
				if (p.confirm_load) {
					state_machine.owner.scene_controller_.StartCoroutine(update());
				}
			}

			public override void OnExit ()
			{
			}

			private IEnumerator update()
			{
				BattleSelectController p = state_machine.owner.scene_controller_;

				API.GetFriendMajorStatusAPI api = new API.GetFriendMajorStatusAPI(p);
				API.BattleGetFriendMajorStatusPost post_data = new API.BattleGetFriendMajorStatusPost();

				api.SetPostParam(post_data);

				GameSystem.scene_manager.ActiveLoadingIcon(true);
				GameSystem.button_controller.NextLayer();
				// The status is fetched again, with the loading icon shown and taps blocked only
				// for the request itself.
				yield return p.StartCoroutine(api.RequestToPost());
				GameSystem.button_controller.BackLayer();
				GameSystem.scene_manager.ActiveLoadingIcon(false);
				
				int error_code = 0;
				if (null == api) {
					error_code = -1;
				}
				else if (null != api.data) {
					error_code = api.data.code;
				}
				else if (null != api.error_data) {
					error_code = api.error_data.code;
				}
				else {
					error_code = -1;
				}

				if (0 == error_code) {
					p.friendmajor_.status_ = api.data;

					int status = p.friendmajor_.status_.status;
					// Both create and enter statuses go to Load. Load then uses the same two
					// checks to pick open flag 0 or 1.
					if (API.GetFriendMajorStatusAPI.is_create(status)) {
						p.StartCoroutine(Load());
					}
					else if (API.GetFriendMajorStatusAPI.is_enter(status)) {
						p.StartCoroutine(Load());
					}
					else {
						// For any other status, the server's msg is shown in a popup over a black
						// backdrop. The friend-major panel is dismissed once the popup closes.
						string msg = api.data.msg;
						GameSystem.fade_controller.BackOn(
							FadeController.BackType.kBlack, 0, 499, 0.7f, 2);
						bool bwater = true;
						GameSystem.popup_manager.SetPopup(0
								, new Vector2(600.0f, 450.0f)
								, true
								, false
								, msg
								, null
								, null
								, null
								, true
								, 500
								, (int f)=> {
									bwater = false;
								}
								, Color.white//ポップアップのフォントカラー
						);
						// bwater is cleared by the popup callback, so the exit animations wait
						// until the popup is closed.
						while (bwater) {
							yield return 0;
						}
						// ボタン操作を遮断する.
						GameSystem.button_controller.NextLayer();
						
						// Animation index 0 is used for the exit. The 0.6 second wait below
						// matches the jack exit per the existing comment, after which the load
						// state is entered again.
						GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
						p.jack_move_.StartAnimation(0);
						p.button_list_move_.StartAnimation(0);
						p.friendmajor_.log_anime_.StartAnimation(0);
						// ジャック退場アニメーション終了まで待機.
						yield return new WaitForSeconds(0.6f);
						// ボタン操作を遮断を解除する.
						GameSystem.button_controller.BackLayer();
						state_machine.SetState<BattleSelectState.FriendMajorLoadState>();
					}
				}
				else {
					// Any non-zero code shows an error popup, and closing it restarts update from
					// the request.
					API.ErrorCodeList.ErrorCodePopup(error_code, 500, null,
						(int flag)=> {
							p.StartCoroutine(update());
						});
				}
			}
			
			private IEnumerator
			Load()
			{
				// ボタン操作を遮断する.
				GameSystem.button_controller.NextLayer();
				
				// The block pushed just above and this backdrop both stay on through
				// friendmajor_open. The cancel branch of friendmajor_open_end releases them.
				GameSystem.fade_controller.BackOn(
					FadeController.BackType.kBlack, 0, 499, 0.7f, 2);

				BattleSelectController p = state_machine.owner.scene_controller_;

				p.button_list_move_.StartAnimation(0);
				p.friendmajor_.log_anime_.StartAnimation(0);


				// Opens with flag 0 for a create status and 1 for an enter status. Any other
				// status opens nothing.
				int status = p.friendmajor_.status_.status;
				if (API.GetFriendMajorStatusAPI.is_create(status)) {
					yield return p.StartCoroutine(friendmajor_open(0));
				}
				else if (API.GetFriendMajorStatusAPI.is_enter(status)) {
					yield return p.StartCoroutine(friendmajor_open(1));
				}
			}

			/// <summary>
			/// フレンド大アルカナアイコンを表示する
			/// </summary>
			/// <returns>The main.</returns>
			/// <param name="flag">Flag.</param>
			private IEnumerator
			friendmajor_open(int flag)
			{
				BattleSelectController p = state_machine.owner.scene_controller_;

				yield return 0;

				// ジャックを表示する.
				p.jack_baloon1_.gameObject.SetActive(true);
				// The flag only selects which jack text is shown: 0 gives FRIENDMAJOR_JACK_TEXT_1
				// and 1 gives FRIENDMAJOR_JACK_TEXT_2.
				if (flag == 0) {
					p.jack_text_.text = GameTextList.GetTable ("Battle", "FRIENDMAJOR_JACK_TEXT_1").text;

				} else {
					p.jack_text_.text = GameTextList.GetTable ("Battle", "FRIENDMAJOR_JACK_TEXT_2").text;
				}
				// Raises the jack panel to sorting order 3 and lifts its texture to y 180. The
				// cancel branch of friendmajor_open_end restores 0 and y 0.
				p.jack_panel_.sortingOrder = 3;
				p.jack_tex_.transform.localPosition = new Vector3(p.jack_tex_.transform.localPosition.x, 180, 0);
				
				// Plays jack animation index 1. The cancel path plays index 0 before hiding the
				// balloon.
				p.jack_move_.StartAnimation(1);
				p.friendmajor_.top_obj_.SetActive(true);

				// The confirm screen gets the stored status. Its close callback continues in
				// friendmajor_open_end with the same flag.
				p.friendmajor_.confirm_script_.start(p.friendmajor_.status_
													 , ()=> p.StartCoroutine(friendmajor_open_end(flag)));
			}

			/// <summary>
			/// 確認画面終了後
			/// </summary>
			/// <returns>The main.</returns>
			/// <param name="flag">Flag.</param>
			private IEnumerator
			friendmajor_open_end(int flag)
			{
				BattleSelectController p = state_machine.owner.scene_controller_;
				// If the confirm screen did not end with go, the panel is dismissed. Otherwise the
				// item-check popup opens with the confirm screen's help choice.
				if (! p.friendmajor_.confirm_script_.isGo()) {

					GameSystem.button_controller.NextLayer();

					bool wait = true;
					// Waits for the jack animation's end callback, not a fixed time, before the
					// backdrop and balloon are removed.
					p.jack_move_.StartAnimation(0, ()=> {
						wait = false;
					});
					while (wait) {
						yield return 0;
					}

					GameSystem.fade_controller.BackOff(
						FadeController.BackType.kBlack);

					p.jack_baloon1_.gameObject.SetActive(false);
					p.jack_panel_.sortingOrder = 0;
					p.jack_tex_.transform.localPosition = new Vector3(p.jack_tex_.transform.localPosition.x, 0, 0);


					// The two releases match the block pushed at the start of this branch and the
					// one pushed in Load.
					GameSystem.button_controller.BackLayer();
					GameSystem.button_controller.BackLayer();
					GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
					state_machine.SetState<BattleSelectState.FriendMajorLoadState>();
				}
				else {
					// The help choice read here is passed on, and friendmajor_use_end later stores
					// it on the controller.
					p.StartCoroutine(friendmajor_use_open(p.friendmajor_.confirm_script_.isHelp()));

				}
			}

			private IEnumerator
			friendmajor_use_open(bool is_help)
			{
				BattleSelectController p = state_machine.owner.scene_controller_;

				GameSystem.button_controller.NextLayer();

				// Waits 0.3 seconds before creating the item-check popup.
				yield return new WaitForSeconds(0.3f);
				// The popup comes from the controller's pool and sits under top_obj_ at y -128.
				// Its transform and script are kept on friendmajor_ so friendmajor_use_end can
				// return it to the pool.
				Transform t = p.PoolObjectCreate(p.friendmajor_.prefab_FriendMajorCheckItemPopup_);
				t.SetParent(p.friendmajor_.top_obj_.transform);
				t.localScale = Vector3.one;
				t.localPosition = new Vector3(0, -128, 0);
				p.friendmajor_.use_trans_ = t;
				p.friendmajor_.use_script_ = t.gameObject.GetComponent<FriendMajorCheckItemPopup>();

				Academy.Arcana.ArcanaData enemy
				= GameSystem.arcana_manager.GetArcanaData(p.friendmajor_.status_.info.arcana_id);

				string suit = GameSystem.arcana_manager.GetSuitData(enemy.suit).name;
				string name = GameTextList.GetTable ("Battle", "FRIENDMAJOR_CONFIRM_ARCANA_NAME").text;
				// The text template receives the suit name as argument 0 and the arcana name as
				// argument 1.
				name = string.Format(name, suit, enemy.name);
				int lv = p.friendmajor_.status_.info.arcana_lv;

				// free_ticket equal to 1 takes priority over an enter status. For example,
				// free_ticket 1 with an enter status gives TicketCreate.
				// FriendMajorArcanaState.load repeats the same rule, so the two must stay in step.
				FriendMajorCheckItemPopup.RoomType type = FriendMajorCheckItemPopup.RoomType.Create;
				if (1 == p.friendmajor_.status_.free_ticket) {
					type = FriendMajorCheckItemPopup.RoomType.TicketCreate;
				}
				else if (API.GetFriendMajorStatusAPI.is_enter(p.friendmajor_.status_.status)) {
					type = FriendMajorCheckItemPopup.RoomType.In;
				}


				// The popup's close callback continues in friendmajor_use_end. The null argument
				// and 21 are passed through as given.
				p.friendmajor_.use_script_.start(name, lv, 
					p.friendmajor_.status_.info.isMasterMode, 
					is_help, type
					, null
					, ()=> p.StartCoroutine(friendmajor_use_end(is_help))
					, 21);
				
			}

			private IEnumerator
			friendmajor_use_end(bool is_help)
			{
				BattleSelectController p = state_machine.owner.scene_controller_;
				// Yields one frame before reading the popup's result flags.
				yield return 0;


				// A timeout leaves the popup in place and hands control to the controller's
				// FriendMajorArcanaState_top.
				if (p.friendmajor_.use_script_.is_timeout) {

					state_machine.StartCoroutine(p.FriendMajorArcanaState_top());
				}
				else if (! p.friendmajor_.use_script_.is_goBattle) {

					// Without go-battle, the popup is destroyed, hidden, returned to the pool and
					// forgotten. The backdrop is shown again, and the block from
					// friendmajor_use_open is released.
					p.friendmajor_.use_script_.destroy();
					p.friendmajor_.use_script_.gameObject.SetActive(false);
					p.PoolDespown(p.friendmajor_.use_trans_);
					p.friendmajor_.use_trans_ = null;
					p.friendmajor_.use_script_ = null;

					GameSystem.fade_controller.BackOn(
						FadeController.BackType.kBlack, 0, 499, 0.7f, 2);
					GameSystem.button_controller.BackLayer();
				}
				else {
					Debug.Log("==> バトル.");

					// Records the help choice. The payment flags are then tested in order, and the
					// first one set decides the ticket settings.
					p.is_FriendHelp = is_help;
					
					// battle_useTicket is set to 1 only for the right choice.
					// FriendMajorArcanaState.load reads it to build the useTicket argument.
					if (p.friendmajor_.use_script_.is_usePP) {
						p.is_useTicket = false;
						AppGameData.temporary.battle_useTicket = 0;
					}
					else if (p.friendmajor_.use_script_.is_useRight) {
						p.is_useTicket = true;
						AppGameData.temporary.battle_useTicket = 1;
					}
					else if (p.friendmajor_.use_script_.is_freeTicket) {
						p.friendmajor_isFreeTicket = true;
						p.is_useTicket = false;
						p.is_useTicket = false;
						AppGameData.temporary.battle_useTicket = 0;
					}
					
					// Releasing and then pushing again leaves exactly one block active while the
					// state hands over to the battle load.
					GameSystem.button_controller.BackLayer();
					GameSystem.button_controller.NextLayer();

					p.StartCoroutine(FriendMajor_battle());
				}
			}

			private IEnumerator
			FriendMajor_battle()
			{
				// Waits one frame before switching to the battle-start state.
				yield return 0;
				state_machine.SetState<BattleSelectState.FriendMajorArcanaState>();
			}
		}

		public class FriendMajorArcanaState : StateMachine<BattleSelectState>.StateModule
		{
			public override void OnEnter ()
			{
				state_machine.StartCoroutine(load(()=> {
				}));
			}
			
			public override void OnExit ()
			{
			}
			
			private IEnumerator
			load(System.Action in_end)
			{
				BattleSelectController p = state_machine.owner.scene_controller_;
				bool is_help = false;
				int useTicket = 0;

				// バトルデータの取得.
				FriendMajorCheckItemPopup.RoomType type = FriendMajorCheckItemPopup.RoomType.Create;
				// Uses the same room-type rule as friendmajor_use_open: a free ticket first, then
				// an enter status, otherwise Create.
				if (1 == p.friendmajor_.status_.free_ticket) {
					type = FriendMajorCheckItemPopup.RoomType.TicketCreate;
				}
				else if (API.GetFriendMajorStatusAPI.is_enter(p.friendmajor_.status_.status)) {
					type = FriendMajorCheckItemPopup.RoomType.In;
				}

				// The help flag is read from the confirm screen again rather than passed in. The
				// useTicket argument comes from the temporary value set in friendmajor_use_end.
				is_help = p.friendmajor_.confirm_script_.isHelp();
				if (AppGameData.temporary.battle_useTicket == 1) {
					useTicket = 1;
				}

				GameSystem.scene_manager.ActiveLoadingIcon(true);
				GameSystem.button_controller.NextLayer();
				// The loading icon and tap block are held only during the request. The branches
				// below then act on arcana_manager.error_code.
				yield return state_machine.StartCoroutine(GameSystem.arcana_manager.LoadFriendMajorData(
					type, is_help, "sample", useTicket));
				GameSystem.button_controller.BackLayer();
				GameSystem.scene_manager.ActiveLoadingIcon(false);
				// エラーによる移行.
				if (30014 == GameSystem.arcana_manager.error_code) {
					p.FriendMajorArcana_ppError(
						()=> state_machine.StartCoroutine(load(in_end))
						,
						()=> state_machine.StartCoroutine(p.FriendMajorArcanaState_cancel()));
				}
				else if (20139 == GameSystem.arcana_manager.error_code) {
					p.FriendMajorArcana_rightError(
						()=> state_machine.StartCoroutine(p.FriendMajorArcanaState_cancel()));
				}
				else if (30025 == GameSystem.arcana_manager.error_code
				         || 30026 == GameSystem.arcana_manager.error_code) {
					
					// For codes 30025 and 30026, the flow waits for the error popup to close
					// before cancelling.
					bool wait = true;
					API.ErrorCodeList.ErrorCodePopup(GameSystem.arcana_manager.error_code,
					                                 500, 
					                                 null,
					                                 (int in_flag)=> wait = false);
					while (wait) {
						yield return 0;
					}

					state_machine.StartCoroutine(p.FriendMajorArcanaState_cancel());
				}
				else if (30022 == GameSystem.arcana_manager.error_code
				         || 30034 == GameSystem.arcana_manager.error_code) {
					
					// Codes 30022 and 30034 show a fixed message over a backdrop and wait for it
					// to close, then return to the friend-major top.
					string msg = GameTextList.GetTable("Battle", "BATTLE_TEXT_72_FRIENDMAJOR").text;
					GameSystem.fade_controller.BackOn(
						FadeController.BackType.kBlack, 0, 499, 0.7f, 10);
					bool bwater = true;
					GameSystem.popup_manager.SetPopup(0
							, new Vector2(600.0f, 300.0f)
							, true
							, false
							, msg
							, null
							, null
							, null
							, true
							, 500
							, (int f)=> {
								bwater = false;
							}
					);
					while (bwater) {
						yield return 0;
					}

					state_machine.StartCoroutine(p.FriendMajorArcanaState_top());
				}
				// バトルスタート.
				else if (0 == GameSystem.arcana_manager.error_code) {
					// Sets return point 11 in both places before the scene change, so that
					// FriendMajorLoadState._switch takes its case 11 path on return.
					AppGameData.temporary.battle_returnPoint = 11;
					AppGameData.temporary.arcana_battle_container.battle_environment.return_point = 11;

					GameSystem.launcher.Setup();
					GameSystem.scene_manager.NextScene((int)SceneName.ArcanaBattle, true, true, null);
				}
				// エラー表示.
				else {
					// As in BigArcanaState, -2 becomes -1 before the popup. Closing the popup
					// restarts this load with the same in_end.
					if (-2 == GameSystem.arcana_manager.error_code) {
						GameSystem.arcana_manager.error_code = -1;
					}
					API.ErrorCodeList.ErrorCodePopup(GameSystem.arcana_manager.error_code, 500, null,
						(int in_flag)=> {
							state_machine.StartCoroutine(load(in_end));
						});
				}
			}
		}
		
		/// <summary>
		/// Fetches the friend-major log, shows it through log_script_ and returns to SelectState
		/// when it closes.
		/// </summary>
		public class FriendMajorLogState : StateMachine<BattleSelectState>.StateModule
		{
			public override void OnEnter ()
			{
				GameSystem.button_controller.NextLayer();
				state_machine.StartCoroutine(load(()=> {
					GameSystem.button_controller.BackLayer();

					BattleSelectController p = state_machine.owner.scene_controller_;
					GameSystem.fade_controller.BackOn(
						FadeController.BackType.kBlack, 0, 499, 0.7f, 3);
					p.friendmajor_.top_obj_.SetActive (true);

					GameSystem.button_controller.NextLayer();
					// A second block covers the log display. The log's close callback releases it,
					// removes the backdrop, hides top_obj_ and goes to SelectState.
					p.StartCoroutine(p.friendmajor_.log_script_.start(
										 p.friendmajor_.log_data_,
										 ()=> {
											GameSystem.fade_controller.BackOff(
												FadeController.BackType.kBlack);
											GameSystem.button_controller.BackLayer();
											p.friendmajor_.top_obj_.SetActive(false);
											state_machine.SetState<BattleSelectState.SelectState>();
										}
									 )
					);

				}));
			}
			
			public override void OnExit ()
			{
			}

			private IEnumerator
			load(System.Action in_end)
			{
				BattleSelectController p = state_machine.owner.scene_controller_;

				API.GetFriendMajorLogAPI api = new API.GetFriendMajorLogAPI(p);
				API.BattleGetFriendMajorLogPost post = new API.BattleGetFriendMajorLogPost();
				// The request is always sent with is_new set to 0.
				post.is_new = 0;
				api.SetPostParam(post);
				
				yield return state_machine.StartCoroutine(api.RequestToPost());

				int error_code = 0;
				if (null == api) {
					error_code = -1;
				}
				else if (null != api.data) {
					error_code = api.data.code;
				}
				else if (null != api.error_data) {
					error_code = api.error_data.code;
				}
				else {
					error_code = -1;
				}

				if (0 == error_code) {
					p.friendmajor_.log_data_ = api.data;
					// The stored list is reversed in place before in_end, so log_script_ receives
					// the entries in the opposite of the received order.
					p.friendmajor_.log_data_.list.Reverse();
					in_end();
				}
				else {
					// Any non-zero code shows an error popup, and closing it restarts load with
					// the same in_end.
					API.ErrorCodeList.ErrorCodePopup(error_code, 500, null,
						(int in_flag)=> {
							state_machine.StartCoroutine(load(in_end));
						});
				}
				
				yield break;
			}


		}
		

		public class SelectState : StateMachine<BattleSelectState>.StateModule
		{
			public override void OnEnter ()
			{
				state_machine.StartCoroutine(load(()=> {
				}));
			}

			public override void OnExit ()
			{
			}

			private IEnumerator
			load(System.Action in_end)
			{
				BattleSelectController controller = state_machine.owner.scene_controller_;

				GameSystem.button_controller.NextLayer();
				yield return state_machine.StartCoroutine(controller.SelectLoad());
				yield return state_machine.StartCoroutine(controller.SelectView());
				GameSystem.button_controller.BackLayer();

				// The return point is read and then cleared for every value, so a later entry to
				// SelectState does not act on it again.
				int cmd = AppGameData.temporary.battle_returnPoint;
				AppGameData.temporary.battle_returnPoint = 0;
				// Only return point 2 acts here. It presses select button 2 when the saved reserve
				// list has entries, and every other value does nothing.
				switch(cmd) {
				case 2:
					// フレンド大アルカナからの強制遷移なら再戦リスト画面へ.
					API.SavedBattle list = AppGameData.temporary.battle_reserveList;
					if (null != list.savedBattle) {
						controller.onclick_selectButton(2);
					}
					break;
				}
				in_end();
			}
		}

		/// <summary>
		/// SPアルカナ挑み確認画面.
		/// </summary>
		public class SpArcanaSelectState : StateMachine<BattleSelectState>.StateModule
		{
			private int user_select_;

			/// <summary>
			/// Raises the enter event.
			/// </summary>
			public override void OnEnter()
			{
				state_machine.StartCoroutine(_load());
			}
			
			/// <summary>
			/// Ons the initialize.
			/// </summary>
			private IEnumerator
			_load()
			{
				BattleSelectController owner = state_machine.owner.scene_controller_;

				// Blocks taps and runs the controller's load and view for the special arcana
				// selection, one after the other.
				GameSystem.button_controller.NextLayer();
				yield return state_machine.StartCoroutine(owner.SpArcanaSelect_load());
				yield return state_machine.StartCoroutine(owner.SpArcanaSelect_view());
			}

			/// <summary>
			/// Raises the proc event.
			/// </summary>
			public override void OnProc()
			{
			}

			/// <summary>
			/// Raises the on exit event.
			/// </summary>
			public override void OnExit()
			{
			}
		}	// private class SpArcanaSelectState

		/// <summary>
		/// SPアルカナ挑み画面.
		/// </summary>
		public class SpArcanaState : StateMachine<BattleSelectState>.StateModule
		{
			private int user_select_;

			/// <summary>
			/// Ons the enter.
			/// </summary>
			public override void OnEnter()
			{
				BattleSelectController controller = state_machine.owner.scene_controller_;

				// Removes the black backdrop, shows the jack window with the ready text and blocks
				// taps. The popup callback then stores the player's choice in user_select_.
				GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);

				// 小ウィンドウ設定.
				controller.SetSpArcanaJack(true);
				controller.jack_text_.text 
						= GameTextList.GetTable("Event", "EVENT_BATTLE_READY_JACK_TEXT").text;

				// ボタン押下を止める.
				GameSystem.button_controller.NextLayer();

				// 選択肢表示.
				controller.sp_arcana_popup.Setup((value)=>
				{
					user_select_ = value;
				}
				,controller.event_info);
			}
			
			/// <summary>
			/// Raises the proc event.
			/// </summary>
			public override void OnProc()
			{
				var controller = state_machine.owner.scene_controller_;

				// 選択終了待ち.
				if (controller.sp_arcana_popup.is_busy == false) {

					// Runs once the popup is no longer busy. It releases the block from OnEnter
					// and then dispatches on the stored choice.
					GameSystem.button_controller.BackLayer();

					// 1 is the amethyst side, 2 is the ticket side and 0 resets. Values other than
					// these select no branch.
					switch (user_select_) {
					case 1:
						// 事前交渉アメジスト側.
						int amethyst = GameSystem.user.header_data.user_item_.amethyst;
						int use_amethyst = controller.event_info.banner.use_amethyst;
						// For example, with 50 amethyst and a cost of 30, the confirmation talk
						// shows 30. With 20 amethyst, the shortage talk runs with 0 shown and then
						// leads to the store.
						if (amethyst >= use_amethyst) {
							// 事前交渉アメジスト.
							controller.talk_data_.select_result_ = false;
							controller.talk_data_.selectable_ = true;
							controller.talk_data_.show_use_amethyst_num_ = use_amethyst;
							controller.talk_data_.is_useTicket = false;
							controller.talk_data_.talk_text_bank_base_ =
								"EVENT_BATTLE_READY_RE_AMETHYST_01_R";
							state_machine.SetState<ProcessTalkState<UseAmethystConfirmation>>();
						} else {
							// アメジスト不足.
							controller.talk_data_.select_result_ = false;
							controller.talk_data_.selectable_ = true;
							controller.talk_data_.show_use_amethyst_num_ = 0;
							controller.talk_data_.is_useTicket = false;
							controller.talk_data_.talk_text_bank_base_ =
								"EVENT_BATTLE_READY_SHORTAGE_01_R";
							state_machine.SetState<ProcessTalkState<BuyAmethystState>>();
						}
						break;
					case 2:
						// チケット側.
						int use_ticket = controller.event_info.banner.use_ticket;
						// With enough tickets, no talk is shown. talk_data_ is filled as already
						// decided and the state goes directly to EventBattleAPIState with
						// is_useTicket set.
						if (GameSystem.user.item_data.event_battle_ticket >= use_ticket) {
							controller.talk_data_.select_result_ = true;
							controller.talk_data_.selectable_ = false;
							controller.talk_data_.is_useTicket = true;
							state_machine.SetState<EventBattleAPIState>();
						} else {
							// チケット不足.
							state_machine.SetState<ShortageTicket>();
						}
						break;
					// A choice of 0, which is also the field's default, resets the jack window and
					// reopens the selection.
					case 0:
						state_machine.SetState<ResetState>();
						break;
					}
				}
			}
			
			/// <summary>
			/// Raises the exit event.
			/// </summary>
			public override void OnExit()
			{
			}

			/// <param name="value">選択結果.</param>
			public void
			OnClick(int value)
			{
				// Stores a choice directly, the same way the popup callback in OnEnter does.
				this.user_select_ = value;
			}
		}
		
		/// <summary>
		/// アメジスト取得.
		/// </summary>
		private class BuyAmethystState : StateMachine<BattleSelectState>.StateModule
		{
			/// <summary>
			/// Raises the enter event.
			/// </summary>
			public override void OnEnter()
			{
				BattleSelectController controller = state_machine.owner.scene_controller_;
				// select_result_ is written by the ProcessTalkState selection callback, where it
				// is true only when the player picked option 1.
				if (controller.talk_data_.select_result_) {
					// 決定ならば処理.
					AmethystListOpen();
				} else {
					// 戻るなら大アルカナリセットに戻す.
					state_machine.SetState<ResetState>();
				}
			}

			/// <summary>
			/// Raises the proc event.
			/// </summary>
			public override void OnProc()
			{
			}
			
			/// <summary>
			/// Raises the exit event.
			/// </summary>
			public override void OnExit()
			{
			}

			/// <summary>
			/// アメジストリストを開く.
			/// </summary>
			private void
			AmethystListOpen()
			{
				// Blocks taps and dims the screen before the store opens. OnCloseStore undoes
				// both.
				GameSystem.button_controller.NextLayer();
				
				GameSystem.fade_controller.BackOn(
					FadeController.BackType.kBlack, 0, 0, 0.7f, 5);

				// end_product_ receives the cancel-error handler. The store's close and error
				// callbacks lead to OnCloseStore and AmethystBuyError.
				GameSystem.store_manager.end_product_ = AmethystBuyCancelError;
				GameSystem.store_manager.BirthCheckOpen(true, OnCloseStore, 600, 6, false, AmethystBuyError);
			}

			/// <summary>
			/// Ons the close store.
			/// </summary>
			/// <param name="f">Flag.</param>
			private void
			OnCloseStore(int f)
			{
				// However the store closes, the state goes back to ResetState, which reopens the
				// special arcana selection.
				GameSystem.store_manager.Close();

				GameSystem.button_controller.BackLayer();
				GameSystem.fade_controller.BackOff(
					FadeController.BackType.kBlack);
				state_machine.SetState<ResetState>();
			}

			/// <summary>
			/// Ams the thyst buy cancel error.
			/// </summary>
			/// <param name="error">Error.</param>
			private void
			AmethystBuyCancelError(string error)
			{
				// A null error string is ignored. Otherwise the error is logged and a popup is
				// shown, and closing that popup runs OnCloseStore.
				if (error != null) {
					Debug.LogError(error);
					API.ErrorCodeList.ErrorCodePopup(-1, 550, null, OnCloseStore);
				}
			}
			
			/// <summary>
			/// Ams the thyst buy error.
			/// </summary>
			/// <param name="flag">Flag.</param>
			private void
			AmethystBuyError(int flag)
			{
				// A purchase error opens the amethyst list again, pushing another tap block and
				// backdrop.
				AmethystListOpen();
			}
		}

		/// <summary>
		/// チケット不足.
		/// </summary>
		public class ShortageTicket : StateMachine<BattleSelectState>.StateModule
		{
			/// <summary>
			/// Set by the popup's close callback. OnProc polls it every frame and moves to
			/// ResetState once it is true.
			/// </summary>
			private bool closed_;

			/// <summary>
			/// Raises the enter event.
			/// </summary>
			public override void OnEnter()
			{
				var controller = state_machine.owner.scene_controller_;
				string msg = GameTextList.GetTable("Event", "EVENT_BATTLE_READY_SHORTAGE_TICKET").text;
				msg = string.Format(msg, controller.event_info.banner.use_amethyst);
				// The message template receives the banner's use_amethyst value as its only
				// argument.
				GameSystem.popup_manager.SetPopup(
					0,
					new Vector2(600.0f, 350.0f),
					true,
					false,
					msg,
					(flag) => {
						closed_ = true;
					},
					null,
					null,
					true,
					100);
			}
			
			/// <summary>
			/// Raises the proc event.
			/// </summary>
			public override void OnProc()
			{
				if (closed_) {
					// 終了したら大アルカナから.
					state_machine.SetState<ResetState>();
				}
			}
			
			/// <summary>
			/// Raises the exit event.
			/// </summary>
			public override void OnExit()
			{
			}
		}

		/// <summary>
		/// アメジスト使用確認.
		/// </summary>
		public class UseAmethystConfirmation : StateMachine<BattleSelectState>.StateModule
		{
			/// <summary>
			/// Raises the enter event.
			/// </summary>
			public override void OnEnter()
			{
				var controller = state_machine.owner.scene_controller_;
				var talk = controller.talk_data_;
				// Only an explicit cancel, where the talk was selectable and the result is false,
				// returns to ResetState. The ticket path arrives with selectable_ false and always
				// goes to the API.
				if (talk.selectable_ == true && talk.select_result_ == false) {
					// キャンセルなら終了.
					state_machine.owner.SetState<ResetState>();
				} else {
					// APIに行く.
					state_machine.SetState<EventBattleAPIState>();
				}
			}
			
			/// <summary>
			/// Raises the proc event.
			/// </summary>
			public override void OnProc()
			{
			}
			
			/// <summary>
			/// Raises the exit event.
			/// </summary>
			public override void OnExit()
			{
			}
		}
		
		/// <summary>
		/// イベントバトルAPI.
		/// </summary>
		private class EventBattleAPIState : StateMachine<BattleSelectState>.StateModule
		{
			/// <summary>
			/// Flags set by RequestFailure. OnProc checks them each frame, but only after the
			/// controller's event popup has closed.
			/// </summary>
			bool enabled_code70000_popup_;
			bool enabled_popup_goto_reset_;
			bool enabled_non_clear_popup_;
			bool enabled_failure_popup_;

			/// <summary>
			/// Raises the enter event.
			/// </summary>
			public override void OnEnter()
			{
				var controller = state_machine.owner.scene_controller_;

				//ボタン入力受付停止
				GameSystem.button_controller.NextLayer();

				// API.
				bool use_ticket = controller.talk_data_.is_useTicket;
				EventBattleAPI(use_ticket);
			}
			
			/// <summary>
			/// Raises the proc event.
			/// </summary>
			public override void
			OnProc()
			{
				// コード70000.
				if (enabled_code70000_popup_ 
					&& !state_machine.owner.scene_controller_.active_event_popup) {
					// Checked first, so this flag wins over the reset and retry flags. It sends
					// the screen back to SelectState through Code70000State.
					state_machine.SetState<Code70000State>();
					return;
				}

				// リセットに戻す系.
				if (enabled_popup_goto_reset_ || enabled_non_clear_popup_) {
					// Both reset flags restore the jack text before ResetState. The text depends
					// on whether the controller reports a big arcana.
					if (!state_machine.owner.scene_controller_.active_event_popup) {

						var controller = state_machine.owner.scene_controller_;
						if (controller.is_bigArcana()) {
							controller.jack_text_.text
								= GameTextList.GetTable("MyRoom", "MYROOM_JACK_TEXT_04").text;
						} else {
							controller.jack_text_.text
								= GameTextList.GetTable("MyRoom", "MYROOM_JACK_TEXT_01").text;
						}
						state_machine.owner.SetState<ResetState>();
						return;
					}
				}
				
				// 失敗した場合.
				if (enabled_failure_popup_) {
					if (!state_machine.owner.scene_controller_.active_event_popup) {
						var controller = state_machine.owner.scene_controller_;
						// A failed request is retried automatically once its popup closes, using
						// the same ticket choice. EventBattleAPI clears the flag so the retry is
						// issued only once.
						GameSystem.fade_controller.BackOn(
							FadeController.BackType.kBlack, 0, 201, 0.7f, 0);
						GameSystem.button_controller.NextLayer();
						bool use_ticket = controller.talk_data_.is_useTicket;
						EventBattleAPI(use_ticket);
						return;
					}
				}
			}
			
			/// <summary>
			/// Raises the exit event.
			/// </summary>
			public override
			void OnExit(
			)
			{
			}

			/// <summary>
			/// イベントバトルAPI.
			/// </summary>
			private void
			EventBattleAPI(
				bool use_ticket
			)
			{
				// Only the failure flag is cleared before each request. The other flags keep any
				// value set by an earlier failure.
				var controller = state_machine.owner.scene_controller_;

				// フラグ初期化.
				enabled_failure_popup_ = false;

				// ローディングを出す.
				GameSystem.scene_manager.ActiveLoadingIcon(true);

				// API.
				var api = new API.StartEventBattleAPI(state_machine);
				var post = new API.EventBattlePost();
				// The event id is sent as an unsigned value. useType is 1 for tickets and 2 for
				// amethyst.
				post.eventFlag = (uint)controller.event_info.event_id;
				if (use_ticket) {
					// チケット消費.
					post.useType = 1;
				} else {
					// アメジスト払い.
					post.useType = 2;
				}

				//----------2014/10/24　イベント用
				if (controller.event_info.banner.battleInfo != null) {
					// Only a battle with more than one stage sets up the quest counters. For
					// example, num 3 gives cnt_max 3, cnt_now 1 and stage_cnt 1, while num 1
					// leaves the post's stage fields as they are.
					if (1 < controller.event_info.banner.battleInfo.num) {
						Academy.GameData.BattleQuestInfo quest = AppGameData.temporary.arcana_battle_container.battle_environment.quest_info;
						quest.stage_id = controller.event_info.banner.battleInfo.stageId;
						quest.cnt_max = controller.event_info.banner.battleInfo.num;
						quest.cnt_now = 1;

						post.stage_id = controller.event_info.banner.battleInfo.stageId;
						post.stage_cnt = 1;
					}
				}
				//----------2014/10/24　イベント用　ここまで

				api.SetPostParam(post);
				
				// The request result arrives in RequestSuccess or RequestFailure below.
				state_machine.StartCoroutine(Request<API.EventBattlePost, API.EventBattleResponse>(
					api));
			}

			/// <summary>
			/// リクエスト成功.
			/// </summary>
			protected override void
			RequestSuccess(BaseAPIResponse in_response)
			{
				base.RequestSuccess(in_response);

				GameSystem.scene_manager.ActiveLoadingIcon(false);

				// On success, taps are blocked again and the state moves to
				// ResultEventBattleState, which saves and leaves the scene.
				GameSystem.button_controller.NextLayer();
				state_machine.owner.SetState<ResultEventBattleState>();
			}

			/// <summary>
			/// リクエスト失敗.
			/// </summary>
			protected override void
			RequestFailure(BaseAPIResponse in_response)
			{
				var controller = state_machine.owner.scene_controller_;
				base.RequestFailure(in_response);
				
				// Releases the block pushed in OnEnter, or by the retry in OnProc, so the error
				// popup can be closed.
				GameSystem.button_controller.BackLayer();
				
				GameSystem.scene_manager.ActiveLoadingIcon(false);
				
				// A code of 0 shows nothing and sets no flag.
				if (0 != in_response.code) {
					switch(in_response.code) {
					// Code 70000 is the only code shown with true as the second argument. It sets
					// the flag that returns to ResetState.
					case 70000:	// イベントバトル統合不可.
						controller.ShowPopup(in_response.code, true);
						enabled_popup_goto_reset_ = true;
						break;
					// Code 70001 sets enabled_code70000_popup_, which leads to Code70000State and
					// then SelectState.
					case 70001:	// コード.
						controller.ShowPopup(in_response.code, false);
						enabled_code70000_popup_ = true;
						break;
					case 70005:	// 未クリア.
						controller.ShowPopup(in_response.code, false);
						enabled_non_clear_popup_ = true;
						break;
					case 70007:	// アメジスト不足.
						controller.ShowPopup(in_response.code, false);
						enabled_popup_goto_reset_ = true;
						break;
					// These PP-related codes show a popup but set no flag, so OnProc makes no
					// transition after they close.
					case 20111:
					case 20112:
					case 20041:	// バトルPP不足.
						// 20041 WEBと表記揺れがある.
						controller.ShowPopup(in_response.code, false);
						break;
					// Any other code shows its popup and sets the flag that makes OnProc retry the
					// request once the popup closes.
					default:	// 失敗.
						controller.ShowPopup(in_response.code, false);
						enabled_failure_popup_ = true;
						break;
					}
				}
			}
		}

	
		private class ResultEventBattleState : StateMachine<BattleSelectState>.StateModule
		{
			/// <summary>
			/// Raises the enter event.
			/// </summary>
			public override void OnEnter()
			{
				// バトル直前に保存しておかないとローカルが更新されていない状態で復帰してしまう.
				ArcanaBattleResume.BattleSave(BattleResumeState.Start);

				// Moves to the battle scene straight after the save above.
				GameSystem.scene_manager.NextScene((int)SceneName.ArcanaBattle, true, true, null);
			}

			/// <summary>
			/// Raises the proc event.
			/// </summary>
			public override void OnProc()
			{
			}
		
			/// <summary>
			/// Raises the exit event.
			/// </summary>
			public override void OnExit()
			{
			}
		}
		
		/// <summary>
		/// コード70000.
		/// </summary>
		private class Code70000State : StateMachine<BattleSelectState>.StateModule
		{
			/// <summary>
			/// Raises the enter event.
			/// </summary>
			public override void OnEnter()
			{
				// 大アルカナから.
				state_machine.SetState<SelectState>();
			}
			
			/// <summary>
			/// Raises the proc event.
			/// </summary>
			public override void OnProc()
			{
			}
			
			/// <summary>
			/// Raises the exit event.
			/// </summary>
			public override void OnExit()
			{
			}
		}

		/// <summary>
		/// ジャックの会話を進めて次の状態へ.
		/// </summary>
		private class ProcessTalkState<NEXT_STATE> : StateMachine<BattleSelectState>.StateModule
			where NEXT_STATE : StateMachine<BattleSelectState>.StateModule, new()
		{
			private Academy.SpecialEvent.SpecialEventSelectables selectables_;
			private BattleSelectController.TalkSetting talk_data_;

			/// <summary>
			/// Raises the enter event.
			/// </summary>
			public override void OnEnter()
			{
				// Copies the controller's selectables and talk settings when the state is entered.
				// DirectionSync uses these copies for its text and mode.
				selectables_ = state_machine.owner.scene_controller_.selectables;
				talk_data_ = state_machine.owner.scene_controller_.talk_data_;
				state_machine.StartCoroutine(DirectionSync());
			}

			/// <summary>
			/// Raises the proc event.
			/// </summary>
			public override void OnProc()
			{
			}

			/// <summary>
			/// Raises the exit event.
			/// </summary>
			public override void OnExit()
			{
			}

			/// <summary>
			/// 会話表示と選択待ち.
			/// </summary>
			private IEnumerator
			DirectionSync()
			{
				BattleSelectController ctrl = state_machine.owner.scene_controller_;

				GameSystem.button_controller.NextLayer();

				// The text key comes from talk_text_bank_base_, and the template's argument 0
				// receives show_use_amethyst_num_. For example, a count of 30 is shown in the
				// confirmation text.
				string str = GameTextList.GetTable("Event", talk_data_.talk_text_bank_base_).text;
				str = string.Format(str, talk_data_.show_use_amethyst_num_);
				ctrl.jack_text_.text = str;

				// A non-selectable talk shows only an OK button. A selectable one shows the
				// amethyst choice, and its answer is written to select_result_.
				if (!talk_data_.selectable_) {
					// OKボタンのみ.
					ctrl.jack_ok_.gameObject.SetActive(true);
					ctrl.jack_ok_bg_.gameObject.SetActive(true);
					// The Android back key is routed to the OK button's OnClick while it is shown.
					// The OK callback clears this link again.
					ctrl.jack_ok_android_back_key_.SetSendMessageObject(ctrl.jack_ok_.gameObject, "OnClick");
					ctrl.jack_ok_.SetDelegate((int flag)=> {
						ctrl.jack_ok_.DelegateClear();
						ctrl.jack_ok_.gameObject.SetActive(false);
						ctrl.jack_ok_bg_.gameObject.SetActive(false);
						ctrl.jack_ok_android_back_key_.SetSendMessageObject(null, "OnClick");
					});
					// The OK callback hides the button, which ends this wait. The jack window is
					// then closed.
					while (ctrl.jack_ok_.gameObject.activeSelf) {
						yield return null;
					}
					ctrl.SetSpArcanaJack(false);
				} else {
					// 選択肢表示.
					selectables_.gameObject.SetActive(true);
					selectables_.VisibleAmethyst(true, talk_data_.show_use_amethyst_num_);
					// select_result_ becomes true only for option 1. Any other option leaves it
					// false, which the next state treats as a cancel.
					selectables_.Setup(false, 0, (int f)=> {
						ctrl.talk_data_.select_result_ = (f == 1);
					});
					// 選択終了待ち.
					while (selectables_.is_busy) {
						yield return 0;
					}
				}

				// Releases the block pushed at the start and moves to the state given as
				// NEXT_STATE, such as UseAmethystConfirmation or BuyAmethystState.
				GameSystem.button_controller.BackLayer();
				state_machine.SetState<NEXT_STATE>();
			}
		}

		/// <summary>
		/// 小ウィンドウ消去状態.
		/// </summary>
		public class ResetState : StateMachine<BattleSelectState>.StateModule
		{
			/// <summary>
			/// Raises the enter event.
			/// </summary>
			public override void
			OnEnter()
			{
				// Hides the jack window and sets the jack panel's sorting order to 2.
				var controller = state_machine.owner.scene_controller_;
				controller.SetSpArcanaJack(false);
				controller.jack_panel_.sortingOrder = 2;
				// Every reset leads back to the special arcana selection screen.
				state_machine.SetState<SpArcanaSelectState>();
			}
			
			/// <summary>
			/// Raises the proc event.
			/// </summary>
			public override void
			OnProc()
			{
			}
			
			/// <summary>
			/// Raises the exit event.
			/// </summary>
			public override void
			OnExit()
			{
			}
		}

		/// <summary>
		/// ステージリスト情報登録状態.
		/// </summary>
		public class StageAPIState : StateMachine<BattleSelectState>.StateModule
		{
			/// <summary>
			/// Raises the enter event.
			/// </summary>
			public override void OnEnter()
			{
				GameSystem.button_controller.NextLayer();
				state_machine.StartCoroutine(battleStart());
			}

			/// <summary>
			/// Raises the exit event.
			/// </summary>
			public override void OnExit()
			{
			}

			/// <summary>
			/// バトル開始.
			/// </summary>
			private IEnumerator
			battleStart(
			)
			{
				GameSystem.scene_manager.ActiveLoadingIcon(true);

				BattleSelectController p = state_machine.owner.scene_controller_;
				// A negative stage index sends stage_id and stage_cnt as -1. A valid index fills
				// them and the quest counters from the chosen stage, with cnt_now and stage_cnt
				// starting at 1.
				int stage_index = p.getStageIndex();
				int stage_id = -1;
				int stage_cnt = -1;
				// Both controller flags are turned into 1 or 0 for LoadEnemyData.
				int useTicket = (p.getUseTicket() ? 1 : 0);
				int is_tarot  = (p.is_tarot_battle ? 1 : 0);
				if (0 <= stage_index) {
					var stage = p.getStageInfo(stage_index);
					stage_id = stage.stage_id;
					
					Academy.GameData.BattleQuestInfo quest = AppGameData.temporary.arcana_battle_container.battle_environment.quest_info;
					quest.stage_id = stage.stage_id;
					quest.cnt_max = stage.stage_num;
					quest.cnt_now = 1;

					stage_cnt = 1;
				}

				// The loading icon covers the request only. The tap block from OnEnter stays on
				// until a branch below releases it.
				yield return state_machine.StartCoroutine(
					GameSystem.arcana_manager.LoadEnemyData(true,
					                                        -1,
					                                        -1,
					                                        -1,
					                                        true,
					                                        true,
					                                        stage_id,
					                                        stage_cnt,
				                                            useTicket,
					                                        is_tarot));

				GameSystem.scene_manager.ActiveLoadingIcon(false);

				// The retry callback restarts battleStart without pushing a block, since the one
				// from OnEnter is still active. The cancel callbacks release it.
				if (30014 == GameSystem.arcana_manager.error_code) {
					p.BigArcana_ppError(
						()=> state_machine.StartCoroutine(battleStart())
						,
						()=> GameSystem.button_controller.BackLayer());
				} else if (20139 == GameSystem.arcana_manager.error_code) {
					p.BigArcana_rightError(
						()=> GameSystem.button_controller.BackLayer());
				} else if (0 == GameSystem.arcana_manager.error_code) {
					// On success, the button flags are cleared and the launcher is set up before
					// the scene change to the battle.
					GameSystem.button_controller.OutButtonFlagAll();
					GameSystem.launcher.Setup();
					GameSystem.scene_manager.NextScene((int)SceneName.ArcanaBattle, true, true, null);
				} else if (0 != GameSystem.arcana_manager.error_code) {
					// The block is released before the error popup. The retry callback pushes it
					// again, because battleStart does not push one itself.
					GameSystem.button_controller.BackLayer();
					if (-2 == GameSystem.arcana_manager.error_code) {
						GameSystem.arcana_manager.error_code = -1;
					}
					API.ErrorCodeList.ErrorCodePopup(GameSystem.arcana_manager.error_code,
						500, 
						null,
						(int in_flag)=> {
							GameSystem.button_controller.NextLayer();
							state_machine.StartCoroutine(battleStart());
						});
					yield break;
				}
			}
		}

		/// <summary>
		/// Arcana pick no list情報登録状態.
		/// </summary>
		public class StageNoState : StateMachine<BattleSelectState>.StateModule
		{
			/// <summary>
			/// Raises the enter event.
			/// </summary>
			public override void OnEnter()
			{
				state_machine.StartCoroutine(load(()=> {
				}));
			}
			
			/// <summary>
			/// Raises the exit event.
			/// </summary>
			public override void OnExit()
			{
			}

			/// <summary>
			/// ロード.
			/// </summary>
			private IEnumerator
			load(System.Action in_end)
			{
				BattleSelectController controller = state_machine.owner.scene_controller_;

				// Loads and shows the stage-number view in order. The empty in_end means the state
				// stays until another state is set.
				yield return state_machine.StartCoroutine(controller.StageNoLoad());
				yield return state_machine.StartCoroutine(controller.StageNoView());
				in_end();
			}
		}

		/// <summary>
		/// Arcana pick list情報登録状態.
		/// </summary>
		public class StageState : StateMachine<BattleSelectState>.StateModule
		{
			/// <summary>
			/// Raises the enter event.
			/// </summary>
			public override void OnEnter()
			{
				state_machine.StartCoroutine(load(()=> {
				}));
			}
			
			/// <summary>
			/// Raises the exit event.
			/// </summary>
			public override void OnExit()
			{
			}

			/// <summary>
			/// ロード.
			/// </summary>
			private IEnumerator
			load(System.Action in_end)
			{
				BattleSelectController controller = state_machine.owner.scene_controller_;
				// Loads and shows the stage list in order. The empty in_end leaves any further
				// transition to the screen's own handlers.
				yield return	state_machine.StartCoroutine(controller.StageLoad());
				yield return	state_machine.StartCoroutine(controller.StageView());
				in_end();
			}
		}
		
		public class ReserveListState : StateMachine<BattleSelectState>.StateModule
		{
			public override void OnEnter ()
			{
				// The backdrop is shown before the reserve list is loaded and viewed.
				GameSystem.fade_controller.BackOn(
					FadeController.BackType.kBlack, 0, 299, 0.7f, 0);
				state_machine.StartCoroutine(load(()=> {
				}));
			}

			public override void OnExit ()
			{
			}
			private IEnumerator
			load(System.Action in_end)
			{
				BattleSelectController controller = state_machine.owner.scene_controller_;

				yield return state_machine.StartCoroutine(controller.ReserveLoad());
				yield return state_machine.StartCoroutine(controller.ReserveView());
				in_end();
			}
		}


		public class ReserveListAPIState : StateMachine<BattleSelectState>.StateModule
		{
			/// <summary>
			/// Ons the enter.
			/// </summary>
			public override void
			OnEnter()
			{
			}
			
			/// <summary>
			/// Ons the proc.
			/// </summary>
			public override void
			OnProc()
			{
			}
			
			/// <summary>
			/// Ons the exit.
			/// </summary>
			public override void
			OnExit()
			{
			}


			private void
			EventBattleAPI(
					bool use_ticket
					)
			{
			}

			/// <summary>
			/// リクエスト成功.
			/// </summary>
			protected override void RequestSuccess(BaseAPIResponse in_response)
			{
			}
			
			/// <summary>
			/// リクエスト失敗.
			/// </summary>
			protected override void 
			RequestFailure(BaseAPIResponse in_response)
			{
			}
		}


		/// <summary>
		///  大アルカナの戦闘準備.
		/// </summary>
		public class TarotBattleState : StateMachine<BattleSelectState>.StateModule
		{
			/// <summary>
			/// Raises the enter event.
			/// </summary>
			public override void
			OnEnter()
			{
//チュートリアルMARK
				if (GameSystem.tutorial_contrller.IsTutorial(TutorialContrller.TutorialSequence.kTarotBattle)) {
					

					// 操作無効.
					GameSystem.button_controller.NextLayer();
					// During the tarot tutorial, taps are blocked and the screen fades before a
					// TutorialState component is added to this object to run the sequence.
					GameSystem.fade_controller.FadeOn(0, 0.5f, default(Color));
					
					// The first callback only fades out. The second fades out, restores all button
					// flags and then starts the normal tarot load.
					TutorialState tutorial = state_machine.gameObject.AddComponent<TutorialState>();
					tutorial.StartTutorial(
						TutorialContrller.TutorialSequence.kTarotBattle,
						()=> {
							// 直後のフェード非表示.
							GameSystem.fade_controller.FadeOff();
						},
						()=> {
							GameSystem.fade_controller.FadeOff();
							// 操作権を戻して.
							GameSystem.button_controller.ResetButtonFlagAll();
							// ロード.
							state_machine.StartCoroutine(load(()=> {
							}));
						},
						(SceneName)GameSystem.scene_manager.current_scene_id,
						(SceneName)GameSystem.scene_manager.current_scene_id);
				} else {
					state_machine.StartCoroutine(load(()=> {
					}));
				}
			}

			// アメジストリスト上移行待ち.
			private bool amethyst_list_wait_;

			/// <summary>
			/// Raises the exit event.
			/// </summary>
			public override void
			OnExit()
			{
			}

			/// <summary>
			/// 状態取得.
			/// </summary>
			private IEnumerator
			load(System.Action in_end)
			{
				yield return state_machine.StartCoroutine(_StateCoroutine());
				in_end();
			}
			private IEnumerator
			_StateCoroutine()
			{
				// 初回フラグ.
				bool first_time = (GameSystem.user.user_info.tarot_battle_free == 1) ? true : false;
				
				// 進行フラグ.
				bool next = false;

				// 判定結果.
				bool result = false;
				
				// The yes/no widget is shared by every question in this coroutine. Its is_busy
				// flag is what each wait polls.
				BattleSelectController controller = state_machine.owner.scene_controller_;
				Academy.SpecialEvent.SpecialEventYesnotables yesno = controller.yesnotables;
				
				// 小ウィンドウの背景表示.
				controller.jack_baloon1_.gameObject.SetActive(true);
				controller.SetSpArcanaJack(true);
	
				// When tarot_battle_free is 1, the first-time path asks only yes or no. The later
				// path shows the amethyst cost and checks the balance.
				if (first_time) {
					//
					// 初回.
					//
					GameSystem.button_controller.NextLayer();
					
					// ジャック表示.
					GameTextBank.TextTable TAROT_BATTLE_JACK
							= GameTextBank.GameTextList.GetTable("MyRoom", "MYROOM_JACK_TEXT_08");
					string jack_text = TAROT_BATTLE_JACK.text;
					controller.jack_text_.text = jack_text;
					
					// 挑むか表示.
					yesno.gameObject.SetActive(true);
					// result is true only for option 1. In the first-time path, it alone decides
					// whether the tarot battle starts.
					yesno.Setup(false, 0, (int f)=> {
						result = (f == 1) ?
								true : false;
					});
					
					// 選択終了待ち.
					while (yesno.is_busy) {
						yield return null;
					}

					GameSystem.button_controller.BackLayer();
					
					// 進行フラグ.
					next = result;
				} else {
					//
					// ２回目以降.
					//
					int use_amethyst_num = GameSystem.user.user_info.tarot_battle_use_amethyst;
					
					// ボタン押下を止める.
					GameSystem.button_controller.NextLayer();
					// アメジストの消費個数.
					TarotAmethyst tarot_amethyst = controller.tarot_amethyst_root_;
					// The widget shows the cost read from tarot_battle_use_amethyst. The same
					// number fills argument 0 of the jack text.
					tarot_amethyst.SetAmethystNum(use_amethyst_num);
					
					// ジャック表示.
					GameTextBank.TextTable TAROT_BATTLE_USE_AMETHYST
							= GameTextBank.GameTextList.GetTable("Event", "TAROT_BATTLE_AMETHYST_READY_JACK_TEXT");
					string jack_text = TAROT_BATTLE_USE_AMETHYST.text;
					jack_text = string.Format(jack_text, use_amethyst_num);
					controller.jack_text_.text = jack_text;
					
					// 選択肢表示.
					yesno.gameObject.SetActive(true);
					tarot_amethyst.SetUsePosition(true);
					tarot_amethyst.gameObject.SetActive(true);
					yesno.Setup(false, 0, (int f)=> {
						result = (f == 1) ? true : false;
					});
					
					// 選択終了待ち.
					while (yesno.is_busy) {
						yield return null;
					}

					// アメジスト非表示.
					tarot_amethyst.gameObject.SetActive(false);

					// ボタン操作のブロック解除.
					GameSystem.button_controller.BackLayer();
					
					// A yes is only checked against the balance. For example, a cost of 10 with
					// exactly 10 owned passes, while 4 owned leads to the shortage question.
					if (result) {
						int amethyst = GameSystem.user.header_data.user_item_.amethyst;
						if (amethyst < use_amethyst_num) {
							// アメジスト不足.
							controller.jack_text_.text
									= GameTextBank.GameTextList.GetTable("Event", "EVENT_BATTLE_READY_SHORTAGE_01_R").text;
							yesno.gameObject.SetActive(true);
							yesno.Setup(false, 0, (int f)=> {
								result = (f == 1) ? true : false;
							});
							
							// 選択終了待ち.
							while (yesno.is_busy) {
								yield return null;
							}
							
							if (result) {
								// アメジスト購入.
								result = false;
								// Accepting the purchase forces result to false, so after the
								// store closes the flow returns to SelectState instead of starting
								// the battle.
								amethyst_list_wait_ = true;
								AmethystListOpen();
								// amethyst_list_wait_ is cleared only by OnCloseStore, so this
								// loop waits for the store to close.
								while (amethyst_list_wait_) {
									yield return null;
								}
							}
						}
					}
					
					// 判定で移行.
					next = result;
				}
				
				// 小ウィンドウの背景非表示.
				controller.jack_baloon1_.gameObject.SetActive(false);
				controller.SetSpArcanaJack(false);

				// Starting records is_tarot_free from the first-time flag. TarotStartAPIState uses
				// it to choose useType 1 or 2.
				if (next) {
					// 挑む.
					BattleSelectController owner = state_machine.owner.scene_controller_;
					owner.is_tarot_free = false;
					if (first_time) {
						owner.is_tarot_free = true;
					}
					state_machine.SetState<TarotStartAPIState>();
				} else {
					// ステージ一覧に戻る.
					state_machine.SetState<SelectState>();
				}
			}

			/// <summary>
			/// アメジストリストを開く.
			/// </summary>
			private void
			AmethystListOpen()
			{
				// Same store handling as BuyAmethystState, except that closing only clears
				// amethyst_list_wait_ and leaves the state change to _StateCoroutine.
				GameSystem.button_controller.NextLayer();
				
				GameSystem.fade_controller.BackOn(
					FadeController.BackType.kBlack, 0, 0, 0.7f, 5);

				GameSystem.store_manager.end_product_ = AmethystBuyCancelError;
				GameSystem.store_manager.BirthCheckOpen(true, OnCloseStore, 600, 6, false, AmethystBuyError);
			}
			
			/// <summary>
			/// Ons the close store.
			/// </summary>
			/// <param name="f">Flag.</param>
			private void
			OnCloseStore(int f)
			{
				GameSystem.store_manager.Close();

				GameSystem.button_controller.BackLayer();
				GameSystem.fade_controller.BackOff(
					FadeController.BackType.kBlack);

				// Ends the wait loop in _StateCoroutine. The tap block and backdrop from
				// AmethystListOpen were removed just above.
				amethyst_list_wait_ = false;
			}
			
			/// <summary>
			/// Ams the thyst buy cancel error.
			/// </summary>
			/// <param name="error">Error.</param>
			private void
			AmethystBuyCancelError(string error)
			{
				// A null error string is ignored. Otherwise the error is logged and a popup is
				// shown, and closing it runs OnCloseStore.
				if (error != null) {
					Debug.LogError(error);
					API.ErrorCodeList.ErrorCodePopup(-1, 550, null, OnCloseStore);
				}
			}
			
			/// <summary>
			/// Ams the thyst buy error.
			/// </summary>
			/// <param name="flag">Flag.</param>
			private void
			AmethystBuyError(int flag)
			{
				// A purchase error reopens the store, pushing another tap block and backdrop.
				AmethystListOpen();
			}
		}
		/// <summary>
		/// 大アルカナの戦闘開始API.
		/// </summary>
		public class TarotStartAPIState : StateMachine<BattleSelectState>.StateModule
		{
			/// <summary>
			/// Raises the enter event.
			/// </summary>
			public override void OnEnter()
			{
				// ボタン操作権制御.
				GameSystem.button_controller.NextLayer();
				
				// ローディング開始.
				GameSystem.scene_manager.ActiveLoadingIcon(true);

				// The block and loading icon set just above stay on for the request. Each branch
				// of battleStart turns the icon off.
				state_machine.StartCoroutine(battleStart());
			}
			
			/// <summary>
			/// Raises the exit event.
			/// </summary>
			public override void
			OnExit()
			{
			}
			
			/// <summary>
			/// バトル開始.
			/// </summary>
			private IEnumerator
			battleStart()
			{
				BattleSelectController owner = state_machine.owner.scene_controller_;

				var api = new API.TarotBattleStartAPI(GameSystem.instance);
				var post_data = new API.TarotBattleStartPost();
				post_data.stage_cnt = 1;
				// A free first battle sends useType 1. Every later battle sends 2, which pays with
				// amethyst.
				post_data.useType = (owner.is_tarot_free) ? 1 : 2;
				
				api.SetPostParam(post_data);
				yield return state_machine.StartCoroutine(api.RequestToPost());

				// The code is taken from data, then from error_data, and is otherwise -1.
				int error_code = 0;
				if (null == api) {
					error_code = -1;
				} else if (null != api.data) {
					error_code = api.data.code;
				} else if (null != api.error_data) {
					error_code = api.error_data.code;
				} else {
					error_code = -1;
				}
				
				// Codes 70007 and 30030 each show their own tarot text. Closing the popup releases
				// the block, removes the backdrop and returns to SelectState.
				if (70007 == error_code) {
					// 失敗.
					GameSystem.scene_manager.ActiveLoadingIcon(false);

					GameTextBank.TextTable TAROT_FAIL_TXT
							= GameTextBank.GameTextList.GetTable("Tarot","TAROT_TEXT_01");
					string tarot_fail_text = TAROT_FAIL_TXT.text;
					GameSystem.popup_manager.SetPopup(
						0,
						new Vector2(600.0f, 350.0f),
						true,
						false,
						tarot_fail_text,
						(flag) => {
							// ボタン操作末台戻す.
							GameSystem.button_controller.BackLayer();
							// タロットから出る
							GameSystem.fade_controller.BackOff(
								FadeController.BackType.kBlack);
							state_machine.SetState<SelectState>();
						});
				} else if (30030 == error_code) {
					GameSystem.scene_manager.ActiveLoadingIcon(false);

					string tarot_no_reward = GameTextBank.GameTextList.GetTable("Tarot","TAROT_TEXT_02").text;;
					GameSystem.popup_manager.SetPopup(
						0,
						new Vector2(600.0f, 350.0f),
						true,
						false,
						tarot_no_reward,
						(flag) => {
							// ボタン操作末台戻す.
							GameSystem.button_controller.BackLayer();
							// タロットから出る
							GameSystem.fade_controller.BackOff(
								FadeController.BackType.kBlack);
							state_machine.SetState<SelectState>();
						});
				} else if (0 == error_code) {
					// ローディングOFF.
					GameSystem.scene_manager.ActiveLoadingIcon(false);
					
					// The locally held amethyst is reduced only for useType 2. For example, 25
					// owned and a cost of 10 leaves 15.
					if (2 == post_data.useType) {
						// ローカルのアメジストを消費したことにする.
						GameSystem.user.header_data.user_item_.amethyst
								-= GameSystem.user.user_info.tarot_battle_use_amethyst;
					}
					
					// 次へ.
					// 保存用.
					ArcanaBattleResume.BattleSave(BattleResumeState.Start);
					
					GameSystem.launcher.Setup();
					GameSystem.scene_manager.NextScene((int)SceneName.ArcanaBattle, true, true, null);

				}
				else {
					// ローディングOFF.
					GameSystem.scene_manager.ActiveLoadingIcon(false);
					// ボタン操作末台戻す.
					GameSystem.button_controller.BackLayer();
					
					// Any other non-zero code releases the block before the popup. Closing it
					// blocks taps again and repeats the request.
					API.ErrorCodeList.ErrorCodePopup(error_code,
						500,
						null,
						(int in_flag)=> {
							GameSystem.button_controller.NextLayer();
							state_machine.StartCoroutine(battleStart());
						}
					);
				}
			}
		}
	}
}

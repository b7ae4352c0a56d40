/*
 * Runs the my-room scene as a finite-state machine whose nested state classes each do one step and
 * then hand control to the next through SetState or NextState. The path is InitializeState,
 * RestoreState, SetupState, MyRoomConnectionState, GetTweetState,
 * GetPredictionChatBoardRankingState, HomeConnectionState, LoadResourceState, FadeInState with
 * ReleaseTitleConnectionState, NoticeInformationState, BeforeTheStartOfCheckState,
 * FriendMajorPresentState and MajorArcanaCheckAlertState, ending in IdleState. The states share
 * the owner's my_room controller set in onStart, the title data saved by
 * ReleaseTitleConnectionState, and the web view helpers. Server-calling states show the loading
 * icon and push a button layer on entry, undo both on success, and on failure show an error popup
 * whose button re-enters the same state to retry.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Academy;

namespace Academy
{
	namespace MyRoom
	{
		/// <summary>
		/// The owner of its own state machine; onUpdate drives the current state's OnProc every
		/// frame, and nested states reach this object through state_machine.owner.
		/// </summary>
		public class MyRoomState : FSM.StateMachine<MyRoomState>
		{
			/// <summary>
			/// Prefab for the special event print object, cloned lazily by EventPrintInstance and
			/// dropped in onRelease.
			/// </summary>
			[SerializeField]
			private SpecialEvent.SpecialEventPrintObject		event_print_prefab_ = null;
			/// <summary>
			/// The clone of event_print_prefab_, or null until EventPrintInstance is first read.
			/// </summary>
			private SpecialEvent.SpecialEventPrintObject		event_print_obj_ = null;

			/// <summary>
			/// Result of the release-title request, written by ReleaseTitleConnectionState and read
			/// in BeforeTheStartOfCheckState.ReleaseTitleButton to rebuild the degree list; it is
			/// null when the response was not of this type.
			/// </summary>
			private API.ReleaseTitleData release_title_data_;
			/// <summary>
			/// Cast from GameSystem.scene_controller in onStart, before the first state is set, so
			/// every state can rely on it being assigned.
			/// </summary>
			private MyRoomController my_room;
			/// <summary>
			/// The web view created by CreateWebview, cleared again by DeleteWebview.
			/// </summary>
			private WebViewController webViewObject;
			public enum EventFlag : int {
				FINISH,
			}

			protected override void onAwake()
			{
				// Registers this component as the owner that nested states reach through
				// state_machine.owner.
				SetOwner(this);
			}

			protected override void onStart()
			{
				// my_room must be set before SetState, because InitializeState reads it as soon as
				// it is entered.
				my_room = (MyRoomController)GameSystem.scene_controller;
				SetState<InitializeState>();
			}

			protected override void onUpdate()
			{
				mainState.OnProc();
			}

			/// <summary>
			/// Drops the prefab reference and destroys the clone's GameObject, so a later
			/// EventPrintInstance read would clone again.
			/// </summary>
			protected override void onRelease()
			{
				event_print_prefab_ = null;

				if (event_print_obj_ != null) {
					Destroy(event_print_obj_.gameObject);
					event_print_obj_ = null;
				}
			}
			/// <summary>
			/// Lazily clones the prefab on first read and parents it under this object with zero
			/// position, no rotation and unit scale, so the clone sits exactly at this object's
			/// origin; later reads return the same clone.
			/// </summary>
			private SpecialEvent.SpecialEventPrintObject EventPrintInstance
			{
				get {
					if (event_print_obj_ == null) {
						event_print_obj_ = Instantiate(event_print_prefab_);
						event_print_obj_.transform.parent        = this.transform;
						event_print_obj_.transform.localPosition = Vector3.zero;
						event_print_obj_.transform.localRotation = Quaternion.identity;
						event_print_obj_.transform.localScale    = Vector3.one;
					}
					return event_print_obj_;
				}
			}

			/// <summary>
			/// Creates the shared web view, loads and draws the URL, and sets in_end as its close
			/// callback; in_active is passed to MoveButtonActive. The caller must call
			/// DeleteWebview from in_end to remove it.
			/// </summary>
			private void CreateWebview(string url, WebViewController.PushCallback in_end, bool in_active = false)
			{
				Debug.Log("URL:" + url);
				webViewObject = GameSystem.CreateWebView();
				webViewObject.Init();
				webViewObject.LoadURL(url);
				webViewObject.Draw(true);
				webViewObject.MoveButtonActive(in_active);
				webViewObject.close_call_back = in_end;
			}
			private void DeleteWebview()
			{
				GameSystem.DeleteWebView();
				webViewObject = null;
			}

			/// <summary>
			/// Has no entry or exit behaviour and is not reached by any SetState call in this file.
			/// </summary>
			public class ArcanaBookState : FSM.StateMachine<MyRoomState>.StateModule
			{
				public override void OnEnter()
				{
				}

				public override void OnExit()
				{
				}
			}
			/// <summary>
			/// Runs the chain of popups shown before the room becomes usable, then opens the battle
			/// list and moves to FriendMajorPresentState.
			/// </summary>
			public class BeforeTheStartOfCheckState : FSM.StateMachine<MyRoomState>.StateModule
			{
				#region プライベート変数
				private const int BIG_ARCANA_REWARD_JACKMAN = 1;
				/// <summary>
				/// Set once GameSystem.launcher.Setup has been run by the first title popup, so
				/// later titles in the same visit skip that setup.
				/// </summary>
				private bool badge_check_flag_;
				#endregion
				#region パブリック・プロテクテッド関数
				/*==========================================================================*/
				/*  インターフェース                                                        */
				/*==========================================================================*/
				/// <summary>
				/// 開始処理コールバック関数（必須）
				/// </summary>
				public override void OnEnter()
				{
					// The battle list is opened only after every check coroutine has finished, so
					// it appears after all popups are closed.
					state_machine.StartCoroutine(BeforeTheStartOfCheck(() =>
					{
						MyRoomController my_room = state_machine.owner.my_room;
						my_room.myroom_manager_.myroom_menu_.OpenBattleList();
					
						state_machine.SetState<FriendMajorPresentState>();
					}));
				}

				/// <summary>
				/// 終了処理コールバック関数（必須）
				/// </summary>
				public override void OnExit()
				{
				}
				#endregion
				#region プライベート関数
				/*==========================================================================*/
				/*  育成画面表示前にポップアップ出現                                        */
				/*==========================================================================*/
				private System.Collections.IEnumerator BeforeTheStartOfCheck(System.Action in_end)
				{
					// The fortune popup is shown only on the first login and only while today's
					// fortune exists and is unchecked; DivinationCheck sets is_check, so it does
					// not appear again.
					if (GameSystem.user.is_first_login && (AppGameData.temporary.daily_fortune != null && AppGameData.temporary.daily_fortune.is_check == false)){
						// 今日の運勢確認
						yield return state_machine.StartCoroutine(DivinationCheck());
					}
					// ランキングの変動確認
					yield return state_machine.StartCoroutine(ClassRankingCheck());
					// 称号解放の確認
					yield return state_machine.StartCoroutine(ReleaseDegreeCheck());
					// 新聞確認
					yield return state_machine.StartCoroutine(DailyPrintCheck());
					// スペシャルイベント結果発表フェーズのサーバ処理などを行う
					yield return state_machine.StartCoroutine(SpecialEvent.SpecialEventPrintProsess.TaskCheck(state_machine.owner, state_machine.owner.EventPrintInstance));

					// Clearing login_flag here, after DailyPrintCheck has read it, means the
					// login-only branches in DailyPrintCheck and NoticeInformationState run only
					// on the first pass after login.
					AppGameData.temporary.login_flag = false;
					in_end();
				}

				/*==========================================================================*/
				/*  ランキング報酬ポップアップ確認                                          */
				/*==========================================================================*/
				private System.Collections.IEnumerator ClassRankingCheck()
				{
					// Ranking data is shown once: first the class-change popup, then the
					// rank-reward popup only if either present exists, then the data is cleared so
					// a later visit skips it.
					if (AppGameData.temporary.ranking_log_data != null){
						state_machine.owner.my_room.myroom_manager_.reward_popup_.OpenStart(RewardPopup.RewardType.ClassChange, AppGameData.temporary.ranking_log_data);
						while(state_machine.owner.my_room.myroom_manager_.reward_popup_.IsOpen()){
							yield return null;
						}

						if(IsRankingPresentExists()){
							state_machine.owner.my_room.myroom_manager_.reward_popup_.OpenStart(RewardPopup.RewardType.Rank, AppGameData.temporary.ranking_log_data);
							while(state_machine.owner.my_room.myroom_manager_.reward_popup_.IsOpen()){
								yield return null;
							}
						}
						// Called after both popups have closed, whether or not the reward popup
						// was shown.
						state_machine.owner.my_room.myroom_manager_.reward_popup_.RewardAllEnd();
						AppGameData.temporary.ranking_log_data = null;
					}
				
					// Waits for any other popup to close, so the next check never opens a popup
					// over an open one.
					while(GameSystem.popup_manager.PopupIsActive()){
						yield return null;
					}
				}

				/// <summary>
				/// 報酬存在テスト
				/// </summary>
				/// <returns></returns>
				private bool IsRankingPresentExists()
				{
					// True when either the class or the private rank present is non-null;
					// ranking_log_data must not be null, which ClassRankingCheck guarantees before
					// calling.
					return AppGameData.temporary.ranking_log_data.classRankPresent != null || AppGameData.temporary.ranking_log_data.privateRankPresent != null;
				}

				/*==========================================================================*/
				/*  称号ポップアップ確認                                                    */
				/*==========================================================================*/
				private System.Collections.IEnumerator ReleaseDegreeCheck()
				{
					// Shows the first pending title and removes it before opening the popup. After
					// the popup closes it calls itself while entries remain, so titles appear one
					// at a time in list order. With three pending titles, the first call shows
					// title one, its recursive call shows title two and recurses for title three,
					// and every loop ends once the list is empty.
					if (AppGameData.temporary.release_degree_list.Count>0)
					{
						API.DegreeListData l_data = AppGameData.temporary.release_degree_list[0];
						MyRoomManager l_manager = state_machine.owner.my_room.myroom_manager_;

						if (badge_check_flag_ == false)
						{
							// ランチャーインフォメーションのセットアップ
							GameSystem.launcher.Setup();
							badge_check_flag_ = true;
						}

						// The title name is wrapped in bold and italic tags for the popup's title
						// line.
						string degree_text = string.Format("[b][i]{0}[/i][/b]", l_data.degreeName);
						string description_text = l_data.explanation;
						string bottom_text = string.Empty;
						// Titles carrying a reward get the bottom text from the text table; all
						// others get an empty bottom line.
						if (l_data.reward == true)
						{
							bottom_text = GameTextBank.GameTextList.GetTable("Popup", "DEGREE_POP_TEXT_01").text;
						}
						else
						{
							bottom_text = string.Empty;
						}

						// Removed before the popup opens, so ReleaseTitleButton sees a count of
						// zero when the last title's button is pressed.
						AppGameData.temporary.release_degree_list.RemoveAt(0);

						// The black backdrop is drawn at depth 199, one below the popup depth of
						// 200 passed on the next line, so it sits just behind the popup.
						GameSystem.fade_controller.BackOn(global::Academy.UI.FadeController.BackType.kBlack, 0, 199, 0.7f);
						l_manager.degree_pop.DegreePopupActive(200, description_text, degree_text, bottom_text, ReleaseTitleButton);

						while (l_manager.degree_pop.PopupIsActive())
						{
							yield return null;
						}
						while(AppGameData.temporary.release_degree_list.Count != 0){
							yield return state_machine.StartCoroutine(ReleaseDegreeCheck());
						}
					}

					while(GameSystem.popup_manager.PopupIsActive()){
						yield return null;
					}
				}

				/// <summary>
				/// Button callback for each title popup; it acts only once no titles remain, hiding
				/// the backdrop and rebuilding the whole degree list from the stored release-title
				/// data.
				/// </summary>
				private void ReleaseTitleButton(int flag)
				{
					if (AppGameData.temporary.release_degree_list.Count == 0)
					{
						GameSystem.fade_controller.BackOff(global::Academy.UI.FadeController.BackType.kBlack);
						AppGameData.temporary.degree_list.Clear();

						API.ReleaseTitleData l_release_title_data = state_machine.owner.release_title_data_;
						for (int l_i = 0; l_i < l_release_title_data.userTitle.Count; l_i++)
						{
							Academy.GameData.DegreeData l_degree_data = new Academy.GameData.DegreeData();
							
							l_degree_data.id = (int)l_release_title_data.userTitle[l_i].degreeId;
							l_degree_data.name = l_release_title_data.userTitle[l_i].degreeName;
							// The page and sort values are shifted down by one, so page 1 becomes
							// consonant_id 0 and sort 1 becomes sort_id 0.
							l_degree_data.consonant_id = l_release_title_data.userTitle[l_i].page - 1;
							l_degree_data.sort_id = l_release_title_data.userTitle[l_i].sort - 1;
							l_degree_data.explanation = l_release_title_data.userTitle[l_i].explanation;
							AppGameData.temporary.degree_list.Add(l_degree_data);
						}
					}
				}

				/*==========================================================================*/
				/*  新聞ポップアップ確認                                                    */
				/*==========================================================================*/
				private System.Collections.IEnumerator DailyPrintCheck()
				{
					Academy.DailyPrint.DailyPrint l_sample = GameSystem.daily_print;

					// タイトル遷移の後処理
					if (l_sample.is_title == false){
						l_sample.is_title = true;
						// ログかつ初回ならば新聞の取得処理
						if (AppGameData.temporary.login_flag && GameSystem.user.is_first_login){
							GameSystem.button_controller.NextLayer();
							// 新聞開始 初回(刊行中の新聞の最新号をのみ表示)
							yield return state_machine.StartCoroutine(l_sample.OpenPrint(true, false));

							while (l_sample.is_end == false){
								yield return null;
							}
						}
						// ログであるならばデータ取得
						else if (AppGameData.temporary.login_flag)
						{
							// バトル終了からならばユーザーデータ・いいね！！データ・贈り物と感謝データを取得する
							if (l_sample.is_battle){
								l_sample.is_battle = false;
								l_sample.InScene(null, null);

								while (l_sample.is_end == false)
								{
									yield return null;
								}
							}
							else {
								yield return state_machine.StartCoroutine(l_sample.PrintSetData());
							}
						}
					}
					else {
						// 新聞画面初期化処理
						l_sample.InScene(null,null);
						while (l_sample.is_end == false){
							yield return null;
						}
					}
					l_sample.SetHeaderStamps();
				}

				/*==========================================================================*/
				/*  オープン確認                                                            */
				/*==========================================================================*/
				private System.Collections.IEnumerator DivinationCheck()
				{
					// Backdrop at depth 1499, one below the 1500 given to the fortune view,
					// keeping the fortune above it.
					GameSystem.fade_controller.BackOn(global::Academy.UI.FadeController.BackType.kBlack, 0, 1499, 0.7f);
					state_machine.owner.my_room.daily_divination.SetDepth(1500);
					state_machine.owner.my_room.daily_divination.Open();
					while (state_machine.owner.my_room.daily_divination.is_finish == false){
						yield return null;
					}
					GameSystem.fade_controller.BackOff(global::Academy.UI.FadeController.BackType.kBlack);
					// Marks the fortune as checked so BeforeTheStartOfCheck does not show it
					// again.
					AppGameData.temporary.daily_fortune.is_check = true;
				}
				#endregion
			}

			/// <summary>
			/// Sends the notice read-time update after the notice has been shown, then advances
			/// with NextState to the state paired with it by NoticeInformationState.
			/// </summary>
			public class CheckedNoticeConnectionState : FSM.StateMachine<MyRoomState>.StateModule
			{
				#region パブリック・プロテクテッド関数
				/*==========================================================================*/
				/*  インターフェース                                                        */
				/*==========================================================================*/
				/// <summary>
				/// 開始処理コールバック関数（必須）
				/// </summary>
				public override void OnEnter()
				{
					GameSystem.scene_manager.ActiveLoadingIcon(true);
					GameSystem.button_controller.NextLayer();

					//見た時刻アップデート通信クラス
					API.UpdateNoticeReadTimeAPI l_up_api = new API.UpdateNoticeReadTimeAPI(state_machine);
					// The response type is only the base response, since success needs no data
					// from it.
					state_machine.StartCoroutine(Request<BaseAPIRequest, BaseAPIResponse>(l_up_api));
				}

				/// <summary>
				/// 終了処理コールバック関数（必須）
				/// </summary>
				public override void OnExit()
				{
				}

				protected override void RequestSuccess(BaseAPIResponse in_response)
				{
					base.RequestSuccess(in_response);
					GameSystem.scene_manager.ActiveLoadingIcon(false);
					// Pops the layer pushed in OnEnter before advancing.
					GameSystem.button_controller.BackLayer();
					state_machine.NextState();
				}

				protected override void RequestFailure(BaseAPIResponse in_response)
				{
					base.RequestFailure(in_response);
					GameSystem.scene_manager.ActiveLoadingIcon(false);
					// The error button pops the layer and re-enters this state, which pushes a
					// fresh layer and resends the request.
					global::Academy.UI.ButtonTemplate.DelegateFlag delegate_event = delegate(int in_error_code)
					{
						GameSystem.button_controller.BackLayer();
						state_machine.SetState<CheckedNoticeConnectionState>();
					};
					API.ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, delegate_event);
				}

				protected override void RequestFailureIgone(BaseAPIResponse in_response)
				{
					// For this failure path only the loading icon is hidden; the button layer
					// pushed in OnEnter is not popped here.
					base.RequestFailureIgone(in_response);
					GameSystem.scene_manager.ActiveLoadingIcon(false);
				}
				#endregion
			}

			/// <summary>
			/// Starts a fade-in and polls each frame, calling NextState once IsFade reports false.
			/// </summary>
			public class FadeInState : FSM.StateMachine<MyRoomState>.StateModule
			{

				public override void OnEnter()
				{
					GameSystem.fade_controller.FadeIn(true);
				}

				public override void OnProc()
				{
					if (GameSystem.fade_controller.IsFade() == false)
					{
						state_machine.NextState();
					}
				}

				public override void OnExit()
				{
				}
			}
			/// <summary>
			/// Loads the friend major present popup, runs it, and then moves to
			/// MajorArcanaCheckAlertState.
			/// </summary>
			public class FriendMajorPresentState : FSM.StateMachine<MyRoomState>.StateModule
			{
				ArcanaBattle.BattleSelect.FriendMajorPresentPopup script_;
				public override void OnEnter()
				{
					// Sets drag_check_flag on the room menu before the popup is loaded.
					state_machine.owner.my_room.myroom_manager_.myroom_menu_.drag_check_flag = true;
					state_machine.StartCoroutine(check( () =>
					{			
						state_machine.SetState<MajorArcanaCheckAlertState>();
					}));
				}

				public override void OnExit()
				{
				}
				private IEnumerator check(System.Action in_end)
				{
				
					MyRoomController ctrl = state_machine.owner.my_room;
					script_ = ctrl.friendmajor_present_popup_;	
					bool wait = true;
					yield return ctrl.StartCoroutine(script_.load(()=>
					{
						wait = false;
					}));

					// A do-while, so at least one frame passes after load even if its callback
					// already ran; it then waits until the callback clears wait.
					do {
						yield return 0;

					} while (wait);

				
					// The layer pushed before start is popped in start's callback, just before
					// in_end moves to the next state.
					GameSystem.button_controller.NextLayer();
					yield return ctrl.StartCoroutine(script_.start (3,()=>
					{

						GameSystem.button_controller.BackLayer();
						in_end();
					}));
				}
			}
			/// <summary>
			/// Fetches the prediction chat board ranking, stores it on the room controller as
			/// board_rank_list, and moves to HomeConnectionState.
			/// </summary>
			public class GetPredictionChatBoardRankingState : FSM.StateMachine<MyRoomState>.StateModule
			{
				/// <summary>
				/// 開始処理コールバック関数（必須）
				/// </summary>
				public override void OnEnter()
				{
					GameSystem.scene_manager.ActiveLoadingIcon(true);
					GameSystem.button_controller.NextLayer();

					API.GetPredictionChatBoardRankingAPI api = new API.GetPredictionChatBoardRankingAPI(state_machine);
					API.GetPredictionChatBoardRankingAPI.PostParam param = new API.GetPredictionChatBoardRankingAPI.PostParam();
					// isGetTitle is set to true in the post parameters before the request is sent.
					param.isGetTitle = true;
					api.SetPostParam(param);
					state_machine.StartCoroutine(Request<API.GetPredictionChatBoardRankingAPI.PostParam, API.PredictionChatBoardRanking>(api));
				}

				/// <summary>
				/// 終了処理コールバック関数（必須）
				/// </summary>
				public override void OnExit()
				{
				}

				protected override void RequestSuccess(BaseAPIResponse in_response)
				{
					base.RequestSuccess(in_response);
					GameSystem.scene_manager.ActiveLoadingIcon(false);
					GameSystem.button_controller.BackLayer();
					// board_rank_list is read later by AddBoardRankingTimeLine in
					// LoadResourceState.LoadResourceEnd.
					API.PredictionChatBoardRanking l_data = in_response as API.PredictionChatBoardRanking;
					state_machine.owner.my_room.board_rank_list = l_data.boardRanking;
					state_machine.SetState<HomeConnectionState>();
				}

				protected override void RequestFailure(BaseAPIResponse in_response)
				{
					base.RequestFailure(in_response);
					GameSystem.scene_manager.ActiveLoadingIcon(false);
					global::Academy.UI.ButtonTemplate.DelegateFlag delegate_event = delegate(int in_error_code)
					{
						GameSystem.button_controller.BackLayer();
						state_machine.SetState<GetPredictionChatBoardRankingState>();
					};
					API.ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, delegate_event);
				}

				protected override void RequestFailureIgone(BaseAPIResponse in_response)
				{
					base.RequestFailureIgone(in_response);
					GameSystem.scene_manager.ActiveLoadingIcon(false);
				}
			}
			/// <summary>
			/// Only forwards to GetPredictionChatBoardRankingState on entry.
			/// </summary>
			public class GetTweetState : FSM.StateMachine<MyRoomState>.StateModule
			{
				public override void OnEnter()
				{
					state_machine.SetState<GetPredictionChatBoardRankingState>();
				}

				public override void OnExit()
				{
				}
			}
			/// <summary>
			/// Fetches home information, stores it on the controller as home_info_data, and moves
			/// to LoadResourceState.
			/// </summary>
			public class HomeConnectionState : FSM.StateMachine<MyRoomState>.StateModule
			{
				#region パブリック・プロテクテッド関数
				/*==========================================================================*/
				/*  インターフェース                                                        */
				/*==========================================================================*/
				/// <summary>
				/// 開始処理コールバック関数（必須）
				/// </summary>
				public override void OnEnter()
				{
					GameSystem.scene_manager.ActiveLoadingIcon(true);
					GameSystem.button_controller.NextLayer();

					API.HomeInfoAPI api = new API.HomeInfoAPI(state_machine);
					state_machine.StartCoroutine(Request<BaseAPIRequest, API.HomeInformationData>(api));
				}

				/// <summary>
				/// 終了処理コールバック関数（必須）
				/// </summary>
				public override void OnExit()
				{
				}

				protected override void RequestSuccess(BaseAPIResponse in_response)
				{
					base.RequestSuccess(in_response);
					GameSystem.scene_manager.ActiveLoadingIcon(false);
					GameSystem.button_controller.BackLayer();
					API.HomeInformationData l_data = in_response as API.HomeInformationData;
					// is_new_notice is set here and is read later by NoticeInformationState to
					// decide whether to show the notice.
					GameSystem.user.is_new_notice = l_data.isNewNotice;

					state_machine.owner.my_room.home_info_data = l_data;
					state_machine.SetState<LoadResourceState>();
				}

				protected override void RequestFailure(BaseAPIResponse in_response)
				{
					base.RequestFailure(in_response);
					GameSystem.scene_manager.ActiveLoadingIcon(false);
					global::Academy.UI.ButtonTemplate.DelegateFlag delegate_event = delegate(int in_error_code)
					{
						GameSystem.button_controller.BackLayer();
						state_machine.SetState<HomeConnectionState>();
					};
					API.ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, delegate_event);
				}

				protected override void RequestFailureIgone(BaseAPIResponse in_response)
				{
					base.RequestFailureIgone(in_response);
					GameSystem.scene_manager.ActiveLoadingIcon(false);
				}

				#endregion
			}
			/// <summary>
			/// The resting state: it enables the room menu, wires the information and back buttons,
			/// and leaves only for NoticeWebViewState when the information button is pressed.
			/// </summary>
			public class IdleState : FSM.StateMachine<MyRoomState>.StateModule
			{

				public override void OnEnter()
				{
					MyRoomMenu l_my_room_menu = state_machine.owner.my_room.myroom_manager_.myroom_menu_;

					// When the previous tutorial step was the battle, the scroll object is hidden
					// and the step is reset to none, so this happens only on the first idle entry
					// after that step.
					if (GameSystem.tutorial_contrller.previous_sequence == Academy.Tutorial.TutorialContrller.TutorialSequence.kBattle)
					{
						l_my_room_menu.ScrollObjectActiveSet(false);
						GameSystem.tutorial_contrller.previous_sequence = Academy.Tutorial.TutorialContrller.TutorialSequence.kNone;
					}
					else {
						l_my_room_menu.ScrollObjectActiveSet(true);
					}

					l_my_room_menu.SetInformationButton(PushInformationButton);

					// Button flags are reset only when no major arcana resource update is flagged.
					if (GameSystem.instance.major_arcana_arert.is_resourceUpdate == false)
					{
						GameSystem.button_controller.ResetButtonFlagAll();
					}

					GameSystem.scene_manager.ActiveLoadingIcon(false);

					// The back-key and title-back hooks are wired after the end of the frame by
					// AndroidBackKeyActiveWait, and OnExit clears both.
					state_machine.StartCoroutine(AndroidBackKeyActiveWait());
				}

				public override void OnExit()
				{
					state_machine.owner.my_room.myroom_manager_.android_back_key.SetSendMessageObject(null, "OnClick");
					state_machine.owner.my_room.myroom_manager_.myroom_menu_.title_back_button.SetDelegate(null);
				}

				private void PushInformationButton(int in_flag)
				{
					// Turns off all button flags before switching to the notice web view state.
					GameSystem.button_controller.OutButtonFlagAll();
					state_machine.SetState<NoticeWebViewState>();
				}

				private IEnumerator AndroidBackKeyActiveWait()
				{
					yield return new WaitForEndOfFrame();
					MyRoomMenu l_my_room_menu = state_machine.owner.my_room.myroom_manager_.myroom_menu_;
					state_machine.owner.my_room.myroom_manager_.android_back_key.SetSendMessageObject(l_my_room_menu.gameObject, "OnClick");
					l_my_room_menu.title_back_button.SetDelegate(l_my_room_menu.TitleBackButton);
				}
			}
			/// <summary>
			/// First state: it sets a 30 fps target, clears the scene stack, and either runs the
			/// version 3 tutorial or goes straight to RestoreState.
			/// </summary>
			public class InitializeState : FSM.StateMachine<MyRoomState>.StateModule
			{
				private Academy.Tutorial.TutorialState 		tutorial_state_ = null;

				public override void OnEnter()
				{
					Application.targetFrameRate = 30;
					GameSystem.scene_manager.ClearSceneStack();


					bool is_tutorial = GameSystem.tutorial_contrller.IsTutorial(Tutorial.TutorialContrller.TutorialSequence.kVersion3);
					if (is_tutorial == true)
					{
						// The tutorial state component is added to the room controller's
						// GameObject and destroyed again in the callback that continues to
						// RestoreState.
						tutorial_state_ = state_machine.owner.my_room.gameObject.AddComponent<Academy.Tutorial.TutorialState>();
						// The first callback passed is empty and the second carries on to
						// RestoreState; both scene arguments are MyRoom.
						state_machine.StartCoroutine(Version3Tutorial(
							()=>{},
							()=>
							{
							Destroy(state_machine.owner.my_room.GetComponent<Academy.Tutorial.TutorialState>());
							GameSystem.scene_manager.ActiveLoadingIcon(true);
							GameSystem.button_controller.OutButtonFlagAll();
							state_machine.SetState<RestoreState>();
							}
							,Common.SceneName.MyRoom 
							,Common.SceneName.MyRoom ));
					}
					else {
						GameSystem.scene_manager.ActiveLoadingIcon(true);
						GameSystem.button_controller.OutButtonFlagAll();
						state_machine.SetState<RestoreState>();
					}
				}

				public override void OnExit()
				{

				}
				private IEnumerator Version3Tutorial(System.Action in_tutorial_yes_end, System.Action in_tutorial_no_end
				                                     , Common.SceneName in_complete, Common.SceneName in_interrupt)
				{


					// Waits one frame after the component was added before hiding the loading icon
					// and starting the tutorial.
					yield return null;
					GameSystem.scene_manager.ActiveLoadingIcon(false);
					tutorial_state_.StartTutorial(Tutorial.TutorialContrller.TutorialSequence.kVersion3
						, in_tutorial_yes_end, in_tutorial_no_end
						, in_complete, in_interrupt
						, 0);
				}
			}
			/// <summary>
			/// Initializes the room controller and avatar, queues texture and avatar loads on the
			/// shared resource loader, and continues in LoadResourceEnd once they finish.
			/// </summary>
			public class LoadResourceState : FSM.StateMachine<MyRoomState>.StateModule
			{
				public override void OnEnter()
				{
					GameSystem.scene_manager.ActiveLoadingIcon(true);

					MyRoomController l_controller = state_machine.owner.my_room;
					l_controller.Initialize();
					GameSystem.button_controller.OutButtonFlagAll();
					CharacterCoordinator coordinator_= GameObject.FindObjectOfType<CharacterCoordinator>();
					coordinator_.Init(true);
					coordinator_.CustomAvatar();

					// The binder-texture task hides the menu's scroll object when it completes;
					// the avatar task has an empty completion callback.
					GameSystem.instance.resource_load_manager.AddTask(new LoadParam(l_controller.BinderTextureLoad(), ()=>{
						l_controller.myroom_manager_.myroom_menu_.ScrollObjectActiveSet(false);

					}));

					GameSystem.instance.resource_load_manager.AddTask(new LoadParam(LoadAvater(), () => { }));

					GameSystem.instance.resource_load_manager.LoadStart(LoadResourceEnd);
				}

				public override void OnExit()
				{
				}

				/// <summary>
				/// Called by the resource loader once both queued tasks end; it refreshes badges
				/// and fills the launcher's room information from board ranking entries followed by
				/// ranking info entries.
				/// </summary>
				private void LoadResourceEnd()
				{
					state_machine.owner.my_room.myroom_manager_.myroom_menu_.myroom_button_.RefreshBadge();

					List<string> l_list = new List<string>();
					l_list.AddRange(state_machine.owner.my_room.AddBoardRankingTimeLine());
					l_list.AddRange(state_machine.owner.my_room.AddRankingInfoTimeLine());
					GameSystem.launcher.ChangeLauncherInformation(Launcher.Launcher.InfomationPage.MyRoom, l_list);
					// Enters FadeInState with ReleaseTitleConnectionState as the second type
					// argument; FadeInState hands over through NextState once the fade ends.
					state_machine.SetState<FadeInState, ReleaseTitleConnectionState>();
				}
				private IEnumerator LoadResource(System.Action in_end)
				{
					MyRoomController l_controller = state_machine.owner.my_room;
					l_controller.Initialize();
					GameSystem.button_controller.OutButtonFlagAll();
					
					yield return state_machine.StartCoroutine(l_controller.BinderTextureLoad());
					l_controller.myroom_manager_.myroom_menu_.ScrollObjectActiveSet(false);
					
					CharacterCoordinator coordinator_= GameObject.FindObjectOfType<CharacterCoordinator>();
					coordinator_.Init(true);
					coordinator_.CustomAvatar();
					
					yield return state_machine.StartCoroutine(coordinator_.LoadBind());
					yield return state_machine.StartCoroutine(coordinator_.MakeTex());
				
					in_end();
				}

				/// <summary>
				/// Binds the avatar, then builds its textures, each step waiting for the previous
				/// one.
				/// </summary>
				private IEnumerator LoadAvater()
				{
					CharacterCoordinator coordinator_= GameObject.FindObjectOfType<CharacterCoordinator>();
					yield return state_machine.StartCoroutine(coordinator_.LoadBind(()=>{}));

					yield return state_machine.StartCoroutine(coordinator_.MakeTex());
				}
			}
			/// <summary>
			/// Shows the major arcana release window when CheckAlert reports one, then sets up the
			/// header student icon balloon and enters IdleState.
			/// </summary>
			public class MajorArcanaCheckAlertState : FSM.StateMachine<MyRoomState>.StateModule
			{
				public override void OnEnter()
				{
					state_machine.StartCoroutine(MajorArcanaCheck(() =>
					{
						GameSystem.header.SetUpStudentIconBallon();
						state_machine.SetState<IdleState>();
					}));
				}

				public override void OnExit()
				{
				}

				// 大アルカナ解放画面確認
				private IEnumerator MajorArcanaCheck(System.Action in_end)
				{
					// 大アルカナ解放画面表示確認
					if (GameSystem.instance.major_arcana_arert.CheckAlert(true))
					{
						// l_wait is cleared by OpenWindow's callback, and the loop yields every
						// frame until then.
						bool l_wait = true;
						GameSystem.instance.major_arcana_arert.OpenWindow(() => { l_wait = false; });
						do
						{
							yield return 0;
						} while (l_wait);

						// The room BGM is started only when the window reports that no big arcana
						// view was shown.
						if (GameSystem.instance.major_arcana_arert.is_bigarcanaView == false)
						{
							CRI.AtomAudioPlayer.PlayBGM("BGM_MYROOM", true);
						}
					}

					in_end();
				}
			}
			/// <summary>
			/// Requests user information and, on success, continues to GetTweetState; on failure
			/// the error popup's button retries this state.
			/// </summary>
			public class MyRoomConnectionState : FSM.StateMachine<MyRoomState>.StateModule
			{
				#region パブリック・プロテクテッド関数
				/*==========================================================================*/
				/*  インターフェース                                                        */
				/*==========================================================================*/
				/// <summary>
				/// 開始処理コールバック関数（必須）
				/// </summary>
				public override void OnEnter()
				{
					GameSystem.scene_manager.ActiveLoadingIcon(true);
					GameSystem.button_controller.NextLayer();

					API.UserInfoAPI api = new API.UserInfoAPI(state_machine);
					state_machine.StartCoroutine(Request<API.UserInfoAPI.PostParam, API.UserInfoDataList>(api));
				}

				/// <summary>
				/// 終了処理コールバック関数（必須）
				/// </summary>
				public override void OnExit()
				{
				}

				protected override void RequestSuccess(BaseAPIResponse in_response)
				{
					base.RequestSuccess(in_response);
					GameSystem.scene_manager.ActiveLoadingIcon(false);
					GameSystem.button_controller.BackLayer();

					state_machine.SetState<GetTweetState>();
				}

				protected override void RequestFailure(BaseAPIResponse in_response)
				{
					base.RequestFailure(in_response);
					GameSystem.scene_manager.ActiveLoadingIcon(false);
					global::Academy.UI.ButtonTemplate.DelegateFlag delegate_event = delegate(int in_error_code)
					{
						GameSystem.button_controller.BackLayer();
						state_machine.SetState<MyRoomConnectionState>();
					};
					API.ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, delegate_event);
				}
				#endregion
			}
			/// <summary>
			/// Shows the notice page when needed, then goes through CheckedNoticeConnectionState to
			/// BeforeTheStartOfCheckState; without a notice it goes straight to
			/// BeforeTheStartOfCheckState.
			/// </summary>
			public class NoticeInformationState : FSM.StateMachine<MyRoomState>.StateModule
			{
				private WebViewController webViewObject;
				public override void OnEnter()
				{
					if (IsShowNoticeInformation())
					{
						GameSystem.button_controller.NextLayer();
						URL url = URLList.GetUrl("AcademyInformation");
						// A browser-type URL opens outside the app, so the layer is popped and the
						// flow moves on at once; otherwise the move waits for the web view's close
						// callback.
						if (url.GetViewType() == URL.ViewType.Browser) 
						{
							Application.OpenURL(url.GetURL());
							GameSystem.button_controller.BackLayer();
							state_machine.SetState<CheckedNoticeConnectionState, BeforeTheStartOfCheckState>();
						} 
						else {
							CreateWebview(url.GetURL(), ()=>
							{
								DeleteWebview();
								GameSystem.button_controller.BackLayer();
								state_machine.SetState<CheckedNoticeConnectionState, BeforeTheStartOfCheckState>();
							}, true);
						}
					}
					else
					{
						state_machine.SetState<BeforeTheStartOfCheckState>();
					}
				}

				public override void OnExit()
				{
				}

				/// <summary>
				/// True on the first login during a login pass, or whenever HomeConnectionState saw
				/// a new notice.
				/// </summary>
				private bool IsShowNoticeInformation()
				{
					return (GameSystem.user.is_first_login && AppGameData.temporary.login_flag)
						|| GameSystem.user.is_new_notice;
				}

				/// <summary>
				/// Same steps as the owner's CreateWebview without the URL log, storing the view in
				/// this state's own field.
				/// </summary>
				private void CreateWebview(string url, WebViewController.PushCallback in_end, bool in_active = false)
				{
				
					webViewObject = GameSystem.CreateWebView();
					webViewObject.Init();
					webViewObject.LoadURL(url);
					webViewObject.Draw(true);
					webViewObject.MoveButtonActive(in_active);
					webViewObject.close_call_back = in_end;
				}
				private void DeleteWebview()
				{

					GameSystem.DeleteWebView();
					webViewObject = null;
				}
			}
			/// <summary>
			/// Opens the notice from the idle menu, but only when the menu's current_page is 1; on
			/// any other page OnEnter returns without changing state.
			/// </summary>
			public class NoticeWebViewState : FSM.StateMachine<MyRoomState>.StateModule
			{
				public override void OnEnter()
				{
					MyRoomMenu l_my_room_menu = state_machine.owner.my_room.myroom_manager_.myroom_menu_;
					if (l_my_room_menu.current_page != 1)
					{
						return;
					}
					URL url = URLList.GetUrl("AcademyInformation");
					if (url.GetViewType() == URL.ViewType.Browser) 
					{
						Application.OpenURL(url.GetURL());
						state_machine.SetState<IdleState>();

					} 
					else {
						// Uses the owner's web view helpers; the close callback starts
						// OnCloseWebview as a coroutine.
						state_machine.owner.CreateWebview(url.GetURL(), ()=>
					                                  {
							state_machine.StartCoroutine(OnCloseWebview());
						}, true);
					}
				}

				public override void OnExit()
				{
				}

				/// <summary>
				/// Deletes the web view, re-inits the daily print scene and waits for is_end before
				/// returning to IdleState.
				/// </summary>
				public IEnumerator OnCloseWebview()
				{
					state_machine.owner.DeleteWebview();

					GameSystem.daily_print.InScene(null, null);
					while (GameSystem.daily_print.is_end == false)
					{
						yield return true;
					}
					state_machine.SetState<IdleState>();
				}
			}
			/// <summary>
			/// Fetches released titles, keeps them on the owner for ReleaseTitleButton, loads the
			/// degree textures when data arrived, and then moves to NoticeInformationState.
			/// </summary>
			public class ReleaseTitleConnectionState : FSM.StateMachine<MyRoomState>.StateModule
			{
				#region パブリック・プロテクテッド関数
				/*==========================================================================*/
				/*  インターフェース                                                        */
				/*==========================================================================*/
				/// <summary>
				/// 開始処理コールバック関数（必須）
				/// </summary>
				public override void OnEnter()
				{
					GameSystem.scene_manager.ActiveLoadingIcon(true);

					API.ReleaseTitleAPI api = new API.ReleaseTitleAPI(state_machine);
					state_machine.StartCoroutine(Request<BaseAPIRequest, API.ReleaseTitleData>(api));
				}

				/// <summary>
				/// 終了処理コールバック関数（必須）
				/// </summary>
				public override void OnExit()
				{
				}

				protected override void RequestSuccess(BaseAPIResponse in_response)
				{
					base.RequestSuccess(in_response);
					GameSystem.scene_manager.ActiveLoadingIcon(false);
					// The as cast leaves the field null for any other response type, and that case
					// skips the texture load.
					state_machine.owner.release_title_data_ = in_response as API.ReleaseTitleData;
					if (state_machine.owner.release_title_data_ != null)
					{
						state_machine.StartCoroutine(LoadDegreeTexutre(() => 
						{
							GameSystem.scene_manager.ActiveLoadingIcon(false);
							state_machine.SetState<NoticeInformationState>();
						}));
					}
					else
					{
						state_machine.SetState<NoticeInformationState>();
					}
				}

				protected override void RequestFailure(BaseAPIResponse in_response)
				{
					base.RequestFailure(in_response);
					GameSystem.scene_manager.ActiveLoadingIcon(false);
					// The error button re-enters this state, which resends the request.
					global::Academy.UI.ButtonTemplate.DelegateFlag delegate_event = delegate(int in_error_code)
					{
						state_machine.SetState<ReleaseTitleConnectionState>();
					};
					API.ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, delegate_event);
				}

				#endregion
				#region プライベート関数
				/* --------------------------------
				 * 称号テクスチャーLoad
				 * ---------------------------------
				 */
				private IEnumerator LoadDegreeTexutre(System.Action in_end)
				{
					// Shows the loading icon again for the texture load; in_end hides it before
					// the state changes.
					GameSystem.scene_manager.ActiveLoadingIcon(true);

					yield return state_machine.StartCoroutine(state_machine.owner.my_room.myroom_manager_.DegreeTextureLoad());
					
					in_end();
				}

				#endregion
			}
			/// <summary>
			/// Finishes store purchases the server has not yet confirmed, then shows a dialog with
			/// the restored total if any, and always ends in SetupState.
			/// </summary>
			public class RestoreState : FSM.StateMachine<MyRoomState>.StateModule
			{
				/// <summary>
				/// Guards oncomplete_spstudent so it runs for at most one successful end request in
				/// this state.
				/// </summary>
				private bool already_specialStudents_window_;
				/// <summary>
				/// Sum of base and bonus counts for every purchase confirmed in this pass, shown in
				/// the closing dialog; reset on each entry.
				/// </summary>
				private int restore_amethyst_total_;
				/// <summary>
				/// Server product data keyed by product id, filled by GetStoreListAPI and completed
				/// by QueryInventoryCallback; other methods index it and need every looked-up id to
				/// be present.
				/// </summary>
				private Dictionary<string, Academy.GameData.ShopAmethystBuyData> prodict_list = new Dictionary<string, Academy.GameData.ShopAmethystBuyData>();
 
				public override void OnEnter()
				{
			
					AppPurchase.GooglePlayPurchase.Init();
					restore_amethyst_total_ = 0;
					Main();

				}

				public override void OnExit()
				{
				}


				/// <summary>
				/// Fetches the server product list, then queries the store inventory for all its
				/// product names; a non-zero error code skips restore and goes to SetupState.
				/// </summary>
				private void Main()
				{
					state_machine.StartCoroutine(GetStoreListAPI(
						() =>
						{

							AppPurchase.GooglePlayPurchase.QueryInventory(prodict_list.Select(p => p.Value.product_name).ToArray(),QueryInventoryCallback);
						},
						(int e) =>
					{


							state_machine.SetState<SetupState>();
					}));		
				}




				/// <summary>
				/// An error string skips restore. Otherwise each store SKU fills title, price and
				/// currency into the product with the same id, so every SKU id must be in
				/// prodict_list.
				/// </summary>
				private void QueryInventoryCallback(string error,List<GooglePurchase> purchases,List<GoogleSkuInfo> skus)
				{
					if (error != null)
					{
						Debug.Log(string.Format("Error:{0}\n", error));
						state_machine.SetState<SetupState>();
						return ;
					}
	
					foreach (GoogleSkuInfo skuInfo in skus)
					{

						// Keeps the text before the last '(' minus one more character, so "Gems
						// (App)" with '(' at index 5 gives length 4 and "Gems"; the title must
						// contain a '(' for this to work.
						prodict_list[skuInfo.productId].title = skuInfo.title.Substring(0,skuInfo.title.LastIndexOf('(') -1);
						// The price text is passed through Utility.GetTextForOnlyNumber, parsed as
						// an int for buy_money, and kept as a string in price for the payment log
						// in BuyAmethystEndAPI.
						prodict_list[skuInfo.productId].buy_money = int.Parse(Utility.GetTextForOnlyNumber(skuInfo.price));

						prodict_list[skuInfo.productId].active = true;
						prodict_list[skuInfo.productId].price = Utility.GetTextForOnlyNumber(skuInfo.price);
						prodict_list[skuInfo.productId].currencyCode = skuInfo.priceCurrencyCode;
					}
	
					state_machine.StartCoroutine(ReStore(purchases));
				}

				/// <summary>
				/// Reconciles locally saved purchase records with the store's purchase list,
				/// resends end requests for records still pending, and runs the full purchase flow
				/// for each store purchase.
				/// </summary>
				private IEnumerator ReStore(List<GooglePurchase> purchases)
				{		
					Debug.Log("-----------------ReStore-----------------------");
					// Walks backwards so RemoveAt does not shift entries that are still to be
					// visited; records with no purchase are dropped and the list is saved.
					for (int i = GameConfig.game_config_data.purchase_trans_list.Count() - 1; i >= 0; i--) {
						if (GameConfig.game_config_data.purchase_trans_list[i].purchase == null) {
							GameConfig.game_config_data.purchase_trans_list.RemoveAt (i);
						}
					}

					GameConfig.SaveGameData ();

					// A null purchase list is treated as empty.
					var google_purchases = purchases??new List<GooglePurchase>();

					// With no store purchases, an empty saved list goes straight to SetupState;
					// otherwise each saved record is resent to the end API in restore mode, newest
					// first.
					if (google_purchases.Count <= 0) {
						if (GameConfig.game_config_data.purchase_trans_list.Count() == 0) {
							state_machine.SetState<SetupState> ();
							yield break;
						}
						for (int i = GameConfig.game_config_data.purchase_trans_list.Count() - 1; i >= 0; i--) {
							if (GameConfig.game_config_data.purchase_trans_list [i].purchase != null) {

								Debug.Log ("Academy.GameConfig.game_config_data.purchase_trans_list[i].purchase:" + GameConfig.game_config_data.purchase_trans_list [i].purchase.ToString());

								yield return state_machine.StartCoroutine (BuyAmethystEndAPI (GameConfig.game_config_data.purchase_trans_list [i], (int e) => {
								}, true));
							}
						}
						GameConfig.SaveGameData ();
					}else{
					
					Debug.Log("Academy.GameConfig.game_config_data.purchase_trans_list Count : " + GameConfig.game_config_data.purchase_trans_list.Count );

						// Saved records matching a store purchase are removed, matched by purchase
						// token when the order id is empty and by order id otherwise, because
						// those purchases go through the full flow below.
						for(int i = 0; i < google_purchases.Count; i++){
							if(string.IsNullOrEmpty(google_purchases[i].orderId)){
								
								GameConfig.game_config_data.purchase_trans_list.RemoveAll(a => a.purchase.purchaseToken == google_purchases[i].purchaseToken);
							}else{
								GameConfig.game_config_data.purchase_trans_list.RemoveAll(a => a.purchase.orderId == google_purchases[i].orderId);
							}
							
							
						}

						// Saved records left after matching are resent to the end API in restore
						// mode.
						for (int i = GameConfig.game_config_data.purchase_trans_list.Count - 1; i >= 0; i--) {
							yield return state_machine.StartCoroutine (BuyAmethystEndAPI (GameConfig.game_config_data.purchase_trans_list [i], (int e) => {
							}, true));
						}
					
					GameConfig.SaveGameData ();
					// Each store purchase is run through start, consume and end in turn, each one
					// waiting for the previous one to finish.
					foreach (GooglePurchase google_purchase in google_purchases) {
						yield return state_machine.StartCoroutine (BuyAmethystAPI(google_purchase));	
					}
					GameConfig.SaveGameData ();
				}


				// Waits until no popup is open, so the restore dialog does not open over one.
				while (GameSystem.popup_manager.AnyPopupIsActive()) 
				{
					yield return null;
				}



					// The dialog shows the restored total, formatted into the RESTORE_MSG_ANDROID
					// text, and its close callback enters SetupState; with nothing restored the
					// state changes at once.
					if (restore_amethyst_total_ > 0)
					{
						string mes = string.Empty;
						GameTextBank.GameTextList.GetText("Purchase", "RESTORE_MSG_ANDROID", ref mes);
					
						AppPurchase.PurchaseBase<GooglePurchase>.dialog.Setup(string.Format(mes, restore_amethyst_total_), () =>
						{
							state_machine.SetState<SetupState>();
						});
					
						AppPurchase.PurchaseBase<GooglePurchase>.dialog.Open();
					}
					else {
						state_machine.SetState<SetupState>();	
					}
				}

				/// <summary>
				/// Posts the product list request and takes the code from data, then error_data,
				/// else -1; any code other than code0 calls error and stops, and success adds one
				/// entry per product before calling sucssec.
				/// </summary>
				private IEnumerator GetStoreListAPI(System.Action sucssec, System.Action<int> error)
				{
					API.GetIdAndroid api = new API.GetIdAndroid(state_machine);
		
					yield return state_machine.StartCoroutine (api.RequestToPost ());

					Debug.LogWarning("GetStoreListAPI");

					int error_code = 0;
					if (api == null) {
						error_code = -1;
					} else if (api.data != null) {
					
						error_code = api.data.code;
					} else if (api.error_data != null) {
					
						error_code = api.error_data.code;
					} else {
						error_code = -1;
					}
					Debug.LogWarning("GetStoreListAPI error_code = " + error_code);
					switch (error_code) {
					case API.ErrorCodeList.code0:
						break;
					default:
						error.Invoke (error_code);
						yield break;
					}

					for (int i = 0 ; i< api.data.products.Count;i++) {

						var data = new Academy.GameData.ShopAmethystBuyData ();
						data.product_name = api.data.products[i].productId;
						data.amethyst_num = api.data.products[i].amethyst;
						data.bonus_amethyst_num = api.data.products[i].bonus;

						// Dictionary.Add throws on a repeated key, so product ids in the response
						// must be unique.
						prodict_list.Add(data.product_name, data);
					}
					sucssec.Invoke ();
				}
				/// <summary>
				/// Runs one store purchase through the start request, a saved backup record, the
				/// consume and the end request. The record is saved before the consume, so if the
				/// flow stops after the consume it is still in the list for the next ReStore.
				/// </summary>
				private IEnumerator BuyAmethystAPI(GooglePurchase google_purchase)
				{		

					// is_ConsumeProduct stays true until either the consume callback or the start
					// request's error callback clears it; the loop below waits on it.
					var is_ConsumeProduct = true;
					var is_ConsumeProduct_error = false;
					GameConfigData.PurchaseParameter pp = null;
					
					yield return state_machine.StartCoroutine(BuyAmethystStartAPI(google_purchase.productId,

						(API.BuyAmethystStartAPI api) =>
						{
							//バックアップ

						pp = new GameConfigData.PurchaseParameter();
							pp.product_id = api.post_data.productId;
							pp.bridge_trans_id = api.data.bridgeTransId.ToString();
							pp.purchase = google_purchase;
							GameConfig.game_config_data.purchase_trans_list.Add(pp);
						GameConfig.SaveGameData();	

						AppPurchase.GooglePlayPurchase.ConsumeProduct( pp.product_id,(error,purchase)=>{
			
									Debug.LogErrorFormat("Error:{0}",error);
									if (error == null)
									{
										Debug.Log(purchase.ToString());
				
									}
									// A consume error stops the flow before the end request and
									// leaves the saved record in the list.
									is_ConsumeProduct_error = error != null;
									is_ConsumeProduct = false;
								});

						},
						(int error_code) =>{
							// A failed start request creates no record and also stops the flow
							// before the end request.
							is_ConsumeProduct = false;
							is_ConsumeProduct_error = true;
						}

					));

					while(is_ConsumeProduct)
					{
						yield return null;
					}

					if(is_ConsumeProduct_error)
						yield break;
					yield return state_machine.StartCoroutine(BuyAmethystEndAPI(pp,(int e)=>
					{
					}
					,true));
				}
				/// <summary>
				/// Posts the start request for one product and takes the code from data, then
				/// error_data, else -1; a non-zero code goes to error, otherwise api_finish
				/// receives the finished request.
				/// </summary>
				private IEnumerator BuyAmethystStartAPI(string productId, System.Action<API.BuyAmethystStartAPI> api_finish, System.Action<int> error)
				{

					API.BuyAmethystStartAPI api = new API.BuyAmethystStartAPI(state_machine);
					API.BuyAmethystStartAPI.PostData data = new API.BuyAmethystStartAPI.PostData();
					data.productId = productId;
					api.SetPostParam(data);

					yield return state_machine.StartCoroutine (api.RequestToPost ());

					int error_code = 0;
					if (api.data != null) {
						error_code = api.data.code;
					} else if (api.error_data != null) {
						error_code = api.error_data.code;
					} else {
						error_code = -1;
					}
					switch (error_code) {
					case API.ErrorCodeList.code0:
						break;
					default:
						error.Invoke (error_code);
						yield break;
					}

					if(api_finish != null)
					api_finish (api);

				}

				/// <summary>
				/// Posts the store receipt and bridge transaction id after a one-second wait. Code0
				/// removes the saved record, logs the payment and adds to the restored total;
				/// code20117 removes it and then calls error; in restore mode code20039 removes it
				/// and stops; every other code keeps it and calls error.
				/// </summary>
				private IEnumerator BuyAmethystEndAPI(GameConfigData.PurchaseParameter param, System.Action<int> error, bool restore = false)
				{
					yield return new WaitForSeconds(1.0f);
					API.BuyAmethystEndAPI api = new API.BuyAmethystEndAPI(state_machine);
					API.BuyAmethystEndAPI.PostData data = new API.BuyAmethystEndAPI.PostData();
					try
					{
						GooglePurchase purchase = (GooglePurchase)param.purchase;
						// The receipt JSON is encoded with Encoding.Default and sent as Base64
						// along with the store signature.
						data.purchaseData = System.Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(purchase.originalJson));
						data.dataSignature = purchase.signature;
					}
					catch (System.Exception ex)
					{
						// If reading the receipt throws, the exception is logged and the coroutine
						// stops without calling error, so the record stays saved.
						Debug.LogException(ex);
						yield break;
					}

					// The id is saved as a string; it is parsed as an int and then cast to uint
					// for the request.
					data.bridgeTransId = (uint)int.Parse(param.bridge_trans_id);

					Debug.LogWarning("StoreEndAPI ");

					api.SetPostParam(data);
					yield return state_machine.StartCoroutine (api.RequestToPost ());

					int error_code = 0;
					if (api.data != null) {
						error_code = api.data.code;
					} else if (api.error_data != null) {
						error_code = api.error_data.code;
					} else {
						error_code = -1;
					}



					Debug.LogWarning("EndAPI param = " + param);

					// In restore mode this code removes the record and ends; without restore it
					// falls through to the switch, where the default path calls error.
					if (error_code == API.ErrorCodeList.code20039) {

						if (restore) {
							Debug.LogWarning("API.ErrorCodeList.code20039");
							GameConfig.game_config_data.purchase_trans_list.Remove(param);
							GameConfig.SaveGameData ();
							yield break;
						}
					}

					switch (error_code) {
					case API.ErrorCodeList.code0:
						// The record is removed only after the server confirms, so a failed
						// request leaves it for a later restore.
						GameConfig.game_config_data.purchase_trans_list.Remove(param);
						GameConfig.SaveGameData ();

						Debug.Log(string.Format("Item Name:{0}\nItem Num:{1}\ncurrencyCode:{2}\nprice:{3}",param.purchase.productId, 1,prodict_list[param.purchase.productId].currencyCode,double.Parse(prodict_list[param.purchase.productId].price)));
						Partytrack.sendPayment(param.purchase.productId,1,prodict_list[param.purchase.productId].currencyCode,double.Parse(prodict_list[param.purchase.productId].price));

	
							AddRestoreTotalAmethyst(
								prodict_list[param.purchase.productId].amethyst_num,
								prodict_list[param.purchase.productId].bonus_amethyst_num);

							if(!already_specialStudents_window_){
						
								already_specialStudents_window_ = true;
								api.oncomplete_spstudent( api.data );
							}

						// A confirmed purchase returns here, so error is not invoked for code0.
						yield break;
					case API.ErrorCodeList.code20117:

						// This code also removes the record, but execution goes on past the
						// switch, so error is still invoked with the code.
						GameConfig.game_config_data.purchase_trans_list.Remove(param);
						GameConfig.SaveGameData ();

	

						Debug.Log(string.Format("Item Name:{0}\nItem Num:{1}\ncurrencyCode:{2}\nprice:{3}",param.purchase.productId, 1,prodict_list[param.purchase.productId].currencyCode,double.Parse(prodict_list[param.purchase.productId].price)));
						break;
	
					}

					error.Invoke(error_code);
				}
				/// <summary>
				/// Adds the base and bonus amounts, so 100 plus a bonus of 20 raises the total by
				/// 120.
				/// </summary>
				private void AddRestoreTotalAmethyst(int cnt,int bouns)
				{

					restore_amethyst_total_ += cnt + bouns;
				}
				private void BillingSupportedCallback(string error)
				{
					if (error != null)
					{
						state_machine.SetState<SetupState>();
						return;
					}
					Main();
				}
			}
			/// <summary>
			/// Resets the launcher time line, refreshes the header degree, starts the BGM, and
			/// moves to MyRoomConnectionState.
			/// </summary>
			public class SetupState : FSM.StateMachine<MyRoomState>.StateModule
			{
				public override void OnEnter()
				{
					GameSystem.launcher.time_line.ResetAll();
					GameSystem.header.SetDegree();
					// The room BGM plays when the user has no big arcana; otherwise the
					// battle-enemy-view BGM plays.
					if (GameSystem.user.user_info.bigArcana == null)
						CRI.AtomAudioPlayer.PlayBGM("BGM_MYROOM", true);
					else
						CRI.AtomAudioPlayer.PlayBGM("BGM_BATTLE_ENEMY_VIEW", true);
					state_machine.SetState<MyRoomConnectionState>();
				}

				public override void OnExit()
				{
				}
			}
		}
	}
}

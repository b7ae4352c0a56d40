/*
 * Runs the prophecy list screen as a chain of nested state modules, each of which starts a
 * controller coroutine or request in OnEnter and moves to the next state from that work's
 * completion callback. The order is: initialize lists, fetch user info (with a retry popup on
 * failure), fade in, start the answer check, load the cache, fetch chat ranking, request the
 * question, wait and old lists, then fetch board counts and rebuild the lists. After that come the
 * major arcana win popup, the daily print and the special-event print, ending in Wait. Every state
 * reaches the ProphecyListController, taken from GameSystem.scene_controller in onStart, through
 * state_machine.owner. The event print object is created on first use and destroyed on release.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Academy.GameData;
using Academy.SpecialEvent;

namespace Academy
{
	namespace ProphecyList
	{
		/// <summary>
		/// 予言一覧の処理を行うクラス.
		/// </summary>
		public class ProphecyListState : FSM.StateMachine<ProphecyListState>
		{
			// 予言一覧のパワアップイベントフラグ.
			public enum EventFlag : int
			{
				FINISH,		//	Finishイベントから呼んだ場合
				Exit,		//	Exitイベントから呼んだ場合
				LoadEnd		// ロード終わったよー.
			}

			/// <summary>
			/// Null until onStart casts the scene controller, so every state depends on onStart
			/// having run first.
			/// </summary>
			private ProphecyListController	prophecy_list	= null;		// 予言一覧の結果.
			/// <summary>
			/// Set in the inspector; EventPrintInstance instantiates it on first access.
			/// </summary>
			[SerializeField] private SpecialEventPrintObject event_print_prefab_ = null;
			/// <summary>
			/// The spawned copy of the prefab. It is reused across accesses and destroyed in
			/// onRelease.
			/// </summary>
			private SpecialEventPrintObject event_print_obj_ = null;

			/// <summary>
			/// 起動イベントから予言一覧を起動するイベント生成.
			/// </summary>
			private void PushLauncherOffEvent(int id)
			{
				// The id argument is ignored; each launcher push-off simply restarts the
				// controller's answer check.
				prophecy_list.StartAnswerCheck();
			}

			/// <summary>
			/// あたり演出が終わったかとか選択肢追加演出が終わったかをチェックするコルーチン(GachaResultを参考に).
			/// </summary>
			/// < param in_on_end="waitを終えて処理を呼ぶコールバック"></param>
			void WaitAnswerCheck( Action on_end )
			{
				// Hosted on this component, so the wait ends with it if the component's object is
				// destroyed or deactivated.
				StartCoroutine( WaitAnswerCheckInner( on_end ) );
			}

			/// <summary>
			/// スクロールTOP演出コルーチン.
			/// </summary>
			/// < param in_on_end="waitを終えて処理を呼ぶコールバック"></param>
			IEnumerator WaitAnswerCheckInner( Action on_end )
			{
				// スクロールが終わるまで待機.
				while( ! prophecy_list.IsEndAnswerCheck() )
				{
					// Polls the controller once per frame.
					yield return null;
				}

				// シーン遷移を呼んだ場合は、処理を抜ける.
				if( GameSystem.scene_manager.is_loading )
				{
					// If a scene load began during the wait, on_end is skipped so later states do
					// not start on their way out of the scene.
					yield break;
				}

				// A null callback is allowed; the coroutine then only waits.
				if( on_end != null )
				{
					on_end();
				}
			}

			/// <summary>
			/// 最初の処理.
			/// </summary>
			protected override void onAwake()
			{
				// Makes this instance the owner, which is how the nested states reach
				// prophecy_list and the helper methods.
				this.SetOwner( this );	// オーナー設定.
			}

			/// <summary>
			/// 最初の処理 ※Awakeの次のフレーム.
			/// </summary>
			protected override void onStart()
			{
				// A direct cast, so it throws InvalidCastException if the current scene controller
				// is not a ProphecyListController.
				prophecy_list = ( ProphecyListController )GameSystem.scene_controller;
				SetState<Initialize>();
			}

			/// <summary>
			/// 更新.
			/// </summary>
			protected override void onUpdate()
			{
				//ここから下にPROPHECY_LISTのアップデート処理を記述----

				// ステートカレント.
				if( mainState != null )
				{
					// FadeInState is the one shown state that overrides OnProc; the others advance
					// from callbacks, not from this per-frame call.
					mainState.OnProc();
				}
			}

			/// <summary>
			/// 開放.
			/// </summary>
			protected override void onRelease()
			{
				event_print_prefab_ = null;
				// Destroys the instance only if EventPrintInstance ever created it.
				if( event_print_obj_ != null )
				{
					Destroy( event_print_obj_.gameObject );
					event_print_obj_ = null;
				}
			}

			/// <summary>
			///	EventPrintObjの管理.
			/// </summary>
			/// <value>The event print instance.</value>
			SpecialEventPrintObject EventPrintInstance
			{
				get
				{
					if( event_print_obj_ == null )
					{
						event_print_obj_ = Instantiate( event_print_prefab_ );
						// Setting parent keeps the world pose, so local position, rotation and
						// scale are reset afterwards to sit exactly on this object.
						event_print_obj_.transform.parent = this.transform;
						event_print_obj_.transform.localPosition = Vector3.zero;
						event_print_obj_.transform.localRotation = Quaternion.identity;
						event_print_obj_.transform.localScale = Vector3.one;
					}
					return event_print_obj_;
				}
			}

			// 回答結果再生演出状態.
			public class ProphecyListAnswerPlayQuestionState : FSM.StateMachine<ProphecyListState>.StateModule
			{
				public override void OnEnter()
				{
					// Advances to the cache state right away, without waiting for the answer
					// check; later states wait on it through WaitAnswerCheck.
					state_machine.owner.prophecy_list.StartAnswerCheck();
					// Registers PushLauncherOffEvent for the launcher's ProphecyTest scene entry.
					GameSystem.launcher.SetPushOffEvent( ( int )Academy.Launcher.Launcher.LauncherScene.ProphecyTest, state_machine.owner.PushLauncherOffEvent );		// 起動ボタン.
					state_machine.SetState<ProphecyListState.ProphecyListDisplayCacheState>();
				}

				public override void OnExit()
				{}
			}

			//デイリープリントを出すためのステート.
			public class ProphecyListDailyPrintState : FSM.StateMachine<ProphecyListState>.StateModule
			{
				public override void OnEnter()
				{
					// The daily print is delayed until the controller reports the answer check
					// finished.
					state_machine.owner.WaitAnswerCheck( OnEndAnswerCheck );
				}	

				public override void OnExit()
				{}

				void OnEndAnswerCheck()
				{
					// The code argument is ignored. The guard covers the state machine being
					// destroyed while the daily print was showing.
					GameSystem.daily_print.InScene(( code )=>{
						// StateMachine側が破棄されていたら
						// 何もしない.
						if( state_machine == null ||
							state_machine.owner == null )
						{
							return;
						}

						state_machine.owner.StartCoroutine( EventPrintTaskCheck() );
					} );
				}

				IEnumerator EventPrintTaskCheck()
				{
					// Waits for the special-event task check, which draws on the lazily created
					// print object, before entering Wait.
					yield return state_machine.owner.StartCoroutine(
						SpecialEventPrintProsess.TaskCheck(
							state_machine.owner, state_machine.owner.EventPrintInstance ) );
					state_machine.SetState<ProphecyListState.Wait>();
					yield return 0;
				}
			}

			public class ProphecyListDisplayCacheState : FSM.StateMachine<ProphecyListState>.StateModule
			{
				public override void OnEnter()
				{
					// After the cache loads, chat ranking is fetched next.
					state_machine.StartCoroutine( state_machine.owner.prophecy_list.LoadCache( 
						() => {
							state_machine.owner.SetState<ProphecyListGetChatRankState>();
						} ) );
				}

				public override void OnExit()
				{}
			}

			// リクエスト処理完了後.
			public class ProphecyListFadeInState : FSM.StateMachine<ProphecyListState>.StateModule
			{
				public override void OnEnter()
				{
					// OnProc polls every frame until this fade finishes.
					GameSystem.fade_controller.FadeIn( 0 );
				}

				public override void OnProc()
				{
					if( ! GameSystem.fade_controller.IsFade() )
					{
						// Re-enables the launcher that Initialize turned off.
						GameSystem.launcher.ActiveLauncher( true );
						state_machine.SetState<ProphecyListAnswerPlayQuestionState>();
					}
				}

				public override void OnExit()
				{
				}
			}

			public class ProphecyListGetChatRankState : FSM.StateMachine<ProphecyListState>.StateModule
			{
				public override void OnEnter()
				{
					// Ranking is fetched before the list requests, and the chain then continues
					// with the question list.
					state_machine.StartCoroutine(
						state_machine.owner.prophecy_list.GetPredictionChatBoardRankingAPI( ()=>
						{
							state_machine.owner.SetState<ProphecyListState.ProphecyListRequestListState>();

						} ) );
				}

				public override void OnExit()
				{}
			}

			// 初期化.
			public class Initialize : FSM.StateMachine<ProphecyListState>.StateModule
			{
				public override void OnEnter()
				{
					GameSystem.header.HeaderButtonActive( false );		//	ヘッダー非表示.
					// Kept inactive until the fade-in completes.
					GameSystem.launcher.ActiveLauncher( false );
					GameSystem.launcher.ChangeLauncherInformation( Academy.Launcher.Launcher.InfomationPage.ProphecyTest );
					// 予言一覧リスト初期化.
					ProphecyListController prophecy_list = state_machine.owner.prophecy_list;
					prophecy_list.Initialize();
					GameSystem.launcher.UpdateWaitBadgeNum();
					// Hidden here; the user info state shows it again during its request.
					GameSystem.scene_manager.ActiveLoadingIcon( false );	// ロード画面を消す.

					// 予言一覧リスト作成(Que, Old, Wait).
					state_machine.StartCoroutine( prophecy_list.InitializeProphecyList( ()=>{

						// 自分ルームの情報を取得.
						state_machine.owner.SetState<ProphecyListState.ProphecyListMyRoomInfoConnectionState>();

					}));
				}

				public override void OnExit()
				{}
			}

			// 大アルカナ勝利演出.
			public class ProphecyListMajorArcanaWinPopupState : FSM.StateMachine<ProphecyListState>.StateModule
			{
				public override void OnEnter()
				{
					state_machine.owner.WaitAnswerCheck( OnEndAnswerCheck );
				}

				public override void OnExit()
				{
				}

				void OnEndAnswerCheck()
				{
					state_machine.owner.prophecy_list.MajorArcanaWinPopCheck(()=>{
						state_machine.SetState<ProphecyListState.ProphecyListDailyPrintState>();
					});
				}
			}

			// 自ルーム情報リクエスト.
			public class ProphecyListMyRoomInfoConnectionState : FSM.StateMachine<ProphecyListState>.StateModule
			{
				public override void OnEnter()
				{
					GameSystem.scene_manager.ActiveLoadingIcon( true );		// 通信時のみ表示させる小さいロード画面を出す.
					// Pushes a button layer for the length of the request. Success pops it, and on
					// failure the retry callback pops it before re-entering.
					GameSystem.button_controller.NextLayer();

					// (UserInfoのリクエスト)
					API.UserInfoAPI request = new API.UserInfoAPI( state_machine );
					// The outcome arrives through the RequestSuccess and RequestFailure overrides
					// below.
					state_machine.StartCoroutine( this.Request<API.UserInfoAPI.PostParam, API.UserInfoDataList>( request ) );
				}

				public override void OnExit()
				{ }

				protected override void RequestSuccess( BaseAPIResponse in_response )
				{
					base.RequestSuccess( in_response );

					GameSystem.scene_manager.ActiveLoadingIcon( false );
					GameSystem.button_controller.BackLayer();
					state_machine.SetState<ProphecyListFadeInState>();
				}

				protected override void RequestFailure( BaseAPIResponse in_response )
				{
					base.RequestFailure( in_response );

					//	ロード終了.
					GameSystem.scene_manager.ActiveLoadingIcon( false );

					// Retry pops the layer this state pushed and re-enters the state, which pushes
					// a fresh layer and sends the request again, so layers stay balanced.
					var retry_callback = new Academy.UI.ButtonTemplate.DelegateFlag( ( in_error_code ) => 
						{
							GameSystem.button_controller.BackLayer();
							state_machine.SetState<ProphecyListMyRoomInfoConnectionState>( );
						});

					// Shows a popup for the response code with retry_callback attached; the layer
					// stays pushed while the popup is open.
					API.ErrorCodeList.ErrorCodePopup( in_response.code
													 , 550
													 , null
													 , retry_callback );
				}
			}


			/// &brief	予言ページのボードIDの数値をAPIから取る処理開始前のステート.
			/// ※注　予言リストの一番最後のステートと思われているが、この次のステートが存在する.
			public class ProphecyListRequestBoardCountState : FSM.StateMachine<ProphecyListState>.StateModule
			{
				public override void OnEnter()
				{
					// Board counts are requested for the ids of the lists built so far. In the
					// callback, the counts are applied, every list is rebuilt and the scroll is
					// enabled by hand.
					List<int> ids = state_machine.owner.prophecy_list.GetProphecyIds();
					state_machine.StartCoroutine( state_machine.owner.prophecy_list.BoardGetQuestionBoardCountAPI(
						ids, ()=>{

							state_machine.owner.prophecy_list.SetBoardData();

							state_machine.owner.prophecy_list.CreateAllList( true );
							//スクロールビューがオンになったタイミングで
							//自動的にプロフィールの取得処理が走るため
							//有効化がここで行われていない場合
							//ボードから帰ってくるとプロフィール取得が
							//走らないため、ここで手動で呼び出す必要アリ.
							state_machine.owner.prophecy_list.OnEnableScroll();
							// The Android back button leads to MyRoom, and the back key is
							// routed to that button's OnClick.
							state_machine.owner.prophecy_list.android_back_button_.SetDelegate( new Academy.UI.ButtonTemplate.DelegateFlag( (flag) => {
								// Android back leaves for the MyRoom scene.
								int SceneNameNumber = (int)Academy.Common.SceneName.MyRoom;
								GameSystem.scene_manager.NextScene( SceneNameNumber );
								} ) );
							state_machine.owner.prophecy_list.android_back_button_.gameObject.SetActive( true );
							// The hardware back key sends OnClick to the same button, so both
							// paths run the delegate above.
							state_machine.owner.prophecy_list.android_back_key_.SetSendMessageObject( state_machine.owner.prophecy_list.android_back_button_.gameObject, "OnClick" );

							state_machine.StartCoroutine( EndRequest() );
						} ) );
				}

				public override void OnExit()
				{ }

				 IEnumerator EndRequest()
				{
					while( true )
					{
						// Polled once per frame until no popup is active.
						if( !GameSystem.popup_manager.AnyPopupIsActive() )
						{
							break;
						}
						yield return null;
					}

					// The layer is pushed even if a scene load has started, before the check
					// below.
					GameSystem.button_controller.NextLayer();
					if ( GameSystem.scene_manager.is_loading )
					{
						yield break;
					}

					// Next comes the major arcana win check, followed by the daily print.
					state_machine.owner.SetState<ProphecyListMajorArcanaWinPopupState>();
				}
			}


            // 予言の回答を取得するリクエスト発行する際のステート.
            public class ProphecyListRequestListState : FSM.StateMachine<ProphecyListState>.StateModule
			{
				public override void OnEnter()
				{
					// First of three chained list requests: question, then wait, then old, then
					// board counts.
					state_machine.StartCoroutine( state_machine.owner.prophecy_list.PredictionApi( ()=>{ 
						state_machine.owner.SetState<ProphecyListRequestWaitListState>();
					} ) );
				}

				public override void OnExit()
				{}
			}







			/// <summary>
			/// waitのリスト作成.
			/// </summary>
			public class ProphecyListRequestWaitListState : FSM.StateMachine<ProphecyListState>.StateModule
			{
				public override void OnEnter()
				{
					state_machine.StartCoroutine( state_machine.owner.prophecy_list.PredictionWaitApi( ()=>{ 
						state_machine.owner.SetState<ProphecyListRequestOldListState>();
					} ) );
				}

				public override void OnExit()
				{}
			}
			/// <summary>
			/// Oldのリスト作成.
			/// </summary>
			public class ProphecyListRequestOldListState : FSM.StateMachine<ProphecyListState>.StateModule
			{
				public override void OnEnter()
				{
					state_machine.StartCoroutine( state_machine.owner.prophecy_list.PredictionOldApi( ()=>{ 
						state_machine.owner.SetState<ProphecyListRequestBoardCountState>();
					} ) ); 
				}

				public override void OnExit()
				{}
			}


			/// <summary>
			/// Wait.
			/// </summary>
			public class Wait : FSM.StateMachine<ProphecyListState>.StateModule
			{
				public override void OnEnter()
				{

					// If an alert is pending, button flags are reset only after its window's
					// callback runs; otherwise they are reset at once.
					if( GameSystem.instance.major_arcana_arert.CheckAlert( true ) )
					{
						// この処理が終わるまで排他制御する.
						GameSystem.instance.major_arcana_arert.OpenWindow( ()=>
						{
							GameSystem.button_controller.ResetButtonFlagAll();
						});
					}
					else
					{
						GameSystem.button_controller.ResetButtonFlagAll();
					}
				}

				public override void OnExit()
				{}
			}
		}
	}	// ProphecyList
}	// Academy

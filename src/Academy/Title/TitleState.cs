/*
 * Runs the title screen as a state machine whose nested states each reach the shared MonoBehaviour
 * fields through state_machine.owner. InitState resets login and audio, wires the title buttons
 * and moves to MainState, or to MaintenanceState when maintenance is flagged. From MainState, the
 * title button goes through GetBridGetTokenConnectionState and
 * GatewayNativeSessionCreateConnectionState to DownloadState, which downloads and installs
 * resources and then enters NextSceneState. The token those two connection states pass along is
 * kept in native_token_. Other buttons open DataState for repairing resources or taking over data
 * (an in-app web view followed by TakeOverApi), or open BRIDGEState to show a web page. Escape in
 * MainState opens a quit confirmation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using CRI;
using FSM;
using Academy.UI;
using Academy.Story;

namespace Academy.Title {
	/// <summary>
	/// The machine is its own owner, which onAwake sets before onStart enters the first state.
	/// </summary>
	public class TitleState : FSM.StateMachine<TitleState> {
		public const string TextBankSceneName = "Title";

		[SerializeField]
		private ButtonTemplate title_button_;

		[SerializeField]
		private ButtonTemplate inheriting_button_;		

		[SerializeField]
		private ButtonTemplate bridge_button_;

		[SerializeField]
		private UIProgressBar progress_bar_;

		[SerializeField]
		private UISprite touch_icon_;

		[SerializeField]
		private UISprite song_artist_;

		[SerializeField]
		private TitlePopUp warning_pop_;

		[SerializeField]
		private GameObject data_cons_;

		[SerializeField]
		private Maintenance maintenance_;

		[SerializeField]
		private ButtonTemplate cancel_button_;

		[SerializeField]
		private ButtonTemplate backup_data_load_button_;

		[SerializeField]
		private ButtonTemplate gamedata_clear_button_;

		[SerializeField]
		private ButtonTemplate battledata_clear_button_;

		[SerializeField]
		private ButtonTemplate google_play_button_;

		/// <summary>
		/// Set by CreateWebview and nulled by DeleteWebview. InheritingState and BRIDGEState set
		/// its close_call_back straight after CreateWebview, so it must not be null at that point.
		/// </summary>
		private WebViewController webViewObject;
		/// <summary>
		/// Cast from GameSystem.scene_controller in onStart. An explicit cast throws if that object
		/// is not a TitleController. DataState uses its Android back key and TakeOverApi passes it
		/// to TakeOverAPI.
		/// </summary>
		private TitleController controller;


		private GooglePlayServiceModule gps_;

		/// <summary>
		/// Created on first access and reused afterwards, so MainState's first-run sign-in and
		/// GooglePlayLoginButton share one module and its IsAuthenticated status.
		/// </summary>
		public GooglePlayServiceModule gps {
			get {
				if (gps_ == null) {
					gps_ = new GooglePlayServiceModule();
				}
				return gps_;
			}
		}

		/// <summary>
		/// Starts true and is cleared by SetActiveTouchIcon. ActiveTouchIcon reads it only after
		/// its 2.5 second delay, so a tap on the title before then keeps the icon hidden.
		/// </summary>
		bool is_open_tap_icon = true;

		/// <summary>
		/// Written by GetBridGetTokenConnectionState on success and read by
		/// GatewayNativeSessionCreateConnectionState, so the token request must finish before the
		/// session request. It stays empty until the first success.
		/// </summary>
		string native_token_ = string.Empty;

		protected override void onAwake() {
			// Must run before onStart, because InitState's coroutine dereferences
			// state_machine.owner as soon as it starts.
			SetOwner( this );
		}

		protected override void onStart() {
			controller = (TitleController)GameSystem.scene_controller;
			// The controller is assigned first because later states read it through the owner.
			SetState<InitState>();

		}

		protected override void onUpdate() {
			// Forwards each frame to the current state, which drives MainState's Escape check and
			// DownloadState's progress and stall tracking.
			mainState.OnProc();
		}

#region Title State Informations.

		// InitState.
		public class InitState : StateModule {
			/// <summary>
			/// Clears the scene stack, then runs Wait as a coroutine on the state machine so setup
			/// can pause before buttons are wired.
			/// </summary>
			public override void OnEnter() 
			{
				GameSystem.scene_manager.ClearSceneStack();
				state_machine.StartCoroutine( this.Wait() );
			}
			public override void OnProc() 
			{
				base.OnProc();
			}
			public override void OnExit() 
			{
	        }


			/// <summary>
			/// Resets the login flag and the arcana print flag, stops BGM, and applies the saved
			/// BGM and SE volumes, defaulting to 1 when none are saved.
			/// </summary>
			IEnumerator Wait() {
				GameSystem.instance.is_login = false;

				GameSystem.scene_manager.ActiveLoadingIcon( false );

				AppGameData.temporary.print_arcana_select_ = false;

				AtomAudioPlayer.StopBGM();				
				AtomAudioPlayer.SetVolume("bgm", PlayerPrefs.GetFloat("BGM", 1));
				AtomAudioPlayer.SetVolume("se", PlayerPrefs.GetFloat("SE", 1));

				if ( AppGameData.temporary.is_maintenance == false ) {

					GameSystem.tutorial_contrller.is_tutorial_lock = false;

					// GLogin stays 0 until MainState first tries a sign-in. Only launches before
					// that pause 2 seconds before enabling the title buttons.
					if (PlayerPrefs.GetInt("GLogin") == 0)
					{
						yield return new WaitForSeconds(2.0f);
					}

					state_machine.owner.title_button_.SetDelegate( state_machine.owner.TitleNextSceneButton );

					// The takeover button does not act directly; it opens the DataState menu.
					state_machine.owner.inheriting_button_.SetDelegate(
						(int p) => {
							state_machine.SetState<DataState>();
						}
						);

					state_machine.owner.bridge_button_.SetDelegate( state_machine.owner.BRIDGEButton );

					state_machine.owner.google_play_button_.SetDelegate( state_machine.owner.GooglePlayLoginButton );

					state_machine.owner.touch_icon_.gameObject.SetActive(false);

					state_machine.owner.progress_bar_.gameObject.SetActive( false );

					// Started before switching to MainState, so the touch icon appears 2.5 seconds
					// later unless the title has been tapped.
					state_machine.owner.StartCoroutine( state_machine.owner.ActiveTouchIcon() );
					state_machine.SetState<MainState>();

					

				} else {
					GameSystem.scene_manager.ActiveLoadingIcon( false );
					state_machine.SetState<MaintenanceState>();
				}

			}
		}

		// MaintenanceState.
		public class MaintenanceState : StateModule {			

			/// <summary>
			/// Shared audio mixer handle, used only to start the title BGM if nothing is playing.
			/// </summary>
			AtomAudioMixer mixer;

			public override void OnEnter() 
			{
				GameSystem.button_controller.OutButtonFlagAll();

				mixer         = AtomAudioPlayer.GetBGMMixer();
				// Checking the play status first keeps re-entry from restarting a track that is
				// already playing. A new track gets a fader, a fade-out time of 1000 in the
				// mixer's units and the saved BGM volume.
				if(mixer.isPlaying != AtomAudioMixer.PlayStatus.Playing){
					mixer.AttachFader();
					mixer.SetFadeOutTime(1000);
					mixer.SetVolume(PlayerPrefs.GetFloat("BGM", 1.0f));					
                    mixer.Play("bgm_i_v1", "bgm00_sarah");
				}


				GameSystem.fade_controller.BackOff();
				// Removes the back cover, then shows the maintenance view; this state sets up no
				// button delegates of its own.
				state_machine.owner.maintenance_.Activate();
			}

			public override void OnProc() 
			{
				base.OnProc();
			}

			public override void OnExit() 
			{

			}
		}

		// MainState.
		public class MainState : StateModule {

			/// <summary>
			/// Same BGM guard as MaintenanceState, so coming back here from a sub-state keeps the
			/// music going.
			/// </summary>
			AtomAudioMixer mixer;

			/// <summary>
			/// False until the first OnProc after entry. An Escape press in that first frame is
			/// ignored, and OnExit clears it again for the next visit.
			/// </summary>
			bool wait_;
			public override void OnEnter() 
			{
				mixer = AtomAudioPlayer.GetBGMMixer();
				if(mixer.isPlaying != AtomAudioMixer.PlayStatus.Playing){
					mixer.AttachFader();
					mixer.SetFadeOutTime(1000);
					mixer.SetVolume(PlayerPrefs.GetFloat("BGM", 1.0f));					
                    mixer.Play("bgm_i_v1", "bgm00_sarah");
				}

				// GLogin is saved as 1 before SingIn is called, so the automatic sign-in is tried
				// once per install whatever its result, and the empty callback drops that result.
				if (PlayerPrefs.GetInt("GLogin") == 0) {
					PlayerPrefs.SetInt("GLogin", 1);
					PlayerPrefs.Save();
					state_machine.owner.gps.SingIn(
						(result)=> {
						}
					);
				};
			}

			public override void OnProc() 
			{
				// Escape opens the quit popup only from the second frame onward and only when no
				// fade is running.
				if( Input.GetKeyDown(KeyCode.Escape) && wait_ && !GameSystem.fade_controller.IsFade() ){	
					state_machine.owner.SetState<AppEndPopupState>();
				}

				this.wait_ = true;
			}

			public override void OnExit() 
			{
				wait_ = false;
			}
		}
		
		// AppEndPopupState.
		public class AppEndPopupState : StateModule {

			/// <summary>
			/// Holds the choice from the Yes or No callback, which the popup's close callback then
			/// reads to quit or go back to MainState.
			/// </summary>
			const string APP_QUIT_TEXT = "アプリを終了しますか？";

			private bool is_ok_;
			
			public override void OnEnter() {
				
				// A black back cover goes up here; the close callback removes it on both paths.
				GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack);

				GameSystem.popup_manager.SetPopup(
					Academy.Popup.PopupManager.PopupType.kDecision, 
					new Vector2( 600.0f, 300.0f ), 
					true, 
					true, 
					APP_QUIT_TEXT,
					(in_flag)=> {
						this.is_ok_ = true;
					},
					(in_flag)=> {
						this.is_ok_ = false;
					},
					null,
					false, 
					100,
					(in_flag)=> {
						if( is_ok_ ) {
							// Application.Quit has no effect in the Unity editor; there the popup
							// just closes.
							Application.Quit();
						} else {
							state_machine.owner.SetState<MainState>();
						}
						GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
					}
				);
			}

			public override void OnExit() {
				
			}
		}

		/// <summary>
		/// Shows the data menu panel and pushes a button layer. It routes the Android back key to
		/// the cancel button's OnClick, so Back behaves like Cancel and returns to InitState.
		/// InitState then rewires the title buttons and schedules the touch icon again.
		/// </summary>
		public class DataState : StateModule
		{

			public override void OnEnter()
			{
				state_machine.owner.data_cons_.SetActive(true);
				GameSystem.button_controller.NextLayer();				
				state_machine.owner.controller.android_back_key.SetSendMessageObject(state_machine.owner.cancel_button_.gameObject, "OnClick");
				state_machine.owner.cancel_button_.SetDelegate((p) =>{
					state_machine.SetState<InitState>();
				});

				state_machine.owner.backup_data_load_button_.SetDelegate(state_machine.owner.InheritingButton);

				state_machine.owner.gamedata_clear_button_.SetDelegate((p) =>{
					ClearState();
				});

				state_machine.owner.battledata_clear_button_.SetDelegate((p) =>{
					ClearBattleData();
				});

				state_machine.owner.cancel_button_.ResetLayer();
				state_machine.owner.backup_data_load_button_.ResetLayer();
				state_machine.owner.gamedata_clear_button_.ResetLayer();
				state_machine.owner.battledata_clear_button_.ResetLayer();
			}

			public override void OnProc() 
			{
				base.OnProc();
			}

			/// <summary>
			/// Undoes OnEnter: hides the panel, clears the four delegates and pops the layer pushed
			/// there.
			/// </summary>
			public override void OnExit() 
	        {
				state_machine.owner.data_cons_.SetActive(false);
				state_machine.owner.cancel_button_.DelegateClear();
				state_machine.owner.backup_data_load_button_.DelegateClear();
				state_machine.owner.gamedata_clear_button_.DelegateClear();
				state_machine.owner.battledata_clear_button_.DelegateClear();
				GameSystem.button_controller.BackLayer();
			}

			/// <summary>
			/// Resource repair after a confirmation popup. The resource_list is loaded first so
			/// ClearResourceFileAll knows which files to remove. The using block disposes the
			/// downloader before the list file itself is deleted. Story resource data, the
			/// BattleData file and the prophecy list are removed too, and the state returns to
			/// MainState.
			/// </summary>
			void ClearState()
			{
				GameSystem.fade_controller.BackOn(Academy.UI.FadeController.BackType.kBlack);
				GameSystem.popup_manager.SetPopup(
					Academy.Popup.PopupManager.PopupType.kDecision, 
					new Vector2( 600.0f, 500.0f ), 
					true, 
					true, 
					"[000000]原因不明のエラーが発生する、\nロードが終了しない、などの場合に\n各種リソースを再ダウンロードし\n修復を試みます。\n\n[ff0000]※プレイデータは消えません。[-]\n\nリソース修復を行いますか？[-]",
					(in_flag)=> {
						using (Downloader downloader = new Downloader("resource_list"))
						{
							downloader.LoadResourceList();
							downloader.ClearResourceFileAll();
						}

						Downloader.ClearResourceFile("resource_list");
						StoryManager.DeleteAllStoryResouceData();
						string battleDataFilePath = System.IO.Path.Combine(BindModule.saveDataTargetPath, "BattleData");
						// The file is deleted only when present, so a second repair finds nothing
						// there and goes on.
						if (System.IO.File.Exists(battleDataFilePath)) System.IO.File.Delete(battleDataFilePath);
						Academy.Prophecy.ProphecyUtil.DeleteProphecyList();
						
						GameSystem.fade_controller.BackOff(Academy.UI.FadeController.BackType.kBlack);
						state_machine.SetState<MainState>();
					},
					(in_flag)=> {
						GameSystem.fade_controller.BackOff(Academy.UI.FadeController.BackType.kBlack);
					},
					null,
					false, 
					100,
					null,
					Color.white
				);
			}

			/// <summary>
			/// A narrower version of the repair: after confirmation it removes only the BattleData
			/// file and the prophecy list, then goes to MainState. No is handled as in ClearState
			/// and only lifts the black cover.
			/// </summary>
			void ClearBattleData()
			{
				GameSystem.fade_controller.BackOn(Academy.UI.FadeController.BackType.kBlack);
				GameSystem.popup_manager.SetPopup(
					Academy.Popup.PopupManager.PopupType.kDecision, 
					new Vector2( 600.0f, 500.0f ), 
					true, 
					true, 
					"[000000]バトルや予言テストなどの\n一時ファイルを削除します。\n\nゲーム続行ができない時のみ\n削除を実行してください。\n\n[ff0000]※プレイデータは消えません。\n※中断バトルは継続できなくなります。[-]\n\n削除してもよろしいですか？[-]",
					(in_flag)=> {
						string battleDataFilePath = System.IO.Path.Combine(BindModule.saveDataTargetPath, "BattleData");
						if (System.IO.File.Exists(battleDataFilePath)) System.IO.File.Delete(battleDataFilePath);
						Academy.Prophecy.ProphecyUtil.DeleteProphecyList();
						
						GameSystem.fade_controller.BackOff(Academy.UI.FadeController.BackType.kBlack);
						state_machine.SetState<MainState>();
					},
					(in_flag)=> {
						GameSystem.fade_controller.BackOff(Academy.UI.FadeController.BackType.kBlack);
					},
					null,
					false, 
					100,
					null,
					Color.white
				);
			}
		}

		/// <summary>
		/// First of two takeover confirmations. Yes leads to InheritingButtonLast, and No only
		/// lifts the black cover raised here.
		/// </summary>
		void InheritingButton (int flag) { 
			GameSystem.fade_controller.BackOn ( FadeController.BackType.kBlack );
			GameSystem.popup_manager.SetPopup (
				Academy.Popup.PopupManager.PopupType.kDecision, 
				new Vector2 ( 600.0f, 450.0f ), 
				true, 
				true,
				"[000000][ff0000]【※注意※】[-]\n\n現在のゲームデータを削除して\n引き継ぎが可能な状態にします。\n\n[ff0000]データバックアップ登録を\nしていない場合、現在のゲームの\n続きをプレイできなくなります。[-]\nよろしいですか？",
				InheritingButtonLast,
				InheritingPopupClose,
				null,
				false, 
				100,
				null,
				Color.white
			);
		}

		/// <summary>
		/// Pushes a button layer while the second confirmation is prepared one frame later.
		/// </summary>
		void InheritingButtonLast (int flag) {
			StartCoroutine ( InheritingButtonLastOpen() );
			GameSystem.button_controller.NextLayer ();
		}

		/// <summary>
		/// When already authenticated, the achievements UI opens at once. Otherwise it signs in
		/// first and opens the UI only if the sign-in callback reports true.
		/// </summary>
		void GooglePlayLoginButton (int in_flag) {
			if ( gps.IsAuthenticated ) {
				Debug.Log("Social.ShowAchievementsUI();");
				Social.ShowAchievementsUI();
			} else {
				Debug.Log("!gps.IsAuthenticated");
				gps.SingIn(
					(result)=> {
						if ( result ) {
							Social.ShowAchievementsUI();
						}
					}
				);
			}
		}

		/// <summary>
		/// Yields one frame so the first popup can finish, then pops and re-pushes a layer and
		/// shows warning_pop_. Yes leads to InheritingWebView and No to InheritingPopupClose.
		/// </summary>
		IEnumerator InheritingButtonLastOpen () {
			yield return true;

			GameSystem.button_controller.BackLayer ();
			GameSystem.button_controller.NextLayer ();
			warning_pop_.SetData(
				"[ff0000]本当に現在のゲームデータを\n削除してもよいですか？[-]",
				InheritingWebView,
				InheritingPopupClose
			);	
		}
		

		void BRIDGEButton (int flag) {
			
			SetState<BRIDGEState> ();
		}

		void TitleNextSceneButton (int flag) {
			
			StopCoroutine( ActiveTouchIcon() );
			// Hides the touch icon right away and stops ActiveTouchIcon from showing it later.
			SetActiveTouchIcon( false );

			// When the stored game version does not match, the prophecy list is deleted and the
			// current version saved before connecting.
			if ( !GameVersion.CheckVersion() ) {
				Debug.Log("change version------------------");
				Academy.Prophecy.ProphecyUtil.DeleteProphecyList();
				GameVersion.Save();
			}

			SetState<GetBridGetTokenConnectionState> ();
		}

		/// <summary>
		/// Hides the touch icon and clears is_open_tap_icon, so a pending ActiveTouchIcon leaves it
		/// hidden.
		/// </summary>
		private void SetActiveTouchIcon( bool active ) {
			touch_icon_.gameObject.SetActive( false );
			is_open_tap_icon = false;
		}

		void InheritingWebView ( int flag ) {
			StartCoroutine ( InheritingWebViewCoroutine() );
		}

		/// <summary>
		/// Polls each frame until no popup is active, so the takeover web view opens only after the
		/// warning popup has closed.
		/// </summary>
		IEnumerator InheritingWebViewCoroutine ()
		{
			while (GameSystem.popup_manager.PopupIsActive()) yield return 0;
			SetState<InheritingState> ();
		}

		/// <summary>
		/// Pushes a button layer, shows the loading icon and requests the BRIDGE token. Success
		/// stores the token and moves on to session creation. Failure pops the layer and shows an
		/// error popup whose retry sets this state again. OnExit stops any request still running.
		/// </summary>
		public class GetBridGetTokenConnectionState : StateModule
		{
			public override void OnEnter()
			{
				GameSystem.button_controller.NextLayer();
				GameSystem.scene_manager.ActiveLoadingIcon( true );
				state_machine.owner.song_artist_.gameObject.SetActive( false );
				API.GetBRIDGETokenAPI api = new API.GetBRIDGETokenAPI(state_machine);
				state_machine.StartCoroutine(Request<BaseAPIRequest, API.BridgeData>(api));
			}

			public override void OnExit()
			{
				RequestStop();
			}

			protected override void RequestSuccess(BaseAPIResponse in_response)
			{
				base.RequestSuccess(in_response);
				GameSystem.button_controller.BackLayer();

				API.BridgeData responseData = in_response as API.BridgeData;
				
				// The as cast yields null if the response is not BridgeData, and then reading
				// nativeToken throws.
				state_machine.owner.native_token_ = responseData.nativeToken;

				state_machine.SetState<GatewayNativeSessionCreateConnectionState> ();
			}

			protected override void RequestFailure(BaseAPIResponse in_response)
			{
				base.RequestFailure(in_response);
				GameSystem.scene_manager.ActiveLoadingIcon( false );
				GameSystem.button_controller.BackLayer();
				ButtonTemplate.DelegateFlag delegateFlag = (in_flag => {
					state_machine.SetState<GetBridGetTokenConnectionState>();
				});
				API.ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, delegateFlag);
			}
		}

		/// <summary>
		/// Posts native_token_ to create a session, so GetBridGetTokenConnectionState must have
		/// succeeded first. Success leads to DownloadState. Failure offers a retry that sets this
		/// state again, as the token state does.
		/// </summary>
		public class GatewayNativeSessionCreateConnectionState : StateModule
		{
			public override void OnEnter()
			{
				GameSystem.button_controller.NextLayer();
				GameSystem.scene_manager.ActiveLoadingIcon( true );
				state_machine.owner.song_artist_.gameObject.SetActive( false );
				API.NativeSessionCreateData postData = new API.NativeSessionCreateData();
				postData.nativeToken = state_machine.owner.native_token_;
				API.GatewayNativeSessionCreateAPI api = new API.GatewayNativeSessionCreateAPI(state_machine);
				api.SetPostParam(postData);
				state_machine.StartCoroutine(Request<API.NativeSessionCreateData, API.NativeSessionData>(api));
			}

			public override void OnExit()
			{
				RequestStop();
			}

			protected override void RequestSuccess(BaseAPIResponse in_response)
			{
				base.RequestSuccess(in_response);
				GameSystem.button_controller.BackLayer();
				GameSystem.scene_manager.ActiveLoadingIcon( false );
				state_machine.SetState<DownloadState>();
			}

			protected override void RequestFailure(BaseAPIResponse in_response)
			{
				base.RequestFailure(in_response);
				GameSystem.button_controller.BackLayer();
				GameSystem.scene_manager.ActiveLoadingIcon( false );
				ButtonTemplate.DelegateFlag delegateFlag = (in_flag => {
					state_machine.SetState<GatewayNativeSessionCreateConnectionState>();
				});
				API.ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, delegateFlag);
			}
		}
	

		// InheritingState.
		public class InheritingState : StateModule {
			/// <summary>
			/// Pushes a layer, creates the game config data, clears the daily fortune and opens the
			/// takeover web view. Closing the view removes cookies, deletes the view and starts
			/// TakeOverApi. OnExit lifts the black cover raised by InheritingButton.
			/// </summary>
			public override void OnEnter() 
			{
				GameSystem.button_controller.NextLayer();

				
				// まずはGameConfig生成 かつ 作成済に
				GameConfig.CreateGameData();
				AppGameData.temporary.daily_fortune = null;

				state_machine.owner.CreateWebview( GameConfig.BRIDGE_Inheriting, true );
				state_machine.owner.webViewObject.close_call_back = 
				() => {
					state_machine.owner.webViewObject.RemoveAllCookies();

					state_machine.owner.DeleteWebview();
			
					state_machine.owner.InheritingCloseWebView();
	
				};
			}

			public override void OnProc() 
			{
				base.OnProc();
			}

			public override void OnExit() 
	        {
				GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
				GameSystem.button_controller.BackLayer();
	        }
		}


		/// <summary>
		/// The order is create, Init, LoadURL, then Draw. The active flag is passed to
		/// MoveButtonActive; both web view states pass true.
		/// </summary>
		void CreateWebview( string url, bool active = false ) {
			webViewObject = GameSystem.CreateWebView();
			webViewObject.Init();
			webViewObject.LoadURL(url);
			webViewObject.Draw(true);
			webViewObject.MoveButtonActive( active );
		}

		void InheritingPopupClose (int flag) {
			GameSystem.fade_controller.BackOff ( FadeController.BackType.kBlack );
		}
		
		void InheritingCloseWebView () {
			StartCoroutine( TakeOverApi() );
		}

		/// <summary>
		/// Posts the takeover request and waits for it. Code 0 goes back to MainState. Any other
		/// response code, an error_data code, or -1 when neither object exists opens an error popup
		/// whose retry reruns this coroutine, and the current state is kept until a success.
		/// </summary>
		IEnumerator TakeOverApi() {
			API.TakeOverAPI api = new API.TakeOverAPI(controller);
			yield return StartCoroutine( api.RequestToPost() );

			if ( api.data != null ) {
				if ( api.data.code == 0 ) {
					SetState<MainState> ();
				} else {
					API.ErrorCodeList.ErrorCodePopup (api.data.code, 100, null, RetryTakeOverApi);
				}
			} else if ( api.error_data != null ) {
				API.ErrorCodeList.ErrorCodePopup (api.error_data.code, 100, null, RetryTakeOverApi);
			} else {
				API.ErrorCodeList.ErrorCodePopup (-1, 100, null, RetryTakeOverApi);
			}
		}

		/// <summary>
		/// Raises a black cover and a button layer, then shows the official BRIDGE page. Closing it
		/// deletes the view and returns to MainState, and OnExit lifts the cover and pops the
		/// layer.
		/// </summary>
		public class BRIDGEState : StateModule
		{
			// BRIDGE State.
			public override void OnEnter() 
			{
				GameSystem.button_controller.NextLayer();
				GameSystem.fade_controller.BackOn ( FadeController.BackType.kBlack );
				state_machine.owner.CreateWebview( GameConfig.BRIDGE_Official, true );
				state_machine.owner.webViewObject.close_call_back = 
				() => {
					state_machine.owner.DeleteWebview();
					state_machine.SetState<MainState> ();
				};
			}

			public override void OnProc() 
			{
				base.OnProc();
			}

			public override void OnExit() 
	        {
				GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
				GameSystem.button_controller.BackLayer();
	        }
		}

		//DownloadState
		public class DownloadState : StateModule
		{
			/// <summary>
			/// Seconds of unchanged progress before the failure popup appears; the popups below
			/// also use it as their height.
			/// </summary>
			const float limit = 300.0f;
			/// <summary>
			/// Real time in seconds when progress last changed or when the failure popup was
			/// dismissed.
			/// </summary>
			float cnt = 0f;
			/// <summary>
			/// Last progress value seen; OnProc compares the bar against it to spot a stall.
			/// </summary>
			float chk_value = 0f;

			/// <summary>
			/// Keeps a second failure popup from opening while one is showing.
			/// </summary>
			bool isPop = false;

			/// <summary>
			/// Handle of the running Download coroutine, so OnExit can stop it.
			/// </summary>
			IEnumerator download = null;

			/// <summary>
			/// Set by DownLoadStart; for large downloads the Download coroutine waits on it.
			/// </summary>
			bool isDownload = false;

			/// <summary>
			/// androidResVer from the master data response, saved to the game config when Download
			/// finishes.
			/// </summary>
			long resVer;

			public override void OnEnter()
			{
				// Runs at 60 frames per second with screen sleep off while here; OnExit restores
				// 30 and the system setting.
				Application.targetFrameRate = 60;

				GameSystem.scene_manager.ActiveLoadingIcon( true );

				state_machine.owner.SetActiveTouchIcon( false );

				Screen.sleepTimeout = SleepTimeout.NeverSleep;
				//すでに登録されていれば処理しない
				if (GameSystem.binder.isInstall)
				{
					// The running install is left alone and OnProc only tracks it. No button layer
					// is pushed on this path, yet OnExit still pops one.
					return;
				}
				GameSystem.button_controller.NextLayer();

				state_machine.owner.song_artist_.gameObject.SetActive(false);

				state_machine.owner.progress_bar_.gameObject.SetActive( true );
				state_machine.owner.progress_bar_.value = 0.0f;
				state_machine.owner.progress_bar_.alpha = 0.0f;

				download = null;

				RetryGetMasterDataAPI(1);

				state_machine.owner.touch_icon_.gameObject.SetActive( false );
			}

			/// <summary>
			/// Stall detection. Example: if the bar sits at 0.45 from time 100, the popup opens
			/// once 400 is reached; OK resets the timer, and any change in progress resets it too.
			/// </summary>
			public override void OnProc()
			{
				base.OnProc();
				// Example: a loading_progress of 45 gives a bar value of 0.45.
				if ( GameSystem.binder.isInstall ) {
					//Bindの進捗をスライダーに適用する
					state_machine.owner.progress_bar_.value = GameSystem.binder.loading_progress / 100f;

					if (state_machine.owner.progress_bar_.value == chk_value && isPop == false) {
						if ((Time.realtimeSinceStartup - cnt) >= limit && state_machine.owner.progress_bar_.value == chk_value) {
							isPop = true;
							GameSystem.popup_manager.SetPopup(
								Academy.Popup.PopupManager.PopupType.kDecision,
								new Vector2(600.0f, limit),
								true,
								false,
								"ダウンロードに失敗しました。\n通信環境のよい場所で\nお試しください。",
								(p) => {
									cnt = Time.realtimeSinceStartup;
									isPop = false;
								}
							);
						}
					}
					else
					{
						chk_value = state_machine.owner.progress_bar_.value;
						cnt = Time.realtimeSinceStartup;
					}
				}
			}

			/// <summary>
			/// Stops the Download coroutine if it is running and pops the layer pushed in OnEnter.
			/// </summary>
			public override void OnExit()
			{
				Application.targetFrameRate = 30;

				if ( download != null ) {
					state_machine.StopCoroutine( download );
					download = null;
				}

				Screen.sleepTimeout = SleepTimeout.SystemSetting;

				GameSystem.button_controller.BackLayer();
			}

			protected override void RequestSuccess(BaseAPIResponse in_response)
			{
				base.RequestSuccess(in_response);

				// Code -3 sends the flow to MaintenanceState. Any other success is read as
				// MastarData and starts the download with its resource list.
				if (in_response.code == -3) {
					state_machine.SetState<MaintenanceState>();
				} else {
					GameSystem.scene_manager.ActiveLoadingIcon( true );
					API.MastarData responseData = in_response as API.MastarData;

					resVer = responseData.androidResVer;
	                
					download = Download(responseData.resource);
					state_machine.StartCoroutine(download);
				}
			}

			protected override void RequestFailure(BaseAPIResponse in_response)
			{
				base.RequestFailure(in_response);
				// The retry callback takes an int only to match the popup delegate;
				// RetryGetMasterDataAPI ignores it.
				API.ErrorCodeList.ErrorCodePopup (in_response.code, 100, null, RetryGetMasterDataAPI);
			}

			/// <summary>
			/// While offline it shows a code -1 popup whose retry calls this method again, so the
			/// request is sent only once a connection is reported.
			/// </summary>
			void RetryGetMasterDataAPI(int index)
			{
				if ( ! Utility.IsNetworkConnecting() ) {
					API.ErrorCodeList.ErrorCodePopup (-1, 100, null, RetryGetMasterDataAPI);
					return;
				}
				API.GetMasterDataAPI api = new API.GetMasterDataAPI(state_machine);
				state_machine.StartCoroutine(Request<BaseAPIRequest, API.MastarData>(api));
			}

			/// <summary>
			/// Resets the bar and returns to MainState; this is used both for declining a large
			/// download and after a storage shortage.
			/// </summary>
			void DownloadCancel(int index)
			{
				isDownload = false;
				state_machine.owner.progress_bar_.value = 0.0f;
				state_machine.owner.progress_bar_.alpha = 0.0f;
				state_machine.SetState<MainState>();
			}

			void DownLoadStart(int index)
			{
				isDownload = true;
				state_machine.owner.progress_bar_.value = 0.0f;
				state_machine.owner.progress_bar_.alpha = 1.0f;
			}

			/// <summary>
			/// Removes the binder, loads the local resource list and compares it with the server
			/// list to fill update_list and download_total_size. If nothing needs updating it
			/// applies the list and goes to NextSceneState. Otherwise it checks storage, may ask
			/// for confirmation, queues the download and waits while it runs. It then loads the
			/// bind rules and saves resVer.
			/// </summary>
			IEnumerator Download(List<ResourceManager.ResourceCode> list)
			{
				GameSystem.RemoveBinder();

				if (null != GameSystem.header) {
					GameSystem.header.ResetLoadTitle();
				}

				string[] SizeFormat = new string[]{
					"B",
					"KB",
					"MB",
					"GB"
				};

				Downloader downloader = new Downloader("resource_list");

				downloader.LoadResourceList ();
				yield return state_machine.StartCoroutine (downloader.SetResourceList (list));

				GameSystem.scene_manager.ActiveLoadingIcon( false );

				state_machine.owner.song_artist_.gameObject.SetActive(true);

				//ダウンロードするものがある場合
				if (downloader.update_list.Count > 0) {
					// Total size rounded up to whole MB. Example: 52,000,000 bytes / 1,048,576 is
					// about 49.6, which rounds up to 50 and triggers the Wi-Fi prompt below.
					int size = Mathf.CeilToInt(downloader.download_total_size / Mathf.Pow (1024.0f, 2.0f));

					// Compares in bytes; free space exactly equal to the total also counts as too
					// little.
					if (StorageInfo.GetStorageAvailableByte(StorageInfo.UnitByte.Byte) <= (ulong)downloader.download_total_size)
					{
						bool cancel = false;
						GameSystem.popup_manager.SetPopup(
							Academy.Popup.PopupManager.PopupType.kDecision,
							new Vector2(600.0f, limit),
							true,
							false,
							string.Format("空き容量がありません。", size, SizeFormat[2]),
							(p) =>
							{
								cancel = true;
								DownloadCancel(0);
							}
							);

						// Waits each frame until the storage popup is acknowledged.
						while (!cancel)
						{
							yield return null;
						}
						yield break;
					}

					if (size >= 50)
					{
						GameSystem.popup_manager.SetPopup(
							Academy.Popup.PopupManager.PopupType.kDecision,
							new Vector2(600.0f, limit),
							true,
							true,
							string.Format("{0}{1}以上のデータの\nダウンロードを行います。\nWi-Fi環境での実行をおすすめします。", 50, SizeFormat[2]),
							DownLoadStart,
							DownloadCancel,
							null,
							false
							);
						// Waits until the player accepts; Cancel calls DownloadCancel, which
						// leaves this state.
						while (!isDownload)
						{
							yield return null;
						}
					}
					else
					{
						DownLoadStart(0);
					}

					
					// Restarts the stall timer from the moment the install begins.
					cnt = Time.realtimeSinceStartup;
					GameSystem.binder.SetInstallerSize(3);

					// InstallComp runs when the task completes, and the lambda applies the
					// resource codes that the task passes back.
					DownloadManager.queue.Enqueue(
						new DownloadTask(
							downloader,
							InstallComp,
						p => {
							ResourceManager.SetResourceCode (p);
						})
					);                    

                    while (DownloadManager.isDownload)
                    {
                        yield return null;
                    };
				} else {//ダウンロードするものがない場合
					GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
					state_machine.owner.progress_bar_.value = 1.0f;
					state_machine.owner.progress_bar_.gameObject.SetActive( false );
					ResourceManager.SetResourceCode (downloader.resource_list);
					// The downloader is disposed here only on the no-update path; on the update
					// path it is passed to the DownloadTask.
					downloader.Dispose();//解放
					state_machine.SetState<NextSceneState>();
				}

				LoadBindRule();

				GameConfig.game_config_data.resVer = this.resVer;
				GameConfig.SaveGameData ();
			}

			/// <summary>
			/// Each rule's decrypted data is split on commas. Example: "a,b,c" becomes the table a,
			/// b, c under that rule key.
			/// </summary>
			private void LoadBindRule ()
			{
				ResourceManager.BindRule.Init ();
				foreach (string key in ResourceManager.BindRule.GetRuleNameList()) {
					Debug.Log( "Rule Key : " + key );
					string data = ResourceManager.GetDecryptCodeData (key);
					List<string> table = new List<string> (data.Split (','));
					ResourceManager.BindRule.SetRule (key, table);
				}
			}

			//ダウンロードが完了した段階で呼ばれる
			private void InstallComp () {
				// Fills and hides the bar, shows the touch icon and waits in Sync for a tap before
				// changing scene.
				Debug.Log ("InstallComp");
				state_machine.owner.progress_bar_.value = 1.0f;
				state_machine.owner.progress_bar_.gameObject.SetActive( false );
				state_machine.owner.touch_icon_.gameObject.SetActive( true );
				state_machine.StartCoroutine( Sync() );
			}

			/// <summary>
			/// Checks each frame for a release of mouse button 0, then lifts the black cover and
			/// enters NextSceneState.
			/// </summary>
			IEnumerator Sync()
			{
				while (true) {
					if ( Input.GetMouseButtonUp(0) ) {
						GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
						state_machine.SetState<NextSceneState>();
						break;
					}
					yield return null;
				}
			}
		}

		
		//NextSceneState
		public class NextSceneState : StateModule
		{
			/// <summary>
			/// Hands control to the scene manager to load the MyRoom scene.
			/// </summary>
			public override void OnEnter()
			{
				GameSystem.scene_manager.NextScene((int)Academy.Common.SceneName.MyRoom, true, true);
			}

			public override void OnProc()
			{
				base.OnProc();
			}

			public override void OnExit()
			{
			}
		}

		/// <summary>
		/// Started by InitState; after 2.5 seconds it shows the icon only if no tap has cleared
		/// is_open_tap_icon.
		/// </summary>
		IEnumerator ActiveTouchIcon() {
			yield return new WaitForSeconds( 2.5f );
			touch_icon_.gameObject.SetActive( is_open_tap_icon );
		}

		/// <summary>
		/// Popup retry callback; the int parameter only matches the delegate signature.
		/// </summary>
		void RetryTakeOverApi (int flag) {
			StartCoroutine( TakeOverApi() );
		}

		/// <summary>
		/// Destroys the view through GameSystem and nulls the field, so a later CreateWebview
		/// starts fresh.
		/// </summary>
		void DeleteWebview() {
			GameSystem.DeleteWebView();
			webViewObject = null;
		}
#endregion

	}
}

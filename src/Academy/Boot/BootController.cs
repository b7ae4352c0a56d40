/*
 * Runs the boot scene as a state machine. Initialize does one-time setup and moves to
 * ConnectServerSelect, which requests the connection server and stops on maintenance; otherwise it
 * branches on whether local game data exists. Without data, UseRuleState shows the terms screen
 * and creates the data once the player agrees; with data, MainState continues at once. Both paths
 * end in LogoEnd, whose is_skip guard makes the delayed push setup and the switch to scene 3
 * happen once.
 */
using System.Collections;

using UnityEngine;

using Academy.Common;

namespace Academy.Boot {
    public class BootController : SceneControllerBase {

        public BootController() {
        }

        public override void Initialize() {
            base.Initialize();
        }
    }
}

namespace Academy.Boot {
	/// <summary>
	/// The machine is its own owner (set in onAwake), so every state reaches the serialized scene
	/// objects through state_machine.owner.
	/// </summary>
	public class BootState : FSM.StateMachine<BootState> {

		private WebViewController webViewObject;

		[SerializeField]
		private GameObject logo;

		[SerializeField]
		private GameObject skip_button;
		
		[SerializeField]
		private GameObject ues_rule;

		[SerializeField]
		private GameObject user_warning;

		//メンテナンス.
		[SerializeField]
		private Maintenance maintenance;

		[SerializeField]
		private UI.DecisionButton button_ues_rule;

		[SerializeField]
		private UI.DecisionButton button_privacy;

		[SerializeField]
		private UI.DecisionButton button_yes;

        [SerializeField]
		private UI.DecisionButton button_next;

		[SerializeField]
		private mBaas.mBaasService push_man;

        /// <summary>
        /// Set by the first LogoEnd call and never cleared, so a second call, such as button_yes
        /// firing twice, cannot start another GoNext.
        /// </summary>
        private bool is_skip = false;
		
		public class Initialize : FSM.StateMachine<BootState>.StateModule {
			
			GooglePlayServiceModule gps_;
			
			public override void OnEnter() {
				// pass_boot is set after the first pass, so later entries to this state skip
				// creating and activating the module.
				if (GameSystem.pass_boot == false)
				{	//ブートで一回だけ通る初期化を行う.
					gps_ = new GooglePlayServiceModule();
					gps_.Activate();
					GameSystem.pass_boot = true;
				}
                state_machine.owner.SetState<BootState.ConnectServerSelect>();
			}

            public override void OnProc() {

			}

			public override void OnExit() {
				gps_ = null;
			}
		}

		/// <summary>
		/// ゲームデータがあるかどうか確認する.
		/// </summary>
		public class ConnectServerSelect : FSM.StateMachine<BootState>.StateModule {

			public override void OnEnter() {
				// Loads a save before the server request when one exists; CheckAppVersion repeats
				// the existence test later to pick the next state.
				if (GameConfig.IsGameData())
				{
					GameConfig.LoadGameData();
				}
				API.GetConnectServerAPI api = new API.GetConnectServerAPI(state_machine);
				// The results arrive in the RequestSuccess and RequestFailure overrides below.
				state_machine.StartCoroutine(Request<API.GetConnectServerAPI.PostParam, API.ConnectServer>(api));
			}
			
			public override void OnExit() {
			}

			protected override void RequestSuccess(BaseAPIResponse in_response) {
				base.RequestSuccess(in_response);

				// A maintenance value above zero stops boot at the maintenance screen even though
				// the request itself succeeded.
				if ( in_response.maintenance > 0 ) {		// is メンテナンス中？
					state_machine.owner.maintenance.Activate();
					return;
				}

				state_machine.owner.CheckAppVersion(in_response);
			}

			protected override void RequestFailure(BaseAPIResponse in_response) {
				base.RequestFailure(in_response);

				switch (in_response.code) {
				case -3:	// サーバーメンテナンス
					state_machine.owner.maintenance.Activate();
					break;
				default:
					// A code of -1 is reported as -2; every other code is passed through
					// unchanged.
					API.ErrorCodeList.ErrorCodePopup(in_response.code != -1 ? in_response.code : -2, 100, null, this.ErrorPopupClose);
					break;
				}
			}

			void ErrorPopupClose(int in_flag) {
				GameSystem.fade_controller.FadeOff();
                // Closing the error popup clears the fade and re-enters this same state, which
                // reloads the save and retries the request.
                state_machine.SetState<BootState.ConnectServerSelect>();
			}
		}

		public class MainState : FSM.StateMachine<BootState>.StateModule {
			public override void OnEnter() {
				// Existing users skip the terms screen; OnExit hides the logo and the skip button
				// whenever this state is left.
				state_machine.owner.LogoEnd();
            }

            public override void OnProc() {
			}

			public override void OnExit() {
				state_machine.owner.logo.SetActive(false);
                state_machine.owner.skip_button.SetActive(false);
			}

			IEnumerator SkipOn()
            {
                yield return new WaitForSeconds(1.5f);

                state_machine.owner.skip_button.SetActive(true);
            }
		}
		
		public class UseRuleState : FSM.StateMachine<BootState>.StateModule {
			public override void OnEnter() {
				GameSystem.scene_manager.StartCoroutine(Init());
			}

            public override void OnProc() {
			}
			
			public override void OnExit() {
				state_machine.owner.ues_rule.SetActive(false);
			}
			
			IEnumerator Init() {
				state_machine.owner.ues_rule.SetActive(true);

				yield return 0;
				
				// Each link button opens a web view; its close callback deletes the view and
				// resets every button flag through GameSystem.button_controller.
				state_machine.owner.button_ues_rule.SetDelegate( (p) => {
				    state_machine.owner.CreateWebview ("https://terms.example/guest/information/27572");
				    state_machine.owner.webViewObject.close_call_back = () => {
				        state_machine.owner.DeleteWebview ();
				        GameSystem.button_controller.ResetButtonFlagAll();
					};
				});
				
				state_machine.owner.button_privacy.SetDelegate( (p) => {
				    state_machine.owner.CreateWebview ("http://privacy.example/privacy/");
				    state_machine.owner.webViewObject.close_call_back = () => {
				        state_machine.owner.DeleteWebview ();
				        GameSystem.button_controller.ResetButtonFlagAll();
					};
				});
				
				// Creating the game data before LogoEnd means a later boot finds it and takes the
				// MainState path.
				state_machine.owner.button_yes.SetDelegate( (p) => {
					Debug.LogFormat("installTargetPath  : {0}\nsaveDataTargetPath : {1}", CRI.BindModule.installTargetPath, CRI.BindModule.saveDataTargetPath);
				    GameConfig.CreateGameData();
                    state_machine.owner.LogoEnd();
                });

                state_machine.owner.button_ues_rule.ResetLayer ();
				state_machine.owner.button_privacy.ResetLayer ();
				state_machine.owner.button_yes.ResetLayer ();

			}
		}
		
		public class UserWarningState : FSM.StateMachine<BootState>.StateModule{
			
			public override void OnEnter() {
				state_machine.owner.user_warning.SetActive(true);
				GameSystem.scene_manager.StartCoroutine(NextState());
			}

            public override void OnProc() {
			}
			
			public override void OnExit() {
				state_machine.owner.ues_rule.SetActive(false);
			}
			
			IEnumerator NextState() {
				// Shows the warning for three seconds, then loads scene 3 directly, without
				// LogoEnd and its push setup.
				yield return new WaitForSeconds(3f);
				GameSystem.scene_manager.NextScene(3, false);
            }
		}
		
		public class ExitState : FSM.StateMachine<BootState>.StateModule {
			public override void OnEnter() {
			}

            public override void OnProc() {
			}

			public override void OnExit() {
            }
		}

		/// <summary>
		/// Shared exit from MainState and from the agree button; only the first call starts GoNext.
		/// </summary>
		public void LogoEnd() {
			if (is_skip) {
				return;
			}
			is_skip = true;
			StartCoroutine(GoNext());
		}

		/// <summary>
		/// Waits 0.3 s, sets up the push service, waits another 0.3 s, then requests scene 3, about
		/// 0.6 s in total.
		/// </summary>
		IEnumerator GoNext() {
			yield return new WaitForSeconds(0.3f);
			push_man.Setup();
			yield return new WaitForSeconds(0.3f);
			GameSystem.scene_manager.NextScene(3, false);
			yield return null;
		}


		protected override void onAwake() {

			// onAwake runs before onStart enters Initialize, so on the first boot this block and
			// Initialize's one-time block both run before pass_boot is set.
			if (GameSystem.pass_boot == false)
			{   //ブートで一度だけ通るAwake処理.
				Debug.Log ("iAd AppID:" + GameSystem.iAddAppId);

				//広告計測[iAd]．メインブート起動時に呼び出すこと
				Partytrack.start (GameSystem.iAddAppId, GameSystem.iAddAppKey);
            }
			
			// Must come before onStart sets the first state, because the states read all their
			// objects through the owner.
			this.SetOwner( this );
		}
		
		protected override void onStart() {
			this.SetState<BootState.Initialize>();
		}
		
		protected override void onUpdate() {
			mainState.OnProc();
        }
		
		/// <summary>
		/// Clears the delegates that UseRuleState.Init set before dropping each button reference;
		/// the null checks let a repeated release pass quietly.
		/// </summary>
		protected override void onRelease() {
			base.onRelease();
			if (this.button_ues_rule != null)
            {
                this.button_ues_rule.DelegateClear();
                this.button_ues_rule = null;
            }
            if (this.button_privacy != null)
            {
                this.button_privacy.DelegateClear();
                this.button_privacy = null;
            }
            if (this.button_yes != null)
            {
                this.button_yes.DelegateClear();
                this.button_yes = null;
            }
            if (this.button_next != null)
            {
                this.button_next.DelegateClear();
                this.button_next = null;
            }
        }

        /// <summary>
        /// Only one view is tracked in webViewObject; DeleteWebview hides it and asks GameSystem to
        /// delete the current view.
        /// </summary>
        void CreateWebview(string url) {
			Debug.Log (url);
			this.webViewObject = GameSystem.CreateWebView();
			this.webViewObject.Init (true, null);
			this.webViewObject.LoadURL(url);
			this.webViewObject.Draw(true);
		}

		void DeleteWebview() {
			this.webViewObject.Draw(false);
			GameSystem.DeleteWebView();
		}

		/// <summary>
		/// Chooses the next state from local data alone: no save leads to the terms screen, and a
		/// save leads to MainState.
		/// </summary>
		void CheckAppVersion(BaseAPIResponse data) {
			// ユーザデータがあるか
			if (GameConfig.IsGameData() == false) {
				this.SetState<BootState.UseRuleState>();
			} else {
				this.SetState<BootState.MainState>();
			}
		}


		void OpenStorePop()
		{
			string pop_text = "最新版が公開されています。\nGoogle Play（Playストア）から\n更新をお願いします。";
			GameSystem.popup_manager.SetPopup(0, new Vector2(600.0f, 450.0f), true, false, pop_text,
													OpenStore,
													null,
													null,
													false, 100);

		}

		void OpenStore(int flag)
		{
			GameStore.Open ();
			// Shows the update prompt again two seconds after the store opens, so it keeps coming
			// back.
			Invoke ("OpenStorePop", 2);
		}
	}
}

/*
 * Drives the summon scene through three states in order: fetch user info, initialize, then Top.
 * The state machine's owner is this component, which states use to reach the SummonController and
 * to record current_state. A user-info failure re-enters the same state once the error popup
 * closes. Initialize loads the gacha list, assets, daily print and alert checks, and moves to Top
 * only if every step finishes. Top plays the opening animation and only then hands control of the
 * header and back key back to the player.
 */
namespace Academy.Summon
{
	using System.Collections;
	using UnityEngine;

	/// <summary>
	/// サモン用 State.
	/// </summary>
	public class SummonState : FSM.StateMachine<SummonState>
	{
		private SummonController summon;

		[SerializeField]
		private string current_state = string.Empty;

		public enum EventFlag : int
		{
			FINISH,
		};

		protected override void onAwake()
		{
			// Makes state_machine.owner refer to this instance; every state reaches summon and
			// current_state through it.
			SetOwner(this);
			Debug.Log(current_state);
		}

		protected override void onStart()
		{
			// The scene controller must be a SummonController, and summon has to be set here
			// before Initialize calls into it.
			this.summon = (SummonController)GameSystem.scene_controller;
			SetState<MyRoomInfoConnectionState>();
		}

		protected override void onUpdate()
		{
			this.mainState.OnProc();
		}

		protected override void onRelease()
		{
		}

		/// <summary>
		/// ユーザー情報取得.
		/// </summary>
		public class MyRoomInfoConnectionState : FSM.StateMachine<SummonState>.StateModule
		{
			public override void OnEnter()
			{
				GameSystem.scene_manager.ActiveLoadingIcon(true);
				// This layer is popped on success, or in the error popup's close callback before
				// the request is retried.
				GameSystem.button_controller.NextLayer();
				var user_info_api = new API.UserInfoAPI(this.state_machine);
				this.state_machine.StartCoroutine(Request<API.UserInfoAPI.PostParam, API.UserInfoDataList>(user_info_api));
			}

			public override void OnExit()
			{
			}

			protected override void RequestSuccess(BaseAPIResponse in_response)
			{
				base.RequestSuccess(in_response);
				GameSystem.scene_manager.ActiveLoadingIcon(false);
				GameSystem.button_controller.BackLayer();
				this.state_machine.SetState<SummonState.Initialize>();
			}

			protected override void RequestFailure(BaseAPIResponse in_response)
			{
				base.RequestFailure(in_response);
				GameSystem.scene_manager.ActiveLoadingIcon(false);
				API.ErrorCodeList.ErrorCodePopup(in_response.code, 550,
					close_delegate: (int in_error_code) =>
					{
						GameSystem.button_controller.BackLayer();
						// Re-entering the state pushes a new layer and repeats the request, so
						// failures loop through the popup until a request succeeds.
						this.state_machine.SetState<SummonState.MyRoomInfoConnectionState>();
					});
			}
		}

		/// <summary>
		/// 初期化.
		/// </summary>
		public class Initialize : FSM.StateMachine<SummonState>.StateModule
		{
			public override void OnEnter()
			{
				// Records the full type name of the active state in the serialized field.
				this.state_machine.owner.current_state = this.GetType().FullName;

				GameSystem.header.AmethystBuyButtonActive(false);
				GameSystem.header.PpRecoveryButtonActive(false);
				GameSystem.header.PrintButtonActive(false);
				this.state_machine.StartCoroutine(LoadCheck());
				GameSystem.launcher.ChangeLauncherInformation(Launcher.Launcher.InfomationPage.Summons);
			}

			public override void OnProc()
			{
			}

			public override void OnExit()
			{
			}

			private IEnumerator LoadCheck()
			{
				GameSystem.scene_manager.ActiveLoadingIcon(true);
				// The controller is initialized before the gacha list request, which then uses
				// summon.manager.
				this.state_machine.owner.summon.Initialize();

				yield return this.state_machine.StartCoroutine(SummonListApi());
			}

			private IEnumerator SummonListApi()
			{
				GameSystem.button_controller.NextLayer();
				GameSystem.scene_manager.ActiveLoadingIcon(true);

				var gacha_list_api = new API.GachaListAPI(this.state_machine.owner);
				yield return this.state_machine.owner.StartCoroutine(gacha_list_api.RequestToPost());
				// The layer pushed before the request is popped as soon as the request returns,
				// whatever its result.
				GameSystem.button_controller.BackLayer();

				int error_code = 0;
				if (gacha_list_api.data == null)
				{
					// A missing response is treated as error code -1, so the error popup still
					// appears and offers a retry.
					error_code = -1;
				}
				else
				{
					// サモンリスト取得エラーチェック
					error_code = gacha_list_api.data.code;
				}

				// 問題なく通信できたか(サーバが死んでいるとき対策)
				if (error_code == 0)
				{
					// 請求データを保存
					this.state_machine.owner.summon.manager.gacha_list_api_data = gacha_list_api.data;

					// サモンタイプ選択を作る
					this.state_machine.owner.summon.manager.CreateTypeSelectPrefab();

					GameSystem.button_controller.OutButtonFlagAll();

					// 処理の関係でここでBGMを再生する
					CRI.AtomAudioPlayer.PlayBGM("BGM_SUMMON", true);

					// 日次プリントクリアAPI
					yield return this.state_machine.StartCoroutine(GameSystem.daily_print.PrintClearApi(6));

					// サモンの画像のロードを開始.
					var load_atlas = state_machine.StartCoroutine(state_machine.owner.summon.LoadAtlas());
					// 背景テクスチャのロードを開始.
					var load_bg = state_machine.StartCoroutine(state_machine.owner.summon.BackLoadTexture());
					// アニメーション初期化チェック
					while (!state_machine.owner.summon.manager.summon_effect_view.is_init)
					{
						// The atlas and background loads started above run during this wait. Their
						// handles are awaited afterwards, so the effect view, the atlas and the
						// background must all be ready before the loading icon is hidden.
						yield return null;
					}
					// アトラスのロードを待つ.
					yield return load_atlas;
					// テクスチャのロードを待つ.
					yield return load_bg;
					GameSystem.scene_manager.ActiveLoadingIcon(false);

					// デイリー側で削除しているため
					// フェードの消去
					GameSystem.fade_controller.FadeIn(0, 0f, 0.3f, Color.black, true);
					while (GameSystem.fade_controller.IsFade())
					{
						// Waits until the fade-in has fully finished before the daily print
						// starts.
						yield return null;
					}

					// 日次プリント起動
					GameSystem.daily_print.InScene();
					GameSystem.header.PrintButtonActive(false);
					GameSystem.header.PpRecoveryButtonActive(false);
					GameSystem.header.AmethystBuyButtonActive(false);

					// 日次プリント起動待ち
					while (!GameSystem.daily_print.is_end)
					{
						yield return null;
					}

					// デイリー関連のAPIエラーコードが出た場合はそのシーンに飛ばす
					switch (GameSystem.daily_print.data_api_code)
					{
						case 20111:
						case 20112:
						case 20113:
						case 20041:
						case -3:
							// For any of these codes the coroutine ends here without entering Top.
							yield break;
					}

					// 大アルカナサモン開催日お知らせメッセージチェック
					if (GameSystem.instance.major_arcana_arert.CheckAlert() == true)
					{
						bool wait = true;
						GameSystem.instance.major_arcana_arert.OpenWindow(() => { wait = false; });
						do
						{
							// The flag is cleared only by the window's close callback, so this
							// loop yields each frame until the alert is dismissed.
							yield return 0;
						} while (wait == true);
					}

					// 大アルカナ勝利演出チェック
					yield return this.state_machine.StartCoroutine(MajorArcanaWinPopCheck());

					// Top is entered only after every check above has finished.
					this.state_machine.owner.SetState<Top>();
				}
				else
				{
					// A retry reruns SummonListApi only; summon.Initialize is not called again.
					API.ErrorCodeList.ErrorCodePopup(error_code, 100,
						close_delegate: RetrySummonListErrorPopup);
				}
				yield break;
			}

			/// <summary>
			/// 大アルカナ勝利演出チェック.
			/// </summary>
			/// <returns>The arcana win pop check.</returns>
			private IEnumerator MajorArcanaWinPopCheck()
			{
				GameSystem.button_controller.OutButtonFlagAll();
				var data = GameSystem.instance.LoadMajorArcanaPop();
				if (data == null)
				{
					// When nothing has been saved yet, a default view is used in place of null.
					data = new GameSystem.MajorPopView();
				}
				if (GameSystem.user.user_info.bigArcanaHp == 0 && data.active_pop_ == 1)
				{
					GameSystem.instance.SaveMajorArcanaPop(0, 1);
					var arcana_data = GameSystem.arcana_manager.GetMajorArcanaData(GameSystem.user.user_info.bigArcanaId);
					if (arcana_data == null)
					{
						Debug.LogWarning("arcana data is null.");
						GameSystem.button_controller.ResetButtonFlagAll();
						// If the major arcana data is missing, button flags are reset and the
						// method returns without waiting on a popup.
						yield break;
					}
					var text = string.Format(GameTextBank.GameTextList.GetTable("MyRoom", "MAJOR_POP_TEXT_01").text, GameSystem.arcana_manager.GetSuitData(arcana_data.suit).name, arcana_data.degree, arcana_data.name);
					GameSystem.fade_controller.BackOn(Academy.UI.FadeController.BackType.kBlack, 0, 499, 0.7f);
					GameSystem.popup_manager.SetPopup(0, new Vector2(600, 300), true, false, text, ok_button_text: true, panel_depth: 500, ok_method: MajorArcanaPopButton);

				}
				// This waits on any active popup, including when none was opened by this method.
				while (GameSystem.popup_manager.PopupIsActive())
				{
					yield return null;
				}
				GameSystem.button_controller.ResetButtonFlagAll();
			}

			/// <summary>
			/// 大アルカナ勝利ポップアップボタン.
			/// </summary>
			private void MajorArcanaPopButton(int flag)
			{
				// Removes only the black back set before the popup; the popup closes by itself.
				GameSystem.fade_controller.BackOff(Academy.UI.FadeController.BackType.kBlack);
			}

			/// <summary>
			/// エラーが出たのでリトライ.
			/// </summary>
			/// <param name="in_code">In code.</param>
			private void RetrySummonListErrorPopup(int in_code)
			{
				this.state_machine.StartCoroutine(this.SummonListApi());
			}
		}
		
		/// <summary>
		/// Top.
		/// </summary>
		public class Top : FSM.StateMachine<SummonState>.StateModule
		{
			public override void OnEnter()
			{
				this.state_machine.owner.current_state = this.GetType().FullName;
				var owner_script = this.state_machine.owner.summon;
				// Header presses stay blocked until OnEndAnimation finishes the print task and
				// alert check.
				GameSystem.header.CanPushHeader = false;

				var anim = owner_script.manager.summon_marseille_popup.marseill_move;
				anim.StartAnimation(1, () => 
			    {
					// The rest of the entry runs only after the animation's completion callback.
					this.state_machine.owner.StartCoroutine(OnEndAnimation());
				});
			}

			public override void OnProc()
			{
			}

			public override void OnExit()
			{
			}

			private IEnumerator OnEndAnimation()
			{
				yield return state_machine.StartCoroutine(Academy.SpecialEvent.SpecialEventPrintProsess.TaskCheck(this.state_machine.owner, this.state_machine.owner.summon.EventPrintInstance));

				// 大アルカナサモン開催日お知らせメッセージチェック
				if (GameSystem.instance.major_arcana_arert.CheckAlert() == true)
				{
					// Header buttons turn on either when the alert window closes or, with no
					// alert, at once.
					GameSystem.instance.major_arcana_arert.OpenWindow(() => { GameSystem.header.HeaderButtonActive(true); });
				}
				else
				{
					GameSystem.header.HeaderButtonActive(true);
				}

				GameSystem.header.CanPushHeader = true;

				// Androidのとき戻る操作の設定
				var l_controller = this.state_machine.owner.summon;
				// The Android back key is enabled last, after the header is usable again.
				l_controller.startFooterAndroidBackKey();

				yield return 0;
			}
		}
	}
}

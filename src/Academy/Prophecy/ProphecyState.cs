namespace Academy.Prophecy
{
	/// <summary>
	/// 状態制御クラス
	/// </summary>
	public class ProphecyState : FSM.StateMachine<ProphecyState>
	{
		/// <summary>
		/// 使用クラス
		/// </summary>
		ProphecyController prophecy = null;

		/// <summary>
		/// 状態遷移のフラグ
		/// </summary>
		public enum EventFlag
		{
			FINISH,
			Back,			//戻るフラグ
			MoveEnd,		//移動処理終わり
            Prophecy,       //予言見えた
			ProphecyChange, //次回予言目が見えた
		}

		/// <summary>
		/// 起動処理
		/// </summary>
		protected override void onAwake()
		{
			this.SetOwner(this);
		}

		/// <summary>
		/// 状態制御
		/// </summary>
		protected override void onStart()
		{
			// The current scene controller must be a ProphecyController, or this cast throws.
			this.prophecy = (ProphecyController)GameSystem.scene_controller;
			// The flow runs Initialize, ListView, MyRoomInfoConnectionState, Effect, Move, Flash,
			// MoveWait, End and then ProphecyReStartState. From there it goes through
			// ProphecyGetOddsState and the two print checks back to ListView.
			this.SetState<ProphecyState.Initialize>();
		}
		/// <summary>
		/// シーン更新
		/// </summary>
		protected override void onUpdate()
		{
			this.mainState.OnProc();
		}

		/// <summary>
		/// 光る処理　動作後に呼び出される
		/// </summary>
		public class Flash : FSM.StateMachine<ProphecyState>.StateModule
		{
			float timer_;

			float wait_ = 0.4f;  // 0.4 sec

			/// <summary>
			/// 初期化
			/// </summary>
			public override void OnEnter()
			{
				wait_ = 0.4f;
				if (state_machine.owner.prophecy.prophecy_manager.prophecy_popup.is_skip)
				{
					// When skipping, the wait is shortened by SKIP_SPEED, matching the faster
					// animations.
					wait_ = wait_ / ProphecyController.SKIP_SPEED;
				}
			}

			/// <summary>
			/// 処理
			/// </summary>
			public override void OnProc()
			{
				if (timer_ < wait_)	//フラッシュに時間がかかるので少し待つためのもの
				{
					timer_ += UnityEngine.Time.deltaTime;
					return;
				}

				state_machine.owner.prophecy.prophecy_manager.prophecy_popup.AnswerFlashAnima();
				state_machine.owner.SetState<ProphecyState.MoveWait>();
			}

			/// <summary>
			/// 終了処理
			/// </summary>
			public override void OnExit()
			{
			}
		}

		/// <summary>
		/// 点滅の終わり待ち
		/// </summary>
		public class MoveWait : FSM.StateMachine<ProphecyState>.StateModule
		{
			float timer_;

			float wait_ = 1.0f;  // 1 sec

			/// <summary>
			/// 初期化
			/// </summary>
			public override void OnEnter()
			{
				wait_ = 1f;
				if (state_machine.owner.prophecy.prophecy_manager.prophecy_popup.is_skip)
				{
					wait_ = wait_ / ProphecyController.SKIP_SPEED;
				}
			}

			/// <summary>
			/// 処理
			/// </summary>
			public override void OnProc()
			{
				if (timer_ < wait_)
				{
					timer_ += UnityEngine.Time.deltaTime;
					return;
				}
				state_machine.owner.SetState<ProphecyState.End>();
			}

			/// <summary>
			/// 終了化
			/// </summary>
			public override void OnExit()
			{
			}
		}


		/// <summary>
		/// 移動開始
		/// </summary>
		public class Move : FSM.StateMachine<ProphecyState>.StateModule
		{
			/// <summary>
			/// 使用クラス
			/// </summary>
			ProphecyController prophecy = null;

			/// <summary>
			/// 初期化
			/// </summary>
			public override void OnEnter()
			{
				state_machine.owner.prophecy.prophecy_manager.prophecy_popup.ProphecyAnswerMoveStart();
				this.prophecy = (ProphecyController)GameSystem.scene_controller;
			}

			/// <summary>
			/// 処理
			/// </summary>
			public override void OnProc()
			{
				// next_state is polled every frame; any value other than MoveEnd leaves the state
				// unchanged.
				EventFlag next = prophecy.next_state;
				switch (next)
				{
					case EventFlag.MoveEnd:				//待機処理
						state_machine.owner.SetState<ProphecyState.Flash>();
						return;
				}
			}

			/// <summary>
			/// 終了化
			/// </summary>
			public override void OnExit()
			{
			}
		}

		/// <summary>
		/// 自分のお部屋情報接続状態
		/// </summary>
		public class MyRoomInfoConnectionState : FSM.StateMachine<ProphecyState>.StateModule
		{
			/// <summary>
			/// 初期化
			/// </summary>
			public override void OnEnter()
			{
				// The button layer and loading icon are raised here and are lowered again on both
				// success and failure.
				GameSystem.button_controller.NextLayer();
				GameSystem.scene_manager.ActiveLoadingIcon(true);
				API.UserInfoAPI api = new API.UserInfoAPI(this.state_machine);
				state_machine.StartCoroutine(Request<API.UserInfoAPI.PostParam, API.UserInfoDataList>(api));
			}

			/// <summary>
			/// 終了状態
			/// </summary>
			public override void OnExit()
			{
			}

			/// <summary>
			/// 通信が成功した場合
			/// </summary>
			/// <param name="in_response">応答</param>
			protected override void RequestSuccess(BaseAPIResponse in_response)
			{
				base.RequestSuccess(in_response);

				GameSystem.scene_manager.ActiveLoadingIcon(false);
				GameSystem.button_controller.BackLayer();
				state_machine.SetState<ProphecyState.Effect>();
			}

			/// <summary>
			/// 通信が失敗した場合
			/// </summary>
			/// <param name="in_response">応答</param>
			protected override void RequestFailure(BaseAPIResponse in_response)
			{
				base.RequestFailure(in_response);

				GameSystem.scene_manager.ActiveLoadingIcon(false);
				GameSystem.button_controller.BackLayer();
				GameSystem.fade_controller.FadeOn(0, 0.5f, new UnityEngine.Color());

				// エラーコードを表示する（授業システム台詞表示を隠す）
				API.ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, (in_code) =>
				{
					GameSystem.fade_controller.FadeOff();
					// After the error popup closes, the state enters itself again, which repeats
					// the request.
					state_machine.SetState<ProphecyState.MyRoomInfoConnectionState>();
				}, 100, null, new UnityEngine.Color());

			}
		}

		/// <summary>
		/// 予言一表示
		/// </summary>
		public class ListView : FSM.StateMachine<ProphecyState>.StateModule
		{
			/// <summary>
			/// 使用クラス
			/// </summary>
			ProphecyController prophecy = null;

			/// <summary>
			/// 初期化
			/// </summary>
			public override void OnEnter()
			{
				this.prophecy = (ProphecyController)GameSystem.scene_controller;
			}

			/// <summary>
			/// 処理
			/// </summary>
			public override void OnProc()
			{
				EventFlag next = prophecy.next_state;
				switch (next)
				{
					case EventFlag.Prophecy:
						state_machine.owner.SetState<ProphecyState.MyRoomInfoConnectionState>();
						return;
				}
			}

			/// <summary>
			/// 終了化
			/// </summary>
			public override void OnExit()
			{
			}
		}

        /// <summary>
        /// 予言　確認
        /// </summary>
        public class ProphecyCheckPrintState : FSM.StateMachine<ProphecyState>.StateModule
        {
            /// <summary>
            /// 使用クラス
            /// </summary>
            ProphecyController prophecy = null;

            /// <summary>
            /// 初期化
            /// </summary>
            public override void OnEnter()
            {
                this.prophecy = (ProphecyController)GameSystem.scene_controller;
                this.prophecy.StartPrintCheck(OnEndPrintCheck);
            }

            /// <summary>
            /// 処理
            /// </summary>
            public override void OnProc()
            {
            }

            /// <summary>
            /// 終了化
            /// </summary>
            public override void OnExit()
            {
            }

            /// <summary>
            /// 実況ログ確認終了
            /// </summary>
            private void OnEndPrintCheck()
            {
				state_machine.SetState<ProphecyState.ProphecyCheckSpecialEventPrintState>();
            }
        }

        /// <summary>
        /// 予言ガチャ　確認
        /// </summary>
        public class ProphecyCheckSpecialEventPrintState : FSM.StateMachine<ProphecyState>.StateModule
        {
            /// <summary>
            /// 使用クラス
            /// </summary>
            ProphecyController prophecy = null;

            /// <summary>
            /// 初期化
            /// </summary>
            public override void OnEnter()
            {
                this.prophecy = (ProphecyController)GameSystem.scene_controller;
                this.prophecy.StartSpecialEventPrintCheck(OnEndPrintCheck);
            }

            /// <summary>
            /// 処理
            /// </summary>
            public override void OnProc()
            {
            }

            /// <summary>
            /// 終了化
            /// </summary>
            public override void OnExit()
            {
            }

            /// <summary>
            /// 実況ログ確認終了
            /// </summary>
            private void OnEndPrintCheck()
            {
                state_machine.SetState<ProphecyState.ListView>();
            }
        }

		/// <summary>
		/// エフェクト初期化
		/// </summary>
		public class Effect : FSM.StateMachine<ProphecyState>.StateModule
		{
			/// <summary>
			/// 初期化
			/// </summary>
			public override void OnEnter()
			{
				state_machine.owner.prophecy.prophecy_manager.prophecy_popup.ProphecyEffectStart();
				state_machine.owner.SetState<ProphecyState.Move>();
			}

			/// <summary>
			/// 処理
			/// </summary>
			public override void OnProc()
			{
			}

			/// <summary>
			/// 終了化
			/// </summary>
			public override void OnExit()
			{
			}
		}

		/// <summary>
		/// 終了処理
		/// </summary>
		public class End : FSM.StateMachine<ProphecyState>.StateModule
		{
			/// <summary>
			/// 使用クラス
			/// </summary>
			ProphecyController prophecy = null;

			/// <summary>
			/// 初期化
			/// </summary>
			public override void OnEnter()
			{
				this.prophecy = (ProphecyController)GameSystem.scene_controller;
				state_machine.owner.prophecy.prophecy_manager.prophecy_popup.AnswerMoveEndPopup();
				// 予想カード最終チェック
				state_machine.owner.prophecy.prophecy_manager.AnswerButtonDataReflection();
			}

			/// <summary>
			/// 処理
			/// </summary>
			public override void OnProc()
			{
				EventFlag next = prophecy.next_state;
				switch (next)
				{
					case EventFlag.Back:				//待機処理
						state_machine.owner.SetState<ProphecyState.ProphecyReStartState>();
						return;
				}
			}

			/// <summary>
			/// 終了化
			/// </summary>
			public override void OnExit()
			{
			}
		}

		/// <summary>
		/// オッズ更新
		/// </summary>
		public class ProphecyGetOddsState : FSM.StateMachine<ProphecyState>.StateModule
		{
			/// <summary>
			/// 使用クラス
			/// </summary>
			ProphecyController prophecy = null;

			/// <summary>
			/// 初期化
			/// </summary>
			public override void OnEnter()
			{
				this.prophecy = (ProphecyController)GameSystem.scene_controller;

				// サーバーから最新情報を取得
				// アンケート予言の場合はオッズ情報の取得処理をしない
				if (ProphecyUtil.IsQuestionnaireProphecyCategory(AppGameData.temporary.select_prophecy_data.category))
				{
					// With no odds request, the loading icon is turned off here, and OnEndConnect
					// runs at once inside OnEnter.
					GameSystem.scene_manager.ActiveLoadingIcon(false);
					OnEndConnect();
				}
				else
				{
					this.prophecy.ConnectOdds(OnEndConnect);
				}
			}

			/// <summary>
			/// 処理
			/// </summary>
			public override void OnProc()
			{
			}

			/// <summary>
			/// 終了化
			/// </summary>
			public override void OnExit()
			{
			}

			/// <summary>
			/// 通信終了要請
			/// </summary>
			void OnEndConnect()
			{
				this.prophecy.prophecy_manager.SetOdds();
                state_machine.SetState<ProphecyState.ProphecyCheckPrintState>();
            }
		}

		/// <summary>
		/// 初期化
		/// </summary>
		public class Initialize : FSM.StateMachine<ProphecyState>.StateModule
		{
			/// <summary>
			/// 初期化
			/// </summary>
			public override void OnEnter()
			{
				state_machine.owner.prophecy.Initialize();
				state_machine.owner.SetState<ProphecyState.ListView>();
				GameSystem.launcher.ChangeLauncherInformation(Academy.Launcher.Launcher.InfomationPage.PredictionSelection, null);
			}

			/// <summary>
			/// 処理
			/// </summary>
			public override void OnProc()
			{
			}

			/// <summary>
			/// 終了化
			/// </summary>
			public override void OnExit()
			{
			}
		}

		/// <summary>
		/// チケットを更新して再度スタート
		/// </summary>
		public class ProphecyReStartState : FSM.StateMachine<ProphecyState>.StateModule
		{
			/// <summary>
			/// 使用クラス
			/// </summary>
			ProphecyController prophecy = null;

			/// <summary>
			/// 初期化
			/// </summary>
			public override void OnEnter()
			{
				this.prophecy = (ProphecyController)GameSystem.scene_controller;
				// 予言チケットを更新
				this.prophecy.prophecy_manager.prophecy_question.SetTicket();
				GameSystem.launcher.UpdateFreeTicketBadge();
				state_machine.SetState<ProphecyState.ProphecyGetOddsState>();
			}

			/// <summary>
			/// 処理
			/// </summary>
			public override void OnProc()
			{
			}

			/// <summary>
			/// 終了化
			/// </summary>
			public override void OnExit()
			{
			}
		}
	}
}

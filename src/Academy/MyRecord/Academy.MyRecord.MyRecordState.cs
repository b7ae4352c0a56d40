/*
 * Drives the my-record scene as a state machine in which each nested state owns one step of the
 * flow. Start enters InitializeState, which loads ranking items, and then
 * MyRoomInfoConnectionState fetches user info. From there the flow goes straight to IdleState when
 * the scene argument asks to start from a profile, or through FadeInState otherwise. The ranking
 * button leads from IdleState through two API states, which compute and then fetch a window of
 * ranks, into RankingState; profile viewing comes back to RankingState through
 * DetailEndFadeInState. All states share the controller fetched in onAwake, its is_start_profile
 * flag and the ranking object's begin_rank, and they pair button_controller NextLayer calls with
 * BackLayer.
 */
using UnityEngine;
using Academy.UI;
using Academy.Header;
using Academy.Launcher;
using API;
using CRI;
using FSM;

namespace Academy.MyRecord
{
	public class MyRecordState : StateMachine<MyRecordState>
	{
		private MyRecordController controller_;
		private WebViewController web_view_ctr_;

		public string next_state { get; set; }

		#region 初期化
		protected override void onAwake()
		{
			this.SetOwner(this);
			// Casts the global scene controller, so the scene's controller must be a
			// MyRecordController; every state reaches shared data through this field.
			this.controller_ = (MyRecordController)GameSystem.scene_controller;
		}

		protected override void onStart()
		{
			this.SetState<MyRecordState.InitializeState>();
		}
		#endregion

		#region アップデート
		protected override void onUpdate()
		{
			// Calls the current state's OnProc every frame. The fade states rely on this polling
			// to notice that a fade has ended.
			if (this.mainState != null)
			{
				this.mainState.OnProc();
			}
		}
		#endregion

		#region 終了処理
		protected override void onRelease()
		{
			base.onRelease();
			// Hands teardown to the controller after the base release.
			this.controller_.Final();
		}
		#endregion
		#region Webview Method
		/// <summary>
		/// Creates a web view through GameSystem, loads url and shows it. in_end is stored as the
		/// close callback, and in_active toggles the view's move button.
		/// </summary>
		void CreateWebview(string url, WebViewController.PushCallback in_end, bool in_active = false)
		{
			Debug.Log("URL:" + url);
			this.web_view_ctr_ = GameSystem.CreateWebView();
			this.web_view_ctr_.Init(true, null, true);
			this.web_view_ctr_.LoadURL(url);
			this.web_view_ctr_.Draw(true);
			this.web_view_ctr_.MoveButtonActive(in_active);
			this.web_view_ctr_.close_call_back = in_end;
		}
		void DeleteWebview()
		{
			GameSystem.DeleteWebView();
			this.web_view_ctr_ = null;
		}

		#endregion

		#region DetailEndFadeInState
		public class DetailEndFadeInState : StateMachine<MyRecordState>.StateModule
		{
			#region 開始
			public override void OnEnter()
			{
				GameSystem.fade_controller.FadeIn(0);
				GameSystem.fade_controller.BackOn(FadeController.BackType.kNonePanel);
			}
			#endregion
			#region 更新
			public override void OnProc()
			{
				// Waits until the fade-in ends, then returns to the ranking list that was showing
				// before the profile opened.
				if (!GameSystem.fade_controller.IsFade())
				{
					this.state_machine.owner.SetState<MyRecordState.RankingState>();
				}
			}
			#endregion
			#region 破棄
			public override void OnExit()
			{
			}
			#endregion
		}
		#endregion
		#region FadeInState
		public class FadeInState : StateMachine<MyRecordState>.StateModule
		{
			#region 開始
			public override void OnEnter()
			{
				GameSystem.fade_controller.FadeIn(0);
				GameSystem.fade_controller.BackOn(FadeController.BackType.kNonePanel);
			}
			#endregion
			#region 更新
			public override void OnProc()
			{
				if (!GameSystem.fade_controller.IsFade())
				{
					this.state_machine.owner.SetState<MyRecordState.IdleState>();
				}
			}
			#endregion
			#region 破棄
			public override void OnExit()
			{
			}
			#endregion
		}
		#endregion

		#region IdleState
		public class IdleState : StateMachine<MyRecordState>.StateModule
		{
			private const int daily_print_is_my_record_ = 10;
			#region 開始
			public override void OnEnter()
			{
				GameSystem.header.PageTitleIdSet(Academy.Header.Header.PageTitle.MyRecord);
				// Runs as a coroutine so the daily print and alert windows can be awaited before
				// the screen is set up.
				this.state_machine.StartCoroutine(this.CheckMyRecordPrint());
			}
			#endregion
			#region 更新
			private System.Collections.IEnumerator CheckMyRecordPrint()
			{
				MyRecordController l_controller = this.state_machine.owner.controller_;
				// When arriving from a profile these windows are skipped. Otherwise the coroutine
				// waits for the daily print request for this screen, shows its scene and polls
				// each frame until it ends. Then, if the major arcana alert reports a pending
				// alert, it waits until the window's close callback clears wait.
				if (l_controller.is_start_profile == false)
				{
					yield return this.state_machine.StartCoroutine(GameSystem.daily_print.PrintClearApi(daily_print_is_my_record_));
					GameSystem.daily_print.InScene();
					while (GameSystem.daily_print.is_end == false)
					{
						yield return null;
					}

					if (GameSystem.instance.major_arcana_arert.CheckAlert(true))
					{
						bool wait = true;
						GameSystem.instance.major_arcana_arert.OpenWindow(() => { wait = false; });


						do
						{
							yield return 0;
						} while (wait);
					}
				}

				GameSystem.header.SetBackButton(BackButton);
				GameSystem.header.BackButtonAnimation();

				l_controller.myrecord_manager_.gameObject.SetActive(true);
				l_controller.myrecord_manager_.page_num_list.gameObject.SetActive(true);
				MyRecordManager l_manager = l_controller.myrecord_manager_;
				l_manager.ActiveScrollArrow(true);

				l_manager.AcriveScrollView(true);
				l_manager.my_record_rank.ranking_button.SetDelegate(StartRankingList);
				l_manager.scene_controller_.reward_button.gameObject.SetActive(true);

				// The reward button gets its handler only after its animation finishes. The
				// handler enters RewardWebViewState with IdleState as the second type argument,
				// and OnExit clears the handler again.
				l_controller.reward_button_move.StartAnimation(0, () =>
				{
					l_controller.reward_button.SetDelegate((int in_flag) =>
					{
						GameSystem.header.HeaderButtonActive(false);
						this.state_machine.SetState<MyRecordState.RewardWebViewState, MyRecordState.IdleState>();
					});
				});

				GameSystem.header.HeaderButtonActive(true);
				l_controller.reward_button.ResetLayer();

				// Coming from a profile, this presses the ranking button in code so the flow goes
				// on to the ranking list without a tap.
				if (l_controller.is_start_profile)
				{
					l_controller.myrecord_manager_.my_record_rank.ranking_button.CallDelegate();
				}
			}
			#endregion
			#region 破棄
			public override void OnExit()
			{
				MyRecordController l_controller = this.state_machine.owner.controller_;
				l_controller.reward_button.OutLayer();
				l_controller.reward_button.SetDelegate(null);
			}
			#endregion
			private void BackButton(int flag)
			{
				GameSystem.header.BackButtonAnimation(1);
				GameSystem.scene_manager.NextScene((int)Common.SceneName.MyRoom);
			}

			/** ランキングリストの表示処理 */
			public void StartRankingList(int in_flag)
			{
				// Switches the titles, centres the record page, hides the scroll controls and
				// shows the ranking object, then requests the player's own rank.
				GameSystem.launcher.ChangeLauncherInformation(Academy.Launcher.Launcher.InfomationPage.PeriodProphecyRecord);
				GameSystem.header.PageTitleIdSet(Academy.Header.Header.PageTitle.DeadlineRanking);
				MyRecordManager record_manager = this.state_machine.owner.controller_.myrecord_manager_;
				record_manager.MyRecodePageCenterOn();
				record_manager.ActiveScrollArrow(false);
				record_manager.AcriveScrollView(false);
				record_manager.ranking_obj.gameObject.SetActive(true);

				this.state_machine.SetState<MyRecordState.MyRecodeConnectionState>();
			}
		}
		#endregion

		#region InitializeState
		public class InitializeState : StateMachine<MyRecordState>.StateModule
		{
			#region 開始
			public override void OnEnter()
			{
				AtomAudioPlayer.PlayBGM("BGM_MYROOM", true);

				GameSystem.header.PageTitleIdSet(Academy.Header.Header.PageTitle.MyRecord);
				GameSystem.launcher.ChangeLauncherInformation(Academy.Launcher.Launcher.InfomationPage.MyRecord);

				MyRecordController l_controller = this.state_machine.owner.controller_;
				// The loading icon is cleared and user info is requested only after
				// LoadRankingItem calls back.
				l_controller.Initialize();

				MyRecordManager manager = l_controller.myrecord_manager_;
				manager.ActiveScrollArrow(false);
				manager.AcriveScrollView(false);

				manager.LoadRankingItem(()=>{
					GameSystem.scene_manager.ActiveLoadingIcon(false);
					this.state_machine.SetState<MyRecordState.MyRoomInfoConnectionState>();
				});
			}
			#endregion
			#region 破棄
			public override void OnExit()
			{
			}
			#endregion
		}
		#endregion

		#region MyRecodeConnectionState
		public class MyRecodeConnectionState : StateMachine<MyRecordState>.StateModule
		{
			#region 開始
			public override void OnEnter()
			{
				// This NextLayer is undone by BackLayer in RequestSuccess. On failure, the handler
				// does BackLayer then NextLayer, and the popup callback does the final BackLayer.
				GameSystem.button_controller.NextLayer();
				GameSystem.scene_manager.ActiveLoadingIcon(true);
				GetPrivateProphecyRankingAPI l_api = new GetPrivateProphecyRankingAPI(this.state_machine);
				this.state_machine.StartCoroutine(this.Request<BaseAPIRequest, MyRecodeData>(l_api));
			}
			#endregion
			#region 破棄
			public override void OnExit()
			{
				// Stops a request still in flight if the state is left before it answers.
				this.RequestStop();
			}
			#endregion
			#region リクエスト成功
			protected override void RequestSuccess(BaseAPIResponse in_response)
			{
				base.RequestSuccess(in_response);
				GameSystem.button_controller.BackLayer();
				GameSystem.scene_manager.ActiveLoadingIcon(false);

				MyRecordController l_controller = this.state_machine.owner.controller_;
				l_controller.myrecord_manager_.ranking_obj.my_recode_data = in_response as MyRecodeData;

				RecodeRanking l_recode_ranking = l_controller.myrecord_manager_.ranking_obj;
				// The list starts two ranks before the player's own id, clamped to 0: id 10 gives
				// begin_rank 8, and id 1 gives -1, which becomes 0.
				l_recode_ranking.begin_rank = l_controller.myrecord_manager_.ranking_obj.my_recode_data.id;

				if ((l_recode_ranking.begin_rank - 2) < 0) {
					l_recode_ranking.begin_rank = 0;
				}
				else{
					l_recode_ranking.begin_rank = l_recode_ranking.begin_rank - 2;
				}
				this.state_machine.SetState<MyRecordState.RankingConnectionState>();
			}
			#endregion
			#region リクエスト失敗
			protected override void RequestFailure(BaseAPIResponse in_response)
			{
				base.RequestFailure(in_response);
				GameSystem.button_controller.BackLayer();
				GameSystem.button_controller.NextLayer();
				GameSystem.scene_manager.ActiveLoadingIcon(false);

				//  エラーポップアップ表示
				GameSystem.fade_controller.FadeOn();
				ButtonTemplate.DelegateFlag callback = (int in_result)=>{

					// Closing the error popup removes the overlay and the layer, then re-enters
					// this state, which sends the request again.
					GameSystem.fade_controller.FadeOff();
					GameSystem.button_controller.BackLayer();
					this.state_machine.SetState<MyRecordState.MyRecodeConnectionState>();
				};

				ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, callback);
			}
			#endregion
		}
		#endregion

		#region MyRoomInfoConnectionState
		public class MyRoomInfoConnectionState : StateMachine<MyRecordState>.StateModule
		{
			#region 開始
			public override void OnEnter()
			{
				GameSystem.scene_manager.ActiveLoadingIcon(true);
				GameSystem.button_controller.NextLayer();

				UserInfoAPI l_api = new UserInfoAPI(this.state_machine);
				this.state_machine.StartCoroutine(this.Request<UserInfoAPI.PostParam, UserInfoDataList>(l_api));
			}
			#endregion
			#region 破棄
			public override void OnExit()
			{
			}
			#endregion
			#region リクエスト成功
			protected override void RequestSuccess(BaseAPIResponse in_response)
			{
				base.RequestSuccess(in_response);
				GameSystem.scene_manager.ActiveLoadingIcon(false);
				GameSystem.button_controller.BackLayer();
				MyRecodRelayData l_data = GameSystem.scene_manager.scene_argument as MyRecodRelayData;
				// Only a relay argument with start_user_profile set skips the fade-in and marks
				// the controller. That mark makes IdleState and RankingState take their profile
				// paths later.
				if (l_data != null && l_data.start_user_profile == true)
				{
					this.state_machine.owner.controller_.is_start_profile = l_data.start_user_profile;
					this.state_machine.SetState<MyRecordState.IdleState>();
				}
				else
				{
					this.state_machine.SetState<MyRecordState.FadeInState>();
				}
			}
			#endregion
			#region リクエスト失敗
			protected override void RequestFailure(BaseAPIResponse in_response)
			{
				base.RequestFailure(in_response);
				GameSystem.scene_manager.ActiveLoadingIcon(false);

				//  エラーポップアップ表示
				ButtonTemplate.DelegateFlag callback = (int in_error_code)=>{
					// Releases the layer added in OnEnter, then re-enters this state to retry the
					// user info request.
					GameSystem.button_controller.BackLayer();
					this.state_machine.SetState<MyRecordState.MyRoomInfoConnectionState>();
				};

				ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, callback);
			}
			#endregion
		}
		#endregion

		#region ProfileIdleState
		public class ProfileIdleState : StateMachine<MyRecordState>.StateModule
		{
			#region 開始
			public override void OnEnter()
			{
				MyRecordController l_controller = this.state_machine.owner.controller_;
				CharacterDetail.CharacterDetailController l_character_detail = l_controller.character_detail_controller;
				// Opens the character detail for the ranking object's user_id.
				// StartCharacterDetail hides the record UI when the detail starts, and
				// PushBackButton is passed for both closing callbacks.
				l_character_detail.StartCharacterDetail(l_controller.myrecord_manager_.ranking_obj.user_id, false, false, GameSystem.user.user_info.bigArcanaFound, StartCharacterDetail, PushBackButton, PushBackButton);
			}
			#endregion
			#region 破棄
			public override void OnExit()
			{
				//  戻るボタンを戻す
				GameSystem.header.ResetBackButton();
			}
			#endregion
			void StartCharacterDetail()
			{
				MyRecordController l_controller = this.state_machine.owner.controller_;
				GameSystem.header.PageTitleIdSet(Academy.Header.Header.PageTitle.ClassmateRoom);
				l_controller.myrecord_manager_.gameObject.SetActive(false);
				l_controller.myrecord_manager_.page_num_list.gameObject.SetActive(false);
				l_controller.myrecord_manager_.ranking_obj.gameObject.SetActive(false);
				l_controller.ChangeBg(false);
			}

			void PushBackButton(API.ClassMateData in_detail_data)
			{
				MyRecordController l_controller = this.state_machine.owner.controller_;
				GameSystem.header.PageTitleIdSet(Academy.Header.Header.PageTitle.MyRecord);
				l_controller.myrecord_manager_.gameObject.SetActive(true);
				l_controller.myrecord_manager_.page_num_list.gameObject.SetActive(true);
				l_controller.myrecord_manager_.ranking_obj.gameObject.SetActive(true);
				l_controller.ChangeBg(true);

				// Goes through DetailEndFadeInState, which fades back in before returning to
				// RankingState.
				this.state_machine.owner.SetState<MyRecordState.DetailEndFadeInState>();
			}
		}
		#endregion

		#region ProfileStartFadeOut
		public class ProfileStartFadeOut : StateMachine<MyRecordState>.StateModule
		{
			#region 開始
			public override void OnEnter()
			{
				// Fades out over 0.3 seconds; OnProc moves to ProfileIdleState once the fade
				// stops.
				GameSystem.fade_controller.FadeOut(100, fade_time: 0.3f);

			}
			#endregion
			#region 更新
			public override void OnProc()
			{
				if (!GameSystem.fade_controller.IsFade())
				{
					this.state_machine.owner.SetState<MyRecordState.ProfileIdleState>();
				}
			}
			#endregion
			#region 破棄
			public override void OnExit()
			{
			}
			#endregion
		}
		#endregion

		#region RankingConnectionState
		public class RankingConnectionState : StateMachine<MyRecordState>.StateModule
		{
			#region 開始
			public override void OnEnter()
			{
				GameSystem.button_controller.NextLayer();
				GameSystem.scene_manager.ActiveLoadingIcon(true);
				RecodeRanking l_record_ranking = this.state_machine.owner.controller_.myrecord_manager_.ranking_obj;
				GetRecordRankingAPI.PostParam l_post =  new GetRecordRankingAPI.PostParam();
				// Requests rank_count entries starting at the begin_rank set by
				// MyRecodeConnectionState.
				l_post.beginRank = l_record_ranking.begin_rank;
				l_post.rankingCount = l_record_ranking.rank_count;
				GetRecordRankingAPI l_api = new GetRecordRankingAPI(this.state_machine);
				l_api.SetPostParam(l_post);
				this.state_machine.StartCoroutine(this.Request<GetRecordRankingAPI.PostParam, API.RecodeRankingData>(l_api));
			}
			#endregion
			#region 破棄
			public override void OnExit()
			{
				this.RequestStop();
			}
			#endregion
			#region リクエスト成功
			protected override void RequestSuccess(BaseAPIResponse in_response)
			{
				base.RequestSuccess(in_response);
				GameSystem.button_controller.BackLayer();
				GameSystem.scene_manager.ActiveLoadingIcon(false);
				MyRecordController l_controller = this.state_machine.owner.controller_;
				RecodeRanking l_record_ranking = l_controller.myrecord_manager_.ranking_obj;
				API.RecodeRankingData l_data = in_response as API.RecodeRankingData;
				l_record_ranking.SetSummaryTime(l_data.summaryTime);
				// Clears the old list before building the new one from the response's ranks.
				l_record_ranking.CloseRecodeList();
				l_record_ranking.CreateRecodeList(l_data.ranks);
				l_record_ranking.is_load = false;
				this.state_machine.SetState<MyRecordState.RankingState>();
			}
			#endregion
			#region リクエスト失敗
			protected override void RequestFailure(BaseAPIResponse in_response)
			{
				base.RequestFailure(in_response);
				GameSystem.button_controller.BackLayer();
				GameSystem.button_controller.NextLayer();
				GameSystem.scene_manager.ActiveLoadingIcon(false);

				//  エラーポップアップ表示
				GameSystem.fade_controller.FadeOn();
				ButtonTemplate.DelegateFlag callback = (int in_code)=>{

					GameSystem.fade_controller.FadeOff();
					GameSystem.button_controller.BackLayer();

					// A result of -1 retries the ranking request; any other result falls back to
					// IdleState.
					switch (in_code) {
					case (-1):
						this.state_machine.SetState<MyRecordState.RankingConnectionState>();
						break;

					default:
						this.state_machine.SetState<MyRecordState.IdleState>();
						break;
					}
				};
				ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, callback);
			}
			#endregion
		}
		#endregion

		#region RankingState
		public class RankingState : StateMachine<MyRecordState>.StateModule
		{
			#region 開始
			public override void OnEnter()
			{
				MyRecordManager l_manager = this.state_machine.owner.controller_.myrecord_manager_;
				GameSystem.header.SetBackButton(PushRankingListBackButton);
				GameSystem.header.BackButtonAnimation();

				l_manager.MyRecodePageCenterOn();
				l_manager.ActiveScrollArrow(false);
				l_manager.AcriveScrollView(false);
				l_manager.ranking_obj.gameObject.SetActive(true);
				l_manager.my_record_rank.ranking_button.gameObject.SetActive(false);
				l_manager.scene_controller_.reward_button.gameObject.SetActive(true);

				l_manager.scene_controller_.reward_button_move.StartAnimation(0, () =>
				{
					l_manager.scene_controller_.reward_button.SetDelegate((int in_flag) =>
					{
						this.state_machine.SetState<MyRecordState.RewardWebViewState, MyRecordState.RankingState>();
					});
				});
				l_manager.scene_controller_.reward_button.ResetLayer();

				//　プロフィールから表示された場合
				if (l_manager.scene_controller_.is_start_profile)
				{
					// Clearing the flag first makes this profile path run only once. The pushed
					// entry carries only the player's user id.
					l_manager.scene_controller_.is_start_profile = false;
					API.RecodeRankingData.RecodeData l_data = new API.RecodeRankingData.RecodeData();
					l_data.userId = GameSystem.user.parameter.user_id;
					l_manager.ranking_obj.PushListItem(l_data);
				}
			}
			#endregion
			#region 破棄
			public override void OnExit()
			{
				GameSystem.header.SetBackButton(null);
				MyRecordController l_controller = this.state_machine.owner.controller_;
				l_controller.reward_button.OutLayer();
				l_controller.reward_button.SetDelegate(null);
			}
			#endregion
			/// <summary>
			/// Header back handler: restores the ranking button, empties and hides the ranking
			/// list, then returns to IdleState.
			/// </summary>
			public void PushRankingListBackButton(int in_flag)
			{
				MyRecordManager record_manager = this.state_machine.owner.controller_.myrecord_manager_;
				record_manager.ActiveScrollArrow(true);
				record_manager.AcriveScrollView(false);
				record_manager.ActiveScrollArrow(false);
				RecodeRanking l_record_ranking = this.state_machine.owner.controller_.myrecord_manager_.ranking_obj;
				l_record_ranking.recode_manager.my_record_rank.ranking_button.gameObject.SetActive(true);
				l_record_ranking.CloseRecodeList();
				l_record_ranking.gameObject.SetActive(false);

				this.state_machine.SetState<MyRecordState.IdleState>();
			}
		}
		#endregion

		#region RewardWebViewState
		public class RewardWebViewState : StateMachine<MyRecordState>.StateModule
		{
			#region 開始
			public override void OnEnter()
			{
				GameSystem.button_controller.NextLayer();
				URL l_url = URLList.GetUrl("PeriodRankReward");
				string m_url = l_url.GetURL();
				// The reward page's view type picks the path. A web view calls NextState only
				// after it is closed, while the external browser path calls NextState at once;
				// both paths release the layer added by NextLayer.
				if (l_url.GetViewType() == URL.ViewType.Webview)
				{
					this.state_machine.owner.CreateWebview(m_url, () => {
						this.state_machine.owner.DeleteWebview();
						GameSystem.button_controller.BackLayer();
						this.state_machine.NextState();
					}, true);
				}
				else
				{
					Application.OpenURL(m_url);
					GameSystem.button_controller.BackLayer();
					this.state_machine.NextState();
				}
			}
			#endregion
			#region 破棄
			public override void OnExit()
			{
			}
			#endregion
		}
		#endregion
	}
}

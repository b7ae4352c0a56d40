/*
 * Runs a single tutorial offer as a state machine over the shared TutorialContrller. StartTutorial
 * stores the sequence, the yes/no callbacks and the return scenes, then enters InitializeState,
 * which moves at once to the question popup. Choosing yes posts a story-read start and, on
 * success, opens the Story scene. Choosing no posts a tutorial finish, records the sequence as
 * done and calls the no callback. Failed requests show an error popup, which either retries the
 * same state or returns to MyRoom.
 */
using UnityEngine;
using Academy;
using Academy.UI;

namespace Academy.Tutorial
{
	public class TutorialState : FSM.StateMachine<TutorialState>
	{
		/// <summary>
		/// Set in onAwake from GameSystem, so StartTutorial can only be used after Awake.
		/// </summary>
		private TutorialContrller controller_;

		private System.Action tutorial_yes_end_;
		private System.Action tutorial_no_end_;

		/// <summary>
		/// Scenes Story returns to, after finishing or after interrupting; both default to MyRoom.
		/// </summary>
		private Academy.Common.SceneName complete_scene_ = Academy.Common.SceneName.MyRoom;
		private Academy.Common.SceneName interrupt_scene_ = Academy.Common.SceneName.MyRoom;

		public string next_state { get; set; }

		public void StartTutorial(TutorialContrller.TutorialSequence in_tutorial_sequence, System.Action in_tutorial_yes_end,
		                          System.Action in_tutorial_no_end, Academy.Common.SceneName in_complete,
		                          Academy.Common.SceneName in_interrupt, int in_sort_order = 0)
		{
			controller_.tutorial_sequence_id = in_tutorial_sequence;
			tutorial_yes_end_ = in_tutorial_yes_end;
			tutorial_no_end_ = in_tutorial_no_end;
			complete_scene_ = in_complete;
			interrupt_scene_ = in_interrupt;
			SetState<InitializeState>();
		}

		protected override void onAwake()
		{
			controller_ = GameSystem.tutorial_contrller;
			SetOwner(this);
		}

		protected override void onStart() { }

		protected override void onUpdate()
		{
			if (mainState != null)
			{
				// Only the current state's OnProc runs each frame.
				mainState.OnProc();
			}
		}

		protected override void onRelease()
		{
			base.onRelease();
			tutorial_yes_end_ = null;
			tutorial_no_end_ = null;
		}

		// 初期化.
		public class InitializeState : StateModule
		{
			public override void OnEnter()
			{
				state_machine.SetState<TutorialQuestionState>();
			}

			public override void OnExit() { }
		}

		// 選択時の処理.
		public class TutorialQuestionState : StateModule
		{
			public override void OnEnter()
			{
				// Goes up a button layer for the popup.
				GameSystem.button_controller.NextLayer();

				TutorialContrller c = state_machine.owner.controller_;
				string message = c.GetQuestionTutorialMessage(c.tutorial_sequence_id);
				
				Transform popup = GameSystem.popup_manager.SetPopup(0, new Vector2(580f, 330f), true, true, message, (in_ok) =>{
					state_machine.SetState<StoryReadStartConnectionState>();
				}, (in_cancel) =>{
					state_machine.SetState<TutorialFinishConnectionState>();
				}, null, false, 500, null, Color.white);
				// Sets the popup depth to 500 so it draws above the rest of the UI.
				popup.GetComponent<Academy.Popup.Popup>().SetDepth(500, 500);
			}

			public override void OnExit() { }
		}

		// チュートリアル開始通信.
		public class StoryReadStartConnectionState : StateModule
		{
			public override void OnEnter()
			{
				// Drops all button flags while the request is in flight.
				GameSystem.button_controller.OutButtonFlagAll();

				TutorialContrller c = state_machine.owner.controller_;
				GameSystem.scene_manager.ActiveLoadingIcon(true);
				API.StoryReadStartAPI api = new API.StoryReadStartAPI(state_machine);
				API.StoryReadStartAPI.Post post = new API.StoryReadStartAPI.Post();
				// Tutorials are read as chapter 0, and the sequence id is used as the story
				// number.
				post.chapter = 0;
				post.story = (int)c.tutorial_sequence_id;
				api.SetPostParam(post);
				state_machine.StartCoroutine(Request<API.StoryReadStartAPI.Post, API.StoryReadStartAPI.Response>(api));
			}

			public override void OnProc() { }

			public override void OnExit() { }

			protected override void RequestSuccess(BaseAPIResponse in_response)
			{
				base.RequestSuccess(in_response);
				GameSystem.scene_manager.ActiveLoadingIcon(false);
				API.StoryReadStartAPI.Response response = in_response as API.StoryReadStartAPI.Response;
				API.StoryReadStartAPI.ReadStartResponse r = response.readStartResponse;
				
				// useType tells what the server consumed: 1 sets an item's quantity and 2 sets the
				// amethyst balance and refreshes the header. Any other value leaves local data
				// untouched.
				if (r.useType == 1)
				{
					GameSystem.user.item_data.SetItemQuantity(r.itemId, r.quantityAfter);
				}
				if (r.useType == 2)
				{
					GameSystem.user.item_data.amethyst = r.quantityAfter;
					GameSystem.header.SetData(false);
				}
				GameSystem.button_controller.OutButtonFlagAll();

				TutorialState m = state_machine.owner;
				// The Story scene opens only when a yes callback was given. Without one, an error
				// popup with code -1 sends the player to MyRoom.
				if (m.tutorial_yes_end_ != null)
				{
					m.tutorial_yes_end_.Invoke();
					// Return scenes and the story number must be set before NextScene so the Story
					// scene can read them.
					Academy.Story.StoryManager.SetReturnScene(m.complete_scene_, m.interrupt_scene_);
					Academy.Story.StoryManager.SetStoryNumber(0, (int)m.controller_.tutorial_sequence_id);
					GameSystem.scene_manager.NextScene((int)Academy.Common.SceneName.Story, true, true);
				}
				else
				{
					ButtonTemplate.DelegateFlag repair = (in_error) =>
					{
						GameSystem.scene_manager.NextScene((int)Academy.Common.SceneName.MyRoom, true, true);
					};
					API.ErrorCodeList.ErrorCodePopup(-1, 550, null, repair);
				}
			}

			protected override void RequestFailure(BaseAPIResponse in_response)
			{
				base.RequestFailure(in_response);
				GameSystem.scene_manager.ActiveLoadingIcon(false);
				int error_code = in_response.code;
				switch(error_code)
				{
				// Codes 20129–20132 end the attempt and send the player to MyRoom. Any other code
				// retries by entering this state again.
				case 20129:
				case 20130:
				case 20131:
				case 20132:
					GameSystem.fade_controller.BackOn(Academy.UI.FadeController.BackType.kBlack, 0, 299, 0.7f, 0);
					ButtonTemplate.DelegateFlag retire_in_sucess = (in_error) =>
					{
						GameSystem.scene_manager.NextScene((int)Academy.Common.SceneName.MyRoom, true, true);
					};
					API.ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, retire_in_sucess);
					break;
				default:
					GameSystem.fade_controller.BackOn(Academy.UI.FadeController.BackType.kBlack, 0, 299, 0.7f, 0);
					ButtonTemplate.DelegateFlag repair = (in_error) =>
					{
						state_machine.SetState<StoryReadStartConnectionState>();
					};
					API.ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, repair);
					break;
				}
			}
		}

		// チュートリアル終了.
		public class TutorialEndState : StateModule
		{

			public override void OnEnter()
			{
				// tutorial_no_end_ must be non-null when the player can decline, since it is
				// invoked without a check.
				state_machine.owner.tutorial_no_end_.Invoke();
			}

			public override void OnExit() { }

		}

		// スキップしたAPI通信.
		public class TutorialFinishConnectionState : StateModule
		{
			public override void OnEnter()
			{
				GameSystem.scene_manager.ActiveLoadingIcon(true);
				// Goes up a layer for the request; success goes back one, and each retry goes back
				// one before re-entering, so the layers stay balanced.
				GameSystem.button_controller.NextLayer();

				TutorialContrller c = state_machine.owner.controller_;
				API.TutorialFinishAPI api = new API.TutorialFinishAPI(state_machine);
				API.TutorialFinishAPI.PostParam post = new API.TutorialFinishAPI.PostParam();
				post.tutorialId = (int)c.tutorial_sequence_id;
				api.SetPostParam(post);
				state_machine.StartCoroutine(Request<API.TutorialFinishAPI.PostParam, BaseAPIResponse>(api));
			}

			public override void OnExit() { }

			protected override void RequestSuccess(BaseAPIResponse in_response)
			{
				base.RequestSuccess(in_response);
				GameSystem.scene_manager.ActiveLoadingIcon(false);
				TutorialContrller c = state_machine.owner.controller_;
				// Adds the id straight to the shared list, without the duplicate check in
				// RegisterFinishSequence.
				GameSystem.tutorial_contrller.tutorial_end_sequence_list.Add((int)c.tutorial_sequence_id);
				GameSystem.button_controller.BackLayer();
				state_machine.owner.SetState<TutorialEndState>();
			}

			protected override void RequestFailure(BaseAPIResponse in_response)
			{
				base.RequestFailure(in_response);
				GameSystem.scene_manager.ActiveLoadingIcon(false);
				ButtonTemplate.DelegateFlag repair = (in_error_code) =>
				{
					GameSystem.button_controller.BackLayer();
					state_machine.SetState<TutorialFinishConnectionState>();
				};
				API.ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, repair);
			}
		}
	}
}

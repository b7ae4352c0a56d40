using System.Collections;
using UnityEngine;
using FSM;
using API;
using Academy.Common;
using Academy.ArcanaBattle;

namespace Academy
{
	namespace MyRoom
	{
		/// <summary>
		/// State machine of the event battle button on the my room battle menu: sets the button up,
		/// and starts the event battle when it is pressed.
		/// </summary>
		public class MyRoomSpecialEventState : StateMachine<MyRoomSpecialEventState>
		{
			[SerializeField]
			private MyRoomSpecialEventController controller_ = null;

			protected override void onAwake()
			{
				SetOwner(this);
			}

			protected override void onUpdate()
			{
				if (mainState != null)
				{
					mainState.OnProc();
				}
			}

			/// <summary>
			/// 初期化
			/// </summary>
			public class InitState : StateModule
			{
				public override void OnEnter()
				{
					state_machine.owner.controller_.Initialize();
					state_machine.StartCoroutine(SetupSync());
				}

				public override void OnExit() { }

				private IEnumerator SetupSync()
				{
					// Setup clears the controller's is_load once the button is shown.
					yield return state_machine.StartCoroutine(state_machine.owner.controller_.Setup());
					state_machine.SetState<MainState>();
				}
			}

			/// <summary>
			/// 待機
			/// </summary>
			public class MainState : StateModule
			{
				public override void OnEnter() { }

				public override void OnExit() { }
			}

			/// <summary>
			/// イベント戦闘開始: a ticket pays for the battle when there is one, otherwise the
			/// server takes the battle price.
			/// </summary>
			public class MyRoomProcessEventBattleState : StateModule
			{
				public override void OnEnter()
				{
					GameSystem.scene_manager.ActiveLoadingIcon(true);

					MyRoomSpecialEventController controller = state_machine.owner.controller_;
					StartEventBattleAPI api = new StartEventBattleAPI(state_machine);
					EventBattlePost post = new EventBattlePost();
					post.eventFlag = (uint)controller.arcana_info.arcanaId;
					// useType is 1 when a ticket is used and 2 otherwise.
					post.useType = (GameSystem.user.item_data.event_battle_ticket >= 1) ? 1u : 2u;
					api.SetPostParam(post);
					state_machine.StartCoroutine(Request<EventBattlePost, EventBattleResponse>(api));
				}

				public override void OnExit() { }

				protected override void RequestSuccess(BaseAPIResponse in_response)
				{
					base.RequestSuccess(in_response);
					GameSystem.scene_manager.ActiveLoadingIcon(false);

					GameSystem.button_controller.OutButtonFlagAll();
					ArcanaBattleResume.BattleSave(BattleResumeState.Start);
					GameSystem.scene_manager.NextScene((int)SceneName.ArcanaBattle, true);
				}

				protected override void RequestFailure(BaseAPIResponse in_response)
				{
					base.RequestFailure(in_response);
					GameSystem.scene_manager.ActiveLoadingIcon(false);

					// Undoes the layer the battle button opened, under the error popup.
					GameSystem.button_controller.BackLayer();
					state_machine.owner.controller_.SetApiErrorPopup(in_response.code);
					state_machine.SetState<MainState>();
				}
			}
		}
	}
}

/*
 * State machine that sends one CS log post for the CsLogController on the same GameObject. The
 * controller's CsLogConnectionStart stores the post data and enters CsLogInitState, which moves
 * straight to CsLogConnectionState. That state shows the loading icon and posts the controller's
 * post_data through CSLogAPI. Success leads to CsLogFinishState, which runs the controller's
 * connection_end_ callback. A false CsLogResponse or a failed request shows an error popup whose
 * retry re-enters the connection state with the same post data.
 */
using API;
using Academy.UI;
using UnityEngine;

namespace Academy.CsLog
{
	public class CsLogState : FSM.StateMachine<CsLogState>
	{
		private CsLogController controller_;

		protected override void onAwake ()
		{
			SetOwner (this);
			controller_ = GetComponent<Academy.CsLog.CsLogController>();
			// Initialize clears the callback and post data, so CsLogConnectionStart must come
			// after Awake or its values are lost.
			controller_.Initialize ();
		}

		protected override void onStart ()
		{
		}

		protected override void onUpdate ()
		{
		}

		protected override void onRelease ()
		{
			base.onRelease ();
			controller_.Final ();
		}

		public class CsLogInitState : FSM.StateMachine<CsLogState>.StateModule
		{
			public override void OnEnter ()
			{
				state_machine.SetState<CsLogConnectionState> ();
			}

			public override void OnExit ()
			{
			}
		}

		public class CsLogConnectionState : FSM.StateMachine<CsLogState>.StateModule
		{
			public override void OnEnter ()
			{
				GameSystem.scene_manager.ActiveLoadingIcon (true);
				var controll = this.state_machine.owner.controller_;
				var api = new API.CSLogAPI (this.state_machine);
				api.SetPostParam (controll.post_data);

				this.state_machine.StartCoroutine (Request<API.CSLogPostData ,API.CSLogResponseData>(api));	
			}

			public override void OnExit ()
			{
				// Leaving the state, including on retry, stops any request still pending.
				RequestStop();
			}

			protected override void RequestSuccess (BaseAPIResponse in_response)
			{
				base.RequestSuccess (in_response);
				GameSystem.scene_manager.ActiveLoadingIcon (false);
				var response = in_response as API.CSLogResponseData;
				if(!response.CsLogResponse) {
					ButtonTemplate.DelegateFlag retry = (code) =>{
						state_machine.SetState<CsLogConnectionState>();
					};
					// The server answered but flagged failure, so -1 is passed in place of a
					// response code.
					ErrorCodeList.ErrorCodePopup(-1, 550, null, retry);
					return;
				}
				state_machine.SetState<CsLogFinishState> ();
			}

			protected override void RequestFailure (BaseAPIResponse in_response)
			{
				base.RequestFailure (in_response);
				GameSystem.scene_manager.ActiveLoadingIcon (false);
				ButtonTemplate.DelegateFlag retry = (code) =>{
					state_machine.SetState<CsLogConnectionState>();
				};
				ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, retry);
			}
		}

		public class CsLogFinishState : FSM.StateMachine<CsLogState>.StateModule
		{
			public override void OnEnter ()
			{
				if(state_machine.owner.controller_.connection_end_!=null) {
					// A start call with no end action simply ends here.
					state_machine.owner.controller_.connection_end_ ();
				} 
			}

			public override void OnExit ()
			{
			}
		}
	}
}

/*
 * Drives the amulet exchange scene as a chain of states. On awake it links the start action to
 * FadeInState, initializes the controller and enters InitializeState, which starts the queued
 * loads and then fetches the rates. Once rates arrive each button is bound to one rate, and
 * FadeInState leads to IdleState; a button opens a confirm popup or a not-enough-tickets popup, a
 * confirmed exchange posts one exchange and shows the result, and the popups return to Idle. Code
 * -1 retries a request; other failures and the back button go to EndState.
 */
using UnityEngine;
using Academy.Common;
using Academy.UI;
using Academy.Popup;
using GameTextBank;

namespace Academy.AmuletExChange
{
    public class AmuletExChangeStateMachine : FSM.StateMachine<AmuletExChangeStateMachine>
    {

        [SerializeField]
        AmuletExChangeController controller_;

        protected override void onAwake()
        {
            // SetOwner comes first because the states reach controller_ through
            // state_machine.owner.
            SetOwner(this);

            controller_.amulet_ex_change_start_action = () =>
            {
                SetState<FadeInState>();
            };
            
            // Creates the holder and queues its texture loads before InitializeState starts the
            // load manager.
            controller_.Initialize();

            SetState<InitializeState>();
        }

        protected override void onStart()
        {
        }

        protected override void onUpdate()
        {
            // Each frame runs the current state's OnProc; with no state set nothing happens.
            if (mainState != null)
            {
                mainState.OnProc();
            }
        }

        protected override void onRelease()
        {
            base.onRelease();
        }

		public class InitializeState : FSM.StateMachine<AmuletExChangeStateMachine>.StateModule
		{
			public override void OnEnter()
			{
                // The rate request starts only from the LoadStart callback, after the queued
                // loads.
                GameSystem.instance.resource_load_manager.LoadStart( ( )=>{
					state_machine.SetState<AmuletGetExChangeRateConnectionState>( );
				});
			}

			public override void OnExit()
			{
			}
		}

		public class AmuletGetExChangeRateConnectionState : FSM.StateMachine<AmuletExChangeStateMachine>.StateModule
		{
			public override void OnEnter()
			{
				// The loading icon and button layer opened here are closed again in both
				// RequestSuccess and RequestFailure.
				GameSystem.scene_manager.ActiveLoadingIcon(true);

				GameSystem.button_controller.NextLayer( );
				{
					var api = new API.AmuletGetExChangeRateAPI( state_machine );
					state_machine.StartCoroutine( Request<BaseAPIRequest, API.AmuletChangeInfoData>( api ) );
				}
			}

			public override void OnExit()
			{

			}

			protected override void RequestSuccess( BaseAPIResponse in_response )
			{
				base.RequestSuccess( in_response );

				GameSystem.scene_manager.ActiveLoadingIcon( false );
				GameSystem.button_controller.BackLayer( );

				var l_controller = state_machine.owner.controller_;
				l_controller.amulet_change_info_data = in_response as API.AmuletChangeInfoData;

				var amulet_ex_change_holder = l_controller.amulet_ex_change_holder;
				// Button i gets rate i, so the reply needs at least as many rates as the holder
				// has buttons.
				for( int i=0; i<amulet_ex_change_holder.AmuletExChangeButtonCount; ++i ) {
					amulet_ex_change_holder.RegisterAmuletExChangeButton( i,
						( API.AmuletChangeInfoData.ExChangeRate select_item )=>{
							l_controller.select_ex_change_data = select_item;
							// The rate's cost is compared with the owned exchange tickets: a cost
							// of 3 with 5 tickets opens the question popup, with 2 tickets the
							// not-enough popup.
							if( l_controller.select_ex_change_data.useAmount.amount <= GameSystem.user.item_data.exchange_gofu_ticket )
								state_machine.SetState<AmuletExChangeQuestionState>( );
							else
								state_machine.SetState<AmuletExChangeDontHaveEnoughTicketState>( );
					},l_controller.amulet_change_info_data.exchageRate[ i ] );
				}

				// FadeInState sets the back button and moves on to IdleState at once.
				state_machine.SetState<FadeInState>();
			}

			/// <summary>
			/// APIリクエストが失敗した場合の処理（通信エラー含む）
			/// 継承して使用すると良い
			/// </summary>
			/// <param name="in_response">通信エラーの場合はnull</param>
			protected override void RequestFailure( BaseAPIResponse in_response )
			{
				base.RequestFailure( in_response );

				GameSystem.scene_manager.ActiveLoadingIcon( false );
				GameSystem.button_controller.BackLayer();

                // Code -1 repeats the request and any other code leaves the scene. A
                // communication error arrives with code -1, as RequestCallBack replaces a null
                // response.
                API.ErrorCodeList.ErrorCodePopup( in_response.code, 550, null, ( int in_code )=>
                {
                    switch(in_code)
                    {
						case -1:
							state_machine.SetState<AmuletGetExChangeRateConnectionState>( );
							break;
						default:
							state_machine.SetState<EndState>( );
							break;
					}
				});
			}
		}

		public class FadeInState : FSM.StateMachine<AmuletExChangeStateMachine>.StateModule
		{
			public override void OnEnter()
			{
				// From here on the header back button leads to EndState.
				GameSystem.header.SetBackButton( ( p )=>{
					state_machine.SetState<EndState>( );
				} );
				GameSystem.header.BackButtonAnimation( true, null );

                state_machine.owner.SetState<IdleState>();
			}

			public override void OnExit()
			{

			}
		}

		public class IdleState : FSM.StateMachine<AmuletExChangeStateMachine>.StateModule
		{
			public override void OnEnter()
			{
				var l_controller = state_machine.owner.controller_;
				var l_hoder = l_controller.amulet_ex_change_holder;
				// Labels are refilled on each entry, so coming back from a popup shows the current
				// exchange_gofu_ticket count.
				l_hoder.amulet_ticket_label = GameTextBank.GameTextList.GetTable( "AmuletExChange", "AMULET_EX_CHANGE_TICKET_TEXT" ).text;
				l_hoder.amulet_num_label = string.Format( GameTextBank.GameTextList.GetTable( "AmuletExChange", "AMULET_EX_CHANGE_TICKET_NUM_FORMAT" ).text,
					GameSystem.user.item_data.exchange_gofu_ticket.ToString( ) );
			}

			public override void OnExit()
			{

			}
		}

		public class EndState : FSM.StateMachine<AmuletExChangeStateMachine>.StateModule
		{
			public override void OnEnter()
			{
				//--------------------------------------------------
				// シーン終了
				//--------------------------------------------------
				var l_controller = state_machine.owner.controller_;
				// Invoked without a null check, so the end action must be set before this state is
				// entered.
				l_controller.amulet_ex_change_end_action.Invoke( );
			}

			public override void OnExit()
			{
			}
		}

		public class AmuletExChangeQuestionState : FSM.StateMachine<AmuletExChangeStateMachine>.StateModule
		{
			bool select_check_ = false;

			public override void OnEnter()
			{
				AmuletExChangeQuestionPopup( );
			}

			public override void OnExit()
			{

			}
            void AmuletExChangeQuestionPopup( ) {
				// Darkens the background for the popup; the No path turns it off below, and the
				// exchange success and failure paths turn it off later.
				GameSystem.fade_controller.BackOn( Academy.UI.FadeController.BackType.kBlack, 0, 299, 0.7f, 0 );

				var select_data = state_machine.owner.controller_.select_ex_change_data;
				string message;
				var question_text = GameTextBank.GameTextList.GetTable( "AmuletExChange", "AMULET_EX_CHANGE_QUESTION_FORMAT" );
				message = string.Format( question_text.text, select_data.useAmount.amount, select_data.rate );

				// Yes and No only record the choice in select_check_; the close callback acts on
				// it, posting the exchange after Yes and returning to Idle after No.
				GameSystem.popup_manager.SetPopup( 0, new Vector2( 600, 350 ), true, true, message, ( int yesOrNo ) => {
					select_check_ = true;
				}, ( int yesOrNo ) => {
					select_check_ = false;
				}, null, false, 100, ( int code ) => {
					if( select_check_ )
						state_machine.SetState<AmuletExChangeConnectionState>( );
					else {
						GameSystem.fade_controller.BackOff( Academy.UI.FadeController.BackType.kBlack );
						state_machine.SetState<IdleState>( );
					}
				}, Color.white );
            }
		}

		public class AmuletExChangeConnectionState : FSM.StateMachine<AmuletExChangeStateMachine>.StateModule
		{
			public override void OnEnter()
			{
				GameSystem.scene_manager.ActiveLoadingIcon(true);

				GameSystem.button_controller.NextLayer( );
				{
					var l_controller = state_machine.owner.controller_;

					var api_post = new API.AmuletExChangeAPI.PostParam( );
					// Each confirmed choice exchanges once, with the chosen rate sent as rank.
					api_post.exchangeCount = 1;
					api_post.rank = l_controller.select_ex_change_data.rate;
					var api = new API.AmuletExChangeAPI( state_machine );
					api.SetPostParam( api_post );
					state_machine.StartCoroutine( Request<BaseAPIRequest, API.AmuletExChangeData>( api ) );
				}
			}

			public override void OnExit()
			{

			}

			protected override void RequestSuccess( BaseAPIResponse in_response )
			{
				base.RequestSuccess( in_response );

				GameSystem.scene_manager.ActiveLoadingIcon( false );
				GameSystem.button_controller.BackLayer( );

				var l_controller = state_machine.owner.controller_;
				l_controller.result_ex_change_data = in_response as API.AmuletExChangeData;

				state_machine.SetState<AmuletExChangeResultState>();
			}

			/// <summary>
			/// APIリクエストが失敗した場合の処理（通信エラー含む）
			/// 継承して使用すると良い
			/// </summary>
			/// <param name="in_response">通信エラーの場合はnull</param>
			protected override void RequestFailure( BaseAPIResponse in_response )
			{
				base.RequestFailure( in_response );

				GameSystem.scene_manager.ActiveLoadingIcon( false );
				GameSystem.button_controller.BackLayer();

                // Code -1 retries the exchange with the background still dark; any other code
                // removes it and ends the scene.
                API.ErrorCodeList.ErrorCodePopup( in_response.code, 550, null, ( int in_code )=>
				{
					switch(in_code)
					{
					case -1:
						state_machine.SetState<AmuletExChangeConnectionState>( );
						break;
					default:
						GameSystem.fade_controller.BackOff( Academy.UI.FadeController.BackType.kBlack );
						state_machine.SetState<EndState>( );
						break;
					}
				});
			}
		}

		public class AmuletExChangeResultState : FSM.StateMachine<AmuletExChangeStateMachine>.StateModule
		{
			public override void OnEnter()
			{
				AmuletExChangeResultPopup( );
			}

			public override void OnExit()
			{

			}
			void AmuletExChangeResultPopup( ) {
				GameSystem.fade_controller.BackOn( Academy.UI.FadeController.BackType.kBlack, 0, 299, 0.7f, 0 );

				string message = string.Empty;
				var result_data = state_machine.owner.controller_.result_ex_change_data;
				// Builds one formatted line per distributed amulet, joined by newlines with none
				// after the last; two entries give "A\nB".
				for( int i=0; i<result_data.distribution.Count; ++i ) {
					var change_amulet_data = result_data.distribution[ i ];
					message += string.Format( GameTextBank.GameTextList.GetTable( "AmuletExChange", "AMULET_EX_CHANGE_RESULT_FORMAT" ).text,
						GameSystem.arcana_garment.@get(change_amulet_data.amuletId).name, change_amulet_data.value );
					if( i < result_data.distribution.Count - 1 )
						message += "\n";
				}
				// A positive getGold adds a blank line and the RESULT_OVER text filled with the
				// gold amount; getGold 10 after two lines gives "A\nB\n\n" plus that text.
				if( result_data.getGold > 0 )
					message += "\n\n" + string.Format( GameTextBank.GameTextList.GetTable( "AmuletExChange", "AMULET_EX_CHANGE_RESULT_OVER_FORMAT" ).text,
						result_data.getGold );

				// Closing the result popup removes the dark background and returns to Idle for the
				// next exchange.
				GameSystem.popup_manager.SetPopup( 0, new Vector2( 600, 350 ), true, false, message, null, null, null, true, 100, ( int code ) => {
					GameSystem.fade_controller.BackOff( Academy.UI.FadeController.BackType.kBlack );
					state_machine.SetState<IdleState>( );
				}, Color.white );
			}
		}

		public class AmuletExChangeDontHaveEnoughTicketState : FSM.StateMachine<AmuletExChangeStateMachine>.StateModule
		{
			public override void OnEnter()
			{
				GameSystem.fade_controller.BackOn( Academy.UI.FadeController.BackType.kBlack, 0, 299, 0.7f, 0 );

				ButtonTemplate.DelegateFlag button_down_event = ( int in_code )=>{
					GameSystem.fade_controller.BackOff( Academy.UI.FadeController.BackType.kBlack );
					state_machine.SetState<IdleState>( );
				};
				var text = GameTextBank.GameTextList.GetTable( "AmuletExChange", "AMULET_EX_CHANGE_DONT_HAVE_ENOUGH" );
				// Reuses the error popup with code0 and the not-enough text; closing it clears the
				// background and returns to Idle.
				API.ErrorCodeList.ErrorCodePopup( API.ErrorCodeList.code0, 550,
 null, button_down_event, 100,text.text, Color.white );
			}

			public override void OnExit()
			{

			}
		}
    }
}

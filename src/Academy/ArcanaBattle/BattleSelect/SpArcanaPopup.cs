/*
 * Drives a popup that offers to start an event battle by spending amethyst or a ticket, or to
 * cancel, and reports the choice through a one-shot callback. Initialize wires the three buttons
 * and the Android back key, then hides the popup. Setup stores the callback, fills in current
 * holdings and costs, and shows the popup. Any button press goes through OnButton, which calls the
 * callback once, drops it and hides the popup again.
 */
namespace Academy.ArcanaBattle.BattleSelect
{
    public class SpArcanaPopup : UnityEngine.MonoBehaviour
    {
        public const int ReturnFlagCancel = 0;
        public const int ReturnFlagAmethyst = 1;
        public const int ReturnFlagTicket = 2;

        [UnityEngine.SerializeField]
        private UIPanel panel_ = null;

        [UnityEngine.SerializeField]
        private UI.DecisionButton amethyst_button_ = null;
        [UnityEngine.SerializeField]
        private UI.DecisionButton ticket_button_ = null;
        [UnityEngine.SerializeField]
        private UI.DecisionButton cancel_button_ = null;

        [UnityEngine.SerializeField]
        private UILabel message_label_ = null;

        [UnityEngine.SerializeField]
        private UILabel now_amethyst_label_ = null;
        [UnityEngine.SerializeField]
        private UILabel now_ticket_label_ = null;

        [UnityEngine.SerializeField]
        private AndroidBackKey android_back_key_ = null;
        [UnityEngine.SerializeField]
        private UILabel use_amethyst_label_ = null;

        private UI.ButtonTemplate.DelegateFlag callback_button_;

        /// <summary>
        /// Busy just means the popup object is active, so it turns false as soon as a button hides
        /// it.
        /// </summary>
        public bool is_busy { get { return gameObject.activeSelf; } }

        public int panel_depth { get { return panel_.depth; } set { panel_.depth = value; } }

        public void Initialize()
        {
            amethyst_button_.return_flag = ReturnFlagAmethyst;
            ticket_button_.return_flag = ReturnFlagTicket;
            cancel_button_.return_flag = ReturnFlagCancel;

            amethyst_button_.SetDelegate( OnButton );
            ticket_button_.SetDelegate( OnButton );
            cancel_button_.SetDelegate( OnButton );

            // The back key sends OnClick to the cancel button, so pressing back reports
            // ReturnFlagCancel just like tapping cancel.
            android_back_key_.SetSendMessageObject( cancel_button_.gameObject, "OnClick" );

            // This sets the raw text; Setup overwrites it with the amethyst and ticket costs
            // formatted in.
            message_label_.text = GameTextBank.GameTextList.GetTable( "Event", "EVENT_BATTLE_READY_POPUP" ).text;

            gameObject.SetActive( false );
        }

        private void OnButton( int f )
        {
                if ( null != callback_button_ )
                   callback_button_.Invoke( f );
                // Cleared after the call so a later press cannot reach a callback left from an
                // earlier Setup.
                callback_button_ = null;
                gameObject.SetActive( false );
        }

        public void Setup( UI.ButtonTemplate.DelegateFlag callback, API.EventBattleInfo event_info )
        {
            callback_button_ = callback;

            amethyst_button_.ResetLayer();
            ticket_button_.ResetLayer();
            cancel_button_.ResetLayer();

            now_amethyst_label_.text = GameSystem.user.item_data.amethyst.ToString();
            {
                string text;
                GameTextBank.TextTable table = GameTextBank.GameTextList.GetTable( "Event", "EVENT_BATTLE_TICKET_NUM" );
                text = table.text;
                now_ticket_label_.text = string.Format( text, GameSystem.user.item_data.event_battle_ticket );
            }

            message_label_.text = string.Format( GameTextBank.GameTextList.GetTable( "Event", "EVENT_BATTLE_READY_POPUP" ).text, event_info.banner.use_amethyst, event_info.banner.use_ticket );
            use_amethyst_label_.text = string.Empty + event_info.banner.use_amethyst;

            gameObject.SetActive( true );
        }
    }
}

using UnityEngine;
using Academy.Common;

namespace Academy
{
	namespace Story
	{
		/// <summary>
		/// Asks the player to type an answer to a question of the story. The answer can be checked
		/// by the server; the text and whether it was right are recorded for resuming.
		/// </summary>
		public class StoryTextInput : MonoBehaviour
		{
			[SerializeField]
			private GameObject root_;
			[SerializeField]
			private UILabel question_label_;
			[SerializeField]
			private InputKeyBoard keyboard_;

			private string prev_input_text_ = string.Empty;
			private bool success_ = false;
			private bool is_busy_ = false;
			private int question_id_ = 0;
			private bool use_api_ = false;

			/// <summary>
			/// The last answer typed.
			/// </summary>
			public string prev_input_text { get { return prev_input_text_; } }
			/// <summary>
			/// Whether the last answer was right (always true when it is not checked).
			/// </summary>
			public bool success { get { return success_; } }
			public bool is_busy { get { return is_busy_; } }

			public void Initialize()
			{
				prev_input_text_ = string.Empty;
				success_ = false;
				is_busy_ = false;
				root_.SetActive( false );
			}

			/// <summary>
			/// Shows the question and opens the keyboard; with use_api the answer is sent to the
			/// server as the answer to question_id.
			/// </summary>
			public void ActiveInput( int question_id, string question, bool use_api )
			{
				question_id_ = question_id;
				use_api_ = use_api;
				is_busy_ = true;
				success_ = false;
				question_label_.text = question;
				root_.SetActive( true );

				var data = new InputKeyBoard.InputKeyBoardData();
				data.keyboard_type_ = TouchScreenKeyboardType.Default;
				data.messge_text_ = string.Empty;
				keyboard_.InputStart( data, OnInputResult );
			}

			private void OnInputResult( string text )
			{
				prev_input_text_ = text ?? string.Empty;
				StoryController controller = GameSystem.scene_controller as StoryController;
				if ( use_api_ && controller != null )
				{
					StartCoroutine( controller.StoryAnswerAPI( question_id_, prev_input_text_, OnAnswer ) );
					return;
				}
				Finish( true );
			}

			// response 1 means right; -999 comes back when the request failed.
			private void OnAnswer( int code, int response )
			{
				Finish( code == 0 && response == 1 );
			}

			private void Finish( bool success )
			{
				success_ = success;
				root_.SetActive( false );

				AdvLuaController lua_controller = AdvLuaController.GetInstance();
				StoryManager story_manager = ( lua_controller != null ) ? lua_controller.manager_ as StoryManager : null;
				if ( story_manager != null )
				{
					story_manager.input_list.Add( new InputText( success_, prev_input_text_ ) );
				}
				is_busy_ = false;
			}
		}
	}
}

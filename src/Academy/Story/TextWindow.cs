using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Academy.Story.BaseClass;

namespace Academy
{
	namespace Story
	{
		/// <summary>
		/// The story's message window. A text from the script is split into pages at each
		/// "&lt;tap&gt;"; each page is typed out and waits for a tap (or the auto-read time) before
		/// the next. "&lt;Player&gt;" becomes the player's name and "&lt;InputResult&gt;" the last
		/// typed answer. Every page counts up current_text_index, which saves and resumes use;
		/// while the story skips to a saved page, pages pass at once.
		/// </summary>
		public class TextWindow : MonoBehaviour
		{
			private const string TapTag = "<tap>";

			[SerializeField]
			private GameObject root_;
			[SerializeField]
			private UILabel name_label_;
			[SerializeField]
			private UILabel text_label_;
			[SerializeField]
			private StoryButtonTemplate tap_button_;
			[SerializeField]
			private GameObject tap_icon_;
			[SerializeField]
			private StoryBackLog back_log_;
			[SerializeField]
			private StoryAutoButton auto_button_;
			[SerializeField]
			private StorySceneControllerBase scene_controller_;
			/// <summary>
			/// Seconds per character while typing out.
			/// </summary>
			[SerializeField]
			private float char_interval_ = 0.03f;

			private int current_text_index_ = -1;
			private string replace_string_ = string.Empty;
			private bool is_busy_ = false;
			private bool is_wait_tap_ = false;
			private bool tapped_ = false;
			private IEnumerator show_pages_ = null;

			public int current_text_index
			{
				get { return current_text_index_; }
				set { current_text_index_ = value; }
			}

			public StoryBackLog back_log { get { return back_log_; } }
			public GameObject root { get { return root_; } }

			/// <summary>
			/// Pages shown while set do not count toward the reading rate.
			/// </summary>
			public bool seal_story_rate { get; set; }

			/// <summary>
			/// While set the look-around button stays off.
			/// </summary>
			public bool seal_view_mode { get; set; }

			/// <summary>
			/// True while a page waits for the tap, when other actions may run.
			/// </summary>
			public bool is_ready_other_action { get { return !is_busy_ || is_wait_tap_; } }

			/// <summary>
			/// A text is being shown.
			/// </summary>
			public bool is_busy { get { return is_busy_; } }

			/// <summary>
			/// The text that replaces "&lt;InputResult&gt;".
			/// </summary>
			public void SetReplaceString( string text )
			{
				replace_string_ = text ?? string.Empty;
			}

			public void SetName( string name )
			{
				name_label_.text = name ?? string.Empty;
			}

			public void SetVisible( bool visible )
			{
				root_.SetActive( visible );
			}

			/// <summary>
			/// Shows a text page by page; is_busy stays true until the last page has been tapped.
			/// </summary>
			public void SetText( string text )
			{
				if ( show_pages_ != null )
				{
					StopCoroutine( show_pages_ );
				}
				is_busy_ = true;
				show_pages_ = ShowPages( text ?? string.Empty );
				StartCoroutine( show_pages_ );
			}

			/// <summary>
			/// The page text as shown: the tags replaced.
			/// </summary>
			public string ReplaceTags( string page )
			{
				string player = ( GameSystem.instance != null ) ? GameSystem.user.parameter.user_name : string.Empty;
				return page.Replace( "<Player>", player ).Replace( "<InputResult>", replace_string_ );
			}

			private IEnumerator ShowPages( string text )
			{
				string[] pages = text.Split( new string[] { TapTag }, System.StringSplitOptions.None );
				for ( int i = 0; i < pages.Length; ++i )
				{
					// Text after the last tap mark is shown with the next text.
					if ( i == pages.Length - 1 && pages.Length > 1 && string.IsNullOrEmpty( pages[ i ] ) )
					{
						break;
					}

					string page = ReplaceTags( pages[ i ] );
					current_text_index_++;
					if ( scene_controller_ != null )
					{
						scene_controller_.OnProcessWasTextDraw();
					}
					back_log_.Add( string.IsNullOrEmpty( name_label_.text ) ? page : name_label_.text + "\n" + page );

					if ( IsSkipping() )
					{
						text_label_.text = page;
						continue;
					}

					yield return StartCoroutine( TypeOut( page ) );
					yield return StartCoroutine( WaitTap() );
				}
				is_busy_ = false;
				show_pages_ = null;
			}

			private IEnumerator TypeOut( string page )
			{
				tapped_ = false;
				for ( int length = 1; length <= page.Length; ++length )
				{
					if ( tapped_ )
					{
						break;
					}
					text_label_.text = page.Substring( 0, length );
					yield return new WaitForSeconds( char_interval_ );
				}
				text_label_.text = page;
			}

			private IEnumerator WaitTap()
			{
				tapped_ = false;
				is_wait_tap_ = true;
				if ( tap_icon_ != null ) tap_icon_.SetActive( true );
				float wait = 0f;
				while ( !tapped_ )
				{
					float auto_wait = ( auto_button_ != null ) ? auto_button_.auto_wait_time : 0f;
					if ( auto_wait > 0f )
					{
						wait += Time.deltaTime;
						if ( wait >= auto_wait )
						{
							break;
						}
					}
					yield return null;
				}
				if ( tap_icon_ != null ) tap_icon_.SetActive( false );
				is_wait_tap_ = false;
				tapped_ = false;
			}

			private bool IsSkipping()
			{
				return scene_controller_ != null && scene_controller_.manager != null && scene_controller_.manager.is_continue_skipping;
			}

			private void OnTap( int flag )
			{
				tapped_ = true;
			}

			void Start()
			{
				if ( tap_button_ != null )
				{
					tap_button_.SetDelegate( OnTap );
				}
			}

			void OnDestroy()
			{
				root_ = null;
				back_log_ = null;
				scene_controller_ = null;
			}
		}
	}
}

using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Academy
{
	namespace Story
	{
		/// <summary>
		/// The log of the pages read so far. It slides in over the text window when opened; the
		/// return button slides it back (StoryReturnToButton).
		/// </summary>
		public class StoryBackLog : MonoBehaviour
		{
			[SerializeField]
			private GameObject root_;
			[SerializeField]
			private UILabel log_label_;
			[SerializeField]
			private StoryButtonTemplate open_button_;
			[SerializeField]
			private GameObject text_window_root_;
			[SerializeField]
			private float open_pos_x_ = 0f;
			[SerializeField]
			private float slide_time_ = 0.5f;
			[SerializeField]
			private int max_log_ = 100;

			private List<string> list_ = new List<string>();
			private float base_trans_pos_x_ = 0f;
			private bool is_busy_ = false;

			/// <summary>
			/// Set once the player has opened the log, for the daily print.
			/// </summary>
			public bool daily_print_open_ = false;

			public List<string> list { get { return list_; } }
			public bool is_busy { get { return is_busy_; } }
			public GameObject root { get { return root_; } }
			/// <summary>
			/// Where the log rests while closed.
			/// </summary>
			public float base_trans_pos_x { get { return base_trans_pos_x_; } }

			/// <summary>
			/// Adds a page; the oldest pages drop out past max_log_.
			/// </summary>
			public void Add( string text )
			{
				list_.Add( text );
				while ( list_.Count > max_log_ )
				{
					list_.RemoveAt( 0 );
				}
			}

			/// <summary>
			/// Replaces the log, as when a saved story is resumed.
			/// </summary>
			public void SetLog( List<string> log )
			{
				list_ = ( log != null ) ? new List<string>( log ) : new List<string>();
			}

			/// <summary>
			/// Readies a slide: marks the log busy and, when opening, fills it with the pages.
			/// </summary>
			public void BeforeSlideSetup( bool is_open, bool is_reset_position )
			{
				is_busy_ = true;
				if ( is_open )
				{
					log_label_.text = string.Join( "\n\n", list_.ToArray() );
					root_.SetActive( true );
				}
				if ( is_reset_position )
				{
					Vector3 pos = root_.transform.localPosition;
					pos.x = base_trans_pos_x_;
					root_.transform.localPosition = pos;
				}
			}

			/// <summary>
			/// The log has slid back out.
			/// </summary>
			public void OnCloseLogComplete()
			{
				is_busy_ = false;
				root_.SetActive( false );
			}

			private void OnOpen( int flag )
			{
				if ( is_busy_ )
				{
					return;
				}
				daily_print_open_ = true;
				BeforeSlideSetup( true, true );
				iTween.Stop( root_, "move" );
				var val = new Hashtable();
				val.Add( "x", open_pos_x_ );
				val.Add( "time", slide_time_ );
				val.Add( "islocal", true );
				val.Add( "oncomplete", "OnOpenLogComplete" );
				val.Add( "oncompletetarget", gameObject );
				val.Add( "easetype", iTween.EaseType.easeOutQuart );
				iTween.MoveTo( root_, val );
			}

			private void OnOpenLogComplete()
			{
				is_busy_ = false;
				if ( text_window_root_ != null )
				{
					text_window_root_.SetActive( false );
				}
			}

			void Awake()
			{
				base_trans_pos_x_ = root_.transform.localPosition.x;
			}

			void Start()
			{
				if ( open_button_ != null )
				{
					open_button_.SetDelegate( OnOpen );
				}
			}

			void OnDestroy()
			{
				root_ = null;
				log_label_ = null;
				open_button_ = null;
			}
		}
	}
}

using UnityEngine;
using Academy.UI;

namespace Academy
{
	namespace Story
	{
		/// <summary>
		/// The auto-read button: each press moves to the next state (0 off, then faster speeds)
		/// and shows the reading progress.
		/// </summary>
		public class StoryAutoButton : MonoBehaviour
		{
			[SerializeField]
			private StoryButtonTemplate button_;
			[SerializeField]
			private UISprite sprite_;
			[SerializeField]
			private UILabel rate_label_;
			[SerializeField]
			private string[] state_sprite_name_ = new string[ 3 ];
			/// <summary>
			/// Seconds a page stays before it turns by itself, per state.
			/// </summary>
			[SerializeField]
			private float[] auto_wait_time_ = new float[] { 0f, 2.0f, 1.0f };

			private int sprite_state_index_ = 0;

			/// <summary>
			/// Set once the player has used the button, for the daily print.
			/// </summary>
			public bool daily_print_use_ = false;

			public int sprite_state_index { get { return sprite_state_index_; } }

			/// <summary>
			/// Seconds before the page turns by itself; 0 when auto-read is off.
			/// </summary>
			public float auto_wait_time
			{
				get { return ( sprite_state_index_ > 0 && sprite_state_index_ < auto_wait_time_.Length ) ? auto_wait_time_[ sprite_state_index_ ] : 0f; }
			}

			public bool enabled_button
			{
				get { return button_.enabled_button; }
				set { button_.enabled_button = value; }
			}

			public float alpha
			{
				set
				{
					sprite_.alpha = value;
					if ( rate_label_ != null )
					{
						rate_label_.alpha = value;
					}
				}
			}

			public string story_rate_text
			{
				set
				{
					if ( rate_label_ != null )
					{
						rate_label_.text = value;
					}
				}
			}

			public void SetState( int state )
			{
				sprite_state_index_ = Mathf.Clamp( state, 0, state_sprite_name_.Length - 1 );
				sprite_.spriteName = state_sprite_name_[ sprite_state_index_ ];
			}

			private void OnPush( int flag )
			{
				daily_print_use_ = true;
				SetState( ( sprite_state_index_ + 1 ) % state_sprite_name_.Length );
			}

			void Start()
			{
				button_.SetDelegate( OnPush );
				// The speed chosen before a battle or the last part is carried over.
				SetState( AppGameData.temporary.story_auto_speed_ );
			}

			void OnDestroy()
			{
				if ( button_ != null )
				{
					button_.DelegateClear();
				}
				button_ = null;
				sprite_ = null;
				rate_label_ = null;
			}
		}
	}
}

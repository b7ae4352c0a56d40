using UnityEngine;
using System.Collections.Generic;

namespace Academy
{
	namespace Story
	{
		/// <summary>
		/// Switches the story screen's button colliders together: Save keeps their current states
		/// and sets them all, Load puts the kept states back.
		/// </summary>
		public class StoryColliderEnabled : MonoBehaviour
		{
			[SerializeField]
			private List<Collider> colliders_ = new List<Collider>();

			private List<bool> saved_ = null;

			public void Save( bool enabled )
			{
				saved_ = new List<bool>();
				foreach ( Collider collider in colliders_ )
				{
					saved_.Add( collider != null && collider.enabled );
					if ( collider != null )
					{
						collider.enabled = enabled;
					}
				}
			}

			/// <summary>
			/// Does nothing when nothing was saved.
			/// </summary>
			public void Load()
			{
				if ( saved_ == null )
				{
					return;
				}
				for ( int i = 0; i < colliders_.Count && i < saved_.Count; ++i )
				{
					if ( colliders_[ i ] != null )
					{
						colliders_[ i ].enabled = saved_[ i ];
					}
				}
				saved_ = null;
			}
		}
	}
}

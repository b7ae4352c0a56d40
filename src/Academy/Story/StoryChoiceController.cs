using UnityEngine;
using System.Collections.Generic;

namespace Academy
{
	namespace Story
	{
		/// <summary>
		/// The choices a script offers: items are added one by one, Setup shows them, and the
		/// value of the one picked becomes result_id and is recorded for resuming.
		/// </summary>
		public class StoryChoiceController : MonoBehaviour
		{
			[System.Serializable]
			public class ChoiceItem
			{
				public StoryButtonTemplate button;
				public UILabel label;
			}

			[SerializeField]
			private GameObject root_;
			[SerializeField]
			private List<ChoiceItem> items_ = new List<ChoiceItem>();

			private List<KeyValuePair<string, int>> entries_ = new List<KeyValuePair<string, int>>();
			private int result_id_ = -1;
			private bool is_busy_ = false;

			public int result_id { get { return result_id_; } }
			public bool is_busy { get { return is_busy_; } }

			public void Initialize()
			{
				entries_.Clear();
				result_id_ = -1;
				is_busy_ = false;
				root_.SetActive( false );
			}

			/// <summary>
			/// Adds a choice; value is what result_id gives when it is picked.
			/// </summary>
			public void AddItem( string text, int value )
			{
				entries_.Add( new KeyValuePair<string, int>( text, value ) );
			}

			/// <summary>
			/// Shows the choices added since the last setup; surplus buttons are hidden.
			/// </summary>
			public void Setup()
			{
				result_id_ = -1;
				for ( int i = 0; i < items_.Count; ++i )
				{
					bool used = i < entries_.Count;
					items_[ i ].button.gameObject.SetActive( used );
					if ( used )
					{
						items_[ i ].label.text = entries_[ i ].Key;
						items_[ i ].button.return_flag = i;
						items_[ i ].button.SetDelegate( OnSelect );
						items_[ i ].button.enabled_button = true;
					}
				}
				root_.SetActive( true );
				is_busy_ = entries_.Count > 0;
				if ( !is_busy_ )
				{
					root_.SetActive( false );
				}
			}

			private void OnSelect( int index )
			{
				if ( !is_busy_ || index < 0 || index >= entries_.Count )
				{
					return;
				}
				result_id_ = entries_[ index ].Value;
				entries_.Clear();
				is_busy_ = false;
				root_.SetActive( false );

				AdvLuaController lua_controller = AdvLuaController.GetInstance();
				StoryManager story_manager = ( lua_controller != null ) ? lua_controller.manager_ as StoryManager : null;
				if ( story_manager != null )
				{
					story_manager.select_list.Add( result_id_ );
				}
			}
		}
	}
}

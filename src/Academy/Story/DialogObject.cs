/*
 * Opens a message with Yes, or Yes and No, and hides it on a press. Open wires both buttons to
 * private handlers each time. A press goes through Close, which locks both buttons, hides the root
 * and clears the stored methods and is_open_ before it calls the chosen method. That method can
 * therefore set new methods and reopen the dialog without Close wiping them.
 */
using UnityEngine;
using Academy.UI;

namespace Academy
{
	namespace Story
	{
		/// <summary>
		/// The story screen's own message dialog with Yes, or Yes and No. The chosen button's
		/// method runs after the dialog has closed.
		/// </summary>
		public class DialogObject : MonoBehaviour
		{
			public enum DialogType
			{
				kDialogTypeYesOnly,
				kDialogTypeYesAndNo,
			}

			[SerializeField]
			private GameObject root_;
			[SerializeField]
			private UILabel text_;
			[SerializeField]
			private StoryButtonTemplate yes_button_;
			[SerializeField]
			private StoryButtonTemplate no_button_;

			private ButtonTemplate.PushDelegate yes_method_ = null;
			private ButtonTemplate.PushDelegate no_method_ = null;
			private bool is_open_ = false;

			public bool is_open { get { return is_open_; } }

			public void SetDelegateYesButton( ButtonTemplate.PushDelegate method )
			{
				yes_method_ = method;
			}

			public void SetDelegateNoButton( ButtonTemplate.PushDelegate method )
			{
				no_method_ = method;
			}

			public void Open( string text, DialogType type )
			{
				text_.text = text;
				no_button_.gameObject.SetActive( type == DialogType.kDialogTypeYesAndNo );
				yes_button_.SetDelegate( OnYes );
				no_button_.SetDelegate( OnNo );
				ResetCollider();
				root_.SetActive( true );
				is_open_ = true;
			}

			/// <summary>
			/// Makes both buttons pressable again.
			/// </summary>
			public void ResetCollider()
			{
				yes_button_.enabled_button = true;
				no_button_.enabled_button = true;
			}

			private void OnYes( int flag )
			{
				Close( yes_method_ );
			}

			private void OnNo( int flag )
			{
				Close( no_method_ );
			}

			private void Close( ButtonTemplate.PushDelegate method )
			{
				// Locking both buttons first keeps a second press from running another method
				// while the dialog closes.
				yes_button_.enabled_button = false;
				no_button_.enabled_button = false;
				root_.SetActive( false );
				// The chosen method was already passed in as the argument, so clearing the fields
				// does not lose it. Methods must be set again before each Open.
				yes_method_ = null;
				no_method_ = null;
				is_open_ = false;
				if ( method != null )
				{
					method();
				}
			}

			void OnDestroy()
			{
				yes_method_ = null;
				no_method_ = null;
			}
		}
	}
}

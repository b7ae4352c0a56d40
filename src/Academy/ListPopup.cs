/*
 * Popup that shows a title, a scrollable list and a footer, with one OK button. PopupSetData fills
 * the labels, stores the caller's OK delegate and routes the button to its own handler. Pressing
 * OK calls that delegate with 0 and then despawns through PopupManager as a ListPopup.
 */
using UnityEngine;

namespace Academy
{
	namespace Popup
	{
		public class ListPopup : MonoBehaviour
		{
			[SerializeField]
			private UILabel		title_text_ = null;

			[SerializeField]
			private UILabel		list_text_ = null;

			[SerializeField]
			private UILabel		footer_text_ = null;

			[SerializeField]
			private BoxCollider	list_text_collider_ = null;

			[SerializeField]
			private UIScrollView list_scroll_view_ = null;

			[SerializeField]
			private Academy.UI.ButtonTemplate ok_button_ = null;

			private Academy.UI.ButtonTemplate.DelegateFlag	ok_button_delegate_;

			public void PopupSetData(string title_text = null, string list_text = null, string footer_text = null, Academy.UI.ButtonTemplate.DelegateFlag ok_method = null)
			{
				title_text_.text = title_text;
				title_text_.MakePixelPerfect();

				list_text_.text = list_text;
				list_text_.MakePixelPerfect();

				footer_text_.text = footer_text;
				footer_text_.MakePixelPerfect();

				ok_button_delegate_ = ok_method;
				ok_button_.SetDelegate(new Academy.UI.ButtonTemplate.DelegateFlag(OkButtonDelegate));
				
				// The collider is a fixed 500 wide and as tall as the list label, so dragging
				// works over the whole list.
				list_text_collider_.size = new Vector3(500.0f, list_text_.height, 1.0f);
				// Resets the scroll view after the new text is set.
				list_scroll_view_.ResetPosition();

				ok_button_.ui_sprite.MakePixelPerfect();
			}

			public void Close()
			{
				// Dropping the delegate first means a later OK press cannot reach the caller's
				// method.
				ok_button_delegate_ = null;
				GameSystem.popup_manager.Despawn(transform, PopupManager.PopupID.ListPopup);
			}

			/// <summary>
			/// The button's flag is ignored, and the caller always receives 0.
			/// </summary>
			void OkButtonDelegate(int flag)
			{
				if (ok_button_delegate_ != null) {
					ok_button_delegate_(0);
				}
				Close();
			}

			void OnDestory() {
				title_text_ = null;
				list_text_ = null;
				footer_text_ = null;
				ok_button_ = null;
				list_text_collider_ = null;
				list_scroll_view_ = null;
				ok_button_delegate_ = null;
			}
		}
	}
}

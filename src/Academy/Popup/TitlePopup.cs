/*
 * Shows a pooled message window with a title line. SetData sets the title and text, picks which of
 * OK and Cancel appear, sizes and layers the window, adds an optional prefab inside it and shows
 * it. A press on either button reaches PushButton, which takes the matching stored method, calls
 * Close and only then runs it. Close clears the bindings and the prefab and despawns the window
 * through the popup manager under its TitlePopup id.
 */
using UnityEngine;

namespace Academy
{
	namespace Popup
	{
		/// <summary>
		/// Message window with a title line above the text and optional OK and Cancel buttons.
		/// </summary>
		public class TitlePopup : MonoBehaviour
		{
			[SerializeField]
			private UISprite					sprite_;
			[SerializeField]
			private Academy.UI.ButtonTemplate	ok_button_;
			[SerializeField]
			private Academy.UI.ButtonTemplate	cancel_button_;
			[SerializeField]
			private UISprite					ok_button_sprite_;
			[SerializeField]
			private UIGrid						grid_;
			[SerializeField]
			private UILabel						title_text_;
			[SerializeField]
			private UILabel						text_;
			[SerializeField]
			private UIPanel						pop_panel_;
			[SerializeField]
			private AndroidBackKey				android_back_key_;

			private GameObject	prefab_ = null;
			private Academy.UI.ButtonTemplate.DelegateFlag ok_method_ = null;
			private Academy.UI.ButtonTemplate.DelegateFlag cancel_method_ = null;

			public void SetData(Vector2 window_size, bool use_ok, bool use_cancel,
			                    string title_text = null, string text = null,
			                    Academy.UI.ButtonTemplate.DelegateFlag ok_method = null, Academy.UI.ButtonTemplate.DelegateFlag cancel_method = null,
			                    Object prefab = null, bool ok_button_text = false, int panel_depth = 100)
			{
				ok_method_ = ok_method;
				cancel_method_ = cancel_method;

				// The Android back key presses Cancel when it is shown and OK otherwise.
				android_back_key_.SetSendMessageObject(use_cancel ? cancel_button_.gameObject : ok_button_.gameObject, "OnClick");

				// A button that is not used is moved out of the grid so Reposition lays out only
				// the visible ones.
				ok_button_.transform.parent = use_ok ? grid_.transform : transform;
				cancel_button_.transform.parent = use_cancel ? grid_.transform : transform;
				ok_button_.gameObject.SetActive(use_ok);
				cancel_button_.gameObject.SetActive(use_cancel);

				ok_button_sprite_.spriteName = ok_button_text ? "button_ok" : "yes";
				ok_button_sprite_.MakePixelPerfect();

				sprite_.width = (int)window_size.x;
				sprite_.height = (int)window_size.y;
				pop_panel_.depth = panel_depth;

				title_text_.text = title_text;
				text_.text = text;

				// Removes the prefab instance left from an earlier call on this reused window.
				if (prefab_ != null)
				{
					Destroy(prefab_);
					prefab_ = null;
				}
				if (prefab != null)
				{
					prefab_ = (GameObject)Instantiate(prefab);
					prefab_.transform.parent = sprite_.transform;
					prefab_.transform.localScale = Vector3.one;
					prefab_.transform.localPosition = Vector3.zero;
				}

				// PushButton treats flag 1 as OK; any other flag takes the cancel method.
				ok_button_.return_flag = 1;
				ok_button_.SetDelegate(PushButton);
				cancel_button_.return_flag = 0;
				cancel_button_.SetDelegate(PushButton);

				// The button row sits 60 units above the bottom edge, e.g. y = -150 + 60 = -90 for
				// a height of 300.
				grid_.transform.localPosition = new Vector3(0, -window_size.y / 2 + 60, 0);
				grid_.Reposition();

				sprite_.gameObject.SetActive(true);
			}

			private void PushButton(int flag)
			{
				// Read before Close, which nulls both stored methods.
				Academy.UI.ButtonTemplate.DelegateFlag method = (flag == 1) ? ok_method_ : cancel_method_;
				Close();
				if (method != null)
				{
					method(flag);
				}
			}

			public void Close()
			{
				android_back_key_.SetSendMessageObject(null, "OnClick");
				ok_button_.SetDelegate(null);
				cancel_button_.SetDelegate(null);
				ok_method_ = null;
				cancel_method_ = null;
				if (prefab_ != null)
				{
					Destroy(prefab_);
					prefab_ = null;
				}
				sprite_.gameObject.SetActive(false);
				GameSystem.popup_manager.Despawn(transform, PopupManager.PopupID.TitlePopup);
			}
		}
	}
}

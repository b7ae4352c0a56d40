/*
 * Shows a yes/no popup with a message. SetData opens it and routes both buttons, and the Android
 * back key, to PushButton. PushButton closes the popup and calls the callback that matches the
 * button.
 */
using UnityEngine;
using Academy.UI;

namespace Academy.Title
{
	public class TitlePopUp : MonoBehaviour
	{
		[SerializeField]
		private ButtonTemplate ok_button_;
		[SerializeField]
		private ButtonTemplate cancel_button_;
		[SerializeField]
		private UILabel main_text_;
		[SerializeField]
		private AndroidBackKey android_back_key_;

		private ButtonTemplate.DelegateFlag ok_method_;
		private ButtonTemplate.DelegateFlag cancel_method_;

		public void SetData(string text, ButtonTemplate.DelegateFlag ok_method, ButtonTemplate.DelegateFlag cancel_method)
		{
			gameObject.SetActive(true);

			main_text_.text = text;
			cancel_method_ = cancel_method;
			ok_method_ = ok_method;

			cancel_button_.SetDelegate(PushButton);
			// Each button reports its flag to PushButton: 0 means cancel and 1 means OK.
			cancel_button_.return_flag = 0;
			ok_button_.SetDelegate(PushButton);
			ok_button_.return_flag = 1;
			// The Android back key acts as a press of the cancel button.
			android_back_key_.SetSendMessageObject(cancel_button_.gameObject, "OnClick");
		}

		private void PushButton(int flag)
		{
			GameSystem.button_controller.BackLayer();
			gameObject.SetActive(false);

			// The back key is unhooked before the callbacks run, so a callback can call SetData
			// again to reopen the popup.
			android_back_key_.SetSendMessageObject(null, "OnClick");

			// The matching callback must not be null, or Invoke throws.
			if (flag == 0)
			{
				cancel_method_.Invoke(flag);
			}

			if (flag == 1)
			{
				ok_method_.Invoke(flag);
			}
		}

		private void OnDestroy()
		{
			if (ok_button_ != null)
			{
				ok_button_.DelegateClear();
				ok_button_ = null;
			}
			if (cancel_button_ != null)
			{
				cancel_button_.DelegateClear();
				cancel_button_ = null;
			}

			ok_method_ = null;
			cancel_method_ = null;
		}
	}
}

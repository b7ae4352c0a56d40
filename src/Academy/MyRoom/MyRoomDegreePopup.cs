/*
 * Modal popup that shows a description, a degree text and a footer at a given panel depth.
 * DegreePopupActive opens it and points both the OK button and the Android back key at Close;
 * Close hides it, unbinds both and fires the end callback once. LoadTexture fills the popup's
 * binder texture separately.
 */
using Academy.Common;
using Academy.UI;
using System.Collections;
using UnityEngine;

namespace Academy.MyRoom
{
	public class MyRoomDegreePopup : MonoBehaviour 
	{
		[SerializeField]
		private GameObject pop_obj_; 
		[SerializeField]
		private UIPanel panel_;
		[SerializeField]
		private UILabel description_label_;
		[SerializeField]
		private UILabel degree_label_;
		[SerializeField]
		private UILabel bottom_label_;
		[SerializeField]
		private ButtonTemplate ok_button_;
		[SerializeField]
		private AndroidBackKey android_back_key_;
		[SerializeField]
		private SetBinderTexture binder_;

		/// <summary>
		/// True between DegreePopupActive and Close; read through PopupIsActive.
		/// </summary>
		private bool is_active_;
		private ButtonTemplate.DelegateFlag end_delegate_;

		public void DegreePopupActive(int depth, string description_text
			, string degree_text, string bottom_text
			, ButtonTemplate.DelegateFlag end_delegate = null)
		{
			android_back_key_.SetSendMessageObject(ok_button_.gameObject, "OnClick");

			pop_obj_.SetActive(true);
			ok_button_.SetDelegate(Close);
			panel_.depth = depth;
			description_label_.text = description_text;
			Common.Utility.SetTextAndColor(degree_label_, degree_text, Color.white, false);
			bottom_label_.text = bottom_text;
			end_delegate_ = end_delegate;
			is_active_ = true;
		}

		public bool PopupIsActive()
		{
			return is_active_;
		}

		/// <summary>
		/// Coroutine; in_complete runs after the texture is applied and may be null.
		/// </summary>
		public IEnumerator LoadTexture(System.Action in_complete)
		{
			yield return StartCoroutine(binder_.LoadTexture(
				TextureList.GetFileName(
				"PAPER_FOR_EVENT_RULE")
				, delegate(SetBinderTexture p) 
				{ 
					p.Apply();

					if(in_complete != null) {
						in_complete();
					}
				}));
		}

		private void Close(int flag)
		{
			android_back_key_.SetSendMessageObject(null, "OnClick");

			pop_obj_.SetActive(false);
			ok_button_.DelegateClear();
			is_active_ = false;

			// Cleared after the call, so the callback fires only once per opening.
			if (end_delegate_ != null) {
				end_delegate_(0);
			}
			end_delegate_ = null;
		}
	}
}

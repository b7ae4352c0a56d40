/*
 * Shows an enlarged copy of an avatar texture over a black back. ZoomAvaterActive moves the button
 * controller to its next layer, resets the scroll view to its center and shows the texture at 1.3
 * times scale. Tapping the avatar button, or the back key, which sends OnClick to that button,
 * closes it. Closing undoes the layer and the black back and fires the optional end callback.
 */
using Academy.Common;
using Academy.UI;
using UnityEngine;

namespace Academy
{
	namespace MyRoom
	{
		public class MyRoomZoomAvater : MonoBehaviour
		{
			[SerializeField]
			private UITexture zoom_avater_tex_ = null;
			[SerializeField]
			private GameObject zoom_avater_obj_ = null;
			[SerializeField]
			private ButtonTemplate avater_button_ = null;
			[SerializeField]
			private UIScrollView zoom_scroll_view_ = null;
			[SerializeField]
			private UIPanel zoom_panel_ = null;
			[SerializeField]
			private AndroidBackKey back_key_ = null;

			private ButtonTemplate.DelegateFlag end_delegate_ = null;

			public UIPanel zoom_panel { get { return (zoom_panel_); } }

			public void Initialize()
			{
				avater_button_.SetDelegate(ZoomAvaterClose);

				if (back_key_ != null)
				{
					back_key_.SetSendMessageObject(avater_button_.gameObject, "OnClick");
				}
			}

			public void ZoomAvaterActive(UITexture avater_tex, ButtonTemplate.DelegateFlag end_delegate = null)
			{
				GameSystem.button_controller.NextLayer();
				GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 299, 0.7f, 0);
				zoom_panel_.clipOffset = Vector2.zero;
				transform.localPosition = Vector3.zero;
				zoom_scroll_view_.SetDragAmount(0.5f, 0.5f, false);
				zoom_avater_obj_.SetActive(true);
				// MakePixelPerfect sizes the widget to the new texture, and the 1.3 scale is then
				// applied to zoom_avater_obj_.
				zoom_avater_tex_.mainTexture = avater_tex.mainTexture;
				zoom_avater_tex_.MakePixelPerfect();
				zoom_avater_obj_.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);

				end_delegate_ = end_delegate;
			}

			private void ZoomAvaterClose(int flag)
			{
				zoom_panel_.clipOffset = Vector2.zero;
				transform.localPosition = Vector3.zero;
				zoom_scroll_view_.SetDragAmount(0.5f, 0.5f, false);
				GameSystem.button_controller.BackLayer();
				GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
				zoom_avater_obj_.SetActive(false);

				// The end callback receives 0 and is then cleared, so it fires at most once per
				// opening.
				if (end_delegate_ != null) end_delegate_(0);
				end_delegate_ = null;
			}
		}
	}
}

using UnityEngine;

namespace Academy.UI
{
	/// <summary>
	/// Added to a list with a vertical scroll bar: starts the list and its bar at the top.
	/// </summary>
	public class ScrollBarSetup : MonoBehaviour
	{
		void Start()
		{
			UIScrollView scroll_view = GetComponent<UIScrollView>();
			if (scroll_view == null || scroll_view.verticalScrollBar == null)
			{
				return;
			}
			scroll_view.ResetPosition();
			scroll_view.verticalScrollBar.value = 0f;
		}
	}
}

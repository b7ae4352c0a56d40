using UnityEngine;

namespace Academy.Common
{
	/// <summary>
	/// Scroll view of the pooled lists (BaseList). The list places its rows and clamps its scroll
	/// range itself (CustomSpringPanel); this view supplies the drag, momentum and scroll bar.
	/// </summary>
	public class CustomUIScrollView : UIScrollView
	{
	}
}

/*
 * Builds an NGUI scroll list on one GameObject by adding a panel, a scroll view, a grid and a
 * center-on-child component, and forwards settings to them. Initialize must run first, because the
 * setters use the cached components directly. Setting a vertical scroll bar also retargets its
 * onChange handler to this scroll view.
 */
namespace Academy.UICommon
{
	public class UIScrollManager : UnityEngine.MonoBehaviour
	{
		private UIPanel ui_panel_;
		private UIScrollView ui_scrolle_view_;
		private UIGrid ui_grid_;
		private UICenterOnChild center_child_;
		public UIPanel ui_panel
		{
			get
			{
				return this.ui_panel_;
			}
		}
		public UIScrollView ui_scrolle_view
		{
			get
			{
				return this.ui_scrolle_view_;
			}
		}
		public UIGrid ui_grid
		{
			get
			{
				return this.ui_grid_;
			}
		}
		public UICenterOnChild ui_center
		{
			get
			{
				return this.center_child_;
			}
		}
		/// <summary>
		/// Adds new components each call, so calling it twice leaves duplicates on the GameObject.
		/// </summary>
		public virtual void Initialize()
		{
			this.ui_panel_ = base.gameObject.AddComponent<UIPanel>();
			this.ui_scrolle_view_ = base.gameObject.AddComponent<UIScrollView>();
			this.ui_grid_ = base.gameObject.AddComponent<UIGrid>();
			this.center_child_ = base.gameObject.AddComponent<UICenterOnChild>();
		}
		/// <summary>
		/// Drops the cached references only; the added components stay on the GameObject.
		/// </summary>
		public virtual void Finalized()
		{
			this.ui_grid_ = null;
			this.ui_scrolle_view_ = null;
			this.ui_panel_ = null;
		}
		public void SetGridArrangement(UIGrid.Arrangement in_arrangement)
		{
			this.ui_grid_.arrangement = in_arrangement;
		}
		public void SetScrollViewMovement(UIScrollView.Movement in_movement)
		{
			this.ui_scrolle_view_.movement = in_movement;
		}
		public void ResetPosition()
		{
			this.ui_scrolle_view_.ResetPosition();
		}
		public void SetHorizontalScrollBar(UIProgressBar in_scroll_bar)
		{
			this.ui_scrolle_view_.horizontalScrollBar = in_scroll_bar;
		}
		public void SetVerticalScrollBar(UIProgressBar in_scroll_bar)
		{
			this.ui_scrolle_view_.verticalScrollBar = in_scroll_bar;
			this.SwitchScrollBar();
		}
		public void SetVerticalScrollBar(UIProgressBar in_scroll_bar, float in_scroll_bar_width_size)
		{
			// finalClipRegion holds the clip centre x, centre y, width and height. The bar is
			// placed inside the right edge at the centre height: a clip of (0, 0, 400, 600) with
			// width 20 puts it at x 180, y 0.
			in_scroll_bar.transform.localPosition = new UnityEngine.Vector3(this.ui_panel_.finalClipRegion.z / 2f + this.ui_panel_.finalClipRegion.x - in_scroll_bar_width_size, this.ui_panel_.finalClipRegion.y, 0f);
			this.ui_scrolle_view_.verticalScrollBar = in_scroll_bar;
			this.SwitchScrollBar();
		}
		/// <summary>
		/// Adds ScrollBarSetup at most once, and only when a vertical scroll bar is set.
		/// </summary>
		public void SetupScrollBar()
		{
			if (this.ui_scrolle_view_ == null || this.ui_scrolle_view_.verticalScrollBar == null)
			{
				return;
			}
			Academy.UI.ScrollBarSetup scrollBarSetup = base.gameObject.GetComponent<Academy.UI.ScrollBarSetup>();
			if (scrollBarSetup != null)
			{
				return;
			}
			base.gameObject.AddComponent<Academy.UI.ScrollBarSetup>();
		}
		private void SwitchScrollBar()
		{
			if (this.ui_scrolle_view_ == null || this.ui_scrolle_view_.verticalScrollBar == null)
			{
				return;
			}
			System.Collections.Generic.List<EventDelegate> onChange = this.ui_scrolle_view_.verticalScrollBar.onChange;
			if (onChange == null || onChange.Count <= 0)
			{
				return;
			}
			// Only the first handler whose target has a UIScrollView is retargeted, so the bar
			// drives this scroll view.
			foreach (EventDelegate current in onChange)
			{
				if (!(current.target.GetComponent<UIScrollView>() == null))
				{
					current.target = this.ui_scrolle_view_;
					break;
				}
			}
		}
	}
}

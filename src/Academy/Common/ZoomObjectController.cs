/*
 * A zoomable view made of a serialized NGUI panel, scroll view, texture and collider, each exposed
 * read-only, plus a decision button tied to the Android back key. Initialize puts the view at the
 * origin with unit scale and routes the back key to the button. RestPosition clears the clip
 * offset and both scroll drags, and ReSetZoomAvaterSize fixes the texture at 1.3 scale. OnDestroy
 * detaches the texture, button delegates and back-key target.
 */
using Academy.UI;
using UnityEngine;

namespace Academy.Common
{
	public class ZoomObjectController : Academy.CharacterDetail.CharacterDetailBase
	{
		[SerializeField] private UIPanel
		ui_panel_;
		public UIPanel ui_panel { get { return ui_panel_; } }

		[SerializeField] private UIScrollView
		ui_scroll_view_;
		public UIScrollView ui_scroll_view { get { return ui_scroll_view_; } }

		[SerializeField] private UITexture
		ui_texture_;
		public UITexture ui_texture { get { return ui_texture_; } }

		[SerializeField] private BoxCollider
		box_collider_;
		public BoxCollider box_collider { get { return box_collider_; } }

		[SerializeField] private UIDragScrollView 
		ui_drag_scroll_view_;
		public UIDragScrollView ui_drag_scroll_view { get { return ui_drag_scroll_view_;  } } 

		[SerializeField] private DecisionButton
		decision_button_;
		public DecisionButton decision_button {
			get{
				return decision_button_;
			}
		}

		[SerializeField] AndroidBackKey 
		back_key_;

		public override void Initialize ()
		{
			base.transform.localPosition = Vector3.zero;
			base.transform.localScale = Vector3.one;
            // The hardware back key sends "OnClick" to the decision button, so it acts like
            // pressing it. decision_button_ must be assigned before Initialize runs.
            back_key_.SetSendMessageObject(decision_button_.gameObject, "OnClick");
        }

		public override void Release ()
		{
		}
			
		/// <summary>
		/// 初期位置に戻します
		/// </summary>
		public void RestPosition ()
		{
			ui_panel_.clipOffset = Vector2.zero;
			ui_scroll_view_.SetDragAmount (0f, 0f, false);
			// Resets the scroll view that the drag component points to, as well as
			// ui_scroll_view_.
			ui_drag_scroll_view.scrollView.SetDragAmount (0f, 0f, false);
			base.transform.localPosition = Vector3.zero;
		}

		/// <summary>
		/// リセットZoom拡大サイズ
		/// </summary>
		public void ReSetZoomAvaterSize ()
		{
			ui_texture_.transform.localScale = new Vector3 (1.3f, 1.3f, 1.3f);
		}

		private void OnDestroy()
		{
			if (ui_texture_ != null) {
				ui_texture_.mainTexture = null;
			}

			if (decision_button_ != null) {
				decision_button_.DelegateClear ();
				decision_button_ = null;
			}

			if (ui_drag_scroll_view_ != null) {
				ui_drag_scroll_view_ = null;
			}

			if(back_key_ != null) {
                // Clearing the target stops the back key from messaging a destroyed button.
                back_key_.SetSendMessageObject(null, "OnClick");
                back_key_ = null;
			}
		}
	}
}

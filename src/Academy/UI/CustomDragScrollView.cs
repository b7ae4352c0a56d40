/*
 * Splits drags on a scroll view nested in a parent UIScrollView by direction. A first movement
 * within 25 degrees of horizontal locks the drag as horizontal and is passed to the parent through
 * Drag. Any other first movement locks it as vertical, releases the parent, and goes to the base
 * UIDragScrollView. drag_state_ holds the lock until OnDragEnd clears it. is_drag_end_ tells
 * OnPress not to pass a release on once the parent has already been released.
 */
using UnityEngine;

/**
 * @file   CustomDragScrollView.cs
 * @brief  ドラッグスクロールビュー
 * @data   2014/7/16
 */

namespace Academy.UI
{
    public class CustomDragScrollView : UIDragScrollView
    {
        #region enum

        private enum DragState
        {
            NONE,
            HORIZONTAL,
            VERTICAl,
        }

        #endregion enum

        #region contant value

        /// <summary>
        /// After a vertical drag, OnDragEnd releases the parent only when the parent clip offset x
        /// modulo the grid cell width is at least this. With cellWidth 200, an offset of 405 leaves
        /// 5 and releases, while 401 leaves 1 and does not; a negative offset leaves a remainder of
        /// 0 or less.
        /// </summary>
        private const float kIgnoreOffset = 3;

        #endregion contant value

        #region variable

        /** @brief  親スクロールビュー */
        [SerializeField]
        private UIScrollView parent_scroll_view_;

        /** @brief  限界角度の半径 */
        private static float limit_radius_ = Mathf.Cos((25.0f *
                                               Mathf.PI) / 180.0f);

        /** @brief  現在のドラッグステート */
        private DragState drag_state_;

        /** @brief  親ビューのUIGrid */
        private UIGrid ui_grid_;

        /** @brief  ドラック終了フラグ */
        private bool is_drag_end_;
        #endregion variable

        #region function

        /**
         * @brief 親スクロールビューの設定
         * @param parent_scroll_view 親スクロールビュー
         */
        public void SetParentScrollView(UIScrollView parent_scroll_view)
        {
            parent_scroll_view_ = parent_scroll_view;
        }

        /**
        * @brief ドラッグ終了時の処理
        */
        public void OnDragEnd()
        {
            if (null != parent_scroll_view_)
            {
                if (parent_scroll_view_.isDragging &&
                    drag_state_ == DragState.HORIZONTAL)
                {
                    // ドラッグを強制終了 
                    parent_scroll_view_.Press(false);
                    is_drag_end_ = true;
                }
                else if (drag_state_ == DragState.VERTICAl)
                {
                    if (ui_grid_ == null)
                    {
                        ui_grid_ = parent_scroll_view_.GetComponentInChildren<UIGrid>();
                    }

                    if (null != ui_grid_)
                    {
                        if (kIgnoreOffset <= parent_scroll_view_.panel.clipOffset.x % ui_grid_.cellWidth)
                        {
                            is_drag_end_ = true;
                            parent_scroll_view_.Press(false);
                        }
                    }
                }
            }

            drag_state_ = DragState.NONE;
        }

        /**
         * @brief プレス時の処理
         */
        protected override void OnPress(bool pressed)
        {
            if (parent_scroll_view_ && enabled && NGUITools.GetActive(gameObject))
            {
                // A press always reaches the parent; a release reaches it only when no drag branch
                // has already released it.
                if (pressed || !is_drag_end_)
                    parent_scroll_view_.Press(pressed);
            }

            is_drag_end_ = false;
            base.OnPress(pressed);
        }

        /**
        * @brief ドラッグ時の処理
        * @param delta 前のドラッグからの移動量
        */
        protected override void OnDrag(Vector2 delta)
        {


            if (drag_state_ != DragState.VERTICAl)
            {
                // limit_radius_ is cos 25°, about 0.906. A delta of (10, 3) normalizes to x ≈
                // 0.958 and locks horizontal, while (10, 6) gives x ≈ 0.857 and falls through to
                // the vertical branch.
                if (Mathf.Abs(delta.normalized.x) > limit_radius_)
                {
                    drag_state_ = DragState.HORIZONTAL;
                    if (null != parent_scroll_view_)
                    {
                        parent_scroll_view_.Drag();
                    }
                    return;
                }
            }

            // A drag already locked horizontal skips this block, so its later steep deltas are
            // dropped.
            if (drag_state_ != DragState.HORIZONTAL)
            {
                if (null != parent_scroll_view_ && parent_scroll_view_.isDragging)
                {
                    parent_scroll_view_.Press(false);
                }

                drag_state_ = DragState.VERTICAl;
                // Set so that the release that follows is not passed to the parent a second time.
                is_drag_end_ = true;
                base.OnDrag(delta);
            }
        }
        #endregion function
    }
}

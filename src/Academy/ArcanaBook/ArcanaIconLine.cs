/*
 * Lazily fetches the UIGrid on the same object, applies the given cell size, arrangement and
 * per-line limit, then repositions the children at once.
 */
using Academy.UI;
using UnityEngine;

namespace Academy.ArcanaBook
{
    public class ArcanaIconLine : MonoBehaviour
    {
        #region// フィールド
        private          UIGrid      grid_;          //グリッド
        #endregion
        #region// メソッド
        public void LineGridSetting(float width, float heigth, UIGrid.Arrangement arrangement = UIGrid.Arrangement.Vertical, int max_line = 0)
        {
            if( grid_ == null )
            {
                // The grid is looked up on first use and cached. The object must carry a UIGrid.
                grid_ = transform.GetComponent<UIGrid>();
            }
            grid_.arrangement = arrangement;
            grid_.cellWidth = width;
            grid_.cellHeight = heigth;
            // In NGUI's UIGrid a maxPerLine of 0 means no limit per line.
            grid_.maxPerLine = max_line;
            grid_.Reposition();
        }
        #endregion
    }
}

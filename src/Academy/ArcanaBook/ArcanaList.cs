/*
 * Forwards list building, depth, button callbacks and clip size to an ArcanaListView, and shows or
 * hides the scroll bar that goes with it. ArcanaListView must be called before ScrollClipSet,
 * because the view fetches the panel and scroll view it resizes during list creation.
 */
using UnityEngine;
using Academy.Arcana; 
using Academy.UI;



namespace Academy.ArcanaBook
{
	public class ArcanaList : MonoBehaviour 
	{
        [SerializeField]
		private ArcanaListView	arcana_list_view_;
        [SerializeField]
		private UISprite		scroll_bar_sprite_;		//スクロールバー.
        [SerializeField]
		private GameObject		scroll_bar_object_;		//スクロールバーオブジェクト.
        [SerializeField]
		private UIPanel			ui_panel_;
        [SerializeField]
		private UIPanel			arcana_ui_panel_;

        //------------------------------------------------------------------------------
		/// <summary>
		/// デプスセット
		/// </summary>
		public void UiPanelDepthSet(int depth)
		{
			// Both panels take the same depth value.
			ui_panel_.depth = depth;
			arcana_ui_panel_.depth = depth;
		}
        //------------------------------------------------------------------------------
		/// <summary>
		/// スクロールバー非表示
		/// </summary>
        public void DespownArcanaList()
		{
			// Only hides the scroll bar; the pooled icons are returned by
			// ArcanaListView.DespownArcanaList.
			scroll_bar_object_.SetActive(false);
		}
        //------------------------------------------------------------------------------
		/// <summary>
        /// ボタンにdelegate登録
		/// </summary>
        public void ArcanaButtonSetDelegate(int id, ButtonTemplate.DelegateFlag mathod)
		{
			// id is an index into the view's button list, in creation order.
			arcana_list_view_.ArcanaButtonSetDelegate(id, mathod);
		}
        //-----------------------------------------------------------------------------------------------
        /// <summary>
        /// カウント取得
        /// </summary>
        public int GetArcanaListCount()
        {
            return arcana_list_view_.GetArcanaListCount();
        }

		//------------------------------------------------------------------------------
		/// <summary>
		/// リスト作成
		/// </summary>
        public void ArcanaListView(bool num_create)
		{
			arcana_list_view_.CreateArcanaList(num_create);
			scroll_bar_object_.SetActive(true);
		}
        //------------------------------------------------------------------------------
		/// <summary>
		/// スクロールバーの高さを設定
		/// </summary>
        public void ScrollClipSet(Vector2 clip_size)
		{
			arcana_list_view_.ScrollHeightSet(clip_size);
			// The bar's height follows the clip height, truncated to whole pixels.
			scroll_bar_sprite_.height = (int)clip_size.y;
		}
	}
}

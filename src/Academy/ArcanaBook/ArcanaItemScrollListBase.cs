/*
 * Shows a scrolling list of item widgets of type T built from a list of integer ids, and reuses
 * the widgets between calls. Setup stores the ids and type, can push a button-controller layer,
 * activates the object and calls CreateItems. CreateItems grows a pool of widgets, hides the
 * surplus ones and decides whether the scroll bar and drag area appear. The bulk setters loop over
 * the count of ids from the last Setup and index the pool, so they depend on Setup having run.
 * Close pops the layer that Setup pushed, and DeleteItems destroys every pooled widget, also when
 * this object is destroyed.
 */
using UnityEngine;//MonoBehaviour
using System.Collections.Generic;
using Academy.ArcanaBook;
using Academy.UI;

namespace Academy.ArcanaBook
{
	public class ArcanaItemScrollListBase<T> : MonoBehaviour where T : ArcanaItemUIBase
	{
		/// <summary>
		/// Template that CreateItems instantiates once for each missing pool slot.
		/// </summary>
		[SerializeField] private	T		prefab_item_ = null;

		[SerializeField] protected	UIPanel	main_panel_;     //UIパネル
		[SerializeField] protected	UIPanel	content_panel_;  //UIパネル

		[SerializeField]			UIGrid	item_grid_;			//Gird
		[SerializeField]			UISlider	scroll_bar_;    //スクロールバー
		[SerializeField]			CustomDragScrollView	drag_;    //ドラッグスクロール
		[SerializeField]			UILabel	empty_info_label_;  //アイテムがない時の表示用
		/// <summary>
		/// Pool of created widgets; it can hold more entries than item_data_list_, with the extra
		/// ones hidden.
		/// </summary>
		protected					List<T>		item_list_ = null;    //アイテムリスト
		protected 					List<int>	item_data_list_ = null;
		public		bool			visible_slider{
			get{ return visible_slider_; }
		}
		/// <summary>
		/// True when all rows together are taller than the panel's view; CreateItems sets it.
		/// </summary>
		private 					bool		visible_slider_ = false;
		/// <summary>
		/// Remembers whether Setup pushed a layer, so Close pops a layer only in that case.
		/// </summary>
		private 					bool		is_change_layer_ = false;
		protected ArcanaItemUIBase.ItemType item_type_ = ArcanaItemUIBase.ItemType.kItemTypeAmulet;

		/// <summary>
		/// アイテムリストをセット
		/// </summary>
		/// <param name="item_id_list">Item identifier list.</param>
		public virtual void Setup( List<int> item_id_list, ArcanaItemUIBase.ItemType item_type, bool is_changelayer )
		{
			is_change_layer_ = is_changelayer;
			// The layer pushed here is popped by Close only when Setup was called with this flag
			// true.
			if (is_changelayer)
			{
				GameSystem.button_controller.NextLayer();
			}
			Show();
			item_data_list_ = item_id_list;

			item_type_ = item_type;
			CreateItems(item_id_list, item_type);	// ScrollList生成
			// 空メッセージ切り替え
			empty_info_label_.gameObject.SetActive( item_id_list.Count == 0);
		}
		
		/// <summary>
		/// 閉じる
		/// </summary>
		public virtual void Close()
		{
			if (is_change_layer_)
			{
				GameSystem.button_controller.BackLayer();
			}
			Hide();
		}

		public virtual void Show()
		{
			this.gameObject.SetActive( true );
		}
		public virtual void Hide()
		{
			this.gameObject.SetActive( false );
		}

		public	void	SetSortOrder( int main_order, int content_order )
		{
			main_panel_.sortingOrder = main_order;
			content_panel_.sortingOrder = content_order;
		}

		public	void	SetEmptyInfoText( string info )
		{
			empty_info_label_.text = info;
		}


		/// <summary>
		/// Applies the same visibility to every row from the last Setup, always with font_color_new
		/// false.
		/// </summary>
		public	void	SetVisibleAbilityDesc( bool visible )
		{
			for (int _idx = 0; _idx < item_data_list_.Count; _idx++)
			{
				SetVisibleAbilityDesc(_idx, visible, false);
			}
		}

		public	void	SetVisibleAbilityDesc( int index, bool visible, bool font_color_new )
		{
			T item = item_list_[index];
			item.SetVisibleAbilityDesc( visible, font_color_new );
		}

		public void SetOnDecisions( ButtonTemplate.DelegateFlag callback)
		{
			for (int i = 0; i < item_data_list_.Count; i++)
			{
				T item = item_list_[i];
				item.SetOnDecision(callback);
			}
		}

		public	void	SetActiveButtons( bool enabled )
		{
			for (int _idx = 0; _idx < item_data_list_.Count; _idx++)
			{
				T item = item_list_[_idx];
				item.SetActiveButton( enabled );

				T item2 = item_list_[_idx];
				// Drag is enabled only when buttons are enabled and the list overflows; disabling
				// buttons always disables drag as well.
				item2.SetActiveDrag( (enabled ? visible_slider : false) );
			}
		}

		/// <summary>
		/// アイテム生成
		/// </summary>
		/// <param name="item_id_list">Item identifier list.</param>
		/// <param name="item_type">Item type.</param>
		void	CreateItems( List<int> item_id_list, ArcanaItemUIBase.ItemType item_type  )
		{
			if (item_list_ == null)
			{
				item_list_ = new List<T>();
			}

			// 生成量を調整
			float _panel_height = 0, _list_height = 0;
			//パネルサイズ
			_panel_height = content_panel_.GetViewSize().y;
			// アイテム全体のサイズ
			_list_height = item_grid_.cellHeight * item_id_list.Count;
			// 表示分以上ならばスライダー許可
			visible_slider_ = _list_height > _panel_height;
			// Example: cellHeight 100 and 5 ids give 500; with a view height of 400 the scroll bar
			// and drag area are shown, while 4 ids (exactly 400) leave them hidden.
			scroll_bar_.gameObject.SetActive( visible_slider_ );
			drag_.gameObject.SetActive( visible_slider_ );

			// 個数が足りなかったら生成
			for (int _idx = 0; _idx < item_id_list.Count; _idx++)
			{
				// Only slots beyond the pool's current size are created: a pool of 3 with 5 ids
				// instantiates 2 new widgets, adds them to the grid and sets them to unit scale.
				if (_idx >= item_list_.Count)
				{
					T new_item = Instantiate(prefab_item_);
					item_list_.Add(new_item);
					item_grid_.AddChild(new_item.transform);
					new_item.transform.localScale = Vector3.one;
				}
			}

			// Every pooled widget is visited: the first ones, up to the id count, are shown and
			// set up, and the rest are hidden but kept, so a later call with 2 ids shows 2 of the
			// 5.
			for (int _idx = 0; _idx < item_list_.Count; _idx++)
			{
				if (_idx < item_id_list.Count)
				{
					T have = item_list_[_idx];
					have.gameObject.SetActive( true );
					SetupItem(item_list_[_idx], item_id_list[_idx], item_type, visible_slider_);
				}
				else
				{
                    T have = item_list_[_idx];
					have.gameObject.SetActive( false );
				}
			}
			// Lays out the grid again after the activation changes, then resets the scroll view on
			// the grid to its start position.
			item_grid_.enabled = true;
			item_grid_.Reposition();

			UIScrollView scrollview = item_grid_.GetComponent<UIScrollView>();
			scrollview.ResetPosition();
		}
		
		/// <summary>
		/// アイテムセット
		/// </summary>
		/// <param name="new_item">New item.</param>
		/// <param name="item_id">Item identifier.</param>
		/// <param name="item_type">Item type.</param>
		protected virtual void SetupItem( T new_item, int item_id, ArcanaItemUIBase.ItemType item_type, bool is_drag )
		{
			// Derived lists can override this; is_drag carries the overflow flag, so rows can drag
			// only when the list can scroll.
			new_item.Setup( item_type, item_id );
			new_item.SetActiveDrag( is_drag );
		}

		/// <summary>
		/// アイテム全削除
		/// </summary>
		public void	DeleteItems()
		{
			// The pool ends empty, so the next CreateItems instantiates every row again.
			if (item_list_ != null)
			{
				for (int _idx = 0; _idx < item_list_.Count; _idx++)
				{
					item_grid_.RemoveChild( item_list_[_idx].transform );
					Destroy(item_list_[_idx].gameObject);
				}

				item_list_.Clear();
			}
		}

		/// <summary>
		/// on destroy
		/// </summary>
		void	OnDestroy()
		{
			// Destroying the list also destroys its pooled widgets.
			DeleteItems();
		}
	}
}

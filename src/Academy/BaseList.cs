/*
 * Virtualised vertical scroll list: Init sets the row prefab and object pool, CreateList copies
 * the data and sizes the scroll range, and Spawn places pooled rows only for indices near the
 * visible window. While the component is enabled, Update watches the scroll object's Y, and
 * whenever it moves, Spawn adds rows that came into range and Reflesh returns rows that left it to
 * the pool. item_object_list_ holds the rows currently placed, paired with their data, and names
 * built from the row index stop the same index being placed twice. OnChangeValue and
 * OnScrollBarValue keep the scroll bar and scroll object in step through scroll_max_.
 */
using UnityEngine;
using System.Collections.Generic;
using Academy.Common;

namespace Academy
{
	/// <summary>
	/// BaseItemのサブクラス化をしてBaseList<T>に渡してBaseitemを作ります。
	/// </summary>
	public class BaseList<Item> : PoolControllerBace /* Item is Base*/
	{
		[SerializeField] private	Transform			parent_object_;
		[SerializeField] private	Transform			scroll_object_;
		[SerializeField] private	UIPanel				ui_panel_;					// For scroll
		[SerializeField] private	CustomSpringPanel	spring_panel_;				// For scroll
		[SerializeField] private	CustomUIScrollView	ui_scroll_view_;
		[SerializeField] private	UISlider			scroll_bar_;
		/// <summary>
		/// Height of the visible window; the total row height is compared against it to decide
		/// scrolling, and it sets the lower edge of the spawn window.
		/// </summary>
		[SerializeField] private	int					scroll_height_;
		/// <summary>
		/// Extra distance added to scroll_max_ beyond the end of the last row.
		/// </summary>
		[SerializeField] private	int					scroll_offset_;
		[SerializeField] private	float				reflesh_offset_;			// リストアイテムを削除する基準距離
		[SerializeField] private	float				spawn_offset_;				// リストアイテムを新しく作る基準距離
		[SerializeField] private	bool				is_load_item;
		[SerializeField] private	bool				is_alpha_scroll_bar_;

		/// <summary>
		/// 動的に作るオブジェクトの原型。
		/// </summary>
		private	BaseItem<Item>				spawn_prefab_object_;
		/// <summary>
		/// スクロールリストの保存部
		/// </summary>
		private	List<Item>					item_list_;
		/// <summary>
		/// Rows currently placed, each paired with the data it shows; Spawn adds to it, while
		/// Reflesh and the despawn methods remove from it.
		/// </summary>
		private	List<KeyValuePair<Item, Transform>>	item_object_list_;
		/// <summary>
		/// Gets the item list.
		/// </summary>
		/// <value>The item list.</value>
		public	List<Item>					item_list { get { return item_list_; } }
		public	List<KeyValuePair<Item, UnityEngine.Transform>>	item_object_list { get { return item_object_list_; } }

		/// <summary>
		/// スクロールリストの一番上の位置
		/// </summary>
		private	float						top_position_ = 0;
		/// <summary>
		/// Panel clip offset captured in Start; OnScrollBarValue adds its Y to the offset it
		/// computes.
		/// </summary>
		private	UnityEngine.Vector2			clipping_offset_ = UnityEngine.Vector2.zero;

		public CustomUIScrollView ui_scroll_view {
			get { return ui_scroll_view_; }
		}

		public UISlider scroll_bar {
			get { return scroll_bar_; }
		}

		public UIPanel ui_panel {
			get { return ui_panel_; }
		}

		/// <summary>
		/// Scroll distance at which the last row reaches the bottom of the view; CreateList sets 0
		/// when the rows do not fill the view, but ResetParameter can leave it negative.
		/// </summary>
		private	float scroll_max_;

		public	float scroll_max { get { return scroll_max_; } }

		/// <summary>
		/// With no list the count is 0, so this is true only if scroll_height_ is 0 or less.
		/// </summary>
		public bool is_possible_to_scrolling { get { return IsListScroll( ( item_list_ != null ) ? item_list_.Count : 0 ); } }

		/// <summary>
		/// These let subclasses set the layout values in code; they take effect at the next
		/// CreateList or ResetParameter, which read them.
		/// </summary>
		protected	int scroll_height { set { scroll_height_ = value; } }
		protected	int scroll_offset { set { scroll_offset_ = value; } }
		protected	float reflesh_offset { set { reflesh_offset_ = value; } }
		protected	float spawn_offset { set { spawn_offset_ = value; } }

		/// <summary>
		/// 初期化
		/// </summary>
		public void	Init<T>( T in_prefab_object ) where T : BaseItem<Item>
		{
			// Must run before CreateList, AddList or any despawn, since those read
			// spawn_prefab_object_ and item_object_list_, which are set only here.
			spawn_prefab_object_ = in_prefab_object;
			PoolCreate( spawn_prefab_object_.GetType().Name, gameObject, false );
			item_object_list_ = new System.Collections.Generic.List<KeyValuePair<Item, Transform>>();
		}

		/// <summary>
		/// 動的にリストを作ります。
		/// </summary>
		public void CreateList( List<Item> in_list )
		{
			// Empty or null input only hides scrolling; item_list_ and any rows already placed are
			// left as they were.
			if( in_list == null || in_list.Count <= 0 ) {
				ScrollActive( false );
				return;
			}
			// A copy is kept, so later changes to the caller's list do not reach the rows.
			item_list_ = new List<Item>( in_list );
			enabled = true;
			// Example: 12 rows of height 100 with scroll_height_ 500 and scroll_offset_ 20 give
			// 1200 >= 500, so scroll_max_ = 1200 - 500 + 20 = 720.
			var height = in_list.Count * spawn_prefab_object_.height;
			if( height >= scroll_height_ ) {
				scroll_max_ = height - scroll_height_ + scroll_offset_;
				ScrollActive( true );
			} else {
				ScrollActive( false );
				scroll_max_ = 0;
			}

			spring_panel_.scroll_max = scroll_max_;

			// The scroll object moves up as the list scrolls down, so its negated Y is the
			// distance scrolled; Spawn places rows around it.
			top_position_ = -scroll_object_.localPosition.y;
			Spawn( top_position_ );
		}

		public void AddList( List<Item> in_list )
		{
			item_list_.AddRange( in_list );
			ResetParameter( item_list_ );

			// The count of the whole list is tested, so scrolling is switched on when all rows
			// together fill the view; it is never switched off here.
			if( IsListScroll( item_list_.Count )) {
				ScrollActive( true );
			}
		}

		public void InsertList( int in_insert_index, List<Item> in_list )
		{
			// Rows already placed are matched by index name, so after an insert they keep their
			// earlier data; CreateInsertRecodeList calls AllDespown before this so every row is
			// rebuilt.
			item_list_.InsertRange( in_insert_index, in_list );
			ResetParameter( item_list_ );

			if( IsListScroll( item_list_.Count )) {
				ScrollActive( true );
			}
		}

		/// <summary>
		/// 自身の座標を０に戻します。
		/// </summary>
		public void ResetPosition()
		{
			scroll_object_.localPosition = Vector3.zero;
			ui_panel_.clipOffset = Vector2.zero;
			scroll_bar_.value = 0;
		}
		/// <summary>
		/// Walks backwards so removals do not shift rows not yet visited; each row gets DestroyItem
		/// before going back to the pool, and item_list_ is kept.
		/// </summary>
		public	void	Despown()
		{
			for( var i = item_object_list_.Count - 1; i >= 0; --i ) {
				var obj = item_object_list_[ i ];
				obj.Value.GetComponent<BaseItem<Item>>().DestroyItem();
				PoolDespown( item_object_list_[ i ].Value );
				item_object_list_.Remove( item_object_list_[ i ] );
			}
		}
		/// <summary>
		/// リストを全部削除
		/// </summary>
		public override	void AllDespown()
		{
			// DestroyItem runs on every row before the base pool despawn, then the placed-row list
			// is emptied; the data list stays, see ItemListClear.
			if( item_object_list_ != null ) {
				for( var i = 0; i < item_object_list_.Count; ++i ) {
					item_object_list_[ i ].Value.GetComponent<BaseItem<Item>>().DestroyItem();
				}
				base.AllDespown();
				item_object_list_.Clear();
			}
		}
		public	void	ItemListClear()
		{
			if( item_list_ != null ) {
				item_list_.Clear();
			}
		}

		// スクロールの値が変わった時に呼ばれる
		public	void	OnChangeValue()
		{
			var val = 0.0f;
			if( scroll_object_.localPosition.y != 0.0f ) {
				// Maps position to bar value: Y 360 with scroll_max_ 720 gives 0.5; a Y of exactly
				// 0 skips the division.
				val = scroll_object_.localPosition.y / scroll_max_;
			}

			scroll_bar_.value = val;
			ui_scroll_view_.verticalScrollBar.value = val;

			// Turns the spring panel back on after PushItemDelegate turned it off.
			spring_panel_.enabled = true;
		}

		/// <summary>
		/// スクロールバー移動時
		/// </summary>
		public	void	OnScrollBarValue()
		{
			// Inverse of OnChangeValue: bar 0.5 with scroll_max_ 720 puts the scroll object at Y
			// 360 and the clip offset at -360 plus the Y captured in Start, so the clip window
			// follows the moved content.
			scroll_object_.localPosition = new Vector3( 0, scroll_bar_.value * scroll_max_ );
			ui_panel_.clipOffset = new Vector2( 0, scroll_bar_.value * -scroll_max_ + clipping_offset_.y );
		}

		/// <summary>
		/// DataにあるItemを再送信します。
		/// </summary>
		public	void UpdateListItem()
		{
			foreach( var data in item_object_list_ ) {
				var item = data.Value.GetComponent<BaseItem<Item>>();
				// Rows are not re-created; each placed row is handed its own paired data again.
				item.SetItem( data.Key, PushItemDelegate );
			}
		}

		/// <summary>
		/// リストの再描画
		/// </summary>
		public void ResetList()
		{
			ResetParameter( item_list_ );
		}

		/// <summary>
		/// アイテムオブジェクトの中身でスクロールを使用しているのならオーバーライドして下さい
		/// </summary>
		/// <param name="in_item_data">In_item_data.</param>
		protected virtual void PushItemDelegate( Item in_item_data )
		{
			// Default reaction to a row's push stops the spring panel; OnChangeValue turns it back
			// on.
			spring_panel_.enabled = false;
		}

		/// <summary>
		/// アイテムを描画
		/// </summary>
		private void Spawn( float in_top_position /* 文字列描画开始的基准Y座標 */)
		{
			var pos = 0.0f;
			var sort_num = 0;
			// Rows sit at Y = -i * height. Example with height 100, scroll_height_ 500,
			// spawn_offset_ 50 and top -300: rows are placed once pos <= -150, from index 2, and
			// the loop stops at pos < -850, index 9, so indices 2 to 8 are placed.
			for( var i = 0; i < item_list_.Count; ++i ) {
				// Index formatted to three digits, so 7 gives the suffix 007; CheckIdentical
				// matches on this name to skip rows already placed.
				var obj_name = spawn_prefab_object_.name + i.ToString("D3");
				if( pos <= in_top_position + spawn_prefab_object_.height + spawn_offset_ && !CheckIdentical( obj_name ) ) {
					// Every later row lies lower still, so once one is below the lower edge the
					// loop ends.
					if( pos < in_top_position - scroll_height_ - spawn_offset_) break;

					var new_object = PoolObjectCreate( spawn_prefab_object_.transform );
					new_object.parent = parent_object_.transform;
					new_object.localScale = Vector3.one;

					new_object.localPosition = new Vector3( 0, pos, 0 );
					new_object.name = obj_name;

					var sent_commpornent = new_object.GetComponent<BaseItem<Item>>();
					sent_commpornent.SetItem( item_list_[ i ], PushItemDelegate );
					sent_commpornent.send_object = gameObject;
					item_object_list_.Add( new KeyValuePair<Item, UnityEngine.Transform>( item_list_[ i ], new_object ));
				}
					//一定個で改行、Y座標をずらす
					++sort_num;
					// sort_num is reset on every row, so each row moves pos down by exactly one
					// row height.
					if( sort_num >= 1 ) {
						sort_num = 0;
						pos -= spawn_prefab_object_.height;
					}
			}
		}
		/// <summary>
		/// リフレッシュ
		/// </summary>
		private void Reflesh( float in_top_position /* 文字が描画开始的基準Y座標 */)
		{
			var refesh_list = new List<KeyValuePair<Item, Transform>>();
			foreach( var obj in item_object_list_ ) {
				// Rows more than one row height plus reflesh_offset_ above the top, or more than
				// reflesh_offset_ below the bottom edge, are collected first and removed
				// afterwards because item_object_list_ cannot change while enumerated; they return
				// to the pool without DestroyItem.
				if( in_top_position + spawn_prefab_object_.height + reflesh_offset_ < obj.Value.localPosition.y ) {
					refesh_list.Add( obj );
				}
				if( obj.Value.localPosition.y < in_top_position - scroll_height_ - reflesh_offset_) {
					refesh_list.Add( obj );
				}
			}

			foreach( var obj in refesh_list ) {
				PoolDespown( obj.Value );
				item_object_list_.Remove( obj );
			}
		}

		/// <summary>
		/// 識別
		/// </summary>
		/// <returns>true= かぶる, false= 被っていない</returns>
		private	bool CheckIdentical( string in_name )
		{
			// Linear scan of the placed rows, so each Spawn costs rows times placed rows
			// comparisons.
			foreach( var data in item_object_list_ ) {
				if( data.Value.name.Equals( in_name ) ) {
					return true;
				}
			}
			return false;
		}

		// スクロールのパラメータをリセットします
		private void ResetParameter( List<Item> in_list )
		{
			enabled = true;

			// Same formula as CreateList but without the clamp to 0, so a short list gives a
			// negative scroll_max_, which BaseUpdateScrollList.IsScrollOver tests for.
			scroll_max_ = in_list.Count * spawn_prefab_object_.height - scroll_height_ + scroll_offset_;
			spring_panel_.scroll_max = scroll_max_;

			top_position_ = -scroll_object_.localPosition.y;
			Spawn( top_position_ );
		}

		private	bool IsListScroll( int in_item_count )
		{
			var height = in_item_count * spawn_prefab_object_.height;
			if( height >= scroll_height_ ) {
				return true;
			}
			return false;
		}

		private	void ScrollActive( bool in_active )
		{
			// With the alpha option the bar stays active and UpdateScrollBarAlpha fades it
			// instead.
			if( !is_alpha_scroll_bar_ ) {
				scroll_bar_.gameObject.SetActive( in_active );
			}
			// With is_load_item set, the scroll view's enabled state is left alone.
			if( !is_load_item ) {
				ui_scroll_view_.enabled = in_active;
			}
		}

		/// <summary>
		/// スクロールバーの透明度を更新する処理
		/// </summary>
		private void UpdateScrollBarAlpha()
		{
			if( !is_alpha_scroll_bar_ ) return;

			if( is_possible_to_scrolling ) {
				if( scroll_bar_.alpha < 1.0f ) {
					// Rates are per second: a full fade-in takes about 1/6 s and a fade-out about
					// 1/8 s.
					scroll_bar_.alpha += UnityEngine.Time.deltaTime * 6.0f;
				}
			} else {
				if( scroll_bar_.alpha > 0.0f ) {
					scroll_bar_.alpha -= UnityEngine.Time.deltaTime * 8.0f;
				}
			}
		}

		private void Awake()
		{
			// Update stays off until CreateList or ResetParameter sets enabled, since it needs the
			// prefab and data set up by Init and CreateList.
			enabled = false;
		}

		// Use this for initialization
		private	void	Start()
		{
			clipping_offset_ = ui_panel_.clipOffset;
		}

		// Update is called once per frame
		private	void	Update()
		{
			var top_position = -scroll_object_.localPosition.y;
			// Spawn and Reflesh run only on frames where the scroll position changed.
			if( top_position_ != top_position ) {
				top_position_ = top_position;
				Spawn( top_position_ );
				Reflesh( top_position_ );
			}
			UpdateScrollBarAlpha();
		}

		public	override void	OnDestroy()
		{
			base.OnDestroy();
			if( item_list_ != null ) {
				item_list_.Clear();
			}
			if( item_object_list_ != null ) {
				item_object_list_.Clear();
			}
			parent_object_ = null;
			scroll_object_ = null;
			ui_panel_ = null;
			spring_panel_ = null;
			ui_scroll_view_ = null;
			scroll_bar_ = null;
			spawn_prefab_object_ = null;
			item_list_ = null;
			item_object_list_ = null;
		}
	}
}

/*
 * Button template that carries one item of any type. SetItem stores the item and a delegate, a
 * click passes the stored item to that delegate if one is set, and destroying the object clears
 * the delegate and send_object.
 */
using UnityEngine;

namespace Academy
{
	public class BaseItem<Item> : Academy.UI.ButtonTemplate
	{
		public delegate void PushItemDelegate(Item item);

		[SerializeField]
		int height_;
		public int height { get { return height_; } }

		// データ
		protected	Item		item_data_;
		protected	PushItemDelegate	push_item_delegate_;
		private 	GameObject			send_object_;
		public 	GameObject	send_object
		{
			get{return send_object_;}
			set{send_object_ = value;}
		}

		/// <summary>アイテムテンプレートをアイテムデータで設定する</summary>
		/// <param name="in_item_data">データ</param>
		/// <param name="in_delegate">クリック時に呼ばれるdelegate</param>
		public virtual void SetItem(Item in_item_data,PushItemDelegate in_delegate)
		{
			item_data_ = in_item_data;
			push_item_delegate_ = in_delegate;
		}

		/// <summary>アイテムを破棄する</summary>
		public virtual void DestroyItem(){
		}

		/// <summary>
		/// Until SetItem has given a delegate, a click does nothing.
		/// </summary>
		public override void Click()
		{
			// Delegate を実行
			if( push_item_delegate_ != null ){
				push_item_delegate_( item_data_ );
			}
		}

		public override void OnDestroy()
		{
			base.OnDestroy();

			push_item_delegate_ = null;
			send_object_ = null;
		}
	}
}

/*
 * Wraps a scrolling list of friend rows. Awake prepares the item pool from the serialized prefab,
 * and CreateList clears and rebuilds the rows from data. Each tapped row goes to the base list
 * first and then to a callback that the caller supplies.
 */
namespace Academy.Prophecy
{
	using System.Collections.Generic;
	using UnityEngine;

	public class ProphecyFreeRideList : BaseList<ProphecyFriendItem.Temp>
	{
		[SerializeField] private ProphecyFriendItem prefab;

		public System.Action<ProphecyFriendItem.Temp> push_item_call{ get; private set; }

		//=========================================================================
		//初期化
		//=========================================================================
		public void Init<T>(T in_prefab_object)
		where T : BaseItem<ProphecyFriendItem.Temp>
		{
			// The base Init runs only while the item list is still null, so a second Init call
			// keeps the existing pool.
			if (item_object_list == null)
			{
				base.Init(in_prefab_object);
			}
		}

		//=========================================================================
		//一覧を作る
		//=========================================================================
		public void CreateList(List<ProphecyFriendItem.Temp> in_list, System.Action<ProphecyFriendItem.Temp> in_push_item_call)
		{
			AllDespown();
			ui_scroll_view.movement = UIScrollView.Movement.Vertical;
			this.ResetPosition();
			this.CreateList(in_list);

			// Each CreateList call replaces any earlier callback, so only the latest caller
			// receives later taps.
			this.push_item_call = in_push_item_call;
		}

		protected override void PushItemDelegate(ProphecyFriendItem.Temp in_item_data)
		{
			base.PushItemDelegate(in_item_data);

			if (push_item_call != null)
			{
				push_item_call(in_item_data);
			}
		}

		/// <summary>
		/// Awakes this instance.
		/// </summary>
		void Awake ()
		{
			Init(this.prefab);
		}
	}
}

/*
 * A scrolling list of AnswerFriendItem rows. Awake initializes it with the serialized prefab, and
 * CreateList despawns the old rows, forces vertical scrolling, resets the position and then lets
 * the base class build the new rows.
 */
using UnityEngine;
using System.Collections.Generic;

using Academy.Common;

namespace Academy.Answer
{
	public class AnswerFriendItemList : BaseList<AnswerFriendData> {

	    [SerializeField]
		private AnswerFriendItem	prefab;

		/// <summary>
		/// リストの初期化を行います
		/// </summary>
		public void Init<T>( T in_prefab_object )where T : BaseItem<AnswerFriendData>{
			// Base initialization runs only while item_object_list is null, so calling this again
			// does nothing.
			if( null == item_object_list ) {
				base.Init( in_prefab_object );
			}
		}

		/// <summary>
		/// リストアイテムを作成する
		/// </summary>
		/// <param name="in_list">所持アイテム</param>
		public void CreateList( List<AnswerFriendData> in_list ){
			AllDespown();

			ui_scroll_view.movement = UIScrollView.Movement.Vertical;
			ResetPosition();

			base.CreateList( in_list );
		}

		/// <summary>
		/// リストアイテムタップ時の処理を行います.
		/// </summary>
		/// <param name="in_item_data">アイテムの格納データ.</param>
		protected override void PushItemDelegate( AnswerFriendData in_item_data )
		{
			// Forwards taps to the base handling unchanged.
			base.PushItemDelegate( in_item_data );
		}

		/// <summary>
		/// 立ち上がりの処理を行います.
		/// </summary>
		void Awake()
		{			
			Init( prefab );
		}

	}

}

/*
 * Drives a recycled scrolling list of prophecy buttons: a pool of button objects registered
 * through AddItem is reused, so only five rows exist however long the data list is. SetScrollParam
 * stores one of four data lists with its server time, clears the slot bookkeeping, places the
 * first, last and center backing sprites and resizes the first one. UpdateScroll then maps the
 * scroll position to a window of five data rows and rebinds only the slots whose row changed. Rows
 * sit 240 units apart going down, and each bound button gets a chat count and chat ranking looked
 * up from data given through SetBoardData and SetChatRank.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Academy.ProphecyList
{
	public class ProphecyListScroll
	{
		/// <summary>
		/// Width and heights for the backing sprites. The old-list layout uses the taller 228, and
		/// ScrollSpriteHeightAddTop (295) replaces the first sprite's height when the top row is
		/// flagged (see ResetScrollSprite).
		/// </summary>
		const int ScrollSpriteWidth = 602;
		const int ScrollSpriteHeight = 200;
        const int ScrollSpriteHeightOld = 228;
        const int ScrollSpriteHeightAddTop = 295;

        /// <summary>
        /// One pooled slot: the row's GameObject and transform plus the button component for the
        /// list type. Only the field matching the AddItem overload that created it is set; the
        /// other button fields stay null.
        /// </summary>
        public class Item
        {
            /// <summary>
            /// Data index this slot last displayed, or -1 when it must be rebound on the next
            /// UpdateScroll.
            /// </summary>
            public int pre_idx_;
            public GameObject button_obj;
            public Transform button_trans;
            public ProphecyListButton now_button;
            public ProphecyWaitListButton wait_button;
            public ProphecyOldListButton old_button;
            public ProphecyQueListButton que_button;
        }

        /// <summary>
        /// Window start index from the last UpdateScroll; -1 forces the next call to rebind, even
        /// at the top of the list.
        /// </summary>
        private int pre_view_idx_ = -1;
        private List<Item> item_list_;
        private ProphecyListManager.PredictionType prediction_type_;
        private UIScrollView scroll_view_;
        private Transform scroll_trans_;
        /// <summary>
        /// Scroll Y offset at which row 0 is in view. UpdateScroll subtracts it before dividing by
        /// the 240 row pitch, and RepositionScroll uses it in its reset threshold.
        /// </summary>
        private float default_scroll_posi_y_ = 240.0f;

        private List<API.PredictionData> now_data_;
        private List<API.AnswerWaitDataList> wait_data_;
        private List<API.OldAnswerDataList> old_data_;
        private List<API.QueAnswerDataList> que_data_;
        /// <summary>
        /// Chat counts keyed by the prophecy id as a string; null makes every count 0.
        /// </summary>
        private Dictionary<string, int> board_data_;

        /// <summary>
        /// Backing widgets parented under the scroll view. The first sits at the origin and the
        /// last at the final row's Y, so together they span the list's content; the center one is
        /// moved onto a row to act as the centering target.
        /// </summary>
        private UISprite scroll_first_sprite_;
        private UISprite scroll_last_sprite_;
        private UISprite scroll_center_sprite_;

        private long now_server_time_;
        private long wait_server_time_;
        private long old_server_time_;

        private List<API.PredictionChatBoardRanking.BoardRank> chat_rank_list_ = new List<API.PredictionChatBoardRanking.BoardRank>();

        /// <summary>
        /// Must run before any other call: it creates the empty slot list, caches the scroll
        /// transform and builds the three sprites. The sprite height depends on prediction_type_,
        /// so the type has to be assigned before CreateScrollSprite runs.
        /// </summary>
        public void Initialize(ProphecyListManager.PredictionType prediction_type, UIScrollView scroll_view)
		{
			item_list_ = new List<Item>();

			prediction_type_ = prediction_type;

			scroll_view_ = scroll_view;
			scroll_trans_ = scroll_view_.gameObject.transform;

			InitializeParam();

			CreateScrollSprite(ref scroll_first_sprite_, "ScrollFirst");
			CreateScrollSprite(ref scroll_last_sprite_, "ScrollLast");
			CreateScrollSprite(ref scroll_center_sprite_, "ScrollCenter");
		}
		
		/// <summary>
		/// Invalidates all cached indices, so the next UpdateScroll rebinds every visible slot even
		/// when the scroll position has not changed.
		/// </summary>
		private void InitializeParam()
		{
			pre_view_idx_ = -1;
			foreach (Item item in item_list_)
			{
				item.pre_idx_ = -1;
			}
		}

		/// <summary>
		/// Places the backing sprites for a new list and hides them when the list is empty. For 4
		/// entries the last sprite goes to CalcItemPosiY(3) = -720; for an empty or null list it
		/// stays at 0.
		/// </summary>
		private void RepositionScroll<T>(List<T> list) where T : class
        {
			//トップとセンター
			scroll_center_sprite_.cachedTransform.localPosition = Vector3.zero;
			scroll_first_sprite_.cachedTransform.localPosition = Vector3.zero;

			//ラスト
			float last_posi_y = 0;
			if(list != null)
			{
				// An empty list passes -1, which CalcItemPosiY maps to 0.
				last_posi_y = CalcItemPosiY(list.Count - 1);
			}
			scroll_last_sprite_.cachedTransform.localPosition = new Vector3(scroll_last_sprite_.cachedTransform.localPosition.x, last_posi_y, scroll_last_sprite_.cachedTransform.localPosition.z);

			if (list == null || list.Count == 0)
			{
				scroll_first_sprite_.cachedGameObject.SetActive(false);
				scroll_last_sprite_.cachedGameObject.SetActive(false);
				scroll_center_sprite_.cachedGameObject.SetActive(false);
			}
			else
			{
				scroll_first_sprite_.cachedGameObject.SetActive(true);
				scroll_last_sprite_.cachedGameObject.SetActive(true);
				scroll_center_sprite_.cachedGameObject.SetActive(true);
			}

			// スクロールポジション終了後にスクロールデータが置かれているオブジェクトが非アクティブになる
			// 非アクティブになった瞬間のスクロールポジションが記録され、再アクティブされた場合、その位置でスクロールを始めるので
			// ここからは終了直後にスクロールポジションリセットを実行するコルーチンを呼んでリセット
			if ( Mathf.Abs( scroll_trans_.localPosition.y ) > Mathf.Abs( last_posi_y ) - Mathf.Abs( default_scroll_posi_y_ ) && GameSystem.scene_controller != null )
			{
				// The coroutine runs on the scene controller because this class is not a
				// MonoBehaviour and cannot start one itself. Example: a last row at -720 gives a
				// threshold of 720 - 240 = 480, so a scroll Y beyond 480 units triggers the reset.
				// Without a scene controller no reset happens.
				GameSystem.scene_controller.StartCoroutine( ResetScrollPosition() );
			}
		}

		IEnumerator ResetScrollPosition()
		{
			// Waits 0.2 seconds, then resets the view and refreshes its scrollbars immediately.
			yield return new WaitForSeconds( 0.2f );

			scroll_view_.ResetPosition();
			scroll_view_.UpdateScrollbars( true );
		}

		/// <summary>
		/// Creates a bare GameObject under the scroll view with a UISprite at unit scale at the
		/// origin. Depth -1 places it below widgets of depth 0 or more.
		/// </summary>
		private void CreateScrollSprite(ref UISprite sprite, string name)
		{
			GameObject obj = new GameObject(name);
			sprite = obj.AddComponent<UISprite>();
			sprite.cachedTransform.parent = scroll_trans_;
			sprite.cachedTransform.localScale = Vector3.one;
			sprite.cachedTransform.localPosition = Vector3.zero;

			sprite.SetDimensions(ScrollSpriteWidth, (prediction_type_ != ProphecyListManager.PredictionType.OldList) ? ScrollSpriteHeight : ScrollSpriteHeightOld);
			sprite.depth = -1;
		}

		/// <summary>
		/// Shared by the public overloads: the slot starts hidden with pre_idx_ -1, so it appears
		/// only once UpdateScroll binds a row to it. Slots keep their registration order, and
		/// UpdateScroll addresses indices 0 to 4.
		/// </summary>
		private void AddItem(Item item)
		{
			item.pre_idx_ = -1;
			if (item.button_obj.activeSelf)
			{
				item.button_obj.SetActive(false);
			}
			item_list_.Add(item);
        }

		/// <summary>
		/// Registers a slot for the now list. Each overload fills only its own button field, so
		/// slots must be added with the type that matches prediction_type_, or UpdateScrollItem
		/// meets a null button.
		/// </summary>
		public void AddItem(Transform button_trans, ProphecyListButton now_button)
		{
			Item item = new Item();
			item.button_obj = button_trans.gameObject;
			item.button_trans = button_trans;
			item.now_button = now_button;
			AddItem(item);
		}

		public void AddItem(Transform button_trans, ProphecyWaitListButton wait_button)
		{
			Item item = new Item();
			item.button_obj = button_trans.gameObject;
			item.button_trans = button_trans;
			item.wait_button = wait_button;
			AddItem(item);
		}

        public void AddItem(Transform button_trans, ProphecyOldListButton old_button)
        {
            Item item = new Item();
            item.button_obj = button_trans.gameObject;
            item.button_trans = button_trans;
            item.old_button = old_button;
            AddItem(item);
        }

        public void AddItem(Transform button_trans, ProphecyQueListButton que_button)
        {
            Item item = new Item();
            item.button_obj = button_trans.gameObject;
            item.button_trans = button_trans;
            item.que_button = que_button;
            AddItem(item);
        }

		/// <summary>
		/// Replaces the chat count table; rows pick up the change only when they are next rebound.
		/// </summary>
		public void SetBoardData(Dictionary<string, int> board_data)
		{
			board_data_ = board_data;
		}

		/// <summary>
		/// Each overload stores its list and server time, invalidates the cached indices,
		/// repositions the sprites and resizes the first one. UpdateScroll must be called
		/// afterwards to show any rows.
		/// </summary>
		public void SetScrollParam(List<API.PredictionData> now_data, long server_time)
		{
			now_data_ = now_data;
			now_server_time_ = server_time;

			InitializeParam();
			RepositionScroll(now_data);
			ResetScrollSprite();
		}

		public void SetScrollParam(List<API.AnswerWaitDataList> wait_data, long server_time)
		{
			wait_data_ = wait_data;
			wait_server_time_ = server_time;

			InitializeParam();
			RepositionScroll(wait_data);
			ResetScrollSprite();
		}

        public void SetScrollParam(List<API.OldAnswerDataList> old_data, long server_time)
        {
            old_data_ = old_data;
            old_server_time_ = server_time;

            InitializeParam();
            RepositionScroll(old_data);
            ResetScrollSprite();
        }

        public void SetScrollParam(List<API.QueAnswerDataList> que_data, long server_time)
        {
            que_data_ = que_data;
            old_server_time_ = server_time;

            InitializeParam();
            RepositionScroll(que_data);
            ResetScrollSprite();
        }

		/// <summary>
		/// Replaces the ranking list searched by GetChatRanking. As with board data, rows pick up
		/// the change only when they are rebound.
		/// </summary>
		public void SetChatRank(List<API.PredictionChatBoardRanking.BoardRank> chat_rank_list)
		{
			chat_rank_list_ = chat_rank_list;
		}

		/// <summary>
		/// Clears the new and added markers on every slot of the current type, then chooses the
		/// first sprite's height from row 0 alone. Example: on the now list, row 0 with newFlag 1
		/// sets the height to 295; otherwise it stays 200, or 228 on the old list. An empty or null
		/// list keeps the default height.
		/// </summary>
		private void ResetScrollSprite()
		{
			bool is_top_sprite = false;
			switch (prediction_type_)
			{
			case ProphecyListManager.PredictionType.NowList:
				if (now_data_ != null &&
					now_data_.Count > 0)
				{
					if (item_list_ != null)
					{
						for (int i = 0; i < item_list_.Count; ++i)
						{
							if (null == item_list_[i].now_button)
							{
								continue;
							}
							item_list_[i].now_button.ResetNewAndAddInfo();
						}
					}

					int index = 0;
					if (now_data_[index].newFlag == 1)    // NEW
					{
						is_top_sprite = true;
					}
					// An edit timestamp later than the server time counts as an edited entry.
					if (now_data_[index].isEditJan > now_server_time_)    // 加筆予言
					{
						is_top_sprite = true;
					}
					if (now_data_[index].isComic == 1)    // 漫画予言
					{
						is_top_sprite = true;
					}
				}
				break;
			case ProphecyListManager.PredictionType.WaitList:
				if (wait_data_ != null &&
					wait_data_.Count > 0)
				{
					if (item_list_ != null)
					{
						for (int i = 0; i < item_list_.Count; ++i)
						{
							if (null == item_list_[i].wait_button)
							{
								continue;
							}
							item_list_[i].wait_button.ResetNewAndAddInfo();
						}
					}

					int index = 0;
					if (wait_data_[index].isEditJan > wait_server_time_)    // 加筆予言
					{
						is_top_sprite = true;
					}
					if (wait_data_[index].isComic == 1)    // 漫画予言
					{
						is_top_sprite = true;
					}
				}
				break;
            case ProphecyListManager.PredictionType.OldList:
                if (old_data_ != null &&
                    old_data_.Count > 0)
                {
                    if (item_list_ != null)
                    {
                        for (int i = 0; i < item_list_.Count; ++i)
                        {
                            if (null == item_list_[i].old_button)
                            {
                                continue;
                            }
                            item_list_[i].old_button.ResetNewAndAddInfo();
                        }
                    }

                    int index = 0;
                    if (old_data_[index].isEditJan > old_server_time_)  // 加筆された予言
                    {
                        is_top_sprite = true;
                    }
                    if (old_data_[index].isComic == 1)    // 漫画予言
                    {
                        is_top_sprite = true;
                    }
                }
                break;
            case ProphecyListManager.PredictionType.QueList:
                if (que_data_ != null &&
                    que_data_.Count > 0)
                {
                    if (item_list_ != null)
                    {
                        for (int i = 0; i < item_list_.Count; ++i)
                        {
                            if (null == item_list_[i].que_button  )
                            {
                                continue;
                            }
                            item_list_[i].que_button.ResetNewAndAddInfo();
                        }
                    }

                    int index = 0;
                    if (que_data_[index].isEditJan > old_server_time_)  // 加筆された予言
                    {
                        is_top_sprite = true;
                    }
                    if (que_data_[index].isComic == 1)    // 漫画予言
                    {
                        is_top_sprite = true;
                    }
                }
                break;
			}

			int height = (prediction_type_ != ProphecyListManager.PredictionType.OldList) ? ScrollSpriteHeight : ScrollSpriteHeightOld;
			if (is_top_sprite)
			{
				height = ScrollSpriteHeightAddTop;
			}

            scroll_first_sprite_.SetDimensions(scroll_first_sprite_.width, height);
            // Resets the view to its start after the top sprite changes size.
            scroll_view_.ResetPosition();
		}

		/// <summary>
		/// Dispatches on prediction_type_ to the list stored by SetScrollParam. A type whose list
		/// was never set does nothing, because the generic version returns on null.
		/// </summary>
		public void UpdateScroll()
		{
			switch (prediction_type_)
			{
			case ProphecyListManager.PredictionType.NowList:
				UpdateScroll(now_data_);
				break;
			case ProphecyListManager.PredictionType.WaitList:
				UpdateScroll(wait_data_);
				break;
            case ProphecyListManager.PredictionType.OldList:
                UpdateScroll(old_data_);
                break;
            case ProphecyListManager.PredictionType.QueList:
                UpdateScroll(que_data_);
                break;
            }
		}

		/// <summary>
		/// Requires at least five registered slots, since data row i is shown in slot i % 5.
		/// </summary>
		private void UpdateScroll<T>(List<T> list) where T : class
        {
            if (scroll_view_ == null ||
                scroll_trans_ == null)
            {
                return;
            }

            if (list == null)
            {
                return;
            }

            Vector3 pos = scroll_trans_.localPosition;
			float pos_y = pos.y;

            // Example: scroll Y 740 gives (740 - 240) / 240 = 2.08, truncated to 2. Any Y below
            // 480 gives 0 or a negative value, which is clamped to 0.
            int view_idx = (int)((pos_y - default_scroll_posi_y_) / 240.0f);
			view_idx = Mathf.Max(0, view_idx);

			// The same window as last time means every slot is already bound.
			if (view_idx == pre_view_idx_)
			{
				return;
			}

            pre_view_idx_ = view_idx;
            
			int data_count = list.Count;
			int item_idx = 0;

			// Walks rows view_idx to view_idx + 4. With view_idx 2, rows 2, 3, 4, 5, 6 go to slots
			// 2, 3, 4, 0, 1, so when the window shifts by one, most slots keep their row and only
			// the slot that wraps around is rebound.
			for (int i = view_idx; i < view_idx + 5; ++i)
            {
                item_idx = i % 5;
				if (item_list_[item_idx].pre_idx_ == i)
				{ // 前回参照したものと同じなら処理終了
					continue;
				}
				// Recorded even for rows past the end, so a hidden slot is not processed again on
				// the next pass.
				item_list_[item_idx].pre_idx_ = i;

                if (i >= data_count)
                { // アイテムが無い場合は非表示
                    if (item_list_[item_idx].button_obj.activeSelf)
                    {
                        item_list_[item_idx].button_obj.SetActive(false);
                    }
                }
                else
				{ // 表示
                    if (!item_list_[item_idx].button_obj.activeSelf)
                    {
                        item_list_[item_idx].button_obj.SetActive(true);
                    }
					// Moves the reused slot to its row's Y; row 5, for example, goes to -1200.
					item_list_[item_idx].button_trans.localPosition = new Vector3(item_list_[item_idx].button_trans.localPosition.x, CalcItemPosiY(i), item_list_[item_idx].button_trans.localPosition.z);

					switch (prediction_type_)
					{
						case ProphecyListManager.PredictionType.NowList:
							// The chat count comes from board data by id and the ranking from
							// chat_rank_list_; both default to 0.
							UpdateScrollItem(item_list_[item_idx], now_data_[i], GetChatCount(now_data_[i].id));
							break;
						case ProphecyListManager.PredictionType.WaitList:
							UpdateScrollItem(item_list_[item_idx], wait_data_[i], GetChatCount(wait_data_[i].id));
							break;
                        case ProphecyListManager.PredictionType.OldList:
                            UpdateScrollItem(item_list_[item_idx], old_data_[i], GetChatCount(old_data_[i].id));
                            break;
                        case ProphecyListManager.PredictionType.QueList:
                            UpdateScrollItem(item_list_[item_idx], que_data_[i], GetChatCount(que_data_[i].id));
                            break;

                    }
				}
            }
        }

		// indexから座標を算出する
		public float CalcItemPosiY(int idx)
		{
			// Rows go downward 240 units apart: idx 3 gives -720, while 0 and negative indices
			// give 0.
			return ((idx > 0) ? -(240.0f * idx) : 0);
		}

		/// <summary>
		/// Looks up the chat count by the id's decimal string; a null table or a missing key yields
		/// 0.
		/// </summary>
		private int GetChatCount(int id)
		{
			if(board_data_ == null)
			{ // データがない場合は0件
				return 0;
			}

			int chat_count = 0;
			if (!board_data_.TryGetValue(id.ToString(), out chat_count))
			{ // データがない場合は0件
				chat_count = 0;
			}
			return chat_count;
		}
		
		/// <summary>
		/// Each overload passes the data, that list's server time, the ranking and the chat count
		/// to the slot's button, then redraws it. The button field for the type must be non-null.
		/// </summary>
		private void UpdateScrollItem(Item item, API.PredictionData data, int chat_count)
		{
			item.now_button.SetProphecyData(data, now_server_time_, GetChatRanking(data.id), chat_count);
			item.now_button.Reload();
		}

		private void UpdateScrollItem(Item item, API.AnswerWaitDataList data, int chat_count)
		{
			item.wait_button.SetProphecyData(data, wait_server_time_, GetChatRanking(data.id), chat_count);
			item.wait_button.Reload();
		}

        private void UpdateScrollItem(Item item, API.OldAnswerDataList data, int chat_count)
        {
            item.old_button.SetProphecyData(data, old_server_time_, GetChatRanking(data.id), chat_count);
            item.old_button.Reload();
        }

        private void UpdateScrollItem(Item item, API.QueAnswerDataList data, int chat_count)
        {
            item.que_button.SetProphecyData(data, old_server_time_, GetChatRanking(data.id), chat_count);
            item.que_button.Reload();
        }

        /// <summary>
        /// Linear search for the first ranking entry whose no equals id; returns 0 when none does.
        /// </summary>
        private int GetChatRanking(int id)
		{
			int result = 0;
			for (int i = 0; i < chat_rank_list_.Count; ++i)
			{
				if (id == chat_rank_list_[i].no)
				{
					result = chat_rank_list_[i].ranking;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Scrolls so that row idx, or idx + 1 when is_next is set, is centered, using the center
		/// sprite as a movable target. Example: with 6 rows, idx 5 is clamped to 6 - 2 = 4, so the
		/// last row is never the target.
		/// </summary>
		public void CenterOnScrollItem(int idx, UICenterOnChild ui_center, bool is_next = false)
		{
			if(ui_center == null)
			{
				return;
			}

			int list_count = 0;
			// Types not listed here leave list_count at 0, and the check below then returns.
			switch (prediction_type_)
			{
			case ProphecyListManager.PredictionType.NowList:
				list_count = (now_data_ != null) ? now_data_.Count : 0;
				break;
			case ProphecyListManager.PredictionType.WaitList:
				list_count = (wait_data_ != null) ? wait_data_.Count : 0;
				break;
            case ProphecyListManager.PredictionType.OldList:
                list_count = (old_data_ != null) ? old_data_.Count : 0;
                break;
            }

			if(idx <= 0 || list_count <= 2)
			{ // 0番目でスクロールするように
				return;
			}

			if(is_next)
			{
				idx += 1;
			}

			if(idx >= (list_count - 1))
			{ // トップアイコンが複数の場合は先頭を最後にしないと行けないため-1する
				idx = list_count - 2;
			}
			idx = Mathf.Max(0, idx);

			if(idx >= list_count)
			{
				return;
			}

			// The center sprite is moved to the target row's Y so that CenterOn has a child to aim
			// at. The component is enabled only for this call, with a high spring strength for a
			// quick snap, and is disabled right after.
			scroll_center_sprite_.cachedTransform.localPosition = new Vector3(scroll_center_sprite_.cachedTransform.localPosition.x, CalcItemPosiY(idx), scroll_center_sprite_.cachedTransform.localPosition.z);
			ui_center.enabled = true;
			ui_center.springStrength = 1000;
			ui_center.CenterOn(scroll_center_sprite_.cachedTransform);
			ui_center.enabled = false;
		}
	}
}

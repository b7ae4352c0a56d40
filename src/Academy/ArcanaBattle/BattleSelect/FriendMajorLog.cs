/*
 * Shows the friend major arcana history as a coroutine. It destroys the rows from the previous
 * call, builds one label per log entry under the grid, and shows the empty marker when there are
 * none. It then waits frame by frame for the close button before hiding and calling on_end. A null
 * data or a null list is treated as an empty history.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Academy.UI;

namespace Academy.ArcanaBattle.BattleSelect
{
	/// <summary>
	/// フレンド大アルカナの履歴
	/// </summary>
	public class FriendMajorLog : MonoBehaviour
	{
		[SerializeField] private GameObject		root_;
		[SerializeField] private UIGrid			grid_;
		[SerializeField] private UILabel		item_prefab_;		// 一件
		[SerializeField] private GameObject		empty_obj_;			// 履歴なし
		[SerializeField] private ButtonTemplate	close_button_;

		private List<UILabel>	items_ = new List<UILabel>();
		private bool			is_close_;

		/// <summary>
		/// 履歴を出して、閉じられたら on_end
		/// </summary>
		public IEnumerator start(API.BattleGetFriendMajorLogData data, Action on_end)
		{
			foreach (UILabel item in items_)
			{
				Destroy(item.gameObject);
			}
			items_.Clear();

			List<API.FriendMajorLog> list = (data != null && data.list != null) ? data.list : new List<API.FriendMajorLog>();
			foreach (API.FriendMajorLog log in list)
			{
				UILabel item = Instantiate(item_prefab_);
				// Resetting localScale after reparenting keeps each cloned label at unit scale
				// inside the grid.
				item.transform.parent = grid_.transform;
				item.transform.localScale = Vector3.one;
				item.text = log.end_time + " " + log.owner_name + " " + GameSystem.arcana_manager.GetArcanaData(log.arcana_id).name + " Lv" + log.arcana_lv;
				item.gameObject.SetActive(true);
				items_.Add(item);
			}
			grid_.Reposition();
			empty_obj_.SetActive(list.Count == 0);

			is_close_ = false;
			// The close button only raises the flag; the loop below notices it on the next frame.
			close_button_.SetDelegate(flag => { is_close_ = true; });
			root_.SetActive(true);
			while (!is_close_)
			{
				yield return null;
			}
			root_.SetActive(false);
			if (null != on_end)
			{
				on_end();
			}
		}
	}
}

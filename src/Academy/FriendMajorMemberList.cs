/*
 * Builds a scrolling list with one row per member of a friend log and plays the window's opening
 * animation. start must run first: it stores the log that setList reads, sets the panel depths,
 * fills the list, and waits for the background to load. Only then does it wire closing, push a
 * button layer and start the animation. Rows stay in info_ until PoolDespownItem destroys them and
 * empties it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Academy;
using Academy.UI;

namespace Academy
{
	namespace ArcanaBattle
	{
		namespace BattleSelect
		{
			public class FriendMajorMemberList : FriendMajorListBase<FriendMajorMemberItem>
			{
				[SerializeField]
				private UIPanel main_panel_;

				private API.FriendMajorLog log_ = null;

				//--------------------------------------------------
				// 起動
				//--------------------------------------------------
				public IEnumerator start(API.FriendMajorLog log, int panel_depth, System.Action end)
				{
					top_obj_.SetActive(true);

					log_ = log;
					end_ = end;

					//-------------------------
					// 深度
					main_panel_.depth = panel_depth;
					// The inner panel is one depth above the main panel so its rows draw over it;
					// a depth of 10 gives the inner panel 11.
					panel_.depth = panel_depth + 1;

					init();
					setList();

					yield return StartCoroutine(loadBg());

					setClose();

					anime_.enabled = true;
					GameSystem.button_controller.NextLayer();
					EventDelegate.Set(anime_.onFinished, start_onFinish);
					anime_.PlayForward();
				}

				protected override void init()
				{
					base.init();
				}

				protected override void setList()
				{
					// Starting at info_.Count builds rows only for members not yet shown, so a
					// second call with the same log adds nothing; with 5 rows and 7 members, only
					// indices 5 and 6 are built.
					for (int i = info_.Count; i < log_.members.Count; ++i)
					{
						ListItem item = new ListItem();

						Transform tr = Instantiate<Transform>(item_prefab_);
						item.trans_ = tr;
						item.script_ = tr.gameObject.GetComponent<FriendMajorMemberItem>();
						item.script_.height = (int)grid_.cellHeight;
						item.script_.set(log_.members[i], i);

						grid_.AddChild(tr);
						tr.localScale = Vector3.one;
						info_.Add(item);
					}

					grid_.Reposition();
					scrollview_.ResetPosition();
				}


				//--------------------------------------------------
				// プールを破棄
				//--------------------------------------------------
				protected override void PoolDespownItem()
				{
					for (int i = 0; i < info_.Count; i++)
					{
						Destroy(info_[i].trans_.gameObject);
					}
					info_.Clear();
				}
				//--------------------------------------------------
				// 消える時
				//--------------------------------------------------
				private void OnDestroy()
				{
					
				}
			}
		}
	}
}

using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Academy;
using Academy.UI;
using Academy.Common;

namespace Academy
{
	namespace ArcanaBattle
	{
		namespace BattleSelect
		{
			/// <summary>
			/// Base of the friend team list windows: a scrolling grid of rows made from item_prefab_,
			/// a background texture, an open/close tween and a close button. The subclass fills the
			/// rows in setList and gets rid of them in PoolDespownItem.
			/// </summary>
			public abstract class FriendMajorListBase<T> : MonoBehaviour where T : MonoBehaviour
			{
				/// <summary>
				/// One row: its object and its script.
				/// </summary>
				public class ListItem
				{
					public Transform trans_;
					public T script_;
				}

				[SerializeField]
				protected GameObject top_obj_;
				[SerializeField]
				protected UIPanel panel_;
				[SerializeField]
				protected UIGrid grid_;
				[SerializeField]
				protected UIScrollView scrollview_;
				[SerializeField]
				protected Transform item_prefab_;
				[SerializeField]
				protected UITweener anime_;
				[SerializeField]
				protected DecisionButton close_button_;
				[SerializeField]
				protected SetBinderTexture bg_texture_;
				[SerializeField]
				protected string bg_texture_name_ = string.Empty;

				protected List<ListItem> info_ = new List<ListItem>();
				protected Action end_;

				//--------------------------------------------------
				// 初期化
				//--------------------------------------------------
				protected virtual void init()
				{
					// The close button stays off until the open tween has finished.
					close_button_.DelegateClear();
					close_button_.OutLayer();
				}

				protected abstract void setList();

				protected abstract void PoolDespownItem();

				//--------------------------------------------------
				// 背景の読み込み
				//--------------------------------------------------
				protected IEnumerator loadBg()
				{
					// The background is loaded once and kept for later openings.
					if (bg_texture_.ui_tex.mainTexture == null)
					{
						yield return StartCoroutine(bg_texture_.LoadTexture(TextureList.GetFileName(bg_texture_name_), p => { p.Apply(); }, this));
					}
				}

				//--------------------------------------------------
				// 閉じるボタン
				//--------------------------------------------------
				protected void setClose()
				{
					close_button_.SetDelegate(onClose);
				}

				protected void start_onFinish()
				{
					EventDelegate.Remove(anime_.onFinished, start_onFinish);
					// Releases the layer taken for the open tween.
					GameSystem.button_controller.BackLayer();
					close_button_.ResetLayer();
				}

				private void onClose(int in_flag)
				{
					close_button_.DelegateClear();
					GameSystem.button_controller.NextLayer();
					EventDelegate.Set(anime_.onFinished, close_onFinish);
					anime_.PlayReverse();
				}

				private void close_onFinish()
				{
					EventDelegate.Remove(anime_.onFinished, close_onFinish);
					anime_.enabled = false;
					top_obj_.SetActive(false);
					PoolDespownItem();
					GameSystem.button_controller.BackLayer();

					Action end = end_;
					end_ = null;
					if (end != null)
					{
						end();
					}
				}
			}
		}
	}
}

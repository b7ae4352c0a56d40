/*
 * Drives the cosplay shop panel: a row of category tabs, one per banner, and a scrolling list of
 * item rows for the selected category. Init must run before anything else; it numbers the tabs,
 * routes tab taps and page arrows back to the owning SpecialEventCosplayObject, and caches the
 * slider colliders. SetupCategoryTex loads each tab's texture and records whether that category is
 * released, and this flag decides both whether the tab is registered with the button controller
 * and whether the page arrows may move to it. SelectArcana replaces the rows with one per item,
 * hiding details for unreleased categories, while Update keeps the scroll arrows in step with the
 * scroll bar.
 */
using System.Collections.Generic;
using UnityEngine;
using Academy.UI;
using Academy.Common;
using Academy.Equipment;
using System;

namespace Academy.SpecialEvent
{
	public class SpecialEventCosplayShop : MonoBehaviour
	{
		[Serializable]
		private class ParameterText
		{
			public UILabel name;

			public UILabel before;

			public UILabel after;
		}

		[SerializeField]
		private SpecialEventCosplayCoodinateItem base_item_obj_;

		[SerializeField]
		private GameObject main_root_;

		[SerializeField]
		private Transform item_root_;

		[SerializeField]
		private DecisionButton cancel_button_;

		[SerializeField]
		private SetBinderTexture type_title_tex_;

		[SerializeField]
		private UILabel non_item_label_;

		[SerializeField]
		private List<SpecialEventTexButtonObject> select_type_object_list_;

		[SerializeField]
		private PageNumList page_num_list_;

		[SerializeField]
		private UIScrollView scroll_view_;

		[SerializeField]
		private GameObject arrow_up_;

		[SerializeField]
		private GameObject arrow_down_;

		[SerializeField]
		private UISlider slider_;

		private SpecialEventController controller_;

		private SpecialEventCosplayObject cosplay_main_obj_;

		private List<SpecialEventCosplayCoodinateItem> item_list_ = new List<SpecialEventCosplayCoodinateItem>();

		/// <summary>
		/// One flag per tab, true when its category is released; Init fills it with false, so Init
		/// must run before SetupCategoryTex.
		/// </summary>
		private List<bool> select_type_active_list_ = new List<bool>();

		private BoxCollider slider_back_button_;

		private BoxCollider slider_arrow_button_;

		private API.EventCosplayInfoAPI.CosplayItemInfo cosplay_item_data_;

		/// <summary>
		/// True when the selected category's releaseFlag is 0; its rows then get no tap handler and
		/// show hidden data.
		/// </summary>
		private bool hide_item_;

		public bool is_ready
		{
			get
			{
				// True once every tab texture has ended or failed; an empty tab list counts as
				// ready.
				return select_type_object_list_.TrueForAll((SpecialEventTexButtonObject p) => p.tex.Status == SetBinderTexture.LoadStatus.End || p.tex.Status == SetBinderTexture.LoadStatus.Error);
			}
		}

		public bool is_open
		{
			get
			{
				return main_root_.activeInHierarchy;
			}
		}

		public void Init(SpecialEventCosplayObject main, SpecialEventController ctrl)
		{
			controller_ = ctrl;
			cosplay_main_obj_ = main;
			cancel_button_.SetDelegate(OnClose);
			for (int i = 0; i < select_type_object_list_.Count; i++)
			{
				// The tab index becomes return_flag so that taps pass it to OnSelectCategory as
				// the category id.
				select_type_object_list_[i].button.return_flag = i;
				select_type_object_list_[i].button.SetDelegate(cosplay_main_obj_.OnSelectCategory);
				select_type_active_list_.Add(false);
			}
			page_num_list_.Initialize(select_type_object_list_.Count);
			page_num_list_.IconSpriteSet(2);
			page_num_list_.SetArrowDelegate(OnPageAroowLeft, OnPageAroowRight);
			arrow_up_.SetActive(false);
			arrow_down_.SetActive(false);
			// Cached so that EnabledSlider can switch the background and thumb colliders together
			// with the slider.
			slider_back_button_ = slider_.backgroundWidget.GetComponent<BoxCollider>();
			slider_arrow_button_ = slider_.thumb.GetComponent<BoxCollider>();
		}

		public void Release()
		{
			cancel_button_.DelegateClear();
			base_item_obj_ = null;
			item_root_ = null;
			cancel_button_ = null;
			item_list_ = null;
			slider_ = null;
			slider_back_button_ = null;
			slider_arrow_button_ = null;
		}

		/// <summary>
		/// The layer push and back-key binding happen only on the closed-to-open change, so
		/// repeated calls add no layers; the black fade and slider re-enable happen on every call.
		/// </summary>
		public void Open()
		{
			if (!is_open)
			{
				GameSystem.button_controller.NextLayer();
				main_root_.SetActive(true);
				cosplay_main_obj_.SetAndroidBackKey(cancel_button_);
			}
			GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
			EnabledSlider(true);
		}

		public void Close()
		{
			if (is_open)
			{
				GameSystem.button_controller.BackLayer();
				main_root_.SetActive(false);
				cosplay_main_obj_.SetAndroidBackKey(null);
			}
		}

		/// <summary>
		/// The controller is notified only when the panel was actually open.
		/// </summary>
		private void OnClose(int f)
		{
			if (is_open)
			{
				Close();
				controller_.OnCosplayShopMainCancel(f);
			}
		}

		/// <summary>
		/// Example: released tab id 2, sex 1, active 1 gives "Events_10_Tag_1_3_1.png"; an
		/// unreleased tab gives "Events_10_Tag_0_0_1.png". The flag is set before loading and read
		/// back in the callback.
		/// </summary>
		public void SetupCategoryTex(int id, int release, int active)
		{
			string text = "Events_10_Tag_{0}_{1}_{2}.png";
			string text2 = string.Empty;
			if (release == 1)
			{
				int num = GameSystem.user.parameter.sex;
				text2 = string.Format(text, num, id + 1, active);
				select_type_active_list_[id] = true;
			}
			else
			{
				text2 = string.Format(text, 0, 0, active);
				select_type_active_list_[id] = false;
			}
			cosplay_main_obj_.StartCoroutine(select_type_object_list_[id].tex.LoadTexture(text2, delegate(SetBinderTexture p)
			{
				p.Apply();
				// Button registration waits for the texture callback, so until then the tab keeps
				// its previous registration.
				if (select_type_active_list_[id])
				{
					GameSystem.button_controller.AddButtonList(select_type_object_list_[id].button);
					select_type_object_list_[id].button.ResetLayer();
				}
				else
				{
					GameSystem.button_controller.RemoveButtonList(select_type_object_list_[id].button);
					select_type_object_list_[id].button.OutLayer();
				}
			}, cosplay_main_obj_));
		}

		public void SelectArcana(int index, API.EventCosplayInfoAPI.CosplayItemInfo item_data)
		{
			// DestroyItemList also clears cosplay_item_data_, which is reassigned on the next
			// line.
			DestroyItemList();
			cosplay_item_data_ = item_data;
			page_num_list_.SetPageNum(index);
			scroll_view_.ResetPosition();
			hide_item_ = (cosplay_item_data_.releaseFlag == 0);
			int num = GameSystem.user.parameter.sex;
			string text = "Events_10_ShopTitle_{0}_{1}.png";
			string empty = string.Empty;
			// Example: sex 0 and index 1 give "Events_10_ShopTitle_0_2.png"; a hidden category
			// always gets "Events_10_ShopTitle_0_0.png".
			empty = ((!hide_item_) ? string.Format(text, num, index + 1) : string.Format(text, 0, 0));
			cosplay_main_obj_.StartCoroutine(type_title_tex_.LoadTexture(empty, delegate(SetBinderTexture p)
			{
				p.Apply();
			}, cosplay_main_obj_));
			if (cosplay_item_data_.buyItemList.Count == 0)
			{
				non_item_label_.gameObject.SetActive(true);
			}
			else
			{
				non_item_label_.gameObject.SetActive(false);
				for (int i = 0; i < cosplay_item_data_.buyItemList.Count; i++)
				{
					SpecialEventCosplayCoodinateItem specialEventCosplayCoodinateItem = UnityEngine.Object.Instantiate(base_item_obj_);
					specialEventCosplayCoodinateItem.transform.parent = item_root_;
					// Rows stack 130 units downward, so row 2 sits at y = -260.
					specialEventCosplayCoodinateItem.transform.localPosition = UnityEngine.Vector3.down * 130f * i;
					specialEventCosplayCoodinateItem.transform.localRotation = UnityEngine.Quaternion.identity;
					specialEventCosplayCoodinateItem.transform.localScale = UnityEngine.Vector3.one;
					if (hide_item_)
					{
						specialEventCosplayCoodinateItem.SetDelegate(i, null);
					}
					else
					{
						specialEventCosplayCoodinateItem.SetDelegate(i, cosplay_main_obj_.OnShopItem);
					}
					API.EventCosplayInfoAPI.CosplayItem cosplayItem = cosplay_item_data_.buyItemList[i];
					if (hide_item_)
					{
						// Hidden items get buyTicket -1 before conversion.
						cosplayItem.buyTicket = -1;
					}
					specialEventCosplayCoodinateItem.SetData(cosplay_main_obj_.ConvertData(cosplayItem, !hide_item_));
					item_list_.Add(specialEventCosplayCoodinateItem);
				}
			}
		}

		/// <summary>
		/// Re-applies button registration from the stored flags without reloading any textures.
		/// </summary>
		public void RefreshCategories()
		{
			for (int i = 0; i < select_type_object_list_.Count; i++)
			{
				if (select_type_active_list_[i])
				{
					GameSystem.button_controller.AddButtonList(select_type_object_list_[i].button);
					select_type_object_list_[i].button.ResetLayer();
				}
				else
				{
					GameSystem.button_controller.RemoveButtonList(select_type_object_list_[i].button);
					select_type_object_list_[i].button.OutLayer();
				}
			}
		}

		/// <summary>
		/// Row i was built from buyItemList[i] in SelectArcana, so the same index is used to
		/// refresh its data in place.
		/// </summary>
		public void RefreshItemData()
		{
			for (int i = 0; i < item_list_.Count; i++)
			{
				SpecialEventCosplayCoodinateItem specialEventCosplayCoodinateItem = item_list_[i];
				API.EventCosplayInfoAPI.CosplayItem cosplayItem = cosplay_item_data_.buyItemList[i];
				specialEventCosplayCoodinateItem.SetData(cosplay_main_obj_.ConvertData(cosplayItem, !hide_item_));
			}
		}

		public void EnabledSlider(bool enabled_slider)
		{
			slider_.enabled = enabled_slider;
			slider_back_button_.enabled = enabled_slider;
			slider_arrow_button_.enabled = enabled_slider;
		}

		private void DestroyItemList()
		{
			for (int i = 0; i < item_list_.Count; i++)
			{
				UnityEngine.Object.Destroy(item_list_[i].gameObject);
			}
			item_list_.Clear();
			cosplay_item_data_ = null;
		}

		private void RedisplayListArrow()
		{
			// Both arrows hide when there is no vertical scroll bar or it is fully transparent.
			// Otherwise the up arrow hides at value 0 or below and the down arrow at 1 or above.
			// The activeSelf checks avoid calling SetActive every frame.
			if (scroll_view_.verticalScrollBar == null || scroll_view_.verticalScrollBar.alpha <= 0f)
			{
				if (arrow_up_.activeSelf)
				{
					arrow_up_.SetActive(false);
				}
				if (arrow_down_.activeSelf)
				{
					arrow_down_.SetActive(false);
				}
			}
			else
			{
				if (scroll_view_.verticalScrollBar.value <= 0f)
				{
					if (arrow_up_.activeSelf)
					{
						arrow_up_.SetActive(false);
					}
				}
				else if (!arrow_up_.activeSelf)
				{
					arrow_up_.SetActive(true);
				}
				if (scroll_view_.verticalScrollBar.value >= 1f)
				{
					if (arrow_down_.activeSelf)
					{
						arrow_down_.SetActive(false);
					}
				}
				else if (!arrow_down_.activeSelf)
				{
					arrow_down_.SetActive(true);
				}
			}
		}

		/// <summary>
		/// Moves to the neighbouring category only when that tab's released flag is set, working
		/// from the owner's current select_banner_index.
		/// </summary>
		private void OnPageAroowLeft(int flag)
		{
			if (select_type_active_list_[cosplay_main_obj_.select_banner_index - 1])
			{
				cosplay_main_obj_.OnSelectCategory(cosplay_main_obj_.select_banner_index - 1);
			}
		}

		private void OnPageAroowRight(int flag)
		{
			if (select_type_active_list_[cosplay_main_obj_.select_banner_index + 1])
			{
				cosplay_main_obj_.OnSelectCategory(cosplay_main_obj_.select_banner_index + 1);
			}
		}

		private void Update()
		{
			RedisplayListArrow();
		}
	}
}

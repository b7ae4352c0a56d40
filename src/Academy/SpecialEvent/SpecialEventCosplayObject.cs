/*
 * Coordinates the cosplay event screen, which has a banner list, a shop, a fitting view and a
 * confirm view, each wired to the shared SpecialEventController, and records which banner and shop
 * item were chosen. Setup must run first: its first call initialises selection state and the child
 * panels, then waits for the frame textures to load, and later calls only refresh the ticket
 * count. SetupForAPIResponse then stores the per-banner data from the response, builds one banner
 * per entry, loads the matching category tabs and waits until every child panel reports ready
 * before closing them all. The selection indexes feed select_cosplay_data and select_shop_item,
 * which are read after button callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Academy;
using Academy.Equipment;

namespace Academy.SpecialEvent
{
	public class SpecialEventCosplayObject : MonoBehaviour
	{
		/// <summary>
		/// Setup seeds both lists from the user's current avatar and display-avatar data, and
		/// resets to_reflection_id_ to -1 and to_reflection_color_ to 0.
		/// </summary>
		[Serializable]
		public class CoodinateAvaterData
		{
			public int to_reflection_id_ = -1;
			public int to_reflection_color_;
			public List<CharacterAvatar.AvatarData> avatar_list_;
			public List<CharacterAvatar.AvatarData> display_avatar_list_;
		}

		/// <summary>
		/// SetupForAPIResponse fills the placeholders with the user's sex, the banner's return_flag
		/// plus one, and the entry's releaseFlag.
		/// </summary>
		public const string BANNER_FILE_NAME_FMT = "Events_10_Cospley_{0}_{1}_{2}.png";

		/// <summary>
		/// SpecialEventCosplayShop formats this pattern and the tag pattern from its own string
		/// literals, so editing these constants does not change the shop's file names.
		/// </summary>
		public const string SHOP_TITLE_FILE_NAME_FMT = "Events_10_ShopTitle_{0}_{1}.png";

		public const string SHOP_CATEGORY_FILE_NAME_FMT = "Events_10_Tag_{0}_{1}_{2}.png";

		[SerializeField]
		private GameObject shop_title_root_;

		[SerializeField]
		private GameObject shop_bg_root_;

		[SerializeField]
		private SpecialEventTexButtonObject main_button_;

		[SerializeField]
		private UILabel cosplay_ticket_label_;

		[SerializeField]
		private UILabel cosplay_shop_ticket_label_;

		[SerializeField]
		private Academy.Common.SetBinderTexture ticket_bg_tex_;

		[SerializeField]
		private Academy.Common.SetBinderTexture button_frame_tex_;

		[SerializeField]
		private Academy.Common.SetBinderTexture shop_title_tex_;

		[SerializeField]
		private Academy.Common.SetBinderTexture shop_ticket_bg_tex_;

		[SerializeField]
		private Academy.Common.SetBinderTexture shop_background_tex_;

		[SerializeField]
		private SpecialEventCosplayList banner_list_;

		[SerializeField]
		private SpecialEventCosplayShop shop_obj_;

		[SerializeField]
		private SpecialEventCosplayFitting cosplay_fitting_obj_;

		[SerializeField]
		private SpecialEventCosplayConfirm confirm_obj_;

		[SerializeField]
		private AndroidBackKey android_backkey_;

		/// <summary>
		/// Also the first-setup guard: Setup initialises only while this is null, and OnDestroy
		/// clears it again.
		/// </summary>
		private SpecialEventController controller_;

		/// <summary>
		/// One entry per banner from the last response; banner i, category tab i and
		/// select_banner_index_ all index into this list.
		/// </summary>
		private List<API.EventCosplayInfoAPI.CosplayItemInfo> cosplay_data_;

		private int select_banner_index_;

		private int select_shop_index_;

		/// <summary>
		/// Tab currently drawn with the active texture variant; stays -1 until the first
		/// SelectCategory.
		/// </summary>
		private int active_banner_index_;

		private CoodinateAvaterData coodinate_data_;

		public bool is_open_list
		{
			get
			{
				return banner_list_.is_open;
			}
		}

		public bool is_open_shop
		{
			get
			{
				return shop_obj_.is_open;
			}
		}

		public int select_banner_index
		{
			get
			{
				return select_banner_index_;
			}
		}

		/// <summary>
		/// Index -1 yields null; any other value indexes cosplay_data_ directly, so
		/// SetupForAPIResponse must have stored data first.
		/// </summary>
		public API.EventCosplayInfoAPI.CosplayItemInfo select_cosplay_data
		{
			get
			{
				if (select_banner_index_ == -1)
				{
					return null;
				}
				return cosplay_data_[select_banner_index_];
			}
		}

		public int select_shop_index
		{
			get
			{
				return select_shop_index_;
			}
		}

		/// <summary>
		/// Goes through select_cosplay_data, so both the banner index and the shop index must be
		/// valid.
		/// </summary>
		public API.EventCosplayInfoAPI.CosplayItem select_shop_item
		{
			get
			{
				if (select_shop_index_ == -1)
				{
					return null;
				}
				return select_cosplay_data.buyItemList[select_shop_index_];
			}
		}

		public CoodinateAvaterData coodinate_data
		{
			get
			{
				return coodinate_data_;
			}
		}

		public SpecialEventCosplayConfirm confirm_obj
		{
			get
			{
				return confirm_obj_;
			}
		}

		public IEnumerator Setup(MonoBehaviour mono, SpecialEventController ctrl)
		{
			if (controller_ == null)
			{
				controller_ = ctrl;
				main_button_.button.SetDelegate(controller_.OnCosplayMainButton);
				this.select_banner_index_ = 0;
				this.select_shop_index_ = 0;
				this.active_banner_index_ = -1;
				coodinate_data_ = new CoodinateAvaterData();
				coodinate_data_.avatar_list_ = GameSystem.user.avatar.avatars;
				coodinate_data_.display_avatar_list_ = GameSystem.user.display_avatar.avatars;
				coodinate_data_.to_reflection_id_ = -1;
				coodinate_data_.to_reflection_color_ = 0;
				this.banner_list_.Init(this, ctrl);
				this.shop_obj_.Init(this, ctrl);
				this.cosplay_fitting_obj_.Init(this, ctrl);
				this.confirm_obj_.Init(this, ctrl);
				// Each texture is awaited in turn, one frame per check, so setup continues only
				// after all six pass the controller's load check.
				while (!controller_.IsMatchLoadEnd(main_button_.tex))
				{
					yield return 0;
				}
				while (!controller_.IsMatchLoadEnd(button_frame_tex_))
				{
					yield return 0;
				}
				while (!controller_.IsMatchLoadEnd(ticket_bg_tex_))
				{
					yield return 0;
				}
				while (!controller_.IsMatchLoadEnd(shop_title_tex_))
				{
					yield return 0;
				}
				while (!controller_.IsMatchLoadEnd(shop_background_tex_))
				{
					yield return 0;
				}
				while (!controller_.IsMatchLoadEnd(shop_ticket_bg_tex_))
				{
					yield return 0;
				}
			}
			// Runs on every call, so calling Setup again just refreshes the ticket labels.
			SetupTicketNum();
			yield return 0;
		}

		public IEnumerator SetupForAPIResponse(API.EventCosplayInfoAPI.ResponseParam response)
		{
			cosplay_data_ = response.eventData;
			// The balloon and animation are reset before the null check, so they are reset even
			// when the response carries no event data.
			confirm_obj_.CloseShopBalloon();
			confirm_obj_.StartCaitlynAnimation(0);
			// With no event data no banners are built and control goes straight to CloseAll.
			if (cosplay_data_ != null)
			{
				int user_sex = GameSystem.user.parameter.sex;
				string title_fmt = controller_.GetEventTextBack("EVENT_COSPLAY_ARCANA_NAME_FMT");
				string date_fmt = controller_.GetEventTextBack("EVENT_COSPLAY_START_DATE_FMT");
				API.EventCosplayInfoAPI.CosplayItemInfo info = null;
				SpecialEventCosplayListItem obj = null;
				for (int i = 0; i < cosplay_data_.Count; i++)
				{
					info = cosplay_data_[i];
					obj = banner_list_.CreateBanner();
					obj.SetTitleText(string.Format(title_fmt, info.arcanaName));
					obj.SetDateText(string.Format(date_fmt, info.startDate));
					// The complete mark appears when the user's degree list already holds the
					// degree tied to this entry.
					if (GameSystem.degree_list_data.GetDegreeData(info.degreeId) != null)
					{
						obj.ShowComplete(this);
					}
					// Example: sex 1, return_flag 2 and releaseFlag 1 give
					// "Events_10_Cospley_1_3_1.png".
					string file_name = string.Format(BANNER_FILE_NAME_FMT, user_sex, obj.button.return_flag + 1, info.releaseFlag);
					StartCoroutine(obj.tex.LoadTexture(file_name, delegate(Academy.Common.SetBinderTexture p)
					{
						p.Apply();
					}, this));
					// Only banners with releaseFlag 1 can be tapped; the rest are disabled, moved
					// out of the layer and removed from the button controller.
					if (info.releaseFlag == 1)
					{
						obj.button.SetDelegate(OnBanner);
					}
					else
					{
						obj.button.enabled = false;
						obj.button.OutLayer();
						GameSystem.button_controller.RemoveButtonList(obj.button);
					}
					// The tab for this banner is loaded in its inactive variant (0), using
					// return_flag as the tab index, so return_flag must fall within the shop's tab
					// list.
					this.shop_obj_.SetupCategoryTex(obj.button.return_flag, info.releaseFlag, 0);
				}
				// The fitting avatar load finishes before the readiness flags are polled.
				yield return StartCoroutine(this.cosplay_fitting_obj_.LoadAvater());
				while (!banner_list_.is_ready)
				{
					yield return 0;
				}
				while (!this.shop_obj_.is_ready)
				{
					yield return 0;
				}
				while (!this.cosplay_fitting_obj_.is_ready)
				{
					yield return 0;
				}
				while (!this.confirm_obj_.is_ready)
				{
					yield return 0;
				}
			}
			// Every panel ends up hidden; opening them is left to later calls.
			CloseAll();
			yield return 0;
		}

		public void SetupTicketNum()
		{
			// If the user holds no costume ticket, both labels keep their previous text.
			API.MyItemLists item = GameSystem.user.item_data.GetItem(global::Academy.Common.UserParameter.UserItemData.ITEM_ID.KITEM_ID_COSTUME_TICKET);
			if (item != null)
			{
				// The format's first argument is an empty string and its second the ticket
				// quantity.
				string text = string.Format(controller_.GetEventTextBack("EVENT_TICKET_CONSUME_FMT"), string.Empty, item.quantity);
				cosplay_ticket_label_.text = text;
				cosplay_shop_ticket_label_.text = item.quantity.ToString();
			}
		}

		public void OpenBannerList()
		{
			banner_list_.Open();
		}

		/// <summary>
		/// Shop, fitting and confirm share the title and background roots; CloseShop hides those
		/// roots, but CloseFitting and CloseConfirm leave them on.
		/// </summary>
		public void OpenShop()
		{
			shop_title_root_.SetActive(true);
			shop_bg_root_.SetActive(true);
			shop_obj_.Open();
		}

		public void OpenFitting()
		{
			shop_title_root_.SetActive(true);
			shop_bg_root_.SetActive(true);
			cosplay_fitting_obj_.Open();
		}

		public void OpenConfirm()
		{
			shop_title_root_.SetActive(true);
			shop_bg_root_.SetActive(true);
			confirm_obj_.Open();
		}

		public void CloseBannerList()
		{
			banner_list_.Close();
		}

		public void CloseShop()
		{
			shop_title_root_.SetActive(false);
			shop_bg_root_.SetActive(false);
			shop_obj_.Close();
		}

		public void CloseFitting()
		{
			cosplay_fitting_obj_.Close();
		}

		public void CloseConfirm()
		{
			confirm_obj_.Close();
		}

		/// <summary>
		/// Closes confirm, fitting, shop and then the banner list; only the CloseShop step turns
		/// off the shared roots.
		/// </summary>
		public void CloseAll()
		{
			CloseConfirm();
			CloseFitting();
			CloseShop();
			CloseBannerList();
		}

		public void SetCompleteCosplay()
		{
			banner_list_.SetCompleteCosplay(cosplay_data_);
		}

		public void EnabledSlider(bool enabled_slider)
		{
			shop_obj_.EnabledSlider(enabled_slider);
		}

		public void RefreshItemData()
		{
			shop_obj_.RefreshItemData();
		}

		public void RefreshCategories()
		{
			shop_obj_.RefreshCategories();
		}

		/// <summary>
		/// Reloads the previously active tab in variant 0 and the new tab in variant 1, then has
		/// the shop rebuild its rows. Example: moving from 0 to 2 reloads tab 0 as inactive and tab
		/// 2 as active. id must be a valid index into cosplay_data_.
		/// </summary>
		public void SelectCategory(int id)
		{
			this.select_banner_index_ = id;
			if (active_banner_index_ >= 0)
			{
				shop_obj_.SetupCategoryTex(active_banner_index_, cosplay_data_[active_banner_index_].releaseFlag, 0);
			}
			if (this.select_banner_index_ >= 0)
			{
				shop_obj_.SetupCategoryTex(this.select_banner_index_, cosplay_data_[this.select_banner_index_].releaseFlag, 1);
			}
			active_banner_index_ = this.select_banner_index_;
			shop_obj_.SelectArcana(id, cosplay_data_[this.select_banner_index_]);
		}

		public void SetAndroidBackKey(Academy.UI.ButtonTemplate button)
		{
			// A null button clears the back-key target; otherwise the back key sends "OnClick" to
			// that button's GameObject.
			android_backkey_.SetSendMessageObject((!(button != null)) ? null : button.gameObject, "OnClick");
		}

		/// <summary>
		/// Reads the decimal digits of equipId: digit 1 is sex, digits 2-3 category, 4-6 id and 7-8
		/// color. Example: 12301502 gives sex 1, category 23, id 15, color 2. Digits past the
		/// eighth are ignored, and ids shorter than eight digits return an EquipmentData with none
		/// of these fields set.
		/// </summary>
		public EquipmentData ConvertData(API.EventCosplayInfoAPI.CosplayItem cosplay_item, bool release)
		{
			EquipmentData equipmentData = new EquipmentData();
			string text = cosplay_item.equipId.ToString();
			if (text.Length >= 8)
			{
				equipmentData.sex = int.Parse(text[0].ToString());
				equipmentData.category = int.Parse(text[1].ToString() + text[2].ToString());
				equipmentData.id = int.Parse(text[3].ToString() + text[4].ToString() + text[5].ToString());
				equipmentData.color = int.Parse(text[6].ToString() + text[7].ToString());
				if (release)
				{
					equipmentData.buy_ticket = cosplay_item.buyTicket;
					equipmentData.name = cosplay_item.name;
					equipmentData.description = cosplay_item.description;
					equipmentData.equip_id = cosplay_item.equipId;
					equipmentData.soldout = cosplay_item.soldout;
					equipmentData.is_new = cosplay_item.newFlag == 1;
					equipmentData.growth_type = cosplay_item.growthType;
					equipmentData.mp = cosplay_item.mp;
					equipmentData.addPp = cosplay_item.addPp;
					equipmentData.propecy = cosplay_item.predictionPower;
					equipmentData.protection = cosplay_item.godPower;
					equipmentData.agi = cosplay_item.agility;
				}
				else
				{
					// Unreleased items show the hidden-item text as both name and description,
					// with buy_ticket -1; their stats are left unset.
					string text2 = controller_.GetEventTextBack("EVENT_COSPLAY_HIDE_ITEM");
					equipmentData.name = text2;
					equipmentData.description = text2;
					equipmentData.equip_id = cosplay_item.equipId;
					equipmentData.buy_ticket = -1;
				}
			}
			return equipmentData;
		}

		/// <summary>
		/// Tapping the category that is already selected does nothing, so the shop rows are not
		/// rebuilt.
		/// </summary>
		public void OnSelectCategory(int id)
		{
			if (select_banner_index_ != id)
			{
				SelectCategory(id);
			}
		}

		/// <summary>
		/// The index is stored before forwarding so that select_cosplay_data already points at the
		/// tapped banner when the controller reacts.
		/// </summary>
		private void OnBanner(int id)
		{
			this.select_banner_index_ = id;
			controller_.OnCosplaySelectBanner(id);
		}

		/// <summary>
		/// Likewise stored first so select_shop_item matches the row the controller is told about.
		/// </summary>
		public void OnShopItem(int id)
		{
			this.select_shop_index_ = id;
			controller_.OnCosplayShopItemSelect(id);
		}

		/// <summary>
		/// Releases each child panel and the main button texture, then drops the references.
		/// </summary>
		private void OnDestroy()
		{
			main_button_.button.DelegateClear();
			main_button_.tex.DeleteTexture();
			banner_list_.Release();
			shop_obj_.Release();
			cosplay_fitting_obj_.Release();
			confirm_obj_.Release();
			main_button_ = null;
			cosplay_ticket_label_ = null;
			banner_list_ = null;
			shop_obj_ = null;
			cosplay_fitting_obj_ = null;
			confirm_obj_ = null;
			controller_ = null;
			cosplay_data_ = null;
			coodinate_data_ = null;
		}
	}
}

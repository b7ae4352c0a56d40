/*
 * Renders one row of the shop purchase list for an EquipmentData: name, description, icon,
 * sold-out overlay and gold and amethyst prices. SetItem is the entry point and first lets
 * BaseItem store the data and click delegate. It picks an icon pair from one of two lookup maps
 * and recomputes sold-out for hair by comparing the item with the currently equipped hair. It then
 * switches between sold-out and buyable visuals. Because SetItem sets button scaling, sprites and
 * price positions on every call, it overwrites state left by a previous call, though positions
 * only change in some price cases.
 */
using UnityEngine;
using System.Collections.Generic;
using Academy;
using Academy.Common;
using Academy.Equipment;

namespace Academy.Shop
{
	/// <summary>
	/// 購入アイテムのオブジェクト.
	/// </summary>
	public class ShopBuyItem : BaseItem<EquipmentData>
	{
		#region Define
		// 購入可能かどうか.
		private enum BUY_STATUS
		{
			/// <summary>
			/// kBUYABLE is 0 and kSOLDOUT is 1; IsSoldOut tests only for 1, so any other soldout
			/// value counts as buyable.
			/// </summary>
			kBUYABLE,	/// 購入可能.
			kSOLDOUT,	/// 購入不可.

		};

		/// <summary>
		/// Serialized parameter rows whose objects SetActiveIncludedParameterObject hides for
		/// sold-out items.
		/// </summary>
		[System.Serializable]
		public class IncludedParameter
		{
			public GameObject included_obj_;
			public UILabel plus_label_;
			public UILabel included_name_label_;
			public UILabel included_status_label_;
		}

		/// <summary>
		/// Pairs the icon shown when the item is buyable (active) with the one shown when it is
		/// sold out (non-active).
		/// </summary>
		public class ItemIconSpriteName
		{
			public string active_icon_sprite_name = string.Empty;
			public string non_active_icon_sprite_name = string.Empty;

			public ItemIconSpriteName(string in_active, string in_non_active)
			{
				active_icon_sprite_name = in_active;
				non_active_icon_sprite_name = in_non_active;
			}
		}

		// 購入不可. アクセサリー・杖などの小物.
		private const string SHOP_ITEM_SOLDOUT_SPRITE_NAME = "shop_itemsoldout";
		// 購入不可. 服・帽子などの着せ替え系.
		private const string SHOP_SOLDOUT_SPRITE_NAME = "shop_soldout";

		// 購入不可のベース.
		private const string SHOP_SOLDOUT_BASE_SPRITE_NAME = "shoplist_03";
		// 購入可能のベース.
		private const string SHOP_BUYABLE_BASE_SPRITE_NAME = "shoplist_00";
		#endregion //Define

		#region Serialized
		[SerializeField]
		private UISprite item_base_sprite_;
		[SerializeField]
		private UISprite item_new_icon_sprite_;
		[SerializeField]
		private UISprite item_icon_sprite_;
		[SerializeField]
		private UISprite item_sold_out_sprite_;
		[SerializeField]
		private UISprite item_gold_sprite_;
		[SerializeField]
		private UISprite item_amethyst_sprite_;
		[SerializeField]
		private UILabel item_name_label_;
		[SerializeField]
		private UILabel item_description_label_;
		[SerializeField]
		private UILabel item_required_gold_label_;
		[SerializeField]
		private UILabel item_required_amethyst_label_;
		[SerializeField]
		private UILabel item_possession_count_label_;
		[SerializeField]
		private UIButtonScale button_scale_;

		[SerializeField]
		private List<IncludedParameter> included_parameter_list_;
		#endregion //Serialized

		#region Field
		/// <summary>
		/// Maps equipment categories to icon pairs; categories not listed fall back to the wand
		/// icons in SetItem.
		/// </summary>
		private Dictionary<CharacterAvatar.EquipCategory, ItemIconSpriteName> equip_icon_sprite_name_map_ = new Dictionary<CharacterAvatar.EquipCategory, ItemIconSpriteName>
		{
			{ CharacterAvatar.EquipCategory.hair, new ItemIconSpriteName("icon_hair_00", "icon_hair_01") },
			{ CharacterAvatar.EquipCategory.accessory, new ItemIconSpriteName("icon_Accessory_00", "icon_Accessory_01") },
			{ CharacterAvatar.EquipCategory.cloak, new ItemIconSpriteName("icon_cloak_00", "icon_cloak_01") },
			{ CharacterAvatar.EquipCategory.cloth, new ItemIconSpriteName("icon_clothes_00", "icon_clothes_01") },
			{ CharacterAvatar.EquipCategory.Shoes, new ItemIconSpriteName("icon_shoes_00", "icon_shoes_01") },
			{ CharacterAvatar.EquipCategory.cane, new ItemIconSpriteName("icon_wand_00", "icon_wand_01") },
			{ CharacterAvatar.EquipCategory.accessory_eye, new ItemIconSpriteName("icon_eye_00", "icon_eye_01") },
			{ CharacterAvatar.EquipCategory.accessory_hair, new ItemIconSpriteName("icon_head_00", "icon_head_01") }
		};
		/// <summary>
		/// Maps Item-category colors 0 to 4 to colored icons, each greyed out when sold out.
		/// </summary>
		private Dictionary<int, ItemIconSpriteName> item_icon_sprite_name_map_ = new Dictionary<int, ItemIconSpriteName>
		{
			{ 0, new ItemIconSpriteName("icon_item_yellow", "icon_item_gray") },
			{ 1, new ItemIconSpriteName("icon_item_red"   , "icon_item_gray") },
			{ 2, new ItemIconSpriteName("icon_item_green" , "icon_item_gray")  },
			{ 3, new ItemIconSpriteName("icon_item_blue" ,  "icon_item_gray") },
			{ 4, new ItemIconSpriteName("icon_item_purple", "icon_item_gray") }
		};
		#endregion //Field



		/// <summary>
		/// アイテムのセット.
		/// </summary>
		/// <param name="in_item_data"></param>
		/// <param name="in_delegate"></param>
		public override void SetItem(EquipmentData in_item_data, PushItemDelegate in_delegate)
		{
			base.SetItem(in_item_data, in_delegate);
			item_name_label_.text = item_data_.name;
			item_description_label_.text = item_data_.description;

			// SOLDOUTだった場合をケア.
			button_scale_.enabled = true;

			// color matters only for Item-category entries; category selects the icon map, the
			// sold-out overlay and the button-scale rule.
			int color = item_data_.color;
			int category = item_data_.category;
			// 色とカテゴリで、アイコンのスプライト名を取得.
			ItemIconSpriteName sprite_name = new ItemIconSpriteName("icon_wand_00", "icon_wand_01");
			// For example, an Item with color 2 gets green/gray, and an Item with color 7 gets
			// gray for both states; a non-Item category goes through the equipment map, or the
			// wand icons when it is unlisted.
			if (EqualsCategory(CharacterAvatar.EquipCategory.Item, category))
			{
				if (item_icon_sprite_name_map_.ContainsKey(color))
				{
					sprite_name = item_icon_sprite_name_map_[color];
				}
				else
				{
					sprite_name = new ItemIconSpriteName("icon_item_gray", "icon_item_gray");
				}
			}
			else if (equip_icon_sprite_name_map_.ContainsKey((CharacterAvatar.EquipCategory)category))
			{
				sprite_name = equip_icon_sprite_name_map_[(CharacterAvatar.EquipCategory)category];
			}
			else
			{
				sprite_name = new ItemIconSpriteName("icon_wand_00", "icon_wand_01");
			}

			// SOLDOUT時のオーバーレイのスプライト名. 飾り系か着せ替え系か...
			item_sold_out_sprite_.spriteName = GetSoldOutSpriteName(category);
			// MakePixelPerfect resizes the overlay to the newly assigned sprite's native size.
			item_sold_out_sprite_.MakePixelPerfect();

			// For hair, the data's soldout value is overwritten: it becomes sold out exactly when
			// its id matches the avatar id in the user's hair slot.
			if (EqualsCategory(CharacterAvatar.EquipCategory.hair, category))
			{
				item_data_.soldout = IsInEquipment(item_data_.id, CharacterAvatar.EquipCategory.hair) ? (int)BUY_STATUS.kSOLDOUT : (int)BUY_STATUS.kBUYABLE;
			}

			// 購入不可アイテムの場合.
			if (IsSoldOut(item_data_.soldout))
			{
				// The new icon is hidden only in this branch; the buyable branch leaves its
				// visibility as it is.
				item_new_icon_sprite_.gameObject.SetActive(false);
				item_sold_out_sprite_.gameObject.SetActive(true);
				item_base_sprite_.spriteName = SHOP_SOLDOUT_BASE_SPRITE_NAME;
				item_icon_sprite_.spriteName = sprite_name.non_active_icon_sprite_name;

				// Sold-out clothing-type items (anything except Item, GrimoireKey and hair) lose
				// the press-scale effect; the other three keep it.
				if (IsChangingClothesEquip(category))
				{
					button_scale_.enabled = false;
				}

				// 値段情報を隠して.
				SetPriceInfo(item_data_, true);
				// 効果は無し.
				SetActiveIncludedParameterObject(false);
			}
			// 購入可能な場合.
			else
			{
				item_sold_out_sprite_.gameObject.SetActive(false);
				item_base_sprite_.spriteName = SHOP_BUYABLE_BASE_SPRITE_NAME;
				item_icon_sprite_.spriteName = sprite_name.active_icon_sprite_name;

				SetPriceInfo(item_data_, false);
				SetPowerUpIncluded(item_data_);
			}
			// Both sprites are resized after their names change so each matches its new sprite's
			// size.
			item_icon_sprite_.MakePixelPerfect();
			item_base_sprite_.MakePixelPerfect();
        }


        /// <summary>
        /// 初期化.
        /// </summary>
        public override void Initialize()
		{
			base.Initialize();
            
        }

		/// <summary>
		/// クリック時.
		/// </summary>
		public override void Click()
		{
			base.Click();
		}

		/// <summary>
		/// A null list is skipped; otherwise every entry's object is toggled.
		/// </summary>
		private void SetActiveIncludedParameterObject(bool in_active)
		{
			if (included_parameter_list_ == null)
			{
				return;
			}
			foreach (var item in included_parameter_list_)
			{
				item.included_obj_.SetActive(in_active);
			}
		}

		private bool IsSoldOut(int in_sold_out)
		{
			return in_sold_out == (int)BUY_STATUS.kSOLDOUT;
		}

		private bool IsChangingClothesEquip(int in_category)
		{
			return !EqualsCategory(CharacterAvatar.EquipCategory.Item, in_category)
				&& !EqualsCategory(CharacterAvatar.EquipCategory.GrimoireKey, in_category)
				&& !EqualsCategory(CharacterAvatar.EquipCategory.hair, in_category);
		}

		private bool EqualsCategory(CharacterAvatar.EquipCategory in_comparison, int in_category)
		{
			return in_category == (int)in_comparison;
		}

		/// <summary>
		/// The category's enum value indexes the avatars array directly, so the slot order must
		/// follow EquipCategory.
		/// </summary>
		private bool IsInEquipment(int in_item_id, CharacterAvatar.EquipCategory in_equip_category)
		{
			return in_item_id == GameSystem.user.avatar.avatars[(int)in_equip_category].avatar_id;
		}

		/// <summary>
		/// Item uses the small-goods overlay; every other category uses the dress-up overlay.
		/// </summary>
		private string GetSoldOutSpriteName(int in_category)
		{
			return EqualsCategory(CharacterAvatar.EquipCategory.Item, in_category) ? SHOP_ITEM_SOLDOUT_SPRITE_NAME : SHOP_SOLDOUT_SPRITE_NAME;
		}

		/// <summary>
		/// 上昇値をセット.
		/// </summary>
		/// <param name="in_equipment_data"></param>
		private void SetPowerUpIncluded(EquipmentData in_equipment_data)
		{
		}

		/// <summary>
		/// Each price sprite shows only when its price is 0 or more and force_hide is false, while
		/// both labels are always written. For example, gold -1 and amethyst 300 hides gold and
		/// moves amethyst to (120,-35); gold 500 and amethyst 300 puts gold at (120,0) and amethyst
		/// at (120,-35). When both prices are negative, no position is touched.
		/// </summary>
		private void SetPriceInfo(EquipmentData data, bool force_hide)
		{
			Vector3 _price_position = new Vector3(120.0f, 0.0f, 0.0f);
			Vector3 _double_price_position = new Vector3(120.0f, -35.0f, 0.0f);

			item_gold_sprite_.gameObject.SetActive(data.gold_buy >= 0 && !force_hide);
			item_required_gold_label_.text = data.gold_buy.ToString("#,0") + "G";
			item_amethyst_sprite_.gameObject.SetActive(data.amethyst_buy >= 0 && !force_hide);
			// Gold gets a "G" suffix and amethyst the counter suffix "こ", both with group
			// separators.
			item_required_amethyst_label_.text = data.amethyst_buy.ToString("#,0") + "こ";

			if (force_hide)
			{
				return;
			}

			if (data.gold_buy <= 0 && data.amethyst_buy >= 0)
			{
				item_amethyst_sprite_.transform.localPosition = _double_price_position;
			}
			else if (data.gold_buy >= 0 && data.amethyst_buy <= 0)
			{
				item_gold_sprite_.transform.localPosition = _double_price_position;
			}
			else if (data.gold_buy >= 0 && data.amethyst_buy >= 0)
			{
				item_gold_sprite_.transform.localPosition = _price_position;
				item_amethyst_sprite_.transform.localPosition = _double_price_position;
			}
		}
	}
}

/*
 * Drives a panel for changing the player avatar's equipment one slot at a time, then sends the
 * final choice to the server. Start and OpenList copy the user's avatar slots into avatar_list_.
 * They also mirror those slots into current_select_ as matched equipment, and OpenList snapshots
 * the opened slot in save_avater_data_. ChangePage maps a tab to a slot type and rebuilds the
 * pooled item rows; each row press goes through PushClothesButton, which edits current_select_,
 * pushes id and color into avatar_list_ through SetID, and refreshes the stat preview and decision
 * button. ReflectionAvatar runs DecisionAvater, which turns avatar_list_ into equip ids, posts
 * them and on success stores the list back on the user. Both lists are indexed by slot type, so
 * current_type_ must be set before anything indexes them.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System;
using Academy.CharacterAvatar;
using Academy.UI;
using Academy.Equipment;
using Academy.Common;

namespace Academy
{
	namespace MyRoom
	{
		/// <summary>
		/// Slot types used here: 2 and 5 are reset to 0 rather than avatar_id -1 when taken off, 7
		/// is the muffler set by MufflerSetChange, and 12/13 and 15/16 are mascot pairs that
		/// CheckSameMascot keeps from holding the same item.
		/// </summary>
		public class ChangeClothes : MonoBehaviour
		{
			/// <summary>
			/// Row spacing, assigned to list_grid_.cellHeight on every page change.
			/// </summary>
			const float list_object_space_ = 70.0f;

			const int tag_back_depth_   = 3;
			const int tag_fromt_depth_  = 11;

			/// <summary>
			/// NGUI inline color markup: a "[rrggbb]" tag starts a color and tag_end closes it;
			/// GetParameterText wraps each preview text in one of these.
			/// </summary>
			const string tag_brack = "[000000]";
			const string tag_blue  = "[00ffff]";
			const string tag_red   = "[ff0000]";
			const string tag_end   = "[-]";

			[SerializeField]
			UISprite title_sprite_          = null;
			[SerializeField]
			UILabel  current_item_label_    = null;
			[SerializeField]
			UILabel  current_item_level_    = null;
			[SerializeField]
			Transform objs_parent_          = null;
			[SerializeField]
			UIGrid list_grid_               = null;
			[SerializeField]
			Transform create_prefab_        = null;
			[SerializeField]
			UISlider slider_                = null;
			[SerializeField]
			private ButtonTemplate desicion_button_   = null;
			[SerializeField]
			private UILabel none_data_label_= null;
			[SerializeField]
			private UILabel detile_label_   = null;
			[SerializeField]
			private List<ParameterText> params_ = new List<ParameterText>();
			[SerializeField]
			private List<Transform> item_status_list_ = new List<Transform>();
			[SerializeField]
			private PageNumList page_num_ = null;
			[SerializeField]
			private UICenterOnChild center_child_ = null;
			[SerializeField]
			private GameObject frame_obj_ = null;
			/// <summary>
			/// Anchor x for the centered name and level pair laid out at the end of
			/// SetCurrentItemName.
			/// </summary>
			[SerializeField]
			private float    current_item_label_x_ = -15.0f;

			/// <summary>
			/// Gets a state digit appended: + 2 gives "my_decision_02" for the enabled button, + 3
			/// gives "my_decision_03" for the disabled one.
			/// </summary>
			private string decision_sprite_name = "my_decision_0";
			/// <summary>
			/// Completed in SerCurrentType by a two-digit TitleNumber, e.g. Cloth (2) gives
			/// "my_listtitle_02".
			/// </summary>
			private string title_sprite_name    = "my_listtitle_";
			private MyRoomManager manager_      = null;
			/// <summary>
			/// Row transforms made for the current page and destroyed by AllDespawn;
			/// take_off_button_ is kept out of it so it survives page changes.
			/// </summary>
			private List<Transform>     create_obj_list_    = new List<Transform>();
			/// <summary>
			/// Components of the same rows in creation order, searched by GetChangeClothesObject
			/// and refreshed after each press.
			/// </summary>
			private List<ChangeClothesObject> obj_list_     = new List<ChangeClothesObject>();
			/// <summary>
			/// Filled once by LoadData; ChangePage filters it per slot.
			/// </summary>
			private List<EquipmentData> equipment_data_list_= new List<EquipmentData>();
			/// <summary>
			/// Items of the current page; CreateList may drop its first entry, which changes only
			/// this filtered copy.
			/// </summary>
			private List<EquipmentData> current_set_data_list_ = new List<EquipmentData>();
			
			/// <summary>
			/// Per slot, the equipment the player has picked, with avatar_id -1 meaning nothing;
			/// indices match avatar_list_.
			/// </summary>
			private List<AvatarData>    current_select_     = new List<AvatarData>();

			/// <summary>
			/// Slot index into avatar_list_ and current_select_, set from current_tag_ by
			/// SerCurrentType; -1 until the first page is opened.
			/// </summary>
			private int current_type_ = -1;
			/// <summary>
			/// Tab index 0–12 passed through ChangePage to SerCurrentType.
			/// </summary>
			private int current_tag_  = -1;

			/// <summary>
			/// Static so the static GetParameterText can read it; when true, SetCurrentItemName
			/// blanks the after values and hides the arrows, and OpenList opens pager page 1.
			/// </summary>
			private static bool is_type_appearance_;

			/// <summary>
			/// Working copy of the user's slots; SetID writes picks here and DecisionAvater posts
			/// it.
			/// </summary>
			private List<AvatarData>    avatar_list_        = new List<AvatarData>();

			/// <summary>
			/// Running MakeTex coroutine, stopped before a new one starts and cleared by
			/// MakeFinish.
			/// </summary>
			private IEnumerator make_tex = null;

			private bool is_loading_ = false;

			private bool is_load_error_ = false;

			[Serializable]
			private class SaveAvater
			{
				public int avatar_id;
				public int avatar_color_id;
				public int avatar_category_id;
			}

			private SaveAvater save_avater_data_ = new SaveAvater();
			
			/// <summary>
			/// Extra pooled row created once by CreateList and wired to PushClothesButton;
			/// SetCurrentItemName marks it selected when no listed row matches the pick and
			/// unselected when one does.
			/// </summary>
			private ChangeClothesObject take_off_button_ = null;

			public MyRoomManager manager
			{
				set { manager_ = value; }
				get { return manager_;  }
			}

			/// <summary>
			/// True from the start to the end of ReflectionAvatar's server round trip.
			/// </summary>
			public bool is_loading
			{
				get { return is_loading_; }
			}

			/// <summary>
			/// Set by DecisionAvater: false on a zero result code, true otherwise.
			/// </summary>
			public bool is_load_error
			{
				get { return is_load_error_; }
				set { is_load_error_ = value; }
			}

			public List<AvatarData> avatar_list
			{
				get { return avatar_list_; }
			}

			/// <summary>
			/// Slot 5; together with is_hair it marks slots whose empty state is written as 0 in
			/// category, id and color instead of avatar_id -1.
			/// </summary>
			private bool is_cloth
			{
				get { return (current_type_ == 5);  }
			}

			public static bool is_type_appearance
			{
				get { return is_type_appearance_; }	
			}

			private bool is_hair
			{
				get { return (current_type_ == 2);  }				
			}

			/// <summary>
			/// Each member's value, formatted with "D2", is the title sprite suffix, so the member
			/// order must match the sprite names.
			/// </summary>
			private enum TitleNumber
			{
				Cane,
				Cloak,
				Cloth,
				Shoes,
				AccessoryHair,
				AccessoryEye,
				Accessory,
				MascotRU,
				MascotLU,
				MascotR,
				MascotL,
			};

			/// <summary>
			/// Widget set for one stat line in the preview.
			/// </summary>
			[Serializable]
			public class ParameterText
			{
				public GameObject main_obj;
				public UILabel    name;
				public UILabel    before;
				public UILabel    after;
				public UISprite   arrow;
			}

			/// <summary>
			/// Formatted texts for one stat line; after_state is the signed change whose sign picks
			/// color and visibility in SetCurrentItemName.
			/// </summary>
			[Serializable]
			public class ParameterTextData
			{
				public string name;
				public string before;
				public string after;
				public int    after_state;
			}

			/// <summary>
			/// Order matches the six predictions built in SetCurrentItemName and so the params_
			/// rows.
			/// </summary>
			public enum ParameterType
			{
				MP,
				Agi,
				Prophecy,
				Protection,
				PP,
				ArcanaCaptureUp,
			};

			/// <summary>
			/// after_value is the user's current total with current_value swapped for next_value
			/// minus remove_value. Example: total 50, current 10, next 15, remove 0 gives 55 and a
			/// change of +5 in tag_blue; with remove 8, next becomes 7, after is 47 and the change
			/// -3 is tag_red. Texts are blank only when in_is_show and is_type_appearance_ are both
			/// true.
			/// </summary>
			public static ParameterTextData GetParameterText(int current_value, int next_value, int type, int remove_value  = 0, bool in_is_show = true)
			{
				ParameterTextData data = new ParameterTextData();
				// The stat of an item leaving another slot is subtracted before both the total and
				// the change are computed.
				next_value -= remove_value;

				string name    = string.Empty;
				string suffix  = string.Empty;
				int    now_value   = 0;
				string plus_name = string.Empty;

				switch (type)
				{
					case (int)ParameterType.MP:
						name        = "最大MP：";
						now_value   = GameSystem.user.GetTotalMP();
						break;
					
					case (int)ParameterType.Agi:
						name        = "素早さ：";
						now_value   = GameSystem.user.GetTotalSpeed();
						break;
						
					case (int)ParameterType.Prophecy:
						name        = "予知力：";
						now_value   = GameSystem.user.GetTotalProphecy();
						break;
						
					case (int)ParameterType.Protection:
						name        = "神加護：";
						now_value   = GameSystem.user.GetTotalProtection();
						break;
					
					case (int)ParameterType.PP:
						name        = "最大PP：";
						now_value   = GameSystem.user.GetTotalPP();
						break;
					
					case (int)ParameterType.ArcanaCaptureUp:
						name        = "捕獲率：";
						now_value   = GameSystem.user.GetTotalArcanaCaptureUp();
						suffix      = "%";
						break;		
					
					default:
						// An unknown type leaves name empty and now_value 0, so the after value is
						// just next_value - current_value.
						Debug.Log("****************** " + type + " ***********************");
						break;
				}				

				int      after_value = now_value - current_value + next_value;
				string   color_code  = GetColorCode(next_value - current_value);

				bool     is_show     = (in_is_show && is_type_appearance_);
				
				// Only the capture rate gets an explicit "+" on an increase; other stats print the
				// bare number.
				if(type == (int)ParameterType.ArcanaCaptureUp && after_value > now_value)
				{
					plus_name = "+";
				}

				data.name           = !is_show ? string.Format("{0}{1}{2}", tag_brack, name, tag_end) : string.Empty;
				data.before         = !is_show ? string.Format("{0}{1}{2}{3}", tag_brack, now_value, suffix, tag_end) : string.Empty;
				data.after          = !is_show ? string.Format("{0}{1}{2}{3}{4}", color_code, plus_name, after_value, suffix, tag_end) : string.Empty;				
				// Uses next_value after the removal subtraction, so its sign matches the color
				// chosen above.
				data.after_state    = next_value - current_value;
				
				return data;
			}

			/// <summary>
			/// Positive maps to tag_blue, negative to tag_red, zero to tag_brack.
			/// </summary>
			public static string GetColorCode(int value)
			{
				if(value > 0)
				{
					return tag_blue;
				}
				else if(value < 0)
				{
					return tag_red;
				}
				
				return tag_brack;
			}

			/// <summary>
			/// Sets the appearance flag first because the preview built during ChangePage reads it,
			/// then takes fresh copies of the given slots, then opens the page, whose
			/// SerCurrentType sets current_type_ before the snapshot below reads it.
			/// </summary>
			public void OpenList(int category, List<AvatarData> in_avatar_data_list, bool in_is_type_appearance)
			{
				is_type_appearance_ = in_is_type_appearance;

				UpdateAvaterList(in_avatar_data_list);
				UpdateCurrentSelectList(avatar_list_);

				current_tag_ = category;
				ChangePage(current_tag_);

				// IsChange, SetItemSelect and AvaterResetClothes all compare against this snapshot
				// of the slot as opened.
				save_avater_data_.avatar_category_id = avatar_list_[current_type_].avatar_category_id;
				save_avater_data_.avatar_color_id    = avatar_list_[current_type_].avatar_color_id;
				save_avater_data_.avatar_id          = avatar_list_[current_type_].avatar_id;

				SetCurrentItemName();
				SetDecisionButton();

				// Appearance mode snaps the pager to page 1, otherwise page 0.
				ClothesInfomationChange(is_type_appearance_ ? 1 : 0);
			}

			/// <summary>
			/// True when the slot in avatar_list_ differs from the snapshot in category, color or
			/// id; SetDecisionButton enables the button on it.
			/// </summary>
			public bool IsChange()
			{
				bool is_change = (save_avater_data_.avatar_category_id != avatar_list_[current_type_].avatar_category_id ||  
								  save_avater_data_.avatar_color_id    != avatar_list_[current_type_].avatar_color_id    ||  
						          save_avater_data_.avatar_id          != avatar_list_[current_type_].avatar_id          || 
						          save_avater_data_.avatar_category_id != avatar_list_[current_type_].avatar_category_id
						         );
				
				return is_change;
			}

			/// <summary>
			/// Clears the current slot's pick: avatar_id becomes -1, except that hair and cloth get
			/// 0 in category, id and color. SetID then writes id -1 and color 0 (or 0 and 0) into
			/// avatar_list_.
			/// </summary>
			public void AvaterRemove()
			{
				AvatarData avater = current_select_[current_type_];
			
				avater.avatar_id      = -1;

				if(is_cloth || is_hair)
				{
					avater.avatar_category_id = 0;
					avater.avatar_id          = 0;
					avater.avatar_color_id    = 0;
				}
				
				SetCurrentItemName();
				SetID(avater);
			}

			/// <summary>
			/// Restores the snapshot's id and color into avatar_list_ and all three fields into
			/// current_select_, only when id or color differ; category in avatar_list_ is left as
			/// it is.
			/// </summary>
			public void AvaterResetClothes()
			{
				if ( save_avater_data_.avatar_id       != avatar_list_[current_type_].avatar_id ||
				     save_avater_data_.avatar_color_id != avatar_list_[current_type_].avatar_color_id)
				{
					avatar_list_[current_type_].avatar_id = save_avater_data_.avatar_id;
					avatar_list_[current_type_].avatar_color_id = save_avater_data_.avatar_color_id;

					current_select_[current_type_].avatar_id          = save_avater_data_.avatar_id;
					current_select_[current_type_].avatar_category_id = save_avater_data_.avatar_category_id;
					current_select_[current_type_].avatar_color_id    = save_avater_data_.avatar_color_id;
				}
			}

			// 同じもの決定だったらお面を外す
			private bool IsSameMascot()
			{
				if(AvatarUtil.IsMascotCategory(current_type_))
				{
					int other_type = OtherMascotType();

					// Groups as (A && B) || (C && D): true when both slots hold the same id and
					// category in current_select_ or in avatar_list_, with at least one id not
					// negative, so two empty -1 slots don't count.
					if((current_select_[current_type_].avatar_id >= 0 || current_select_[other_type].avatar_id >= 0) && (current_select_[current_type_].avatar_id    == current_select_[other_type].avatar_id && 
					   current_select_[current_type_].avatar_category_id == current_select_[other_type].avatar_category_id) || 
					   (avatar_list_[current_type_].avatar_id >= 0 || avatar_list_[other_type].avatar_id >= 0) &&
					   (avatar_list_[current_type_].avatar_id == avatar_list_[other_type].avatar_id && 
					   avatar_list_[current_type_].avatar_category_id == avatar_list_[other_type].avatar_category_id))
					{
						return true;
					}
				}

				return false;
			}

			/// <summary>
			/// Partner of a mascot slot: 12 with 13, 15 with 16; -1 for any other type.
			/// </summary>
			private int OtherMascotType()
			{
				if(current_type_ == 12)
				{
					return 13;
				}
				else if(current_type_ == 13)
				{
					return 12;
				}
				else if(current_type_ == 15)
				{
					return 16;
				}
				else if(current_type_ == 16)
				{
					return 15;
				}

				return -1;
			}

			/// <summary>
			/// Run after a successful post; empties the partner slot in both lists when it holds
			/// the same mascot as the current slot.
			/// </summary>
			public void CheckSameMascot()
			{
				if(IsSameMascot())
				{
					int other_type = OtherMascotType();

					avatar_list_[other_type].avatar_id    = -1;
					current_select_[other_type].avatar_id = -1;
				}				
			}

			/// <summary>
			/// Sets slot 7 from the user's muffler flag without opening a page: off takes it off
			/// through AvaterRemove, on sets category 7 with class_color as the id. The source is
			/// user.avatar.avatars outside appearance mode and display_avatar.avatars inside it.
			/// </summary>
			public void MufflerSetChange(bool in_is_type_appearance)
			{
				current_type_ = 7;

				bool        is_remove      = !GameSystem.user.display_avatar.muffler;
				
				is_type_appearance_ = in_is_type_appearance;
				
				List<AvatarData> avatar_data_list = ! is_type_appearance_ ?
															GameSystem.user.avatar.avatars : GameSystem.user.display_avatar.avatars;
				
				UpdateAvaterList(avatar_data_list);
			    UpdateCurrentSelectList(avatar_list_);

				if(is_remove)
				{
					AvaterRemove();
				}
				else
				{
					current_select_[current_type_].avatar_sex         = GameSystem.user.parameter.sex;
					current_select_[current_type_].avatar_category_id = 7;
					current_select_[current_type_].avatar_id          = GameSystem.user.display_avatar.class_color;
					current_select_[current_type_].avatar_color_id    = 0;
				}

				// Pushes id and color into avatar_list_, where DecisionAvater reads them.
				SetID(current_select_[current_type_]);
			}

			/// <summary>
			/// Called through Invoke from ChangePage once the new rows exist.
			/// </summary>
			private void ActiveSlider()
			{
				slider_.enabled = true;
				objs_parent_.gameObject.SetActive(true);
				// Passing through a nonzero value makes the assignment of 0 a real change even
				// when the slider already sat at 0.
				slider_.value = 0.0001f;
				slider_.value = 0.0f;
			}
			
			/// <summary>
			/// Maps current_tag_ to a slot type and sets the title sprite. Tags 0 and 2 (types 2
			/// and 9) keep the bare prefix; an unknown tag logs a warning, leaves current_type_
			/// unchanged and still sets the bare prefix.
			/// </summary>
			private void SerCurrentType()
			{
				string title_sprite_name = this.title_sprite_name;

				switch (current_tag_)
				{
					case 0:
						current_type_ = 2;
						break;
					
					case 1:
						current_type_ = 10;
						title_sprite_name += ((int)TitleNumber.Cane).ToString("D2");
						break;
					
					case 2:
						current_type_ = 9;
						break;
					
					case 3:
						current_type_ = 5;
						title_sprite_name += ((int)TitleNumber.Cloth).ToString("D2");
						break;
						
					case 4:
						current_type_ = 6;
						title_sprite_name += ((int)TitleNumber.Cloak).ToString("D2");
						break;

					case 5:
						current_type_ = 8;
						title_sprite_name += ((int)TitleNumber.Shoes).ToString("D2");
						break;

					case 6:
						current_type_ = 11;
						title_sprite_name += ((int)TitleNumber.Accessory).ToString("D2");
						break;

					case 7:
						current_type_ = 18;
						title_sprite_name += ((int)TitleNumber.AccessoryEye).ToString("D2");
						break;

					case 8:
						current_type_ = 19;
						title_sprite_name += ((int)TitleNumber.AccessoryHair).ToString("D2");
						break;

					case 9:
						current_type_ = 12;
						title_sprite_name += ((int)TitleNumber.MascotR).ToString("D2");
						break;
					
					case 10:
						current_type_ = 13;
						title_sprite_name += ((int)TitleNumber.MascotL).ToString("D2");
						break;

					case 11:
						current_type_ = 15;
						title_sprite_name += ((int)TitleNumber.MascotRU).ToString("D2");
						break;

					case 12:
						current_type_ = 16;
						title_sprite_name += ((int)TitleNumber.MascotLU).ToString("D2");
						break;
					
					default:
						Debug.LogWarning("Not Data");
						break;
				}
				
				title_sprite_.spriteName = title_sprite_name;
			}			
	
			/// <summary>
			/// Rebuilds the rows for one page; old rows are destroyed first, and the take-off row
			/// is made on the first call and reused after.
			/// </summary>
			private void CreateList(List<EquipmentData> datas)
			{
				AllDespawn();

				if(take_off_button_ == null)
				{
					Transform trans_new = CreateObject();
					
					take_off_button_ = trans_new.GetComponent<ChangeClothesObject>();
					take_off_button_.SetNoneData();
					take_off_button_.SetClothesDelegate(PushClothesButton);
				}

				AvatarData avater = current_select_[current_type_];
				
				bool    is_same = obj_list_.Any(
				                      a => a.equipment_data.sex      == GameSystem.user.parameter.sex &&
				                           a.equipment_data.category == avater.avatar_category_id     &&
				                           a.equipment_data.id       == avater.avatar_id               &&
									        a.equipment_data.color    == avater.avatar_color_id
										 );

				// Empty page: shows the no-items message and hides the take-off row and the
				// slider.
				if(datas.Count <= 0)
				{
					none_data_label_.text = "着替えがありません";

					take_off_button_.gameObject.SetActive(false);

					slider_.gameObject.SetActive(false);
				}
				else
				{					
					take_off_button_.gameObject.SetActive(true);
					if(is_same)
					{
						take_off_button_.SetCurrentSelect(false);
					}
					else
					{
						take_off_button_.SetCurrentSelect(true);
					}

					slider_.gameObject.SetActive(true);
				}

				if(datas.Count > 0)
				{
					none_data_label_.text = string.Empty;
				}

				if(datas.Count > 0)
				{
					// Hair and cloth pages leave out their first item.
					if(is_cloth || is_hair)
					{
						datas.RemoveAt(0);
					}
				}

				// Each row gets its item, the slot type, this component and PushClothesButton as
				// its press handler.
				for(int i = 0; i < datas.Count; ++i)
				{
					Transform       created_transform  = CreateObject();
					create_obj_list_.Add(created_transform);

					ChangeClothesObject change_clothes = created_transform.GetComponent<ChangeClothesObject>();
					change_clothes.SetData(datas[i], current_type_);
					change_clothes.SetCurrentSelect(this, current_type_);
					change_clothes.SetClothesDelegate(PushClothesButton);

					obj_list_.Add(change_clothes);
				}

				if(is_same)
				{
					SetCurrentItemName();
				}
			}

			/// <summary>
			/// Sets the slot, keeps items whose category equals
			/// AvatarUtil.GetAvatarCategory(current_type_), rebuilds rows and refreshes the
			/// preview. The slider and row parent stay off until ActiveSlider runs 0.01 s later;
			/// Invoke finds it by its name string, so renaming the method breaks this.
			/// </summary>
			private void ChangePage(int flag)
			{
				current_tag_ = flag;
				
				SerCurrentType();
				
				current_set_data_list_ = equipment_data_list_.Where(d => d.category == AvatarUtil.GetAvatarCategory(current_type_)).ToList();
			
				CreateList(current_set_data_list_);
				
				list_grid_.cellHeight    = list_object_space_;
				list_grid_.enabled       = true;
				slider_.enabled          = false;
				objs_parent_.gameObject.SetActive(false);
				
				SetCurrentItemName();

				Invoke("ActiveSlider", 0.01f);
			}			

			/// <summary>
			/// Sprite suffix 2 with the collider on when IsChange is true, suffix 3 with it off
			/// otherwise; any exception thrown here, such as from an unset button, is swallowed.
			/// </summary>
			private void SetDecisionButton()
			{
				try
				{
					if(IsChange())
					{
						desicion_button_.ui_sprite.spriteName = decision_sprite_name + 2;
						desicion_button_.collider.enabled     = true;					
					}
					else
					{
						desicion_button_.ui_sprite.spriteName = decision_sprite_name + 3;
						desicion_button_.collider.enabled     = false;
					}
				}
				catch
				{
				}
			}
			
			/// <summary>
			/// Handles a press on any row, including the take-off row. An id below 0, or pressing
			/// the item already picked, clears the slot (hair and cloth to 0s, others to avatar_id
			/// -1); otherwise the item's sex, category, id and color become the pick. Name,
			/// avatar_list_, decision button and highlights are then refreshed in that order.
			/// </summary>
			private void PushClothesButton(EquipmentData equipment)
			{
				AvatarData avater = current_select_[current_type_];

				//装備無しを着替えた場合
				bool is_none = equipment.id < 0;
				//もう一度同じものを着替えた場合
				bool is_same = (GameSystem.user.parameter.sex      == equipment.sex &&
				                avater.avatar_category_id == equipment.category     &&
				                avater.avatar_id          == equipment.id           &&
								avater.avatar_color_id    == equipment.color 
								);

				if(is_same || is_none)
				{
					current_select_[current_type_].avatar_id = -1;
					if(is_cloth || is_hair)
					{
						current_select_[current_type_].avatar_category_id = 0;
						current_select_[current_type_].avatar_id = 0;
						current_select_[current_type_].avatar_color_id = 0;
					}
				}
				else
				{
					current_select_[current_type_].avatar_sex = equipment.sex;
					current_select_[current_type_].avatar_category_id = equipment.category;
					current_select_[current_type_].avatar_id = equipment.id;
					current_select_[current_type_].avatar_color_id = equipment.color;
				}
				
				SetCurrentItemName();
				SetID(current_select_[current_type_]);
				SetDecisionButton();
				SetItemSelect();

				// Each row then re-evaluates itself against this component for the current slot.
				for(int i = 0; i < obj_list_.Count; ++i)
				{
					obj_list_[i].SetCurrentSelect(this,current_type_);	
				}
			}

			/// <summary>
			/// Highlights a row only when it matches the current pick and is not the item held at
			/// open, so picking the original again leaves no highlight.
			/// </summary>
			private void SetItemSelect()
			{
				foreach (ChangeClothesObject a in obj_list_)
				{
					bool flag = (GameSystem.user.parameter.sex                      == a.equipment_data.sex &&				    				
				                 AvatarUtil.GetAvatarCategory(current_select_[current_type_].avatar_category_id) == a.equipment_data.category &&
								 current_select_[current_type_].avatar_id          == a.equipment_data.id           &&
								 current_select_[current_type_].avatar_color_id    == a.equipment_data.color
				                );

					bool is_same = (GameSystem.user.parameter.sex                      == a.equipment_data.sex &&				    				
				                    AvatarUtil.GetAvatarCategory(save_avater_data_.avatar_category_id) == a.equipment_data.category &&
								    save_avater_data_.avatar_id          == a.equipment_data.id           &&
								    save_avater_data_.avatar_color_id    == a.equipment_data.color
				                   );

					bool select = flag && !is_same;

					a.SetCurrentSelect(select);
				}
			}

			/// <summary>
			/// The before side is the snapshot's item. When that item is not in the global list, it
			/// falls back to the user's equipped item for the slot outside appearance mode, or an
			/// empty EquipmentData inside it. The after side is the picked row's item, else the
			/// display avatar's item for the slot, else an empty one.
			/// </summary>
			private void SetCurrentItemName()
			{
				string equip_name			= string.Empty;
				string equip_plus_level		= string.Empty;
				string detail               = "未設定";

				detile_label_.alignment = NGUIText.Alignment.Center;

				AvatarData current_avatar_data_temp = current_select_[current_type_];
				ChangeClothesObject create_temp     = GetChangeClothesObject(current_avatar_data_temp);
				EquipmentData current_equip_before  = GetEquipData(save_avater_data_);

				if(current_equip_before == null)
				{
					if(is_type_appearance == false)
					{
						current_equip_before = GameSystem.user.GetEquipData(current_type_);
					}
					else
					{
						current_equip_before = new EquipmentData();
					}
				}

				EquipmentData remove_equip_data = new EquipmentData();

				// For a mascot slot, looks through the other three mascot slots for one already
				// holding the picked row's id; that slot's stats go in as remove values, matching
				// CheckSameMascot, which clears a duplicate partner after a post.
				if(AvatarUtil.IsMascotCategory(current_type_) == true)
				{
					int[] temp_types = new int[]{13, 
												 12,
												 16, 
												 15};

					foreach(int temp_type in temp_types)
					{
						if(current_type_ == temp_type)
						{
							continue;
						}

						EquipmentData other_mascot_data = GameSystem.user.GetEquipData(temp_type);
	
						if(null != create_temp)
						{
							// Skips the case where both ids are negative, so two empty slots never
							// match.
							if(other_mascot_data.id >= 0 || create_temp.equipment_data.id >= 0)
							{
								if(other_mascot_data.id == create_temp.equipment_data.id)
								{
									remove_equip_data = other_mascot_data;

									break;
								}
							}
						}

					}

				}

				EquipmentData current_equip_data = new EquipmentData();

				if(null != create_temp)
				{
					current_equip_data = create_temp.equipment_data;
				}
				else
				{
					EquipmentData temp_equip_data = GetEquipData(GameSystem.user.display_avatar.avatars,current_type_);

					if(temp_equip_data != null)
					{
						current_equip_data = temp_equip_data;
					}
				}

				List<ParameterTextData> predict_texts = new List<ParameterTextData>();

				// Both branches build the same six predictions; a picked row also shows the frame,
				// name, level and left-aligned description and unselects the take-off row, while
				// no pick marks the take-off row as selected.
				if(null != create_temp)
				{
					if(take_off_button_ != null)
					{
						take_off_button_.SetCurrentSelect(false);
					}

					frame_obj_.SetActive(true);
				
					equip_name       = create_temp.equipment_data.name;
					equip_plus_level = create_temp.equipment_data.plus_level;
					detail           = create_temp.equipment_data.description;
					detile_label_.alignment = NGUIText.Alignment.Left;

					predict_texts.Add(GetParameterText(current_equip_before.mp,              current_equip_data.mp,              (int)ParameterType.MP,              remove_equip_data.mp,              false));
					predict_texts.Add(GetParameterText(current_equip_before.agi,             current_equip_data.agi,             (int)ParameterType.Agi,             remove_equip_data.agi,             false));
					predict_texts.Add(GetParameterText(current_equip_before.propecy,         current_equip_data.propecy,         (int)ParameterType.Prophecy,        remove_equip_data.propecy,         false));
					predict_texts.Add(GetParameterText(current_equip_before.protection,      current_equip_data.protection,      (int)ParameterType.Protection,      remove_equip_data.protection,      false));
					predict_texts.Add(GetParameterText(current_equip_before.addPp,           current_equip_data.addPp,           (int)ParameterType.PP,              remove_equip_data.addPp,           false));
					predict_texts.Add(GetParameterText(current_equip_before.arcanaCaptureUp, current_equip_data.arcanaCaptureUp, (int)ParameterType.ArcanaCaptureUp, remove_equip_data.arcanaCaptureUp, false));
				}
				else
				{
					if(take_off_button_ != null)
					{
						take_off_button_.SetCurrentSelect(true);
					}

					frame_obj_.SetActive(false);

					predict_texts.Add(GetParameterText(current_equip_before.mp,              current_equip_data.mp,              (int)ParameterType.MP,              remove_equip_data.mp,              false));
					predict_texts.Add(GetParameterText(current_equip_before.agi,             current_equip_data.agi,             (int)ParameterType.Agi,             remove_equip_data.agi,             false));
					predict_texts.Add(GetParameterText(current_equip_before.propecy,         current_equip_data.propecy,         (int)ParameterType.Prophecy,        remove_equip_data.propecy,         false));
					predict_texts.Add(GetParameterText(current_equip_before.protection,      current_equip_data.protection,      (int)ParameterType.Protection,      remove_equip_data.protection,      false));
					predict_texts.Add(GetParameterText(current_equip_before.addPp,           current_equip_data.addPp,           (int)ParameterType.PP,              remove_equip_data.addPp,           false));
					predict_texts.Add(GetParameterText(current_equip_before.arcanaCaptureUp, current_equip_data.arcanaCaptureUp, (int)ParameterType.ArcanaCaptureUp, remove_equip_data.arcanaCaptureUp, false));
				}

				// A positive change shows the after text with one color and outline, a negative
				// one with another, and zero hides it; appearance mode also blanks the after text
				// and hides the arrows.
				for(int i = 0; i < params_.Count; ++i)
				{
					params_[i].main_obj.SetActive(true);
					params_[i].name.text   = predict_texts[i].name;
					params_[i].before.text = predict_texts[i].before;
					params_[i].after.text  = is_type_appearance_ ? string.Empty : predict_texts[i].after;
					
					if(0 < predict_texts[i].after_state)
					{
						params_[i].after.gameObject.SetActive(true);
						params_[i].after.color = new Color(0.0f, 1.0f, 1.0f, 1.0f);

						params_[i].after.effectStyle = UILabel.Effect.Outline8;
						params_[i].after.effectColor = new Color(0.25f, 0.25f, 0.25f, 1.0f);
						params_[i].after.effectDistance = new Vector2(2.0f, 2.0f);
					}
					else if(0 > predict_texts[i].after_state)
					{
						params_[i].after.gameObject.SetActive(true);
						params_[i].after.color = new Color(0.63f, 0.0f, 0.0f, 1.0f);

						params_[i].after.effectStyle = UILabel.Effect.Outline8;
						params_[i].after.effectColor = new Color(0.75f, 0.7f, 0.7f, 1.0f);
						params_[i].after.effectDistance = new Vector2(1.0f, 1.0f);
					}
					else
					{
						params_[i].after.gameObject.SetActive(false);
					}
					params_[i].arrow.gameObject.SetActive(is_type_appearance_ ? false : true);
				}

				current_item_label_.text = equip_name;
				current_item_level_.text = equip_plus_level;

				// Centers the name and level pair on current_item_label_x_. Example: with -15, a
				// level printed 40 wide and a name 100 wide, the name goes to -15 - 20 = -35 and
				// the level to -35 + 50 = 15.
				var offset     = current_item_level_.printedSize.x / 2.0f;
				var local_name = current_item_label_.transform;
				var local_pos  = local_name.localPosition;
				local_pos.x    = current_item_label_x_ - offset;
				local_name.localPosition = local_pos;

				local_pos = current_item_level_.transform.localPosition;
				local_pos.x = local_name.localPosition.x + current_item_label_.printedSize.x / 2.0f;
				current_item_level_.transform.localPosition = local_pos;

				detile_label_.text = detail;
			}

			/// <summary>
			/// Copies the pick's id and color into avatar_list_ at current_type_, storing a
			/// negative id as -1 with color 0; category is not copied.
			/// </summary>
			private void SetID(AvatarData avater)
			{
				int  new_id       = -1;
				int  new_color_id = 0;

				if(avater.avatar_id >= 0)
				{
					new_id        = avater.avatar_id;
					new_color_id  = avater.avatar_color_id;
				}
	
				avatar_list_[current_type_].avatar_id       = new_id;
				avatar_list_[current_type_].avatar_color_id = new_color_id;

				SetDecisionButton();

			}
			
	/// <summary>
	/// Keeps is_loading_ true for DecisionAvater's whole run; the coroutine is started through
	/// GameSystem.instance.
	/// </summary>
	public IEnumerator ReflectionAvatar(bool change_muffler, int in_select_clothes_type)
	{
		is_loading_ = true;
		yield return GameSystem.instance.StartCoroutine(DecisionAvater(change_muffler, in_select_clothes_type));
		is_loading_ = false;
	}
	/// <summary>
	/// Applies one slot to the avatar preview and rebuilds its texture. The button layer is raised
	/// for the duration and lowered afterwards, and any MakeTex still running is stopped first so
	/// only one build runs.
	/// </summary>
	private IEnumerator LoadTxture(int place, int id, int color)
	{
		// Values are concatenated without separators: place 5, id 3, color 0 prints "id: 530".
		Debug.Log("id: " + place + id + color);

		GameSystem.button_controller.NextLayer();

		AvatarData avatar_data = new AvatarData();
		avatar_data.avatar_sex         = GameSystem.user.parameter.sex;
		avatar_data.avatar_category_id = place;
		avatar_data.avatar_id          = id;
		avatar_data.avatar_color_id    = color;
		manager.avater_view_.avatar.SetAvatarData(avatar_data);

		if(make_tex != null)
		{
			StopCoroutine(make_tex);

			make_tex = null;
		}

		//歯車を出したままにする
		manager_.avater_view_.load_icon.SetActive(true);
		// MakeFinish hides the load icon and clears make_tex when the build completes.
		make_tex = manager.avater_view_.avatar.MakeTex(MakeFinish);
		yield return StartCoroutine(make_tex);

		GameSystem.button_controller.BackLayer();
	}

	/// <summary>
	/// Same sequence as LoadTxture, without the log line.
	/// </summary>
	private IEnumerator LoadTextureMascot(int category, int id, int color)
	{
		GameSystem.button_controller.NextLayer();

		AvatarData avatar_data = new AvatarData();
		avatar_data.avatar_sex         = GameSystem.user.parameter.sex;
		avatar_data.avatar_category_id = category;
		avatar_data.avatar_id          = id;
		avatar_data.avatar_color_id    = color;
		manager.avater_view_.avatar.SetAvatarData(avatar_data);
		
		if(make_tex != null)
		{
			StopCoroutine(make_tex);
			
			make_tex = null;
		}

		//歯車を出したままにする
		manager_.avater_view_.load_icon.SetActive(true);
		make_tex = manager.avater_view_.avatar.MakeTex(MakeFinish);
		yield return StartCoroutine(make_tex);
		
		GameSystem.button_controller.BackLayer();
    }

	/// <summary>
	/// Builds one equip id per category from AvatarUtil.GetEquipCategorys, reading avatar_list_,
	/// then posts them and applies or rolls back the result. in_select_clothes_type 1 sends the ids
	/// as equip, 2 as equipDisplay.
	/// </summary>
	private IEnumerator DecisionAvater(bool change_muffler, int in_select_clothes_type)
	{
		int[] set_categorys = AvatarUtil.GetEquipCategorys();
		
		API.UpdateTitleAPI    api         = new API.UpdateTitleAPI(this);
		API.TitleData         param       = new API.TitleData();
		List<int>             data_ids    = new List<int>();

		foreach (int category in set_categorys)
		{
			AvatarData    l_avatar    = avatar_list_[category];
			// equipment_data_list_ is already narrowed by sex in LoadData, so this matches on id,
			// mapped category and color only; no match sends 0.
			EquipmentData select_item = equipment_data_list_.FirstOrDefault
			(                               a => a.id       == l_avatar.avatar_id &&  
			                                a.category == AvatarUtil.GetAvatarCategory(l_avatar.avatar_category_id) &&
			                                a.color == l_avatar.avatar_color_id
			);
			
			int id = 0;
			
			if (select_item != null)
			{
				id = select_item.equip_id;
			}

			// When a mascot pair holds the same id, only the slot being edited sends it. Example:
			// editing 12 with slots 12 and 13 both holding id 4, slot 12 sends its equip id and 13
			// sends 0.
			if( AvatarUtil.IsMascotCategory(current_type_) && 
				AvatarUtil.IsMascotCategory(category) &&
				id > 0
			)
			{
				if( ( ( current_type_ == 12 ) || ( current_type_ == 13 ) ) &&
				    ( ( category == 12 ) || ( category == 13 ) )
				  )
				{
					if(avatar_list_[12].avatar_id == avatar_list_[13].avatar_id &&
					   category != current_type_)
					{
						id = 0;
					}
				}
				else if( ( current_type_ == 15 || current_type_ == 16 ) &&
				         ( ( category == 15 ) || ( category == 16 ) )
				       )
				{
					if(avatar_list_[15].avatar_id == avatar_list_[16].avatar_id &&
					   category != current_type_)
					{
						id = 0;
					}
				}

			}

			data_ids.Add(id);
		}
		

		// The third id falls back, when empty, to the inner item for the user's sex: MAN_INNER for
		// sex 1, WOMAN_INNER otherwise.
		if(data_ids[2] <= 0)
		{
			data_ids[2] = GameSystem.user.parameter.sex != 1 ?
			                                 AvatarUtil.WOMAN_INNER : AvatarUtil.MAN_INNER;
		}

		switch(in_select_clothes_type)
		{
		case 1:
			param.equip = data_ids;

			// Only type 1 shows the loading icon; it is hidden after the post in either case.
			GameSystem.scene_manager.ActiveLoadingIcon(true);
			break;
		case 2:
			param.equipDisplay = new List<int>(data_ids);
			break;
		}
		if(!change_muffler)
		{
			param.mufflerFlag = -1;
		}

		// マフラーの状態を取得してパラメータに格納
		if(GameSystem.user.display_avatar.muffler == true)
		{
			param.mufflerFlag = 1;
		}
		else
		{
			param.mufflerFlag = 0;
		}

		if(change_muffler)
		{
			// For a muffler change the display id list is emptied before posting.
			param.equipDisplay.Clear();
		}

		api.SetPostParam(param);

		yield return StartCoroutine(api.RequestToPost());

		GameSystem.scene_manager.ActiveLoadingIcon(false);
		
		// The response's code, else the error data's code, else -1; only 0 counts as success.
		int error_code = 0;

		if (api == null)
		{
			error_code = -1;
		}
		else if (api.data != null)
		{
			error_code = api.data.code;
		}
		else if (api.error_data != null)
		{
			error_code = api.error_data.code;
		}
		else
		{
			error_code = -1;
		}

		if (error_code == 0)
		{
			CheckSameMascot();

			// Display changes rebuild the preview texture for the current slot and wait one frame
			// before assigning avatar_list_ to display_avatar; equip changes assign it to
			// avatar.avatars at once.
			if(in_select_clothes_type == 2)
			{
				yield return StartCoroutine(LoadTxture(current_type_, avatar_list_[current_type_].avatar_id,avatar_list_[current_type_].avatar_color_id));
				yield return true;

				GameSystem.user.display_avatar.avatars = avatar_list_;
			}
			else if(in_select_clothes_type == 1)
			{
				GameSystem.user.avatar.avatars         = avatar_list_;
			}

			is_load_error_ = false;
		}
		else
		{
			if(change_muffler)
			{
				// エラーが出たのでマフラーを着けている状態を元に戻す
				GameSystem.user.display_avatar.muffler = !GameSystem.user.display_avatar.muffler;
			}

			// The muffler icon is refreshed on failure, after the flag has been flipped back.
			manager_.myroom_menu_.myroom_coordination.MufflerIconActive();

			OpenErrorPop(error_code);

			is_load_error_ = true;
		}
	}

	/// <summary>
	/// The popup appears 0.8 s later; closing it calls AvatarErrorEnd.
	/// </summary>
	private void OpenErrorPop(int code)
	{
		StartCoroutine(WaitOpenPop(code));
	}

	private IEnumerator WaitOpenPop(int code)
	{
		yield return new WaitForSeconds(0.8f);

		API.ErrorCodeList.ErrorCodePopup(code, 100, 
		                                 AvatarErrorEnd, null, 100, null, default(Color));
	}
	
	private void AvatarErrorEnd(int flag)
	{
		StartCoroutine(WaitErrorEnd());
	}

	/// <summary>
	/// Waits one frame, then resets all button flags.
	/// </summary>
	private IEnumerator WaitErrorEnd()
	{
		yield return true;

		GameSystem.button_controller.ResetButtonFlagAll();
	}
	
			/// <summary>
			/// Completion callback handed to MakeTex by both texture loaders.
			/// </summary>
			private void MakeFinish()
			{
				make_tex = null;

				//歯車アイコンを消す
				manager_.avater_view_.load_icon.SetActive(false);
			}

			/// <summary>
			/// Takes a row from the scene pool and parents it under objs_parent_ with the other
			/// rows.
			/// </summary>
			private Transform CreateObject()
			{
				Transform new_obj = GameSystem.scene_controller.PoolObjectCreate(create_prefab_);

				new_obj.parent  = objs_parent_;

				return new_obj;
			}

			/// <summary>
			/// Destroys each row made for the page and empties both row lists; take_off_button_ is
			/// not in create_obj_list_ and so remains.
			/// </summary>
			private void AllDespawn()
			{
				for(int i = 0; i < create_obj_list_.Count; ++i)
				{
					Destroy(create_obj_list_[i].gameObject);
				}
				create_obj_list_.Clear();
				obj_list_.Clear();
			}

			private void LoadData()
			{
				// Keeps items whose sex equals the user's or equals 3.
				equipment_data_list_ = AppGameData.temporary.equipment_data_list.Where(da => da.sex == GameSystem.user.parameter.sex || da.sex == 3).ToList();
			}

			/// <summary>
			/// True only for 12, 13, 15 and 16, the types OtherMascotType pairs up.
			/// </summary>
			private bool IsMascotCategory(int category)
			{
				if(category == 12 ||
				   category == 13 ||
				   category == 15 ||
				   category == 16)
				{
					return true;
				}

				return false;
			}

			/// <summary>
			/// Arrows center page 0 or 1 with spring strength 8, slower than the 1000 used by
			/// ClothesInfomationChange.
			/// </summary>
			private void LeftArrowButton(int flag)
			{
				page_num_.SetPageNum(0, false);
				center_child_.springStrength = 8f;
				center_child_.CenterOn(item_status_list_[0]);
			}

			private void RightArrowButton(int flag)
			{
				page_num_.SetPageNum(1, false);
				center_child_.springStrength = 8f;
				center_child_.CenterOn(item_status_list_[1]);
			}

			private void ClothesInfomationChange(int in_page)
			{
				page_num_.SetPageNum(in_page, false);

				center_child_.springStrength = 1000f;
				center_child_.CenterOn(item_status_list_[in_page]);
			}

			/// <summary>
			/// Syncs the page indicator when the centered child is "params" (page 0) or
			/// "paramsText" (page 1), then schedules a redisplay.
			/// </summary>
			private void OnCenter(GameObject go)
			{
				if(go.name == "params")
				{
					page_num_.SetPageNum(0, false);
				}
				else if(go.name == "paramsText")
				{
					page_num_.SetPageNum(1, false);
				}

				StartCoroutine(RedisplayItemStatus());
			}

			/// <summary>
			/// After one second, switches each active status page off and on again, and the row
			/// parent too if it is active; null and inactive entries are skipped.
			/// </summary>
			private IEnumerator RedisplayItemStatus()
			{
				yield return new WaitForSeconds(1.000f);

				foreach (Transform in_data in item_status_list_)
				{
					if( in_data == null
						|| in_data.gameObject == null
						|| !in_data.gameObject.activeSelf
						)
					{
						continue;
					}

					in_data.gameObject.SetActive(false);
					in_data.gameObject.SetActive(true);
				}

				if(objs_parent_.gameObject.activeSelf)
				{
					objs_parent_.gameObject.SetActive(false);
					objs_parent_.gameObject.SetActive(true);
				}
			}

			/// <summary>
			/// Rebuilds current_select_ with one entry per slot in the same order: the matching
			/// item from equipment_data_list_ for the user's sex, or avatar_id -1 when none
			/// matches.
			/// </summary>
			private void UpdateCurrentSelectList(List<AvatarData> in_avatar_data_list)
			{
				current_select_.Clear();

				for(int i = 0; i < in_avatar_data_list.Count; ++i)
				{
					EquipmentData temp_equip_data_list = equipment_data_list_.FirstOrDefault
					(
						a => a.id    == in_avatar_data_list[i].avatar_id && 
						     a.category == AvatarUtil.GetAvatarCategory(in_avatar_data_list[i].avatar_category_id) &&
						     a.sex == GameSystem.user.parameter.sex &&
						 	 a.color == in_avatar_data_list[i].avatar_color_id
					);

					AvatarData temp_data = new AvatarData();
					temp_data.avatar_id = -1;

					if(temp_equip_data_list != null)
					{
						temp_data.avatar_sex         = temp_equip_data_list.sex;
				        temp_data.avatar_category_id = temp_equip_data_list.category;
				        temp_data.avatar_id          = temp_equip_data_list.id;
				        temp_data.avatar_color_id    = temp_equip_data_list.color;
					}
					
					current_select_.Add(temp_data);
				}

			}


		    /// <summary>
		    /// Replaces avatar_list_ with a new list of new AvatarData holding each input entry's
		    /// category, id and color; sex is not carried over.
		    /// </summary>
		    public void UpdateAvaterList(List<AvatarData> in_avatar_data_list)
		    {
		        avatar_list_ = new List<AvatarData>();
			
				for(int i = 0; i < in_avatar_data_list.Count; ++i)
				{
					AvatarData temp_data      = new AvatarData();
					temp_data.avatar_category_id = in_avatar_data_list[i].avatar_category_id;
					temp_data.avatar_id          = in_avatar_data_list[i].avatar_id;
					temp_data.avatar_color_id    = in_avatar_data_list[i].avatar_color_id;

					avatar_list_.Add(temp_data);
				}
		    }

			/// <summary>
			/// The three GetEquipData overloads search the unfiltered global item list by the
			/// user's sex, mapped category, id and color, and never return an inner item; null when
			/// nothing matches. This one reads the slot at in_category of the given list.
			/// </summary>
			private EquipmentData GetEquipData(List<AvatarData> in_equip_data_list, int in_category)
			{
				return AppGameData.temporary.equipment_data_list.FirstOrDefault(
					a => a.category == AvatarUtil.GetAvatarCategory(in_equip_data_list[in_category].avatar_category_id) &&
					a.sex                 == GameSystem.user.parameter.sex &&
					a.id                  == in_equip_data_list[in_category].avatar_id &&
					a.equip_id            != AvatarUtil.MAN_INNER &&
					a.equip_id            != AvatarUtil.WOMAN_INNER &&
					a.color               == in_equip_data_list[in_category].avatar_color_id
				);
			}

			private EquipmentData GetEquipData(SaveAvater in_save_avater)
			{
				return AppGameData.temporary.equipment_data_list.FirstOrDefault(
					a => a.category == AvatarUtil.GetAvatarCategory(in_save_avater.avatar_category_id) &&
				     a.sex                 == GameSystem.user.parameter.sex &&
				     a.id                  == in_save_avater.avatar_id &&
				     a.equip_id            != AvatarUtil.MAN_INNER &&
				     a.equip_id            != AvatarUtil.WOMAN_INNER &&
				     a.color               == in_save_avater.avatar_color_id
				     );
			}

			private EquipmentData GetEquipData(AvatarData in_avatar_data)
			{
				return AppGameData.temporary.equipment_data_list.FirstOrDefault(
					a => a.category == AvatarUtil.GetAvatarCategory(in_avatar_data.avatar_category_id) &&
				     a.sex                 == GameSystem.user.parameter.sex &&
				     a.id                  == in_avatar_data.avatar_id &&
				     a.equip_id            != AvatarUtil.MAN_INNER &&
				     a.equip_id            != AvatarUtil.WOMAN_INNER &&
				     a.color               == in_avatar_data.avatar_color_id
				     );
			}

			/// <summary>
			/// Row in obj_list_ for the given pick under the same match rules as GetEquipData; null
			/// when the pick is not on the current page.
			/// </summary>
			private ChangeClothesObject GetChangeClothesObject(AvatarData in_avatar_data)
			{
				return obj_list_.FirstOrDefault(
					a => a.equipment_data.sex           == GameSystem.user.parameter.sex && 
					a.equipment_data.category      == AvatarUtil.GetAvatarCategory(in_avatar_data.avatar_category_id) && 
					a.equipment_data.id            == in_avatar_data.avatar_id &&
					a.equipment_data.equip_id      != AvatarUtil.MAN_INNER &&
					a.equipment_data.equip_id      != AvatarUtil.WOMAN_INNER &&
					a.equipment_data.color         == in_avatar_data.avatar_color_id
				);
			}

			/// <summary>
			/// Loads the item list and copies the display avatar before any page opens, then sets
			/// up a two-page indicator with its arrow and centering callbacks.
			/// </summary>
			private void Start()
			{
				LoadData();

				UpdateAvaterList(GameSystem.user.display_avatar.avatars);
				UpdateCurrentSelectList(avatar_list_);

				page_num_.Initialize(2);
				page_num_.SetPageNum(0, false);
				page_num_.IconSpriteSet(3);
				page_num_.SetArrowDelegate(LeftArrowButton, RightArrowButton);
				center_child_.onCenter = OnCenter;
			}

			/// <summary>
			/// Clears the decision button's delegate and drops the references this component holds.
			/// </summary>
			private void OnDestroy()
			{
				desicion_button_.DelegateClear();
				title_sprite_ = null;
				current_item_label_ = null;
				objs_parent_ = null;
				list_grid_ = null;
				create_prefab_ = null;
				slider_ = null;
				params_.Clear();
				params_ = null;
				desicion_button_ = null;
				none_data_label_ = null;
				detile_label_ = null;
				center_child_ = null;
				item_status_list_.Clear();
				item_status_list_ = null;
				frame_obj_ = null;
				manager_ = null;
				create_obj_list_.Clear();
				create_obj_list_ = null;
				obj_list_.Clear();
				obj_list_ = null;
				equipment_data_list_ = null;
				current_set_data_list_ = null;
				current_select_.Clear();
				current_select_ = null;
				avatar_list_ = null;
				make_tex = null;
				save_avater_data_ = null;
				take_off_button_ = null;
				title_sprite_ = null;
				title_sprite_ = null;
			}
		}
	}
}

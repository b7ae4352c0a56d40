/*
 * Drives the My Room outfit panel: it shows the equipment in each slot, slides between that list
 * and a clothes-change list, and applies chosen changes behind a curtain animation. Initialize
 * must run first; it wires the slot buttons, tabs and muffler button. A slot button picks a
 * category, slides the list out and the change list in, and the select or close button slides it
 * back, applying or resetting the outfit first. Each slide goes through MoveSetCoordination, whose
 * iTween completion messages chain the next step by method name. select_clothes_type_ decides
 * whether the display avatar or the real avatar is shown and edited.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Academy.Common;
using Academy.UI;
using Academy.Equipment;
using Academy.CharacterAvatar;

namespace Academy.MyRoom
{
	public class MyRoomCoordination : MonoBehaviour
	{
		/// <summary>
		/// Extra distance that Initialize adds so the panel and the curtain anchor start just past
		/// the screen edges.
		/// </summary>
		private const float COORDINATION_POSITION_OFFSET = 10.0f;
		[SerializeField]
		private GameObject			set_coordination_object_;
		[SerializeField]
		private GameObject			change_clothes_obj_;
		[SerializeField]
		private ButtonTemplate 		close_button_;
		[SerializeField]
		private ButtonTemplate 		select_button_;
		[SerializeField]
		private ChangeClothes		change_clothes_;
		[SerializeField]
		private AvatarLabels		avatar_labels_;
		[SerializeField]
		private AvatarLabels		avatar_levels_;
		[SerializeField]
		private ButtonTemplate[] 	coordination_button_list_;
		[SerializeField]
		private ButtonTemplate 		muffler_button_;
		[SerializeField]
		private GameObject 			muffler_obj_;
		[SerializeField]
		private Transform			curtain_trans_ = null;
		[SerializeField]
		private Transform 			curtain_anchor_ = null;
		[SerializeField]
		private AndroidBackKey		android_back_key_ = null;


		[SerializeField]
		private DecisionButton		performance_off_tab_ = null;
		[SerializeField]
		private DecisionButton 		appearance_off_tab_  = null;


		[SerializeField]
		private UISprite			coordination_base_sprite_ = null;

		[SerializeField]
		private float				move_time_ = 0.5f;


		private		MyRoomManager		manager_;
		/// <summary>
		/// Argument table for iTween.MoveTo, cleared and refilled on each MoveSetCoordination call
		/// rather than allocated anew.
		/// </summary>
		private		Hashtable			table_  = new Hashtable();
		/// <summary>
		/// Added to the fixed 320 in MoveSetCoordination, so each slide moves 382 units.
		/// </summary>
		private		float				move_merge_ = 62.0f;
		/// <summary>
		/// Category handed to ChangeClothes.OpenList, set by OpenCategorySet from category_map_, or
		/// -1 when a button index has no entry.
		/// </summary>
		private		int					select_category_;
		/// <summary>
		/// Created on first use in OnCurtainLoad and reused after that; OnDestroy frees its
		/// textures.
		/// </summary>
		private		Curtain				curtain_;


		/// <summary>
		/// One label per equipment slot; the class is used twice, once for item names and once for
		/// their plus levels.
		/// </summary>
		[System.Serializable]
		private class AvatarLabels 
		{
			public UILabel cane;
			public UILabel cloth;
			public UILabel cloak;
			public UILabel shoes;
			public UILabel accessory;
			public UILabel accessory_eye;
			public UILabel accessory_hair;
			public UILabel mascotR;
			public UILabel mascotL;
			public UILabel mascotRU;
			public UILabel mascotLU;
		}

		/// <summary>
		/// Maps a slot button's index (its return_flag) to the category passed to the change list,
		/// e.g. button 1 opens category 4; every button in coordination_button_list_ needs a key
		/// here.
		/// </summary>
		private Dictionary<int, int> category_map_ = new Dictionary<int, int>() {
			{ 0, 1 },
			{ 1, 4 },
			{ 2, 3 },
			{ 3, 5 },
			{ 4, 8 },
			{ 5, 7 },
			{ 6, 6 },
			{ 7, 9 },
			{ 8, 10 },
			{ 9, 11 },
			{ 10, 12 }
		};

		/// <summary>
		/// APPEARANCE makes the panel read GameSystem.user.display_avatar, STATUS makes it read
		/// GameSystem.user.avatar; switched by ChangeCoordinationTab.
		/// </summary>
		private int select_clothes_type_ = (int)EquipmentData.EquipType.APPEARANCE;

		/// <summary>
		/// Placeholder text per EquipCategory value, shown when a slot holds no equipment.
		/// </summary>
		private Dictionary<int, string>		empty_name_map_ = new Dictionary<int, string>();

		/// <summary>
		/// Builds the placeholder names, binds every button delegate and parks the panel and
		/// curtain anchor off screen.
		/// </summary>
		public void Initialize(MyRoomManager manager, MyRoomMenu myroom_menu)
		{

			Dictionary<int, string>	loc_empty_name_map = new Dictionary<int, string>();
			loc_empty_name_map.Add((int)CharacterAvatar.EquipCategory.cane
				,GameTextBank.GameTextList.GetTable("MyRoom", "EQUIP_TYPE_01").text);
			loc_empty_name_map.Add((int)CharacterAvatar.EquipCategory.cloth
				, GameTextBank.GameTextList.GetTable("MyRoom", "EQUIP_TYPE_03").text);
			loc_empty_name_map.Add((int)CharacterAvatar.EquipCategory.cloak
				, GameTextBank.GameTextList.GetTable("MyRoom", "EQUIP_TYPE_02").text);
			loc_empty_name_map.Add((int)CharacterAvatar.EquipCategory.Shoes
				, GameTextBank.GameTextList.GetTable("MyRoom", "EQUIP_TYPE_04").text);
			loc_empty_name_map.Add((int)CharacterAvatar.EquipCategory.accessory
				, GameTextBank.GameTextList.GetTable("MyRoom", "EQUIP_TYPE_09").text);
			loc_empty_name_map.Add((int)CharacterAvatar.EquipCategory.accessory_eye
				, GameTextBank.GameTextList.GetTable("MyRoom", "EQUIP_TYPE_08").text);
			loc_empty_name_map.Add((int)CharacterAvatar.EquipCategory.accessory_hair
				, GameTextBank.GameTextList.GetTable("MyRoom", "EQUIP_TYPE_05").text);
			loc_empty_name_map.Add((int)CharacterAvatar.EquipCategory.MascotR
				, GameTextBank.GameTextList.GetTable("MyRoom", "EQUIP_TYPE_06").text);
			loc_empty_name_map.Add((int)CharacterAvatar.EquipCategory.MascotL
				, GameTextBank.GameTextList.GetTable("MyRoom", "EQUIP_TYPE_07").text);
			loc_empty_name_map.Add((int)CharacterAvatar.EquipCategory.MascotRU
				, GameTextBank.GameTextList.GetTable("MyRoom", "EQUIP_TYPE_10").text);
			loc_empty_name_map.Add((int)CharacterAvatar.EquipCategory.MascotLU
				, GameTextBank.GameTextList.GetTable("MyRoom", "EQUIP_TYPE_11").text);

			empty_name_map_ = loc_empty_name_map;

			manager_= manager;

			// Each slot button reports its own index, which OutCoordination turns into a category
			// through category_map_.
			for (int i = 0; i < coordination_button_list_.Length; i++) {
				coordination_button_list_[i].return_flag = i;
				coordination_button_list_[i].SetDelegate(OutCoordination);
			}
			close_button_.SetDelegate(OutChangeCancelClothes);
			select_button_.SetDelegate(OutChangeClothes);
			change_clothes_.manager = manager;
			// The panel starts in appearance mode, so the labels are first filled from the display
			// avatar.
			SetAvatarLabels(true);

			muffler_button_.SetDelegate(MufflerSetButton);
			muffler_obj_.SetActive(GameSystem.user.display_avatar.muffler);

			// Each tab returns the equip type it switches to, and ChangeCoordinationTab stores
			// that flag.
			appearance_off_tab_.SetDelegate(ChangeCoordinationTab);
			appearance_off_tab_.return_flag = (int)EquipmentData.EquipType.APPEARANCE;
			performance_off_tab_.SetDelegate(ChangeCoordinationTab);
			performance_off_tab_.return_flag = (int)EquipmentData.EquipType.STATUS;

			// With game width W the panel sits at x = -(W / 2) - 10, just past the left edge; the
			// slides in MoveSetCoordination are relative to this position.
			transform.localPosition = new Vector3(-(GameSystem.GetGameWidth() / 2) - COORDINATION_POSITION_OFFSET, 153, 0);

			// The curtain anchor sits one screen width plus the offset to the right; OnCurtainLoad
			// attaches the curtain under it.
			curtain_anchor_.localPosition = new Vector3(GameSystem.GetGameWidth() + COORDINATION_POSITION_OFFSET, -190, 0);
		}

		private void ChangeCoordinationTab(int in_flag)
		{
			// Both tabs flip their active state together, so whichever was visible is hidden and
			// the other appears.
			performance_off_tab_.gameObject.SetActive(!performance_off_tab_.gameObject.activeSelf);
			appearance_off_tab_.gameObject.SetActive(!appearance_off_tab_.gameObject.activeSelf);

			select_clothes_type_ = in_flag;

			// The muffler toggle changes display_avatar, so its button is shown only in appearance
			// mode.
			switch(in_flag)
			{
			case (int)EquipmentData.EquipType.STATUS:
				coordination_base_sprite_.spriteName = "myroom_frame_02";
				muffler_button_.gameObject.SetActive(false);
				break;

			case (int)EquipmentData.EquipType.APPEARANCE:
				coordination_base_sprite_.spriteName = "myroom_frame_001";
				muffler_button_.gameObject.SetActive(true);
				break;
			}

			// Refills every slot label from the avatar set that matches the new mode.
			SetAvatarLabels(IsTypeAppearance());
		}

		public void ActiveSetCoordination(bool active)
		{
			set_coordination_object_.SetActive(active);
		}

		/// <summary>
		/// Slides target_obj horizontally from its current local x; in_check true moves it right by
		/// 320 + move_merge_, false moves it left by the same amount, e.g. x -330 ends at 52 going
		/// in and back at -330 going out. Because the move is relative, in and out calls must pair
		/// up or the object drifts. When end_method is set, iTween sends that message to this
		/// object with in_check once the move ends.
		/// </summary>
		public void MoveSetCoordination(bool in_check, GameObject target_obj = null, string end_method = "")
		{
			table_.Clear();
			// With no target given, a move in also ends by calling MoveCoordinationEnd.
			if (target_obj == null) {
				if(in_check) {
					table_.Add("oncompletetarget", gameObject);
					table_.Add("oncomplete", "MoveCoordinationEnd");
				}
			}
			if(target_obj == null) {
				target_obj = set_coordination_object_;
			}

			float end_x;
			if (in_check) {
				float base_x = target_obj.transform.localPosition.x + 320.0f;
				end_x = base_x + move_merge_;
				table_.Add("x", end_x);
			} else {
				end_x = target_obj.transform.localPosition.x - 320.0f - move_merge_;
				table_.Add("x", end_x);
			}
			// An empty end_method means the move has no completion callback.
			if(end_method != string.Empty) {
				table_.Add("oncompletetarget", gameObject);
				table_.Add("oncomplete", end_method);
				table_.Add("oncompleteparams", in_check);
			}
			// Local coordinates, to match the local positions set in Initialize.
			table_.Add("time", move_time_);
			table_.Add("islocal", true);
			table_.Add("easetype", iTween.EaseType.easeOutQuart);
			iTween.MoveTo(target_obj, table_);
		}

		/// <summary>
		/// The slot buttons also have their colliders toggled; the muffler button only has its
		/// component toggled.
		/// </summary>
		public void ButtonEnableActive(bool active)
		{
			for (int i = 0; i < coordination_button_list_.Length; i++) {
				coordination_button_list_[i].enabled = active;
				coordination_button_list_[i].collider.enabled = active;
			}
			muffler_button_.enabled = active;
		}

		public void MufflerIconActive()
		{
			muffler_obj_.SetActive(GameSystem.user.display_avatar.muffler);
		}

		/// <summary>
		/// Runs when the outfit list finishes sliding back in; the load-error flag from
		/// ChangeClothes decides whether a button layer is added and the daily print is shown.
		/// </summary>
		private void MoveCoordinationEnd()
		{
			if (change_clothes_.is_load_error == false) {
				GameSystem.button_controller.NextLayer();
			}
			StartCoroutine (DailyPrintUpdate ());
		}

		/// <summary>
		/// On success it waits frame by frame for the daily print to end, then resets all button
		/// flags; after a load error it only clears the flag, so the next return starts clean.
		/// </summary>
		private IEnumerator DailyPrintUpdate()
		{
			if (change_clothes_.is_load_error == false) {
				GameSystem.daily_print.InScene();
				while (!GameSystem.daily_print.is_end) {
					yield return null;
				}
				GameSystem.button_controller.ResetButtonFlagAll();
			} else {
				change_clothes_.is_load_error = false;
			}
		}

		/// <summary>
		/// Completion message of the change list sliding out, reached from both the select and the
		/// close paths.
		/// </summary>
		private void InCoordination()
		{
			MoveSetCoordination(true, set_coordination_object_, "MoveCoordinationEnd");
			// Re-enables the page arrows that OutCoordination disabled.
			manager_.myroom_menu_.page_num_list.SetArrowColliderActive(true);
			change_clothes_obj_.SetActive(false);
			SetAvatarLabels(IsTypeAppearance());
		}

		/// <summary>
		/// Completion of the outfit list sliding out: slides the change list in and opens it on
		/// select_category_ with the avatar set for the current mode.
		/// </summary>
		private void InChangeClothes()
		{
			MoveSetCoordination(true, change_clothes_obj_, "SetBackKey");
			change_clothes_.OpenList(select_category_, !IsTypeAppearance() ? GameSystem.user.avatar.avatars : GameSystem.user.display_avatar.avatars, IsTypeAppearance());
		}

		/// <summary>
		/// The Android back key acts as the close button only once the change list is fully in.
		/// </summary>
		private void SetBackKey()
		{
			android_back_key_.SetSendMessageObject (close_button_.gameObject, "OnClick");
		}

		/// <summary>
		/// Handler for a slot button, whose flag is its index. The category has to be set before
		/// the slide starts, because InChangeClothes reads it when the slide ends.
		/// </summary>
		private void OutCoordination(int flag)
		{
			GameSystem.button_controller.NextLayer();
			OpenCategorySet (flag);
			MoveSetCoordination(false, set_coordination_object_, "InChangeClothes");
			manager_.myroom_menu_.page_num_list.SetArrowColliderActive(false);
			// Activated before it slides in, so it is visible during the move.
			change_clothes_obj_.SetActive(true);
		}

		/// <summary>
		/// Select path: the back key is unbound so it cannot trigger close mid-change, then
		/// ChangeingClothes applies the outfit.
		/// </summary>
		private void OutChangeClothes(int flag)
		{
			android_back_key_.SetSendMessageObject (null, "OnClick");

			GameSystem.button_controller.BackLayer();
			StartCoroutine (ChangeingClothes ());
		}

		/// <summary>
		/// Close path: discards unapplied choices on the avatar before sliding back; no curtain or
		/// reflection runs.
		/// </summary>
		private void OutChangeCancelClothes(int flag)
		{
			android_back_key_.SetSendMessageObject (null, "OnClick");

			change_clothes_.AvaterResetClothes();
			MoveSetCoordination(false, change_clothes_obj_, "InCoordination");
		}

		/// <summary>
		/// Waits for the curtain and the reflection to finish before sliding the change list out,
		/// so the outfit list is refreshed after the new equipment is in place.
		/// </summary>
		private IEnumerator ChangeingClothes()
		{
			yield return StartCoroutine(OnCurtainLoad(false));

			GameSystem.button_controller.BackLayer();

			MoveSetCoordination(false, change_clothes_obj_, "InCoordination");
		}

		/// <summary>
		/// Applies pending clothing changes. The curtain is taken from the pool once, placed under
		/// curtain_anchor_ at depth 10, and reused. When ChangeClothes reports a change, a button
		/// layer blocks input, the curtain animation plays, ReflectionAvatar loads the new
		/// equipment, and the curtain plays again; status mode skips both curtain steps. With no
		/// change it finishes at once.
		/// </summary>
		private IEnumerator OnCurtainLoad(bool change_muffler)
		{
			if (curtain_ == null) {
				Transform curtain_trans = GameSystem.scene_controller.PoolObjectCreate(curtain_trans_);
				curtain_trans.parent = curtain_anchor_;
				curtain_trans.localPosition = Vector3.zero;
				curtain_trans.localScale = Vector3.one;

				curtain_ = curtain_trans.GetComponent<Curtain>();
				curtain_.panel.depth = 10;
			}

			if(change_clothes_.IsChange())
			{
				GameSystem.button_controller.NextLayer();

				if(IsTypeAppearance())
				{
					curtain_.CurtainMoveStart();
					while(curtain_.is_playing)
					{
						yield return true;
					}
				}

				// ReflectionAvatar runs as its own coroutine, so this loop polls is_loading each
				// frame until it clears.
				StartCoroutine(change_clothes_.ReflectionAvatar(change_muffler, select_clothes_type_));
				while(change_clothes_.is_loading)
				{
					yield return true;
				}

				if(IsTypeAppearance())
				{
					curtain_.CurtainMoveStart();
					while(curtain_.is_playing)
					{
						yield return true;
					}
				}

				GameSystem.button_controller.BackLayer();
			}
		}

		/// <summary>
		/// true reads the display avatar and false the real avatar; all eleven slots are refreshed.
		/// </summary>
		private void SetAvatarLabels(bool in_change_type = true)
		{
			SetAvaterName((int)EquipCategory.cane, avatar_labels_.cane, avatar_levels_.cane, in_change_type);
			SetAvaterName((int)EquipCategory.cloth, avatar_labels_.cloth, avatar_levels_.cloth, in_change_type);
			SetAvaterName((int)EquipCategory.cloak, avatar_labels_.cloak, avatar_levels_.cloak, in_change_type);
			SetAvaterName((int)EquipCategory.Shoes, avatar_labels_.shoes, avatar_levels_.shoes, in_change_type);
			SetAvaterName((int)EquipCategory.accessory, avatar_labels_.accessory, avatar_levels_.accessory, in_change_type);
			SetAvaterName((int)EquipCategory.accessory_eye, avatar_labels_.accessory_eye, avatar_levels_.accessory_eye, in_change_type);
			SetAvaterName((int)EquipCategory.accessory_hair, avatar_labels_.accessory_hair, avatar_levels_.accessory_hair, in_change_type);
			SetAvaterName((int)EquipCategory.MascotR, avatar_labels_.mascotR, avatar_levels_.mascotR, in_change_type);
			SetAvaterName((int)EquipCategory.MascotL, avatar_labels_.mascotL, avatar_levels_.mascotL, in_change_type);
			SetAvaterName((int)EquipCategory.MascotRU, avatar_labels_.mascotRU, avatar_levels_.mascotRU, in_change_type);
			SetAvaterName((int)EquipCategory.MascotLU, avatar_labels_.mascotLU, avatar_levels_.mascotLU, in_change_type);
		}
		
		/// <summary>
		/// Fills one slot's name and level labels. Found equipment is shown left-aligned at x -112
		/// in bright colours with its level; an empty slot turns grey and centred with the
		/// placeholder text. In status mode an empty slot instead falls back to the display
		/// avatar's item, shown left-aligned in grey.
		/// </summary>
		private void SetAvaterName(int category, UILabel name_label, UILabel level_label, bool in_change_type)
		{
			// A fresh AvatarData holds only the id, category and colour from whichever avatar set
			// the flag picks.
			AvatarData	avater = new AvatarData ();
			//表示アバターの色が空の場合があるので、どちらのアバターか判別するフラグで判断する
			if(in_change_type)
			{
				avater.avatar_id = GameSystem.user.display_avatar.avatars[category].avatar_id;
				avater.avatar_category_id = GameSystem.user.display_avatar.avatars[category].avatar_category_id;
				avater.avatar_color_id = GameSystem.user.display_avatar.avatars[category].avatar_color_id;
			}
			else
			{
				avater.avatar_id = GameSystem.user.avatar.avatars[category].avatar_id;
				avater.avatar_category_id = GameSystem.user.avatar.avatars[category].avatar_category_id;
				avater.avatar_color_id = GameSystem.user.avatar.avatars[category].avatar_color_id;
			}
			EquipmentData equip = GetSelectEquipment(avater, category);

			Vector3 pos = Vector3.zero;
			// An equipment id of -1 is treated the same as no match.
			if (equip != null && equip.id != -1) {
				name_label.pivot = UIWidget.Pivot.Left;
				name_label.text = equip.name;
				name_label.alignment = NGUIText.Alignment.Left;
				name_label.color = new Color(1, 0.976f, 0.803f);
				name_label.effectColor = new Color(0.301f, 0.105f, 0.007f);

				pos = name_label.transform.localPosition;
				pos.x = -112.0f;
				name_label.transform.localPosition = pos;

				level_label.gameObject.SetActive(true);
				level_label.text = equip.plus_level;
				level_label.color = new Color(0.0f, 1.0f, 1.0f);
				level_label.effectColor = new Color(0.0f, 0.0f, 0.0f);

				pos = level_label.transform.localPosition;
				Vector3 name_pos = name_label.transform.localPosition;
				// The level label sits right after the printed name: a name at -112 with a printed
				// width of 80 puts the level at -32.
				pos.x = name_pos.x + name_label.printedSize.x;
				level_label.transform.localPosition = pos;
				
			}
			else
			{
				level_label.gameObject.SetActive(false);
				name_label.color = new Color(0.827f, 0.827f, 0.827f);
				name_label.effectColor = new Color(0.227f, 0.227f, 0.227f);

				name_label.alignment = NGUIText.Alignment.Center;
				name_label.pivot = UIWidget.Pivot.Center;
				pos = name_label.transform.localPosition;
				pos.x = 0.0f;
				name_label.transform.localPosition = pos;
				// Only status mode has a fallback; in appearance mode an empty slot always gets
				// the placeholder.
				if(in_change_type == false)
				{
					// Unlike the first lookup, this result is not checked for id -1.
					equip = GetSelectEquipment(GameSystem.user.display_avatar.avatars[category], category);

					if(equip != null)
					{
						name_label.pivot = UIWidget.Pivot.Left;
						name_label.alignment = NGUIText.Alignment.Left;
						name_label.text = equip.name;
						pos.x = -112.0f;
						name_label.transform.localPosition = pos;
						
						level_label.gameObject.SetActive(true);
						level_label.text = equip.plus_level;
						level_label.color = new Color(0.827f, 0.827f, 0.827f); 
						level_label.effectColor = new Color(0.227f, 0.227f, 0.227f);
						
						pos = level_label.transform.localPosition;
						pos.x = name_label.transform.localPosition.x + name_label.printedSize.x;
						level_label.transform.localPosition = pos;
						// Returning here skips the placeholder assignment below.
						return;
					}
				}
				// Initialize adds an entry for every category SetAvatarLabels passes; a missing
				// key would make the indexer throw.
				name_label.text = empty_name_map_[category];
			}
		}
		
		/// <summary>
		/// Returns the first equipment whose id and colour match the avatar entry and whose
		/// category matches the slot, excluding both inner-wear items; null when nothing matches.
		/// </summary>
		private EquipmentData GetSelectEquipment(AvatarData in_avatar, int in_category)
		{
			return AppGameData.temporary.equipment_data_list.FirstOrDefault( a => a.id == in_avatar.avatar_id 
			                                                                && a.equip_id != CharacterAvatar.AvatarUtil.MAN_INNER
			               && a.equip_id != CharacterAvatar.AvatarUtil.WOMAN_INNER
			               && a.category == AvatarUtil.GetAvatarCategory(in_category) 
			               && a.color == in_avatar.avatar_color_id);

		
		}

		/// <summary>
		/// An unknown index leaves select_category_ at -1 and logs an error, and OpenList later
		/// receives that -1.
		/// </summary>
		private void OpenCategorySet(int category)
		{
			if (category_map_.ContainsKey(category)) {
				select_category_ = category_map_[category];
			}else{
				select_category_ = -1;
				Debug.LogError("+++++ no category +++++");
			}
		}

		/// <summary>
		/// The button layer blocks input while the muffler change runs.
		/// </summary>
		private void MufflerSetButton(int flag)
		{
			GameSystem.button_controller.NextLayer();
			StartCoroutine(MufflerChange());
		}

		/// <summary>
		/// Flips the muffler flag first, so the icon and the change data show the new state, then
		/// applies it through OnCurtainLoad with change_muffler true. After the layer is removed, a
		/// successful load shows the daily print under a new layer and resets all button flags at
		/// the end.
		/// </summary>
		private IEnumerator MufflerChange()
		{
			//ミュフラーをつけたか外したかの状態を切り替えてサーバーに送るデータ作成
			GameSystem.user.display_avatar.muffler = !GameSystem.user.display_avatar.muffler;
			manager_.myroom_menu_.myroom_coordination.MufflerIconActive();
			change_clothes_.MufflerSetChange(IsTypeAppearance());

			yield return StartCoroutine(OnCurtainLoad(true));

			GameSystem.button_controller.BackLayer();

			if(change_clothes_.is_load_error == false)
			{
				GameSystem.button_controller.NextLayer();

				GameSystem.daily_print.InScene();
				while (!GameSystem.daily_print.is_end) {
					yield return null;
				}

				GameSystem.button_controller.ResetButtonFlagAll();
			}
		}

		private bool IsTypeAppearance()
		{
			return (select_clothes_type_ == (int)EquipmentData.EquipType.APPEARANCE);
		}
		private bool IsTypePerformance()
		{
			return (select_clothes_type_ == (int)EquipmentData.EquipType.STATUS);
		}
		
		/// <summary>
		/// Frees the curtain's textures, drops the button delegates so they stop calling into this
		/// object, and clears the references.
		/// </summary>
		private void OnDestroy()
		{
			if(curtain_ != null){
				curtain_.OnDestroyTexture();
			}
		
			close_button_.DelegateClear ();
			select_button_.DelegateClear();
			muffler_button_.DelegateClear();

			for (int i = 0; i < coordination_button_list_.Length; i++) {
				coordination_button_list_[i].DelegateClear();
			}

			set_coordination_object_ = null;
			change_clothes_obj_ = null;
			close_button_ = null;
			select_button_ = null;
			change_clothes_ = null;
			avatar_labels_ = null;
			coordination_button_list_ = null;
			muffler_button_ = null;
			muffler_obj_ = null;
			curtain_trans_ = null;
			curtain_anchor_ = null;
			android_back_key_ = null;
			manager_ = null;
			table_ = null;
			curtain_ = null;
		}
	}
}

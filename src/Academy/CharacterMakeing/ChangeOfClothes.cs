/*
 * Drives an avatar-editing screen where hair, face and eye-colour entries are picked from lists
 * parsed out of two JSON text assets, one list per sex. ChangeOfClothes owns the parsed data and
 * the labels, ChangeOfClothesItem draws one row, and ChangeOfClothesList reacts to taps. A tap
 * runs a fixed chain: move the avatar out, record the pre-change parts once, write the new part
 * ids to the controller, rebuild the texture, then move the avatar back in. A flag and a button
 * layer stay set until that chain ends, so a second tap is ignored while one is running. Part ids
 * are handled as eight-digit strings, with the middle three digits used as the avatar id.
 */
using Academy.CharacterAvatar;
using Academy.Common;
using Academy.Equipment;
using Academy.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Academy.CharacterMakeing
{
	public class ChangeOfClothes : CharacterMakeingObjectBase
	{
		public enum ChangeOfClothesType
		{
			kSelectClothesType = 0,
			kChangeClothes = 1
		}

		private const string BIRTHDAY_CHANGE_BUTTON_ON_NAME = "other_btn_19";
		private const string BIRTHDAY_CHANGE_BUTTON_OFF_NAME = "other_btn_20";

		[SerializeField]
		private DecisionButton name_button_;

		[SerializeField]
		private DecisionButton hair_button_;

		[SerializeField]
		private DecisionButton face_button_;

		[SerializeField]
		private DecisionButton eye_button_;

		[SerializeField]
		private DecisionButton sex_and_birthday_button_;

		[SerializeField]
		private UISprite change_of_clothse_title_;

		[SerializeField]
		private UISprite change_of_clothse_window_;

		[SerializeField]
		private MoveCurveAnimation change_of_clothes_select_animation_;

		[SerializeField]
		private TextAsset man_avater_data_text_;

		[SerializeField]
		private TextAsset woman_avater_data_text_;

		[SerializeField]
		private ChangeOfClothesList change_of_clothes_list_;

		[SerializeField]
		private ChangeOfClothesItem change_of_clothse_item_master_;

		[SerializeField]
		private Transform list_gried_transform_;

		[SerializeField]
		private UISprite sex_and_birthday_sprite_;

		[SerializeField]
		private UISprite sex_and_birthday_pop_sprite_;

		[SerializeField]
		private UILabel hair_label_;

		[SerializeField]
		private UILabel face_label_;

		[SerializeField]
		private UILabel eye_label_;

		[SerializeField]
		private UILabel input_birthday_labe_;

		[SerializeField]
		private MoveCurveAnimation sex_and_birthday_popup_;

		private AvatarData old_avater_data_;

		[SerializeField]
		private List<MoveCurveAnimation> clothes_move_list_ = new List<MoveCurveAnimation>();

		/// <summary>
		/// Holds two lists: index 0 comes from man_avater_data_text_ and index 1 from
		/// woman_avater_data_text_. Every lookup uses GameSystem.user.parameter.sex - 1, so a sex
		/// outside 1..2 throws.
		/// </summary>
		private List<List<ChangeOfClothesData>> list_list_avater_data_list_ = new List<List<ChangeOfClothesData>>();

		/// <summary>
		/// A list shorter than this gets no scrolling, but only while the user is not yet created.
		/// </summary>
		private readonly int SCROLL_LIMIT_MAX = 5;

		public DecisionButton hair_button
		{
			get
			{
				return hair_button_;
			}
		}

		public DecisionButton face_button
		{
			get
			{
				return face_button_;
			}
		}

		public DecisionButton eye_button
		{
			get
			{
				return eye_button_;
			}
		}

		public DecisionButton sex_and_birthday_button
		{
			get
			{
				return sex_and_birthday_button_;
			}
		}

		public UILabel input_birthday_labe
		{
			get
			{
				return input_birthday_labe_;
			}
		}

		public UISprite change_of_clothse_title
		{
			get
			{
				return change_of_clothse_title_;
			}
		}

		public UISprite change_of_clothse_window
		{
			get
			{
				return change_of_clothse_window_;
			}
		}

		public MoveCurveAnimation change_of_clothes_select_animation
		{
			get
			{
				return change_of_clothes_select_animation_;
			}
		}

		public List<List<ChangeOfClothesData>> list_list_avater_data_list
		{
			get
			{
				return list_list_avater_data_list_;
			}
		}

		public ChangeOfClothesList change_of_clothes_list
		{
			get
			{
				return change_of_clothes_list_;
			}
		}

		public Transform list_gried_transform
		{
			get
			{
				return list_gried_transform_;
			}
		}

		public AvatarData old_avater_data
		{
			get
			{
				return old_avater_data_;
			}
			set
			{
				old_avater_data_ = value;
			}
		}

		public int select_category_ { get; set; }

		/// <summary>
		/// The controller must be set by the base call first, because RestAvaterData writes into
		/// contrller_. The JSON is parsed on each call and appended to the list, so a second call
		/// would add two more lists after the first two. A user not yet created is given sex 2,
		/// which selects the second list.
		/// </summary>
		public override void Preparation(CharacterMakeingController in_controller)
		{
			base.Preparation(in_controller);
			change_of_clothes_list_.Init(change_of_clothse_item_master_);
			List<ChangeOfClothesData> item = new List<ChangeOfClothesData>(LitJson.JsonMapper.ToObject<ChangeOfClothesData[]>(man_avater_data_text_.text));
			list_list_avater_data_list_.Add(item);
			item = new List<ChangeOfClothesData>(LitJson.JsonMapper.ToObject<ChangeOfClothesData[]>(woman_avater_data_text_.text));
			list_list_avater_data_list_.Add(item);
			if (!in_controller.IsCreatedUser())
			{
				GameSystem.user.parameter.sex = 2;
			}
			RestAvaterData();
		}

		public override void Hide(CharacterMakeingObjectBase.HideStates hide_status)
		{
		}

		/// <summary>
		/// The scroll view is re-enabled before the check, so a short list shown earlier does not
		/// leave scrolling off for a longer one. Labels are refreshed last, after the rows are
		/// built and coloured.
		/// </summary>
		public void CreateChangeOfClothseList(List<ChangeOfClothesData> in_data_list)
		{
			change_of_clothes_list_.ui_scroll_view.enabled = true;
			if (in_data_list.Count < SCROLL_LIMIT_MAX && !contrller_.IsCreatedUser())
			{
				change_of_clothes_list_.ui_scroll_view.enabled = false;
			}
			change_of_clothes_list_.CreateList(in_data_list);
			change_of_clothes_list_.SetNameColor();
			change_of_clothes_list_.ResetPosition();
			SetSelectClothesName();
		}

		/// <summary>
		/// Sets the new data on the coordinator, then waits for MakeTex to finish; in_make_finish
		/// is handed to MakeTex, which takes it as its finish callback.
		/// </summary>
		public IEnumerator ChangeAvater(AvatarData in_avater_data, CharacterCoordinator.MakeFinish in_make_finish)
		{
			contrller_.avater_data.character_coordinator_.SetAvatarData(in_avater_data);
			yield return StartCoroutine(contrller_.avater_data.character_coordinator_.MakeTex(in_make_finish));
		}

		/// <summary>
		/// Rows are despawned before the item list is cleared, so the despawn loop still sees every
		/// row.
		/// </summary>
		public void ClearChageOfClothseList()
		{
			change_of_clothes_list_.AllDespown();
			change_of_clothes_list_.ItemListClear();
			change_of_clothes_list_.transform.localPosition = Vector3.zero;
		}

		/// <summary>
		/// Resets the default selection for the current sex and writes the defaults to the
		/// controller. Eye entries select only id 0. Other entries are selected when digits four to
		/// six of the zero-padded id are 000, e.g. 12000045 gives "000" and is selected, while
		/// 12034500 gives "034" and is not. If several hair or face entries match, the last one
		/// wins in part_hair_ or part_face_.
		/// </summary>
		public void RestAvaterData()
		{
			foreach (ChangeOfClothesData item in list_list_avater_data_list_[GameSystem.user.parameter.sex - 1])
			{
				if (item.category == 4)
				{
					if (item.id == 0)
					{
						item.is_select_item = true;
						contrller_.character_makeing_data.part_eye_ = 0;
					}
					else
					{
						item.is_select_item = false;
					}
				}
				else if (int.Parse(item.id.ToString("D8").Substring(3, 3)) == 0)
				{
					item.is_select_item = true;
					switch (item.category)
					{
					case 2:
						contrller_.character_makeing_data.part_hair_ = item.id;
						break;
					case 3:
						contrller_.character_makeing_data.part_face_ = item.id;
						break;
					}
				}
				else
				{
					item.is_select_item = false;
				}
			}
		}

		/// <summary>
		/// Hair and eye labels match on the full id. Face entries match against part_face_ with its
		/// last two digits replaced by 00, e.g. 10200305 becomes 10200300. Substring(0, 6) throws
		/// if part_face_ has fewer than six digits.
		/// </summary>
		public void SetSelectClothesName()
		{
			foreach (ChangeOfClothesData item in list_list_avater_data_list_[GameSystem.user.parameter.sex - 1])
			{
				switch (item.category)
				{
				case 2:
					if (item.id == contrller_.character_makeing_data.part_hair_)
					{
						hair_label_.text = item.name;
					}
					continue;
				case 3:
				{
					string face_id_text = contrller_.character_makeing_data.part_face_.ToString().Substring(0, 6) + "00";
					if (item.id == int.Parse(face_id_text))
					{
						face_label_.text = item.name;
					}
					continue;
				}
				// Only eye entries leave the switch and reach the eye comparison below; every
				// other case continues the loop.
				case 4:
					break;
				default:
					continue;
				}
				if (item.id == contrller_.character_makeing_data.part_eye_)
				{
					eye_label_.text = item.name;
				}
			}
			// For a user who already exists, each label turns red when the controller reports that
			// part as changed, and white otherwise.
			if (contrller_.IsCreatedUser())
			{
				Color color = (!contrller_.IsChangeHair()) ? Color.white : Color.red;
				hair_label_.gradientTop = color;
				hair_label_.gradientBottom = color;
				color = (!contrller_.IsChangeFaceOnly()) ? Color.white : Color.red;
				face_label_.gradientTop = color;
				face_label_.gradientBottom = color;
				color = (!contrller_.IsChangeEye()) ? Color.white : Color.red;
				eye_label_.gradientTop = color;
				eye_label_.gradientBottom = color;
			}
		}

		/// <summary>
		/// Plays every animation in direction 1, but only the last one gets the callback, so in_end
		/// fires once. An empty clothes_move_list_ throws here.
		/// </summary>
		public void StartClothesListMove(Action in_end = null)
		{
			for (int i = 0; i < clothes_move_list_.Count - 1; i++)
			{
				clothes_move_list_[i].StartAnimation(1, null);
			}
			clothes_move_list_[clothes_move_list_.Count - 1].StartAnimation(1, in_end);
		}

		/// <summary>
		/// Same as StartClothesListMove, but plays direction 0.
		/// </summary>
		public void EndClothesListMove(Action in_end)
		{
			for (int i = 0; i < clothes_move_list_.Count - 1; i++)
			{
				clothes_move_list_[i].StartAnimation(0, null);
			}
			clothes_move_list_[clothes_move_list_.Count - 1].StartAnimation(0, in_end);
		}

		public void ActiveClothesList(bool in_active)
		{
			for (int i = 0; i < clothes_move_list_.Count; i++)
			{
				clothes_move_list_[i].gameObject.SetActive(in_active);
			}
		}

		/// <summary>
		/// A created user whose personal info is not registered gets the off sprite and no popup,
		/// whatever in_active is. Otherwise in_active picks between the looping popup with its
		/// label hidden and the stopped popup with the birthday label shown. The button sprite
		/// depends on whether the user already exists.
		/// </summary>
		public void ChangeUserSexAndBirthdaySprite(bool in_active)
		{
			bool flag = contrller_.IsCreatedUser();
			if (flag && !GameSystem.user.IsRegisteredUserPersonalInfo())
			{
				sex_and_birthday_sprite_.spriteName = BIRTHDAY_CHANGE_BUTTON_OFF_NAME;
				sex_and_birthday_pop_sprite_.gameObject.SetActive(false);
				return;
			}
			if (in_active)
			{
				sex_and_birthday_pop_sprite_.transform.localPosition = Vector3.zero;
				sex_and_birthday_popup_.StartAnimation(0, null);
				sex_and_birthday_sprite_.spriteName = ((!flag) ? "Charam_btn_05" : BIRTHDAY_CHANGE_BUTTON_ON_NAME);
				sex_and_birthday_pop_sprite_.spriteName = "Charam_msg";
				input_birthday_labe_.gameObject.SetActive(false);
			}
			else
			{
				sex_and_birthday_popup_.StopLoopAnimation(Vector3.zero);
				sex_and_birthday_sprite_.spriteName = ((!flag) ? "Charam_btn_07" : BIRTHDAY_CHANGE_BUTTON_ON_NAME);
				sex_and_birthday_pop_sprite_.spriteName = "Charam_msg_01";
				input_birthday_labe_.gameObject.SetActive(true);
				sex_and_birthday_pop_sprite_.transform.localPosition = new Vector3(0f, 0f, 0f);
			}
			sex_and_birthday_pop_sprite_.MakePixelPerfect();
		}

		/// <summary>
		/// Clears each button's delegates and drops the reference, so no button keeps handlers that
		/// point into this destroyed object.
		/// </summary>
		private void OnDestroy()
		{
			if (name_button_ != null)
			{
				name_button_.DelegateClear();
				name_button_ = null;
			}
			if (hair_button_ != null)
			{
				hair_button_.DelegateClear();
				hair_button_ = null;
			}
			if (face_button_ != null)
			{
				face_button_.DelegateClear();
				face_button_ = null;
			}
			if (eye_button_ != null)
			{
				eye_button_.DelegateClear();
				eye_button_ = null;
			}
			if (sex_and_birthday_button_ != null)
			{
				sex_and_birthday_button_.DelegateClear();
				sex_and_birthday_button_ = null;
			}
		}
	}
	/// <summary>
	/// is_select_item is the only selection state, and the list rows read it when they are
	/// coloured.
	/// </summary>
	public class ChangeOfClothesData : EquipmentBaseData
	{
		public bool is_select_item;
	}
	public class ChangeOfClothesItem : BaseItem<ChangeOfClothesData>
	{
		[SerializeField]
		private UILabel item_name_;

		[SerializeField]
		private UISprite background_sprite_;

		[SerializeField]
		private UISprite sample_eye_sprite_;

		/// <summary>
		/// Eye entries show a sample sprite named from their id padded to two digits, e.g. id 3
		/// gives "Charam_eyecolor_03", and get a 220-wide background. All other categories hide
		/// that sprite and get a 290-wide background.
		/// </summary>
		public override void SetItem(ChangeOfClothesData in_item_data, PushItemDelegate in_delegate)
		{
			base.SetItem(in_item_data, in_delegate);
			item_name_.text = item_data_.name;
			SetNameColor();
			switch (in_item_data.category)
			{
			default:
				sample_eye_sprite_.gameObject.SetActive(false);
				sample_eye_sprite_.gameObject.SetActive(false);
				background_sprite_.width = 290;
				break;
			case 4:
				sample_eye_sprite_.gameObject.SetActive(true);
				sample_eye_sprite_.spriteName = "Charam_eyecolor_" + in_item_data.id.ToString("D2");
				background_sprite_.width = 220;
				break;
			}
			item_name_.MarkAsChanged();
		}

		/// <summary>
		/// Moves the sample eye sprite back under this row's own transform before the row is
		/// despawned.
		/// </summary>
		public void ClearItem()
		{
			sample_eye_sprite_.transform.parent = base.transform;
		}

		/// <summary>
		/// Selected rows use bright red; all other rows use dark red (0.2, 0, 0).
		/// </summary>
		public void SetNameColor()
		{
			if (item_data_.is_select_item)
			{
				item_name_.gradientTop = Color.red;
				item_name_.gradientBottom = Color.red;
			}
			else
			{
				item_name_.gradientTop = new Color(0.2f, 0f, 0f);
				item_name_.gradientBottom = new Color(0.2f, 0f, 0f);
			}
		}
	}
	/// <summary>
	/// Each row tap starts the out-load-in chain. is_avater_load_ stays true from the tap until
	/// AvaterInMoveEnd, and item_data_ holds the tapped entry for every step of that chain.
	/// </summary>
	public class ChangeOfClothesList : BaseList<ChangeOfClothesData>
	{
		[SerializeField]
		private ChangeOfClothes change_of_clothes_;

		private bool is_avater_load_;

		private ChangeOfClothesData item_data_;

		public bool is_avater_load
		{
			get
			{
				return is_avater_load_;
			}
		}

		/// <summary>
		/// Taps during a load are ignored, and so are taps on the row that is already selected.
		/// NextLayer is called here and is matched by BackLayer in AvaterInMoveEnd. The outward
		/// move runs horizontally, and its end starts the load.
		/// </summary>
		protected override void PushItemDelegate(ChangeOfClothesData in_item_data)
		{
			if (is_avater_load_)
			{
				return;
			}
			if (in_item_data.is_select_item)
			{
				return;
			}
			is_avater_load_ = true;
			item_data_ = in_item_data;
			item_data_.is_select_item = true;
			GameSystem.button_controller.NextLayer();
			CharacterMakeingController contrller_ = change_of_clothes_.contrller;
			contrller_.avater_data.move_animation_.move_type = MoveCurveAnimation.MoveType.kHorizontal;
			contrller_.avater_data.move_animation_.StartAnimation(0, AvaterOutMoveEnd);
		}

		/// <summary>
		/// Each row gets ClearItem before the base despawn runs.
		/// </summary>
		public override void AllDespown()
		{
			foreach (KeyValuePair<ChangeOfClothesData, Transform> item in item_object_list)
			{
				item.Value.GetComponent<ChangeOfClothesItem>().ClearItem();
			}
			base.AllDespown();
		}

		/// <summary>
		/// Other entries are deselected by comparing ids, so any entry sharing the tapped id stays
		/// selected. SetOldAvaterData runs before AvaterLoad writes the new ids, so it records the
		/// parts from before the change.
		/// </summary>
		private void AvaterOutMoveEnd()
		{
			foreach (ChangeOfClothesData item in item_list)
			{
				if (item.id != item_data_.id)
				{
					item.is_select_item = false;
				}
			}
			SetNameColor();
			SetOldAvaterData(item_data_);
			CharacterMakeingController contrller_ = change_of_clothes_.contrller;
			AvatarData avatarData = new AvatarData();
			avatarData.avatar_sex = GameSystem.user.parameter.sex;
			avatarData.avatar_category_id = item_data_.category;
			avatarData.avatar_color_id = 0;
			// Any category other than 2, 3 or 4 falls through with category 2 and an avatar_id of
			// 0.
			int in_category_id = 2;
			switch (item_data_.category)
			{
			case 2:
				in_category_id = 2;
				avatarData.avatar_id = int.Parse(item_data_.id.ToString("D8").Substring(3, 3));
				break;
			// A face uses the middle three digits of the tapped id and keeps the current eye as
			// its colour. For example, 10200300 gives avatar_id 3 and category 1.
			case 3:
			{
				in_category_id = 3;
				int face_id = item_data_.id;
				avatarData.avatar_id = int.Parse(face_id.ToString("D8").Substring(3, 3));
				avatarData.avatar_color_id = contrller_.character_makeing_data.part_eye_;
				avatarData.avatar_category_id = 1;
				break;
			}
			// An eye change keeps the current face's middle three digits and uses the tapped eye
			// id as the colour.
			case 4:
			{
				in_category_id = 4;
				int face_id = contrller_.character_makeing_data.part_face_;
				avatarData.avatar_id = int.Parse(face_id.ToString("D8").Substring(3, 3));
				avatarData.avatar_color_id = item_data_.id;
				avatarData.avatar_category_id = 1;
				break;
			}
			}
			StartCoroutine(AvaterLoad(in_category_id, avatarData, item_data_));
		}

		public void SetNameColor()
		{
			foreach (KeyValuePair<ChangeOfClothesData, Transform> item in item_object_list)
			{
				ChangeOfClothesItem component = item.Value.GetComponent<ChangeOfClothesItem>();
				component.SetNameColor();
			}
		}

		/// <summary>
		/// Eye entries are selected by full id; the others are selected by their middle three
		/// digits. For example, 12003400 matches in_avater_id 34.
		/// </summary>
		public void SetItemList(int in_avater_id)
		{
			foreach (ChangeOfClothesData item in item_list)
			{
				if (item.category == 4)
				{
					item.is_select_item = item.id == in_avater_id;
				}
				else
				{
					item.is_select_item = int.Parse(item.id.ToString("D8").Substring(3, 3)) == in_avater_id;
				}
			}
			SetNameColor();
		}

		/// <summary>
		/// Writes the full part id to the controller's avatar data; the middle-digit form goes only
		/// to the texture build. For a face, the first six digits of the entry are joined with the
		/// eye id as two digits, e.g. 10200300 with eye 5 gives 10200305. The loading icon stays on
		/// until AvartLoadEnd.
		/// </summary>
		private IEnumerator AvaterLoad(int in_category_id, AvatarData in_avater_data, ChangeOfClothesData in_item_data)
		{
			CharacterMakeingController l_contrller = change_of_clothes_.contrller;
			switch (in_category_id)
			{
			case 2:
				l_contrller.avater_data.avater_data_.avatar_category_id = in_item_data.category;
				l_contrller.avater_data.avater_data_.avatar_id = in_item_data.id;
				break;
			case 3:
				l_contrller.avater_data.avater_data_.avatar_category_id = 3;
				l_contrller.avater_data.avater_data_.avatar_id = int.Parse(in_item_data.id.ToString().Substring(0, 6) + l_contrller.character_makeing_data.part_eye_.ToString("D2"));
				break;
			case 4:
				l_contrller.avater_data.avater_data_.avatar_category_id = 4;
				l_contrller.avater_data.avater_data_.avatar_id = in_item_data.id;
				break;
			}
			l_contrller.avater_data.avater_data_.avatar_sex = GameSystem.user.parameter.sex;
			GameSystem.scene_manager.ActiveLoadingIcon(true);
			yield return StartCoroutine(change_of_clothes_.ChangeAvater(in_avater_data, AvartLoadEnd));
		}

		/// <summary>
		/// Resets the avatar's touch state and applies a fixed position and scale. It then hides
		/// the loading icon and plays the inward move, whose end finishes the chain.
		/// </summary>
		private void AvartLoadEnd()
		{
			CharacterMakeingController contrller_ = change_of_clothes_.contrller;
			contrller_.avater_data.avater_touch_.return_flag = 0;
			contrller_.SetAvaterPosition(700f, -530f);
			contrller_.SetAvaterScale(1247, 2027);
			contrller_.SetAvaterLoaclScale(1f, 1f);
			GameSystem.scene_manager.ActiveLoadingIcon(false);
			contrller_.avater_data.move_animation_.StartAnimation(1, AvaterInMoveEnd);
		}

		/// <summary>
		/// Releases the tap lock and the button layer taken in PushItemDelegate, and turns the
		/// avatar's move type back to none.
		/// </summary>
		private void AvaterInMoveEnd()
		{
			is_avater_load_ = false;
			CharacterMakeingController contrller_ = change_of_clothes_.contrller;
			contrller_.avater_data.move_animation_.move_type = MoveCurveAnimation.MoveType.kNone;
			GameSystem.button_controller.BackLayer();
		}

		/// <summary>
		/// Records the avatar only once; later taps leave the first snapshot unchanged until
		/// old_avater_data is reset to null. Faces and eyes are stored as the first six digits of
		/// part_face_ plus the eye as two digits.
		/// </summary>
		private void SetOldAvaterData(ChangeOfClothesData in_item_data)
		{
			if (change_of_clothes_.old_avater_data != null)
			{
				return;
			}
			CharacterMakeingController contrller_ = change_of_clothes_.contrller;
			AvatarData avatarData = new AvatarData();
			avatarData.avatar_sex = GameSystem.user.parameter.sex;
			avatarData.avatar_category_id = in_item_data.category;
			avatarData.avatar_color_id = 0;
			switch (avatarData.avatar_category_id)
			{
			case 2:
				avatarData.avatar_id = contrller_.character_makeing_data.part_hair_;
				break;
			case 3:
			case 4:
			{
				int face_id = contrller_.character_makeing_data.part_face_;
				string face_id_text = face_id.ToString();
				int eye_id = contrller_.character_makeing_data.part_eye_;
				avatarData.avatar_id = int.Parse(face_id_text.Substring(0, 6) + eye_id.ToString("D2"));
				break;
			}
			}
			change_of_clothes_.old_avater_data = avatarData;
		}

		/// <summary>
		/// Enables or disables the ChangeOfClothesItem component on each row, leaving its game
		/// object active.
		/// </summary>
		private void ActiveClothesList(bool in_active)
		{
			foreach (KeyValuePair<ChangeOfClothesData, Transform> item in item_object_list)
			{
				item.Value.GetComponent<ChangeOfClothesItem>().enabled = in_active;
			}
		}
	}
}

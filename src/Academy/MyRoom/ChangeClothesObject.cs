/*
 * Shows one equipment row in the avatar clothes-changing list. SetData fills the row from an
 * EquipmentData, and SetNoneData fills it with a placeholder entry for removing the item. Each
 * fill sets the name and plus-level labels and builds stat lines that compare the item with what
 * the user currently wears in that category. SetClothesDelegate must run before the row can be
 * tapped, because Click hands the stored data straight to that delegate.
 * SetCurrentSelect(ChangeClothes, int) shows the check mark when the avatar slot matches the row's
 * category, id and color, and Update re-applies a fixed collider box every frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Academy.UI;
using Academy;
using Academy.Equipment;
using Academy.CharacterAvatar;

namespace Academy.MyRoom
{
	//! アバター着せ替えシーンの、一つのパーツのデータを管理するクラス
	public class ChangeClothesObject : ButtonTemplate
	{
		// コライダーのサイズ
		const float collider_size_x = 270;
		const float collider_size_y = 70;
		// コライダーの中心の座標
		const float collider_center_x = -22;
		const float collider_center_y = -17;
		#region member
		//! アイテム名
		[SerializeField]
		UILabel equipment_name_;
		//! レベル数値
		[SerializeField]
		UILabel equipment_level_;
		//! 説明管理用のパラメータ
		[SerializeField]
		List<ChangeClothes.ParameterText> params_ = new List<ChangeClothes.ParameterText>();
		//! タップ判定用のコライダー
		[SerializeField]
		BoxCollider box_collider_;
		//! 着用中チェック画像
		[SerializeField]
		UISprite check_;
		//! 装備品データ
		EquipmentData data_;
		//! クリック時に呼ばれるデリゲートメソッド
		ClothesDelegate clothes_delegate_;

		/// <summary>
		/// Null until SetData or SetNoneData runs, and null again after OnDestroy.
		/// </summary>
		public EquipmentData equipment_data { get { return data_; } }
		#endregion

		#region delegate
		/// <summary>
		/// Receives the row's own data_ when the row is clicked.
		/// </summary>
		public delegate void ClothesDelegate(EquipmentData equipment);
		#endregion

		#region mono
		/**
		 * クリック時処理
		 */
		public override void Click()
		{
			// デリゲートメソッドを実行
			clothes_delegate_(data_);
		}

		/**
		 * クリック時のデリゲートメソッドをセット
		 */
		public void SetClothesDelegate(ClothesDelegate method)
		{
			// Click invokes this without checking it, so it has to be set before any tap reaches
			// the row.
			clothes_delegate_ = method;
		}

		/**
		 * 装備データをセットする
		 */
		public void SetData(EquipmentData data, int category)
		{
			// 装備品データをセット
			data_ = data;
			// A newly filled row always starts unhighlighted, with its name in black.
			SetCurrentSelect(false);
			// 装備品名を設定
			equipment_name_.text = data_.name;
			// 装備品レベルを設定
			equipment_level_.gameObject.SetActive(true);
			// plus_level gives an empty string for level 0 or below, so no suffix is shown; level
			// 3 shows "+3".
			equipment_level_.text = data_.plus_level;
			Vector3 position = equipment_level_.transform.localPosition;
			// Places the level label right after the rendered name: a name at x 10 with 120 units
			// of printed width puts the label at x 130.
			position.x = equipment_name_.transform.localPosition.x + equipment_name_.printedSize.x;
			equipment_level_.transform.localPosition = position;

			// パラメータテキストリストを作成する
			SetParameterTextList(category);
		}
		/**
		 * カレント選択の判別
		 */
		public void SetCurrentSelect(ChangeClothes change_clothe, int current_type)
		{
			// avatar_category_idを実際の値に変換
			int change_clothe_avatar_category_id = change_clothe.avatar_list[current_type].avatar_category_id;
			// Raw category numbers from the avatar slot and from the equipment can differ.
			int equip_category_id = data_.category;

			// Both numbers pass through GetAvatarCategory, so two raw categories that map to the
			// same avatar category compare as equal.
			change_clothe_avatar_category_id = AvatarUtil.GetAvatarCategory(change_clothe_avatar_category_id);
			equip_category_id = AvatarUtil.GetAvatarCategory(equip_category_id);

			// 表示中のものであればチェックを表示
			if (change_clothe_avatar_category_id == equip_category_id
				&& change_clothe.avatar_list[current_type].avatar_id == data_.id)
			{
				// Category and id are not enough on their own: a different color variant of the
				// same item leaves the check hidden.
				if (change_clothe.avatar_list[current_type].avatar_color_id == data_.color)
				{
					check_.alpha = 1.0f;

					return;
				}
			}
			// Reached on any mismatch, including a matching item whose color differs.
			check_.alpha = 0.0f;
		}

		/**
		 * nullのデータをセット
		 */
		public void SetNoneData()
		{
			// The placeholder uses id -1, which no real item has, so the mascot match in
			// SetParameterTextList cannot pair it with an unequipped partner slot.
			data_ = new EquipmentData();
			data_.sex = 0;
			data_.category = 0;
			data_.id = -1;
			data_.color = 0;
			data_.name = "（はずす）";
			SetCurrentSelect(false);
			
			// 装備品名を設定
			equipment_name_.text = data_.name;
			// 装備品レベルを設定はしない
			equipment_level_.gameObject.SetActive(false);
			// All stats on the placeholder are zero, so no stat lines are built and every params_
			// slot is hidden.
			SetParameterTextList(data_.category);
			check_.alpha = 0;
		}

		private void SetParameterTextList(int category)
		{
			// Lines are added in a fixed order (mp, agi, propecy, protection, addPp,
			// arcanaCaptureUp), and 0 to 5 is passed as the stat index, so slot order on screen
			// follows this order.
			List<ChangeClothes.ParameterTextData> texts = new List<ChangeClothes.ParameterTextData>();
			// 変化前のもの
			EquipmentData equipment_data = GameSystem.user.GetEquipData(category);
			// mascot_equipがあれば、その装備品を比較用とする
			// 比較元のデータはこっちになくても、
			// mascot_equipがあって、それを装備しているのであれば、それを比較対象とする処理を入れる
			EquipmentData mascot_equip = new EquipmentData();

			// Mascot categories come in pairs: 12 with 13, and 15 with 16. For example, category
			// 15 reads what is equipped in 16. Any other mascot category falls back to 12.
			if ( AvatarUtil.IsMascotCategory(category) )
			{
				int mascot_eqip_category = 12;
				if ( category == 12 )
				{
					mascot_eqip_category = 13;
				}
				else if ( category == 13 )
				{
					mascot_eqip_category = 12;
				}
				else if ( category == 15 )
				{
					mascot_eqip_category = 16;
				}
				else if ( category == 16 )
				{
					mascot_eqip_category = 15;
				}
				
				EquipmentData mac_equip = GameSystem.user.GetEquipData(mascot_eqip_category);
				
				// Both ids must be equal and at least one must be non-negative, so two empty slots
				// at -1 never count as a match.
				if ( mac_equip.id >= 0 || data_.id >= 0 )
				{
					if ( mac_equip.id == data_.id )
					{
						mascot_equip = mac_equip;
					}
				}
			}

			// Only positive stats get a line, so an item whose stats are all zero shows no lines.
			if ( data_.mp > 0 )
			{
				texts.Add(ChangeClothes.GetParameterText(equipment_data.mp, data_.mp, 0, mascot_equip.mp, true));
			}
			if ( data_.agi > 0 )
			{
				texts.Add(ChangeClothes.GetParameterText(equipment_data.agi, data_.agi, 1, mascot_equip.agi, true));
			}
			if ( data_.propecy > 0 )
			{
				texts.Add(ChangeClothes.GetParameterText(equipment_data.propecy, data_.propecy, 2, mascot_equip.propecy, true));
			}
			if ( data_.protection > 0 )
			{
				texts.Add(ChangeClothes.GetParameterText(equipment_data.protection, data_.protection, 3, mascot_equip.protection, true));
			}
			if ( data_.addPp > 0 )
			{
				texts.Add(ChangeClothes.GetParameterText(equipment_data.addPp, data_.addPp, 4, mascot_equip.addPp, true));
			}
			if ( data_.arcanaCaptureUp > 0 )
			{
				texts.Add(ChangeClothes.GetParameterText(equipment_data.arcanaCaptureUp, data_.arcanaCaptureUp, 5, mascot_equip.arcanaCaptureUp, true));
			}
			
			// Slots are filled in order. Lines beyond params_.Count are dropped, and slots beyond
			// the number of lines are hidden.
			for ( int i = 0; i < params_.Count; ++i )
			{
				// 矢印の表示について 外観時は非表示 それ以外は表示する
				params_[i].arrow.gameObject.SetActive(!ChangeClothes.is_type_appearance);
				if ( texts.Count <= i )
				{
					params_[i].main_obj.SetActive(false);
					continue;
				}

				params_[i].main_obj.SetActive(true);
				params_[i].name.text = texts[i].name;
				params_[i].after.text = texts[i].after;
				params_[i].before.text = texts[i].before;
				// テキストの色も切り替え
				if ( texts[i].after_state > 0 )
				{
					// A positive after_state (the stat rises) gives cyan text with a dark 2-pixel
					// outline.
					params_[i].after.color = new Color(0, 1, 1, 1);
					params_[i].after.effectStyle = UILabel.Effect.Outline8;
					params_[i].after.effectColor = new Color(0.25f, 0.25f, 0.25f, 1);
					params_[i].after.effectDistance = new Vector2(2, 2);
				}
				else if ( texts[i].after_state < 0 )
				{
					// A negative after_state (the stat drops) gives dark red text with a light
					// 1-pixel outline.
					params_[i].after.color = new Color(0.63f, 0, 0, 1);
					params_[i].after.effectStyle = UILabel.Effect.Outline8;
					params_[i].after.effectColor = new Color(0.75f, 0.7f, 0.7f, 1);
					params_[i].after.effectDistance = new Vector2(1, 1);
				}
				else
				{
					// When nothing changes, the label is reset to plain white and the outline is
					// cleared, so a reused slot keeps no color from its earlier fill.
					params_[i].after.color = new Color(1, 1, 1, 1);
					params_[i].after.effectStyle = UILabel.Effect.None;
				}
			}
		}

		public void SetCurrentSelect(bool select)
		{
			if (select)
			{
				// Red marks the row currently picked in the list. This is separate from the check
				// mark, which marks what the avatar wears.
				equipment_name_.color = Color.red;
			}
			else
			{
				equipment_name_.color = Color.black;
			}
		}

		/// <summary>
		/// Hides the base Update with `new`, and writes the collider size and center every frame,
		/// so any other change to them is overwritten on the next frame.
		/// </summary>
		new void Update()
		{
			// コライダーの設定
			Vector3 size = new Vector3(collider_size_x, collider_size_y, 0);
			Vector3 center = new Vector3(collider_center_x, collider_center_y, 0);
			box_collider_.size = size;
			box_collider_.center = center;
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			// Drops the data and callback so the destroyed row holds no references to them.
			data_ = null;
			clothes_delegate_ = null;
		}
		#endregion
	}
}

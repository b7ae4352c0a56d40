/*
 * Shared base for one arcana item row. SetupBase stores the item id in the button's return_flag,
 * builds the icon, sizes the button collider to the frame, and fills the name and icon from
 * GameSystem.arcana_garment. SetupNameColor and SetVisibleAbilityDesc later look the item up again
 * through return_flag, so they depend on a setup call having run first. SetActiveButton switches
 * input on and off together with the global button controller and the drag scroll.
 */
using UnityEngine;
using Academy.Arcana;

namespace Academy.ArcanaBook
{
    public class ArcanaItemUIBase : MonoBehaviour
    {
		/// <summary>
		/// The rank-hiding variants show the same icon as their plain pair, but with its rank set
		/// to -1.
		/// </summary>
		public enum ItemType
		{
			kItemTypeGarment = 0,
			kItemTypeAmulet = 1,
			kItemTypeHideRankGarment = 2,
			kItemTypeHideRankAmulet = 3,
		}

		// データ依存パーツ
		[SerializeField]
		private Transform root_;
		[SerializeField]
		private ArcanaItemIcon prefab_icon_; // アイテムアイコンのプレハブ
		[SerializeField]
		private Transform icon_parent_; // アイテムアイコンをインスタンス化した時の親

		// パーツ
		[SerializeField]
		private Academy.UI.DecisionButton item_button_;	// アイテム選択ボタン
		[SerializeField]
		protected UIDragScrollView drag_;	// ドラッグスクロール
		
		// 親が付けておくパーツ
		[SerializeField]
		protected UISprite item_frame_sprite_; // アイテムフレームのスプライト		
		// ラベル
		[SerializeField]
		protected UILabel item_name_label_; // アイテム名のラベル
		[SerializeField]
		protected UILabel item_ability_label_; // アイテムの補正内容のラベル

		private ArcanaItemIcon item_icon_; // アイテムアイコンのクラス

		/// <summary>
		/// About (0.40, 0.92, 1.0) in 0–1 RGB, applied to the names of special items.
		/// </summary>
		private readonly Color SpecialColor = new Color(102.0f / 255.0f, 235.0f / 255.0f, 1.0f);
		

		/// <summary>
		/// Reads through to the icon, which exists only after the first setup call.
		/// </summary>
		public int item_id
		{
		    get { return item_icon_.item_id; }
		}

		// アイテム表示の設定
		public virtual void Setup(ItemType item_type, int item_id)
		{
			SetupBase(item_type, item_id, false);
		}

		// アイテム表示の設定の基本処理
		protected void SetupBase(ItemType item_type, int item_id, bool hide_rank)
		{
			item_button_.return_flag = item_id;
			
			// アイテムアイコンを生成する
			if (item_icon_ == null)
			{
				item_icon_ = Instantiate(prefab_icon_) as ArcanaItemIcon;
				item_icon_.transform.parent = icon_parent_;
				item_icon_.transform.localPosition = Vector3.zero;
				item_icon_.transform.localScale = Vector3.one;
				item_icon_.SetDepth(item_frame_sprite_.depth + 1);
			}

            // アイテムボタンの当たり判定のサイズをフレームのサイズに合わせる
            ((BoxCollider)item_button_.collider).size = new Vector3(item_frame_sprite_.width, item_frame_sprite_.height, 1);

			ArcanaGarment ag = GameSystem.arcana_garment.get(item_id);

			// アイテムのアイコンを書き換える
			switch (item_type)
			{
				case ItemType.kItemTypeGarment:
				case ItemType.kItemTypeAmulet:
					item_icon_.SetupIcon(ag);
					break;

				case ItemType.kItemTypeHideRankGarment:
				case ItemType.kItemTypeHideRankAmulet:
					item_icon_.SetupIcon(ag);
					item_icon_.SetRank(-1);
					break;
			}

            // 名前ラベルを書き換える
			item_name_label_.text = ag.name;
			// This re-reads the item through return_flag, so it must come after return_flag has
			// been set above.
			SetupNameColor();

			// 補正内容ラベルは非表示にしておく
			SetVisibleAbilityDesc(false, false);

			// 位置を調整する
            root_.localPosition = new Vector3(-item_frame_sprite_.width / 2, 0.0f, 0.0f);
		}

		public void SetVisibleAbilityDesc(bool visible, bool font_color_new)
		{
			// The description shows only when it is asked for, the stored id is not negative, and
			// the item has at least one columnView entry. Every other case hides it.
			if (visible && item_button_.return_flag >= 0)
			{
				ArcanaGarment ag = GameSystem.arcana_garment.get(item_button_.return_flag);
				
				if (ag.columnView.Count > 0)
				{
					item_ability_label_.gameObject.SetActive(true);	
					item_ability_label_.text = ag.desctiption;

					// カラーの切り替え
					if (font_color_new)
					{
					   item_ability_label_.effectStyle = UILabel.Effect.Outline;
					}
					else
					{
	                   item_ability_label_.effectStyle = UILabel.Effect.None;
					}
				}
				else
				{
					item_ability_label_.gameObject.SetActive(false);					
				}
			}
			else
			{
			   item_ability_label_.gameObject.SetActive(false);
			}
		}

		// 特別製だった場合の名前ラベルの色を操作する
		public void SetupNameColor()
		{
			ArcanaGarment ag = GameSystem.arcana_garment.get(item_button_.return_flag);

			// Items with special == 1 get the light-blue colour with an outline. All others are
			// reset to black with no effect, so a reused row does not keep the previous item's
			// style.
			if (ag.special == 1)
			{
				item_name_label_.color = SpecialColor;
			    item_name_label_.effectStyle = UILabel.Effect.Outline;
			}
			else
			{
				item_name_label_.color = Color.black;
			    item_name_label_.effectStyle = UILabel.Effect.None;
			}
		}

		// アイテムボタンに処理を登録する
		public void SetOnDecision(Academy.UI.ButtonTemplate.DelegateFlag callback)
		{
			item_button_.SetDelegate(callback);
		}

		// アイテムボタンの切り替え
		public void SetActiveButton(bool enabled)
		{
            // The controller's button list, the drag scroll, the button component and its collider
            // are switched together.
            if (enabled)
            {
                GameSystem.button_controller.AddButtonList(item_button_);
            }
            else
            {
                GameSystem.button_controller.SimpleRemoveButtonList(item_button_);
            }

			SetActiveDrag(enabled);
			
			item_button_.enabled = enabled;
			item_button_.collider.enabled = enabled;
		}

        // ドラッグスクロールの切り替え
        public void SetActiveDrag(bool enabled)
        {
            drag_.enabled = enabled;
        }
    }

}

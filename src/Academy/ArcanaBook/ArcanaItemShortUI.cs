/*
 * Short list-row variant of the arcana item display. After the base setup it hides the badge
 * count, the equip icon and the unselectable message. Callers then turn each one on through its
 * own setter.
 */
using UnityEngine;

namespace Academy.ArcanaBook
{
	public class ArcanaItemShortUI : ArcanaItemUIBase
	{
		// ラベル
		[SerializeField]
		private UILabel item_unselect_; // 選択不可能時の文言
		[SerializeField]
		private UILabel item_quantity_; // バッジ数の文言
		[SerializeField]
		private UISprite equip_icon_;	// 装着アイコン

		public override void Setup(ItemType item_type, int item_id)
		{
			base.Setup(item_type, item_id);

			// 使わないラベルは非表示にしておく
			SetBadgeNum(-1);
			SetVisibleEquipIcon(false);
			SetUnselectText(null);
		}

		// アンロック解除不能時の文言をセットする
		public void SetUnselectText(string text)
		{
			// Null and empty both hide the message. Hiding switches off the label's parent object,
			// so the label's backing graphics disappear with it.
			if (text != null && text != "")
			{
				item_unselect_.transform.parent.gameObject.SetActive(true);
				item_unselect_.text = text;
			}
			else
			{
				item_unselect_.transform.parent.gameObject.SetActive(false);
			}
		}

		// バッジの枚数をセットする
		public void SetBadgeNum(int quantity)
		{
			// Any value from 0 up shows the badge, so -1 is the hide value. For example, 3 is
			// formatted into the text-table pattern and the parent object is shown.
			if (quantity > -1)
			{
				item_quantity_.transform.parent.gameObject.SetActive(true);
				string fmt = GameTextBank.GameTextList.GetTable("ArcanaBook", "ARCANABOOK_ITEM_NUMBER_FMT").text;
				item_quantity_.text = string.Format(fmt, quantity);
			}
			else
			{
				item_quantity_.transform.parent.gameObject.SetActive(false);
			}
		}

		// 装着中アイコンの表示、非表示を切り替える
		public void SetVisibleEquipIcon(bool visible)
		{
			equip_icon_.gameObject.SetActive(visible);
		}

		private void Start()
		{
		}
	}
}

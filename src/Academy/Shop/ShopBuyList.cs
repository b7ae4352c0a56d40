/*
 * A purchase list of EquipmentData rows; item presses go straight to BaseList's handler.
 */
using Academy;
using Academy.Equipment;

namespace Academy.Shop
{
    /// <summary>
    /// ショップで表示する購入リスト.
    /// </summary>
    public class ShopBuyList : BaseList<EquipmentData>
    {
        protected override void PushItemDelegate(EquipmentData in_item_data)
		{
			base.PushItemDelegate(in_item_data);
		}
    }
}

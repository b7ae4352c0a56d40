/*
 * Shop coordinate list row that also shows an item's ticket price. A buy_ticket of -1 marks an
 * item with no ticket price: its growth markers are hidden and its ticket icon and label are made
 * transparent and emptied. The icon and label are also hidden whenever force_hide is set.
 */
using UnityEngine;
using Academy;
using Academy.UI;
using Academy.Common;
using Academy.Equipment;
using Academy.Shop;

namespace Academy.SpecialEvent {
	/// <summary>
	/// 装備の一覧アイテム
	/// </summary>
	public class SpecialEventCosplayCoodinateItem : Academy.Shop.ShopCoordinateList {

        [SerializeField]
        private UILabel cosplay_ticket_label_;      // チケット数
        [SerializeField]
        private SetBinderTexture cosplay_ticket_tex_;      // チケット数

		public void SetDelegate(int i ,Academy.UI.ButtonTemplate.DelegateFlag callback) {
			// The return flag set here is the value the callback receives, so many rows can share
			// one handler and still be told apart.
			button_.return_flag = i;
			button_.SetDelegate(callback);
		}

		/// <summary>
		/// 成長してるかどうかを描画
		/// </summary>
		/// <param name="data"></param>
		protected override void SetGlowthType(EquipmentData data, bool force_hide) {
			if (data.buy_ticket == -1) {
				for (int i = 0;i < param_obj_.plus_param_list_.Count;i++) {
					param_obj_.plus_param_list_[i].plus_param_.SetActive(false);
				}
			} else {
				base.SetGlowthType(data, force_hide);
			}
			
		}

        protected override void SetPriceInfo(EquipmentData data, bool force_hide)
        {
            base.SetPriceInfo(data, force_hide);

            int id = data.buy_ticket;

			if (id == -1 || force_hide) {
				cosplay_ticket_tex_.ui_tex.alpha = 0.0f;
				cosplay_ticket_label_.alpha = 0.0f;
				cosplay_ticket_label_.text = string.Empty;
			} else {
				cosplay_ticket_tex_.ui_tex.alpha = 1.0f;
				cosplay_ticket_label_.alpha = 1.0f;
				// Ticket count with thousands separators followed by the 枚 counter; for example,
				// 2500 shows "2,500枚".
				cosplay_ticket_label_.text = data.buy_ticket.ToString("#,0") + "枚";
			}
        }

        protected override void OnDestroy()
        {
			base.OnDestroy();

            // The ticket texture is deleted after the base cleanup and before its reference is
            // dropped.
            cosplay_ticket_tex_.DeleteTexture();
            
			cosplay_ticket_label_ = null;
            cosplay_ticket_tex_ = null;
        }

	}

}

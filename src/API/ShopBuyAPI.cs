using UnityEngine;

namespace API
{
	/// <summary>
	/// 衣装を買う
	/// </summary>
	public class ShopBuyAPI : APIBase<ShopBuyAPI.PostParam, ShopBuyData>
	{
		public const string RequestPoint = "shop/buy";

		public ShopBuyAPI(MonoBehaviour in_mono) : base(in_mono)
		{
			this.SetAPIPath(RequestPoint);
			// エラー時のデリゲート
			this.error			= OnError			;
			// 完了時のデリゲート
			this.complete		= OnComplete		;
		}

		// データ作成
		protected override byte[] GetRequestData()
		{
			AES();

			return this.form.data;
		}

		// 通信完了時の処理
		protected override void OnComplete(byte[] in_response)
		{
			base.OnComplete(in_response);

			// A balance the reply leaves out stays -1 and keeps the held one; the amethyst count
			// is paid plus free, as after a purchase.
			if (data.code != 0)		return;
			if (data.amethyst != -1 && data.freeAmethyst != -1)
			{
				Academy.GameSystem.user.item_data.amethyst = data.amethyst + data.freeAmethyst;
			}
			if (data.gold != -1)
			{
				Academy.GameSystem.user.item_data.money = data.gold;
			}
			Academy.GameSystem.header.SetData(false);
		}

		// エラー時の処理
		protected override void OnError(ErrorData in_error_data)
		{
			base.OnError(in_error_data);
		}

		// 送信データ用クラス
		public class PostParam : BaseAPIRequest
		{
			public uint buyItemId;
			public uint buyType;
		}
	}
}

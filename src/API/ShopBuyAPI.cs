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

			if (data.code != 0)		return;
			SetBalance(data.amethyst, data.freeAmethyst, data.gold);
		}

		/// <summary>
		/// Keeps a buy reply's balances and redraws the header. A balance the reply leaves out
		/// stays -1 and keeps the held one; the amethyst count is paid plus free, as after a
		/// purchase.
		/// </summary>
		public static void SetBalance(int in_amethyst, int in_free_amethyst, int in_gold)
		{
			if (in_amethyst != -1 && in_free_amethyst != -1)
			{
				Academy.GameSystem.user.item_data.amethyst = in_amethyst + in_free_amethyst;
			}
			if (in_gold != -1)
			{
				Academy.GameSystem.user.item_data.money = in_gold;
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

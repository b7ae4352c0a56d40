/*
 * Buys a shop item through "shop/itemBuy". When the SkillBuyData reply has code 0, it hands the
 * reply's amethyst, free amethyst and gold values to ShopBuyAPI.SetBalance. Any other code leaves
 * the balances untouched.
 */
using UnityEngine;

namespace API
{
	/// <summary>
	/// アイテムを買う
	/// </summary>
	public class ShopItemBuyAPI : APIBase<ShopItemBuyAPI.PostParam, SkillBuyData>
	{
		public const string RequestPoint = "shop/itemBuy";

		public ShopItemBuyAPI(MonoBehaviour in_mono) : base(in_mono)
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

			// data is read only after base.OnComplete has run, and a nonzero code returns before
			// any balance is set.
			if (data.code != 0)		return;
			ShopBuyAPI.SetBalance(data.amethyst, data.freeAmethyst, data.gold);
		}

		// エラー時の処理
		protected override void OnError(ErrorData in_error_data)
		{
			base.OnError(in_error_data);
		}

		// 送信データ用クラス
		public class PostParam : BaseAPIRequest
		{
			public int id;
			public int buyItemId;
			public uint buyType;
			public int value;
		}
	}
}

/*
 * Clears an item's new badge by posting a type and an item id to shop/badgeOff. The reply is a
 * bare base response.
 */
using UnityEngine;

namespace API
{
	/// <summary>
	/// 商品の新着バッジを消す
	/// </summary>
	public class ShopBadgeOffAPI : APIBase<ShopBadgeOffAPI.PostParam, BaseAPIResponse>
	{
		public const string RequestPoint = "shop/badgeOff";

		public ShopBadgeOffAPI(MonoBehaviour in_mono) : base(in_mono)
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
		}

		// エラー時の処理
		protected override void OnError(ErrorData in_error_data)
		{
			base.OnError(in_error_data);
		}

		// 商品の種類
		public enum Type
		{
			/// <summary>
			/// Enum members with no set value count up from 0, so Equip is 0, Skill is 1 and Item
			/// is 2; cast one to int to fill PostParam.type.
			/// </summary>
			Equip,
			Skill,
			Item,
		}

		// 送信データ用クラス
		public class PostParam : BaseAPIRequest
		{
			public int type;
			public int itemId;
		}
	}
}

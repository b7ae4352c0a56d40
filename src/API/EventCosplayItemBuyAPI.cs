/*
 * Calls event/cosplayItemBuy and expects ResponseParam, which carries the cosplayTichet count. The
 * constructor binds its own handlers, which only defer to APIBase; the request data comes from
 * form.data after AES().
 */
using UnityEngine;

namespace API
{
	/// <summary>
	/// 仮装イベントの衣装を買う
	/// </summary>
	public class EventCosplayItemBuyAPI : APIBase<BaseAPIRequest, EventCosplayItemBuyAPI.ResponseParam>
	{
		public const string RequestPoint = "event/cosplayItemBuy";

		public EventCosplayItemBuyAPI(MonoBehaviour in_mono) : base(in_mono)
		{
			// The path is fixed per class through RequestPoint, which callers can also read as a
			// public const.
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

		// 送信データ用クラス
		public class PostParam : BaseAPIRequest
		{
			public int buyItemId;
		}

		// 受信データ用クラス
		public class ResponseParam : BaseAPIResponse
		{
			public int cosplayTichet;
		}
	}
}

/*
 * Calls event/fundRaising, sending PostParam with an unsigned fundAmount and expecting
 * ResponseParam with totalGold and a presentList. The handlers bound in the constructor add
 * nothing to APIBase.
 */
using System.Collections.Generic;
using UnityEngine;

namespace API
{
	/// <summary>
	/// 募金する
	/// </summary>
	public class EventFundRaisingAPI : APIBase<EventFundRaisingAPI.PostParam, EventFundRaisingAPI.ResponseParam>
	{
		public const string RequestPoint = "event/fundRaising";

		public EventFundRaisingAPI(MonoBehaviour in_mono) : base(in_mono)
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

		// 送信データ用クラス
		public class PostParam : BaseAPIRequest
		{
			/// <summary>
			/// fundAmount is uint, so negative amounts cannot be expressed; EventNewYearInfoAPI's
			/// RequestParam uses int for the same name.
			/// </summary>
			public uint fundAmount;
		}

		// 受信データ用クラス
		public class ResponseParam : BaseAPIResponse
		{
			public int totalGold;
			public List<SpecialBonusReward> presentList;
		}
	}
}

/*
 * Calls event/cosplayInfo and expects ResponseParam, an eventData list plus a specialSummon value.
 * Each CosplayItemInfo groups, under a degree id and arcana name, a list of CosplayItem entries
 * holding ticket price, sold-out and new flags and stat values.
 */
using System.Collections.Generic;
using UnityEngine;

namespace API
{
	/// <summary>
	/// 仮装イベントの情報を取得する
	/// </summary>
	public class EventCosplayInfoAPI : APIBase<BaseAPIRequest, EventCosplayInfoAPI.ResponseParam>
	{
		public const string RequestPoint = "event/cosplayInfo";

		public EventCosplayInfoAPI(MonoBehaviour in_mono) : base(in_mono)
		{
			// The constructor binds the path and routes the base's error and complete hooks to
			// these overrides.
			this.SetAPIPath(RequestPoint);
			// エラー時のデリゲート
			this.error			= OnError			;
			// 完了時のデリゲート
			this.complete		= OnComplete		;
		}

		// データ作成
		protected override byte[] GetRequestData()
		{
			// AES() runs before form.data is read, so the request data reflects its effect on the
			// form.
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

		// 受信データ用クラス
		public class ResponseParam : BaseAPIResponse
		{
			public List<CosplayItemInfo> eventData;
			public int specialSummon;
		}

		public class CosplayItemInfo
		{
			public int degreeId;
			public string arcanaName;
			public string startDate;
			/// <summary>
			/// releaseFlag, like the other flags here, is an int rather than a bool.
			/// </summary>
			public int releaseFlag;
			public List<CosplayItem> buyItemList;
		}

		public class CosplayItem
		{
			public int equipId;
			public string name;
			public string description;
			public int buyTicket;
			public int soldout;
			public int newFlag;
			public int growthType;
			public int addPp;
			public int mp;
			public int agility;
			public int godPower;
			public int predictionPower;
		}
	}
}

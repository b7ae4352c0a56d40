/*
 * Calls event/briteniaInfo and expects ResponseParam: a period flag, deadline and present dates, a
 * status, a DQUserData list, a URL, an id string and a print data list. Both handlers forward to
 * APIBase unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

namespace API
{
	/// <summary>
	/// ブリテニアイベントの情報を取得する
	/// </summary>
	public class EventBRITENIAInfoAPI : APIBase<BaseAPIRequest, EventBRITENIAInfoAPI.ResponseParam>
	{
		public const string RequestPoint = "event/briteniaInfo";

		public EventBRITENIAInfoAPI(MonoBehaviour in_mono) : base(in_mono)
		{
			// Binding OnError and OnComplete here routes the base hooks to these overrides.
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

		// 応募の状態
		public enum BRITENIAStatus
		{
			/// <summary>
			/// Implicit values run 0, 1, 2 in declaration order; inserting or reordering members
			/// changes the number each one stands for.
			/// </summary>
			kBRITENIAStatusApplicating,
			kBRITENIAStatusSubscribed,
			kBRITENIAStatusGotPresent,
		}

		// 受信データ用クラス
		public class ResponseParam : BaseAPIResponse
		{
			public int applicationPeriodFlag;
			public string deadlineDate;
			public string presentDate;
			/// <summary>
			/// status is a plain int, so comparing it with BRITENIAStatus needs a cast.
			/// </summary>
			public int status;
			public List<DQUserData> userList;
			public string url;
			public string britenia_userId;
			public List<SpecialEventBRITENIAPrintData> user_event_britenia_list;
		}

		public class DQUserData
		{
			public string userName;
			public string dqId;
		}
	}
}

/*
 * Calls event/lonelinessInfo and expects Response: a float point value, a rank, a last update
 * string, a buy flag, a gold amount and a ResultPopup. ResultPopup holds a question id, an end
 * flag, gained points and answer counts. Handlers defer to APIBase.
 */
using UnityEngine;

namespace API
{
	/// <summary>
	/// 孤独イベントの情報を取得する
	/// </summary>
	public class EventLonelinessInfoAPI : APIBase<BaseAPIRequest, EventLonelinessInfoAPI.Response>
	{
		public const string RequestPoint = "event/lonelinessInfo";

		public EventLonelinessInfoAPI(MonoBehaviour in_mono) : base(in_mono)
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
			// AES() runs before form.data is returned.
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
		public class Response : BaseAPIResponse
		{
			/// <summary>
			/// lonelinessPoint and getPoint are float, unlike the int and long measures elsewhere
			/// in these replies.
			/// </summary>
			public float lonelinessPoint;
			public int lonelinessRank;
			public string lastUpdateTime;
			public int forBuyFlag;
			public int useGold;
			public ResultPopup popupMsg;
		}

		public class ResultPopup
		{
			public int questionId;
			public int isEnd;
			public float getPoint;
			public int lastPresentAmount;
			public int answerListCnt;
			public int answerRank;
		}
	}
}

using UnityEngine;

namespace API
{
	/// <summary>
	/// Sends a support log entry; the reply is only written to the debug log.
	/// </summary>
	public class CSLogAPI : APIBase<CSLogPostData, CSLogResponseData>
	{
		//パス
		public const string RequestPoint = "cslog/set";
		/// <summary>
		/// Public field on the class; requests are built from the base post_data.
		/// </summary>
		public CSLogPostData post_data_;

		/// <summary>
		/// csLogType values sent from the special event scene. No means nothing to send.
		/// </summary>
		public enum NotifyCSLogType
		{
			No,
			CampaignAgainSpecialPrint,
			MyRoomInSpecialEvent,
			CampaignBonusMain,
		}

		#region Method

		//コンストラクタ
		public CSLogAPI(MonoBehaviour in_mono) : base(in_mono)
		{
			this.SetAPIPath(RequestPoint) ;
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

			// data is not null-checked here, unlike the purchase call.
			if (data.code == 0) 
			{
//データの処理
			if(data.CsLogResponse == true)
					Debug.Log("CsLogResponse : true");
				else
					Debug.Log("CsLogResponse : false");
			}
		}
		
		// エラー時の処理
		protected override void OnError(ErrorData in_error_data)
		{
			base.OnError(in_error_data);
		}

		#endregion
	}
}

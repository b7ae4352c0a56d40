/*
 * Reports a cleared print to print/clear with its challengeId and gets a PrintClear reply. AES()
 * builds the body, and both handlers only forward to the base class.
 */
using UnityEngine;

namespace API
{
	public class DailyPrintClear : APIBase<DailyPrintClear.PostParam, PrintClear>
	{
		//パス
		public const string RequestPoint = "print/clear";
		

		//コンストラクタ
		public DailyPrintClear(MonoBehaviour in_mono) : base(in_mono)
		{
			this.SetAPIPath(RequestPoint) ;
			// 完了時のデリゲート
			this.complete		= OnComplete		;
			// エラー時のデリゲート
			this.error			= OnError			;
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
		
		/// <summary>
		/// 送信データ用クラス
		/// </summary>
		public class PostParam : BaseAPIRequest
		{	
			/// <summary>
			/// 通信チャレンジID
			/// </summary>
			public int challengeId;
		}
	}
}

/*
 * Calls /class/tweet with the ID of the class whose message was viewed and gets a ClassTweetData
 * reply. AES() builds the body, and no reply fields are applied to shared state here.
 */
using UnityEngine;

namespace API
{
	public class ClassTweetAPI : APIBase<ClassTweetAPI.PostParam, ClassTweetData>
	{
		/// リクエストパス
		private const string RequestPoint = "/class/tweet";

		//コンストラクタ
		public ClassTweetAPI(MonoBehaviour in_mono) : base(in_mono)
		{
			this.SetAPIPath(RequestPoint) ;
			
			// 完了時のデリゲート
			this.complete		= OnComplete		;
			// エラー時のデリゲート
			this.error			= OnError			;
		}
		
		//データ作成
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
			/// ひと言を見たクラスのID
			/// </summary>
			public int classId;
		}
	}
}

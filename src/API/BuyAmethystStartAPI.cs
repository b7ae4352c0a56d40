/*
 * Starts an in-app amethyst purchase at buy/amethystAndroidStart, sending a productId and
 * receiving a bridgeTransId of the same name and type as the field BuyAmethystEndAPI posts. AES()
 * builds the body, and the reply is left to the base handlers. Unlike the end call, this class
 * leaves the version-check flags at their defaults.
 */
using UnityEngine;

namespace API
{
	public class BuyAmethystStartAPI : APIBase<BuyAmethystStartAPI.PostData, BuyAmethystStart>
	{
		//パス
		public const string RequestPoint = "buy/amethystAndroidStart";
		// 
		#region Method
		
		//コンストラクタ
		public BuyAmethystStartAPI(MonoBehaviour in_mono) : base(in_mono)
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
		
		#endregion
		
		/// <summary>
		/// 送信データ用クラス
		/// </summary>
		public class PostData : BaseAPIRequest
		{
			/// <summary>
			/// 購入ボタンからサーバーに送られてくる識別ID
			/// </summary>
			public string productId;
		}
	}

	// レスポンスデータ用クラス
	public class BuyAmethystStart : BaseAPIResponse
	{
		/// <summary>
		/// オーダ画面から戻ってきた返却値から取得
		/// </summary>
		public uint bridgeTransId;
	}
}

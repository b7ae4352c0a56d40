/*
 * Sends one arcana master ID to arcana/clearBigNew and receives a DispLockData reply, the same
 * reply type ClearNewEvolveAPI uses. AES() builds the request body, and completion and errors only
 * pass through to the base class without changing any game state.
 */
using UnityEngine;

namespace API
{
	/// <summary>
	/// アルカナのNEWを全て解除
	/// </summary>
	public class ClearBigNewAPI : APIBase<ClearBigNewAPI.PostParam, DispLockData>
	{
		//パス
		public const string RequestPoint = "arcana/clearBigNew";

		//コンストラクタ
		public ClearBigNewAPI(MonoBehaviour in_mono) : base(in_mono)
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
			/// アルカナのマスタID
			/// </summary>
			public int arcanaId;	
		}
	}
}

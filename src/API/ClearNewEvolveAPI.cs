/*
 * Same shape as ClearBigNewAPI, but posts to arcana/clearNewEvolve: one arcanaId goes out and a
 * DispLockData comes back. After AES() builds the body, both overrides only forward to the base
 * handlers and leave game state as it is.
 */
using UnityEngine;

namespace API
{
	public class ClearNewEvolveAPI : APIBase<ClearNewEvolveAPI.PostParam, DispLockData>
	{
		//パス
		public const string RequestPoint = "arcana/clearNewEvolve";

		//コンストラクタ
		public ClearNewEvolveAPI(MonoBehaviour in_mono) : base(in_mono)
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

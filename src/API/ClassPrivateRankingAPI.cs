/*
 * Fetches a private ranking page from /class/privateRanking using a start position, a count and a
 * ranking type. AES() builds the body, and both handlers only forward to the base class.
 * RequestPoint is private here, unlike in the class ranking APIs.
 */
using UnityEngine;

namespace API
{
	public class ClassPrivateRankingAPI : APIBase<ClassPrivateRankingAPI.PostParam, ClassPrivateRankingData>
	{
		//パス
		private const string RequestPoint = "/class/privateRanking";

		//コンストラクタ
		public ClassPrivateRankingAPI(MonoBehaviour in_mono) : base(in_mono)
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
			/// 表示開始順位
			/// </summary>
			public int beginRanking;
			
			/// <summary>
			/// 順位表示数
			/// </summary>
			public int rankingCount;
			
			/// <summary>
			/// ランキングタイプ（0～5）
			/// </summary>
			public int type;
		}
	}
}

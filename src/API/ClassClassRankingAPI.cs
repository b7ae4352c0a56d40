namespace API
{
	/// <summary>
	/// クラス情報（クラスランキング）にアクセスするAPIスクリプト
	/// </summary>
	public class ClassClassRankingAPI : APIBase<ClassClassRankingAPI.PostParam, ClassClassRnakingData>
	{
		//パス
		public const string RequestPoint = "/class/classRanking";
		
		//コンストラクタ
		public ClassClassRankingAPI(UnityEngine.MonoBehaviour in_mono) : base(in_mono)
		{
			// Same path, request and reply as ClassRankingAPI.
			this.SetAPIPath(RequestPoint) ;
			// エラー時のデリゲート
			this.error			= OnError			;
			// 完了時のデリゲート
			this.complete		= OnComplete		;
		}

		// データ作成
		protected override byte[] GetRequestData()
		{
			// Sends beginRanking, rankingCount and type encrypted.
			AES();
			
			return this.form.data;
		}
		
		// 通信完了時の処理
		protected override void OnComplete(byte[] in_response)
		{
			// The reply is left as parsed; callers read data.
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

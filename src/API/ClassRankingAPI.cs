namespace API
{
	/// <summary>
	/// クラス情報（クラスランキング）にアクセスするAPIスクリプト
	/// </summary>
	public class ClassRankingAPI : APIBase<ClassClassRankingAPI.PostParam, ClassClassRnakingData>
	{
		//パス
		public const string RequestPoint = "/class/classRanking";
		
		//コンストラクタ
		public ClassRankingAPI(UnityEngine.MonoBehaviour in_mono) : base(in_mono)
		{
			// Shares its path, request and reply with ClassClassRankingAPI.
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
			base.OnComplete(in_response);
		}
		
		// エラー時の処理
		protected override void OnError(ErrorData in_error_data)
		{
			base.OnError(in_error_data);
		}
	}
}

/*
 * Asks /class/classRankingLog for the ranking log of one class, identified by classId. AES()
 * builds the body, and completion and errors are left entirely to the base handlers, so the reply
 * arrives as ClassRankingLogData with no changes.
 */
namespace API
{
	/// <summary>
	/// クラス情報（クラスランキングログ）にアクセスするAPIスクリプト
	/// </summary>
	public class ClassRankingLogAPI : APIBase<ClassRankingLogAPI.PostParam, ClassRankingLogData>
	{
		//パス
		public const string RequestPoint = "/class/classRankingLog";
		
		//コンストラクタ
		public ClassRankingLogAPI(UnityEngine.MonoBehaviour in_mono) : base(in_mono)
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
			/// クラスのID
			/// </summary>
			public int classId;
		}
	}
}

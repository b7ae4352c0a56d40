/*
 * Requests one classmate's data by userId from /class/classmate. AES() builds the body. After the
 * base handler has run, OnComplete replaces a null recommendArcanaList with an empty list, so code
 * reading the reply can loop over it without its own null check.
 */
using System.Collections.Generic;

namespace API
{
	/// <summary>
	/// クラス情報（クラスメート情報）にアクセスするAPIスクリプト
	/// </summary>
	public class ClassMateInformationAPI : APIBase<ClassMateInformationAPI.PostParam, ClassMateData>
	{
		//パス
		public const string RequestPoint = "/class/classmate";
		
		//コンストラクタ
		public ClassMateInformationAPI(UnityEngine.MonoBehaviour in_mono) : base(in_mono)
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
			
			//recommendArcanaListがnullだったら初期化する
			if(data.recommendArcanaList == null)
				data.recommendArcanaList = new List<ClassMateData.RecommendArcanaData>();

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
			/// クラスメイトのユーザーID
			/// </summary>
			public int userId;
		}
	}
}

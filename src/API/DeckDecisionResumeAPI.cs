/*
 * Resends weapon arcana to battle/resume and unwraps the reply. The server's DeckDecision sits in
 * the response field of DeckDecisionResume, and OnComplete copies it to re_DeckDecision for the
 * caller. The request data holds only the arcanaId array, while DeckDecisionAPI also sends type
 * and myself.
 */
using UnityEngine;
using System;

namespace API
{
	/// <summary>
	/// バトル中の武器アルカナを決める
	/// </summary>
	public class DeckDecisionResumeAPI : APIBase<DeckDecisionPost, DeckDecisionResume>
	{
		//パス
		public const string RequestPoint = "battle/resume";

		/// <summary>
		/// Null until OnComplete runs. After that it holds whatever response the reply carried,
		/// which may itself be null.
		/// </summary>
		public DeckDecision re_DeckDecision = null ;

		//コンストラクタ
		public DeckDecisionResumeAPI(MonoBehaviour in_mono) : base(in_mono)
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
			AES(
				delegate ( LitJson.JsonData p ) {
				LitJson.JsonData dat = new LitJson.JsonData();
				LitJson.JsonData arcdat = new LitJson.JsonData();
				//武器アルカナID
				dat.SetJsonType(LitJson.JsonType.Object);
				arcdat.SetJsonType(LitJson.JsonType.Array);

				for (int i = 0; i < post_data.arcanaId.Count; i++)
					arcdat.Add(post_data.arcanaId[i]);
				dat["arcanaId"] = arcdat;
				
				p["data"] = dat;
				}
			);
			
			return this.form.data;
		}
		
		// エラー時の処理
		protected override void OnError(ErrorData in_error_data)
		{
			base.OnError(in_error_data);
		}

		// 通信完了時の処理
		protected override void OnComplete(byte[] in_response)
		{
			base.OnComplete(in_response);

			re_DeckDecision = data.response;
		}

	}


	// レスポンスデータ用クラス
	public class DeckDecisionResume : BaseAPIResponse
	{
		// id
		public string apiName ;
		// データ
		public DeckDecision response ;

	}
}

/*
 * Places a prediction by posting the prediction id, chosen answer, confidence flag, ridden friend
 * and amount to prediction/predict; the reply lists join presents. PredictionKeepBattleAPI shares
 * this PostParam, so a field change here changes both requests.
 */
using System.Collections.Generic;
using UnityEngine;

namespace API
{
	/// <summary>
	/// 予想する
	/// </summary>
	public class PredictionPredictAPI : APIBase<PredictionPredictAPI.PostParam, PredictionPredictAPI.Response>
	{
		public const string RequestPoint = "prediction/predict";

		public PredictionPredictAPI(MonoBehaviour in_mono) : base(in_mono)
		{
			this.SetAPIPath(RequestPoint);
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

		// 送信データ用クラス
		public class PostParam : BaseAPIRequest
		{
			public int predictionId;
			public int answerId;
			public int confidentFlag;
			public int friendId;		// user id of the friend whose answer is ridden
			public int investmentAmount;

		}

		// 受信データ用クラス
		public class Response : BaseAPIResponse
		{
			/// <summary>
			/// Presents granted for joining, returned alongside the base response fields.
			/// </summary>
			public List<SpecialQuestionPresent> joinPresent;
		}
	}
}

/*
 * Fetches the open prediction list from prediction/list by posting a timestamp. Callers read the
 * received predictions, and the ids of closed ones, through two getters that return null when no
 * reply is stored.
 */
using System.Collections.Generic;
using UnityEngine;

namespace API
{
	/// <summary>
	/// 予想の一覧を取得する
	/// </summary>
	public class PredictionListAPI : APIBase<PredictionListPost, PredictionListAPI.Response>
	{
		public const string RequestPoint = "prediction/list";

		public PredictionListAPI(MonoBehaviour in_mono) : base(in_mono)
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

		/// <summary>
		/// 受信した予想の一覧。通信に失敗していれば null
		/// </summary>
		public List<PredictionData> GetPredictionData()
		{
			// When data is null, the caller gets null instead of an exception, so check the result
			// before using it.
			return (this.data != null) ? this.data.prediction : null;
		}

		/// <summary>
		/// 締め切られた予想のID一覧。通信に失敗していれば null
		/// </summary>
		public List<int> GetEndPredictionIds()
		{
			// Uses the same null guard as GetPredictionData.
			return (this.data != null) ? this.data.endPredictionIds : null;
		}

		// 受信データ用クラス
		public class Response : BaseAPIResponse
		{
			public List<PredictionData> prediction;
			public List<int> endPredictionIds;
			public long serverTime;
		}
	}
}

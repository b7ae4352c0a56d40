/*
 * Calls event/jackmanRankingUser and expects Response: total and max damage as long, plus
 * rankingInfo entries, each a rank, a damage value and the deck's arcana ids. Handlers bound in
 * the constructor forward to APIBase unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

namespace API
{
	/// <summary>
	/// ジャックマンイベントのランキングを取得する
	/// </summary>
	public class EventJackmanRankingUserAPI : APIBase<BaseAPIRequest, EventJackmanRankingUserAPI.Response>
	{
		public const string RequestPoint = "event/jackmanRankingUser";

		public EventJackmanRankingUserAPI(MonoBehaviour in_mono) : base(in_mono)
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
			// form.data is returned only after AES() has run.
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

		// 受信データ用クラス
		public class Response : BaseAPIResponse
		{
			/// <summary>
			/// Damage values are long, so sums of them should stay in long to avoid int overflow.
			/// </summary>
			public long totalDamage;
			public long maxDamage;
			public List<TotalingRankingInfo> rankingInfo;
		}

		public class TotalingRankingInfo
		{
			public int rank;
			public long damage;
			public List<int> arcanas;	// arcana ids of the deck
		}
	}
}

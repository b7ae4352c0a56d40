/*
 * Posts the same request type as CampaignInfoAPI to /campaign/newsReward and returns a
 * CampaignNewsRewardResponse. AES() builds the body, and only the base completion and error
 * handling runs.
 */
using UnityEngine;

namespace API
{
	public class CampaignNewsRewardAPI : APIBase<CampaignInfoRequest, CampaignNewsRewardResponse>
	{
		//パス
		public const string RequestPoint = "/campaign/newsReward";

		//コンストラクタ
		public CampaignNewsRewardAPI(MonoBehaviour in_mono) : base(in_mono)
		{
			this.SetAPIPath(RequestPoint) ;
			// エラー時のデリゲート
			this.error			= OnError			;
			// 完了時のデリゲート
			this.complete		= OnComplete		;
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
		}

		// データ作成
		protected override byte[] GetRequestData()
		{
			AES();
			
			return this.form.data;
		}
	}
}

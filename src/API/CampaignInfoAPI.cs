/*
 * Fetches campaign information from /campaign/info. After the base handler runs, it lowers each
 * campaign's mustEntryMoney by the reply's chargeMoneyInWorld, never going below 0.
 */
using UnityEngine;

namespace API
{
	public class CampaignInfoAPI : APIBase<CampaignInfoRequest, CampaignInfoResponse>
	{
		//パス
		public const string RequestPoint = "/campaign/info";

		//コンストラクタ
		public CampaignInfoAPI(MonoBehaviour in_mono) : base(in_mono)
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
			
			//チャージ分を引く
			if(data != null && data.campaignList != null)
			{
				foreach (CampaignInfoResponse.CampaignInfoData w_data in data.campaignList)
				{
					// For example, 3000 with a charge of 1200 becomes 1800. A charge of 5000 would
					// give -2000, which the next line sets to 0.
					w_data.mustEntryMoney -= data.chargeMoneyInWorld;
					if(w_data.mustEntryMoney < 0)
						w_data.mustEntryMoney = 0;
				}
			}
		}

		// データ作成
		protected override byte[] GetRequestData()
		{
			AES();
			
			return this.form.data;
		}
	}
}

/*
 * Reply with chargeMoneyInWorld and a campaign list; each entry has id, name, uniqueCode,
 * mustEntryMoney and two URL strings.
 */
using System.Collections.Generic;

namespace API
{
	public class CampaignInfoResponse : BaseAPIResponse
	{
		public int chargeMoneyInWorld;
		public List<CampaignInfoData> campaignList;

		public class CampaignInfoData
		{
			public int campaignId;
			public string campaignName;
			public string uniqueCode;
			public int mustEntryMoney;
			public string webViewUrl;
			public string bridgeUrl;
		}
	}
}

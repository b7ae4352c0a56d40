using System.Collections.Generic;

namespace Academy
{
	/// <summary>
	/// Whether each campaign is running, as the server's user info reports it.
	/// </summary>
	public static class Campaign
	{
		public enum CampaignType
		{
			backup,		// 引き継ぎ未設定のユーザー向け
		}

		private static Dictionary<CampaignType, bool> status_ = new Dictionary<CampaignType, bool>();

		public static void SetCampaignStatus(CampaignType in_type, bool in_active)
		{
			status_[in_type] = in_active;
		}
	}
}

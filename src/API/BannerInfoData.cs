/*
 * Serializable banner reply whose openInfo list gives, per typeId, the big, small and summon
 * banner names and a web view URL.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// バナー情報
	/// </summary>
	[Serializable] public class BannerInfoData : BaseAPIResponse
	{
		public List<OpenInfoData> openInfo;

		[Serializable] public class OpenInfoData
		{
			public int typeId;
			public string bigBannerName;
			public string smallBannerName;
			public string summonBannerName;
			public string webViewURL;
		}
	}
}

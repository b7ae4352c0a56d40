namespace API
{
	/// <summary>
	/// Values shared by the shop calls.
	/// </summary>
	public static class Define
	{
		public enum ErrorCode
		{
			REQUEST_ERROR = ErrorCodeList.codeError,	// 通信できなかった（リトライできる）
			SUCCESS = ErrorCodeList.code0,
		}

		// 支払いに使うもの。ShopCoordinateBuyMenu の BuyTypeAmethyst、BuyTypeGold と同じ値
		public enum ItemCostType
		{
			AMETHYST = 1,
			MONEY = 2,
		}
	}
}

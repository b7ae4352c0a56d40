/*
 * Holds a ticket count and a list of exchange rates, each pairing an int rate with a nested
 * UseAmount amount.
 */
using System.Collections.Generic;

namespace API
{
	/// <summary>
	/// 護符交換レート
	/// </summary>
	public class AmuletChangeInfoData : BaseAPIResponse
	{
		public int ticketCount;
		public List<ExChangeRate> exchageRate;

		public class ExChangeRate
		{
			public int rate;
			public UseAmount useAmount;
		}

		public class UseAmount
		{
			public int amount;
		}
	}
}

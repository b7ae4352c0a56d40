/*
 * Holds afterTiket, getGold and two lists, afterAmulet and distribution, each made of amuletId and
 * value pairs.
 */
using System.Collections.Generic;

namespace API
{
	/// <summary>
	/// 護符交換の結果
	/// </summary>
	public class AmuletExChangeData : BaseAPIResponse
	{
		public int afterTiket;
		public int getGold;
		public List<ChangeAmuletData> afterAmulet;
		public List<ChangeAmuletData> distribution;

		public class ChangeAmuletData
		{
			public int amuletId;
			public int value;
		}
	}
}

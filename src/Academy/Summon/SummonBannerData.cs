/*
 * Pairs an integer banner id with the banner information data passed to its constructor.
 */
using API;
using LitJson;
using UnityEngine;

namespace Academy.Summon
{
	public class SummonBannerData
	{
		public int id_;

		public BannerInformationData data_;

		public SummonBannerData(int id, BannerInformationData data)
		{
			id_ = id;
			data_ = data;
		}
	}
}

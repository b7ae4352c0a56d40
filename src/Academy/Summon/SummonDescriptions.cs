/*
 * Shows cost information for the selected summon banner. SetSummonAmount caches each gacha's
 * banner type and cost by id, replacing any earlier entry with the same id. ChangeSummon reads
 * that entry and the user's held amount of the cost item. From them it sets the board sprite, the
 * cost labels and their position, the possible-summon counter and the limit balloon. An unknown
 * id, or a cost item that is neither type 1 nor type 5 with id 3, hides the board and counter.
 */
using API;
using System.Collections.Generic;
using UnityEngine;

namespace Academy.Summon
{
	public class SummonDescriptions : MonoBehaviour
	{
		private class BannerFrameData
		{
			public SummonSpBanner.SummonBannerType type_;

			public CostData cost_data_;

			public BannerFrameData(GachaListData data)
			{
				type_ = SummonUtility.GetType(data);
				cost_data_ = new CostData(data.id, data.cost);
			}
		}

		/// <summary>
		/// Matches the 900 threshold used in ChangeSummon: at 900 or more held the amount turns red
		/// and the balloon shows, so 899 stays plain and 900 turns red.
		/// </summary>
		private const int WarningMoonShardBorder = 900;

		[SerializeField]
		private Academy.Common.SpriteNumber possible_summon_counter_;

		[SerializeField]
		private UISprite amount_board_;

		[SerializeField]
		private GameObject moon_limit_balloon_;

		[SerializeField]
		private UILabel user_amount_;

		[SerializeField]
		private UILabel one_gacha_amount_;

		private Dictionary<int, BannerFrameData> frame_data_ = new Dictionary<int, BannerFrameData>();

		/// <summary>
		/// Entries are added or overwritten but never removed, so ids from earlier lists stay
		/// available to ChangeSummon.
		/// </summary>
		public void SetSummonAmount(List<GachaListData> gacha_data_list)
		{
			for (int i = 0; i < gacha_data_list.Count; i++)
			{
				BannerFrameData value = new BannerFrameData(gacha_data_list[i]);
				if (!frame_data_.ContainsKey(gacha_data_list[i].id))
				{
					frame_data_.Add(gacha_data_list[i].id, value);
				}
				else
				{
					frame_data_[gacha_data_list[i].id] = value;
				}
			}
		}

		public void ChangeSummon(int id)
		{
			if (!frame_data_.ContainsKey(id))
			{
				moon_limit_balloon_.SetActive(false);
				possible_summon_counter_.transform.parent.gameObject.SetActive(false);
				amount_board_.cachedGameObject.SetActive(false);
				return;
			}
			amount_board_.cachedGameObject.SetActive(true);
			BannerFrameData bannerFrameData = frame_data_[id];
			uint itemAmount = GameSystem.user.item_data.GetItemAmount(bannerFrameData.cost_data_.item_type_, bannerFrameData.cost_data_.item_id_);
			// The counter shows only when more than one summon is affordable; for example, 3 shows
			// "3", and 1 or 0 hides it.
			int summonCount = SummonUtility.GetSummonCount(bannerFrameData.cost_data_);
			if (summonCount <= 1)
			{
				possible_summon_counter_.transform.parent.gameObject.SetActive(false);
			}
			else
			{
				possible_summon_counter_.transform.parent.gameObject.SetActive(true);
				possible_summon_counter_.SetNum(summonCount);
			}
			one_gacha_amount_.text = bannerFrameData.cost_data_.min_amount_.ToString() + "こ";
			// For item type 5 id 3, the user's held amount is shown and the per-summon cost label
			// moves to x -90. For type 1, the held amount is hidden and the label moves to x 116.
			if (bannerFrameData.cost_data_.item_type_ == 5 && bannerFrameData.cost_data_.item_id_ == 3)
			{
				amount_board_.spriteName = "summon_info_04";
				user_amount_.cachedGameObject.SetActive(true);
				Vector3 cachedLocalPosition;
				if (itemAmount >= 900)
				{
					moon_limit_balloon_.SetActive(true);
					user_amount_.text = "[ff0000]" + itemAmount.ToString() + "こ[-]";
				}
				else
				{
					user_amount_.text = itemAmount.ToString() + "こ";
					moon_limit_balloon_.SetActive(false);
				}
				cachedLocalPosition = one_gacha_amount_.cachedTransform.localPosition;
				cachedLocalPosition.x = -90f;
				one_gacha_amount_.cachedTransform.localPosition = cachedLocalPosition;
			}
			else if (bannerFrameData.cost_data_.item_type_ == 1)
			{
				// Guardian banners use their own board sprite; every other type-1 banner uses
				// summon_info_02.
				if (bannerFrameData.type_ == SummonSpBanner.SummonBannerType.kSummonKindGuardian)
				{
					amount_board_.spriteName = "summon_info_14";
				}
				else
				{
					amount_board_.spriteName = "summon_info_02";
				}
				user_amount_.cachedGameObject.SetActive(false);
				moon_limit_balloon_.SetActive(false);
				Vector3 cachedLocalPosition2 = one_gacha_amount_.cachedTransform.localPosition;
				cachedLocalPosition2.x = 116f;
				one_gacha_amount_.cachedTransform.localPosition = cachedLocalPosition2;
			}
			else
			{
				moon_limit_balloon_.SetActive(false);
				possible_summon_counter_.transform.parent.gameObject.SetActive(false);
				amount_board_.cachedGameObject.SetActive(false);
			}
		}
	}
}

/*
 * Builds a scrollable popup that explains gacha rates from one GachaListData. Initialize stacks
 * four blocks top to bottom: campaign text, per-rank rates, per-arcana details and notices.
 * running_y carries the y offset from block to block. Template rows in the prefab are cloned for
 * every row except the last, which reuses the template itself. While the popup is active, Update
 * turns on attribute particles only for flagged detail rows inside a fixed vertical band. Call
 * Initialize before Open. The header back button is registered on enable and reset on destroy.
 */
using static Academy.UI.ButtonTemplate;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Academy.Summon
{
	public class SummonGachaRatePopup : MonoBehaviour
	{
		/// <summary>
		/// Pairs a detail record with its row so CheckAttributeEffect can read the correction flag
		/// and the row's position together.
		/// </summary>
		private class GachaRateDetailData
		{
			public API.GachaRateDetail gacha_rate_detail;

			public SummonGachaRateDetailItem gacha_rate_detail_item;
		}

		/// <summary>
		/// Layout offsets in local units, where negative means downward. BASE is a block's first
		/// row, PADDING the step between rows and BOTTOM the gap added after a block.
		/// </summary>
		private const float START_Y = 0f;

		private const float BASE_Y_CAMPAIGN_INFO_ITEM = -40f;

		private const float BOTTOM_Y_CAMPAIGN_INFO_ITEM = 24f;

		private const float BASE_Y_GACHA_RATE_ITEM = -40f;

		private const float PADDING_Y_GACHA_RATE_ITEM = -54f;

		private const float BOTTOM_Y_GACHA_RATE_ITEM = -63f;

		private const float BASE_Y_GACHA_RATE_DETAIL_ITEM = -48f;

		private const float PADDING_Y_GACHA_RATE_DETAIL_ITEM = -64f;

		private const float PADDING_NO_LINE_Y_GACHA_RATE_DETAIL_ITEM = -46f;

		private const float BOTTOM_Y_GACHA_RATE_DETAIL_ITEM = -40f;

		/// <summary>
		/// Detail rows whose computed y falls outside 335 to -320 hide their attribute particles.
		/// </summary>
		private const float DISP_TOP_LIMIT_ATTRIBUTE_EFFECT = 335f;

		private const float DISP_BOTTOM_LIMIT_ATTRIBUTE_EFFECT = -320f;

		[SerializeField]
		private GameObject gacha_rate_popup_obj_;

		[SerializeField]
		private UITexture base_texture_;

		[SerializeField]
		private UIScrollView scroll_view_;

		[SerializeField]
		private UIPanel scroll_view_panel_;

		[SerializeField]
		private GameObject campaign_info_obj_;

		[SerializeField]
		private Transform campaign_info_trans_;

		[SerializeField]
		private SummonCampaignInfoItem campaign_info_item_;

		[SerializeField]
		private GameObject gacha_rate_obj_;

		[SerializeField]
		private Transform gacha_rate_trans_;

		[SerializeField]
		private SummonGachaRateItem gacha_rate_item_;

		[SerializeField]
		private GameObject gacha_rate_detail_obj_;

		[SerializeField]
		private Transform gacha_rate_detail_trans_;

		[SerializeField]
		private SummonGachaRateDetailItem gacha_rate_detail_item_;

		[SerializeField]
		private UILabel notice00_;

		[SerializeField]
		private UILabel notice01_;

		[SerializeField]
		private UILabel notice02_;

		[SerializeField]
		private UILabel notice03_;

		[SerializeField]
		private Transform notice_line_trans_;

		[SerializeField]
		private UILabel notice04_;

		[SerializeField]
		private Transform rate_detail_sprite_trans_;

		[SerializeField]
		private UISprite rate_detail_left_sprite_;

		[SerializeField]
		private UISprite rate_detail_right_sprite_;

		private Action on_click_back_;

		private List<GachaRateDetailData> detail_data_list_;

		/// <summary>
		/// Uses only the given prefab, not this instance, and names the clone with a gacha_id
		/// suffix.
		/// </summary>
		public SummonGachaRatePopup CreatePopup(int gacha_id, SummonGachaRatePopup pupup_prefab, Transform popup_parent)
		{
			return ClonePrefab(pupup_prefab, popup_parent, $"{pupup_prefab.name}(Clone)_{gacha_id}");
		}

		private T ClonePrefab<T>(T prefab, Transform clone_parent, string clone_name = "") where T : MonoBehaviour
		{
			// Setting transform.parent keeps world position, so the prefab's local position and
			// scale are saved and restored to keep the clone at its template offsets.
			T val = UnityEngine.Object.Instantiate(prefab);
			if (!string.IsNullOrEmpty(clone_name))
			{
				val.name = clone_name;
			}
			if (clone_parent != null)
			{
				Vector3 localPosition = val.transform.localPosition;
				Vector3 localScale = val.transform.localScale;
				val.transform.parent = clone_parent;
				val.transform.localPosition = localPosition;
				val.transform.localScale = localScale;
			}
			else
			{
				// Without a parent the clone stays at the scene root and a warning is logged.
				Debug.LogWarning("Parent is null.");
			}
			return val;
		}

		public void Initialize(API.GachaListData data, Texture base_tex)
		{
			// Rebuilt on every call. Only the detail block adds to this list.
			detail_data_list_ = new List<GachaRateDetailData>();
			gacha_rate_popup_obj_.SetActive(value: false);
			float running_y = 0f;
			if (null != base_tex)
			{
				base_texture_.mainTexture = base_tex;
			}
			// Missing campaign text is replaced in the caller's data with one line chosen by
			// banner type. Other banner types get an empty line.
			if (data.campaign_info == null || data.campaign_info.Length <= 0)
			{
				data.campaign_info = new string[1];
				data.campaign_info[0] = string.Empty;
				switch (SummonUtility.GetType(data))
				{
				case SummonSpBanner.SummonBannerType.kSummonKindOracle:
					GameTextBank.GameTextList.GetText("Summon", "SUMMON_RATE_NONE_CAMPAIGN_ORACLE", ref data.campaign_info[0]);
					break;
				case SummonSpBanner.SummonBannerType.kSummonKindLimited:
					GameTextBank.GameTextList.GetText("Summon", "SUMMON_RATE_NONE_CAMPAIGN_LIMITED", ref data.campaign_info[0]);
					break;
				case SummonSpBanner.SummonBannerType.kSummonKindGuardian:
					GameTextBank.GameTextList.GetText("Summon", "SUMMON_RATE_NONE_CAMPAIGN_GUARDIAN", ref data.campaign_info[0]);
					break;
				}
			}
			campaign_info_obj_.SetActive(value: true);
			SetLocalPosiY(campaign_info_trans_, running_y);
			StringBuilder stringBuilder = new StringBuilder();
			for (int i = 0; i < data.campaign_info.Length; i++)
			{
				stringBuilder.AppendLine(data.campaign_info[i]);
			}
			SetLocalPosiY(campaign_info_item_.ItemTransform, -40f);
			campaign_info_item_.Initialize(stringBuilder.ToString());
			// With a measured height of 100, running_y becomes 0 - 40 - 100 + 24 = -116.
			running_y += -40f - campaign_info_item_.GetHeight() + 24f;
			if (data.gachaRate == null || data.gachaRate.Count <= 0)
			{
				gacha_rate_obj_.SetActive(value: false);
			}
			else
			{
				gacha_rate_obj_.SetActive(value: true);
				SetLocalPosiY(gacha_rate_trans_, running_y);
				float rate_y = 0f;
				int count = data.gachaRate.Count;
				// The last row reuses the template itself; SetAsLastSibling keeps it after the
				// clones in hierarchy order.
				int last_rate = count - 1;
				SummonGachaRateItem summonGachaRateItem = null;
				for (int j = 0; j < count; j++)
				{
					// The first row sits at -40 and each later row 54 lower: three rows land at
					// -40, -94 and -148. The block then takes -148 - 63 = -211.
					rate_y += ((j != 0) ? -54f : -40f);
					if (j == last_rate)
					{
						summonGachaRateItem = gacha_rate_item_;
						summonGachaRateItem.ItemTransform.SetAsLastSibling();
					}
					else
					{
						summonGachaRateItem = ClonePrefab(gacha_rate_item_, gacha_rate_trans_);
					}
					// Every row, the template included, is renamed with its index so the hierarchy
					// reads in order.
					summonGachaRateItem.name = $"{gacha_rate_item_.name}(Clone)_{j}";
					// Every row except the last draws a separator line.
					summonGachaRateItem.Initialize(data.gachaRate[j].rank, data.gachaRate[j].appearanceId, data.gachaRate[j].rate, j != last_rate);
					SetLocalPosiY(summonGachaRateItem.ItemTransform, rate_y);
				}
				running_y += rate_y + -63f;
			}
			// With no detail rows the method returns here, skipping the notice text and layout
			// below.
			if (data.gachaRateDetail == null || data.gachaRateDetail.Count <= 0)
			{
				gacha_rate_detail_obj_.SetActive(value: false);
				return;
			}
			gacha_rate_detail_obj_.SetActive(value: true);
			SetLocalPosiY(gacha_rate_detail_trans_, running_y);
			float detail_y = 0f;
			int count2 = data.gachaRateDetail.Count;
			int last_detail = count2 - 1;
			SummonGachaRateDetailItem summonGachaRateDetailItem = null;
			int prev = 0;
			int next = 0;
			bool group_start = false;
			bool enable_line = false;
			// Consecutive records sharing suitId and number form one group. group_start marks a
			// group's first row, and enable_line marks its last row, so separator lines fall only
			// between groups.
			for (int k = 0; k < count2; k++)
			{
				prev = k - 1;
				next = k + 1;
				if (prev < 0)
				{
					group_start = true;
				}
				else if (data.gachaRateDetail[k].suitId != data.gachaRateDetail[prev].suitId || data.gachaRateDetail[k].number != data.gachaRateDetail[prev].number)
				{
					group_start = true;
				}
				else
				{
					group_start = false;
				}
				if (next >= count2)
				{
					enable_line = true;
				}
				else if (data.gachaRateDetail[k].suitId != data.gachaRateDetail[next].suitId || data.gachaRateDetail[k].number != data.gachaRateDetail[next].number)
				{
					enable_line = true;
				}
				else
				{
					enable_line = false;
				}
				// The first row sits at -48. A row that starts a new group steps -64, and a row
				// inside a group steps -46: suits A, A, B give -48, -94, -158.
				if (group_start)
				{
					detail_y += ((k != 0) ? -64f : -48f);
				}
				else
				{
					detail_y += ((k != 0) ? -46f : -48f);
				}
				if (k == last_detail)
				{
					summonGachaRateDetailItem = gacha_rate_detail_item_;
					summonGachaRateDetailItem.ItemTransform.SetAsLastSibling();
				}
				else
				{
					summonGachaRateDetailItem = ClonePrefab(gacha_rate_detail_item_, gacha_rate_detail_trans_);
				}
				summonGachaRateDetailItem.name = $"{gacha_rate_detail_item_.name}(Clone)_{k}";
				// The attribute flash starts active only when correction is 1.
				summonGachaRateDetailItem.Initialize(data.gachaRateDetail[k].arcanaId, data.gachaRateDetail[k].attributeId, data.gachaRateDetail[k].name, data.gachaRateDetail[k].rank, data.gachaRateDetail[k].appearanceId, data.gachaRateDetail[k].rate, enable_line, data.gachaRateDetail[k].correction == 1);
				// The last row always loses its line, even though enable_line is true for it.
				if (k == last_detail)
				{
					summonGachaRateDetailItem.DisableLineSprite();
				}
				SetLocalPosiY(summonGachaRateDetailItem.ItemTransform, detail_y);
				GachaRateDetailData gachaRateDetailData = new GachaRateDetailData();
				gachaRateDetailData.gacha_rate_detail = data.gachaRateDetail[k];
				gachaRateDetailData.gacha_rate_detail_item = summonGachaRateDetailItem;
				detail_data_list_.Add(gachaRateDetailData);
			}
			running_y += detail_y + -40f;
			string text = string.Empty;
			// The first two notices follow the first matching flag in the order rare, limited,
			// guardian. With no flag set, notice00_ and notice01_ keep their prefab text.
			if (data.rareGacha == 1)
			{
				GameTextBank.GameTextList.GetText("Summon", "SUMMON_GACHA_RATE_NOTICE_00", ref text);
				notice00_.text = text;
				text = string.Empty;
				GameTextBank.GameTextList.GetText("Summon", "SUMMON_GACHA_RATE_NOTICE_01", ref text);
				notice01_.text = text;
			}
			else if (data.limitedGacha == 1)
			{
				GameTextBank.GameTextList.GetText("Summon", "SUMMON_GACHA_RATE_NOTICE_02", ref text);
				notice00_.text = text;
				text = string.Empty;
				GameTextBank.GameTextList.GetText("Summon", "SUMMON_GACHA_RATE_NOTICE_03", ref text);
				notice01_.text = text;
			}
			else if (data.guardianGacha == 1)
			{
				GameTextBank.GameTextList.GetText("Summon", "SUMMON_GACHA_RATE_NOTICE_07", ref text);
				notice00_.text = text;
				text = string.Empty;
				GameTextBank.GameTextList.GetText("Summon", "SUMMON_GACHA_RATE_NOTICE_08", ref text);
				notice01_.text = text;
			}
			text = string.Empty;
			GameTextBank.GameTextList.GetText("Summon", "SUMMON_GACHA_RATE_NOTICE_04", ref text);
			notice02_.text = text;
			text = string.Empty;
			GameTextBank.GameTextList.GetText("Summon", "SUMMON_GACHA_RATE_NOTICE_05", ref text);
			notice03_.text = text;
			Vector3 localPosition = notice02_.cachedTransform.localPosition;
			localPosition.y = running_y;
			notice02_.cachedTransform.localPosition = localPosition;
			localPosition = notice00_.cachedTransform.localPosition;
			Vector3 localPosition2 = notice02_.cachedTransform.localPosition;
			localPosition.y = localPosition2.y - notice02_.printedSize.y - 20f;
			notice00_.cachedTransform.localPosition = localPosition;
			localPosition = notice_line_trans_.localPosition;
			Vector3 localPosition3 = notice00_.cachedTransform.localPosition;
			localPosition.y = localPosition3.y - notice00_.printedSize.y - 20f;
			notice_line_trans_.localPosition = localPosition;
			localPosition = notice03_.cachedTransform.localPosition;
			Vector3 localPosition4 = notice_line_trans_.localPosition;
			localPosition.y = localPosition4.y - 30f;
			notice03_.cachedTransform.localPosition = localPosition;
			localPosition = notice01_.cachedTransform.localPosition;
			localPosition.y = notice03_.cachedTransform.localPosition.y - notice03_.printedSize.y - 20f;
			notice01_.cachedTransform.localPosition = localPosition;
			// Non-guardian gachas fill notice04_ and return. Guardian gachas hide it and instead
			// center the rate detail header, placing its two 148-wide sprites at x = -99 and 99.
			if (data.guardianGacha != 1)
			{
				text = string.Empty;
				GameTextBank.GameTextList.GetText("Summon", "SUMMON_GACHA_RATE_NOTICE_06", ref text);
				notice04_.text = text;
				return;
			}
			notice04_.cachedGameObject.SetActive(value: false);
			localPosition = rate_detail_sprite_trans_.localPosition;
			localPosition.x = 0f;
			rate_detail_sprite_trans_.localPosition = localPosition;
			localPosition = rate_detail_left_sprite_.cachedTransform.localPosition;
			localPosition.x = -99f;
			rate_detail_left_sprite_.cachedTransform.localPosition = localPosition;
			rate_detail_left_sprite_.width = 148;
			localPosition = rate_detail_right_sprite_.cachedTransform.localPosition;
			localPosition.x = 99f;
			rate_detail_right_sprite_.cachedTransform.localPosition = localPosition;
			rate_detail_right_sprite_.width = 148;
		}

		private void SetLocalPosiY(Transform trans, float posi_y)
		{
			trans.localPosition = new Vector3(trans.localPosition.x, posi_y, trans.localPosition.z);
		}

		public void Open(Action on_click_back = null)
		{
			gacha_rate_popup_obj_.SetActive(value: true);
			// The scroll position is reset each time the popup opens, and the callback replaces
			// any earlier one.
			scroll_view_.ResetPosition();
			on_click_back_ = on_click_back;
		}

		/// <summary>
		/// Registered with the header in OnEnable. It hides the popup and then runs the callback
		/// from Open.
		/// </summary>
		private void BackButton(int flag)
		{
			GameSystem.header.BackButtonAnimation(false);
			gacha_rate_popup_obj_.SetActive(value: false);
			if (on_click_back_ != null)
			{
				on_click_back_();
			}
		}

		/// <summary>
		/// Adds the scroll panel's local y to the detail container's y. Adding a row's local y to
		/// the result gives the row's position that IsActiveAttributeEffect checks.
		/// </summary>
		private float CalcBaseYGachaRateDetailItem()
		{
			Vector3 localPosition = scroll_view_panel_.cachedTransform.localPosition;
			return localPosition.y + gacha_rate_detail_trans_.localPosition.y;
		}

		/// <summary>
		/// The band is inclusive. With base_y 100 and row y -500 the sum is -400, below -320, so
		/// the flash is hidden.
		/// </summary>
		private bool IsActiveAttributeEffect(GachaRateDetailData data, float base_y)
		{
			if (data.gacha_rate_detail.correction != 1)
			{
				return false;
			}
			if (base_y + data.gacha_rate_detail_item.ItemTransform.localPosition.y > 335f || base_y + data.gacha_rate_detail_item.ItemTransform.localPosition.y < -320f)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Does nothing before Initialize or while the popup is inactive in the hierarchy. Only
		/// rows with correction 1 are touched.
		/// </summary>
		private void CheckAttributeEffect()
		{
			if (detail_data_list_ == null || !gacha_rate_popup_obj_.activeInHierarchy)
			{
				return;
			}
			float base_y = CalcBaseYGachaRateDetailItem();
			GachaRateDetailData current;
			using (List<GachaRateDetailData>.Enumerator enumerator = detail_data_list_.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					current = enumerator.Current;
					if (current.gacha_rate_detail.correction == 1)
					{
						current.gacha_rate_detail_item.SetDisplayAttributeEffect(IsActiveAttributeEffect(current, base_y));
					}
				}
			}
		}

		private void Update()
		{
			CheckAttributeEffect();
		}

		private void OnEnable()
		{
			GameSystem.header.SetBackButton(BackButton, 0, 2);
			GameSystem.header.BackButtonAnimation(true);
		}

		private void OnDestroy()
		{
			// Clears the header back button registered in OnEnable, then destroys the
			// base_texture_ component.
			GameSystem.header.ResetBackButton();
			if (base_texture_ != null)
			{
				UnityEngine.Object.Destroy(base_texture_);
				base_texture_ = null;
			}
		}
	}
}

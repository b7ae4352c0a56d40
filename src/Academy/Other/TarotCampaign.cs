using System;
using UnityEngine;
using API;
using Academy.UI;

namespace Academy.Other
{
	/// <summary>
	/// The tarot campaign corner of the buy history: shows its entry button only while a campaign
	/// is running, and keeps the campaign reply for the special present list.
	/// </summary>
	public class TarotCampaign : MonoBehaviour
	{
		[SerializeField] private DecisionButton button_form_;
		[SerializeField] private GameObject campaign_root_;

		public DecisionButton button_form
		{
			get
			{
				return button_form_;
			}
		}

		/// <summary>
		/// The last campaign reply; null until Success.
		/// </summary>
		public CampaignInfoResponse responce { get; private set; }

		/// <summary>
		/// True while the reply lists at least one campaign.
		/// </summary>
		public bool isCampaignOpen
		{
			get
			{
				return responce != null && responce.campaignList != null && responce.campaignList.Count > 0;
			}
		}

		public void Init()
		{
			responce = null;
			button_form_.DelegateClear();
			campaign_root_.SetActive(false);
		}

		/// <summary>
		/// Keeps the reply, shows the corner when a campaign is open and reports whether it is.
		/// </summary>
		public void Success(CampaignInfoResponse in_response, Action<bool> in_end)
		{
			responce = in_response;
			campaign_root_.SetActive(isCampaignOpen);
			in_end(isCampaignOpen);
		}

		/// <summary>
		/// Makes the entry button pressable again after the history has opened.
		/// </summary>
		public void ButtonActiveReset()
		{
			if (isCampaignOpen)
			{
				button_form_.ResetLayer();
			}
			else
			{
				button_form_.OutLayer();
			}
		}

		void OnDestroy()
		{
			responce = null;
			button_form_ = null;
			campaign_root_ = null;
		}
	}
}

/*
 * One row of campaign text. Initialize sets the label, and GetHeight returns the label's printed
 * height, so callers can measure the row after setting its text.
 */
using UnityEngine;

namespace Academy.Summon
{
    public class SummonCampaignInfoItem : MonoBehaviour
    {
        [SerializeField]
        private Transform campaign_info_item_trans_;
        [SerializeField]
        private UILabel campaign_info_label_;
        public void Initialize(string campaign_info)
        {
            campaign_info_label_.text = campaign_info;
        }

        public Transform ItemTransform
        {
            get { return campaign_info_item_trans_; }
        }

        public float GetHeight()
        {
            return campaign_info_label_.printedSize.y;
        }
    }
}

/*
 * Request that adds only a campaignId to BaseAPIRequest.
 */
namespace API
{
	public class CampaignInfoRequest : BaseAPIRequest
	{
		public int campaignId;
	}
}

/*
 * Adds no fields, so only what BaseAPIResponse declares is carried.
 */
namespace API
{
	public class CampaignNewsRewardResponse : BaseAPIResponse
	{
	}
}

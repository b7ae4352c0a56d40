/*
 * Reply type that adds a single totalGold count to BaseAPIResponse.
 */
namespace API
{
    public class AddGoldData : BaseAPIResponse
    {
        public int totalGold;
    }
}

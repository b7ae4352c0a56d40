/*
 * Request body for battle/captureUp: a battle ID and a count.
 */
namespace API
{
    public class CaptureUpPost : BaseAPIRequest
	{
        public int battleId;
        public int cnt;
    }
}

/*
 * Reply type that adds one count, totalAmethyst, to BaseAPIResponse.
 */
namespace API
{
    public class AddAmethystData : BaseAPIResponse
    {
        public int totalAmethyst;
    }
}

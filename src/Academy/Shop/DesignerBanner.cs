using Academy.Common;

namespace Academy.Shop
{
    /// <summary>
    /// The shop's row of designer banners; listing, caching and taps are the base banner list's.
    /// </summary>
    public class DesignerBanner : BaseNoticeBanner
    {
    }
}

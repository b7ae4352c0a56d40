using UnityEngine;
using Academy.Common;

namespace Academy.Shop
{
    /// <summary>
    /// One designer banner of the shop.
    /// </summary>
    public class DesignerBannerItem : BaseNoticeBannerItem
    {
        /// <summary>
        /// A row going back to the pool drops its picture and shows the loading icon again, so
        /// the next banner it shows starts blank.
        /// </summary>
        public override void Despown()
        {
            if (banner_texture.mainTexture != null)
            {
                Object.Destroy(banner_texture.mainTexture);
                banner_texture.mainTexture = null;
            }
            LoadingIcon(true);
        }
    }
}

/*
 * Sends a purchase to buy/amethystAndroid and applies the new amethyst balance. Unlike the other
 * requests here, it does not call AES; it adds purchaseData and dataSignature as plain form
 * fields. On success, the balance from data.GetAmethyst() goes into the user's header data, and
 * the header is refreshed with SetData(false).
 */
using Academy;
using Academy.GameData;

namespace API
{
    public class BuyAmethystAPI : APIBase<BuyAmethystAPI.PostData, BuyAmethyst>
    {
        public const string RequestPoint = "buy/amethystAndroid";

        public BuyAmethystAPI(UnityEngine.MonoBehaviour in_mono) : base(in_mono)
        {
            this.SetAPIPath(RequestPoint);
            this.complete = new Complete(this.OnComplete);
            this.error = new Error(this.OnError);
        }

        protected override byte[] GetRequestData()
        {
            form.AddField("purchaseData", post_data.purchaseData);
            form.AddField("dataSignature", post_data.dataSignature);
            return form.data;
        }

        protected override void OnComplete(byte[] in_response)
        {
            base.OnComplete(in_response);
            GameSystem.user.header_data.user_item_.amethyst = data.GetAmethyst();
            GameSystem.header.SetData(false);
        }

        protected override void OnError(ErrorData in_error_data)
        {
            base.OnError(in_error_data);
        }

        public class PostData : BaseAPIRequest
        {
            public string purchaseData;
            public string dataSignature;
        }
    }
}

/*
 * Reads the amethyst balance from /bridge/getAmethyst, calling AES with no builder. It writes
 * data.hasAmethyst into the user's header data and refreshes the header with SetData(false). It
 * posts a plain BaseAPIRequest, and its path constant has no access modifier, so it is private.
 */
using Academy;
using Academy.Common;

namespace API
{
    public class GetAmethystAPI : APIBase<BaseAPIRequest, GetAmethystData>
    {
        const string RequestPoint = "/bridge/getAmethyst";

        public GetAmethystAPI(UnityEngine.MonoBehaviour in_mono) : base(in_mono)
        {
            this.SetAPIPath(RequestPoint);
            this.complete = new Complete(this.OnComplete);
            this.error = new Error(this.OnError);
        }

        protected override byte[] GetRequestData()
        {
            this.AES(null);
            return form.data;
        }

        protected override void OnComplete(byte[] in_response)
        {
            base.OnComplete(in_response);

            GameSystem.user.header_data.user_item_.amethyst = data.hasAmethyst;
            GameSystem.header.SetData(false);
        }

        protected override void OnError(ErrorData in_error_data)
        {
            base.OnError(in_error_data);
        }
    }
}

/*
 * Sends an amount in PostParam to RequestPoint and, after the base handler has run, copies the
 * returned totalAmethyst into the user's header item data and redraws the header. Errors are
 * passed to the base handler unchanged.
 */
using UnityEngine;
namespace API
{
    public class AddAmethystAPI : APIBase<AddAmethystAPI.PostParam, AddAmethystData>
    {
        public AddAmethystAPI(MonoBehaviour in_mono) : base(in_mono)
        {
            //リクエスト用URL指定.
            SetAPIPath(RequestPoint);
            complete = OnComplete;

            error = OnError;
        }

        public const string RequestPoint = "/common/addAmethyst";

        public class PostParam : BaseAPIRequest
        {
            public int addAmethystNum;

        }

        protected override byte[] GetRequestData()
        {
            AES(null);
            return form.data;
        }

        protected override void OnComplete(byte[] in_response)
        {
            base.OnComplete(in_response);
            // The response carries the new total, so the stored amount is replaced rather than
            // added to.
            Academy.GameSystem.user.header_data.user_item_.amethyst = data.totalAmethyst;
            Academy.GameSystem.header.SetData(false);
        }

        protected override void OnError(ErrorData in_error_data)
        {
            base.OnError(in_error_data);
        }
    }
}

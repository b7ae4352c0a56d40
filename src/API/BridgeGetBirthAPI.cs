
/*
 * Reads a birth date value from /bridge/getBirth into GetBirthData. The request is built by AES
 * with no builder, PostParam adds no fields, and both overrides only call the base class. Its path
 * starts with a slash, unlike the battle and board paths.
 */
namespace API
{
    //誕生日を取得するAPI
    public class BridgeGetBirthAPI : APIBase<BridgeGetBirthAPI.PostParam, GetBirthData>
    {
        public const string RequestPoint = "/bridge/getBirth";

        public BridgeGetBirthAPI(UnityEngine.MonoBehaviour in_mono) : base(in_mono)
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
        }

        protected override void OnError(ErrorData in_error_data)
        {
            base.OnError(in_error_data);
        }
        public class PostParam : BaseAPIRequest
        {
        }
    
    }
}

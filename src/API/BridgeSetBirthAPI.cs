
/*
 * Sends /bridge/setBirth with a birthYearMonth string and expects only a BaseAPIResponse. AES is
 * called with no builder, and both overrides only call the base class. Like getBirth, its path
 * starts with a slash.
 */
namespace API
{
    //誕生日を設定するAPI
    public class BridgeSetBirthAPI : APIBase<BridgeSetBirthAPI.PostParam, BaseAPIResponse>
    {
        public const string RequestPoint = "/bridge/setBirth";

        public BridgeSetBirthAPI(UnityEngine.MonoBehaviour in_mono) : base(in_mono)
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
            public string birthYearMonth;
        }
    
    }
}

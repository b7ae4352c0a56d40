/*
 * Sets up the request for the arcana/dispLock path; PostParam carries an arcana id and a display
 * rank, and both success and error replies go straight to the base handlers.
 */
namespace API {

public class DispLockAPI : APIBase<DispLockAPI.PostParam, DispLockData> {
    public class PostParam : BaseAPIRequest {
        public int arcanaId;
        public int dispRank;
    }
    public const string RequestPoint = "arcana/dispLock";
    public DispLockAPI(UnityEngine.MonoBehaviour in_mono) : base(in_mono) {
        SetAPIPath(RequestPoint);
        complete = OnComplete;
        error = OnError;
    }

    protected override byte[] GetRequestData() {
        // AES() must run before form.data is read, because the returned bytes are taken after it.
        AES();
        return form.data;
    }

    protected override void OnComplete(byte[] in_response) {
        base.OnComplete(in_response);
    }

    protected override void OnError(ErrorData in_error_data) {
        base.OnError(in_error_data);
    }
}

}

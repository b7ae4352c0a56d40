/*
 * Calls battle/continue and parses the reply into BattleContinueResponse. The constructor sets the
 * path and wires both callbacks to overrides that only defer to the base class. AES runs with no
 * callback, so no extra body fields are built.
 */
using LitJson;

namespace API
{
    public class BattleContinueAPI : APIBase<BattleContinuePost, BattleContinueResponse>
    {
        public const string RequestPoint = "battle/continue";

        public BattleContinueAPI(UnityEngine.MonoBehaviour in_mono)
            : base(in_mono)
        {
            SetAPIPath(RequestPoint);
            error = OnError;
            complete = OnComplete;
        }

        protected override byte[] GetRequestData()
        {
            AES(null);
            return form.data;
        }

        protected override void OnError(ErrorData in_error_data)
        {
            base.OnError(in_error_data);

        }

        protected override void OnComplete(byte[] in_response)
        {
            base.OnComplete(in_response);
        }
    }
}

/*
 * Calls the battle/captureUp endpoint and parses the reply into CaptureUpData. The constructor
 * sets the path and routes error and completion to the overrides. The overrides only defer to the
 * base class. AES gets no callback, so the posted body adds no fields of its own.
 */
using LitJson;
using API;
using Academy.Common;

namespace API
{
    public class BattleCaptureUpAPI : APIBase<CaptureUpPost, CaptureUpData>
    {
        public const string RequestPoint = "battle/captureUp";

        public BattleCaptureUpAPI(UnityEngine.MonoBehaviour in_mono)
            : base(in_mono) 
        {
            SetAPIPath (RequestPoint);
            error = OnError;
            complete = OnComplete;
        }
        
        protected override byte[] GetRequestData()
        {
            AES(null);
            return form.data;
        }
        
        protected override void OnError( ErrorData in_error_data )
        {
            base.OnError(in_error_data);

        }  

        protected override void OnComplete(byte[] in_response)
        {
            base.OnComplete(in_response);
        }


    }

}

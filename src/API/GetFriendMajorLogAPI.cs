/*
 * Fetches the friend-major log through battle/getFriendMajorLog and parses it into
 * BattleGetFriendMajorLogData. The constructor sets the path and callbacks, and AES adds no body
 * fields. Both overrides only defer to the base class. The retry and popup fields are public
 * settings that this class only initialises.
 */
using LitJson;

namespace API
{
    public class GetFriendMajorLogAPI : APIBase<BattleGetFriendMajorLogPost, BattleGetFriendMajorLogData>
    {
        public float RequestWaitTime;
        public const string RequestPoint = "battle/getFriendMajorLog";
        public int RetryCnt;
        public BattleStartData re_BattleStartData;
        public bool ReTryFlg = false;
        public bool NonErrorPop = false;
        
        public GetFriendMajorLogAPI(UnityEngine.MonoBehaviour in_mono)
            : base(in_mono)
        {
            RequestWaitTime = 1; // デフォのラグよりちょっと長め
            // RetryCnt starts at 9999.
            RetryCnt = 9999;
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

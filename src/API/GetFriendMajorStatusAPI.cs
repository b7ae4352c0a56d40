/*
 * Fetches the friend-major status through battle/getFriendMajorStatus and parses it into
 * BattleGetFriendMajorStatusData. Setup and callbacks match GetFriendMajorLogAPI. AES adds no body
 * fields, and the overrides only defer to the base class. Two static helpers read the status
 * value.
 */
using LitJson;

namespace API
{
    public class GetFriendMajorStatusAPI : APIBase<BattleGetFriendMajorStatusPost, BattleGetFriendMajorStatusData>
    {
        public float RequestWaitTime;
        public const string RequestPoint = "battle/getFriendMajorStatus";
        public int RetryCnt;
        public BattleStartData re_BattleStartData;
        public bool ReTryFlg = false;
        public bool NonErrorPop = false;

        public GetFriendMajorStatusAPI(UnityEngine.MonoBehaviour in_mono)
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

        /// <summary>
        /// True only for status 1; for example, 0, 2 or 3 give false.
        /// </summary>
        public static bool is_create(int status)
        {
            if (1 == status)
                return true;
            return false;
        }

        /// <summary>
        /// True only for status 2. Any status other than 1 or 2 makes both helpers false.
        /// </summary>
        public static bool is_enter(int status)
        {
            if (2 == status)
                return true;
            return false;
        }
    }
}

/*
 * Posts battle/getProphecy and parses the reply into BattleTurn. The body follows the same rules
 * as the token-based battle/end: token, bigArcanaBattleId and type are sent when valid, and pv2
 * only when a field is in use. Unlike BattleEndAPIv2, completion does only the base handling, so
 * replies are not stored in tokenBuff or checked for repeats.
 */
using LitJson;
using Academy;
using Academy.GameData;
using Academy.Common;

namespace API
{
    public class BattleGetProphecy : APIBase<BattleEndRequestV2, BattleTurn>
    {
        public float RequestWaitTime;
        public const string RequestPoint = "battle/getProphecy";
        public BattleTurn ResumeBuffer = null;

        public BattleGetProphecy(UnityEngine.MonoBehaviour in_mono)
            : base(in_mono)
        {
            RequestWaitTime = 2; // デフォのラグで帰ってくる
            SetAPIPath(RequestPoint);
            error = OnError;
            complete = OnComplete;
        }

        protected override byte[] GetRequestData()
        {
            AES(delegate(JsonData p)
            {
                JsonData j_req = new JsonData();
                j_req.SetJsonType(JsonType.Object);

                // An empty token, a non-positive bigArcanaBattleId and a negative type are left
                // out; endFlag and skillItemData are not sent.
                if (!string.IsNullOrEmpty(post_data.token))
                {
                    j_req["token"] = post_data.token;
                }
                if (0 < post_data.bigArcanaBattleId)
                {
                    j_req["bigArcanaBattleId"] = post_data.bigArcanaBattleId;
                }
                if (0 <= post_data.type)
                {
                    j_req["type"] = post_data.type;
                }

                // As in BattleEndAPIv2, the default playerSkillId of 1 is enough to send pv2.
                bool isAnyPv = false;
                if (post_data.pv2 != null)
                {
                    if (post_data.pv2.useProphecy > 0)
                    {
                        isAnyPv = true;
                    }
                    if( post_data.pv2.playerSkillId > 0)
                    {
                        isAnyPv = true;
                    }
                    if (post_data.pv2.playerSkillTargertArcanaIds != null && post_data.pv2.playerSkillTargertArcanaIds.Count > 0)
                    {
                        isAnyPv = true;
                    }
                    if (post_data.pv2.useDeathblowArcanaIds != null && post_data.pv2.useDeathblowArcanaIds.Count > 0)
                    {
                        isAnyPv = true;
                    }
                    if (post_data.pv2.helpArcanaDeckPos >= 0)
                    {
                        isAnyPv = true;
                    }

                    if (isAnyPv)
                    {
                        // Serialised and parsed back to embed pv2 as JsonData.
                        string skill_item_json_data = JsonControl.ToJson(post_data.pv2);
                        j_req["pv2"] = JsonMapper.ToObject(skill_item_json_data);
                    }
                }

                p["data"].SetJsonType(JsonType.Object);
                p["data"] = j_req;
            });

            return form.data;
        }

        protected override void OnError(ErrorData in_error_data)
        {
            // Logs the code before the base error handling runs.
            UnityEngine.Debug.Log("BattleGetProphecy Response code:" + in_error_data.code);
            base.OnError(in_error_data);
        }

        protected override void OnComplete(byte[] in_response)
        {
            base.OnComplete(in_response);
        }
    }
}

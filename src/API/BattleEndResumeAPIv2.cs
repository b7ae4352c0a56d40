/*
 * Calls battle/resume with the same body rules as BattleEndAPIv2 and checks whether the resumed
 * result is new. After the base parse, a successful reply whose apiName is "battle/end" is
 * compared by token with the current battle environment. A different token keeps code 0 and places
 * the inner BattleTurn in ResumeBuffer. A matching token sets code -2. data.code and ResumeBuffer
 * together carry the outcome.
 */
using LitJson;
using Academy;
using Academy.GameData;
using Academy.Common;

namespace API
{
    public class BattleEndResumeAPIv2 : APIBase<BattleEndRequestV2, BattleTurnResume>
    {
        public const string RequestPoint = "battle/resume";
        /// <summary>
        /// Compared against the reply's apiName rather than used as a request path.
        /// </summary>
        public const string CheckRequestPoint = "battle/end";        
        /// <summary>
        /// Set only when the resumed reply has a different token from the current battle; otherwise
        /// left as it was.
        /// </summary>
        public BattleTurn ResumeBuffer = null;

        public BattleEndResumeAPIv2(UnityEngine.MonoBehaviour in_mono)
            : base(in_mono)
        {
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
                // out, and pv2 is added only when a field is in use.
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

                // Default pv2 values still send pv2, because playerSkillId defaults to 1.
                bool isAnyPv = false;
                if (post_data.pv2 != null)
                {
                    if (post_data.pv2.useProphecy > 0)
                    {
                        isAnyPv = true;
                    }
                    if (post_data.pv2.playerSkillId > 0)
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
            base.OnError(in_error_data);
        }

        protected override void OnComplete(byte[] in_response)
        {
            base.OnComplete(in_response);

            UnityEngine.Debug.Log("==========> /battle/resume OnComplete");

            if (null != data)
            {
                // Replies with a non-zero code, or an apiName other than "battle/end", pass
                // through unchanged.
                if (0 == data.code )
                {
                    if (null != data.apiName && data.apiName.Equals(CheckRequestPoint))
                    {
                        // For example, a reply token "A" against an environment token "B" fills
                        // ResumeBuffer and keeps code 0. Tokens "B" and "B" give code -2 and leave
                        // ResumeBuffer alone.
                        if (data.response.token != AppGameData.temporary.arcana_battle_container.battle_environment.token)
                        {
                            data.code = 0;
                            ResumeBuffer = data.response;
                        }
                        else
                        {
                            // -2 marks a resumed result already known for the current battle.
                            data.code = -2;
                        }
                    }
                }
            }
        }
    }
}

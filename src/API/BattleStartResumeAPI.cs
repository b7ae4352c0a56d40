/*
 * Sends a resume request to battle/resume with some of the BattleStartPost fields and records the
 * reply code. The request builder uses the same presence checks as the battle start builder but
 * leaves out the tutorial, story counter, stage, tarot and friend fields. OnComplete only records
 * the code and clears the enemy loading flag on 30014. Unlike BattleStartAPI, it applies no battle
 * settings, and OnError shows no retry popup. The reply arrives as BattleStartResumeResponse,
 * whose response member holds the resume data.
 */
using Academy;
using LitJson;
using Academy.Arcana;

namespace API
{
    public class BattleStartResumeAPI : APIBase<BattleStartPost, BattleStartResumeResponse>
    {
        public const string RequestPoint = "battle/resume";

        public BattleStartResumeAPI(UnityEngine.MonoBehaviour in_mono)
            : base(in_mono)
        {
            this.SetAPIPath(RequestPoint);
            this.error = new Error(this.OnError);
            this.complete = new Complete(this.OnComplete);
        }

        protected override byte[] GetRequestData()
        {
            this.AES((p) =>
            {
                JsonData jd = new JsonData();
                jd.SetJsonType(JsonType.Object);
                // Same checks as the battle start request: -1 keeps a field out, and a field left
                // at 0 is sent only where the check is ">= 0".
                if (post_data.predictId >= 0)
                {
                    jd["predictId"] = post_data.predictId;
                }
                if (post_data.storyId >= 0)
                {
                    jd["storyId"] = post_data.storyId;
                }
                if (post_data.arcanaId > 0)
                {
                    jd["arcanaId"] = post_data.arcanaId;
                }
                if (post_data.battleId >= 0)
                {
                    jd["battleId"] = post_data.battleId;
                }
                if (post_data.escape >= 1)
                {
                    jd["escape"] = post_data.escape;
                }
                if (post_data.savedBattleId > 0)
                {
                    jd["savedBattleId"] = post_data.savedBattleId;
                }
                if (post_data.bigArcanaFindFlag > 0)
                {
                    jd["bigArcanaFindFlag"] = post_data.bigArcanaFindFlag;
                }
                if (post_data.bigArcanaResetFlag > 0)
                {
                    jd["bigArcanaResetFlag"] = post_data.bigArcanaResetFlag;
                }
                if (post_data.bigArcanaId > 0)
                {
                    jd["bigArcanaId"] = post_data.bigArcanaId;
                }
                if (post_data.bigArcanaEscapeFlag > 0)
                {
                    jd["bigArcanaEscapeFlag"] = post_data.bigArcanaEscapeFlag;
                }
                if (post_data.bigArcanaBattleId > 0)
                {
                    jd["bigArcanaBattleId"] = post_data.bigArcanaBattleId;
                }

                p["data"] = jd;
            });

            return form.data;
        }

        protected override void OnError(ErrorData in_error_data)
        {
            base.OnError(in_error_data);

            // Copies the code from the stored error_data field, not from the parameter, as
            // BattleStartAPI does.
            GameSystem.arcana_manager.error_code = error_data.code;
        }

        protected override void OnComplete(byte[] in_response)
        {
            base.OnComplete(in_response);

            GameSystem.arcana_manager.error_code = data.code;

            // Code 30014 must still clear is_enemy_data_loading; code 0 returns with nothing more
            // to do here.
            if (30014 == data.code)
            {
                // 初期化は絶対にしなくては行けない
                GameSystem.arcana_manager.is_enemy_data_loading = false;
            }
            else if (0 == data.code)
            { // OK
                return;
            }
        }
    }
    #region 途中再開用
    public class BattleStartResumeResponse : BaseAPIResponse
    {
        public string apiName;
        public BattleStarResumetData response;
    }

    /// <summary>
    /// Carries the same enemy, pp, barrier, turn, token, skill and discovery fields as
    /// BattleStartData, without the item, present and time fields.
    /// </summary>
    public class BattleStarResumetData
    {
        public EnemyArcana arcana;
        public UserInfoPpData user_info;
        public string message;
        public Barrier barrier;
        public int majorTurn;
        public string token;
        public System.Collections.Generic.List<API.UserSkill> playerSkills;
        public int discovery;
    }
    #endregion
}

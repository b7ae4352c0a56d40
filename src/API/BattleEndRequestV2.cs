/*
 * Request shape shared by the token-based battle/end, battle/resume and battle/getProphecy calls.
 * It includes the pv2 sub-object and the BattleTokenBuffer entry kept in BattleEndAPIv2.tokenBuff.
 */
using System.Collections.Generic;

namespace API
{
    public class BattleEndRequestV2 : BaseAPIRequest
    {
        public string token;                        // getCheckTokenのレスポンスで来たもの
        public int bigArcanaBattleId;               // memo　受け取ったのをそのまま投げる
       

        //終了条件付きのものはここに含まれます
        public int type;                            // 戦闘シーン遷移先
        /// <summary>
        /// pv2 starts non-null, so the senders always evaluate its fields.
        /// </summary>
        public BattleEndRequestV2pv2 pv2 = new BattleEndRequestV2pv2();    //主神補正
        public List<SkillItemData> skillItemData = new List<SkillItemData>();
        public int endFlag;                         // 戦闘終了フラグ：必須(0:途中(通常)終(リセスタ)　1:終戦闘	　途中終了の場合は、0、endFlag送信時は1を送ってください)
    }

    public class BattleEndRequestV2pv2
    {
        public int useProphecy = 0;        //endFlagも1
        public int rejectHelp = 0;          //0なし1拒否
        /// <summary>
        /// Because this defaults to 1, a pv2 left at its defaults still passes the isAnyPv check
        /// and is sent.
        /// </summary>
        public int playerSkillId = 1; // 断流は1固定
        public List<int> playerSkillTargertArcanaIds = new List<int>();
        public List<int> useDeathblowArcanaIds = new List<int>();
        /// <summary>
        /// -1 means no helper. Any value of 0 or more makes pv2 count as in use.
        /// </summary>
        public int helpArcanaDeckPos = -1;
    }

    /// <summary>
    /// Keyed by the reply's token; data holds the first reply saved for it and send_time is Unix
    /// seconds.
    /// </summary>
    public class BattleTokenBuffer
    {
        public string token;
        public BattleTurn data;
        public double send_time;
        public bool[] is_exec = new bool[2];    //0;/battle/endを呼び出したかどうか
                                                //1;/battle/resumeを呼び出したかどうか
    }
}

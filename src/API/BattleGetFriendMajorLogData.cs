/*
 * Reply to battle/getFriendMajorLog. It holds one entry per past friend-major battle with its
 * arcana, status, rewards, helper count and members.
 */
using System.Collections.Generic;
using Academy;
using Academy.Common;

namespace API
{
    public class BattleGetFriendMajorLogData : BaseAPIResponse
    {
        /// <summary>
        /// Has no initialiser, so it is null unless the parse sets it.
        /// </summary>
        public List<FriendMajorLog> list;
    }

    public class FriendMajorLog
    {
        public string end_time;
        public string owner_name;
        public int arcana_id;
        public int arcana_lv;
        public bool isMasterMode;
        public int status;
        public int is_new;
        public List<SpecialBonusReward> present_list;
        public int joinHelpCount;
        public List<FriendMajorEntryUser> members;
        public bool isLastAttackBonus;
    }

    /// <summary>
    /// Member summary shown in a log entry.
    /// </summary>
    public class FriendMajorEntryUser
    {
        public string name;
        public int level;
        public int classId;
    }
}

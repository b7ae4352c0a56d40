/*
 * Reply to battle/getFriendMajorStatus. GetFriendMajorStatusAPI.is_create and is_enter test status
 * for 1 and 2. info holds the current battle's arcana, costs, timing and progress.
 */
using Academy;

namespace API
{
    public class BattleGetFriendMajorStatusData : BaseAPIResponse
    {
        public string msg = string.Empty;
        public int status;
        public int is_log_new;
        public int free_ticket;
        public FriendMajorStatus info;
    }

    public class FriendMajorStatus
    {
        public int arcana_id = 0;
        public int arcana_lv = 0;
        public bool isMasterMode;
        public int use_pp;
        public int use_right;
        public string end_time;
        /// <summary>
        /// end_time and endTime are separate string fields; start, end and now are long values.
        /// </summary>
        public string endTime;
        public long start;
        public long end;
        public long now;
        public int join_num;
        public int hp_percent;
        public int help;
    }
}

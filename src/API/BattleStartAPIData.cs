/*
 * Holds the request and reply shapes for battle start and resume. BattleStartPost uses -1 as "not
 * set" for the fields the request builders test with ">= 0" or "> 0". Fields with no initializer
 * default to 0. BattleStartData and its nested types carry the server's reply, which
 * OnAPICompleteBattleSetting reads.
 */
using LitJson;
using Academy.Arcana;

namespace API
{
    public class BattleStartPost : BaseAPIRequest
    {
        public int battleId;
        public int predictId;

        public int storyId;
        public int arcanaId;
        public int storyBattleCounter;
        public int escape;
        public int savedBattleId;

        public int bigArcanaFindFlag = -1;
        public int bigArcanaResetFlag = -1;
        public int bigArcanaId = -1;
        public int bigArcanaEscapeFlag;
        public int bigArcanaBattleId = -1;

        /// <summary>
        /// stage_cnt is sent only together with a positive stage_id and becomes quest_info.cnt_now.
        /// </summary>
        public int stage_id = -1;
        public int stage_cnt = -1;

        public bool is_tutorial = false;
        public int useType;

        public int friendBigArcanaHeld = -1;
        public int allowHelpFlag = -1;
        public int friendBigArcanaJoin = -1;
        public int friendBigArcanaFreeTicket = -1;

        /// <summary>
        /// Sent only when positive, and only the value 1 makes a battle tarot type 7.
        /// </summary>
        public int isTarot = 0;
        public string organizerFriendId = null;
    }

    public class BattleStartData : BaseAPIResponse
    {
        public object response;
        public EnemyArcana arcana;
        public UserInfoPpData user_info;
        public string message;
        public Barrier barrier;
        public int majorTurn;
        public string token;
        public System.Collections.Generic.List<API.UserSkill> playerSkills;
        public int discovery;
        public int isOverSavedBattleMaxNum;
        public System.Collections.Generic.List<SkillItem> skillItem;
        public System.Collections.Generic.List<SpecialBonusReward> presentList;
        public int battle_mode;

        public Academy.GameData.BattleQuestInfo quest_info;

        public int weekId;

        /// <summary>
        /// currentTime and appearTimeEndUNIXTime are copied to the container only for battles of
        /// type 2.
        /// </summary>
        public long currentTime;

        public long appearTimeEndUNIXTime;
    }

    public class UserSkill
    {
        public int level;
        public int skillId;
        public int damage;
    }

    public class EnemyArcana : BattleArcana
    {
        public int id;
        public int maxHp;
        public int type;
        public int upsideDownFlag;
        public int captureRate;
        public int lv = 1;
        public int lvMax = 15;
        public int amethyst;
        /// <summary>
        /// Replaces the enemy's skill_data only when it holds exactly seven ids.
        /// </summary>
        public System.Collections.Generic.List<int> skills;
        /// <summary>
        /// Text of the form "N" or "N.F", which OnAPICompleteBattleSetting turns into minimum and
        /// maximum action counts and a percentage chance.
        /// </summary>
        public string actionCount;
        public bool isMasterMode = false;
        public uint rank, suitId, number; // card face kept with a saved event-battle start
    }

    public class Barrier
    {
        public int id;
        public string name;
        public int hp;
        public int maxHp;
    }
}

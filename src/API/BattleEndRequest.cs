/*
 * Request fields read by BattleEndAPI. Integers are sent or dropped by sign checks in
 * GetRequestData, and skill items travel as SkillItemData entries.
 */
using System.Collections.Generic;

namespace API
{
	public class BattleEndRequest : BaseAPIRequest
	{
		public int 		id;
        public int 		type;
		public int 		arcanaId;
		public int 		damage;
		
        //勝敗発表
		public int 		winFlag;
		public int 		escapedFlag;
		public int 		endFlag;
        /// <summary>
        /// BattleEndAPI.GetRequestData does not write timeOverFlag into the body.
        /// </summary>
        public int      timeOverFlag;

        public int      predictId;          //降臨戦対象との関連付け
		
		//ストーリー戦闘
		public int		storyId;
		public int		storyBattleCounter;
        //ビッグアルカナ戦闘
        public int      bigArcanaBattleId;

        // どっきり判定
        public string   token;
        public List<SkillItemData> skillItemData = new List<SkillItemData>();
        public int      stage_id;   // 戦った階層
        public int      stage_cnt;  // ビッグアルカナ戦闘の戦闘回数
    }

    /// <summary>
    /// A single skill item entry inside the skillItemData list.
    /// </summary>
    public class SkillItemData : BaseAPIRequest
    {
        public int id;  // スキルID(0の場合はなし) 
        public int use; // 0: 未使用, 1: 使用
    }
}

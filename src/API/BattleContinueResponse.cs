/*
 * Reply to battle/continue; skillItem starts as an empty list, not null.
 */
using System.Collections.Generic;

namespace API
{
    public class BattleContinueResponse : BaseAPIResponse
    {
        public AmethystData battleResponse;
        public int weekId;
        public List<SkillItem> skillItem = new List<SkillItem>();
    }
}

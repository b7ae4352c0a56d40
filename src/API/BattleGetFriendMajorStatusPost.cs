/*
 * Request body for battle/getFriendMajorStatus, with one int field.
 */
namespace API
{
    public class BattleGetFriendMajorStatusPost : BaseAPIRequest
    {
        public int dummy;
    }
}

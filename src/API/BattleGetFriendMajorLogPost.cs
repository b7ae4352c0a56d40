/*
 * Request body for battle/getFriendMajorLog, with one is_new value.
 */
namespace API
{
    public class BattleGetFriendMajorLogPost : BaseAPIRequest
    {
        public int is_new;      //募集所バトル判定に使用
    }
}

/*
 * Request body for battle/continue, carrying a single arcana ID.
 */
namespace API
{
    public class BattleContinuePost : BaseAPIRequest
    {
        public int arkanaId;    // 戦闘するアルカナのID		(0の場合は通常戦闘)
    }
}

using System;

namespace Academy.GameData
{
    /// <summary>
    /// One answer a friend bet on.
    /// </summary>
    [Serializable]
    public class FriendAnswerData
    {
        public int      friend_anser_id;        // 答えのID
        public int      friend_amount;          // 賭けた数
        public float    friend_amount_ods;      // オッズ
        public int      friend_confident_flg;   // 1:自信あり
        public int      friend_free_ridden;     // 友達に無料で乗せてもらったか
        public int      free_ride_to;           // 無料で乗せた相手のユーザーID
    }
}

using System;
using System.Collections.Generic;

namespace Academy.GameData
{
    /// <summary>
    /// A friend who told the same prophecy; the bust-up fields come from Bustup.
    /// </summary>
    [Serializable]
    public class FriendProphecyData : Bustup
    {
        public int                      friend_id;          // フレンドのユーザーID
        public string                   name;               // 名前
        public int                      level;              // レベル
        public float                    all_percent;        // 全体の的中率
        public float                    genre_percent;      // ジャンルの的中率
        public int                      friend_pertner;     // パートナー
        public List<FriendAnswerData>   friend_answer_data = new List<FriendAnswerData>();  // 賭けた答え
    }
}

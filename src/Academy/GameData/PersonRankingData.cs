using System;

namespace Academy.GameData
{
    /// <summary>
    /// One row of a classroom ranking list.
    /// </summary>
    [Serializable]
    public class PersonRankingData
    {
        public Academy.ClassRoom.ClassRoomRanking.ListType list_type; // 一覧の種類

        public int      rank;               // 順位
        public int      dispRank;           // 表示する順位
        public int      classRankIdRank;    // クラスランク内の順位
        public int      userId;             // ユーザーID
        public string   name;               // 名前
        public int      level;              // レベル
        public long     point;              // ポイント
        public float    percent;            // 割合
        public int      classId;            // クラスID
        public int      class_rank;         // クラスランク
        public int      class_color;        // クラスカラー
        public int      partner;            // パートナー
        public bool     isFriend;           // フレンドか
        public bool     is_self;            // 自分か
        public bool     applicable;         // 集計対象か
        public bool     isAllRanking;       // 全体ランキングの行か
    }
}

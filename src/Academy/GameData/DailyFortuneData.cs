using System;

namespace Academy.GameData
{
    /// <summary>
    /// Today's fortune.
    /// </summary>
    [Serializable]
    public class DailyFortuneData
    {
        public int      id;
        public string   number;         // 数字
        public string   arcanaName;     // 名前
        public int      position;       // 位置
        public string   keyword;        // キーワード
        public string   detail;         // 詳細
        public int      rewardRank;     // 報酬
        public string   poComment;      // 応援メッセージ
        public bool     is_check;       // 見たか
    }
}

using System;
using System.Collections.Generic;

namespace Academy.GameData
{
    /// <summary>
    /// Arcana experience table: one table per rank, one row per level.
    /// </summary>
    [Serializable]
    public class ArcanaExpTable
    {
        public List<ExpTable> tables;

        // ランクごとの表
        [Serializable]
        public class ExpTable
        {
            public List<ExpData> table;
        }
    }

    /// <summary>
    /// One level of an arcana experience table.
    /// </summary>
    [Serializable]
    public class ExpData
    {
        public int total;   // このレベルまでの経験値の合計
        public int need;    // 次のレベルまでに要る経験値
    }
}

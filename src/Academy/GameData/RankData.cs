using System;

namespace Academy.GameData
{
    /// <summary>
    /// One row of the arcana rank table.
    /// </summary>
    [Serializable]
    public class RankData
    {
        public int max_level;       // 最大レベル
        public int need_evp;        // 進化に要るEVP
        public int next_total_evp;  // 次のランクまでのEVPの合計
        public int get_evp;         // 得られるEVP
    }
}

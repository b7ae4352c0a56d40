using System;
using System.Collections.Generic;

namespace Academy.GameData
{
    /// <summary>
    /// One row of the arcana growth-rate table: the rates (per mille) for one level.
    /// </summary>
    [Serializable]
    public class ArcanaGrowthData
    {
        public int          lebel;      // レベル
        public List<int>    growth;     // 成長率。成長タイプで引く
    }
}

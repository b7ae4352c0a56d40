using System;

namespace Academy.GameData
{
    /// <summary>
    /// A degree (title) the player holds.
    /// </summary>
    [Serializable]
    public class DegreeData
    {
        public int      id;                 // 称号ID
        public string   name;               // 称号名
        public string   explanation;        // 説明
        public int      sort_id;            // 並び順
        public int      consonant_id;       // ページ
        public bool     is_equipment;       // 装備中
        public bool     is_main_degree;     // メイン称号
    }
}

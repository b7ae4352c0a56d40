using Academy.Arcana;

namespace Academy.SpecialEvent {
    /// <summary>
    /// 投票データ
    /// </summary>
    public class ArcanaVoteData {
        /// <summary>
        /// number counts the tickets placed on the card before the vote is sent.
        /// </summary>
        public int    arcana_id;    // アルカナID
        public int    number;       // チケット数
        public string name;         // 名前
    }
}

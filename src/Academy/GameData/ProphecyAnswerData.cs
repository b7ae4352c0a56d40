using System;
using System.Collections.Generic;

namespace Academy.GameData
{
    /// <summary>
    /// One answer of a prophecy and the player's bets on it.
    /// </summary>
    [Serializable]
    public class ProphecyAnswerData
    {
        // 答えに賭けた一回分
        [Serializable]
        public class Data
        {
            public int      number;             // 答えの番号
            public int      bet_price;          // 賭けた数
            public double   bet_odds_rate;      // その時のオッズ
            public int      confidence_flag;    // 1:自信あり
            public int      cnt_free_ridden;    // ただ乗りされた数
            public int      free_ride_id;       // ただ乗りさせたフレンド
        }

        public string       answer_word;            // 答えの文言
        public double       odds_rate;              // オッズ
        public bool         already_answer_word;    // 予想済み
        public bool         answer_correct;         // 正解の答えか
        public List<Data>   answer_data_ = new List<Data>();    // 賭けた記録

        /// <summary>
        /// True when a bet on this answer was made with confidence.
        /// </summary>
        public bool IsConfidence()
        {
            return answer_data_.Exists(d => d.confidence_flag == 1);
        }

        /// <summary>
        /// True when this answer is correct and the player bet on it.
        /// </summary>
        public bool CheckHit()
        {
            return answer_correct && answer_data_.Count > 0;
        }

        /// <summary>
        /// True when the player bet on this answer and it is not correct.
        /// </summary>
        public bool CheckMiss()
        {
            return !answer_correct && answer_data_.Count > 0;
        }
    }
}

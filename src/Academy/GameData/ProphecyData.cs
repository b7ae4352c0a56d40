using System;
using System.Collections.Generic;

namespace Academy.GameData
{
    /// <summary>
    /// A prophecy (fortune) as the prophecy, answer and list screens show it.
    /// </summary>
    [Serializable]
    public class ProphecyData
    {
        // どの一覧から開いた予想か (also the page of the prophecy list)
        public enum AnswerListType
        {
            NORMAL = 0, // 回答中
            WAIT = 1,   // 発表待ち
            OLD = 2,    // 過去の問題
            QUE = 3,    // アンケート
        }


        public int                  index;                      // 予想ID
        public int                  category;                   // 予想の種類
        public string               test_title;                 // 見出し
        public ProphecyDetailData   detail_data;                // 詳細
        public int                  answer_list_type;           // AnswerListType
        public List<API.OldAnswerId> answer_id_list;            // 答えのID一覧
        public int                  confidenceFlag;             // 自信ありで予想したか
        public int                  onceAnswerFlag;             // 一度しか予想できないか
        public int                  friendBonus;                // フレンドボーナス
        public int                  giveawayAmount;             // 配当
        public int                  totalAmount;                // 賭けた合計
        public int                  hit_enemy_id;               // 対戦相手のアルカナID
        public bool                 isComic;                    // 漫画がある
        public bool                 isEditJan;                  // じゃん文が追加された
        public long                 add_jan_time_;              // じゃん文が追加された時刻
        public bool                 new_prohecy;                // 新着
        public long                 odds_fixing_time;           // オッズが確定する時刻
        public long                 odds_update_time;           // オッズが更新された時刻
        public string               open_answer_data;           // 締切日
        public int                  predictCnt;                 // 参加人数
        public int                  prediction_overlap_cnt;     // 占い重複回数
        public int                  prediction_possible_cnt;    // 占い可能回数
        public int                  questionResultDisp;         // アンケート結果の見せ方
        public int                  release_date;               // 公開日
        public int                  showBoard;                  // 掲示板を見せるか
        public long                 time_limit_second;          // 締め切りまでの秒数
        public string               tweetId;                    // ひと言のID
    }
}

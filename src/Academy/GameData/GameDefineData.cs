using System;

namespace Academy.GameData
{
    /// <summary>
    /// Game-wide constants loaded from the master data.
    /// </summary>
    [Serializable]
    public class GameDefineData
    {
        public int  user_pp_max;                    // PPの上限
        public int  spstudent_user_pp_max;          // 特待生のPP上限の増分
        public int  spstudent_friend_waku_max;      // 特待生のフレンド枠の増分
        public int  spstudent_battle_waku_max;      // 特待生のバトル枠
        public int  spstudent_select_waku_max;      // 特待生の選択枠
        public int  spstudent_battle_right_max;     // 特待生のバトル権の上限
        public long bonus_history_date;             // 購入履歴のボーナスを表示する開始日時
    }
}

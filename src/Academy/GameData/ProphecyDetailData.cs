using System;
using System.Collections.Generic;

namespace Academy.GameData
{
    /// <summary>
    /// Detail part of a prophecy.
    /// </summary>
    [Serializable]
    public class ProphecyDetailData
    {
        public string test_detail;          // 詳細
        public string answer_commentary;    // 答えの解説
        public List<ProphecyAnswerData> prophecy_answer_data_list;    // 答えの一覧
    }
}

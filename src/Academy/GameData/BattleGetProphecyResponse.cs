/*
 * Plain data holder for one battle response: response code, request token, end-of-battle results,
 * prophecy counters and the turn's animation stacks. Its field names match fields of
 * ArcanaBattleContainer and BattleEnvironment, which keeps the whole object in getprophecy_recv.
 * Only token and the numeric and bool fields below start set; the lists, rdata and result_data
 * start null.
 */
using System.Collections.Generic;
using Academy.ArcanaBattle;
namespace Academy.GameData
{
    public class BattleGetProphecyResponse
    {
		public int							ResponseCode;	// データありの場合は0
        public string                       token = string.Empty;                            // apiリクエストパラメータ
        public List<string>                 new_members;                                     // 助っ人が加入した場合の加入者アルカナ
        public string                       classmate_name;                                  // サポートキャラのアルカナ名前
        public int                    		classmate_damage;                                  // サポートキャラの平均ダメージ
        public bool                         is_win;                                          // 戦闘の勝敗
        public bool                         is_get_result;                                   // 戦闘終了結果を取得したかどうか
        public List<API.BattleEndData>      battle_end_data_list_;                                    // endTurn(サーバーから送られてきたenemyの攻撃記録)
        public List<API.SkillItem>          player_skillItem;                                // 消費したアイテムID
        public bool                         player_isUseSkill;                               // プレイヤーがスキルを使用しているかどうか
        public int                          player_mp_recovery;                              // プレイヤーのターン終了時のMP回復量

		/// <summary>
		/// These defaults match ArcanaBattleContainer's: playerSkillId and current_prophecyCount
		/// both start at 1 there too.
		/// </summary>
		public int							playerSkillId = 1;

		public int							autoProphecy;	// 1/0
		public int							autoProphecyProbability;	// 0~100     100%で使用される
		public int							prophecyCount;
		public int							current_prophecyCount = 1;
		public int							bigArcanaPlayerCount = 1;
		public bool							is_add_prophecyCount = false;


		public List<BattleTurnStack>		battle_stack;									// アニメーションスタック

		public List<BattleTurnStack>		prophecy_turn_stack;	// 託宣演出用スタック

		public API.BattleTurn		rdata;
		public BattleMajorResult.MajorResultData result_data = null;
    }
}

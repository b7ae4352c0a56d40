/*
 * Plain data holders for the battle simulation: overall state with its turn stacks, per-turn
 * action order by agility, per-turn action and end stacks, and arousal flags. None of them
 * contains logic.
 */
using Academy;
using System.Collections.Generic;
using Academy.GameData;

namespace Academy.ArcanaBattle
{
    public class SimulateParameter
    {
        public int battle_type;
        public List<TurnActionOrder> list_id_priority_ = new List<TurnActionOrder>();
        public int CurrentTurn;
        /// <summary>
        /// Starts at -1 until a victory turn is assigned.
        /// </summary>
        public int victory_turn = -1;
        public int victory_percentage_;
        public int victory_unnown_num_;
        public List<TurnStackData> turn_stacks_ = new List<TurnStackData>();
        /// <summary>
        /// Starts at 1; the per-turn list below is kept separately.
        /// </summary>
        public int enemy_skill_wait_turn_ = 1;

        /** スキル待機ターン保存用(コロシアム用) */
        public List<int> enemy_skill_wait_turns_ = new List<int>();
        public List<BattleTurnStack> full_stacks = new List<BattleTurnStack>();
    }

    public class ActionOrderParameter
    {
        public int id;
        public float default_agi;
        public float agi;
        public bool is_die;
    }

    public class TurnActionOrder
    {
        public List<ActionOrderParameter> datas = new List<ActionOrderParameter>();
    }

    public class TurnStackData
    {
        public List<BattleTurnActionStack> action_stack = new List<BattleTurnActionStack>();
        public List<BattleEndStack> end_stack = new List<BattleEndStack>();
    }

    public class ArousalFlag
    {
        public int id;
        public bool arousal;
        public int arousal_probability;
    }
}

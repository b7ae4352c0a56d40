/*
 * Turns a battle response from the API into the client's per-turn stack objects, and builds one
 * extra classmate attack action. ToStack walks all_stack turn by turn. For each turn it copies
 * every action, that action's skills, their actions and their reactions, then the end-of-turn and
 * parameter entries. Along the way it clamps ids into fixed ranges and turns positive integer
 * flags into booleans. For an arcana skill action, ToStack writes the reaction's fixed damage into
 * the shared battle environment. SetClassmateAttack later reads that value and resets it to zero,
 * so ToStack has to run first for the damage to carry over.
 */
using System.Collections.Generic;
using API;
using Academy.GameData;
using SkillData = Academy.Skill.SkillData;
using BattleTurnStack = Academy.GameData.BattleTurnStack;
using BattleTurnActionStack = Academy.GameData.BattleTurnActionStack;
using BattleSkillStack = Academy.GameData.BattleSkillStack;
using BattleActionStack = Academy.GameData.BattleActionStack;
using BattleReactionStack = Academy.GameData.BattleReactionStack;
using BattleEndStack = Academy.GameData.BattleEndStack;

namespace Academy.ArcanaBattle
{
    public class APIresponseToStack
    {
        /// <summary>
        /// Returns one BattleTurnStack per turn that has an action list, in the response's turn
        /// order.
        /// </summary>
        public List<BattleTurnStack> ToStack( BattleResponseV2 rv2 )
        {
            if ( rv2 == null )
            {
                UnityEngine.Debug.LogWarning( "APIresponseToStack:rv2 is null" );
                return null;
            }

            // スタックを生成
            List<BattleTurnStack> tempAllStack = new List<BattleTurnStack>();
            // ターン分ループ
            for ( int j = 0; j < rv2.all_stack.Count; j++ )
            {
                // ターンスタック情報を作成
                BattleTurnStack tempTurnStack = new BattleTurnStack();
                // Starts false and becomes true if any action in the turn has a positive
                // is_rollback, so one rolled-back action marks the whole turn.
                tempTurnStack.is_rollback = false;

                if ( rv2.all_stack[j].action_stack == null )
                {
                    // A turn without an action list is dropped entirely, end and parameter entries
                    // included, so the result can hold fewer turns than all_stack.
                    continue;
                }
                // 行動のスタックをループ
                for ( int k = 0; k < rv2.all_stack[j].action_stack.Count; k++ )
                {
                    // Null actions are skipped without adding anything to the turn, and so are
                    // null skills and null skill actions below.
                    if ( rv2.all_stack[j].action_stack[k] == null )
                    {
                        continue;
                    }
                    BattleTurnActionStack actionstack = new BattleTurnActionStack();
                    actionstack.id = rv2.all_stack[j].action_stack[k].id;
                    // Action ids are forced into 0..6, for example 9 becomes 6 and -1 becomes 0.
                    actionstack.id = UnityEngine.Mathf.Clamp( actionstack.id, 0, 6 );

                    bool tfArcanaskillFlag = false;
                    // The flag comes from this first clamped id. A later skill id overwriting
                    // actionstack.id does not change it. It governs the skill id swap, the stored
                    // classmate damage and the forced buff_only_hit below.
                    if ( actionstack.id == (int)Define.SkillMotion.Kind.ARCANA_SKILL ) // アルカナスキル発動
                    {
                        tfArcanaskillFlag = true;
                    }

                    if ( 0 < rv2.all_stack[j].action_stack[k].is_rollback )
                    {
                        tempTurnStack.is_rollback = true;
                    }

                    // Only the type of each received skill goes into the action's
                    // receive_skill_type list.
                    for ( int i = 0; i < rv2.all_stack[j].action_stack[k].receive_skill_type.Count; i++ )
                    {
                        SkillData sData =
                            new SkillData();

                        sData.type = rv2.all_stack[j].action_stack[k].receive_skill_type[i].type;
                        sData.turn = rv2.all_stack[j].action_stack[k].receive_skill_type[i].turn;

                        actionstack.receive_skill_type.Add( sData.type );
                    }

                    if ( rv2.all_stack[j].action_stack[k].t_receive_skills != null )
                    {
                        for ( int c = 0; c < rv2.all_stack[j].action_stack[k].t_receive_skills.Count; c++ )
                        {
                            List<SkillData> Tstates = new List<SkillData>();
                            // A null or empty inner list still adds an empty list, so index c in
                            // the result keeps matching index c in the response.
                            if ( rv2.all_stack[j].action_stack [k].t_receive_skills [c] == null
                                || rv2.all_stack [j].action_stack [k].t_receive_skills [c].Count <= 0 )
                            {
                                actionstack.t_receive_skills.Add( Tstates );
                                continue;
                            }
                            foreach ( API.SkillData skills in rv2.all_stack[j].action_stack[k].t_receive_skills[c] )
                            {
                                SkillData Tsdata =
                                    new SkillData();

                                Tsdata.type = skills.type;
                                Tsdata.turn = skills.turn;

                                Tstates.Add( Tsdata );
                            }
                            actionstack.t_receive_skills.Add( Tstates );
                        }
                        // Pads short lists with references to one shared empty list until there
                        // are at least four. Starting from 2 entries the loop runs for i = 1, 2, 3
                        // and leaves 5. The padding entries share one instance, so adding to any
                        // of them changes all of them.
                        if ( actionstack.t_receive_skills.Count < 4 )
                        {
                            List<SkillData> Tstates = new List<SkillData>();
                            for ( int i = actionstack.t_receive_skills.Count - 1; i < 4; i++ )
                            {
                                actionstack.t_receive_skills.Add( Tstates );
                            }
                        }
                    }

                    // スキルのスタックをループ
                    for ( int l = 0; l < rv2.all_stack[j].action_stack[k].skills.Count; l++ )
                    {
                        if ( rv2.all_stack[j].action_stack[k].skills[l] == null )
                        {
                            continue;
                        }
                        BattleSkillStack skillstack = new BattleSkillStack();

                        // A skill whose id differs from the action's replaces the action id, this
                        // time clamped into 0..4. The last differing skill decides the final id.
                        if ( rv2.all_stack[j].action_stack[k].skills[l].id != actionstack.id )
                        {
                            actionstack.id = rv2.all_stack[j].action_stack[k].skills[l].id;
                            actionstack.id = UnityEngine.Mathf.Clamp( actionstack.id, 0, 4 );
                        }

                        // Positive integers mean true here, as in the other flags copied below;
                        // zero or negative means false.
                        if ( 0 < rv2.all_stack[j].action_stack[k].skills[l].use_special_skill )
                        {
                            skillstack.use_special_skill = true;
                        }
                        else
                        {
                            skillstack.use_special_skill = false;
                        }

                        // スキルアクションのスタックをループ
                        for ( int m = 0; m < rv2.all_stack[j].action_stack[k].skills[l].actions.Count; m++ )
                        {
                            if ( rv2.all_stack[j].action_stack[k].skills[l].actions[m] == null )
                            {
                                continue;
                            }
                            BattleActionStack actionStack = new BattleActionStack();

                            actionStack.skill_id = rv2.all_stack[j].action_stack[k].skills[l].actions[m].skill_id;
                            if ( tfArcanaskillFlag ) // アルカナスキル発動
                            {
                                // During an arcana skill, every action gets the fake classmate
                                // attack skill id instead of the one from the response.
                                actionStack.skill_id = Skill.SkillManager.FakeClassmateAttackSkillId;
                            }
                            if ( skillstack.use_special_skill )
                            {
                                // Only special skills set skill_num here; otherwise it keeps what
                                // BattleActionStack starts with.
                                actionStack.skill_num = (int)Define.SkillMotion.Kind.USE_SP_ATTACK; //小スキルアクションのID
                            }

                            // リアクションのスタックをループ
                            for ( int n = 0; n < rv2.all_stack[j].action_stack[k].skills[l].actions[m].reactions.Count; n++ )
                            {
                                BattleReactionStack reactions = new BattleReactionStack();

                                reactions.id = rv2.all_stack[j].action_stack[k].skills[l].actions[m].reactions[n].id;
                                // Reaction ids are clamped into 0..4.
                                reactions.id = UnityEngine.Mathf.Clamp( reactions.id, 0, 4 );

                                reactions.fix_damage = rv2.all_stack[j].action_stack[k].skills[l].actions[m].reactions[n].fix_damage;
                                // Written to shared state for SetClassmateAttack. With several
                                // positive reactions the last one processed wins. Zero or negative
                                // damage leaves the stored value unchanged.
                                if ( tfArcanaskillFlag && reactions.fix_damage > 0 ) // アルカナスキル発動
                                {
                                    AppGameData.temporary.arcana_battle_container.battle_environment.classmate_damage = reactions.fix_damage;
                                }
                                if ( 0 < rv2.all_stack[j].action_stack[k].skills[l].actions[m].reactions[n].buff_only_hit )
                                {
                                    reactions.buff_only_hit = true;
                                }
                                else
                                {
                                    reactions.buff_only_hit = false;
                                }
                                if ( tfArcanaskillFlag ) // アルカナスキル発動
                                {
                                    // Arcana skill reactions are always marked buff_only_hit,
                                    // overriding the response.
                                    reactions.buff_only_hit = true;
                                }
                                if ( 0 < rv2.all_stack[j].action_stack[k].skills[l].actions[m].reactions[n].avoid )
                                {
                                    reactions.avoid = true;
                                }
                                else
                                {
                                    reactions.avoid = false;
                                }
                                reactions.add_skill_point = rv2.all_stack[j].action_stack[k].skills[l].actions[m].reactions[n].add_skill_point;
                                reactions.guard_atatus = rv2.all_stack[j].action_stack[k].skills[l].actions[m].reactions[n].guard_atatus;
                                reactions.barrier_damage = rv2.all_stack[j].action_stack[k].skills[l].actions[m].reactions[n].barrier_damage;
                                reactions.barriar_hp = rv2.all_stack[j].action_stack[k].skills[l].actions[m].reactions[n].barriar_hp;
                                // Any positive critical value gives is_critical true with
                                // critical_pow 1; otherwise false with 0.
                                if ( 0 < rv2.all_stack[j].action_stack[k].skills[l].actions[m].reactions[n].critical )
                                {
                                    reactions.is_critical = true;
                                    reactions.critical_pow = 1;
                                }
                                else
                                {
                                    reactions.is_critical = false;
                                    reactions.critical_pow = 0;
                                }

                                for ( int i = 0; i < rv2.all_stack[j].action_stack[k].skills[l].actions[m].reactions[n].r_receive_skills.Count; i++ )
                                {
                                    SkillData rsdata =
                                        new SkillData();

                                    rsdata.type = rv2.all_stack[j].action_stack[k].skills[l].actions[m].reactions[n].r_receive_skills[i].type;
                                    rsdata.turn = rv2.all_stack[j].action_stack[k].skills[l].actions[m].reactions[n].r_receive_skills[i].turn;

                                    // Each received skill is recorded twice: its type in
                                    // receive_skill_type, and the full type and turn in
                                    // r_receive_skills.
                                    reactions.receive_skill_type.Add( rsdata.type );

                                    reactions.r_receive_skills.Add(
                                        rsdata
                                    );
                                }

                                actionStack.reactions.Add( reactions );
                            }

                            // スキルスタックを作成
                            skillstack.actions.Add( actionStack );
                        }

                        // 行動スタックを作成
                        actionstack.skills.Add( skillstack );
                    }

                    tempTurnStack.action_stack.Add( actionstack );
                }

                if (rv2.all_stack[j].end_stack != null)
                {
                    for ( int k = 0; k < rv2.all_stack[j].end_stack.Count; k++ )
                    {
                        BattleEndStack endstack = new BattleEndStack();

                        endstack.id = rv2.all_stack[j].end_stack[k].id;
                        // End stack ids are clamped into 0..4 like reaction ids.
                        endstack.id = UnityEngine.Mathf.Clamp( endstack.id, 0, 4 );

                        endstack.end_skill_point = rv2.all_stack[j].end_stack[k].end_skill_point;

                        endstack.poison_damage = rv2.all_stack[j].end_stack[k].poison_damage;
                        endstack.poison_type = rv2.all_stack[j].end_stack[k].poison_type;

                        tempTurnStack.end_stack.Add( endstack );
                    }
                }

                if ( rv2.all_stack[j].param_stack != null )
                {
                    for ( int k = 0; k < rv2.all_stack[j].param_stack.Count; k++ )
                    {
                        if ( rv2.all_stack[j].param_stack[k] == null )
                        {
                            continue;
                        }
                        int bid = rv2.all_stack[j].param_stack[k].battle_id;
                        // Entries whose battle_id lies outside 0..4 are dropped rather than
                        // clamped, unlike the ids above.
                        if ( bid < 0 || bid > 4 )
                        {
                            continue;
                        }
                        ArcanaObject.Parameter parameter = new ArcanaObject.Parameter();
                        parameter.current_hp = rv2.all_stack[j].param_stack[k].current_hp;
                        parameter.battle_id = rv2.all_stack[j].param_stack[k].battle_id;
                        parameter.skip_round = rv2.all_stack[j].param_stack[k].skip_round;

                        parameter.temp_hp_ = rv2.all_stack[j].param_stack[k].temp_hp_;
                        parameter.max_hp_ = rv2.all_stack[j].param_stack[k].max_hp_;
                        parameter.current_skill_point_ = rv2.all_stack[j].param_stack[k].current_skill_point_;
                        parameter.temp_skill_point_ = rv2.all_stack[j].param_stack[k].current_skill_point_;
                        // use_skill always starts false for parameters built from a response.
                        parameter.use_skill = false;

                        if ( rv2.all_stack[j].param_stack[k].t_receive_skills != null && rv2.all_stack[j].param_stack[k].t_receive_skills.Count > 0 )
                        {
                            for ( int i = 0; i < rv2.all_stack[j].param_stack[k].t_receive_skills.Count; i++ )
                            {
                                SkillData sData =
                                    new SkillData();

                                sData.type = rv2.all_stack[j].param_stack[k].t_receive_skills[i].type;
                                sData.turn = rv2.all_stack[j].param_stack[k].t_receive_skills[i].turn;

                                // The same SkillData instance goes into both t_receive_skills and
                                // receive_skills, so a change made through one list shows through
                                // the other.
                                parameter.t_receive_skills.Add(
                                    sData
                                );

                                parameter.receive_skills.Add(
                                    sData
                                );
                            }
                        }

                        tempTurnStack.param_stack.Add( parameter );
                    }
                }

                tempAllStack.Add( tempTurnStack );
            }

            return tempAllStack;
        }

        /// <summary>
        /// Builds a single-action arcana skill entry in which the classmate position is both target
        /// and reaction. It uses the damage ToStack stored, 100 for difficulty and damage swing,
        /// and zero avoid and critical chances.
        /// </summary>
        public BattleTurnActionStack SetClassmateAttack()
        {
            int classmateAttackId = Skill.SkillManager.FakeClassmateAttackSkillId;
            Skill.SkillData classmateSkillData = Skill.SkillManager.GetClassmateSkill();
            int classmateDamage = AppGameData.temporary.arcana_battle_container.battle_environment.classmate_damage;
            // The stored damage is consumed; a second call without a new ToStack gives a
            // zero-damage attack.
            AppGameData.temporary.arcana_battle_container.battle_environment.classmate_damage = 0;

            // 味方単発攻撃に入っている値
            BattleActionStack actionStack = new BattleActionStack();
            actionStack.skill_num = (int)Define.SkillMotion.Kind.ATTACK; //小スキルアクションのID
            actionStack.skill_id = classmateAttackId;
            actionStack.skill_difficulty = 100;
            actionStack.damage = classmateDamage;
            actionStack.damage_minimum = false;
            actionStack.target_type = SimulateCommon.GetTargetType( (int)Define.Position.IsClassmate, classmateSkillData );
            actionStack.targets.Add( (int)Define.Position.IsClassmate );
            actionStack.damage_swing = 100;
            actionStack.priority = 0;
            actionStack.avoid_probability.Add( 0 );
            actionStack.avoid_probability.Add( 0 );
            actionStack.avoid_probability.Add( 0 );
            actionStack.avoid_probability.Add( 0 );
            actionStack.avoid_probability.Add( 0 );
            actionStack.critical_probability.Add( 0 );
            actionStack.critical_probability.Add( 0 );
            actionStack.critical_probability.Add( 0 );
            actionStack.critical_probability.Add( 0 );
            actionStack.critical_probability.Add( 0 );

            // リアクションを与える
            BattleReactionStack reactions = new BattleReactionStack();
            reactions.buff_only_hit = true;
            // The reaction's fixed damage equals the action's damage, so both show the same
            // number.
            reactions.id = (int)Define.Position.IsClassmate;
            reactions.avoid = false;
            reactions.arousal_probability = 0;
            reactions.add_skill_point = 0;
            reactions.fix_damage = classmateDamage;
            actionStack.reactions.Add( reactions );

            // スキルスタック
            BattleSkillStack skillStack = new BattleSkillStack();
            skillStack.actions.Add( actionStack );

            // 行動スタックを作成
            BattleTurnActionStack battleTurnActionStack = new BattleTurnActionStack();
            // This is the same arcana skill id that ToStack checks for when setting its flag.
            battleTurnActionStack.id = (int)Define.SkillMotion.Kind.ARCANA_SKILL;
            battleTurnActionStack.action_count = 1;
            battleTurnActionStack.skills.Add( skillStack ); // スキルスタック

            return battleTurnActionStack;
        }

    }
}

/*
 * Runs the round-by-round battle simulation. SimulateStart either rebuilds the state from the
 * container's arcana parameters, when a reset flag is set or no round is saved, or resumes from
 * the last saved round. It then simulates each remaining round and appends a BattleTurnStack to
 * full_stacks, holding the round's seeds, actions, end entries and a parameter snapshot. Within a
 * round it fixes the action order and decides enemy and ally specials. Each slot then acts through
 * SimulateAttack, with skips, binds, auto-recovery and arousal. Round-end effects follow, and when
 * a rewind fired the state rolls back to a pre-round snapshot. simulate_param_list_ is the live
 * per-slot state every step reads and writes, and a round's index equals full_stacks.Count when it
 * starts, which IsBattleEnd relies on.
 */
using UnityEngine;
using System.Collections.Generic;
using static Academy.ArcanaBattle.SimulateCommon;
using Academy.Skill;
using Academy.GameData;
using Academy.Arcana;
using System;
using System.Linq;
using Academy.ArcanaBattle;

namespace Academy.ArcanaBattle
{
    public partial class BattleSimulate : SimulateParameter
    {
        /// <summary>
        /// Simulates from the first unsaved round up to GetSimulateTurn(), stopping early when
        /// IsBattleEnd reports an end; results are read from full_stacks, the win flags and
        /// victory_percentage_.
        /// </summary>
        public void SimulateStart(int preemptive_type = 0)
        {
            int arcana_num = 0;

            // The counter in the Where lambda keeps only the first four entries. Parameter is a
            // reference type, since null is added to its lists, so active_p holds the container's
            // own objects, and clearing use_skill on them later clears the container's pending
            // flag too.
            var active_p = AppGameData.temporary.arcana_battle_container.arcana_params.Where(a => arcana_num++ < 4).ToList();
            // A pending special among those four sets reset flag 2, which forces the full rebuild
            // below instead of a resume, so the rounds are simulated again from the start with the
            // special in place.
            table_reset_[2] = active_p.Exists((p) => { return p.use_skill == true; });

            // Rebuild when any reset flag is set or nothing has been simulated yet; otherwise
            // continue from the last saved round.
            if (table_reset_.Exists((r) => { return r == true; })
                || full_stacks.Count <= 0
                )
            {
                // Flags are cleared so the next call resumes unless something sets one again.
                for (int i = 0; i < table_reset_.Count; i++)
                {
                    table_reset_[i] = false;
                }

                is_player_win_ = false;
                is_enemy_win_ = false;

                // With full_stacks empty, begin below is 0 and every round is simulated again.
                full_stacks.Clear();

                // Slots without arcana data get a null placeholder so list indices stay equal to
                // slot indices; other slots get a Clone() of the container's parameter.
                simulate_param_list_ = new List<ArcanaObject.Parameter>();
                for (int i = 0; i < arcana_list_.Count; i++)
                {
                    if (GetArcanaData(i) == null)
                    {
                        simulate_param_list_.Add(null);
                    }
                    else
                    {
                        simulate_param_list_.Add(AppGameData.temporary.arcana_battle_container.arcana_params[i].Clone());
                    }
                }

                // The enemy's special wait counter carries over from the last value recorded by
                // the previous run, with a floor of 1; the per-round list is then emptied and
                // refilled once per enemy step below.
                if (enemy_skill_wait_turns_.Count > 0)
                {
                    enemy_skill_wait_turn_ = enemy_skill_wait_turns_[enemy_skill_wait_turns_.Count - 1];
                }

                if (enemy_skill_wait_turn_ < 1)
                {
                    enemy_skill_wait_turn_ = 1;
                }
                enemy_skill_wait_turns_.Clear();

                ResetTable(true);
            }
            else
            {
                // Resuming: the live state starts from clones of the last saved round's parameter
                // snapshot.
                simulate_param_list_ = new List<ArcanaObject.Parameter>();
                for (int i = 0; i < arcana_list_.Count; i++)
                {
                    if (GetArcanaData(i) == null)
                    {
                        simulate_param_list_.Add(null);
                    }
                    else
                    {
                        simulate_param_list_.Add(full_stacks[full_stacks.Count - 1].param_stack[i].Clone());
                    }
                }

                // Slots that used a rewind in the last saved round go into the next round restored,
                // as they do when the rounds run in one pass.
                RestoreRewoundSlots(full_stacks[full_stacks.Count - 1].action_stack);
            }

            AppGameData.temporary.arcana_battle_container.battle_stack.Clear();
            SetAction();
            SetEnd();

            // The rewind state is cleared here and again at the start of every round.
            is_back_skill = false;
            use_back_skill_arcana = 0;

            // Saved rounds are not replayed. Example: with 3 rounds saved and GetSimulateTurn()
            // returning 10, rounds 3 to 9 run unless IsBattleEnd stops earlier.
            int begin = full_stacks.Count;
            for (int turn = begin; turn < GetSimulateTurn(); turn++)
            {
                CurrentTurn = turn;

                battle_stack_ = new BattleTurnStack();

                // preemptive_type reaches ActionOrder only in the first round of this call; it is
                // zeroed right after, so later rounds get 0.
                ActionOrder(turn, preemptive_type);
                preemptive_type = 0;

                // Each listed random stream gets a new seed in 0 to 9999 from UnityEngine.Random
                // every round; streams not listed are not reseeded here.
                foreach(int i in new int[] { 0, 4, 6, 7, 8, 10, 11, 12, 13, 14, 16, 17, 19 })
                {
                    var seed = UnityEngine.Random.Range(0, 10000);
                    randoms_[i].seed = seed;
                }

                // The seeds and inputs used in this round are stored on its stack. battle_prior_
                // is read by the first round and then zeroed, so only that round sees it.
                battle_stack_.arousalRandSeed = randoms_[rand_arousal].seed;
                battle_stack_.avoidRandSeed = randoms_[9].seed;
                battle_stack_.chargeByRoundRandSeed = (int)GetBaseSeed(0, turn, RandmeName.RoundSkillPointUp);
                battle_stack_.predictCharge = Controller_.player_command.prophecy_up_ ? 1 : 0;
                battle_stack_.predictChargeRandSeed = Controller_.player_command.seed_;
                battle_stack_.speedRandSeed = (int)GetBaseSeed(0, turn, RandmeName.Speed);
                battle_stack_.preemptiveAttack = battle_prior_;
                battle_prior_ = 0;
                battle_stack_.preemptiveAttackRandSeedc = randoms_[12].seed;
                is_back_skill = false;
                use_back_skill_arcana = 0;

                // rbp_list stays empty unless the snapshot below is taken; the rollback later in
                // the round restores slots from it.
                List<ArcanaObject.Parameter> rbp_list = new List<ArcanaObject.Parameter>();
                this.repair_playerskills_ = new List<ArcanaBattleContainer.SkillItem>();

                // A snapshot is taken when some slot's first planned action this round is a
                // rewind skill, or when an ally has a pending special that may be one. If the
                // rewind fires later, the state is restored from this snapshot.
                if (isRewindSkill(turn_stacks_, turn)
                    || simulate_param_list_.Where((p, i) => i < 4 && p != null && p.use_skill).Any())
                {
                    for (int i = 0; i < simulate_param_list_.Count; i++)
                    {
                        if (GetArcanaData(i) == null)
                        {
                            rbp_list.Add(null);
                        }
                        else
                        {
                            rbp_list.Add(CopyUtility.DeepCopy(simulate_param_list_[i]));
                        }
                    }
                }

                // Each round starts with a fresh clone of the container's skill items in
                // repair_playerskills_.
                foreach(var skillitem in AppGameData.temporary.arcana_battle_container.skillItem)
                {
                    repair_playerskills_.Add(skillitem.clone());
                }

                // First pass over this round's order: decides which slots swap their first planned
                // skill for a special before anyone acts. Entries with id 5 or more are not
                // handled in this pass.
                for (int ln = 0; ln < list_id_priority_[turn].datas.Count; ln++)
                {
                    var id = list_id_priority_[turn].datas[ln].id;

                    if (5 <= id)
                    {
                        continue;
                    }

                    // The enemy step runs only while ProphecyResult is false; ProphecyResult is
                    // reset after each saved round, so it can suppress this step only in the first
                    // round of a call.
                    if (id == enemy_id && ProphecyResult == false)
                    {
                        // Enemy below full skill points but planned to open with the special: the
                        // special is replaced by a stack from GetSkillOnec with -1 arguments, the
                        // special flags are cleared and its skill points are set to 0.
                        if (simulate_param_list_[id].GetCurrentSkillPoint() < max_skill_point
                            && turn_stacks_[id].action_stack[turn].skills.Count > 0
                            && turn_stacks_[id].action_stack[turn].skills[0].actions.Count > 0
                            && turn_stacks_[id].action_stack[turn].skills[0].actions[0].skill_num == special_skill)
                        {
                            BattleSkillStack on = GetSkillOnec(id, turn, 0, -1, -1);
                            // When the second planned skill opens with a chain skill, the first is
                            // removed so that chain entry moves to index 0 and is overwritten
                            // next; the old first skill and its chain entry are replaced together.
                            if (turn_stacks_[id].action_stack[turn].skills.Count > 1
                                && this.isChainSkill(turn_stacks_[id].action_stack[turn].skills[1].actions[0].skill_id))
                            {
                                turn_stacks_[id].action_stack[turn].skills.RemoveAt(0);
                            }

                            // If the new skill is a chain skill, index 0 gets a lead stack built
                            // with the chain skill's max_value as its count argument, and the new
                            // skill goes to index 1.
                            if (isChainSkill(on.actions[0].skill_id))
                            {
                                var chainskilldata = SkillManager.GetSkillData(on.actions[0].skill_id);

                                var chainplaynum = chainskilldata.max_value;
                                BattleSkillStack op = GetSkillOnec(id, turn, ln, special_skill, chainplaynum);
                                turn_stacks_[id].action_stack[turn].skills[0] = op;
                                turn_stacks_[id].action_stack[turn].skills.Insert(1, on);
                            }
                            else
                            {
                                turn_stacks_[id].action_stack[turn].skills[0] = on;
                            }
                            turn_stacks_[id].action_stack[turn].skills[0].use_special_skill = false;
                            simulate_param_list_[id].use_skill = false;

                            simulate_param_list_[id].SetCurrentSkillPoint(0);
                        }
                        else
                        {
                            // Already marked as a special in the plan: no decision is made for the
                            // enemy this round.
                            if (turn_stacks_[id].action_stack[turn].skills.Count > 0
                                && turn_stacks_[id].action_stack[turn].skills[0].actions.Count > 0
                                && turn_stacks_[id].action_stack[turn].skills[0].use_special_skill)
                            {
                            }
                            else if (simulate_param_list_[id].GetCurrentSkillPoint() >= max_skill_point
                               && simulate_param_list_[id].use_skill == false)
                            {
                                // From min_deathblow waiting rounds on, each round rolls
                                // randoms_[6] and uses the special when the roll is below 1; at
                                // max_deathblow it is forced; otherwise the counter grows.
                                // Example: min 2, max 5 gives wc 3, so rounds at waits 2 to 4 roll
                                // and wait 5 fires. When max does not exceed min, wc is floored to
                                // 1 and the max check forces use as soon as min is reached.
                                if (enemy_skill_wait_turn_ >= GetArcanaData(id).min_deathblow)
                                {
                                    int wc = GetArcanaData(id).max_deathblow - GetArcanaData(id).min_deathblow;
                                    if (wc < 1)
                                    {
                                        wc = 1;
                                    }

                                    bool ok_use_skill = false;
                                    if (randoms_[6].genrand_N(0, wc) < 1)
                                    {
                                        ok_use_skill = true;
                                    }
                                    // test, いつかスキル使う
                                    if (ok_use_skill || enemy_skill_wait_turn_ >= GetArcanaData(id).max_deathblow)
                                    {
                                        simulate_param_list_[id].use_skill = true;
                                    }
                                    else
                                    {
                                        enemy_skill_wait_turn_++;
                                    }
                                }
                                else
                                {
                                    enemy_skill_wait_turn_++;
                                }
                            }
                        }

                        // A pending enemy special, whether set just above or left set earlier,
                        // replaces the first planned skill with the special_skill stack, uses the
                        // same chain handling, and is marked use_special_skill.
                        if (simulate_param_list_[id].use_skill == true
                            && turn_stacks_[id].action_stack[turn].skills.Count > 0
                            && turn_stacks_[id].action_stack[turn].skills[0].actions.Count > 0)
                        {
                            BattleSkillStack oo = GetSkillOnec(id, turn, 0, special_skill, -1);
                            if (turn_stacks_[id].action_stack[turn].skills.Count > 1
                                && this.isChainSkill(turn_stacks_[id].action_stack[turn].skills[1].actions[0].skill_id))
                            {
                                turn_stacks_[id].action_stack[turn].skills.RemoveAt(0);
                            }

                            if (isChainSkill(oo.actions[0].skill_id))
                            {
                                var chainskilldata = SkillManager.GetSkillData(oo.actions[0].skill_id);

                                var chainplaynum = chainskilldata.max_value;
                                BattleSkillStack op = GetSkillOnec(id, turn, ln, special_skill, chainplaynum);
                                turn_stacks_[id].action_stack[turn].skills[0] = op;
                                turn_stacks_[id].action_stack[turn].skills.Insert(1, oo);
                            }
                            else
                            {
                                turn_stacks_[id].action_stack[turn].skills[0] = oo;
                            }
                            turn_stacks_[id].action_stack[turn].skills[0].use_special_skill = true;
                            simulate_param_list_[id].use_skill = false;
                        }

                        // One wait value is recorded per enemy step; the last one seeds
                        // enemy_skill_wait_turn_ on the next full rebuild.
                        enemy_skill_wait_turns_.Add(enemy_skill_wait_turn_);
                    }

                    // Slots below enemy_id with a pending special and a planned skill get the same
                    // swap and chain handling; the flag is cleared in both the live state and the
                    // container, so the special is used once.
                    if (id < enemy_id && simulate_param_list_[id].use_skill == true
                        && turn_stacks_[id].action_stack[turn].skills.Count > 0)
                    {
                        BattleSkillStack oo = GetSkillOnec(id, turn, 0, special_skill, -1);
                        if (turn_stacks_[id].action_stack[turn].skills.Count > 1
                            && this.isChainSkill(turn_stacks_[id].action_stack[turn].skills[1].actions[0].skill_id))
                        {
                            turn_stacks_[id].action_stack[turn].skills.RemoveAt(0);
                        }

                        if (isChainSkill(oo.actions[0].skill_id))
                        {
                            var chainskilldata = SkillManager.GetSkillData(oo.actions[0].skill_id);

                            var chainplaynum = chainskilldata.max_value;
                            BattleSkillStack op = GetSkillOnec(id, turn, ln, special_skill, chainplaynum);
                            turn_stacks_[id].action_stack[turn].skills[0] = op;
                            turn_stacks_[id].action_stack[turn].skills.Insert(1, oo);
                        }
                        else
                        {
                            turn_stacks_[id].action_stack[turn].skills[0] = oo;
                        }
                        simulate_param_list_[id].use_skill = false;
                        active_p[id].use_skill = false;

                        var skilldata = SkillManager.GetSkillData(turn_stacks_[id].action_stack[turn].skills[0].actions[0].skill_id);
                        // A rewind special leaves only that one skill for the round, with
                        // action_count 1. The first slot this round to plan one is recorded in
                        // use_back_skill_arcana.
                        bool is_rewind = skilldata.type == (int)SkillType.Rewind;
                        if (is_rewind)
                        {
                            if (!is_back_skill)
                            {
                                use_back_skill_arcana = id;
                                is_back_skill = true;
                            }

                            var stack = new List<BattleSkillStack>();
                            // The entry is copied before Clear so the kept stack is its own
                            // object.
                            stack.Add(CopyUtility.DeepCopy<BattleSkillStack>(turn_stacks_[id].action_stack[turn].skills[0]));

                            turn_stacks_[id].action_stack[turn].skills.Clear();

                            turn_stacks_[id].action_stack[turn].skills.Add(stack[0]);
                            turn_stacks_[id].action_stack[turn].action_count = 1;
                        }
                    }
                    else if (id < enemy_id && simulate_param_list_[id].use_skill == true)
                    {
                        simulate_param_list_[id].use_skill = false;
                        active_p[id].use_skill = false;
                    }
                }

                CurrentActionOrder(turn);

                // An entry counts as dead when its arcana id is absent from the battle entry list;
                // otherwise its live IsDie state decides.
                foreach (var ls in list_id_priority_[turn].datas)
                {
                    int id = GetArcanaData(ls.id).id;
                    if (AppGameData.temporary.arcana_battle_container.battle_arcana_entry_list.Any(x => x != null && x.id == id ))
                    {
                        ls.is_die = simulate_param_list_[ls.id].IsDie();
                    }
                    else
                    {
                        ls.is_die = true;
                    }
                }

                // Second pass: each entry acts in order. Once the player-role slot's HP is 0 or
                // below, every later entry is skipped.
                for (int j = 0; j < list_id_priority_[turn].datas.Count; j++)
                {
                    int id = list_id_priority_[turn].datas[j].id;
                    if (simulate_param_list_[(int)ActionSelect.ActionRole.Player].current_hp <= 0)
                    {
                        continue;
                    }

                    BattleTurnActionStack current_action_stack;
                    // Entries with id 5 or more take their first queued action stack, if any, and
                    // empty the queue, so a queued action is used once; with nothing queued they
                    // pass null to SimulateAttack.
                    if (5 <= id)
                    {
                        if (turn_stacks_[id].action_stack.Count > 0)
                        {
                            current_action_stack = turn_stacks_[id].action_stack[0];
                            turn_stacks_[id].action_stack.Clear();
                        }
                        else
                        {
                            current_action_stack = null;
                        }
                    }
                    else
                    {
                        current_action_stack = turn_stacks_[id].action_stack[turn];
                        // The slot's active effect types are recorded on its action stack before
                        // it acts.
                        current_action_stack.receive_skill_type.Clear();
                        for (int i = 0; i < simulate_param_list_[id].receive_skills.Count; ++i)
                        {
                            current_action_stack.receive_skill_type.Add(simulate_param_list_[id].receive_skills[i].type);
                        }

                        // Dead slots pass null. A bind with Sleep, RoundSkip, DieRoundSkip,
                        // Paralysis or Threat empties the planned skills, so the slot still
                        // reaches SimulateAttack but with an empty skill list.
                        if (simulate_param_list_[id].IsDie())
                        {
                            current_action_stack = null;
                        }
                        else if (SkillManager.IsBindSkill(simulate_param_list_[id].receive_skills))
                        {
                            if (SkillManager.IsResaveSkill(simulate_param_list_[id].receive_skills, Academy.Skill.SkillType.Sleep)
                                || SkillManager.IsResaveSkill(simulate_param_list_[id].receive_skills, Academy.Skill.SkillType.RoundSkip)
                                || SkillManager.IsResaveSkill(simulate_param_list_[id].receive_skills, Academy.Skill.SkillType.DieRoundSkip)
                                || SkillManager.IsResaveSkill(simulate_param_list_[id].receive_skills, Academy.Skill.SkillType.Paralysis)
                                || SkillManager.IsResaveSkill(simulate_param_list_[id].receive_skills, Academy.Skill.SkillType.Threat)
                                )
                            {
                                turn_stacks_[id].action_stack[turn].skills.Clear();
                            }
                        }

                        // skip_round -2 marks a die-round skip. It becomes 1, so the skip below
                        // runs once and records DieRoundSkip instead of RoundSkip.
                        var dieRoundSkip = simulate_param_list_[id].skip_round == -2;
                        if (dieRoundSkip)
                        {
                            simulate_param_list_[id].skip_round = 1;
                        }

                        // A skipping slot records its skip and has its effects ticked by
                        // TurnCourseSkill. It then gains a one-turn effect of the skip type and
                        // ends its step, so it makes no attack, gets no auto-recovery and goes
                        // through neither the tick after acting nor the arousal check.
                        if (simulate_param_list_[id].skip_round > 0)
                        {
                            simulate_param_list_[id].skip_round--;

                            int receiveType = dieRoundSkip
                                ? (int)SkillType.DieRoundSkip
                                : (int)SkillType.RoundSkip;

                            turn_stacks_[id].action_stack[turn].id = id;
                            turn_stacks_[id].action_stack[turn].receive_skill_type.Add(receiveType);
                            battle_stack_.action_stack.Add(turn_stacks_[id].action_stack[turn]);
                            simulate_param_list_[id].receive_skills = SkillManager.TurnCourseSkill(simulate_param_list_[id].receive_skills);
                            SetDisplaySkills(turn_stacks_[id].action_stack[turn].t_receive_skills, id);
                            var skillEffect = new SkillData();
                            skillEffect.type = receiveType;
                            skillEffect.turn = 1;
                            simulate_param_list_[id].receive_skills.Add(skillEffect);
                            continue;
                        }
                    }

                    // A negative result or a null stack leaves the action out of the round and
                    // sets current_action_stack to null, which also turns off auto-recovery and
                    // the rewind check below.
                    int atkRet = SimulateAttack(current_action_stack, turn, j);
                    if ((null != current_action_stack) && (0 <= atkRet))
                    {
                        battle_stack_.action_stack.Add(current_action_stack);
                    }
                    else
                    {
                        current_action_stack = null;
                    }

                    if ((null != current_action_stack) && (current_action_stack.id < player_id))
                    {
                        var arcana = GetArcanaData(current_action_stack.id);
                        if (ArcanaProperty.isAutoRecovery(arcana))
                        {
                            // A bind blocks auto-recovery. The exception is a Curse on a slot with
                            // skills planned, which lets recovery through unless Admire is also
                            // active.
                            bool bind = false;
                            if (SkillManager.IsBindSkill(simulate_param_list_[id].receive_skills))
                            {
                                bind = true;
                                if (SkillManager.IsResaveSkill(simulate_param_list_[id].receive_skills, Academy.Skill.SkillType.Curse)
                                    && current_action_stack.skills.Count > 0)
                                {
                                    if (SkillManager.IsResaveSkill(simulate_param_list_[id].receive_skills, Academy.Skill.SkillType.Admire))
                                    {
                                        bind = true;
                                    }
                                    else
                                    {
                                        bind = false;
                                    }
                                }
                            }

                            if (bind == false)
                            {
                                // Each recovery for which AutoSelfRecover returns non-null is
                                // appended after the acting slot's action.
                                List<int> auto_recoveries = ArcanaProperty.GetAutoRecoveryList(arcana);
                                for (int i = 0; i < auto_recoveries.Count; i++)
                                {
                                    var target_stack = new BattleTurnActionStack();
                                    target_stack = AutoSelfRecover(auto_recoveries[i], id);
                                    if (target_stack != null)
                                    {
                                        battle_stack_.action_stack.Add(target_stack);
                                    }
                                }
                            }
                        }
                    }

                    // Effects tick once per action for slots below 5; skipped slots were ticked in
                    // the skip branch instead.
                    if (5 > id)
                    {
                        simulate_param_list_[id].receive_skills = SkillManager.TurnCourseSkill(simulate_param_list_[id].receive_skills);
                        SetDisplaySkills(turn_stacks_[id].action_stack[turn].t_receive_skills, id);
                    }


                    // Using a rewind flags the slot for arousal. After every action, the loop
                    // calls SetArousal for each flagged slot below the player role that has no
                    // Arousal effect, so a flagged slot is retried after later actions while the
                    // effect is absent.
                    if (current_action_stack != null && isRewindSkill(current_action_stack, id))
                    {
                        arousals_[id].arousal = true;
                    }

                    for (int i = 0; i < arousals_.Count; i++)
                    {
                        if (!arousals_[i].arousal)
                        {
                            continue;
                        }

                        if (SkillManager.IsResaveSkill(simulate_param_list_[i].receive_skills, Academy.Skill.SkillType.Arousal))
                        {
                            continue;
                        }

                        if ((int)ActionSelect.ActionRole.Player <= i)
                        {
                            continue;
                        }

                        SetArousal(battle_stack_, i, current_action_stack, true);
                    }
                }

                // Round-end effect tick for slots 0 up to the player role that have an end entry
                // this round; any remaining skip_round is dropped for them.
                for (int i = 0; i <= (int)ActionSelect.ActionRole.Player; i++)
                {
                    if (turn_stacks_[i].end_stack.Count <= turn)
                    {
                        continue;
                    }
                    simulate_param_list_[i].skip_round = 0;
                    simulate_param_list_[i].receive_skills = SkillManager.RoundCourseSkill(simulate_param_list_[i].receive_skills);
                }

                // backskillpoint holds each slot's skill points at this point, so the rollback
                // keeps points earned this round; slots that are null in the snapshot get 0.
                List<int> backskillpoint = new List<int>();

                if (true == is_back_skill)
                {
                    // If the rewinder or the player role died this round, search_RewindArcana
                    // picks another slot; the rewind is cancelled when it returns -1 or the death
                    // check still holds.
                    bool skip = false;
                    if (simulate_param_list_[use_back_skill_arcana].IsDie() || simulate_param_list_[(int)ActionSelect.ActionRole.Player].IsDie())
                    {
                        use_back_skill_arcana = search_RewindArcana(turn, use_back_skill_arcana);
                        if (use_back_skill_arcana == -1)
                        {
                            is_back_skill = false;
                            skip = true;
                        }
                        else if (simulate_param_list_[use_back_skill_arcana].IsDie() || simulate_param_list_[(int)ActionSelect.ActionRole.Player].IsDie())
                        {
                            is_back_skill = false;
                            skip = true;
                        }
                    }
                    if (false == skip)
                    {
                        for (int i = 0; i < rbp_list.Count; i++)
                        {
                            if (null == rbp_list[i])
                            {
                                backskillpoint.Add(0);
                            }
                            else
                            {
                                backskillpoint.Add(simulate_param_list_[i].GetCurrentSkillPoint());
                            }
                        }
                    }
                }

                // Rollback: slots below the player role come back from deep copies of the
                // snapshot. The player role comes back from a clone but keeps this round's HP and
                // temp HP. Each restored slot keeps the recorded skill points and has use_skill
                // cleared. Example: an ally at 800 HP in the snapshot that fell to 200 is back at
                // 800, while a player role that went from 900 to 600 stays at 600.
                if (is_back_skill)
                {
                    battle_stack_.is_rollback = true;
                    var player = this.simulate_param_list_[(int)ActionSelect.ActionRole.Player].Clone();

                    simulate_param_list_.Clear();
                    for (int i = 0; i < rbp_list.Count; i++)
                    {
                        if (null == rbp_list[i])
                        {
                            simulate_param_list_.Add(null);
                        }
                        else
                        {
                            if (i < (int)ActionSelect.ActionRole.Player)
                            {
                                simulate_param_list_.Add(CopyUtility.DeepCopy<ArcanaObject.Parameter>(rbp_list[i]));
                            }
                            else
                            {
                                simulate_param_list_.Add(rbp_list[i].Clone());
                                simulate_param_list_[(int)ActionSelect.ActionRole.Player].temp_hp_ = player.temp_hp_;
                                simulate_param_list_[(int)ActionSelect.ActionRole.Player].current_hp = player.current_hp;
                            }

                            simulate_param_list_[i].SetCurrentSkillPoint(backskillpoint[i]);
                            simulate_param_list_[i].use_skill = false;
                        }
                    }
                }

                // End entries run after any rollback and are told whether it happened; each
                // processed entry is added to the round.
                for (int i = 0; i <= (int)ActionSelect.ActionRole.Player; i++)
                {
                    if (turn_stacks_[i].end_stack.Count <= turn)
                    {
                        continue;
                    }

                    var end_stack = turn_stacks_[i].end_stack[turn];
                    SimulateTurnEnd(end_stack, is_back_skill);

                    battle_stack_.end_stack.Add(end_stack);
                }

                // This snapshot is what a later call resumes from and what IsBattleEnd reads for
                // this round.
                List<ArcanaObject.Parameter> param_stack = new List<ArcanaObject.Parameter>();
                for (int i = 0; i < simulate_param_list_.Count; i++)
                {
                    if (simulate_param_list_[i] == null)
                    {
                        param_stack.Add(null);
                    }
                    else
                    {
                        param_stack.Add(CopyUtility.DeepCopy<ArcanaObject.Parameter>(simulate_param_list_[i].Clone()));
                    }
                }
                battle_stack_.param_stack = param_stack;

                full_stacks.Add(battle_stack_);

                // Prophecy affects only the first round of a call.
                ProphecyResult = false;

                // This happens after the round is saved, so it shows only in later rounds.
                RestoreRewoundSlots(battle_stack_.action_stack);

                // full_stacks[turn] is the round just added, because turn started at
                // full_stacks.Count and each round appends exactly one.
                if (IsBattleEnd(turn))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Every slot that used a rewind in the given round goes into the next round at full HP,
        /// with the Arousal effect and the arousal skill-point value.
        /// </summary>
        private void RestoreRewoundSlots(List<BattleTurnActionStack> in_action_stack)
        {
            // Scans every action of every stack; the restored slot is the stack's id, and a stack
            // with several rewind actions applies the restoration once per action.
            foreach (var hp in in_action_stack)
            {
                foreach (var skill in hp.skills)
                {
                    foreach (var skill2 in skill.actions)
                    {
                        var skilldata = SkillManager.GetSkillData(skill2.skill_id);

                        if (skilldata.type == (int)SkillType.Rewind)
                        {
                            var id = hp.id;
                            // Temp HP and current HP are both set to the slot's max HP.
                            int temp_maxhp = simulate_param_list_[id].GetMaxHp();
                            simulate_param_list_[id].SetTempHp(temp_maxhp);
                            simulate_param_list_[id].current_hp = temp_maxhp;
                            simulate_param_list_[id].receive_skills = SkillManager.AddResaveSkill(
                                simulate_param_list_[id].receive_skills, SkillManager.GetArousalSkill());
                            simulate_param_list_[id].SetCurrentSkillPoint(GetArousalChageupValue(id));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks only the first action of each slot's first planned skill for the given round;
        /// slots whose lists are null or too short are skipped, and the first rewind found returns
        /// true.
        /// </summary>
        private bool isRewindSkill(List<TurnStackData> stack, int turn)
        {
            for (int i=0;i<stack.Count;i++)
            {
                if (null == stack[i].action_stack || stack[i].action_stack.Count <= turn)
                {
                    continue;
                }

                if (null == stack[i].action_stack[turn].skills || stack[i].action_stack[turn].skills.Count == 0)
                {
                    continue;
                }

                if (null == stack[i].action_stack[turn].skills[0].actions || stack[i].action_stack[turn].skills[0].actions.Count == 0)
                {
                    continue;
                }

                int skill_id = stack[i].action_stack[turn].skills[0].actions[0].skill_id;
                SkillData data = Academy.Skill.SkillManager.GetSkillData(skill_id);
                if (data.type == (int)SkillType.Rewind)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Unlike the overload above, a rewind in any action of any skill counts.
        /// </summary>
        private bool isRewindSkill(BattleTurnActionStack action_stack, int id)
        {
            foreach (var s in action_stack.skills)
            {
                foreach (var a in s.actions)
                {
                    SkillData skilldata = Academy.Skill.SkillManager.GetSkillData(a.skill_id);
                    if (skilldata.type == (int)SkillType.Rewind)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// True when src has a stack with the same id whose first action uses p's first skill id. p
        /// must have at least one skill with one action, or indexing throws.
        /// </summary>
        private bool isStack(List<BattleTurnActionStack> src, BattleTurnActionStack p)
        {
            foreach(var c in src)
            {
                if (c.id != p.id)
                {
                    continue;
                }

                if (null == c.skills || c.skills.Count == 0)
                {
                    continue;
                }

                if (null == c.skills[0].actions || c.skills[0].actions.Count == 0)
                {
                    continue;
                }

                if (c.skills[0].actions[0].skill_id != p.skills[0].actions[0].skill_id)
                {
                    continue;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Decides whether the battle ends after round turn, which must already be saved in
        /// full_stacks; win flags set earlier end it at once.
        /// </summary>
        private bool IsBattleEnd(int turn)
        {
            if (is_player_win_ || is_enemy_win_)
            {
                return true;
            }

            // Projected HP: each snapshot entry gets its matching end entry's poison_damage added,
            // matched by battle_id, and is clamped to 0 up to max HP.
            List<ArcanaObject.Parameter> param_list = new List<ArcanaObject.Parameter>();
            for (int i = 0; i < this.full_stacks[turn].param_stack.Count; i++)
            {
                if (this.full_stacks[turn].param_stack[i] == null)
                {
                    param_list.Add(null);
                    continue;
                }
                param_list.Add(CopyUtility.DeepCopy<ArcanaObject.Parameter>(this.full_stacks[turn].param_stack[i]));
                var end_stack = this.full_stacks[turn].end_stack.FirstOrDefault(d => d.id == this.full_stacks[turn].param_stack[i].battle_id);

                if (end_stack != null)
                {
                    param_list[param_list.Count - 1].current_hp += end_stack.poison_damage;
                    param_list[param_list.Count - 1].current_hp
                        = Mathf.Clamp(param_list[param_list.Count - 1].current_hp
                        , 0, param_list[param_list.Count - 1].GetMaxHp());
                }
            }

            // is_player_win_ is set when the player role's projected HP is 0 or below, and
            // is_enemy_win_ when none of the first four slots is non-null with HP above 0.
            is_player_win_ = param_list[(int)ActionSelect.ActionRole.Player].current_hp <= 0;

            int number = 0;
            is_enemy_win_ = !param_list.Where(a => number++ < 4).Any(a => { return a != null && a.current_hp > 0; });
            if (is_player_win_ || is_enemy_win_)
            {
                var sp = this.simulate_param_list_[(int)ActionSelect.ActionRole.Player];
                // The percentage is the share of the player role's max HP that is gone, truncated:
                // 250 left of 1000 gives 75.
                victory_percentage_ = (int)(100f - (float)param_list[(int)ActionSelect.ActionRole.Player].current_hp / (float)sp.GetMaxHp() * 100f);
                if (!AppGameData.temporary.arcana_battle_container.battle_environment.is_tutorial)
                {
                    var major = AppGameData.temporary.arcana_battle_container.battle_enemy.major_max_turn;
                    // When major_max_turn is set and battle_round + turn passes it, the saved
                    // round at index major - battle_round is used instead, clamped to 0..99.
                    // Example: battle_round 2, major 5, turn 4 gives 6 > 5, so round 3. That index
                    // is below turn, so the round is saved.
                    if (major != -1 && major < AppGameData.temporary.arcana_battle_container.battle_environment.battle_round + turn)
                    {
                        int back_index = Mathf.Clamp(major - AppGameData.temporary.arcana_battle_container.battle_environment.battle_round, 0, 99);
                        victory_percentage_ = (int)(100f - (float)this.full_stacks[back_index].param_stack[(int)ActionSelect.ActionRole.Player].current_hp
                            / (float)sp.GetMaxHp() * 100f);
                        victory_percentage_ = Mathf.Clamp(victory_percentage_, 0, 99);
                    }
                }

                return true;
            }

            // Second check, on the saved HP without the poison projection.
            is_player_win_ = this.full_stacks[turn].param_stack[(int)ActionSelect.ActionRole.Player].current_hp <= 0;

            number = 0;
            is_enemy_win_ = !this.full_stacks[turn].param_stack.Where(a => number++ < 4).Any(c => { return c != null && c.current_hp > 0; });
            // Neither side down and the round limit reached: victory_percentage_ becomes -1 and
            // false is returned; the loop ends anyway because no rounds remain.
            if ((is_enemy_win_ == false) && (is_player_win_ == false)
                && (GetSimulateTurn() <= this.full_stacks.Count))
            {
                // 引き分け
                victory_percentage_ = -1;
            }

            if (is_player_win_ || is_enemy_win_)
            {
                var temp = this.simulate_param_list_[(int)ActionSelect.ActionRole.Player];
                // Here the percentage uses the live player-role HP in simulate_param_list_ instead
                // of a snapshot; the major_max_turn override works as above.
                victory_percentage_ = (int)(100f - (float)temp.current_hp / (float)temp.GetMaxHp() * 100f);
                if (!AppGameData.temporary.arcana_battle_container.battle_environment.is_tutorial)
                {
                    var major = AppGameData.temporary.arcana_battle_container.battle_enemy.major_max_turn;
                    if (major != -1 && major < AppGameData.temporary.arcana_battle_container.battle_environment.battle_round + turn)
                    {
                        int back_index = Mathf.Clamp(major - AppGameData.temporary.arcana_battle_container.battle_environment.battle_round, 0, 99);
                        victory_percentage_ = (int)(100f - (float)this.full_stacks[back_index].param_stack[(int)ActionSelect.ActionRole.Player].current_hp
                            / (float)temp.GetMaxHp() * 100f);
                        victory_percentage_ = Mathf.Clamp(victory_percentage_, 0, 99);
                    }
                }

                return true;
            }

            return false;
        }
    }
}

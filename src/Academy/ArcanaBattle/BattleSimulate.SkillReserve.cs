/*
 * Builds the player's and classmate's reserved actions for the coming turn and stores them in the
 * shared turn stacks (turn_stacks_, and for some player actions full_stacks[0]), and mirrors the
 * choice into AppGameData.temporary.arcana_battle_container. Each public player setter except the
 * debug one calls ResetPlayerSkill first. That call empties the player's turn stack, drops the
 * player's entries from full_stacks[0] outside major battles, lowers table_reset_[3] and clears
 * the container values, so the setter then adds exactly one turn. Skill difficulty draws come from
 * randoms_[rand_difficulty], and so does the damage draw for barrier attacks, so every setter
 * advances that generator. ResevePlayerSkill and ReloadPlayerSkill save and restore the first
 * player turn through reseve_player_action_.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

using Academy.Skill;
using Academy.GameData;

using Academy.ArcanaBattle;

namespace Academy.ArcanaBattle
{
    /// <summary>
    /// シミュレートクラス
    /// </summary>
    public partial class BattleSimulate : SimulateParameter
    {
        //---------------------------------------------------
        // スキル予約処理
        //---------------------------------------------------
        #region プレイヤーのスキル予約処理

        /// <summary>
        /// プレイヤーの行動パターンやターンスタックに値をセットし、プレイヤーターンが開始した際に、その値を利用して戦闘を行う。
        /// </summary>
		/// <param name='targets' >対象とするアルカナIDリスト  引数サイズは スキル対象者により決定する </param>
        /// <param name='skill_id'>使用したスキルID</param>
        public void SetPlayerSkill(List<int> targets, int skill_id)
        {
            // 通常攻撃をクリア
            ResetPlayerSkill();

            // Collects one BattleActionStack per hit of the skill; the whole set is wrapped in a
            // single turn below.
            BattleSkillStack ss = new BattleSkillStack();

            //アルカナ以外
            SkillData skill_data = Academy.Skill.SkillManager.GetSkillData(skill_id);

            // Computed once from the player and the skill data, then copied into every hit so all
            // hits share the same targeting.
            int target_type = SimulateCommon.GetTargetType(player_id, skill_data);
            // A skill whose attack_count is zero or negative still acts once: attack_count 3
            // builds three actions, and 0 or -1 builds one.
            int attack_count = skill_data.attack_count > 0 ? skill_data.attack_count : 1;
            for (int j = 0; j < attack_count; ++j)
            {
                // Each hit gets its own action with its own random draws, so the difficulty and
                // the barrier damage can differ between hits of one skill.
                BattleActionStack action = new BattleActionStack();

                // 使用したスキル
                action.skill_num = 0;
                // skill_num stays 0 for every hit; only skill_id identifies the skill.
                action.skill_id = skill_id;

                // スキルの難易度
                action.skill_difficulty = randoms_[rand_difficulty].genrand_N(0, max_skill_point);

                // 基礎威力
                int skill_power = 0;
                // Only BarrierAttack skills get a base power here; every other type keeps damage
                // 0. For example, value 10, min_value 2 and max_value 5 gives 10 plus genrand_N(2,
                // 6).
                if (skill_data.type == (int)Academy.Skill.SkillType.BarrierAttack)
                {
                    skill_power = skill_data.value + randoms_[rand_difficulty].genrand_N(skill_data.min_value, skill_data.max_value + 1);
                    action.damage = skill_power;
                    // Stores the generator's seed and count as they stand after the damage draw,
                    // next to the damage it produced.
                    action.damage_seed = randoms_[rand_difficulty].seed;
                    action.damage_seed_count =  randoms_[rand_difficulty].count;
                }
                else
                {
                    // Non-barrier skills make no damage draw, so they take one fewer value from
                    // randoms_[rand_difficulty] per hit than barrier skills.
                    action.damage = skill_power;
                }

                // 下限値補正の有無
                action.damage_minimum = 50 > randoms_[rand_minimum].genrand_N(0, max_skill_point);

                // 攻撃方法
                action.target_type = target_type;

				// 対象アルカナのリストを保持
				foreach ( var it in targets )
				{
                    // The target ids are added one by one into the action's targets list, not kept
                    // as a reference to the caller's list. An empty targets list adds nothing.
                    action.targets.Add (it);
				}
                
                
                // damage_swing takes max_skill_point and priority comes from the skill data. Just
                // above, damage_minimum is true when a draw from randoms_[rand_minimum] is below
                // 50.
                action.damage_swing = max_skill_point;
                action.priority = SkillManager.GetPriority(skill_data);
                // Five zero avoid entries are appended; every action built in this file gets the
                // same five avoid and five critical zeros.
                action.avoid_probability.Add(0);
                action.avoid_probability.Add(0);
                action.avoid_probability.Add(0);
                action.avoid_probability.Add(0);
                action.avoid_probability.Add(0);

                action.critical_probability.Add(0);
                action.critical_probability.Add(0);
                action.critical_probability.Add(0);
                action.critical_probability.Add(0);
                action.critical_probability.Add(0);

                // After the loop, ss.actions holds attack_count actions in hit order.
                ss.actions.Add(action);
            }

            // ターン毎の戦闘パターンにセット
            BattleTurnActionStack tas = new BattleTurnActionStack();
            // action_count is 1 however many hits the skill has; the hits live inside ss.actions.
            tas.id = player_id;
            tas.action_count = 1;
            tas.skills.Add(ss);
            // Appended to the player's turn stack, which ResetPlayerSkill just emptied, so it is
            // the only player turn. full_stacks[0] is not touched here.
            turn_stacks_[player_id].action_stack.Add(tas);

            //インタフェースに値をセット
            AppGameData.temporary.arcana_battle_container.use_player_skill = skill_id;

			// 再計算のためのフラグ制御
            table_reset_[3] = true;

            //アリーナなら入れておく
            if( AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == (int)BattleType.Major )
            {
                // Major battles also record the skill id for the server fields.
                AppGameData.temporary.arcana_battle_container.playerSkillId = skill_id;
                // Targets come from the first hit, since every hit got the same list. With no
                // targets the field keeps the new empty list that ResetPlayerSkill assigned.
                if( ss.actions[0].targets!=null && ss.actions[0].targets.Count > 0 )
                {
                    // Assigns the first action's own list object, so the container and that action
                    // share one list.
                    AppGameData.temporary.arcana_battle_container.playerSkillTargertArcanaIds = ss.actions[0].targets;
                }
            }
        }

        /// <summary>
        /// SetPlayerSkill()の分岐をデバッグするメソッド
        /// </summary>
        /// <param name="targets">対象とするアルカナIDリスト</param>
        /// <param name="skill_id">使用したスキルID</param>
        public Academy.GameData.BattleTurnActionStack SimulateDebugSetPlayerSkill(List<int> targets, int skill_id)
        {
            // Builds the same actions as SetPlayerSkill but skips ResetPlayerSkill, the container
            // values and the table_reset_ flag. Repeated calls therefore keep appending turns to
            // the player's stack.
            BattleSkillStack ss = new BattleSkillStack();

            //アルカナ以外
            SkillData skill_data = Academy.Skill.SkillManager.GetSkillData(skill_id);

            //攻撃方法（敵/味方全員、敵／味方単体、自分）
            int target_type = SimulateCommon.GetTargetType(player_id, skill_data);

            // Same rule as SetPlayerSkill: zero or negative attack_count builds one action.
            int attack_count = skill_data.attack_count > 0 ? skill_data.attack_count : 1;
            for (int j = 0; j < attack_count; ++j)
            {
                BattleActionStack action = new BattleActionStack();

                // 使用したスキル
                action.skill_num = 0;
                action.skill_id = skill_id;

                // スキルの難易度
                action.skill_difficulty = randoms_[rand_difficulty].genrand_N(0, max_skill_point);

                // 基礎威力
                int skill_power = 0;
                // Same branch as SetPlayerSkill, so the same skill_id draws the same number of
                // random values here.
                if (skill_data.type == (int)Academy.Skill.SkillType.BarrierAttack)
                {
                    skill_power = skill_data.value + randoms_[rand_difficulty].genrand_N(skill_data.min_value, skill_data.max_value + 1);
                    action.damage = skill_power;
                    action.damage_seed = randoms_[rand_difficulty].seed;
                    action.damage_seed_count = randoms_[rand_difficulty].count;
                }
                else
                {
                    action.damage = skill_power;
                }

                // 下限値補正の有無
                action.damage_minimum = 50 > randoms_[rand_minimum].genrand_N(0, max_skill_point);

                // 攻撃方法（敵/味方全員、敵／味方単体、自分）
                action.target_type = target_type;

                // 対象アルカナのリストを保持
                foreach (var it in targets)
                {
                    // Items are added one by one, as in SetPlayerSkill.
                    action.targets.Add(it);
                }


                // damage_swing and priority follow SetPlayerSkill exactly.
                action.damage_swing = max_skill_point;
                action.priority = SkillManager.GetPriority(skill_data);
                action.avoid_probability.Add(0);
                action.avoid_probability.Add(0);
                action.avoid_probability.Add(0);
                action.avoid_probability.Add(0);
                action.avoid_probability.Add(0);

                action.critical_probability.Add(0);
                action.critical_probability.Add(0);
                action.critical_probability.Add(0);
                action.critical_probability.Add(0);
                action.critical_probability.Add(0);

                // One action per hit, in hit order.
                ss.actions.Add(action);
            }

            // ターン毎の戦闘パターンにセット
            BattleTurnActionStack tas = new BattleTurnActionStack();
            // The turn is tagged with the player id and counted as one action, as in
            // SetPlayerSkill.
            tas.id = player_id;
            tas.action_count = 1;
            tas.skills.Add(ss);
            // The turn is appended, not swapped in, so earlier turns in the player's stack stay.
            turn_stacks_[player_id].action_stack.Add(tas);

            // Returns the same turn object that was added to turn_stacks_[player_id].
            return tas;
        }

        /// <summary>
        /// プレイヤーが何もしないパターンを一時的に作る(行動選択でキャンセルされた場合など)
        /// </summary>
        public void SetPlayerNoneAction()
        {
            // 通常攻撃をクリア
            ResetPlayerSkill();

            //カットインを再生させないため、行動力０の場合そのまま抜ける
            if ( AppGameData.temporary.arcana_battle_container.player_mp_recovery <= 0 )
            { return; }

            //アリーナなら入れない
            if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == (int)BattleType.Major)
            { return; }

            // Only reached with player_mp_recovery above zero outside major battles; either early
            // return leaves the player's stacks empty from the reset.
            BattleSkillStack ss = new BattleSkillStack();

            //スキルは何もない
            int skill_id = 1;

            //自分だけに攻撃
            int target_type = (int)SkillTargetType.ONLY_ME;
            // Fixed at one, so the loop builds exactly one action.
            int attack_count = 1;
            for (int j = 0; j < attack_count; ++j)
            {
                BattleActionStack action = new BattleActionStack();

                // 使用したスキル
                action.skill_num = 0;
                // Skill id 1 is also the value ResetPlayerSkill writes to playerSkillId in major
                // battles.
                action.skill_id = skill_id;

                // スキルの難易度
                action.skill_difficulty = randoms_[rand_difficulty].genrand_N(0, max_skill_point);

                // 基礎威力
                int skill_power = 0;

                // No damage draw is made; only the difficulty draw above advances
                // randoms_[rand_difficulty].
                action.damage = skill_power;

                // 下限値補正の有無
                action.damage_minimum = false;

                // 攻撃方法
                action.target_type = target_type;

                // 対象アルカナのリストを保持
                action.targets.Add((int)ActionSelect.ActionRole.Player);

                // Priority is fixed at 0 instead of being read from skill data.
                action.damage_swing = max_skill_point;
                action.priority = 0;
                action.avoid_probability.Add(0);
                action.avoid_probability.Add(0);
                action.avoid_probability.Add(0);
                action.avoid_probability.Add(0);
                action.avoid_probability.Add(0);

                action.critical_probability.Add(0);
                action.critical_probability.Add(0);
                action.critical_probability.Add(0);
                action.critical_probability.Add(0);
                action.critical_probability.Add(0);

                // The action is queued before its reaction is attached below.
                ss.actions.Add(action);

                // The no-action turn carries one prebuilt reaction for enemy_id.
                BattleReactionStack reaction = new BattleReactionStack();
                reaction.id = enemy_id;
                action.reactions.Add(reaction);
            }

            // ターン毎の戦闘パターンにセット
            BattleTurnActionStack tas = new BattleTurnActionStack();
            tas.id = player_id;
            tas.action_count = 1;
            // The turn declares SkillType.None as the skill type it receives.
            tas.receive_skill_type.Add((int)SkillType.None);
            tas.skills.Add(ss);

            // Stored in the player's own stack and also inserted at the front of full_stacks[0],
            // so it comes before every other entry there.
            turn_stacks_[player_id].action_stack.Add(tas);
            // Because ResetPlayerSkill removes the player's entries from full_stacks[0] outside
            // major battles, repeated calls leave only one such entry.
            full_stacks[0].action_stack.Insert(0, tas);
        }

        /// <summary>
        /// プレイヤーがMP回復するパターンを一時的に作る(バレットタイプの入力)
        /// </summary>
        public void SetPlayerMPrecoverAction(int skill_id, SkillType type)
        {
            // Clear normal attack of player
            ResetPlayerSkill();

            // アリーナの場合は値だけセットして抜ける
            if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == (int)BattleType.Major)
            {
                // In major (server-run) battles only the ids are recorded, and no turn is built. This check
                // comes before the recovery check, so the arena choice is recorded even when
                // player_mp_recovery is zero.
                AppGameData.temporary.arcana_battle_container.SetPlayerAction(skill_id);

                // サーバーのインタフェースに値をセット
                AppGameData.temporary.arcana_battle_container.playerSkillId = skill_id;
                // No turn is built and no random value is drawn in major battles.
                return;
            }

            //カットインを再生させないため、行動力０の場合そのまま抜ける
            if (AppGameData.temporary.arcana_battle_container.player_mp_recovery <= 0)
            { return; }

            // From here the turn matches SetPlayerNoneAction except for the given skill_id and
            // receive_skill_type.
            BattleSkillStack ss = new BattleSkillStack();

            //自分だけに攻撃
            int target_type = (int)SkillTargetType.ONLY_ME;
            // One action only.
            int attack_count = 1;
            for (int j = 0; j < attack_count; ++j)
            {
                BattleActionStack action = new BattleActionStack();

                // 使用したスキル
                action.skill_num = 0;
                // The caller's skill_id is stored as given; no skill data is looked up, so target
                // type and priority do not depend on it.
                action.skill_id = skill_id;

                // スキルの難易度
                action.skill_difficulty = randoms_[rand_difficulty].genrand_N(0, max_skill_point);

                // 基礎威力
                int skill_power = 0;

                // Damage stays 0 and only the difficulty draw consumes a random value.
                action.damage = skill_power;

                // 下限値補正の有無
                action.damage_minimum = false;

                // 攻撃方法
                action.target_type = target_type;

                // 対象アルカナのリストを保持
                action.targets.Add((int)ActionSelect.ActionRole.Player);

                // priority 0 and five zero avoid and critical entries, as in SetPlayerNoneAction.
                action.damage_swing = max_skill_point;
                action.priority = 0;
                action.avoid_probability.Add(0);
                action.avoid_probability.Add(0);
                action.avoid_probability.Add(0);
                action.avoid_probability.Add(0);
                action.avoid_probability.Add(0);

                action.critical_probability.Add(0);
                action.critical_probability.Add(0);
                action.critical_probability.Add(0);
                action.critical_probability.Add(0);
                action.critical_probability.Add(0);

                // Queued before the reaction below is attached.
                ss.actions.Add(action);

                BattleReactionStack reaction = new BattleReactionStack();
                // Reaction aimed at enemy_id, as in the no-action turn.
                reaction.id = enemy_id;
                action.reactions.Add(reaction);
            }

            // ターン毎の戦闘パターンにセット
            BattleTurnActionStack tas = new BattleTurnActionStack();
            tas.id = player_id;
            tas.action_count = 1;
            tas.receive_skill_type.Add((int)type);//受け取るスキルはMPの回復する物(整数とスキルタイプで１：１にしていた)
            tas.skills.Add(ss);

            turn_stacks_[player_id].action_stack.Add(tas);
            // Put at the front of full_stacks[0], like the no-action turn.
            full_stacks[0].action_stack.Insert(0, tas);

            // インタフェースに値をセット
            AppGameData.temporary.arcana_battle_container.SetPlayerAction(skill_id);
        }


        /// <summary>
        /// プレイヤーのスキル予約を記憶しておく。
        /// 通常攻撃を行っている時とかに使用する予定。
        /// ResetPlayerSkill()をコールすると、一つ目の要素しかリセットされないので、
        /// index[0]の値が通常攻撃かどうかを確認してから使用する必要がある。
        /// </summary>
        public void ResevePlayerSkill()
        {
            // Saves only index 0. With an empty stack, any earlier saved turn is kept unchanged.
            if (turn_stacks_[player_id].action_stack.Count > 0)
            {
                reseve_player_action_ = turn_stacks_[player_id].action_stack[0];
            }
        }

        /// <summary>
        /// 予約しておいた値をターンスタックにぶち込む。
        /// </summary>
        public void ReloadPlayerSkill()
        {
            // Null means nothing was saved or the saved turn was already restored.
            if (reseve_player_action_ == null)
            {
                return;
            }

            if (turn_stacks_[player_id].action_stack.Count <= 0)
            {
                // An empty stack, for example right after ResetPlayerSkill, gets the saved turn
                // appended.
                turn_stacks_[player_id].action_stack.Add(reseve_player_action_);
            }
            else
            {
                // Otherwise only the first entry is overwritten, and later entries stay.
                turn_stacks_[player_id].action_stack[0] = reseve_player_action_;
            }

            // Cleared so one save is restored at most once.
            reseve_player_action_ = null;
        }

        /// <summary>
        /// プレイヤーのスキル予約を解除する。
        /// </summary>
        public void ResetPlayerSkill()
        {
            // The player's own stack is emptied in every battle type.
            turn_stacks_[player_id].action_stack.Clear();

            //アリーナなら入れない
            if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_type != (int)BattleType.Major)
            {
                // もし、ターンスタックに残っていれば消去する。
                List<BattleTurnActionStack> player_turns = Enumerable.ToList(from p in full_stacks[0].action_stack where p.id == player_id select p);
                if (player_turns != null)
                {
                    for (int i = 0; i < player_turns.Count; i++)
                    {
                        // Removal goes through the separate list from ToList. Removing from
                        // full_stacks[0] while the query was still enumerating it would throw.
                        full_stacks[0].action_stack.Remove(player_turns[i]);
                    }
                }
            }

            // Lowered here and raised again only by SetPlayerSkill, so the flag is true only while
            // a SetPlayerSkill reservation stands.
            table_reset_[3] = false;

            //インタフェースに値をセット
            AppGameData.temporary.arcana_battle_container.SetPlayerAction(0);

            //サーバのインタフェースに値もセット
            if ( AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == (int)BattleType.Major )
            {
                // In major (server-run) battles the server value goes back to skill id 1, the same id that
                // SetPlayerNoneAction uses for its no-action turn. Targets and deathblow lists get
                // fresh empty lists instead of being cleared in place.
                AppGameData.temporary.arcana_battle_container.playerSkillId = 1;
				AppGameData.temporary.arcana_battle_container.playerSkillTargertArcanaIds = new List<int>();
                AppGameData.temporary.arcana_battle_container.useDeathblowArcanaIds = new List<int>();
            }
        }
        #endregion

        //-------------------------------
        // クラスメイト用
        //-------------------------------
        #region クラスメイトのスキル予約処理

        /// <summary>
        /// クラスメイトの行動パターンやターンスタックに値をセットし、クラスメイトターンが開始した際に、その値を利用して戦闘を行う。
        /// </summary>
        public void SetClassmateAttack()
        {
            // Zero or negative classmate damage queues nothing.
            if (AppGameData.temporary.arcana_battle_container.battle_environment.classmate_damage <= 0)
            {
                return;
            }

            // スキル相当処理
            int skill_id = SkillManager.FakeClassmateAttackSkillId;
            // The skill data is used only to derive the target type.
            SkillData skill_data = Academy.Skill.SkillManager.GetClassmateSkill();
            int fix_damage = AppGameData.temporary.arcana_battle_container.battle_environment.classmate_damage;
            // The stored damage is zeroed once read, so each amount is queued once. With
            // classmate_damage 120, fix_damage becomes 120, the environment value becomes 0, and a
            // second call returns early.
            AppGameData.temporary.arcana_battle_container.battle_environment.classmate_damage = 0;

            // 使用したスキル
            BattleActionStack action = new BattleActionStack();
            action.skill_num = 0;
            // The action carries the fixed classmate skill id, not an id from skill data.
            action.skill_id = skill_id;

            // スキルの難易度
            action.skill_difficulty = max_skill_point;

            // 基礎威力
            action.damage = fix_damage;

            // 下限値補正の有無
            action.damage_minimum = false;

            // 攻撃方法
            action.target_type = SimulateCommon.GetTargetType ( (int)ActionSelect.ActionRole.Player, skill_data);

            // 対象アルカナのリストを保持
            action.targets.Add((int)ActionSelect.ActionRole.Player);

            // Same damage_swing, priority 0 and zero avoid and critical entries as the player's
            // fixed actions.
            action.damage_swing = max_skill_point;
            action.priority = 0;
            action.avoid_probability.Add(0);
            action.avoid_probability.Add(0);
            action.avoid_probability.Add(0);
            action.avoid_probability.Add(0);
            action.avoid_probability.Add(0);

            action.critical_probability.Add(0);
            action.critical_probability.Add(0);
            action.critical_probability.Add(0);
            action.critical_probability.Add(0);
            action.critical_probability.Add(0);

            // クラスメイトスキルに対して常にヒットする定数値を設定しておく。
            BattleReactionStack rs = new BattleReactionStack();
            // The reaction is fixed: it cannot be avoided, adds no skill point, and carries the
            // same fix_damage as the action.
            rs.buff_only_hit = true;
            rs.id = enemy_id;
            rs.avoid = false;
            rs.arousal_probability = 0; // この値は使用しないので0を入れておく。
            rs.add_skill_point = 0;
            rs.fix_damage = fix_damage;
            action.reactions.Add(rs);

            // ターン毎の戦闘パターンにセット
            BattleSkillStack ss = new BattleSkillStack();
            ss.actions.Add(action);

            BattleTurnActionStack tas = new BattleTurnActionStack();
            // The turn is filed under classmait_id, not player_id.
            tas.id = classmait_id;
            tas.action_count = 1;
            tas.skills.Add(ss);

            // Appended without clearing first; ResetClassmateSkill empties this stack.
            turn_stacks_[classmait_id].action_stack.Add(tas);
        }

        /// <summary>
        /// クラスメイトのスキル予約を解除する。
        /// </summary>
        public void ResetClassmateSkill()
        {
            // Clears only the classmate's stack; full_stacks is not touched.
            turn_stacks_[classmait_id].action_stack.Clear();

            // Lowers the same flag that ResetPlayerSkill lowers.
            table_reset_[3] = false;
        }
        #endregion

        //-------------------------------
        // 相手(クライアント用）
        //-------------------------------

        #region 敵のスキル予約処理

        /// <summary>
        /// 相手のスキルパターンからダメージを計算する場合のフラグ処理
        /// </summary>
        public void ResetUserSkill()
        {
            // 計算の省略をする場合はこのフラグを下す。
            // 一度でも計算すれば、取得すればOKです。
            table_reset_[3] = false;
        }
        #endregion
    }

}

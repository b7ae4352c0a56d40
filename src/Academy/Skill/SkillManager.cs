/*
 * Builds, classifies and tracks battle skills: it synthesizes fixed SkillData records for special
 * ids, sorts skill types into self, bind, buff and debuff groups, picks selectable targets, and
 * keeps each unit's list of persisting ("resave") skills. A persisting list is added to through
 * AddResaveSkill, counted down by TurnCourseSkill and RoundCourseSkill, and read by the poison,
 * bind and buff helpers. Values for turns, poison damage, buff strength and guard checks come from
 * script functions looked up by name through the static Controller_.env, so Controller_ must be
 * assigned before any of those paths run. Every script call writes its return values into the
 * shared static LuaResult array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LitJson;
using Academy.ArcanaBattle;

namespace Academy.Skill
{
    /// <summary>
    /// スキルマネージャー
    /// </summary>
    public class SkillManager
    {
        /// <summary>
        /// Battle controller whose env supplies the named script functions GetWGuard,
        /// IsResaveDouble, GetSkillTurn, GetPoisonDamage and GetBuffValue; any method that calls
        /// them dereferences this without a null check.
        /// </summary>
        public static ArcanaBattleController Controller_ { get; set; }

        /// <summary>
        /// クラスメイト (アルカナスキル) の攻撃に使うスキルID
        /// </summary>
        public const int FakeClassmateAttackSkillId = -3;

        /// <summary>
        /// Holds the values returned by the latest script call; each call replaces it, so a caller
        /// must read its entries before the next script call.
        /// </summary>
        static object [] LuaResult = new object [] { };

        /// <summary>
        /// IDからスキル情報を取得
        /// </summary>
        /// <param name="skill_id"></param>
        /// <returns></returns>
        public static SkillData GetSkillData( int skill_id )
        {
            // Ids 0, -3, -4 and -6 are built in code and never read from the skill table; every
            // other id is looked up in AppGameData.temporary.skill_data.
            SkillData sd;

            if( skill_id == 0 )
            {
                // 覚醒は直で
                sd = GetArousalSkill();
            }
            else if( skill_id == -3 )
            {
                sd = GetClassmateSkill();
            }
            else if( skill_id == -4 )
            {
                sd = GetSurvivalSkill();
            }
            else if( skill_id == -6 )
            {
                sd = GetSpecialSkipSkill();
            }
            else
            {
                // FirstOrDefault returns the first table entry with a matching id, so if the table
                // holds duplicate ids the later ones are never returned.
                sd = AppGameData.temporary.skill_data.FirstOrDefault( s => s.id == skill_id );
                if( sd == null )
                {
                    // An unknown id falls back to the table entry with id 36 and logs a warning;
                    // if id 36 is also missing, the method returns null.
                    sd = AppGameData.temporary.skill_data.FirstOrDefault( s => s.id == 36 );

                    // スキルがでけへんかったで
                    Debug.LogWarning( "警告：skilldataが見つかりません." );
                }
            }

            return sd;
        }

        /// <summary>
        /// 覚醒スキルを取得
        /// </summary>
        /// <returns></returns>
        public static SkillData GetArousalSkill()
        {
            // Returns a new object on each call, so callers may change its turn or other fields
            // without touching other users.
            var skill = new SkillData();

            skill.id = 0;
            skill.type = 2;
            // The turn comes from the script function GetSkillTurn for type 2, so this skill can
            // only be built after Controller_ is set, and its turn may differ between calls.
            skill.turn = GetSkillTurn( 2 );
            skill.normal_attack = false;
            skill.buff_only = true;
            skill.target = 1;
            skill.attack_count = 1;
            skill.name = "覚醒";
            skill.min_turn = 3;
            skill.max_turn = 6;

            return skill;
        }

        /// <summary>
        /// 召喚系スキル
        /// </summary>
        /// <returns></returns>
        public static SkillData GetClassmateSkill()
        {
            // 召喚用スキル
            var skill = new SkillData();

            // Uses the same id as FakeClassmateAttackSkillId; GetSkillData checks the literal -3
            // rather than the constant, so the two must be changed together.
            skill.id = -3;
            skill.type = 43;
            skill.turn = 0;
            skill.normal_attack = true;
            skill.physics_attack = false;
            skill.buff_only = false;
            skill.target = 1;
            skill.attack_count = 1;
            skill.name = string.Empty;
            skill.min_turn = 0;
            skill.max_turn = 0;

            return skill;
        }

        /// <summary>
        /// 自動HP回復
        /// </summary>
        /// <returns></returns>
        public static SkillData GetAutoSelfRecoverSkill()
        {
            // Uses a positive id, 131, which GetSkillData does not route here, so
            // GetSkillData(131) returns the table entry instead of this built record.
            var skill = new SkillData();

            skill.id = 131;
            skill.type = 42;
            skill.turn = 0;
            skill.normal_attack = false;
            skill.buff_only = true;
            skill.target = 1;
            skill.attack_count = 1;
            skill.name = "自動HP回復";
            skill.min_turn = 1;
            skill.max_turn = 1;

            return skill;
        }

        /// <summary>
        /// 生き残り特性
        /// </summary>
        /// <returns></returns>
        public static SkillData GetSurvivalSkill()
        {
            // Unlike the other built skills, min_turn and max_turn are left at their default
            // values.
            var skill = new SkillData();

            skill.id = -4;
            skill.type = 46;
            skill.turn = 0;
            skill.normal_attack = false;
            skill.buff_only = true;
            skill.target = 1;
            skill.attack_count = 1;
            skill.name = "生き残り特性";

            return skill;
        }

        /// <summary>
        /// 味方全体へスキップ付与
        /// </summary>
        /// <returns></returns>
        public static SkillData GetSpecialSkipSkill()
        {
            var skill = new SkillData();

            skill.id = -6;
            skill.type = 52;
            skill.turn = 0;
            skill.normal_attack = false;
            skill.buff_only = true;
            skill.target = 1;
            skill.attack_count = 1;
            // The display name comes from the "Battle" text table entry, so this needs
            // GameTextBank loaded before it is called.
            skill.name =  GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_88").text;

            // 味方全員に付与
            skill.target_ally = true;
            // These two flags together with target 1 make the skip apply to the user's own side,
            // as the comment above states.
            skill.target_mine_onry = true;

            return skill;
        }

        /// <summary>
        /// 状態異常回復
        /// </summary>
        /// <param name="skill">The skill.</param>
        /// <returns></returns>
        public static bool IsDebuffCureSkill( SkillData skill )
        {
            // Matches the inclusive type range 11 to 18, the same range that AddResaveSkill treats
            // as cures and that GetPlayerSelectTarget filters to living units.
            if( skill.type == 11 ||
                skill.type == 12 ||
                skill.type == 13 ||
                skill.type == 14 ||
                skill.type == 15 ||
                skill.type == 16 ||
                skill.type == 17 ||
                skill.type == 18
            )
                return true;

            return false;
        }

        /// <summary>
        /// リトライのみを使うスキルか？
        /// </summary>
        /// <param name="skill">The skill.</param>
        /// <returns></returns>
        public static bool IsRetrySkill( SkillData skill )
        {
            // True for every self-only type from IsSelfSkill plus type 25, which is not in the
            // self list.
            if( IsSelfSkill(skill) || skill.type == 25 )
                return true;

            return false;
        }

        /// <summary>
        /// 自分自身専用スキルか？
        /// </summary>
        /// <param name="skill">The skill.</param>
        /// <returns></returns>
        public static bool IsSelfSkill( SkillData skill )
        {
            // Self-only types make GetPlayerSelectTarget offer the four own slots 0 to 3 instead
            // of the single index 4.
            bool self = false;

            if( skill.type == 33 ||
                skill.type == 34 ||
                skill.type == 32 ||
                skill.type == 28 ||
                skill.type == 30 ||
                skill.type == 29 ||
                skill.type == 31 ||
                skill.type == 40 ||
                skill.type == 27 ||
                skill.type == 26 ||
                skill.type == 18 ||
                skill.type == 17 ||
                skill.type == 16 ||
                skill.type == 12 ||
                skill.type == 13 ||
                skill.type == 11 ||
                skill.type == 15 ||
                skill.type == 14 ||
                skill.type == 35 ||
                skill.type == 42 ||
                skill.type == 2 ||
                skill.type == 47 ||
                skill.type == 50 ||
                skill.type == 51
            )
            {
                self = true;
            }

            return self;
        }

        /// <summary>
        /// 誰かのターンスキップ無効か？
        /// </summary>
        /// <returns></returns>
        public static bool isTakeover( int id, int type )
        {
            // Id 232 is checked before the type, so that skill returns false whatever its type is.
            if( id == 232 )
            {
                // 霧状隠蔽
                return false;
            }

            // Any type in this list returns false and every other type returns true; for example
            // type 6 gives false and type 7 gives true.
            if( type == 35 ||
                type == 6 ||
                type == 10 ||
                type == 11 ||
                type == 12 ||
                type == 13 ||
                type == 14 ||
                type == 15 ||
                type == 16 ||
                type == 17 ||
                type == 18 ||
                type == 33 ||
                type == 34 ||
                type == 36 ||
                type == 37 ||
                type == 38 ||
                type == 41 ||
                type == 42 ||
                type == 43 ||
                type == 44 ||
                type == 45 ||
                type == 46 ||
                type == 47 ||
                type == 49 ||
                type == 52
            )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// スキルの選択対象を取得
        /// </summary>
        /// <param name="skill"></param>
        /// <returns></returns>
        public static List<int> GetPlayerSelectTarget( SkillData skill )
        {
            int i;

            // Slots 0 to 3 are the four entries of arcana_params; index 4 is added for non-self
            // skills, and the comment on it calls that setting all targets.
            var targets = new List<int>();
            var aps = AppGameData.temporary.arcana_battle_container.arcana_params;

            if( IsSelfSkill( skill ) )
            {
                // Assumes arcana_params has at least four entries, since aps[i] is indexed up to 3
                // without a bounds check.
                for( i = 0; i < 4; i++ )
                {
                    // For these types a dead unit is skipped, so with units 0 to 3 where unit 2 is
                    // dead the result is [0, 1, 3].
                    if( skill.type == 35 || skill.type == 32 ||
                        skill.type == 25 || skill.type == 27 ||
                        skill.type == 26 || skill.type == 33 || 
                        skill.type == 50 || skill.type == 51 )
                    {
                        if( aps[i].IsDie() )
                            continue;
                    }
                    else if( skill.type == 34 )
                    {
                        // Type 34 keeps only units that are dead and still have a max HP above
                        // zero, the reverse of the other filters.
                        if( !aps[i].IsDie() || aps[i].GetMaxHp() <= 0 )
                            continue;
                    }
                    else if( 11 <= skill.type && skill.type <= 18 )
                    {
                        if( aps[i].IsDie() )
                            continue;
                    }

                    // Self types that match no filter above add all four slots, alive or dead.
                    targets.Add( i );
                }
            }
            else if( skill.type == 36 )
            {
                // Type 36 adds index 4 only when the current battle id equals the skill's
                // barrier_id; otherwise the list stays empty.
                if( AppGameData.temporary.arcana_battle_container.battle_environment.battle_id == skill.barrier_id )
                    targets.Add( 4 );
            }
            else
            {
                targets.Add( 4 ); // 取りあえず全てにセット
            }

            int win_guard_id = skill.id;
            bool wguard = false;

            // A non-self skill always yields at most one entry, so every skill with target 2
            // reaches this check unless a self skill produced two or more slots.
            if( targets.Count < 2 && skill.target == 2 ) // 対象が0人か１人でLLCODEチェック
            {
                LuaResult = new object[]{ };
                // Asks the script function GetWGuard about this skill id and reads its first
                // return value as a boolean.
                LuaResult = Controller_.env.GetFunction( "GetWGuard" ).Call( win_guard_id );
                wguard = Convert.ToBoolean( LuaResult[0] );
            }

            // When the guard is true the list is emptied, so callers receive zero selectable
            // targets.
            if( wguard )
                targets.Clear();

            return targets;
        }

        public static List<SkillData> GetResaveSkills( List<SkillData> resave_skills, SkillType type )
        {
            // An empty input returns the same list instance; a non-empty one returns a new
            // filtered list, so callers should not rely on getting either one.
            if( resave_skills.Count <= 0 )
                return resave_skills;

            var tmps = resave_skills.Where( s => s.type == (int)type ).ToList();

            return tmps;
        }

        public static List<SkillData> GetResaveSkillIds( List<SkillData> resave_skills, int id )
        {
            if( resave_skills.Count <= 0 )
                return resave_skills;

            var tmps = resave_skills.Where( s => s.id == id ).ToList();

            return tmps;
        }

        public static List<SkillData> RemoveResaveSkills( List<SkillData> resave_skills, List<int> type )
        {
            if( resave_skills.Count <= 0 )
                return resave_skills;

            if( type.Count <= 0 )
                return resave_skills;

            // Removes in place every entry whose type is in the given list, so the returned list
            // is the caller's own list, now changed.
            resave_skills.RemoveAll( t => type.Contains( t.type ) );

            return resave_skills;
        }
        
        /// <summary>
        /// 継続スキルを持っているか
        /// </summary>
        /// <param name="resave_skills">The resave skills.</param>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public static bool IsResaveSkill( List<SkillData> resave_skills, SkillType type )
        {
            // Both overloads return false for an empty list and otherwise test for any entry of
            // that type.
            if( resave_skills.Count <= 0 )
                return false;

            return resave_skills.Exists( s => s.type == (int)type );
        }

        /// <summary>
        /// 継続スキルを持っているか
        /// </summary>
        /// <param name="resave_skills">The resave skills.</param>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public static bool IsResaveSkill( List<int> resave_skills, SkillType type )
        {
            if( resave_skills.Count <= 0 )
                return false;

            return resave_skills.Exists( s => s == (int)type );
        }

        /// <summary>
        /// 継続スキルを持っているかの数
        /// </summary>
        /// <param name="resave_skills">The resave skills.</param>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public static int GetResaveSkillCount( List<SkillData> resave_skills, SkillType type )
        {
            if( resave_skills.Count <= 0 )
                return 0;

            // Counts entries of that type, so a buff stacked twice counts as 2.
            return resave_skills.Where( s => s.type == (int)type ).ToList().Count;
        }

        /// <summary>
        /// bindスキル持っているか(ランダム回復チェック用)
        /// </summary>
        /// <param name="resave_skills">The resave skills.</param>
        /// <returns></returns>
        public static bool IsBindSkill( List<SkillData> resave_skills )
        {
            // Checks seven bind types in turn and stops at the first one found.
            bool hit = IsResaveSkill( resave_skills, SkillType.Sleep ) ||
                       IsResaveSkill( resave_skills, SkillType.RoundSkip ) ||
                       IsResaveSkill( resave_skills, SkillType.DieRoundSkip ) || 
                       IsResaveSkill( resave_skills, SkillType.Curse ) ||
                       IsResaveSkill( resave_skills, SkillType.Paralysis ) ||
                       IsResaveSkill( resave_skills, SkillType.Threat ) ||
                       IsResaveSkill( resave_skills, SkillType.Admire );

            return hit;
        }

        /// <summary>
        /// ランダム回復チェック用
        /// </summary>
        /// <param name="types"></param>
        /// <returns></returns>
        public static bool IsBindSkill( List<int> types )
        {
            // Same seven types as the SkillData overload, checked against a plain list of type
            // numbers.
            bool hit = IsResaveSkill( types, SkillType.Sleep ) ||
                       IsResaveSkill( types, SkillType.RoundSkip ) ||
                       IsResaveSkill( types, SkillType.DieRoundSkip ) ||
                       IsResaveSkill( types, SkillType.Curse ) ||
                       IsResaveSkill( types, SkillType.Paralysis ) ||
                       IsResaveSkill( types, SkillType.Threat ) ||
                       IsResaveSkill( types, SkillType.Admire );

            return hit;
        }

        /// <summary>
        /// バフ持っているか(ランダム回復チェック用)
        /// </summary>
        /// <param name="resave_skills">The resave skills.</param>
        /// <returns></returns>
        public static bool IsBuffSkill( List<SkillData> resave_skills )
        {
            // Covers the same eight buff types that GetBuffSkillTypeList appends.
            bool hit = IsResaveSkill( resave_skills, SkillType.AgiUp ) ||
                       IsResaveSkill( resave_skills, SkillType.AvoidanceUp ) ||
                       IsResaveSkill( resave_skills, SkillType.BeautyUp ) ||
                       IsResaveSkill( resave_skills, SkillType.CriticalUp ) ||
                       IsResaveSkill( resave_skills, SkillType.DefUp ) ||
                       IsResaveSkill( resave_skills, SkillType.PowUp ) ||
                       IsResaveSkill( resave_skills, SkillType.MagicAtkUp ) ||
                       IsResaveSkill( resave_skills, SkillType.CoinAtkUp );

            return hit;
        }

        /// <summary>
        /// デバフ持っているか
        /// </summary>
        /// <param name="resave_skills">The resave skills.</param>
        /// <returns></returns>
        public static bool IsDeBuffSkill( List<SkillData> resave_skills )
        {
            // Checks sixteen types, more than GetDeBuffSkillTypeList appends, so the two lists do
            // not match and should not be used in place of each other.
            bool hit = IsResaveSkill( resave_skills, SkillType.AgiDown ) ||
                       IsResaveSkill( resave_skills, SkillType.AvoidanceDown ) ||
                       IsResaveSkill( resave_skills, SkillType.BeautyDown ) ||
                       IsResaveSkill( resave_skills, SkillType.CriticalDown ) ||
                       IsResaveSkill( resave_skills, SkillType.DefDown ) ||
                       IsResaveSkill( resave_skills, SkillType.PowDown ) ||
                       IsResaveSkill( resave_skills, SkillType.Poison ) ||
                       IsResaveSkill( resave_skills, SkillType.DeadlyPoison ) ||
                       IsResaveSkill( resave_skills, SkillType.EvilPoison ) ||
                       IsResaveSkill( resave_skills, SkillType.Paralysis ) ||
                       IsResaveSkill( resave_skills, SkillType.Threat ) ||
                       IsResaveSkill( resave_skills, SkillType.Curse ) ||
                       IsResaveSkill( resave_skills, SkillType.Bewitching ) ||
                       IsResaveSkill( resave_skills, SkillType.RoundSkip ) ||
                       IsResaveSkill( resave_skills, SkillType.DieRoundSkip ) ||
                       IsResaveSkill( resave_skills, SkillType.Sleep );

            return hit;
        }

        /// <summary>
        /// 二重で相手に入るかどうか(ステータス重複不可)
        /// </summary>
        /// <param name="skill"></param>
        /// <returns></returns>
        public static bool IsResaveDouble( SkillData skill )
        {
            bool hit = false;

            LuaResult = new object[]{ };
            // The answer comes from the script function IsResaveDouble for the skill id, so it
            // needs Controller_ and overwrites LuaResult.
            LuaResult = Controller_.env.GetFunction( "IsResaveDouble" ).Call( skill.id );
            hit = Convert.ToBoolean( LuaResult[0] );

            return hit;
        }

        /// <summary>
        /// バフ系スキルタイプリストを取得
        /// </summary>
        /// <param name="skilltypelist">The skilltypelist.</param>
        /// <returns></returns>
        public static List<SkillType> GetBuffSkillTypeList( List<SkillType> skilltypelist )
        {
            // Appends to the caller's list and returns that same list; calling it twice on one
            // list adds each type twice.
            skilltypelist.Add( SkillType.AgiUp );
            skilltypelist.Add( SkillType.AvoidanceUp );
            skilltypelist.Add( SkillType.BeautyUp );
            skilltypelist.Add( SkillType.CriticalUp );
            skilltypelist.Add( SkillType.DefUp );
            skilltypelist.Add( SkillType.PowUp );
            skilltypelist.Add( SkillType.MagicAtkUp );
            skilltypelist.Add( SkillType.CoinAtkUp );

            return skilltypelist;
        }

        /// <summary>
        /// デバフ系スキルタイプリストを取得
        /// </summary>
        /// <param name="skilltypelist">The skilltypelist.</param>
        /// <returns></returns>
        public static List<SkillType> GetDeBuffSkillTypeList( List<SkillType> skilltypelist )
        {
            // Appends ten debuff types to the caller's list; SkillCheckWithTurnUpdate builds a
            // fresh list for it each time.
            skilltypelist.Add( SkillType.Poison );
            skilltypelist.Add( SkillType.DeadlyPoison );
            skilltypelist.Add( SkillType.EvilPoison );
            skilltypelist.Add( SkillType.Paralysis );
            skilltypelist.Add( SkillType.Threat );
            skilltypelist.Add( SkillType.Sleep );
            skilltypelist.Add( SkillType.Curse );
            skilltypelist.Add( SkillType.Bewitching );
            skilltypelist.Add( SkillType.DefDown );
            skilltypelist.Add( SkillType.PowDown );

            return skilltypelist;
        }

        /// <summary>
        /// バインドスキルの状態異常タイプがどれかを返す
        /// </summary>
        /// <param name="resave_skills">The resave skills.</param>
        /// <returns></returns>
        public static SkillType GetBindSkillType( List<SkillData> resave_skills )
        {
            SkillType struct_type = SkillType.None;

            // Checks in a fixed order and returns the first match, so a list with both Curse and
            // Threat gives Curse; with none of the six types it returns SkillType.None.
            if( IsResaveSkill( resave_skills, SkillType.Sleep ) )
            {
                struct_type = SkillType.Sleep;
            }
            else if( IsResaveSkill( resave_skills, SkillType.Curse ) )
            {
                struct_type = SkillType.Curse;
            }
            else if( IsResaveSkill( resave_skills, SkillType.Paralysis ) )
            {
                struct_type = SkillType.Paralysis;
            }
            else if( IsResaveSkill( resave_skills, SkillType.Threat ) )
            {
                struct_type = SkillType.Threat;
            }
            else if( IsResaveSkill( resave_skills, SkillType.Bewitching ) )
            {
                struct_type = SkillType.Bewitching;
            }
            else if( IsResaveSkill( resave_skills, SkillType.Admire ) )
            {
                struct_type = SkillType.Admire;
            }

            return struct_type;
        }

        /// <summary>
        /// クリティカルが連続で入るかどうか
        /// </summary>
        /// <param name="skill">The skill.</param>
        /// <returns></returns>
        public static bool IsContinueCritical( SkillData skill )
        {
            // True only when the skill hits at least twice and is a magic attack; attack_count 1
            // returns false even for magic.
            if( 2 <= skill.attack_count && skill.magic_attack )
                return true;

            return false;
        }

        /// <summary>
        /// スキルの継続ターンを取得
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public static int GetSkillTurn( int type )
        {
            int turn = 0;

            LuaResult = new object[]{ };
            // The script returns the turn range for the given type as two values, min then max.
            LuaResult = Controller_.env.GetFunction( "GetSkillTurn" ).Call( type );
            int min = Convert.ToInt32( LuaResult[0] );
            int max = Convert.ToInt32( LuaResult[1] );

            if( min != max )
            {
                // Unity's integer Random.Range excludes the upper bound, so min 3 and max 6 give
                // 3, 4 or 5; equal bounds return that value directly.
                turn = UnityEngine.Random.Range( min, max );
            }
            else
            {
                turn = max;
            }

            return turn;
        }

        /// <summary>
        /// スキル継続ターンを解除(毎回のターンチェック)
        /// </summary>
        /// <param name="resave_skills">The resave skills.</param>
        public static List<SkillData> TurnCourseSkill( List<SkillData> resave_skills )
        {
            if( resave_skills.Count <= 0 )
                return resave_skills;

            // Walks backwards so that RemoveAt does not shift entries that have not been checked
            // yet.
            for( int i = resave_skills.Count - 1; i >= 0; i-- )
            {
                //ターン継続中のスキルチェック
                if( resave_skills[i].type == 7 || resave_skills[i].type == 5 ||
                    resave_skills[i].type == 9 || resave_skills[i].type == 8 ||
                    resave_skills[i].type == 6 || resave_skills[i].type == 10 ||
                    resave_skills[i].type == 26 ||
                    resave_skills[i].type == 27 ||
                    resave_skills[i].type == 28 ||
                    resave_skills[i].type == 29 ||
                    resave_skills[i].type == 40 ||
                    resave_skills[i].type == 19 ||
                    resave_skills[i].type == 30 ||
                    resave_skills[i].type == 20 || 
                    resave_skills[i].type == 50 || 
                    resave_skills[i].type == 51
                )
                {
                    // Only the types listed here lose a turn on each turn check, and an entry is
                    // removed once its turn reaches zero or below; for example turn 1 becomes 0
                    // and is removed.
                    resave_skills[i].turn -= 1;

                    if( resave_skills[i].turn <= 0 )
                    {
                        resave_skills.RemoveAt( i );
                    }
                }
            }

            return resave_skills;
        }

        /// <summary>
        /// スキル継続ターンを解除(毎回のラウンドチェック)
        /// </summary>
        /// <param name="resave_skills">The resave skills.</param>
        public static List<SkillData> RoundCourseSkill( List<SkillData> resave_skills )
        {
            if( resave_skills.Count <= 0 )
                return resave_skills;

            for( int i = resave_skills.Count - 1; i >= 0; i-- )
            {
                // This type list is the same as in TurnCourseSkill, so every entry is counted down
                // by exactly one of the two methods.
                if( resave_skills[i].type == 7 || resave_skills[i].type == 5 ||
                    resave_skills[i].type == 9 || resave_skills[i].type == 8 ||
                    resave_skills[i].type == 6 || resave_skills[i].type == 10 ||
                    resave_skills[i].type == 26 ||
                    resave_skills[i].type == 27 ||
                    resave_skills[i].type == 28 ||
                    resave_skills[i].type == 29 ||
                    resave_skills[i].type == 40 ||
                    resave_skills[i].type == 19 ||
                    resave_skills[i].type == 30 ||
                    resave_skills[i].type == 20 ||
                    resave_skills[i].type == 50 ||
                    resave_skills[i].type == 51
                )
                    continue;

                // Every type not in the list loses one turn per round; an entry that enters with
                // turn 0 drops to -1 and is removed on this pass.
                resave_skills[i].turn -= 1;

                if( resave_skills[i].turn <= 0 )
                {
                    resave_skills.RemoveAt( i );
                }
            }

            return resave_skills;
        }

        /// <summary>
        /// ねむり中に攻撃されたら解除
        /// </summary>
        /// <param name="resave_skills"></param>
        /// <returns></returns>
        public static List<SkillData> SleepAttackCure( List<SkillData> resave_skills, int RandomManage )
        {
            // Does nothing unless the list holds at least one Sleep entry.
            if( resave_skills.Count <= 0 || !IsResaveSkill( resave_skills, SkillType.Sleep ) )
                return resave_skills;

            // The caller supplies the roll; values below 25 wake the unit, so 24 removes sleep and
            // 25 keeps it.
            if( RandomManage < 25 )
            {

                // GetResaveSkills returns a separate list here because the list is not empty, so
                // removing from resave_skills does not disturb the loop.
                var sleeps = GetResaveSkills( resave_skills, SkillType.Sleep );

                while( sleeps.Count > 0 )
                {
                    // List.Remove takes out the first entry equal to the reference, so every
                    // stacked Sleep entry is removed one by one.
                    resave_skills.Remove( sleeps[0] );
                    sleeps.RemoveAt( 0 );
                }
            }

            return resave_skills;
        }

        /// <summary>
        /// リトライスキルを追加(バフや持続系)
        /// </summary>
        /// <param name="resave_skills">The resave skills.</param>
        /// <param name="skill">The skill.</param>
        public static List<SkillData> AddResaveSkill( List<SkillData> resave_skills, SkillData skill )
        {
            // Type 1 is ignored and the list is returned unchanged.
            if(skill.type == 1) // 使わない
            {

            }
            // プライオリティは攻撃回数に左右されない
            else if( skill.type == 35 && IsResaveSkill( resave_skills, (SkillType)skill.type ) )
            {
                // With an existing type 35 entry, the new one replaces it only if its value is
                // strictly greater; a lower or equal value is dropped, so at most one type 35
                // entry is kept.
                var tmp = resave_skills.Where( s => s.type == 35 ).First();
                if( tmp.value < skill.value )
                {
                    resave_skills.Remove( tmp );
                    resave_skills.Add( skill );
                }
            }
            // 回復スキルチェック
            else if( 11 <= skill.type && skill.type <= 18 )
            {
                // Maps cure type 11 to 18 onto the status type it clears: 11 clears 3, 12 clears
                // 4, up to 18 clearing 10; the cure itself is never stored.
                int cure_skill_type = skill.type - 11 + 3; // バフ～デバフの対象

                resave_skills.RemoveAll( s => s.type == cure_skill_type );

                if( skill.type == 11 ) // ポイズン系削除
                {
                    // The type 11 cure also removes types 4 and 48, so it clears all three poison
                    // types held in GetPoisonDamage.
                    resave_skills.RemoveAll( s => s.type == 4 || s.type == 48 ); // 最後は州回回体フラグ
                }
            }
            // True時だけ継続ターン追加
            else if( 19 <= skill.type && skill.type <= 23 )
            {
                // 消すスキルタイプ取得
                int delete_skill_type = skill.type - 19 + 26;

                // Types 19 to 23 pair with 26 to 30 (19 with 26, 23 with 30); if the paired type
                // is present, one of those entries is removed and the new skill is not stored, so
                // the two cancel.
                if( resave_skills.Exists( s => s.type == delete_skill_type ) )
                {
                    var tmps = resave_skills.Where( s => s.type == delete_skill_type ).ToList();
                    if( tmps.Count > 0 )
                    {
                        resave_skills.Remove( tmps[0] );
                    }
                }
                else if( resave_skills.Exists( s => s.type == skill.type ) )
                {
                    // With no paired entry but the same type present, the turns are merged and the
                    // skill is added through SkillCheckWithTurnUpdate.
                    resave_skills = SkillCheckWithTurnUpdate( resave_skills, skill );
                }
                else
                {
                    resave_skills.Add( skill );
                }
            }
            // True時だけ継続ターン追加
            else if( (26 <= skill.type && skill.type <= 30) || skill.type == 50 || skill.type == 51 )
            {
                // 消すスキルタイプ取得
                int delete_skill_type = skill.type - 26 + 19;

                // 50と51は消す対象なし
                if( skill.type == 50 ) delete_skill_type = -1;

                // Types 50 and 51 use -1 as the paired type, which the code uses to mean no
                // counterpart, so they only merge or get added.
                if( skill.type == 51 ) delete_skill_type = -1;

                // Types 26 to 30 pair back with 19 to 23 in the same way: 26 cancels one 19 entry
                // and is itself not stored.
                if( resave_skills.Exists( s => s.type == delete_skill_type ) )
                {
                    var tmps = resave_skills.Where( s => s.type == delete_skill_type ).ToList();
                    if( tmps.Count > 0 )
                    {
                        resave_skills.Remove( tmps[0] );
                    }
                }
                else if( resave_skills.Exists( s => s.type == skill.type ) )
                {
                    resave_skills = SkillCheckWithTurnUpdate( resave_skills, skill );
                }
                else
                {
                    resave_skills.Add( skill );
                }
            }
            // すでに持っていれば
            else if( resave_skills.Exists( s => s.type == skill.type ) )
            {
                // ターン数での比較
                resave_skills = SkillCheckWithTurnUpdate( resave_skills, skill );
            }
            else // 持っていなければ
            {
                // 州回回体追加時(毒・猛毒継続中は削除)
                if( skill.type == 48 &&
                    ( resave_skills.Exists( s => s.type == 3 ) ||
                      resave_skills.Exists( s => s.type == 4 ) ) )
                {
                    // 毒と猛毒を消してから命を削る
                    var tmps = resave_skills.Where( s => s.type == 3 ).ToList();

                    // Adding type 48 removes all type 3 and type 4 entries first, then stores the
                    // 48, so only one poison type remains.
                    while( tmps.Count > 0 )
                    {
                        resave_skills.Remove( tmps[0] );
                        tmps.RemoveAt( 0 );
                    }

                    tmps = resave_skills.Where( s => s.type == 4 ).ToList();

                    while( tmps.Count > 0 )
                    {
                        resave_skills.Remove( tmps[0] );
                        tmps.RemoveAt( 0 );
                    }

                    resave_skills.Add( skill );
                }
                // 猛毒追加時に毒があれば削除
                else if( skill.type == 4 && resave_skills.Exists( s=> s.type == 3 ) )
                {
                    // Adding type 4 removes all type 3 entries. This check comes before the type
                    // 48 check, so if both 3 and 48 are present, a new 4 still clears the 3s and
                    // is added.
                    var tmps = resave_skills.Where( s => s.type == 3 ).ToList();  
                    while( tmps.Count > 0 )
                    {
                        resave_skills.Remove( tmps[0] );
                        tmps.RemoveAt( 0 );
                    }

                    resave_skills.Add( skill );
                }
                // 毒で猛毒か州回回体がアリなら無視
                else if (skill.type == 3 && (resave_skills.Exists(s => s.type == 4) || resave_skills.Exists(s => s.type == 48)))
                {
                    // Type 3 is dropped when type 4 or 48 is already present, so the weaker poison
                    // cannot sit beside a stronger one.
                    return resave_skills;
                }
                // 猛毒で州回回体がアリなら無視
                else if( skill.type == 4 && resave_skills.Exists( s => s.type == 48 ) )
                {
                    // Type 4 is dropped while type 48 is present and no type 3 is.
                    return resave_skills;
                }
                else
                {
                    // Any other type that is not yet present is simply appended.
                    resave_skills.Add( skill );
                }
            }

            return resave_skills;
        }

        /// <summary>
        /// 確認して継続ターンを更新して追加
        /// </summary>
        /// <param name="resave_skills"></param>
        /// <param name="skill"></param>
        private static List<SkillData> SkillCheckWithTurnUpdate( List<SkillData> resave_skills, SkillData skill )
        {
            // Changes the passed skill's turn in place before adding it, so the caller's object
            // and the stored entry are the same object.
            int turn = skill.turn;
            bool hit = false;

            var buffskilltypelist = new List<SkillType>();
            GetBuffSkillTypeList(buffskilltypelist);

            //バフ系スキルが入る場合
            foreach( var s in buffskilltypelist )
            {
                if( skill.type == (int)s )
                {
                    // For a buff type, finds the longest remaining turn among the existing entries
                    // of that type and the new skill; for example existing 2 and 4 and a new 3
                    // gives 4.
                    for(int i = 0; i < resave_skills.Count; i++)
                    {
                        if( resave_skills[i].type == skill.type && resave_skills[i].turn > turn )
                            turn = resave_skills[i].turn;
                    }

                    // Every existing entry of that type is set to the shared longest turn, so
                    // stacked copies always expire on the same check.
                    for( int i = 0; i < resave_skills.Count; i++ )
                    {
                        if( resave_skills[i].type == skill.type )
                            resave_skills[i].turn = turn;
                    }

                    // The new skill is stored as an extra stacked entry with that turn, so the
                    // example leaves three entries at turn 4.
                    skill.turn = turn;
                    resave_skills.Add( skill );

                    hit = true;
                    break;
                }
            }

            if( !hit )
            {
                var debuffskilltypelist = new List<SkillType>();
                GetDeBuffSkillTypeList(debuffskilltypelist);

                //デバフ系スキルが入る場合
                foreach( var s in debuffskilltypelist )
                {
                    if( skill.type == (int)s )
                    {
                        // Debuff types get the same merge; any type in neither list reaches the
                        // final branch.
                        for( int i = 0; i < resave_skills.Count; i++ )
                        {
                            if( resave_skills[i].type == skill.type && resave_skills[i].turn > turn )
                                turn = resave_skills[i].turn;
                        }

                        for( int i = 0; i < resave_skills.Count; i++ )
                        {
                            if( resave_skills[i].type == skill.type )
                                resave_skills[i].turn = turn;
                        }

                        skill.turn = turn;
                        resave_skills.Add( skill );

                        hit = true;
                        break;
                    }
                }
            }

            // A type found in neither list is appended with its own turn, and existing entries are
            // left unchanged.
            if(!hit)
            {
                resave_skills.Add( skill );
            }

            return resave_skills;
        }

        /// <summary>
        /// 毒ダメージ値取得
        /// </summary>
        /// <param name="resave_skills"></param>
        /// <returns></returns>
        public static int GetPoisonDamage( List<SkillData> resave_skills )
        {
            if( resave_skills.Count <= 0 )
                return 0;

            // Types 3, 4 and 48 are held as poison, deadly_poison and evil_poison; only the
            // strongest one present deals damage, so there is no sum across types or stacks.
            var poison = resave_skills.Where( s => s.type == 3 ).ToList();
            var deadly_poison = resave_skills.Where( s => s.type == 4 ).ToList();
            var evil_poison = resave_skills.Where( s => s.type == 48 ).ToList();

            int damage = 0;

            if( evil_poison.Count > 0 )
            {
                LuaResult = new object[]{};
                // One script call returns three min/max pairs in order: indexes 0 and 1 for
                // poison, 2 and 3 for deadly, 4 and 5 for evil.
                LuaResult = Controller_.env.GetFunction( "GetPoisonDamage" ).Call();

                int evil_min = Convert.ToInt32( LuaResult[4] );
                int evil_max = Convert.ToInt32( LuaResult[5] );

                // The integer Random.Range excludes the maximum, so bounds 10 and 20 give a value
                // from 10 to 19.
                damage = UnityEngine.Random.Range( evil_min, evil_max );
            }
            else if( deadly_poison.Count > 0 )
            {
                LuaResult = new object[]{};
                LuaResult = Controller_.env.GetFunction( "GetPoisonDamage" ).Call();

                int deadly_min = Convert.ToInt32( LuaResult[2] );
                int deadly_max = Convert.ToInt32( LuaResult[3] );

                damage = UnityEngine.Random.Range( deadly_min, deadly_max );
            }
            else if( poison.Count > 0 )
            {
                LuaResult = new object[]{};
                LuaResult = Controller_.env.GetFunction( "GetPoisonDamage" ).Call();

                int poison_min = Convert.ToInt32( LuaResult[0] );
                int poison_max = Convert.ToInt32( LuaResult[1] );

                damage = UnityEngine.Random.Range( poison_min, poison_max );
            }

            return damage;
        }

        /// <summary>
        /// プライオリティを取得する
        /// </summary>
        /// <param name="skill">The skill.</param>
        /// <returns></returns>
        public static int GetPriority( SkillData skill )
        {
            // Type 35 gets 0, type 41 gets 2, and every other type gets 1.
            int priority = 1;

            if( skill.type == 35 )
            {
                priority = 0;
            }
            else if( skill.type == 41 )
            {
                priority = 2;
            }
            else
            {
                priority = 1;
            }

            return priority;
        }

        /// <summary>
        /// バフ値を取得
        /// </summary>
        /// <param name="resave_skills"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static int GetBuffValue( List<SkillData> resave_skills, SkillType type )
        {
            // Unlike the other list helpers, this one also accepts a null list and returns 0 for
            // it.
            if( resave_skills == null || resave_skills.Count <= 0 )
                return 0;

            int stack = GetResaveSkills( resave_skills, type ).Count;
            // Stacks are capped at two, so three entries of a buff type ask the script for the
            // value of two stacks, and zero stacks returns 0 without a script call.
            stack = Mathf.Clamp( stack, 0, 2 );

            int value = 0;

            if( stack <= 0 )
                return value;

            LuaResult = new object[]{};
            // The script function GetBuffValue receives the type number and the capped stack count
            // and returns the value as its first result.
            LuaResult = Controller_.env.GetFunction( "GetBuffValue" ).Call( (int)type, stack );
            value = System.Convert.ToInt32( LuaResult[0] );
            return value;
        }
    }
}

/*
 * Sends the token-based battle/end and makes sure each reply token is acted on only once.
 * GetRequestData sends token, bigArcanaBattleId and type, and adds pv2 only when one of its fields
 * is in use. OnComplete stores the reply under its token in the static tokenBuff through saveData.
 * It handles the reply only while is_exec slot 0 for that token is unset, then sets that slot.
 * Handling copies new members, classmate damage, presents, major and friend-major result figures,
 * the win state and the battle result list into AppGameData.temporary. tokenBuff is shared by
 * every instance and is emptied only by init.
 */
using System;
using System.Collections.Generic;
using LitJson;
using Academy;
using Academy.GameData;
using Academy.ArcanaBattle;
using Academy.Common;

namespace API
{
    public class BattleEndAPIv2 : APIBase<BattleEndRequestV2, BattleTurn>
    {
        public float RequestWaitTime;
        public const string RequestPoint = "battle/end";
        public BattleTurn ResumeBuffer = null;
        /// <summary>
        /// One entry per token, shared by all instances and by the static helpers below.
        /// </summary>
        public static List<BattleTokenBuffer> tokenBuff = new List<BattleTokenBuffer>();

        public BattleEndAPIv2(UnityEngine.MonoBehaviour in_mono)
            : base(in_mono)
        {
            RequestWaitTime = 2; // デフォのラグで帰ってくる
            SetAPIPath(RequestPoint);
            error = OnError;
            complete = OnComplete;
        }

        protected override byte[] GetRequestData()
        {
            AES(delegate(JsonData p)
            {
                JsonData j_req = new JsonData();
                j_req.SetJsonType(JsonType.Object);

                // An empty token, a non-positive bigArcanaBattleId and a negative type are left
                // out of the body. The request's endFlag and skillItemData are not written here.
                if (!string.IsNullOrEmpty(post_data.token))
                {
                    j_req["token"] = post_data.token;
                }
                if (0 < post_data.bigArcanaBattleId)
                {
                    j_req["bigArcanaBattleId"] = post_data.bigArcanaBattleId;
                }
                if (0 <= post_data.type)
                {
                    j_req["type"] = post_data.type;
                }

                // isAnyPv decides whether pv2 is sent. With BattleEndRequestV2pv2 defaults
                // (useProphecy 0, playerSkillId 1, empty lists, helpArcanaDeckPos -1),
                // playerSkillId alone makes it true. rejectHelp is never checked.
                bool isAnyPv = false;
                if (post_data.pv2 != null)
                {
                    if (post_data.pv2.useProphecy > 0)
                    {
                        isAnyPv = true;
                    }
                    if (post_data.pv2.playerSkillId > 0)
                    {
                        isAnyPv = true;
                    }
                    if (post_data.pv2.playerSkillTargertArcanaIds != null && post_data.pv2.playerSkillTargertArcanaIds.Count > 0)
                    {
                        isAnyPv = true;
                    }
                    if (post_data.pv2.useDeathblowArcanaIds != null && post_data.pv2.useDeathblowArcanaIds.Count > 0)
                    {
                        isAnyPv = true;
                    }
                    if (post_data.pv2.helpArcanaDeckPos >= 0)
                    {
                        isAnyPv = true;
                    }

                    if (isAnyPv)
                    {
                        // Serialised and parsed back so the pv2 object can be embedded as
                        // JsonData.
                        string skill_item_json_data = JsonControl.ToJson(post_data.pv2);
                        j_req["pv2"] = JsonMapper.ToObject(skill_item_json_data);
                    }
                }
                p["data"].SetJsonType(JsonType.Object);
                p["data"] = j_req;
            });

            return form.data;
        }

        protected override void OnError(ErrorData in_error_data)
        {
            UnityEngine.Debug.Log("BattleEndAPIv2 Response code:" + in_error_data.code);
            base.OnError(in_error_data);
        }

        protected override void OnComplete(byte[] in_response)
        {
            base.OnComplete(in_response);

            // インデックス取る
            string token = data.token;
            saveData(token, data, send_time);

            // Slot 0 records that a battle/end reply for this token was handled. A second reply
            // with the same token skips everything below, and saveData keeps the first reply's
            // data.
            if (is_exec(token, 0))
            {
                BattleTokenBuffer buff = getData(token);
                buff.is_exec[0] = true;

                UnityEngine.Debug.Log("battle/end =====> error_code: " + data.code.ToString());

                if (0 == data.code)
                {
                    if (null != data.newmember)
                    {
                        AppGameData.temporary.arcana_battle_container.battle_environment.new_members = data.newmember;
                    }
                    // Classmate name and damage are stored only as a pair: a non-empty name with
                    // positive damage.
                    if (!string.IsNullOrEmpty(data.classmate) && 0 < data.classmateDamage)
                    {
                        AppGameData.temporary.arcana_battle_container.battle_environment.classmate_name = data.classmate;
                        AppGameData.temporary.arcana_battle_container.battle_environment.classmate_damage = data.classmateDamage;
                    }
                }


                if (null != data)
                {
                    ArcanaBattleContainer container = AppGameData.temporary.arcana_battle_container;

                    // A null container list takes the reply's list, which may itself be null.
                    // Unlike BattleEndAPI, an existing empty list is appended to, not replaced.
                    if (null == container.event_present_list)
                    {
                        container.event_present_list = data.presentList;
                    }
                    else if (null != data.presentList)
                    {
                        foreach (SpecialBonusReward reward in data.presentList)
                        {
                            container.event_present_list.Add(reward);
                        }
                    }
                }

                if (0 == data.code)
                {
                    // The cast requires the current scene controller to be an
                    // ArcanaBattleController; otherwise it throws InvalidCastException.
                    ArcanaBattleController controller = (ArcanaBattleController)GameSystem.scene_controller;
                    // The is_get_result guard means only the first reply carrying giveaway fills
                    // the result screens. Later replies leave them as they are.
                    if (null != data.giveaway && !AppGameData.temporary.arcana_battle_container.battle_environment.is_get_result)
                    {
                        AppGameData.temporary.arcana_battle_container.battle_environment.is_get_result = true;

                        if (null != controller.major_result)
                        {
                            controller.major_result.result_data.total_damage = (int)data.giveaway.totalDamage;
                            controller.major_result.result_data.discovery = (int)data.giveaway.discoveryPoint;
                            controller.major_result.result_data.subjugation = (int)data.giveaway.subjugationPoint;
                            controller.major_result.result_data.time_bonus = data.timeBonus;

                            controller.major_result.result_data.personal_point = data.personalPoint;
                            controller.major_result.result_data.personal_point_total = data.personalPointTotal;
                            controller.major_result.result_data.class_point = data.classPoint;
                            controller.major_result.result_data.class_point_total = data.classPointTotal;
                            controller.major_result.result_data.activebattle_bonus = (int)data.giveaway.activebattleBonus;
                        }


                        if (null != controller.friendmajor_result)
                        {
                            controller.friendmajor_result.result_data.totalMyDamage = data.totalMyDamage;
                            controller.friendmajor_result.result_data.totalOtherDamage = data.totalOtherDamage;
                            controller.friendmajor_result.result_data.totalAllDamage = data.totalAllDamage;

                            // The last-attack bonus is shown exactly when the reply's winFlag is
                            // 1.
                            controller.friendmajor_result.result_data.isLastAttackBonus = (1 == data.winFlag);
                        }


                        // A win is either enemy HP at or below 0 or winFlag 1. classmate_damage is
                        // then raised to at least the enemy's GetTempHp; for example, damage 300
                        // with temp HP 500 becomes 500.
                        if (0 >= data.arcana.hp || 1 == data.winFlag )
                        {
                            AppGameData.temporary.arcana_battle_container.battle_environment.is_win = true;
                            if( AppGameData.temporary.arcana_battle_container.battle_environment.classmate_damage < AppGameData.temporary.arcana_battle_container.arcana_params[ArcanaBattleContainer.EnemyIndex].GetTempHp())
                            {
                                AppGameData.temporary.arcana_battle_container.battle_environment.classmate_damage = AppGameData.temporary.arcana_battle_container.arcana_params[ArcanaBattleContainer.EnemyIndex].GetTempHp();
                            }
                        }
                        


                    }
                    if (null != data.battleResult && 0 < data.battleResult.Count)
                    {
                        // The container's list reference is swapped for the reply's list. Clearing
                        // first also empties the old list object for anyone still holding it. A
                        // null or empty battleResult keeps the previous list.
                        AppGameData.temporary.arcana_battle_container.battle_environment.battle_end_data_list_.Clear();
                        AppGameData.temporary.arcana_battle_container.battle_environment.battle_end_data_list_ = data.battleResult;
                    }
                }
            }
        }

        // 初期化
        public static void init()
        {
            // Drops every stored token entry, so previously handled tokens will be processed
            // again.
            tokenBuff.Clear();
        }

        // データを保存
        public static bool saveData(string token, BattleTurn data, DateTime time)
        {
            // 登録があるか判定
            BattleTokenBuffer buff = getData(token);


            // まだ登録がない
            if ( null == buff )
            {
                // send_time is stored as seconds since the Unix epoch in UTC; a time one minute
                // after the epoch gives 60.0.
                DateTime unixEpochDateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                BattleTokenBuffer buff1 = new BattleTokenBuffer();
                buff1.token = token;
                buff1.data = data;
                buff1.send_time = (time.ToUniversalTime() - unixEpochDateTime).TotalSeconds;
                buff1.is_exec[0] = false;
                buff1.is_exec[1] = false;
                tokenBuff.Add(buff1);
                // Returns true only when the token was new. An existing entry keeps its original
                // data and flags.
                return true;
            }

            return false;
        }

        // tokenからデータを検索する
        public static BattleTokenBuffer getData(string token)
        {
            // Linear search that matches on the stored reply's token, not on buff.token, and skips
            // entries whose data is null. A null token matches an entry whose reply token is null.
            foreach (BattleTokenBuffer buff in tokenBuff)
            {
                if (null == buff.data)
                {
                    continue;
                }
                if (null == buff.data.token)
                {
                    if (buff.data.token == token)
                    {
                        return buff;
                    }
                }
                else if (buff.data.token.Equals(token))
                {
                    return buff;
                }
            }

            return null;
        }

        // tokenからインデックスを検索する
        private static int getIndex(string token)
        {
            // Uses the same matching as getData but returns the entry's position, or -1 when no
            // entry matches.
            for (int i = 0; i < tokenBuff.Count; i++)
            {
                BattleTokenBuffer buff = tokenBuff[i];
                if (null == buff.data)
                {
                    continue;
                }
                if (null == buff.data.token)
                {
                    if (buff.data.token == token)
                    {
                        return i;
                    }
                }
                else if (buff.data.token.Equals(token))
                {
                    return i;
                }
            }

            return -1;
        }

        public static bool is_exec(string token, int index)
        {
            // An entry for the token must already exist, since buff is dereferenced. The result is
            // true while the given slot is still unset: index 0 for battle/end, 1 for
            // battle/resume.
            BattleTokenBuffer buff = getData(token);

            bool is_valid = true;
            if (buff.is_exec[index])
            {
                is_valid = false;
            }

            return is_valid;
        }
    }
}

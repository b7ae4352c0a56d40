/*
 * Builds the battle start request and turns a successful reply into the battle state held in
 * AppGameData.temporary.arcana_battle_container. GetRequestData writes only the BattleStartPost
 * fields that pass their "is set" checks, and the base class then calls OnError or OnComplete. On
 * code 0, OnComplete stores the week id and calls OnAPICompleteBattleSetting. That method replaces
 * the battle container with a new one, keeping quest, friend and tarot data from the old one where
 * needed. It then fills in enemy stats, HP, action odds, big arcana barrier data and skill items.
 * On error code -1 with predictId -1, a popup offers a retry; its coroutine waits, checks the
 * connection and shows the popup again while offline.
 */
using Academy;
using Academy.GameData;

namespace API
{
    public class BattleStartAPI : APIBase<BattleStartPost, BattleStartData>
    {
        public const string RequestPoint = "battle/start";
        /// <summary>
        /// Seconds RetryProc waits before it checks the connection; the constructor sets it to 1.
        /// </summary>
        public float RequestWaitTime;
        public BattleStartData re_BattleStartData;
        public int RetryCnt;
        /// <summary>
        /// Set to true when OnError shows the retry popup, and set back to false by RetryProc once
        /// a connection is found.
        /// </summary>
        public bool ReTryFlg;
        /// <summary>
        /// When true, OnError shows no retry popup for error code -1.
        /// </summary>
        public bool NonErrorPop;

        /// <summary>
        /// Points the base class's error and complete callbacks at the overrides below, so replies
        /// reach them.
        /// </summary>
        public BattleStartAPI(UnityEngine.MonoBehaviour in_mono) : base(in_mono)
        {
            this.RequestWaitTime = 1f;
            this.RetryCnt = 9999;
            this.SetAPIPath("battle/start");
            this.error = new APIBase<BattleStartPost, BattleStartData>.Error(this.OnError);
            this.complete = new APIBase<BattleStartPost, BattleStartData>.Complete(this.OnComplete);
        }

        /// <summary>
        /// Each field goes into the JSON only when it passes its own check, so -1 keeps it out, and
        /// for the "&gt; 0" checks so does 0. BattleStartPost fields with no initializer default to
        /// 0, so predictId, storyId and battleId pass their "&gt;= 0" checks and are sent as 0
        /// unless the caller sets them negative.
        /// </summary>
        protected override byte[] GetRequestData()
        {
            this.AES((p) =>
            {
                var jd = new LitJson.JsonData();
                jd.SetJsonType(LitJson.JsonType.Object);
                if (post_data.predictId >= 0)
                {
                    jd["predictId"] = post_data.predictId;
                }
                if (post_data.is_tutorial)
                {
                    jd["is_tutorial"] = true;
                }
                if (post_data.storyId >= 0)
                {
                    jd["storyId"] = post_data.storyId;
                }
                if (post_data.arcanaId > 0)
                {
                    jd["arcanaId"] = post_data.arcanaId;
                }
                if (post_data.storyBattleCounter > 0)
                {
                    jd["storyBattleCounter"] = post_data.storyBattleCounter;
                }
                if (post_data.battleId >= 0)
                {
                    jd["battleId"] = post_data.battleId;
                }
                if (post_data.escape >= 1)
                {
                    jd["escape"] = post_data.escape;
                }
                if (post_data.savedBattleId > 0)
                {
                    jd["savedBattleId"] = post_data.savedBattleId;
                }
                if (post_data.bigArcanaFindFlag > 0)
                {
                    jd["bigArcanaFindFlag"] = post_data.bigArcanaFindFlag;
                }
                if (post_data.bigArcanaResetFlag > 0)
                {
                    jd["bigArcanaResetFlag"] = post_data.bigArcanaResetFlag;
                }
                if (post_data.bigArcanaId > 0)
                {
                    jd["bigArcanaId"] = post_data.bigArcanaId;
                }
                if (post_data.bigArcanaEscapeFlag > 0)
                {
                    jd["bigArcanaEscapeFlag"] = post_data.bigArcanaEscapeFlag;
                }
                if (post_data.bigArcanaBattleId > 0)
                {
                    jd["bigArcanaBattleId"] = post_data.bigArcanaBattleId;
                }
                // stage_cnt is written only together with a positive stage_id, so a stage count is
                // never sent on its own.
                if (post_data.stage_id > 0)
                {
                    jd["stage_id"] = post_data.stage_id;
                    jd["stage_cnt"] = post_data.stage_cnt;
                }
                if (post_data.useType > 0)
                {
                    jd["useType"] = post_data.useType;
                }

                if (post_data.isTarot > 0)
                {
                    jd["isTarot"] = post_data.isTarot;
                }
                // These friend fields default to -1, so 0 is sent as a real value and only -1
                // leaves them out.
                if (post_data.friendBigArcanaHeld >= 0)
                {
                    jd["friendBigArcanaHeld"] = post_data.friendBigArcanaHeld;
                }
                if (post_data.allowHelpFlag >= 0)
                {
                    jd["allowHelpFlag"] = post_data.allowHelpFlag;
                }
                if (post_data.friendBigArcanaJoin >= 0)
                {
                    jd["friendBigArcanaJoin"] = post_data.friendBigArcanaJoin;
                }
                // Sent whenever it is not null, including when it is an empty string.
                if (post_data.organizerFriendId != null)
                {
                    jd["organizerFriendId"] = post_data.organizerFriendId;
                }
                p["data"] = jd;
            });

            return form.data;
        }

        /// <summary>
        /// Runs the base handler first. It then copies the code from the error_data field, not from
        /// the parameter, into arcana_manager.error_code.
        /// </summary>
        protected override void OnError(ErrorData in_error_data)
        {
            base.OnError(in_error_data);

            GameSystem.arcana_manager.error_code = error_data.code;

            if (null != post_data)
            {
                // The retry popup appears only when predictId is exactly -1 and the error code is
                // -1; with any other predictId, or with NonErrorPop set, no popup is shown.
                if (-1 == post_data.predictId)
                {
                    if (in_error_data.code == -1 && !NonErrorPop)
                    {
                        ReTryFlg = true;
                        // PushErrorRetry is the popup's button callback, so pressing the button
                        // starts RetryProc.
                        ErrorCodeList.ErrorCodePopup(-1, 100, null, new Academy.UI.ButtonTemplate.DelegateFlag(PushErrorRetry), 100);
                    }
                }
            }
        }

        /// <summary>
        /// The coroutine runs on GameSystem.instance, not on this object; ErrCode is passed through
        /// to RetryProc.
        /// </summary>
        private void PushErrorRetry(int ErrCode)
        {
            GameSystem.instance.StartCoroutine(this.RetryProc(ErrCode));
        }

        /**
         * リトライ
         */
        private System.Collections.IEnumerator RetryProc(int ErrCode)
        {
            // Waits RequestWaitTime seconds (1 by default) before it checks the network.
            yield return new UnityEngine.WaitForSeconds(RequestWaitTime);
            // This flag is set before the check and cleared only on the connected path, so it
            // stays true across repeated popups while the network is down.
            GameSystem.instance.is_ResumePauseThru = true;
            if (false == Utility.IsNetworkConnecting())
            {
                // Still offline: the same popup returns with the same callback, so the
                // wait-and-check cycle repeats until a connection is found.
                ErrorCodeList.ErrorCodePopup(-1, 100, null, new Academy.UI.ButtonTemplate.DelegateFlag(PushErrorRetry), 100);
            }
            else
            {
                // Connected: only the code -2 from this local record is copied into data.code.
                // ReTryFlg and is_ResumePauseThru are then cleared.
                var dummy_error_data = new ErrorData()
                {
                    code = -2,
                    messages = new string[] { "retry NG code -2." },
                };

                data.code = dummy_error_data.code;
                ReTryFlg = false;
                GameSystem.instance.is_ResumePauseThru = false;
            }

            yield break;
        }

        /// <summary>
        /// Records the reply code in arcana_manager.error_code, then branches. Code 30014 only
        /// clears the enemy loading flag, code 0 applies the battle settings, and other codes do
        /// neither. The present-list handling below runs for any code as long as data is set.
        /// </summary>
        protected override void OnComplete(byte[] in_response)
        {
            base.OnComplete(in_response);

            GameSystem.arcana_manager.error_code = data.code;

            if (30014 == data.code)
            {
                // 初期化は絶対にしなくては行けない
                GameSystem.arcana_manager.is_enemy_data_loading = false;
            }
            else if (0 == data.code)
            {
                // The week id is stored before OnAPICompleteBattleSetting rebuilds the battle
                // container.
                AppGameData.SetWeekId(data.weekId);
                OnAPICompleteBattleSetting(data, post_data);
            }

            if (null != data)
            {
                // On code 0 this reads the container that OnAPICompleteBattleSetting has just
                // created, so battle_type is the new environment's type. For other codes it is the
                // container already in place.
                var battle_container = AppGameData.temporary.arcana_battle_container;
                // Only battles of type 2 collect presents. When a list already exists, new
                // presents are appended to it instead of replacing it.
                if (battle_container.battle_environment.battle_type == 2)
                {
                    // event_present_listが設定されていなければ、API返却値を格納.
                    if(battle_container.event_present_list == null)
                    {
                        // The response's own List is stored, so later Add calls also change
                        // data.presentList.
                        battle_container.event_present_list = data.presentList;
                    }
                    else if(data.presentList != null)
                    {
                        foreach (var bonus in data.presentList)
                        {
                            battle_container.event_present_list.Add(bonus);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Static, so any caller holding a BattleStartData can apply it. Order: update pp, save
        /// values from the old container, build a new container and environment, decide battle_mode
        /// and battle_type, then fill enemy, big arcana and skill item data. data is read without a
        /// null check, while every use of post_data checks for null.
        /// </summary>
        public static void OnAPICompleteBattleSetting(BattleStartData data, BattleStartPost post_data)
        {
            if (null != data.user_info)
            {
                GameSystem.user.parameter.pp = data.user_info.pp;

                GameSystem.user.parameter.one_pp_recovery_time_ = data.user_info.onePpRecoveryTime;
                GameSystem.user.parameter.max_pp = data.user_info.maxPp;
                // When pp is at or above max_pp, pp_recovery_time_ keeps its previous value.
                if (GameSystem.user.parameter.pp < GameSystem.user.parameter.max_pp)
                {
                    if (data.user_info.ppRecoveryTime > 0)
                    {
                        GameSystem.user.parameter.pp_recovery_time_ = data.user_info.ppRecoveryTime;
                    }
                    else
                    {
                        // Without a server time, full recovery is estimated locally as missing
                        // points times seconds per point, minus one, added to now. Example: max_pp
                        // 100, pp 95 and onePpRecoveryTime 180 give 5 × 180 − 1 = 899 seconds from
                        // now, converted by TimeUtility.FromDateTime.
                        int time = (GameSystem.user.parameter.max_pp - GameSystem.user.parameter.pp) * data.user_info.onePpRecoveryTime;
                        time -= 1;
                        System.DateTime dt = System.DateTime.Now;
                        dt = dt.AddSeconds(time);
                        GameSystem.user.parameter.pp_recovery_time_ = (int)Academy.Common.TimeUtility.FromDateTime(dt);
                    }
                }

                // ヘッダー情報更新
                GameSystem.header.ApiPpDataSet(GameSystem.user.parameter.pp, GameSystem.user.parameter.pp_recovery_time_, GameSystem.user.parameter.one_pp_recovery_time_);
            }

            // The old container is replaced a few lines below, so every value that must survive
            // (return point, quest data, friend and support data, boss movie flag, tarot members)
            // is read out first.
            int return_point = AppGameData.temporary.arcana_battle_container.battle_environment.return_point;

            // クエストの時だけは別情報を保持しなければいけない
            var quest_members = AppGameData.temporary.arcana_battle_container.battle_environment.quest_members;
            var quest_info = AppGameData.temporary.arcana_battle_container.battle_environment.quest_info;
            var quest_takeover = AppGameData.temporary.arcana_battle_container.battle_environment.quest_takeover;
            var friend_data = AppGameData.temporary.arcana_battle_container.friend_data;
            var is_questSupport = AppGameData.temporary.arcana_battle_container.battle_environment.is_questSupport;
            var support_index = AppGameData.temporary.arcana_battle_container.battle_environment.support_index;
            var is_BossAppeardMovie = AppGameData.temporary.arcana_battle_container.battle_environment.is_BossAppeardMovie;
            Academy.Arcana.BattleArcanaData battle_support = AppGameData.temporary.arcana_battle_container.battle_support;
            var tarot_members = AppGameData.temporary.arcana_battle_container.battle_environment.tarot_members;

            // The new container gets is_none_resume. Any field not written below keeps the default
            // of ArcanaBattleContainer or BattleEnvironment.
            AppGameData.temporary.arcana_battle_container = new ArcanaBattleContainer();
            AppGameData.temporary.arcana_battle_container.is_none_resume = true;
            ArcanaBattleContainer.BattleEnvironment battle_environment = new ArcanaBattleContainer.BattleEnvironment();

            // Only return points 1, 2, 3, 8 and 9 are carried over; any other value leaves the new
            // environment's default. Return point 2 also marks the battle as saved.
            switch (return_point)
            {
                case 1:
                case 2:
                case 3:
                case 8:
                case 9:
                    battle_environment.return_point = return_point;
                    break;
            }

            if (return_point == 2)
            {
                battle_environment.saved = true;
            }

            // Story ids of 100000 and above set battle_mode 2; the quest check below can still
            // change it to 1.
            if (post_data != null &&
                100000 <= post_data.storyId)
            {
                battle_environment.battle_mode = 2;
            }

            // Quest branch, taken only when stage_id is 0 or more and cnt_max is not 1. It sets
            // mode 1 and records the current stage. When cnt_now reaches cnt_max, it turns on the
            // roulette and the boss movie: cnt_max 3 with stage_cnt 3 sets both, stage_cnt 2
            // leaves them off. If this branch is skipped, the saved quest, friend and support
            // values are not copied to the new container.
            if (post_data != null &&
                0 <= post_data.stage_id)
            {
                if (quest_info.cnt_max != 1)
                {
                    battle_environment.battle_mode = 1;

                    quest_info.cnt_now = post_data.stage_cnt;
                    quest_info.is_roulette = false;
                    if (quest_info.cnt_max <= quest_info.cnt_now)
                    {
                        // The condition repeats the enclosing if, so inside this block is_roulette
                        // is always set to true.
                        quest_info.is_roulette = quest_info.cnt_max <= (quest_info.cnt_now) ? true : false;
                        is_BossAppeardMovie = true;
                    }

                    battle_environment.quest_info = quest_info;
                    battle_environment.quest_members = quest_members;
                    battle_environment.quest_takeover = quest_takeover;
                    battle_environment.is_questSupport = is_questSupport;
                    battle_environment.support_index = support_index;
                    AppGameData.temporary.arcana_battle_container.friend_data = friend_data;
                    AppGameData.temporary.arcana_battle_container.battle_support = battle_support;
                }
            }

            // Either the value saved from the old container or true from the quest branch.
            battle_environment.is_BossAppeardMovie = is_BossAppeardMovie;

            // Skill ids are appended in the order of the response.
            if (data.playerSkills != null)
            {
                int i = 0;
                for (i = 0; i < data.playerSkills.Count; i++)
                {
                    battle_environment.player_skills.Add(data.playerSkills[i].skillId);
                }
            }

            // Everything up to the end of this block needs the enemy arcana. Without it, the
            // environment built above is never assigned to the new container.
            if (null != data.arcana)
            {
                battle_environment.capture = data.arcana.captureRate;
                battle_environment.reverse = data.arcana.upsideDownFlag == 1;
                battle_environment.resave_battle_num = data.isOverSavedBattleMaxNum;
                battle_environment.battle_id = data.arcana.id;
                if (post_data != null)
                {
                    battle_environment.prophecy_id = post_data.predictId;
                }
                battle_environment.message = data.message;

                // Any storyId of 0 or more, including the default 0, gives type 4; otherwise the
                // arcana's own type is used. Later checks may still override it.
                if (post_data != null)
                {
                    if (post_data.storyId >= 0)
                    {
                        battle_environment.battle_type = 4;
                    }
                    else
                    {
                        battle_environment.battle_type = data.arcana.type;
                    }
                }
                else
                {
                    battle_environment.battle_type = data.arcana.type;
                }
                int arcana_id = (int)data.arcana.arcanaId;

                // A protection arcana whose type is not 2 becomes type 6. If battle_mode is not 0
                // it becomes type 1 with is_godChallenge instead; for example, storyId 100005 sets
                // mode 2, so a protection arcana there gets type 1.
                if (data.arcana.type != 2)
                {
                    if (GameSystem.arcana_manager.IsProtectionArcana(arcana_id))
                    {
                        battle_environment.battle_type = 6;
                        if (battle_environment.battle_mode != 0)
                        {
                            battle_environment.battle_type = 1;
                            battle_environment.is_godChallenge = true;
                        }
                    }
                }
                // An isTarot of 1 overrides every earlier type choice with 7; the tarot members
                // come from the old container.
                if (null != post_data && 1 == post_data.isTarot)
                {
                    battle_environment.battle_type = 7;
                    battle_environment.tarot_members = tarot_members;
                    battle_environment.tarot_select = true;
                }

                // These read the values just updated from user_info, or the earlier values if
                // user_info was null.
                battle_environment.pp_recovery_time = GameSystem.user.parameter.pp_recovery_time_;
                battle_environment.one_pp_recovery_time = GameSystem.user.parameter.one_pp_recovery_time_;

                AppGameData.temporary.arcana_battle_container.battle_environment = battle_environment;

                // The enemy record from arcana_manager is overwritten with the server's stats. Its
                // hp starts as maxHp and changes only for type 2 below.
                Academy.Arcana.BattleArcanaData enemy_arcana_data = GameSystem.arcana_manager.GetEnemyArcanaData(arcana_id);
                enemy_arcana_data.hp = (int)data.arcana.maxHp;
                enemy_arcana_data.pow = (int)data.arcana.pow;
                enemy_arcana_data.def = (int)data.arcana.def;
                enemy_arcana_data.beauty = (int)data.arcana.beauty;
                enemy_arcana_data.agi = (int)data.arcana.speed;
                enemy_arcana_data.eval_point = (int)data.arcana.totalEval;
                AppGameData.temporary.arcana_battle_container.battle_environment.enemy_evol = (int)data.arcana.totalEval;

                // Divided by 1000f, so a stored 1500 becomes 1.5.
                AppGameData.temporary.arcana_battle_container.battle_environment.major_attack_wait = enemy_arcana_data.major_attack_wait / 1000f;
                // Net effect of the two checks: enemy_max_hp is always maxHp, and enemy_hp is hp
                // when 0 < hp ≤ maxHp, otherwise maxHp. With maxHp 500: hp 300 gives 300/500, hp 0
                // gives 500/500, hp 700 gives 500/500.
                if (data.arcana.hp > 0)
                {
                    AppGameData.temporary.arcana_battle_container.battle_environment.enemy_hp = (int)data.arcana.hp;
                }
                else
                {
                    AppGameData.temporary.arcana_battle_container.battle_environment.enemy_hp = (int)data.arcana.maxHp;
                    AppGameData.temporary.arcana_battle_container.battle_environment.enemy_max_hp = (int)data.arcana.maxHp;
                }

                if (data.arcana.hp > data.arcana.maxHp)
                { // HP最大値超過時
                    AppGameData.temporary.arcana_battle_container.battle_environment.enemy_max_hp = (int)data.arcana.maxHp;
                    AppGameData.temporary.arcana_battle_container.battle_environment.enemy_hp = (int)data.arcana.maxHp;
                }
                else
                {
                    AppGameData.temporary.arcana_battle_container.battle_environment.enemy_max_hp = (int)data.arcana.maxHp;
                }

                if (battle_environment.battle_type == 2)
                {
                    // For type 2 the enemy record takes the current hp as clamped above, not maxHp.
                    enemy_arcana_data.hp = battle_environment.enemy_hp;
                    AppGameData.temporary.arcana_battle_container.BigArcanaCurrentTime = data.currentTime;
                    AppGameData.temporary.arcana_battle_container.BigArcanaEndTime = data.appearTimeEndUNIXTime;
                }

                // 敵アルカナの最大行動数と確率の計算
                int max_action_count = 0;
                int min_action_count = 0;
                int max_action_probability = 0;
                // actionCount is "N" or "N.F", and N becomes min_action_count. With a fraction,
                // max_action_count is N + 1 and F becomes max_action_probability; without one,
                // both counts are N and the probability is 100. int.Parse throws if either part is
                // not a number.
                string[] apiActCnt = data.arcana.actionCount.Split('.');
                min_action_count = int.Parse(apiActCnt[0]);
                if (apiActCnt.Length > 1)
                {
                    bool zero = true;
                    int zeroCount = 0;
                    // Leading zeros are removed and counted, but the loop stops while one
                    // character is left, so "0" stays "0" and gives probability 0.
                    do
                    {
                        zero = apiActCnt[1].Length > 1 && apiActCnt[1][0] == '0';
                        // 先頭の0ならその文字列を削除して
                        if (zero)
                        {
                            apiActCnt[1] = apiActCnt[1].Substring(1);
                            zeroCount++;
                        }
                        // 文字列が0以外で始まっていたらループを抜ける。
                    }
                    while (zero);

                    // The first loop divides by 10 until the value is below 1, then each removed
                    // zero adds one more division. "2.5" gives 5 → 0.5 → 50 with counts 2 and 3,
                    // and "2.50" gives 50 → 5 → 0.5 → 50. "2.05" drops one zero, then 5 → 0.5 →
                    // 0.05.
                    float tmp = int.Parse(apiActCnt[1]);
                    for (; 1 <= tmp; tmp /= 10) ;
                    for (; 0 < zeroCount; zeroCount--)
                    {
                        tmp /= 10;
                    }

                    // tmp is a float and the int cast truncates, so the percentage is rounded
                    // down.
                    max_action_probability = (int)(tmp * 100);
                    max_action_count = min_action_count + 1;
                }
                else
                {
                    max_action_probability = 100;
                    max_action_count = min_action_count;
                }

                enemy_arcana_data.min_action_count = min_action_count;
                enemy_arcana_data.max_action_count = max_action_count;
                enemy_arcana_data.max_action_probability = max_action_probability;
                AppGameData.temporary.arcana_battle_container.SetEnemyArcana(enemy_arcana_data);
                // The loading flag is cleared here on success, as OnComplete does for code 30014.
                GameSystem.arcana_manager.is_enemy_data_loading = false;
                // The response's skills replace skill_data only when there are exactly seven;
                // otherwise skill_data keeps what GetEnemyArcanaData returned.
                if (data.arcana.skills.Count == 7)
                {
                    enemy_arcana_data.skill_data = data.arcana.skills;
                }

                // 大アルカナ用の情報を入れ込む
                if (2 == battle_environment.battle_type)
                {
                    // SetOpenedMajorInfo gets false when battle_friendMajorBattle is 0 and true
                    // otherwise.
                    if (AppGameData.temporary.battle_friendMajorBattle == 0)
                    {
                        GameSystem.instance.major_arcana_arert.SetOpenedMajorInfo(false);
                    }
                    else
                    {
                        GameSystem.instance.major_arcana_arert.SetOpenedMajorInfo(true);
                    }
                    // The barrier values further down are written to barrier_params[0].
                    AppGameData.temporary.arcana_battle_container.barrier_params.Add(new Academy.ArcanaBattle.ArcanaObject.ParameterBarrier());

                    AppGameData.temporary.arcana_battle_container.battle_environment.major_turn = data.majorTurn;
                    AppGameData.temporary.arcana_battle_container.battle_environment.major_barriar_type = data.barrier.id;
                    AppGameData.temporary.arcana_battle_container.battle_environment.major_barriar_name = data.barrier.name;
                    AppGameData.temporary.arcana_battle_container.battle_environment.token = data.token;
                    // Only a discovery value of exactly 1 counts as true.
                    AppGameData.temporary.arcana_battle_container.battle_environment.discovery = (data.discovery == 1) ? true : false;

                    // 遭遇している大アルカナは持っているものとして扱う.
                    BigArcanaData setting = new BigArcanaData();
                    setting.arcanaId = arcana_id;
                    setting.isNew = 1;
                    GameSystem.arcana_manager.SetMajoArcanaData(setting);

                    // Outside friend battles, the other form of the arcana is registered too: a
                    // normal arcana adds its mutation id, a mutation arcana its normal id. In a
                    // friend battle the second entry repeats arcana_id.
                    if (AppGameData.temporary.battle_friendMajorBattle == 0)
                    {
                        int szId;
                        if (!GameSystem.arcana_manager.IsMutationMajorArcana(arcana_id))
                        {
                            szId = GameSystem.arcana_manager.toMutationId(arcana_id);
                        }
                        else
                        {
                            szId = GameSystem.arcana_manager.toNormalId(arcana_id);
                        }
                        setting = new BigArcanaData();
                        setting.arcanaId = szId;
                        setting.isNew = 1;
                        GameSystem.arcana_manager.SetMajoArcanaData(setting);
                    }
                    else
                    {
                        int szId = arcana_id;
                        setting = new BigArcanaData();
                        setting.arcanaId = szId;
                        setting.isNew = 1;
                        GameSystem.arcana_manager.SetMajoArcanaData(setting);
                    }

                    AppGameData.temporary.arcana_battle_container.battle_environment.major_barriar_hp = data.barrier.hp;
                    // The barrier maximum is the larger of hp and maxHp. Example: hp 1200 with
                    // maxHp 1000 gives a maximum of 1200.
                    if (data.barrier.hp > data.barrier.maxHp)
                    {
                        AppGameData.temporary.arcana_battle_container.battle_environment.major_barriar_max_hp = data.barrier.hp;
                    }
                    else
                    {
                        AppGameData.temporary.arcana_battle_container.battle_environment.major_barriar_max_hp = data.barrier.maxHp;
                    }

                    // Joins the suit name, degree and name from the enemy record with spaces and
                    // stores the result in major_arcana_win_name_.
                    string arcana_name = GameSystem.arcana_manager.GetSuitData(enemy_arcana_data.suit).name + " " +
                        enemy_arcana_data.degree.ToString() + " " + enemy_arcana_data.name;
                    AppGameData.temporary.major_arcana_win_name_ = arcana_name;

                    // バリアのパラメータを入れ替える
                    AppGameData.temporary.arcana_battle_container.barrier_params[0].max_hp = AppGameData.temporary.arcana_battle_container.battle_environment.major_barriar_max_hp;
                    // current_hp and temp_hp both start at the barrier's current hp.
                    AppGameData.temporary.arcana_battle_container.barrier_params[0].current_hp = AppGameData.temporary.arcana_battle_container.battle_environment.major_barriar_hp;
                    AppGameData.temporary.arcana_battle_container.barrier_params[0].temp_hp = AppGameData.temporary.arcana_battle_container.battle_environment.major_barriar_hp;

                    AppGameData.temporary.arcana_battle_container.battle_environment.major_lv = data.arcana.lv;
                    AppGameData.temporary.arcana_battle_container.battle_environment.major_lvMax = data.arcana.lvMax;
                    AppGameData.temporary.arcana_battle_container.battle_environment.major_isMasterMode = data.arcana.isMasterMode;
                }
            }
            // The container's item list is cleared even when the response has no items. The shared
            // AppGameData.temporary.skillItem list is cleared and refilled only when
            // data.skillItem is not null.
            AppGameData.temporary.arcana_battle_container.skillItem.Clear();
            if (data.skillItem != null)
            {
                AppGameData.temporary.skillItem.Clear();
                for (int i = 0; i < data.skillItem.Count; i++)
                {
                    // Each item in the response is copied into two separate objects, one for the
                    // battle container and one for AppGameData.temporary, both with use set to 0.
                    ArcanaBattleContainer.SkillItem skillItem = new ArcanaBattleContainer.SkillItem();
                    Academy.Common.GameData.SkillItem item = new Academy.Common.GameData.SkillItem();

                    //コンテナ追加
                    skillItem.itemId = data.skillItem[i].itemId;
                    skillItem.quantity = data.skillItem[i].quantity;
                    skillItem.skillId = data.skillItem[i].skillId;
                    skillItem.use = 0;
                    //取得アイテムの格納
                    item.itemId = data.skillItem[i].itemId;
                    item.quantity = data.skillItem[i].quantity;
                    item.skillId = data.skillItem[i].skillId;
                    item.use = 0;
                    AppGameData.temporary.arcana_battle_container.skillItem.Add(skillItem);
                    AppGameData.temporary.skillItem.Add(item);

                    UnityEngine.Debug.Log("=====> battleStartAPI itemId:" + skillItem.itemId + " quantity:" + skillItem.quantity +
                        " skillId:" + skillItem.skillId);
                }

            }
        }
    }
}

/*
 * Sends battle/end and copies the server's verdict into shared game state. GetRequestData builds
 * the "data" object from post_data, omitting any field that fails its sign check. It also
 * normalises the battle type first. OnComplete runs the base parse into data, then turns code
 * 70011 into a success that carries is_error. On code 0 it updates the week ID, PP, the event
 * battle, the present lists, the event kill figures and the end-of-battle results. These all go
 * into AppGameData.temporary and its arcana battle container. Because post_data.type is rewritten
 * while the body is built, OnComplete sees the remapped type.
 */
using LitJson;
using Academy;
using Academy.GameData;
using Academy.Common;

namespace API
{
	public class BattleEndAPI : APIBase<BattleEndRequest, BattleEnd>
	{
		public  const string RequestPoint = "battle/end";

		public BattleEndAPI(UnityEngine.MonoBehaviour in_mono)
			:base(in_mono) 
		{
            SetAPIPath (RequestPoint);
            error = OnError;
            complete = OnComplete;
		}
       
        protected override byte[] GetRequestData()
        {
            // The delegate fills the JSON object p, which AES then turns into form.data. Fields
            // checked with 0 <= are dropped only when negative, so callers pass -1 to leave them
            // out. Fields checked with 0 < are also dropped at zero.
            AES(delegate(JsonData p)
            {
                JsonData j_req = new JsonData();
                j_req.SetJsonType(JsonType.Object);
                if (0 <= post_data.type)
                {
                    UnityEngine.Debug.Log((BattleType)post_data.type);

                    //フィーバータイム、募集所内バトルが始めの状態から状態遷移した時の対応
                    if (post_data.type == (int)BattleType.JOIN_CHIEF)
                        post_data.type = (int)BattleType.ARCANA_CHIEF;
                    // A COLISEUM battle with predictId 0 is sent as ARCANA_CHIEF, the same as a
                    // JOIN_CHIEF battle.
                    if (post_data.type == (int)BattleType.COLISEUM && post_data.predictId == 0)
                        post_data.type = (int)BattleType.ARCANA_CHIEF;
                    // This check runs last, so the friend-major flag overrides both remaps above;
                    // for example, JOIN_CHIEF with the flag set is sent as FriendMajor.
                    if (Academy.AppGameData.temporary.battle_friendMajorBattle == 1)
                        post_data.type = (int)BattleType.FriendMajor;

                    j_req["type"] = post_data.type;
                    UnityEngine.Debug.Log((BattleType)post_data.type);
                }
                if (0 <= post_data.arcanaId)
                {
                    j_req["arcanaId"] = post_data.arcanaId;
                }
                if (0 <= post_data.damage)
                {
                    j_req["damage"] = post_data.damage;
                }
                if (0 <= post_data.id)
                {
                    j_req["id"] = post_data.id;
                }
                if (0 <= post_data.winFlag)
                {
                    j_req["winFlag"] = post_data.winFlag;
                }
                // Unlike winFlag and endFlag, a zero escapedFlag or predictId is not sent at all.
                if (0 < post_data.escapedFlag)
                {
                    j_req["escapedFlag"] = post_data.escapedFlag;
                }
                if (0 <= post_data.endFlag)
                {
                    j_req["endFlag"] = post_data.endFlag;
                }
                if (0 < post_data.predictId)
                {
                    j_req["predictId"] = post_data.predictId;
                }
                //ストーリー戦闘時
                if (0 < post_data.storyId && 4 == post_data.type)
                {
                    // The story ID and its counter are sent together, and only when the type is 4
                    // after the remapping above.
                    j_req["storyId"] = post_data.storyId;
                    j_req["storyBattleCounter"] = post_data.storyBattleCounter;
                }
                if (0 < post_data.bigArcanaBattleId)
                {
                    j_req["bigArcanaBattleId"] = post_data.bigArcanaBattleId;
                }
                if (0 < post_data.stage_id)
                {
                    // stage_cnt is sent only alongside a positive stage_id, whatever its own
                    // value.
                    j_req["stage_id"] = post_data.stage_id;
                    j_req["stage_cnt"] = post_data.stage_cnt;
                }

                //今回どっきり判定に必要なので送ります。
                if (!string.IsNullOrEmpty(post_data.token))
                {
                    j_req["token"] = post_data.token;
                }
                if (null != post_data.skillItemData)
                {
                    // The skill list is serialised with JsonControl and parsed back with
                    // JsonMapper so it can sit in the tree as JsonData. Since the list starts
                    // non-null in BattleEndRequest, it is sent even when empty unless a caller
                    // sets it to null.
                    string skill_item_json_data = JsonControl.ToJson(post_data.skillItemData);
                    j_req["skillItemData"] = JsonMapper.ToObject(skill_item_json_data);
                }

                p["data"].SetJsonType(JsonType.Object);
                p["data"] = j_req;
            });
            
            return form.data;
        }
        
        protected override void OnError( ErrorData in_error_data )
        {
            base.OnError(in_error_data);
        }
        
        protected override void OnComplete(byte[] in_response)
        {
            base.OnComplete(in_response);

            ArcanaBattleContainer container = AppGameData.temporary.arcana_battle_container;


            // Code 70011 becomes code 0 with is_error set, so the success branch below still runs
            // and the error state reaches event_is_error.
            if (70011 == data.code)
            {
                data.is_error = true;
                data.code = 0;
            }

            if (0 == data.code)
            {
                AppGameData.SetWeekId(data.weekId);

                // The PP values from user_info overwrite the user's parameters. The header display
                // is refreshed only when a header object exists.
                if (null != data.eventBattle && null != data.eventBattle.user_info)
                {
                    BattleEndUserInfo user_info = data.eventBattle.user_info;
                    GameSystem.user.parameter.pp = user_info.pp;
                    GameSystem.user.parameter.max_pp = user_info.maxPp;
                    GameSystem.user.parameter.pp_recovery_time_ = user_info.ppRecoveryTime;
                    GameSystem.user.parameter.one_pp_recovery_time_ = user_info.onePpRecoveryTime;
                    if (null != GameSystem.header)
                    {
                        GameSystem.header.ApiPpDataSet(GameSystem.user.parameter.pp, GameSystem.user.parameter.pp_recovery_time_, GameSystem.user.parameter.one_pp_recovery_time_);
                    }
                }

                // Set on every success, before the story, present and result handling below.
                container.battle_environment.is_get_result = true;

                //ゴリモワ
                if (0 < post_data.storyId && 4 == post_data.type && 1 == post_data.endFlag)
                {
                    // For a finished story battle (type 4, endFlag 1), the grimoire data is loaded
                    // and then exchanged. With enabledWinOnly on, the exchange happens only when
                    // escapedFlag is 0.
                    Academy.Story.GurimoireExternalData gurimoire_ext_data = Academy.Story.GurimoireExternalData.Instance;
                    gurimoire_ext_data.Load(false);

                    //逃げた
                    if (container.battle_environment.enabledWinOnly)
                    {
                        if (0 == post_data.escapedFlag)
                            gurimoire_ext_data.ExchangeData();
                    }
                    else
                    {
                        gurimoire_ext_data.ExchangeData();
                    }
                }

                if (null != data.eventBattle)
                {
                    UnityEngine.Debug.Log("decided successive battles!");
                    container.event_battle = data.eventBattle;
                }

                if (null != data.presentList)
                {
                    UnityEngine.Debug.Log("exist presentList!");

                    // A null or empty container list is replaced by the reply's list; otherwise
                    // each reward is appended. Repeated battle/end calls therefore accumulate
                    // presents.
                    if (null == container.event_present_list || 0 == container.event_present_list.Count)
                    {
                        container.event_present_list = data.presentList;
                    }
                    else
                    {
                        foreach (SpecialBonusReward reward in data.presentList)
                        {
                            container.event_present_list.Add(reward);
                        }
                    }
                }


                // The enemy ID comes from the container, not from the reply. Only enemies matching
                // IsCanonBattle or IsJackmanBattle get the event kill count, damage and present
                // list stored.
                int battle_enemy_id = AppGameData.temporary.arcana_battle_container.battle_enemy.id;
                // 金印、キャンサーAの場合
                if (GameSystem.arcana_manager.IsCanonBattle(battle_enemy_id) ||
                     GameSystem.arcana_manager.IsJackmanBattle(battle_enemy_id))
                {
                    AppGameData.temporary.event_kill_count = data.killCount;
                    AppGameData.temporary.event_damage = post_data.damage;
                    AppGameData.temporary.event_present_list = data.eventPresentList;
                    // An empty eventPresentList is stored as null, so later code sees null rather
                    // than an empty list when there are no event rewards.
                    if (null != AppGameData.temporary.event_present_list && 0 == AppGameData.temporary.event_present_list.Count)
                    {
                        AppGameData.temporary.event_present_list = null;
                    }
                }

                AppGameData.temporary.event_is_error = data.is_error;

                // The result list and gold are replaced only when endFlag is positive. The list is
                // cleared first, so a null battleResult leaves it empty rather than stale.
                if (0 < post_data.endFlag)
                {
                    container.battle_environment.battle_end_data_list_.Clear();

                    if (null != data.battleResult)
                    {
                        for (int i = 0; i < data.battleResult.Count; i++)
                        {
                            container.battle_environment.battle_end_data_list_.Add(data.battleResult[i]);
                        }
                    }
                    container.battle_environment.return_gold = data.returnGold;
                    container.battle_environment.gold = data.gold;
                }
            }
        }
    }
}

/*
 * Requests "battle/getStage" and turns a successful reply into the battle state held in
 * AppGameData.temporary. OnComplete lets the base parse the reply, copies its code to the arcana
 * manager, and on code 0 calls OnAPICompleteBattleSetting, which replaces the temporary
 * ArcanaBattleContainer and fills it with stamina, return point, skills, enemy stats, action odds,
 * Major barrier data and skill items. Present rewards are merged only after that rebuild, into the
 * new container. RetryProc waits, then either re-shows an offline popup that loops back through
 * PushErrorRetry or marks the reply with code -2.
 */
using Academy;
using Academy.Arcana;
using Academy.GameData;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace API
{
    public class GetStageListAPI : APIBase< BattleGetStageListPost , BattleGetStageListData >
    {
        public GetStageListAPI ( MonoBehaviour in_mono )
            : base ( in_mono )
        {
            // Seconds RetryProc waits before it checks the network.
            RequestWaitTime = 1.0f;
            RetryCnt = 9999;

            SetAPIPath ( RequestPoint );
            error = OnError;
            complete = OnComplete;

        }

        public const string RequestPoint = "battle/getStage";

        public float RequestWaitTime;

        public int RetryCnt;

        public BattleStartData re_BattleStartData;

        /// <summary>
        /// Cleared at the end of RetryProc when the network is reachable.
        /// </summary>
        public bool ReTryFlg =false;

        public bool NonErrorPop = false;

        protected override byte[] GetRequestData()
        {
            AES();
            return form.data;
        }

        //
        //通信エラー時の処理
        //
        protected override void OnError( ErrorData in_error_data )
        {
            base.OnError( in_error_data );
        }

        /// <summary>
        /// Passed to ErrorCodePopup as its callback, so each press of the popup starts RetryProc
        /// again on the GameSystem instance.
        /// </summary>
        private void PushErrorRetry ( int ErrCode )
        {
            GameSystem.instance.StartCoroutine ( RetryProc ( ErrCode ) );
        }

        /// <summary>
        /// The delay comes first, so even the offline branch waits RequestWaitTime before showing
        /// its popup. is_ResumePauseThru stays true if the loop ends on the offline branch, and it
        /// is reset only on the online path.
        /// </summary>
        IEnumerator RetryProc ( int ErrCode )
        {
            yield return new WaitForSeconds( RequestWaitTime );

            GameSystem.instance.is_ResumePauseThru = true;

            // ネットワーク接続がないため処理できない可能性があります。
            if ( !Utility.IsNetworkConnecting() )
            {
                // Offline case: the popup re-enters this coroutine through PushErrorRetry, which
                // gives a retry loop that lasts until the connection returns.
                ErrorCodeList.ErrorCodePopup ( -1 , 100 , null , PushErrorRetry , 100 );
                yield break;
            }

            // The ErrorData is built only to supply code -2, which is written into data.code; its
            // messages are not read here.
            ErrorData dummy_error_data = new ErrorData();
            dummy_error_data.code = -2;
            dummy_error_data.messages = new string [] { "retry NG code -2." };

            data.code = dummy_error_data.code;

            ReTryFlg = false;

            GameSystem.instance.is_ResumePauseThru = false;
            yield break;
        }

        //
        //取得成功時の処理
        //
        protected override void OnComplete( byte[] in_response )
        {
            base.OnComplete( in_response );

            // The code is copied before any branch, so the arcana manager sees every result,
            // including 30014 and failures.
            GameSystem.arcana_manager.error_code = data.code;

            if ( data.code == 30014 )
            {
            	// On 30014 the loading flag is dropped without building battle state, so anything
            	// waiting on enemy data can stop waiting.
            	GameSystem.arcana_manager.is_enemy_data_loading = false;
            }
            else if ( data.code == 0 )
            {
                OnAPICompleteBattleSetting( data , post_data );
            }

            // This runs after the code-0 rebuild, so the container read here is the new one, and
            // its battle_type is Major only if the rebuild set it.
            if ( data !=  null )
            {
                ArcanaBattleContainer container = AppGameData.temporary.arcana_battle_container;

                if ( container.battle_environment.battle_type == (int)BattleType.Major )
                {
                    // The first reply becomes the list itself, and later replies are appended item
                    // by item; a null presentList in a later reply leaves the list as it is.
                    if ( container.event_present_list == null )
                    {
                        container.event_present_list = data.getStageResponse.presentList;
                    }
                    else if ( data.getStageResponse.presentList != null )
                    {

                        foreach( SpecialBonusReward present in data.getStageResponse.presentList )
                        {
                            container.event_present_list.Add( present );
                        }
                    }
                }
            }
          
        }

        /// <summary>
        /// Also callable from outside this class because it is static; it reads only the reply and
        /// the post data plus global state, and it discards the previous temporary battle
        /// container.
        /// </summary>
        public static void OnAPICompleteBattleSetting( BattleGetStageListData data, BattleGetStageListPost post_data )
        {

            //
            //戦闘準備取得完了
            //
            UserInfoPpData userPp = data.getStageResponse.user_info;
            if( userPp != null )
            {
                GameSystem.user.parameter.pp = userPp.pp;
                GameSystem.user.parameter.one_pp_recovery_time_ = userPp.onePpRecoveryTime;

                // A stored recovery time is only touched while stamina is below max; at or above
                // max the old value is kept.
                if ( GameSystem.user.parameter.pp < GameSystem.user.parameter.max_pp )
                {
                    //pp回復時刻をセットする
                    //APIで取れた時刻はそのまま。
                    if ( userPp.ppRecoveryTime > 0 )
                    {
                        GameSystem.user.parameter.pp_recovery_time_ = userPp.ppRecoveryTime;
                    }
                    else
                    {
                        // 次回回復まで0秒で受け取った場合は、最大スタミナに足らなければ、回復時間を算出してセット
                        //
                        // ①最大スタミナに足りているか判定
                        // ②足りてなければ保持しているスタミナ情報から回復時間を算出
                        int correct_ms = ( GameSystem.user.parameter.max_pp - GameSystem.user.parameter.pp ) * userPp.onePpRecoveryTime;
                        
                        // ③漏れをなくすため1秒は回復しないようにする
                        correct_ms -= 1;

                        //回復時刻
                        DateTime date = DateTime.Now;
                        date = date.AddSeconds( correct_ms );

                        GameSystem.user.parameter.pp_recovery_time_ = (int) Academy.Common.TimeUtility.FromDateTime( date );
                    }
                }

                // The header gets the final pp, recovery time and per-point time, whichever branch
                // set them.
                GameSystem.header.ApiPpDataSet( GameSystem.user.parameter.pp, GameSystem.user.parameter.pp_recovery_time_, GameSystem.user.parameter.one_pp_recovery_time_ );
            }

            // ここで温存作成
            int ReturnPoint = AppGameData.temporary.arcana_battle_container.battle_environment.return_point;
            List<int> quest_members = AppGameData.temporary.arcana_battle_container.battle_environment.quest_members;
            AppGameData.temporary.arcana_battle_container = new ArcanaBattleContainer();
            AppGameData.temporary.arcana_battle_container.is_none_resume = true;
            ArcanaBattleContainer.BattleEnvironment battle_env = new ArcanaBattleContainer.BattleEnvironment();

            // Only these four return points carry over; any other leaves the new environment's
            // default.
            if ( ( ReturnPoint == (int)BattleReturnPoint.Search ||
                  ReturnPoint == (int)BattleReturnPoint.StageSelect ||
                  ReturnPoint == (int)BattleReturnPoint.Reserve ||
                  ReturnPoint == (int)BattleReturnPoint.Prophecy )
               )
            {
                battle_env.return_point = ReturnPoint;
            }
            if ( ReturnPoint == (int)BattleReturnPoint.Reserve )
            {
                battle_env.saved = true;
            }
            // battle_mode is read from a freshly created environment, so quest members carry over
            // only if that default equals Quest.
            if ( battle_env.battle_mode == (int)BattleMode.Quest )
            {
                battle_env.quest_members = quest_members;
            }
            AppGameData.temporary.battle_useTicket = post_data.is_useticket;

            if ( data.getStageResponse.playerSkills != null )
            {
                for ( int i = 0 ; i < data.getStageResponse.playerSkills.Count ; i++ )
                {
                    battle_env.player_skills.Add( data.getStageResponse.playerSkills[i].skillId );
                }
            }

            battle_env.resave_battle_num = data.getStageResponse.isOverSavedBattleMaxNum;

            battle_env.message = data.getStageResponse.message;
            EnemyArcana enemyArcana = data.getStageResponse.arcana;
            // Enemy setup runs only when the reply has an enemy and the request did not set
            // is_avoidBigArcana; otherwise only the return point is kept.
            if ( enemyArcana != null && post_data.is_avoidBigArcana == 0 )
            {
                battle_env.capture = enemyArcana.captureRate;
                battle_env.reverse = (enemyArcana.upsideDownFlag == 1);
                battle_env.battle_id = enemyArcana.id;
                //ARCANA_NORMALのときは魔法陣からの戦闘開始でtype取らないといけないのでその分岐
                if ( post_data != null )
                {
                    battle_env.battle_type = enemyArcana.type;
                }
                else
                {
                    battle_env.battle_type = enemyArcana.type;
                }
                int id = (int)enemyArcana.arcanaId;
                // For non-Major enemies the arcana's suit is looked up, and a protection suit
                // turns the battle into Special.
                if ( enemyArcana.type != (int)BattleType.Major )
                {
                    Academy.Arcana.ArcanaData arc_data = GameSystem.arcana_manager.GetArcanaData( id );
                    int suit = arc_data.suit;
                    SuitData suit_data = GameSystem.arcana_manager.GetSuitData( suit );
                    if ( GameSystem.arcana_manager.IsProtectionArcana( suit_data ) == true )
                    {
                        battle_env.battle_type = (int)BattleType.Special;
                    }
                }
                // The environment is attached here, before the enemy fields below are written
                // through the container path, so battle_env and the container's environment are
                // the same object and later reads of battle_env.enemy_hp see those writes.
                AppGameData.temporary.arcana_battle_container.battle_environment = battle_env;
                BattleArcanaData enemy_data = GameSystem.arcana_manager.GetEnemyArcanaData( id );
                enemy_data.hp = (int)enemyArcana.maxHp;
                enemy_data.pow = (int)enemyArcana.pow;
                enemy_data.def = (int)enemyArcana.def;
                enemy_data.beauty = (int)enemyArcana.beauty;
                enemy_data.agi = (int)enemyArcana.speed;
                enemy_data.eval_point = (int)enemyArcana.totalEval;
                AppGameData.temporary.arcana_battle_container.battle_environment.enemy_evol = (int)enemyArcana.totalEval;
                // The stored wait is divided by 1000, e.g. 2500 becomes 2.5.
                AppGameData.temporary.arcana_battle_container.battle_environment.major_attack_wait = (enemy_data.major_attack_wait / 1000.0f);
                // HP rules: hp 300 with maxHp 500 gives 300/500, hp 0 gives 500/500, and hp 800 is
                // clamped to 500/500.
                if ( enemyArcana.hp > 0 )
                {
                    AppGameData.temporary.arcana_battle_container.battle_environment.enemy_hp = (int)enemyArcana.hp;
                }
                else
                {
                    AppGameData.temporary.arcana_battle_container.battle_environment.enemy_hp = (int)enemyArcana.maxHp;
                    AppGameData.temporary.arcana_battle_container.battle_environment.enemy_max_hp = (int)enemyArcana.maxHp;
                }
                if ( enemyArcana.hp > enemyArcana.maxHp )
                {
                    AppGameData.temporary.arcana_battle_container.battle_environment.enemy_max_hp = (int)enemyArcana.maxHp;
                    AppGameData.temporary.arcana_battle_container.battle_environment.enemy_hp = (int)enemyArcana.maxHp;
                }
                else
                {
                    AppGameData.temporary.arcana_battle_container.battle_environment.enemy_max_hp = (int)enemyArcana.maxHp;
                }
                // Only Major enemies start with the possibly reduced current HP; others keep maxHp
                // from above.
                if ( battle_env.battle_type == (int)BattleType.Major )
                {
                    enemy_data.hp = battle_env.enemy_hp;
                }

                int max_action_count = 0;
                int min_action_count = 0;
                int max_action_probability = 0;
                // actionCount is a decimal string: the integer part is the minimum count, and a
                // fractional part adds one more action with that chance in percent. int.Parse
                // throws if either part is not a plain integer.
                string[] split = enemyArcana.actionCount.Split( '.' );
                min_action_count = int.Parse( split[0] );
                if ( split.Length > 1 )
                {
                    bool zero_flg = true;
                    int char_count = 0;
                    // Leading zeros are stripped one at a time and counted, but one digit is
                    // always left, e.g. "05" becomes "5" with a count of 1, while "0" stays.
                    do
                    {
                        zero_flg = split[1].Length > 1 && split[1][0] == '0';
                        if ( zero_flg == true )
                        {
                            split[1] = split[1].Substring( 1 );
                            char_count++;
                        }
                    } while ( zero_flg == true );

                    float per = int.Parse( split[1] );
                    // Example "3.5": per 5 becomes 0.5, the probability is 50 and the counts are 3
                    // to 4. A fraction of "0" never enters this loop, so the probability is 0
                    // while the max count is still min+1.
                    while ( per >= 1.0f ) // 小数
                    {
                        per = per / 10.0f;
                    }
                    while(char_count > 0)
                    {
                        per = per / 10.0f;
                        char_count--;
                    }
                    max_action_probability = (int)( per * 100.0f );

                    max_action_count = min_action_count + 1;
                }
                else
                {
                    // With no fractional part, for example "2", both counts are 2 and the
                    // probability is 100.
                    max_action_probability = 100;
                    max_action_count = min_action_count;
                }

                enemy_data.min_action_count = min_action_count;
                enemy_data.max_action_count = max_action_count;
                enemy_data.max_action_probability = max_action_probability;
                AppGameData.temporary.arcana_battle_container.SetEnemyArcana( enemy_data );

                GameSystem.arcana_manager.is_enemy_data_loading = false;

                //
                //サバスキルを上書きする
                //
                if ( enemyArcana.skills.Count == 7 )
                {
                    enemy_data.skill_data = enemyArcana.skills;
                }

                //
                //Majorは大アルカナ取得処理
                //
                if ( battle_env.battle_type == (int)BattleType.Major )
                {
                    // A barrier entry is added, and the writes further down go through
                    // barrier_params[0].
                    AppGameData.temporary.arcana_battle_container.barrier_params.Add( new Academy.ArcanaBattle.ArcanaObject.ParameterBarrier() );
                    AppGameData.temporary.arcana_battle_container.battle_environment.major_turn = data.getStageResponse.majorTurn;
                    AppGameData.temporary.arcana_battle_container.battle_environment.major_barriar_type = data.getStageResponse.barrier.id;
                    AppGameData.temporary.arcana_battle_container.battle_environment.major_barriar_name = data.getStageResponse.barrier.name;
                    AppGameData.temporary.arcana_battle_container.battle_environment.token = data.getStageResponse.token;
                    AppGameData.temporary.arcana_battle_container.battle_environment.discovery = ( data.getStageResponse.discovery == 1 );
                    BigArcanaData add_arcana_data = new BigArcanaData();
                    add_arcana_data.arcanaId = id;
                    add_arcana_data.isNew = 1;

                    // If id is not a mutation the record takes the mutation id, and otherwise the
                    // normal id; isNew is 1 either way.
                    if ( GameSystem.arcana_manager.IsMutationMajorArcana( id ) == false )
                    {
                        int change_id = GameSystem.arcana_manager.toMutationId( id );
                        add_arcana_data = new BigArcanaData();
                        add_arcana_data.arcanaId = change_id;
                        add_arcana_data.isNew = 1;
                    }
                    else
                    {
                        int change_id = GameSystem.arcana_manager.toNormalId( id );
                        add_arcana_data = new BigArcanaData();
                        add_arcana_data.arcanaId = change_id;
                        add_arcana_data.isNew = 1;
                    }

                    AppGameData.temporary.arcana_battle_container.battle_environment.major_barriar_hp = data.getStageResponse.barrier.hp;
                    // The max is the larger of hp and maxHp, e.g. hp 120 with maxHp 100 stores 120
                    // as the max.
                    if ( data.getStageResponse.barrier.hp > data.getStageResponse.barrier.maxHp )
                    {
                        AppGameData.temporary.arcana_battle_container.battle_environment.major_barriar_max_hp = data.getStageResponse.barrier.hp;
                    }
                    else
                    {
                        AppGameData.temporary.arcana_battle_container.battle_environment.major_barriar_max_hp = data.getStageResponse.barrier.maxHp;
                    }

                    // Built as suit name, degree and name separated by single spaces, e.g. "Cups 3
                    // Name".
                    string win_name = GameSystem.arcana_manager.GetSuitData( enemy_data.suit ).name + " " + enemy_data.degree + " " + enemy_data.name;
                    AppGameData.temporary.major_arcana_win_name_ = win_name;

                    //ボス系のバリアのHPもここでセットしておく
                    AppGameData.temporary.arcana_battle_container.barrier_params[ 0 ].max_hp = AppGameData.temporary.arcana_battle_container.battle_environment.major_barriar_max_hp;
                    AppGameData.temporary.arcana_battle_container.barrier_params[ 0 ].current_hp = AppGameData.temporary.arcana_battle_container.battle_environment.major_barriar_hp;
                    AppGameData.temporary.arcana_battle_container.barrier_params[ 0 ].temp_hp = AppGameData.temporary.arcana_battle_container.battle_environment.major_barriar_hp;

                    // ボス系のレベルとマスターをバトル環境のほうにも積む
                    AppGameData.temporary.arcana_battle_container.battle_environment.major_lv = data.getStageResponse.arcana.lv;
                    AppGameData.temporary.arcana_battle_container.battle_environment.major_lvMax = data.getStageResponse.arcana.lvMax;
                    AppGameData.temporary.arcana_battle_container.battle_environment.major_isMasterMode = data.getStageResponse.arcana.isMasterMode;
                }
            }
            else
            {
                //常駐のときにreturn_pointがnoneになってしまうのでその対策
                AppGameData.temporary.arcana_battle_container.battle_environment.return_point = battle_env.return_point;
            }

            // The container's skill list is cleared every time, but the separate temporary list is
            // cleared only when the reply has skill items, so it keeps old items otherwise.
            AppGameData.temporary.arcana_battle_container.skillItem.Clear();

            if( data.getStageResponse.skillItem != null )
            {
                AppGameData.temporary.skillItem.Clear();

                // Each reply item is copied into two parallel lists with matching id, quantity and
                // skill, and use is 0 in both.
                for ( int i = 0 ; i < data.getStageResponse.skillItem.Count ; i++ )
                {
                    ArcanaBattleContainer.SkillItem setAdd = new ArcanaBattleContainer.SkillItem();
                    Academy.Common.GameData.SkillItem comSkillData = new Academy.Common.GameData.SkillItem();

                    setAdd.itemId = data.getStageResponse.skillItem[ i ].itemId;
                    setAdd.quantity = data.getStageResponse.skillItem[ i ].quantity;
                    setAdd.skillId = data.getStageResponse.skillItem[ i ].skillId;
                    setAdd.use = 0; // getStageから渡ってくるのは使用回数非表示

                    comSkillData.itemId = data.getStageResponse.skillItem[ i ].itemId;
                    comSkillData.quantity = data.getStageResponse.skillItem[ i ].quantity;
                    comSkillData.skillId = data.getStageResponse.skillItem[ i ].skillId;
                    comSkillData.use = 0;   // getStageから渡ってくるのは使用回数非表示

                    AppGameData.temporary.arcana_battle_container.skillItem.Add( setAdd );
                    AppGameData.temporary.skillItem.Add( comSkillData );
                }   // for
            }   //if
        }
    }
    //
    //データ受取専用BaseAPIResponseを継承クラスを作る
    //

    //
    //リクエストで利用する専用のクラス
    //リクエストしたいクラス名GetStage場合は GetStagePostを作る
    //
    public class BattleGetStageListPost : BaseAPIRequest
    {
        public int is_useticket;
        /// <summary>
        /// Non-zero skips all enemy setup in OnAPICompleteBattleSetting.
        /// </summary>
        public int is_avoidBigArcana; // 大アルカナを防ぐか どちらでも良い場合は0を送る
    }
    public class BattleGetStageListData : BaseAPIResponse
    {
        public BattleStageList getStageResponse;
    }
    public class BattleStageList
    {
        public EnemyArcana arcana;
        public List<BattleStageInfo> stageList = new List<BattleStageInfo> ( );
        public UserInfoPpData user_info;
        public Barrier barrier;
        public int majorTurn;
        /// <summary>
        /// Defaults to empty, so the environment message is empty rather than null when the reply
        /// omits it.
        /// </summary>
        public string message = string.Empty;
        public List<UserSkill> playerSkills;
        public string token = string.Empty;
        public int discovery;
        public int isOverSavedBattleMaxNum;
        public List<SkillItem> skillItem;	// skillItem list
        public List<SpecialBonusReward> presentList;
    }
    public class BattleStageInfo
    {
        //区間
        public int stage_id;
        //区間番号
        public int stage_num;
        //バナー
        public int banner_type;
        //名前
        public string stage_name;
        //状況説明
        public string detail;
        //戦うと消費する
        public int use_pp;
        //リザルト条件になるLV
        public int use_lv;
        /// <summary>
        /// Both flags default to 1 when the reply leaves them out.
        /// </summary>
        public int use_ticket = 1;
        public int isChallengeStage = 1;

    }
}

/*
 * Runs the action step of an arcana battle's animator state machine. For battle type 2 it plays
 * one server-driven round. It builds a BattleEndRequestV2 from the shared container, posts it and
 * turns the response into turn stacks, adding player MP actions at the front. It plays those turns
 * through the controller's ArcanaAction and EndArcanaAction, then copies the server's HP and skill
 * points back. Other battle types play the locally simulated stack instead. Both paths finish by
 * setting BattleStatus and firing NextState, or by offering a continue whose callbacks lead to
 * Continue or to PushCancel and BattleEnd. State is shared through
 * AppGameData.temporary.arcana_battle_container and the animator parameters TotalTurn,
 * BattleStatus, NextState and Escape.
 */
using Academy.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using API;
using StateMachine;
using UnityEngine;
using Academy.GameData;
using Academy.Skill;
using BattleTurnStack = Academy.GameData.BattleTurnStack;
using BattleTurnActionStack = Academy.GameData.BattleTurnActionStack;
using BattleSkillStack = Academy.GameData.BattleSkillStack;
using BattleActionStack = Academy.GameData.BattleActionStack;
using BattleReactionStack = Academy.GameData.BattleReactionStack;
using SkillData = Academy.Skill.SkillData;

namespace Academy.ArcanaBattle
{
    /// <summary>
    /// Animator state behaviour bound to ArcanaBattleController; every coroutine here is started
    /// through controller_.StartCoroutine.
    /// </summary>
    public class ArcanaBattle_State_BattlePhase_Action : SceneStateMachine<ArcanaBattleController>
    {
        private BattleEndAPIv2 api;
        private BattleEndResumeAPIv2 retryapi;
        /// <summary>
        /// Deck position of the support arcana sent with the last round request, or -1 for none.
        /// SetVictoryWithParam uses it to refill that slot's HP rather than copying the server's
        /// values, even after the container's own copy has been cleared.
        /// </summary>
        private int support_deck_pos_ = -1;
        /// <summary>
        /// Set on entry when TotalTurn is negative. In that case the stack is reloaded without
        /// restarting the simulation, and BattleAction passes the flag on to EndArcanaAction.
        /// </summary>
        private bool isPreemptiveAttack = false;

        /// <summary>
        /// Seconds between darkening the screen and creating the lose effect, in both ContinueWait
        /// and BattleLose.
        /// </summary>
        [SerializeField]
        private float lose_wait_time_ = 1.5f;

        /// <summary>
        /// Seconds after the lose effect before the continue prompt appears (ContinueWait) or
        /// before PushCancel runs (BattleLose, which adds its offset).
        /// </summary>
        [SerializeField]
        private float continue_wait_time_ = 2f;

        /// <summary>
        /// Picks the flow for this phase. Battle type 2 hands everything to MajorRoundStartV2.
        /// Other types prepare the simulator stack according to the resume state, register the
        /// continue callbacks and play the stack with BattleAction.
        /// </summary>
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);

            isPreemptiveAttack = false;
            // A negative TotalTurn marks a preemptive phase. OnStateExit adds one each time, so a
            // value of -1 becomes 0 after this state exits and the next entry is not preemptive.
            if (animator.GetInteger("TotalTurn") < 0)
            {
                isPreemptiveAttack = true;
            }

            // Runs before the branch on battle type, so both flows start with it.
            controller_.WeekEffectUpdate();
            // The type-2 flow registers its continue callbacks inside MajorRoundStartV2, and only
            // once a round has stack data.
            if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == 2){
                controller_.StartCoroutine(MajorRoundStartV2());
            }
            else{
                // A preemptive phase only reloads the stack; the simulation is not restarted and
                // no resume save is written.
                if (isPreemptiveAttack){
                    controller_.simulater.SetStackOnec();
                }
                else if(AppGameData.temporary.arcana_battle_container.resume_state != (int)BattleResumeState.InBattle && AppGameData.temporary.arcana_battle_container.resume_state != (int)BattleResumeState.Continue) {
                    controller_.simulater.SimulateStart();
                    ArcanaBattleResume.BattleSave(BattleResumeState.InBattle);
                    controller_.simulater.SetStackOnec();
                }

                // After a continue, the Continue resume state is consumed (set back to None) so a
                // later entry does not treat it as a continue again, and the stack is reloaded.
                if (AppGameData.temporary.arcana_battle_container.resume_state == (int)BattleResumeState.Continue){
                    AppGameData.temporary.arcana_battle_container.resume_state = (int)BattleResumeState.None;
                    controller_.simulater.SetStackOnec();
                }

                // Registered before play starts, because the loss branch of BattleAction can show
                // the continue prompt, whose buttons call these.
                controller_.battle_continue.continue_complete = Continue;
                controller_.battle_continue.push_cancel = PushCancel;

                // BattleAction runs as a coroutine, so the sort-order call below takes effect at
                // once, before any action has played.
                controller_.StartCoroutine(BattleAction());
                controller_.player_party.SetArcanaSortOder(0, true);
            }

        }

        /// <summary>
        /// Prepares shared state for the next phase: hides battle info, restores the enemy name
        /// when needed, bumps TotalTurn, resets the party sort order and sets the player's action
        /// back to normal attack.
        /// </summary>
        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateExit(animator, stateInfo, layerIndex);

            controller_.battle_info.Hide(BattleObjectBase.HideStates.Hide);

            // The enemy name display is restored only for battles other than type 2 that are not
            // yet won.
            if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_type != 2
                && !AppGameData.temporary.arcana_battle_container.battle_environment.is_win)
            {
                controller_.enemy_arcana.NameDisplay();
            }

            // This increment is what lets a negative TotalTurn stop being preemptive on a later
            // entry; it uses the base's _animator rather than the argument.
            _animator.SetInteger("TotalTurn", _animator.GetInteger("TotalTurn") + 1);
            controller_.player_party.SetArcanaSortOder(0, false);

            // The next phase starts from a normal attack unless the player picks something else.
            AppGameData.temporary.arcana_battle_container.SetPlayerAction((int)ArcanaDefine.ActType.kNormalAttack);
        }

        /// <summary>
        /// Clears the use-skill flag and its icon on both the container's parameters and the party
        /// card views. It skips null entries and any battle_id of 4 or more, so the enemy slot is
        /// never touched.
        /// </summary>
        private void clearUseSkill()
        {
            for (var i = 0; i < AppGameData.temporary.arcana_battle_container.arcana_params.Count(); i++) {
                ArcanaObject.Parameter parameter = AppGameData.temporary.arcana_battle_container.arcana_params[i];
                if (parameter == null)
                {
                    continue;
                }
                if (4 <= parameter.battle_id)
                {
                    continue;
                }
                parameter.use_skill = false;
                // card_list and arcana_objects are indexed by battle_id, so both must hold an
                // entry for every id from 0 to 3 that reaches here.
                controller_.player_party.card_list[parameter.battle_id].parameter.use_skill = false;
                // 終了後にスキル使用状態を解除しているための代処
                AppGameData.temporary.arcana_battle_container.arcana_objects[parameter.battle_id].ActiveUseSkillIcon(false);
                controller_.player_party.card_list[parameter.battle_id].ActiveUseSkillIcon(false);
                AppGameData.temporary.arcana_battle_container.arcana_objects[parameter.battle_id].RefreshDisplay(false);
                controller_.player_party.card_list[parameter.battle_id].RefreshDisplay(false);
            }
        }


        /// <summary>
        /// Runs one server-driven round of a type-2 battle. It stops early on a stored time-over
        /// code, and otherwise posts the round request unless a result is already held. Reconnect
        /// and error codes lead to a rerun of this coroutine. On success it fills battle_stack and
        /// prophecy_turn_stack from the response, plays them with BattleActionV2 and finishes with
        /// either a win or a battle-end transition.
        /// </summary>
        private IEnumerator MajorRoundStartV2()
        {
            // Either of these codes in the stored ResponseCode ends the round with the time-over
            // popup before any request is sent. The popup's callback, PushTimeOver, clears skills
            // and moves to battle end.
            if(AppGameData.temporary.arcana_battle_container.ResponseCode == 30022 ||
               AppGameData.temporary.arcana_battle_container.ResponseCode == 30037){
                // 制限時間切れのときはここで処理終了
                var text = GameTextBank.GameTextList.GetTable("Battle","BATTLE_TEXT_72");
                string popup_text = text.text;

                GameSystem.popup_manager.SetPopup(0, new Vector2(600, 400), true, false,
                    popup_text, PushTimeOver, null, null, true, 100);
                controller_.major_info.setIsBattle(false);

                yield break;
            }
            
            // When is_get_result is already set, no request is sent. The final else branch then
            // chooses between a win transition and MajorEnd.
            if (!AppGameData.temporary.arcana_battle_container.battle_environment.is_get_result) {
                GameSystem.scene_manager.ActiveLoadingIcon(true);

                // Only a non-negative container value is copied, so -1 means no support. The value
                // is kept in support_deck_pos_ because the container's copy is cleared after a
                // successful round.
                int helpArcanaDeckPos = -1;
                if (AppGameData.temporary.arcana_battle_container.helpArcanaDeckPos > -1) {
                    helpArcanaDeckPos = AppGameData.temporary.arcana_battle_container.helpArcanaDeckPos;
                }

                support_deck_pos_ = helpArcanaDeckPos;
                BattleEndAPIv2 api = new BattleEndAPIv2(controller_);
                BattleEndRequestV2 post = GetMajorRoundPostV2();
                if (helpArcanaDeckPos > -1) {
                    post.pv2.helpArcanaDeckPos = helpArcanaDeckPos;
                }
                // A support_status of -1 sends rejectHelp = 1 with this round.
                if(AppGameData.temporary.arcana_battle_container.battle_environment.support_status == -1){
                    post.pv2.rejectHelp = 1;
                }

                // The same APIrequestSkillItem instance is kept so that its used-item counts are
                // reset only after a successful response.
                APIrequestSkillItem toSkillItemData = new APIrequestSkillItem();
                post.skillItemData.Clear();
                post.skillItemData = toSkillItemData.SetPostSkillItem(post.skillItemData);

                int error_code = 0;
                BattleTurn rdata = new BattleTurn();

                // The request timeout comes from the controller, and the coroutine waits for the
                // POST to finish.
                api.SetPostParam(post);
                api.timeout_time = controller_.api_timeout_time;
                yield return controller_.StartCoroutine(api.RequestToPost());

                GameSystem.scene_manager.ActiveLoadingIcon(false);

                // Reduces the result to one code. The success payload's code is used first, then
                // the error payload's code, and -1 when neither came back.
                if (api == null) {
                    error_code = -1;
                }
                else if (api.data != null) {
                    error_code = api.data.code;

                }
                else if (api.error_data != null) {
                    error_code = api.error_data.code;
                }
                else {
                    error_code = -1;
                }

                // On a reconnect code the loading icon is shown again and the coroutine waits
                // RequestWaitTime. It then sets ResponseCode to -1 so the time-over check at the
                // top does not fire, starts a fresh round coroutine and ends this one.
                if (error_code == (int)Consts.RECONNECTED){
                    GameSystem.scene_manager.ActiveLoadingIcon(true);
                    yield return new WaitForSeconds(api.RequestWaitTime);
                    AppGameData.temporary.arcana_battle_container.ResponseCode = -1;
                    ReconnectedRetry();
                    yield break;
                }else if (controller_.isBattleEndErrorCode(error_code)){
                    error_code = 30022;
                    AppGameData.temporary.arcana_battle_container.ResponseCode = error_code;
                    PushErrorEnd(0);
                    yield break;
                }else if (error_code == 0) {
                    BattleTokenBuffer tb = BattleEndAPIv2.getData(api.data.token);
                    if (BattleEndAPIv2.is_exec(api.data.token, (int)API.BattleTokenDefine.Command.kArenaBattleStart)) {
                        // Marks the start command as executed in the buffer returned by getData.
                        tb.is_exec[(int)API.BattleTokenDefine.Command.kArenaBattleStart] = true;
                        rdata = api.data;
                        // A new token replaces the stored one only when it is non-empty, so an
                        // empty response token leaves the previous token for the next request.
                        if (rdata.token != null && rdata.token.Length > 0) {
                            AppGameData.temporary.arcana_battle_container.battle_environment.token = rdata.token;
                        }
                        // Local skill and item state is replaced by the response: user skills are
                        // reset, used-item counts go to zero and skill quantities are taken from
                        // rdata.skillItem.
                        controller_.simulater.ResetUserSkill();
                        toSkillItemData.UsedItemCountReset();
                        controller_.updatePlayerSkillQuantity(rdata.skillItem);

                        #region ●制限時間判定用TIME
                        // The server's current time and end time are stored in the container and
                        // used to start the round countdown.
                        ArcanaBattleContainer ABC = AppGameData.temporary.arcana_battle_container;
                        ABC.BigArcanaCurrentTime = api.data.currentTime;
                        ABC.BigArcanaEndTime = api.data.appearTimeEndUNIXTime;
                        controller_.major_countdown_init(api.data.currentTime, api.data.appearTimeEndUNIXTime);
                        controller_.major_countdown_start();
                        #endregion

                        // Ends with the time-over popup when rv2 is absent while a result is held,
                        // or when ResponseCode holds 30022.
                        if ((rdata.rv2==null && AppGameData.temporary.arcana_battle_container.battle_environment.is_get_result) ||
                             AppGameData.temporary.arcana_battle_container.ResponseCode == 30022)
                        {
                            var text = GameTextBank.GameTextList.GetTable("Battle","BATTLE_TEXT_72");
                            string popup_text = text.text;
                            GameSystem.popup_manager.SetPopup(0, new Vector2(600, 400), true, false,
                                popup_text, PushTimeOver, null, null, true, 100);
                            controller_.major_info.setIsBattle(false);
                            yield break;

                        }
                        // Copies the server's per-round values into the container: skill use, MP
                        // gain and the auto-prophecy settings.
                        AppGameData.temporary.arcana_battle_container.battle_environment.player_isUseSkill = rdata.rv2.isUseSkill;

                        //support解除
                        if (AppGameData.temporary.arcana_battle_container.helpArcanaDeckPos > -1) {
                            AppGameData.temporary.arcana_battle_container.helpArcanaDeckPos = -1;
                        }

                        // アルカナ予言用データ作成
                        AppGameData.temporary.arcana_battle_container.player_mp_recovery = 0;
                        AppGameData.temporary.arcana_battle_container.player_mp_recovery = rdata.rv2.add_mp;

                        AppGameData.temporary.arcana_battle_container.autoProphecy = rdata.rv2.autoProphecy;
                        AppGameData.temporary.arcana_battle_container.autoProphecyProbability = rdata.rv2.autoProphecyProbability;
                        AppGameData.temporary.arcana_battle_container.prophecyCount = rdata.rv2.prophecyCount;
                        // Flags a prophecy gain when the server count exceeds the count saved in
                        // GetMajorRoundPostV2. For example, 2 saved and 3 returned sets the flag;
                        // an equal or lower count leaves it as it was.
                        if (AppGameData.temporary.arcana_battle_container.current_prophecyCount < AppGameData.temporary.arcana_battle_container.prophecyCount){
                            AppGameData.temporary.arcana_battle_container.is_add_prophecyCount = true;
                        }

                        // bigArcanaPlayerCount only grows; a smaller server count is ignored.
                        if (rdata.rv2.battlePlayerCount > AppGameData.temporary.arcana_battle_container.battle_environment.bigArcanaPlayerCount){
                            AppGameData.temporary.arcana_battle_container.battle_environment.bigArcanaPlayerCount = rdata.rv2.battlePlayerCount;
                        }

                        // ターンスタックデータ作成
                        List<BattleTurnStack> battle_stack = new List<BattleTurnStack>();
                        APIresponseToStack exchange = new APIresponseToStack();
                        // Without stack data, the else branch below either ends as a win when a
                        // winning result is held, or shows the error popup for error_code. That
                        // code is 0 at this point, and the popup's callback reruns this coroutine.
                        if (rdata.rv2.all_stack != null && rdata.rv2.all_stack.Count > 0){
                            // ToStack converts the response into turns. The container's
                            // battle_stack is emptied here and refilled below with only the first
                            // turn.
                            battle_stack = exchange.ToStack(rdata.rv2);
                            AppGameData.temporary.arcana_battle_container.battle_stack.Clear();
							if(battle_stack != null && battle_stack.Count > 0) {
	                            // When the server reports MP gained and playerSkillId is 1 or
	                            // less, a zero-damage player action is inserted at index 0 of the
	                            // first turn, ahead of the server's own actions.
	                            if (rdata.rv2.add_mp >= 1 && AppGameData.temporary.arcana_battle_container.playerSkillId <= 1) {
	                                var action_stack = new BattleTurnActionStack();
	                                action_stack = SetPlayerNoneAction();
	                                if (action_stack != null) {
	                                    AppGameData.temporary.arcana_battle_container.player_mp_recovery = rdata.rv2.add_mp;
	                                    battle_stack[0].action_stack.Insert(0, action_stack);
	                                }
	                            }

	                            // sd is dereferenced only when playerSkillId is 10001 or more,
	                            // because && stops evaluating the condition below for lower ids.
	                            int skill_id = AppGameData.temporary.arcana_battle_container.playerSkillId;
	                            SkillData sd = Academy.Skill.SkillManager.GetSkillData(skill_id);
	                            // MP回復スキルが失敗したとき
	                            if (rdata.rv2.add_mp == 0 && AppGameData.temporary.arcana_battle_container.playerSkillId >= 10001 && sd.type == (int)SkillType.MPRecovery) {
	                                var action_stack = new BattleTurnActionStack();
	                                action_stack = SetPlayerMPrecoverAction(AppGameData.temporary.arcana_battle_container.playerSkillId);
	                                if (action_stack != null) {
	                                    AppGameData.temporary.arcana_battle_container.player_mp_recovery = rdata.rv2.add_mp;
	                                    battle_stack[0].action_stack.Insert(0, action_stack);
	                                }
	                            }
	                            else if (rdata.rv2.add_mp >= 1 && AppGameData.temporary.arcana_battle_container.playerSkillId >= 10001) {
	                                var action_stack = new BattleTurnActionStack();
	                                action_stack = SetPlayerMPrecoverAction(AppGameData.temporary.arcana_battle_container.playerSkillId);
	                                if (action_stack != null) {
	                                    AppGameData.temporary.arcana_battle_container.player_mp_recovery = rdata.rv2.add_mp;
	                                    battle_stack[0].action_stack.Insert(0, action_stack);
	                                }
	                            }
							}
                            // battle_stack[0] is read outside the non-empty check above, so
                            // ToStack must return at least one turn whenever all_stack has
                            // entries.
                            AppGameData.temporary.arcana_battle_container.battle_stack.Insert(0, battle_stack[0]);
                            battle_stack.RemoveAt(0);

                            // prophecy_turn_stack is rebuilt every round. For example, a four-turn
                            // response puts turn 1 in battle_stack, turns 2 and 3 in
                            // prophecy_turn_stack, and discards turn 4.
                            AppGameData.temporary.arcana_battle_container.prophecy_turn_stack.Clear();
                            if (battle_stack != null && battle_stack.Count > 0) {
                                AppGameData.temporary.arcana_battle_container.prophecy_turn_stack.Add(battle_stack[0]);
                                battle_stack.RemoveAt(0);
                                // ・連続時は２つのスタックが入る
                                // 小アルカナ１のアタックスタック
                                // 小アルカナ１の攻撃エンドスタック
                                // 小アルカナ２のアタックスタック←大アルカナジャックマンのとき入らない
                                // 小アルカナ２の攻撃エンドスタック←大アルカナジャックマンのとき入らない
                                // アルカナの攻撃アタックスタック
                                // アルカナの攻撃エンドスタック
                                if (battle_stack != null && battle_stack.Count > 0) {
                                    AppGameData.temporary.arcana_battle_container.prophecy_turn_stack.Add(battle_stack[0]);
                                    battle_stack.RemoveAt(0);
                                }
                            }
							// This is always true after the insert above. Inside, the attacking
							// and joining players are set, player skills are reloaded and the
							// continue callbacks are registered before the turn plays.
							if(AppGameData.temporary.arcana_battle_container.battle_stack.Count > 0) {
	
	                            controller_.major_info.SetAttackPlayer();
	                            controller_.major_info.SetJoiningPlayer();
	
	                            // 念のために上書き
	                            controller_.simulater.ReloadPlayerSkill();
	
	                            // Push関数の指定先を設定
	                            controller_.battle_continue.continue_complete = Continue;
	                            controller_.battle_continue.push_cancel = PushCancel;
	
	                            // **************** ATTACK ****************//
	                            yield return controller_.StartCoroutine(BattleActionV2(rdata));
	                            // Runs after BattleActionV2 has finished, including when that
	                            // coroutine has already fired NextState.
	                            controller_.player_party.SetArcanaSortOder(0, true);
	                            clearUseSkill();
	
	                            // After play, a held winning result marks major_arcana_win_ and
	                            // requests the battle-end transition.
	                            if (AppGameData.temporary.arcana_battle_container.battle_environment.is_get_result
	                                && AppGameData.temporary.arcana_battle_container.battle_environment.is_win) {
	                                controller_.major_info.setIsBattle(false);
									AppGameData.temporary.major_arcana_win_ = true;
	                                AppGameData.temporary.arcana_battle_container.battle_environment.is_win = true;
	                                _animator.SetInteger("BattleStatus", (int)ArcanaDefine.BattleStatus.kArcanaBattleEnd);
	                                _animator.SetTrigger("NextState");
	                                yield break;
	                            }
							}
                        }
                        else{
                            if (AppGameData.temporary.arcana_battle_container.battle_environment.is_get_result &&
                                AppGameData.temporary.arcana_battle_container.battle_environment.is_win) {
                                clearUseSkill();
                                controller_.major_info.setIsBattle(false);
                                AppGameData.temporary.major_arcana_win_ = true;
                                AppGameData.temporary.arcana_battle_container.battle_environment.is_win = true;
                                _animator.SetInteger("BattleStatus", (int)ArcanaDefine.BattleStatus.kArcanaBattleEnd);
                                _animator.SetTrigger("NextState");
                                yield break;
                            }

                            // error_code is 0 on this path. The popup's callback, PushErrorEnd,
                            // starts the round again.
                            API.ErrorCodeList.ErrorCodePopup(error_code, 100, null, PushErrorEnd);
                            yield break;
                        }
                    }
                    else {
                        // The start command was not executable, so no round is played: used skills
                        // are cleared and the state advances.
                        clearUseSkill();
                        _animator.SetTrigger("NextState");
                        controller_.player_party.SetArcanaSortOder(0, true);
                        yield break;
                    }
                }
                else {
                    // Any other code shows a popup whose callback, PushErrorEnd, retries the whole
                    // round.
                    API.ErrorCodeList.ErrorCodePopup(error_code, 100, null, PushErrorEnd);

                    yield break;
                }
            }
            else {
                // A result was already held and no request was sent. A win goes straight to battle
                // end; otherwise the music stops and MajorEnd shows the closing message first.
                if (AppGameData.temporary.arcana_battle_container.battle_environment.is_get_result &&
                    AppGameData.temporary.arcana_battle_container.battle_environment.is_win) {
                    clearUseSkill();
                    controller_.major_info.setIsBattle(false);
                    AppGameData.temporary.major_arcana_win_ = true;
                    AppGameData.temporary.arcana_battle_container.battle_environment.is_win = true;
                    _animator.SetInteger("BattleStatus", (int)ArcanaDefine.BattleStatus.kArcanaBattleEnd);
                    _animator.SetTrigger("NextState");
                    yield break;
                }

                clearUseSkill();
                controller_.major_info.setIsBattle(false);
                CRI.AtomAudioPlayer.StopBGM ();
                controller_.StartCoroutine(MajorEnd());
            }
        }

        /// <summary>
        /// Starts a new round coroutine. The caller must end its own coroutine right after, as the
        /// reconnect branch does.
        /// </summary>
        private void ReconnectedRetry(){
            controller_.StartCoroutine(MajorRoundStartV2());
        }


        /// <summary>
        /// Ends a round played by BattleActionV2. When CheckBattleEnd returns true, any pending
        /// prophecy response is taken first and then NextState fires. When it returns false, the
        /// music stops and MajorEnd runs.
        /// </summary>
        private IEnumerator MajorRoundActionEnd(BattleTurn data)
        {
            // 実際に負けたとき(討伐失敗時) 
            // アルカナＨＰ：０ → 成功
            // プレイヤーＨＰ：０ → 失敗
            if (CheckBattleEnd(data))
            {
                ArcanaBattleContainer ABC = AppGameData.temporary.arcana_battle_container;

                // If a prophecy request was started, this polls once per frame until
                // getprophecy_recv is set.
                if (ABC.is_startGetProphecyAPI) {
                    while (ABC.battle_environment.getprophecy_recv == null) {
                        yield return new WaitForEndOfFrame();
                    }
                    int error_code = AppGameData.temporary.arcana_battle_container.ResponseCode;
                    // The received turns replace prophecy_turn_stack only when ResponseCode is 0
                    // and the list is present. The response and the start flag are cleared either
                    // way.
                    if (error_code == 0 && 
                        ABC.battle_environment.getprophecy_recv.prophecy_turn_stack != null   ) {
                         
                        ABC.prophecy_turn_stack = ABC.battle_environment.getprophecy_recv.prophecy_turn_stack;
                    }
                    ABC.battle_environment.getprophecy_recv = null;
                    ABC.is_startGetProphecyAPI = false;
                }
                _animator.SetTrigger("NextState");
            }
            else
            {
                CRI.AtomAudioPlayer.StopBGM ();
				controller_.StartCoroutine(MajorEnd());
            }
        }

        /// <summary>
        /// Returns false only for a success code with is_get_result set. A success code without a
        /// held result, or any other code, returns true.
        /// </summary>
        private bool CheckBattleEnd(BattleTurn data)
        {
            // 討伐失敗したとき
            if (data.code == (int)Consts.SUCCESS && !AppGameData.temporary.arcana_battle_container.battle_environment.is_get_result){
                return true;
            }
            else if (data.code == (int)Consts.SUCCESS && AppGameData.temporary.arcana_battle_container.battle_environment.is_get_result){
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Copies post-round values into shared state: the barrier meter from the first barrier's
        /// temp_hp, then each slot from the first turn's param_stack. It marks the win when the
        /// response's enemy HP is 0 or less.
        /// </summary>
        private IEnumerator SetVictoryWithParam(BattleTurn api)
        {
            Mathf.Clamp(AppGameData.temporary.arcana_battle_container.barrier_params[0].temp_hp, 0, AppGameData.temporary.arcana_battle_container.barrier_params[0].max_hp);
            AppGameData.temporary.arcana_battle_container.barrier_params[0].current_hp = AppGameData.temporary.arcana_battle_container.barrier_params[0].temp_hp;
            // The meter percent is truncated. For example, temp_hp 1234 of max_hp 5000 gives 100 *
            // 1234 / 5000 = 24.68, which is shown as 24.
            int parsent = (int)(100f * AppGameData.temporary.arcana_battle_container.barrier_params[0].temp_hp / AppGameData.temporary.arcana_battle_container.barrier_params[0].max_hp);
            SceneStateMachine<ArcanaBattleController>.controller.meter.SetMajorBarrierMeter(parsent, (false));

            // Slots are not updated when battle_stack is null or its first turn has no param_stack
            // entries, but the barrier meter above has already been set.
            if (AppGameData.temporary.arcana_battle_container.battle_stack == null) {
                yield break;
            }
            if (AppGameData.temporary.arcana_battle_container.battle_stack[0].param_stack == null) {
                yield break;
            }
            if (AppGameData.temporary.arcana_battle_container.battle_stack[0].param_stack.Count <= 0) {
                yield break;
            }

            for (int i = 0; i < AppGameData.temporary.arcana_battle_container.battle_stack[0].param_stack.Count; i++) {
                int battle_id = AppGameData.temporary.arcana_battle_container.battle_stack[0].param_stack[i].battle_id;

                // Ids outside 0 to 4 are skipped. Id 4 passes this test, so the enemy's entry also
                // takes max HP, HP and skill points in the else branch.
                if (battle_id < 0 || battle_id > 4) {
                    continue;
                }

                // The support slot also has its received skills emptied and its use flag cleared,
                // instead of taking the server's values.
                if (support_deck_pos_ > -1 &&
                    battle_id == support_deck_pos_) {
                    // サポートアルカナはHPをリセットする
                    AppGameData.temporary.arcana_battle_container.arcana_params[battle_id].current_hp = AppGameData.temporary.arcana_battle_container.arcana_params[battle_id].GetMaxHp();
                    Mathf.Clamp(AppGameData.temporary.arcana_battle_container.arcana_params[battle_id].current_hp, 1, AppGameData.temporary.arcana_battle_container.arcana_params[battle_id].GetMaxHp());
                    AppGameData.temporary.arcana_battle_container.arcana_objects[battle_id].parameter.SetMaxHp((AppGameData.temporary.arcana_battle_container.arcana_params[battle_id].GetMaxHp()));
                    AppGameData.temporary.arcana_battle_container.arcana_objects[battle_id].parameter.SetTempHp((AppGameData.temporary.arcana_battle_container.arcana_params[battle_id].GetMaxHp()));

                    AppGameData.temporary.arcana_battle_container.arcana_objects[battle_id].parameter.receive_skills.Clear();
                    AppGameData.temporary.arcana_battle_container.arcana_objects[battle_id].parameter.t_receive_skills.Clear();

                    AppGameData.temporary.arcana_battle_container.arcana_objects[battle_id].parameter.use_skill = false;
                    AppGameData.temporary.arcana_battle_container.arcana_objects[battle_id].SyncReceiveSkills(new List<SkillData>());
                    AppGameData.temporary.arcana_battle_container.arcana_objects[battle_id].SetDisplayStatus();
                }
                else {
                    // Other slots take max HP, HP and skill points straight from the server entry.
                    // The object's temp and current skill points are both set to the same value.
                    AppGameData.temporary.arcana_battle_container.arcana_params[battle_id].max_hp_ = AppGameData.temporary.arcana_battle_container.battle_stack[0].param_stack[i].max_hp_;
                    AppGameData.temporary.arcana_battle_container.arcana_objects[battle_id].parameter.SetMaxHp((AppGameData.temporary.arcana_battle_container.arcana_params[battle_id].GetMaxHp()));

                    AppGameData.temporary.arcana_battle_container.arcana_params[battle_id].current_hp = AppGameData.temporary.arcana_battle_container.battle_stack[0].param_stack[i].current_hp;
                    AppGameData.temporary.arcana_battle_container.arcana_params[battle_id].current_skill_point_ = AppGameData.temporary.arcana_battle_container.battle_stack[0].param_stack[i].current_skill_point_;

                    AppGameData.temporary.arcana_battle_container.arcana_objects[battle_id].parameter.SetTempSkillPoint(AppGameData.temporary.arcana_battle_container.battle_stack[0].param_stack[i].current_skill_point_);
                    AppGameData.temporary.arcana_battle_container.arcana_objects[battle_id].parameter.SetCurrentSkillPoint(AppGameData.temporary.arcana_battle_container.battle_stack[0].param_stack[i].current_skill_point_);

                    AppGameData.temporary.arcana_battle_container.arcana_objects[battle_id].parameter.use_skill = false;
                }
            }

            // A response enemy HP of 0 or less marks the win and zeroes slot 4's HP, so the win
            // checks in BattleActionV2 see a beaten enemy.
            if (api.arcana.hp <= 0) {
                AppGameData.temporary.arcana_battle_container.battle_environment.is_win = true;
                AppGameData.temporary.arcana_battle_container.arcana_params[4].current_hp = 0;
                AppGameData.temporary.arcana_battle_container.arcana_params[4].SetTempHp(0);
                controller_.enemy_arcana.ActiveWeekEffect(false);
            }

            yield return true;
        }


        /// <summary>
        /// Builds the round request from shared state and consumes the one-round inputs.
        /// useProphecy is reset to 0 and useDeathblowArcanaIds is rebuilt, so each request carries
        /// only what was chosen since the last one. current_prophecyCount is saved here for the
        /// gain check after the response.
        /// </summary>
        private BattleEndRequestV2 GetMajorRoundPostV2()
        {
            BattleEndRequestV2 post = new BattleEndRequestV2();
            post.token = AppGameData.temporary.arcana_battle_container.battle_environment.token;
            post.bigArcanaBattleId = AppGameData.temporary.arcana_battle_container.battle_environment.battle_id;
            post.type = AppGameData.temporary.arcana_battle_container.battle_environment.battle_type;
            // A battle_friendMajorBattle of 1 overrides the request type with 8.
            if(AppGameData.temporary.battle_friendMajorBattle ==1)
            {
                post.type = 8;
            }

            if (AppGameData.temporary.arcana_battle_container.useProphecy > 0) {
                post.pv2.useProphecy = AppGameData.temporary.arcana_battle_container.useProphecy;
            }
            AppGameData.temporary.arcana_battle_container.useProphecy = 0;
            AppGameData.temporary.arcana_battle_container.current_prophecyCount = controller_.player_command.current_prophecy_point;

            // A playerSkillId of 0 or less sends the normal-attack act type instead. Target ids
            // are sent only together with a chosen skill.
            if (AppGameData.temporary.arcana_battle_container.playerSkillId > 0) {
                post.pv2.playerSkillId = AppGameData.temporary.arcana_battle_container.playerSkillId;
                post.pv2.playerSkillTargertArcanaIds = AppGameData.temporary.arcana_battle_container.playerSkillTargertArcanaIds;
            }
            else {
                post.pv2.playerSkillId = (int)ArcanaDefine.ActType.kNormalAttack;
            }

            // Lists the index of every arcana object whose use_skill is set. The request holds the
            // container's list itself, not a copy. This runs before clearUseSkill resets the flags
            // after play.
            AppGameData.temporary.arcana_battle_container.useDeathblowArcanaIds.Clear(); 
            for(int i = 0; i < AppGameData.temporary.arcana_battle_container.arcana_objects.Count; i++){
                if (AppGameData.temporary.arcana_battle_container.arcana_objects[i].parameter.use_skill)
                {
                    AppGameData.temporary.arcana_battle_container.useDeathblowArcanaIds.Add(i);
                }
            }
            post.pv2.useDeathblowArcanaIds = AppGameData.temporary.arcana_battle_container.useDeathblowArcanaIds;

            if (AppGameData.temporary.arcana_battle_container.helpArcanaDeckPos > -1) {
                post.pv2.helpArcanaDeckPos = AppGameData.temporary.arcana_battle_container.helpArcanaDeckPos;
            }

            return post;
        }

        /// <summary>
        /// Same request as GetMajorRoundPostV2, but always a normal attack with an empty deathblow
        /// list; it resets useProphecy in the same way.
        /// </summary>
        private BattleEndRequestV2 makeNoneRoundPostV2()
        {
            BattleEndRequestV2 post = new BattleEndRequestV2();
            post.token = AppGameData.temporary.arcana_battle_container.battle_environment.token;
            post.bigArcanaBattleId = AppGameData.temporary.arcana_battle_container.battle_environment.battle_id;
            post.type = AppGameData.temporary.arcana_battle_container.battle_environment.battle_type;
            if (AppGameData.temporary.battle_friendMajorBattle == 1)
            {
                post.type = 8;
            }

            if (AppGameData.temporary.arcana_battle_container.useProphecy > 0)
            {
                post.pv2.useProphecy = AppGameData.temporary.arcana_battle_container.useProphecy;
            }
            AppGameData.temporary.arcana_battle_container.useProphecy = 0;
            AppGameData.temporary.arcana_battle_container.current_prophecyCount = controller_.player_command.current_prophecy_point;

            post.pv2.playerSkillId = (int)ArcanaDefine.ActType.kNormalAttack;

            AppGameData.temporary.arcana_battle_container.useDeathblowArcanaIds.Clear();
            post.pv2.useDeathblowArcanaIds = AppGameData.temporary.arcana_battle_container.useDeathblowArcanaIds;

            if (AppGameData.temporary.arcana_battle_container.helpArcanaDeckPos > -1)
            {
                post.pv2.helpArcanaDeckPos = AppGameData.temporary.arcana_battle_container.helpArcanaDeckPos;
            }

            return post;
        }
        /// <summary>
        /// Builds a single zero-damage player action on the enemy (id 4), with no skill type,
        /// for showing an MP change. Returns null when the recorded recovery is negative.
        /// </summary>
        public BattleTurnActionStack SetPlayerNoneAction() {
            // Only a negative recovery returns null; a recovery of 0 still builds the action.
            if (AppGameData.temporary.arcana_battle_container.player_mp_recovery < 0) {
                return null;
            }

            var skill_stack = new BattleSkillStack();
            int skill_id = 1;
            int target_type = (int)SkillTargetType.ENEMY;

            // The loop runs once, since count is 1. The action has five avoid and five critical
            // probabilities, all 0, and a single reaction on id 4.
            for (int target_count = 0, count = 1; target_count < count; target_count++) {
                var action = new BattleActionStack();
                action.skill_num = (int)ArcanaDefine.EffectType.kNormal;
                action.skill_id = skill_id;
                action.skill_difficulty = (int)ArcanaDefine.NormalAttackDifficulyty.kMeinArcana;
                action.damage = 0;
                action.damage_minimum = false;
                action.target_type = target_type;
                action.targets.Add(4);
                action.damage_swing = (int)ArcanaDefine.CONSTANTS.kConstant_100;
                action.priority = (int)ArcanaDefine.CONSTANTS.kConstant_0;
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
                skill_stack.actions.Add(action);

                var reaction = new BattleReactionStack();
                reaction.id = 4;
                action.reactions.Add(reaction);
            }

            var action_stack = new BattleTurnActionStack();
            // The action is attributed to the player side with one action and receive type None.
            // The MP variant below differs only in the skill id and the MPRecovery type.
            action_stack.id = (int)ArcanaDefine.AttackSide.kPlayer;
            action_stack.action_count = (int)ArcanaDefine.CONSTANTS.kConstant_1;
            action_stack.receive_skill_type.Add((int)SkillType.None);
            action_stack.skills.Add(skill_stack);

            return action_stack;
        }

        /// <summary>
        /// Builds the same single zero-damage action on id 4 as SetPlayerNoneAction, but carrying
        /// the given skill id and marked MPRecovery. Unlike SetPlayerNoneAction, it never returns
        /// null.
        /// </summary>
        public BattleTurnActionStack SetPlayerMPrecoverAction(int skill_id) {

            var skill_stack = new BattleSkillStack();
            int target_type = (int)SkillTargetType.ENEMY;

            for (int target_count = 0, count = 1; target_count < count; target_count++) {
                var action = new BattleActionStack();
                action.skill_num = (int)ArcanaDefine.EffectType.kNormal;
                action.skill_id = skill_id;
                action.skill_difficulty = (int)ArcanaDefine.NormalAttackDifficulyty.kMeinArcana;
                action.damage = 0;
                action.damage_minimum = false;
                action.target_type = target_type;
                action.targets.Add(4);
                action.damage_swing = (int)ArcanaDefine.CONSTANTS.kConstant_100;
                action.priority = (int)ArcanaDefine.CONSTANTS.kConstant_0;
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
                skill_stack.actions.Add(action);

                var reaction = new BattleReactionStack();
                reaction.id = 4;
                action.reactions.Add(reaction);
            }

            var action_stack = new BattleTurnActionStack();
            action_stack.id = (int)ArcanaDefine.AttackSide.kPlayer;
            action_stack.action_count = (int)ArcanaDefine.CONSTANTS.kConstant_1;
            action_stack.receive_skill_type.Add((int)SkillType.MPRecovery);
            action_stack.skills.Add(skill_stack);

            return action_stack;
        }
        /// <summary>
        /// Popup callback for round errors. The flag is ignored, and the round restarts from
        /// MajorRoundStartV2, which reads the ResponseCode stored before the popup.
        /// </summary>
        private void PushErrorEnd(int flag)
        {
            controller_.StartCoroutine(MajorRoundStartV2());
        }

        /// <summary>
        /// Time-over popup callback: clears used skills, stops the music and moves straight to
        /// battle end.
        /// </summary>
        private void PushTimeOver(int flag)
        {
            clearUseSkill();
            CRI.AtomAudioPlayer.StopBGM ();

            _animator.SetInteger("BattleStatus", (int)ArcanaDefine.BattleStatus.kArcanaBattleEnd); // 終了
            _animator.SetTrigger("NextState");
        }

        /// <summary>
        /// メジャーの攻撃
        /// </summary>
        /// <param name="data">Data.</param>
        private IEnumerator BattleActionV2(BattleTurn data) {

            // Plays each turn in battle_stack, which holds one turn after MajorRoundStartV2 has
            // trimmed it. Each turn runs its actions and then its end actions, and the loop stops
            // as soon as battle_finish is set.
            foreach (BattleTurnStack turn_data in AppGameData.temporary.arcana_battle_container.battle_stack) {
                yield return controller_.StartCoroutine(controller_.ArcanaAction(turn_data.action_stack, turn_data));
                if (controller_.battle_finish) {
                    break;
                }
                yield return controller_.StartCoroutine(controller_.EndArcanaAction(turn_data.end_stack, turn_data, false));
                if (controller_.battle_finish) {
                    break;
                }
            }
            yield return new WaitForEndOfFrame();
            // SetVictoryWithParam runs only after the loop, with a one-frame wait on either side.
            yield return controller_.StartCoroutine(SetVictoryWithParam(data));
            yield return new WaitForEndOfFrame();

            bool major_arcana_win = false;
            // ToList()[0] requires at least one entry with battle_id 4 in the first turn's
            // param_stack.
            if (AppGameData.temporary.arcana_battle_container.battle_stack[0].param_stack != null) {
                var enemy_param = new ArcanaObject.Parameter();
                enemy_param = AppGameData.temporary.arcana_battle_container.battle_stack[0].param_stack
                    .Where(a => { return a.battle_id == 4; }).ToList()[0];
                // The enemy counts as beaten here only when both its current HP and its temp HP
                // are 0 or below.
                if (enemy_param!=null &&
                    enemy_param.current_hp <= 0 &&
                    enemy_param.GetTempHp() <= 0)
                {
                    major_arcana_win = true;
                    AppGameData.temporary.arcana_battle_container.battle_environment.is_win = true;
                    AppGameData.temporary.arcana_battle_container.arcana_params[4].current_hp = 0;
                    AppGameData.temporary.arcana_battle_container.arcana_params[4].SetTempHp(0);
                }
            }
            yield return new WaitForEndOfFrame();
            // Any one of six signals ends the battle as a win: the enemy view is dead, the view's
            // temp HP is 0 or less, the param_stack check above passed, a win was already set, the
            // response's enemy HP is 0 or less, or winFlag is 1.
            if (controller_.enemy_arcana.parameter.IsDie() ||
                controller_.enemy_arcana.parameter.GetTempHp() <= 0 ||
                major_arcana_win ||
                AppGameData.temporary.arcana_battle_container.battle_environment.is_win ||
                data.arcana.hp <= 0 ||
                data.winFlag == 1) {
                controller_.major_info.setIsBattle(false);
                AppGameData.temporary.arcana_battle_container.battle_environment.is_win = true;

                _animator.SetInteger("BattleStatus", (int)ArcanaDefine.BattleStatus.kArcanaBattleEnd);
                _animator.SetTrigger("NextState");
                yield break;
            }

            // No party card has temp HP left. BattleLose darkens the screen, shows the lose effect
            // and calls PushCancel; 5 seconds after it returns, this still sets battle end and
            // fires NextState.
            if (controller_.player_party.card_list.Where(p => { return p.parameter.GetTempHp() > 0; }).Count() == 0) {
                CRI.AtomAudioPlayer.StopBGM ();
                controller_.enemy_arcana.ActiveWeekEffect(false);
                controller_.major_info.setIsBattle(false);
                yield return controller_.StartCoroutine(BattleLose());
                yield return new WaitForSeconds(5f);
                _animator.SetInteger("BattleStatus", (int)ArcanaDefine.BattleStatus.kArcanaBattleEnd);
                _animator.SetTrigger("NextState");
                yield break;
            }

            // MajorEnd is started without waiting, and the round-end check below is then
            // skipped.
            if (controller_.battle_finish) {
                // MajorEnd is started here without waiting, and MajorRoundActionEnd below is not
                // run.
                CRI.AtomAudioPlayer.StopBGM ();

                // 戦闘終了
                controller_.enemy_arcana.ActiveWeekEffect(false);
                controller_.major_info.setIsBattle(false);
				controller_.StartCoroutine(MajorEnd());
				yield break;
            }

            // Otherwise MajorRoundActionEnd chooses between the next round and MajorEnd.
            yield return controller_.StartCoroutine(MajorRoundActionEnd(data));
        }

        /// <summary>
        /// Plays the locally simulated battle_stack, then branches on the outcome. A dead enemy, or
        /// one at 0 HP, is a win that saves quest carry-over in quest mode. No living party card is
        /// a loss. A held result ends through MajorEnd, and anything else advances the phase.
        /// </summary>
        private IEnumerator BattleAction() {

            foreach (BattleTurnStack turn_data in AppGameData.temporary.arcana_battle_container.battle_stack) {
                yield return controller_.StartCoroutine(controller_.ArcanaAction(turn_data.action_stack, turn_data));
                if (controller_.battle_finish) {
                    break;
                }
                // Unlike BattleActionV2, battle_finish is not checked after the end actions, and
                // the preemptive flag is passed on.
                yield return controller_.StartCoroutine(controller_.EndArcanaAction(turn_data.end_stack, turn_data, isPreemptiveAttack));
            }

            bool is_die = controller_.enemy_arcana.parameter.IsDie();
            int hp = controller_.enemy_arcana.parameter.GetTempHp();

            if (is_die || hp <= 0) {
                ArcanaBattleContainer ABC = AppGameData.temporary.arcana_battle_container;
                // In quest mode, MP, prophecy points and each card's HP, skill point and received
                // skills are written to quest_takeover.
                if (ABC.battle_environment.battle_mode == (int)BattleMode.Quest) {

                    // HP、スキルポイント、ステルス回数、獲得耐性を保存
                    Academy.GameData.QuestTakeoverData to = ABC.battle_environment.quest_takeover;

                    to.mp = SceneStateMachine<ArcanaBattleController>.controller.player_command.current_mp;
                    to.prophecy_cnt = controller_.player_command.current_prophecy_point;
                    // The lists are cleared first. save is then called once per card that has an
                    // arcana, with empty slots skipped, so cards at 0, 1 and 3 give three calls in
                    // that order.
                    to.hp.Clear();
                    to.add_hp.Clear();
                    to.sp.Clear();

                    to.t_receive_skills.Clear();
                    to.receive_skills.Clear();

                    for (int i = 0; i < controller_.player_party.card_list.Count; i++) {

                        ArcanaObject.Parameter card_param = controller_.player_party.card_list[i].parameter;
                        if (controller_.player_party.card_list[i].arcana == null) {
                            continue;
                        }
                        // HP and received skills come from the container's parameters, while the
                        // skill point comes from the card view's temp value.
                        ArcanaObject.Parameter param = ABC.arcana_params[i];
                        to.save(param.current_hp, card_param.temp_skill_point_, param.t_receive_skills, param.receive_skills);
                    }
                }

                clearUseSkill();
                _animator.SetInteger("BattleStatus", (int)ArcanaDefine.BattleStatus.kArcanaBattleEnd);
                _animator.SetTrigger("NextState");
            }
            else if (controller_.player_party.card_list.Where(p => { return !p.parameter.IsDie(); }).Count() == 0) {
                CRI.AtomAudioPlayer.StopBGM ();
                clearUseSkill();
                int enemy_id = AppGameData.temporary.arcana_battle_container.battle_enemy.id;
                if (GameSystem.arcana_manager.IsJackmanBattle(enemy_id)) {
                    controller_.StartCoroutine(JackmanBattle_lose());
                }
                else {
                    controller_.StartCoroutine(ContinueWait());
                }
            }
            else if (AppGameData.temporary.arcana_battle_container.battle_environment.is_get_result) {
                clearUseSkill();
                CRI.AtomAudioPlayer.StopBGM ();
                controller_.StartCoroutine(MajorEnd());
            }
            else {
                clearUseSkill();
                _animator.SetTrigger("NextState");
            }
        }

        /// <summary>
        /// Runs BattleLose with 2 extra seconds before PushCancel, then removes the lose effect and
        /// stops the looping sound.
        /// </summary>
        private IEnumerator JackmanBattle_lose() {

            controller_.enemy_arcana.ActiveWeekEffect(false);
            yield return controller_.StartCoroutine(BattleLose(2f));

            controller_.DeleteLoseEff();
            controller_.loop_se.Stop();
        }

        private IEnumerator ContinueWait(){
            // resume状態だった時はここからは書き込まない
            if (AppGameData.temporary.arcana_battle_container.resume_state == (int)BattleResumeState.InBattle){
                AppGameData.temporary.arcana_battle_container.resume_state = (int)BattleResumeState.None;
                GameSystem.fade_controller.BackOff();
                GameSystem.fade_controller.FadeOn(10, 1f, Color.black);
                GameSystem.fade_controller.FadeIn();
                GameSystem.scene_manager.ActiveLoadingIcon(false);
            }else{
                // Outside an InBattle resume, the current amethyst count is stored and a Continue
                // resume save is written before the prompt is shown.
                AppGameData.temporary.arcana_battle_container.battle_environment.after_amethyst = GameSystem.user.item_data.amethyst;
                ArcanaBattleResume.BattleSave(BattleResumeState.Continue);
            }

            controller_.player_party.ActiveBattlePartyWeekEffect(false);
            controller_.enemy_arcana.ActiveWeekEffect(false);
            // Darkens the screen, waits lose_wait_time_ (1.5 s by default) and creates the lose
            // effect. It then waits continue_wait_time_ (2 s by default) and shows the prompt
            // whose buttons call Continue or PushCancel.
            GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 15, 15, 0.7f, 0);

            yield return new WaitForSeconds(lose_wait_time_); 

            controller_.CreateLoseEff();

            yield return new WaitForSeconds(continue_wait_time_);

            controller_.battle_continue.Hide(BattleObjectBase.HideStates.Display);
            controller_.battle_continue.ContinueStart();

        }

        /// <summary>
        /// Uses the same save and fade steps as ContinueWait, but calls PushCancel instead of
        /// showing the prompt. With the default times and an offset of 2, PushCancel runs 1.5 + 2 +
        /// 2 = 5.5 seconds after the screen darkens.
        /// </summary>
        private IEnumerator BattleLose(float offset = 0)
        {
            // resume状態だった時はここからは書き込まない
            if (AppGameData.temporary.arcana_battle_container.resume_state == (int)BattleResumeState.InBattle){
                AppGameData.temporary.arcana_battle_container.resume_state = (int)BattleResumeState.None;
                GameSystem.fade_controller.BackOff();
                GameSystem.fade_controller.FadeOn(10, 1f, Color.black);
                GameSystem.fade_controller.FadeIn();
                GameSystem.scene_manager.ActiveLoadingIcon(false);
            }else{
            AppGameData.temporary.arcana_battle_container.battle_environment.after_amethyst = GameSystem.user.item_data.amethyst;
            ArcanaBattleResume.BattleSave(BattleResumeState.Continue);
            }

            GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 15, 15, 0.7f, 0);
            yield return new WaitForSeconds(lose_wait_time_); 
            controller_.CreateLoseEff();

            yield return new WaitForSeconds(continue_wait_time_+ offset); 

            PushCancel();
        }

        // アルカナ戦継続用
        private void Continue()
        {
            // Continue-prompt callback. It restores the battle through the controller and the
            // simulator, refills MP, adds the continue prophecy points and restarts the music. It
            // then sets BattleStatus back to action before firing NextState.
            controller_.Continue();
            GameSystem.fade_controller.BackOff();

            controller_.StopBGM();
            CRI.AtomAudioPlayer.StopAll ();
            controller_.playBGM();
            controller_.DeleteLoseEff();
            controller_.simulater.Continue();
            controller_.player_command.PlayerMPMAX();
            controller_.player_command.AddContinueProphecyPoint();

            // The continue delegates are cleared here; they are registered again by OnStateEnter
            // or by MajorRoundStartV2.
            controller_.battle_continue.AllDelegateClear();

            _animator.SetInteger("BattleStatus", (int)ArcanaDefine.BattleStatus.kArcanaBattleAction);

            controller_.battle_continue.Hide(BattleObjectBase.HideStates.Hide);
            controller_.player_party.ActiveBattlePartyWeekEffect(true);
            controller_.enemy_arcana.ActiveWeekEffect(true);

            _animator.SetTrigger("NextState");
        }

        // アルカナ戦の敗北終了用
        private void PushCancel()
        {
            // Cancel or loss path: removes the darkening, clears the continue callbacks, hides the
            // prompt and starts BattleEnd.
            GameSystem.fade_controller.BackOff();

            controller_.battle_continue.AllDelegateClear();
            controller_.battle_continue.Hide(BattleObjectBase.HideStates.Hide);
            controller_.StartCoroutine(BattleEnd());
        }

        private IEnumerator MajorEnd(BattleTurn data)
        {
            // With a held result, only a win fires the transition here; a held non-win does
            // nothing in this branch.
            if (AppGameData.temporary.arcana_battle_container.battle_environment.is_get_result)
            {
                if (AppGameData.temporary.arcana_battle_container.battle_environment.is_win) {
                    _animator.SetInteger("BattleStatus", (int)ArcanaDefine.BattleStatus.kArcanaBattleEnd);
                    _animator.SetTrigger("NextState");
                }
            }
            else {
                MajorEnd();
            }
            yield break;
        }

        /// <summary>
        /// Shows the BATTLE_TEXT_55 message from the Battle table in the info panel for 2.5
        /// seconds, then goes to battle end.
        /// </summary>
        private IEnumerator MajorEnd()
        {
            controller_.battle_info.Hide(BattleObjectBase.HideStates.MoveDisplay);
            controller_.battle_info.SetEnemyMessage(GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_55").text);

            yield return new WaitForSeconds(2.5f);
            _animator.SetInteger("BattleStatus", (int)ArcanaDefine.BattleStatus.kArcanaBattleEnd);
            _animator.SetTrigger("NextState");
            yield break;
        }

        private IEnumerator MajorFraudEnd()
        {
            // Instead of BattleStatus and NextState, this sets the animator bool Exit once the
            // effect has shown for 5 seconds.
            controller_.battle_info.Hide(BattleObjectBase.HideStates.MoveDisplay);
            controller_.effect_manager.CreateSetDepht("ef_battle_deathblow_arcana_00", 4000, 0);

            yield return new WaitForSeconds(5f);
            _animator.SetBool("Exit", true);
            yield break;
        }

        /***
         * 戦闘終了
         * */
        private IEnumerator BattleEnd()
        {
            // The resume save is deleted first, so a battle that ends here is not resumed; a retry
            // through PushBattleEndErrorEnd deletes it again.
            ArcanaBattleResume.DeleteSave();
            
            ArcanaBattleContainer ABC = AppGameData.temporary.arcana_battle_container;

            // Quest battles are flagged as ended whether or not an end request follows.
            if (ABC.battle_environment.battle_mode == (int)BattleMode.Quest) {
                ABC.battle_environment.is_questEnd = true;
            }

            // The end request is sent only for non-Major battle types without a held result.
            // Otherwise the coroutine ends with no transition of its own.
            if (ABC.battle_environment.battle_type != (int)BattleType.Major &&
                !ABC.battle_environment.is_get_result) {
                // 戦闘終了APIコール
                int damage = 0;
                GameSystem.scene_manager.ActiveLoadingIcon(true);
                API.BattleEndAPI api = new API.BattleEndAPI(controller_);
                BattleEndRequest post = new BattleEndRequest();
                post.id = ABC.battle_environment.battle_id;
                post.arcanaId = ABC.battle_enemy.id;
                post.predictId = ABC.battle_environment.prophecy_id;
                // Damage is reported only for enemies where IsJackmanBattle is true, as slot 4's
                // max HP minus its temp HP. For example, 10000 max with 6500 left sends 3500; all
                // other enemies send 0.
                if (GameSystem.arcana_manager.IsJackmanBattle(ABC.battle_enemy.id)) {
                    damage = ABC.arcana_params[4].max_hp_ - ABC.arcana_params[4].temp_hp_;
                }
                post.damage = damage;

                post.type = ABC.battle_environment.battle_type;
                post.storyId = ABC.battle_environment.storyId;
                post.storyBattleCounter = ABC.battle_environment.storyBattleCounter;

                // Always sent as a lose, end and escape. This coroutine is reached only through
                // PushCancel or its own retry callback.
                post.winFlag = (int)ArcanaDefine.BattleWinFlag.kLose;
                post.endFlag = (int)ArcanaDefine.BattleEndFlag.kEnd;
                post.escapedFlag = (int)ArcanaDefine.BattleEscapedFlag.kEscape;
                post.token = ABC.battle_environment.token;
                post.bigArcanaBattleId = ABC.battle_environment.battle_id;

                APIrequestSkillItem toSkillItemData = new APIrequestSkillItem();
                post.skillItemData.Clear();
                post.skillItemData = toSkillItemData.SetPostSkillItem(post.skillItemData);

                // Quest battles also send the stage id and the current count.
                if (ABC.battle_environment.battle_mode == (int)BattleMode.Quest) {
                    Academy.GameData.BattleQuestInfo info = ABC.battle_environment.quest_info;
                    post.stage_id = info.stage_id;
                    post.stage_cnt = info.cnt_now;
                }

                api.SetPostParam(post);
                yield return controller_.StartCoroutine(api.RequestToPost());

                int error_code = 0;
                if (api == null) {
                    error_code = -1;
                }
                else if (api.data != null) {
                    error_code = api.data.code;

                }
                else if (api.error_data != null) {
                    error_code = api.error_data.code;
                }
                else {
                    error_code = -1;
                }
                GameSystem.scene_manager.ActiveLoadingIcon(false);
                // Success and these three codes all finish the battle: item counts are reset,
                // BattleStatus is set to farewell and the animator gets the Escape trigger. Any
                // other code shows a popup whose callback reruns BattleEnd.
                if (error_code == 0 
                    || error_code == 30022
                    || error_code == 30024
                    || error_code == 20051) {
                    toSkillItemData.UsedItemCountReset();
                    _animator.SetInteger("BattleStatus", (int)ArcanaDefine.BattleStatus.kArcanaBattleFarewell);
                    _animator.SetTrigger("Escape");
                }
                else {
                    API.ErrorCodeList.ErrorCodePopup(error_code, 100, PushBattleEndErrorEnd);
                }
            }
        }

        /// <summary>
        /// Retry callback for the end request; the flag is ignored.
        /// </summary>
        private void PushBattleEndErrorEnd(int flag) {
            controller_.StartCoroutine(BattleEnd());
        }
    }
}

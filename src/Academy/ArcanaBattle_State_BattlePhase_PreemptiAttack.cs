/*
 * Runs the pre-emptive attack step of an arcana battle as an Animator state, reading which side
 * acts first from the shared battle container. When battle_type is 2, PreAttackV2 asks the server
 * for the opening turn. It splits the reply into one turn to play and up to two foreseen turns,
 * plays the actions, writes back HP and skill points, and sets TotalTurn to 0. Other battle types
 * run a local simulation and cut-in, then set TotalTurn to -1. Every path triggers "NextState",
 * data passes only through AppGameData.temporary.arcana_battle_container, and leaving the state
 * hides the cut-in.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Academy
{
    namespace ArcanaBattle
    {
        using Academy.Skill;
        using Academy.GameData;
        
        public class ArcanaBattle_State_BattlePhase_PreemptiAttack : StateMachine.SceneStateMachine<ArcanaBattleController>
        {
            /// <summary>
            /// Target of the last server request, kept so the popup callback AbnormalEnd can repeat
            /// the same request after an error.
            /// </summary>
            GameData.TargetType target_type_;

            // OnStateEnterはStateに遷移した時に呼ばれます
            public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
            {
                // Only battle_type 2 uses the server-driven PreAttackV2; any other type uses the
                // local PreAttack. In both branches, none and any value outside none, enemy and
                // player go straight to the next state.
                base.OnStateEnter(animator, stateInfo, layerIndex);

                // キャストして引数に取る
                TargetType target_type = (TargetType)AppGameData.temporary.arcana_battle_container.prior;

                // 最初に判断して、戦闘が焼き直しか
                if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == 2)
                {
                    // 焼き直し用の戦闘演出メソッドに飛ばす
                    switch (target_type)
                    {
                        // No side attacks first, so the state is left without showing a cut-in.
                        case TargetType.none:
                            // 次へ進む
                            _animator.SetTrigger("NextState");
                            break;
                        case TargetType.enemy:
                            // Enemy and player share one coroutine, hosted by the controller; the
                            // side is passed on so the request and the cut-in know who acts.
                            StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.StartCoroutine(PreAttackV2(target_type));
                            break;
                        case TargetType.player:
                            StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.StartCoroutine(PreAttackV2(target_type));
                            break;
                        default:

                            _animator.SetTrigger("NextState");
                            break;
                    }
                }
                else
                {
                    // 通常のプレアタック
                    switch (target_type)
                    {
                        case TargetType.none:
                            // 次へ進む
                            _animator.SetTrigger("NextState");
                            break;
                        case TargetType.enemy:
                            StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.StartCoroutine(PreAttack(target_type));
                            break;
                        case TargetType.player:
                            StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.StartCoroutine(PreAttack(target_type));
                            break;
                        default:
                            
                            _animator.SetTrigger("NextState");
                            break;
                    }
                }
            }

            // OnStateExitはStateから離れるときに呼ばれます
            override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
            {
                // Hiding here covers both paths: the cut-in left fully shown by PreAttack, or half
                // lowered by PreAttackV2, is removed whenever the state changes.
                base.OnStateExit(animator, stateInfo, layerIndex);

                // 演出終わったら、カットイン削除
                StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.battle_cutin.Hide(BattleObjectBase.HideStates.Hide);
            }

            /// <summary>
            /// Local path: the simulator settles the prior attack, then after 1.2 s the cut-in is
            /// shown for 1.4 s, about 2.6 s in all before advancing.
            /// </summary>
            private IEnumerator PreAttack(TargetType target_type)
            {
                // プレシミュレート
                StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.simulater.SetPriorAttack();

                // リザルトウェイト
                yield return new WaitForSeconds(1.2f);

                // カットイン演出
                StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.battle_cutin.Hide(BattleObjectBase.HideStates.Display);
                StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.battle_cutin.CreateCutin(target_type);

                // 1.発動しました待機
                yield return new WaitForSeconds(1.4f);

                // The local path leaves TotalTurn at -1, whereas every exit of PreAttackV2 sets it
                // to 0.
                _animator.SetInteger("TotalTurn", -1);

                // 次へ進む
                _animator.SetTrigger("NextState");
            }

            /// <summary>
            /// Server path: waits for GetPreAttackMajor to fill the container. It then plays the
            /// first queued turn with cut-in timing, applies round-end skills and returned
            /// parameters, and drops that turn from the queue.
            /// </summary>
            private IEnumerator PreAttackV2(TargetType target_type)
            {
                BattleTurnStack turn_data = new BattleTurnStack();

                // 大アルカナの一部分のみをリクエスト
                yield return StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.StartCoroutine(GetPreAttackMajor(target_type));

                // エラーチェック
                if (AppGameData.temporary.arcana_battle_container.ResponseCode == 30022)
                {
                    // ターン数を0にして強制終了
                    _animator.SetInteger("TotalTurn", 0);

                    // 強制終了
                    _animator.SetTrigger("NextState");
                    // ResponseCode 30022 is set by GetPreAttackMajor when a result was expected
                    // but missing. The turn count is zeroed and the state is left without playing
                    // anything.
                    yield break;
                }

                // Without a queued turn there is nothing to play, so the state ends the same way
                // as in the error case.
                if (AppGameData.temporary.arcana_battle_container.battle_stack == null || AppGameData.temporary.arcana_battle_container.battle_stack.Count <= 0)
                {
                    _animator.SetInteger("TotalTurn", 0);

                    // 強制終了
                    _animator.SetTrigger("NextState");
                    yield break;
                }

                // Only the first entry is the pre-attack turn. After a successful reply with
                // turns, GetPreAttackMajor leaves exactly one entry here.
                turn_data = AppGameData.temporary.arcana_battle_container.battle_stack[0];

                // 待機
                yield return new WaitForSeconds(1.0f);

                // カットインの生成
                StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.battle_cutin.Hide(BattleObjectBase.HideStates.Display);
                StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.battle_cutin.CreateCutin(target_type);

                // 1.発動しました待機
                yield return new WaitForSeconds(1.4f);
                // カットインおろす
                StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.battle_cutin.Hide(BattleObjectBase.HideStates.MoveHalfHide);


                // 各種アクションの実行
                yield return StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.StartCoroutine(StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.ArcanaAction(turn_data.action_stack));

                // The round is set to 1 after the pre-attack actions have played and before the
                // round-end skill update reads the turn.
                AppGameData.temporary.arcana_battle_container.battle_environment.battle_round = 1;

                // ターン終了時のスキルの処理
                StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.RoundUpdateReceiveSkills(turn_data);

                // HPのセット
                yield return StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.StartCoroutine(SetVictoryWithParam(turn_data));

                // バトルインフォ隠す
                StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.battle_info.Hide(BattleObjectBase.HideStates.MoveHide);

                // The played turn is removed from the front of the shared queue; the count check
                // keeps RemoveAt(0) from throwing on an empty list.
                if (AppGameData.temporary.arcana_battle_container.battle_stack.Count > 0)
                {
                    AppGameData.temporary.arcana_battle_container.battle_stack.RemoveAt(0);
                }

                // プレアタックでターン数は0に
                _animator.SetInteger("TotalTurn", 0);

                // 取得がOKだったので次へ進む
                _animator.SetTrigger("NextState");
            }
            /// <summary>
            /// Posts a battle-end v2 request for the opening turn, with the loading icon shown and
            /// the button layer raised only while it runs. Results reach the caller only through
            /// the container, via token, ResponseCode, is_win, battle_stack and
            /// prophecy_turn_stack, or through the error popup.
            /// </summary>
            private IEnumerator GetPreAttackMajor(TargetType target_type)
            {
                target_type_ = target_type;
                // API通信の開始
                GameSystem.scene_manager.ActiveLoadingIcon(true);
                GameSystem.button_controller.NextLayer();
                API.BattleEndAPIv2 api = new API.BattleEndAPIv2(StateMachine.SceneStateMachine<ArcanaBattleController>.controller_);

                API.BattleEndRequestV2 post = GetMajorRoundPost();
                // Replaces the playerSkillId of 1 set in GetMajorRoundPost, so this request sends
                // 0.
                post.pv2.playerSkillId = 0;
                api.SetPostParam(post);
                api.timeout_time = StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.api_timeout_time;
                yield return StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.StartCoroutine(api.RequestToPost());

                // エラーコードの確認
                int error_code = 0;
                // The layer and the icon are restored before the result is examined, so the error
                // popup opens on the normal layer.
                GameSystem.button_controller.BackLayer();
                GameSystem.scene_manager.ActiveLoadingIcon(false);

                // Derives the code: a reply body gives its code, else an error body gives its
                // code, else -1. Only 0 continues; for example, neither body present yields -1 and
                // the popup.
                if (api == null)
                {
                    error_code = -1;
                }
                else if (api.data != null)
                {
                    error_code = api.data.code;
                }
                else if (api.error_data != null)
                {
                    error_code = api.error_data.code;
                }
                else
                {
                    error_code = -1;
                }
                if (error_code == 0)
                {
                    API.BattleTokenBuffer tb = API.BattleEndAPIv2.getData(api.data.token);

                    // The reply is applied only when is_exec reports slot 1 for this token. A
                    // false result leaves the container untouched and shows no popup.
                    if (API.BattleEndAPIv2.is_exec(api.data.token, 1) == true)
                    {
                        tb.is_exec[1] = true;

                        // A null or empty token keeps the previous one, so the next request still
                        // carries a token.
                        if (api.data.token != null && api.data.token.Length > 0)
                        {
                            AppGameData.temporary.arcana_battle_container.battle_environment.token = api.data.token;
                        }

                        // If an earlier attempt already set 30022, this reply is not applied.
                        if (AppGameData.temporary.arcana_battle_container.ResponseCode == 30022)
                        {
                            yield break;
                        }

                        // A missing result while is_get_result is set counts as an invalid battle.
                        // Setting 30022 makes PreAttackV2 end the state with TotalTurn 0.
                        if (api.data.rv2 == null && AppGameData.temporary.arcana_battle_container.battle_environment.is_get_result == true)
                        {
                            //バトルが正しいものでなければ戻る
                            AppGameData.temporary.arcana_battle_container.ResponseCode = 30022;
                            yield break;
                        }

                        // hpが0以下ならヴィクトリー
                        if (api.data.arcana.hp <= 0)
                        {
                            // An arcana HP of 0 or less in the reply flags the win at once, before
                            // any action of the turn is shown.
                            AppGameData.temporary.arcana_battle_container.battle_environment.is_win = true;
                        }

                        // ユーザースキルの空打ち
                        StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.simulater.ResetUserSkill();

                        // バトルを変換
                        APIresponseToStack exchange = new APIresponseToStack();

                        // Stays empty unless rv2 carries turns; in that case neither battle_stack
                        // nor prophecy_turn_stack is changed.
                        List<BattleTurnStack> battle_stack = new List<BattleTurnStack>();

                        // The split is identical for enemy and player. The first converted turn
                        // replaces battle_stack, the next up to two become prophecy_turn_stack,
                        // and further turns are dropped. For example, four turns T0 to T3 give
                        // battle_stack [T0] and prophecy [T1, T2], and T3 is discarded; one turn
                        // gives [T0] and an empty prophecy.
                        if (api.data.rv2 != null && api.data.rv2.all_stack != null && api.data.rv2.all_stack.Count > 0)
                        {
                            battle_stack = exchange.ToStack(api.data.rv2);

                            if (target_type == TargetType.enemy)
                            {
                                // プレアタックの形ではなく、次に行うべき形で行う必要がある
                                AppGameData.temporary.arcana_battle_container.battle_stack.Clear();
                                // Clear followed by Insert(0) leaves exactly one entry in the
                                // shared queue.
                                AppGameData.temporary.arcana_battle_container.battle_stack.Insert(0, battle_stack[0]);
                                battle_stack.RemoveAt(0);

                                AppGameData.temporary.arcana_battle_container.prophecy_turn_stack.Clear();
                                if (battle_stack != null && battle_stack.Count > 0)
                                {
                                    AppGameData.temporary.arcana_battle_container.prophecy_turn_stack.Add(battle_stack[0]);
                                    battle_stack.RemoveAt(0);

                                    // もし存在したらもう1ターン詰める
                                    if (battle_stack != null && battle_stack.Count > 0)
                                    {
                                        AppGameData.temporary.arcana_battle_container.prophecy_turn_stack.Add(battle_stack[0]);
                                        battle_stack.RemoveAt(0);
                                    }
                                }
                            }
                            else if (target_type == TargetType.player)
                            {
                                AppGameData.temporary.arcana_battle_container.battle_stack.Clear();
                                AppGameData.temporary.arcana_battle_container.battle_stack.Insert(0, battle_stack[0]);
                                battle_stack.RemoveAt(0);

                                AppGameData.temporary.arcana_battle_container.prophecy_turn_stack.Clear();
                                if (battle_stack != null && battle_stack.Count > 0)
                                {
                                    AppGameData.temporary.arcana_battle_container.prophecy_turn_stack.Add(battle_stack[0]);
                                    battle_stack.RemoveAt(0);

                                    // もし存在したらもう1ターン詰める
                                    if (battle_stack != null && battle_stack.Count > 0)
                                    {
                                        AppGameData.temporary.arcana_battle_container.prophecy_turn_stack.Add(battle_stack[0]);
                                        battle_stack.RemoveAt(0);
                                    }
                                }
                            }
                            else
                            {
                                // A target other than enemy or player reaches the popup even
                                // though the code is 0; its callback repeats the request.
                                API.ErrorCodeList.ErrorCodePopup(error_code, 100, null, AbnormalEnd);
                            }
                        }
                    }
                }
                else
                {
                    // Any non-zero code shows the error popup, with AbnormalEnd as its callback.
                    API.ErrorCodeList.ErrorCodePopup(error_code, 100, null, AbnormalEnd);
                }
            }

            /// <summary>
            /// Popup callback: ignores the flag and reruns GetPreAttackMajor with the saved
            /// target_type_ as a separate coroutine on the controller.
            /// </summary>
            private void AbnormalEnd(int Flag)
            {
                StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.StartCoroutine(GetPreAttackMajor(target_type_));
            }

            /// <summary>
            /// Builds the request from the current battle environment: token, battle id, and
            /// battle_type as type. No prophecy, no skill targets, no deathblow arcana and help
            /// position -1 are sent.
            /// </summary>
            private API.BattleEndRequestV2 GetMajorRoundPost()
            {
                API.BattleEndRequestV2 post = new API.BattleEndRequestV2();

                post.token = AppGameData.temporary.arcana_battle_container.battle_environment.token;
                post.bigArcanaBattleId = AppGameData.temporary.arcana_battle_container.battle_environment.battle_id;
                post.type = AppGameData.temporary.arcana_battle_container.battle_environment.battle_type;
                if (AppGameData.temporary.battle_friendMajorBattle == 1)
                {
                    // When battle_friendMajorBattle is 1, type 8 is sent instead of the
                    // environment's battle_type.
                    post.type = 8;
                }
                post.pv2.useProphecy = 0;
                post.pv2.playerSkillId = 1;
                post.pv2.playerSkillTargertArcanaIds = null;
                post.pv2.useDeathblowArcanaIds = null;
                post.pv2.helpArcanaDeckPos = -1;

                return post;
            }


            /// <summary>
            /// Writes the turn's results into the container and the arcana objects. The barrier is
            /// updated first, then HP and skill points for ids 0 to 4, then entry 4 is checked for
            /// the win.
            /// </summary>
            private IEnumerator SetVictoryWithParam(BattleTurnStack data)
            {
                // バリアをセット
                Mathf.Clamp(AppGameData.temporary.arcana_battle_container.barrier_params[0].temp_hp, 0, AppGameData.temporary.arcana_battle_container.barrier_params[0].max_hp);
                // The barrier's current HP takes temp_hp as it stands.
                AppGameData.temporary.arcana_battle_container.barrier_params[0].current_hp = AppGameData.temporary.arcana_battle_container.barrier_params[0].temp_hp;

                // The percentage is truncated toward zero: temp_hp 350 of max_hp 1000 gives 35,
                // and 999 of 1000 gives 99.
                int parsent = (int)(100f * AppGameData.temporary.arcana_battle_container.barrier_params[0].temp_hp / (float)AppGameData.temporary.arcana_battle_container.barrier_params[0].max_hp);
                StateMachine.SceneStateMachine<ArcanaBattleController>.controller.meter.SetMajorBarrierMeter(parsent, false);

                // With no parameter entries, only the barrier is updated and the win check below
                // is skipped as well.
                if (data.param_stack == null)
                {
                    yield break;
                }
                if (data.param_stack.Count <= 0)
                {
                    yield break;
                }

                for (int i = 0; i < data.param_stack.Count; i++)
                {
                    int battle_id = data.param_stack[i].battle_id;

                    // Ids above 4 are ignored; 0 to 4 index arcana_params and arcana_objects, and
                    // 4 is the entry the win check reads.
                    if (battle_id > 4)
                    {
                        continue;
                    }

                    // The help arcana, when one is set (position above -1), is restored to full HP
                    // and cleared of received skills instead of taking the reply's values.
                    if (AppGameData.temporary.arcana_battle_container.helpArcanaDeckPos > -1 && battle_id == AppGameData.temporary.arcana_battle_container.helpArcanaDeckPos)
                    {
                        // ヘルプアルカナのHPを最大化
                        AppGameData.temporary.arcana_battle_container.arcana_params[battle_id].current_hp = AppGameData.temporary.arcana_battle_container.arcana_params[battle_id].GetMaxHp();
                        Mathf.Clamp(AppGameData.temporary.arcana_battle_container.arcana_params[battle_id].current_hp, 1, AppGameData.temporary.arcana_battle_container.arcana_params[battle_id].GetMaxHp());
                        AppGameData.temporary.arcana_battle_container.arcana_objects[battle_id].parameter.current_hp = AppGameData.temporary.arcana_battle_container.arcana_params[battle_id].GetMaxHp();
                        AppGameData.temporary.arcana_battle_container.arcana_objects[battle_id].parameter.SetMaxHp(AppGameData.temporary.arcana_battle_container.arcana_params[battle_id].GetMaxHp());
                        AppGameData.temporary.arcana_battle_container.arcana_objects[battle_id].parameter.SetTempHp(AppGameData.temporary.arcana_battle_container.arcana_params[battle_id].GetMaxHp());

                        // ヘルプアルカナのスキルはあまり考慮しない
                        AppGameData.temporary.arcana_battle_container.arcana_objects[battle_id].parameter.receive_skills.Clear();
                        AppGameData.temporary.arcana_battle_container.arcana_objects[battle_id].parameter.t_receive_skills.Clear();
                        AppGameData.temporary.arcana_battle_container.arcana_objects[battle_id].parameter.use_skill = false;
                        // Syncing an empty list shows no received skills before the status display
                        // is redrawn.
                        AppGameData.temporary.arcana_battle_container.arcana_objects[battle_id].SyncReceiveSkills(new List<SkillData>());
                        AppGameData.temporary.arcana_battle_container.arcana_objects[battle_id].SetDisplayStatus();
                        continue;
                    }

                    // HP処理
                    AppGameData.temporary.arcana_battle_container.arcana_params[battle_id].current_hp = data.param_stack[i].current_hp;

                    // 保持スキルポイントの処理
                    AppGameData.temporary.arcana_battle_container.arcana_params[battle_id].current_skill_point_ = data.param_stack[i].current_skill_point_;
                    // Skill points go to the param record and to both the temp and current values
                    // of the object, so all three match.
                    AppGameData.temporary.arcana_battle_container.arcana_objects[battle_id].parameter.SetTempSkillPoint(data.param_stack[i].current_skill_point_);
                    AppGameData.temporary.arcana_battle_container.arcana_objects[battle_id].parameter.SetCurrentSkillPoint(data.param_stack[i].current_skill_point_);

                    // 待機形態に戻す
                    AppGameData.temporary.arcana_battle_container.arcana_objects[battle_id].parameter.use_skill = false;
                }

                // 大アルカナのHPが0以下ならフラグを立てる
                if (AppGameData.temporary.arcana_battle_container.arcana_params[4].current_hp <= 0)
                {
                    // Entry 4 at 0 or below flags the win and pins current and temp HP at 0; for
                    // example, -120 becomes 0.
                    AppGameData.temporary.arcana_battle_container.battle_environment.is_win = true;
                    AppGameData.temporary.arcana_battle_container.arcana_params[4].current_hp = 0;
                    AppGameData.temporary.arcana_battle_container.arcana_params[4].SetTempHp(0);
                }

                yield return true;
            }
        }
    }
}

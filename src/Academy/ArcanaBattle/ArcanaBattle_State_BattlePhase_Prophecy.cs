/*
 * Animator state that, on entry, decides whether to play a preview of the coming turn or to fire
 * NextState at once, using ProphecyV2 for battle_type 2 and Prophecy for all other battles. Each
 * path stores a probability in the shared arcana_battle_container, hands the prophecy panel its
 * continue and end callbacks, moves the meter and command UI aside, and starts a coroutine on the
 * controller. That coroutine fades mono_tone in and plays the predicted action. The continue
 * callback refreshes each arcana's display and reruns the coroutine with no start wait, so the
 * preview can be replayed. The end callback restores the UI and fires NextState, and OnStateExit
 * clears the probability flag after automatic prophecies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Academy.ArcanaBattle
{
    public class ArcanaBattle_State_BattlePhase_Prophecy : StateMachine.SceneStateMachine<ArcanaBattleController>
    {
        /// <summary>
        /// Copy of the Animator bool Prophecy taken on entry. Later branches (the 100 override,
        /// BackLayer, which stack entry V2 plays, exit cleanup) read this copy, since
        /// ProphecyPushEnd_ sets the parameter itself to false.
        /// </summary>
        bool prophecy_type_;

        /// <summary>
        /// Start wait for the first run of a simulate coroutine. It is split into five slices of
        /// 0.05 s so that a skip is noticed between slices; continue reruns pass 0 instead.
        /// </summary>
        float ProphecySimulateWait=0.25f;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // Value that AutoProphecyAuthority() must return for an automatic prophecy to be
            // allowed.
            bool auto_prophecy_authority = true;
            base.OnStateEnter(animator, stateInfo, layerIndex);

            // BattleStatus is reset to 0 before any branch, so every exit path leaves it at 0.
            animator.SetInteger("BattleStatus", 0);
            prophecy_type_ = animator.GetBool("Prophecy");

            if(AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == 2)
            {
                //semillaドラゴン討伐
                if (!AppGameData.temporary.arcana_battle_container.battle_environment.is_get_result)
                {
                    // Plays when the Prophecy bool is set or autoProphecy is above zero. With
                    // autoProphecy 0 and no request, or once is_get_result is true, control falls
                    // through to NextState.
                    if(prophecy_type_ || (!prophecy_type_ && AppGameData.temporary.arcana_battle_container.autoProphecy > 0))
                    {
                        ProphecyV2();
                        return;
                    }
                }
            }
            else
            {
                bool _isNextMaxturn = false;
                // When the next round reaches major_max_turn, abs and autoAuth are forced false,
                // so only an explicit Prophecy request can start a preview.
                _isNextMaxturn = isNextMaxturn();
                bool abs = false;
                bool turnCheck = false;
                bool autoAuth = false;

                if (!_isNextMaxturn)
                {
                    if (!prophecy_type_)
                    {
                        // Only called for automatic prophecies, and before abs_prophecy_authority
                        // is read on the next line.
                        controller_.player_command.GetProphecyAuthority();
                    }
                    abs = !AppGameData.temporary.arcana_battle_container.abs_prophecy_authority;
                    // An automatic prophecy also needs TotalTurn above zero; a TotalTurn of 0 or
                    // below blocks it.
                    turnCheck = 0 < animator.GetInteger("TotalTurn");
                    autoAuth = (controller_.simulater.AutoProphecyAuthority() == auto_prophecy_authority);
                }
                else
                {
                    abs = false;
                    turnCheck = animator.GetInteger("TotalTurn") > 0;
                    autoAuth = false;
                }
                // Plays when all three automatic checks pass, or for any explicit request. For
                // example, abs true, TotalTurn 3 and authority true calls Prophecy(); with abs
                // false it goes to NextState unless Prophecy is set.
                if ((abs && (turnCheck) && (autoAuth)) || prophecy_type_)
                {
                    Debug.Log("Prophecy:  AbsProphecyAuthority=" + abs + ", TurnCheck=" + turnCheck + ", AutoProphecyAuthorityCheck" + autoAuth + ", prophecy_type_=" + prophecy_type_ + "");
                    Prophecy();
                    return;
                }
            }
            // Reached only when no preview starts; otherwise ProphecyPushEnd_ fires NextState
            // later.
            animator.SetTrigger("NextState");
        }

        /// <summary>
        /// True when the round after battle_round reaches major_max_turn. For example, a max of 5
        /// at round 4 gives 5 &lt;= 5, which is true; a max of -1 or battle_type 2 always gives
        /// false.
        /// </summary>
        bool isNextMaxturn()
        {
            bool ret = false;
            int maxturn = AppGameData.temporary.arcana_battle_container.battle_enemy.major_max_turn;
            int battleTurn = AppGameData.temporary.arcana_battle_container.battle_environment.battle_round;

            //semillaドラゴン討伐でない かつ 判定対象が有効 かつ 判定
            if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_type != 2 && maxturn != -1 && maxturn <= battleTurn + 1)
            {
                ret = true;
            }
            return ret;
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateExit(animator, stateInfo, layerIndex);

            // After an automatic prophecy the flag is cleared, so the next entry computes
            // prophecy_probability again. For battle_type 2, autoProphecy is also zeroed, so the
            // next entry auto-plays only if it is raised again.
            if (!prophecy_type_)
            {
                AppGameData.temporary.arcana_battle_container.is_prophecy_probability = false;
                
                if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == 2)
                {
                    AppGameData.temporary.arcana_battle_container.autoProphecy = 0;
                }
            }

            // Runs on every exit, whether or not a preview played.
            controller_.enemy_arcana.NameDisplay(true);
        }

        void Prophecy()
        {
            // Only the first call after the flag is cleared asks the simulater for a probability;
            // while the flag stays set, the stored value is reused.
            if(!AppGameData.temporary.arcana_battle_container.is_prophecy_probability)
            {
                AppGameData.temporary.arcana_battle_container.is_prophecy_probability = true;
                AppGameData.temporary.arcana_battle_container.prophecy_probability = controller_.simulater.SetProphecyQueue(prophecy_type_);
            }
            // The prophecy panel invokes these: continue replays the preview and end closes it.
            controller_.battle_Prophecy.push_continue = ProphecyPushContinue;
            controller_.battle_Prophecy.push_end = ProphecyPushEnd;

            // The meter slides away with its button off, and the commands half-hide while the
            // panel shows. ProphecyPushEnd_ reverses each of these steps.
            controller_.meter.Hide(BattleObjectBase.HideStates.MoveHide);
            controller_.meter.MeterButton(false);
            controller_.player_command.Hide(BattleObjectBase.HideStates.MoveHalfHide);
            controller_.battle_Prophecy.Hide(BattleObjectBase.HideStates.Display);

            controller_.battle_Prophecy.BattleProphecyStart(AppGameData.temporary.arcana_battle_container.battle_environment.reverse, prophecy_type_, AppGameData.temporary.arcana_battle_container.prophecy_probability);

            CRI.AtomAudioPlayer.Play("BATTLE_PROPHECY_CUTIN_03", false, false);

            controller_.StartCoroutine(ProphecySimulate(ProphecySimulateWait));
        }

        void ProphecyV2()
        {
            if (!AppGameData.temporary.arcana_battle_container.is_prophecy_probability)
            {
                AppGameData.temporary.arcana_battle_container.is_prophecy_probability = true;
                // V2 takes its probability from autoProphecyProbability rather than the simulater.
                // An explicit request then sets it to 100 on every entry, even when the flag was
                // already set.
                AppGameData.temporary.arcana_battle_container.prophecy_probability = AppGameData.temporary.arcana_battle_container.autoProphecyProbability;
            }
            if (prophecy_type_)
            {
                AppGameData.temporary.arcana_battle_container.prophecy_probability = 100;
            }
            
            // Continue goes to the V2 variant so that replays rerun ProphecySimulateV2; the end
            // callback is shared.
            controller_.battle_Prophecy.push_continue = ProphecyPushContinueV2;
            controller_.battle_Prophecy.push_end = ProphecyPushEnd;

            controller_.meter.Hide(BattleObjectBase.HideStates.MoveHide);
            controller_.meter.MeterButton(false);
            controller_.player_command.Hide(BattleObjectBase.HideStates.MoveHalfHide);
            controller_.battle_Prophecy.Hide(BattleObjectBase.HideStates.Display);

            controller_.battle_Prophecy.BattleProphecyStart(AppGameData.temporary.arcana_battle_container.battle_environment.reverse, prophecy_type_, AppGameData.temporary.arcana_battle_container.prophecy_probability);

            CRI.AtomAudioPlayer.Play("BATTLE_PROPHECY_CUTIN_03", false, false);

            controller_.StartCoroutine(ProphecySimulateV2(ProphecySimulateWait));
        }

        /// <summary>
        /// Runs CheckSkillPoint, waits start_wait, fades mono_tone up to 1, plays the stored action
        /// and waits for it, pauses up to 0.5 s, then hides battle_info and shows the percentage. A
        /// skip seen during the wait or the fade ends the coroutine through prophecy_skip, which
        /// applies the same final UI at once.
        /// </summary>
        IEnumerator ProphecySimulate(float start_wait)
        {
            controller_.CheckSkillPoint();

            //ウェイト指定しているなら割り込み確認しながらウェイト
            if (0 < start_wait)
            {
                int div_num = 5;
                for (int wait_count = 0; wait_count < div_num; wait_count++)
                {
                    if (AppGameData.temporary.arcana_battle_container.prophecy_skip)
                    {
                        prophecy_skip(false);
                        yield break; 
                    }
                    else
                    {
                        // For example, a start_wait of 0.25 gives five waits of 0.05 s, with the
                        // skip flag checked before each one.
                        yield return new WaitForSeconds(start_wait / (float)div_num);
                    }
                }
            }

            // Rises by Time.deltaTime per frame, so each missing unit of volume takes about one
            // second. A volume already at 1 or above skips the loop.
            while (controller_.mono_tone.tone_volume < 1f)
            {
                if (AppGameData.temporary.arcana_battle_container.prophecy_skip)
                {
                    prophecy_skip(false);
                    yield break;
                }
                else
                {
                    controller_.mono_tone.tone_volume += Time.deltaTime;
                    yield return null;
                }
            }

            // The skip flag is not checked while this runs; the loop below only shortens the pause
            // that follows.
            yield return controller_.StartCoroutine(controller_.ProphecyAction(AppGameData.temporary.arcana_battle_container.prophecy_turn_action, AppGameData.temporary.arcana_battle_container.prophecy_nope));

            //StartCoroutine内から未来演出をスキップできないのでモノクロから色付きに戻す前に再度、割り込み確認をする
            if(!AppGameData.temporary.arcana_battle_container.prophecy_skip)
            {
                // Five steps of 0.1 s, so at most 0.5 s. A skip breaks out early, but the UI steps
                // below still run.
                for (int wait_count = 0; wait_count < 5; wait_count++)
                {
                    if (AppGameData.temporary.arcana_battle_container.prophecy_skip)
                    {
                        break;
                    }
                    else
                    {
                        yield return new WaitForSeconds(0.1f);
                    }
                }
            }

            //UI処理
            controller_.battle_info.Hide(BattleObjectBase.HideStates.MoveHide);
            controller_.battle_Prophecy.DisplayPercentage(true);
        }

        /// <summary>
        /// Same sequence as ProphecySimulate, except that the action to play is first chosen from
        /// prophecy_turn_stack.
        /// </summary>
        IEnumerator ProphecySimulateV2(float start_wait)
        {
            controller_.CheckSkillPoint();

            //ウェイト指定しているなら割り込み確認しながらウェイト
            if (0 < start_wait)
            {
                int div_num = 5;
                for (int wait_count = 0; wait_count < div_num; wait_count++)
                {
                    if (AppGameData.temporary.arcana_battle_container.prophecy_skip)
                    {
                        prophecy_skip(false);
                        yield break;
                    }
                    else
                    {
                        yield return new WaitForSeconds(start_wait / (float)div_num);
                    }
                }
            }

            while (controller_.mono_tone.tone_volume < 1f)
            {
                if (AppGameData.temporary.arcana_battle_container.prophecy_skip)
                {
                    prophecy_skip(false);
                    yield break;
                }
                else
                {
                    controller_.mono_tone.tone_volume += Time.deltaTime;
                    yield return null;
                }
            }

            // A missing or empty stack sets prophecy_turn_action to null, and that null is what
            // ProphecyAction receives.
            if(AppGameData.temporary.arcana_battle_container.prophecy_turn_stack == null || AppGameData.temporary.arcana_battle_container.prophecy_turn_stack.Count <= 0)
            {
                Debug.LogWarning("再生できる予知結果がありません.");
                AppGameData.temporary.arcana_battle_container.prophecy_turn_action = null;
            }
            
            if (AppGameData.temporary.arcana_battle_container.prophecy_turn_stack != null && 0 < AppGameData.temporary.arcana_battle_container.prophecy_turn_stack.Count)
            {
                if (!prophecy_type_)
                {
                    // An automatic prophecy with two or more entries plays the second entry;
                    // otherwise the first is played, and an explicit request always plays the
                    // first. A null entry leaves prophecy_turn_action unchanged, a null
                    // action_stack sets it to null, and only action_stack[0] is taken.
                    if (1 < AppGameData.temporary.arcana_battle_container.prophecy_turn_stack.Count)
                    {
                        //二つ目が自動使用できない
                        if (AppGameData.temporary.arcana_battle_container.prophecy_turn_stack[1] != null)
                        {
                            if(AppGameData.temporary.arcana_battle_container.prophecy_turn_stack[1].action_stack == null)
                            {
                                AppGameData.temporary.arcana_battle_container.prophecy_turn_action = null;
                            }
                            else 
                            {
                                AppGameData.temporary.arcana_battle_container.prophecy_turn_action = AppGameData.temporary.arcana_battle_container.prophecy_turn_stack[1].action_stack[0];
                            }
                        }
                    }
                    else
                    {
                        //通常再生
                        if (AppGameData.temporary.arcana_battle_container.prophecy_turn_stack[0] != null)
                        {
                            if (AppGameData.temporary.arcana_battle_container.prophecy_turn_stack[0].action_stack == null)
                            {
                                AppGameData.temporary.arcana_battle_container.prophecy_turn_action = null;
                            }
                            else
                            {
                                AppGameData.temporary.arcana_battle_container.prophecy_turn_action = AppGameData.temporary.arcana_battle_container.prophecy_turn_stack[0].action_stack[0];
                            }
                        }
                    }
                }
                else
                {
                    //通常再生
                    if (AppGameData.temporary.arcana_battle_container.prophecy_turn_stack[0] != null)
                    {
                        if (AppGameData.temporary.arcana_battle_container.prophecy_turn_stack[0].action_stack == null)
                        {
                            AppGameData.temporary.arcana_battle_container.prophecy_turn_action = null;
                        }
                        else
                        {
                            AppGameData.temporary.arcana_battle_container.prophecy_turn_action = AppGameData.temporary.arcana_battle_container.prophecy_turn_stack[0].action_stack[0];
                        }
                    }
                }
            }

            // Plays whatever prophecy_turn_action was left by the selection above.
            yield return controller_.StartCoroutine(controller_.ProphecyAction(AppGameData.temporary.arcana_battle_container.prophecy_turn_action, AppGameData.temporary.arcana_battle_container.prophecy_nope));

            //StartCoroutine内から未来演出をスキップできないのでモノクロから色付きに戻す前に再度、割り込み確認をする
            if (!AppGameData.temporary.arcana_battle_container.prophecy_skip)
            {
                for (int wait_count = 0; wait_count < 5; wait_count++)
                {
                    if (AppGameData.temporary.arcana_battle_container.prophecy_skip)
                    {
                        break;
                    }
                    else
                    {
                        yield return new WaitForSeconds(0.1f);
                    }
                }
            }

            //UI処理
            controller_.battle_info.Hide(BattleObjectBase.HideStates.MoveHide);
            controller_.battle_Prophecy.DisplayPercentage(true);
        }

        /// <summary>
        /// Ends the preview at once by forcing mono_tone fully on and running the same UI steps the
        /// simulate coroutines end with.
        /// </summary>
        void prophecy_skip(bool is_major)
        {
            controller_.mono_tone.tone_volume = 1f;
            
            controller_.battle_info.Hide(BattleObjectBase.HideStates.MoveHide);
            controller_.battle_Prophecy.DisplayPercentage(true);
        }

        /// <summary>
        /// Replay callback. It pushes each arcana's simulated status, HP and skills to its display
        /// with a 2 s switch, hides the percentage, and lets ContinueWaitV2 rerun the preview.
        /// </summary>
        void ProphecyPushContinueV2()
        {
            controller_.isSkillBalloonView = false;

            //シミュレーションの結果をViewに反映
            foreach (ArcanaObject arcana in AppGameData.temporary.arcana_battle_container.arcana_objects)
            {
                arcana.SetDisplayStatus();
                arcana.SyncHP();
                arcana.SyncSkill(true);
                //表示を変更
                arcana.ChangeDisplayStatus(true, true, 2f);
            }
            
            controller_.battle_Prophecy.DisplayPercentage(false);
            controller.StartCoroutine(ContinueWaitV2());
        }

        /// <summary>
        /// Waits 0.5 s unless skipping, then restores skill points and turns skill balloons back on
        /// (the callback turned them off). It reruns ProphecySimulateV2 with no start wait, which
        /// calls CheckSkillPoint again.
        /// </summary>
        IEnumerator ContinueWaitV2()
        {
            if (!AppGameData.temporary.arcana_battle_container.prophecy_skip)
            {
                yield return new WaitForSeconds(0.5f);
            }
            controller_.RestoreSkillPoint();
            controller_.isSkillBalloonView = true;
            //コルーチン直列書き起こし
            controller_.StartCoroutine(ProphecySimulateV2(0.0f));
        }

        /// <summary>
        /// Same as ProphecyPushContinueV2, except that ContinueWait reruns ProphecySimulate.
        /// </summary>
        void ProphecyPushContinue()
        {
            controller_.isSkillBalloonView = false;

            //シミュレーションの結果をViewに反映
            foreach (ArcanaObject arcana in AppGameData.temporary.arcana_battle_container.arcana_objects)
            {
                arcana.SetDisplayStatus();
                arcana.SyncHP();
                arcana.SyncSkill(true);
                //表示を変更
                arcana.ChangeDisplayStatus(true, true, 2f);
            }

            controller_.battle_Prophecy.DisplayPercentage(false);
            controller.StartCoroutine(ContinueWait());
        }

        /// <summary>
        /// Same as ContinueWaitV2, but it restarts ProphecySimulate.
        /// </summary>
        IEnumerator ContinueWait()
        {
            if (!AppGameData.temporary.arcana_battle_container.prophecy_skip)
            {
                yield return new WaitForSeconds(0.5f);
            }
            controller_.RestoreSkillPoint();
            controller_.isSkillBalloonView = true;
            //コルーチン直列書き起こし
            controller_.StartCoroutine(ProphecySimulate(0.0f));
        }

        /// <summary>
        /// End callback; it runs as a coroutine so that the 0.3 s delay can elapse first.
        /// </summary>
        void ProphecyPushEnd(int data)
        {
            controller_.StartCoroutine(ProphecyPushEnd_(data));
        }

        /// <summary>
        /// After 0.3 s it closes the panel, undoes the UI swap made by Prophecy or ProphecyV2, and
        /// fires NextState. BackLayer is called only for an explicit request.
        /// </summary>
        IEnumerator ProphecyPushEnd_(int data)
        {
            yield return new WaitForSeconds(0.3f);

            if (prophecy_type_)
            {
                GameSystem.button_controller.BackLayer();
            }
            controller_.isSkillBalloonView = false;

            controller_.RestoreSkillPoint();

            controller_.battle_Prophecy.End();

            controller_.meter.Hide(BattleObjectBase.HideStates.MoveDisplay);
            controller_.meter.MeterButton(true);
            controller_.player_command.Hide(BattleObjectBase.HideStates.MoveDisplay);
            controller_.battle_Prophecy.Hide(BattleObjectBase.HideStates.Hide);

            _animator.SetTrigger("NextState");
            // Cleared so that the next entry treats the preview as automatic unless Prophecy is
            // set again.
            _animator.SetBool("Prophecy", false);
        }

    }
}

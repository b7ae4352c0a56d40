/*
 * Runs the enemy appearance sequence of a battle as an Animator state, then fires the "NextState"
 * trigger. On entry it picks a path by battle mode. Some cases advance at once, grimoire zako
 * battles and intermediate quest encounters use the short quest_skip reveal, and every other case
 * starts the Minor (arcana) or Major (crysta) intro coroutine on the controller. The intro waits
 * in ticks scaled by _wait_time, may play a reversed-card animation whose fade_end callback starts
 * Meter, and Meter shows the capture meter before triggering NextState. FastSkip and PushSkip cut
 * _wait_time to 0.25, set the container's is_fast_skip and hand off to FewWait, which waits for
 * isProductionFinish; is_nextstate lets only one of Meter and FewWait fire the trigger.
 */
using UnityEngine;
using System.Collections;
using Academy.GameData;
using Academy.UI;

namespace Academy.ArcanaBattle
{
    /// <summary>
    /// The fields persist between entries to this state, so OnStateEnter resets is_roulette,
    /// is_nextstate, isProductionFinish and meter on each entry. Minor resets is_fastSkip.
    /// _wait_time is only set back to 3.0 on some paths, so elsewhere it keeps the value it last
    /// held, including 0.25 after a skip.
    /// </summary>
    public class ArcanaBattle_State_AppearedProduction : StateMachine.SceneStateMachine<ArcanaBattleController>
    {
        /// <summary>
        /// メーター用コルーチン.
        /// </summary>
        private IEnumerator meter;
        /// <summary>
        /// 各ステートのコルーチン.
        /// </summary>
        private IEnumerator state;

        /// <summary>
        /// アルカナなどで異なる演出　アルカナ=false　クリスタ=true.
        /// </summary>
        public bool isMajor = false;

        /// <summary>
        /// 演出が終了したかどうか.
        /// </summary>
        private bool isProductionFinish = false;

        /// <summary>
        /// 次のステートへ移行したかどうか.
        /// </summary>
        private bool is_nextstate = false;
        /// <summary>
        /// ◆スキップボタンでスキップしたかどうか.
        /// </summary>
        private bool is_fastSkip = false;
        /// <summary>
        /// 省略・減速用の遅さ調整.
        /// </summary>
        private float _wait_time = 3.0f;
        /// <summary>
        /// ルーレットの有無.
        /// </summary>
        private bool is_roulette = true;

        /// <summary>
        /// 出現演出.
        /// </summary>
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);

            ArcanaBattleContainer ABC = AppGameData.temporary.arcana_battle_container;
            // Set on every entry, before any branch can return, so the shared battle environment
            // always records the appearance sequence as cut.
            ABC.battle_environment.is_cutAppeardProduct = true;

            // Roulette is on by default. The grimoire zako branch clears it and the quest branch
            // replaces it with quest_info.is_roulette.
            is_roulette = true;

            if (ABC.battle_environment.battle_mode == (int)BattleMode.Grimoire)
            {
                // A zako battle gets no intro or meter sequence: quest_skip does the short reveal
                // and fires NextState itself, so Minor and Major are never started.
                if (ABC.battle_environment.GRIMOIRE_isZakoBattle() == true)
                {
                    StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.StartCoroutine(this.quest_skip());
                    is_roulette = false;
                    return;
                }
                else
                {
                    // After a boss appearance movie, the black fade and backdrop are lifted so the
                    // enemy can be seen.
                    if (ABC.battle_environment.is_BossAppeardMovie == true)
                    {
                        GameSystem.fade_controller.FadeOff();
                        GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
                    }

                    // Restores the full base timing, which a skip in an earlier battle may have
                    // left at 0.25.
                    _wait_time = 3.0f;
                    GameSystem.scene_manager.ActiveLoadingIcon(false);
                }
            }
            else if (ABC.battle_environment.battle_mode == (int)BattleMode.Quest)
            {
                BattleQuestInfo info = ABC.battle_environment.quest_info;
                // First quest encounter with no quest members: the black backdrop is dimmed and
                // the Animator advances at once, with no sequence at all.
                if (info.cnt_now == 1 && ABC.battle_environment.quest_members.Count == 0)
                {
                    GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 500, 0, 0.7f, 0);
                    animator.SetTrigger("NextState");
                    return;
                }

                // The final encounter (cnt_now >= cnt_max) or an empty member list gets the full
                // presentation. Example: cnt_now 3 and cnt_max 3 enter here, while cnt_now 2 and
                // cnt_max 3 skip this block and take quest_skip below.
                if ((!(info.cnt_now < info.cnt_max)) || (ABC.battle_environment.quest_members.Count <= 0))
                {
                    if (ABC.battle_environment.is_BossAppeardMovie == true)
                    {
                        GameSystem.fade_controller.FadeOff();
                        GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
                    }

                    StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.PlayBGM("BGM_BATTLE_ENEMY_VIEW", 1000);
                    GameSystem.scene_manager.ActiveLoadingIcon(false);
                    _wait_time = 3.0f;
                }

                // Decides whether Minor waits 10 ticks or 3, and whether extra half waits run
                // before and after the meter.
                is_roulette = info.is_roulette;

                // Every encounter before the last one uses the short path. This includes cnt_now 1
                // when members exist, e.g. cnt_now 1 and cnt_max 3 with members reaches this point
                // and runs quest_skip.
                if (info.cnt_now < info.cnt_max)
                {
                    StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.StartCoroutine(this.quest_skip());
                    return;
                }
            }
            else
            {
                // For the remaining modes, a tarot-select battle skips the sequence and advances
                // at once.
                if (ABC.battle_environment.isTarotSelect() == true)
                {
                    GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 500, 0, 0.7f, 0);
                    animator.SetTrigger("NextState");
                    return;
                }
            }

            StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.production_meter.Hide(BattleObjectBase.HideStates.Display);

            this.is_nextstate = false;
            this.isProductionFinish = false;
            // Only creates the enumerator; Meter's body does not run until fade_end, Minor, Major
            // or FastSkip passes it to StartCoroutine. A non-null meter therefore means the meter
            // phase has not finished or been cancelled.
            this.meter = this.Meter();

            // isMajor selects the crysta intro (Major) instead of the arcana intro (Minor).
            if (this.isMajor == false)
            {
                this.state = Minor();
                StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.StartCoroutine(this.state);
            }
            else
            {
                this.state = Major();
                StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.StartCoroutine(this.state);
            }
        }

        /// <summary>
        /// Resets BattleSelect to -1, clears the meter's delegates and skip callback, and hides the
        /// meter. Nulling meter makes any pending fade_end callback do nothing.
        /// </summary>
        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateExit(animator, stateInfo, layerIndex);
            this._animator.SetInteger("BattleSelect", -1);
            StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.production_meter.AllDelegateClear();
            StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.production_meter.SetActiveMeter(false);
            StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.production_meter.Hide(BattleObjectBase.HideStates.Hide);
            StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.production_meter.call_skip = null;
            this.meter = null;
        }

        /// <summary>
        /// Arcana intro. With a reversed card, it waits the intro ticks and calls ReverseStart; the
        /// reverse_start_end callback then rotates and fades in the enemy card, and fade_end starts
        /// Meter. Without reversal, it shows enemy info and starts Meter directly.
        /// </summary>
        private IEnumerator Minor()
        {
            this.is_fastSkip = false;
            // When a skip is already reserved, the button is not wired here; FastSkip is called
            // directly once the reverse callbacks exist.
            if (StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.production_meter.isSkipReserve() == false) {
                StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.production_meter.SetSkipButton(FastSkip);
            }

            //	演出時のアルカナ配置を重複しないように入替アニメーションを同時に.
            StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.production_meter.SetMeterPosition(AppGameData.temporary.arcana_battle_container.battle_environment.reverse);

            if (StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.IsSkipResultCapture() == false)
            {
            }

            if (this.meter != null)
            {
                if (AppGameData.temporary.arcana_battle_container.battle_environment.reverse == true)
                {
                    // Registered before ReverseStart so it is ready when the reverse start
                    // animation ends. It rotates the enemy card, opens the fade, and plays the
                    // encounter animation. A grimoire non-zako battle also starts the enemy-view
                    // BGM here.
                    StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.production_meter.reverse_start_end = () => {
                        StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.enemy_arcana.SetReverseRotation();
                        StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.production_meter.FafeOpenStart();
                        StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.enemy_arcana.ReverseEncounterAnimation(true, true);

                        ArcanaBattleContainer ABC = AppGameData.temporary.arcana_battle_container;
                        if (ABC.battle_environment.battle_mode == (int)BattleMode.Grimoire)
                        {
                            if (ABC.battle_environment.GRIMOIRE_isZakoBattle() == false)
                            {
                                StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.PlayBGM("BGM_BATTLE_ENEMY_VIEW", 1000);
                            }
                        }
                    };

                    if (this.meter != null)
                    {
                        // Meter clears fade_end as its first step, so this callback can start the
                        // meter only once. The null check stops it after a skip or exit has
                        // dropped the enumerator.
                        StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.production_meter.fade_end = () => {
                            if (this.meter != null)
                            {
                                StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.StartCoroutine(this.meter);
                            }
                        };

                    }


                    // Each tick waits _wait_time * 0.1. At 3.0 that is 10 ticks = 3.0 s with
                    // roulette and 3 ticks = 0.9 s without; after a skip a tick is only 0.025 s.
                    int cnt = 10;
                    if (is_roulette == false)
                    {
                        cnt = 3;
                    }

                    // A reserved skip is honoured only after both callbacks are set, so FastSkip
                    // can see fade_end and start Meter itself.
                    if (StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.production_meter.isSkipReserve() == true) {
                        this.FastSkip();
                    }
                    for (int i = 0; i < cnt; ++i)
                    {
                        // Checked before each tick, so a skip ends the wait at the next tick
                        // boundary instead of finishing all the ticks.
                        if (this.is_fastSkip == true){
                            break;
                        }
                        yield return new WaitForSeconds(_wait_time * 0.1f);

                    }

                    // After a skip, ReverseStart is not called, so these callbacks are not fired
                    // from here. FastSkip starts Meter itself when fade_end is still set.
                    if (AppGameData.temporary.arcana_battle_container.is_fast_skip == false)
                    {
                        StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.production_meter.ReverseStart();
                    }

                    StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.enemy_info.Hide(BattleObjectBase.HideStates.Display);

                    // battle_type 2 places the major countdown at a fixed screen position and
                    // starts it; the next block plays the enemy info's major animation for the
                    // same type.
                    if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == 2)
                    {
                        StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.major_countdown_pos(new Vector3(152.0f, -44.0f, 0.0f));
                        StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.major_countdown_start();
                    }

                    if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == 2)
                    {
                        StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.enemy_info.major_showAnime();
                    }
                }
                else
                {
                    ArcanaBattleContainer ABC = AppGameData.temporary.arcana_battle_container;
                    if (ABC.battle_environment.battle_mode == (int)BattleMode.Normal)
                    {
                        // Only normal, non-tarot battles wait the intro ticks on this branch;
                        // other modes go straight on to showing enemy info.
                        if (ABC.battle_environment.isTarotSelect() == false)
                        {
                            int cnt = 10;
                            if (is_roulette == false)
                            {
                                cnt = 3;
                            }
                            if (StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.production_meter.isSkipReserve() == true) {
                                this.FastSkip();
                            }
                            for (int i = 0; i < cnt; ++i)
                            {
                                if (this.is_fastSkip == true){
                                    break;
                                }
                                yield return new WaitForSeconds(_wait_time * 0.1f);
                            }
                        }
                    }

                    if (ABC.battle_environment.battle_mode == (int)BattleMode.Grimoire)
                    {
                        if (ABC.battle_environment.GRIMOIRE_isZakoBattle() == false)
                        {
                            StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.PlayBGM("BGM_BATTLE_ENEMY_VIEW", 1000);
                        }
                    }

                    StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.enemy_info.Hide(BattleObjectBase.HideStates.Display);

                    if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == 2)
                    {
                        StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.major_countdown_pos(new Vector3(152.0f, -44.0f, 0.0f));
                        StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.major_countdown_start();
                    }

                    if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == 2)
                    {
                        StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.enemy_info.major_showAnime();
                    }

                    // In non-normal modes this resets _wait_time to 3.0, replacing a 0.25 left by
                    // an earlier skip, before the half wait and the meter.
                    if (ABC.battle_environment.battle_mode != (int)BattleMode.Normal)
                    {
                        _wait_time = 3.0f;
                    }

                    if (is_roulette == true)
                    {
                        // Example: at 3.0 this waits 1.5 s before the meter starts.
                        yield return new WaitForSeconds(_wait_time * 0.5f);
                    }

                    if (this.meter != null)
                    {
                        StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.StartCoroutine(this.meter);
                    }
                }
            }

            // Marks the intro coroutine as done.
            this.state = null;
        }

        // クリスタ用.
        private IEnumerator Major()
        {
            //クリスタバトルでは、アルカナが移動演出がないので、ここで配置をする.
            StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.production_meter.SetMeterPosition(AppGameData.temporary.arcana_battle_container.battle_environment.reverse);

            // _wait_time is forced to 3.0 only when the capture result is shown; otherwise it
            // keeps its current value.
            if (StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.IsSkipResultCapture() == false)
            {
                _wait_time = 3.0f;
            }

            if (this.meter != null)
            {
                if (AppGameData.temporary.arcana_battle_container.battle_environment.reverse == true) {
                    // Same reversed-card wiring as Minor, but without starting BGM, and Major
                    // installs no skip button.
                    StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.production_meter.reverse_start_end = () =>
                    {
                        StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.enemy_arcana.SetReverseRotation();
                        StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.production_meter.FafeOpenStart();
                        StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.enemy_arcana.ReverseEncounterAnimation(true, true);
                    };

                    if (this.meter != null)
                    {
                        StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.production_meter.fade_end = () => {
                            if (this.meter != null)
                            {
                                StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.StartCoroutine(this.meter);
                            }
                        };

                    }

                    // Always waits 10 ticks, with no skip check and no roulette adjustment, e.g.
                    // 3.0 s at the default timing.
                    for (int i = 0; i < 10; ++i)
                    {
                        yield return new WaitForSeconds(_wait_time * 0.1f);
                    }
                    if (AppGameData.temporary.arcana_battle_container.is_fast_skip == false)
                    {
                        StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.production_meter.ReverseStart();
                    }
                    else if (this.meter != null)
                    {
                        // A skipped intro never runs ReverseStart, so fade_end never fires. As in
                        // FastSkip, the meter starts here with the card already rotated.
                        StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.enemy_arcana.SetReverseRotation();
                        StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.StartCoroutine(this.meter);
                    }

                    StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.enemy_info.Hide(BattleObjectBase.HideStates.Display);
                }
                else
                {
                    // Without reversal: 10 ticks, enemy info, then a half wait before the meter,
                    // e.g. 3.0 + 1.5 = 4.5 s at 3.0.
                    for (int i = 0; i < 10; ++i)
                    {
                        yield return new WaitForSeconds(_wait_time * 0.1f);
                    }
                    
                    StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.enemy_info.Hide(BattleObjectBase.HideStates.Display);
                    yield return new WaitForSeconds(_wait_time * 0.5f);
                    if (this.meter != null)
                    {
                        StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.StartCoroutine(this.meter);
                    }
                }
            }

            // NextState is left to Meter or FewWait.
            this.state = null;
        }

        // Meter 演出
        private IEnumerator Meter(){
            // Clearing fade_end first stops the fade callback from starting this same enumerator
            // again. It also tells FastSkip, which checks fade_end, that the meter has already
            // started.
            StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.production_meter.fade_end = null;
            // Waits as long as the reverse encounter animation reports, in seconds; passing false
            // here differs from the callbacks, which pass true.
            yield return new WaitForSeconds( StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.enemy_arcana.ReverseEncounterAnimation(AppGameData.temporary.arcana_battle_container.battle_environment.reverse, false));
            StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.enemy_info.ReverseOn(AppGameData.temporary.arcana_battle_container.battle_environment.reverse);

            // After a skip, each reverse in, out and display time of the enemy info is cut to 0.1
            // s.
            if (AppGameData.temporary.arcana_battle_container.is_fast_skip == true)
            {
                StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.enemy_info.reverse_time.in_ = 0.1f;
                StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.enemy_info.reverse_time.out_ = 0.1f;
                StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.enemy_info.reverse_time.display_ = 0.1f;
            }

            yield return new WaitForSeconds(StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.enemy_info.ReverseInAnimation());
            yield return new WaitForSeconds(StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.enemy_info.ReverseOutAnimation());

            // From here, the skip button calls PushSkip instead of FastSkip.
            StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.production_meter.SetSkipButton(PushSkip);
            StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.production_meter.Hide(BattleObjectBase.HideStates.Display);

            // With the capture result shown, the meter displays the capture value for _wait_time,
            // ends the roulette, then waits another half. At 3.0 that is 3 s plus 1.5 s.
            if (StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.IsSkipResultCapture() == false)
            {
                StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.production_meter.SetActiveMeter(true);
                StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.production_meter.SetMeter(AppGameData.temporary.arcana_battle_container.battle_environment.capture);

                yield return new WaitForSeconds(this._wait_time);
                StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.production_meter.RouletteEnd();

                yield return new WaitForSeconds(this._wait_time * 0.5f);

                StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.production_meter.AllDelegateClear();
                // is_nextstate makes sure only one of Meter and FewWait fires NextState, even when
                // both reach this point.
                if (is_nextstate == false){
                    is_nextstate = true;
                    this._animator.SetTrigger("NextState");
                }
            }
            else
            {
                // When capture is skipped there is no meter display; only the roulette half wait
                // remains.
                if (is_roulette == true)
                {
                    yield return new WaitForSeconds(this._wait_time * 0.5f);
                }


                StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.production_meter.AllDelegateClear();
                if (is_nextstate == false){
                    is_nextstate = true;
                    this._animator.SetTrigger("NextState");
                }
            }

            // Clearing the callback and setting isProductionFinish lets a FewWait started by
            // FastSkip continue.
            StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.production_meter.reverse_start_end = null;
            this.meter = null;
            this.isProductionFinish = true;
        }

        /// <summary>
        /// ◆スキップボタン.
        /// </summary>
        private void PushSkip(){
            // Skip during the meter phase: shortens timing, clears meter delegates and sets the
            // container-wide fast-skip flag.
            _wait_time = 0.25f;
            StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.production_meter.AllDelegateClear();
            AppGameData.temporary.arcana_battle_container.is_fast_skip = true;

            // With the capture shown, the roulette is ended and Meter is stopped, so Meter's own
            // NextState and cleanup never run. When capture is skipped, Meter keeps running with
            // 0.25 timing, and is_nextstate lets only one of Meter and FewWait fire NextState.
            if (StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.IsSkipResultCapture() == false)
            {
                StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.production_meter.call_skip = null;
                StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.production_meter.RouletteEnd();
                if(this.meter != null){
                    StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.StopCoroutine(this.meter);
                }
            }

            this.state = null;
            this.meter = null;
            // Setting this first means FewWait does not loop; it fires NextState after 0.2 s.
            this.isProductionFinish = true;
            StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.StartCoroutine(FewWait(0.2f));
        }

        /// <summary>
        /// Skip during the intro: the wait loops stop at their next tick via is_fastSkip, and the
        /// meter phase runs at 0.25 timing. FewWait then waits for Meter to set isProductionFinish
        /// before triggering NextState.
        /// </summary>
        private void FastSkip(){
            is_fastSkip = true;

            ArcanaBattleContainer ABC = AppGameData.temporary.arcana_battle_container;
            // Quest mode records the appearance sequence as cut again when it is skipped.
            if (ABC.battle_environment.battle_mode == (int)BattleMode.Quest)
            {
                ABC.battle_environment.is_cutAppeardProduct = true;
            }

            StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.production_meter.AllDelegateClear();

            // With a reversed card, ReverseStart will no longer run, so fade_end will not start
            // the meter. While fade_end is still set and meter exists, the card is rotated here
            // and Meter is started directly.
            if (AppGameData.temporary.arcana_battle_container.battle_environment.reverse == true)
            {
                if (StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.production_meter.fade_end != null)
                {
                    if (this.meter != null)
                    {
                        StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.enemy_arcana.SetReverseRotation();
                        StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.StartCoroutine(this.meter);
                    }
                }
            }

            _wait_time = 0.25f;
            AppGameData.temporary.arcana_battle_container.is_fast_skip = true;

            StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.production_meter.call_skip = null;
            // When the capture is shown, the roulette and the whole meter sequence are ended at
            // once.
            if (StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.IsSkipResultCapture() == false)
            {
                StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.production_meter.RouletteEnd();
                StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.production_meter.ProductionEnd();
            }

            // FewWait does not fire NextState until isProductionFinish is set, which here only
            // happens when Meter finishes.
            StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.StartCoroutine(FewWait(0.2f));
        }

        /// <summary>
        /// ◆スキップ用.
        /// 演出が終わってもしばらく待機させます.
        /// </summary>
        private IEnumerator FewWait(float ftime = 0.2f)
        {
            ArcanaBattleContainer ABC = AppGameData.temporary.arcana_battle_container;
            // Grimoire non-zako battles start the enemy-view BGM as soon as the skip wait begins.
            if (ABC.battle_environment.battle_mode == (int)BattleMode.Grimoire)
            {
                if (ABC.battle_environment.GRIMOIRE_isZakoBattle() == false)
                {
                    StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.PlayBGM("BGM_BATTLE_ENEMY_VIEW", 1000);
                }
            }

            //	演出が終わるまで待つ.
            while (this.isProductionFinish == false) {
                // Polls once per frame until Meter, PushSkip or quest_skip sets the flag.
                yield return new WaitForEndOfFrame();
            }

            // battle_type 2 plays the enemy info's major animation again before advancing.
            if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == 2)
            {
                StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.enemy_info.major_showAnime();
            }

            yield return new WaitForSeconds(ftime);
            // Same one-time guard as in Meter.
            if (is_nextstate == false){
                is_nextstate = true;
                this._animator.SetTrigger("NextState");
            }
        }

        /// <summary>
        /// クエスト出現演出のスキップ.
        /// </summary>
        private IEnumerator quest_skip()
        {
            // Short reveal used for grimoire zako battles and intermediate quest encounters. It
            // shows the card and enemy info with fixed 0.1 s reverse times, sets the meter, and
            // fires NextState without any wait ticks.
            ArcanaBattleContainer ABC = AppGameData.temporary.arcana_battle_container;
            BattleQuestInfo info = ABC.battle_environment.quest_info;

            if (ABC.battle_environment.battle_mode == (int)BattleMode.Quest)
            {
                // Only for encounters from the second up to before the last, e.g. cnt_now 2 with
                // cnt_max 4: the background moves and the meter is hidden with CptureDisplay.
                if (2 <= info.cnt_now && info.cnt_now < info.cnt_max)
                {
                    StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.quest_bgMove(null);
                }

                if (2 <= info.cnt_now && info.cnt_now < info.cnt_max)
                {
                    StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.meter.Hide(BattleObjectBase.HideStates.CptureDisplay);
                }
            }

            StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.production_meter.SetMeterPosition( AppGameData.temporary.arcana_battle_container.battle_environment.reverse);

            StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.enemy_arcana.Hide(BattleObjectBase.HideStates.Display);
            // The same range fades the enemy card in over 2.0 s; yielding on the nested coroutine
            // waits until the fade has finished.
            if (2 <= info.cnt_now && info.cnt_now < info.cnt_max) {
                yield return StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.StartCoroutine(StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.enemy_arcana.FadeIn(2.0f));
            }

            StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.enemy_arcana.SetReverseRotation();

            // Enemy info is displayed only when cnt_now equals cnt_max.
            if (info.cnt_now == info.cnt_max) {
                StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.enemy_info.Hide(BattleObjectBase.HideStates.Display);
            }

            StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.enemy_info.ReverseOn(AppGameData.temporary.arcana_battle_container.battle_environment.reverse);
            StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.enemy_info.reverse_time.in_ = 0.1f;
            StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.enemy_info.reverse_time.out_ = 0.1f;
            StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.enemy_info.reverse_time.display_ = 0.1f;

            yield return new WaitForSeconds(StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.enemy_info.ReverseInAnimation());
            yield return new WaitForSeconds(StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.enemy_info.ReverseOutAnimation());

            // Both branches fire NextState directly without checking is_nextstate; showing the
            // capture adds only the meter value and the end of the roulette.
            if (StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.IsSkipResultCapture() == false)
            {
                StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.production_meter.SetActiveMeter( true);
                StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.production_meter.SetMeter( AppGameData.temporary.arcana_battle_container.battle_environment.capture);
                StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.production_meter.RouletteEnd();

                StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.production_meter.AllDelegateClear();
                this._animator.SetTrigger("NextState");
            }
            else
            {
                StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.production_meter.AllDelegateClear();
                this._animator.SetTrigger("NextState");
            }

            // Mirrors the end of Meter and also clears fade_end, so nothing can start the Meter
            // enumerator created by an earlier entry.
            StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.production_meter.reverse_start_end = null;
            StateMachine.SceneStateMachine<ArcanaBattleController>.controller_.production_meter.fade_end = null;
            this.meter = null;
            this.isProductionFinish = true;
        }
    }
}

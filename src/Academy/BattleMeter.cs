/*
 * Drives the battle HUD meters: victory, major and mutation barrier, capture, participant count
 * and stage progress. Preparation must run first; it picks the visible victory-side meter from
 * battle_type and IsMutationMajorArcana, wires PushVictoryButton to the three meter buttons and
 * reads the join cap. Hide maps each HideStates value to iTween slides of the victory and capture
 * panels, and is_move blocks presses while the victory panel moves. The barrier setters compare
 * the meter before and after each update to swap wall objects and post a broken-barrier message,
 * holding the controller's major_barrier_message_wait true for two seconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Academy
{
    namespace ArcanaBattle
    {
        [AddComponentMenu("ArcanaBattle/BattleMeter")]
        public class BattleMeter : BattleObjectBase
        {
            /// <summary>
            /// Used as the divisor for the count meter when the battle is not a friend major
            /// battle.
            /// </summary>
            const int MaxClassMember = 40;		//大アルカナ戦の最大数

            #region SerializeField
            [SerializeField] GameObject victoty_meter_obj_ = null;
            [SerializeField] Academy.UI.ButtonTemplate victoty_meter_button_ = null;
            [SerializeField] VictoryMeter victory_meter_ = null;
            [SerializeField] UISprite victory_meter_sprite_ = null;
            [SerializeField] GameObject victory_meter_label_ = null;
            [SerializeField] Academy.UI.ButtonTemplate major_meter_button_ = null;
            [SerializeField] VictoryMeter major_meter_ = null;
            [SerializeField] Academy.UI.ButtonTemplate mutation_meter_button_ = null;
            [SerializeField] VictoryMeter mutation_meter_ = null;
            [SerializeField] GameObject capture_meter_obj_ = null;
            [SerializeField] Academy.UI.MeterBase capture_meter_ = null;
			[SerializeField] Academy.UI.MeterBase stage_meter_ = null;
			[SerializeField] GameObject stage_meter_obj_ = null;
			[SerializeField] UILabel stage_label_ = null;

            [SerializeField] GameObject count_meter_obj_ = null;
            [SerializeField] Academy.UI.MeterBase count_meter_ = null;
            UIPanel uipanel_ = null;
            [SerializeField] GameObject bigArcanaWall_on = null;
            [SerializeField] GameObject bigArcanaWall_off = null;
            [SerializeField] GameObject mutationBigArcanaWall_on = null;
            [SerializeField] GameObject mutationBigArcanaWall_off = null;
            [SerializeField] GameObject notouch_obj_ = null;
            [SerializeField] GameObject victory_obj_ = null;
            [SerializeField] TweenAlpha victory_tween_ = null;
            [SerializeField] TweenAlpha pingpong_tween_ = null;
            [SerializeField] TweenAlpha notouch_tween_ = null;
            [SerializeField] BoxCollider victory_collider_ = null;
            #endregion

            /// <summary>
            /// Stored when a broken-barrier message is posted, so that MajorBarrierMessageOff can
            /// clear the wait flag after the Invoke delay.
            /// </summary>
            ArcanaBattleController _controller = null;

            /// <summary>
            /// Stays false until CountMeterOn runs; until then CaptureMeterHide leaves the
            /// battle_type 2 count meter where it is.
            /// </summary>
            bool bigArcanaBattleStart = false;

            /// <summary>
            /// Callback shared by all three meter buttons through PushVictoryButton; Preparation
            /// also adds whatever value it holds at that moment to delegates_.
            /// </summary>
            public BattleObjectBase.PushDelegate victory_button { get; set; }

            /// <summary>
            /// True from the start of a victory-panel slide until its oncomplete handler runs;
            /// PushVictoryButton ignores presses in the meantime.
            /// </summary>
            bool is_move;
            /// <summary>
            /// Selects the animated stage-meter update in CaptureMeterHide; StageMeter_viewText
            /// resets it after one animated update.
            /// </summary>
            bool is_effDisplay = false;
            int arcanaId;
            /// <summary>
            /// Participant cap read from the text table in Preparation, used to clamp and scale the
            /// count meter in friend major battles.
            /// </summary>
            int max_joinNum;
            public void setEffectDisplay(bool flag)
            {
                is_effDisplay = flag;
            }

            /// <summary>
            /// Must run before the setters, because it fills arcanaId, uipanel_ and max_joinNum,
            /// which the barrier and capture methods read. The victory button shows unless
            /// battle_type is 2, and the major button shows only when it is 2. For a mutation
            /// arcana the mutation button replaces the major one. Meter colliders start off, and
            /// int.Parse throws if the table text is not a number.
            /// </summary>
            public override void Preparation(ArcanaBattleController in_controller)
            {
                base.Preparation(in_controller);
                arcanaId = AppGameData.temporary.arcana_battle_container.battle_enemy.id;
                delegates_.Add(victory_button);

                victoty_meter_button_.SetDelegate(PushVictoryButton);
                major_meter_button_.SetDelegate(PushVictoryButton);
                mutation_meter_button_.SetDelegate(PushVictoryButton);

                //メーター表示の調整
                victoty_meter_button_.gameObject.SetActive(AppGameData.temporary.arcana_battle_container.battle_environment.battle_type != 2);
                major_meter_button_.gameObject.SetActive(AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == 2);
                if (GameSystem.arcana_manager.IsMutationMajorArcana(arcanaId))
                {
                    major_meter_button_.gameObject.SetActive(false);
                    mutation_meter_button_.gameObject.SetActive(true);
                    // A mutation arcana starts on the second gauge sprite, the same one
                    // _setMutationMajorBarrierMeter uses for the upper half of its barrier.
                    mutation_meter_.meter_sprite = mutation_meter_.meter2_sprite;
                    mutation_meter_.arrow_sprite.spriteName = "btl_rgauge_ Hands3";
                }
                else
                {
                    mutation_meter_button_.gameObject.SetActive(false);
                }
                uipanel_ = GetComponent<UIPanel>();
                MeterButton(false);

                max_joinNum = int.Parse(GameTextBank.GameTextList.GetTable("Battle", "FRIENDMAJOR_MAX_JOINNUM").text);

                victory_meter_.setProcEndAction(victory_procEnd);
            }

            /// <summary>
            /// A negative percentage marks an unsettled result: the meter is set to 0 with the
            /// unsettled sprite and no label. Any other value is shown as given.
            /// </summary>
            public void SetVictryMeter(int victry_percentage)
            {
                if (victry_percentage < 0)
                {
                   SimulateUnsettled(true);
                   victory_meter_.MeterSet(0, -1);
                }
                else
                {
                   SimulateUnsettled(false);
                   victory_meter_.MeterSet(victry_percentage, -1);
                }
            }
            /// <summary>
            /// Called by Invoke two seconds after a broken-barrier message is posted; it releases
            /// the stored controller's wait flag.
            /// </summary>
            void MajorBarrierMessageOff() {
                _controller.major_barrier_message_wait = false;
            }
            /// <summary>
            /// Overload with no controller, so no broken message is posted and no message wait is
            /// set.
            /// </summary>
            public void SetMajorBarrierMeter(int percentage,bool is_damage) {
                SetMajorBarrierMeter(percentage,is_damage,false,0,null);
            }
            /// <summary>
            /// Mutation arcana go to _setMutationMajorBarrierMeter. Otherwise the percentage is
            /// clamped to 0–100 and compared with the previous meter value. A drop from above zero
            /// to zero while barrier_params[0].temp_hp is 0 swaps to the off wall (only with
            /// is_damage and the on wall showing) and posts message 0. A rise from zero while
            /// temp_hp is above 0 restores the on wall.
            /// </summary>
            public void SetMajorBarrierMeter(int percentage, bool is_damage, bool nBarrierBreaked, int old_guardStatus, ArcanaBattleController controller_)
            {

                var vm = major_meter_;
                var bao = bigArcanaWall_on;
                var bax = bigArcanaWall_off;

                if ( GameSystem.arcana_manager.IsMutationMajorArcana(arcanaId) )
                {
                    _setMutationMajorBarrierMeter(percentage, is_damage, nBarrierBreaked, old_guardStatus, controller_);
                    return;
                }

                // Read before MeterSet overwrites it; CeilToInt makes any remaining fraction such
                // as 0.2 count as 1, so only a true zero counts as empty.
                int old = Mathf.CeilToInt(vm.meter_value);
                percentage = Mathf.Clamp(percentage, 0, 100);
                vm.bigArcana = true;
                vm.bigArcana_value = percentage;
                vm.MeterSet(percentage, percentage);
                if ((old > 0) && (vm.bigArcana_value == 0) && (AppGameData.temporary.arcana_battle_container.barrier_params[0].temp_hp == 0))
                {
                    if (is_damage  &&  bao.gameObject.activeSelf )
                    {
                        bao.gameObject.SetActive(false);
                        bax.gameObject.SetActive(true);

                        if (controller_ != null)
                        {
                            controller_.battle_info.SetMajorBarrierBrokenMessage(0);
                            _controller = controller_;
                            _controller.major_barrier_message_wait = true;
                            Invoke("MajorBarrierMessageOff", 2f);
                        }
                    }
                    // The panel is refreshed so the toggled wall objects are redrawn right away.
                    if( uipanel_ )
                    {
                        uipanel_.Refresh();
                    }
                }
                else if ( (old == 0) && (vm.bigArcana_value > 0) && (AppGameData.temporary.arcana_battle_container.barrier_params[0].temp_hp > 0) )
                {
                    if (bao.gameObject.activeSelf == false)
                    {
                        bao.gameObject.SetActive(true);
                        bax.gameObject.SetActive(false);
                    }

                    if (uipanel_)
                    {
                        uipanel_.Refresh();
                    }
                }
            }
            /// <summary>
            /// Mutation arcana split the barrier across two half-range gauges. The shown value
            /// comes from barrier_params[0]; the percentage argument only enters the fully-broken
            /// test. Example with max_hp 1000: barrier_hp 800 exceeds 500, giving (800-500)*100/500
            /// = 60 on meter 1. barrier_hp 300 gives 300*100/500 = 60 on meter 2.
            /// </summary>
            void _setMutationMajorBarrierMeter(int percentage, bool is_damage, bool nBarrierBreaked, int old_guardStatus, ArcanaBattleController controller_)
            {
                var vm = mutation_meter_;
                var bao = mutationBigArcanaWall_on;
                var bax = mutationBigArcanaWall_off;

                // 大アルカナを描画に合わせるためにパーセントを変換する
                // バリア最大値の50%超  ： meter2 (50%～最大値)
                // バリア最大値の50%以下： meter1 (0～50%)
                int meter = 0;
                // Despite its name, this local holds the barrier's max_hp, and barrier_hp holds
                // the current temp_hp.
                int temp_hp = AppGameData.temporary.arcana_battle_container.barrier_params[0].max_hp;
                int barrier_hp = AppGameData.temporary.arcana_battle_container.barrier_params[0].temp_hp;
                int barrier_percentage = 0;
                if (temp_hp / 2 < barrier_hp)
                {
                    barrier_percentage = (int)((barrier_hp - temp_hp /2) * 100f / (temp_hp /2));
                    meter = 1;
                }
                else
                {
                    barrier_percentage = (int)((barrier_hp ) * 100f / (temp_hp / 2));
                    meter = 2;
                }

                int old = Mathf.CeilToInt(vm.meter_value);
                vm.bigArcana = true;
                vm.bigArcana_value = barrier_percentage;
                // On meter 1 the lower gauge is drawn full, and on meter 2 the upper gauge is
                // drawn empty, so the two halves read as one continuous bar.
                if( meter == 1)
                {
                    vm.meter_sprite = vm.meter2_sprite;
                    vm.meter1_sprite.fillAmount = 1;
                    vm.arrow_sprite.spriteName = "btl_rgauge_ Hands3";
                }
                else if (meter == 2)
                {
                    vm.meter_sprite = vm.meter1_sprite;
                    vm.meter2_sprite.fillAmount = 0;
                    vm.arrow_sprite.spriteName = "btl_rgauge_ Hands4";
                }
                vm.MeterSet(barrier_percentage , barrier_percentage );

                // Fully broken case: the on wall is swapped for the off wall only when is_damage
                // is set and the on wall is showing, and the message type depends on the guard
                // status before the hit.
                if ((percentage == 0) && (vm.bigArcana_value == 0) && (AppGameData.temporary.arcana_battle_container.barrier_params[0].temp_hp == 0))
                {
                    if (is_damage && bao.gameObject.activeSelf)
                    {
                        bao.gameObject.SetActive(false);
                        bax.gameObject.SetActive(true);

                        if (controller_ != null)
                        {
                            int nMessageType = 2;
                            if (old_guardStatus == 0 || old_guardStatus == 13)				//[準備不足] [戦意減少]
                            {
                                nMessageType = 3;
                            }
                            controller_.battle_info.SetMajorBarrierBrokenMessage(nMessageType);
                            _controller = controller_;
                            _controller.major_barrier_message_wait = true;
                            Invoke("MajorBarrierMessageOff", 2f);
                        }
                        if (uipanel_)
                        {
                            uipanel_.Refresh();
                        }
                    }
                }
                else if (nBarrierBreaked)
                {
                    //対象のアルカナバリアだけが割れた場合
                    if (is_damage  &&  (controller_ != null) )
                    {
                        controller_.battle_info.SetMajorBarrierBrokenMessage(1);
                        _controller = controller_;
                        _controller.major_barrier_message_wait = true;
                        Invoke("MajorBarrierMessageOff", 2f);
                    }
                }
                else if ((old == 0) && (vm.bigArcana_value > 0) && (AppGameData.temporary.arcana_battle_container.barrier_params[0].temp_hp > 0))
                {
                    if (bao.gameObject.activeSelf == false)
                    {
                        bao.gameObject.SetActive(true);
                        bax.gameObject.SetActive(false);
                    }

                    if (uipanel_)
                    {
                        uipanel_.Refresh();
                    }
                }
            }


            /// <summary>
            /// For battle_type 2 the value is a participant count, clamped to at least 1 and at
            /// most the cap, then scaled to a percentage. With cap 40, a count of 10 gives 25 and a
            /// count of 0 shows as 1. Friend major battles use max_joinNum as the cap instead: 3 of
            /// 8 gives ceil(37.5) = 38. Other battle types pass the value straight to the capture
            /// meter.
            /// </summary>
            public void SetCaptureMeter(int capture_percentage)
            {
                if( AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == 2 )
                {
                    if( AppGameData.temporary.battle_friendMajorBattle == 1 )
                    {
                        // オンラインクエストに参加
                        capture_percentage = Mathf.Clamp(capture_percentage, 1, max_joinNum );
                        count_meter_.bigArcana = true;
                        count_meter_.bigArcana_value = capture_percentage;
                        count_meter_.MeterSet(Mathf.CeilToInt(100f * capture_percentage / max_joinNum));
                    }
                    else
                    {
                        // ガチ撃破戦用
                        capture_percentage = Mathf.Clamp(capture_percentage, 1, MaxClassMember );
                        count_meter_.bigArcana = true;
                        count_meter_.bigArcana_value = capture_percentage;
                        count_meter_.MeterSet( Mathf.CeilToInt( 100f * capture_percentage / 40f));
                    }
                    Debug.Log("=====> 大アルカナ戦参戦人数:" + capture_percentage);

                    if ( uipanel_ )
                    {
                        uipanel_.Refresh();
                    }
                }
                else
                {
                    capture_meter_.MeterSet(capture_percentage);
                    capture_meter_.ToNewest();
                }
            }


            /// <summary>
            /// After the base call, Hide moves every button out of its layer. MoveHide and
            /// MoveDisplay slide both panels out or in over 0.3 s, and MoveHideFast also slides
            /// them in, but in 0.02 s. The Victory and Cpture states move one panel each. Display
            /// changes nothing here, and any other value logs an error.
            /// </summary>
            public override void Hide(HideStates hide_status)
            {
                base.Hide(hide_status);
                switch (hide_status_)
                {
                    case HideStates.Hide:
                        for (int i = 0; i < buttons_.Length; ++i)
                        {
                            buttons_[i].OutLayer();
                        }
                        break;
                    case HideStates.Display:
                        break;
                    case HideStates.MoveHideFast:
                        MeterHide(false, 0.02f);
                        break;
                    case HideStates.MoveDisplay:
                        MeterHide(false);
                        break;
                    case HideStates.MoveHide:
                        MeterHide(true);
                        break;
                    case HideStates.VictoryDisplay:
                        VictoryMeterHide(false);
                        break;
                    case HideStates.VictoryHide:
                        VictoryMeterHide(true);
                        break;
                    case HideStates.CptureDisplay:
                        CaptureMeterHide(false);
                        break;
                    case HideStates.CptureHide:
                        CaptureMeterHide(true);
                        break;
                    default:
                        Debug.LogError("select hide type none");
                        break;
                }
            }
            /// <summary>
            /// Places the meter at y -700 when reversed and at the local origin otherwise; x and z
            /// are reset to 0 in both cases.
            /// </summary>
            public void SetReversPosition(bool is_reverse)
            {
                Vector3 pos = new Vector3(0.0f, 0.0f, 0.0f);
                if (is_reverse)
                {
                    pos.y = -700;
                    transform.localPosition = pos;
                }
                else
                {
                    transform.localPosition = pos;
                }
            }

            //スキップ勝利
            public void SimulateUnsettled(bool is_unsettled)
            {
                victory_meter_label_.SetActive(!is_unsettled);
                if (is_unsettled)
                {
                    victory_meter_sprite_.spriteName = "btl_rgauge_03";
                }
                else
                {
                    victory_meter_sprite_.spriteName = "btl_rgauge_01";
                }
            }
			/// <summary>
			/// Flag 0 plays the general select sound and any other flag plays the barrier confirm
			/// sound. The shared victory_button callback runs in both cases, and nothing happens
			/// while a slide is in progress.
			/// </summary>
			void PushVictoryButton( int flag )
            {
                if( is_move ) {
                    return;
                }

                if (flag == 0) { CRI.AtomAudioPlayer.Play("se_i_v1", "common_select", false, false); }
                else { CRI.AtomAudioPlayer.Play("BATTLE_BARRIER_CONFIRM_TAP", false, false); }
                if (victory_button != null) {
                    victory_button();
                }
            }
            /// <summary>
            /// Acts only when the victory meter is full. It fades the no-touch overlay in and the
            /// victory overlay out, and it disables both colliders so the meter cannot be tapped.
            /// The victory object is deactivated when the no-touch fade finishes.
            /// </summary>
            public void Victory_toNotouch()
            {
                if (isVictoryMeterMax()) {
                    notouch_obj_.SetActive(true);
                    notouch_tween_.enabled = true;
                    notouch_tween_.PlayForward();
                    notouch_tween_.SetOnFinished(() =>
                    {
                        victory_obj_.SetActive(false);
                    });

                    victory_meter_.is_collider = false;
                    victory_collider_.enabled = false;
                    victory_tween_.enabled = true;
                    victory_tween_.PlayReverse();
                    victory_tween_.SetOnFinished(() =>
                    {
                    });
                }
            }
            /// <summary>
            /// Reverses Victory_toNotouch: the no-touch overlay fades out and is deactivated, and
            /// the victory overlay fades in. The colliders come back, and the ping-pong tween
            /// restarts, only when that fade ends.
            /// </summary>
            public void Victory_toVictory()
            {
                if (isVictoryMeterMax())
                {
                    notouch_obj_.SetActive(true);
                    notouch_tween_.enabled = true;
                    notouch_tween_.PlayReverse();
                    notouch_tween_.SetOnFinished(() =>
                    {
                        notouch_obj_.SetActive(false);
                    });

                    victory_obj_.SetActive(true);
                    victory_tween_.enabled = true;
                    victory_tween_.PlayForward();
                    victory_tween_.SetOnFinished(() =>
                    {
                        victory_meter_.is_collider = true;
                        victory_collider_.enabled = true;
                        pingpong_tween_.ResetToBeginning();
                    });
                }
            }

            /// <summary>
            /// Removes the no-touch overlay at once and shows the victory overlay without any tween
            /// when the meter is full.
            /// </summary>
            public void Victory_interfaceOpen(){
                notouch_obj_.SetActive(false);
                if (isVictoryMeterMax()) {
                    victory_obj_.SetActive(true);
                }
            }

            /// <summary>
            /// The meter counts as full when current_value is 100 or more.
            /// </summary>
            public bool isVictoryMeterMax(){
                if(victory_meter_.current_value >= 100){ return true;}
                return false;
            }

            void MeterHide(bool hide, float to_time = 0.3f)
            {
                VictoryMeterHide(hide, to_time);
                CaptureMeterHide(hide, to_time);
            }
            /// <summary>
            /// Turns tap colliders on the victory, major and mutation meters on or off together;
            /// Preparation starts them off.
            /// </summary>
            public void MeterButton(bool is_Active)
            {
                victory_meter_.is_collider = is_Active;
                major_meter_.is_collider = is_Active;
                mutation_meter_.is_collider = is_Active;
            }

            /// <summary>
            /// Slides the victory panel to local x 0 when shown or 325 when hidden. Hiding clears
            /// the three button delegates first, so taps do nothing until MoveCompplate restores
            /// them. If the panel is already within 3 units of the target, no tween starts, so
            /// is_move is reset here because no oncomplete will fire.
            /// </summary>
            void VictoryMeterHide(bool hide, float to_time = 0.3f)
            {
                float x;
                x = 0f;
                if (hide)
                {
                    x = 325;
                    victoty_meter_button_.DelegateClear();
                    major_meter_button_.DelegateClear();
                    mutation_meter_button_.DelegateClear();
                }
                var a = new Hashtable();
                a.Add("x", x);
                a.Add("time", to_time);
                a.Add("islocal", true);
                if (!hide)
                    {
                    a.Add("oncomplete", "MoveCompplate");
                    a.Add("oncompletetarget", gameObject);
                }
                else
                    {
                    a.Add("oncomplete", "HideMoveCompplate");
                    a.Add("oncompletetarget", gameObject);
                }
                a.Add("easetype", iTween.EaseType.easeOutCubic);
                is_move = true;

                if (is_near(victoty_meter_obj_.transform.localPosition.x, x, 3f))
                {
                    is_move = false;
                    return;
                }
                iTween.MoveTo(victoty_meter_obj_, a);
            }
            /// <summary>
            /// Completion of a hide slide: stops the tween and allows presses again, while the
            /// delegates stay cleared.
            /// </summary>
            void HideMoveCompplate() {
                iTween.Stop( victoty_meter_obj_);
                is_move = false;
            }

            /// <summary>
            /// Completion of a show slide: the buttons are re-armed only now. For any battle_type
            /// other than 2 under user control, the panel then switches to the no-touch state.
            /// </summary>
            void MoveCompplate()
            {
                iTween.Stop( victoty_meter_obj_);
                victoty_meter_button_.DelegateClear();
                major_meter_button_.DelegateClear();
                mutation_meter_button_.DelegateClear();
                is_move = false;
                victoty_meter_button_.SetDelegate(PushVictoryButton);
                major_meter_button_.SetDelegate(PushVictoryButton);
                mutation_meter_button_.SetDelegate(PushVictoryButton);
                if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_type != 2)
                {
                    if( battle_.simulater.isUserControll() )
                    {
                        Victory_toNotouch();
                    }
                }
            }
            /// <summary>
            /// End-of-process action handed to victory_meter_ in Preparation; it applies the same
            /// no-touch switch as MoveCompplate.
            /// </summary>
            void victory_procEnd()
            {
                if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_type != 2)
                {
                    if (battle_.simulater.isUserControll())
                    {
                        Victory_toNotouch();
                    }
                }
            }
			/// <summary>
			/// Slides the capture area. For battle_type 2 it moves the count meter to x 0 or -325,
			/// but only after CountMeterOn has run. In battle_mode 1 with stages left, the stage
			/// meter slides in or out instead and the method returns. Once cnt_now reaches cnt_max,
			/// the stage meter is hidden and the ordinary capture slide follows.
			/// </summary>
			void CaptureMeterHide(bool hide, float to_time = 0.3f, bool is_eff = false) {
				float x;
				x = 0;
                if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == 2 )
                {
                    if (bigArcanaBattleStart == false)
                    {
                        return;  // 画像ロードが終わってないので崩れないようにスルーする 
                    }
                    if (hide)
                    {
                        x = -325;
                    }
                    var a2 = new Hashtable();
                    a2.Add("x", x);
                    a2.Add("time", to_time);
                    a2.Add("islocal", true);
                    a2.Add("easetype", iTween.EaseType.easeOutCubic);
                    a2.Add("oncomplete", "capture_move_end");
                    a2.Add("oncompletetarget", gameObject);

                    if (is_near( capture_meter_obj_.transform.localPosition.x, x, 3f))
                    {
                        return;
                    }
                    iTween.MoveTo( capture_meter_obj_, a2);
                }
				else {
                    //ステージメーターの対応	
					var environment = AppGameData.temporary.arcana_battle_container.battle_environment;
					Academy.GameData.BattleQuestInfo quest_info = environment.quest_info;
                    if (environment.battle_mode == 1)
                    {
                        var container = AppGameData.temporary.arcana_battle_container;
                        if (quest_info.cnt_now < quest_info.cnt_max)
                        {
                            // is_to_time_reset gives StageMeter_move a zero duration under fast
                            // skip, and is_displayable equals !hide and chooses between sliding in
                            // and sliding out.
                            var is_to_time_reset = false;
                            var is_displayable = true;
                            if (container.is_fast_skip)
                            {
                                is_to_time_reset = true;
                            }
                            if (!hide)
                            {
                                is_displayable = true;
                            }
							else {
								is_displayable = false;
							}
							if( is_displayable ) {
                            	StageMeter_setActive(true);
							}
							// The animated update happens once after setEffectDisplay(true),
							// because StageMeter_viewText clears the flag when it finishes.
							if( is_effDisplay ) {
								StageMeter_setStage(quest_info.cnt_now, quest_info.cnt_max, true); 
								StageMeter_move(is_displayable, is_to_time_reset); 
							}
							else {
								StageMeter_setStage(quest_info.cnt_now, quest_info.cnt_max); 
								StageMeter_move(is_displayable, is_to_time_reset); 
							}
                            return;
                        }
                        else
                        {
                            StageMeter_setActive(false);
                        }
                    }

					//	バトルリザルトスキップ時は即おさめる
					if ( battle_.IsSkipResultCapture() ) {
						hide		= true;
						to_time		= 0.0f;
					}

                    //普通の周回ステータスバーだよ☆
                    if (hide)
                    {
                        x = -325;
                    }
                    // Fast skip keeps the direction of the slide but makes it instant.
                    if (AppGameData.temporary.arcana_battle_container.is_fast_skip)
                    {
                        to_time = 0f;
                    }
                    var a = new Hashtable();
                    a.Add("x", x);
                    a.Add("time", to_time);
                    a.Add("islocal", true);
                    a.Add("easetype", iTween.EaseType.easeOutCubic);
                    a.Add("oncomplete", "capture_move_end");
                    a.Add("oncompletetarget", gameObject);

                    // Within 3 units of the target no tween is started, so capture_move_end is not
                    // called.
                    if (is_near(capture_meter_obj_.transform.localPosition.x, x, 3f))
                    {
                        return;
                    }
                    iTween.MoveTo(capture_meter_obj_, a);
                }
			}
            void capture_move_end() {
                iTween.Stop( capture_meter_obj_);
            }
            public void UIPaneloff()
            {
                if (uipanel_)
                {
                    uipanel_.enabled = false;
                    uipanel_.Refresh();
                }
            }

            /// <summary>
            /// Switches from the capture meter to the count meter and sets bigArcanaBattleStart,
            /// which CaptureMeterHide requires before it will slide the count meter.
            /// </summary>
            public void CountMeterOn()
            {
                capture_meter_.transform.gameObject.SetActive(false);
                bigArcanaBattleStart = true;
                count_meter_obj_.transform.gameObject.SetActive(true);
                count_meter_.transform.gameObject.SetActive(true);
                if (uipanel_)
                {
                    uipanel_.Refresh();
                }
            }
            public void StageMeter_setActive(bool is_active)
            {
                stage_meter_obj_.SetActive(is_active);
            }
			/// <summary>
			/// Slides the stage meter to x 81 when moving in or -244 when moving out, over 0.5 s or
			/// instantly with is_skip. Sliding out deactivates the object when it completes.
			/// </summary>
			public void StageMeter_move(bool is_in, bool is_skip) {
				float x = 0.0f;
                float time = 0.5f;
				if( is_in ) {
					x = 81f;
				}
				else {
					x = -244f;
				}
                if( is_skip ) {
                    time = 0.0f;
                }
                var a = new Hashtable();
                a.Add("x", x);
				a.Add("time", time);
                a.Add("islocal", true);
                a.Add("easetype", iTween.EaseType.easeOutCubic);
                a.Add("oncompletetarget", gameObject);
				if( is_in ) {
					a.Add("oncomplete", "stagemeter_moveIn_end");
				}
				else {
					a.Add("oncomplete", "stagemeter_moveOut_end");
				}
                iTween.MoveTo( stage_meter_obj_, a);
			}
			void stagemeter_moveIn_end() {
                iTween.Stop( stage_meter_obj_);
			}
			void stagemeter_moveOut_end() {
                iTween.Stop( stage_meter_obj_);
                stage_meter_obj_.SetActive(false);
			}

			/// <summary>
			/// Sets the gauge to 0 and calls fix, while the label shows now/max even when now is
			/// above 0.
			/// </summary>
			public void StageMeter_init(int now, int max) {
				stage_meter_.MeterSet(0);
				stage_meter_.fix();
				stage_label_.text = "" + now + "/" + max + "";
			}
			/// <summary>
			/// The gauge fills to now/max as a percentage, so 3 of 5 gives 60. With is_eff the
			/// label first shows the previous count (2/5) and StageMeter_viewText animates the
			/// rest. That coroutine runs on the scene controller, so it keeps running even if this
			/// object is deactivated.
			/// </summary>
			public void StageMeter_setStage(int now, int max, bool is_eff=false ) {
				if( is_eff == false ) {
					stage_meter_.MeterSet( (float)now / (float)max * 100);
					stage_label_.text = "" + now + "/" + max + "";
				}
				else {
					stage_label_.text = "" + (now-1) + "/" + max + "";
					GameSystem.scene_controller.StartCoroutine(StageMeter_viewText(now, max ));
				}
			}
			/// <summary>
			/// Fills the gauge after 0.5 s, updates the label 1.5 s later and plays the gauge
			/// sound. Any exception from the audio call is swallowed so that is_effDisplay is still
			/// cleared.
			/// </summary>
			public IEnumerator StageMeter_viewText(int now, int max ) {
				yield return new WaitForSeconds(0.5f); //0.5秒待機
				stage_meter_.MeterSet( (float)now / (float)max * 100);
				yield return new WaitForSeconds(1.5f); //1.5秒待機
                // 文字表示
				stage_label_.text = "" + now + "/" + max + "";
                try
                {
                    CRI.AtomAudioPlayer.Play("BATTLE_GAUGE", false, false);
                }
                catch
                {
                }
				is_effDisplay = false;
			}
            /// <summary>
            /// True when x1 and x2 differ by at most sa_max, inclusive; for example, 322 and 325
            /// with a limit of 3 count as near.
            /// </summary>
            bool is_near(float x1, float x2, float sa_max)
            {
                float sa = x1 - x2;
                if (Mathf.Abs(sa) <= sa_max)
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Clears the three button delegates so they stop calling into this object, then drops
            /// the serialized references.
            /// </summary>
            protected override void OnDestroy()
            {
                base.OnDestroy();
                victoty_meter_button_.DelegateClear();
                major_meter_button_.DelegateClear();
                mutation_meter_button_.DelegateClear();
                victoty_meter_obj_ = null;
                victoty_meter_button_ = null;
                victory_meter_ = null;
                victory_meter_sprite_ = null;
                victory_meter_label_ = null;
                major_meter_button_ = null;
                major_meter_ = null;
                mutation_meter_button_ = null;
                mutation_meter_ = null;
                capture_meter_obj_ = null;
                capture_meter_ = null;
                bigArcanaWall_on = null;
                bigArcanaWall_off = null;
                count_meter_obj_ = null;
                count_meter_ = null;
            }
        }
    }
}

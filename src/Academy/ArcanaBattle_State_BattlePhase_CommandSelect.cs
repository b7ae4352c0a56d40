/*
 * Runs the command-selection step of an arcana battle as an Animator state machine behaviour. On
 * entry it binds the player command panel's and the meter's callbacks to its own handlers, then
 * takes one of three paths. A stored response code 30022 advances after a short delay. A major
 * battle whose result is already in advances at once. Otherwise it opens the battle UI, or, for a
 * minor battle past its turn limit, posts a battle-end request and shows a popup. The handlers
 * share the skill-selection fields and the battle container in AppGameData.temporary, and they
 * leave the state through the "NextState", "Escape" or "Exit" Animator parameters.
 * OnStateMachineExit clears every delegate that was bound here.
 */
using Academy;
using Academy.GameData;
using Academy.Skill;
using CRI;
using GameTextBank;
using StateMachine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Academy.ArcanaBattle;

namespace Academy
{
	namespace ArcanaBattle
	{
		using Skill;

		//--------------------------------------------------------------------------------------------------------------
		// BattlePhase_CommandSelect
		// 行動選択画面の状態
		//--------------------------------------------------------------------------------------------------------------
		public class ArcanaBattle_State_BattlePhase_CommandSelect : SceneStateMachine<ArcanaBattleController>
		{
			/// <summary>
			/// True while the player skill menu is open. ArcanaSkillOpen returns at once while it
			/// is set, so an arcana card cannot open its own skill panel during player skill
			/// targeting.
			/// </summary>
			private bool player_skill_command_open = false;
			/// <summary>
			/// Number of targets the chosen player skill needs, taken from skill_data.target. It is
			/// reset to 0 whenever a selection is committed or closed.
			/// </summary>
			private int player_skill_target_max = 0;
			/// <summary>
			/// Set on entry and cleared when the player leaves through watch, prophecy or victory.
			/// PushProphecyUpEnd reads it to decide whether the meter slides back into view.
			/// </summary>
			private bool commandselect_now = false;
			/// <summary>
			/// Battle ids the player has tapped as targets so far. When its count reaches
			/// player_skill_target_max, the skill is committed and the list is cleared.
			/// </summary>
			private List<int> player_skill_target_list = new List<int>();

			// ステートに入った時に呼ばれる関数
			public override void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
			{
				base.OnStateMachineEnter(animator, stateMachinePathHash);
				// The delegates are bound again on every entry, because OnStateMachineExit clears
				// all delegates on player_command and meter.
				controller_.player_command.push_watch = new BattleObjectBase.PushDelegate(PushWatch);
				controller_.player_command.push_skill_open = new BattleObjectBase.PushDelegate(PushSkillOpen);
				controller_.player_command.push_skill_cansel = new BattleObjectBase.PushDelegate(PushSkillCansel);
				controller_.player_command.push_prophecy = new BattleObjectBase.PushDelegate(PushProphecy);
				controller_.player_command.push_skill_select = new BattleObjectBase.PushBackDelegate<int>(PushSkillSelect);
				controller_.player_command.push_skill_close = new BattleObjectBase.PushDelegate(PushClose);
				controller_.player_command.push_prophecy_up_end = new BattleObjectBase.PushDelegate(PushProphecyUpEnd);
				controller_.player_command.push_arcana_skill_decision = new BattleObjectBase.PushBackDelegate<int>(PushArcanaSkillDecision);
				controller_.player_command.push_arcana_skill_cansel = new BattleObjectBase.PushDelegate(PushArcanaSkillCansel);
				controller_.meter.victory_button = new BattleObjectBase.PushDelegate(PushVictory);

				commandselect_now = true;

				// Set to 0 so that a NextState fired by watch or prophecy carries 0. Paths that
				// end the battle set 1 before firing.
				animator.SetInteger("BattleStatus", 0);

				// When the container already holds code 30022, the state advances after the 0.2 s
				// delay in _30022.
				if (AppGameData.temporary.arcana_battle_container.ResponseCode == 30022)
				{
					controller_.StartCoroutine(_30022());
				}
				else if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == (int)BattleType.Major &&
					AppGameData.temporary.arcana_battle_container.battle_environment.is_get_result == true)
				{
					// Stores 30022 so that a later entry takes the first branch. Here the
					// transition fires immediately, with no delay.
					AppGameData.temporary.arcana_battle_container.ResponseCode = 30022;
					animator.SetInteger("BattleStatus", 1);
					animator.SetTrigger("NextState");
				}
				else//通常バトルならば
				{
					if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == (int)BattleType.Major)
					{
						controller_.meter.CountMeterOn();
						controller_.meter.SetCaptureMeter(AppGameData.temporary.arcana_battle_container.battle_environment.bigArcanaPlayerCount);
					}
					else
					{
						// A major_max_turn of -1 means no limit. Example: with a limit of 5, round
						// 6 is over the limit while round 5 is not.
						int battle_max_turn = AppGameData.temporary.arcana_battle_container.battle_enemy.major_max_turn;
						int current_battle_round = AppGameData.temporary.arcana_battle_container.battle_environment.battle_round;
						if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_type != (int)BattleType.Major)
							if (battle_max_turn != -1 && battle_max_turn < current_battle_round)
							{
								// Returning here skips UserInterfaceOpen_, so the command UI never
								// opens. The battle ends through the popup instead.
								controller_.StartCoroutine(minor_maxturnOver());
								return;
							}
					}
					controller_.StartCoroutine(UserInterfaceOpen_());
				}
			}


			/// <summary>
			/// Ends a minor battle that ran past its turn limit. It sends the battle-end request,
			/// deletes the resume save only after the server accepts it, then shows a popup whose
			/// button calls PushTurnOver.
			/// </summary>
			private IEnumerator minor_maxturnOver()
			{

				if (!GameSystem.arcana_manager.IsJackmanBattle(AppGameData.temporary.arcana_battle_container.battle_enemy.id))
				{
					// Started without yield, so the enemy fade runs in parallel with the
					// battle-end request.
					controller_.StartCoroutine(runawayEnemy());
				}

				// The outer yield finishes when the first attempt's coroutine ends. On an error
				// that happens before end() runs, because retries are new coroutines started from
				// the error popup. The loop below therefore polls each frame until some attempt
				// succeeds and clears wait.
				bool wait = true;
				yield return controller_.StartCoroutine(TurnOverBattleEnd(() => { wait = false; return; }));
				do
				{
					yield return 0;
				} while (wait);
				ArcanaBattleResume.DeleteSave();
				string arcana_name = AppGameData.temporary.arcana_battle_container.battle_enemy.name;
				string temp_text;
				// The IsJackmanBattle text is used as is. The other text gets the enemy name as
				// its {0} argument.
				if (GameSystem.arcana_manager.IsJackmanBattle(AppGameData.temporary.arcana_battle_container.battle_enemy.id))
				{
					GameTextBank.TextTable popup_battle_runaway_text = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_70_JACKMAN");
					temp_text = popup_battle_runaway_text.text;
				}
				else
				{
					GameTextBank.TextTable popup_battle_runaway_text = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_70");
					temp_text = String.Format(popup_battle_runaway_text.text, arcana_name);
				}
				// Popup of 600x350 at depth 100. Its button callback is PushTurnOver, which
				// receives the popup's flag.
				Transform clear_popup = GameSystem.popup_manager.SetPopup((int)Popup.PopupManager.PopupID.Default, new Vector2(600f, 350f),
				true, false, temp_text, null, null, null, true, 100, PushTurnOver);
				clear_popup.GetComponent<Popup.Popup>().SetDepth(100, 100);
			}

			/// <summary>
			/// Same BattleStatus 1 and NextState transition as the major-result branch in
			/// OnStateMachineEnter, but after 0.2 s.
			/// </summary>
			private IEnumerator _30022()
			{
				yield return new WaitForSeconds(0.2f);
				_animator.SetInteger("BattleStatus", 1);
				_animator.SetTrigger("NextState");
			}

			/// <summary>
			/// Fades the enemy arcana out over 1.5 s. Because callers start it without yielding,
			/// the 1.7 s wait only delays this coroutine's own end.
			/// </summary>
			private IEnumerator runawayEnemy()
			{
				controller_.StartCoroutine(controller_.enemy_arcana.FadeOut(1.5f));
				yield return new WaitForSeconds(1.7f);
			}

			/// <summary>
			/// The flag is ignored. The IsJackmanBattle case leaves through the "Exit" bool, and
			/// every other case goes to NextState with BattleStatus 1.
			/// </summary>
			private void PushTurnOver(int flag)
			{
				AtomAudioPlayer.StopBGM();
				int current_arcana_id = AppGameData.temporary.arcana_battle_container.battle_enemy.id;
				if (GameSystem.arcana_manager.IsJackmanBattle(current_arcana_id))
				{
					_animator.SetBool("Exit", true);
				}
				else
				{
					_animator.SetInteger("BattleStatus", 1);
					_animator.SetTrigger("NextState");
				}
			}

			/// <summary>
			/// Builds and posts a BattleEndRequest for a battle lost on the turn limit. It calls
			/// end only when the server answers with an accepted code; any other code shows an
			/// error popup that restarts this coroutine.
			/// </summary>
			private IEnumerator TurnOverBattleEnd(System.Action end)
			{
				// The loading icon stays on for the length of the request and is turned off before
				// the result is handled.
				GameSystem.scene_manager.ActiveLoadingIcon(true);

				int damage = 0;
				var ABC = AppGameData.temporary.arcana_battle_container;
				API.BattleEndAPI api = new API.BattleEndAPI(controller_);
				API.BattleEndRequest post = new API.BattleEndRequest();
				post.id = ABC.battle_environment.battle_id;
				post.arcanaId = ABC.battle_enemy.id;
				post.predictId = ABC.battle_environment.prophecy_id;
				if (GameSystem.arcana_manager.IsJackmanBattle(ABC.battle_enemy.id))
				{
					// Damage dealt equals the enemy's max_hp_ minus temp_hp_, for example 1000 -
					// 640 = 360. Other battles send 0.
					int status_index = ArcanaBattleContainer.EnemyIndex;
					damage = ABC.arcana_params[(int)status_index].max_hp_ - ABC.arcana_params[(int)status_index].temp_hp_;
				}
				post.damage = damage;
				post.type = ABC.battle_environment.battle_type;
				post.storyId = ABC.battle_environment.storyId;
				post.storyBattleCounter = ABC.battle_environment.storyBattleCounter;
				// The four result flags are fixed values on this path: winFlag 0, and endFlag,
				// escapedFlag and timeOverFlag 1.
				post.winFlag = 0;//Win
				post.endFlag = 1;
				post.escapedFlag = 1;//逃げた(Lose)
				post.timeOverFlag = 1;
				post.token = ABC.battle_environment.token;
				post.bigArcanaBattleId = ABC.battle_environment.battle_id;
				APIrequestSkillItem toSkillItemData = new APIrequestSkillItem();
				// The list is cleared first, so the post carries only what SetPostSkillItem adds.
				// Its return value replaces the field.
				post.skillItemData.Clear();
				post.skillItemData = toSkillItemData.SetPostSkillItem(post.skillItemData);

				// Quest battles also send the stage id and the current stage count from
				// quest_info.
				if (ABC.battle_environment.battle_mode == (int)BattleMode.Quest)
				{
					var info = ABC.battle_environment.quest_info;
					post.stage_id = info.stage_id;
					post.stage_cnt = info.cnt_now;
				}

				api.SetPostParam(post);
				yield return controller_.StartCoroutine(api.RequestToPost());

				// The code comes from api.data when a response was parsed, otherwise from
				// api.error_data, otherwise -1.
				var error_code = 0;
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

				GameSystem.scene_manager.ActiveLoadingIcon(false);

				// These four codes all count as success. Used item counts are reset only after the
				// server has taken the request.
				if (error_code == 0 ||
					error_code == 30022 ||
					error_code == 30024 ||
					error_code == 20051
					)
				{
					toSkillItemData.UsedItemCountReset();
					end();
				}
				else
				{
					// Any other code shows an error popup. Its button reruns the whole coroutine
					// with the same end callback, rebuilding the request each time.
					API.ErrorCodeList.ErrorCodePopup(error_code, 100, (flag) =>
					{
						controller_.StartCoroutine(TurnOverBattleEnd(end));
					});
				}
			}
			// ステートから抜ける際に呼ばれる関数
			public override void OnStateMachineExit(Animator animator, int stateMachinePathHash)
			{
				// Every arcana loses its delegates, buttons and click handler, and the command
				// panel and meter lose theirs. This keeps this state's handlers from firing in the
				// next state. The meter is hidden fully and the command panel half.
				base.OnStateMachineExit(animator, stateMachinePathHash);
				foreach (var arcana in AppGameData.temporary.arcana_battle_container.arcana_objects)
				{
					arcana.AllDelegateClear();
					arcana.ActiveAllButton(false);
					arcana.push_click = null;
				}
				controller_.player_command.AllDelegateClear();
				controller_.meter.AllDelegateClear();
				controller_.meter.Hide(BattleObjectBase.HideStates.MoveHide);
				controller_.meter.MeterButton(false);
				controller_.player_command.Hide(BattleObjectBase.HideStates.MoveHalfHide);
			}
			// ステートが遷移し始めた時に呼ばれる関数
			public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
			{
				base.OnStateEnter(animator, stateInfo, layerIndex);
			}

			// ステートが更新される際に呼ばれる関数
			public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
			{
				base.OnStateUpdate(animator, stateInfo, layerIndex);
			}

			// ステートから抜ける際に呼ばれる関数
			public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
			{
				base.OnStateExit(animator, stateInfo, layerIndex);
			}

			// 戦闘状態表示開始
			private IEnumerator UserInterfaceOpen_()
			{
				// The 0.3 s delay passes before any panel opens.
				yield return new WaitForSeconds(0.3f);
				UserInterfaceOpen();



				// For resume states of 2 or more, each arcana's displayed HP is reset to
				// current_hp and AddDamage is called with 0 before ResumeStart runs.
				if (AppGameData.temporary.arcana_battle_container.resume_state >= 2)
				{
					foreach (var arcana in AppGameData.temporary.arcana_battle_container.arcana_objects)
					{
						arcana.parameter.SetMoveHp(arcana.parameter.current_hp);
						arcana.AddDamage(0);
					}
					controller_.StartCoroutine(ResumeStart());
				}

				// At the start of a major battle (round 0 or less), the enemy's displayed HP comes
				// from battle_environment.enemy_hp.
				if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == (int)BattleType.Major &&
					AppGameData.temporary.arcana_battle_container.battle_environment.current_round <= 0)
				{
					controller_.enemy_arcana.parameter.SetMoveHp(AppGameData.temporary.arcana_battle_container.battle_environment.enemy_hp);
					controller_.enemy_arcana.AddDamage(0);
				}

				if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == (int)BattleType.Major)
				{
					// The flag is consumed once: it is cleared, then the prophecy points are set
					// from prophecyCount clamped to 0..3, so 5 becomes 3 and -1 becomes 0.
					if (AppGameData.temporary.arcana_battle_container.is_add_prophecyCount)
					{
						AppGameData.temporary.arcana_battle_container.is_add_prophecyCount = false;
						controller_.player_command.current_prophecy_point = AppGameData.temporary.arcana_battle_container.prophecyCount;
						controller_.player_command.current_prophecy_point = Mathf.Clamp(controller_.player_command.current_prophecy_point, 0, 3);
						controller_.player_command.PlayProphecyUp();
						controller_.meter.Hide(BattleObjectBase.HideStates.MoveDisplay);
					}
				}
				else
				{
					// After the first turn with abs_prophecy_authority set, one prophecy point is
					// added and animated. In that case the victory meter is refreshed later by
					// PushProphecyUpEnd rather than here.
					if (_animator.GetInteger("TotalTurn") > 0 && AppGameData.temporary.arcana_battle_container.abs_prophecy_authority == true)
					{
						controller_.player_command.AddProphecyPoint();
						controller_.player_command.PlayProphecyUp();
						controller_.meter.Hide(BattleObjectBase.HideStates.MoveDisplay);
					}
					else
					{
						controller_.meter.SetVictryMeter(controller_.simulater.GetVictoryPercentage());
					}
				}
				controller_.WeekEffectUpdate();
				// isSkillBalloonView turns on only after this extra 0.15 s, so taps made while the
				// panels arrive are not taken.
				yield return new WaitForSeconds(0.15f);//誤操作防止 skipタイム
				controller_.isSkillBalloonView = true;
			}
			// 状態表示
			private void UserInterfaceOpen()
			{
				// Opens the victory meter and the prophecy area, then shows the command panel,
				// meter and party before Sync binds the arcana taps.
				controller_.meter.Victory_interfaceOpen();
				controller_.player_command.Prophecy_interfaceOpen();
				// When the opening production was skipped, each panel is snapped to Display and
				// then shown fast instead of sliding in. The flag is then cleared so this happens
				// once.
				if (AppGameData.temporary.arcana_battle_container.startproduction_skiped)
				{
					controller_.player_command.Hide(BattleObjectBase.HideStates.Display);
                    controller_.player_command.Hide(BattleObjectBase.HideStates.MoveHideFast);
					controller_.meter.Hide(BattleObjectBase.HideStates.Display);
					controller_.meter.Hide(BattleObjectBase.HideStates.MoveHideFast);
					controller_.meter.MeterButton(true);
					controller_.player_party.Hide(BattleObjectBase.HideStates.Display);

					AppGameData.temporary.arcana_battle_container.startproduction_skiped = false;
				}
				else
				{
					controller_.player_command.Hide(BattleObjectBase.HideStates.MoveDisplay);
					controller_.meter.Hide(BattleObjectBase.HideStates.MoveDisplay);
					controller_.meter.MeterButton(true);
					controller_.player_party.Hide(BattleObjectBase.HideStates.Display);
				}

				Sync();
			}
			// 現状態同期
			private void Sync()
			{
				// Every arcana refreshes its display and HP. Skills are synced except on an
				// InBattle resume. Each tap is bound to ArcanaSkillOpen, which is what lets the
				// cards open their skill panels.
				foreach (var arcana in AppGameData.temporary.arcana_battle_container.arcana_objects)
				{
					arcana.SetDisplayStatus();
					arcana.SyncHP();
					if (AppGameData.temporary.arcana_battle_container.resume_state != (int)BattleResumeState.InBattle)
					{
						arcana.SyncSkill(arcana.skill_isUpdate);
					}
					arcana.push_click = new BattleObjectBase.PushBackDelegate<int>(ArcanaSkillOpen);
				}
				ArcanaBattleContainer ABC = AppGameData.temporary.arcana_battle_container;
				if (ABC.battle_environment.battle_mode == (int)BattleMode.Quest)
				{
					// In quest mode all button flags are reset.
					GameSystem.button_controller.ResetButtonFlagAll();
				}

				if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == (int)BattleType.Major
					&& AppGameData.temporary.arcana_battle_container.barrier_params != null)
				{
					// temp_hp is reset to current_hp, and the barrier meter gets a truncated
					// percentage: 250 of 800 gives 31.
					AppGameData.temporary.arcana_battle_container.barrier_params[0].temp_hp = AppGameData.temporary.arcana_battle_container.barrier_params[0].current_hp;
					int per = (int)(100f * AppGameData.temporary.arcana_battle_container.barrier_params[0].temp_hp / AppGameData.temporary.arcana_battle_container.barrier_params[0].max_hp);
					controller_.meter.SetMajorBarrierMeter(per, false);
				}
			}
			// 予言選択
			private void PushWatch()
			{
				// Leaves command selection toward the watch path: prophecy points stop animating,
				// the meter hides, and NextState fires with Prophecy false.
				commandselect_now = false;
				controller_.player_command.ProphecyUpCancel();
				controller_.meter.Hide(BattleObjectBase.HideStates.MoveHide);
				AppGameData.temporary.arcana_battle_container.is_prophecy_probability = false;
				_animator.SetBool("Prophecy", false);
				_animator.SetTrigger("NextState");
			}
			// スキル選択開始
			private void PushSkillOpen()
			{
				// Starts a fresh player skill selection, dropping any earlier target count and
				// picks.
				player_skill_command_open = true;
				player_skill_target_max = 0;
				player_skill_target_list.Clear();
			}
			// スキル選択キャンセル
			private void PushSkillCansel()
			{
				// Resets the simulator's player skill and clears every arcana's icon and tap
				// handler; the handler stays null here. When the simulator is not under user
				// control, the victory meter (non-major battles only) and the prophecy display
				// return to normal.
				player_skill_command_open = false;
				controller_.simulater.ResetPlayerSkill();

				foreach (var arcana in AppGameData.temporary.arcana_battle_container.arcana_objects)
				{
					arcana.ActiveSelectIcon(false);
					arcana.push_click = null;
				}
				if (!(controller_.simulater.isUserControll()))
				{
					if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_type != (int)BattleType.Major)
						controller_.meter.Victory_toVictory();
					controller_.player_command.Prophecy_toNormal();
				}
				controller_.player_command.SetPlayerSkill();
			}
			// スキル選択に戻る
			private void PushClose()
			{
				// Returns from targeting to the skill list. Icons are cleared and every arcana tap
				// goes back to ArcanaSkillOpen.
				player_skill_command_open = false;
				for (int i = 0; i < AppGameData.temporary.arcana_battle_container.arcana_objects.Count; i++)
				{
					AppGameData.temporary.arcana_battle_container.arcana_objects[i].ActiveSelectIcon(false);
					AppGameData.temporary.arcana_battle_container.arcana_objects[i].push_click = ArcanaSkillOpen;
				}
				player_skill_target_max = 0;
				player_skill_target_list.Clear();
			}
			// 選択スキル決定
			private void PushSkillSelect(int skill_id)
			{
				SkillData skill_data = SkillManager.GetSkillData(skill_id);

				// Choosing the skill already stored in use_player_skill sends kCANSEL as the
				// player action and stops there.
				if (skill_id == AppGameData.temporary.arcana_battle_container.use_player_skill)
				{
					AppGameData.temporary.arcana_battle_container.SetPlayerAction((int)BattleOrder.kCANSEL);
					return;
				}

				// The candidate targets are read before any handlers change. Every arcana's
				// delegates are then cleared, so only candidates bound below respond to taps.
				List<int> targets = SkillManager.GetPlayerSelectTarget(skill_data);
				player_skill_target_max = skill_data.target;
				player_skill_target_list.Clear();

				foreach (var arcana in AppGameData.temporary.arcana_battle_container.arcana_objects)
				{
					arcana.push_click = null;
					arcana.AllDelegateClear();
				}

				// MP recovery changes the skill's target to SINGLE_ALL and asks for confirmation,
				// with no target picking. Accepting stores the skill value as player_mp_recovery,
				// registers the action, and ends the selection the same way target commits do.
				if (skill_data.type == (int)SkillType.MPRecovery)
				{
					skill_data.target = (int)SkillTarget.SINGLE_ALL;
					Academy.UI.ButtonTemplate.DelegateFlag player_skill_confirmation_decision = (flag) =>
					{
						if (flag == (int)RequestState.CANCEL)
						{
							controller_.player_command.ConfirmationSelect(flag);
						}
						else
						{
							AppGameData.temporary.arcana_battle_container.player_mp_recovery = skill_data.value;
							controller_.simulater.SetPlayerMPrecoverAction(skill_data.id, SkillType.MPRecovery);
							controller_.player_command.DecisionPlayerSkill();
							foreach (var arcana in AppGameData.temporary.arcana_battle_container.arcana_objects)
							{
								arcana.ActiveSelectIcon(false);
								arcana.push_click = null;
								arcana.AllDelegateClear();
								arcana.push_click = ArcanaSkillOpen;
							}
							player_skill_target_max = 0;
							player_skill_target_list.Clear();
							controller_.player_command.SkillOutAreaSelect();
							player_skill_command_open = false;
						}
					};
					controller_.player_command.skill_confirmation.SetPlayerSkillData(
						controller_, skill_data, player_skill_confirmation_decision, GameSystem.user.battle_param.max_mp, controller_.player_command.current_mp);
					return;
				}

				// Skills aimed at SINGLE_ALL also go through the confirmation dialog. Accepting
				// passes the whole candidate list to the simulator.
				if (player_skill_target_max == (int)SkillTarget.SINGLE_ALL)
				{
					Academy.UI.ButtonTemplate.DelegateFlag player_skill_confirmation_decision = (flag) =>
					{
						if (flag == (int)RequestState.CANCEL)
						{
							controller_.player_command.ConfirmationSelect(flag);
						}
						else
						{
							controller_.simulater.SetPlayerSkill(targets, skill_id);
							controller_.player_command.DecisionPlayerSkill();
							foreach (var arcana in AppGameData.temporary.arcana_battle_container.arcana_objects)
							{
								arcana.ActiveSelectIcon(false);
								arcana.push_click = null;
								arcana.AllDelegateClear();
								arcana.push_click = ArcanaSkillOpen;
							}
							player_skill_target_max = 0;
							player_skill_target_list.Clear();
							controller_.player_command.SkillOutAreaSelect();
							player_skill_command_open = false;
						}
					};
					controller_.player_command.skill_confirmation.SetPlayerSkillData(
						controller_, skill_data, player_skill_confirmation_decision, GameSystem.user.battle_param.max_mp, controller_.player_command.current_mp);
					return;
				}
				else
				{
					// Other skills make each candidate selectable, and each tap toggles that
					// candidate in player_skill_target_list.
					foreach (int target in targets)
					{ // 対象選択ボタン表示
						AppGameData.temporary.arcana_battle_container.arcana_objects[target].ActiveSelectIcon(true, true);
						AppGameData.temporary.arcana_battle_container.arcana_objects[target].push_click =
						   (battle_id) =>
						   {
							   // Returns only when the list already holds more than the maximum.
							   // Normally the list is committed and cleared as soon as its count
							   // equals the maximum.
							   if (player_skill_target_max < player_skill_target_list.Count)//選択対象最大数。
							   {
								   return;
							   }
							   // A second tap on the same arcana removes it and restores its
							   // selectable icon.
							   if (!player_skill_target_list.Contains(battle_id))
							   {
								   player_skill_target_list.Add(battle_id);
								   AppGameData.temporary.arcana_battle_container.arcana_objects[battle_id].ActiveSelectIcon(true);
								   CRI.AtomAudioPlayer.Play("BATTLE_TARGET_SELECT", false);
								   controller_.effect_manager.BattleEffectPlay("ef_battle_skill_selection", battle_id, true, 2.0f);
							   }
							   else
							   {
								   player_skill_target_list.Remove(battle_id);
								   AppGameData.temporary.arcana_battle_container.arcana_objects[battle_id].ActiveSelectIcon(true, true);
							   }
							   // Example: with a maximum of 2, tapping A gives [A]; tapping B
							   // gives [A, B], which commits both, restores ArcanaSkillOpen on all
							   // cards and closes the menu.
							   if (player_skill_target_max == player_skill_target_list.Count)//選択数＝選択対象数で終了
							   {
								   controller_.simulater.SetPlayerSkill(player_skill_target_list, skill_id);
								   controller_.player_command.DecisionPlayerSkill();
								   foreach (var arcana in AppGameData.temporary.arcana_battle_container.arcana_objects)
								   {
									   arcana.ActiveSelectIcon(false);
									   arcana.push_click = null;
									   arcana.AllDelegateClear();
									   arcana.push_click = ArcanaSkillOpen;
								   }
								   player_skill_target_max = 0;
								   player_skill_target_list.Clear();
								   controller_.player_command.SkillOutAreaSelect();
								   player_skill_command_open = false;
							   }
						   };
					}
				}
			}
			// アルカナスキル選択開始
			private void ArcanaSkillOpen(int index)
			{
				// Ignored while the player skill menu is open. If the tapped arcana is already set
				// to use its skill, the tap cancels that use and restores the victory meter and
				// prophecy display when the simulator is not under user control.
				if (player_skill_command_open)
				{
					return;
				}
				if (AppGameData.temporary.arcana_battle_container.arcana_objects[index].parameter.use_skill)
				{
					AppGameData.temporary.arcana_battle_container.arcana_objects[index].UseArcanaSkill(false);
					if (!(controller_.simulater.isUserControll()))
					{
						if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_type != (int)BattleType.Major)
							controller_.meter.Victory_toVictory();
						controller_.player_command.Prophecy_toNormal();
					}
					return;
				}
				// When GetSkillMax is true the tapped card's next tap decides the skill; otherwise
				// it cancels. All other cards stop responding until PushArcanaSkillDecision or
				// PushArcanaSkillCansel binds them again.
				bool is_skill_max = AppGameData.temporary.arcana_battle_container.arcana_objects[index].GetSkillMax();
				for (int i = 0; i < AppGameData.temporary.arcana_battle_container.arcana_objects.Count; i++)
				{
					if (index == i)
					{
						if (is_skill_max)
						{
							AppGameData.temporary.arcana_battle_container.arcana_objects[i].push_click = controller_.player_command.DecideArcanaSkill;
						}
						else
						{
							AppGameData.temporary.arcana_battle_container.arcana_objects[i].push_click = controller_.player_command.CancelArcanaSkill;
						}
					}
					else
					{
						AppGameData.temporary.arcana_battle_container.arcana_objects[i].push_click = null;
					}
				}
				Debug.Log(String.Format("Index:{0} Skill Push", index));


				CRI.AtomAudioPlayer.Play("se_i_v1", "common_cansel", false);

				ArcanaObject arcana = AppGameData.temporary.arcana_battle_container.arcana_objects[index];
				int depth = (int)DepthBase.ArcanaSkillConfirmation;
				int card_depth = controller_.player_party.GetArcanaDepth(index);

				// The panel shows the arcana's last skill_data entry. The panel takes depth D and
				// the card's sort order becomes D + 1. The card depth is then set one above the
				// confirmation panel so the card draws over it.
				controller_.player_command.OpenArcanaSkill(index, arcana.arcana.skill_data[arcana.arcana.skill_data.Count - 1], is_skill_max, depth++, card_depth);
				controller_.player_party.SetOneArcanaSortOder(index, depth, false);
				controller_.player_party.SetOneArcanaDepth(index, controller_.player_command.GetArcanaSkillConfirmationDepth() + 1);
			}
			// アルカナスキル使用
			private void PushArcanaSkillDecision(int index)
			{
				// Marks the arcana's skill as used, then rebinds every card's tap to
				// ArcanaSkillOpen.
				AppGameData.temporary.arcana_battle_container.arcana_objects[index].UseArcanaSkill(true);
				foreach (var arcana in AppGameData.temporary.arcana_battle_container.arcana_objects)
				{
					arcana.push_click = ArcanaSkillOpen;
				}
			}
			// アルカナスキル使用キャンセル
			private void PushArcanaSkillCansel()
			{
				// Cancelling only rebinds every card's tap to ArcanaSkillOpen.
				for (int i = 0; i < AppGameData.temporary.arcana_battle_container.arcana_objects.Count; i++)
				{
					AppGameData.temporary.arcana_battle_container.arcana_objects[i].push_click = ArcanaSkillOpen;
				}
			}

			// 予言終了
			private void PushProphecyUpEnd()
			{
				// Both branches refresh the prophecy button and the victory meter. The meter
				// slides back in only while command selection is still active.
				if (commandselect_now)
				{
					controller_.player_command.UpdataProphecyButton();
					controller_.meter.Hide(BattleObjectBase.HideStates.MoveDisplay);
					controller_.meter.SetVictryMeter(controller_.simulater.GetVictoryPercentage());
				}
				else
				{
					controller_.player_command.UpdataProphecyButton();
					controller_.meter.SetVictryMeter(controller_.simulater.GetVictoryPercentage());
				}
			}
			// 予言開始
			private void PushProphecy()
			{
				// Ignored while the simulator is under user control. Otherwise command selection
				// ends, the button layer advances, and the prophecy transition starts.
				if (controller_.simulater.isUserControll())
				{
					return;
				}
				commandselect_now = false;
				controller_.player_command.ProphecyUpCancel();
				GameSystem.button_controller.NextLayer();

				controller_.StartCoroutine(PushProphecy_());
			}
			/// <summary>
			/// After 0.3 s, every arcana tap is cleared and NextState fires with Prophecy true.
			/// </summary>
			private IEnumerator PushProphecy_()
			{
				yield return new WaitForSeconds(0.3f);

				foreach (var obj in AppGameData.temporary.arcana_battle_container.arcana_objects)
				{
					obj.push_click = null;
				}

				_animator.SetBool("Prophecy", true);
				_animator.SetTrigger("NextState");
			}

			// VICTORY開始 仮処理
			private void PushVictory()
			{
                // In a major battle, victory means escape. Major info is told the battle is over
                // and "Escape" fires.
                if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == (int)BattleType.Major)
                {
                    commandselect_now = false;
                    controller_.player_command.ProphecyUpCancel();

                    controller_.major_info.setIsBattle(false);

                    _animator.SetTrigger("Escape");
                }
				else
				{
					// In other battles, a victory percentage below 100 also escapes.
					if (controller_.simulater.GetVictoryPercentage() < 100)
					{
						commandselect_now = false;
						controller_.player_command.ProphecyUpCancel();
						//逃げた
						_animator.SetTrigger("Escape");
					}
					else
					{
						// At 100 percent, and not under user control, the battle finishes
						// automatically at double time scale. All UI and buttons are disabled, and
						// victory_button is cleared so it cannot fire twice.
						if (controller_.simulater.isUserControll())
						{
							return;
						}
						commandselect_now = false;
						controller_.player_command.ProphecyUpCancel();

						controller_.player_command.PrintClearFlag(PlayerCommand.PrintID.AutoButtole);//復活
						GameSystem.button_controller.NextLayer();

						controller_.movie_player_effect.Stop();
						controller_.movie_player_effect.gameObject.SetActive(false);
						controller_.meter.Hide(BattleObjectBase.HideStates.MoveHide);
						controller_.player_command.Hide(BattleObjectBase.HideStates.MoveHide);

						foreach (var arcana in AppGameData.temporary.arcana_battle_container.arcana_objects)
						{
							arcana.push_click = null;
						}

						controller_.player_command.ActiveAllButton(false);
						controller_.player_party.ActiveAllButton(false);

						GameSystem.scene_manager.SetTimeScale(2.0f);
						controller_.StartCoroutine(BattleAction());
						controller_.meter.victory_button = null;
						AppGameData.temporary.arcana_battle_container.is_victory = true;
					}
				}
			}

			// 予言シミュレーション
			private IEnumerator ProphecySimulate(float start_wait)
			{
				yield return new WaitForSeconds(start_wait);
			}
			private void ProphecyPushContinue()
			{
				controller_.StartCoroutine(ProphecySimulate(0.3f));
			}

			private void ProphecyPushEnd()
			{
			}

			// バトル終了
			// 自動実行（仮） 
			private IEnumerator BattleAction()
			{
				// Marks the simulator as won and plays battle_stack through AutoBattle before
				// saving the quest state.
				Debug.Log(AppGameData.temporary.arcana_battle_container.battle_stack.Count);
				controller_.simulater.SetVictory();
				yield return controller_.StartCoroutine(controller_.AutoBattle(AppGameData.temporary.arcana_battle_container.battle_stack));
				var ABC = AppGameData.temporary.arcana_battle_container;
				if (ABC.battle_environment.battle_mode == (int)BattleMode.Quest)
				{
					var to = ABC.battle_environment.quest_takeover;
					to.mp = controller_.player_command.current_mp;
					to.prophecy_cnt = controller_.player_command.current_prophecy_point;
					to.hp.Clear();
					to.add_hp.Clear();
					to.sp.Clear();
					to.t_receive_skills.Clear();
					to.receive_skills.Clear();
					// card_list and arcana_objects are read with the same index. Only cards that
					// hold an arcana are saved, so empty slots add nothing to the takeover lists.
					for (int battle_id = 0; battle_id < controller_.player_party.card_list.Count; battle_id++)
					{
						ArcanaObject.Parameter param = ABC.arcana_objects[battle_id].parameter;
						if (controller_.player_party.card_list[battle_id].arcana != null)
						{
							to.save(param.temp_hp_, param.temp_skill_point_, param.t_receive_skills, param.receive_skills);
						}
					}
				}
				// Time scale goes back to 1 before the 2 s wait, so the wait runs in normal time
				// before NextState fires with BattleStatus 1.
				GameSystem.scene_manager.SetTimeScale(1.0f);//ｱﾆﾒｾｯﾄ終了まで
				yield return new WaitForSeconds(2.0f);
				_animator.SetInteger("BattleStatus", 1);
				_animator.SetTrigger("NextState");
			}

			/// <summary>
			/// Finishes a resumed battle after one frame. Start sets resume_state to -1 so it runs
			/// only once, then fades in from black. Battle also fades in and restores the arcana
			/// use-skill icons. InBattle only resets the command buttons.
			/// </summary>
			private IEnumerator ResumeStart()
			{
				yield return true;
				if (AppGameData.temporary.arcana_battle_container.resume_state == (int)BattleResumeState.Start)
				{
					AppGameData.temporary.arcana_battle_container.resume_state = -1;
					GameSystem.fade_controller.BackOff(Academy.UI.FadeController.BackType.kBlack);
					GameSystem.fade_controller.FadeOn(10, 1.0f, Color.black);
					GameSystem.fade_controller.FadeIn(false, 0.3f);
					GameSystem.scene_manager.ActiveLoadingIcon(false);
				}
				else if (AppGameData.temporary.arcana_battle_container.resume_state == (int)BattleResumeState.Battle)
				{
					controller_.player_command.clear_isMove();
					controller_.player_command.SeeButton(0);
					GameSystem.fade_controller.BackOff(Academy.UI.FadeController.BackType.kBlack);
					GameSystem.fade_controller.FadeOn(10, 1.0f, Color.black);
					GameSystem.fade_controller.FadeIn(false, 0.3f);
					GameSystem.scene_manager.ActiveLoadingIcon(false);
					updateArcanaUseSkill();
				}
				else if (AppGameData.temporary.arcana_battle_container.resume_state == (int)BattleResumeState.InBattle)
				{
					controller_.player_command.clear_isMove();
					controller_.player_command.SeeButton(0);
				}
			}

			private void updateArcanaUseSkill()
			{
				// Scans the first turn stack in full_stacks and skips action entries whose id is
				// kARCANA_SKILL or higher. For each skill with actions, it checks the first
				// action: a usearcana action or a skill_id of -6 lights the use-skill icon on the
				// card whose index is the action entry's id, then moves to the next entry.
				BattleTurnStack BTS = controller_.simulater.full_stacks[0];
				for (int action_stack_num = 0; action_stack_num < BTS.action_stack.Count; action_stack_num++)
				{
					BattleTurnActionStack action_stack = BTS.action_stack[action_stack_num];//行動確認
					if ((int)BattleOrder.kARCANA_SKILL <= action_stack.id)
					{
						continue;
					}
					for (int skill_num = 0; skill_num < action_stack.skills.Count; skill_num++)
					{
						BattleSkillStack skill = action_stack.skills[skill_num];
						if (skill.actions == null)
						{
							continue;
						}
						BattleActionStack action = skill.actions[0];
						if (action.skill_num == (int)BattleLitAction.usearcana || action.skill_id == -6)
						{
							int use_arcana = action_stack.id;
							controller_.player_party.card_list[use_arcana].ActiveUseSkillIcon(true);
							break;
						}
					}
				}
			}
		}
	}
}

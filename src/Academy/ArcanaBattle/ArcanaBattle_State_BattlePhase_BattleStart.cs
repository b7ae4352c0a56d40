/*
 * Runs the battle-start phase as an Animator state. Entering it launches the UserInterfaceOpen
 * coroutine, which tears down the pre-battle selection UI and builds an entry list of four player
 * arcana plus the enemy. It then applies any support swap, preloads skills and effects, fades in
 * and creates per-arcana parameters in the shared arcana_battle_container. Next it initializes the
 * simulator and, in quest mode, restores HP, SP and gauges carried over from the previous stage.
 * It finishes by saving a resume point, starting the Major countdown or the leaf effect movie, and
 * firing NextState. Quest mode, Grimoire mode and the Major battle type each take their own
 * branches along this path.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Debug = UnityEngine.Debug;
using StateMachine;
using Academy.GameData;
using IO = System.IO;

namespace Academy.ArcanaBattle
{
	public class ArcanaBattle_State_BattlePhase_BattleStart : SceneStateMachine<ArcanaBattleController>
	{
		public ArcanaBattle_State_BattlePhase_BattleStart() : base() { }

		public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			base.OnStateEnter(animator, stateInfo, layerIndex);
			
			// Clears any NextState trigger left set, so this state does not advance before the
			// coroutine has finished.
			animator.ResetTrigger("NextState");
			animator.SetInteger("BattleStatus", 0);
			controller_.StartCoroutine(UserInterfaceOpen());
		}
		
		public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			base.OnStateExit(animator, stateInfo, layerIndex);
		}

		void DestroyStartObjects()
		{
			var ABC = AppGameData.temporary.arcana_battle_container;

			// Quest mode only deactivates the start objects, so they still exist afterwards; other
			// modes destroy them and unload unused assets.
			if (ABC.battle_environment.battle_mode == (int)BattleMode.Quest)
			{
				if( controller.arcana_select != null )controller.arcana_select.Close();
				if( controller.tarot_select != null )controller.tarot_select.Close();

				controller.enemy_info.gameObject.SetActive(false);
				controller.production_meter.gameObject.SetActive(false);
				controller.battle_select.gameObject.SetActive(false);
				controller.production_battleStart.gameObject.SetActive(false);
			}
			else
			{
				if (controller.arcana_select != null) controller.arcana_select.Close();
				if (controller.tarot_select != null) controller.tarot_select.Close();
				// Standby content is destroyed on each object before its GameObject is destroyed.
				controller.enemy_info.DestroyStanby();
				controller.production_meter.DestroyStanby();
				controller.battle_select.DestroyStanby();

				GameObject.Destroy(controller.enemy_info.gameObject);
				GameObject.Destroy(controller.production_meter.gameObject);
				GameObject.Destroy(controller.battle_select.gameObject);
				Resources.UnloadUnusedAssets();
			}
		}
		
		IEnumerator UserInterfaceOpen()
		{
			DestroyStartObjects();
			System.GC.Collect();
			// Waits one frame after the garbage collection before building the battle.
			yield return true;

			var ABC = AppGameData.temporary.arcana_battle_container;
			controller_.playBGM();
			controller_.player_party.SetArcanaData();

			// Index 4 always holds the enemy, which requires at least four player cards. Non-null
			// player entries get their garments equipped, while the enemy entry is left as it is.
			var p_list = new Academy.Arcana.BattleArcanaData[] { controller_.player_party.card_list[0].arcana,
															controller_.player_party.card_list[1].arcana,
															controller_.player_party.card_list[2].arcana,
															controller_.player_party.card_list[3].arcana,
															controller_.enemy_arcana.arcana};

			for (var i = 0; i < p_list.Count(); i++)
			{
				var p = p_list[i];
				if (p == null) continue;
				if (i == 4) continue;
				p_list[i] = GameSystem.arcana_garment.equip(p, p.garments);
			}

			AppGameData.temporary.arcana_battle_container.battle_arcana_entry_list.Clear();
			AppGameData.temporary.arcana_battle_container.battle_arcana_entry_list.AddRange(p_list);

			int support_target_index = AppGameData.temporary.arcana_battle_container.battle_environment.support_target;
			// A negative support_target means there is no support; otherwise battle_support
			// replaces that slot's arcana in both the container and the card, and the help icon is
			// shown.
			if (0 <= support_target_index)
            {//サポート
				var support_data = AppGameData.temporary.arcana_battle_container.battle_support;
				AppGameData.temporary.arcana_battle_container.CheangeArcana(support_target_index, support_data);
				controller_.player_party.card_list[support_target_index].SetArcana(support_data, true, true);
				controller_.player_party.card_list[support_target_index].ViewHelpIcon(true);
			}

			// The loading icon stays on while skills are preset, Lua skill files (including
			// reserve-support ones) are preloaded, and all effects load.
			GameSystem.scene_manager.ActiveLoadingIcon(true);
			
			controller_.skill_manager.PreSetSkills();
			controller_.skill_manager.PreLoadLuaSkillFile();
			controller_.skill_manager.PreLoadLuaSkillFileOfReserveSupport();//サポートＳＰ対策

			yield return controller_.StartCoroutine(controller.effect_manager.LoadEffectAll());
			yield return true;

			GameSystem.scene_manager.ActiveLoadingIcon(false);
			if (ABC.battle_environment.battle_mode == (int)BattleMode.Quest)
			{//クエスト
				var info = ABC.battle_environment.quest_info;
				// In quest mode only the first stage (cnt_now == 1) fades in and initializes the
				// stage meter from 0 to cnt_max; later stages skip both.
				if (info.cnt_now == 1)
				{
					GameSystem.fade_controller.FadeIn(0, 0, 0.5f, new Color(), false);
					
					controller_.meter.StageMeter_init(0, info.cnt_max);
				}
			}
			else
			{//通常
				GameSystem.fade_controller.FadeIn(0, 0, 0.3f, new Color(), false);
			}
			if (ABC.battle_environment.battle_mode == (int)BattleMode.Grimoire)
			{
				// Outside zako battles, Grimoire mode polls every frame until the fade has ended.
				if (!ABC.battle_environment.GRIMOIRE_isZakoBattle())
				{//ザコ戦時は表示しない
					while (GameSystem.fade_controller.IsFade())
					{
						yield return null;
					}
				}
			}

			AnimatorParamReset();
			controller_.damage_pop.Hide(BattleObjectBase.HideStates.Display);
			controller_.skill_manager.Hide(BattleObjectBase.HideStates.Display);
			controller_.effect_manager.Hide(BattleObjectBase.HideStates.Display);

			controller_.player_command.UpdataProphecyButton();

			// One parameter is added per entry-list slot, so the enemy's comes last; the four
			// player cards then bind to the first entries by matching index.
			for (int i = 0; i < AppGameData.temporary.arcana_battle_container.battle_arcana_entry_list.Count; i++)
			{
				AppGameData.temporary.arcana_battle_container.AddArcanaParameter(i);
			}
			for (int i = 0; i < controller_.player_party.card_list.Count; i++)
			{
				controller_.player_party.card_list[i].SetArcanaData(i, AppGameData.temporary.arcana_battle_container.arcana_params[i]);
			}
			int params_last = AppGameData.temporary.arcana_battle_container.arcana_params.Count - 1;
			controller_.enemy_arcana.SetReversePosition();
			// params_last is the enemy's slot: with five entries it is index 4, the same value
			// later given to the enemy's battle_id.
			AppGameData.temporary.arcana_battle_container.arcana_params[params_last].max_hp_ = AppGameData.temporary.arcana_battle_container.battle_environment.enemy_max_hp;
			//ステータスにマックスＨＰをセットしておく

			controller_.enemy_arcana.SetParameterClone(AppGameData.temporary.arcana_battle_container.arcana_params[params_last]);
			//控え場所にセット

			if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == (int)BattleType.Major)
			{//聖典の時は現在の値をセットしておく
				// Major battles overwrite current_hp with the stored enemy_hp rather than leaving
				// it at the max just set. AddDamage is then called with zero damage.
				AppGameData.temporary.arcana_battle_container.arcana_params[params_last].current_hp = AppGameData.temporary.arcana_battle_container.battle_environment.enemy_hp;
				controller_.enemy_arcana.AddDamage(0);
			}

			//==== ENEMY ===
			controller_.enemy_arcana.parameter.battle_id = 4;

			controller_.enemy_arcana.UpdateParameter();
			controller_.enemy_arcana.InterfaceDisplay(true);

			foreach (var obj in AppGameData.temporary.arcana_battle_container.arcana_objects)
			{
				// Skills are synced unless the battle is resuming mid-fight. A fresh battle plays
				// the entry animation, while a resumed one only shows the arcana;
				// DontRequireReceiver lets objects without CutEntryAnimation ignore the message.
				if (ABC.resume_state != (int)BattleResumeState.InBattle)
				{
					obj.SyncSkill(false);
				}


				if (AppGameData.temporary.arcana_battle_container.is_none_resume == true)
				{
					obj.EntryAnimation();
				}
				else
				{	//カットインせず表示のみ
					obj.SendMessage("CutEntryAnimation", SendMessageOptions.DontRequireReceiver);
				}
			}
			if (ABC.battle_environment.battle_mode != (int)BattleMode.Quest)
			{
				controller_.production_battleStart.Hide(BattleObjectBase.HideStates.Display);
				controller_.production_battleStart.ProductionStart();
			}

			//ここからシミュレータ初期化

			if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == (int)BattleType.Major)
			{
				// Both battle types initialize the simulator, but only non-Major battles apply
				// quest takeover, call SimulateStart(0) and update the week effect.
				controller_.simulater.Initialize();
			}
			else
			{
				controller_.simulater.Initialize();

				if (ABC.battle_environment.battle_mode == (int)BattleMode.Quest)
				{//クエスト
					// Takeover applies only when its hp list is non-empty. Each restored card i
					// needs entries at index i in hp, add_hp, sp, t_receive_skills and
					// receive_skills.
					if (0 < ABC.battle_environment.quest_takeover.hp.Count)
					{//ＨＰ引継ぎありの時パーティ上書
						// On a takeover stage with quest support, the support arcana is swapped
						// into support_index and given a fresh parameter. support_target is then
						// set to that same index.
						if (ABC.battle_environment.is_questSupport)
						{//クエスト開始時サポート対応
							var index = ABC.battle_environment.support_index;
							var support_data = ABC.battle_support;
							AppGameData.temporary.arcana_battle_container.CheangeArcana(index, support_data);
							controller_.player_party.card_list[index].SetArcana(support_data, true, true);
							controller_.player_party.card_list[index].ViewHelpIcon(true);

							AppGameData.temporary.arcana_battle_container.SetArcanaParameter(index, new ArcanaObject.Parameter().SetData(controller_.player_party.card_list[index].arcana));
							controller_.player_party.card_list[index].SetArcanaData(index, AppGameData.temporary.arcana_battle_container.arcana_params[index]);

							controller_.player_party.SetArcanaSortOder(0, false);

							AppGameData.temporary.arcana_battle_container.battle_environment.support_target = index; //ここで上書きする感じにしないと、なぜか援護演出が移動してしまう。
						}

						var to = ABC.battle_environment.quest_takeover;
						//ゲージ反映
						var cnt = to.hp.Count;
						// The command gauge and prophecy count take the saved mp and prophecy_cnt
						// before the cards are restored.
						controller_.player_command.reset(to.mp);
						controller_.player_command.current_prophecy_point = to.prophecy_cnt;
						// Restarts each card's parameter from the saved stage values and refreshes
						// its display. A card whose current_hp is 0 after the restart is marked
						// dead with Die(true).
						for (int i = 0; cnt > i; i++)
						{
							var param = controller_.player_party.card_list[i].parameter;
							param.restart(to.hp[i], to.add_hp[i], to.sp[i], to.t_receive_skills[i], to.receive_skills[i]);
							
							controller_.player_party.card_list[i].SetParameterClone(param);

							controller_.player_party.card_list[i].AddDamage(0);
							controller_.player_party.card_list[i].UpdateParameter();
							controller_.player_party.card_list[i].ChangeDisplayStatus(true, false, 0.0f);

							if (param.current_hp == 0)
							{
								controller_.player_party.card_list[i].Die(true);
							}

							// The container's parameter for the same slot is restarted with the
							// same saved values as the card's.
							param = ABC.arcana_params[i];
							param.restart(to.hp[i], to.add_hp[i], to.sp[i], to.t_receive_skills[i], to.receive_skills[i]);
						}
					}
					//ここではパーティ表示オンリー
					foreach (var arcana in AppGameData.temporary.arcana_battle_container.arcana_objects)
					{
						arcana.SetDisplayStatus();
						arcana.SyncHP();
						if (ABC.resume_state != (int)BattleResumeState.InBattle)
						{
							arcana.SyncSkill(false);
						}
					}
				}
				
				controller_.simulater.SimulateStart(0);
				GameSystem.scene_manager.ActiveLoadingIcon(false);
				controller_.WeekEffectUpdate();
			}


			controller_.player_party.SetArcanaSortOder(0, true);
			
			//引継ぎはここでクリア
			if (ABC.battle_environment.battle_mode == (int)BattleMode.Quest)
			{
				// Replaces the takeover with an empty QuestTakeoverData after use, so its hp list
				// stays empty until it is filled again.
				ABC.battle_environment.quest_takeover = new QuestTakeoverData();
			}

			// The resume save comes only after simulator setup and after the takeover has been
			// cleared.
			ArcanaBattleResume.BattleSave(BattleResumeState.Battle);

			if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == (int)BattleType.Major)
			{//覚醒
				controller_.major_info.Hide(BattleObjectBase.HideStates.Display);
				// Barrier percentage as an int: for example, major_barriar_hp 30 with
				// major_barriar_max_hp 120 gives 30*100/120 = 25.
				int barrier_value = (int)(AppGameData.temporary.arcana_battle_container.battle_environment.major_barriar_hp * 100 / AppGameData.temporary.arcana_battle_container.battle_environment.major_barriar_max_hp);
				controller_.meter.SetMajorBarrierMeter(barrier_value, false);

				//表示モーション再生
				controller.movie_player_effect.SetPanelDepth(controller.enemy_arcana.main_panel_depth);
				// The movie effect sits at the enemy's panel depth, and the enemy is moved one
				// step below it.
				controller.enemy_arcana.SetPanelDepth(controller.enemy_arcana.main_panel_depth - 1);

				controller.major_countdown_pos(new Vector3(152, -14, 0));
				controller.major_countdown_start();
			}
			else
			{
				// Non-Major battles layer the leaf movie the same way, but only when SetFile
				// accepts the file under the CRI install path.
				if (controller.movie_player_effect.SetFile(null, IO.Path.Combine(CRI.BindModule.installTargetPath, "leaf.usme")))
				{
					controller.movie_player_effect.SetPanelDepth(controller.enemy_arcana.main_panel_depth);
					controller.enemy_arcana.SetPanelDepth(controller.enemy_arcana.main_panel_depth - 1);

					UnityEngine.Debug.LogWarning("display effect movie");
				}
			}

			controller_.RoundLabelSet(AppGameData.temporary.arcana_battle_container.battle_environment.battle_round);
			controller_.player_party.Hide(BattleObjectBase.HideStates.Display);

			//陣営反転
			controller_.player_party.SetPosition(AppGameData.temporary.arcana_battle_container.battle_environment.reverse);
			controller_.battle_continue.ReSaveModeSet( controller_.enemy_arcana.arcana.id );

			if (ABC.battle_environment.battle_mode == (int)BattleMode.Quest)
			{
				var info = ABC.battle_environment.quest_info;
				// The first quest stage shows the meter effect and waits 1.5 seconds; every other
				// case waits 0.5 seconds.
				if (info.cnt_now == 1)
				{
					controller_.meter.setEffectDisplay(true);
					controller_.meter.Hide(BattleObjectBase.HideStates.CptureDisplay);

					yield return new WaitForSeconds(1.5f);
				}
				else
				{
					yield return new WaitForSeconds(0.5f);
				}
			}
			else
			{
				yield return new WaitForSeconds(0.5f);
			}
			
			controller_.enemy_arcana.ActiveWeekEffect(true);
			// Every arcana object's display is refreshed before NextState hands over to the next
			// phase.
			for (int i = 0; i < AppGameData.temporary.arcana_battle_container.arcana_objects.Count; i++)
			{
				AppGameData.temporary.arcana_battle_container.arcana_objects[i].RefreshDisplay(false);
			}
			_animator.SetTrigger("NextState");
		}

		/// <summary>
		/// Clears the Prophecy flag and the TotalTurn counter each time a battle starts.
		/// </summary>
		private void AnimatorParamReset()
		{
			_animator.SetBool("Prophecy", false);
			_animator.SetInteger("TotalTurn", 0);
		}
	}
}

/*
 * Restarts an arcana battle through a chain of coroutines. Entry raises the restart flag, fades
 * out and starts Async. Async waits for the fade, sets a black backdrop and runs recovery.
 * Recovery reloads this battle's minor-enemy data, waits for is_finalize to clear, lowers the
 * restart flag and adds back one battle right or 8 pp depending on battle_useTicket. nextBattle
 * then loads enemy data for the selected stage and moves to the ArcanaBattle scene. Each step
 * hides the loading icon and pops its input layer before checking error_code, and on failure a
 * popup reruns that step.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Academy.UI;
using Academy;
using CRI;
using StateMachine;
namespace Academy.ArcanaBattle
{
	public class ArcanaBattle_State_Restart : SceneStateMachine<ArcanaBattleController>
	{
		public override void OnStateEnter( Animator animator, AnimatorStateInfo stateInfo, int layerIndex )
		{
			base.OnStateEnter( animator, stateInfo, layerIndex );
			//リスタートバトルフラグをたてる
			AppGameData.temporary.arcana_battle_container.is_restart = true;
			// Async polls IsFade until this fade-out ends before switching to the black backdrop.
			GameSystem.fade_controller.FadeOut( 100 , 1.0f , 0.4f );
			GameSystem.scene_manager.ActiveLoadingIcon( true );
			GameSystem.button_controller.NextLayer();
			controller_.StartCoroutine( Async() );
		}
		private IEnumerator Async()
		{
			while( GameSystem.fade_controller.IsFade() )
				yield return null;
			GameSystem.fade_controller.BackOn(
				FadeController.BackType.kBlack, 0, 8, 0.7f );
			GameSystem.button_controller.BackLayer();
			GameSystem.scene_manager.ActiveLoadingIcon( false );
			yield return controller_.StartCoroutine( recovery() );
		}
		private IEnumerator recovery()
		{
			GameSystem.scene_manager.ActiveLoadingIcon( true );
			GameSystem.button_controller.NextLayer();
			yield return controller_.StartCoroutine( GameSystem.arcana_manager.RestartLoadMinorEnemyData( AppGameData.temporary.arcana_battle_container.battle_environment.battle_id ) );
			GameSystem.button_controller.BackLayer();
			GameSystem.scene_manager.ActiveLoadingIcon( false );
			if( GameSystem.arcana_manager.error_code == 0 )
			{
				GameSystem.scene_manager.ActiveLoadingIcon( true );
				GameSystem.button_controller.NextLayer();
				// Waits frame by frame while is_finalize stays true; the restart flag is lowered
				// only after that.
				while( AppGameData.temporary.arcana_battle_container.is_finalize )
					yield return new WaitForEndOfFrame();
				GameSystem.button_controller.BackLayer();
				GameSystem.scene_manager.ActiveLoadingIcon( false );
				//リスタートフラグを下ろす
				AppGameData.temporary.arcana_battle_container.is_restart = false;
				// A value of 1 adds one battle right and refreshes the badge. Any other value adds
				// 8 pp and pushes the new pp and its recovery timers to the header.
				if( AppGameData.temporary.battle_useTicket == 1 )
				{
					GameSystem.user.item_data.battle_right += 1;
					GameSystem.launcher.BattleBadgeUpdate();
				}
				else
				{
					GameSystem.user.parameter.pp			   += 8;
					GameSystem.header.ApiPpDataSet( GameSystem.user.parameter.pp, GameSystem.user.parameter.pp_recovery_time_, GameSystem.user.parameter.one_pp_recovery_time_ );
				}
				yield return controller_.StartCoroutine( nextBattle() );
			}
			else
			{
				// Closing the popup reruns recovery rather than Async, so the reload is retried
				// without repeating the fade.
				API.ErrorCodeList.ErrorCodePopup( GameSystem.arcana_manager.error_code, 100, ( int flag ) => { controller_.StartCoroutine( recovery() ); } );
			}
		}
		private IEnumerator nextBattle()
		{
			GameSystem.scene_manager.ActiveLoadingIcon( true );
			GameSystem.button_controller.NextLayer();
			API.BattleStageInfo info = AppGameData.temporary.battle_selectStageInfo;
			int useTicket = AppGameData.temporary.battle_useTicket;
			int stage_id = info.stage_id;
			int stage_cnt = 1;
			Academy.GameData.BattleQuestInfo qinfo =
				AppGameData.temporary.arcana_battle_container.battle_environment.quest_info;
			// qinfo is pointed at the selected stage from its first count; for example, stage_num
			// 3 gives cnt_now 1 and cnt_max 3.
			qinfo.stage_id = info.stage_id;
			qinfo.cnt_max  = info.stage_num;
			qinfo.cnt_now  = 1;
			yield return controller_.StartCoroutine(
					GameSystem.arcana_manager.LoadEnemyData( true, -1,-1,-1, true, true, stage_id, stage_cnt, useTicket ) );
			GameSystem.button_controller.BackLayer();
			GameSystem.scene_manager.ActiveLoadingIcon( false );
			
			if( GameSystem.arcana_manager.error_code == 0 )
			{
				GameSystem.button_controller.OutButtonFlagAll();
				GameSystem.scene_manager.NextScene( (int)Academy.Common.SceneName.ArcanaBattle, true, true );
			}
			else if( GameSystem.arcana_manager.error_code != 0 )
			{
				// A code of -2 is rewritten to -1 before the popup is shown.
				if( GameSystem.arcana_manager.error_code ==-2 ) //ユーザ名入力画面
				{
					GameSystem.arcana_manager.error_code =-1;
				}
				// The popup's callback reruns nextBattle, and yield break ends this run so nothing
				// follows the popup.
				API.ErrorCodeList.ErrorCodePopup( GameSystem.arcana_manager.error_code, 500, null, ( int in_flag ) => { controller_.StartCoroutine( nextBattle() ); } );
				
				yield break;
			}
		}

		/// <summary>
		/// Pops two input layers before starting Async again.
		/// </summary>
		private void Retry( int flag )
		{
			GameSystem.button_controller.BackLayer();
			GameSystem.button_controller.BackLayer();
			controller_.StartCoroutine( Async() );
		}
	}
}

/*
 * On entry, posts the saved battle's id to the server and branches on the returned code. Code 0
 * deletes the local resume save, turns the party's week effect back on and fires NextState. Code
 * 30016 opens the reserve list with select and back handlers. Any other code shows an error popup
 * whose retry callback reruns the whole request. Around each blocking step, input is pushed with
 * NextLayer and popped with BackLayer.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Academy.UI;
using Academy;
using StateMachine;
namespace Academy.ArcanaBattle
{
	public class ArcanaBattle_State_Reserve : SceneStateMachine<ArcanaBattleController>
	{
		public override void OnStateEnter( Animator animator, AnimatorStateInfo stateInfo, int layerIndex )
		{
			base.OnStateEnter( animator, stateInfo, layerIndex );
			Retry(1);
		}
		private IEnumerator Async()
		{
			GameSystem.button_controller.NextLayer();
			GameSystem.scene_manager.ActiveLoadingIcon( true );
			API.SavedBattleSaveAPI api = new API.SavedBattleSaveAPI(controller_);
			api.SetPostParam(new API.BattleSavePost(){
				// 戦闘ID保存時に使用
				id = AppGameData.temporary.arcana_battle_container.battle_environment.battle_id,
			});
			yield return controller_.StartCoroutine(api.RequestToPost());
			GameSystem.button_controller.BackLayer();
			
			// The code is taken from data if present, otherwise from error_data; a reply carrying
			// neither counts as -1.
			int error_code = 0;
			
			if(api == null) error_code = -1;
			else if(api.data != null)      error_code = (int)api.data.code;
			else if(api.error_data != null) error_code = (int)api.error_data.code;
			else error_code = -1;
			
			switch(error_code)
			{
			case 0:
				//ローカルから対象の設定データを削除
				ArcanaBattleResume.DeleteSave();
				GameSystem.scene_manager.ActiveLoadingIcon( false );
				controller_.player_party.ActiveBattlePartyWeekEffect( true );
				_animator.SetTrigger("NextState");
				break;
			case 30016:break;
			default:
				controller_.StartCoroutine( Error( error_code ) );
				break;
			}
			// For 30016 the loading icon is hidden, and the list callbacks are set before OpenList
			// so a press reaches PushSelect or PushBack.
			if( error_code == 30016 )
			{
				GameSystem.scene_manager.ActiveLoadingIcon( false );
				controller_.reserve_list.push_list = PushSelect;
				controller_.reserve_list.push_back = PushBack;
				controller_.reserve_list.OpenList();
				controller_.reserve_list.Hide( BattleObjectBase.HideStates.Display );
			}
	
		}
		private void Retry( int f )
		{
			controller_.StartCoroutine( Async() );
		}
		private IEnumerator Error( int error_code )
		{		
			GameSystem.button_controller.NextLayer();
			// Each yield of a plain value waits one frame, so input stays blocked for five frames
			// before the popup appears.
			for( int i=0; i < 5; ++i )
				yield return true;
			GameSystem.button_controller.BackLayer();
			// Retry is the popup's retry callback and starts a fresh Async request; the loading
			// icon is hidden one second after the popup opens.
			API.ErrorCodeList.ErrorCodePopup( error_code, 100, PushErrorEnd, Retry, 100 );
			yield return new WaitForSeconds( 1.0f );
			GameSystem.scene_manager.ActiveLoadingIcon( false );
		}		
		private void PushErrorEnd( int flag )
		{
		}
		
		private void PushSelect()
		{

		}
		/// <summary>
		/// Both list callbacks are cleared before hiding, so they no longer point at this state,
		/// then Cancel is fired.
		/// </summary>
		private void PushBack()
		{
			controller_.reserve_list.push_list = null;
			controller_.reserve_list.push_back = null;
			controller_.reserve_list.Hide( BattleObjectBase.HideStates.Hide );
			_animator.SetTrigger("Cancel");
		}
	}
}

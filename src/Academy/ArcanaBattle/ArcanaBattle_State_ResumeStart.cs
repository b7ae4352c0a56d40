/*
 * Entry for a resumed arcana battle. It hides the selection, meter and enemy-info UI and restores
 * the remaining-enemy list. It then uses the saved resume_state to set BattleStatus before firing
 * NextState. States 2 to 4 set -1 and states of 5 or above set 4, each after reapplying a reversed
 * layout. States of 1 or above also restore the support arcana when friend data is present.
 */
using UnityEngine;
using Academy;
using StateMachine;
using Academy.UI;
namespace Academy.ArcanaBattle
{
	public class ArcanaBattle_State_ResumeStart : SceneStateMachine<ArcanaBattleController>
	{
		public override void OnStateEnter( Animator animator, AnimatorStateInfo stateInfo, int layerIndex )
		{

			base.OnStateEnter( animator, stateInfo, layerIndex );
			controller_.arcana_select.Hide(BattleObjectBase.HideStates.Hide);
			// tarot_select can be null, so it is hidden only when it is set.
			if( controller_.tarot_select != null )
			{
				controller_.tarot_select.Hide(BattleObjectBase.HideStates.Hide);
			}
			controller_.battle_select.Hide(BattleObjectBase.HideStates.Hide);
			controller_.meter.Hide(BattleObjectBase.HideStates.Hide);
			controller_.enemy_info.Hide(BattleObjectBase.HideStates.Hide);
			//再開
			//残りの敵のリストをセット
			GameSystem.arcana_manager.SetRestDataList( AppGameData.temporary.arcana_battle_container.battle_environment.rest_list );
			int resume_state = AppGameData.temporary.arcana_battle_container.resume_state;
			
			// resume_state 0 or 1 leaves BattleStatus as it was; for example, 3 gives -1 and 7
			// gives 4.
			if( resume_state == 2 || resume_state == 3 || resume_state == 4 )
			{
				
				ReverseBattleResume();
				
				_animator.SetInteger("BattleStatus",-1);
			}
			else if( resume_state >= 5 )
			{
				
				ReverseBattleResume();
				
				_animator.SetInteger("BattleStatus",4);
			}
			
			if( 1 <= resume_state )
			{
				// Support setup runs only when friend data exists: the container's support arcana
				// is set first, then the support panel receives the friend and arcana data.
				if( AppGameData.temporary.arcana_battle_container.friend_data != null )
				{
					AppGameData.temporary.arcana_battle_container.SetSupportArcana( AppGameData.temporary.arcana_battle_container.battle_support );
					controller_.battle_support.SetFriendData(AppGameData.temporary.arcana_battle_container.friend_data);
					controller_.battle_support.SetSupportArcanaData();
				}
			}
			
			_animator.SetTrigger("NextState");
		}
		public override void OnStateExit( Animator animator, AnimatorStateInfo stateInfo, int layerIndex )
		{
			base.OnStateExit( animator, stateInfo, layerIndex );
		}
		/// <summary>
		/// Acts only when the saved environment is reversed. It flips the enemy arcana and its
		/// rotation, moves the meter out and places it in its reversed position.
		/// </summary>
		private void ReverseBattleResume()
		{
			if( AppGameData.temporary.arcana_battle_container.battle_environment.reverse )
			{
				controller_.enemy_arcana.SetReverse(true);
				controller_.enemy_arcana.SetReverseRotation();
				controller_.meter.Hide(BattleObjectBase.HideStates.MoveHide);
				controller_.meter.SetReversPosition( true );
			}
		}
	}
	
}

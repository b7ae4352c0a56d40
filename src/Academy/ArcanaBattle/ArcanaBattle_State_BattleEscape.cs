/*
 * Deletes the saved battle on the server when the escape state starts, then advances the animator.
 * Async posts the current battle_id and reads the result code from data, else error_data, else -1.
 * Code 0 fires NextState. Any other code opens the error popup, whose PushErrorEnd callback reruns
 * Async, sending the request again each time it is called.
 */
using UnityEngine;
using System.Collections;
using Academy.Arcana;

using API;

namespace Academy.ArcanaBattle
{
	public class ArcanaBattle_State_BattleEscape : StateMachine.SceneStateMachine<ArcanaBattleController>
	{
		public ArcanaBattle_State_BattleEscape()
		{
		}
		
		/// <summary>
		/// 状態開始
		/// </summary>
		/// <param name="animator">Animator.</param>
		/// <param name="stateInfo">State info.</param>
		/// <param name="layerIndex">Layer index.</param>
		public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			base.OnStateEnter(animator, stateInfo, layerIndex);
			
			controller_.StartCoroutine( Async() );
		}
		
		private IEnumerator Async(){
			
			SavedBattleDeleteAPI api = new SavedBattleDeleteAPI(controller_);
			
			api.SetPostParam( new SavedBattleDeletePost{
				  id = AppGameData.temporary.arcana_battle_container.battle_environment.battle_id
			});
			
			yield return controller_.StartCoroutine( api.RequestToPost() );
			
			// -1 covers a reply with neither data nor error_data, so it is handled like a server
			// error.
			int error_code = 0;
			if (api == null) {
				error_code = -1;
			} else {
				if (api.data != null) {
					error_code = api.data.code;
				} else if (api.error_data != null) {
					error_code = api.error_data.code;
				} else {
					error_code = -1;
				}
			}
			
			if ( error_code == 0 ) {
				_animator.SetTrigger("NextState");
			}else{
				API.ErrorCodeList.ErrorCodePopup(
					  error_code
					, 100
					, PushErrorEnd
					, null
					, 100
					, null
					);
			}
		}
		
		private void PushErrorEnd(int flag){
			controller_.StartCoroutine( Async() );
		}
	}
}

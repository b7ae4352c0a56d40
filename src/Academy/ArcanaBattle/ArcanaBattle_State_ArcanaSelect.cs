/*
 * Runs the arcana selection step of the battle scene's animator. On entry it reads the shared
 * battle container and, based on battle_mode and the tarot settings, either shows a selection
 * panel wired to Push, Back and Avoid, or skips the panel and builds the party itself through
 * quest_goBattle. Push saves the chosen list and runs Wait, which plays the Rinsen fade and then
 * sets BattleStatus. Back returns to battle select, and Avoid sets the Avoidance flag.
 * quest_goBattle fills four slots from quest_members, reloads panel data through updateStatus,
 * then runs Wait without the effect.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Academy.Arcana;

using Academy.ArcanaBattle;

namespace Academy.ArcanaBattle
{
	public class ArcanaBattle_State_ArcanaSelect : StateMachine.SceneStateMachine<ArcanaBattleController>
	{
		/// <summary>
		/// Set by the first Push and cleared at the end of every OnStateEnter, so in one visit to
		/// this state the party is saved and Wait is started only once.
		/// </summary>
		private bool is_push = false;
		
		public ArcanaBattle_State_ArcanaSelect()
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
			base.OnStateEnter (animator, stateInfo, layerIndex);
			
			Debug.Log ("==========> ArcanaBattle_State_ArcanaSelect ");
			
			Academy.GameData.ArcanaBattleContainer container = AppGameData.temporary.arcana_battle_container;
			
			// battle_mode 2 never shows a panel: the callbacks are cleared, so no handler from an
			// earlier entry can fire. quest_members is then copied from StoryManager and the party
			// is built automatically.
			if( container.battle_environment.battle_mode == 2 ){
				controller_.arcana_select.push_select_end = null;
				controller_.arcana_select.push_select_back = null;
				controller_.arcana_select.push_major_avoid = null;
				
				container.battle_environment.quest_members = Academy.Story.StoryManager.quest_members;
				
				controller_.StartCoroutine( quest_goBattle() );
			}else
			if( container.battle_environment.battle_mode == 1 ){
				Academy.GameData.BattleQuestInfo quest = container.battle_environment.quest_info;
				
				BattleArcanaSelect arcana_select = null;
				// Tarot battles and tarot selection use tarot_select and hide arcana_select.
				// Otherwise tarot_select is hidden only when it exists, since it may be null.
				if( container.battle_environment.isTarotBattle() || container.battle_environment.isTarotSelect() ){
					controller_.arcana_select.Hide( BattleObjectBase.HideStates.Hide );
					arcana_select = controller_.tarot_select;
				}else{
					if( controller_.tarot_select != null ){
						controller_.tarot_select.Hide( BattleObjectBase.HideStates.Hide );
					}
					arcana_select = controller_.arcana_select;
				}
				
				// Only the first quest step with no preset members lets the player pick, with the
				// back button and meter hidden. For example, cnt_now 2, or cnt_now 1 with members
				// already set, skips the panel and reuses quest_members through quest_goBattle.
				if( quest.cnt_now == 1 && container.battle_environment.quest_members.Count == 0 ){
					arcana_select.push_select_end = Push;
					arcana_select.push_select_back = Back;
					arcana_select.push_major_avoid = Avoid;
					arcana_select.Hide( BattleObjectBase.HideStates.Display );
					arcana_select.visibleBack( false );
					controller_.meter.Hide( BattleObjectBase.HideStates.Hide );
				}else{
					arcana_select.push_select_end = null;
					arcana_select.push_select_back = null;
					arcana_select.push_major_avoid = null;
					controller_.StartCoroutine( quest_goBattle() );
				}
			}else
			if( container.battle_environment.isTarotSelect() ){
				controller_.arcana_select.Hide( BattleObjectBase.HideStates.Hide );
				BattleArcanaSelect arcana_select = controller_.tarot_select;
				
				arcana_select.push_select_end = Push;
				arcana_select.push_select_back = Back;
				arcana_select.push_major_avoid = Avoid;
				arcana_select.Hide( BattleObjectBase.HideStates.Display );
				arcana_select.visibleBack( false );
				controller_.meter.Hide( BattleObjectBase.HideStates.Hide );
				
			}else{
				// In the default case arcana_select is shown with its back button visible, so Back
				// can return to battle select.
				controller_.arcana_select.push_select_end = Push;
				controller_.arcana_select.push_select_back = Back;
				controller_.arcana_select.push_major_avoid = Avoid;
				controller_.arcana_select.Hide( BattleObjectBase.HideStates.Display );
				controller_.arcana_select.visibleBack( true );
			}
			
			is_push = false;
		}
		
		public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			base.OnStateExit (animator, stateInfo, layerIndex);
		}
		
		/// <summary>
		/// Called with the chosen list through push_select_end, and the is_push guard drops every
		/// call after the first. It saves the list as the party and starts Wait with the effect.
		/// Without waiting for it, it attaches a fader to the BGM mixer and stops it.
		/// </summary>
		private void Push( List<Academy.Arcana.BattleArcanaData> list ){
			if( is_push ){
				return;
			}
			
			is_push = true;
			
			AppGameData.temporary.arcana_battle_container.SetPartyArcana( list );
			
			controller_.StartCoroutine( Wait() );

          CRI.AtomAudioMixer mixer = CRI.AtomAudioPlayer.GetBGMMixer();
          mixer.AttachFader();
          mixer.SetFadeOutTime(1000, 0);  
          mixer.Stop();
		}
		/// <summary>
		/// Hides both selection panels and brings back battle select, meter and enemy info. It sets
		/// BattleStatus to -2 before firing NextState, so the trigger fires with the new value
		/// already in place. When battle_type is 2 the major countdown is moved and restarted.
		/// </summary>
		private void Back(){
			controller_.arcana_select.Hide( BattleObjectBase.HideStates.Hide );
			
			if( controller_.tarot_select != null ){
				controller_.tarot_select.Hide( BattleObjectBase.HideStates.Hide );
			}
			
			controller_.battle_select.Hide( BattleObjectBase.HideStates.MoveDisplay );
			controller_.meter.Hide( BattleObjectBase.HideStates.CptureDisplay );
			controller_.enemy_info.Hide( BattleObjectBase.HideStates.Display );
			
			_animator.SetInteger("BattleStatus", -2);
			_animator.SetTrigger("NextState");
			
			if( AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == 2 ){
				controller_.major_countdown_pos( new Vector3( 152, -44, 0 ) );
				controller_.major_countdown_start();
			}
		}
		/// <summary>
		/// Only sets the animator's Avoidance bool; unlike Back it neither hides panels nor fires
		/// NextState.
		/// </summary>
		private void Avoid(){
			_animator.SetBool("Avoidance", true);
		}
		/// <summary>
		/// With is_rinsen true, as from Push, it darkens the screen, stops the BGM, creates the
		/// Rinsen effect and waits 1.3 s. It then fades out and waits a further 0.1 s before
		/// choosing BattleStatus. quest_goBattle passes false and skips the effect entirely.
		/// </summary>
		private IEnumerator Wait( bool is_rinsen=true ){
			
			//リンセンを伴う場合は演出して呼出
			if( is_rinsen ){
				//画面暗転
				GameSystem.fade_controller.FadeOn( 20, 0.75f, new Color() );
				
				//リンセンエフェクト作成
				controller_.StopBGM( 1000 );
				controller_.CreateRinsenEff();
				yield return new WaitForSeconds( 1.3f );
				
				//ロードスクリーンへ移行
				GameSystem.fade_controller.FadeOut( 100, 1.0f, 0.4f, new Color() );
				// Polls once per frame until IsFade reports false, so BattleStatus is set only
				// after the fade-out ends.
				while(GameSystem.fade_controller.IsFade()){
					yield return null;
				}
				yield return new WaitForSeconds( 0.1f );
			}
			
			Academy.GameData.ArcanaBattleContainer ABC = AppGameData.temporary.arcana_battle_container;

			if( ABC.battle_environment.battle_mode == 1 ){
				Academy.GameData.BattleQuestInfo info = ABC.battle_environment.quest_info;
				// Only a battle_mode 1 first step reached through Push hides the panels, sets
				// BattleStatus to -99, fires NextState itself and shows the loading icon. For
				// example, cnt_now 1 from Push gives -99, while cnt_now 2, or any call from
				// quest_goBattle, gives -1.
				if( (info.cnt_now == 1) && (is_rinsen == true) ){
					controller_.arcana_select.Hide( BattleObjectBase.HideStates.Hide );
					if( controller_.tarot_select != null ){
						controller_.tarot_select.Hide( BattleObjectBase.HideStates.Hide );
					}
					
					controller_.battle_select.Hide( BattleObjectBase.HideStates.MoveDisplay );
					controller_.enemy_info.Hide( BattleObjectBase.HideStates.Display );
					
					_animator.SetInteger("BattleStatus", -99);
					_animator.SetTrigger("NextState");
					
					GameSystem.scene_manager.ActiveLoadingIcon( true );
				}else{
					// In these branches BattleStatus is set to -1 without firing NextState.
					_animator.SetInteger("BattleStatus", -1);
				}
			}else{
				_animator.SetInteger("BattleStatus", -1);
			}
		}
		
		private IEnumerator quest_goBattle(){
			
			Academy.GameData.ArcanaBattleContainer ABC = AppGameData.temporary.arcana_battle_container;
			
			List<BattleArcanaData> list = new List<BattleArcanaData> ( 4 );
			
			for ( int i = 0; i < ABC.battle_environment.quest_members.Count; i++ ){
				BattleArcanaData data = null;
				int arcana_id = ABC.battle_environment.quest_members[i];
				// A negative id leaves the slot null. For any other id, the created data is used
				// only for its suit, and the slot holds arcana_manager's entry at that suit index.
				if ( arcana_id >= 0 ){
					data = GameSystem.arcana_manager.CreateArcanaData ( arcana_id );
					int suit = data.suit;
					data = GameSystem.arcana_manager.arcana_data[suit];
				}
				list.Add(data);
			}
			// Pads with nulls up to four entries; for example, two members get two nulls. With
			// more than four members the loop runs zero times and the list stays longer.
			for ( int i = 0; i < 4 - ABC.battle_environment.quest_members.Count; i++ ) {
				list.Add((BattleArcanaData) null);
			}
			
			// Both panels and the saved party share this same list instance.
			controller_.arcana_select.select_arcana_list = list;
			
			if( controller_.tarot_select != null ){
				controller_.tarot_select.select_arcana_list = list;
			}
			
			ABC.SetPartyArcana( list );
			
			// Each yield waits for the nested coroutine, so the data reload ends before
			// Wait(false) sets BattleStatus.
			yield return controller_.StartCoroutine( updateStatus() );
			
			yield return controller_.StartCoroutine( Wait(false) );
		}
		
		/// <summary>
		/// Resets prior to 0, then reloads user arcana data on the panel in use, tarot_select for
		/// tarot battle or selection. It waits each frame until error_code is 0 and card loading is
		/// done. NextLayer and BackLayer bracket this wait on the button controller.
		/// </summary>
		private IEnumerator updateStatus(){
			
			GameSystem.button_controller.NextLayer();
			
			AppGameData.temporary.arcana_battle_container.prior = 0;
			
			Academy.GameData.ArcanaBattleContainer ABC = AppGameData.temporary.arcana_battle_container;
			BattleArcanaSelect arcana_select = controller_.arcana_select;
			if( ABC.battle_environment.isTarotBattle() || ABC.battle_environment.isTarotSelect() ){
				arcana_select = controller_.tarot_select;
			}
			yield return controller_.StartCoroutine( arcana_select.UpdateUserArcanaData(false) );
			while( arcana_select.error_code != 0 || arcana_select.is_card_loading ){ yield return 0; };
			
			GameSystem.button_controller.BackLayer();
		}
	}
}

/*
 * Runs the battle-select window while its animator sub-state machine is active. On entry it resets
 * the "BattleSelect" animator integer and then checks the battle mode. Grimoire minor battles,
 * some quest rounds and tarot-select battles close the window and start the battle with no input.
 * Every other battle hands four button callbacks to battle_select. Each choice is reported by
 * writing a SelectButton value into "BattleSelect". Battle goes through a short coroutine wait
 * first, and Reserve may first run server save calls with retry popups.
 */
using System.Collections;
using UnityEngine;
using Academy;
using Academy.GameData;
using System;
using StateMachine; 
using API;
using Academy.UI;
using System.IO;


namespace Academy.ArcanaBattle
{
	public class ArcanaBattle_State_BattleSelect_SelectWindowOpen : SceneStateMachine<ArcanaBattleController> {

		/// <summary>
		/// These numbers are what gets stored in the animator's "BattleSelect" integer, so any
		/// change must still match whatever reads that parameter; None (-1) means nothing has been
		/// chosen yet.
		/// </summary>
		public enum SelectButton{
			None     = -1,
			Battle   = 0,
			Reserve  = 1,
			Escape   = 2,
			Avoidance= 3,
			Back     = 4
		}
		/// <summary>
		/// Set at the start of BattleStartApi from the current battle_id; SavedBattle posts this
		/// id, and a retry of BattleStartApi sets it again.
		/// </summary>
		int before_battle_id;

		public ArcanaBattle_State_BattleSelect_SelectWindowOpen(){}

		public override void OnStateMachineEnter(Animator animator, int stateMachinePathHash){
			base.OnStateMachineEnter(animator, stateMachinePathHash);

			// Resetting to None on entry keeps a choice made on an earlier pass from being read
			// again before any button is pressed.
			animator.SetInteger("BattleSelect", (int)SelectButton.None);

			ArcanaBattleContainer abc = AppGameData.temporary.arcana_battle_container;

			//----------------------------------------------------------------
			// GRIMOIREのザコバトルは、Skipする
			if (abc.battle_environment.battle_mode == (int)BattleMode.Grimoire){
				// A minor Grimoire battle runs the same close-down steps as the normal path and
				// then starts the battle at once. The early return means the select buttons are
				// never wired for it.
				if (abc.battle_environment.GRIMOIRE_isZakoBattle()){

					//--------------------------------
					// ムービー再生開始
					if (controller.nonmovie_bg.IsCurrentTextureNull()){
						// Movies are started only when the non-movie background has no texture.
						// Play is called only on a player that is not already playing.
						if (controller.movie_player_back  != null && controller.movie_player_back.status  != CriManaPlayer.Status.Playing) { controller.movie_player_back .Play(); }
						if (controller.movie_player_effect!= null && controller.movie_player_effect.status!= CriManaPlayer.Status.Playing) { controller.movie_player_effect.Play(); }
					}

					//--------------------------------
					// 高速演出
					if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_type != 2){
						// The quick version is skipped only when battle_type is not 2. The normal
						// path below uses MajorFastSkip for type 2.
						if (AppGameData.temporary.arcana_battle_container.is_fast_skip){
							controller_.battle_select.MinorFastSkip();
						}
					}

					//--------------------------------
					// バトル選択画面を退場
					controller_.battle_select.Hide(BattleObjectBase.HideStates.MoveDisplay);

					//--------------------------------
					// ゲージ退場
					controller_.meter.Hide(BattleObjectBase.HideStates.CptureDisplay);

					//--------------------------------
					// ゲージを調整
					controller_.meter.SetReversPosition(AppGameData.temporary.arcana_battle_container.battle_environment.reverse);

					//--------------------------------
					// ゲージを操作可能状態にしておく
					controller_.meter.MeterButton(false);

					//--------------------------------
					// プロダクション演出終了処理
					controller_.production_meter.ProductionEnd();

					// Passing true makes FewWait take its skip branch.
					_PushBattle(true);
					return;
				}
			}
			//----------------------------------------------------------------
			else if (abc.battle_environment.battle_mode == (int)BattleMode.Quest){
				BattleQuestInfo bqi = abc.battle_environment.quest_info;
				// This is the first quest round with no quest members. The quest starts without
				// the window, and _PushBattle will not force a skip because the member list is
				// empty.
				if (bqi.cnt_now == 1 && abc.battle_environment.quest_members.Count == 0){
					//--------------------------------
					// 逆位置だったら演出をスキップさせる
					if (AppGameData.temporary.arcana_battle_container.battle_environment.reverse){
						controller_.production_meter.ReverseSkip();
					}

					//--------------------------------
					// タロット演出終了処理
					if (!abc.battle_environment.isTarotBattle() && !abc.battle_environment.isTarotSelect())
					{
						controller_.production_meter.RouletteEnd();
					}

					//--------------------------------
					// プロダクション演出終了処理
					controller_.production_meter.ProductionEnd();

					//--------------------------------
					// ボス演出を退場
					controller_.enemy_arcana.Hide(BattleObjectBase.HideStates.Hide);
					//--------------------------------
					// 戦闘背景展開
					GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
					// The battle background is shown here by switching to the black back layer and
					// fading in.
					GameSystem.fade_controller.FadeIn( 0, 0f, 1f, default(Color), false);

					//--------------------------------
					// 高速演出
					if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_type != 2){
						if (AppGameData.temporary.arcana_battle_container.is_fast_skip){
							controller_.battle_select.MinorFastSkip();
						}
					}
					
					//--------------------------------
					// バトル選択画面を退場
					controller_.battle_select.Hide(BattleObjectBase.HideStates.MoveDisplay);
					
					//--------------------------------
					// ゲージを調整
					controller_.meter.SetReversPosition(AppGameData.temporary.arcana_battle_container.battle_environment.reverse);
					
					//--------------------------------
					// ゲージを操作可能状態にしておく
					controller_.meter.MeterButton(false);
						
					//--------------------------------
					// プロダクション演出終了処理
					controller_.production_meter.ProductionEnd();

					// Uses PushBattle, which passes is_skip as false.
					PushBattle();
					return;
				}
				else{
					// Any other quest round loops the quest background. It starts without input
					// only if rounds remain and is_cutAppeardProduct is set. For example, cnt_now
					// 2 of cnt_max 3 with the flag set starts at once, while cnt_now 3 of 3 falls
					// through to the buttons.
					controller_.quest_bgLoop();
					if (bqi.cnt_now < bqi.cnt_max){
						if (abc.battle_environment.is_cutAppeardProduct){
							//--------------------------------
							// 高速演出
							if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_type != 2){
								if (AppGameData.temporary.arcana_battle_container.is_fast_skip){
									controller_.battle_select.MinorFastSkip();
								}
							}
							
							//--------------------------------
							// バトル選択画面を退場
							controller_.battle_select.Hide(BattleObjectBase.HideStates.MoveDisplay);
							
							//--------------------------------
							// ゲージ退場
							controller_.meter.Hide(BattleObjectBase.HideStates.CptureDisplay);
							
							//--------------------------------
							// ゲージを調整
							controller_.meter.SetReversPosition(AppGameData.temporary.arcana_battle_container.battle_environment.reverse);
							
							//--------------------------------
							// ゲージを操作可能状態にしておく
							controller_.meter.MeterButton(false);
								
							//--------------------------------
							// プロダクション演出終了処理
							controller_.production_meter.ProductionEnd();
							
							_PushBattle(true);
							return;
						}
					}
				}
			}
			//----------------------------------------------------------------
			else if (abc.battle_environment.isTarotSelect())
			{
				//--------------------------------
				// 逆位置だったら演出をスキップさせる
				if (AppGameData.temporary.arcana_battle_container.battle_environment.reverse){
					controller_.production_meter.ReverseSkip();
				}
				
				//--------------------------------
				// プロダクション演出終了処理
				controller_.production_meter.ProductionEnd();

				//--------------------------------
				// 戦闘背景展開
				GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
				GameSystem.fade_controller.FadeIn( 0, 0f, 1f, default(Color), false);

				//--------------------------------
				// 高速演出
				if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_type != 2){
					if (AppGameData.temporary.arcana_battle_container.is_fast_skip){
						controller_.battle_select.MinorFastSkip();
					}
				}
				
				//--------------------------------
				// バトル選択画面を退場
				controller_.battle_select.Hide(BattleObjectBase.HideStates.MoveDisplay);
				
				//--------------------------------
				// ゲージを調整
				controller_.meter.SetReversPosition(AppGameData.temporary.arcana_battle_container.battle_environment.reverse);
				
				//--------------------------------
				// ゲージを操作可能状態にしておく
				controller_.meter.MeterButton(false);
					
				//--------------------------------
				// プロダクション演出終了処理
				controller_.production_meter.ProductionEnd();

				PushBattle();
				return;
			}
			//----------------------------------------------------------------

			controller_.battle_select.SetSelectButton(PushBattle, PushEscape, PushReserve, PushAvoidance);

			//--------------------------------
			// 高速演出
			if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == 2) {
				if (AppGameData.temporary.arcana_battle_container.is_fast_skip){
					controller_.battle_select.MajorFastSkip();
				}
			}
			else {
				if (AppGameData.temporary.arcana_battle_container.is_fast_skip){
					controller_.battle_select.MinorFastSkip();
				}
			}

			//--------------------------------
			// バトル選択画面を退場
			controller_.battle_select.Hide(BattleObjectBase.HideStates.MoveDisplay);

			//--------------------------------
			// ゲージ退場
			controller_.meter.Hide(BattleObjectBase.HideStates.CptureDisplay);

			//--------------------------------
			// ゲージを調整
			controller_.meter.SetReversPosition(AppGameData.temporary.arcana_battle_container.battle_environment.reverse);

			//--------------------------------
			// ゲージを操作可能状態にしておく
			controller_.meter.MeterButton(false);
			
			//--------------------------------
			// プロダクション演出終了処理
			controller_.production_meter.ProductionEnd();
		}


		public override void OnStateMachineExit(Animator animator, int stateMachinePathHash){
			base.OnStateMachineExit(animator, stateMachinePathHash);
			// Clearing the delegates on exit keeps battle_select from calling into this state
			// after the animator has left it.
			controller_.battle_select.AllDelegateClear();
		}

		public override void OnStateExit ( Animator animator, AnimatorStateInfo stateInfo, int layerIndex ){
			base.OnStateExit(animator, stateInfo, layerIndex);
			// Resets the parameter so the choice that caused this exit does not stay set.
			_animator.SetInteger("BattleSelect", (int)SelectButton.None);
		}

		private void PushBattle (){ _PushBattle(false); }
		/// <summary>
		/// Closes the window and starts FewWait, which sets "BattleSelect" to Battle when it
		/// finishes. is_skip picks FewWait's branch and can be forced to true below.
		/// </summary>
		private void _PushBattle(bool is_skip ){

			ArcanaBattleContainer abc = AppGameData.temporary.arcana_battle_container;

			//--------------------------------
			// 敵が出現したら、通常の出現演出を飛ばして、
			// 前回、サバイバル戦選択時に表示された演出だけを行う
			if (abc.battle_environment.battle_mode == (int)BattleMode.Quest){
				BattleQuestInfo bqi = abc.battle_environment.quest_info;
				// In the first quest round with members present, the screen fades out and the skip
				// branch is forced even when PushBattle passed false.
				if (bqi.cnt_now == 1 && 0 < abc.battle_environment.quest_members.Count){
					GameSystem.fade_controller.FadeOut( 1000, 1f, 1f, default(Color));	// フェードアウト
					is_skip = true;
				}
			}


			// Callbacks are cleared before anything else, so the select buttons are no longer
			// wired to this state while the wait runs.
			controller_.battle_select.AllDelegateClear();

			//--------------------------------
			// バトル選択画面を退場
			controller_.battle_select.Hide(BattleObjectBase.HideStates.MoveHide);

			// The meter stays on screen in quests and is hidden in every other mode.
			if (abc.battle_environment.battle_mode != (int)BattleMode.Quest){
				//--------------------------------
				// ゲージ退場
				controller_.meter.Hide(BattleObjectBase.HideStates.CptureHide);
			}

			//--------------------------------
			// ちっこい敵の表示・退場
			controller_.enemy_info.Hide(BattleObjectBase.HideStates.Hide);

			if (abc.battle_environment.battle_type == 2){
				//--------------------------------
				// 禁断魔冥 カウントダウン系の終了処理
				controller_.major_countdown_end();
			}

			//--------------------------------
			// 高速演出をFalse
			AppGameData.temporary.arcana_battle_container.is_fast_skip = false;

			// The animator is told Battle only after this wait ends, not at the moment of the
			// press.
			controller_.StartCoroutine(FewWait(0.2f, is_skip));

			//--------------------------------
			// 受け側敵が大魔法カットインを出していたら、
			// 大魔法カットインが再生された時に表示する演出をロードしておく
			if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == 2){
				// For battle_type 2, the enemy's effect movie is loaded during the same wait.
				controller_.StartCoroutine(bigArcana_preloadMovie());
			}
		}

		/// <summary>
		///  禁断魔冥演出では、
		/// 「開始演出のロードが終わっていないと、開始演出の移動演出がガタガタ動く」
		/// という現象が発生するので、Waitの間に演出の読み込みをする。
		/// </summary>
		private IEnumerator bigArcana_preloadMovie(){
			//--------------------------------
			// 大魔法カットインを再生する際の演出を
			// ロードしておく
			var major_attack_movie = AppGameData.temporary.arcana_battle_container.battle_enemy.effect_movie;
			// The path is the install path joined with the enemy's effect_movie. Only when SetFile
			// returns true is the player prepared, set to speed 5 with reversal off, played and
			// hidden, so loading happens off screen.
			if (controller_.movie_player_effect.SetFile( null, Path.Combine(CRI.BindModule.installTargetPath, major_attack_movie), CriManaPlayer.SetMode.New) ) {
				// ムービー再生開始
				controller_.movie_player_effect.Prepare(false);
				controller_.movie_player_effect.SetSpeed((float)5);	// 再生速度をセット
				controller_.movie_player_effect.SetReverse( false , false);	// 逆再生設定&反転設定
				controller_.movie_player_effect.Play();
				controller_.movie_player_effect.Hide(true);
			}

			yield return new WaitForEndOfFrame();
		}

		/// <summary>
		/// Both branches do the same steps. If fast skip is on, they wait until
		/// production_meter.call_skip is null. Then they restart enemy_info, wait ftime seconds
		/// (0.2 by default) and one end of frame, and finally report Battle.
		/// </summary>
		private IEnumerator FewWait(float ftime = 0.2f, bool is_skip = false){
			if (is_skip){
				//--------------------------------
				// 演出がスキップ状態だったら、演出をキャンセルしておく
				if (AppGameData.temporary.arcana_battle_container.is_fast_skip){
					while (controller_.production_meter.call_skip != null){
						yield return new WaitForEndOfFrame();
					}
				}
				controller_.enemy_info.Restart();
				yield return new WaitForSeconds(ftime);
				yield return new WaitForEndOfFrame();
			}
			else {
				//--------------------------------
				// 演出がスキップ状態だったら、演出をキャンセルしておく
				if (AppGameData.temporary.arcana_battle_container.is_fast_skip){
					while (controller_.production_meter.call_skip != null){
						yield return new WaitForEndOfFrame();
					}
				}
				controller_.enemy_info.Restart();
				yield return new WaitForSeconds(ftime);
				yield return new WaitForEndOfFrame();
			}
			// This write is what sends the animator on to the battle.
			_animator.SetInteger("BattleSelect", (int)SelectButton.Battle);
		}

		private void PushEscape(){
			_animator.SetInteger("BattleSelect", (int)SelectButton.Escape);
		}

		private void PushReserve(){
			// There are three cases. An unsaved battle goes to the Reserve animator choice. A
			// saved battle with battole_to_saved runs BattleStartApi. A saved battle without it
			// runs ResaveBattle.
			if (!AppGameData.temporary.arcana_battle_container.battle_environment.saved) {
				_animator.SetInteger("BattleSelect", (int)SelectButton.Reserve);

			} else if (AppGameData.temporary.arcana_battle_container.battle_environment.battole_to_saved) {
				controller_.StartCoroutine(BattleStartApi());

			} else {
				controller_.StartCoroutine(ResaveBattle());
			}
		}

		private void PushAvoidance(){
			_animator.SetInteger("BattleSelect", (int)SelectButton.Avoidance);
		}

		private void PushBack(){
		}

		// ----------------------------------------------------
		// Private
		// まだ読んでいないものを再保存する
		// ナンバー付きは読まなくていいものとする
		private IEnumerator ResaveBattle(){
			// ResaveRetry calls BackLayer before running this again, so each retry's NextLayer is
			// matched and the button layers stay balanced.
			GameSystem.button_controller.NextLayer();
			SavedBattleSaveAPI api = new SavedBattleSaveAPI(controller_);
			// returnFlag 1 is sent only by this call. SavedBattle posts the id alone.
			api.SetPostParam( new BattleSavePost{
				id			= AppGameData.temporary.arcana_battle_container.battle_environment.battle_id,
				returnFlag	= 1
			});
			yield return controller_.StartCoroutine(api.RequestToPost());
			
			// 0 means success. The code comes from data first, then from error_data, and is -1
			// when neither exists.
			int error_code = 0;
			if (api == null)				{	error_code = -1;
			}else if (api.data != null)		{	error_code = api.data.code;
			}else if (api.error_data != null)	{	error_code = api.error_data.code;
			}else{	
				error_code = -1;
			}
			
			if (error_code != 0) {
				// On failure the popup's retry calls ResaveRetry. On success the animator gets
				// Back.
				API.ErrorCodeList.ErrorCodePopup(error_code, 100, ResaveRetry, null, 100);
			}else{
				this._animator.SetInteger("BattleSelect", (int)SelectButton.Back);
			}
		}

		// ----------------------------------------------------
		// Private
		private void ResaveRetry(int flag){
			GameSystem.button_controller.BackLayer();
			controller_.StartCoroutine(ResaveBattle());
		}

		// ----------------------------------------------------
		// Private
		// ユーザーが再度戦闘開始をしてきたら
		// 再保存した戦闘を読まずに破棄してしまい
		// この戦闘を、新規バトルとして予約して保存する。
		private IEnumerator BattleStartApi(){
			// BackLayer here pairs with the NextLayer that BattleStartRetry calls before each
			// retry.
			before_battle_id = AppGameData.temporary.arcana_battle_container.battle_environment.battle_id;
			GameSystem.button_controller.BackLayer();
			GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
			// Enemy data is loaded for the environment's before_battle_id, and
			// arcana_manager.error_code is checked once the load finishes.
			yield return controller_.StartCoroutine(GameSystem.arcana_manager.LoadEnemyData(true, -1, -1, AppGameData.temporary.arcana_battle_container.battle_environment.before_battle_id, false, true));
			if (GameSystem.arcana_manager.error_code == 0){
				// SavedBattle is started only after the load succeeds, so it always posts the id
				// captured above.
				controller_.StartCoroutine(SavedBattle());
			} else {
				API.ErrorCodeList.ErrorCodePopup(GameSystem.arcana_manager.error_code, 100, BattleStartRetry, null, 100);
			}
		}
		// ----------------------------------------------------
		// Private
		private void BattleStartRetry(int flag){
			GameSystem.button_controller.NextLayer();
			controller_.StartCoroutine(BattleStartApi());
		}

		// ----------------------------------------------------
		// Private
		// 保存済みにして、フラグを調整
		private IEnumerator SavedBattle(){
			SavedBattleSaveAPI api = new SavedBattleSaveAPI(controller_);
			// Only the id is set, so returnFlag keeps the default from BattleSavePost.
			api.SetPostParam( new BattleSavePost{
				id			= before_battle_id
			});
			yield return controller_.StartCoroutine(api.RequestToPost());
			
			int error_code = 0;
			if (api == null)				{	error_code = -1;
			}else if (api.data != null)		{	error_code = api.data.code;
			}else if (api.error_data != null)	{	error_code = api.error_data.code;
			}else{	
				error_code = -1;
			}
			
			if (error_code == 0){
				// On success the scene change to 12 is requested, and then both saved flags are
				// cleared so a later Reserve press takes the plain Reserve path.
				GameSystem.scene_manager.NextScene(12, true);
				AppGameData.temporary.arcana_battle_container.battle_environment.saved = false;
				AppGameData.temporary.arcana_battle_container.battle_environment.battole_to_saved = false;
			}else{
				API.ErrorCodeList.ErrorCodePopup(error_code, 100, SavedBattleRetry, null, 100);
			}
		}
		// ----------------------------------------------------
		// Private 
		private void SavedBattleRetry(int flag){
			// NextLayer before each retry matches the retry pattern used by BattleStartRetry.
			GameSystem.button_controller.NextLayer();
			controller_.StartCoroutine(SavedBattle());
		}
	}
}

/*
 * Runs the tarot sequence as a state machine that owns itself and reaches the
 * TarotBattleProduction through the controller's tarot_select. TarotBattleProductionStart stores
 * the controller and enters InitializationState, which locks the buttons and sets the text.
 * FadeInCheckState then waits for the fade, and TarotShuffleStartState plays the shuffle until its
 * loop state or a skip. TarotChoiceProductionState reveals the cards, and TarotShuffleEndState
 * waits for the shuffle end animation before it unlocks the buttons and starts the BGM. A failed
 * effect spawn sets is_error_ and jumps to TarotShuffleEndState, whose wait then ends at once, and
 * onUpdate forwards each frame to the current state's OnProc.
 */
using System.Collections;
using Academy.UI;


namespace Academy.ArcanaBattle
{
	public class TarotBattleProductionState : FSM.StateMachine<TarotBattleProductionState>
	{
		#region state_method
		/**
		 *	@brief	開始
		 */
		public void TarotBattleProductionStart(object in_controller)
		{
			// The controller must be set before the first state runs, because every state casts it
			// to find the select UI.
			controller_ = in_controller;
			SetState<InitializationState>();
		}

		/**
		 *	@brief	初期化
		 */
		protected override void onAwake()
		{
			// Makes this object the owner, so that the states reach controller_ and is_error_
			// through state_machine.owner.
			SetOwner(this);
		}

		/**
		 *	@brief	開始
		 */
		protected override void onStart()
		{
		}

		/**
		 *	@brief	更新
		 */
		protected override void onUpdate()
		{
			if(mainState != null) mainState.OnProc();
		}

		/**
		 *	@brief	破棄
		 */
		protected override void onRelease()
		{
			base.onRelease();
			controller_ = null;
		}

		/**
		 *	@brief	メモリ監視・開始
		 */
		public void mem_start()
		{
		}

		/**
		 *	@brief	メモリ監視・終了
		 */
		public void mem_end()
		{
		}
		#endregion state_method

		#region private_member_variable
		/**
		 *	@breif	コントローラー保持
		 */
		private object controller_ = null;
		/**
		 *	@brief	エラー発生フラグ
		 */
		private bool is_error_ = false;
		#endregion private_member_variable

		
		#region private_state

		#region FadeInCheck
		/**
		 *	@brief	フェード表示状態
		 */
		public class FadeInCheckState : FSM.StateMachine<TarotBattleProductionState>.StateModule
		{
		#region state_method
			/**
			 *	@brief	開始
			 */
			public override void OnEnter ()
			{
				// If no fade is active, the coroutine runs to its end inside StartCoroutine, so
				// the shuffle state is entered before OnEnter returns.
				state_machine.StartCoroutine(FadeInCheck(()=>{
					state_machine.owner.SetState<TarotShuffleStartState>();
				}));
			}

			/**
			 *	@brief	終了
			 */
			public override void OnExit ()
			{
		
			}
		#endregion state_method

		#region private_method
			/**
			 *	@brief	フェード終了チェック
			 */
			private IEnumerator FadeInCheck(System.Action in_end)
			{
				// Polls once per frame.
				while(GameSystem.fade_controller.IsFade() == true)
				{
					yield return null;
				}
				in_end();
			}
		#endregion private_method
		}
		#endregion FadeInCheck

		#region Initialization
		/**
		 *	@brief	初期化
		 */
		public class InitializationState : FSM.StateMachine<TarotBattleProductionState>.StateModule
		{
		#region state_method
			/**
			 *	@brief	開始
			 */
			public override void OnEnter ()
			{
				// Stops the current BGM, which TarotShuffleEndState later replaces, and clears any
				// error from an earlier run.
				CRI.AtomAudioPlayer.StopBGM();
				state_machine.owner.is_error_ = false;
				// コントローラチェック
				BattleArcanaSelect l_tarot_select = null;
				bool grimoire_battle = false;
				// Any controller that is not an ArcanaBattleController is treated as the grimoire
				// flow, which selects the grimoire text variant below.
				if(state_machine.owner.controller_ is ArcanaBattleController)
				{
					l_tarot_select = ((ArcanaBattleController)state_machine.owner.controller_).tarot_select;
				}
				else
				{
					l_tarot_select = ((GrimoireMemberSelectController)state_machine.owner.controller_).tarot_select;
					grimoire_battle = true;
				}

				// ボタン設置
				l_tarot_select.auto_button_1.ActiveAllArcanaIconButton(false);
				l_tarot_select.auto_button_1.ActiveArcanaList(true);

				l_tarot_select.auto_button_1.SelectButtonLock(true);
				

				// Text 87, or its grimoire variant, is used when the environment selects tarot
				// without a tarot battle; every other case shows text 86 with the stage id.
				if(AppGameData.temporary.arcana_battle_container.battle_environment.isTarotBattle() == false &&
				   AppGameData.temporary.arcana_battle_container.battle_environment.isTarotSelect() == true)
				{
					if(grimoire_battle == false)
					{
						l_tarot_select.SetJackText(GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_87").text);
					}
					else
					{
						l_tarot_select.SetJackText(GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_87_GRIMOIRE").text);
					}
				}
				else
				{
					int stage_id = 0;
					try
					{
						// Any exception while reading the stage id or formatting the text falls
						// back to showing stage 0.
						stage_id = AppGameData.temporary.arcana_battle_container.battle_environment.quest_info.stage_id;
						l_tarot_select.SetJackText(string.Format(GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_86").text, stage_id));
					}
					catch(System.Exception)
					{
						l_tarot_select.SetJackText(string.Format(GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_86").text, 0));
					}
				}

				// フェード完了待ち
				state_machine.SetState<FadeInCheckState>();
			}

			/**
			 *	@brief	終了
			 */
			public override void OnExit ()
			{

			}
		#endregion state_method
		}
		#endregion Initialization


		#region TarotChoiceProduction
		/**
		 *	@brief	選択演出
		 */
		public class TarotChoiceProductionState : FSM.StateMachine<TarotBattleProductionState>.StateModule
		{
		#region state_method
			/**
			 *	@brief	開始
			 */
			public override void OnEnter ()
			{
				tarot_production_ = null;

				// The two branches differ only in how they find the select UI.
				if(state_machine.owner.controller_ is ArcanaBattleController)
				{
					BattleArcanaSelect l_tarot_select = ((ArcanaBattleController)state_machine.owner.controller_).tarot_select;
					tarot_production_ = l_tarot_select.tarot_battle_production;
					// If the spawn fails, ChoiceCreateError runs before this call returns.
					tarot_production_.CreateChoiceEffect(state_machine.owner.controller_, 
					                                     l_tarot_select.transform, 
					                                     l_tarot_select.auto_button_1.arcanas_list, 
					                                     TarotMovingComplete,
					                                     ChoiceCreateError);
				}
				else
				{
					BattleArcanaSelect l_tarot_select = ((GrimoireMemberSelectController)state_machine.owner.controller_).tarot_select;
					tarot_production_ = l_tarot_select.tarot_battle_production;
					tarot_production_.CreateChoiceEffect(state_machine.owner.controller_, 
					                                     l_tarot_select.transform, 
					                                     l_tarot_select.auto_button_1.arcanas_list, 
					                                     TarotMovingComplete,
					                                     ChoiceCreateError);
				}
				// Registers PushSkipButton as this state's skip handler.
				tarot_production_.RegisterSkipButton(PushSkipButton);
				tarot_production_.ActiveSkipButton(true);
				// counter_ holds the index of the next card to reveal.
				counter_ = 0;
			}

			/**
			 *	@brief	更新
			 */
			public override void OnProc ()
			{
				// Each animator state change before the end plays the choice sound and shows the
				// next texture; reaching the last card's state sets is_end_.
				if(tarot_production_.IsChoiceAnimationChangeState() == true && is_end_ == false)
				{
					tarot_production_.PlayTarotChoiceSe();
					// ステートが最後か
					if(tarot_production_.IsChoiceAnimationEndState() == true)
					{
						is_end_ = true;
					}
					tarot_production_.UpdateArcanaTexture();
				}
				else if(is_end_ == true)
				{
					// Once the last state has played through, the skip button is hidden and the
					// sequence moves to the end state.
					if(tarot_production_.IsChoiceAnimationFinalEnd() == true)
					{
						tarot_production_.ActiveSkipButton(false);
						state_machine.SetState<TarotShuffleEndState>();
					}
				}
			}

			/**
			 *	@brief	終了
			 */
			public override void OnExit ()
			{
				tarot_production_ = null;
			}
		#endregion state_method

		#region private_member_variable
			/**
			 *	@brief	演出クラス
			 */
			TarotBattleProduction tarot_production_ = null;
			/**
			 *	@brief	終了フラグ
			 */
			bool is_end_ = false;
			/**
			 *	@brief	カード変更カウンター
			 */
			int counter_ = 0;
		#endregion private_member_variable

		#region private_method
			/**
			 *	@brief	スキップボタンが押された
			 */
			private void PushSkipButton(int in_index)
			{
				// Reveals card counter_ and advances the counter up to the button count: with 4
				// buttons and counter_ at 2, card 2 is shown and counter_ becomes 3.
				tarot_production_.StopTarotChoiceSe();
				// 画像は変更しておく
				TarotCardActive(counter_);
				
				if(tarot_production_.button_list.Count > counter_)
				{
					counter_++;
				}
				
				// Three cases follow. On the last card's state the first press only sets is_end_.
				// A press after that reveals the card at counter_, despawns the choice effect and
				// moves to the end state. Otherwise the animator jumps to the next card's state.
				if(tarot_production_.IsChoiceAnimationEndState() == true && is_end_ == false)
				{
					if(tarot_production_.IsChoiceAnimationEndState() == true)
					{
						is_end_ = true;
					}
				}
				// 次の演出へ移行済み
				else if(is_end_ == true)
				{
					tarot_production_.ActiveSkipButton(false);
					
					// 画像復元
					TarotCardActive(counter_);
					
					tarot_production_.ChoiceEffectDespon();
					state_machine.SetState<TarotShuffleEndState>();
				}
				else if(is_end_ == false)
				{
					// スキップ時のみステートを進めるのではなく
					// アニメーションの状態を変更して遷移を跳ぶ
					tarot_production_.PlayNextChoiceEffect();
				}
				// ステートは演出が進行、演出が終了すると切り変る
			}

			/**
			 *	@brief	演出終了時呼び出し
			 */
			private void TarotMovingComplete(int in_index)
			{
				// Called through the animator handler when card in_index finishes, so a later skip
				// continues from the following card; in_index 1 gives counter_ 2.
				counter_ = in_index + 1;
				TarotCardActive(in_index);
			}

			/**
			 *	@brief	カード見出し処理
			 */
			private void TarotCardActive(int in_index)
			{
				// nullチェック
				if(tarot_production_ == null 
				   || tarot_production_.button_list == null
				   || tarot_production_.button_list.Count <= in_index)
				{
					// Indices past the last button are ignored, which happens once counter_ has
					// reached the button count.
					return;
				}
				
				// ボタンを戻す
				tarot_production_.ReversTarotCard(in_index);
				// リストを消して再配置しないと
				// リストメニューUIは更新されないため見えない
				tarot_production_.ActiveTarotTable();
			}

			/**
			 *	@brief エフェクトの作成に失敗
			 */
			private void ChoiceCreateError()
			{
				// Setting is_error_ stops TarotShuffleEndState from waiting for the shuffle end
				// animation.
				tarot_production_.ChoiceEffectDespon();
				state_machine.owner.is_error_ = true;
				state_machine.SetState<TarotShuffleEndState>();
			}
		#endregion private_method
		}
		#endregion TarotChoiceProduction


		#region TarotShuffleEnd
		/**
		 *	@brief	シャッフルルーレット終了
		 */
		public class TarotShuffleEndState : FSM.StateMachine<TarotBattleProductionState>.StateModule
		{
		#region state_method
			/**
			 *	@brief	開始
			 */
			public override void OnEnter ()
			{
				BattleArcanaSelect l_tarot_select = null;
				tarot_production_ = null;
				// コントローラチェック
				if(state_machine.owner.controller_ is ArcanaBattleController)
				{
					l_tarot_select = ((ArcanaBattleController)state_machine.owner.controller_).tarot_select;
					tarot_production_ = l_tarot_select.tarot_battle_production;
				}
				else
				{
					l_tarot_select = ((GrimoireMemberSelectController)state_machine.owner.controller_).tarot_select;
					tarot_production_ = l_tarot_select.tarot_battle_production;
				}

				// エフェクトが終了するまで待機
				tarot_production_.PlayTarotShuffleEffectEnd();
				// The final action runs once the shuffle end animation has finished, or at once
				// when is_error_ is set.
				state_machine.StartCoroutine(WaitTarotShuffleEndEffect(()=>{
				                                                       	// Clears the choice effect in case the skip path did
				                                                       	// not, refreshes the table, then re-enables the card
				                                                       	// buttons and unlocks selection.
				                                                       	tarot_production_.ChoiceEffectDespon();
				                                                       	tarot_production_.ActiveTarotTable();
																		
																		GameSystem.button_controller.ResetButtonFlagAll();
				                                                       	// ボタンを有効にする
				                                                       	tarot_production_.ArcanaCardButtonActive();
				                                                       	l_tarot_select.auto_button_1.SelectButtonLock(false);

				                                                       	// Arcana battles choose the BGM by enemy arcana id:
				                                                       	// a fixed list of ids, or a battle that
				                                                       	// IsCanonBattle accepts, gets
				                                                       	// BGM_BATTLE_TANPORA_VIEW, and every other id gets
				                                                       	// BGM_BATTLE_ENEMY_VIEW; the grimoire flow plays
				                                                       	// BGM_MYROOM.
				                                                       	if(state_machine.owner.controller_ is ArcanaBattleController)
				                                                       	{
				                                                       		ArcanaBattleController l_battle_controller = (ArcanaBattleController)state_machine.owner.controller_;
				                                                       		int l_enemy_id = l_battle_controller.enemy_arcana.arcana.id;
				                                                       		string l_bgm_name = string.Empty;
				                                                       		if((l_enemy_id >= 615 && l_enemy_id <= 618)
				                                                       		   || l_enemy_id == 671 || l_enemy_id == 672 || l_enemy_id == 673 || l_enemy_id == 674
				                                                       		   || l_enemy_id == 676 || l_enemy_id == 677 || l_enemy_id == 679
				                                                       		   || GameSystem.arcana_manager.IsCanonBattle(l_enemy_id))
				                                                       		{
				                                                       			l_bgm_name = "BGM_BATTLE_TANPORA_VIEW";
				                                                       		}
				                                                       		else
				                                                       		{
				                                                       			l_bgm_name = "BGM_BATTLE_ENEMY_VIEW";
				                                                       		}
				                                                       		l_battle_controller.PlayBGM(l_bgm_name, 1000);
				                                                       	}
				                                                       	else
				                                                       	{
																			CRI.AtomAudioPlayer.PlayBGM("BGM_MYROOM", true);
				                                                       	}
				                                                       }));
			}

			/**
			 *	@brief	終了
			 */
			public override void OnExit ()
			{
		
			}
		#endregion state_method

		#region private_method
			/**
			 *	@brief	シャッフルの演出終了待機
			 */
			private IEnumerator WaitTarotShuffleEndEffect(System.Action in_end)
			{
				// Without is_error_ the loop would never end when the shuffle animator is missing,
				// because IsShuffleEnd then returns false.
				while(tarot_production_.IsShuffleEnd() == false && state_machine.owner.is_error_ == false)
				{
					yield return null;
				}
				// Runs the shuffle end action, which frees the textures, despawns the shuffle
				// effect, shows the jack and resets the button flags.
				tarot_production_.EffectAllEnd();
				yield return null;// 演出終了コールバック処理を行わせるため
				in_end();
			}
		#endregion private_method

		#region private_member_variable
			/**
			 *	@brief	演出クラス
			 */
			private TarotBattleProduction tarot_production_ = null;
		#endregion private_member_variable
		}
		#endregion TarotShuffleEnd


		#region TarotShuffleStart
		/**
		 *	@brief	シャッフルルーレット処理
		 */
		public class TarotShuffleStartState : FSM.StateMachine<TarotBattleProductionState>.StateModule
		{
		#region state_method
			/**
			 *	@brief	開始
			 */
			public override void OnEnter ()
			{
				GameSystem.button_controller.NextLayer();
				BattleArcanaSelect l_tarot_select = null;
				TarotBattleProduction l_tarot_production = null;

				if(state_machine.owner.controller_ is ArcanaBattleController)
				{
					l_tarot_select = ((ArcanaBattleController)state_machine.owner.controller_).tarot_select;
					l_tarot_production = l_tarot_select.tarot_battle_production;
				}
				else
				{
					l_tarot_select = ((GrimoireMemberSelectController)state_machine.owner.controller_).tarot_select;
					l_tarot_production = l_tarot_select.tarot_battle_production;
				}

				// エフェクト
				if(l_tarot_production.CreateShuffleEffect(state_machine.owner.controller_, 
				                                          l_tarot_select.transform, 
				                                          l_tarot_select.auto_button_1.arcanas_list, 
				                                          ()=>{
					                                      		// Runs later, from EffectAllEnd in
					                                      		// TarotShuffleEndState, after the shuffle effect has
					                                      		// been freed.
					                                      		l_tarot_select.ShowJackMan();
					                                      		GameSystem.button_controller.ResetButtonFlagAll();

				                                          }) == false)
				{
					// A failed spawn skips the choice state and goes straight to the end state
					// with is_error_ set.
					state_machine.owner.is_error_ = true;
					state_machine.SetState<TarotShuffleEndState>();
					return;
				}

				// スキップ判定
				coroutine_ = CheckIsShuffleLoop(()=>{
					l_tarot_production.StopTarotShuffleSe();
					l_tarot_production.PlayTarotShuffleEffectLoop();
					state_machine.SetState<TarotChoiceProductionState>();
				});
				l_tarot_production.RegisterSkipButton(
					(int in_flag)=>{
						l_tarot_production.ActiveSkipButton(false);

						// Stopping the wait first keeps the transition from running twice; both
						// paths stop the shuffle sound, switch the animator to the loop and enter
						// the choice state.
						if(coroutine_ != null)
						{
							state_machine.StopCoroutine(coroutine_);
							coroutine_ = null;
						}

						l_tarot_production.StopTarotShuffleSe();
						l_tarot_production.PlayTarotShuffleEffectLoop();
						state_machine.SetState<TarotChoiceProductionState>();
					});
				l_tarot_production.ActiveSkipButton(true);
				
				state_machine.StartCoroutine(coroutine_);
			}

			/**
			 *	@brief	終了
			 */
			public override void OnExit ()
			{
		
			}
		#endregion state_method

		#region private_method
			/**
			 *	@brief	シャッフル終了かチャエク
			 */
			private IEnumerator CheckIsShuffleLoop(System.Action in_end)
			{
				// コントローラチェック
				TarotBattleProduction l_tarot_production = null;
				// Finds the production again through the controller, the same way OnEnter does.
				if(state_machine.owner.controller_ is ArcanaBattleController)
				{
					l_tarot_production = ((ArcanaBattleController)state_machine.owner.controller_).tarot_select.tarot_battle_production;;
				}
				else
				{
					l_tarot_production = ((GrimoireMemberSelectController)state_machine.owner.controller_).tarot_select.tarot_battle_production;
				}

				// Polls every frame until the shuffle animator reaches its loop state.
				while(l_tarot_production.IsShuffleLoop() == false)
				{
					yield return null;
				}
				in_end();
			}
		#endregion private_method

		#region private_member_variable
			/**
			 *	@brief	コルーチン制御用
			 */
			private IEnumerator coroutine_ = null;
		#endregion private_member_variable
		}
		#endregion TarotShuffleStart
		#endregion private_state
	}
}

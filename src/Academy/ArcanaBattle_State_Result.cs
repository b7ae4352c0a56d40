/*
 * Runs the battle-result state. On entering the state machine it sets the win flag and the resume
 * save, hides the battle UI, starts Async and fires the Exit trigger. Async decides whether the
 * battle-end request must be posted and sends it. On an accepted code it moves on through
 * NextState. Other codes open an error popup; for the generic case, the popup button calls
 * PushErrorEnd, which re-runs Async with the animator kept in animator_. NextState plays the win
 * effect, swaps atlases and shows the result panel before firing NextState. The win effect can be
 * cut short by PushSkip, which sets the shared skip flag and destroys eff. ResumeSetup restores
 * the roulette or capture-result screens when the saved state is above 6.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

using Academy;
using Academy.UI;
using Academy.GameData;
using LitJson;
using API;

namespace Academy
{
	namespace ArcanaBattle
	{
		/// <summary>
		/// ステート：魔法戦_結果
		/// </summary>
		public class ArcanaBattle_State_Result : StateMachine.SceneStateMachine<ArcanaBattleController>
		{
			/// <summary>
			/// Animator kept while an error popup is open so PushErrorEnd can restart Async with
			/// it; cleared once the retry coroutine has been started.
			/// </summary>
			private Animator animator_ = null;

			/// <summary>
			/// Set by PushSkip to end the win-effect wait in NextState early; nothing in this class
			/// sets it back to false.
			/// </summary>
			private bool skip = false;
			/// <summary>
			/// Win effect created in NextState, held in a field so PushSkip can destroy it before
			/// the wait ends.
			/// </summary>
			GameObject eff = null;
			public override void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
			{
				base.OnStateMachineEnter(animator, stateMachinePathHash);
				//----------------------------------------------------
				// 復帰探索の初期降下設定処理
				//----------------------------------------------------
				int steap = AppGameData.temporary.arcana_battle_container.resume_state;
				//FastResumeの場合
				if (AppGameData.temporary.arcana_battle_container.IsStateEndAPI())
				{
					// When IsStateEndAPI reports true, no win check or save is done here; the
					// loading icon is cleared and the screen is faded in from black over 0.3 s.
					GameSystem.scene_manager.ActiveLoadingIcon(false);
					GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
					GameSystem.fade_controller.FadeOn(10, 1.0f, Color.black);
					GameSystem.fade_controller.FadeIn(false, 0.3f);
				}
				else
				{
					// States above 6 skip both the win check and the resume save.
					if (steap <= 6)//キャプチャー抽選開始 条件　ノーマルキャプチャーとキャプチャーなし
					{
						//------------------------------------------
						// 勝利判定
						//------------------------------------------
						if (steap < 5 && AppGameData.temporary.arcana_battle_container.battle_environment.battle_type != (int)BattleType.Major)
						{
							// Decided only before state 5 and outside Major battles: is_win is
							// true when the arcana_params entry at index 4 has current_hp at or
							// below zero, so 0 gives true and 1 gives false. Major battles keep
							// the is_win they already hold.
							AppGameData.temporary.arcana_battle_container.battle_environment.is_win = (AppGameData.temporary.arcana_battle_container.arcana_params[4].current_hp <= 0);
						}

						AppGameData.temporary.arcana_battle_container.resume_state = -1;	//リスタート時の解析項目
						ArcanaBattleResume.BattleSave(BattleResumeState.EndAPIStart);
					}
				}

				if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == (int)BattleType.Major)
				{
					controller_.major_info.setIsBattle(false);
				}

				//バトル終了時にカウント終了を呼ぶ
				controller_.player_command.Hide(BattleObjectBase.HideStates.MoveHide);
				controller_.player_command.player_command_panel_.enabled = false;
				controller_.meter.Hide(BattleObjectBase.HideStates.MoveHide);
				controller_.meter.UIPaneloff();
				controller_.RoundLabelUpdate(false);
				controller_.major_countdown_end();
				controller_.enemy_arcana.InterfaceDisplay(false);
				controller_.enemy_arcana.active_buff_status = false;
				controller_.enemy_arcana.ChangeDisplayStatus(false, false, 0.0f);
				//
				controller_.StartCoroutine(Async(animator, false));
				// Exit is fired right after Async is started, without waiting for it; Async keeps
				// this animator and later fires NextState on it.
				animator.SetTrigger("Exit");
			}

			public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
			{
				base.OnStateEnter(animator, stateInfo, layerIndex);
			}

			public override void OnStateMachineExit(Animator animator, int stateMachinePathHash)
			{
				// Hides the result panel that NextState displayed.
				base.OnStateMachineExit(animator, stateMachinePathHash);
				//------------------------------------------------------
				// 終了処理
				//------------------------------------------------------
				controller_.result.Hide(BattleObjectBase.HideStates.Hide);
			}

			/// <summary>
			/// 非同期処理　バトル終了前送信用
			/// </summary>
			/// <param name="animator">Animator.</param>
			/// <param name="retry">If set to <c>true</c> リトライ処理</param>
			private IEnumerator Async(Animator animator, bool retry = false)
			{
				// Copied once at the start, because resume_state is reset to -1 on a successful
				// response and the later branches must still see the old step.
				int last_resume_state = AppGameData.temporary.arcana_battle_container.resume_state;
				// 魔法戦環境情報
				ArcanaBattleContainer.BattleEnvironment environment = AppGameData.temporary.arcana_battle_container.battle_environment;
				bool is_reserve_end_api = false;//順番によってlast_resume_stateが思ったより進んでいる場合がある
				if (animator != null)
				{
					// BattleStatus 4 needs the request only when last_resume_state is 5 or below
					// and the battle was won; status 1 needs it whenever won; any other status
					// never does. E.g. status 4, state 3, is_win true gives true; status 4, state
					// 7 gives false.
					int status = animator.GetInteger("BattleStatus");
					if (4 == status)//通常ステート
					{
						//ターン数が進化6までしか存在しないのでここで判定制御する
						if (last_resume_state > 5)//進化のとき
						{
							//報酬終了
							is_reserve_end_api = false;//現在のステートに合わせると進化の最終ステートにはESapiステートを通らない
						}
						else
						{
							//キャプチャーの処理する必要があるか判定する
							is_reserve_end_api = (environment.is_win == true);
						}
					}
					else if (1 == status)
					{
						is_reserve_end_api = (environment.is_win == true);

					}
				}
				else//リトライの場合はリトライに飛んできてから通る
				{
					// With no animator, only the retry argument decides.
					is_reserve_end_api = retry;
				}
				// Once is_get_result is true the request is not sent, whatever the checks above
				// gave.
				is_reserve_end_api = is_reserve_end_api && (environment.is_get_result == false);

				if (is_reserve_end_api)
				{
					// The loading icon stays on for the whole request and is turned off after the
					// response is read.
					GameSystem.scene_manager.ActiveLoadingIcon(true);

					BattleEndAPI api = new BattleEndAPI(controller_);//APIを通信の順番に関しその場で通信する仕組みが必要になるので気をつける事
					BattleEndRequest post = new BattleEndRequest();
					post.id = environment.battle_id;//バトルＩＤを送る
					post.arcanaId = AppGameData.temporary.arcana_battle_container.battle_enemy.id;
					post.type = environment.battle_type;
					post.storyId = environment.storyId;
					post.storyBattleCounter = environment.storyBattleCounter;
					post.predictId = environment.prophecy_id;
					post.endFlag = 1;

					//クエスト
					ArcanaBattleContainer ABC = AppGameData.temporary.arcana_battle_container;
					// Quest battles also send the stage id and the current stage count from
					// quest_info.
					if (ABC.battle_environment.battle_mode == (int)BattleMode.Quest)
					{
						BattleQuestInfo info = ABC.battle_environment.quest_info;
						post.stage_id = info.stage_id;
						post.stage_cnt = info.cnt_now;
					}
					//↑クエスト

					if (environment.battle_type == (int)BattleType.Major)
					{
						//グリモワールバトルの場合
						post.damage = environment.total_damage;//バトル終了時上から送る
						// Major battles send the token and their battle id again as
						// bigArcanaBattleId; winFlag is 1 when major_kill is set and 0 otherwise.
						post.token = environment.token;
						post.bigArcanaBattleId = environment.battle_id;
						if (environment.major_kill == true)
						{
							post.winFlag = 1;
						}
						else
						{
							post.winFlag = 0;
						}
					}
					else
					{
						// All other battle types send fixed values: damage 99999 and winFlag -1.
						post.damage = 99999;
						post.winFlag = -1;
					}
					//2重送信が入るとサーバーでフリーズするのでAPI送信末尾にいれるように改修
					APIrequestSkillItem toSkillItemData = new APIrequestSkillItem();
					// スキルアイテム固有情報
					post.skillItemData.Clear();
					// The skill item list is cleared and refilled by SetPostSkillItem just before
					// posting; UsedItemCountReset runs only after an accepted response.
					post.skillItemData = toSkillItemData.SetPostSkillItem(post.skillItemData);

					api.SetPostParam(post);
					// Waits for the post to finish before data or error_data is read.
					yield return controller_.StartCoroutine(api.RequestToPost());

					//エラー発生時の補足

					int error_code = 0;
					//エラー判定
					if (api == null)
					{
						error_code = -1;
					}
					else if (api.data != null)
					{
						// The code comes from data when present, else from error_data, else -1, so
						// a response with neither counts as an error.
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
					//----
					GameSystem.scene_manager.ActiveLoadingIcon(false);
					controller.battle_info.Hide(BattleObjectBase.HideStates.Hide);

					//ここで必要ならステート巻き戻しを仕込む
					//正常終了、既にバトル終了済みAPI送信、マッチングによる誕生毒殺時のAPIのみレスポンスを通常通りの処理を行う
					if (error_code == 0 || error_code == 30022 || error_code == 30023 || error_code == 30024 || error_code == 20051)
					{
						//次ステート移行
						toSkillItemData.UsedItemCountReset();
						// For code 0 and the listed codes, resume_state is cleared and
						// EndAPIResult saved before NextState runs, the same path as a success.
						AppGameData.temporary.arcana_battle_container.resume_state = -1;
						ArcanaBattleResume.BattleSave(BattleResumeState.EndAPIResult);
						yield return controller_.StartCoroutine(NextState(animator));
					}
					else if (error_code == 20005/*ミッション設定のエラー*/)
					{
						animator_ = animator;
						//////////
						Academy.UI.ButtonTemplate.DelegateFlag func = (int in_code) =>
						{
							// The popup button runs ResultError on GameSystem.instance, which
							// stops BGM, deletes the resume save and loads two textures before
							// NextScene is called; this path does not continue the battle.
							GameSystem.instance.StartCoroutine(ResultError(() =>
							{
								//placeへ戻る
								GameSystem.scene_manager.NextScene(4, true, true);
							})
							);
						};
						API.ErrorCodeList.ErrorCodePopup(error_code, 550, null, func);
					}
					else
					{
						animator_ = animator;
						// Any other code shows a popup whose button calls PushErrorEnd, restarting
						// Async with retry true and animator_.
						API.ErrorCodeList.ErrorCodePopup(error_code, 100, PushErrorEnd);
					}
				}
				else
				{
					if (last_resume_state == 6)
					{
						// At state 6 the enemy's die material is turned on and lastshot_waittime
						// ends at 1.25 before moving on.
						controller_.lastshot_waittime = 0.0f;
						controller_.enemy_arcana.SetDieMatelial(true);
						controller_.lastshot_waittime = 1.25f;//露出したり再生したりがずれるので
					}

					//次ステート移行
					yield return controller_.StartCoroutine(NextState(animator));

					// Only states above 6 run ResumeSetup, and only after NextState has finished
					// and fired its trigger.
					if (last_resume_state > 6)
					{
						yield return controller_.StartCoroutine(ResumeSetup(animator));
					}
				}
			}

			/// <summary>
			///ディバイネーションエラー時の地図から経由して帰還するまでの時間を稼ぐ処理
			/// </summary>
			/// <returns>The error.</returns>
			/// <param name="in_end">経由処理終わったらこっちは送ってください　送らないと永遠に帰れない</param>
			private IEnumerator ResultError(System.Action in_end)
			{
				// Stops BGM and deletes the resume save first; in_end is called only after both
				// texture loads finish.
				CRI.AtomAudioPlayer.StopBGM();
				ArcanaBattleResume.DeleteSave();
				yield return controller_.StartCoroutine(GameSystem.atlas_controller.LoadTexture(AtlasController.TextureType.DailyPrint));//ディバイネーションようなのでとりあえず占　一定期間テクスチャを残している
				yield return controller_.StartCoroutine(GameSystem.atlas_controller.LoadTexture(AtlasController.TextureType.Divination));//ディバイネーションようなのでとりあえず占
				in_end();
				yield break;
			}

			/// <summary>
			/// スキップを行う
			/// </summary>
			private void PushSkip(int flag)
			{
				// Disarms the screen button, its delegate and collider, then sets skip so
				// NextState's wait loop exits on its next frame; eff is destroyed at once.
				controller.screen_button.gameObject.SetActive(false);
				controller.screen_button.DelegateClear();
				var _collider = controller.screen_button.gameObject.transform.GetComponent<BoxCollider>();
				if (_collider)
				{
					_collider.enabled = false;
				}

				skip = true;
				if (eff)
				{
					UnityEngine.GameObject.Destroy(eff);
				}
			}

			/// <summary>
			/// 結果を表示
			/// </summary>
			/// <returns>The result.</returns>
			private IEnumerator NextState(Animator animator)
			{
				// Below resume state 7 the win presentation may play; the atlas swap and result
				// display further down run in both cases.
				ArcanaBattleContainer ABC = AppGameData.temporary.arcana_battle_container;
				//キャプチャ抽選を迎えるステートよりも前に結果を表示する場合の処理
				if (AppGameData.temporary.arcana_battle_container.resume_state < 7)
				{
					if (AppGameData.temporary.arcana_battle_container.battle_environment.is_win)
					{
						// The screen button is armed with PushSkip so a tap cuts the win effect
						// short.
						if (controller.screen_button != null)
						{
							controller.screen_button.gameObject.SetActive(true);
							controller.screen_button.SetDelegate(PushSkip);
							var _collider = controller.screen_button.gameObject.transform.GetComponent<BoxCollider>();
							if (_collider)
							{
								_collider.enabled = true;
							}
						}
						// 勝敗結果ボイスの再生処理
						if (ABC.battle_environment.battle_mode == (int)BattleMode.Quest)
						{
							if (!ABC.battle_environment.QUEST_isZakoBattle())
							{
								// Quest battles against a non-zako enemy stop BGM through both the
								// audio player and the controller; modes other than Quest only
								// stop the audio player's BGM.
								CRI.AtomAudioPlayer.StopBGM();
								controller_.StopBGM(0);
							}
							else
							{
								// ザコ敵の場合はBGMは止めるな
								controller_.SetVolumeBGM(0.5f);
								controller_.SetVolumeBGM(1.0f);
							}
						}
						else
						{
							CRI.AtomAudioPlayer.StopBGM();
						}
						// The win effect plays unless it is a zako battle in Quest or Grimoire
						// mode; the Grimoire zako case also stops the controller's BGM with 1000.
						bool play_winEff = true;
						if (ABC.battle_environment.battle_mode == (int)BattleMode.Quest)
						{
							if (ABC.battle_environment.QUEST_isZakoBattle())
							{
								play_winEff = false;
							}
						}
						else if (ABC.battle_environment.battle_mode == (int)BattleMode.Grimoire)
						{
							if (ABC.battle_environment.GRIMOIRE_isZakoBattle())
							{
								play_winEff = false;
								controller_.StopBGM(1000);
							}
						}

						if (play_winEff)
						{
							//やられるアルカナ台に、勝者を指し示す指先を光らせる
							eff = controller_.CreateWinEff();

							float _time = 0.0f;

							// The loop waits one frame at a time and adds Time.deltaTime, so it
							// ends after roughly 4 seconds or as soon as a skip happens.
							while (!skip && _time < 4.0f)//4秒:勝利往来アニメが完走するまで。
							{
								_time += Time.deltaTime;
								yield return null;
							}

							UnityEngine.GameObject.Destroy(eff);
						}
					}

					// Waits one frame before the shared teardown.
					yield return true;
				}
				//----------------------------
				// 対戦相手が居ない処理で差分が発生するので特殊
				//----------------------------
				controller_.player_party.Hide(BattleObjectBase.HideStates.Hide);

				if (controller_.lose_eff != null)
				{
					controller_.lose_eff.SetActive(false);
				}
				//クエストでは敵のアトラス開放しない
				if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_mode == (int)BattleMode.Quest)
				{

				}
				else
				{
					// Outside Quest mode the start atlas textures are unloaded before the end
					// atlas loads.
					controller_.UnLoadStartAtlasTexture();
				}
				//終了ステートあたりでアトラス開放する >敵はミューテーション絵もあるので終了ステートから引っ張ってきたほうがよさそう
				yield return controller_.StartCoroutine(controller_.LoadEndAtlasTexture());
				// Forces a collection right after the atlas swap.
				System.GC.Collect();
				//-------------------------------

				//結果表示のリザルトプレートはリザルト前の文章が整理されるまでバトル終了のタイミングで表示しておく
				yield return true;
				//-------------------------------
				controller.screen_button.gameObject.SetActive(false);
				// The skip button is disarmed again here because the win path may have armed it
				// without it being tapped.
				controller.screen_button.DelegateClear();
				{
					var _collider = controller.screen_button.gameObject.transform.GetComponent<BoxCollider>();
					if (_collider)
					{
						_collider.enabled = false;
					}
				}

				// Result data is set before the panel is shown; the NextState trigger follows, and
				// OnStateMachineExit later hides the panel.
				controller_.result.SetData();
				controller_.result.Hide(BattleObjectBase.HideStates.Display);
				if (controller_.lose_eff != null)
				{
					controller_.lose_eff.SetActive(false);
				}
				animator.SetTrigger("NextState");
			}

			/// <summary>
			/// ステート復帰処理
			/// </summary>
			private IEnumerator ResumeSetup(Animator animator)
			{
				int resume_state = AppGameData.temporary.arcana_battle_container.resume_state;
				bool is_roulette = AppGameData.temporary.arcana_battle_container.IsStateRoulette();
				// Defaults to 1 when roulette_result is null, so a missing result is restored as a
				// capture.
				int capture_result = 1;
				if (AppGameData.temporary.arcana_battle_container.battle_environment.roulette_result != null)
				{
					capture_result = AppGameData.temporary.arcana_battle_container.battle_environment.roulette_result.captureResult;
				}
				//----------------------------------------------
				// 復帰探索の初期降下設定
				//----------------------------------------------
				//キャプチャ―抽選復帰処理
				if (is_roulette)
				{
					// A roulette_probability of 100 or more hides the stop button.
					if (controller_.result.roulette_probability >= 100)
					{
						controller_.result.HideRouletteStopButton();
					}

					// Waits frame by frame until the roulette meter stops before fading in.
					while (controller_.result.IsMoveRouletteMeter())
					{
						yield return 0;
					}
				}
				else if (resume_state == 10)
				{
					// State 10 restores either the capture or the non-capture result screen and
					// ends the roulette at once.
					if (capture_result == 1)
					{
						controller_.result.resume_setCaptureData();
						controller_.result.HideExceptCaptureResult();
					}
					else
					{
						controller_.result.HideExceptNonCaptureResult();
					}
					controller_.result.RouletteEnd(true);
				}

				GameSystem.scene_manager.ActiveLoadingIcon(false);
				// The fade-in is skipped only for state 10 with capture_result 0; every other case
				// fades in from black over 0.3 s and waits for it.
				if (!(resume_state == 10 && capture_result == 0))
				{
					GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
					GameSystem.fade_controller.FadeOn(10, 1.0f, Color.black);
					GameSystem.fade_controller.FadeIn(false, 0.3f);
					while (GameSystem.fade_controller.IsFade())
					{
						yield return 0;
					}
				}

				//バトル終了時リザルトカード

				if (resume_state == 10)
				{
					//スキルアイテム追加による機能復旧
					GameSystem.button_controller.ResetButtonFlagAll();
					//キャプチャ―抽選復帰処理
					if (capture_result == 1)
					{
						// State 10 reopens the matching result only after the fade has finished.
						controller_.result.CaptureResultOpen();
					}
					else
					{
						//十二星復帰処理　飛ばした操作がここに来たら履歴が残っていない可能性あり
						controller_.result.NotCaptureResultOpen();
					}
				}
				else if (is_roulette)
				{
					//キャプチャ―抽選復帰処理
					yield return new WaitForSeconds(0.5f);
					//スキルアイテム追加による機能復旧
					GameSystem.button_controller.ResetButtonFlagAll();
					// The roulette case waits 0.5 s and resets all button flags before resuming
					// the roulette.
					controller_.result.ResumeRoulette();
				}
			}

			/// <summary>
			/// 通信エラー発生時にボタンが押された際にリトライを呼ぶ処理
			/// </summary>
			/// <param name="flag">Flag.</param>
			private void PushErrorEnd(int flag)
			{
				// Reuses the animator stored when the error popup was opened; it is cleared once
				// the coroutine has started.
				controller_.StartCoroutine(Async(animator_, true));
				animator_ = null;//一応
			}
		}
	}
}

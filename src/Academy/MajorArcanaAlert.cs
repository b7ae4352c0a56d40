/*
 * Runs a modal alert for the major arcana boss that survives scene loads and lets the player fight
 * the boss, decline, or open a tutorial page. OnEnable builds the character window, effect and
 * slide tweens and wires the buttons, so it has to run before OpenWindow. The go button runs
 * Battle, which refreshes user info, loads stage data and waits for a choice callback to set
 * user_chioce. After that, battle_reBattle refreshes again and battle_battle loads enemy data,
 * then either changes scene or shows an error popup. CloseWindow reverses the tweens and, once the
 * slide-out ends, restores scroll views and calls the action passed to OpenWindow.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

namespace Academy
{
	public class MajorArcanaAlert : MonoBehaviour {
		//テキスト一覧を配置してあるシーン
		private const string TextBankSceneName_ = "MyRoom";

		//ライフをジャック化してアピールする
		[SerializeField]
		private CharaWindow chara_window_prefab_;

		//上から降りてくるジャック
		private TweenPosition jack_pop_tween_position_;

		//プレゼント箱ボタン
		[SerializeField]
		private Academy.UI.DecisionButton banner_button_;

		//プレゼント箱のパネル
		[SerializeField]
		private UIPanel banner_panel_;

		//プレゼント箱
		[SerializeField]
		private UITexture banner_;
		
		//プレゼント箱のアニメーション
		private TweenPosition banner_tween_position_;




		//エフェクト
		[SerializeField]
		private GameObject alert_eff_prefaf_;
		/// <summary>
		/// OnEnable instantiates this from alert_eff_prefaf_ and OnDisable destroys it and sets it
		/// to null, so OpenWindow and CloseWindow rely on OnEnable having run.
		/// </summary>
		private GameObject alert_eff_ = null;

		//ジャック
		[SerializeField]
		private GameObject jack_pop_;

		//いいえボタン
		[SerializeField]
		private Academy.UI.DecisionButton no_button_;

		//全滅ボタン
		[SerializeField]
		private Academy.UI.DecisionButton go_button_;

		//いまは警告を弾きました
		[SerializeField]
		private Academy.UI.DecisionButton ok_button_;

		//勝負ステージ
		[SerializeField]
		private Academy.ArcanaBattle.BattleStage stage;

		//戻るキー
		[SerializeField]
		private AndroidBackKey android_back_key_;

		/// <summary>
		/// ヘッダーがアトラスを持っているのでUIPanelの子供を入れる
		/// スプライトのActiveはUIPanelがやる
		/// </summary>
		[SerializeField]
		private List<UISprite> header_sprite_list_ = new List<UISprite>();

		//UIパネル
		private UIPanel panel_ = null;

		//見えるのは3
		private int sort_order = 3;

		//ジャック見栄えアニメーション
		private Academy.Common.MoveCurveAnimation jackman_animation_ = null;

		//ボスの情報を作る
		private CharaWindow chara_window_ = null;




		//始めから一昔はここから

		//ユーザー選択肢
		private int user_chioce = 0;
		//戦闘時のBGMを保存しておくためのもの
		private string old_bgmName = null;

		//リソースアップデートが必要か？
		private bool is_resourceUpdate_ = false;

		//すぐに戦闘画面へと移行するか？
		private bool go_battle_ = false;

		//パネルを開いた時に表示を切りたいパネル
		//スクロールビューの表示を切る
		//スクロールビューを開くと、表示が崩れるから。
		private List<UIDragScrollView> scroll_view_list = new List<UIDragScrollView>();

		//オブジェクトの作成
		private T CreateObject<T>(T in_prefab)where T:Behaviour
		{

			// Assigning transform.parent keeps the world transform, so local scale is reset to one
			// afterward. The copy stays inactive until OpenWindow activates it.
			T obj = GameObject.Instantiate(in_prefab);
			obj.gameObject.SetActive( false );
			obj.transform.parent = this.transform;
			obj.transform.localScale = Vector3.one;

			return obj;
		}



		public bool opend_major_info{
			get{
				return GameSystem.user.user_info.opend_major_info;
			}
		}

		/// <summary>
		/// 大アルカナが見えているかのフラグ
		/// </summary>
		public bool is_bigarcanaView{
			// A null or empty bigArcana string counts as the boss not being visible.
			get { return !string.IsNullOrEmpty(GameSystem.user.user_info.bigArcana); }
		}

		/// <summary>
		/// リソースアップデートがあるか？
		/// </summary>
		public bool is_resourceUpdate{
			get { return is_resourceUpdate_; }
		}

		/// <summary>
		/// すぐに戦闘画面へと進行するかを確認するフラグ
		/// </summary>
		public bool is_goBattle{
			get { return go_battle_;}
		}

		/// <summary>
		/// 戦闘突入フラグを最後まで伝播させない
		/// </summary>
		public void noBattle(){
			go_battle_ = false;
		}



		/// <summary>
		/// このフラグを見て大アルカナ戦への突入を判定する。
		/// フラグは情報を受けるたびに初期化され
		/// 初回以降はバナーをクリック出来る状態
		/// </summary>
		public void SetOpenedMajorInfo(bool flag)
		{
			// The old value is read first so the reset timer is scheduled only on a false-to-true
			// change. Setting true while the flag is already true schedules nothing.
			bool old_opened_major_info = GameSystem.user.user_info.opend_major_info;
			GameSystem.user.user_info.opend_major_info = flag;

			//流しのフラグオンなら半時間後に下げる
			if(!old_opened_major_info)
			{
				if(flag)
				{
					// Invoke takes seconds and finds the method by name, so reset_flag runs 1800 s
					// later. Renaming that method stops the timer from firing.
					Invoke("reset_flag",1800);
				}
			}
		}
		/// <summary>
		/// Opend_major_infomationをfalseにする
		/// </summary>
		public void reset_flag()
		{
			// Passing false never schedules another timer, because only a false-to-true change
			// does.
			SetOpenedMajorInfo(false);
		}

		/// <summary>
		/// ジェットアラートを見せるかどうか
		/// </summary>
		public bool CheckAlert(bool check_flag = true)
		{
			//リソースアップデートがあるか？をfalseにしておく。
			//倒せばチュートリアルを見れるから。
			is_resourceUpdate_ = false;

			//すぐに戦闘画面へと移行するか？をfalseにしておく。
			go_battle_ = false;

			//フラグがたってたら何もしない
			if(check_flag && GameSystem.user.user_info.opend_major_info == true)
			{
				// With check_flag false the opened flag is ignored, so a caller can check for the
				// boss even after the alert was declined.
				return false;
			}
			//HPとその情報がサーバー情報ならつくる。HP付近の事情はサーバー参照
			else if(GameSystem.user.user_info.bigArcanaHp > 0 && GameSystem.user.user_info.bigArcanaFound)
			{
				//BGMを変更してみる
				old_bgmName = CRI.AtomAudioPlayer.bgm_name;
				// The current track name is saved before switching so that CloseWindow(true) can
				// restore it.
				CRI.AtomAudioPlayer.PlayBGM("BGM_BATTLE_ENEMY_VIEW",true);
				return true;
			}
			else
			{
				//ヌルにしておく
				old_bgmName = null;
				// Clearing the saved name here means a later CloseWindow(true) restores nothing
				// when no boss alert applied.
				return false;
			}
		}

		/// <summary>
		/// ウインドウ開閉
		/// </summary>
		public void OpenWindow(System.Action in_close_action)
		{
			
			// This pushes a button-input layer that CloseWindow pops only after its slide-out
			// finishes, so each OpenWindow pairs with one CloseWindow.
			GameSystem.button_controller.NextLayer();

			// CloseWindow invokes this on every close, so it needs a non-null action.
			close_action_ = in_close_action;

			//スクロールビューを消す(復旧用にリストに保存)
			scroll_view_list = UnityEngine.Object.FindObjectsOfType<UIDragScrollView>().Where(p=>p.enabled == true).ToList();
			// Only scroll views that are enabled at this moment are captured, so CloseWindow
			// re-enables exactly those and leaves views that were already off untouched.
			foreach(UIDragScrollView scroll_view in scroll_view_list)
			{
				scroll_view.enabled = false;
			}


			string e = GameTextBank.GameTextList.GetTable(TextBankSceneName_,"MYROOM_JACK_TEXT_03").text;
			chara_window_.SetMsg(e);

			jack_pop_.SetActive(true);
			no_button_	.gameObject.SetActive(true);
			go_button_	.gameObject.SetActive(true);
			banner_button_.gameObject.SetActive(true);
			ok_button_	.gameObject.SetActive(false);

			no_button_	.ResetLayer();
			go_button_	.ResetLayer();
			banner_button_.ResetLayer();
			ok_button_	.ResetLayer();

			//戻るボタンならバクラク
			android_back_key_.SetSendMessageObject(no_button_.gameObject,"OnClick");

			// With sort_order 3, the character window and banner draw at 4. The black backdrop
			// goes one below the window, clamped to 0..1000, which gives 3, and the effect goes
			// one above the window, at 5.
			panel_.sortingOrder = sort_order;
			chara_window_.panel.sortingOrder = panel_.sortingOrder + 1;
			banner_panel_.sortingOrder = panel_.sortingOrder+1;

			//背景
			GameSystem.fade_controller.BackOn(Academy.UI.FadeController.BackType.kBlack,0,0,0.7f,Mathf.Clamp(chara_window_.panel.sortingOrder-1,0,1000));

			//1つのキャラウインドウ(中)
			chara_window_.gameObject.SetActive(true);

			alert_eff_.transform.GetComponent<Academy.Common.EffectDepthSet>().ReSetSortingOrder(chara_window_.panel.sortingOrder+1);

			// The banner loads alongside the slide-in. LoadTutorialBanner returns at once if a
			// texture is already set, so reopening the window does not reload it.
			StartCoroutine(LoadTutorialBanner());

			{
				// Jack and the banner slide from their lowered from positions, set in OnEnable, to
				// their placed positions after a 0.2 s delay. The tweens share one 0.15 s
				// duration.
				float duration = 0.15f;

				jack_pop_tween_position_.delay = 0.2f;
				jack_pop_tween_position_.duration = duration;
				jack_pop_tween_position_.PlayForward();
				jack_pop_tween_position_.enabled = true;

				banner_tween_position_.delay = 0.2f;
				banner_tween_position_.duration = duration;
				banner_tween_position_.PlayForward();
				banner_tween_position_.enabled = true;

				// Point 1 is the origin and point 0 is (640,0,0). The character window moves to
				// the origin first, and only then do its fade, scale and position tweens play and
				// the effect appear.
				jackman_animation_.StartAnimation(1,()=>
				                                  {
					chara_window_.window_alpha.duration = duration;
					chara_window_.window_scale.duration = duration;
					chara_window_.window_position.duration = duration;
					
					chara_window_.window_alpha.PlayForward();
					chara_window_.window_scale.PlayForward();
					chara_window_.window_position.PlayForward();
					
					chara_window_.window_alpha.enabled = true;
					chara_window_.window_scale.enabled = true;
					chara_window_.window_position.enabled = true;
					alert_eff_.SetActive(true);
				});

			}

		}
		
		//勝負に使うステージクラスをシーンから呼び出す。
		private IEnumerator Battle()
		{
			//いz久の戻り先を作成
			GameSystem.button_controller.NextLayer();
			
			// -1 means no choice yet, and the stage callbacks set 0, 1 or 2. It is reset here so a
			// choice from an earlier run cannot skip the polling loop below.
			user_chioce = -1;
			stage.gameObject.SetActive( true );
			//ユーザー情報通信を昔っから使っているから置いておこう。
			{
				// Only battle_myroomInfo's success callback clears wait. On failure that coroutine
				// retries through its error popup, so this loop keeps yielding until a retry
				// succeeds.
				bool wait = true;
				yield return StartCoroutine( battle_myroomInfo(()=>{wait = false;}) );
				do{yield return 0;}while(wait);
			}
			
			//例のクラスから抜粋したりや。
			yield return StartCoroutine(battle_loadStageData());
			
			//タイトルに飛ばされる認証
			if( isReturnTitle(stage.getErrorCode()) )
			{
				//リソースアップデートのフラグを立てる
				is_resourceUpdate_ = true;
				
				// A title-return error closes the window without restoring BGM. After the
				// slide-out it redraws the backdrop at sort_order and pushes one more button
				// layer.
				CloseWindow(false,()=>
				{
					GameSystem.fade_controller.BackOn(UI.FadeController.BackType.kBlack,0,0,0.7f,Mathf.Clamp(sort_order,0,1000));
					//チュートリアルが開いているので、レイヤーを先送りしておく。
					GameSystem.button_controller.NextLayer();
					
				}
				);
				
				yield break;
			}
			
			// The backdrop moves above the character window (5 with the default order) while the
			// stage choice UI is shown.
			GameSystem.fade_controller.BackOn(UI.FadeController.BackType.kBlack,0,0,0.7f,Mathf.Clamp(chara_window_.panel.sortingOrder+1,0,1000));
			
			// Each of the three callbacks only records a choice in user_chioce. The polling loop
			// below turns that choice into action.
			yield return StartCoroutine(stage.viewPpRightCancelAndPpbarRightUI(0,
			                                                                   new ArcanaBattle.BattleStage.StageCallback(battle_usePP),
			                                                                   new ArcanaBattle.BattleStage.StageCallback(battle_useRight),
			                                                                   new ArcanaBattle.BattleStage.StageCallback(battle_cancel),
			                                                                   "Major"
			                                                                   )
			            );
			
			do
			{
				yield return 0;
			}
			while(-1 == user_chioce);
			// The 0.2 s pause comes before the stage is hidden and its button layer is popped.
			yield return new WaitForSeconds(0.2f);
			
			stage.gameObject.SetActive( false );
			GameSystem.button_controller.BackLayer();
			// Choices 0 and 1 are passed on as flag, which battle_battle uses as the ticket value
			// for LoadEnemyData. Choice 2 runs the parameterless battle_cancel coroutine, not the
			// int callback of the same name.
			if(0 == user_chioce ||
			   1 == user_chioce)
			{
				yield return StartCoroutine(battle_reBattle(user_chioce));
			}
			else
			{
				yield return StartCoroutine(battle_cancel());
			}
			yield return 0;
			
		}

		/// <summary>
		/// This posts a user-info request and derives an error code: data.code on a response,
		/// error_data.code on failure, and -1 when neither exists. on_end runs only when the code
		/// is 0. Otherwise the error popup's callback restarts this coroutine with the same on_end,
		/// so anyone waiting on on_end waits through every retry.
		/// </summary>
		private IEnumerator battle_myroomInfo(System.Action on_end)
		{
			GameSystem.scene_manager.ActiveLoadingIcon(true);
			
			API.UserInfoAPI my_api = new API.UserInfoAPI(this);
			
			int error_code = 0;
			yield return StartCoroutine(my_api.RequestToPost());
			if( my_api == null )
			{
				error_code = -1;
			}
			else if(my_api.data != null)
			{
				error_code = my_api.data.code;
			}
			else if (my_api.error_data != null)
			{
				error_code = my_api.error_data.code;
			}
			else
			{
				error_code = -1;
			}
			
			GameSystem.scene_manager.ActiveLoadingIcon(false);
			
			if(error_code == 0)
			{
				on_end();
			}
			else
			{
				//タイトルに飛ばされる認証
				if( isReturnTitle(error_code) )
				{
					//リソースアップデートのフラグを立てる
					is_resourceUpdate_ = true;
					
					CloseWindow(false,()=>
					            {
						GameSystem.fade_controller.BackOn(UI.FadeController.BackType.kBlack,0,0,0.7f,Mathf.Clamp(sort_order,0,1000));
						//チュートリアルが開いているので、レイヤーを先送りしておく。
						GameSystem.button_controller.NextLayer();
						
					}
					);
				}
				
				UI.ButtonTemplate.DelegateFlag ppb = (in_error_code)=>
				{
					StartCoroutine(battle_myroomInfo(on_end));
				};
				
				API.ErrorCodeList.ErrorCodePopup(error_code,550,null,ppb);
			}
		}
		
		/// <summary>
		/// This loads stage data with ticket 0 and no escape, then polls each frame until the stage
		/// list exists. A title-return error ends the wait early so that Battle can handle it.
		/// </summary>
		private IEnumerator battle_loadStageData()
		{
			GameSystem.scene_manager.ActiveLoadingIcon(true);
			
			int useTicket = 0;
			bool escapeBigArcana = false;
			yield return StartCoroutine(stage.loadStageData(useTicket,escapeBigArcana));
			while(null == stage.getList())
			{
				if( isReturnTitle( stage.getErrorCode() ) )
				{
					yield break;
				}
				yield return 0;
			}
			GameSystem.scene_manager.ActiveLoadingIcon(false);
		}
		
		/// <summary>
		/// These three stage callbacks ignore their argument and record 0 for PP, 1 for right and 2
		/// for cancel. Battle polls user_chioce for these values.
		/// </summary>
		private void battle_usePP(int flag)
		{
			user_chioce = 0;
		}
		private void battle_useRight(int flag)
		{
			user_chioce = 1;
		}
		private void battle_cancel(int flag)
		{
			user_chioce = 2;
		}
		
		/// <summary>
		/// This requests enemy data with flag as the ticket value, under a blocking button layer,
		/// then branches on arcana_manager.error_code. The PP-shortage code opens a recovery popup
		/// whose yes retries through battle_reBattle, and 20139 shows a message. Code 0 enters the
		/// battle scene, and any other code shows an error popup that also retries.
		/// </summary>
		private IEnumerator battle_battle(int flag)
		{
			//いz久の戻り先を作成
			GameSystem.button_controller.NextLayer();

			GameSystem.scene_manager.ActiveLoadingIcon(true);
			
			int stage_id  = -1;
			int stage_cnt = -1;
			
			//セットした情報をつめてデータをロード ターゲットを大アルカナにしておく。
			int useTicket = flag;
			
			yield return StartCoroutine(GameSystem.arcana_manager.LoadEnemyData(true,-1,-1,-1,true,true,stage_id,stage_cnt,useTicket,0));
			
			GameSystem.scene_manager.ActiveLoadingIcon(false);
			
			//いz久終わりで解除
			GameSystem.button_controller.BackLayer();

			int err = GameSystem.arcana_manager.error_code;
			//30014	PP不足で回復が必要な場合
			if( err == 30014 )
			{
				// yes reruns the full refresh-and-load sequence with the same ticket value, while
				// no only redraws the backdrop below the character window.
				BigArcana_ppError(()=>
				{
					StartCoroutine(battle_reBattle(flag));
				}
				,
				()=>
				{
					GameSystem.fade_controller.BackOn(UI.FadeController.BackType.kBlack,0,0,0.7f,Mathf.Clamp(chara_window_.panel.sortingOrder-1,0,1000));
				}
				);
			}
			//20139	ダメージ受ける挑戦だけど回復魔法を０での使用時
			else if( err == 20139 )
			{
				BigArcana_rightError(()=>
				                     {
					GameSystem.fade_controller.BackOn(UI.FadeController.BackType.kBlack,0,0,0.7f,Mathf.Clamp(chara_window_.panel.sortingOrder-1,0,1000));
				}
				);

			}
			else if( err == 0 )
			{
				//戦闘フラグが立っているので、勝負開始が待っている
				go_battle_ = true;
				//戦闘画面へ移行するまで。
				CloseWindow (false);

				// go_battle_ is set before CloseWindow, so is_goBattle already reads true when the
				// close callback runs. The quest and stage info written next are fixed at stage 1
				// of 1.
				Academy.GameData.BattleQuestInfo qinfo = new Academy.GameData.BattleQuestInfo();
				qinfo.stage_id = 1;
				qinfo.cnt_max = 1;
				qinfo.cnt_now = 1;
				AppGameData.temporary.arcana_battle_container.battle_environment.quest_info = qinfo;
				
				API.BattleStageInfo info = new API.BattleStageInfo();
				info.stage_id = 1;
				info.stage_num = 1;
				
				AppGameData.temporary.battle_selectStageInfo = info;
				// When reached through Battle, user_chioce here equals flag (0 or 1), because
				// Battle passed it in.
				AppGameData.temporary.battle_useTicket = user_chioce;
				// The same return point is written both to the temporary data and to the battle
				// environment.
				AppGameData.temporary.battle_returnPoint = 9;
				AppGameData.temporary.arcana_battle_container.battle_environment.return_point = 9;

				// The launcher is set up before the scene change is requested.
				GameSystem.launcher.Setup();
				GameSystem.scene_manager.NextScene(
					12,
					true,
					true,
					null
				);


			}
			//エラー表示
			else if( err != 0 )
			{
				// -2 is reported as -1 both for the title check and for the popup.
				if( err == -2 )
				{
					err = -1;
				}

				//タイトルに飛ばされる認証
				if( isReturnTitle(err) )
				{
					//リソースアップデートのフラグを立てる
					is_resourceUpdate_ = true;

					CloseWindow(false,()=>
					{
						GameSystem.fade_controller.BackOn(UI.FadeController.BackType.kBlack,0,0,0.7f,Mathf.Clamp(sort_order,0,1000));
						//チュートリアルが開いているので、レイヤーを先送りしておく。
						GameSystem.button_controller.NextLayer();
					}
					);
				}

				// The popup callback retries with the same ticket value. For a title-return error,
				// the window has already started closing above.
				API.ErrorCodeList.ErrorCodePopup( err,500,null,(in_flag)=>
				                                  {
					StartCoroutine(battle_reBattle(flag));
				}
				);
			}
			yield return 0;
			
		}
		
		/// <summary>
		/// Cancel only redraws the backdrop one below the character window, and the alert window
		/// stays open.
		/// </summary>
		private IEnumerator battle_cancel()
		{
			GameSystem.fade_controller.BackOn(UI.FadeController.BackType.kBlack,0,0,0.7f,Mathf.Clamp(chara_window_.panel.sortingOrder-1,0,1000));
			yield return 0;
		}
		
		/// <summary>
		/// Both callbacks ignore their flag and forward to yes or no. The backdrop is raised above
		/// the character window at once, to 5 with the default order, before either runs.
		/// </summary>
		private void BigArcana_ppError(System.Action yes,System.Action no)
		{
			GameSystem.header.PpRecoverPopupStart(Academy.Header.Header.PpPopupType.ShortagePp,
			                                      (flag)=>
			                                      {
				yes();
			},
			(flag)=>
			{
				no();
			}
			);
			

			GameSystem.fade_controller.BackOn(UI.FadeController.BackType.kBlack,0,0,0.7f,Mathf.Clamp(chara_window_.panel.sortingOrder+1,0,1000));

		}

		/// <summary>
		/// This shows the text-bank message in a popup and runs yes from the popup's callback.
		/// </summary>
		private void BigArcana_rightError(System.Action yes)
		{
			string text = GameTextBank.GameTextList.GetTable(TextBankSceneName_,"MYROOM_BATTLE_TEXT_05").text;



			GameSystem.popup_manager.SetPopup(0,new Vector2(600,350),true,false,text,
			                                  (flag)=>
			                                  {
				yes();
			});
		}

		/// <summary>
		/// This delegates to ErrorCodeList, and every branch above that flags a resource update
		/// uses this same check.
		/// </summary>
		private bool isReturnTitle(int error_code)
		{
			return API.ErrorCodeList.IsTitleBackError(error_code);
		}

		//挑戦取り消しで同一ステージに挑む（StageSelect）
		private IEnumerator battle_reBattle(int flag)
		{
			// This is the entry point both for a new fight and for each retry. It refreshes user
			// info under a blocking layer, waiting through retries, and then checks whether the
			// boss is still visible. If it is not, an outside message closes the window with the
			// BGM restored. Otherwise the same flag goes on to battle_battle.
			GameSystem.scene_manager.ActiveLoadingIcon(true);
			//なんらかの操作を許可してはならない
			GameSystem.button_controller.NextLayer();
			
			{
				bool wait = true;
				yield return StartCoroutine( battle_myroomInfo(()=>{wait = false;}) );
				do{yield return 0;}while(wait);
			}
			
			//なんらかの操作を許可とミスにしてはならない。
			//なんらかの操作を許可とミスにしてはならない。
			GameSystem.button_controller.BackLayer();
			GameSystem.scene_manager.ActiveLoadingIcon(false);
			
			//大アルカナが見えているかを確認する
			if(!is_bigarcanaView)
			{
				//得られるとずっと表示される6/6ル
				//言葉変更。2016/06/03
				string log = GameTextBank.GameTextList.GetTable(TextBankSceneName_,"MAJOR_OUTSIDE").text;

				GameSystem.fade_controller.BackOn(UI.FadeController.BackType.kBlack,0,1000,0.7f,5);
				
				GameSystem.popup_manager.SetPopup(0,new Vector2(600,350),true,false,log,
				                                  null,null,null,
				                                  true,400,
				                                  (flag2)=>
				                                  {
					GameSystem.fade_controller.BackOff(UI.FadeController.BackType.kBlack);
					// Marking the alert as opened starts the 1800 s reset timer if the flag was
					// off, so CheckAlert skips the alert until then.
					GameSystem.instance.major_arcana_arert.SetOpenedMajorInfo(true);
					CloseWindow(true);
				});
				yield break;
			}
			
			yield return StartCoroutine(battle_battle(flag));

		}

		/// <summary>
		/// 次の通信があるから
		/// ここではする
		/// </summary>
		public void CloseWindow(bool is_oldBgmPlay,System.Action end = null)
		{
			// This reverses every open tween immediately, detaches the back key and can restore
			// the saved BGM. The rest of the cleanup waits until jackman_animation_ has moved the
			// window back to point 0.
			Debug.Log("CloseWindow");
			
			//ディレイを解除
			jack_pop_tween_position_.delay = 0;
			// With the delays at 0 the slide-out starts at once. OpenWindow sets them back to 0.2
			// s.
			banner_tween_position_.delay = 0;

			chara_window_.window_alpha.PlayReverse();
			chara_window_.window_scale.PlayReverse();
			chara_window_.window_position.PlayReverse();


			jack_pop_tween_position_.PlayReverse();
			banner_tween_position_.PlayReverse();



			// enabled is set after PlayReverse so that tweens which finished and disabled
			// themselves update again.
			chara_window_.window_alpha.enabled = true;
			chara_window_.window_scale.enabled = true;
			chara_window_.window_position.enabled = true;

			jack_pop_tween_position_.enabled = true;
			banner_tween_position_.enabled = true;
			
			//戻るボタンならバクラク
			android_back_key_.SetSendMessageObject(null,"OnClick");
			
			//BGMを前に戻す
			if(is_oldBgmPlay && null != old_bgmName && !old_bgmName.Equals(CRI.AtomAudioPlayer.bgm_name))
			{
				// The saved track is restored only when asked, when CheckAlert saved one, and when
				// it differs from what is playing. CloseWindow(false) after a battle start
				// therefore keeps the battle-view BGM.
				CRI.AtomAudioPlayer.PlayBGM(old_bgmName,true);
			}
			// The effect, window, backdrop, button layer and scroll views all stay as they are
			// until this callback runs at the end of the move back.
			jackman_animation_.StartAnimation(0,()=>
			                                  {
				alert_eff_.SetActive(false);
				chara_window_.gameObject.SetActive(false);
				GameSystem.fade_controller.BackOff(UI.FadeController.BackType.kBlack);
				
				//1つ、戻っていく
				GameSystem.button_controller.BackLayer();

				// The action stored by OpenWindow runs before the scroll views come back. end runs
				// last, after jack is hidden.
				close_action_();

				//スクロールビューを往き(リストに保存)
				foreach(UIDragScrollView scroll_view in scroll_view_list)
				{
					scroll_view.enabled = true;
				}
				//リストをクリア
				scroll_view_list.Clear();

				jack_pop_.SetActive(false);
				
				if(null != end)
				{
					end();
				}
			}
			                                  );

		}

		/// <summary>
		/// OpenWindow sets this and CloseWindow's animation callback invokes it.
		/// </summary>
		private System.Action close_action_ = null;

		/// <summary>
		/// The object persists across scene loads, so the window and effect are created and
		/// destroyed only by OnEnable and OnDisable.
		/// </summary>
		void Awake()
		{
			//シーンを抜けても生き残る
			DontDestroyOnLoad(this);
		}

		/// <summary>
		/// This returns everything to the hidden state: jack and the banner at y -1136 with their
		/// tweens' from x, the buttons hidden, the back key detached, the backdrop off, the window
		/// at (640,0,0), and the effect and stage inactive. The null checks let it run before
		/// OnEnable has created the tweens, window and effect.
		/// </summary>
		public void init()
        {
            jack_pop_.SetActive(false);
			if(jack_pop_tween_position_!= null)
			{
				jack_pop_.transform.localPosition = new Vector3(jack_pop_tween_position_.from.x,-1136,0);
			}
			if(banner_tween_position_ != null)
			{
				banner_panel_.transform.localPosition = new Vector3(banner_tween_position_.from.x,-1136,0);
			}

            no_button_		.gameObject.SetActive(false);
            go_button_		.gameObject.SetActive(false);
            banner_button_	.gameObject.SetActive(false);
            ok_button_		.gameObject.SetActive(false);
			
			//戻る無効
			android_back_key_.SetSendMessageObject(null,"OnClick");
			
			//背景
			GameSystem.fade_controller.BackOff(UI.FadeController.BackType.kBlack);
			
			if (chara_window_ != null)
			{
				chara_window_.gameObject.SetActive(false);

				//1つのキャラウインドウ(中)
				chara_window_.transform.localPosition = new Vector3(640,0,0);
			}
			
			if (alert_eff_ != null)
			{
				alert_eff_.SetActive(false);
			}
			
			//勝負ステージを常時非アクティブにしておく。
			if(stage != null)
			{
				stage.gameObject.SetActive(false);
			}
		}



		/// <summary>
		/// ヘッダーがアトラスを持っているのでUIPanelの子供を入れる
		/// スプライトのActiveはUIPanelがやる
		/// </summary>
		public void SetAtlasFromName()
		{
			// Each header sprite reloads its atlas by name, and an empty list does nothing.
			for(int i=0;i<header_sprite_list_.Count;i++)
			{
				header_sprite_list_[i].SetAtlasFromName();
			}
		}

		void OnEnable()
		{
			// Each enable creates a new character window and effect, which OnDisable destroys. The
			// tween references fetched here are what OpenWindow, CloseWindow and init rely on.
			panel_ = GetComponent<UIPanel>();
			jack_pop_tween_position_ = jack_pop_.GetComponent<TweenPosition>();
			banner_tween_position_ = banner_panel_.GetComponent<TweenPosition>();

			
			chara_window_ = CreateObject<CharaWindow>(chara_window_prefab_);
			//バナー分置いておいた
			alert_eff_ = GameObject.Instantiate(alert_eff_prefaf_) as GameObject;
			alert_eff_.SetActive(false);
			alert_eff_.transform.parent = this.transform;

			// The window panel draws one depth above this panel.
			chara_window_.panel.depth = panel_.depth + 1;

			chara_window_.default_window_size = new Vector2(385,140);

			//1つのキャラウインドウ(中)
			chara_window_.transform.localPosition = new Vector3(640,0,0);
			
			// Point 0 matches the window's starting local position and point 1 is the origin.
			// OpenWindow animates to point 1 and CloseWindow back to point 0.
			jackman_animation_ = chara_window_.GetComponent<Academy.Common.MoveCurveAnimation>();
			jackman_animation_.SetPoint(0,new Vector3(640,0,0));
			jackman_animation_.SetPoint(1,Vector3.zero);
			jackman_animation_.enabled = true;

			{

				// The placed position becomes the tween target. The same position with y -1136
				// becomes both the tween start and the current position, so each object begins
				// lowered and slides up to where it was placed. The banner block below does the
				// same.
				Vector3 pos = jack_pop_.transform.localPosition;
				jack_pop_tween_position_.to = pos;
				pos.y = -1136;
				jack_pop_.transform.localPosition = pos;
				jack_pop_tween_position_.from = pos;
			}
			{
				Vector3 pos = banner_panel_.transform.localPosition;
				banner_tween_position_.to = pos;
				pos.y = -1136;
				banner_panel_.transform.localPosition = pos;
				banner_tween_position_.from = pos;
			}

			//他のボタンで操作したくないだろ
			//誘惑できちゃダメでしょ

			no_button_.SetDelegate((p)=>
			                       {
				// Declining marks the alert as opened, which starts the reset timer, and closes
				// the window without restoring BGM.
				GameSystem.instance.major_arcana_arert.SetOpenedMajorInfo(true);
				CloseWindow(false);
			}
			);
			
			go_button_.SetDelegate((p)=>
			                       {
				StartCoroutine( Battle() );
			}
			);

			banner_button_.SetDelegate(OpenTutorialWebview);

			ok_button_.SetDelegate((p)=>
			                       {
				// ok closes the window and restores the BGM that CheckAlert saved.
				CloseWindow(true);
			}
			);
			
			//勝負窓用の戻るキー
			android_back_key_.SetSendMessageObject(null,"OnClick");
		}

		/// <summary>
		/// This destroys the window and effect made in OnEnable and sets both fields to null, so
		/// init's null checks skip them while the component is disabled.
		/// </summary>
		void OnDisable()
		{
			if (alert_eff_ != null)
			{
				GameObject.Destroy (alert_eff_);
				alert_eff_ = null;
			}
			if(chara_window_!= null)
			{
				GameObject.Destroy(chara_window_.gameObject);
				chara_window_ = null;
			}
			if(no_button_ != null)
			{
				no_button_.DelegateClear();
			}
			if(go_button_ != null)
			{
				go_button_.DelegateClear();
			}
			if(ok_button_ != null)
			{
				ok_button_.DelegateClear();
			}
			jackman_animation_ = null;
		}
		

		

		/// <summary>
		/// If a texture is already set, this returns at once. Otherwise it loads the file through
		/// the binder only when the file is not cached, then builds a texture from the cached
		/// bytes. If no entry exists after the load, the banner stays empty.
		/// </summary>
		private IEnumerator LoadTutorialBanner()
		{
			string file_name = "battlebefore_banner_major_01.png";

			if(banner_.mainTexture != null)
			{
				yield break;
			}

			//ファイルを持っていたらロードしない
			if(!GameSystem.binder.load_files.ContainsKey(file_name))
			{
				yield return StartCoroutine(GameSystem.binder.LoadFile(this,file_name));
			}
			
			if(GameSystem.binder.load_files.ContainsKey(file_name))
			{
				// LoadImage resizes the 1x1 texture to the image's own size, and MakePixelPerfect
				// then sizes the widget to match.
				var texture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
				texture.LoadImage(GameSystem.binder.load_files[file_name]);
				banner_.mainTexture = texture;
				banner_.MakePixelPerfect();
			}
		}

		/// <summary>
		/// This pushes a button layer, then either hands the URL to the external browser and pops
		/// the layer at once, or opens an in-app web view whose close callback pops it. Both paths
		/// redraw the backdrop at sort_order.
		/// </summary>
		private void OpenTutorialWebview(int flag)
		{
			GameSystem.button_controller.NextLayer();

			URL url_data = URLList.GetUrl("MajorTutorial");
			if(url_data.GetViewType() == URL.ViewType.Browser)
			{
				Application.OpenURL(url_data.GetURL());
				//レイヤーを減らしてフェードを戻す。
				GameSystem.button_controller.BackLayer();
				GameSystem.fade_controller.BackOn(
					UI.FadeController.BackType.kBlack,
					0,
					0,
					0.7f,
					Mathf.Clamp(sort_order, 0, 1000));
				
			}
			else
			{
				GameSystem.CreateOpenWebView(
					url_data.GetURL(),
					true,
					//閉じる時に許可を戻す
					()=>
					{
						GameSystem.button_controller.BackLayer();
						GameSystem.fade_controller.BackOn(
							UI.FadeController.BackType.kBlack,
							0,
							0,
							0.7f,
							Mathf.Clamp(sort_order, 0, 1000));

						GameSystem.DeleteWebView();
					});
				
			}
		
		}
	}
}

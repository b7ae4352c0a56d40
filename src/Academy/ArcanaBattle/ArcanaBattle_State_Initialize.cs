/*
 * Runs the entry state of the arcana battle scene. OnStateEnter prepares the controller and
 * chooses the opening BGM from battle mode, resume state and enemy id. It then starts the Loading
 * coroutine, which keeps running over many frames after entry. Loading frees textures and loads
 * the hand and tarot atlases; while resume_state is 1 or lower it also waits for the reserve API
 * and the arcana data. It then chooses and plays the background and effect movies and, for major
 * arcana, an entrance with tap-to-skip. The skip delegates set major_skip, movie_speed and
 * is_fast_skip, which Loading reads while it waits; Loading normally finishes by setting NextState
 * or Entry on the animator.
 */
using UnityEngine;
using System;
using System.Collections;
using System.IO;

using Academy.Common;
using Academy.GameData;
using Academy.Arcana;
using CRI;

namespace Academy.ArcanaBattle
{
	public class ArcanaBattle_State_Initialize : StateMachine.SceneStateMachine<ArcanaBattleController>
	{
		/// <summary>
		/// Set by both skip delegates. Loading reads it to choose a white flash instead of a black
		/// fade, to apply movie_speed to the major movies, and to stop the production meter from
		/// starting.
		/// </summary>
		bool	major_skip	= false;
		/// <summary>
		/// Cached at the start of Loading so that PushSkip2, which runs from a button callback, can
		/// set animator parameters.
		/// </summary>
		Animator	_animator = null;
		/// <summary>
		/// Animator on the first child of the discovery or invasion text effect. Loading polls its
		/// normalizedTime, and PushSkip jumps it to 0.75.
		/// </summary>
		Animator	anim = null;
		/// <summary>
		/// Last sampled state of anim. Both Loading's wait loops and PushSkip write it.
		/// </summary>
		AnimatorStateInfo	stateInfo;
		/// <summary>
		/// True when the opening BGM switch is skipped for a mid-quest battle or a grimoire zako
		/// battle. In the minor branch it also suppresses the fade-in.
		/// </summary>
		bool	is_questbattle_skip	= false;

		/// <summary>
		/// After the first entrance wait loop, a normalizedTime at or below this value means the
		/// animation is played on to 1.0. Example: a tap at 0.3 makes PushSkip jump the animation
		/// to 0.75 and set is_fast_skip, so the first loop exits; 0.75 is at most 0.8, so the
		/// second loop runs until 1.0.
		/// </summary>
		const	float	skipNoramlizedTime	= 0.8f;
		/// <summary>
		/// Stays at 1.0 until a skip delegate or production_meter.isSkipReserve sets it to 5.0. It
		/// is only passed to the major start and wait movies.
		/// </summary>
		float	movie_speed	= 1.0f;

		/// <summary>
		/// Does the synchronous setup, then hands the asynchronous loading to Loading. This method
		/// returns before any asset or network loading has finished.
		/// </summary>
		public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			base.OnStateEnter(animator, stateInfo, layerIndex);

			// The loading icon stays on until Loading turns it off once effect loading has
			// finished.
			GameSystem.scene_manager.ActiveLoadingIcon(true);

			// シートを取り込みます。
			JsonControl.Init();

			GameSystem.launcher.LauncherActive(false);
			
			// プレイヤーのキャラクターコントローラコンポーネントを検索し、キャッシュします
			controller_ = animator.GetComponent<ArcanaBattleController>();
			controller_.Initialize();
			
			// Clears a one-shot print request for the arcana select screen, then resets the flag
			// so it is not cleared again on the next entry.
			if (AppGameData.temporary.print_arcana_select_)
			{
				controller_.player_command.PrintClearFlag(PlayerCommand.PrintID.ArcanaSelect);
				AppGameData.temporary.print_arcana_select_	= false;
			}

			ArcanaBattleContainer ABC = AppGameData.temporary.arcana_battle_container;

			// Reset on every entry so that a value from an earlier pass through this state does
			// not carry over.
			is_questbattle_skip	= false;

			//バトル情報

			//討伐
			if (ABC.battle_environment.battle_mode == 1) {
				BattleQuestInfo quest_info = ABC.battle_environment.quest_info;

				//クエストの途中ならムービー飛ばし
				if (quest_info.cnt_now < quest_info.cnt_max) {
					is_questbattle_skip	= true;
				}
			}

			//グリモワール
			if (ABC.battle_environment.battle_mode == 2) {
				//お嬢が召喚するのはザコバトルのみなのでムービーとばし
				if (ABC.battle_environment.GRIMOIRE_isZakoBattle()) {
					is_questbattle_skip	= true;
				}
			}

			//レジューム時はムービー飛ばしなし
			if (ABC.resume_state >= 1) {
				is_questbattle_skip	= false;
			}

			if (is_questbattle_skip == false) {
				// The BGM is switched only on a fresh or early resume, and in quest mode only for
				// zako battles.
				if (ABC.resume_state <= 1) {
					if (ABC.battle_environment.battle_mode != 1 || ABC.battle_environment.QUEST_isZakoBattle() == true) {
						AtomAudioPlayer.StopBGM();

						controller_.StopBGM(1000);

						int arcana_id = controller_.enemy_arcana.arcana.id;
						// These enemy ids, and any id IsCanonBattle accepts, get the TANPORA view
						// BGM instead of the enemy view BGM, except during tarot selection.
						if ( (arcana_id >= 615 && arcana_id <= 618) || arcana_id == 671 || arcana_id == 672 || arcana_id == 673 || arcana_id == 674 || arcana_id == 676 || arcana_id == 677 || arcana_id == 679 || GameSystem.arcana_manager.IsCanonBattle(arcana_id) == true)
						{
							if (ABC.battle_environment.isTarotSelect() == false) {
								controller_.PlayBGM("BGM_BATTLE_TANPORA_VIEW",1000);
							}
						}
						else {
							// Battle type 4 with a boss appearance movie stays silent here.
							if(ABC.battle_environment.battle_type == 4 && ABC.battle_environment.is_BossAppeardMovie == true){
								// ボス出現ムービーがある場合はここでBGMを鳴らさない
							}else{
								if (ABC.battle_environment.isTarotBattle() == false && ABC.battle_environment.isTarotSelect() == false) {
									controller_.PlayBGM("BGM_BATTLE_ENEMY_VIEW",1000);
								}
							}
						}
					}
				}
			}

			// Loading runs on GameSystem.instance, so it keeps running across frames after this
			// callback returns.
			GameSystem.instance.StartCoroutine(Loading(animator));

			Application.targetFrameRate = 60;
		}
		
		/// <summary>
		/// ArcanaType is written on exit so the next transition can branch by battle type.
		/// PushSkip2 sets the same parameter early.
		/// </summary>
		public override void OnStateExit (Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			base.OnStateExit (animator, stateInfo, layerIndex);

			// バトルの種類によっての遷移先切り替えの為、パラメーターをここでセットする
			animator.SetInteger("ArcanaType", AppGameData.temporary.arcana_battle_container.battle_environment.battle_type);
		}

		void DownloadEnd()
		{
		}

		IEnumerator BindMovie(string file_name){
			yield return true;
		}
		
		//オブジェクト生成を行う。
		IEnumerator Loading(Animator animator)
		{
			// Loading runs as a chain of nested coroutines; each yield return StartCoroutine waits
			// for the inner routine to finish. Battle type 2 takes the major arcana path
			// throughout.
			_animator = animator;
			ArcanaBattleContainer ABC = AppGameData.temporary.arcana_battle_container;
			bool is_major = (ABC.battle_environment.battle_type == 2);

			if ( is_major == true ){
				// Removes a looping effect left in the scene by name, before the major entrance
				// plays.
				GameObject go = GameObject.Find("ef_answer_illuminate_loop");
				if ( go ){
					Destroy(go);
				}
			}

			GameSystem.atlas_controller.DestroyTexture(AtlasController.TextureType.DailyPrint);
			GameSystem.atlas_controller.DestroyTexture(AtlasController.TextureType.Divination);

			yield return true;
			
			// Runs one frame after the atlas textures are destroyed, so their assets can be
			// unloaded.
			Resources.UnloadUnusedAssets();

			//スタート手札を読み込む
			yield return GameSystem.instance.StartCoroutine(controller_.LoadStartAtlasTexture());
			
			if(ABC.resume_state <= 1){
				//タロットを読み込む
				yield return GameSystem.instance.StartCoroutine(controller_.LoadTarotArcanaTexture());
			}

			// A deep resume (resume_state 2 or more) covers the screen with a black back and skips
			// the reserve and arcana-data waits below.
			if(ABC.resume_state >= 2){
				//バトルという文字消す
				GameSystem.fade_controller.BackOn(Academy.UI.FadeController.BackType.kBlack,100,100,1f,100);

				//レジュームならムービー飛ばしなし
				is_questbattle_skip	= false;
			}

			float check_time = Time.realtimeSinceStartup;
			controller_.InitFileDownLoad();

			// Converts seconds to milliseconds for the log. Example: 0.01234 s is logged as
			// "0012.34 msec".
			check_time = (Time.realtimeSinceStartup-check_time)*1000;
			Debug.Log("* Time.InitFileDownLoad=" + check_time.ToString("0000.00") + " msec");

			//バトルレジュームでないならミッションを開始する
			if(ABC.resume_state <= 1){
				// The callback is empty; completion is detected by polling error_code in the loop
				// below.
				yield return GameSystem.instance.StartCoroutine(
					controller_.reserve_list.ReserveBattleApi( () => {
					} )
				);
				
				// Waits one frame per pass until error_code reaches 0. Error code 20112 clears
				// controller_ and ends the coroutine, so neither NextState nor Entry is set here.
				do{
					//強制ロビーだとバトル終わり
					if(controller.reserve_list.error_code == 20112){
						controller_	= null;
						yield break;
					}
					
					yield return true;
				}while(controller.reserve_list == null || controller.reserve_list.error_code != 0);
				
				//アルカナダウンロードを開始する。
				//討伐のときはデッキ選択のアルカナも合わせて取得
				if (ABC.battle_environment.battle_mode == 0) {
					//マイデッキ選択
					
					BattleArcanaSelect _select	= controller_.arcana_select;
					
					if (ABC.battle_environment.isTarotBattle() == true || ABC.battle_environment.isTarotSelect() == true) {
						_select	= controller_.tarot_select;
					}

					yield return GameSystem.instance.StartCoroutine(
						_select.LoadDeckSelect()
					);

				} else {
					
					BattleArcanaSelect _select	= controller_.arcana_select;
					
					if (ABC.battle_environment.isTarotBattle() == true || ABC.battle_environment.isTarotSelect() == true) {
						_select	= controller_.tarot_select;
					}
					
					//討伐
					if (ABC.battle_environment.battle_mode == 1) {
						//討伐のINFO表示を受け取ると、その後にすぐまた送ってくるといったことがしょっちゅう発生するので
						//第一回目、かつクエストメンバーを持っていない時のみ出す
						BattleQuestInfo info = ABC.battle_environment.quest_info;
						
						// Deck select is loaded only on the first battle of a quest that has no
						// quest members. Otherwise only the user arcana data is refreshed.
						bool is_first = (info.cnt_now == 1);
						bool no_quest_member = (ABC.battle_environment.quest_members.Count == 0);
						
						if (is_first == true && no_quest_member == true) {
							yield return GameSystem.instance.StartCoroutine(
								_select.LoadDeckSelect()
							);
						}
						//クエストメンバーを持っているなら、plusを含んだ情報を取得しておく
						else {
							yield return GameSystem.instance.StartCoroutine(
								_select.UpdateUserArcanaData()
							);
						}
					} else {
						//それ以外のバトルはマイデッキ選択でのアルカナ取得を送っているので、アルカナ取得を送る必要がない
						yield return GameSystem.instance.StartCoroutine(
							_select.UpdateUserArcanaData()
						);
						
					}
				}
				GameSystem.scene_manager.ActiveLoadingIcon(true);
				
				//バトル用アルカナデータを更新する
				BattleArcanaSelect update_select	= controller_.arcana_select;
				
				// The same selector choice as above, repeated so that the loop below polls the
				// selector that was actually loaded.
				if (ABC.battle_environment.isTarotBattle() == true || ABC.battle_environment.isTarotSelect() == true) {
					update_select	= controller_.tarot_select;
				}
				
				// The same polling rule as the reserve loop: 20112 ends the coroutine and 0
				// continues.
				do{
					//強制ロビーだとバトル終わり
					if(update_select.error_code == 20112){
						controller_	= null;
						yield break;
					}
					
					yield return true;
				}while(update_select == null || update_select.error_code != 0);
			}
			
			GC.Collect();
			
			yield return true;
			
			// For minor mode 0 battles, a shine id of 0 or 1 replaces the effect movie with the
			// gold or silver shine.
			int shine_id = controller_.getShiningId(controller_.enemy_arcana.arcana.id);
			
			// MovieCheck keeps the enemy's own movie name only if that file exists under
			// installTargetPath; otherwise it uses the default.
			if ( is_major == true ){
				//メジャーアルカナのムービーバインド
				ABC.battle_enemy.start_movie	= MovieCheck(ABC.battle_enemy.start_movie, "16_emergence.usme");
				ABC.battle_enemy.wait_movie		= MovieCheck(ABC.battle_enemy.wait_movie, "16_BG.usme");
				ABC.battle_enemy.effect_movie	= MovieCheck(ABC.battle_enemy.effect_movie, "16_attack.usme");
			}
			else {
				//マイナーアルカナのムービーバインド
				if (ABC.battle_environment.battle_mode == 1) {
					// Quest and grimoire battles ignore the enemy's movies and use fixed files
					// with no start movie.
					ABC.battle_enemy.start_movie	= "";
					ABC.battle_enemy.wait_movie		= "BG_court_all_B.usme";
					ABC.battle_enemy.effect_movie	= "BG_court_all_F.usme";
				}
				else if (ABC.battle_environment.battle_mode == 2) {
					ABC.battle_enemy.start_movie	= "";
					ABC.battle_enemy.wait_movie		= "BG_grimoire.usme";
					ABC.battle_enemy.effect_movie	= "leaf.usme";
				}else {
					ABC.battle_enemy.start_movie	= MovieCheck(ABC.battle_enemy.start_movie, "16_emergence.usme");
					ABC.battle_enemy.wait_movie		= MovieCheck(ABC.battle_enemy.wait_movie, "leaf_B.usme");
					ABC.battle_enemy.effect_movie	= MovieCheck(ABC.battle_enemy.effect_movie, "leaf.usme");
					
					// Applied after MovieCheck, so a shining enemy always gets the shine movie
					// even if its own effect file exists.
					if (shine_id == 0) {
						ABC.battle_enemy.effect_movie	= "shine_GOLD.usme";
					}
					else if (shine_id == 1){
						ABC.battle_enemy.effect_movie	= "shine_SILVER.usme";
					}
				}
			}
			
			if (is_major) {
				yield return GameSystem.instance.StartCoroutine(
					BindMovie(ABC.battle_enemy.start_movie)
				);
			}
			
			// Detaches the controller and resets its scale to 1 when it has a parent.
			if (controller_.transform.parent != null) {
				controller_.transform.SetParent(null);
				controller_.transform.localScale = Vector3.one;
			}
			
			//アニメーションの後に招来ムービーのロードを実施しているため、招来エフェクトでロードしなくてよい
			if (ABC.battle_environment.battle_type == 6)
			{
			}
			else
			{
				yield return GameSystem.instance.StartCoroutine(
					BindMovie(ABC.battle_enemy.wait_movie)
				);
			}
			
			yield return GameSystem.instance.StartCoroutine(
				BindMovie(ABC.battle_enemy.effect_movie)
			);
			
			// Times how long the effect manager's OpenLoad takes, in milliseconds.
			check_time = Time.realtimeSinceStartup;
			yield return GameSystem.instance.StartCoroutine(
				controller_.effect_manager.OpenLoad()
			);
			check_time = (Time.realtimeSinceStartup-check_time)*1000;
			Debug.Log("* Time.controller.effect_manager.OpenLoad=" + check_time.ToString("0000.00") + " msec");
			
			controller_.enemy_info.SetEnemyData();
			
			// OpenLoad has returned, but its loading flag is polled once per frame until it
			// clears.
			while(controller_.effect_manager.is_loading == true){
				yield return true;
			}
			
			GameSystem.scene_manager.ActiveLoadingIcon(false);
			
			// Event encounters count only for minor battles that are not deep resumes.
			bool event_encount	= false;
			if (ABC.resume_state < 2){
				if (is_major == false){
					event_encount = ABC.is_event_battle;
				}
			}
			
			bool	create_mutate_effect	= false;
			if (is_major == true){
				// For a mutated major arcana, waits for the mutate effect's creation callback,
				// then hides the effect until the start movie plays.
				bool	is_mutation = GameSystem.arcana_manager.IsMutationMajorArcana( ABC.battle_enemy.id );
				if( is_mutation == true ){
					// 変色の効果発生するか
					create_mutate_effect	= false;
					controller_.mutate_effect.Create(3002, ()=>{
						create_mutate_effect	= true;
					});
					while( create_mutate_effect == false ){
						yield return null;
					}
					controller_.mutate_effect.SetActive(false);
				}

				//メジャー時はでかいムービーを使う
				AtomAudioPlayer.StopBGM();

				// The screen is faded before the major BGM and start sound play.
				GameSystem.fade_controller.FadeOn();
				Transform effect = null;
				//BGM
				controller_.PlayBGM("BGM_BATTLE_ENEMY_VIEW",1000);
				AtomAudioPlayer.Play("BATTLE_MAJOR_START");
				
				//出現の演出
				if (ABC.battle_environment.discovery) {
					if (AppGameData.temporary.battle_friendMajorBattle == 1)
						effect = controller_.effect_manager.CreateSetDepht("ef_battle_arcana_invasion_moji", 4000, 1000);
					else
						effect = controller_.effect_manager.CreateSetDepht("ef_battle_arcana_discovery_moji", 4000, 1000);
				} else {
					effect = null;
				}
				if (effect != null) {
					Transform body = effect.GetChild(0);
					if (body != null) {
						anim = body.GetComponent<Animator>();
					}
					
					//メジャーで画面タップによるスキップを可能とする
					while(controller_.screen_button == null) {
						yield return new WaitForEndOfFrame();
					}
					if(controller_.screen_button != null) {
						controller_.screen_button.gameObject.SetActive(true);
						controller_.screen_button.SetDelegate(PushSkip);
					}
					if (anim != null)
					{	//判別用
						stateInfo = anim.GetCurrentAnimatorStateInfo(0);
						// Waits until the text animation ends or a skip sets is_fast_skip. See
						// skipNoramlizedTime for the second wait.
						while(stateInfo.normalizedTime < 1.0f && AppGameData.temporary.arcana_battle_container.is_fast_skip==false) {
							stateInfo = anim.GetCurrentAnimatorStateInfo(0);
							yield return new WaitForEndOfFrame();
						}
						if(stateInfo.normalizedTime <= skipNoramlizedTime)
						{	//スキップされてないようなら最後まで
							stateInfo = anim.GetCurrentAnimatorStateInfo(0);
							while(stateInfo.normalizedTime < 1.0f) {
								stateInfo = anim.GetCurrentAnimatorStateInfo(0);
								yield return new WaitForEndOfFrame();
							}
						}
					}

					// Switches the button to PushSkip2 and re-enables the collider that PushSkip
					// disabled, so a second tap can skip the movie stage.
					if(controller_.screen_button != null) {
						controller_.screen_button.DelegateClear();
						controller_.screen_button.gameObject.SetActive(true);
						controller_.screen_button.SetDelegate(PushSkip2);
						BoxCollider col = controller_.screen_button.gameObject.transform.GetComponent<BoxCollider>();
						if( col ){
							col.enabled = true;
						}
					}

					//演出削除
					if(effect != null){
						effect.gameObject.SetActive(false);
					}
					
					//フェードイン
					if (!major_skip) {
						GameSystem.fade_controller.FadeIn(10,0.5f,0.3f,Color.black,false);
					}else{
						GameSystem.fade_controller.FadeOn(-1, 0.0f, Color.white);
						GameSystem.fade_controller.FadeIn(true,0.3f);
					}
					while(GameSystem.fade_controller.IsFade()) {
						yield return new WaitForEndOfFrame();
					}
				}

			}else if(event_encount == false && ABC.battle_environment.battle_type != 5) {
				if (ABC.battle_environment.battle_mode != 1 && ABC.battle_environment.battle_mode != 2 && ABC.battle_environment.isTarotSelect() == false) {
					AtomAudioPlayer.Play("BATTLE_OPEN");
				}
			}else{
				//それ以外で、ボスアルカナのときだけ音を鳴らす
				AtomAudioPlayer.Play("BATTLE_OPEN");
			}
			
			
			//吹き出し
			if (ABC.resume_state < 2) {
				//相手が怒ってる時やお詫びの時はフォーカスを入れる
				//討伐の時はフォーカスしない（あとあとフラグ仕込みたい）
				//フォーカス演出
				//スポットライト
				if(event_encount == true && ABC.battle_environment.isTarotSelect() == false) {
					//相手背景をするかどうかの判定
					bool view_bg = true;
					// view_bg is true only when the wait movie is leaf_B, which is the mode 0
					// fallback MovieCheck picks when the enemy's own file is missing. It decides
					// which of the background layers below are hidden.
					if (ABC.battle_enemy.wait_movie.Equals("leaf_B.usme")) {
						view_bg = true;
					} else {
						view_bg = false;
					}
					
					yield return GameSystem.instance.StartCoroutine(
						controller_.spot_light.Setup(controller_)
					);
					
					//相手の背景を有効かする
					if (view_bg == true) {
						controller_.nonmovie_bg.SetActive(false);
						controller_.movie_player_back.Hide(true);
						controller_.movie_player_effect.Hide(true);
					} else {
						controller_.nonmovie_bg.SetActive(true);
						controller_.movie_player_back.Hide(false);
						controller_.movie_player_effect.Hide(true);
					}
					
					controller_.spot_light.StartSlideAnima(view_bg);
					
					// Waits one frame after the slide starts, then removes the fade.
					yield return 0;
					
					GameSystem.fade_controller.FadeOff();
				} else {
					// The production meter starts for mode 0 outside tarot selection, unless a
					// major entrance was skipped.
					if (is_major == false || major_skip == false) {
						if (ABC.battle_environment.battle_mode == 0 && ABC.battle_environment.isTarotSelect() == false) {
							controller_.production_meter.ProductionStart();	
						}
					}
				}
			}
			
			//ムービーを表示する。
			if (is_major == true) {
				bool		is_set		= false;

				bool	is_mutation = GameSystem.arcana_manager.IsMutationMajorArcana( ABC.battle_enemy.id );

				controller_.enemy_arcana.Hide(BattleObjectBase.HideStates.Hide);

				// SetFile reports whether the start movie could be set; if not, playback is
				// skipped and the wait movie below still loads.
				bool is_play	= controller_.movie_player_back.SetFile(null, Path.Combine (BindModule.installTargetPath, ABC.battle_enemy.start_movie), CriManaPlayer.SetMode.New);
				if (is_play == true) {
					// A skip reserved before playback raises the speed to 5, but the speed is
					// applied only when major_skip is set.
					if (controller_.production_meter.isSkipReserve() == true) {
						movie_speed = 5.0f;
					}		
					
					controller_.movie_player_back.Prepare(false);
					if (major_skip == true) {
						controller_.movie_player_back.SetSpeed(movie_speed);
					}
					controller_.movie_player_back.SetReverse(false, false);
					controller_.movie_player_back.SetScreenDepth(10);
					controller_.movie_player_back.Play();

					// The panel stays transparent until the player reports Playing, then it is
					// made opaque.
					controller_.movie_player_back.SetPanelAlpha( 0.0f );

					if( is_mutation == true ){
						controller_.mutate_effect.SetActive(true);
					}

					if(controller_.movie_player_back != null){
						// Both wait loops raise the speed to 5 at most once, because is_set
						// latches as soon as a skip reserve is seen.
						while(controller_.movie_player_back.status != CriManaPlayer.Status.Playing){
							if(is_set == false){
								if(controller_.production_meter.isSkipReserve() == true){
									is_set = true;
									movie_speed = 5.0f;
									controller_.movie_player_back.SetSpeed(movie_speed);				
								}
							}
							yield return new WaitForEndOfFrame();
						}
						controller_.movie_player_back.SetPanelAlpha( 1.0f );
					}

					if(controller_.movie_player_back != null){
						while(controller_.movie_player_back.status != CriManaPlayer.Status.PlayEnd){
							//ムービー再生中に来ていたら
							if(is_set == false){
								if(controller_.production_meter.isSkipReserve() == true){
									//速度を上げて
									is_set = true;
									movie_speed = 5.0f;
									controller_.movie_player_back.SetSpeed(movie_speed);				
								}
							}
							yield return new WaitForEndOfFrame();
						}
					}

					// A white flash marks the end of the start movie.
					GameSystem.fade_controller.FadeOn(-1, 1.0f, Color.white);
					GameSystem.fade_controller.FadeIn_White( true, 2.0f );

				}
				

				// Replaces the start movie with the enemy's wait movie on the same back player,
				// using the same skip-speed rule.
				if(controller_.movie_player_back.SetFile(null, Path.Combine (BindModule.installTargetPath, ABC.battle_enemy.wait_movie), CriManaPlayer.SetMode.New) == true) {
					controller_.movie_player_back.SetScreenSize(1250, 938);
					controller_.movie_player_back.Prepare(true);
					if (controller_.production_meter.isSkipReserve() == true) {
						movie_speed = 5.0f;					
					}
					
					if (major_skip == true) {
						controller_.movie_player_back.SetSpeed(movie_speed);
					}
					controller_.movie_player_back.SetScreenDepth(10);
					controller_.movie_player_back.Play();
					Debug.LogWarning("play major wait movie");
				}
				
				// The enemy arcana, hidden during the start movie, is shown half a second after
				// the wait movie starts.
				yield return new WaitForSeconds(0.5f);
				controller_.enemy_arcana.Hide(BattleObjectBase.HideStates.Display);
			} else {
				//マイナーバトルだとBGをここで入れる
				yield return controller_.StartCoroutine(loadBGMovie());		

				// Skipped quest battles get no fade-in. Quest mode fades in only when quest
				// members exist, and other modes fade in unless in tarot selection.
				if (is_questbattle_skip == false) {
					if (ABC.battle_environment.battle_mode == 1) {
						if (ABC.battle_environment.quest_members.Count == 0) {
						} else {
							GameSystem.fade_controller.FadeIn(true,0.3f);
						}
					} else if (ABC.battle_environment.isTarotSelect() == false) {
						GameSystem.fade_controller.FadeIn(true,0.3f);
					}
				}
			}
			
			//フェードアウトさせて、表見せる
			if (is_major == true) {
				// After the entrance, the back movie is stopped and replayed at speed 1, so a 5x
				// skip speed does not carry into the battle.
				GameSystem.fade_controller.FadeIn_White( true, 0.3f );
				
				controller_.movie_player_effect.SetSpeed(1.0f);
				controller_.movie_player_back.Stop();
				controller_.movie_player_back.SetSpeed(1.0f);
				controller_.movie_player_back.Play();

			}else{
				// The boss appearance effect plays only on a fresh start, when resume_state is
				// below 1, after the black fade and back are removed.
				if( ABC.battle_environment.is_BossAppeardMovie && ABC.resume_state < 1 ){
					GameSystem.fade_controller.FadeOff();
					GameSystem.fade_controller.BackOff(Academy.UI.FadeController.BackType.kBlack);
					yield return controller_.StartCoroutine( controller_.CreateMinorBossAppeardEff() );
				}

				// Shining enemies draw the effect movie in front of the panel at depth 1; others
				// draw it behind at -1.
				if(controller_.movie_player_effect.SetFile(null, Path.Combine (BindModule.installTargetPath, ABC.battle_enemy.effect_movie), CriManaPlayer.SetMode.New) == true) {
					if (controller_.is_shining(controller_.enemy_arcana.arcana.id)) {
						controller_.movie_player_effect.SetPanelDepth(1);
						controller_.movie_player_effect.SetSpeed(1.0f);
					} else {
						controller_.movie_player_effect.SetPanelDepth(-1);
					}
					controller_.movie_player_effect.Prepare(true);
					controller_.movie_player_effect.Play();
					controller_.movie_player_effect.Hide(false);
					controller_.movie_player_effect.SetReverse (false, false);
					controller_.movie_player_effect.SetScreenDepth(100);
					Debug.LogWarning("play effect movie");
				}
				
			}
			
			//剣の召喚は、もう一回フェードモーションの後にムービーロードして処理している。
			if (event_encount == false && ABC.battle_environment.battle_type == 5) {
				
				if (ABC.battle_environment.battle_type == 6)
				{
				}
				else
				{ 
					//ムービーの描画待機
					if(controller_.movie_player_back != null) {
						while(controller_.movie_player_back.status != CriManaPlayer.Status.Playing) {
							yield return new WaitForEndOfFrame();
						}
					}
				}
				if (ABC.battle_environment.battle_type != 6)
				{				
					if(controller_.movie_player_effect != null) {
						while(controller_.movie_player_effect.status != CriManaPlayer.Status.Playing) {
							yield return new WaitForEndOfFrame();
						}
					}
				}
				
				yield return new WaitForEndOfFrame();

				GameSystem.fade_controller.FadeIn(true,0.3f);
			}
			
			// Detaches the skip delegates so that a later tap does nothing once the entrance is
			// over.
			if (controller_.screen_button != null) {
				controller_.screen_button.DelegateClear();
				controller_.screen_button.gameObject.SetActive(false);
			}
			
			GC.Collect();
			yield return true;
			
			// Polls once per frame until the spotlight object has deactivated itself.
			while(controller_.spot_light.gameObject.activeSelf){
				yield return true;
			}

			if ( ABC.battle_environment.battle_mode == 0 && ABC.battle_environment.isTarotSelect() == false) {
				GameSystem.scene_manager.ActiveLoadingIcon(false);
			}
			// A deep resume jumps straight to the next state. Otherwise resume_state is reset to
			// -1 and Entry is set.
			if(ABC.resume_state >= 2){
				animator.SetTrigger("NextState");
			}else{
				ABC.resume_state	= -1;
				animator.SetBool("Entry",true);
			}

		}

		//アニメーション中にロード
		private IEnumerator loadBGMovie()
		{
			// Prepares the minor battle background. Battle type 6 and protection arcana run
			// quest_bgMove and wait for its callback; every type except 6 then loads the wait
			// movie and waits until it is Playing. For type 6 no wait movie is loaded here.
			ArcanaBattleContainer ABC = AppGameData.temporary.arcana_battle_container;
			
			//クエストバトルの場合は
			if (ABC.battle_environment.battle_type == 6) {
				bool	is_end	= false;
				controller_.nonmovie_bg.quest_bgMove( ABC.battle_enemy, 0.0f, ()=>{
					is_end = true;
				} );
				while(is_end == false){
					yield return 0;
				}
			}
			else {

				//守護アルカナがいたら動かす
				if (GameSystem.arcana_manager.IsProtectionArcana(ABC.battle_enemy)) {
					bool is_end	= false;
					controller_.nonmovie_bg.quest_bgMove( ABC.battle_enemy, 0.0f, ()=>{
						is_end = true;
					} );
					while(is_end == false){
						yield return 0;
					}

				} else {
					// Without a protection arcana the non-movie background is hidden, so only the
					// movie shows.
					controller_.nonmovie_bg.SetActive(false);
				}
				
				//背景を入れるのは戦っている相手
				if(controller_.movie_player_back.SetFile(null, Path.Combine (BindModule.installTargetPath, ABC.battle_enemy.wait_movie), CriManaPlayer.SetMode.New) == true) {
					//	アニメーションでロード
					controller_.movie_player_back.Prepare(true);
					controller_.movie_player_back.Play();
					controller_.movie_player_back.SetReverse(false, false);
					controller_.movie_player_back.SetScreenDepth(10);
					//ループ
					controller_.quest_bgLoop();
					
					// Polls the back player once per frame until it reports Playing.
					while(true){
						CriManaPlayer.Status status = controller_.movie_player_back.status;
						if(status == CriManaPlayer.Status.Playing){
							break;
						}
						
						yield return new WaitForEndOfFrame();
					}
				}
				
			}
			yield break;
		}
		
		/// <summary>
		/// ファイルが存在しなければ、デフォルトムービーを使う。
		/// </summary>
		/// <param name="file_name">File name.</param>
		/// <param name="default_name">Default name.</param>
		string MovieCheck(string file_name, string default_name)
		{
			// Example: if file_name "a.usme" is missing under installTargetPath, default_name is
			// returned. An empty file_name makes the path the install directory itself, which
			// File.Exists reports as false, so the default is used.
			string movie_name = file_name;
			
			//ムービーバインド
			if (!System.IO.File.Exists(Path.Combine (BindModule.installTargetPath, file_name))) {
				movie_name = default_name;
			}
			return movie_name;
		}

		/// <summary>
		/// First-stage skip during the discovery text. It disables the button, clears the resume
		/// state, and sets is_fast_skip so Loading's first wait loop exits. It then jumps the text
		/// animation to 0.75 so the remaining quarter still plays.
		/// </summary>
		void PushSkip(int flag)
		{			
			major_skip	= true;
			
			//スキップ時は加速
			movie_speed	= 5.0f;
			// Disabling the collider stops repeated taps; the Loading step that installs PushSkip2
			// re-enables it.
			BoxCollider col = controller_.screen_button.gameObject.transform.GetComponent<BoxCollider>();
			if( col ){
				col.enabled = false;
			}
			controller_.screen_button.DelegateClear();
			controller_.screen_button.gameObject.SetActive(false);
			
			//スキップしてきたレジュームステートは解除
			AppGameData.temporary.arcana_battle_container.resume_state	= -1;
			AppGameData.temporary.arcana_battle_container.is_fast_skip	= true;
			
			//スキップ　させてロードを待つ
			stateInfo	= anim.GetCurrentAnimatorStateInfo(0);
			anim.Play(stateInfo.shortNameHash, 0, 0.75f);
		}

		/// <summary>
		/// Second-stage skip during the major movies. It does the same cleanup as PushSkip, then
		/// sets Entry and ArcanaType straight away instead of waiting for Loading to reach its end.
		/// </summary>
		void PushSkip2(int flag)
		{
			major_skip	= true;
			
			//スキップ時は加速
			movie_speed	= 5.0f;
			BoxCollider col = controller_.screen_button.gameObject.transform.GetComponent<BoxCollider>();
			if( col ){
				col.enabled = false;
			}
			controller_.screen_button.DelegateClear();
			controller_.screen_button.gameObject.SetActive(false);
			
			//スキップしてきたレジュームステートは解除
			AppGameData.temporary.arcana_battle_container.resume_state	= -1;
			AppGameData.temporary.arcana_battle_container.is_fast_skip	= true;

			//スキップ　させてロードを待つ
			_animator.SetBool("Entry",true);
			_animator.SetInteger("ArcanaType", AppGameData.temporary.arcana_battle_container.battle_environment.battle_type);

		}
	}
}

/*
 * Plays the encounter sequence that reveals a character and then moves to the ArcanaBattle scene.
 * TransAnimaStart starts a looping siren and shows the effect. Update follows the effect
 * Animator's normalized time to fire three sounds and, at the end, hands over to SlideAnima. From
 * there each tween's onFinished callback starts the next step, and coroutines wait between steps,
 * through four spotlight passes, EndLightAnima and the popup. When the popup ends, Update counts
 * battle_start_time_ seconds and switches scene; SkipButton, while registered on the button, jumps
 * straight to the switch.
 */
using Academy.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CRI;

namespace Academy.Answer
{
	public class AnswerTransProduction : MonoBehaviour
	{
		[SerializeField] UITexture trans_enemy_tex_ = null;
		[SerializeField] UITexture trans_shadow_tex_ = null;
		[SerializeField] Transform mask_trans_ = null;
		[SerializeField] Transform trans_enemy_trans_ = null;
		[SerializeField] GameObject base_object_ = null;
		[SerializeField] AnimationCurve move_curve_ = null;
		[SerializeField] GameObject white_obj_ = null;
		[SerializeField] GameObject black_obj_ = null;
		[SerializeField] GameObject trans_pop_obj_ = null;
		[SerializeField] UILabel trans_label_ = null;
		[SerializeField] GameObject trans_effect_obj_ = null;
		[SerializeField] ButtonTemplate skip_button_ = null;

		/// <summary>
		/// Animator on the spawned effect's body child; Update reads its layer-0 state every frame
		/// while trans_effect_obj_ is active.
		/// </summary>
		Animator trans_effect_anima_ = null;
		AnswerManager manager_ = null;

		// アニメーション
		TweenPosition trans_pos_tween_ = null;
		TweenScale trans_scale_tween_ = null;

		AnimatorStateInfo trans_effect_info_;

		/// <summary>
		/// Seconds from the end of the popup to the scene switch; battle_timer_ counts toward it
		/// only while trans_view_flag_ is set.
		/// </summary>
		const float battle_start_time_ = 3.0f;
		float battle_timer_ = 0.0f;
		/// <summary>
		/// Effects spawned by CreateEffectSet, kept so DespownCreateEffect can hand them back to
		/// effect_manager.
		/// </summary>
		List<Transform> create_trans_list_ = new List<Transform>();
		/// <summary>
		/// Set by TransClanPopupEnd and cleared on the switch or on skip; it gates the battle
		/// countdown in Update.
		/// </summary>
		bool trans_view_flag_ = false;
		/// <summary>
		/// Number of reveal sounds already played, 0 to 3; each Update branch needs one exact
		/// count, so each sound plays once.
		/// </summary>
		int trans_found_counter_ = 0;
		/// <summary>
		/// Set on the first CreateEffectSet call; while it is non-null, further calls create
		/// nothing.
		/// </summary>
		GameObject create_trans_effect_obj_ = null;

		// コルーチン
		IEnumerator animation_coroutine_;

		// SE再生用
		CriAtomExPlayback playback_siren_;

		/// <summary>
		/// Must run before TransAnimaStart: it stores the manager whose scene_controller_ supplies
		/// the texture and the effect manager, and spawns the effect whose Animator Update reads.
		/// </summary>
		public void Initialize(AnswerManager manager)
		{
			this.manager_ = manager;

			// 出現エフェクト作成
            this.CreateEffectSet(); 
            this.CreateEffectSet();

			// スキップボタン
			skip_button_.SetDelegate(SkipButton);
		}

		public void TransAnimaStart()
		{
			trans_enemy_tex_.mainTexture = manager_.scene_controller_.GetTransEnemyTexture();
			trans_shadow_tex_.mainTexture=manager_.scene_controller_.GetTransEnemyTexture();
			// Registered again here because SkipButton clears the button's delegates when it runs.
			skip_button_.SetDelegate(SkipButton);

			// 黒影に変更
			trans_enemy_tex_.color = Color.black;

			// Puts the mask back at full size in the center, since the spotlight passes of an
			// earlier run leave it moved and scaled.
			mask_trans_.localScale = Vector3.one;
			mask_trans_.localPosition = Vector3.zero;
			skip_button_.gameObject.SetActive(true);
			TransClanViewEffect();
		}

		/// <summary>
		/// 出現キャラエフェクト削除
		/// </summary>
		public void DespownCreateEffect()
		{
			// Each effect is made active before it goes back to effect_manager.Despawn, and the
			// list is cleared afterwards so no entry is despawned twice.
			for(int i=0;i<create_trans_list_.Count;i++) {
				create_trans_list_[i].gameObject.SetActive(true);
				manager_.scene_controller_.effect_manager.Despawn(create_trans_list_[i]);
			}
			create_trans_list_.Clear();
		}


        /// <summary>
        /// 出現エフェクト作成
        /// </summary>
        private void CreateEffectSet()
        {
            Transform create_effect = null;
            if (this.create_trans_effect_obj_ == null)
            {
                create_effect = this.manager_.scene_controller_.effect_manager.Create("ef_battle_trance_discovery_00");
                create_effect.gameObject.SetActive(true);
                // Parented under trans_effect_obj_, so it shows and hides with that object, which
                // TransClanViewEffect and Update toggle.
                create_effect.parent = this.trans_effect_obj_.transform;
                create_effect.localScale = new Vector3(568.0f, 568.0f, 568.0f);
                create_effect.localPosition = new Vector3(0.0f, 0.0f, -1.0f);
                this.create_trans_effect_obj_ = create_effect.gameObject;
                // Update times the sounds and the hand-off to SlideAnima from this Animator, so
                // the body child must carry one.
                this.trans_effect_anima_ = create_effect.FindChild("body").GetComponent<Animator>();
                this.create_trans_list_.Add(create_effect);
            }
        }


		// 出現時のキャラアニメーション
		void TransClanViewEffect()
		{
			// サイレンSE
			this.playback_siren_ = AtomAudioPlayer.Play("ANSWER_ENDOUNTER_TRANS_SIREN",true);
			// Activating this object is what makes Update start polling the effect Animator.
			trans_effect_obj_.SetActive(true);
		}


		// 天使がスライドアニメーション
		void SlideAnima()
		{
			// Called from Update once the effect animation has reached its end.
			base_object_.SetActive(true);
			// 最初に端に配置
			trans_enemy_trans_.localPosition = new Vector3(-1000.0f, 0.0f, 0.0f);

			// マスクスケール
			mask_trans_.localScale = Vector3.zero;
			// The mask grows from 0 to 0.7 in 0.1 s while the slide below runs for 0.5 s.
			trans_scale_tween_ = UITweener.Begin<TweenScale>(mask_trans_.gameObject, 0.1f);
										trans_scale_tween_.from = Vector3.zero;
										trans_scale_tween_.to = new Vector3(0.7F, 0.7F, 0.7F);
										trans_scale_tween_.style = UITweener.Style.Once;

			// スライド
			trans_pos_tween_ = UITweener.Begin<TweenPosition>(trans_enemy_trans_.gameObject, 0.5f);
										// Only x is assigned, so the y and z of from and to keep
										// whatever the component already held; the slide goes from
										// x -1000 to x 1000.
										trans_pos_tween_.from.x = -1000.0f;
										trans_pos_tween_.to.x = 1000.0f;
										// When the slide finishes, SpotLightAnime1 starts the
										// first spotlight pass.
										trans_pos_tween_.onFinished.Add(new EventDelegate(SpotLightAnime1));

			//SEのみ
			AtomAudioPlayer.Play("ANSWER_TRANS_SEARCH_LIRHT",false);
		}

		// マスク点灯アニメ１
		void SpotLightAnime1()
		{
			// Detaches this step's handler before the next step adds its own to the tween on the
			// same object.
			trans_pos_tween_.RemoveOnFinished(new EventDelegate(SpotLightAnime1));

			// 白に変更
			trans_enemy_tex_.color = Color.white;


			// 最初に配置 (右下35度)
			trans_enemy_trans_.localPosition = new Vector3(100.0f, 100.0f, 0.0f);

			// マスクを0に
			mask_trans_.localScale = Vector3.zero;
			// The mask stays hidden at this spot until the coroutine shows it 0.5 s later.
			mask_trans_.localPosition = new Vector3(150.0f , 300.0f, 0.0f);
			mask_trans_.gameObject.SetActive(false);

			// The running coroutine is kept so SkipButton can stop it.
			animation_coroutine_ = SpotLightAnime1Play();

			StartCoroutine(animation_coroutine_);
		}

		// 点灯実行
		IEnumerator SpotLightAnime1Play()
		{
			// Each pass runs the same timeline: wait 0.5 s, play the light sound, grow the mask
			// from 0 to 0.7 in 0.1 s, wait 0.3 s, then slide the enemy for 0.5 s along
			// move_curve_. In this pass the slide goes from (100, 100) to (-150, -300).
			yield return new WaitForSeconds(0.5f);
			//SE
			AtomAudioPlayer.Play("ANSWER_TRANS_SEARCH_LIRHT",false);

			mask_trans_.localScale = Vector3.zero;
			mask_trans_.gameObject.SetActive(true);

			// マスクサイズ変更
			trans_scale_tween_ = UITweener.Begin<TweenScale>(mask_trans_.gameObject,0.1f);
										trans_scale_tween_.from = Vector3.zero;
										trans_scale_tween_.to = new Vector3(0.7f,0.7f,0.7f);
										trans_scale_tween_.style = UITweener.Style.Once;

			yield return new WaitForSeconds(0.3f);

			// スライド
			trans_pos_tween_ = UITweener.Begin<TweenPosition>(trans_enemy_trans_.gameObject,0.5f);
										trans_pos_tween_.from.x = 100.0f;
										trans_pos_tween_.to.x = -150.0f;
										trans_pos_tween_.from.y = 100.0f;
										trans_pos_tween_.to.y = -300.0f;
										trans_pos_tween_.animationCurve = move_curve_;
										trans_pos_tween_.style = UITweener.Style.Once;
										// Its finish chains to SpotLightAnime2, so one pass takes
										// about 0.5 + 0.3 + 0.5 = 1.3 s.
										trans_pos_tween_.onFinished.Add(new EventDelegate(SpotLightAnime2));
		}

		void SpotLightAnime2()
		{
			trans_pos_tween_.RemoveOnFinished(new EventDelegate(SpotLightAnime2));
			// 最初に配置 (右下35度)
			mask_trans_.localPosition = new Vector3(-150.0f, -300.0f, 0.0f);
			// Second pass: the mask sits at (-150, -300) and the enemy slides from (-50, -50) to
			// (150, -250).
			trans_enemy_trans_.localPosition = new Vector3(-50.0f, -50.0f, 0.0f);

			// マスクを0に
			mask_trans_.gameObject.SetActive(false);

			animation_coroutine_ = SpotLightAnime2Play();

			StartCoroutine(animation_coroutine_);
		}

		// 点灯実行
		IEnumerator SpotLightAnime2Play()
		{
			yield return new WaitForSeconds(0.5f);
			//SE
			AtomAudioPlayer.Play("ANSWER_TRANS_SEARCH_LIRHT",false);

			mask_trans_.localScale = Vector3.zero;

			mask_trans_.gameObject.SetActive(true);

			// マスクサイズ変更
			trans_scale_tween_ = UITweener.Begin<TweenScale>(mask_trans_.gameObject,0.1f);
										trans_scale_tween_.from = Vector3.zero;
										trans_scale_tween_.to = new Vector3(0.7f,0.7f,0.7f);
										trans_scale_tween_.style = UITweener.Style.Once;

			yield return new WaitForSeconds(0.3f);

			// スライド
			trans_pos_tween_ = UITweener.Begin<TweenPosition>(trans_enemy_trans_.gameObject,0.5f);
										trans_pos_tween_.from.x = -50.0f;
										trans_pos_tween_.to.x = 150.0f;
										trans_pos_tween_.from.y = -50.0f;
										trans_pos_tween_.to.y = -250.0f;
										trans_pos_tween_.animationCurve = move_curve_;
										trans_pos_tween_.style = UITweener.Style.Once;
										// Its finish chains to SpotLightAnime3.
										trans_pos_tween_.onFinished.Add(new EventDelegate(SpotLightAnime3));

		}


		void SpotLightAnime3()
		{
			trans_pos_tween_.RemoveOnFinished(new EventDelegate(SpotLightAnime3));
			// 最初に配置 (右下35度)
			mask_trans_.localPosition = new Vector3(150.0f, -400.0f, 0.0f);
			// Third pass: the enemy slides from (50, -150) to the origin, where the last pass
			// starts.
			trans_enemy_trans_.localPosition = new Vector3(50.0f, -150.0f, 0.0f);

			// マスクを0に
			mask_trans_.gameObject.SetActive(false);

			animation_coroutine_ = SpotLightAnime3Play();

			StartCoroutine(animation_coroutine_);
		}

		// 点灯実行
		IEnumerator SpotLightAnime3Play()
		{
			yield return new WaitForSeconds(0.5f);
			//SE
			AtomAudioPlayer.Play("ANSWER_TRANS_SEARCH_LIRHT",false);

			mask_trans_.localScale = Vector3.zero;

			mask_trans_.gameObject.SetActive(true);

			// マスクサイズ変更
			trans_scale_tween_ = UITweener.Begin<TweenScale>(mask_trans_.gameObject,0.1f);
										trans_scale_tween_.from = Vector3.zero;
										trans_scale_tween_.to = new Vector3(0.7f,0.7f,0.7f);
										trans_scale_tween_.style = UITweener.Style.Once;

			yield return new WaitForSeconds(0.3f);

			// スライド
			trans_pos_tween_ = UITweener.Begin<TweenPosition>(trans_enemy_trans_.gameObject,0.5f);
										trans_pos_tween_.from.x = 50.0f;
										trans_pos_tween_.to.x = 0.0f;
										trans_pos_tween_.from.y = -150.0f;
										trans_pos_tween_.to.y = 0.0f;
										trans_pos_tween_.animationCurve = move_curve_;
										trans_pos_tween_.style = UITweener.Style.Once;
										trans_pos_tween_.onFinished.Add(new EventDelegate(SpotLightAnime4));

		}


		void SpotLightAnime4()
		{
			trans_pos_tween_.RemoveOnFinished(new EventDelegate(SpotLightAnime4));
			// 最初に配置 (右下35度)
			mask_trans_.localPosition = Vector3.zero;
			trans_enemy_trans_.localPosition = Vector3.zero;
			// Unlike the earlier passes, the last one starts centered with the mask at scale 1.
			mask_trans_.localScale = Vector3.one;


			// マスクを0に
			mask_trans_.gameObject.SetActive(false);

			animation_coroutine_ = SpotLightAnime4Play();

			StartCoroutine(animation_coroutine_);
		}

		// 点灯実行
		IEnumerator SpotLightAnime4Play()
		{
			yield return new WaitForSeconds(0.5f);
			//SE
			AtomAudioPlayer.Play("ANSWER_TRANS_SEARCH_LIRHT",false);

			// The mask shows at scale 0 for 0.3 s; the tween below then starts it at 1 and widens
			// it to 5 over 0.5 s.
			mask_trans_.localScale = Vector3.zero;

			mask_trans_.gameObject.SetActive(true);

			yield return new WaitForSeconds(0.3f);

			// マスクサイズ変更
			trans_scale_tween_ = UITweener.Begin<TweenScale>(mask_trans_.gameObject,0.5f);
										trans_scale_tween_.from = Vector3.one;
										trans_scale_tween_.to = Vector3.one * 5;
										trans_scale_tween_.style = UITweener.Style.Once;
										// Only the finish of this widening tween leads on, to
										// EndLightAnima.
										trans_scale_tween_.onFinished.Add(new EventDelegate(EndLightAnima));
		}


		void EndLightAnima()
		{
			trans_scale_tween_.RemoveOnFinished(new EventDelegate(EndLightAnima));
			// Both tweens are disabled so neither keeps driving the mask or the enemy once the
			// passes are over.
			trans_pos_tween_.enabled = false;
			trans_scale_tween_.enabled = false;
			black_obj_.SetActive(false);
			mask_trans_.gameObject.SetActive(false);
			// Emptied here; TransClanPopupEnd fills it once the popup has grown.
			trans_label_.text = string.Empty;

			animation_coroutine_ = TransClanPopupAnima();

			StartCoroutine(animation_coroutine_);
		}

		// トランスキャラ出現
		IEnumerator TransClanPopupAnima()
		{
			// A one-second pause comes before the shadow and the white layer are hidden and the
			// popup appears.
			yield return new WaitForSeconds(1.0f);
			trans_shadow_tex_.gameObject.SetActive(false);
			white_obj_.SetActive(false);
			trans_pop_obj_.SetActive(true);

			// The popup scales from 0 to 1 in 0.2 s, and its finish runs TransClanPopupEnd.
			trans_scale_tween_ = UITweener.Begin<TweenScale>(trans_pop_obj_,0.2f);
										trans_scale_tween_.from = Vector3.zero;
										trans_scale_tween_.to = Vector3.one;
										trans_scale_tween_.style = UITweener.Style.Once;
										trans_scale_tween_.onFinished.Add(new EventDelegate(TransClanPopupEnd));
		}

		// 出現アニメ終了
		private void TransClanPopupEnd()
		{
			trans_scale_tween_.RemoveOnFinished(new EventDelegate(TransClanPopupEnd));
			trans_label_.gameObject.SetActive(true);
			// The text comes from the battle environment message held in AppGameData.temporary.
			trans_label_.text = AppGameData.temporary.arcana_battle_container.battle_environment.message;

			// Starts the countdown that Update uses to change scene after battle_start_time_
			// seconds.
			trans_view_flag_ = true;
			battle_timer_ = 0.0f;
		}

		/// <summary>
		/// Reached from both the Update countdown and SkipButton; it sets current_scene_id to
		/// AnswerOn before asking the scene manager for ArcanaBattle.
		/// </summary>
		void TransBattleStartButton()
		{
			// 現在のシーンの状態変更をOFFにし、バトルシーンへ
			GameSystem.scene_manager.current_scene_id = (int)Common.SceneName.AnswerOn;
			GameSystem.scene_manager.NextScene((int)Common.SceneName.ArcanaBattle,true,true);
		}

		void OnDestroy()
		{
			// Drops the coroutine reference and removes SkipButton from the button's delegates.
			animation_coroutine_ = null;
			skip_button_.DelegateClear();
		}

		// スキップ
		private void SkipButton(int flag)
		{
			// Skip can come at any step: the switch is requested first, the siren is stopped here
			// only while the opening effect still shows (Update stops it otherwise), and then the
			// current coroutine is halted.
			base_object_.SetActive(true);
			skip_button_.DelegateClear();
			// Clearing the flag stops the Update countdown from asking for the switch a second
			// time.
			trans_view_flag_ = false;
			TransBattleStartButton();
			if(trans_effect_obj_.activeSelf == true)
			{
				mask_trans_.gameObject.SetActive(false);
				playback_siren_.Stop();
			}
			// animation_coroutine_ stays null until the first spotlight pass, hence the check.
			if(animation_coroutine_ != null) StopCoroutine(animation_coroutine_);
		}

		void Update()
		{
			// Sounds follow the effect's progress rather than a timer: thresholds of 0.47, 0.64
			// and 0.71 of normalized time, each gated by trans_found_counter_.
			if(trans_effect_obj_.activeSelf == true)
			{
				//出現アニメ、SE再生
				trans_effect_info_ = trans_effect_anima_.GetCurrentAnimatorStateInfo(0);

				// The else-if chain plays at most one sound per frame. Example: if one frame jumps
				// to 0.70 with the counter at 0, sound 1 plays; on the next frame the time is
				// still above 0.64 and the counter is 1, so sound 2 plays.
				if (trans_effect_info_.normalizedTime > 0.47f && trans_found_counter_ == 0)
				{
					Debug.LogWarning("SE 1");
					AtomAudioPlayer.Play("ANSWER_TRANS_SLIDEIN_CHAR",false);
					trans_found_counter_++;
				}
				else if (trans_effect_info_.normalizedTime > 0.64f && trans_found_counter_ == 1)
				{
					Debug.LogWarning("SE 2");
					AtomAudioPlayer.Play("ANSWER_TRANS_SHOW_CHAR",false);
					trans_found_counter_++;
				}
				else if (trans_effect_info_.normalizedTime > 0.71f && trans_found_counter_ == 2)
				{

					Debug.LogWarning("SE 3");
					AtomAudioPlayer.Play("ANSWER_TRANS_SHOW_CHAR",false);
					trans_found_counter_++;
				}
				else if (trans_effect_info_.normalizedTime >= 1.0f)
				{
					// This branch runs only after all three sounds have played, since at 1.0 any
					// threshold still unmatched takes the frame first. Hiding trans_effect_obj_
					// ends this block, so SlideAnima runs once.
					playback_siren_.Stop();
					trans_effect_obj_.SetActive(false);
					SlideAnima();
				}
			}

			// バトル開始
			if(trans_view_flag_ == true)
			{
				// Example: at 60 frames per second, Time.deltaTime is near 0.0167, so the timer
				// reaches 3.0 after about 180 frames.
				battle_timer_ += Time.deltaTime;
				if(battle_timer_ >= battle_start_time_ )
				{
					// The flag is cleared before the switch so the switch is asked for only once.
					trans_view_flag_ = false;
					battle_timer_ = 0.0f;
					TransBattleStartButton();
				}
			}
		}
	}
}

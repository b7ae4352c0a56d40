/*
 * Drives the on-screen show for revealing the answers to a prediction question, and fills the
 * follow-up popup and share buttons. Initialize must run first: it stores the AnswerManager, loads
 * the avatar texture once, spawns the effect prefabs and prepares the share texts. Public calls
 * such as AnswerProductionStart, AnswerFlashStart, AnswerHitEffectStart or AnswerMissEffectStart
 * set state_. Update then steps the matching animation each frame, playing sound cues at set
 * animation points. When an animation ends it hands control back, either by setting the scene
 * controller's next_state or by enabling the manager's next button. The tweet button's
 * before-callback asks the server once per instance for a share reward.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Academy;
using Academy.Answer;
using Academy.Common;
using Academy.GameData;
using Academy.UI;
using API;
using CRI;
using GameTextBank;
using UnityEngine;

namespace Academy.Answer
{
	public class AnswerProduction : MonoBehaviour
	{
		/// <summary>
		/// Phases of the show; Update runs one per-frame handler for every value except NonEffect,
		/// which does no per-frame work.
		/// </summary>
		private enum ProductionState
		{
			NonEffect,
			StartEffect,
			AnswerFlashStart,
			AnswerWhiteOut,
			AnswerWhiteOutEnd,
			AnswerHit,
			AnswerMiss,
			AnswerCancel,
			AnswerQuestionnaire
		}

		/// <summary>
		/// Share-text categories, listed in the order GetTweetTargetAnswer tries them, from most to
		/// least specific.
		/// </summary>
		private enum HitState
		{
			TripleAndConfidence,
			MaxRateAndConfidence,
			MaxRate,
			BigRate,
			Confidence,
			FreeRide,
			Normal
		}

		/// <summary>
		/// Result of GetTweetTargetAnswer: the chosen hit answer, the index of the chosen entry
		/// inside its answer_data_, and that entry's number; -1 means nothing has been chosen yet.
		/// </summary>
		private class TweetTargetData
		{
			public ProphecyAnswerData answer;

			public int answerIndex = -1;

			public int answerNumber = -1;

			public HitState state = HitState.Normal;
		}

		/// <summary>
		/// Effect instances and their "body" Animators; any GameObject left null here is spawned by
		/// CreateEffectSet and then filled in by its callback.
		/// </summary>
		[Serializable]
		private class EffectObj
		{
			public GameObject brackout_obj_;

			public Animator blackout_anima_;

			public GameObject confetti_obj_;

			public GameObject congratulation_obj_;

			public Animator congratulation_anima_;

			public GameObject just_obj_;

			public Animator just_anima_;

			public GameObject whiteout_obj_;

			public GameObject start_obj_;

			public Animator start_anima_;

			public GameObject miss_text_obj_;

			public Animator miss_text_anima_;

			public GameObject answer_cancel_obj_;

			public Animator answer_cancel_anima_;

			public GameObject answer_questionnaire_obj_;

			public Animator answer_questionnaire_anim_;

			public GameObject confidence_obj_;

			public Animator confidence_anima_;

			public GameObject freeride_obj_;
		}

		/// <summary>
		/// Avatar shown during the hit show; coordinator_ builds the texture drawn by avater_tex_,
		/// and fade_curve_ shapes the fade-in.
		/// </summary>
		[Serializable]
		private class AvaterObj
		{
			public GameObject base_obj_;

			public CharacterCoordinator coordinator_;

			public UITexture avater_tex_;

			public AnimationCurve fade_curve_;
		}

		[SerializeField]
		private EffectObj effect_obj_ = new EffectObj();

		[SerializeField]
		private AvaterObj avater_obj_ = new AvaterObj();

		[SerializeField]
		private GameObject jyan_pop_obj_;

		[SerializeField]
		private UILabel jyan_pop_label_;

		[SerializeField]
		private ButtonTemplate jyan_pop_button_;

		[SerializeField]
		private SetBinderTexture jyan_binder_;

		[SerializeField]
		private AnimationCurve flash_anima_curve_;

		[SerializeField]
		private Transform effect_base_trans_;

		[SerializeField]
		private ButtonTemplate review_button_;

		[SerializeField]
		private GameObject ballon_obj_;

		[SerializeField]
		private ButtonTemplate review_next_button_;

		[SerializeField]
		private GameObject review_base_obj_;

		[SerializeField]
		private SNSButton twitter_button_;

		[SerializeField]
		private SNSButton line_button_;

		[SerializeField]
		private SNSButton face_book_button_;

		[SerializeField]
		private GameObject center_line_obj_;

		[SerializeField]
		private List<GameObject> review_line_obj_ = new List<GameObject>();

		[SerializeField]
		private UILabel sns_share_label_;

		[SerializeField]
		private UISprite sns_reward_sprite_;

		[SerializeField]
		private GameObject frame_base_obj_;

		/// <summary>
		/// Running texture-load coroutine for the popup picture, kept so a later hide or reload can
		/// stop it.
		/// </summary>
		private IEnumerator loading_;

		private AnswerManager manager_;

		private AnswerProduction.ProductionState state_;

		/// <summary>
		/// Answer button indices that count as correct, taken from the scene controller when the
		/// show starts; the flash roulette stops on element 0.
		/// </summary>
		private List<int> correct_list_ = new List<int>();

		/// <summary>
		/// Index of the answer button the roulette lights next; it wraps at manager_.answer_num.
		/// </summary>
		private int flash_conter_;

		private TweenAlpha avater_slpha_tween_;

		private AnimatorStateInfo animator_state_;

		private bool avater_load_flag_;

		/// <summary>
		/// Seconds since the roulette began; sampled through flash_anima_curve_ to get the delay
		/// before each flash.
		/// </summary>
		private float curve_timer_;

		/// <summary>
		/// True while the roulette waits out curve_save_time_ before the next flash; false means
		/// the next frame samples a new delay.
		/// </summary>
		private bool curve_save_flag_;

		private float curve_save_time_;

		private float flash_action_timer_;

		/// <summary>
		/// Looping jingle started by the hit or miss show, kept so JingleSeStop can end it.
		/// </summary>
		private CriAtomExPlayback loop_se_;

		/// <summary>
		/// Count of sound cues already played in the current animation, so each cue fires only
		/// once.
		/// </summary>
		private int hit_se_count_;

		/// <summary>
		/// Every effect spawned through CreateEffect, so DespownCreateEffect can hand them back.
		/// </summary>
		private List<Transform> create_trans_list_ = new List<Transform>();

		/// <summary>
		/// Set once a reward request has finished with a handled code, so later tweet presses skip
		/// the server call.
		/// </summary>
		private bool already_tweet_reward_;

		private const string TextBankSceneName = "AnswerOn";

		private const float curve_end_time_ = 10f;

		/// <summary>
		/// manager_ must be set first, because CreateEffect and SnsTextDataSet both reach the
		/// effect manager and the question data through it. The avatar coroutine runs only on the
		/// first call. The jyan popup starts hidden, and the share texts are built last.
		/// </summary>
		public IEnumerator Initialize(AnswerManager manager)
		{
			manager_ = manager;
			if (!avater_load_flag_)
			{
				yield return StartCoroutine(AvaterTextureLoad());
			}
			CreateEffectSet();
			jyan_pop_button_.SetDelegate(BattleJyanPopupButton);
			review_next_button_.SetDelegate(ReviewNextButton);
			yield return BattleJyanPopupSetActive(false);
			SnsTextDataSet();
		}

		/// <summary>
		/// correct_list_ is replaced by the scene controller's hit numbers, which the roulette
		/// relies on later. hit_se_count_ goes back to 0 because StartEffectUpdate uses it to play
		/// its three cues in order.
		/// </summary>
		public void AnswerProductionStart()
		{
			correct_list_.Clear();
			correct_list_ = manager_.scene_controller_.AnswerHitNumber();
			// Puts a black backdrop behind the start cut-in and turns off any fade overlay.
			GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 1, 1f, 0);
			GameSystem.fade_controller.FadeOff();
			hit_se_count_ = 0;
			effect_obj_.start_obj_.SetActive(true);
			state_ = AnswerProduction.ProductionState.StartEffect;
		}

		/// <summary>
		/// Hides the start cut-in and the black backdrop and stops per-frame work;
		/// StartEffectUpdate keeps signalling FINISH until this or another state change.
		/// </summary>
		public void AnswerProductionExit()
		{
			effect_obj_.start_obj_.SetActive(false);
			GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
			state_ = AnswerProduction.ProductionState.NonEffect;
		}

		/// <summary>
		/// Resets the roulette counters so the delay curve is sampled again from time 0 and the
		/// lights start from button 0.
		/// </summary>
		public void AnswerFlashStart()
		{
			flash_conter_ = 0;
			curve_save_time_ = 0f;
			curve_timer_ = 0f;
			state_ = AnswerProduction.ProductionState.AnswerFlashStart;
		}

		/// <summary>
		/// Jumps straight to the roulette's end: the whiteout and blackout are hidden, and each
		/// correct button's loop effect is switched off and then on again. Every button's single
		/// hit flash is turned off, and nothing is sent to the scene controller.
		/// </summary>
		public void AnswerFlashSkipExit()
		{
			state_ = AnswerProduction.ProductionState.NonEffect;
			effect_obj_.whiteout_obj_.SetActive(false);
			effect_obj_.brackout_obj_.SetActive(false);
			for (int i = 0; i < correct_list_.Count; i++)
			{
				manager_.answer_button_list[correct_list_[i]].AnswerCorrectLoopEffectActive(false);
				manager_.answer_button_list[correct_list_[i]].AnswerCorrectLoopEffectActive(true);
			}
			for (int j = 0; j < manager_.answer_num; j++)
			{
				manager_.answer_button_list[j].AnswerHitEffect(false);
			}
		}

		/// <summary>
		/// Clears the loop effect on correct buttons and the hit flash on all buttons, leaving
		/// state_ unchanged.
		/// </summary>
		public void AnswerFlashReset()
		{
			for (int i = 0; i < correct_list_.Count; i++)
			{
				manager_.answer_button_list[correct_list_[i]].AnswerCorrectLoopEffectActive(false);
			}
			for (int j = 0; j < manager_.answer_num; j++)
			{
				manager_.answer_button_list[j].AnswerHitEffect(false);
			}
		}

		/// <summary>
		/// Starts the hit show; hit_se_count_ is reset so AnswerHitUpdate can play its three text
		/// and flash cues.
		/// </summary>
		public void AnswerHitEffectStart()
		{
			state_ = AnswerProduction.ProductionState.AnswerHit;
			hit_se_count_ = 0;
			effect_obj_.just_obj_.SetActive(true);
		}

		/// <summary>
		/// The background music stops first so that the looping miss jingle in loop_se_ plays
		/// alone; JingleSeStop ends it later.
		/// </summary>
		public void AnswerMissEffectStart()
		{
			AtomAudioPlayer.StopBGM();
			state_ = AnswerProduction.ProductionState.AnswerMiss;
			loop_se_ = AtomAudioPlayer.Play("ANSWER_MISS", true, false);
			AtomAudioPlayer.Play("ANSWER_MISS_TEXT", false, false);
			effect_obj_.miss_text_obj_.SetActive(true);
		}

		public void CongratulationEffectDisable()
		{
			effect_obj_.congratulation_obj_.SetActive(false);
		}

		public void ConfettiEffectDisable()
		{
			effect_obj_.confetti_obj_.SetActive(false);
		}

		/// <summary>
		/// Sets the avatar panel's drawing depth to 34.
		/// </summary>
		public void SetJustEffectDepth()
		{
			UIPanel component = avater_obj_.base_obj_.GetComponent<UIPanel>();
			component.depth = 34;
		}

		/// <summary>
		/// Shows the avatar at alpha 0 and tweens it to 1 over 0.7 seconds along fade_curve_.
		/// </summary>
		public void AvaterFadeIn()
		{
			avater_obj_.avater_tex_.alpha = 0f;
			avater_obj_.base_obj_.SetActive(true);
			avater_slpha_tween_ = TweenAlpha.Begin(avater_obj_.avater_tex_.gameObject, 0.7f, 0f);
			avater_slpha_tween_.from = 0f;
			avater_slpha_tween_.to = 1f;
			avater_slpha_tween_.animationCurve = avater_obj_.fade_curve_;
		}

		/// <summary>
		/// Hides the avatar and every effect instance, but does not change state_ or stop sounds.
		/// </summary>
		public void ProductionReset()
		{
			avater_obj_.base_obj_.SetActive(false);
			effect_obj_.brackout_obj_.SetActive(false);
			effect_obj_.confetti_obj_.SetActive(false);
			effect_obj_.congratulation_obj_.SetActive(false);
			effect_obj_.just_obj_.SetActive(false);
			effect_obj_.miss_text_obj_.SetActive(false);
			effect_obj_.start_obj_.SetActive(false);
			effect_obj_.whiteout_obj_.SetActive(false);
			effect_obj_.answer_cancel_obj_.SetActive(false);
			effect_obj_.answer_questionnaire_obj_.SetActive(false);
			effect_obj_.confidence_obj_.SetActive(false);
			effect_obj_.freeride_obj_.SetActive(false);
		}

		/// <summary>
		/// Every review and share widget is hidden, so only the jyan popup is shown, and only when
		/// active is true. Showing waits for LoadTexture to finish. Hiding stops any texture load
		/// still running.
		/// </summary>
		public IEnumerator BattleJyanPopupSetActive(bool active)
		{
			jyan_pop_button_.SetDelegate(BattleJyanPopupButton);
			jyan_pop_label_.text = GameTextList.GetTable("AnswerOn", "ANSWERON_JAN_TEXT_01").text;
			jyan_pop_obj_.SetActive(active);
			review_button_.gameObject.SetActive(false);
			int i;
			for (i = 0; i < review_line_obj_.Count; i++)
			{
				review_line_obj_[i].SetActive(false);
			}
			review_base_obj_.SetActive(false);
			review_next_button_.gameObject.SetActive(false);
			twitter_button_.gameObject.SetActive(false);
			line_button_.gameObject.SetActive(false);
			face_book_button_.gameObject.SetActive(false);
			sns_share_label_.gameObject.SetActive(false);
			sns_reward_sprite_.gameObject.SetActive(false);
			frame_base_obj_.SetActive(false);
			if (active)
			{
				yield return StartCoroutine(LoadTexture());
				yield break;
			}
			if (loading_ != null)
			{
				StopCoroutine(loading_);
				loading_ = null;
			}
			yield return 0;
		}

		/// <summary>
		/// Spawns each missing effect through CreateEffect; the callback stores the instance and,
		/// where it has one, the "body" Animator. answer_cancel and answer_questionnaire each get
		/// their own instance of the same "ef_answer_failure" prefab. ReSetQueue receives 3019 for
		/// the just effect and 3030 for the confidence and free-ride effects. Those two are also
		/// raised to y = 0.05 locally.
		/// </summary>
		private void CreateEffectSet()
		{
			if (effect_obj_.brackout_obj_ == null)
			{
				CreateEffect("ef_answer_brackout", delegate(Transform t)
				{
					effect_obj_.brackout_obj_ = t.gameObject;
					effect_obj_.blackout_anima_ = t.FindChild("body").GetComponent<Animator>();
				});
			}
			if (effect_obj_.confetti_obj_ == null)
			{
				CreateEffect("ef_answer_confetti", delegate(Transform t)
				{
					effect_obj_.confetti_obj_ = t.gameObject;
				});
			}
			if (effect_obj_.congratulation_obj_ == null)
			{
				CreateEffect("ef_answer_congratulation", delegate(Transform t)
				{
					effect_obj_.congratulation_obj_ = t.gameObject;
					effect_obj_.congratulation_anima_ = t.FindChild("body").GetComponent<Animator>();
				});
			}
			if (effect_obj_.just_obj_ == null)
			{
				CreateEffect("ef_answer_just_01", delegate(Transform t)
				{
					effect_obj_.just_obj_ = t.gameObject;
					effect_obj_.just_anima_ = t.FindChild("body").GetComponent<Animator>();
					t.GetComponent<EffectDepthSet>().ReSetQueue(3019);
				});
			}
			if (effect_obj_.whiteout_obj_ == null)
			{
				CreateEffect("ef_answer_whiteout", delegate(Transform t)
				{
					effect_obj_.whiteout_obj_ = t.gameObject;
				});
			}
			if (effect_obj_.start_obj_ == null)
			{
				CreateEffect("ef_answer_start", delegate(Transform t)
				{
					effect_obj_.start_obj_ = t.gameObject;
					effect_obj_.start_anima_ = t.FindChild("body").GetComponent<Animator>();
				});
			}
			if (effect_obj_.miss_text_obj_ == null)
			{
				CreateEffect("ef_answer_miss", delegate(Transform t)
				{
					effect_obj_.miss_text_obj_ = t.gameObject;
					effect_obj_.miss_text_anima_ = t.FindChild("body").GetComponent<Animator>();
				});
			}
			if (effect_obj_.answer_cancel_obj_ == null)
			{
				CreateEffect("ef_answer_failure", delegate(Transform t)
				{
					effect_obj_.answer_cancel_obj_ = t.gameObject;
					effect_obj_.answer_cancel_anima_ = t.FindChild("body").GetComponent<Animator>();
				});
			}
			if (effect_obj_.answer_questionnaire_obj_ == null)
			{
				CreateEffect("ef_answer_failure", delegate(Transform t)
				{
					effect_obj_.answer_questionnaire_obj_ = t.gameObject;
					effect_obj_.answer_questionnaire_anim_ = t.FindChild("body").GetComponent<Animator>();
				});
			}
			if (effect_obj_.confidence_obj_ == null)
			{
				CreateEffect("ef_answer_confidence", delegate(Transform t)
				{
					t.localPosition = new Vector3(0f, 0.05f, 0f);
					effect_obj_.confidence_obj_ = t.gameObject;
					effect_obj_.confidence_anima_ = t.FindChild("body").GetComponent<Animator>();
					t.GetComponent<EffectDepthSet>().ReSetQueue(3030);
				});
			}
			if (effect_obj_.freeride_obj_ == null)
			{
				CreateEffect("ef_answer_success", delegate(Transform t)
				{
					t.localPosition = new Vector3(0f, 0.05f, 0f);
					effect_obj_.freeride_obj_ = t.gameObject;
					t.GetComponent<EffectDepthSet>().ReSetQueue(3030);
				});
			}
		}

		/// <summary>
		/// If the effect manager returns null, the callback is skipped and the field stays null, so
		/// a later CreateEffectSet tries again. Otherwise the instance is hidden, parented under
		/// effect_base_trans_ at unit scale, and recorded for DespownCreateEffect before the
		/// callback runs.
		/// </summary>
		private void CreateEffect(string effect_name, System.Action<Transform> onCompleteCreate)
		{
			Transform transform = manager_.scene_controller_.effect_manager.Create(effect_name);
			if (transform == null)
			{
				return;
			}
			transform.gameObject.SetActive(false);
			transform.parent = effect_base_trans_;
			transform.localScale = Vector3.one;
			create_trans_list_.Add(transform);
			onCompleteCreate(transform);
		}

		/// <summary>
		/// Shows or hides the review layout: the popup, the next button, the three share buttons
		/// with their label and reward sprite, and the frame. The next button is moved to (-65,
		/// -81). When shown, the balloon stays hidden until LoadTexture finishes. When hidden, any
		/// texture load still running is stopped.
		/// </summary>
		public void ReviewJyanPopupSetActive(bool active)
		{
			review_base_obj_.SetActive(active);
			jyan_pop_button_.DelegateClear();
			review_next_button_.gameObject.SetActive(active);
			jyan_pop_obj_.SetActive(active);
			twitter_button_.gameObject.SetActive(active);
			line_button_.gameObject.SetActive(active);
			face_book_button_.gameObject.SetActive(active);
			sns_share_label_.gameObject.SetActive(active);
			sns_share_label_.text = GameTextList.GetTable("AnswerOn", "SNS_HIT_SHARE_TEXT_01").text;
			sns_reward_sprite_.gameObject.SetActive(active);
			frame_base_obj_.SetActive(active);
			center_line_obj_.SetActive(true);
			review_button_.gameObject.SetActive(false);
			for (int i = 0; i < review_line_obj_.Count; i++)
			{
				review_line_obj_[i].SetActive(false);
			}
			review_next_button_.transform.localPosition = new Vector3(-65f, -81f, 0f);
			jyan_pop_label_.text = GameTextList.GetTable("AnswerOn", "REVIEW_TEXT_02").text;
			if (active)
			{
				ballon_obj_.SetActive(false);
				StartCoroutine(LoadTexture());
			}
			else if (loading_ != null)
			{
				StopCoroutine(loading_);
				loading_ = null;
			}
		}

		/// <summary>
		/// Closes the jyan popup and tells the scene controller to move to its next step.
		/// </summary>
		private void BattleJyanPopupButton(int flag)
		{
			StartCoroutine(BattleJyanPopupSetActive(false));
			manager_.scene_controller_.next_state = AnswerState.EventFlag.NEXT;
		}

		private void ReviewNextButton(int flag)
		{
			manager_.scene_controller_.next_state = AnswerState.EventFlag.NEXT;
		}

		public void JingleSeStop()
		{
			loop_se_.Stop();
		}

		/// <summary>
		/// Plays the failure sound and the cancel animation; AnswerCancelUpdate enables the next
		/// button when it ends.
		/// </summary>
		public void AnswerCancelEffect()
		{
			state_ = AnswerProduction.ProductionState.AnswerCancel;
			AtomAudioPlayer.Play("ANSWER_TRANS_FAILURE", false, false);
			effect_obj_.answer_cancel_obj_.SetActive(true);
		}

		/// <summary>
		/// Same as AnswerCancelEffect, but with the separate questionnaire instance and its own
		/// animator.
		/// </summary>
		public void AnswerQuestionnaireEffect()
		{
			state_ = AnswerProduction.ProductionState.AnswerQuestionnaire;
			AtomAudioPlayer.Play("ANSWER_TRANS_FAILURE", false, false);
			effect_obj_.answer_questionnaire_obj_.SetActive(true);
		}

		public bool IsStateNonEffect()
		{
			return state_ == AnswerProduction.ProductionState.NonEffect;
		}

		/// <summary>
		/// Each spawned effect is set active again before being handed back to the effect manager;
		/// the list is then emptied. The references in effect_obj_ are not cleared.
		/// </summary>
		public void DespownCreateEffect()
		{
			for (int i = 0; i < create_trans_list_.Count; i++)
			{
				create_trans_list_[i].gameObject.SetActive(true);
				manager_.scene_controller_.effect_manager.Despawn(create_trans_list_[i]);
			}
			create_trans_list_.Clear();
		}

		/// <summary>
		/// Yields once, then builds the avatar texture in order: init, custom avatar, bind load,
		/// texture build. The base object is then hidden and the flag set, so later Initialize
		/// calls skip this step.
		/// </summary>
		private IEnumerator AvaterTextureLoad()
		{
			yield return new WaitForSeconds(0f);
			avater_obj_.avater_tex_.alpha = 0f;
			avater_obj_.coordinator_.Init(false);
			avater_obj_.coordinator_.CustomAvatar();
			yield return StartCoroutine(avater_obj_.coordinator_.LoadBind());
			yield return StartCoroutine(avater_obj_.coordinator_.MakeTex(null));
			avater_obj_.base_obj_.SetActive(false);
			avater_load_flag_ = true;
		}

		/// <summary>
		/// Disposes and destroys the coordinator component and clears the reference, so a second
		/// call does nothing.
		/// </summary>
		public void AvaterDestory()
		{
			if (avater_obj_.coordinator_ != null)
			{
				avater_obj_.coordinator_.Dispose();
				UnityEngine.Object.Destroy(avater_obj_.coordinator_);
				avater_obj_.coordinator_ = null;
			}
		}

		/// <summary>
		/// Waits at least one frame, and then until the popup object is active, so the texture goes
		/// onto a visible popup. Any earlier load is stopped so only one writes to jyan_binder_.
		/// loading_ is kept while the load runs so the hide paths can cancel it, and the balloon
		/// only appears after a load that finished.
		/// </summary>
		private IEnumerator LoadTexture()
		{
			do
			{
				yield return 0;
			}
			while (!jyan_pop_obj_.activeSelf);
			if (loading_ != null)
			{
				StopCoroutine(loading_);
				loading_ = null;
			}
			loading_ = jyan_binder_.LoadTexture(TextureList.GetFileName("TEACHER_JEAN"), delegate(SetBinderTexture p)
			{
				p.Apply();
			}, null);
			yield return StartCoroutine(loading_);
			loading_ = null;
			ballon_obj_.SetActive(true);
		}

		private void OnDestroy()
		{
			jyan_pop_button_.DelegateClear();
			review_button_.DelegateClear();
		}

		/// <summary>
		/// Per-frame step for the current phase; a handler moves on either by changing state_ or by
		/// signalling the scene controller.
		/// </summary>
		private void Update()
		{
			switch (state_)
			{
			case AnswerProduction.ProductionState.StartEffect:
				StartEffectUpdate();
				break;
			case AnswerProduction.ProductionState.AnswerFlashStart:
				AnswerFlashStartUpdate();
				break;
			case AnswerProduction.ProductionState.AnswerWhiteOut:
				AnswerWhiteOutUpdate();
				break;
			case AnswerProduction.ProductionState.AnswerWhiteOutEnd:
				AnswerWhiteOutEndUpdate();
				break;
			case AnswerProduction.ProductionState.AnswerHit:
				AnswerHitUpdate();
				break;
			case AnswerProduction.ProductionState.AnswerMiss:
				AnswerMissUpdate();
				break;
			case AnswerProduction.ProductionState.AnswerCancel:
				AnswerCancelUpdate();
				break;
			case AnswerProduction.ProductionState.AnswerQuestionnaire:
				AnswerQuestionnaireUpdate();
				break;
			}
		}

		/// <summary>
		/// The else-if chain plays at most one cue per frame, in order, at normalized times 0, 0.15
		/// and 0.6, with hit_se_count_ stepping from 0 to 3. Once the cut-in reaches 1.0, FINISH is
		/// sent every frame, because state_ is not changed here.
		/// </summary>
		private void StartEffectUpdate()
		{
			animator_state_ = effect_obj_.start_anima_.GetCurrentAnimatorStateInfo(0);
			if (animator_state_.normalizedTime >= 0f && hit_se_count_ == 0)
			{
				hit_se_count_++;
				AtomAudioPlayer.Play("ANSWER_START_CUTIN", false, false);
			}
			else if (animator_state_.normalizedTime >= 0.15f && hit_se_count_ == 1)
			{
				hit_se_count_++;
				AtomAudioPlayer.Play("ANSWER_START_CUTIN", false, false);
			}
			else if (animator_state_.normalizedTime >= 0.6f && hit_se_count_ == 2)
			{
				hit_se_count_++;
				AtomAudioPlayer.Play("ANSWER_START_FLASH", false, false);
			}
			if (animator_state_.normalizedTime >= 1f)
			{
				manager_.scene_controller_.next_state = AnswerState.EventFlag.FINISH;
			}
		}

		/// <summary>
		/// Runs the roulette in two frame types. A setup frame shows the blackout and samples
		/// flash_anima_curve_ at curve_timer_ / 10 to get a wait in seconds. Later frames count up
		/// to that wait and then either stop or light the next button. Example: with answer_num 4
		/// and correct_list_[0] = 2, buttons light 0, 1, 2, 3, 0, and so on. The roulette only
		/// stops once the sampled wait is at least 0.6 s and the counter is on 2. correct_list_
		/// must hold at least one index.
		/// </summary>
		private void AnswerFlashStartUpdate()
		{
			curve_timer_ += Time.deltaTime;
			if (!curve_save_flag_)
			{
				if (!effect_obj_.brackout_obj_.activeSelf)
				{
					effect_obj_.brackout_obj_.SetActive(true);
				}
				curve_save_flag_ = true;
				flash_action_timer_ = 0f;
				curve_save_time_ = flash_anima_curve_.Evaluate(curve_timer_ / 10f);
				return;
			}
			flash_action_timer_ += Time.deltaTime;
			if (flash_action_timer_ >= curve_save_time_)
			{
				curve_save_flag_ = false;
				// Stop condition: the delay has slowed to 0.6 s or more and the counter sits on
				// the first correct button. Whiteout replaces blackout, and the correct buttons'
				// loop effects are restarted.
				if (curve_save_time_ >= 0.6f && flash_conter_ == correct_list_[0])
				{
					effect_obj_.whiteout_obj_.SetActive(true);
					effect_obj_.brackout_obj_.SetActive(false);
					for (int i = 0; i < correct_list_.Count; i++)
					{
						manager_.answer_button_list[correct_list_[i]].AnswerCorrectLoopEffectActive(false);
						manager_.answer_button_list[correct_list_[i]].AnswerCorrectLoopEffectActive(true);
					}
					AtomAudioPlayer.Play("ANSWER_ROULETTE_END", false, false);
					state_ = AnswerProduction.ProductionState.AnswerWhiteOut;
					return;
				}
				// The flash is turned off and then on, so a button that is still flashing starts
				// again; the counter then moves on and wraps to 0 after the last answer.
				manager_.answer_button_list[flash_conter_].AnswerHitEffect(false);
				manager_.answer_button_list[flash_conter_].AnswerHitEffect(true);
				AtomAudioPlayer.Play("ANSWER_ROULETTE", false, false);
				flash_conter_++;
				if (flash_conter_ >= manager_.answer_num)
				{
					flash_conter_ = 0;
				}
			}
		}

		/// <summary>
		/// Waits until no correct button still shows its hit flash and the whiteout object has
		/// switched itself off.
		/// </summary>
		private void AnswerWhiteOutUpdate()
		{
			for (int i = 0; i < correct_list_.Count; i++)
			{
				if (manager_.answer_button_list[correct_list_[i]].AnswerHitEffectGetActive())
				{
					return;
				}
			}
			if (!effect_obj_.whiteout_obj_.activeSelf)
			{
				state_ = AnswerProduction.ProductionState.AnswerWhiteOutEnd;
			}
		}

		/// <summary>
		/// The whiteout is already inactive on entry, so this ends the roulette on the next frame
		/// and signals FINISH.
		/// </summary>
		private void AnswerWhiteOutEndUpdate()
		{
			if (!effect_obj_.whiteout_obj_.activeSelf)
			{
				state_ = AnswerProduction.ProductionState.NonEffect;
				manager_.scene_controller_.next_state = AnswerState.EventFlag.FINISH;
			}
		}

		/// <summary>
		/// Plays cues at normalized times 0.15, 0.4 and 0.65 of the just animation, in the same
		/// one-per-frame way as StartEffectUpdate. From 0.75 it shows the confidence effect, or,
		/// when there is no confidence hit, the free-ride effect if any free-ride friends exist. At
		/// 0.85 it starts the congratulation.
		/// </summary>
		private void AnswerHitUpdate()
		{
			animator_state_ = effect_obj_.just_anima_.GetCurrentAnimatorStateInfo(0);
			if (animator_state_.normalizedTime >= 0.15f && hit_se_count_ == 0)
			{
				hit_se_count_++;
				AtomAudioPlayer.Play("ANSWER_HIT_TEXT", false, false);
			}
			else if (animator_state_.normalizedTime >= 0.4f && hit_se_count_ == 1)
			{
				hit_se_count_++;
				AtomAudioPlayer.Play("ANSWER_HIT_TEXT", false, false);
			}
			else if (animator_state_.normalizedTime >= 0.65f && hit_se_count_ == 2)
			{
				hit_se_count_++;
				AtomAudioPlayer.Play("ANSWER_HIT_FLASH_CHAR", false, false);
			}
			if (animator_state_.normalizedTime >= 0.75f && (!effect_obj_.confidence_obj_.activeSelf || !effect_obj_.freeride_obj_.activeSelf))
			{
				if (manager_.scene_controller_.AnswerConfidenceHitCheck())
				{
					effect_obj_.confidence_obj_.SetActive(true);
				}
				else if (manager_.scene_controller_.free_ride_friends.Count > 0)
				{
					effect_obj_.freeride_obj_.SetActive(true);
				}
			}
			// The activeSelf check makes this run once: the music stops, the hit jingle loops in
			// loop_se_, and the bravo cue is scheduled one second later.
			if (animator_state_.normalizedTime >= 0.85f && !effect_obj_.congratulation_obj_.activeSelf)
			{
				AtomAudioPlayer.StopBGM();
				loop_se_ = AtomAudioPlayer.Play("ANSWER_HIT", true, false);
				Debug.LogWarning("PlaySE ANSWER_HIT");
				StartCoroutine(BravoSePlay());
				effect_obj_.congratulation_obj_.SetActive(true);
			}
			// Once the congratulation animation finishes, confetti and the next button appear and
			// the per-frame work stops.
			if (effect_obj_.just_obj_.activeSelf && effect_obj_.congratulation_obj_.activeSelf)
			{
				animator_state_ = effect_obj_.congratulation_anima_.GetCurrentAnimatorStateInfo(0);
				if (animator_state_.normalizedTime >= 1f)
				{
					effect_obj_.confetti_obj_.SetActive(true);
					manager_.NextStateButtonActive(true);
					state_ = AnswerProduction.ProductionState.NonEffect;
				}
			}
		}

		private IEnumerator BravoSePlay()
		{
			yield return new WaitForSeconds(1.0f);
			AtomAudioPlayer.Play("ANSWER_HIT_BRAVO", false, false);
		}

		/// <summary>
		/// The next button is enabled once the miss text animation reaches its end; the miss jingle
		/// keeps looping.
		/// </summary>
		private void AnswerMissUpdate()
		{
			animator_state_ = effect_obj_.miss_text_anima_.GetCurrentAnimatorStateInfo(0);
			if (animator_state_.normalizedTime >= 1f)
			{
				state_ = AnswerProduction.ProductionState.NonEffect;
				manager_.NextStateButtonActive(true);
			}
		}

		private void AnswerCancelUpdate()
		{
			animator_state_ = effect_obj_.answer_cancel_anima_.GetCurrentAnimatorStateInfo(0);
			if (animator_state_.normalizedTime >= 1f)
			{
				state_ = AnswerProduction.ProductionState.NonEffect;
				manager_.NextStateButtonActive(true);
			}
		}

		private void AnswerQuestionnaireUpdate()
		{
			animator_state_ = effect_obj_.answer_questionnaire_anim_.GetCurrentAnimatorStateInfo(0);
			if (animator_state_.normalizedTime >= 1f)
			{
				state_ = AnswerProduction.ProductionState.NonEffect;
				manager_.NextStateButtonActive(true);
			}
		}

		/// <summary>
		/// Builds the texts for the three share buttons. On a hit, GetTweetTargetAnswer picks the
		/// answer, and its category picks a sub-text that goes into the tweet base template. On a
		/// miss, the first missed answer is used and the templates take no sub-text. Line breaks
		/// and BB codes are removed from the answer word before formatting. Each button also gets
		/// questionData.index as its log parameter.
		/// </summary>
		private void SnsTextDataSet()
		{
			ProphecyData questionData = manager_.scene_controller_.GetQuestionData();
			string empty = string.Empty;
			TweetTargetData tweetTargetData;
			string format;
			if (manager_.scene_controller_.AnswerHitCheck())
			{
				tweetTargetData = GetTweetTargetAnswer();
				format = null;
				switch (tweetTargetData.state)
				{
				case HitState.TripleAndConfidence:
				{
					GameTextBank.TextTable table5 = GameTextBank.GameTextList.GetTable("Twitter", "TW_ANSWER_HIT_TRIPLE_AND_CONFIDENCE");
					format = table5.text;
					break;
				}
				case HitState.MaxRateAndConfidence:
				{
					GameTextBank.TextTable table4 = GameTextBank.GameTextList.GetTable("Twitter", "TW_ANSWER_HIT_MAX_RATE_AND_CONFIDENCE");
					format = table4.text;
					break;
				}
				case HitState.MaxRate:
				{
					GameTextBank.TextTable table3 = GameTextBank.GameTextList.GetTable("Twitter", "TW_ANSWER_HIT_MAX_RATE");
					format = table3.text;
					break;
				}
				case HitState.BigRate:
				{
					GameTextBank.TextTable table2 = GameTextBank.GameTextList.GetTable("Twitter", "TW_ANSWER_HIT_BIG_RATE");
					format = table2.text;
					break;
				}
				case HitState.Confidence:
				{
					GameTextBank.TextTable table6 = GameTextBank.GameTextList.GetTable("Twitter", "TW_ANSWER_HIT_CONFIDENCE");
					format = table6.text;
					break;
				}
				case HitState.FreeRide:
				{
					// The sub-text for a free ride takes the name of the friend whose id matches
					// the chosen entry's free_ride_id.
					int free_ride_id = tweetTargetData.answer.answer_data_[tweetTargetData.answerIndex].free_ride_id;
					GameTextBank.TextTable table = GameTextBank.GameTextList.GetTable("Twitter", "TW_ANSWER_HIT_FREE_RIDE");
					format = table.text;
					List<AnswerFriendData> free_ride_friends = manager_.scene_controller_.free_ride_friends;
					AnswerFriendData answerFriendData = free_ride_friends.Find((AnswerFriendData p) => p.friend_.friendId == free_ride_id);
					format = string.Format(format, answerFriendData.friend_.friendName);
					break;
				}
				case HitState.Normal:
				{
					GameTextBank.TextTable table7 = GameTextBank.GameTextList.GetTable("Twitter", "TW_ANSWER_HIT_NORMAL");
					format = table7.text;
					break;
				}
				}
				empty = tweetTargetData.answer.answer_word.Replace("\r\n", "\n").Replace("\n", string.Empty);
				empty = InterdictionTextCheck.RemoveBBCode(empty);
				string text = questionData.test_title.Replace("\r\n", "\n").Replace("\n", string.Empty);
				text = InterdictionTextCheck.RemoveBBCode(text);
				// Long titles are cut: a 60-character title keeps its first 48 characters and then
				// the ellipsis text from the table.
				if (text.Length > 48)
				{
					GameTextBank.TextTable table8 = GameTextBank.GameTextList.GetTable("Twitter", "TW_ANSWER_HIT_ELLIPSIS");
					string text2 = table8.text;
					text = text.Substring(0, 48) + text2;
				}
				int number = tweetTargetData.answerNumber;
				twitter_button_.cs_log_param = questionData.index;
				// The base tweet text is formatted with these arguments: question index, answer
				// number, answer word, index again, the shortened title, and the category
				// sub-text.
				twitter_button_.SetText(string.Format(GameTextBank.GameTextList.GetTable("Twitter", "TW_ANSWER_HIT_BASE").text, questionData.index, number, empty, questionData.index, text, format));
				twitter_button_.SetBeforeCallback(OnPushAnswerHitTweet);
				line_button_.cs_log_param = questionData.index;
				line_button_.SetText(string.Format(GameTextBank.GameTextList.GetTable("LINE", "LINE_ANSWER_HIT").text, questionData.index, number, empty, questionData.index));
				face_book_button_.cs_log_param = questionData.index;
				face_book_button_.SetText(string.Format(GameTextBank.GameTextList.GetTable("Facebook", "FB_ANSWER_HIT").text, questionData.index, number, empty, questionData.index));
			}
			else
			{
				List<ProphecyAnswerData> list = new List<ProphecyAnswerData>();
				list = manager_.scene_controller_.AnswerMissData();
				List<int> list2 = new List<int>();
				list2 = manager_.scene_controller_.AnswerMissNumber();
				// Miss numbers are converted to 1-based for display, so index 0 is shown as 1.
				int number2 = list2[0] + 1;
				empty = list[0].answer_word;
				empty = empty.Replace("\r\n", "\n").Replace("\n", string.Empty);
				empty = InterdictionTextCheck.RemoveBBCode(empty);
				twitter_button_.cs_log_param = questionData.index;
				twitter_button_.SetText(string.Format(GameTextBank.GameTextList.GetTable("Twitter", "TW_ANSWER_MISS").text, questionData.index, number2, empty, questionData.index));
				line_button_.cs_log_param = questionData.index;
				line_button_.SetText(string.Format(GameTextBank.GameTextList.GetTable("LINE", "LINE_ANSWER_MISS").text, questionData.index, number2, empty, questionData.index));
				face_book_button_.cs_log_param = questionData.index;
				face_book_button_.SetText(string.Format(GameTextBank.GameTextList.GetTable("Facebook", "FB_ANSWER_MISS").text, questionData.index, number2, empty, questionData.index));
			}
		}

		/// <summary>
		/// Picks the hit answer to share, trying categories in priority order. Inside each Find
		/// predicate, answerIndex is set as a side effect, so it ends on the matched entry. If
		/// nothing matches it is -1, and the next step overwrites it. hitData must not be empty,
		/// because the Normal fallback reads hitData[0].
		/// </summary>
		private TweetTargetData GetTweetTargetAnswer()
		{
			TweetTargetData tweetTargetData = new TweetTargetData();
			List<ProphecyAnswerData> hitData = manager_.scene_controller_.AnswerHitData();
			if (tweetTargetData.answer == null)
			{
				// Collects every entry across all hit answers with a bet_odds_rate of exactly
				// 99.9, then looks among them for one with confidence_flag 1. Example: answer A
				// has entries at rates 10 and 99.9, where the 99.9 entry is flagged. Answer B has
				// one 99.9 entry. The list then holds two entries, A is chosen at index 1, and the
				// state is MaxRateAndConfidence; three or more 99.9 entries would give
				// TripleAndConfidence.
				List<ProphecyAnswerData.Data> list = new List<ProphecyAnswerData.Data>();
				for (int i = 0; i < hitData.Count; i++)
				{
					list.AddRange(hitData[i].answer_data_.FindAll((ProphecyAnswerData.Data a) => a.bet_odds_rate == 99.9));
				}
				ProphecyAnswerData.Data confidence = list.Find((ProphecyAnswerData.Data a) => a.confidence_flag == 1);
				tweetTargetData.answer = hitData.Find(delegate(ProphecyAnswerData p)
				{
					// The match is by object reference, so only the exact confidence entry found
					// above counts.
					tweetTargetData.answerIndex = p.answer_data_.FindIndex((ProphecyAnswerData.Data a) => confidence != null && (object)a == (object)confidence);
					return tweetTargetData.answerIndex >= 0;
				});
				if (tweetTargetData.answer != null)
				{
					if (list.Count >= 3)
					{
						tweetTargetData.state = HitState.TripleAndConfidence;
					}
					else
					{
						tweetTargetData.state = HitState.MaxRateAndConfidence;
					}
				}
			}
			if (tweetTargetData.answer == null)
			{
				tweetTargetData.state = HitState.MaxRate;
				tweetTargetData.answer = hitData.Find((ProphecyAnswerData p) => {
					tweetTargetData.answerIndex = p.answer_data_.FindIndex((ProphecyAnswerData.Data a) => a.bet_odds_rate == 99.9);
					return tweetTargetData.answerIndex >= 0;
				});
			}
			// Next tries the first entry at a rate of 50.0 or more, then the first flagged entry.
			if (tweetTargetData.answer == null)
			{
				tweetTargetData.state = HitState.BigRate;
				tweetTargetData.answer = hitData.Find((ProphecyAnswerData p) => {
					tweetTargetData.answerIndex = p.answer_data_.FindIndex((ProphecyAnswerData.Data a) => a.bet_odds_rate >= 50.0);
					return tweetTargetData.answerIndex >= 0;
				});
			}
			if (tweetTargetData.answer == null)
			{
				tweetTargetData.state = HitState.Confidence;
				tweetTargetData.answer = hitData.Find((ProphecyAnswerData p) => {
					tweetTargetData.answerIndex = p.answer_data_.FindIndex((ProphecyAnswerData.Data a) => a.confidence_flag == 1);
					return tweetTargetData.answerIndex >= 0;
				});
			}
			// Free ride only matches an entry whose free_ride_id is non-zero and belongs to a
			// friend in the scene controller's free-ride list.
			if (tweetTargetData.answer == null)
			{
				List<AnswerFriendData> free_ride_friends = manager_.scene_controller_.free_ride_friends;
				tweetTargetData.state = HitState.FreeRide;
				tweetTargetData.answer = hitData.Find(delegate(ProphecyAnswerData p)
				{
					tweetTargetData.answerIndex = p.answer_data_.FindIndex((ProphecyAnswerData.Data a) => a.free_ride_id != 0 && free_ride_friends.Exists((AnswerFriendData f) => f.friend_.friendId == a.free_ride_id));
					return tweetTargetData.answerIndex >= 0;
				});
			}
			if (tweetTargetData.answer == null)
			{
				tweetTargetData.state = HitState.Normal;
				tweetTargetData.answer = hitData[0];
				tweetTargetData.answerIndex = 0;
			}
			// The number shown in the share texts comes from the chosen entry.
			tweetTargetData.answerNumber = ((tweetTargetData.answer != null) ? tweetTargetData.answer.answer_data_[tweetTargetData.answerIndex].number : 0);
			return tweetTargetData;
		}

		/// <summary>
		/// Before-callback of the tweet button: the first press goes through the reward request,
		/// and later presses call callback straight away.
		/// </summary>
		private void OnPushAnswerHitTweet(System.Action callback)
		{
			if (already_tweet_reward_)
			{
				callback();
			}
			else
			{
				StartCoroutine(CallAnswerHitTweetAPI(callback));
			}
		}

		/// <summary>
		/// Posts the question index to the reward API and then hands control back through callback.
		/// Code 20161 shows the already-rewarded text; 20160, 20008 and 20014 show the standard
		/// error popup. Code 0 reports rewards. Any other code clears already_tweet_reward_ and
		/// retries the whole request when its popup closes, so only handled codes mark the reward
		/// as done.
		/// </summary>
		private IEnumerator CallAnswerHitTweetAPI(System.Action callback)
		{
			ProphecyData questionData = manager_.scene_controller_.GetQuestionData();
			GetAnswerTweetRewardAPI api = new GetAnswerTweetRewardAPI(this);
			GetAnswerTweetRewardAPI.PostParam param = new GetAnswerTweetRewardAPI.PostParam();
			param.predictId = questionData.index;
			api.SetPostParam(param);
			yield return StartCoroutine(api.RequestToPost());
			already_tweet_reward_ = true;
			int code = api.data.code;
			string empty = string.Empty;
			switch (code)
			{
			case 20161:
			{
				empty = GameTextBank.GameTextList.GetTable("AnswerOn", "ANSWER_ON_TWEET_REWARD_ALREADY").text;
				GameSystem.popup_manager.SetPopup(0, new Vector2(600f, 350f), true, false, empty, null, null, null, true, 400, delegate
				{
					callback();
				}, default(Color), default(Vector3), false);
				yield break;
			}
			case 20160:
			case 20008:
			case 20014:
				API.ErrorCodeList.ErrorCodePopup(code, 400, null, delegate
				{
					callback();
				}, 100, null, default(Color));
				yield break;
			case 0:
				break;
			default:
				already_tweet_reward_ = false;
				API.ErrorCodeList.ErrorCodePopup(code, 400, null, delegate
				{
					StartCoroutine(CallAnswerHitTweetAPI(callback));
				}, 100, null, default(Color));
				yield break;
			}
			// On success each reward name goes on its own line; the final character, left by the
			// line break after the last name, is dropped before it goes into the reward template.
			// With no rewards a warning is logged and callback runs without a popup.
			if (api.data.presentList != null && api.data.presentList.Count > 0)
			{
				StringBuilder stringBuilder = new StringBuilder();
				GameTextBank.TextTable table = GameTextBank.GameTextList.GetTable("AnswerOn", "ANSWER_ON_TWEET_REWARD_FMT");
				empty = table.text;
				for (int i = 0; i < api.data.presentList.Count; i++)
				{
					stringBuilder.AppendLine(api.data.presentList[i].rewardName);
				}
				string text = stringBuilder.ToString();
				empty = string.Format(empty, text.Substring(0, text.Length - 1));
				GameSystem.popup_manager.SetPopup(0, new Vector2(600f, 350f), true, false, empty, null, null, null, true, 400, delegate
				{
					callback();
				}, default(Color), default(Vector3), false);
			}
			else
			{
				Debug.LogWarning("/prediction/socialReward : Is empty or null 'presentList'.");
				callback();
			}
		}
	}
}

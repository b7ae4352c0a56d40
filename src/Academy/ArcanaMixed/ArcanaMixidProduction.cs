/*
 * Plays the fusion presentation for one arcana as a state machine driven by Update. It loads the
 * first material's image, shows it with the status panel, shrinks it into a ball effect, then
 * starts the exp gauge here and the evp gauge in ArcanaEvpUp. WaitArcanaStatus waits for both
 * gauges, pauses one second, optionally plays the rank-up flash and view animation, and then shows
 * a next button. MixidNextButton either hands over to the rank-up production through
 * ArcanaMixedControl or tears everything down and fires the caller's end callback.
 * skip_acceptance_ gates skipping, which jumps straight to the gauge stage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CRI;
using Academy;
using Academy.Arcana;
using Academy.Common;
using Academy.Summon;
using Academy.UI;

using UnityEngine;

namespace Academy.ArcanaMixed
{
	public class ArcanaMixidProduction : MonoBehaviour
	{
		[SerializeField]
		private UITexture base_arcana_texture_;
		
		[SerializeField]
		private GameObject mixid_start_popup_;
		
		[SerializeField]
		private GameObject base_arcana_effect_;
		
		[SerializeField]
		private GameObject card_center_end_effect_;
		
		[SerializeField]
		private GameObject arcana_status_object_;
		
		[SerializeField]
		private ArcanaMixidStatus arcana_status_;
		
		[SerializeField]
		private ButtonTemplate evp_up_end_button_;
		
		[SerializeField]
		private ButtonTemplate skip_button_;
		
		[SerializeField]
		private AnimationCurve arcana_scale_curve_;
		
		[SerializeField]
		private GameObject arnaca_scale_eff_obj_;
		
		[SerializeField]
		private Animator arcana_scale_anima_;
		
		[SerializeField]
		private UISprite back_sprite_;
		
		[SerializeField]
		private GameObject status_flash_obj_;
		
		[SerializeField]
		private ArcanaViewBase arcana_view_base_;
		
		[SerializeField]
		private ButtonTemplate next_button_;
		
		[SerializeField]
		private GameObject arcana_back_eff_obj_;
		
		[SerializeField]
		private EffectDepthSet ball_eff_depth_;

		private ArcanaMixedControl mixid_control_;

		public Academy.Summon.UserSummonArcanaData result_arcana_data
		{
			get
			{
				return this.result_arcana_data_;
			}
		}

		/// <summary>
		/// Fusion result shared with ArcanaEvpUp; its exp is kept as get_mixid_exp_ for the rank-up
		/// production.
		/// </summary>
		private Academy.Summon.UserSummonArcanaData result_arcana_data_ = new Academy.Summon.UserSummonArcanaData();
		
		[System.Serializable]
		private class IconPosition
		{
			[SerializeField]
			public UnityEngine.Vector3[] icon_pos_;
		}

		private int base_arcana_id_;
		
		/// <summary>
		/// Holds the caller's list itself, not a copy, so clearing it in Skip or OnDestroy also
		/// empties the caller's list.
		/// </summary>
		private List<int> mixis_arcana_id_list_ = new List<int>();
		
		private ArcanaData base_arcana_data_;
		
		/// <summary>
		/// The Update helpers act only in the ArcanaScale and ArcanaStatusView states; every other
		/// state makes them idle.
		/// </summary>
		private ArcanaMixidProduction.ArcanaEvpState state_;
		
		/// <summary>
		/// Copied from ArcanaEvpUp when the gauges start; chooses between the rank-up path and the
		/// plain finish.
		/// </summary>
		private bool rankup_flag_;
		
		/// <summary>
		/// Seconds spent in ArcanaStatusView after both gauges finished, compared against
		/// arcana_status_time_.
		/// </summary>
		private float timer_;
		
		private float arcana_status_time_ = 1f;
		
		private AnimatorStateInfo card_center_effect_state_;
		
		/// <summary>
		/// The caller's end callback, wrapped so that the exp gauge is stopped before it runs.
		/// </summary>
		private ButtonTemplate.DelegateFlag end_method_;
		
		private int rankup_panel_depth_;
		
		private Texture2D arcana_tex_;
		
		/// <summary>
		/// True from the texture load until a skip or the closing pause; MixidSkip and
		/// ArcanaMixidEffect do nothing while it is false.
		/// </summary>
		private bool skip_acceptance_;
		
		private TweenScale arcana_scale_tween_;
		
		private AnimatorStateInfo scale_state_info_;

		public bool exp_gaugeup_end
		{
			get
			{
				return this.exp_gaugeup_end_;
			}
			set
			{
				this.exp_gaugeup_end_ = value;
			}
		}

		private enum ArcanaEvpState
		{
			Wait,
			PopupView,
			BaseArcanaView,
			ArcanaCardAnima,
			ArcanaCardView,
			ArcanaStatusView,
			ArcanaScale,
			ArcanaAnimaWait
		}

		private List<Transform> arcana_icon_list_ = new List<Transform>();
		
		private List<Transform> arcana_effect_list_ = new List<Transform>();
		
		private int get_mixid_exp_;
		
		/// <summary>
		/// Set by the exp gauge's completion callback or by ExpGaugeUpStop; WaitArcanaStatus waits
		/// for it.
		/// </summary>
		private bool exp_gaugeup_end_;

		/// <summary>
		/// Resets all stage state, prepares the view invisibly at alpha 0 and starts the texture
		/// coroutine; nothing becomes visible until that coroutine calls ArcanaMixidPopup.
		/// </summary>
		public void ArcanaMixidStart(ArcanaMixedControl control, int arcana_id, List<int> mixid_arcana_id_list, Academy.Summon.UserSummonArcanaData result_arcana_data, int panel_depth = 0xA, ButtonTemplate.DelegateFlag end_method = null)
		{
			this.result_arcana_data_ = result_arcana_data;
			control.arcana_evp_up.EndEvpBarEffect();
			this.back_sprite_.alpha = 0f;
			this.base_arcana_id_ = arcana_id;
			this.mixis_arcana_id_list_ = mixid_arcana_id_list;
			this.mixid_control_ = control;
			this.end_method_ = delegate(int flag)
			{
				this.ExpGaugeUpStop();
				if (end_method != null)
				{
					end_method(flag);
				}
			};
			this.rankup_panel_depth_ = panel_depth;
			int suit = GameSystem.arcana_manager.GetSuit(this.base_arcana_id_);
			this.skip_button_.SetDelegate(new ButtonTemplate.DelegateFlag(this.MixidSkip));
			this.next_button_.SetDelegate(new ButtonTemplate.DelegateFlag(this.MixidNextButton));
			this.next_button_.gameObject.SetActive(false);
			// The render queue follows the panel depth: depth 10 gives 3001.
			this.ball_eff_depth_.ReSetQueue(2991 + panel_depth);
			this.base_arcana_data_ = GameSystem.arcana_manager.arcana_data[suit];
			this.get_mixid_exp_ = this.result_arcana_data_.exp;
			this.arcana_status_.SetGaugeUp(this.base_arcana_data_.rank, this.base_arcana_data_.level, this.base_arcana_data_.exp, this.base_arcana_data_.max_exp);
			this.arcana_view_base_.ArcanaViewPanelDepth(panel_depth, 1);
			this.arcana_view_base_.ArcanaViewPanelAlpha(0f);
			this.arcana_view_base_.ArcanaTextureActiveSet(true);
			this.arcana_view_base_.ArcanaDataActiveSet(true);
			this.arcana_view_base_.ArcanaDataSet(this.base_arcana_data_.id);
			this.status_flash_obj_.GetComponent<EffectDepthSet>().ReSetSortingOrder(10);
			this.base_arcana_texture_.gameObject.SetActive(false);
			this.ArcanaMixidReset();
			base.StartCoroutine(this.GetMixidArcanaTexture(delegate()
			{
				this.ArcanaMixidPopup();
			}));
		}

		/// <summary>
		/// MixidSkip acts only if skipping is still accepted; the rest runs regardless, forcing the
		/// end state and then resetting everything, including the loaded texture.
		/// </summary>
		public void Skip()
		{
			this.MixidSkip(0);
			this.ArcanaAnimationEnd();
			if (null != this.mixid_control_)
			{
				this.mixid_control_.arcana_evp_up.EndEvpBarEffect();
			}
			this.back_sprite_.alpha = 0f;
			this.mixis_arcana_id_list_.Clear();
			this.next_button_.gameObject.SetActive(false);
			this.arcana_view_base_.ArcanaViewPanelAlpha(0f);
			this.base_arcana_texture_.gameObject.SetActive(false);
			this.TextureReset();
			this.ArcanaMixidReset();
		}

		/// <summary>
		/// Also marks the gauge finished, so WaitArcanaStatus can continue without the completion
		/// callback.
		/// </summary>
		public void ExpGaugeUpStop()
		{
			this.arcana_status_.ExpGaugeUpStop();
			this.exp_gaugeup_end_ = true;
		}

		public void ArcanaTextureDestroy()
		{
			if (this.arcana_tex_ != null)
			{
				// A Texture2D created at runtime stays in memory until it is destroyed explicitly,
				// so each new load and OnDestroy release it here.
				UnityEngine.Object.Destroy(this.arcana_tex_);
				this.arcana_tex_ = null;
			}
		}

		public void ActiveArcanaCardWeekEffect(bool in_active)
		{
			this.arcana_status_.arcana_card.SetActiveWeekEffect(in_active, this.base_arcana_data_);
		}

		private IEnumerator GetMixidArcanaTexture(Action in_complete)
		{
			yield return base.StartCoroutine(this.LoadCpk(in_complete));
			yield break;
		}

		private IEnumerator LoadCpk(Action in_complete)
		{
			yield return base.StartCoroutine(this.LoadTexture());
			this.arcana_status_.DataSet(this.base_arcana_data_, this.result_arcana_data_, true);
			in_complete();
			yield break;
		}

		/// <summary>
		/// Needs at least one id in mixis_arcana_id_list_, and only the first id's image is loaded.
		/// LoadImage resizes the 0x0 texture; if the file is missing, an error is logged and the
		/// empty texture is shown anyway. Apply(true, true) builds mipmaps and drops the CPU-side
		/// copy, and the file buffer is removed from the binder afterwards.
		/// </summary>
		private IEnumerator LoadTexture()
		{
			this.ArcanaTextureDestroy();
			string name = string.Empty;
			name = GameSystem.arcana_manager.GetArcanaUpSpriteName(this.mixis_arcana_id_list_[0], true);
			yield return base.StartCoroutine(GameSystem.binder.LoadFile(this, name));
			this.arcana_tex_ = new Texture2D(0, 0, TextureFormat.ARGB32, false);
			this.arcana_tex_.name = string.Format("MixidArcana_{0}", name);
			if (!GameSystem.binder.load_files.ContainsKey(name))
			{
				Debug.LogError(string.Format("Failed to load file({0})", name));
			}
			else
			{
				this.arcana_tex_.LoadImage(GameSystem.binder.load_files[name]);
				this.arcana_tex_.Apply(true, true);
			}
			this.base_arcana_texture_.mainTexture = this.arcana_tex_;
			// Skipping becomes possible once the texture is set; the button appears after one
			// frame's wait.
			this.skip_acceptance_ = true;
			yield return new WaitForSeconds(0f);
			this.skip_button_.gameObject.SetActive(true);
			GameSystem.binder.RemoveFile(name);
			yield break;
		}

		private void ArcanaMixidReset()
		{
			this.state_ = ArcanaMixidProduction.ArcanaEvpState.Wait;
			this.mixid_start_popup_.SetActive(false);
			this.base_arcana_effect_.SetActive(false);
			this.card_center_end_effect_.SetActive(false);
			this.arcana_status_.StatusActiveSet(false);
			this.back_sprite_.alpha = 0f;
			this.timer_ = 0f;
			this.rankup_flag_ = false;
			this.skip_acceptance_ = false;
			this.base_arcana_texture_.gameObject.transform.localScale = Vector3.one;
			this.skip_button_.gameObject.SetActive(false);
			this.arcana_icon_list_.Clear();
			this.arcana_effect_list_.Clear();
		}

		private void ArcanaMixidPopup()
		{
			this.state_ = ArcanaMixidProduction.ArcanaEvpState.BaseArcanaView;
			this.MixidArcanaView();
		}

		private void MixidArcanaView()
		{
			this.base_arcana_texture_.gameObject.SetActive(true);
			this.ArcanaStatusView();
		}

		/// <summary>
		/// The status fade-in's callback starts the shrink. The skip button is hidden here while
		/// skip_acceptance_ stays true.
		/// </summary>
		private void ArcanaStatusView()
		{
			this.skip_button_.gameObject.SetActive(false);
			this.arcana_status_.StatusFadeIn(new EventDelegate(new EventDelegate.Callback(this.ArcanaMixidEffect)));
			this.arcana_status_object_.transform.localPosition = new Vector3(0f, -415f, 0f);
		}

		/// <summary>
		/// Reached from the ball animation or from MixidSkip, and the state check keeps the gauges
		/// from starting twice. ArcanaMixidEvpUp must run before rankup_flag_ is read, because that
		/// call computes the flag.
		/// </summary>
		private void ArcanaEvpStart()
		{
			if (this.state_ == ArcanaMixidProduction.ArcanaEvpState.ArcanaStatusView)
			{
				return;
			}
			this.mixid_control_.arcana_evp_up.ArcanaMixidEvpUp(this.base_arcana_id_, this.mixis_arcana_id_list_, this.result_arcana_data_);
			this.exp_gaugeup_end_ = false;
			this.mixid_control_.mixid_production.arcana_status_.ExpGaugeUp(new Action(delegate()
			{
				this.exp_gaugeup_end_ = true;
			}));
			this.rankup_flag_ = this.mixid_control_.arcana_evp_up.ArcanaMixidRankUpFlag();
			this.status_flash_obj_.SetActive(false);
			this.arcana_status_.IncreasedMoveAction();
			this.state_ = ArcanaMixidProduction.ArcanaEvpState.ArcanaStatusView;
		}

		/// <summary>
		/// After a skip, skip_acceptance_ is false and a late fade callback does nothing. The tween
		/// shrinks the texture from full size to zero over 0.5 seconds along arcana_scale_curve_.
		/// </summary>
		private void ArcanaMixidEffect()
		{
			if (!this.skip_acceptance_)
			{
				return;
			}
			this.arcana_scale_tween_ = TweenScale.Begin(this.base_arcana_texture_.gameObject, 0.5f, Vector3.one);
			this.arcana_scale_tween_.from = Vector3.one;
			this.arcana_scale_tween_.to = Vector3.zero;
			this.arcana_scale_tween_.animationCurve = this.arcana_scale_curve_;
			this.state_ = ArcanaMixidProduction.ArcanaEvpState.ArcanaScale;
		}

		/// <summary>
		/// Pops this production's button layer before ArcanaRankUpStart pushes a new one, and
		/// passes on the fusion exp, the depth and the wrapped end callback.
		/// </summary>
		private void ArcanaEvolutionOn(int flag)
		{
			GameSystem.button_controller.BackLayer();
			this.ArcanaMixidReset();
			this.mixid_control_.ArcanaRankUpStart(this.base_arcana_id_, this.get_mixid_exp_, this.rankup_panel_depth_, this.end_method_);
			this.arcana_status_.IncreasedReset();
		}

		/// <summary>
		/// Hiding the black backdrop makes ArcanaMixidEndCheck report the end; the wrapped end
		/// callback fires through evp_up_end_button_ after return_flag is set to 0.
		/// </summary>
		private void ArcanaEvolutionNon(int flag)
		{
			this.ArcanaMixidReset();
			this.base_arcana_texture_.gameObject.SetActive(false);
			this.mixid_control_.BlackBackActive(false);
			this.TextureReset();
			GameSystem.button_controller.BackLayer();
			this.evp_up_end_button_.return_flag = 0;
			this.evp_up_end_button_.SetDelegate(this.end_method_);
			this.evp_up_end_button_.CallDelegate();
			this.arcana_status_.IncreasedReset();
		}

		/// <summary>
		/// The ball effect starts once the shrinking texture drops below 0.4 scale, and activeSelf
		/// keeps its sound from repeating. When the effect's animator finishes its first pass
		/// (normalizedTime 1), the gauges start, which leaves ArcanaScale, so this fires once.
		/// </summary>
		private void ArcanaScaleUpdate()
		{
			if (this.state_ != ArcanaMixidProduction.ArcanaEvpState.ArcanaScale)
			{
				return;
			}
			if (this.base_arcana_texture_.transform.localScale.x < 0.4f && !this.arnaca_scale_eff_obj_.activeSelf)
			{
				this.arnaca_scale_eff_obj_.SetActive(true);
				AtomAudioPlayer.Play("MIXID_BALL_IN", false, false);
			}
			if (this.arnaca_scale_eff_obj_.activeSelf)
			{
				this.scale_state_info_ = this.arcana_scale_anima_.GetCurrentAnimatorStateInfo(0);
				if (this.scale_state_info_.normalizedTime >= 1f)
				{
					this.ArcanaEvpStart();
					this.arnaca_scale_eff_obj_.SetActive(false);
					this.status_flash_obj_.SetActive(true);
					AtomAudioPlayer.Play("MIXID_RESULT", false, false);
				}
			}
		}

		/// <summary>
		/// Proceeds only when the evp bar is idle, the exp gauge is done and the stage is
		/// ArcanaStatusView. With arcana_status_time_ at 1, a rank-up starts the back flash at 0.9
		/// seconds. At 1 second the closing step runs, and both of its branches change the state,
		/// so it fires once.
		/// </summary>
		private void WaitArcanaStatus()
		{
			if (this.mixid_control_ == null)
			{
				return;
			}
			if (this.mixid_control_.arcana_evp_up.ArcanaEvpBarAnimaFlag())
			{
				return;
			}
			if (!this.exp_gaugeup_end_)
			{
				return;
			}
			if (this.state_ != ArcanaMixidProduction.ArcanaEvpState.ArcanaStatusView)
			{
				return;
			}
			this.skip_acceptance_ = false;
			this.timer_ += Time.deltaTime;
			if (this.timer_ >= this.arcana_status_time_ - 0.1f && !this.arcana_back_eff_obj_.activeSelf && this.rankup_flag_)
			{
				this.BackFlashCall();
			}
			if (this.timer_ >= this.arcana_status_time_)
			{
				if (this.rankup_flag_)
				{
					this.state_ = ArcanaMixidProduction.ArcanaEvpState.ArcanaAnimaWait;
					this.arcana_view_base_.ArcanaViewAnimation(new EventDelegate(new EventDelegate.Callback(this.ArcanaAnimationEnd)));
				}
				else
				{
					this.ArcanaAnimationEnd();
				}
				this.timer_ = 0f;
			}
		}

		/// <summary>
		/// With a rank-up, the week effects are turned on and the next button waits. Otherwise
		/// evp_up_end_button_ is also shown, and pressing it continues just as the next button
		/// does.
		/// </summary>
		private void ArcanaAnimationEnd()
		{
			this.next_button_.gameObject.SetActive(true);
			this.skip_button_.gameObject.SetActive(false);
			this.state_ = ArcanaMixidProduction.ArcanaEvpState.ArcanaAnimaWait;
			if (null != this.mixid_control_)
			{
				this.mixid_control_.Refresh();
			}
			if (this.rankup_flag_)
			{
				this.arcana_view_base_.WeekEffect(true);
				this.ActiveArcanaCardWeekEffect(true);
			}
			else
			{
				this.evp_up_end_button_.SetDelegate(delegate(int n)
				{
					this.evp_up_end_button_.gameObject.SetActive(false);
					this.skip_button_.gameObject.SetActive(false);
					this.MixidNextButton(0);
				});
				this.evp_up_end_button_.gameObject.SetActive(true);
			}
		}

		private void BackFlashCall()
		{
			base.StartCoroutine(this.WaitBackFlashEffect());
		}

		/// <summary>
		/// Render queue 3000 is used at panel depth 500 and 3001 otherwise. The object is enabled
		/// at zero scale and scaled up only one frame later.
		/// </summary>
		private IEnumerator WaitBackFlashEffect()
		{
			if (this.rankup_panel_depth_ == 500)
			{
				this.arcana_back_eff_obj_.GetComponent<EffectDepthSet>().ReSetQueue(3000);
			}
			else
			{
				this.arcana_back_eff_obj_.GetComponent<EffectDepthSet>().ReSetQueue(3001);
			}
			this.arcana_back_eff_obj_.SetActive(true);
			this.arcana_back_eff_obj_.transform.localScale = Vector3.zero;
			yield return null;
			this.arcana_back_eff_obj_.transform.localScale = new Vector3(568f, 568f, 568f);
			yield break;
		}

		/// <summary>
		/// RankUp advances ArcanaEvpUp by one rank or marks its end before the view is torn down;
		/// rankup_flag_ then picks the rank-up production or the plain finish.
		/// </summary>
		private void MixidNextButton(int flag)
		{
			this.mixid_control_.arcana_evp_up.RankUp();
			this.next_button_.gameObject.SetActive(false);
			this.arcana_view_base_.ArcanaTextureDestroy();
			this.arcana_view_base_.ArcanaDataActiveSet(false);
			this.arcana_back_eff_obj_.SetActive(false);
			this.mixid_control_.ActiveWeekEffect(false);
			if (this.rankup_flag_)
			{
				this.ArcanaEvolutionOn(0);
			}
			else
			{
				this.ArcanaEvolutionNon(0);
			}
		}

		private void TextureReset()
		{
			this.ArcanaTextureDestroy();
			this.base_arcana_texture_.mainTexture = null;
		}

		/// <summary>
		/// Cancels the intro tween and effects and jumps straight to the gauge stage. The texture
		/// is activated so that its alpha can be set back to 1, then hidden again. Afterwards
		/// skip_acceptance_ is false, so a second press does nothing.
		/// </summary>
		private void MixidSkip(int flag)
		{
			if (!this.skip_acceptance_)
			{
				return;
			}
			iTween.Stop(this.base_arcana_texture_.gameObject);
			this.base_arcana_texture_.gameObject.SetActive(true);
			this.base_arcana_texture_.alpha = 1f;
			this.base_arcana_texture_.gameObject.SetActive(false);
			this.card_center_end_effect_.SetActive(false);
			this.base_arcana_effect_.SetActive(false);
			this.mixid_start_popup_.SetActive(false);
			this.arcana_status_.StatusActiveSet(true);
			this.arnaca_scale_eff_obj_.SetActive(false);
			this.status_flash_obj_.SetActive(false);
			if (this.arcana_scale_tween_ != null)
			{
				this.arcana_scale_tween_.enabled = false;
			}
			this.ArcanaEvpStart();
			this.state_ = ArcanaMixidProduction.ArcanaEvpState.ArcanaStatusView;
			this.skip_acceptance_ = false;
			this.skip_button_.gameObject.SetActive(false);
			this.arcana_status_.arcana_card.effect_depth_set.gameObject.SetActive(false);
		}

		private void Update()
		{
			this.ArcanaScaleUpdate();
			this.WaitArcanaStatus();
		}

		/// <summary>
		/// Releases the runtime texture and clears the button delegates; the caller's id list is
		/// cleared as well.
		/// </summary>
		public void OnDestroy()
		{
			this.ArcanaTextureDestroy();
			this.evp_up_end_button_.DelegateClear();
			this.skip_button_.DelegateClear();
			this.next_button_.DelegateClear();
			this.mixis_arcana_id_list_.Clear();
			this.arcana_icon_list_.Clear();
			this.arcana_effect_list_.Clear();
			this.base_arcana_texture_ = null;
			this.mixid_start_popup_ = null;
			this.base_arcana_effect_ = null;
			this.card_center_end_effect_ = null;
			this.arcana_status_object_ = null;
			this.arcana_status_ = null;
			this.evp_up_end_button_ = null;
			this.next_button_ = null;
			this.skip_button_ = null;
			this.arcana_scale_curve_ = null;
			this.arnaca_scale_eff_obj_ = null;
			this.arcana_scale_anima_ = null;
			this.back_sprite_ = null;
			this.status_flash_obj_ = null;
			this.mixid_control_ = null;
			this.base_arcana_data_ = null;
			this.end_method_ = null;
			this.result_arcana_data_ = null;
			this.arcana_scale_tween_ = null;
			this.arcana_back_eff_obj_ = null;
			this.ball_eff_depth_ = null;
			this.arcana_view_base_ = null;
		}
	}
}

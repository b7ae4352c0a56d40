/*
 * Animates an arcana's evp gauge from its stored value toward a fusion result, one rank segment at
 * a time, and decides whether a rank-up follows. ArcanaMixidEvpUp loads the base data and sets the
 * slider, target and flags. Update then advances the bar until it reaches the target or is
 * skipped. RankUp prepares the next segment or marks the end, and ArcanaEvpBarRestart resumes
 * animating.
 */
using UnityEngine;

namespace Academy.ArcanaMixed
{
	public class ArcanaEvpUp : MonoBehaviour
	{
		[SerializeField]
		private Academy.UI.ButtonTemplate skip_button_;
		
		[SerializeField]
		private GameObject evp_bar_eff_;
		
		[SerializeField]
		private ArcanaMixidProduction production_;
		
		[SerializeField]
		private ArcanaEvpUp.ParameterOpj param_obj_ = new ArcanaEvpUp.ParameterOpj();
		
		private bool skip_flag_;
		
		[System.Serializable]
		private class ParameterOpj
		{
			[SerializeField]
			public UISlider evp_slider_;
			
			[SerializeField]
			public UILabel evp_label_;
		}

		private Academy.Arcana.ArcanaData base_arcana_data_;
		
		private Academy.Summon.UserSummonArcanaData result_arcana_data_ = new Academy.Summon.UserSummonArcanaData();
		
		private bool rankup_flag_;
		
		private bool bar_anima_flag_;
		
		private bool evp_up_flag_;
		
		/// <summary>
		/// Fractional evp gained in the current run, kept as a float so small per-frame gains add
		/// up; reset to 0 while idle.
		/// </summary>
		private float evp_bar_num_;
		
		/// <summary>
		/// current_evp_ and target_evp_ bound the current segment, up_evp_ is their difference and
		/// also the speed in evp per second, and need_evp_ is where the current rank begins.
		/// </summary>
		private int current_evp_;
		
		private int target_evp_;
		
		private int up_evp_;
		
		private int need_evp_;

		public bool skip_flag
		{
			set
			{
				this.skip_flag_ = value;
			}
		}

		public void ArcanaMixidEvpUp(int arcana_id, System.Collections.Generic.List<int> mixid_rank_list, Academy.Summon.UserSummonArcanaData result_arcana_data)
		{
			int suit = GameSystem.arcana_manager.GetSuit(arcana_id);
			this.base_arcana_data_ = GameSystem.arcana_manager.arcana_data[suit];
			this.result_arcana_data_ = result_arcana_data;
			this.evp_bar_eff_.GetComponent<Academy.Common.EffectDepthSet>().ReSetSortingOrder(10);
			this.bar_anima_flag_ = false;
			this.ArcanaEvpRankUpCheck();
			this.skip_button_.SetDelegate(new Academy.UI.ButtonTemplate.DelegateFlag(this.SkipEvpBarAnima));
		}

		public bool ArcanaMixidRankUpFlag()
		{
			return this.rankup_flag_;
		}

		public bool ArcanaEvpBarAnimaFlag()
		{
			return this.bar_anima_flag_;
		}

		public void ArcanaEvpBarRestart()
		{
			this.bar_anima_flag_ = true;
			this.skip_flag_ = true;
			this.skip_button_.gameObject.SetActive(true);
			if (this.evp_bar_eff_.activeSelf)
			{
				this.evp_bar_eff_.SetActive(false);
			}
			this.evp_bar_eff_.SetActive(true);
		}

		public bool ArcanaEvpEndFlag()
		{
			return this.evp_up_flag_;
		}

		public void EndEvpBarEffect()
		{
			this.evp_bar_eff_.SetActive(false);
		}

		private void ArcanaEvpRankUpCheck()
		{
			// Total fusion gain, clamped so that a lower result counts as no gain and leaves the
			// bar still.
			int num = this.result_arcana_data_.evp - this.base_arcana_data_.evp;
			num = Mathf.Max(num, 0);
			this.rankup_flag_ = false;
			this.evp_up_flag_ = false;
			this.bar_anima_flag_ = true;
			this.skip_flag_ = true;
			this.skip_button_.gameObject.SetActive(true);
			this.need_evp_ = GameSystem.arcana_manager.GetArcanaNeedEvp(this.base_arcana_data_.rank);
			this.current_evp_ = this.base_arcana_data_.evp;
			// The slider shows progress within the current rank: need 100, max_evp 300 and evp 150
			// give 50 / 200 = 0.25.
			float evp_in_rank = (float)(this.current_evp_ - this.need_evp_);
			float rank_span = (float)(this.base_arcana_data_.max_evp - this.need_evp_);
			this.param_obj_.evp_slider_.value = evp_in_rank / rank_span;
			if (this.evp_bar_eff_.activeSelf)
			{
				this.evp_bar_eff_.SetActive(false);
			}
			this.evp_bar_eff_.SetActive(true);
			this.CalcTargetValue();
			if (num <= 0)
			{
				this.bar_anima_flag_ = false;
			}
			else if (this.result_arcana_data_.evp >= this.base_arcana_data_.max_evp)
			{
				if (this.base_arcana_data_.rank == 3 && this.result_arcana_data_.rank - 1 <= 3)
				{
					return;
				}
				if (this.base_arcana_data_.rank == this.result_arcana_data_.rank - 1)
				{
					return;
				}
				this.rankup_flag_ = true;
			}
		}

		/// <summary>
		/// The speed makes each segment take about one second whatever its size: up_evp_ 200 at 60
		/// fps adds about 3.3 per frame. On reaching target_evp_ the value snaps to it, and only
		/// the final segment sets the end flag.
		/// </summary>
		private void ArcanaEvpBarAnima()
		{
			if (!this.bar_anima_flag_)
			{
				this.evp_bar_num_ = 0f;
				return;
			}
			this.evp_bar_num_ += Time.deltaTime * (float)this.up_evp_;
			this.base_arcana_data_.evp = this.current_evp_ + (int)this.evp_bar_num_;
			this.param_obj_.evp_label_.text = string.Format("{0}/{1}", this.base_arcana_data_.evp - this.need_evp_, this.base_arcana_data_.max_evp - this.need_evp_);
			float evp_in_rank = (float)this.base_arcana_data_.evp - (float)this.need_evp_;
			float rank_span = (float)this.base_arcana_data_.max_evp - (float)this.need_evp_;
			this.param_obj_.evp_slider_.value = evp_in_rank / rank_span;
			CRI.AtomAudioPlayer.Play("MIXID_ARCANA_EXP_COUNT", false, false);
			if (this.target_evp_ <= this.base_arcana_data_.evp)
			{
				this.SetTargetValue();
				if (this.base_arcana_data_.rank >= this.result_arcana_data_.rank - 1)
				{
					this.evp_up_flag_ = true;
				}
				this.bar_anima_flag_ = false;
			}
		}

		private void Update()
		{
			this.ArcanaEvpBarAnima();
		}

		/// <summary>
		/// Does the same end-of-segment work as reaching the target, and also stops the
		/// production's exp gauge; skip_flag_ then stays false until the next run.
		/// </summary>
		private void SkipEvpBarAnima(int flag)
		{
			if (!this.skip_flag_)
			{
				return;
			}
			this.production_.ExpGaugeUpStop();
			this.evp_bar_eff_.SetActive(false);
			this.SetTargetValue();
			if (this.base_arcana_data_.rank >= this.result_arcana_data_.rank - 1)
			{
				this.evp_up_flag_ = true;
			}
			this.bar_anima_flag_ = false;
			this.skip_flag_ = false;
			this.skip_button_.gameObject.SetActive(false);
		}

		public void SetTargetValue()
		{
			this.base_arcana_data_.evp = this.target_evp_;
			this.param_obj_.evp_label_.text = string.Format("{0}/{1}", this.base_arcana_data_.evp - this.need_evp_, this.base_arcana_data_.max_evp - this.need_evp_);
			float evp_in_rank = (float)this.base_arcana_data_.evp - (float)this.need_evp_;
			float rank_span = (float)this.base_arcana_data_.max_evp - (float)this.need_evp_;
			this.param_obj_.evp_slider_.value = evp_in_rank / rank_span;
		}

		public void UpdateEvpValue()
		{
			GameSystem.arcana_manager.SetUserArcanaData(this.base_arcana_data_.id, this.base_arcana_data_.exp, this.base_arcana_data_.evp, this.base_arcana_data_.isNew, this.base_arcana_data_.isEvolve, this.base_arcana_data_.dispArcanaId, string.Empty, -1, null);
		}

		/// <summary>
		/// The final rank ends at the result's evp and any other rank at its max_evp: evp 150 with
		/// max_evp 300 gives target 300 and up_evp_ 150, never below 0.
		/// </summary>
		public void CalcTargetValue()
		{
			if (this.base_arcana_data_.rank == this.result_arcana_data_.rank - 1)
			{
				this.target_evp_ = this.result_arcana_data_.evp;
			}
			else
			{
				this.target_evp_ = this.base_arcana_data_.max_evp;
			}
			this.up_evp_ = Mathf.Max(0, this.target_evp_ - this.current_evp_);
		}

		/// <summary>
		/// Below the final rank it ranks up through the manager, reloads the suit's data and
		/// prepares the next segment, leaving the bar paused until ArcanaEvpBarRestart; otherwise
		/// it only sets the end flag.
		/// </summary>
		public void RankUp()
		{
			if (this.base_arcana_data_.rank < this.result_arcana_data_.rank - 1)
			{
				GameSystem.arcana_manager.RankUp(this.base_arcana_data_.suit, this.base_arcana_data_.rank, 0);
				this.base_arcana_data_.rank++;
				this.base_arcana_data_ = GameSystem.arcana_manager.arcana_data[this.base_arcana_data_.suit];
				this.need_evp_ = GameSystem.arcana_manager.GetArcanaNeedEvp(this.base_arcana_data_.rank);
				this.current_evp_ = this.base_arcana_data_.evp;
				this.CalcTargetValue();
			}
			else
			{
				this.evp_up_flag_ = true;
			}
			this.bar_anima_flag_ = false;
			this.skip_flag_ = false;
			this.skip_button_.gameObject.SetActive(false);
		}
	}
}

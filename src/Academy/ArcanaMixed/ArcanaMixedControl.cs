/*
 * Coordinates the fusion presentation: it pushes a button layer, sets panel depths and a black
 * backdrop, then hands control to ArcanaMixidProduction, which calls back into ArcanaRankUpStart
 * when a rank-up follows. It exposes the gauge and production components to each other and offers
 * Skip, Refresh and week-effect switches that act on the production and the shared arcana view
 * together.
 */
using System;
using Academy.Common;
using UnityEngine;

namespace Academy.ArcanaMixed
{
	public class ArcanaMixedControl : MonoBehaviour
	{
		[SerializeField]
		private ArcanaEvpUp arcana_evp_up_;
		
		[SerializeField]
		private ArcanaMixidProduction mixid_production_;
		
		[SerializeField]
		private ArcanaRankUpProduction rankup_production_;
		
		[SerializeField]
		private Academy.Summon.ArcanaViewBase arcana_data_view_;
		
		[SerializeField]
		private System.Collections.Generic.List<UIPanel> panel_;
		
		[SerializeField]
		private UIPanel arcana_panel_;
		
		[SerializeField]
		private GameObject back_object_;
		
		[SerializeField]
		private Transform suit_obj_;
		
		[SerializeField]
		private EffectDepthSet back_flash_depth_;

		public ArcanaEvpUp arcana_evp_up
		{
			get
			{
				return this.arcana_evp_up_;
			}
		}

		public ArcanaMixidProduction mixid_production
		{
			get
			{
				return this.mixid_production_;
			}
		}

		/// <summary>
		/// Built in ArcanaMixedStart around the caller's callback; it is invoked with true at start
		/// and with false when the rank-up production begins, where it first stops the exp gauge.
		/// </summary>
		private System.Action<bool> skip_button_on_;

		/// <summary>
		/// Each start pushes a button layer with NextLayer, which ArcanaMixidProduction pops with
		/// BackLayer when the fusion ends or hands over to the rank-up. panel_depth defaults to 10
		/// and is applied to every listed panel and to the arcana view.
		/// </summary>
		public void ArcanaMixedStart(int arcana_id, System.Collections.Generic.List<int> mixid_arcana_id_list, Academy.Summon.UserSummonArcanaData result_arcana_data, int panel_depth = 0xA, Academy.UI.ButtonTemplate.DelegateFlag method = null, Action skip_button_on = null)
		{
			GameSystem.button_controller.NextLayer();
			this.back_flash_depth_.ReSetSortingOrder(1);
			this.BlackBackActive(true);
			for (int i = 0; i < this.panel_.Count; i++)
			{
				this.panel_[i].depth = panel_depth;
			}
			this.arcana_data_view_.ArcanaViewPanelDepth(panel_depth, 1);
			this.mixid_production_.ArcanaMixidStart(this, arcana_id, mixid_arcana_id_list, result_arcana_data, panel_depth, method);
			this.skip_button_on_ = new Action<bool>(delegate(bool first)
			{
				if (!first)
				{
					this.mixid_production_.ExpGaugeUpStop();
				}
				if (skip_button_on != null)
				{
					skip_button_on();
				}
			});
			if (this.skip_button_on_ != null)
			{
				this.skip_button_on_.Invoke(true);
			}
		}

		public void Skip()
		{
			this.mixid_production_.Skip();
			this.rankup_production_.Skip();
			this.arcana_data_view_.ArcanaTextureDestroy();
			this.arcana_data_view_.ArcanaViewPanelAlpha(0f);
			this.arcana_data_view_.Skip();
			this.Refresh();
		}

		public void SetArcanaPanelDepth(int panel_depth)
		{
			this.arcana_panel_.depth = panel_depth;
		}

		public void SetArcanaViewPanelDepth(int panel_depth)
		{
			this.arcana_data_view_.ArcanaViewPanelDepth(panel_depth, 1);
		}

		public void ArcanaMixidTextureDestroy()
		{
			this.mixid_production_.ArcanaTextureDestroy();
		}

		/// <summary>
		/// Reached from the production's rank-up path; skip_button_on_ stays null if
		/// ArcanaMixedStart never ran, hence the check below.
		/// </summary>
		public void ArcanaRankUpStart(int arcana_id, int in_get_mixid_exp, int panel_depth = 0xA, Academy.UI.ButtonTemplate.DelegateFlag method = null)
		{
			GameSystem.button_controller.NextLayer();
			this.BlackBackActive(true);
			for (int i = 0; i < this.panel_.Count; i++)
			{
				this.panel_[i].depth = panel_depth;
			}
			this.rankup_production_.ArcanaRankUpStart(this, arcana_id, in_get_mixid_exp, method);
			if (this.skip_button_on_ != null)
			{
				this.skip_button_on_.Invoke(false);
			}
		}

		public void BlackBackActive(bool active)
		{
			this.back_object_.SetActive(active);
		}

		/// <summary>
		/// True while the black backdrop is shown; the production hides it when a fusion ends
		/// without a rank-up, so polling this reports the end.
		/// </summary>
		public bool ArcanaMixidEndCheck()
		{
			return this.back_object_.activeSelf;
		}

		public void SetSuitPosition(Vector3 pos)
		{
			this.suit_obj_.localPosition = pos;
		}

		/// <summary>
		/// Refresh clears both effects first, so the view and the card end in the same state.
		/// </summary>
		public void ActiveWeekEffect(bool in_active)
		{
			this.Refresh();
			this.arcana_data_view_.WeekEffect(in_active);
			this.mixid_production_.ActiveArcanaCardWeekEffect(in_active);
		}

		public void Refresh()
		{
			this.arcana_data_view_.WeekEffect(false);
			this.mixid_production_.ActiveArcanaCardWeekEffect(false);
		}
	}
}

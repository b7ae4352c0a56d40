using System;
using UnityEngine;
using Academy;
using Academy.Arcana;
using Academy.Summon;
using Academy.UI;

namespace Academy.ArcanaMixed
{
	/// <summary>
	/// Plays the rank-up that follows a merge: shows the arcana at its new rank with the exp the
	/// merge gave, and hands back to the caller's end method when closed.
	/// </summary>
	public class ArcanaRankUpProduction : MonoBehaviour
	{
		[SerializeField]
		private GameObject rankup_popup_;

		[SerializeField]
		private ArcanaViewBase arcana_view_base_;

		[SerializeField]
		private UILabel rank_label_;

		[SerializeField]
		private UILabel exp_label_;

		[SerializeField]
		private ButtonTemplate end_button_;

		private ArcanaMixedControl mixid_control_;

		private ButtonTemplate.DelegateFlag end_method_;

		public void ArcanaRankUpStart(ArcanaMixedControl control, int arcana_id, int in_get_mixid_exp, ButtonTemplate.DelegateFlag end_method = null)
		{
			this.mixid_control_ = control;
			this.end_method_ = end_method;

			ArcanaData arcana_data = GameSystem.arcana_manager.GetArcanaData(arcana_id);
			this.arcana_view_base_.ArcanaTextureActiveSet(true);
			this.arcana_view_base_.ArcanaDataActiveSet(true);
			this.arcana_view_base_.ArcanaDataSet(arcana_id);
			this.arcana_view_base_.ArcanaViewPanelAlpha(1f);
			this.rank_label_.text = arcana_data.rank.ToString();
			this.exp_label_.text = in_get_mixid_exp.ToString();

			this.rankup_popup_.SetActive(true);
			this.end_button_.return_flag = 0;
			this.end_button_.SetDelegate(this.RankUpEnd);
			this.end_button_.ResetLayer();
		}

		/// <summary>
		/// Closes the rank-up without calling the end method.
		/// </summary>
		public void Skip()
		{
			this.end_button_.DelegateClear();
			this.rankup_popup_.SetActive(false);
			this.arcana_view_base_.ArcanaViewPanelAlpha(0f);
			this.end_method_ = null;
		}

		private void RankUpEnd(int flag)
		{
			ButtonTemplate.DelegateFlag end_method = this.end_method_;
			this.Skip();
			this.mixid_control_.BlackBackActive(false);
			// Closes the layer that ArcanaMixedControl.ArcanaRankUpStart opened.
			GameSystem.button_controller.BackLayer();
			if (end_method != null)
			{
				end_method(flag);
			}
		}

		public void OnDestroy()
		{
			this.end_button_.DelegateClear();
			this.end_method_ = null;
			this.mixid_control_ = null;
		}
	}
}

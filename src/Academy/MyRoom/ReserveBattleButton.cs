/*
 * A button that shows one saved arcana entry. Initialize fills the name, rank sprite, capture
 * display, save time and reverse icon from a SaveArcanaData, keeps that data, and looks up the
 * battle arcana data whose id the attached card shows. The card is drawn either in Start or, if
 * Start has already run, inside Initialize, so the two can come in either order. Click reaches the
 * delegate only while the stored data's notUse is 0. SetDisplayAttributeEffect toggles the
 * particle renderers that Initialize collects.
 */
using UnityEngine;
using System;

using Academy.UI;

namespace Academy.MyRoom
{
	public class ReserveBattleButton : ButtonTemplate
	{
		[SerializeField]
		private Academy.Arcana.ArcanaCard arcana_card_;
		public Academy.Arcana.ArcanaCard arcana_card { get { return arcana_card_; } }
		#region ArcanaData
		public Academy.Arcana.BattleArcanaData arcana_battle_data { get { return arcana_battle_data_; } }
		private Academy.Arcana.BattleArcanaData arcana_battle_data_ = new Academy.Arcana.BattleArcanaData();
		#endregion

		[Serializable]
		private class ParameterObj
		{
			public UISprite rank;
			public UILabel name;
			public UILabel capture;
			public UILabel time;
			public GameObject max_capture;
			public GameObject reverse_icon;
			
			~ParameterObj()
			{
				rank = null;
				name = null;
				capture = null;
				time = null;
			}
		}
		[SerializeField]
		private ParameterObj param_obj_ = new ParameterObj();
		
		private int suit;
		private API.SaveArcanaData data_;
		public void Initialize(API.SaveArcanaData data)
		{
			// The label joins the suit name, " - " and the arcana's own name, both looked up from
			// the same arcanaId.
			this.suit = GameSystem.arcana_manager.GetSuit(data.arcanaId);
			string name = GameSystem.arcana_manager.GetSuitData(this.suit).name;
			name += " - " + GameSystem.arcana_manager.CreateArcanaData(data.arcanaId).name;
			param_obj_.name.text = name;
			
			string sprite_name
			  = GameSystem.arcana_manager.GetSpriteNameArcanaBkHd(data.rank - 1, data.appearance_id);
			param_obj_.rank.spriteName = sprite_name;
			param_obj_.rank.MakePixelPerfect();
			// A capture rate of 100 or more hides the number and shows the max marker. Below that
			// the number is shown, for example 42 becomes "42%".
			if (data.captureRate >= 100)
			{
				param_obj_.capture.gameObject.SetActive(false);
				param_obj_.max_capture.SetActive(true);
			}
			else
			{
				param_obj_.capture.gameObject.SetActive(true);
				param_obj_.max_capture.SetActive(false);
				param_obj_.capture.text = data.captureRate.ToString()+"%";
			}
			// The capture group is turned on first and then hidden again when is_viewCapture is 0
			// or the manager reports the arcana as not captured.
			param_obj_.capture.parent.gameObject.SetActive(true);
			if(data.is_viewCapture == 0
		  	|| GameSystem.arcana_manager.isCapture(data.arcanaId) == false)
			{
				param_obj_.capture.parent.gameObject.SetActive(false);
			}

			// DateTime.Parse reads savedDate with the current culture and throws if it cannot
			// parse it.
			DateTime date = System.DateTime.Parse(data.savedDate);
			param_obj_.time.text = date.ToString("yyyy/MM/dd HH:mm");
			// Flag values other than 0 and 1 leave the reverse icon as it was.
			if(data.upsideDownFlag == 0)
			{
				param_obj_.reverse_icon.SetActive(false);
			}
			else if(data.upsideDownFlag == 1)
			{
				param_obj_.reverse_icon.SetActive(true);
			}
		     // 引数で渡された 情報の格納
			this.data_ = data;
			
			this.arcana_battle_data_ = GameSystem.arcana_manager.GetBattleArcanaData(data.arcanaId);
			this.arcana_card_.effect_depth_set.ReSetSortingOrder(this.week_effect_sort_oder_);
			this.arcana_card_.WeekEffctActive(false);
			// When Start has already run, the card is redrawn here with the new id. Otherwise
			// Start draws it later from arcana_battle_data_.
			if (this.is_started_)
			{
				this.arcana_card_.ViewArcanaCard(arcana_battle_data_.id);
			}

			// Inactive children are included. Until Initialize runs the array stays null and
			// SetDisplayAttributeEffect returns at once.
			this.attribute_renderer_list_ = this.week_effect_object_.GetComponentsInChildren<ParticleSystemRenderer>(true);
		}
		
		public void ButtonActive(bool active)
		{
			this.gameObject.SetActive(active);
		}
	
		public override void Click()
		{
			// data_ is set only by Initialize, so Click depends on Initialize having run first.
			if(data_.notUse == 0)
			{
				this.CallDelegate();
			}
		}

		[SerializeField]
		private GameObject week_effect_object_;
		[SerializeField]
		private int week_effect_sort_oder_ = 50;
		private ParticleSystemRenderer[] attribute_renderer_list_ = null;
		private bool is_started_ = false;

		public void SetDisplayAttributeEffect(bool is_disp)
		{
			if (this.attribute_renderer_list_ == null)
			{
				return;
			}

			foreach (ParticleSystemRenderer renderer in this.attribute_renderer_list_)
			{
				// The renderer's enabled flag is written only when it differs from the requested
				// value.
				if (renderer.enabled != is_disp)
				{
					renderer.enabled = is_disp;
				}
			}
		}

	    // ボタンが生成 された時に呼び出す
	    void Start()
	    {
			this.arcana_card_.ViewArcanaCard(arcana_battle_data_.id);
			this.is_started_ = true;
		}
		
		public override void OnDestroy()
		{
			base.OnDestroy();

			this.param_obj_ = null;
			this.arcana_card_ = null;
			this.arcana_battle_data_ = null;
		}
	}
}

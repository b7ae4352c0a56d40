/*
 * Detail window for a searched user, exposing its serialized labels, sprites and buttons through
 * read-only properties. After a first DataSwitch it alternates between a normal data block and a
 * rank data block. Update flips the view each time more than ten seconds of wall-clock time have
 * passed. Preparation and Hide both pin the window back to its parent's origin.
 */
using System;
using UnityEngine;
using Academy.UI;
using Academy.Common;

namespace Academy
{
	namespace Friend
	{
		public class FriendSearchWindow : FriendObjectBase
		{
			[SerializeField]
			private UILabel name_label_;
			public UILabel name_label{get{ return name_label_; } }
			[SerializeField]
			private UILabel main_degree_label_;
			public UILabel main_degree_label{get{ return main_degree_label_; } }
			[SerializeField]
			private UILabel all_hit_label_;
			public UILabel all_hit_label{get{ return all_hit_label_; } }
			[SerializeField]
			private UILabel last_login_label_;
			public UILabel last_login_label{get{ return last_login_label_; } }
			[SerializeField]
			private NumberSprite level_sprite_number_;
			public NumberSprite level_sprite_number{get{ return level_sprite_number_; } }
			[SerializeField]
			private DecisionButton yes_button_;
			public DecisionButton yes_button{get{ return yes_button_; } }
			[SerializeField]
			private DecisionButton no_button_;
			public DecisionButton no_button{get{ return no_button_; } }
			[SerializeField]
			private ScaleCurveAnimation scale_animation_;
			public ScaleCurveAnimation scale_animation{get{ return scale_animation_; } }

			[SerializeField]
			private GameObject data_nomal_obj_;
			[SerializeField]
			private GameObject data_rank_obj_;
			[SerializeField]
			private UILabel period_label_;
			public UILabel period_label{get{ return period_label_; } }
			[SerializeField]
			private UILabel rank_label_;
			public UILabel rank_label{get{ return rank_label_; } }
			[SerializeField]
			private UILabel point_label_;
			public UILabel point_label{get{ return point_label_; } }
			[SerializeField]
			private UILabel period_title_label_;
			public UILabel period_title_label{get{ return period_title_label_; } }
			[SerializeField]
			private UILabel rank_title_label_;
			public UILabel rank_title_label{get{ return rank_title_label_; } }
			[SerializeField]
			private UILabel point_title_label_;
			public UILabel point_title_label{get{ return point_title_label_; } }
			[SerializeField]
			private UISprite class_icon_spr_;
			public UISprite class_icon_spr{get{ return class_icon_spr_; } }
			[SerializeField]
			private UISprite class_color_spr_;
			public UISprite class_color_spr{get{ return class_color_spr_; } }
			[SerializeField]
			private UILabel class_id_label_;
			public UILabel class_id_label{get{ return class_id_label_; } }
			[SerializeField]
			private DecisionButton switch_button_;
			public DecisionButton switch_button{get{ return switch_button_; } }
			[SerializeField]
			private UILabel all_hit_title_label_;
			public UILabel all_hit_title_label{get{ return all_hit_title_label_; } }
			[SerializeField]
			private UILabel last_login_title_label_;
			public UILabel last_login_title_label{get{ return last_login_title_label_; } }

			[SerializeField]
			private BustupMix bustup_;
			public BustupMix bustup{get{ return bustup_; } }

			/// <summary>
			/// mode picks the block shown (0 normal, anything else rank); start is when the current
			/// block appeared; is_update stays false until view_mode first runs, so the timer is
			/// idle after Preparation.
			/// </summary>
			private int mode       = 0;
			private DateTime start;
			private bool is_update = false;

			override public void Preparation(FriendController in_controller)
			{
				base.Preparation(in_controller);

				transform.localPosition = Vector3.zero;
				is_update = false;
			}

			override public void Hide(HideStates hide_status)
			{
				base.Hide(hide_status);
				// Overwrites whatever vertical shift the base Hide applied, keeping the window at
				// local zero in every state.
				transform.localPosition = Vector3.zero;
			}

			public void MakePixelPerfect()
			{
				// Only the first child is adjusted, so the window needs at least one child.
				NGUITools.MakePixelPerfect(transform.GetChild(0));
			}

			/// <summary>
			/// A mode of -1 toggles: 0 becomes 1, and 1 becomes (1+1)%2 = 0; any other value is
			/// stored as given and shown through view_mode.
			/// </summary>
			public void DataSwitch( int in_mode = -1)
			{
				if(-1 == in_mode)
				{
					mode++;
					mode = mode%2;
				}
				else
				{
					mode = in_mode;
				}

				view_mode(mode);
			}

			private void view_mode(int in_mode)
			{
				if ( in_mode == 0 )
				{
					data_nomal_obj_.SetActive(true);
					data_rank_obj_.SetActive(false);
				}
				else
				{
					data_nomal_obj_.SetActive(false);
					data_rank_obj_.SetActive(true);
				}
				// Restarting the timer here means a manual switch also delays the next automatic
				// flip by a full ten seconds.
				start = System.DateTime.Now;
				is_update = true;
			}

			public void Update()
			{
				if (is_update) {
					DateTime now = System.DateTime.Now;
					TimeSpan Spantime = new TimeSpan (0, 0, 10) {};
					TimeSpan ElapsedTime = now - start;
				
					// The strict comparison means exactly ten seconds does not yet switch; the
					// flip goes through DataSwitch(-1), so it toggles from whatever mode is
					// current.
					if (Spantime < ElapsedTime) {
						start = now;
						DataSwitch(-1);
					}
				}
			}

			void OnDestory()
			{
				// Clears the decision buttons' delegates and drops the references.
				if( yes_button_ != null )
				{
					yes_button_.DelegateClear();
					yes_button_ = null;
				}
				if( no_button_ != null )
				{
					no_button_.DelegateClear();
					no_button_ = null;
				}
			}
		}
	}
}

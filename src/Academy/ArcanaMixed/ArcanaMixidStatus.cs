/*
 * Drives a post-mix status panel for one arcana, built on NGUI widgets: DataSet fills the name,
 * stats, card, rank sprite, level, EXP gauge and EVP gauge from the pre-mix data and works out the
 * gains against the result data. ExpGaugeUp then animates the EXP gauge level by level, raising
 * pooled level-up pops and editing arcana_data_ as it goes, while ExpGaugeUpStop jumps straight to
 * the final values. IncreasedMoveAction plays the floating gain numbers that DataSet prepared.
 * Awake must run before DataSet, because it creates the increase-value objects and the pop pool
 * that DataSet and the gauge code use.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Academy.ArcanaMixed
{ 
public class ArcanaMixidStatus : Academy.Common.PoolControllerBace
	{
		/// <summary>
		/// Vertical tween offset handed to InitTweenPosition when the EVP and EXP increase-value
		/// objects are built in Awake.
		/// </summary>
		private const float EVP_INCREASE_POSITION_Y = 25f;
		private const float EXP_INCREASE_POSITION_Y = 25f;
	
		#region UIAttachParam
		/// <summary>
		/// Holds the inspector-assigned widgets of the panel, so they are grouped under one
		/// serialized field.
		/// </summary>
		[Serializable]
		private class ParameterOpj
		{
			[SerializeField]
			public UISprite list_base_sprite_			= null;
			[SerializeField]
			public UILabel arcana_name_					= null;
			[SerializeField]
			public UILabel lv_							= null;
			[SerializeField]	
			public UILabel hp_							= null;
			[SerializeField]
			public UILabel atk_							= null;
			[SerializeField]
			public UILabel def_							= null;
			[SerializeField]
			public UILabel speed_						= null;
			[SerializeField]
			public UILabel buf_							= null;
			[SerializeField]
			public UISlider exp_slider_					= null;
			[SerializeField]
			public UISlider evp_slider_					= null;
			[SerializeField]
			public UILabel exp_label_					= null;
			[SerializeField]
			public UILabel evp_label_					= null;
			[SerializeField]
			public UISprite rank_sprite_				= null;
			[SerializeField]
			public UILabel level_label_					= null;

			/// <summary>
			/// Not set in the inspector: Awake fills both fields with instances of
			/// increase_prefab_, parented under the EVP and EXP sliders.
			/// </summary>
			[HideInInspector]
			public Academy.Common.IncreaseValue evp_increase_		= null;
			[HideInInspector]
			public Academy.Common.IncreaseValue exp_increase_		= null;

		}
		[SerializeField]
		private ParameterOpj param_obj_ = new ParameterOpj();
		#endregion

		/// <summary>
		/// ステータス画面に表示するアルカナのステータス
		/// </summary>
		private Academy.Arcana.ArcanaData arcana_data_ = new Academy.Arcana.ArcanaData();
		[SerializeField]
		private GameObject			status_object_		= null;
		[SerializeField]
		private AnimationCurve		base_alpha_curve_	= null;

		[SerializeField]
		private Academy.Arcana.ArcanaCard arcana_card_ = null;
		public Academy.Arcana.ArcanaCard arcana_card { get { return arcana_card_; } }

		[SerializeField]
		private GameObject param_evp_obj_ = null;
		[SerializeField]
		private GameObject param_status_obj_ = null;
		
		[SerializeField]
		private Academy.Common.IncreaseValue increase_prefab_ = null;

		[SerializeField]
		private Academy.Common.GaugeUp exp_gauge_up_ = null;
		[SerializeField]
		private Academy.UI.LevelUpPop level_up_pop_prefab_ = null;
		private List<Academy.UI.LevelUpPop> level_up_pop_list_ = new List<Academy.UI.LevelUpPop>();
		
		/// <summary>
		/// EVP
		/// </summary>
		private float evp_now_, evp_max_;
		
		private TweenAlpha base_alpha_tween_ = null;
		
		/// <summary>
		/// Built by DataSet and run by IncreasedMoveAction. It captures that call's EVP gain and
		/// first-call flag, and OnDisable clears it.
		/// </summary>
		private Action   increased_move_action_ = null;
		
		private Academy.Summon.UserSummonArcanaData result_arcana_data_ = null;
		/// <summary>
		/// Total EXP gained by the mix (result exp minus the pre-mix exp), recomputed on every
		/// DataSet.
		/// </summary>
		private int get_exp_ = 0;
		/// <summary>
		/// Rank captured only when DataSet runs with in_is_firest true. ExpGaugeUpStop reads both
		/// levels at this rank.
		/// </summary>
		private int old_rank_ = 0;
		/// <summary>
		/// Resets the panel to the EVP view and shows the pre-mix values. It must be called before
		/// the gauge or increase methods, because they read result_arcana_data_.
		/// </summary>
		public void DataSet(Academy.Arcana.ArcanaData data, Academy.Summon.UserSummonArcanaData in_result_arcana, bool in_is_firest = true)
		{
			this.arcana_data_ = data;
			this.result_arcana_data_ = in_result_arcana;
			
			if( in_is_firest )
			{
				old_rank_ = this.arcana_data_.rank;
			}
			param_evp_obj_.SetActive(true);
			param_status_obj_.SetActive(false);

			string suitName = GameSystem.arcana_manager.GetSuitData(data.suit).name;

			param_obj_.arcana_name_.text = suitName + " - " + data.name;
			param_obj_.hp_.text = data.hp.ToString();
			param_obj_.atk_.text = data.pow.ToString();
			param_obj_.def_.text = data.def.ToString();
			param_obj_.speed_.text = data.agi.ToString();
			param_obj_.buf_.text = data.beauty.ToString();
			param_obj_.lv_.text = data.level.ToString();
			
			// If the suit has a positive dispArcanaId, the card is shown through LockArcanaCard
			// with that id; otherwise the arcana's own id is viewed.
			if ( GameSystem.arcana_manager.arcana_data[this.arcana_data_.suit].dispArcanaId > 0 )
			{
				this.arcana_card_.LockArcanaCard( GameSystem.arcana_manager.arcana_data[this.arcana_data_.suit].dispArcanaId );
			}
			else
			{
				this.arcana_card_.ViewArcanaCard( this.arcana_data_.id );
			}
			this.arcana_card_.is_show_garment = true;
			this.arcana_card_.UpdateMyArcanaGarmentNum( this.arcana_data_.suit );
			
			this.param_obj_.rank_sprite_.spriteName = GameSystem.arcana_manager.GetSpriteNameArcanaBkHd(data.rank, data.appearance_id);

			this.param_obj_.level_label_.text = data.level.ToString();
			// Turns the total exp into exp within the current level, so the label and gauge start
			// part-way through the level.
			int l_curr_exp = GameSystem.arcana_manager.GetCurrentExp(this.arcana_data_.rank ,this.arcana_data_.level ,this.arcana_data_.exp);
			get_exp_ = (this.result_arcana_data_.exp - this.arcana_data_.exp);
			UpdateExpLabel(l_curr_exp,data.max_exp);
			this.exp_gauge_up_.SetGaugeValue(l_curr_exp, data.max_exp, true);
			
			int l_arcana_need_evp = GameSystem.arcana_manager.GetArcanaNeedEvp(data.rank);
			// EVP is shown relative to the rank's needed EVP: with need 100, evp 150 and max_evp
			// 300, the label reads "50/200" and the slider is 0.25.
			this.param_obj_.evp_label_.text = String.Format("{0}/{1}", data.evp - l_arcana_need_evp, data.max_evp - l_arcana_need_evp);
			this.evp_now_ = data.evp - GameSystem.arcana_manager.GetArcanaNeedEvp(data.rank);
			this.evp_max_ = data.max_evp - GameSystem.arcana_manager.GetArcanaNeedEvp(data.rank);
			this.param_obj_.evp_slider_.value = (this.evp_now_ / this.evp_max_);
			
			int l_up_evp = ( in_result_arcana.evp - data.evp );
			
			// Gains larger than the whole span are cut to max_evp minus evp: with the numbers
			// above and a result evp of 500, the gain 350 exceeds 200 and becomes 150.
			if( l_up_evp > evp_max_ )
			{
				l_up_evp = data.max_evp - l_arcana_need_evp - (data.evp - l_arcana_need_evp);
			}
			
			// Deferred so the gain numbers can be played after the panel has appeared. The EXP
			// gain is only shown for the first DataSet call.
			this.increased_move_action_ = () =>
			{
				if( l_up_evp > 0 )
				{
					this.param_obj_.evp_increase_.gameObject.SetActive(true);
					this.param_obj_.evp_increase_.StartMove((uint)l_up_evp);
				}
				
				if( this.get_exp_ > 0 )
				{
					if( in_is_firest == true )
					{
						this.param_obj_.exp_increase_.gameObject.SetActive(true);
						this.param_obj_.exp_increase_.StartMove((uint)this.get_exp_);	
					}
				}
			};
			
			// exp_increase_ is only re-initialised on the first call, matching the closure, which
			// only starts it then.
			this.param_obj_.evp_increase_.InitTween();

			if( in_is_firest == true )
			{
				this.param_obj_.exp_increase_.InitTween();
			}
		}	

		/// <summary>
		/// Sets the gauge from a rank, level and total exp converted to in-level exp. It changes
		/// neither the label nor arcana_data_.
		/// </summary>
		public void SetGaugeUp(int in_rank, int in_level, int in_exp, int in_max_exp)
		{
			int s_exp = GameSystem.arcana_manager.GetCurrentExp(in_rank ,in_level ,in_exp);	
			
			exp_gauge_up_.SetGaugeValue(s_exp, in_max_exp, true);
		}
		
		/// <summary>
		/// Starts the animation from the current in-level exp, with GetNextExp as the span and the
		/// whole EXP gain as the amount to add.
		/// </summary>
		public void ExpGaugeUp(Action in_complete)
		{
			int l_now_exp = GameSystem.arcana_manager.GetCurrentExp(arcana_data_.rank ,arcana_data_.level ,arcana_data_.exp);
			int l_max_exp = GameSystem.arcana_manager.GetNextExp(arcana_data_.rank, arcana_data_.exp, arcana_data_.level);
			int l_target_val = (result_arcana_data_.exp - arcana_data_.exp);
				
			ExpGaugeUp(l_now_exp, l_max_exp, l_target_val, in_complete);
		}
		
		public void ExpGaugeUpStop()
		{
			DeleteAllLevelUpPop();
			
			// Both levels use old_rank_. One pop is shown if the final exp crosses at least one
			// level, however many it crosses.
			int old_rank_level = GameSystem.arcana_manager.GetLevel(old_rank_, arcana_data_.exp);
			int new_rank_level = GameSystem.arcana_manager.GetLevel(old_rank_, result_arcana_data_.exp);
			
			if( new_rank_level > old_rank_level )
			{
				CreateLevelUpPopUp();
			}
			if( result_arcana_data_ != null )
			{
				arcana_data_.exp = result_arcana_data_.exp;	
			}
			
			// Level, in-level exp and span are rebuilt from the final total exp, then the gauge is
			// set directly and the running animation stopped.
			arcana_data_.level = GameSystem.arcana_manager.GetLevel(arcana_data_.rank, arcana_data_.exp);
			int l_curr_exp = GameSystem.arcana_manager.GetCurrentExp(arcana_data_.rank ,arcana_data_.level ,arcana_data_.exp);
			arcana_data_.max_exp = GameSystem.arcana_manager.GetNextExp(arcana_data_.rank, arcana_data_.exp, arcana_data_.level);

			param_obj_.level_label_.text = arcana_data_.level.ToString();
			UpdateExpLabel(l_curr_exp, arcana_data_.max_exp);
			exp_gauge_up_.SetGaugeValue(l_curr_exp, arcana_data_.max_exp, true);
			exp_gauge_up_.GaugeUpStop();	
		}

		/// <summary>
		/// Fills the gauge by in_target_value from in_now_value on a span of in_max_value. When a
		/// fill ends, the remainder is carried into a fresh pass that starts at zero.
		/// </summary>
		private void ExpGaugeUp(int in_now_value, int in_max_value, int in_target_value, Action in_complete)
		{
			exp_gauge_up_.GaugeUpStart
			(
				in_now_value, 
				in_max_value, 
				in_target_value, 
				/*callback*/(gauge) => 
				{
					// Called per gauge step, so the label counts up and the count sound plays on
					// each step.
					UpdateExpLabel(gauge, arcana_data_.max_exp);
					CRI.AtomAudioPlayer.Play("MIXID_ARCANA_EXP_COUNT", false, false);
				},
				/*complete*/() => 
				{
					// Remainder after filling this level: with now 30, max 100 and target 120 it
					// is 50, so a level-up happens and a new pass adds 50. With target 50 it is
					// -20 and the animation completes.
					int tmpTargetVal = in_target_value - (in_max_value - in_now_value);
					if( tmpTargetVal >= 0 && !IsArcanaMaxLevel())
					{
						CreateLevelUpPopUp();
						in_target_value = tmpTargetVal;
						// Adds the remaining part of the gauge span rather than the leftover, so
						// arcana_data_.exp becomes the total at the start of the new level.
						// GetNextExp on the following line reads that total.
						arcana_data_.exp += in_max_value - in_now_value;
						arcana_data_.level++;
						
						param_obj_.level_label_.text = arcana_data_.level.ToString();
						
						int max_exp = GameSystem.arcana_manager.GetNextExp(arcana_data_.rank ,arcana_data_.exp ,arcana_data_.level);
						arcana_data_.max_exp = max_exp;
						UpdateExpLabel(0, arcana_data_.max_exp);
						
						if( in_target_value > 0 )
						{
							ExpGaugeUp( 0, max_exp, in_target_value, in_complete );	
						}
						else
						{
							in_complete();
						}
					}
					else
					{
						// Reached when the level was not filled, or when it was filled but the
						// arcana is at max level.
						in_target_value = tmpTargetVal;
						if( in_target_value <= 0 )
						{
							in_complete();
						}
						else
						{
							int max_exp = GameSystem.arcana_manager.GetCurrentExp(arcana_data_.rank ,arcana_data_.level ,result_arcana_data_.exp);
							// At max level the remainder is used as both span and target, so the
							// next pass fills once, gets a remainder of 0 and completes.
							if( IsArcanaMaxLevel() == true )
							{
								max_exp = in_target_value;
							}
							ExpGaugeUp( 0, max_exp, in_target_value, in_complete );
						}
					}
				},
				IsArcanaMaxLevel()
			);
		}
		
		/// <summary>
		/// Ends every tracked pop and empties the list, so a stopped or disabled panel leaves no
		/// pops behind.
		/// </summary>
		public void DeleteAllLevelUpPop()
		{
			if( level_up_pop_list_ != null )
			{
				foreach( Academy.UI.LevelUpPop ch in level_up_pop_list_ )
				{
					if( ch != null )
					{
						ch.End();
					}
				}
				level_up_pop_list_.Clear();
			}
		}
		
		private void CreateLevelUpPopUp()
		{
			// Pops come from the pool made in Awake and are placed at the EVP slider, under this
			// object's parent.
			Transform pop = PoolObjectCreate( level_up_pop_prefab_.transform );
							
			pop.parent = this.transform.parent;
			pop.localScale = Vector3.one;
			pop.position = param_obj_.evp_slider_.transform.position;
			
			Academy.UI.LevelUpPop level_up_pop = pop.GetComponent<Academy.UI.LevelUpPop>();
			// The pop returns itself to the pool when it finishes. It is also kept in the list so
			// DeleteAllLevelUpPop can end it early.
			level_up_pop.PopStart(10,
				/* ポップ終了時*/
			() =>
			{
				this.PoolDespown(pop);
			});
			level_up_pop_list_.Add(level_up_pop);
			CRI.AtomAudioPlayer.Play("BATTLE_LEVEL_UP", false, false);
		}
		
		private void UpdateExpLabel(int in_current_exp, int in_max_exp)
		{
			this.param_obj_.exp_label_.text = String.Format("{0}/{1}", in_current_exp, in_max_exp);
		}
		
		public bool IsArcanaMaxLevel()
		{
			return GameSystem.arcana_manager.IsMaxLevel(arcana_data_.rank, arcana_data_.level);
		}
		
		/// <summary>
		/// ステータスのアクティブを操作する
		/// </summary>
		public void StatusActiveSet(bool active)
		{
			// Hiding also destroys the card texture. Showing only restores the alpha, so the card
			// must be set again through DataSet.
			if( active == false )
			{
				param_obj_.list_base_sprite_.alpha = 0;
				TextureReset();
			}
			else
			{
				param_obj_.list_base_sprite_.alpha = 1;
			}
		}
		
		/// <summary>
		/// ステータスをフェードインさせる
		/// </summary>
		public void StatusFadeIn(EventDelegate delegate_method)
		{
			status_object_.SetActive(true);
			// Fades the base sprite from 0 to 1 over 0.5 seconds using base_alpha_curve_, and
			// calls delegate_method when the fade ends.
			base_alpha_tween_ = TweenAlpha.Begin(param_obj_.list_base_sprite_.gameObject, 0.5f, 1.0f);
			base_alpha_tween_.from = 0.0f;
			base_alpha_tween_.to = 1.0f;
			base_alpha_tween_.animationCurve = base_alpha_curve_;
			base_alpha_tween_.onFinished.Add(delegate_method);
		}
	
		/// <summary>
		/// ステータス部分のテキストを変更する
		/// </summary>
		public void ArcanaStatusParamChange(bool status)
		{
			// true shows the stat labels and false shows the EVP view. DataSet always switches
			// back to the EVP view.
			if( status == true )
			{
				this.param_evp_obj_.SetActive(false);
				this.param_status_obj_.SetActive(true);
			}
			else
			{
				param_evp_obj_.SetActive(true);
				param_status_obj_.SetActive(false);
			}
		}

		/// <summary>
		/// 概要: 上昇値の移動アクションを行う
		/// </summary>
		public void IncreasedMoveAction()
		{
			// Does nothing before the first DataSet or after OnDisable.
			if( increased_move_action_ != null )
			{
				increased_move_action_();
			}
		}
		
		/// <summary>
		/// 概要: 上昇値の挙動を初期化する
		/// </summary>
		public void IncreasedReset()
		{
			// Only hides the increase objects; the action prepared by DataSet stays and can be run
			// again.
			if( param_obj_ == null )
			{
				return;
			}
			if( param_obj_.evp_increase_ != null )
			{
				param_obj_.evp_increase_.gameObject.SetActive(false);
			}
			if( param_obj_.exp_increase_ != null )
			{
				param_obj_.exp_increase_.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// 概要: 取得した各情報を初期化する
		/// </summary>
		private void TextureReset()
		{
			arcana_card_.DestroyTexture();
		}
		
		#region CreateIncreaseValue

		/// <summary>
		/// EVPステータスの作成
		/// </summary>
		private void CreateEvpIncreaseValue()
		{
			// Instanceしてプロパティを設定する
			param_obj_.evp_increase_ = Instantiate(increase_prefab_) as Academy.Common.IncreaseValue;
			// Placed under the slider with a fixed offset and depth 8. The EXP version below
			// differs only in slider and offset constant.
			Transform t_obj = param_obj_.evp_increase_.transform;
			t_obj.parent = param_obj_.evp_slider_.transform;
			t_obj.localPosition = new Vector3(-90, -23);
			t_obj.localScale = Vector3.one;
			t_obj.GetComponent<UILabel>().depth = 8;
			
			param_obj_.evp_increase_.SetFontSize(24);
			param_obj_.evp_increase_.InitTweenPosition(EVP_INCREASE_POSITION_Y);

		}
		
		private void CreateExpIncreaseValue()
		{
			// Instanceしてプロパティを設定する
			param_obj_.exp_increase_ = Instantiate(increase_prefab_) as Academy.Common.IncreaseValue;
			Transform t_obj = param_obj_.exp_increase_.transform;
			t_obj.parent = param_obj_.exp_slider_.transform;
			t_obj.localPosition = new Vector3(-90, -23);
			t_obj.localScale = Vector3.one;
			t_obj.GetComponent<UILabel>().depth = 8;
			
			param_obj_.exp_increase_.SetFontSize(24);
			param_obj_.exp_increase_.InitTweenPosition(EXP_INCREASE_POSITION_Y);
		}
		#endregion

		#region Events
		/// <summary>
		/// Drops pops, the pending gain action and the card texture, so a re-enabled panel needs a
		/// new DataSet.
		/// </summary>
		void OnDisable()
		{	
			DeleteAllLevelUpPop();
			increased_move_action_ = null;
			TextureReset();
		}
		#endregion
		
		void Awake()
		{
			CreateEvpIncreaseValue();
			CreateExpIncreaseValue();
			// The pool is keyed by the pop component's type name.
			PoolCreate(level_up_pop_prefab_.GetType().Name, this.gameObject, false);
		}		
	}
}

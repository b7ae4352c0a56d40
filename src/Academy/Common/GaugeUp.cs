using System;
using UnityEngine;

namespace Academy.Common
{
	/// <summary>
	/// Gauge Up.
	/// </summary>
	public class GaugeUp : MonoBehaviour {
		/// <summary>
		/// スライダー
		/// </summary>
		[SerializeField]
		private UISlider slider_ = null;

		/// <summary>
		/// フルまでゲージを戻すかどうか
		/// </summary>
		[SerializeField]
		private bool full_reset_ = true;

		// ゲージの最大値
		private float gauge_max_ = 0;

		// ゲージの現在値
		private float gauge_now_ = 0;

		// ゲージの目標値
		private float gauge_target_ = 0;

		// ゲージの増減値
		private float gauge_add_value_ = 0;

		// ゲージの加速度
		private float gauge_add_speed_ = 0;

		// 限界突破フラグ
		private bool	is_over_up_ = false;

		// ゲージのアップ終了デリゲート
		private Action gauge_up_complete_ = () => {};

		// ゲージ更新デリゲート
		private Action<int> gauge_update_ = (int gauge) => {} ;

		/// <summary>
		/// ゲージの値を設定
		/// </summary>
		/// <param name="in_now_value"> 現在値. </param>
		/// <param name="in_max_value"> 最大値. </param>
		/// <param name="in_is_full_reset"> ゲージがMAXに到達した時のフォーカスリセット. </param>
		public void SetGaugeValue(float in_now_value, float in_max_value, bool in_is_full_reset = true)
		{
			gauge_now_ = in_now_value;
			gauge_max_ = in_max_value;

			// When the maximum is zero or less, the division result is replaced and the bar shows
			// full.
			var now_val = in_now_value / in_max_value;
			if ( gauge_max_ <= 0 )
			{
				now_val = 1;
			}
			slider_.value = now_val;

			full_reset_ = in_is_full_reset;
		}

		/// <summary>
		/// ゲージのアップ
		/// </summary>
		/// <param name="in_now_value"> Now value. </param>
		/// <param name="in_max_value"> Max value. </param>
		/// <param name="in_target_value"> Target value. </param>
		/// <param name="in_gauge_update"> 引数付きデリゲート. </param>
		/// <param name="in_complete"> ゲージアップ完了時デリゲート. </param>
		/// <param name="in_is_over_up"> 最大値を超えるかどうか. </param>
		public void GaugeUpStart(float in_now_value, 
			float in_max_value, 
			float in_target_value,
			Action<int> in_gauge_update,
			Action in_complete,
			bool in_is_over_up = false)
		{
			float start_value = in_now_value;

			if ( in_is_over_up )
			{
				start_value = in_max_value;
			}

			// Passing the current flag here keeps any earlier full_reset_ setting.
			SetGaugeValue(start_value, in_max_value, full_reset_);

			gauge_target_ = in_target_value;

			gauge_update_ = in_gauge_update;

			gauge_up_complete_ = in_complete;

			gauge_add_value_ = 0;

			float max_speed = 0;
			if (in_max_value <= 0) 
			{
				// With no positive maximum, the target is used as the speed so the bar still
				// moves.
				max_speed = in_target_value;
			}
			// Speed is the remaining room per second, so a bar normally fills in about one second.
			// For example, max 100 and start 40 give 60 units per second.
			gauge_add_speed_ = Mathf.Max(max_speed,in_max_value - start_value);

			is_over_up_ = in_is_over_up;

			enabled = true;
		}

		/// <summary>
		/// ゲージアップを止める
		/// </summary>
		public void GaugeUpStop()
		{
			gauge_up_complete_ = () => {};

			gauge_update_ = (int n) => {};

			enabled = false;
		}

		// 各フレームのゲージ更新
		private void GaugeUpdate()
		{
			gauge_add_value_ += ( Time.deltaTime * gauge_add_speed_);
			// This keeps the step above zero so a zero speed cannot stall the bar forever.
			if (gauge_add_value_ <= 0) 
			{
				gauge_add_value_ = 1;
			}
			else if (gauge_add_speed_ <= 0)
			{
				gauge_add_value_ += 1;
			}

			float current_gauge = gauge_now_ + gauge_add_value_;

			slider_.value = ( current_gauge ) / gauge_max_;

			if ( IsGaugeFull() || IsGaugeIReached() || IsOverUpEnd() )
			{
				enabled = false;

				// When the bar reaches full with resetting on, it reports the maximum and then
				// drops back to empty.
				if ( full_reset_ && IsGaugeFull() ) 
				{
					gauge_update_((int)gauge_max_);

					slider_.value = 0;
				}

				if(IsGaugeIReached() || IsOverUpEnd() )
				{
					// Reports the start value plus the target, not the value the bar reached in
					// this frame.
					gauge_update_((int)(gauge_now_ + gauge_target_));
				}

				gauge_up_complete_();
			}
			else
			{
				gauge_update_((int)( current_gauge ));
			}
		}

		// 満タンになったかどうか
		private bool IsGaugeFull()
		{
			// The over-limit mode turns off both the full check and the reached check, so only
			// IsOverUpEnd can end it.
			return gauge_add_value_ + gauge_now_ >= gauge_max_ && is_over_up_ == false;
		}

		// 目標値に到達したかどうか
		private bool IsGaugeIReached()
		{
			return gauge_add_value_ >= gauge_target_ && is_over_up_ == false;
		}

		// 限界突破の増加終了判定
		private bool IsOverUpEnd()
		{
			bool over_up_enabled = true;

			// In over-limit mode, the target is compared with the absolute value, not with the
			// amount added.
			return gauge_target_ <= gauge_now_ + gauge_add_value_ &&
					is_over_up_ == over_up_enabled;
		}

		// Update is called once per frame
		void Update () {
			GaugeUpdate();
		}

		// 初期状態ではスクリプトを無効にする
		void Awake()
		{
			enabled = false;
		}
	}
}

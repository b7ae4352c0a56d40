/*
 * Spins a roulette arrow and stops it at an angle set by a percentage, then reports the end
 * through push_end. RouletteStart works out in advance how far braking will turn the arrow.
 * StopStart sets the target, and each OnProc turns the arrow, brakes once the remaining offset is
 * small, and nudges that offset to zero. When the speed reaches zero, last_start_ lets one
 * coroutine run, which waits 0.3 seconds and ends the spin.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Academy
{
	namespace ArcanaBattle
	{
		[AddComponentMenu("ArcanaBattle/ArcanaObject")]
		public class ResultRoulette : Academy.UI.MeterBase
		{
			const float Speed_Control_ = 60.0f;		//速度調整用
			const float Correction_Speed_ = 20.0f;	//停止位置速度

			const int Last_Move = 0;

			[SerializeField]
			private Transform arrow_;
			[SerializeField]
			private GameObject text_parent_;
			[SerializeField]
			private GameObject arrow_parent_;
			[SerializeField]
			protected UISprite sub_meter_sprite_;
			[SerializeField]
			protected UISprite flame_ef_;
			[SerializeField]
			protected UISprite capture_;

			private float rotate_speed_ = -1000.0f;	//ルーレット速度
			private float rotate_count_ = 0.0f;		//回転した数
			private float stop_plan_ = 0.0f;		//停止位置

			private bool stop_flag_ = false;		//停止処理を行うか

			private float stop_correction_ = 0.0f;	//停止位置までのズレ
			private float deceleration_ = 10.0f;	//減速値

			private float stop_probability_ = 0.0f;	//停止位置

			private bool play_roullette_ = false;

			private float se_wait_ = 0.0f;

			private bool last_start_ = false;

			//--------------------------------------------------

			public Delegates.DelegateMethod push_end {get; set;}

			//--------------------------------------------------

			//ルーレットの開始処理（一種）
			public void RouletteStart()
			{
				StopPlan();

				play_roullette_ = true;

				text_parent_.SetActive(false);
				arrow_parent_.SetActive(true);
			}

			//ルーレットの停止処理
			public void StopStart(float stop_probability)
			{
				stop_probability_ = stop_probability;

				// Adds the angle turned so far, the planned braking angle and the target share of
				// a circle (for example, 25 gives 90 degrees), then brings the sum into the range
				// 0 to 360.
				stop_correction_ = rotate_count_ % 360.0f + stop_plan_ + (360.0f * stop_probability_ / 100.0f);
				stop_correction_ %= 360.0f;
				
				if (stop_correction_ < 0)
				{
					stop_correction_ = 360 + stop_correction_;
				}
				
				stop_flag_ = true;
			}

			private void RouletteEnd()
			{
				play_roullette_ = false;
				push_end();
			}

			//回転速度から停止位置を計算する
			private void StopPlan()
			{
				// Starting from zero, with speed -1000 and deceleration 10 the loop runs 100 times
				// and adds (-990 - 980 ... - 10 + 0) / 60 = -825, which % 360 leaves as -105
				// because C# keeps the sign.
				float roll_c = rotate_speed_;
				while (roll_c < 0)
				{
					roll_c += deceleration_;
					stop_plan_ += (float)(roll_c / Speed_Control_);
				}
				stop_plan_ %= 360;
			}

			protected override void OnProc()
			{
				sub_meter_sprite_.fillAmount = current_value / 100.0f;
				flame_ef_.fillAmount = current_value / 100.0f;

				//プレイ中でなければ処理を通らない
				if (!play_roullette_)
				{
					return;
				}

				if (rotate_speed_ >= 0)
				{
					if (!last_start_)
					{
						last_start_ = true;

						StartCoroutine(LastMove());
					}

					return;
				}

				float add_correction_ = 0.0f;

				// While the offset is above 20 it is worked out again every frame at full speed,
				// so braking starts only when the arrow has come within 20 degrees.
				if (stop_flag_ && stop_correction_ > Correction_Speed_)
				{
					StopStart(stop_probability_);
				}

				if (stop_flag_ && stop_correction_ <= Correction_Speed_)
				{
					if (stop_correction_ > 1)
					{
						// Each frame takes off a fortieth of the offset plus one degree, so 20
						// becomes 18.5; once 1 or less is left, the rest goes at once.
						add_correction_ = -stop_correction_ / 40.0f - 1;
					}
					else
					{
						add_correction_ = -stop_correction_;
					}

					stop_correction_ += add_correction_;

					// Deceleration is added before this frame's turn is worked out, in the same
					// order StopPlan uses, so the braking angle matches the plan.
					rotate_speed_ += deceleration_;
				}

				// The speed is negative, so at full speed the counter grows by 1000 a frame and
				// the sound plays every second frame, and less often as the arrow slows.
				se_wait_ -= rotate_speed_;

				float add = (float)(rotate_speed_ / Speed_Control_ + add_correction_);

				rotate_count_ += add;

				arrow_.Rotate(0.0f, 0.0f, add);

				if (se_wait_ > 1000.0f)
				{
					se_wait_ = 0.0f;
					CRI.AtomAudioPlayer.Play("BATTLE_ROULETTE_CAPTURE__ROLL");
				}
			}

			private IEnumerator LastMove()
			{
				yield return new WaitForSeconds(0.3f);
				RouletteEnd();
			}

			#region override

			protected override void OnDestroy()
			{
				base.OnDestroy();

				arrow_ = null;
				text_parent_ = null;
				arrow_parent_ = null;
				sub_meter_sprite_ = null;
				flame_ef_ = null;
			}
			#endregion

			public void capture_view(bool flag){
				capture_.gameObject.SetActive(flag);
			}
		}
	}
}

/*
 * Animates a transform's scale along a chosen AnimationCurve, from the current scale toward a
 * stored target, and calls an optional action at the end. Awake disables the component so Update
 * runs only after PlayScaleAimation enables it.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Academy.Common
{
    public class ScaleCurveAnimation : MonoBehaviour
    {
        /// <summary>
        /// Indexes into scale_curve_data_list_.
        /// </summary>
        public enum ScaleProcessType : int
        {
            Appear = 0,
        }

        [Serializable]
        public class ScaleCurveData
        {
            public AnimationCurve animation_;
            public Vector3 scale_point_ = Vector3.zero;
        }

        float timer_ = 0.0f;
        float bunshi_ = 0.0f;
        [SerializeField]
        List<ScaleCurveData> scale_curve_data_list_ = new List<ScaleCurveData>();
        AnimationCurve play_animation_;

		Vector3 start_scale_ = Vector3.zero;
		Vector3 end_scale_ = Vector3.zero;

        Action end_event_ = null;

		public float bunshi
		{
			get
			{
				return bunshi_;
			}
		}

        public void PlayScaleAimation(int in_index, Action in_end = null, float in_bunshi = 0.0f)
        {
            end_event_ = in_end;

            // The start is the scale at call time, so a call mid-animation continues from wherever
            // the scale is.
            start_scale_ = transform.localScale;
            end_scale_ = scale_curve_data_list_[in_index].scale_point_;

            play_animation_ = scale_curve_data_list_[in_index].animation_;

            enabled = true;

            timer_ = 0.0f;
            // bunshi reports this starting value until the first Update replaces it with the curve
            // value.
            bunshi_ = in_bunshi;
        }

        private void UpdateScaleAnimation()
        {
            timer_ += Time.deltaTime;
            bunshi_ = play_animation_.Evaluate(timer_);
            // Ends at the last key's time and snaps the factor to 1, so the final scale is exactly
            // the target. The end event runs after the reset, so it may start the next animation.
            if(timer_ >= play_animation_[play_animation_.length - 1].time)
            {
                timer_ = 0.0f;
                enabled = false;
                bunshi_ = 1.0f;

                if(end_event_ != null)
                {
                    end_event_();
                }
            }
            // The factor applies to x and y only: the two-argument Vector3 has z 0, so z stays at
            // the start value. E.g. start (1,1,1), target (2,2,2) and factor 0.5 give (1.5,1.5,1).
            transform.localScale = start_scale_ + Vector3.Scale(end_scale_ - start_scale_,new Vector3(bunshi_,bunshi_));
        }

        void Update()
        {
            UpdateScaleAnimation();
        }

        void Awake()
        {
            enabled = false;
        }

        void OnDestroy()
        {
            end_event_ = null;
        }

    }
}

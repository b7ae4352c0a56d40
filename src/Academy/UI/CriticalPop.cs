/*
 * Plays a one-shot pop. A legacy Animation clip drives anim_tween_value_ along anima_curve_, and
 * Update copies that value into the local scale every frame. An iTween value tween starts 0.15 s
 * later, feeds values from 2 down to 0 into anima_alpha_'s alpha, and destroys the object when
 * done. A major pop lasts 2 s instead of 1.
 */
using UnityEngine;
using System.Collections;

///
/// @brief      クリティカル！！の演出
/// 
namespace Academy.UI {
	public class CriticalPop : MonoBehaviour {

		public float anim_tween_value_;

		[SerializeField]
		private AnimationCurve anima_curve_;

		[SerializeField]
		private AnimatedAlpha anima_alpha_;

		private Animation animation_ = new Animation();
		private AnimationClip anima_clip_;

		private float life_time = 1.0f;

		private float delay_time;

		public void PlayPop(bool is_major)
		{
			life_time = 1.0f;
			if(is_major){
				life_time = 2.0f;
			
			}
			gameObject.SetActive(true);
			ScaleStart();

			Invoke("MoveStart",0.15f);
		}

		public void SetSize(float size = 1)
		{
			anima_alpha_.transform.localScale = Vector3.one * size;
		}

		public void MoveStart()
		{
			System.Collections.Hashtable move_value = new System.Collections.Hashtable();
			move_value.Add("from" , 2);
			move_value.Add("to" , 0);
			move_value.Add("time" , life_time);
			move_value.Add("delay" , delay_time);
			// iTween reaches LabelUpdate and End by name, so renaming them breaks the fade and the
			// cleanup.
			move_value.Add("onupdate" , "LabelUpdate");
			move_value.Add("oncomplete" , "End");
			move_value.Add("oncompletetarget" , gameObject);
			move_value.Add("easetype" , iTween.EaseType.easeOutCubic);
			move_value.Add("useRealTime" , true);
			
			iTween.ValueTo(gameObject , move_value);
		}

		public void ScaleStart()
		{
			if (anima_curve_ != null)
			{
				if (!animation_)
				{
					animation_ = gameObject.AddComponent<Animation>();
				}
				
				anim_tween_value_ = 0;
				anima_clip_ = new AnimationClip();
				anima_clip_.legacy = true;

				// The empty path targets this same object, and the field is found by name, so
				// renaming anim_tween_value_ stops the scale animation.
				anima_clip_.SetCurve(string.Empty, typeof(CriticalPop), "anim_tween_value_", anima_curve_);
				
				animation_.AddClip(anima_clip_, "Move");
				animation_.Play("Move");
			}
		}
		
		void End()
		{
			iTween.Stop(gameObject);
			Destroy(gameObject);
		}
		
		void LabelUpdate(float value)
		{
			anima_alpha_.alpha = value;
		}
		
		void Update()
		{
			Vector3 s = new Vector3(anim_tween_value_,anim_tween_value_,anim_tween_value_);
			transform.localScale = s;
		}
	}
}

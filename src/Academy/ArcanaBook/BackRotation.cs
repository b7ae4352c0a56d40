/*
 * Animates a background of two ring sets, upper and lower, each with an inner and outer base ring
 * plus an inner and outer glow. RotationStart starts slow looping spins and pulsing glow alpha,
 * then hooks a button so that a touch plays a one-second accelerated spin. When an inner ring's
 * fast spin finishes, it calls the matching default-rotation method, which restarts that set's
 * slow loops. The tween fields hold the most recently started tweens. OnDestroy clears child
 * textures, destroys the ring objects and removes the button's delegate.
 */
using UnityEngine;
using Academy.UI;

namespace Academy.ArcanaBook
{
	public class BackRotation : MonoBehaviour
	{
		[System.Serializable]
		private class TopCircleObj{
			public GameObject in_base_obj_;
			public GameObject out_base_obj_;
			public GameObject in_light_obj_;
			public GameObject out_light_obj_;
		}

		[System.Serializable]
		private class LowCircleObj{
			public GameObject in_base_obj_;
			public GameObject out_base_obj_;
			public GameObject in_light_obj_;
			public GameObject out_light_obj_;
		}
		[SerializeField]
		private TopCircleObj top_circle_obj_;
		[SerializeField]
		private LowCircleObj low_circle_obj_;
		[SerializeField]
		private AnimationCurve rotate_curve_;
		[SerializeField]
		private AnimationCurve alpha_curve_;
		[SerializeField]
		private AnimationCurve accele_curve_;
		[SerializeField]
		private ButtonTemplate button_;
		private TweenRotation top_in_rotation_tween_;
		private TweenAlpha top_in_alpha_tween_;
		private TweenAlpha top_out_alpha_tween_;
		private TweenRotation low_in_rotation_tween_;
		private TweenAlpha low_in_alpha_tween_;
		private TweenAlpha low_out_alpha_tween_;
		

		/// <summary>
		/// Nothing animates until this is called. It builds the slow spins and glow pulses before
		/// registering the touch handler.
		/// </summary>
		public void RotationStart(){
			TopCircleDefultRotate();
			TopCircleAlpha();
			LowCircleDefultRotate();
			LowCircleAlpha();
			button_.SetDelegate(TouchCircleAccele);
		}
		// 背景の上の円の通常回転ポップ、アウトを行う
		private void TopCircleDefultRotate()
		{
			// The 48-second duration stays, but the target angle passed to Begin is replaced right
			// after by from/to. For example, an inner ring at z = 30 loops from 30 to 390 degrees,
			// one full turn every 48 seconds, shaped by rotate_curve_.
			top_in_rotation_tween_ = TweenRotation.Begin(top_circle_obj_.in_base_obj_,48,
				Quaternion.AngleAxis(180,Vector3.forward));
			top_in_rotation_tween_.animationCurve = rotate_curve_;
			top_in_rotation_tween_.from = top_circle_obj_.in_base_obj_.transform.localRotation.eulerAngles;
			top_in_rotation_tween_.to = new Vector3(0,0,360+top_circle_obj_.in_base_obj_.transform.localRotation.eulerAngles.z);
			top_in_rotation_tween_.style = UITweener.Style.Loop;

			// The outer ring runs the reverse range, from 360 plus the inner ring's angle down to
			// that angle, so the two rings turn in opposite directions.
			top_in_rotation_tween_ = TweenRotation.Begin(top_circle_obj_.out_base_obj_,48,
				Quaternion.AngleAxis(180,Vector3.forward));
			top_in_rotation_tween_.animationCurve = rotate_curve_;
			top_in_rotation_tween_.from = new Vector3(0,0,360+top_circle_obj_.in_base_obj_.transform.localRotation.eulerAngles.z);
			top_in_rotation_tween_.to = top_circle_obj_.in_base_obj_.transform.localRotation.eulerAngles;
			top_in_rotation_tween_.style = UITweener.Style.Loop;
		}

		// 背景の上の円の光っているところのアルファー値をいじる
		private void TopCircleAlpha()
		{
			// Begin's 1.4-second duration stays. The from/to values then make the glow fade from 1
			// to 0 and back, each leg taking 1.4 seconds and shaped by alpha_curve_.
			top_in_alpha_tween_ = TweenAlpha.Begin(top_circle_obj_.in_light_obj_,1.4f,1.0f);
			top_in_alpha_tween_.animationCurve = alpha_curve_;
			top_in_alpha_tween_.from = 1;
			top_in_alpha_tween_.to = 0;
			top_in_alpha_tween_.style = UITweener.Style.PingPong;
			top_out_alpha_tween_ = TweenAlpha.Begin(top_circle_obj_.out_light_obj_,1.4f,1.0f);
			top_out_alpha_tween_.animationCurve = alpha_curve_;
			top_out_alpha_tween_.from = 1;
			top_out_alpha_tween_.to = 0;
			top_out_alpha_tween_.style = UITweener.Style.PingPong;
		}

		// 背景の下の円の通常回転
		private void LowCircleDefultRotate(){
			// Same scheme as the upper set: the inner ring gets a 48-second loop over one full
			// turn, and the outer ring gets the reverse range.
			low_in_rotation_tween_ = TweenRotation.Begin(low_circle_obj_.in_base_obj_,48,
				Quaternion.AngleAxis(180,Vector3.forward));
			low_in_rotation_tween_.animationCurve = rotate_curve_;
			low_in_rotation_tween_.from = low_circle_obj_.in_base_obj_.transform.localRotation.eulerAngles;
			low_in_rotation_tween_.to = new Vector3(0,0,360+(low_circle_obj_.in_base_obj_.transform.localRotation.eulerAngles.z));
			low_in_rotation_tween_.style = UITweener.Style.Loop;
			
			low_in_rotation_tween_ = TweenRotation.Begin(low_circle_obj_.out_base_obj_,48,
				Quaternion.AngleAxis(180,Vector3.forward));
			low_in_rotation_tween_.animationCurve = rotate_curve_;
			low_in_rotation_tween_.from = new Vector3(0,0,360+low_circle_obj_.in_base_obj_.transform.localRotation.eulerAngles.z);
			low_in_rotation_tween_.to = low_circle_obj_.in_base_obj_.transform.localRotation.eulerAngles;
			low_in_rotation_tween_.style = UITweener.Style.Loop;

		}
		// 背景の下の円の光っているところのアルファー値をいじる
		private void LowCircleAlpha()
		{
			// Same 1.4-second ping-pong fade between 1 and 0 as the upper glows.
			low_in_alpha_tween_ = TweenAlpha.Begin(low_circle_obj_.in_light_obj_,1.4f,1.0f);
			low_in_alpha_tween_.animationCurve = alpha_curve_;
			low_in_alpha_tween_.from = 1;
			low_in_alpha_tween_.to = 0;
			low_in_alpha_tween_.style = UITweener.Style.PingPong;
			low_out_alpha_tween_ = TweenAlpha.Begin(low_circle_obj_.out_light_obj_,1.4f,1.0f);
			low_out_alpha_tween_.animationCurve = alpha_curve_;
			low_out_alpha_tween_.from = 1;
			low_out_alpha_tween_.to = 0;
			low_out_alpha_tween_.style = UITweener.Style.PingPong;
		}
		// 下のパネタッチで回転速度が加速する
		private void TouchCircleAccele(int flag){
			// Each ring gets a single one-second full turn shaped by accele_curve_. The inner ring
			// starts from its current angle; for example, at z = 30 it spins from 30 to 390 in one
			// second.
			top_in_rotation_tween_ = TweenRotation.Begin(top_circle_obj_.in_base_obj_,1,
				Quaternion.AngleAxis(180,Vector3.forward));
			top_in_rotation_tween_.animationCurve = accele_curve_;
			top_in_rotation_tween_.from = top_circle_obj_.in_base_obj_.transform.localRotation.eulerAngles;
			top_in_rotation_tween_.to = new Vector3(0,0,360+top_circle_obj_.in_base_obj_.transform.localRotation.eulerAngles.z);
			top_in_rotation_tween_.style = UITweener.Style.Once;
			// When this one-shot turn ends, TopCircleDefultRotate restarts the 48-second loops for
			// both upper rings.
			top_in_rotation_tween_.onFinished.Add(new EventDelegate(TopCircleDefultRotate));

			top_in_rotation_tween_ = TweenRotation.Begin(top_circle_obj_.out_base_obj_,1,
				Quaternion.AngleAxis(180,Vector3.forward));
			top_in_rotation_tween_.animationCurve = accele_curve_;
			top_in_rotation_tween_.from = new Vector3(0,0,360+top_circle_obj_.in_base_obj_.transform.localRotation.eulerAngles.z);
			top_in_rotation_tween_.to = top_circle_obj_.in_base_obj_.transform.localRotation.eulerAngles;
			top_in_rotation_tween_.style = UITweener.Style.Once;

			low_in_rotation_tween_ = TweenRotation.Begin(low_circle_obj_.in_base_obj_,1,
				Quaternion.AngleAxis(180,Vector3.forward));
			low_in_rotation_tween_.animationCurve = accele_curve_;
			low_in_rotation_tween_.from = low_circle_obj_.in_base_obj_.transform.localRotation.eulerAngles;
			low_in_rotation_tween_.to = new Vector3(0,0,360+(low_circle_obj_.in_base_obj_.transform.localRotation.eulerAngles.z));
			low_in_rotation_tween_.style = UITweener.Style.Once;
			// In the same way, the lower inner ring's finish calls LowCircleDefultRotate, which
			// restarts both lower loops.
			low_in_rotation_tween_.onFinished.Add(new EventDelegate(LowCircleDefultRotate));
			
			low_in_rotation_tween_ = TweenRotation.Begin(low_circle_obj_.out_base_obj_,1,
				Quaternion.AngleAxis(180,Vector3.forward));
			low_in_rotation_tween_.animationCurve = accele_curve_;
			low_in_rotation_tween_.from = new Vector3(0,0,360+low_circle_obj_.in_base_obj_.transform.localRotation.eulerAngles.z);
			low_in_rotation_tween_.to = low_circle_obj_.in_base_obj_.transform.localRotation.eulerAngles;
			low_in_rotation_tween_.style = UITweener.Style.Once;	

		}

		/// <summary>
		/// Drops the tween references. Then, for each ring object that is still assigned, it clears
		/// the child textures before destroying the object. Finally it clears the delegate that
		/// RotationStart put on the button.
		/// </summary>
		public void OnDestroy(){
			top_in_rotation_tween_ = null;
			top_in_alpha_tween_ = null;
			top_out_alpha_tween_ = null;
			low_in_rotation_tween_ = null;
			low_in_alpha_tween_ = null;
			low_out_alpha_tween_ = null;
			if(top_circle_obj_ != null){
				if(top_circle_obj_.in_base_obj_ !=null){
					TextureDestroy (top_circle_obj_.in_base_obj_.transform);
                                  Destroy(top_circle_obj_.in_base_obj_);
				}
				if(top_circle_obj_.in_light_obj_ !=null){
					TextureDestroy (top_circle_obj_.in_light_obj_.transform);
					Destroy(top_circle_obj_.in_light_obj_);
				}
				if(top_circle_obj_.out_base_obj_ !=null){
					TextureDestroy (top_circle_obj_.out_base_obj_.transform);
					Destroy(top_circle_obj_.out_base_obj_);
				}
				if(top_circle_obj_.out_light_obj_ !=null){
					TextureDestroy (top_circle_obj_.out_light_obj_.transform);
					Destroy(top_circle_obj_.out_light_obj_);
				}
			}
			if(low_circle_obj_ != null){
				if(low_circle_obj_.in_base_obj_ != null){
					TextureDestroy(low_circle_obj_.in_base_obj_.transform);
					Destroy(low_circle_obj_.in_base_obj_);
				}	
				if(low_circle_obj_.out_base_obj_ != null){
					TextureDestroy(low_circle_obj_.out_base_obj_.transform);
					Destroy(low_circle_obj_.out_base_obj_);
				}
				if(low_circle_obj_.in_light_obj_ != null){
					TextureDestroy(low_circle_obj_.in_light_obj_.transform);
					Destroy(low_circle_obj_.in_light_obj_);
				}
				if(low_circle_obj_.out_light_obj_ != null){
					TextureDestroy(low_circle_obj_.out_light_obj_.transform);
					Destroy(low_circle_obj_.out_light_obj_);
				}
			}
			if (button_ != null)
			{
				button_.DelegateClear();
				button_ = null;
			}
        }
		/// <summary>
		/// Clears mainTexture on direct children only. Each direct child needs a UITexture
		/// component; otherwise GetComponent returns null and the assignment throws.
		/// </summary>
		private void TextureDestroy(Transform l_transform){
			for(int i = 0 ; i < l_transform.childCount  ; i++){
				l_transform.GetChild(i).GetComponent<UITexture>().mainTexture = null;
			}
		}
	}
}

/*
 * Base for scene controllers that caches the main Camera in Initialize and, on scene change,
 * prunes and stops iTween tweens; subclasses override Initialize, Final and ChangeScene.
 */
using System;
using UnityEngine;
using System.Collections;

namespace Academy.Common
{
	// シーンコントローラの基底クラス.
	public class SceneControllerBase : PoolControllerBace
	{
		[SerializeField]
		protected GameObject main_camera_;

		protected bool is_state_move_ = false;

		protected Camera camera_ = null;

        // メインカメラのゲッタ.
		public Camera main_camera
		{
			get{ return camera_;}
		}

		public bool is_state_move
		{
			get {
				// Reading clears the flag, so each true is seen by one read only.
				bool state = is_state_move_;
				is_state_move_ = false;
				return state;
			}
			set {
				is_state_move_ = value;
			}
		}

		public virtual void Initialize()
		{
			Debug.Log(this.GetType()+"::Initialize.");

            if(main_camera_ != null)
			{
			    camera_ = main_camera_.GetComponent<Camera>();
            }
		}

		public virtual void Final(){}
		public virtual void ChangeScene(){
			try{
				// Iterates a copy so entries can be removed from iTween.tweens mid-loop; tweens
				// whose target object is gone are dropped before Stop.
				foreach(var item in new System.Collections.ArrayList(iTween.tweens))
				{
					var hash = (System.Collections.Hashtable)item;
					var target = (GameObject)hash["target"];
					if(target==null){
						iTween.tweens.Remove((System.Collections.Hashtable)item);
					}
				}
				iTween.Stop();
			}catch(Exception e){
				Debug.LogError("iTween.Stop() Error" + e.Message);
			}
        }


		public override void OnDestroy()
		{
			base.OnDestroy();
            main_camera_ = null;
            camera_ = null;
            spawn_pool_ = null;
		}

        public void CameraShake(float time = 1.0f, float power = 0.5f)
        {
            /* カメラのシェイク */
            System.Collections.Hashtable args = new System.Collections.Hashtable();
            args.Add("islocal", true);
            args.Add("x", power);
            args.Add("y", power);
            args.Add("time", time);
            iTween.ShakePosition(main_camera_, args);
        }


        public void EffectRescaling(Transform effect)
        {
            // Scales all axes by local over world x, so world x becomes the old local x: local 1
            // under a 0.5 parent becomes 2, giving world 1.
            var xr = effect.localScale.x / effect.lossyScale.x;
            var temp = effect.localScale;
            temp *= xr;
            effect.localScale = temp;
        }
    }
}

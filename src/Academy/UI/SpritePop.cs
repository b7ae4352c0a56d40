/*
 * A pop-up sprite effect that plays on Start and destroys itself one second later. ScaleStart
 * builds a legacy animation clip at runtime that drives this component's critical_value_ field
 * along the first entry's curve. Update uses that value as the first sprite's uniform scale and
 * sets every entry's alpha to 2 minus it. Only the first entry's curve, clip and animation are
 * used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Academy.UI{

  public class SpritePop : MonoBehaviour {


    [Serializable]
    private class AnimationObject{
      public UISprite sprite;
      public AnimatedAlpha anima_alpha;
      public AnimationCurve anima_curve;
      public AnimationClip anima_clip;
      /// <summary>
      /// ScaleStart tests this with Unity's boolean check and, when the check fails, replaces it
      /// with an Animation component added to this GameObject.
      /// </summary>
      public Animation animation = new Animation();
    }

    [SerializeField]
    private List<AnimationObject> anima_objs_ = new List<AnimationObject>();

    /// <summary>
    /// Alpha is max_value_ minus critical_value_, so a curve value of 1 gives alpha 1 and 0.5 gives
    /// 1.5.
    /// </summary>
    private const int max_value_ = 2;

    /// <summary>
    /// Must stay public and keep this name, because the clip binds to it as the string
    /// "critical_value_".
    /// </summary>
    public float critical_value_ = 0f;
    public float back_value_ = 0f;


    private float scale_motion_time_;

    public void SetDepth( int depth )
    {
      for(int i = 0;i < anima_objs_.Count;i++){
        anima_objs_[i].sprite.depth = depth;
      }
    }

    public void PlayPop()
    {
      gameObject.SetActive(true);
      ScaleStart();
      // End is invoked by name one second after each PlayPop.
      Invoke("End",1.0f);
    }


    private void ScaleStart()
    {

      if(anima_objs_[0].anima_curve != null){

        if(!anima_objs_[0].animation){
          anima_objs_[0].animation = gameObject.AddComponent<Animation>();
        }

        // Reset before the clip plays; until the clip samples, Update draws the sprite at zero
        // scale.
        critical_value_ = 0;

        anima_objs_[0].anima_clip = new AnimationClip();
        anima_objs_[0].anima_clip.legacy = true;

        // The empty path binds the curve to this GameObject's SpritePop component.
        anima_objs_[0].anima_clip.SetCurve("",typeof(SpritePop),"critical_value_", anima_objs_[0].anima_curve);
        anima_objs_[0].animation.AddClip(anima_objs_[0].anima_clip,"Move");
        anima_objs_[0].animation.Play("Move");
      }
    }

    private void ScaleRemotion()
    {
      var scale = Vector2.one;
      var hashtable = new Hashtable();
      hashtable.Add("x",scale.x);
      hashtable.Add("y",scale.y);
      hashtable.Add("time",scale_motion_time_);
      hashtable.Add("islocal",true);

      iTween.ScaleTo(gameObject, hashtable);
    }

    private void End()
    {
      iTween.Stop( gameObject );
      GameObject.Destroy(gameObject);
    }

    private void Update()
    {
      var scale = Vector3.one * critical_value_;
      // Only the first entry's sprite is scaled; every entry gets its alpha set below.
      anima_objs_[0].sprite.transform.localScale = scale;
      for( int i = 0;i < anima_objs_.Count;i++){
        anima_objs_[i].anima_alpha.alpha = max_value_ - critical_value_;
      }
    }

    // Use this for initialization
    private void Start () {
      PlayPop();
    } 

  }

}

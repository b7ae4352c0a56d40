/*
 * Floating popup text. Initialize sets the text and depth, and MoveStart runs an iTween rise.
 * During the rise, LabelUpdate waits half the lifetime and then lowers the TweenAlpha target each
 * frame, and End destroys the GameObject when the rise completes. ScaleStart can pop the scale and
 * then settle back to one. The label width is kept at text length times font size.
 */
using System.Collections;
using UnityEngine;

namespace Academy.UI{
  public class LabelPopUp : MonoBehaviour{

    [SerializeField]
    private UILabel label_;
    
    [SerializeField]
    private TweenAlpha alpha_;

    private float delay_;

    private float scale_motion_time_;


    //OnUpdateまでの時間
    private float life_time_ = 1.0f;

    public void Initialize( string text, int depth = 0 )
    {
      label_.depth = depth;
      label_.text = text;
      // The width assumes each character is one font size wide, so 5 characters at size 24 give
      // 120.
      label_.width = label_.text.Length * label_.fontSize;
    }

    public void SetFontSize( int font_size )
    {
      label_.fontSize = font_size;
      // Recomputed from the current text, so the width follows the new size.
      label_.width = label_.text.Length * label_.fontSize;
    }

    //Motion is List ----------

    //共通Motion (今は浮かび上がるだけ)
    public void MoveStart( float life_time = 1.0f, float move = 100, float delay_time = 0.0f)
    {
      life_time_ = life_time;

      // The rise is relative to the current local y, so a move of 100 from y 20 targets 120.
      var pos = transform.localPosition;
      var hashtable = new Hashtable();
      hashtable.Add("y",pos.y + move);
      hashtable.Add("alpha",0);
      hashtable.Add("time",life_time);
      hashtable.Add("delay",delay_time);
      hashtable.Add("islocal",true);
      // iTween calls these methods by name on this GameObject, so renaming LabelUpdate or End
      // breaks the callbacks even though they are private.
      hashtable.Add("onupdate","LabelUpdate");
      hashtable.Add("oncomplete","End");
      hashtable.Add("oncompletetarget",gameObject);
      hashtable.Add("easetype",iTween.EaseType.easeOutQuad);
      iTween.MoveTo(gameObject,hashtable);
      // Activated only after the tween is set up.
      gameObject.SetActive(true);
    }


    public void ScaleStart( Vector2 from_scale, Vector2 to_scale , float motion_time, float delay_time = 0.0f, bool remotion = false )
    {
      scale_motion_time_ = motion_time;

      transform.localScale = from_scale;
      var hashtable = new Hashtable();
      hashtable.Add("x", to_scale.x );
      hashtable.Add("y", to_scale.y );
      hashtable.Add("time", motion_time );
      hashtable.Add("delay", delay_time );
      hashtable.Add("islocal", true  );
      // With remotion set, the label scales back to one over the same duration once the first
      // scale finishes.
      if( remotion ){
        hashtable.Add("oncomplete", "ScaleRemotion" );
        hashtable.Add("oncompletetarget", this.gameObject );
      }

      iTween.ScaleTo(this.gameObject, hashtable);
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

    //Motion is List-----------

    //このObjをスタート時点で削除する関数
    private void End()
    {
      // The alpha target is reset to one before the object is destroyed.
      alpha_.to = 1.0f;
      alpha_.enabled = true;
      delay_ = 0.0f;
      iTween.Stop( gameObject );
      GameObject.Destroy(gameObject);
    }

    //定期的にアルファ値を下げていく
    private void LabelUpdate()
    {
      // delay_ counts time since the rise began; it grows only while iTween keeps calling this
      // method.
      delay_ += Time.deltaTime;
      if( delay_ < life_time_ / 2.0f )return;
      // Each frame the target drops by deltaTime·2/life_time·(alpha+1). With life_time 1, alpha 1
      // and a 0.02 s frame, it falls by 0.08 to 0.92.
      alpha_.to -= Time.deltaTime * 2.0f / life_time_ * (alpha_.to + 1f);
      alpha_.enabled = true;
    }
  }

}

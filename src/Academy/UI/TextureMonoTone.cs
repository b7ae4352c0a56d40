/*
 * Draws a UITexture through a material built from the "Academy/MonoTone" shader with the mono-tone
 * switch on. SetMonoTone creates that material on first use, then sets the tone volume.
 */
using UnityEngine;

namespace Academy.UI{
  public class TextureMonoTone : MonoBehaviour{


    #region Inspector
    [SerializeField]
    private UITexture         texture_;
    #endregion

    #region Private
    private Material          material_;
    #endregion

    public void Initialize()
    {
      var shader = Shader.Find("Academy/MonoTone");
      material_ = new Material( shader );
      material_.SetFloat("_MonoToneOn", 1.0f);
      texture_.material = material_;
    }

    public void SetMonoTone( float value )
    {
      if( material_ == null ){
        Initialize();
      }
      material_.SetFloat("_ToneVolume", value );
      // Raising and then lowering depth leaves its value unchanged; the setter calls make NGUI
      // refresh the widget so the new material value shows.
      texture_.depth++;
      texture_.depth--;
    }


  }

}

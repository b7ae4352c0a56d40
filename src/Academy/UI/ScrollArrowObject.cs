/*
 * A scroll arrow button that plays a bouncing move animation when it appears. SetActive returns
 * early when the state already matches, so the animation restarts only on a real change from
 * hidden to shown. Start also plays it once.
 */
using UnityEngine;

namespace Academy.UI{
  public class ScrollArrowObject : ButtonTemplate {

    [SerializeField] 
    private Academy.Common.MoveCurveAnimation   move_curve_animeation_;

    public void SetActive( bool in_active )
    {
      if(gameObject.activeSelf == in_active ){
        return;  
      }

      if( in_active ){
        StartBoundArrowAnimation();
      }

      gameObject.SetActive( in_active );
    }

    private void StartBoundArrowAnimation()
    {
      // Runs toward target 0 with no completion callback.
      move_curve_animeation_.StartAnimation( 0, null );
    }
 
    private void Start()
    {
      StartBoundArrowAnimation();
    }
  }
}

/*
 * A header back button whose Click override leaves a click with no effect.
 */
using UnityEngine;

namespace Academy.Header{
  public class BackButton : Academy.UI.ButtonTemplate
  {


    public override void Click()
    {
    }

  }

}

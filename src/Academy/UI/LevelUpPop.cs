/*
 * Raises a pop-up 50 local units over 1 second with an ease-out curve through iTween, then calls
 * the stored callback once, when iTween sends End on completion.
 */
using UnityEngine;
using System;
using System.Collections;
using Academy;

namespace Academy.UI
{
  public class LevelUpPop : MonoBehaviour
  {
    private Action complete_;

    public void PopStart(Int32 depth, Action in_complete)
    {
      this.complete_ = in_complete;

      this.transform.GetComponent<UISprite>().depth = depth;

      Vector3 pos = this.transform.localPosition;
      Hashtable hash = new Hashtable();
      hash.Add("y", pos.y + 50);
      hash.Add("a", 0);
      hash.Add("time", 1);
      hash.Add("islocal", true);
      hash.Add("oncomplete", "End");
      hash.Add("oncompletetarget", this.gameObject);
      hash.Add("easetype", iTween.EaseType.easeOutQuad);

      iTween.MoveTo(this.gameObject, hash);
    }

    public void End()
    {
      if (null != this.complete_)
      {
        // The callback runs once and is then cleared, so a second End call does nothing.
        Action act
          = this.complete_;

        act();
        complete_ = null;
      }
    }
  }
}

/*
 * Drives a parchment-scroll UI with two curve animations: In and Out move the whole roll, while
 * Open and Close unroll or roll it up. During Open and Close the component is enabled, so Update
 * keeps the background fill in step with the roll timer. The completion callback then disables the
 * component again before calling the caller's action.
 */
using UnityEngine;
using System;

namespace Academy.ParchmentRoll{
  public class ParchmentRollContrller : MonoBehaviour {
    #region Inspector Field

    [SerializeField]
    private Academy.Common.MoveCurveAnimation base_animation_;

    [SerializeField]
    private Academy.Common.MoveCurveAnimation roll_animation_;

    [SerializeField]
    private UITexture back_texture_;

    #endregion

    /// <summary>
    /// Added to the roll timer so the background fill runs slightly ahead; a timer of 0.5 gives a
    /// fill of 0.55.
    /// </summary>
    private readonly float offst_roll_fill_amount_ = 0.05f;

    public void In( System.Action in_end)
    {
      base_animation_.StartAnimation( 1, in_end );
    }

    public void Out( System.Action in_end )
    {
      base_animation_.StartAnimation( 0, in_end );
    }

    public void Open( System.Action in_end )
    {
      this.enabled = true;
      // in_end is called without a null check, so callers must pass an action.
      roll_animation_.StartAnimation(1, ()=>{
        this.enabled = false; 
        in_end();
      });
      // Sets the fill at once, so the first frame matches before Update runs.
      back_texture_.fillAmount = roll_animation_.current_timer + offst_roll_fill_amount_;
    }

    public void Close( System.Action in_end )
    {
      this.enabled = true;
      roll_animation_.StartAnimation(0, ()=>{
        this.enabled = false; 
        in_end();
      });
      back_texture_.fillAmount = roll_animation_.current_timer + offst_roll_fill_amount_;
    }

    private void Awake()
    {
      // Starts disabled, so Update runs only while a roll is in progress.
      this.enabled = false;
    }

    private void Update()
    {
      back_texture_.fillAmount = roll_animation_.current_timer + offst_roll_fill_amount_;
    }

  }

}

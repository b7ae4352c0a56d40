/*
 * A profile edit window. It exposes its label and three decision buttons to a controller, opens
 * and closes with a scale animation, and starts a single-line text keyboard. Callers attach
 * handlers to the exposed buttons. DelegateClear sets all three handlers to null, and OnDestroy
 * calls it before dropping every reference.
 */
using UnityEngine;
using System;

namespace Academy{
  public class ProfileEdit : MonoBehaviour {
    #region Inspector Field

    [SerializeField]
    private UILabel profile_label_;
 
    [SerializeField]
    private Academy.UI.DecisionButton edit_button_;

    [SerializeField]
    private Academy.UI.DecisionButton cancel_button_;

    [SerializeField]
    private Academy.UI.DecisionButton ok_button_;
    
    [SerializeField]
    private Academy.Common.InputKeyBoard keyboard_;

    [SerializeField]
    private Academy.Common.ScaleCurveAnimation scale_animation_;

    #endregion

    #region Property

    public Academy.UI.DecisionButton edit_button{ get{ return(edit_button_);}}

    public Academy.UI.DecisionButton cancel_button{ get{ return(cancel_button_);}}

    public Academy.UI.DecisionButton ok_button{ get{ return(ok_button_);}}

    public UILabel profile_label{ get{ return(profile_label_);}}

    #endregion

    public void OpenProfileEditWindow( System.Action in_end )
    {
      // A target scale of 1 opens the window and 0 closes it; the third argument is 0 in both
      // calls.
      scale_animation_.PlayScaleAimation( 1, in_end, 0.0f);
    }

    public void CloseProfileEditWindow( System.Action in_end )
    {
      scale_animation_.PlayScaleAimation( 0, in_end, 0.0f);
    }

    /// <summary>
    /// Sets each button's delegate to null, so no handler stays attached after the owner stops
    /// using the window.
    /// </summary>
    public void DelegateClear()
    {
      edit_button_.SetDelegate( null );
      cancel_button_.SetDelegate( null );
      ok_button_.SetDelegate( null );
    }

    /// <summary>
    /// The message becomes the keyboard prompt. Multiline and autocorrection are off, and the
    /// default keyboard type is used. The result delegate goes straight to InputKeyBoard, with null
    /// as the third argument.
    /// </summary>
    public void StartInputKeyBoard(string in_message, Academy.Common.InputKeyBoard.DelegateResult in_result )
    {
      var data = new Academy.Common.InputKeyBoard.InputKeyBoardData();
      data.messge_text_ = in_message;
      data.multiline_ = false;
      data.autocorrection_ = false;
      data.keyboard_type_ = TouchScreenKeyboardType.Default;

      keyboard_.InputStart( data, in_result, null );
    }

    private void OnDestroy()
    {
      // Delegates are cleared before the fields are set to null, because DelegateClear reads the
      // button fields.
      DelegateClear();
      profile_label_ = null;
      edit_button_ = null;
      cancel_button_ = null;
      ok_button_ = null;
      keyboard_ = null;
      scale_animation_ = null;
    }

  }

}

/*
 * Shows a warning message with an OK button. StartWarningText sets the text and the OK action and
 * plays the motion in; only when the motion finishes is the Android back key routed to the OK
 * button. EndWarningText clears the OK action, plays the motion out, then unbinds the back key.
 */
using UnityEngine;
using System;

using Academy;
using Academy.Common;
using Academy.UI;

/// <summary>
/// 警告用の文章を管理するスクリプトです。
/// </summary>
namespace Academy.WarningText
{
    public class WarningTextContrller : MonoBehaviour
    {
        //警告文
        [SerializeField]
        private UILabel warning_label_;

        //警告用モーションクラス
        [SerializeField]
        private MoveCurveAnimation move_animation_;

        //OKボタン
        [SerializeField]
        private DecisionButton ok_button_;

        //戻るボタン
        [SerializeField]
        private AndroidBackKey back_key_;

        public string warning_text
        {
            get { return warning_label_.text; }
            set {
                // The setter throws ArgumentException on null or empty text; StartWarningText
                // writes the label directly and has no such check.
                if ( string.IsNullOrEmpty( value ) )
                {
                    throw new System.ArgumentException( "警告文を空文字で設定することは出来ません！", "WarningText IsNullOrEmpty" );
                }
                warning_label_.text = value; 
            }
        }

        public void StartWarningText( string in_waring_text, ButtonTemplate.DelegateFlag in_ok_action, Action in_move_end )
        {
            warning_label_.text = in_waring_text;
            ok_button_.SetDelegate( in_ok_action );

            move_animation_.StartAnimation( 1, () =>
            {
                // The back key acts as OK only after the motion in has finished.
                back_key_.SetSendMessageObject( ok_button_.gameObject, "OnClick" );
                if( in_move_end != null ){ in_move_end(); }
            } );
        }

        public void EndWarningText( Action in_move_end )
        {
            // The OK action is cleared before the motion out, so taps during closing do nothing.
            ok_button_.SetDelegate( null );

            move_animation_.StartAnimation( 0, () =>
            {   
                back_key_.SetSendMessageObject( null, "OnClick" );
                if( in_move_end != null ){ in_move_end(); }
            } );
        }

        public void ActiveOkButton()
        {
            ok_button_.ResetLayer();
        }
    }
}

/*
 * Yes/no dialog: Initialize gives the OK button flag 1 and cancel flag 0, routes both to OnButton
 * and hides the dialog. Setup stores a callback, shows the dialog and aims the Android back key at
 * the cancel button. A press passes the flag to the callback and hides the dialog again, so
 * is_busy, which only reads whether the object is active, becomes false.
 */
using UnityEngine;

using Academy.Common;
using Academy.UI;
using System;

namespace Academy.SpecialEvent
{
	public class SpecialEventYesnotables : MonoBehaviour
	{
		public enum	BackType
		{
			kBackTypePop	= 0,
			kBackTypeBlack,
			kBackTypeDefault	= kBackTypePop,
		}
		
		[SerializeField] UIPanel		panel_;
		[Serializable] private struct BackObject
		{
			public UISprite						back_sprite_;
			public Transform					button_pos_base_trans_;
		}
		
		[SerializeField] private	DecisionButton		ok_button_;
		[SerializeField] private	DecisionButton		cancel_button_;
		
		[SerializeField] private	AndroidBackKey		android_back_key_;
		
		private	ButtonTemplate.DelegateFlag			callback_button_;
		
		//--------------------------------------------------------------------------------
		public bool is_busy
		{
			get {
				return gameObject.activeSelf;
			}
		}

		public int panel_depth
		{
			get	{ return panel_.depth; }
			set	{ panel_.depth = value; }
		}
		

		//--------------------------------------------------------------------------------
		public void Initialize()
		{
			ok_button_.return_flag		= 1;
			cancel_button_.return_flag	= 0;
			
			ok_button_.SetDelegate(OnButton);
			cancel_button_.SetDelegate(OnButton);
			gameObject.SetActive(false);
		}
		
		public void Setup( bool reverse, int back_type, ButtonTemplate.DelegateFlag callback)
		{
			callback_button_	= callback;
			
			gameObject.SetActive(true);
			
			// The back key is told to send OnClick to the cancel button's object, so back goes
			// through the same button as cancel.
			android_back_key_.SetSendMessageObject( cancel_button_.gameObject, "OnClick");
		}
		
		public void Release()
		{
			ok_button_.DelegateClear();
			cancel_button_.DelegateClear();
			// Detaches the back key from the cancel button before the button references are
			// cleared.
			android_back_key_.SetSendMessageObject( null, "OnClick");
			panel_			= null;
			ok_button_		= null;
			cancel_button_	= null;
			callback_button_ = null;
		}

		//--------------------------------------------------------------------------------
		private void OnButton( int f)
		{
			if (callback_button_ != null)	callback_button_( f);
			// The callback runs before the dialog hides, so is_busy is still true inside it.
			gameObject.SetActive(false);
		}
		
		//--------------------------------------------------------------------------------
		public void SwapButtonPosition()
		{
			Transform ok		= ok_button_.transform;
			Transform cancel	= cancel_button_.transform;
			
			// The OK position and parent are saved before the OK button moves, because cancel
			// needs them afterwards; SetParent with false keeps local values, and a second call
			// swaps the buttons back.
			Vector3		ok_pos = ok.localPosition;
			Transform	ok_par = ok.parent;
			
			ok.SetParent( cancel.parent, false);
			ok.localPosition= cancel.localPosition;
			
			cancel.SetParent( ok_par, false);
			cancel.localPosition= ok_pos;
		}
	}
}	// Academy.SpecialEvent

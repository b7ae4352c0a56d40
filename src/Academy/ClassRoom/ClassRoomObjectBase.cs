/*
 * Base of the class room panels. Preparation must run first: it stores the controller and caches
 * the child panels and buttons. SetPanelDepth, Hide and OnDestroy then work on these cached lists.
 * Until Preparation runs they skip the panel and button steps, although Hide still moves the
 * object. Hide remembers the last state so that the 10-unit raise for a hidden panel is applied
 * once and undone once.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Academy.ClassRoom
{
	/// <summary>
	/// クラスルームで使うオブジェクトの基底クラス.
	/// </summary>
	[RequireComponent( typeof( UIPanel ) )]
	[AddComponentMenu( "ClassRoom/ClassRoomObjectBase" )]
	public class ClassRoomObjectBase : MonoBehaviour
	{
		public enum HideStates
		{
			Default = 0,
			Display,
			Hide,
			MoveDisplay,
			MoveHide,
		}

		public delegate void PushBackDelegate<T>( T data );
		public delegate void PushDelegate();

		protected internal ClassRoomController		class_room_;
		/// <summary>
		/// Starts at Default. Only Hide reads it, to know whether the object is currently raised.
		/// </summary>
		protected HideStates						hide_status_;
		protected UIPanel[]							ui_panels_;
		protected Academy.UI.ButtonTemplate[]		buttons_;
		protected API.ClassRoomInformationData		class_room_information_data_;
//=============================================================================
// アクセサ
//=============================================================================
		public HideStates hide{ get{ return hide_status_; } }
		/// <summary>The class information the panel shows.</summary>
		public API.ClassRoomInformationData class_room_information_data{ get{ return class_room_information_data_; } }
//=============================================================================
// 公開関数
//=============================================================================
		//---------------------------------------------
		/// <summary>
		/// 一番最初にやる準備
		/// </summary>
		//---------------------------------------------
		public virtual void Preparation( ClassRoomController in_controller )
		{
			class_room_	= in_controller;
			// Cached once here, so panels or buttons added later are not driven by SetPanelDepth
			// or Hide.
			ui_panels_	= this.gameObject.GetComponentsInChildren<UIPanel>();
			buttons_	= this.gameObject.GetComponentsInChildren<Academy.UI.ButtonTemplate>();
		}
		//---------------------------------------------
		/// <summary>
		/// クラス情報を設定する. The panel draws it when next displayed.
		/// </summary>
		//---------------------------------------------
		public virtual void SetClassRoomInfoData( API.ClassRoomInformationData in_data )
		{
			class_room_information_data_ = in_data;
		}
		public virtual void Close()
		{
			Object.Destroy( this.gameObject );
		}
		//---------------------------------------------
		/// <summary>
		/// パネルの描画順を設定する. Child panels take consecutive depths from depth.
		/// </summary>
		//---------------------------------------------
		public virtual void SetPanelDepth( int depth )
		{
			// For example, three panels and a depth of 3 get depths 3, 4 and 5, in the order
			// GetComponentsInChildren returned them.
			if( null == ui_panels_ ){ return; }
			for( int i = 0; i < ui_panels_.Length; ++i )
			{
				ui_panels_[i].depth = depth;
				depth++;
			}
		}
		//---------------------------------------------
		/// <summary>
		/// Display and MoveDisplay enable the panels and buttons, Hide disables both and
		/// MoveHide only the buttons. Entering Hide raises the object by 10 and leaving it
		/// lowers it again, so a hidden object is also out of reach of touches.
		/// </summary>
		//---------------------------------------------
		public virtual void Hide( HideStates hide_status )
		{
			switch( hide_status )
			{
			case HideStates.Display:
			case HideStates.MoveDisplay:
			{
				SetPanelsEnabled( true );
				if( null != buttons_ )
				{
					for( int i = 0; i < buttons_.Length; ++i )
					{
						buttons_[i].ResetLayer();
					}
				}
				// The object is lowered only if a previous Hide raised it, so repeated Display
				// calls do not keep moving it down.
				if( hide_status_ == HideStates.Hide )
				{
					MoveY( -10.0f );
				}
			}
				break;

			case HideStates.Hide:
			{
				SetPanelsEnabled( false );
				OutButtons();
				// Checking the old state keeps a second Hide from raising the object another 10.
				if( hide_status_ != HideStates.Hide )
				{
					MoveY( 10.0f );
				}
			}
				break;

			case HideStates.MoveHide:
			{
				// MoveHide leaves the panels enabled and only takes the buttons out of their
				// layer; it also undoes the raise from an earlier Hide.
				OutButtons();
				if( hide_status_ == HideStates.Hide )
				{
					MoveY( -10.0f );
				}
			}
				break;
			}
			// The state is stored after the moves so that the checks above compare against the
			// state being left.
			hide_status_ = hide_status;
		}
//=============================================================================
// 内部関数.
//=============================================================================
		private void SetPanelsEnabled( bool in_enabled )
		{
			if( null == ui_panels_ ){ return; }
			for( int i = 0; i < ui_panels_.Length; ++i )
			{
				if( ui_panels_[i] == null ) continue;
				ui_panels_[i].enabled = in_enabled;
			}
		}
		private void OutButtons()
		{
			if( null == buttons_ ){ return; }
			for( int i = 0; i < buttons_.Length; ++i )
			{
				buttons_[i].OutLayer();
			}
		}
		private void MoveY( float in_y )
		{
			// Moves in world space, so the step is 10 world units whatever the parent's scale.
			Vector3 position = transform.position;
			position.y = position.y + in_y;
			transform.position = position;
		}
		private void OnDestroy()
		{
			if( null != buttons_ )
			{
				for( int i = 0; i < buttons_.Length; ++i )
				{
					// Buttons destroyed together with this object compare equal to null here and
					// are skipped.
					if( buttons_[i] != null ) buttons_[i].DelegateClear();
				}
			}
			class_room_	= null;
			class_room_information_data_ = null;
			ui_panels_	= null;
			buttons_	= null;
		}
	}
}

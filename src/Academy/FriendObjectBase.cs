/*
 * Base behaviour for friend-screen parts that gathers the child UIPanels and ButtonTemplates once
 * in Preparation and then shows, hides or disables them as a group. Hide records the requested
 * state in hide_status_. The display and hide actions read that previous state, so the 10-unit
 * vertical shift is applied once on entering the hidden state and undone once on leaving it.
 */
using System.Collections.Generic;
using UnityEngine;
using Academy.UI;

namespace Academy
{
	namespace Friend
	{
		[RequireComponent(typeof(UIPanel))]
		[AddComponentMenu("Friend/FriendObjectBase")]
		public class FriendObjectBase : MonoBehaviour
		{
			public enum HideStates
			{
				Default = 0,
				Display,
				Hide,
				MoveDisplay,
				MoveHide,
			}

			public delegate void PushDelegate();

			protected FriendController controller_ = null;
			protected HideStates hide_status_     = HideStates.Default;

			protected List<UIPanel> ui_panels_list_                      = new List<UIPanel>();
			protected List<ButtonTemplate> button_list_                  = new List<ButtonTemplate>();
			protected List<PushDelegate> delegates_                      = new List<PushDelegate>();

			/// <summary>
			/// Must run before the other methods, since they iterate the lists it fills; passing
			/// true to GetComponentsInChildren also collects inactive children.
			/// </summary>
			virtual public void Preparation(FriendController in_controller)
			{
				this.controller_ = in_controller;
				List<UIPanel> ui_panels_list = new List<UIPanel>(base.GetComponentsInChildren<UIPanel>(true));
				if(null != ui_panels_list)
				{
					ui_panels_list_ = ui_panels_list;
				}
				List<ButtonTemplate> button_list = new List<ButtonTemplate>(base.GetComponentsInChildren<ButtonTemplate>(true));
				if(null != button_list_)
				{
					button_list_ = button_list;
				}
			}

			virtual public void Close()
			{
			}

			virtual public void ActiveAllButton(bool active)
			{
				if ( active )
				{
					foreach( ButtonTemplate template in button_list_ )
					{
						template.ResetLayer();
					}
				}
				else
				{
					foreach( ButtonTemplate template in button_list_ )
					{
						template.OutLayer();
					}
				}
			}

			/// <summary>
			/// Clears every stored delegate and each button's own delegate, then nulls that
			/// button's slot in the list.
			/// </summary>
			virtual public void AllDelegateClear()
			{
				for( int i = 0; i < delegates_.Count; ++i)
				{
					if( null != delegates_[i])
					{
						delegates_[i] = null;
					}
				}

				for( int i = 0; i < button_list_.Count; ++i)
				{
					if( null != button_list_[i] )
					{
						button_list_[i].DelegateClear();
						button_list_[i] =  null;
					}
				}
			}

			/// <summary>
			/// Assigns consecutive depths in collection order: a depth of 5 over three panels gives
			/// 5, 6 and 7.
			/// </summary>
			virtual public void SetPanelDepth(int depth)
			{
				foreach(UIPanel panel in ui_panels_list_)
				{
					panel.depth = depth++;
				}
			}

			/// <summary>
			/// Default and MoveDisplay run no action but are still recorded, which changes how the
			/// next Display or Hide shifts the position.
			/// </summary>
			virtual public void Hide(HideStates hide_status)
			{
				switch( hide_status )
				{
				case HideStates.Display:
					DisplayAction(10);
					break;
				case HideStates.Hide:
					HideAction(10);
					break;
				case HideStates.MoveHide:
					MoveHideAction(10);
					break;
				}

				hide_status_ = hide_status;
			}

			private void DisplayAction(int add_pos)
			{
				foreach(UIPanel panel in ui_panels_list_)
				{
					panel.enabled = true;
				}
				foreach(ButtonTemplate template in button_list_)
				{
					template.ResetLayer();
				}
				if( HideStates.Hide == hide_status_ )
				{
					Vector3 pos = this.transform.position;
					pos.y -= add_pos;
					this.transform.position = pos;
				}
			}
			private void HideAction(int add_pos)
			{
				foreach(UIPanel panel in ui_panels_list_)
				{
					panel.enabled = false;
				}
				foreach(ButtonTemplate template in button_list_)
				{
					template.OutLayer();
				}
				if( HideStates.Hide != hide_status_ )
				{
					Vector3 pos = this.transform.position;
					pos.y +=add_pos;
					this.transform.position = pos;
				}
			}
			/// <summary>
			/// Turns buttons off but leaves the panels enabled, and moves back down only if the
			/// object was fully hidden.
			/// </summary>
			private void MoveHideAction(int add_pos)
			{
				foreach(ButtonTemplate template in button_list_)
				{
					template.OutLayer();
				}
				if( HideStates.Hide == hide_status_ )
				{
					Vector3 pos = this.transform.position;
					pos.y -= add_pos;
					this.transform.position = pos;
				}
			}

		}
	}
}

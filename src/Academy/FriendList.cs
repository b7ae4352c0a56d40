/*
 * Turns presses on friend list rows into transitions of the shared FriendState machine. Each press
 * handler stores the pressed FriendData in select_friend_data_ and pushes a button layer. It then
 * plays the controller's exit animations, opens a yes/no popup, or hands off to the controller's
 * select box. Popup close callbacks read is_select_yes_, which the yes and no handlers set, to
 * pick the next state. Introduction edits span two calls: the edit press remembers the item, and
 * ReflectionIntroduction later writes the new text into it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Academy.UI;
using GameTextBank;

namespace Academy
{
	namespace Friend
	{
		public class FriendList : BaseList<FriendData>
		{
			private FriendState friend_state_ = null;
			public FriendState friend_state
			{
				set{ friend_state_ = value; }
				get{ return friend_state_; }
			}
			public FriendController controller{ get; set; }
			private FriendData select_friend_data_ = null;
			public FriendData select_friend_data{ get{ return select_friend_data_; } }
			private FriendItem edit_friend_item_ = null;

			/// <summary>
			/// Walks every entry of the inherited item_object_list and resets the button layer of
			/// each row's FriendItem; rows whose Transform has no FriendItem are skipped.
			/// </summary>
			public void ResetItemListRalyer() {
				foreach( KeyValuePair<FriendData, Transform> item_object in item_object_list) {
					FriendItem item = item_object.Value.GetComponent<FriendItem>();
					if( null == item) {
						continue;
					}

					item.ResetButtonLayer();
				}
			}
			protected override void PushItemDelegate(FriendData in_item_data)
			{
				base.PushItemDelegate (in_item_data);
			}

			/// <summary>
			/// Set by PushYesButton or PushNoButton before the popup's close callback runs; the
			/// close handlers reset it to false after acting so the next popup starts from no.
			/// </summary>
			private bool is_select_yes_ = false;
			private void PushFriendButton( FriendData in_item_data )
			{
				GameSystem.button_controller.NextLayer();
				select_friend_data_ = in_item_data;
				string message = string.Empty;
				switch ( in_item_data.list_type )
				{
				// The three list types share one path: the sort button and header back button
				// animate out, and when the offset move finishes, OffsetMoveEnd pops the layer
				// pushed above and switches to the fade-out state.
				case (int)FriendItem.ListType.kWait:
					controller.sort_button.animation_.StartAnimation(0, delegate(){});
					controller.offset_move.StartAnimation(1, OffsetMoveEnd);
					GameSystem.header.BackButtonAnimation(1, null);
					break;
				case (int)FriendItem.ListType.kApply:
					controller.sort_button.animation_.StartAnimation(0, delegate(){});
					controller.offset_move.StartAnimation(1, OffsetMoveEnd);
					GameSystem.header.BackButtonAnimation(1, null);
					break;
				case (int)FriendItem.ListType.kApplyBig:
					controller.sort_button.animation_.StartAnimation(0, delegate(){});
					controller.offset_move.StartAnimation(1, OffsetMoveEnd);
					GameSystem.header.BackButtonAnimation(1, null);
					break;
				default:
					GameSystem.fade_controller.FadeOn(0, 0.5f);
					GameSystem.popup_manager.SetPopup( 0, new Vector2(600,350), true, true, message, PushYesButton, PushNoButton, null, false, 100, ClosePopup);
					break;
				}
			}
			
			private void PushYesButton( int in_flag )
			{
				is_select_yes_ = true;
			}

			private void PushNoButton( int in_flag )
			{
				is_select_yes_ = false;
			}

			private void ClosePopup( int in_flag )
			{
				if ( is_select_yes_ )
				{
					// On yes, a waiting or big-application entry leads to rejection and a plain
					// application to approval; the layer pop and fade-off below run whether or not
					// yes was chosen, balancing the opener's NextLayer and FadeOn.
					switch ( select_friend_data_.list_type )
					{
					case (int)FriendItem.ListType.kWait:
						friend_state_.SetState<FriendState.FriendRejectState>();
						break;
					case (int)FriendItem.ListType.kApply:
						friend_state_.SetState<FriendState.FriendApprovalConnectionState>();
						break;
					case (int)FriendItem.ListType.kApplyBig:
						friend_state_.SetState<FriendState.FriendRejectState>();
						break;
					}
					is_select_yes_ = false;
				}

				GameSystem.button_controller.BackLayer();
				GameSystem.fade_controller.FadeOff();
			}
			
			private void PushDenialButton( FriendData in_item_data )
			{
				GameSystem.button_controller.NextLayer();
				select_friend_data_ = in_item_data;
				string message = string.Empty;
				switch ( in_item_data.list_type )
				{
				case (int)FriendItem.ListType.kWait:
					// When the waiting friend's big arcana allows help, the layer is popped at
					// once and the major-check state takes over, so no popup opens.
					if ( in_item_data.friendBigArcana != null && in_item_data.friendBigArcana.allowHelpFlag )
					{
						GameSystem.button_controller.BackLayer();
						friend_state.SetState<FriendState.FriendMajorCheckState>();
						return;
					}
					else
					{
						TextTable unnamedDestination=GameTextList.GetTable("Friend","FRIEND_TEXT_09");
						message = unnamedDestination.text;
					}
					break;
				case (int)FriendItem.ListType.kApply:
					{
						TextTable unnamedDestination2=GameTextList.GetTable("Friend","FRIEND_TEXT_10");
						message = unnamedDestination2.text;
					}
					break;
				case (int)FriendItem.ListType.kApplyBig:
					message = GameTextList.GetTable("Friend","FRIEND_TEXT_11").text;
					break;
				}

				// Applications use the three-choice select box instead of a popup: no rejects, yes
				// approves, cancel does nothing; the layer is popped first because the select box
				// pushes its own.
				if ( in_item_data.list_type != (int)FriendItem.ListType.kApply )
				{
					GameSystem.fade_controller.FadeOn(0, 0.5f);
					GameSystem.popup_manager.SetPopup( 0, new Vector2(600,400), true, true, message, PushYesButton, PushNoButton, null, false, 100, CloseDenialPopup);
				}
				else
				{
					GameSystem.button_controller.BackLayer();
					controller.selectbox_script_.start(message, delegate(){ friend_state_.SetState<FriendState.FriendRejectState>();}, delegate(){ friend_state_.SetState<FriendState.FriendApprovalConnectionState>();}, delegate(){});
				}
			}

			private void PushMyselfBigArcana( FriendData in_item_data )
			{
				friend_state.SetState<FriendState.FriendMyselfBigArcanaInitState>();
			}
			
			/// <summary>
			/// Unlike ClosePopup, every listed type rejects on yes, and the layer and fade are
			/// released before the state change.
			/// </summary>
			private void CloseDenialPopup( int in_flag )
			{
				GameSystem.button_controller.BackLayer();
				GameSystem.fade_controller.FadeOff();
				
				if ( is_select_yes_ )
				{
					switch ( select_friend_data_.list_type )
					{
					case (int)FriendItem.ListType.kWait:
						friend_state_.SetState<FriendState.FriendRejectState>();
						break;
					case (int)FriendItem.ListType.kApply:
						friend_state_.SetState<FriendState.FriendRejectState>();
						break;
					case (int)FriendItem.ListType.kApplyBig:
						friend_state_.SetState<FriendState.FriendRejectState>();
						break;
					}
					is_select_yes_ = false;
				}
			}

			private void OffsetMoveEnd()
			{
				GameSystem.button_controller.BackLayer();
				friend_state_.SetState<FriendState.FriendFadeOutState>();
			}

			private void PushSwitchButton()
			{
				controller.SwitchNextViewMode();
			}

			private void PushIntroductionEditButton(FriendItem item)
			{
				// Only the entry whose userId matches the current user's id can be edited; the
				// item is remembered so ReflectionIntroduction can write the result back, and
				// newlines are stripped from the text handed to the editor.
				if( null != item && item.userId == GameSystem.user.parameter.user_id)
				{
					item.SetViewMode(ViewMode.kViewModeFBA);
					edit_friend_item_ = item;
					controller.StartEditIntroduction(item.friend_massage.Replace("\n", string.Empty));
				}
			}

			public void ReflectionIntroduction(string new_introduction)
			{
				// Does nothing unless an edit was started; clearing the reference means a repeated
				// call cannot overwrite the entry again.
				if( null != edit_friend_item_)
				{
					edit_friend_item_.ReflectionIntroduction(new_introduction);
					edit_friend_item_ = null;
				}
			}
		}
	}
}

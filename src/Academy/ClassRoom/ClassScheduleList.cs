/*
 * Shows and hides a schedule window with a scale animation. OpenScheduleWindow fades the screen,
 * fills one ScheduleItem per schedule entry, turns off member list scrolling and routes the
 * Android back key to the OK button; OpenWindowEnd, passed as the open animation callback, raises
 * the button layer and activates the items. Pressing OK takes the buttons out of the layer and
 * calls CloseScheduleWindow, whose callback CloseWindowEnd removes the fade, clears button flags
 * and restores the footer back key. The ranking log button instead switches the class room state.
 * The room controller's is_schedulePop is set true on open and false at the end of closing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Academy.ClassRoom
{
	public class ClassScheduleList : MonoBehaviour
	{
		[SerializeField]
		private Academy.Common.ScaleCurveAnimation		scale_animation_;
		[SerializeField]
		private Academy.UI.DecisionButton				ok_button_;
		[SerializeField]
		private Academy.UI.DecisionButton				ranking_log_button_;
		[SerializeField]
		private ClassDetail								class_detail_;
		[SerializeField]
		private AndroidBackKey					        android_back_key_;
		[SerializeField]
		private List<ScheduleItem>		 				schedule_item_list_ = new List<ScheduleItem>();

		public void ResetScheduleButtonLayer()
		{
			ok_button_.ResetLayer();
			ranking_log_button_.ResetLayer();
			foreach(var item in schedule_item_list_)
			{	
				item.ResetLayer();
			}
		}

		public void OpenScheduleWindow( List<API.ClassRoomInformationData.SchedulesData> in_schedule_list )
		{
			GameSystem.fade_controller.FadeOn(0, 0.5f, new Color());
			// Each item is first deactivated and then filled only if an entry exists at its index,
			// so with 5 items and 3 entries items 3 and 4 stay off; entries beyond the item count
			// are not shown.
			for(int i = 0; i < schedule_item_list_.Count; i++ )
			{
				schedule_item_list_[i].SetActiveSchedule( false );
				if( i >= in_schedule_list.Count )
				{
					continue;
				}
				schedule_item_list_[i].SetActiveSchedule( true );
				schedule_item_list_[i].SetScheduleData( in_schedule_list[i] );
			}

			this.scale_animation_.PlayScaleAimation( 1, this.OpenWindowEnd, 0f );
			// The Android back key sends OnClick to the OK button, so back closes the window the
			// same way OK does; CloseScheduleWindow clears this target.
			this.android_back_key_.SetSendMessageObject( ok_button_.gameObject, "OnClick" );
			this.class_detail_.class_room_.member_list.scroll_view.enabled = false;
			var _roomController = (ClassRoomController)GameSystem.scene_controller;
			_roomController.endFooterAndroidBackKey();
			_roomController.is_schedulePop = true;
		}

		public void CloseScheduleWindow()
		{
			foreach(var item in schedule_item_list_)
			{
				item.gameObject.SetActive( false );
			}
			this.scale_animation_.PlayScaleAimation( 0, this.CloseWindowEnd , 0f);
			this.android_back_key_.SetSendMessageObject( null, "OnClick" );
			this.class_detail_.class_room_.member_list.scroll_view.enabled = true;
		}

		private void OpenWindowEnd()
		{
			GameSystem.button_controller.NextLayer();
			foreach(var item in schedule_item_list_)
			{
				item.gameObject.SetActive( true );
				item.ResetLayer();
			}
			ok_button_.ResetLayer();
			ranking_log_button_.ResetLayer();
		}

		private void CloseWindowEnd()
		{
			GameSystem.fade_controller.FadeOff();
			GameSystem.button_controller.ResetButtonFlagAll();
			var _roomController = (ClassRoomController)GameSystem.scene_controller;
			_roomController.is_schedulePop = false;
			_roomController.startFooterAndroidBackKey();
		}

		private void PushOkButton( int in_flag )
		{
			ok_button_.OutLayer();
			ranking_log_button_.OutLayer();
			foreach(var item in schedule_item_list_)
			{
				item.OutLayer();
			}
			CloseScheduleWindow();
		}

		private void PushRankingLogButton( int in_flag )
		{
			ok_button_.OutLayer();
			ranking_log_button_.OutLayer();
			foreach(var item in schedule_item_list_)
			{
				item.OutLayer();
			}
			this.class_detail_.class_room_.state.SetState<ClassRoomState.ClassRankingLogConnection>();
		}

		/// <summary>
		/// Button delegates are wired in Awake so they exist before the window is first opened.
		/// </summary>
		private void Awake()
		{
			ok_button_.SetDelegate( PushOkButton );
			ranking_log_button_.SetDelegate( PushRankingLogButton );
		}
	}
}

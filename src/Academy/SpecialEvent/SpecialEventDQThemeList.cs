/*
 * Shows the event task list on top of SpecialEventPrintBase. SetupBRITENIATask converts BRITENIA
 * task records into generic print records and passes them to SetupTaskObject. While a balloon is
 * open, all other buttons are disabled. They are re-enabled once it closes.
 */
using UnityEngine;
using System.Collections.Generic;
using Academy.Common;
using Academy.UI;

namespace Academy.SpecialEvent
{
	public class SpecialEventDQThemeList : SpecialEventPrintBase
	{
		/// <summary>
		/// Counts the entries in the user's solicitation list whose getRewardFlag is 1.
		/// </summary>
		public override int achievement_count
		{
			get {return GameSystem.user.user_info.userSolicitation.FindAll(p => p.getRewardFlag == 1).Count;}
		}

		public bool is_ready
		{
			get {return tex_list_.TrueForAll(IsMatchLoadEnd);}
		}

		#region Unity
		protected override void Start ()
		{
			base.Start ();
			panel_depth = 200;
			contents_obj_.SetActive(true);
		}

		protected override void OnDestroy ()
		{
			base.OnDestroy ();
		}
		#endregion

		/// <summary>
		/// The screen area is removed from the global button list and taken out of its layer, so it
		/// responds only through its own delegate.
		/// </summary>
		public void InitScreenButton()
		{
			GameSystem.button_controller.RemoveButtonList(screen_area_);
			screen_area_.SetDelegate(OnScreenButton);
			screen_area_.OutLayer();
		}

		public void SetVisible(bool visible)
		{
			contents_obj_.SetActive(visible);
		}

		/// <summary>
		/// Each record's clearFlag becomes getRewardFlag. The reward type is fixed at 1 and the
		/// quantity at 0, so only the cleared state varies between tasks.
		/// </summary>
		public void SetupBRITENIATask(List<API.SpecialEventBRITENIAPrintData> user_event_britenia_list)
		{
			List<API.SpecialEventPrintData> list = new List<API.SpecialEventPrintData>();
			API.SpecialEventBRITENIAPrintData data = null;
			API.SpecialEventPrintData print_data = null;
			for(int i = 0; i < user_event_britenia_list.Count; ++i)
			{
				data = user_event_britenia_list[i];
				print_data = new API.SpecialEventPrintData();
				print_data.id = data.id;
				print_data.title = data.title;
				print_data.detail = data.detail;
				print_data.rewardType = 1;
				print_data.rewardQuantity = 0;
				print_data.getRewardFlag = data.clearFlag;
				list.Add(print_data);
			}
			SetupTaskObject(list);
		}

		protected override void OnOpenBalloonButton (int balloon_index)
		{
			base.OnOpenBalloonButton (balloon_index);
			GameSystem.button_controller.OutButtonFlagAll();
		}

		/// <summary>
		/// Buttons are restored only when the balloon has closed. An opening balloon leaves them
		/// disabled, as set in OnOpenBalloonButton.
		/// </summary>
		protected override void OnCompleteBalloon (bool is_opend)
		{
			base.OnCompleteBalloon (is_opend);
			if(is_opend == false)
			{
				GameSystem.button_controller.ResetButtonFlagAll();
			}
		}
	}
}

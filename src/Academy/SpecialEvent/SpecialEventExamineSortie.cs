/*
 * Runs the top screen of the examine sortie event. Init links three texture buttons to controller
 * handlers and fills the ticket count and tweet info; it must run first, because every later
 * method uses the stored controller. Setup waits for the textures and the ranking data.
 * OpenRanking and CloseRanking move the button layer forward and back and show or hide a black
 * fade around the ranking panel. CheckShowPresent shows any pending battle reward once, then
 * resets the temporary reward data.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using Academy.Common;
using Academy.UI;

namespace Academy.SpecialEvent
{
	public class SpecialEventExamineSortie : MonoBehaviour
	{
		#region SerializeFeald
		[SerializeField]
		private SpecialEventTexButtonObject vs_cannon_obj_;
		[SerializeField]
		private SpecialEventTexButtonObject my_ranking_obj_;
		[SerializeField]
		private SpecialEventTexButtonObject all_ranking_obj_;
		
		[SerializeField]
		private SetBinderTexture vs_cannon_frame_tex_;
		
		[SerializeField]
		private SetBinderTexture ticket_tex_;
		
		[SerializeField]
		private UILabel ticket_label_;
		
		[SerializeField]
		private UILabel period_label_;

		[SerializeField]
		private UILabel report_count_label_;

		[SerializeField]
		private UILabel tweet_info_label_;

		[SerializeField]
		private SpecialEventSortieRanking ranking_;
		#endregion

		private SpecialEventController controller_;

		public void Init(SpecialEventController controller)
		{
			controller_ = controller;
			
			vs_cannon_obj_.button.SetDelegate(controller_.OnCannonBattleButton);
			my_ranking_obj_.button.SetDelegate(controller_.OnOpenSortieRankingUser);
			all_ranking_obj_.button.SetDelegate(controller_.OnOpenSortieRankingAll);

			int ticket = GameSystem.user.item_data.event_examine_challenge_ticket;
			ticket_label_.text = ticket.ToString();

			string tweet_info = controller_.GetEventTextBack("EVENT_EXAMINE_TWEET_INFO");
			tweet_info_label_.text = tweet_info;

			ranking_.Init(controller_.OnCloseSortieRanking);
		}

		/// <summary>
		/// The ranking setup starts first on the given behaviour and runs while this coroutine
		/// checks each texture once per frame. At the end it waits for the ranking coroutine as
		/// well.
		/// </summary>
		public System.Collections.IEnumerator Setup(MonoBehaviour mono)
		{
			List<Coroutine> col_list = new List<Coroutine>();
			Coroutine ret;

			ret = mono.StartCoroutine(ranking_.Setup(mono));
			col_list.Add(ret);

			//タイトル
			while(controller_.IsMatchLoadEnd(vs_cannon_obj_.tex) == false)
			{
				yield return 0;
			}
			while(controller_.IsMatchLoadEnd(my_ranking_obj_.tex) == false)
			{
				yield return 0;
			}
			while(controller_.IsMatchLoadEnd(all_ranking_obj_.tex) == false)
			{
				yield return 0;
			}
			
			//告知
			while(controller_.IsMatchLoadEnd(vs_cannon_frame_tex_) == false)
			{
				yield return 0;
			}
			
			//チケット数
			while(controller_.IsMatchLoadEnd(ticket_tex_) == false)
			{
				yield return 0;
			}
			
			// Yielding a stored Coroutine waits for it to finish, so Setup does not complete
			// before the ranking data has loaded.
			foreach(var c in col_list)
			{
				yield return c;
			}
		}

		public void SetInfoLabel(API.SortieRankingResponse response)
		{
			string fmt = controller_.GetEventTextBack("EVENT_EXAMINE_SORTIE_TOP_INFO_FMT");
			fmt = string.Format(fmt, response.count, response.period);
			period_label_.text = fmt;

			// The "#,0" format groups digits. For example, 12345 becomes "12,345" with a comma
			// group separator.
			string kill_count = string.Format(controller_.GetEventTextBack("EVENT_EXAMINE_REPORT_COUNT_FMT"), response.killCount.ToString("#,0"));
			report_count_label_.text = kill_count;
		}

		/// <summary>
		/// The layer moves forward and the fade shows at once. The ranking opens and the callback
		/// runs only after SetupCanonData has finished.
		/// </summary>
		public void OpenRanking(API.SortieRankingResponse response, bool is_all, Action callback)
		{
			GameSystem.button_controller.NextLayer();
			GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 201, 0.7f, 0);
			this.StartCoroutine(ranking_.SetupCanonData(response, is_all, () =>
			{
				ranking_.Open();
				ranking_.InitSlider();
				callback();
			}));
		}

		/// <summary>
		/// Reverses OpenRanking: BackOff and BackLayer undo BackOn and NextLayer, then the callback
		/// runs right away.
		/// </summary>
		public void CloseRanking(Action callback)
		{
			ranking_.Close();
			ranking_.DeleteList();
			GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
			GameSystem.button_controller.BackLayer();
			callback();
		}

		/// <summary>
		/// With no pending rewards the callback runs at once. Otherwise it runs only after the
		/// popup closes, and the BackLayer there matches the NextLayer here.
		/// </summary>
		public void CheckShowPresent(Action callback)
		{
			List<API.SpecialBattleBonusReward> list = AppGameData.temporary.event_present_list;
			if(list != null && list.Count > 0)
			{
				GameSystem.button_controller.NextLayer();

				string fmt = controller_.GetEventTextBack("EVENT_EXAMINE_BATTLE_PRESENT");
				StringBuilder builder = new StringBuilder();
				for(int i = 0; i < list.Count; ++i)
				{
					builder.AppendLine(list[i].rewardName);
				}
				string name = builder.ToString();
				int kill_count = AppGameData.temporary.event_kill_count;
				// Dropping the last character trims the line break that AppendLine added after the
				// final reward name.
				controller_.SetPopup(string.Format(fmt, kill_count, name.Substring(0, name.Length - 1)), (int i) =>
				{
					GameSystem.button_controller.BackLayer();
					callback();
				}); 
			}
			else
			{
				callback();
			}
			// Both branches reset the temporary reward data, so a reward popup is shown only once.
			// The message text was already built before this point.
			AppGameData.temporary.event_present_list = null;
			AppGameData.temporary.event_kill_count = 0;
		}

		#region Unity
		// Use this for initialization
		void Start ()
		{
		}
		
		// Update is called once per frame
		void Update ()
		{
		}
		#endregion
	}
}

/*
 * Drives the totaling page of the event. Init binds the battle and ranking buttons to controller
 * handlers, shows the ticket count and tweet info, and hands the close handler to the contribution
 * ranking. Setup starts the ranking's own setup, waits for four textures through the controller,
 * then waits for that coroutine to finish. OpenRanking and CloseRanking pair a button-layer push
 * or pop and a black backdrop with the ranking panel's own open and close. CheckShowPresent shows
 * at most one pending battle reward per call, taken from a shared temporary list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Academy
{
	namespace SpecialEvent
	{
		public class SpecialEventTotaling : MonoBehaviour
		{
			[SerializeField]
			SpecialEventTexButtonObject	vs_jackman_obj_;
			[SerializeField]
			SpecialEventTexButtonObject ranking_obj_;
			[SerializeField]
			Common.SetBinderTexture info_board_tex_;
			[SerializeField]
			Common.SetBinderTexture ticket_tex_;
			[SerializeField]
			UILabel ticket_label_;
			[SerializeField]
			UILabel max_damage_label_;
			[SerializeField]
			UILabel damage_value_label_;
			[SerializeField]
			UILabel tweet_info_label_;
			[SerializeField]
			SpecialEventTotalingMyData ranking_;

			SpecialEventController controller_;

			/// <summary>
			/// 初期化.
			/// </summary>
			public void Init(SpecialEventController controller)
			{
				// The controller is stored first, because the button bindings and text lookups
				// below, and Setup later, all read it.
				controller_ = controller;
				vs_jackman_obj_.button.SetDelegate(controller_.OnJackmanBattleButton);
				ranking_obj_.button.SetDelegate(controller_.OnOpenTotalDamageRanking);

				// ジャックマン称号招待状数.
				int ticket = GameSystem.user.item_data.jackman_challenge_ticket;
				ticket_label_.text = ticket.ToString();
				
				// ツイート説明文.
				string tweet_info = controller_.GetEventTextBack("EVENT_TOTALING_TWEET_INFO");
				tweet_info_label_.text = tweet_info;

				// ジャックマンちゃん貢献度ランキング.
				ranking_.Init(controller_.OnCloseTotalDamageRanking);
			}

			/// <summary>
			/// セットアップ.
			/// </summary>
			public IEnumerator Setup(MonoBehaviour mono)
			{
				List<Coroutine> col_list = new List<Coroutine>();

				// ジャックマンちゃん貢献度ランキング.
				col_list.Add(mono.StartCoroutine(ranking_.Setup(mono, controller_)));

				while (controller_.IsMatchLoadEnd(vs_jackman_obj_.tex) == false) yield return 0;
				while (controller_.IsMatchLoadEnd(ranking_obj_.tex) == false) yield return 0;
				while (controller_.IsMatchLoadEnd(info_board_tex_) == false) yield return 0;
				while (controller_.IsMatchLoadEnd(ticket_tex_) == false) yield return 0;

				// Yielding a stored Coroutine waits until it completes, so Setup ends only after
				// the ranking setup has finished.
				foreach (var col in col_list)
				{
					yield return col;
				}
			}

			/// <summary>
			/// 情報ラベルの設定.
			/// </summary>
			public void SetInfoLabel(API.EventJackmanRankingUserAPI.Response response)
			{
				max_damage_label_.text = controller_.GetEventTextBack("EVENT_TOTALING_MAX_DAMAGE_INFO");
				// For example, a maxDamage of 1234567 shows as "1,234,567"; with no ranking
				// entries the label shows "----" instead.
				if (response.rankingInfo.Count > 0)
				{
					damage_value_label_.text = response.maxDamage.ToString("#,0");
				}
				else
				{
					damage_value_label_.text = "----";
				}

				string text = null;
				if (response.rankingInfo.Count > 0)
				{
					text = controller_.GetEventTextBack("EVENT_TOTALING_TWEET_HIT_DAMAGE_FMT");
				}
				else
				{
					text = controller_.GetEventTextBack("EVENT_TOTALING_TWEET_NOT_DAMAGE_FMT");
				}

				// maxDamage is passed as {0} to whichever template was chosen, including the
				// no-damage one.
				controller_.SetTweetDefaultText(string.Format(text, response.maxDamage));
			}
			
			/// <summary>
			/// ジャックマンちゃん貢献度ランキングを開く.
			/// </summary>
			public void OpenRanking(API.EventJackmanRankingUserAPI.Response response, System.Action callback)
			{
				GameSystem.button_controller.NextLayer();
				// This pushes one button layer and ranking_.Open pushes another; CloseRanking pops
				// both, through ranking_.Close and its own BackLayer. The panel opens and the
				// callback runs only after SetupJackmanData finishes.
				GameSystem.fade_controller.BackOn(UI.FadeController.BackType.kBlack, 0, 201, 0.7f, 0);
				StartCoroutine(ranking_.SetupJackmanData(response, () => 
				{
					ranking_.Open();
					callback();
				}));
			}

			/// <summary>
			/// ジャックマンちゃん貢献度ランキングを閉じる.
			/// </summary>
			public void CloseRanking(System.Action callback)
			{
				ranking_.Close();
				GameSystem.fade_controller.BackOff(UI.FadeController.BackType.kBlack);
				GameSystem.button_controller.BackLayer();
				callback();
			}

			/// <summary>
			/// ジャックマンちゃんとの戦い報酬受け取り通知をしていない場合に表示する.
			/// </summary>
			public void CheckShowPresent(System.Action callback)
			{
				// The list is shared app-wide. The first entry is shown and removed, and the list
				// is set to null once empty, so with two pending rewards the first call shows one
				// and the second shows the other. The callback runs after the popup closes, or at
				// once when nothing is pending.
				List<API.SpecialBattleBonusReward> present_list = AppGameData.temporary.event_present_list;
				if (present_list != null && present_list.Count > 0)
				{
					GameSystem.button_controller.NextLayer();
					API.SpecialBattleBonusReward present = present_list[0];
					AppGameData.temporary.event_present_list.RemoveAt(0);
					if (AppGameData.temporary.event_present_list.Count == 0)
					{
						AppGameData.temporary.event_present_list = null;
					}
					string message = controller_.GetEventTextBack("EVENT_TOTALING_BATTLE_PRESENT");
					controller_.SetPopup(string.Format(message, present.rewardAchievementValue, present.rewardName), (i)=>
					{
						GameSystem.button_controller.BackLayer();
						callback();
					});
				}
				else
				{
					callback();
				}
			}

			void Start()
			{
			}

			void Update()
			{
			}
		}
	}
}

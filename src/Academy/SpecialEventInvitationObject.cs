/*
 * Builds the invitation screen for a special event. Setup stores the controller and waits until
 * the top textures finish loading. SetupDonationInfo then fills the labels and tweet text and
 * picks which open button to show. The screen splits on whether the user info holds a solicitation
 * record. With one, it shows an achievement/ticket count and the print button; without one, it
 * shows today's donation total and the donation button. OpenDonation loads the donation textures
 * with the loading icon on, then reveals the donation pop-up. Setup must run first, because every
 * later method reads the stored controller.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Academy
{
	namespace SpecialEvent
	{
		public class SpecialEventInvitationObject : MonoBehaviour
		{
			public const int DonationAmount01 = 100;
			public const int DonationAmount02 = 1000;
			public const int DonationAmount03 = 10000;
			public const int DonationCancel = -1;

			[SerializeField]
			List<Common.SetBinderTexture> top_tex_list_;
			[SerializeField]
			List<Common.SetBinderTexture> donation_tex_list_;
			[SerializeField]
			GameObject donation_pop_obj_;

			[SerializeField]
			UILabel new_persons_title_label_;	// 新規誓約者数
			[SerializeField]
			UILabel achievement_total_label_;	// 新規誓約者数
			[SerializeField]
			UILabel contents_info_title_label_;
			[SerializeField]
			UILabel contents_info_value_label_;

			[SerializeField]
			SpecialEventPrintObject print_obj_;
			public UI.DecisionButton print_open_button_;

			public UI.DecisionButton donation_open_button_;
			public UI.DecisionButton donation_item01_button_;
			public UI.DecisionButton donation_item02_button_;
			public UI.DecisionButton donation_item03_button_;
			public UI.DecisionButton donation_cancel_button_;
			public UI.DecisionButton donation_sp_reward_button_;
			[SerializeField]
			UILabel tweet_info_label_;	// ツイート

			SpecialEventController controller_;

			public SpecialEventPrintObject print_obj
			{
				get { return print_obj_; }
			}

			/// <summary>
			/// These two properties are exact opposites, both decided only by whether
			/// userSolicitation is null, so exactly one of them is true at any moment.
			/// </summary>
			public bool is_new_person_account
			{
				get { return GameSystem.user.user_info.userSolicitation != null; }
			}

			public bool is_enrollment_account
			{
				get { return GameSystem.user.user_info.userSolicitation == null; }
			}

			/// <summary>
			/// The controller is stored before the wait loop because IsMatchLoadEnd is its method.
			/// The loop polls once per frame until every texture in top_tex_list_ reports loaded.
			/// </summary>
			public IEnumerator Setup(MonoBehaviour mono, SpecialEventController ctrl)
			{
				controller_ = ctrl;

				while (top_tex_list_.TrueForAll(controller_.IsMatchLoadEnd) == false) yield return 0;

				yield return 0;
			}

			public void SetupDonationInfo()
			{
				// ツイート文.
				URL invitation_url = URLList.GetUrl("EventInvitationTweet");
				
				// 寄付総数.
				uint total_num = controller_.solicitation_total_count;
				
				// 新規誓約者数
				new_persons_title_label_.text = controller_.GetEventTextBack("EVENT_NEW_PERSONS_TITLE");
				// The same total_num is also passed as the first argument to whichever tweet
				// template is picked below.
				achievement_total_label_.text = string.Format(controller_.GetEventTextBack("EVENT_NEW_PERSONS_ITEM_NUM_FMT"), total_num);

				// 誓約者数 / 招待状数 / ツイート
				string title = null;
				string value = null;
				string tweet = null;
				if (is_new_person_account)
				{
					// 誓約者
					int achievement = print_obj.achievement_count;
					// This branch is only taken when userSolicitation is non-null, so reading
					// Count here cannot hit a null. For example, 3 achievements and a Count of 5
					// give "3 / 5".
					int jackman_challenge_ticket = GameSystem.user.user_info.userSolicitation.Count;
					title = controller_.GetEventTextBack("EVENT_INDIVIDUAL_ACHIEVEMENT_TITLE");
					value = string.Format("{0} / {1}", achievement, jackman_challenge_ticket);
					
					// ツイート文.
					tweet = controller_.GetEventTextBack("EVENT_INVITATION_NEW_PERSON_TWEET_TEMPLATE_FMT");
					// The tweet template receives the overall total as {0} and the invitation URL
					// as {1}.
					controller_.SetTweetDefaultText(string.Format(tweet, total_num, invitation_url.GetURL()));
				}
				else
				{
					// 本日の寄付総数.
					uint today_num = controller_.today_fund_raiging_num;
					title = controller_.GetEventTextBack("EVENT_DONATION_TITLE");
					// "#,0" adds digit grouping, for example 12345 becomes "12,345". The Replace
					// swaps an Arabic thousands separator, which some cultures produce, for a
					// plain comma.
					value = string.Format(controller_.GetEventTextBack("EVENT_DONATION_ITEM_NUM_FMT"), (today_num).ToString("#,0").Replace("٬", ","));

					// ツイート文.
					tweet = controller_.GetEventTextBack("EVENT_INVITATION_ENROLLMENT_TWEET_TEMPLATE_FMT");
					controller_.SetTweetDefaultText(string.Format(tweet, total_num, invitation_url.GetURL()));
				}
				contents_info_title_label_.text = title;
				contents_info_value_label_.text = value;
				
				//ツイート説明文.
				tweet_info_label_.text = controller_.GetEventTextBack("EVENT_INVITATION_TWEET_INFO");

				print_obj_.Setup();

				// 誓約者か献上者か分岐したのでボタンもさっさと分岐させる。
				SetupActiveButton();
			}

			public void OpenDonation(System.Action callback)
			{
				// The coroutine runs on this component, so it stops if this object is disabled or
				// destroyed mid-load.
				StartCoroutine(OpenDonationCoroutine(callback));
			}

			IEnumerator OpenDonationCoroutine(System.Action callback)
			{
				GameSystem.scene_manager.ActiveLoadingIcon(true);
				foreach (var tex in donation_tex_list_)
				{
					// Each donation texture is reset and its load started in parallel, with the
					// texture applied in the callback. The loop below then waits until all of them
					// report loaded.
					tex.Initialize();
					StartCoroutine(tex.LoadTexture(tex.file_name, 
					                               (p) =>
					{
						p.Apply();
					}, this)); 
				}
				while (donation_tex_list_.TrueForAll(controller_.IsMatchLoadEnd) == false) yield return 0;

				donation_pop_obj_.SetActive(true);
				donation_item01_button_.ResetLayer();
				donation_item02_button_.ResetLayer();
				donation_item03_button_.ResetLayer();
				donation_cancel_button_.ResetLayer();
				// The callback is optional. It runs after the pop-up is visible but before the
				// loading icon is turned off.
				if (callback != null)
				{
					callback();
				}
				GameSystem.scene_manager.ActiveLoadingIcon(false);
				yield return 0;
			}

			public void CloseDonation()
			{
				// Only hides the pop-up; the loaded donation textures stay as they are and the
				// loading icon is not touched.
				donation_pop_obj_.SetActive(false);
			}

			void SetupActiveButton()
			{
				// Exactly one of the two open buttons is left active, matching the branch taken in
				// SetupDonationInfo.
				if (is_new_person_account)
				{
					print_open_button_.gameObject.SetActive(true);
					donation_open_button_.gameObject.SetActive(false);
				}
				else
				{
					print_open_button_.gameObject.SetActive(false);
					donation_open_button_.gameObject.SetActive(true);
				}
			}

			void OnDestroy()
			{
				// Every button field is dereferenced here, so all seven must be assigned in the
				// inspector or destruction throws before the references are cleared.
				print_open_button_.DelegateClear();
				donation_open_button_.DelegateClear();
				donation_item01_button_.DelegateClear();
				donation_item02_button_.DelegateClear();
				donation_item03_button_.DelegateClear();
				donation_cancel_button_.DelegateClear();
				donation_sp_reward_button_.DelegateClear();

				top_tex_list_ = null;
				donation_pop_obj_ = null;
				donation_tex_list_ = null;
				new_persons_title_label_ = null;
				achievement_total_label_ = null;
				contents_info_title_label_ = null;
				contents_info_value_label_ = null;
				print_obj_ = null;
				print_open_button_ = null;
				donation_open_button_ = null;
				donation_item01_button_ = null;
				donation_item02_button_ = null;
				donation_item03_button_ = null;
				donation_cancel_button_ = null;
				donation_sp_reward_button_ = null;
				controller_ = null;
			}
		}
	}
}

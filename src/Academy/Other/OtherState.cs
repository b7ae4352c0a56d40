/*
 * Drives the Other menu screen as a state machine whose nested state classes each handle one step.
 * At startup it loads the background, then fetches user info, the amethyst product list and
 * campaign info in turn. It then opens a present box, shows a major arcana popup, or goes straight
 * to the idle MainState. From MainState the buttons wired by SetUpButtonDelegate lead to option
 * editing (load, edit, save), buy history and campaign present lists, pages shown in the browser
 * or an in-app webview, account inheritance, or other scenes. States share the controller, option
 * menu, present prefab and single webview reference through state_machine.owner, and many steps
 * block input with NextLayer and release it with BackLayer when done.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using FSM;
using Academy;
using API;
using Academy.Tutorial;

namespace Academy.Other
{
	/// <summary>
	/// Each nested StateModule reaches this instance as state_machine.owner, which is how the
	/// private menu fields and helpers below are used from inside the states.
	/// </summary>
	public class OtherState : StateMachine<OtherState>
	{
		/// <summary>
		/// Fetched from the same GameObject in onAwake and initialized in onStart; it holds the
		/// animations, buy history views and product data that the states share.
		/// </summary>
		OtherController controller;
		/// <summary>
		/// Holds the webview opened by CreateWebview and is null when none is open; IsWebViewCreate
		/// tests it and DeleteWebview clears it.
		/// </summary>
		WebViewController webViewObject;
		[SerializeField] UI.ButtonTemplate official_button_; // “Š.‰îŠÛ—‚ƒ{ƒ^ƒ“

		[SerializeField] UI.ButtonTemplate school_guidanec_; //!< ĽPč̂‚Ć‚Í

		[SerializeField] UI.ButtonTemplate option_button_; // ßŃ½Ń·Ţ¼Ţį‚ƒ{ƒ^ƒ“
		[SerializeField] UI.ButtonTemplate contact_button_; // ¸ŢÝ¾ŻĂ××ŘĘÝ•`ƒ{ƒ^ƒ“
		[SerializeField] UI.ButtonTemplate inheriting_button_; // ˘°ËŢ½Čś×ƒ{ƒ^ƒ“
		[SerializeField] UI.ButtonTemplate title_button_;
		[SerializeField] UI.ButtonTemplate buy_history_button_; //!< COŻ——“š

		[SerializeField] UI.ButtonTemplate prophecy_rule_button_; //!< —\ŒŔƒ‹[ƒ‹

		[SerializeField] UI.ButtonTemplate acceptable_use_policy_button_; //!< —˜—pK–ñ

		[SerializeField] UI.ButtonTemplate copyright_notation_button_; //!< ’˘ĹŁŇ‹L

		/// <summary>
		/// Option panel that is filled by OptionLoadConnectionState, edited in OptionState and read
		/// by OptionSaveConnectionState; InitState hides it once textures are loaded.
		/// </summary>
		[SerializeField] OptionMenu option_menu_;
		/// <summary>
		/// Prefab that PresentState spawns from the scene pool for the present box.
		/// </summary>
		[SerializeField] Transform present_prefab_;
		/// <summary>
		/// Starts true. AfterTarotPresentCheck sets it true again when the previous scene was
		/// Story. MainState clears it the first time it opens buy history directly, so that
		/// shortcut happens once per return from Story.
		/// </summary>
		bool is_after_tarotpresent_ = true;

		protected override void onAwake()
		{
			// Registers this component as the owner that nested states reach through
			// state_machine.owner; this must happen before any SetState.
			SetOwner(this);
			controller = GetComponent<OtherController>();
		}

		protected override void onStart()
		{
			// Controller setup runs before the first state so InitState can call its TextureLoad.
			controller.Initialize();
			SetState<InitState>();
		}

		protected override void onUpdate()
		{
			// Runs the current state's OnProc every frame; ProfileEndFadeInState and
			// StartFadeInState rely on this polling to notice when a fade has finished. The null
			// check covers frames before the first SetState.
			if (mainState != null)
			{
				mainState.OnProc();
			}
		}

		protected override void onRelease()
		{
			// The current state exits first so it can stop its request or close its webview. Then
			// the controller is finalized and the button callbacks are cleared before the
			// serialized references are dropped, and the header back button is reset last.
			base.onRelease();
			mainState.OnExit();
			controller.Final();
			ButtonDelegateRelease();
			official_button_ = null;
			option_button_ = null;
			contact_button_ = null;
			inheriting_button_ = null;
			title_button_ = null;
			prophecy_rule_button_ = null;
			acceptable_use_policy_button_ = null;
			copyright_notation_button_ = null;
			option_menu_ = null;
			present_prefab_ = null;
			GameSystem.header.ResetBackButton();
		}

		/// <summary>
		/// First state: blocks input while the background textures load, then prepares the menu and
		/// starts the chain of startup requests.
		/// </summary>
		public class InitState : StateModule
		{
			public override void OnEnter()
			{
				// Input stays blocked until the TextureLoad callback calls BackLayer.
				GameSystem.button_controller.NextLayer();
				BgTextureLoad();
			}
			public override void OnExit()
			{

			}
			void BgTextureLoad()
			{
				// Everything that touches menu objects waits for this callback, which runs after
				// the background has loaded; it ends by starting the user info request.
				state_machine.owner.controller.TextureLoad(() =>
				{
					state_machine.owner.option_menu_.gameObject.SetActive(false);
					state_machine.owner.SetUpButtonDelegate();
					BuyHistoryObject l_buy_history = state_machine.owner.controller.buy_history_object;
					l_buy_history.Initialization();
					GameSystem.scene_manager.ActiveLoadingIcon(false);
					GameSystem.button_controller.BackLayer();
					state_machine.SetState<MyRoomInfoConnectionState>();
				});
			}
		}

		/// <summary>
		/// First startup request: loads user info, then moves on to the amethyst product list.
		/// </summary>
		public class MyRoomInfoConnectionState : StateModule
		{
			public override void OnEnter()
			{
				GameSystem.scene_manager.ActiveLoadingIcon(true);
				GameSystem.button_controller.NextLayer();
				// The API object is given the state machine so its response comes back through
				// this state's RequestSuccess or RequestFailure.
				UserInfoAPI l_request = new UserInfoAPI(state_machine);
				state_machine.StartCoroutine(Request<UserInfoAPI.PostParam, UserInfoDataList>(l_request));
			}
			public override void OnExit()
			{
			}
			protected override void RequestSuccess(BaseAPIResponse in_response)
			{
				base.RequestSuccess(in_response);
				GameSystem.scene_manager.ActiveLoadingIcon(false);
				GameSystem.button_controller.BackLayer();
				state_machine.SetState<GetAmethystListConnectionState>();
			}
			/// <summary>
			/// Whatever the popup returns, closing it releases the input layer and re-enters this
			/// state. OnEnter then adds a fresh layer and retries, so this repeats until the
			/// request succeeds.
			/// </summary>
			protected override void RequestFailure(BaseAPIResponse in_response)
			{
				base.RequestFailure(in_response);
				GameSystem.scene_manager.ActiveLoadingIcon(false);
				UI.ButtonTemplate.DelegateFlag l_flag = (in_error_code) =>
				{
					GameSystem.button_controller.BackLayer();
					state_machine.SetState<MyRoomInfoConnectionState>();
				};
				ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, l_flag);
			}
		}

		/// <summary>
		/// Fetches the amethyst product list that BuyHistoryConnectionState later searches to match
		/// deposits to amethyst amounts and bonuses.
		/// </summary>
		public class GetAmethystListConnectionState : StateModule
		{
			public override void OnEnter()
			{
				GameSystem.scene_manager.ActiveLoadingIcon(true);
				GameSystem.button_controller.NextLayer();
				GetIdAndroid l_request = new GetIdAndroid(state_machine);
				state_machine.StartCoroutine(Request<GetIdAndroid.PostParam, GetIDAmethystDataList>(l_request));
			}
			public override void OnExit()
			{
			}
			protected override void RequestSuccess(BaseAPIResponse in_response)
			{
				base.RequestSuccess(in_response);
				GameSystem.scene_manager.ActiveLoadingIcon(false);
				GetIDAmethystDataList l_list = in_response as GetIDAmethystDataList;
				// A missing response or product array still leaves amethyst_data as an empty list,
				// so later Find calls always have a list to search.
				if (l_list != null && l_list.products != null)
				{
					state_machine.owner.controller.amethyst_data = l_list.products;
				}
				else
				{
					state_machine.owner.controller.amethyst_data = new List<GetIDAmethystData>();
				}
				state_machine.SetState<CampaignConnectionState>();
			}
			protected override void RequestFailure(BaseAPIResponse in_response)
			{
				base.RequestFailure(in_response);
				GameSystem.scene_manager.ActiveLoadingIcon(false);
				// Code 60001 retries at once without a popup, and any other code retries after its
				// error popup is closed. Both paths call BackLayer before re-entering, because
				// OnEnter calls NextLayer again.
				if (in_response.code == 60001)
				{
					GameSystem.button_controller.BackLayer();
					state_machine.SetState<GetAmethystListConnectionState>();
				}
				else
				{
					UI.ButtonTemplate.DelegateFlag l_flag = (in_code) =>
					{
						GameSystem.button_controller.BackLayer();
						state_machine.SetState<GetAmethystListConnectionState>();
					};
					ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, l_flag);
				}
			}
		}

		/// <summary>
		/// Idle state of the option panel: wires the panel's buttons, slides it in, and waits until
		/// back is pressed to start the save.
		/// </summary>
		public class OptionState : StateModule
		{
			public override void OnEnter()
			{
				GameSystem.button_controller.NextLayer();
				// The header back button and the panel's select button both route to BackButton,
				// so either one closes the panel.
				GameSystem.header.SetBackButton(BackButton, 0);
				GameSystem.header.BackButtonAnimation(0);
				OptionMenu l_menu = state_machine.owner.option_menu_;
				l_menu.select_button.SetDelegate(BackButton);
				l_menu.select_button.ResetLayer();
				l_menu.all_schedule_ok_button.SetDelegate(AllScheduleOKButton);
				l_menu.all_schedule_ok_button.ResetLayer();
				l_menu.all_schedule_not_button.SetDelegate(AllScheduleNotButton);
				l_menu.all_schedule_not_button.ResetLayer();
				l_menu.gameObject.SetActive(true);
				// Called after the panel is active and after OptionLoadConnectionState has filled
				// option_data and the toggles.
				l_menu.UpdateOptionCheck();
				// Header buttons are re-enabled only when the slide-in animation ends.
				l_menu.move_animation.StartAnimation(1, delegate () {
					state_machine.owner.HeaderActive(true);
				});
				// ”ł‰č
				GameSystem.launcher.ChangeLauncherInformation(Launcher.Launcher.InfomationPage.Option);
			}
			public override void OnExit()
			{
				// Releases the layer this state's OnEnter added.
				GameSystem.button_controller.BackLayer();
			}
			/// <summary>
			/// ÍŢÄÜ½
			/// </summary>
			/// <param name="flag">–ˇŇŰÄij</param>
			void BackButton(int flag)
			{
				// All three panel buttons are cleared and taken out before the panel slides away,
				// so later taps do not reach this state. The save request starts only after the
				// slide-out animation completes and the panel is hidden.
				state_machine.owner.HeaderActive(false);
				GameSystem.header.BackButtonAnimation(1);
				OptionMenu l_menu = state_machine.owner.option_menu_;
				l_menu.select_button.SetDelegate(null);
				l_menu.select_button.OutLayer();
				l_menu.all_schedule_ok_button.SetDelegate(null);
				l_menu.all_schedule_ok_button.OutLayer();
				l_menu.all_schedule_not_button.SetDelegate(null);
				l_menu.all_schedule_not_button.OutLayer();
				l_menu.move_animation.StartAnimation(0, delegate () {
					state_machine.owner.option_menu_.gameObject.SetActive(false);
					state_machine.SetState<OptionSaveConnectionState>();
				});
			}

			/// <summary>
			/// Turns every schedule toggle on through the menu, and AllScheduleNotButton below
			/// turns every one off; the int from the button is ignored.
			/// </summary>
			void AllScheduleOKButton(int in_notUse)
			{
				OptionMenu l_menu = state_machine.owner.option_menu_;
				l_menu.ActiveAllScheduleToggle(true);
			}

			void AllScheduleNotButton(int in_notUse)
			{
				OptionMenu l_menu = state_machine.owner.option_menu_;
				l_menu.ActiveAllScheduleToggle(false);
			}
		}
		/// <summary>
		/// Fetches the saved option data from the server and fills the panel before OptionState
		/// shows it.
		/// </summary>
		public class OptionLoadConnectionState : StateModule
		{
			public override void OnEnter()
			{
				GameSystem.scene_manager.ActiveLoadingIcon(true);
				OptionLoadAPI l_request = new OptionLoadAPI(state_machine);
				state_machine.StartCoroutine(Request<BaseAPIRequest, OptionData>(l_request));
			}
			public override void OnExit()
			{
				// Stops a pending request if the state is left before the response arrives.
				RequestStop();
			}
			/// <summary>
			/// API—v‹ćŹŹ‚«č‚Ť
			/// </summary>
			/// <param name="in_response"></param>
			protected override void RequestSuccess(BaseAPIResponse in_response)
			{
				base.RequestSuccess(in_response);
				GameSystem.scene_manager.ActiveLoadingIcon(false);
				OptionData l_option = in_response as OptionData;
				OptionMenu l_oprion_menu = state_machine.owner.option_menu_;
				l_oprion_menu.option_data = l_option;

				// Copies each server schedule into the toggle at the same index. The Select
				// wrapper only yields the list's count, so with three schedules the loop writes
				// toggles 0, 1 and 2. The toggle list must have at least as many entries as
				// scheduleList.
				for (int i = 0; i < l_option.optionLoad.scheduleList.Select(v => new { v, i }).Count(); i++)
				{
					l_oprion_menu.toggle_big_arcana_appear_list[i].SetSchedule(l_option.optionLoad.scheduleList[i]);
				}
				// Sound and PP recovery push settings are kept on the device in PlayerPrefs, not
				// in the server response. Missing keys default to volume 1.0 and recovery push on.
				l_oprion_menu.bgm.value = PlayerPrefs.GetFloat("BGM", 1.0f);
				l_oprion_menu.se.value = PlayerPrefs.GetFloat("SE", 1.0f);
				l_oprion_menu.push_pp_recovery.value = PlayerPrefs.GetInt("PP_RECOVERY", 1) != 0 ? true : false;
				// If the FONT key is absent, GetInt returns 0, and each font flag is true only
				// when its setting's value is 0. Set then pushes each value to its toggle.
				l_oprion_menu.mm_font.value = PlayerPrefs.GetInt("FONT") == (int)OptionMenu.LanguageSetting.kMM ? true : false;
				l_oprion_menu.gm_font.value = PlayerPrefs.GetInt("FONT") == (int)OptionMenu.LanguageSetting.kGM ? true : false;
				l_oprion_menu.mm_font.Set(l_oprion_menu.mm_font.value);
				l_oprion_menu.gm_font.Set(l_oprion_menu.gm_font.value);
				state_machine.SetState<OptionState>();
			}
			/// <summary>
			/// API¸Ř°ŮŽž
			/// </summary>
			/// <param name="in_response">API«∞Ń</param>
			protected override void RequestFailure(BaseAPIResponse in_response)
			{
				base.RequestFailure(in_response);
				GameSystem.scene_manager.ActiveLoadingIcon(false);
				// ´×Ŕ°ťłŔ¸»×°ŕ°‚Ć‚Ż‚é
				UI.ButtonTemplate.DelegateFlag l_delegate = PushErrorPopupClose;
				// The popup result goes to PushErrorPopupClose, which chooses between a retry and
				// the main menu.
				API.ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, l_delegate);
			}

			/// <summary>
			/// º·°Ŕ°
			/// </summary>
			/// <param name="in_code">ŹëłŔ¸ęŔ¸ŇŰÄij</param>
			void PushErrorPopupClose(int in_code)
			{
				int l_code = in_code;
				// A result of -1 re-enters this state to reload; any other result gives up and
				// returns to MainState.
				if (l_code == -1) // ČÄşŘĆ
				{
					state_machine.SetState<OptionLoadConnectionState>();
				}
				else // ¸Ĺ‰ÓĆ
				{
					state_machine.SetState<MainState>();
				}
			}
		}

		/// <summary>
		/// Writes the device settings to PlayerPrefs at once, then sends the push and schedule
		/// settings to the server. The local values are kept even if the request fails.
		/// </summary>
		public class OptionSaveConnectionState : StateModule
		{
			public override void OnEnter()
			{
				GameSystem.scene_manager.ActiveLoadingIcon(true);
				OptionMenu l_menu = state_machine.owner.option_menu_;
				// Only mm_font decides the stored font: when it is off the value stored is kGM,
				// whatever gm_font holds.
				PlayerPrefs.SetInt("FONT", l_menu.mm_font.value ? (int)OptionMenu.LanguageSetting.kMM : (int)OptionMenu.LanguageSetting.kGM);
				PlayerPrefs.SetFloat("BGM", l_menu.bgm.value);
				PlayerPrefs.SetFloat("SE", l_menu.se.value);
				PlayerPrefs.SetInt("PP_RECOVERY", l_menu.push_pp_recovery.value ? 1 : 0);

				// wishBigArcanaAppearList joins the ids of toggles that are on and whose id is not
				// -1. With toggles (3 on), (-1 on), (7 on), (5 off) it becomes "3,7", and it is an
				// empty string when none qualify.
				OptionSaveAPI.PostParam l_param = new OptionSaveAPI.PostParam
				{
					bigArcanaPushNoticeFlag = l_menu.push_major_arcana.value ? 1 : 0,
					openAnswerPushNoticeFlag = l_menu.push_prodict_answer.value ? 1 : 0,
					friendBigArcanaPushNoticeFlag = l_menu.friend_big_arcana_interval_flag,
					wishBigArcanaAppearList = string.Join(",", l_menu.toggle_big_arcana_appear_list.Where(p => p.toggle.value && p.big_arcana_schedule.id != -1).Select(p => p.big_arcana_schedule.id.ToString()).ToArray())
				};
				OptionSaveAPI l_request = new OptionSaveAPI(state_machine);
				l_request.SetPostParam(l_param);
				state_machine.StartCoroutine(Request<OptionSaveAPI.PostParam, BaseAPIResponse>(l_request));
			}
			public override void OnExit()
			{
				RequestStop();
			}
			/// <summary>
			/// API—v‹ćŹŹ‚«č‚Ť
			/// </summary>
			/// <param name="in_response"></param>
			protected override void RequestSuccess(BaseAPIResponse in_response)
			{
				base.RequestSuccess(in_response);
				OptionMenu l_option = state_machine.owner.option_menu_;
				// The saved flags are mirrored into the shared temporary data only after the
				// server accepts them.
				AppGameData.temporary.big_arcana_push_notice_flag_ = l_option.push_major_arcana.value ? 1 : 0;
				AppGameData.temporary.open_answer_push_notice_flag_ = l_option.push_prodict_answer.value ? 1 : 0;
				// Rebuilds the cached schedule list from every toggle. Entries with id -1 keep
				// their times but are stored unchecked whatever their toggle shows.
				AppGameData.temporary.option_setting_.scheduleList.Clear();
				foreach (var v in l_option.toggle_big_arcana_appear_list)
				{
					AppGameData.temporary.option_setting_.scheduleList.Add(new BigArcanaSchedule
					{
						id = v.big_arcana_schedule.id,
						startAppearTime = v.big_arcana_schedule.startAppearTime,
						endAppearTime = v.big_arcana_schedule.endAppearTime,
						checkFlag = v.big_arcana_schedule.id != -1 ? v.toggle.value : false
					});
				}
				AppGameData.temporary.pp_recovery_push_notice_flag_ = l_option.push_pp_recovery.value ? 1 : 0;
				// The header's PP recovery notice follows the saved flag.
				if (AppGameData.temporary.pp_recovery_push_notice_flag_ != 0)
				{
					GameSystem.header.SetPPPushNotice();
				}
				else
				{
					GameSystem.header.ResetPPPushNotice();
				}
				GameSystem.scene_manager.ActiveLoadingIcon(false);
				state_machine.SetState<MainState>();
			}
			/// <summary>
			/// API¸Ř°ŮŽž
			/// </summary>
			/// <param name="in_response">API«∞Ń</param>
			protected override void RequestFailure(BaseAPIResponse in_response)
			{
				base.RequestFailure(in_response);
				GameSystem.scene_manager.ActiveLoadingIcon(false);
				// ´×Ŕ°ģ×Ź
				switch (in_response.code)
				{
					// For this code, a message from the text table is shown instead of the shared
					// error popup. Closing it calls PushErrorPopupClose with 20147, which reopens
					// OptionState so the settings can be changed, and then calls NextLayer.
					case 20147:
						GameSystem.button_controller.NextLayer();
						GameSystem.button_controller.BackLayer();
						GameTextBank.TextTable l_table = GameTextBank.GameTextList.GetTable("Other", "OPTION_ERROR_20147");
						string l_msg = l_table.text;
						GameSystem.popup_manager.SetPopup(0, new Vector2(600.0f, 450.0f), true, false, l_msg, p => { PushErrorPopupClose(in_response.code); GameSystem.button_controller.NextLayer(); });
						break;
					default:
						// Other codes use the shared error popup, and its result code decides the
						// next state.
						UI.ButtonTemplate.DelegateFlag l_delegate = PushErrorPopupClose;
						API.ErrorCodeList.ErrorCodePopup(in_response.code, 100, null, l_delegate);
						break;
				}
			}
			/// <summary>
			/// º·°Ŕ°
			/// </summary>
			/// <param name="in_code">ŹëłŔ¸ęŔ¸ŇŰÄij</param>
			void PushErrorPopupClose(int in_code)
			{
				// A result of -1 resends the save, 20147 returns to the option panel, and anything
				// else goes to MainState.
				if (in_code == -1)
				{
					state_machine.SetState<OptionSaveConnectionState>();
				}
				else if (in_code == 20147)
				{
					state_machine.SetState<OptionState>();
				}
				else
				{
					state_machine.SetState<MainState>();
				}
			}
		}

		/// <summary>
		/// Opens the contact page: fetches a user tag from the server and passes it into the
		/// contact URL, which is shown in the browser or in a webview.
		/// </summary>
		public class ContactState : StateModule
		{
			/// <summary>
			/// Response kept while the state is active and dropped in OnExit.
			/// </summary>
			API.BRIDGEUserInformation result;
			public override void OnEnter()
			{
				// api‚Š‚ç¤İé°tag–O‚đ“¤‚¤
				BRIDGEPeopleGetAPI l_request = new BRIDGEPeopleGetAPI(state_machine);
				state_machine.StartCoroutine(Request<BaseAPIRequest, BRIDGEUserInformation>(l_request));
			}
			public override void OnExit()
			{
				// Closes any webview this state opened, whichever way the state is left.
				if(state_machine.owner.IsWebViewCreate())
				{
					state_machine.owner.DeleteWebview();
				}
				result = null;
			}
			protected override void RequestSuccess(BaseAPIResponse in_response)
			{
				base.RequestSuccess(in_response);
				result = in_response as API.BRIDGEUserInformation;
				Debug.Log("BridgeTagName:" + result.data.nativeTagName);

				URL l_url = URLList.GetUrl("Contact");
				// The fetched nativeTagName is passed as the third GetURL argument, so the page
				// receives it.
				string l_url_str = l_url.GetURL(string.Empty, 80, result.data.nativeTagName);
				// In browser mode the screen returns to MainState at once; in webview mode it
				// waits for the webview's close callback.
				if (l_url.GetViewType() == URL.ViewType.Browser)
				{
					Application.OpenURL(l_url_str);
					state_machine.SetState<MainState>();
				}
				else
				{
					OpenWebview(l_url_str);
				}
			}
			protected override void RequestFailure(BaseAPIResponse in_response)
			{
				base.RequestFailure(in_response);
				// ´×Ŕ°ģ×Ź
				GameSystem.fade_controller.FadeOn(0, 0.5f);
				API.ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, CloseErrorPopup);
			}
			void CloseErrorPopup(int in_code)
			{
				GameSystem.fade_controller.FadeOff();
				int l_code = in_code;
				// A result of -1 reruns the whole fetch; any other result returns to MainState.
				if (l_code == -1) // ČÄşŘĆ
				{
					state_machine.SetState<ContactState>();
				}
				else // ¸Ĺ‰ÓĆ
				{
					state_machine.SetState<MainState>();
				}
			}

			/// <summary>
			/// webview‚đŹ‚‚ç‚ą‚é
			/// </summary>
			/// <param name="url">URL</param>
			void OpenWebview(string url)
			{
				// true shows the webview's move button. The close callback only changes state, and
				// the webview itself is deleted in OnExit.
				state_machine.owner.CreateWebview(url, () =>
				{
					state_machine.SetState<MainState>();
				}, true);

			}
		}

		/// <summary>
		/// Blocks input and starts loading the title scene.
		/// </summary>
		public class TitleState : StateModule
		{
			public override void OnEnter()
			{
				GameSystem.button_controller.NextLayer();
				GameSystem.scene_manager.NextScene((int)Common.SceneName.Title, true, false);
			}
			public override void OnExit()
			{
			}
		}
		/// <summary>
		/// Inheritance warning: dims the screen, slides the menu lists away, plays the warning text
		/// in, waits for OK, plays it out, then moves to RegistrationState.
		/// </summary>
		public class WarningState : StateModule
		{
			public override void OnEnter()
			{
				// ”wŹi•‚˘˘ŢĹÝÂŐťł°
				GameSystem.fade_controller.BackOn(UI.FadeController.BackType.kBlack, 0, 500, 0.7f);
				OtherController l_controller = state_machine.owner.controller;
				// Both lists slide out, but only the second one's end callback continues, so the
				// text starts after that animation.
				l_controller.move_animation_list[0].StartAnimation(1);
				l_controller.move_animation_list[1].StartAnimation(1, ButtonListMoveEnd);
			}

			void ButtonListMoveEnd()
			{
				OtherController l_controller = state_machine.owner.controller;
				// WarningPopupOkButton is the OK handler, and WarningInEnd runs once the text has
				// appeared.
				l_controller.warning_text_ctr.StartWarningText(GameTextBank.GameTextList.GetTable("Other", "OTHER_TEXT_01").text, WarningPopupOkButton, WarningInEnd);
			}

			void WarningPopupOkButton(int in_flag)
			{
				OtherController l_controller = state_machine.owner.controller;
				l_controller.warning_text_ctr.EndWarningText(WarningOutEnd);
			}

			void WarningInEnd()
			{
				OtherController l_controller = state_machine.owner.controller;
				// OK becomes pressable only after the text has finished appearing.
				l_controller.warning_text_ctr.ActiveOkButton();
			}

			void WarningOutEnd()
			{
				// The dark back set in OnEnter stays on until RegistrationState turns it off.
				state_machine.SetState<RegistrationState>();
			}

			public override void OnExit()
			{

			}
		}

		/// <summary>
		/// Opens the registration URL and returns to MainState, removing the dark back that
		/// WarningState left.
		/// </summary>
		public class RegistrationState : StateModule
		{
			public override void OnEnter()
			{
				URL l_url = URLList.GetUrl("BRIDGE_Registration");
				string l_url_str = l_url.GetURL();
				// Here the webview branch is the tested one, and any other view type opens the
				// browser. Both branches call BackLayer before going to MainState.
				if (l_url.GetViewType() == URL.ViewType.Webview)
				{
					state_machine.owner.CreateWebview(l_url_str, () =>
					{
						state_machine.owner.DeleteWebview();
						GameSystem.button_controller.BackLayer();
						state_machine.SetState<MainState>();
					}, true);
				}
				else
				{
					Application.OpenURL(l_url_str);

					GameSystem.button_controller.BackLayer();
					state_machine.SetState<MainState>();
				}
				// Runs right after either branch starts, so in webview mode the back is removed
				// while the page is still open.
				GameSystem.fade_controller.BackOff(UI.FadeController.BackType.kBlack);
			}

			public override void OnExit()
			{

			}
		}

		/// <summary>
		/// Idle menu: rewires the menu buttons and sets the header back button to return to MyRoom.
		/// It then either opens buy history directly after Story, or slides the menu lists in and
		/// enables input.
		/// </summary>
		public class MainState : StateModule
		{
			public override void OnEnter()
			{
				state_machine.owner.SetUpButtonDelegate();
				Launcher.Launcher.InfomationPage page = Launcher.Launcher.InfomationPage.Other;
				GameSystem.launcher.ChangeLauncherInformation(page);
				state_machine.owner.HeaderActive(false);
				// Input stays blocked until ResetButtonFlagAll runs, either at the end of the
				// slide-in or on the buy history shortcut.
				GameSystem.button_controller.NextLayer();

				// Header pushes are disabled until the back button animation ends; then
				// ChangeCanPushHeaderOn turns them back on through a coroutine on the scene
				// controller.
				GameSystem.header.CanPushHeader = false;
				GameSystem.header.SetBackButton(flag =>
				{
					GameSystem.scene_manager.NextScene((int)Common.SceneName.MyRoom, true, true);
				}, 0);
				GameSystem.header.BackButtonAnimation(true, delegate () { GameSystem.scene_controller.StartCoroutine(GameSystem.header.ChangeCanPushHeaderOn(0f)); });
				// The shortcut is taken only on the first MainState entry after Story while the
				// flag is still set. Clearing the flag keeps later returns to MainState on the
				// normal path.
				if (GameSystem.scene_manager.before_scene_id == (int)Common.SceneName.Story && state_machine.owner.is_after_tarotpresent_)
				{
					state_machine.owner.is_after_tarotpresent_ = false;
					state_machine.owner.HeaderActive(true);
					GameSystem.button_controller.ResetButtonFlagAll();
					state_machine.owner.PushBuyHistoryButton(0);
				}
				else
				{
					OtherController l_controller = state_machine.owner.controller;
					// StartAnimation(0) plays the lists back in; the first list's end callback
					// re-enables the header and the buttons.
					l_controller.move_animation_list[1].StartAnimation(0);
					l_controller.move_animation_list[0].StartAnimation(0, delegate ()
					{
						// ´×ĆťŔ×ŰÇŔŮ¸✱°Ä ´×Ŕ°Ćłł°
						state_machine.owner.HeaderActive(true);
						GameSystem.button_controller.ResetButtonFlagAll();
						// While idle, the Android back key is routed to the controller's
						// OtherIdleAndroidBackKey handler; OnExit routes it back to OnClick with
						// no target.
						l_controller.android_back_key_.SetSendMessageObject(l_controller.gameObject, "OtherIdleAndroidBackKey");
						// Opens the major arcana alert window when CheckAlert reports one; closing
						// that window does nothing further.
						if (GameSystem.instance.major_arcana_arert.CheckAlert(true))
						{
							GameSystem.instance.major_arcana_arert.OpenWindow(() => { });
						}
					});
				}
			}

			public override void OnExit()
			{
				OtherController l_controller = state_machine.owner.controller;
				l_controller.android_back_key_.SetSendMessageObject(null, "OnClick");
			}
		}

		public class OfficialState : StateModule
		{
			public override void OnEnter()
			{
				URL l_url = URLList.GetUrl("Other");
				if (l_url.GetViewType() == URL.ViewType.Browser)
				{
					Application.OpenURL(l_url.GetURL());
					state_machine.SetState<MainState>();
				}
				else
				{
					state_machine.owner.CreateWebview(l_url.GetURL(), () =>
					{
						state_machine.owner.DeleteWebview();
						state_machine.SetState<MainState>();
					});
				}
			}
			public override void OnExit()
			{
			}
		}

		/// <summary>
		/// Slides both lists out, then starts a fade out when the first list's animation ends.
		/// </summary>
		public class ProfileStartFadeInState : StateModule
		{
			public override void OnEnter()
			{
				state_machine.owner.controller.move_animation_list[1].StartAnimation(1, null);
				state_machine.owner.controller.move_animation_list[0].StartAnimation(1, ButtonListMoveEnd);
			}
			void ButtonListMoveEnd()
			{
				GameSystem.fade_controller.FadeOut(100, 1.0f, 0.3f);
			}
			public override void OnExit()
			{
			}
		}
		/// <summary>
		/// Switches the background and fades in, then polls every frame until the fade ends before
		/// going to MainState.
		/// </summary>
		public class ProfileEndFadeInState : StateModule
		{
			public override void OnEnter()
			{
				OtherController l_controller = state_machine.owner.controller;
				l_controller.ChangeBg(true);
				GameSystem.fade_controller.FadeIn(true, 0.3f);
			}
			public override void OnProc()
			{
				if (GameSystem.fade_controller.IsFade() == false)
				{
					state_machine.SetState<MainState>();
				}
			}
			public override void OnExit()
			{
			}
		}
		/// <summary>
		/// Fades in at the end of the startup chain and, once the fade has finished, moves on to
		/// the major arcana popup check.
		/// </summary>
		public class StartFadeInState : StateModule
		{
			public override void OnEnter()
			{
				GameSystem.fade_controller.FadeIn(true, 0.3f);
			}
			public override void OnProc()
			{
				if (GameSystem.fade_controller.IsFade() == false)
				{
					state_machine.SetState<MajorArcanaState>();
				}
			}
			public override void OnExit()
			{
			}
		}

		/// <summary>
		/// Shows the major arcana popup when its conditions are met, otherwise goes straight to
		/// MainState.
		/// </summary>
		public class MajorArcanaState : StateModule
		{
			public override void OnEnter()
			{
				MajorArcanaWinPopCheck();
			}

			public override void OnProc()
			{
			}

			/// <summary>
			/// —li‚Č̂V‚Ş˘îžw¨fľŰÓ<br>
			/// player’l‚Ş0‚Č‚çA¶¬’l‚ĽŰÓłŻŘŞ1‚Ć‚µAştł°‚ˇ—p˘
			/// </summary>
			void MajorArcanaWinPopCheck()
			{
				// A missing saved record is treated as a default MajorPopView.
				GameSystem.MajorPopView in_param = GameSystem.instance.LoadMajorArcanaPop();
				if (in_param == null)
				{
					in_param = new GameSystem.MajorPopView();
				}
				// The popup shows only when bigArcanaHp is 0 and active_pop_ is 1.
				// SaveMajorArcanaPop(0, 1) updates the saved record before the text is built.
				if (GameSystem.user.user_info.bigArcanaHp == 0 && in_param.active_pop_ == 1)
				{
					GameSystem.instance.SaveMajorArcanaPop(0, 1);
					Academy.Arcana.ArcanaData l_data = GameSystem.arcana_manager.GetMajorArcanaData(GameSystem.user.user_info.bigArcanaId);
					// Without arcana data the method logs a warning and returns, and no state
					// change happens here.
					if (l_data == null)
					{
						Debug.LogWarning("arcana data is null.");
						return;
					}
					// The text template is filled with the suit name, degree and arcana name, in
					// that order.
					string l_text = string.Format(GameTextBank.GameTextList.GetTable("MyRoom", "MAJOR_POP_TEXT_01").text, GameSystem.arcana_manager.GetSuitData(l_data.suit).name, l_data.degree, l_data.name);
					GameSystem.fade_controller.BackOn(UI.FadeController.BackType.kBlack, 0, 499, 0.7f, 0);
					// When the popup is closed, MajorArcanaPopButton removes the dark back and
					// goes to MainState.
					GameSystem.popup_manager.SetPopup(0, new Vector2(600.0f, 300.0f), true, false, l_text, null, null, null, true, 500, MajorArcanaPopButton);
				}
				else
				{
					state_machine.SetState<MainState>();
				}
			}

			/// <summary>
			/// ÝþółŔ¸¨ÝŢæ°ŮĆ×°Ź·ŞşłłG°
			/// </summary>
			/// <param name="flag"></param>
			void MajorArcanaPopButton(int flag)
			{
				GameSystem.fade_controller.BackOff(UI.FadeController.BackType.kBlack);
				state_machine.SetState<MainState>();
			}

			public override void OnExit()
			{

			}
		}

		public class ProphecyRuleState : StateModule
		{
			public override void OnEnter()
			{
				URL l_url = URLList.GetUrl("ProphecyRule");
				if (l_url.GetViewType() == URL.ViewType.Browser)
				{
					Application.OpenURL(l_url.GetURL());
					state_machine.SetState<MainState>();
				}
				else
				{
					state_machine.owner.CreateWebview(l_url.GetURL(), () =>
					{
						state_machine.owner.DeleteWebview();
						state_machine.SetState<MainState>();
					});
				}
			}
			public override void OnExit()
			{
			}
		}

		/// <summary>
		/// Unlike the other link states, this one tests for the webview type, shows the move
		/// button, and calls BackLayer when the webview closes.
		/// </summary>
		public class AcceptableUsePolicyState : StateModule
		{
			public override void OnEnter()
			{
				URL l_url = URLList.GetUrl("UseRule");
				string l_url_string = l_url.GetURL();
				if (l_url.GetViewType() == URL.ViewType.Webview)
				{
					state_machine.owner.CreateWebview(l_url_string, () =>
					{
						state_machine.owner.DeleteWebview();

						GameSystem.button_controller.BackLayer();
						state_machine.SetState<MainState>();
					}, true);
				}
				else
				{
					Application.OpenURL(l_url_string);
					state_machine.SetState<MainState>();
				}
			}
			public override void OnExit()
			{
			}
		}
		public class CopyrightNotationState : StateModule
		{
			public override void OnEnter()
			{
				URL l_url = URLList.GetUrl("CopyrightNotation");
				if (l_url.GetViewType() == URL.ViewType.Browser)
				{
					Application.OpenURL(l_url.GetURL());
					state_machine.SetState<MainState>();
				}
				else
				{
					state_machine.owner.CreateWebview(l_url.GetURL(), () =>
					{
						state_machine.owner.DeleteWebview();
						state_machine.SetState<MainState>();
					});
				}
			}
			public override void OnExit()
			{
			}
		}

		/// <summary>
		/// Spawns the present box from the pool. When entered from MyRoom's present button, it
		/// hides the Other menu, shows the box as part of MyRoom, and goes back to MyRoom when the
		/// box closes instead of to MainState.
		/// </summary>
		public class PresentState : StateModule
		{
			PresentBox present_;
			bool from_myroom_;

			public override void OnEnter()
			{
				// The flag is read here, before it is cleared below, so from_myroom_ keeps the
				// entry path for PushEnd.
				from_myroom_ = AppGameData.temporary.is_present_button;
				GameSystem.button_controller.NextLayer();
				Transform l_pre = GameSystem.scene_controller.PoolObjectCreate(state_machine.owner.present_prefab_);
				l_pre.localScale = Vector3.one;
				present_ = l_pre.GetComponent<PresentBox>();
				present_.push_end = PushEnd;
				present_.OpenList();
				if (from_myroom_)
				{
					state_machine.owner.controller.button_list_object.transform.parent.gameObject.SetActive(false);
					state_machine.owner.controller.button_list_slider_object.SetActive(false);
					state_machine.owner.controller.buy_history_object.gameObject.SetActive(false);
					state_machine.owner.controller.warning_text_ctr.gameObject.SetActive(false);
					// The launcher shows MyRoom information, and the present button flag is
					// cleared so OpenPresentCheckState will not reopen the box the next time this
					// screen starts.
					GameSystem.launcher.ChangeLauncherInformation(Launcher.Launcher.InfomationPage.MyRoom);
					GameSystem.scene_manager.current_scene_id = -1;
					AppGameData.temporary.is_present_button = false;
					GameSystem.fade_controller.FadeIn(true, 0.3f);
				}
				state_machine.owner.HeaderActive(true);
			}

			public override void OnExit()
			{
				present_ = null;
				GameSystem.launcher.ActiveButton();
			}

			void PushEnd()
			{
				if (from_myroom_)
				{
					// From MyRoom the MyRoom scene is loaded. Otherwise the box's contents and the
					// box itself go back to the pool before MainState.
					GameSystem.scene_controller.StartCoroutine(GotoMyRoom());
				}
				else
				{
					GameSystem.header.PageTitleIdSet(Header.Header.PageTitle.Othet);
					present_.AllDespawn();
					GameSystem.scene_controller.PoolDespown(present_.transform);
					state_machine.SetState<MainState>();
				}
			}

			IEnumerator GotoMyRoom()
			{
				GameSystem.button_controller.NextLayer();
				// Waits one frame after blocking input before starting the scene change.
				yield return 0;
				GameSystem.scene_manager.NextScene((int)Common.SceneName.MyRoom, true, true);
			}
		}

		/// <summary>
		/// “Áě^Ź∆ł
		/// </summary>
		public class BuyHistoryConnectionState : StateModule
		{
			public override void OnEnter()
			{
				GameSystem.scene_manager.ActiveLoadingIcon(true);
				GetAmethystAPI l_request = new GetAmethystAPI(state_machine);
				state_machine.StartCoroutine(Request<BaseAPIRequest, GetAmethystData>(l_request));
			}

			public override void OnExit()
			{
				RequestStop();
			}

			protected override void RequestSuccess(BaseAPIResponse in_response)
			{
				base.RequestSuccess(in_response);
				GameSystem.scene_manager.ActiveLoadingIcon(false);
				GetAmethystData l_responce = in_response as GetAmethystData;
				BuyHistoryObject l_buy_history = state_machine.owner.controller.buy_history_object;
				// {0:#,0} groups thousands with the current culture's separator, and the Replace
				// swaps that one separator character for a comma, so 1234567 shows as 1,234,567.
				l_buy_history.toll_number = string.Format("{0:#,0}", l_responce.hasPaidAmethyst).Replace("٬", ",");
				l_buy_history.free_number = string.Format("{0:#,0}", l_responce.hasFreeAmethyst).Replace("٬", ",");
				List<BuyHistoryItemData> l_history_list = new List<BuyHistoryItemData>();
				if (l_responce.deposit != null)
				{
					foreach (GetAmethystData.DepositData tmp in l_responce.deposit)
					{
						BuyHistoryItemData l_item = new BuyHistoryItemData();
						// The product is found by matching its amethyst count to the deposit's yen
						// value. The first match wins, and no match leaves amethyst and bonus at
						// 0.
						GetIDAmethystData l_amethyst_data = state_machine.owner.controller.amethyst_data.Find(a => a.amethyst == (long)tmp.yen);
						l_item.date_ = tmp.date;
						l_item.item_name_ = tmp.itemName;
						l_item.price_ = tmp.yen;
						if (l_amethyst_data != null)
						{
							l_item.amethyst_ = l_amethyst_data.amethyst;
							// The bonus is shown only for deposits at or after bonus_history_date.
							// With a cutoff of 1000, a deposit time of 999 gets bonus 0 and a time
							// of 1000 gets the product's bonus.
							long l_time = Common.TimeUtility.FromDateTime(l_item.date_);
							// “Áě^Ę°—p˘ľ∙řŘŹŻ ∙řŘŹŻˇ≈Ń•\č
							if (l_time >= AppGameData.temporary.game_define_data.bonus_history_date)
							{
								l_item.bonus_ = l_amethyst_data.bonus;
							}
							else
							{
								l_item.bonus_ = 0;
							}
						}
						else
						{
							l_item.amethyst_ = 0;
							l_item.bonus_ = 0;
						}
						l_history_list.Add(l_item);
					}
				}
				// The list is stored even when empty, so a response without deposits gives an
				// empty history.
				l_buy_history.deposit_data_list = l_history_list;
				state_machine.SetState<BuyHistoryIdleState>();
			}

			protected override void RequestFailure(BaseAPIResponse in_response)
			{
				base.RequestFailure(in_response);
				GameSystem.scene_manager.ActiveLoadingIcon(false);

				// £Ř°ŮŽž ’ő“x¦Ź∑ŃŹ¨‚·‚ť
				UI.ButtonTemplate.DelegateFlag l_flag = (in_flag) =>
				{
					// The response code, not the popup's result, decides what happens. codeError
					// retries the fetch; any other code slides the lists back in and returns to
					// MainState.
					switch (in_response.code)
					{
						case API.ErrorCodeList.codeError:
							state_machine.SetState<BuyHistoryConnectionState>();
							break;
						default:
							state_machine.owner.controller.move_animation_list[1].StartAnimation(0);
							state_machine.owner.controller.move_animation_list[0].StartAnimation(0, delegate
							{
								state_machine.SetState<MainState>();
							});
							break;
					}
				};

				ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, l_flag);
			}
		}

		/// <summary>
		/// “Áě^Ź∆ł
		/// </summary>
		public class BuyHistoryIdleState : StateModule
		{
			public override void OnEnter()
			{
				BuyHistoryObject l_buy_history = state_machine.owner.controller.buy_history_object;
				l_buy_history.OpenBuyHistory(BuyHistoryOpenEnd);
			}

			public override void OnExit()
			{
			}

			void BuyHistoryOpenEnd()
			{
				// Releases the layer added when the buy history button was pressed.
				GameSystem.button_controller.BackLayer();
				BuyHistoryObject l_buy_history = state_machine.owner.controller.buy_history_object;
				l_buy_history.CreateBuyHistoryList(l_buy_history.deposit_data_list);
				state_machine.owner.HeaderActive(true);
				// The campaign button inside the panel leads to the special present list.
				l_buy_history.tarot_campaign.button_form.SetDelegate(PushSpecialPresentListButton);
				// The header back button closes the panel with input blocked and returns to
				// MainState once it has closed. The extra argument selects the header button type
				// for this view.
				GameSystem.header.SetBackButton(in_flag =>
				{
					GameSystem.button_controller.NextLayer();
					state_machine.owner.HeaderActive(false);
					l_buy_history.CloseBuyHistory(BuyHistoryCloseEnd);
					GameSystem.header.BackButtonAnimation(1);
				}, 0, (int)Header.Header.ButtonType.kPresentBuyHistory);
				GameSystem.header.BackButtonAnimation(0, delegate
				{
					// After Story, the screen fades in only once the back button animation has
					// finished.
					if (GameSystem.scene_manager.before_scene_id == (int)Common.SceneName.Story)
					{
						GameSystem.fade_controller.FadeIn(true, 0.3f);
					}
				});
			}

			void BuyHistoryCloseEnd()
			{
				state_machine.SetState<MainState>();
			}

			void PushSpecialPresentListButton(int in_notUse)
			{
				BuyHistoryObject l_buy_history = state_machine.owner.controller.buy_history_object;
				// The state changes only after the close animation has finished.
				l_buy_history.CloseBuyHistory(() =>
				{
					state_machine.SetState<BuySpecialPresentInitialize>();
				});
			}
		}

		/// <summary>
		/// ĹÝÂŐ° ÍŢ¸ūÝł
		/// </summary>
		public class CampaignConnectionState : StateModule
		{
			public override void OnEnter()
			{
				GameSystem.scene_manager.ActiveLoadingIcon(true);
				GameSystem.button_controller.NextLayer();
				CampaignInfoAPI l_request = new CampaignInfoAPI(state_machine);
				l_request.SetPostParam(new CampaignInfoRequest { campaignId = 1 });
				state_machine.StartCoroutine(Request<CampaignInfoRequest, CampaignInfoResponse>(l_request));
			}

			public override void OnExit()
			{
			}

			protected override void RequestSuccess(BaseAPIResponse in_response)
			{
				base.RequestSuccess(in_response);
				GameSystem.scene_manager.ActiveLoadingIcon(false);
				BuyHistoryObject l_buy_history_obj = state_machine.owner.controller.buy_history_object;
				l_buy_history_obj.tarot_campaign.Success(in_response as CampaignInfoResponse, p =>
				{
					GameSystem.button_controller.BackLayer();
					// Sets the history list to the campaign layout when the campaign callback
					// reports true. The balloon is shown or hidden to match.
					if (p)
					{
						l_buy_history_obj.buy_history_list.SwitchViewMode(BuyHistoryList.TarotCampaignMode);

					}
					state_machine.owner.controller.ActiveBuySpecialBallon(p);
					state_machine.SetState<AfterTarotPresentCheck>();
				});
			}

			/// <summary>
			/// Same retry rules as GetAmethystListConnectionState: 60001 retries at once, and other
			/// codes retry after their popup is closed.
			/// </summary>
			protected override void RequestFailure(BaseAPIResponse in_response)
			{
				base.RequestFailure(in_response);
				GameSystem.scene_manager.ActiveLoadingIcon(false);
				if (in_response.code == 60001) // §‚§≥§˘§ŤŤ¶“ż§ň§ŕ˘ßŘş∆ŮˇĂ“ż
				{
					GameSystem.button_controller.BackLayer();
					state_machine.SetState<CampaignConnectionState>();
				}
				else
				{
					// £Ř°ŮŽž ’ő“x¦Ź∑ŃŹ¨‚·‚ť
					UI.ButtonTemplate.DelegateFlag l_flag = (in_code) =>
					{
						GameSystem.button_controller.BackLayer();
						state_machine.SetState<CampaignConnectionState>();
					};
					ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, l_flag);
				}
			}
		}

		/// <summary>
		/// COŻ——“š
		/// ĹÝÂŐ° ĄŁ¸≠Ř
		/// </summary>
		public class BuySpecialPresentInitialize : StateModule
		{
			public override void OnEnter()
			{
				BuySpecialPresentController l_controller = state_machine.owner.controller.buy_special_present_controller;
				l_controller.CreateBuySpecialPresentList(state_machine.owner.controller.buy_history_object.tarot_campaign.responce.campaignList);
				state_machine.SetState<BuySpecialPresentIdleState>();
			}

			public override void OnExit()
			{
			}
		}

		/// <summary>
		/// COŻ——“š
		/// ĹÝÂŐ° Á√ŮŰňŁ∫
		/// </summary>
		public class BuySpecialPresentIdleState : StateModule
		{
			public override void OnEnter()
			{
				BuySpecialPresentController l_controller = state_machine.owner.controller.buy_special_present_controller;
				// Nothing waits on the slide-in; the empty callback only fills the parameter.
				l_controller.MoveInBuySpecialPresentList(delegate { });
				GameSystem.header.SetBackButton(delegate
				{
					l_controller.MoveOutBuySpecialPresentList(() =>
					{
						l_controller.CloseBuySpecialPresentList();
						state_machine.SetState<BuyHistoryConnectionState>();
					});
				}, 0, (int)Header.Header.ButtonType.kPresentBuyHistory);
			}

			public override void OnExit()
			{
			}
		}

		/// <summary>
		/// Ĺö°š
		/// ĹÝÂŐ° ĄŤ¸≠Ř
		/// </summary>
		public class AfterTarotPresentCheck : StateModule
		{
			public override void OnEnter()
			{
				if (GameSystem.scene_manager.before_scene_id == (int)Common.SceneName.Story)
				{
					state_machine.owner.is_after_tarotpresent_ = true;
					state_machine.SetState < MainState>();
				}
				else
				{
					state_machine.SetState<OpenPresentCheckState>();
				}
			}

			public override void OnExit()
			{
			}
		}

		/// <summary>
		/// Opens the present box when MyRoom's present button led here; otherwise fades in as
		/// usual.
		/// </summary>
		public class OpenPresentCheckState : StateModule
		{
			public override void OnEnter()
			{
				if (AppGameData.temporary.is_present_button)
				{
					GameSystem.scene_controller.StartCoroutine(PresentOpen());
				}
				else
				{
					state_machine.SetState<StartFadeInState>();
				}
			}

			public override void OnExit()
			{
			}

			IEnumerator PresentOpen()
			{
				// Skips a frame, then keeps the buttons disabled every frame while a fade is
				// running, so nothing can be pressed before the box opens.
				yield return true;
				while (GameSystem.fade_controller.IsFade())
				{
					GameSystem.button_controller.OutButtonFlagAll();
					yield return true;
				}
				state_machine.SetState<PresentState>();
			}
		}

		/// <summary>
		/// “Íü{ƒCˆš¼±“ÁíňľŰÓŹđľŰÓ¨Ž∆Ž∆ł
		/// “ńÉŕŽá
		/// </summary>
		public void SetUpButtonDelegate()
		{
			// Wires ten menu buttons; InitState and MainState call this. The link, option,
			// contact, inheritance and buy history handlers call ButtonDelegateRelease before
			// leaving the menu.
			official_button_.SetDelegate(OfficialButton);
			option_button_.SetDelegate(OptionButton);
			contact_button_.SetDelegate(ContactButton);
			inheriting_button_.SetDelegate(InheritingButton);
			title_button_.SetDelegate(TitleBackButton);
			school_guidanec_.SetDelegate(SchoolGuidanec);
			buy_history_button_.SetDelegate(PushBuyHistoryButton);
			prophecy_rule_button_.SetDelegate(ProphecyRuleButton);
			acceptable_use_policy_button_.SetDelegate(AcceptableUsePolicyButton);
			copyright_notation_button_.SetDelegate(CopyrightNotationButton);
		}

		void ProphecyRuleButton(int in_flag)
		{
			// Each link handler blocks input, clears the menu callbacks and hides the header
			// buttons before its state opens the page.
			GameSystem.button_controller.NextLayer();
			ButtonDelegateRelease();
			HeaderActive(false);
			SetState<ProphecyRuleState>();
		}

		void AcceptableUsePolicyButton(int in_flag)
		{
			GameSystem.button_controller.NextLayer();
			ButtonDelegateRelease();
			HeaderActive(false);
			SetState<AcceptableUsePolicyState>();
		}

		void CopyrightNotationButton(int in_flag)
		{
			GameSystem.button_controller.NextLayer();
			ButtonDelegateRelease();
			HeaderActive(false);
			SetState<CopyrightNotationState>();
		}

		/// <summary>
		/// “Íü{ƒCˆš¼±•úˇÚł
		/// </summary>
		public void ButtonDelegateRelease()
		{
			// Clears eight of the button callbacks; school_guidanec_ and buy_history_button_ keep
			// theirs.
			official_button_.DelegateClear();
			option_button_.DelegateClear();
			contact_button_.DelegateClear();
			inheriting_button_.DelegateClear();
			title_button_.DelegateClear();
			prophecy_rule_button_.DelegateClear();
			acceptable_use_policy_button_.DelegateClear();
			copyright_notation_button_.DelegateClear();
		}

		/// <summary>
		/// “.‰îŠÛ— page0
		/// </summary>
		/// <param name="flag">AppŤ®√»Ji</param>
		private void OfficialButton(int flag)
		{
			GameSystem.button_controller.NextLayer();
			HeaderActive(false);
			ButtonDelegateRelease();
			// The link state starts only after the CS log request for the kOtherLink event reports
			// back through its callback.
			owner.controller.cs_log_controller.CsLogConnectionStart(() => { SetState<OfficialState>(); }, (int)Academy.CsLog.CsLogController.LogEvent.kOtherLink);
		}

		/// <summary>
		/// ľ∆řł‘ČšĚžłÝ“ż
		/// </summary>
		/// <param name="flag">¤˛¨ŢÄij</param>
		private void OptionButton(int flag)
		{
			GameSystem.button_controller.NextLayer();
			ButtonDelegateRelease();
			HeaderActive(false);
			// The option panel is made active before the menu lists slide out, and the load
			// request starts when the first list's slide ends.
			owner.option_menu_.gameObject.SetActive(true);
			owner.controller.move_animation_list[1].StartAnimation(1, null);
			owner.controller.move_animation_list[0].StartAnimation(1, delegate ()
			{
				SetState<OptionLoadConnectionState>();
			});
		}

		/// <summary>
		/// ĚžšŇ’˛®ťłĚžł
		/// </summary>
		/// <param name="flag">“˛¨ŢÄij</param>
		private void ContactButton(int flag)
		{
			GameSystem.button_controller.NextLayer();
			ButtonDelegateRelease();
			HeaderActive(false);
			SetState<ContactState>();
		}

		/// <summary>
		/// ‚č–eŁÝÂŐ°¨∆œŢĘ∞Ňľ∆
		///  ŻýĄŌĺ¶˝∆ŢÄij
		/// </summary>
		/// <param name="flag"></param>
		private void InheritingButton(int flag)
		{
			GameSystem.button_controller.NextLayer();
			ButtonDelegateRelease();
			HeaderActive(false);
			// Inheritance goes through the warning text before registration.
			SetState<WarningState>();
		}

		/// <summary>
		/// ˝ŤžŕüW đű…ųł
		/// </summary>
		/// <param name="flag">¨°ŘŔŘŮłťłĚžŇŽíÄij</param>
		private void ProfileButton(int flag)
		{
			GameSystem.button_controller.NextLayer();
			ButtonDelegateRelease();
			HeaderActive(false);
			SetState<ProfileStartFadeInState>();
		}
		/// <summary>
		/// ›ňžłŔłéĚžłž
		/// </summary>
		void TitleBackButton(int flag)
		{
			// BGM Ą‚ĘšĘ√
			CRI.AtomAudioPlayer.StopBGM();
			// Stops the BGM before switching scenes; this handler adds no input layer itself,
			// because TitleState does.
			SetState<TitleState>();
		}

		void SchoolGuidanec(int in_flag)
		{
			// Preselects book data (0, 1) and keeps the shelf scroll fixed before switching to the
			// BookShelf scene.
			AppGameData.temporary.last_select_book_data_ = new BookShelf.TemporaryLastBookData(0, 1);
			AppGameData.temporary.fix_book_shelf_scroll_ = true;
			GameSystem.scene_manager.NextScene((int)Common.SceneName.BookShelf, true, true);
		}

		void PushBuyHistoryButton(int in_flag)
		{
			GameSystem.button_controller.NextLayer();
			HeaderActive(false);
			ButtonDelegateRelease();
			// The tutorial runs only while the tarot campaign is open and the tarot present
			// tutorial is due. One callback only removes the fade; the other removes the fade and
			// then starts buy history.
			if (controller.buy_history_object.tarot_campaign.isCampaignOpen == true && GameSystem.tutorial_contrller.IsTutorial(TutorialContrller.TutorialSequence.kTarotPresent) == true)
			{
				// The Android back key is detached from the idle handler while the tutorial runs.
				controller.android_back_key_.SetSendMessageObject(null, "OnClick");
				GameSystem.fade_controller.FadeOn(0, 0.5f);
				TutorialState l_tuto = controller.gameObject.AddComponent<TutorialState>();
				l_tuto.StartTutorial(TutorialContrller.TutorialSequence.kTarotPresent, () => { GameSystem.fade_controller.FadeOff(); }, () => { GameSystem.fade_controller.FadeOff(); StartBuyHistory(); }, Common.SceneName.Other, Common.SceneName.Other);
			}
			else
			{
				// Removes a TutorialState component left on the controller before going straight
				// to buy history.
				GameObject.Destroy(controller.GetComponent<TutorialState>());
				StartBuyHistory();
			}
		}

		void StartBuyHistory()
		{
			// Slides the lists out; the fetch starts when the first list's animation ends.
			controller.move_animation_list[1].StartAnimation(1, null);
			controller.move_animation_list[0].StartAnimation(1, delegate ()
			{
				SetState<BuyHistoryConnectionState>();
			});
		}

		public bool IsWebViewCreate()
		{
			return (webViewObject != null);
		}

		void CreateWebview(string url, WebViewController.PushCallback in_end, bool in_active = false)
		{
			Debug.Log("URL:" + url);
			// Replaces webViewObject with a new webview; in_end becomes its close callback and
			// in_active sets its move button. Callers pair this with DeleteWebview, either in that
			// callback or in OnExit.
			webViewObject = GameSystem.CreateWebView();
			webViewObject.Init(true, null, true, false);
			webViewObject.LoadURL(url);
			webViewObject.Draw(true);
			webViewObject.MoveButtonActive(in_active);
			webViewObject.close_call_back = in_end;
		}

		void CreateWebview(string url, string java_script)
		{
			// Runs the given script after loading; this form sets no close callback and no move
			// button.
			webViewObject = GameSystem.CreateWebView();
			webViewObject.Init(true, null, true, false);
			webViewObject.LoadURL(url);
			webViewObject.EvaluateJS(java_script);
			webViewObject.Draw(true);
		}

		void DeleteWebview()
		{
			// Clearing the field after the delete keeps IsWebViewCreate accurate, and
			// ContactState.OnExit relies on that.
			GameSystem.DeleteWebView();
			webViewObject = null;
		}

		void HeaderActive(bool in_active)
		{

			// States hide the header buttons during transitions and show them again when idle.
			GameSystem.header.HeaderButtonActive(in_active);
		}
	}



}

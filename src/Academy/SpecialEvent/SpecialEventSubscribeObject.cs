/*
 * Runs the BRITENIA subscription panel. Setup stores the controller, and every later method
 * depends on it, so Setup must run first. SetSubscribeButtonState picks the button's enabled state
 * and texture from the server response. Its coroutine then shows either the present date or the
 * deadline with a warning, and either the user list or the theme list. OpenWebview opens a page
 * that posts the user id to the event URL as soon as it loads.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using Academy;
using Academy.UI;
using Academy.Common;

namespace Academy.SpecialEvent
{
	public class SpecialEventSubscribeObject : MonoBehaviour
	{
		/// <summary>
		/// In this page template, {0} is the quoted form action and {1} the hidden inputs. The
		/// doubled braces in the script survive string.Format as literal braces. The onLoad handler
		/// submits the form at once.
		/// </summary>
		private const string HtmlPageFmt = "<html>\n    <head>\n        <script>\n            function goPost() {{ frm.submit(); }}\n        </script>\n    </head>\n    <body onLoad='javascript:goPost();'>\n        <form method='post' action={0} id='frm'>\n            {1}            <input type='submit' value='submit' style='visibility:hidden'>\n        </form>\n    </body>\n</html>";
		private const string HtmlInputTagFmt = "<input type='hidden' name='{0}' value='{1}'>";

		#region SerializeFeald
		[SerializeField]
		private SpecialEventDQUserList users_list_;

		[SerializeField]
		private SpecialEventDQThemeList subscribe_theme_list_;

		[SerializeField]
		private SpecialEventTexButtonObject subscribe_obj_;

		[SerializeField]
		private UILabel deadline_label_;

		[SerializeField]
		private UILabel warning_label_;

		[SerializeField]
		private UILabel present_title_label_;

		[SerializeField]
		private UILabel present_date_label_;

		[SerializeField]
		private List<SetBinderTexture> tex_list_;

		[SerializeField]
		private SetBinderTexture theme_background_;

		[SerializeField]
		private SetBinderTexture users_background_;
		#endregion

		private SpecialEventController controller_ = null;

		public SpecialEventDQThemeList subscribe_theme_list
		{
			get {return subscribe_theme_list_;}
		}

		/// <summary>
		/// Setup waits only on its first call, while controller_ is still null. Later calls just
		/// yield one frame. Until the state is known, the subscribe button is kept out of the
		/// button list and out of its layer.
		/// </summary>
		public IEnumerator Setup(MonoBehaviour mono, SpecialEventController ctrl)
		{
			if(controller_ == null)
			{
				controller_ = ctrl;

				GameSystem.button_controller.RemoveButtonList(subscribe_obj_.button);
				subscribe_obj_.button.OutLayer();

				while(tex_list_.TrueForAll(controller_.IsMatchLoadEnd) == false)
				{
					yield return 0;
				}
				while(subscribe_theme_list_.is_ready == false)
				{
					yield return 0;
				}
			}
			yield return 0;
		}

		/// <summary>
		/// During the application period, status applicating with every task cleared enables the
		/// button with btn_00. Applicating with any task not cleared disables it with btn_02.
		/// Subscribed or got-present enables it with btn_01. Any other status, or any time outside
		/// the period, disables it with btn_02. An empty task list counts as all cleared.
		/// </summary>
		public void SetSubscribeButtonState(API.EventBRITENIAInfoAPI.ResponseParam response, Action callback)
		{
			string tex_name = string.Empty;
			if(response.applicationPeriodFlag == 1)
			{
				switch((API.EventBRITENIAInfoAPI.BRITENIAStatus)response.status)
				{
					case API.EventBRITENIAInfoAPI.BRITENIAStatus.kBRITENIAStatusApplicating:
						List<API.SpecialEventBRITENIAPrintData> event_britenia_list = GameSystem.user.user_info.user_event_britenia_list;
						if(event_britenia_list.TrueForAll(p => (p.clearFlag == 1)))
						{
							GameSystem.button_controller.AddButtonList(subscribe_obj_.button);
							subscribe_obj_.button.SetDelegate(controller_.OnSubscribeButton);
							tex_name = "Events_08_btn_00.png";
						}
						else
						{
							GameSystem.button_controller.RemoveButtonList(subscribe_obj_.button);
							subscribe_obj_.button.DelegateClear();
							tex_name = "Events_08_btn_02.png";
						}
						break;

					case API.EventBRITENIAInfoAPI.BRITENIAStatus.kBRITENIAStatusSubscribed:
					case API.EventBRITENIAInfoAPI.BRITENIAStatus.kBRITENIAStatusGotPresent:
						GameSystem.button_controller.AddButtonList(subscribe_obj_.button);
						subscribe_obj_.button.SetDelegate(controller_.OnSubscribeButton);
						tex_name = "Events_08_btn_01.png";
						break;

					default:
						GameSystem.button_controller.RemoveButtonList(subscribe_obj_.button);
						subscribe_obj_.button.DelegateClear();
						tex_name = "Events_08_btn_02.png";
						break;
				}
			}
			else
			{
				GameSystem.button_controller.RemoveButtonList(subscribe_obj_.button);
				subscribe_obj_.button.DelegateClear();
				tex_name = "Events_08_btn_02.png";
			}
			// Whatever the state, the button leaves its layer here, and its return_flag holds the
			// raw status.
			subscribe_obj_.button.OutLayer();
			subscribe_obj_.button.return_flag = response.status;
			// The coroutine runs on GameSystem.instance, so its lifetime is tied to that object
			// rather than to this panel.
			GameSystem.instance.StartCoroutine(SetSubscribeButtonStateCoroutine(tex_name, response, callback));
		}

		private IEnumerator SetSubscribeButtonStateCoroutine(string tex_name, API.EventBRITENIAInfoAPI.ResponseParam response, Action callback)
		{
			// The button texture finishes loading before any label or list changes.
			yield return GameSystem.instance.StartCoroutine(subscribe_obj_.tex.LoadTexture(tex_name, p => p.Apply(), GameSystem.instance));

			// A present date takes precedence over the deadline. If it cannot be parsed, the date
			// label keeps its previous text, but the present group is still shown.
			if(string.IsNullOrEmpty(response.presentDate) == false)
			{
				present_title_label_.text = controller_.GetEventTextBack("EVENT_SUBSCRIBE_PRESENT_TITLE");
				DateTime present;
				if(DateTime.TryParse(response.presentDate, out present) == true)
				{
					string datetime = controller_.GetEventTextBack("EVENT_SUBSCRIBE_PRESENT_DATETIME_FMT");
					present_date_label_.text = present.ToString(datetime);
				}
				warning_label_.transform.parent.gameObject.SetActive(false);
				present_date_label_.transform.parent.gameObject.SetActive(true);
			}
			else
			{
				DateTime deadline;
				if(DateTime.TryParse(response.deadlineDate, out deadline) == true)
				{
					string datetime = controller_.GetEventTextBack("EVENT_SUBSCRIBE_DEADLINE_DATE_FMT");
					// The weekday name is put into the format first. The result is then used as a
					// custom DateTime format string for the deadline.
					datetime = string.Format(datetime, TimeUtility.GetWeekToString(deadline.DayOfWeek));
					deadline_label_.text = deadline.ToString(datetime);
				}
				else
				{
					deadline_label_.text = string.Empty;
				}
				warning_label_.text = controller_.GetEventTextBack("EVENT_BRITENIA_WARNING");
				warning_label_.transform.parent.gameObject.SetActive(true);
				present_date_label_.transform.parent.gameObject.SetActive(false);
			}

			// A non-empty user list replaces the theme list. Either way, one frame passes after
			// the visibility change before the matching background texture is checked.
			if(response.userList != null && response.userList.Count > 0)
			{
				users_list_.SetUsers(response.userList);
				users_list_.SetVisible(true);
				subscribe_theme_list_.SetVisible(false);
				yield return 0;
				while(controller_.IsMatchLoadEnd(users_background_) == false)
				{
					yield return 0;
				}
			}
			else
			{
				users_list_.SetVisible(false);
				subscribe_theme_list_.SetVisible(true);
				yield return 0;
				while(controller_.IsMatchLoadEnd(theme_background_) == false)
				{
					yield return 0;
				}
			}

			if(callback != null)
			{
				callback();
			}
			yield return 0;
		}

		public void OpenWebview(Action close_callback)
		{
			string url_path = controller_.britenia_info.url;
			controller_.ShowWebview(url_path, GetPostString(url_path), close_callback);
		}

		/// <summary>
		/// Builds one hidden input per parameter, and the only parameter is "aid" with the BRITENIA
		/// user id. For example, it gives "&lt;input type='hidden' name='aid' value='…'&gt;". The
		/// URL is wrapped in single quotes to fill the form's action attribute.
		/// </summary>
		private string GetPostString(string url_path)
		{
			var param = new NameValueCollection();
			param.Add("aid", controller_.britenia_info.britenia_userId);

			StringBuilder builder = new StringBuilder();
			foreach(string k in param.AllKeys)
			{
				builder.AppendFormat(HtmlInputTagFmt, k, param.Get(k));
				builder.AppendLine();
			}

			string str = string.Format(
				HtmlPageFmt,
				string.Format("'{0}'", url_path),
				builder.ToString()
			);
			Debug.LogFormat("[{0}]\n{1}", url_path, str);
			return str;
		}

		#region Unity
		/// <summary>
		/// Clears the subscribe button's delegate before dropping the references.
		/// </summary>
		void OnDestroy()
		{
			subscribe_obj_.button.DelegateClear();

			controller_ = null;
			subscribe_obj_ = null;
		}
		#endregion
	}
}

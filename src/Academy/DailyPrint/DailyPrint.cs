namespace Academy.DailyPrint
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;
	using API;

	//=====================================
	/// <summary>
	/// デイリープリント管理.
	/// Today's print (the daily challenges): fetches it from the server, reports cleared
	/// challenges, and opens the print screen when a challenge has newly been cleared or when asked.
	/// is_end is false while that is going on.
	/// </summary>
	//=====================================
	public class DailyPrint : MonoBehaviour
	{
		/// <summary>
		/// Challenges that are cleared by a key rather than by their number at the call site.
		/// </summary>
		public enum DailyClearKey
		{
			Daily_Clear_Twitter = 9,
			Daily_Clear_ProphecyInviteFriend = 34,	// a free number between the answer (32) and class room (35) challenges
			Daily_Clear_SpEventStoryOpen = 38,		// the free number before the story read challenge (39)
		}


		[SerializeField]
		private DailyPrintObject print_prefab_ = null;

		private DailyPrintObject print_object_ = null;
		private DailyPrintDataList api_print_data_ = null;
		private int data_api_code_ = 0;
		private int clear_api_code_ = 0;
		private bool is_end_ = true;
		private Action<int> end_delegate_ = null;
		private Action<int> print_close_delegate_ = null;
		private int info_page_ = 0;

		/// <summary>
		/// The last print fetched from the server; null before the first fetch.
		/// </summary>
		public DailyPrintDataList api_print_data
		{
			get { return api_print_data_; }
		}

		/// <summary>
		/// Result code of the last print fetch: 0 on success, -1 without any reply.
		/// </summary>
		public int data_api_code
		{
			get { return data_api_code_; }
		}

		/// <summary>
		/// Result code of the last clear report.
		/// </summary>
		public int clear_api_code
		{
			get { return clear_api_code_; }
		}

		public bool is_end
		{
			get { return is_end_; }
			set { is_end_ = value; }
		}

		/// <summary>
		/// Set once the my room has done its first print check after the title.
		/// </summary>
		public bool is_title { get; set; }

		/// <summary>
		/// Set when the my room is entered from a battle, so that its print check fetches the
		/// print and opens it for newly cleared challenges.
		/// </summary>
		public bool is_battle { get; set; }

		/// <summary>
		/// On entering a screen: fetches the print and opens it when a challenge has been cleared
		/// since it was last shown. in_end gets the fetch's result code when all is done,
		/// in_print_close runs when the print screen closes, and a non-zero in_info_page is shown on
		/// the launcher afterwards.
		/// </summary>
		public void InScene(Action<int> in_end = null, Action<int> in_print_close = null, int in_info_page = 0)
		{
			is_end_ = false;
			end_delegate_ = in_end;
			print_close_delegate_ = in_print_close;
			info_page_ = in_info_page;
			StartCoroutine(InSceneCoroutine());
		}

		private IEnumerator InSceneCoroutine()
		{
			yield return StartCoroutine(RequestPrintData());

			if (data_api_code_ != 0)
			{
				if (data_api_code_ != -1)
				{
					ErrorCodeList.ErrorCodePopup(data_api_code_);
				}
				End(data_api_code_);
				yield break;
			}

			List<DailyPrintData> clear_list = GetClearThemeList();
			if (clear_list.Count == 0)
			{
				End(data_api_code_);
				yield break;
			}

			OpenPrintObject(true);
			print_object_.ClearTheme(api_print_data_.print);
		}

		/// <summary>
		/// Opens the print screen. in_enabled_recovery offers the refresh with amethyst; with
		/// in_request the print is fetched first.
		/// </summary>
		public IEnumerator OpenPrint(bool in_enabled_recovery, bool in_request = true)
		{
			is_end_ = false;
			if (in_request || api_print_data_ == null)
			{
				yield return StartCoroutine(RequestPrintData());
				if (data_api_code_ != 0)
				{
					if (data_api_code_ != -1)
					{
						ErrorCodeList.ErrorCodePopup(data_api_code_);
					}
					End(data_api_code_);
					yield break;
				}
			}

			OpenPrintObject(in_enabled_recovery);
			if (GetClearThemeList().Count > 0)
			{
				print_object_.ClearTheme(api_print_data_.print);
			}
		}

		/// <summary>
		/// Fetches the print without showing anything.
		/// </summary>
		public IEnumerator PrintSetData()
		{
			yield return StartCoroutine(RequestPrintData());
		}

		/// <summary>
		/// Fetches the print again after it has been refreshed.
		/// </summary>
		public IEnumerator ResetPrintAgain()
		{
			yield return StartCoroutine(RequestPrintData());
		}

		/// <summary>
		/// Reports challenge in_challenge_id as cleared. Nothing is sent when today's print does not
		/// hold that challenge or it is cleared already.
		/// </summary>
		public IEnumerator PrintClearApi(int in_challenge_id)
		{
			clear_api_code_ = 0;
			if (api_print_data_ != null && api_print_data_.print != null &&
				(!HasChallengeId(in_challenge_id) || HasAchievedChallengeId(in_challenge_id)))
			{
				yield break;
			}

			DailyPrintClear api = new DailyPrintClear(this);
			DailyPrintClear.PostParam param = new DailyPrintClear.PostParam();
			param.challengeId = in_challenge_id;
			api.SetPostParam(param);
			yield return StartCoroutine(api.RequestToPost());

			clear_api_code_ = GetCode(api.data, api.error_data);
		}

		/// <summary>
		/// The same for a challenge named by an enum value.
		/// </summary>
		public IEnumerator PrintClearApi(Enum in_key)
		{
			return PrintClearApi(Convert.ToInt32(in_key));
		}

		public bool HasChallengeId(int in_challenge_id)
		{
			return api_print_data_ != null && api_print_data_.print != null &&
				api_print_data_.print.Exists(p => p.challengeId == in_challenge_id);
		}

		public bool HasAchievedChallengeId(int in_challenge_id)
		{
			return api_print_data_ != null && api_print_data_.print != null &&
				api_print_data_.print.Exists(p => p.challengeId == in_challenge_id && p.achieved == 1);
		}

		/// <summary>
		/// Every challenge of today's print is cleared.
		/// </summary>
		public bool StampAllCrear()
		{
			return api_print_data_ != null && api_print_data_.print != null &&
				api_print_data_.print.Count > 0 && api_print_data_.print.TrueForAll(p => p.achieved == 1);
		}

		public void DeletePrintObject()
		{
			if (print_object_ != null)
			{
				Destroy(print_object_.gameObject);
				print_object_ = null;
			}
			is_end_ = true;
		}

		/// <summary>
		/// Lets the header's print button open the stamps once today's print has been fetched.
		/// </summary>
		public void SetHeaderStamps()
		{
			GameSystem.header.PrintButtonActive(api_print_data_ != null);
		}

		/// <summary>
		/// Drops the callbacks once the print screen has closed, then shows the launcher page asked
		/// for.
		/// </summary>
		public void PrintEndDelegateClear()
		{
			end_delegate_ = null;
			print_close_delegate_ = null;
			if (info_page_ != 0)
			{
				GameSystem.launcher.ChangeLauncherInformation((Launcher.Launcher.InfomationPage)info_page_);
				info_page_ = 0;
			}
		}

		private IEnumerator RequestPrintData()
		{
			DailyPrintAPI api = new DailyPrintAPI(this);
			api.SetPostParam(new BaseAPIRequest());
			yield return StartCoroutine(api.RequestToPost());

			data_api_code_ = GetCode(api.data, api.error_data);
			if (data_api_code_ == 0)
			{
				api_print_data_ = api.data;
			}
		}

		private static int GetCode(BaseAPIResponse in_data, ErrorData in_error)
		{
			if (in_data != null)
			{
				return in_data.code;
			}
			if (in_error != null)
			{
				return in_error.code;
			}
			return -1;
		}

		// Cleared but not yet rewarded, in print order.
		private List<DailyPrintData> GetClearThemeList()
		{
			if (api_print_data_ == null || api_print_data_.print == null)
			{
				return new List<DailyPrintData>();
			}
			return api_print_data_.print.FindAll(p => p.achieved == 1 && p.getRewardFlag == 0);
		}

		private void OpenPrintObject(bool in_enabled_recovery)
		{
			if (print_object_ == null)
			{
				print_object_ = Instantiate(print_prefab_);
				print_object_.transform.parent = GameSystem.center_anchor;
				print_object_.transform.localScale = Vector3.one;
				print_object_.transform.localPosition = Vector3.zero;
			}
			print_object_.gameObject.SetActive(true);
			print_object_.SetData(this, in_enabled_recovery);

			Action<int> end = end_delegate_;
			Action<int> print_close = print_close_delegate_;
			int code = data_api_code_;
			print_object_.OpenStart((int flag) =>
			{
				if (print_close != null) print_close(flag);
				if (end != null) end(code);
			});
		}

		private void End(int in_code)
		{
			is_end_ = true;
			Action<int> end = end_delegate_;
			PrintEndDelegateClear();
			if (end != null)
			{
				end(in_code);
			}
		}
	}
}

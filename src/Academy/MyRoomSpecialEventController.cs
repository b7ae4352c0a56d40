/*
 * Decides whether the room shows an event-battle button and prepares that button. Initialize picks
 * the first banner in the user's banner list that passes is_BattleBanner and records its event
 * number and the current time, or sets is_nodata when no banner qualifies. Setup, run as a
 * coroutine, loads the JSON settings for that event number and asks them for the arcana info at
 * the recorded time. It then shows either the event button with its loaded banner texture or the
 * non-event button, and fills in the ticket count. is_load stays true from startEvent until one of
 * those branches completes. ChangeScene releases the dialog helpers and any asset bundle, and
 * Final, also run from OnDestroy, drops the cached event data.
 */
using System;
using System.Collections;
using LitJson;
using System.Text;
using Academy;
using Academy.Common;
using Academy.SpecialEvent;
using Academy.UI;
using GameTextBank;
using UnityEngine;

namespace Academy
{
	namespace MyRoom
	{
		public class MyRoomSpecialEventController : Academy.Common.SceneControllerBase
		{
			private enum EventButtonType
			{
				kEventButtonTypeNone,
				kEventButtonTypePrint,
				kEventButtonTypeReward,
				kEventButtonTypeUnique,
			}

			/// <summary>
			/// Two-digit, zero-padded format: event 7 reads setting_data_07.json and event 12 reads
			/// setting_data_12.json.
			/// </summary>
			public const string SettingFileNameFmt = "setting_data_{0:00}.json";
			public const int BattlePrice = 500;
			public const int v116SpPrintEventNumber = 3;
			public const int v120SpPrintEventNumber = 5;
			[SerializeField]
			private MyRoomSpecialEventState state_ = null;
			[SerializeField]
			private SetBinderTexture event_button_tex_ = null;
			[SerializeField]
			private GameObject event_battle_waku_obj_ = null;
			[SerializeField]
			private DecisionButton event_battle_button_ = null;
			[SerializeField]
			private GameObject event_battle_button_obj_ = null;
			[SerializeField]
			private GameObject nonevent_battle_button_obj_ = null;
			[SerializeField]
			private DecisionButton nonevent_battle_button_ = null;
			[SerializeField]
			private GameObject ticket_ = null;
			[SerializeField]
			private UILabel ticket_num_ = null;
			[SerializeField]
			public UILabel jack_text_ = null;
			[SerializeField]
			public UITexture jack_texture_ = null;
			[SerializeField]
			public GameObject jack_blackback_ = null;
			[SerializeField]
			public DecisionButton jack_ok_ = null;
			[SerializeField]
			public UISprite jack_baloon1_ = null;
			[SerializeField]
			public UISprite jack_baloon2_ = null;
			[SerializeField]
			public UISprite jack_baloon3_ = null;
			[SerializeField]
			private Academy.SpecialEvent.SpecialEventSelectables selectables_ = null;
			[SerializeField]
			private Academy.SpecialEvent.SpecialEventYesnotables yesnotables_ = null;
			private AssetBundle asset_bundle_ = null;
			private int event_number_ = 0;
			private DateTime now_date_;
			private SpecialEventSettingData settings_ = null;
			private ArcanaInfo current_arcana_info_ = null;
			private API.BannerInformationData current_banner_info_ = null;
			private int default_main_button_depth_;
			public SpecialEventSelectables selectables { get { return selectables_; } }
			public SpecialEventYesnotables yesnotables { get { return yesnotables_; } }
			public int event_number { get { return (event_number_); } }
			/// <summary>
			/// Every event number except 1 counts as a season event, including the 0 left when no
			/// banner qualified.
			/// </summary>
			public bool is_season_event { get { return (event_number_ != 1); } }
			public SpecialEventSettingData settings { get { return (settings_); } }
			public ArcanaInfo arcana_info { get { return (current_arcana_info_); } }
			public bool active_event_popup { get; private set; }

			bool is_BattleBanner(API.BannerInformationData p)
			{
				// A banner qualifies only with a non-empty url, a nonzero event number parsed from
				// that url, the event-battle type, and an event number other than 1, 3 or 5; for
				// example, a url giving 4 with that type returns true, while one giving 3 returns
				// false.
				bool result = true;
				int eventNo = 0;
				// An empty url leaves eventNo at 0, so the next check fails as well, and
				// GetEventNumber is never called with it.
				if (string.IsNullOrEmpty(p.url))
				{
					result = false;
				}
				else
				{
					eventNo = EventsReplaceList.GetEventNumber(p.url);
				}

				// イベントNoの判定
				if (eventNo == 0) result = false;

				// 遷移先の判定（仕様は対戦 : [2]。）
				if (p.type != (int)API.BannerInformationData.BannerInfoTypes.kBanner_Type_Event_Battle) result = false;

				if (eventNo == 1  || eventNo == v120SpPrintEventNumber)
				{
					result = false;
				}
				else if (eventNo == v116SpPrintEventNumber)
				{
					result = false;
				}
				return result;
			}

			private int _getBattleEventBanner()
			{
				// Returns the index of the first qualifying banner, or -1 when the list is null or
				// no banner passes.
				int result = -1;
				if (GameSystem.user.banner_info != null)
				{
					for (int i = 0; i < GameSystem.user.banner_info.Count; ++i)
					{
						API.BannerInformationData p = GameSystem.user.banner_info[i];
						if (!is_BattleBanner(p)) continue;
						result = i;
						break;
					}
				}

				return (result);
			}

			public IEnumerator startEvent()
			{
				// Marks loading as in progress and clears is_nodata before entering InitState; the
				// coroutine ends on its first step.
				is_load = true;
				is_nodata = false;
				state_.SetState<MyRoomSpecialEventState.InitState>();
				yield break;
			}

			public bool is_load;
			public bool is_nodata;

			public void Hide()
			{
				ticket_.SetActive(false);
			}

			// 初期化
			public override void Initialize()
			{
				base.Initialize();

				// With no qualifying banner, the method returns before any button delegate is set
				// and before the selectables and yes/no helpers are initialized.
				int banner_index = _getBattleEventBanner();
				if (banner_index == -1)
				{
					Debug.Log ("====> イベントバトルが存在しない");
					is_nodata = true;
					return;
				}

				event_number_ = 0;
				current_banner_info_ = GameSystem.user.banner_info [banner_index];
				event_number_ = EventsReplaceList.GetEventNumber (
					current_banner_info_.url);
				Debug.LogFormat ("EventNo.{0}, URL : {1}", event_number_,
					current_banner_info_.url);

				// The time is captured once here, and Setup later uses it to pick the arcana info.
				now_date_ = System.DateTime.Now;

				event_battle_button_.SetDelegate (OnBattleButton);
				nonevent_battle_button_.SetDelegate (OnNonBattleButton);
				selectables_.Initialize ();
				yesnotables_.Initialize ();
			}

			public override void Final()
			{
				base.Final();

				// Clears the cached event data and state reference and hides the battle frame
				// object.
				state_ = null;
				ticket_num_ = null;
				settings_ = null;
				current_arcana_info_ = null;
				current_banner_info_ = null;

				event_battle_waku_obj_.SetActive(false);
			}

			// インスタンスの破棄時
			public override void ChangeScene()
			{
				base.ChangeScene();
				event_battle_button_.DelegateClear ();
				selectables_.Release ();
				yesnotables_.Release ();

				// アセットバンドルの終了
				if (asset_bundle_ != null) {
					// Unload(true) also unloads the assets already loaded from the bundle.
					asset_bundle_.Unload (true);
				}
				event_battle_button_ = null;
				selectables_ = null;
				yesnotables_ = null;
				asset_bundle_ = null;

				AllDespown ();
			}

			public IEnumerator Setup()
			{
				event_battle_waku_obj_.SetActive(true);

				if (is_nodata == false)
				{
					// LoadEventData assigns settings_ on both of its paths, so GetArcanaInfo can
					// be called right after it.
					yield return StartCoroutine(LoadEventData());
					current_arcana_info_ = settings_.GetArcanaInfo(now_date_);

					// A null result from GetArcanaInfo selects the non-event button.
					bool enabled_battle = (current_arcana_info_ != null);

					if (enabled_battle == true)
					{
						nonevent_battle_button_obj_.SetActive(false);
						event_battle_button_obj_.SetActive(true);
						// is_load is cleared only inside the texture callback, after Apply is
						// called on the loaded texture.
						yield return StartCoroutine(event_button_tex_.LoadTexture(arcana_info.banner, p => { p.Apply(); is_load = false; }));
					}
					else
					{
						event_battle_button_obj_.SetActive(false);
						nonevent_battle_button_obj_.SetActive(true);
						is_load = false;
					}
				}
				else
				{
					event_battle_button_obj_.SetActive(false);
					nonevent_battle_button_obj_.SetActive(true);
					is_load = false;
				}
				{
					string title_text = GetEventTextBack("EVENT_BATTLE_TICKET_NUM");
					// GetEventTextBack returns the table text or an empty string, and the ticket
					// count is formatted in only when that text differs from the tag name; an
					// empty text is formatted too and gives an empty label.
					if (title_text != "EVENT_BATTLE_TICKET_NUM")
					{
						int ticket_num = GameSystem.user.item_data.event_battle_ticket;
						title_text = string.Format(title_text, ticket_num);
					}
					ticket_num_.text = title_text;
					ticket_.SetActive(true);
				}
			}

			IEnumerator LoadEventData()
			{
				string setting_filename = string.Format(SettingFileNameFmt, event_number_);

				// 設定ファイル
				yield return StartCoroutine(GameSystem.binder.LoadFile(this, setting_filename));
				// A missing file logs an error and returns with default settings, without calling
				// RemoveFile.
				if (GameSystem.binder.load_files.ContainsKey(setting_filename) == false)
				{
					settings_ = new SpecialEventSettingData();
					Debug.LogError("setting file is not found.");
					yield break;
				}
				string json = System.Text.Encoding.UTF8.GetString(GameSystem.binder.load_files[setting_filename]);
				UnityEngine.Debug.Log(json);
				settings_ = JsonMapper.ToObject<SpecialEventSettingData>(json);
				if (settings_.buttonInfo == null)
				{
					Debug.LogWarning("buttonInfo param is null.");
					// null なら空にしておく
					settings_.buttonInfo = new SettingButton();
				}
				// The loaded bytes are removed from the binder's cache once they are parsed.
				GameSystem.binder.RemoveFile(setting_filename);
			}

			public void SetPopup(string text)
			{
				GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 1000, 0.7f, 5);
				// active_event_popup stays true until the popup's close callback runs
				// OnClosePopup.
				GameSystem.popup_manager.SetPopup(0, new Vector2(600, 350), true, false, text
					, null, null, null, true, 400, OnClosePopup);
				active_event_popup = true;
			}

			public void SetApiErrorPopup(int code)
			{
				// Uses the same close callback as SetPopup, so active_event_popup is cleared the
				// same way.
				API.ErrorCodeList.ErrorCodePopup((int)code, 400, null
					, OnClosePopup);
				active_event_popup = true;
			}

			public string GetEventTextBack(string tag)
			{
				string returnText = string.Empty;
				returnText = GameTextList.GetTable ("Event",tag).text;
				if (string.IsNullOrEmpty (returnText)) {
					UnityEngine.Debug.LogWarning ("GameTextList is not exist tag : "+tag);
					returnText = string.Empty;
				}
				return returnText;
			}
				
			void OnClosePopup(int flag)
			{
				// Closing calls BackOn again with different arguments, not BackOff.
				GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 201, 0.7f, 0);
				active_event_popup = false;
			}

			private void OnBattleButton(int flag)
			{
				// Requires AppGameData.temporary.arcana_battle_container to be non-null; sets its
				// return point to 1, moves the button controller to its next layer and hands off
				// to the event-battle state.
				AppGameData.temporary.arcana_battle_container.battle_environment.return_point = 1; 
				GameSystem.button_controller.NextLayer();
				state_.SetState<MyRoomSpecialEventState.MyRoomProcessEventBattleState>();
			}

			private void OnNonBattleButton(int flag)
			{
				string returnText = GetEventTextBack ("EVENT_OUTSIDE_ARCANA_TIME");
				SetPopup (returnText);
			}
				
			public override void OnDestroy()
			{
				// Final runs before the base teardown.
				Final();
				base.OnDestroy();
			}
		}
	}
}

/*
 * Runs the special event screen. Initialize works out the event number from the selected banner's
 * URL, then wires the header, the buttons, the save data and the shared sub-objects, and creates
 * the single per-event object that the number calls for. The Setup coroutine must come after it:
 * it loads the settings JSON, then the Lua engine and the title and background textures, then
 * starts the button effect, battle banner, teacher and per-event setups in parallel and waits for
 * all of them. Most button callbacks just switch SpecialEventState to a new state, and vote and
 * contest data are read through state_.owner. ChangeScene releases delegates, the webview and the
 * effect bundle; Final, which OnDestroy also calls, saves the event data and drops references.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Academy.Arcana;

namespace Academy
{
	namespace SpecialEvent
	{
		public class SpecialEventController : Academy.Common.SceneControllerBase
		{
			/// <summary>
			/// Name of each event's settings file, filled in by LoadEventData; {0:00} pads to two
			/// digits, so event 7 loads "setting_data_07.json" and event 0 loads
			/// "setting_data_00.json".
			/// </summary>
			public const string SettingFileNameFmt = "setting_data_{0:00}.json" ;
			/// <summary>
			/// Banner texture Setup shows on the battle button when no arcana is scheduled for the
			/// current time, except for event 5, which hides the banner instead.
			/// </summary>
			public const string NoneBannerFileName = "Events_banner_none.png" ;
            public const int ConsumeNumberMetalTicket = 1;		// メタルを呼ぶごーるベクターのチケットの消費数

			/// <summary>
			/// Event numbers as returned by EventsReplaceList.GetEventNumber; 0 means no number was
			/// found, and 1 is the only value is_season_event treats as non-season.
			/// </summary>
			public const int NewStudentEventNumber = 1;
			public const int TanporagoraEventNumber = 2;
			public const int v116SpPrintEventNumber = 3;
			private const int QueenContestEventNumber = 4;
			public const int v120SpPrintEventNumber = 5;
			private const int KnightContestEventNumber = 6;
			private const int v135InvitationCampaign = 7;
			private const int v210DragonQuestPart2 = 8;
			public const int HappyNewYear2017 = 9;
			public const int ArcanaCostumeEventNumber = 10;
			private const int v230InvitationNumber = 11;
			public const int MascotContestEventNumber = 12;
			public const int LonelinessEventNumber = 13;
			private const int v240DragonQuestNumber = 14;
			private const int v240InvitationNumber = 15;
			public const int GuardianContestEventNumber = 16;
			public const int ExamineSortieArcanaNumber = 17;
			private const int v306InvitationNumber = 18;
			public const int TotalizationDamageNumber = 19;

			/// <summary>
			/// Event numbers that the states compare by name.
			/// </summary>
			public enum EventType
			{
				kCosplay	= ArcanaCostumeEventNumber,
				kContest	= MascotContestEventNumber,
				kLoneliness	= LonelinessEventNumber,
				kExamine	= ExamineSortieArcanaNumber,
				kTotaling	= TotalizationDamageNumber,
			}

			/// <summary>
			/// arcanaId values that the vs_metal_* properties compare against; a match makes Setup
			/// build the battle list and OnBattleButton open it instead of starting a normal
			/// battle.
			/// </summary>
			private const int MetalTanporaID = 50;

			private const int MetalSlimeID = 151;

			/// <summary>
			/// Selects which of the three main-area buttons ActiveMainButton shows; None hides all
			/// three.
			/// </summary>
			private enum EventButtonType
			{
				kEventButtonTypeNone = 0,
				kEventButtonTypePrint,
				kEventButtonTypeReward,
				kEventButtonTypeUnique,
			};

			public const string NONE_ITEM = "----";

			/// <summary>
			/// State machine the button callbacks drive through SetState; its owner also holds the
			/// vote, contest and fund data that several properties below forward to.
			/// </summary>
			[SerializeField] private SpecialEventState state_ = null;
			[SerializeField] private SpecialEventTextureManager manager_ = null;
			[SerializeField] private UIPanel main_button_panel_ = null;
			[SerializeField] private SpecialEventMainButton main_button_ = null;
			[SerializeField] private UIPanel title_panel_ = null;
			[SerializeField] private Academy.Common.SetBinderTexture title_tex_ = null;
			[SerializeField] private Academy.Common.SetBinderTexture background_tex_ = null;
			[SerializeField] private Academy.Common.SetBinderTexture event_button_tex_ = null;
			[SerializeField] private Academy.UI.DecisionButton event_story_button_ = null;
			[SerializeField] private Academy.UI.DecisionButton event_rule_button_ = null;
			[SerializeField] private Academy.UI.DecisionButton event_battle_button_ = null;
			[SerializeField] private Academy.UI.DecisionButton get_reward_button_ = null;
			[SerializeField] private Academy.UI.DecisionButton special_print_button_ = null;
			[SerializeField] private UILabel ticket_num_ = null;
			[SerializeField] private UILabel rest_recovary_01_ = null;
			[SerializeField] private UILabel rest_recovary_02_ = null;
			[SerializeField] private UILabel rest_recovary_value_ = null;
			[SerializeField] private SpecialEventRuleObject special_rule_obj_ = null;
			[SerializeField] private SpecialEventBalloonObject balloon_obj_ = null;
			[SerializeField] private SpecialEventTeachers teachers_ = null;
			[SerializeField] private SpecialEventSelectables selectables_ = null;
			[SerializeField] private SpecialEventYesnotables yesnotables_ = null;
			[SerializeField] private SpecialEventBattleList battle_list_ = null;
			[SerializeField] private SpecialEventLuaEngine lua_engine_ = null;
			[SerializeField] private Transform button_effect_root_ = null;	// イベントボタンのエフェクトツリールート

			[SerializeField] private UISprite decorate_sprite_ = null;
			[SerializeField] private Academy.Common.SetBinderTexture dq_decolate_tex_ = null;

			// ツイート
			[SerializeField] private UIPanel tweet_panel_ = null;
			[SerializeField] private SNSButton tweet_button_ = null;
            
			/// <summary>
			/// Each prefab here is paired with an instance field that CreateLimitationObject fills
			/// only for the matching event number, so for any other event the instance and its
			/// public property stay null.
			/// </summary>
			[SerializeField] private SpecialEventContestObject prefab_contest_obj_ = null;
			private SpecialEventContestObject contest_obj_ = null;
			
			[SerializeField] private SpecialEventInvitationObject prefab_invitation_obj_ = null;
			private SpecialEventInvitationObject invitation_obj_ = null;

			[SerializeField] private SpecialEventSubscribeObject prefab_subscribe_obj_ = null;
			private SpecialEventSubscribeObject subscribe_obj_ = null;

			[SerializeField] private SpecialEventCosplayObject prefab_cosplay_obj_ = null;
			private SpecialEventCosplayObject cosplay_obj_ = null;

            [SerializeField] private SpecialEventLoneliness prefab_loneliness_obj_ = null;
            private SpecialEventLoneliness loneliness_obj_ = null;

            [SerializeField] private SpecialEventExamineSortie prefab_examine_obj_ = null;
            private SpecialEventExamineSortie examine_obj_ = null;

            [SerializeField] private SpecialEventTotaling prefab_totaling_obj_ = null;
            private SpecialEventTotaling totaling_obj_ = null;

            /// <summary>
            /// Non-null exactly while a webview created by CreateWebview is open; DeleteWebview
            /// sets it back to null.
            /// </summary>
            private WebViewController web_view_obj_ = null;

			/// <summary>
			/// Fade parameter captured when a popup opens; null means this controller turned the
			/// black back on itself, so OnClosePopup must turn it off again.
			/// </summary>
			private Academy.UI.FadeController.BackFadeParam fade_param_ = null;
			/// <summary>
			/// Instantiated button effect; once set, LoadEffectAssetBundle returns at once instead
			/// of loading the bundle again.
			/// </summary>
			private GameObject button_effect_ = null;

			private GameObject ticket_game_object_ = null;		// メタルのチケット枚数オブジェクト

			private UISprite get_reward_sprite_ = null;
			private UISprite special_print_sprite_ = null;

			private AssetBundle asset_bundle_ = null;			// エフェクト用バンドル

			private int event_number_ = 0;						// イベント番号
			private DateTime now_date_;							// 現在日時
			[SerializeField] private SpecialEventExternalData save_data_ = null;		// セーブデータ
			[SerializeField] private SpecialEventSettingData settings_ = null;			// 設定データ

			/// <summary>
			/// Null when the settings have no arcana for now_date_, which disables the battle
			/// button; the vs_metal_* properties dereference it, so Setup and OnBattleButton check
			/// it for null first.
			/// </summary>
			private EventArcanaInfo current_arcana_info_ = null;	// 設定されているアルカナ情報
			private API.BannerInformationData current_banner_info_ = null;

			/// <summary>
			/// Depth of the main button panel as the scene authored it, captured in Initialize so
			/// SetupSpPrint can restore it.
			/// </summary>
			private int default_main_button_depth_;

			public int event_number { get { return event_number_; } }

			/// <summary>
			/// True for every event number except 1, including 0 when Initialize found no number.
			/// </summary>
			public bool is_season_event { get { return (event_number_ != 1); } }
			/// <summary>
			/// Queen, knight and guardian contests; MascotContestEventNumber is not in this list,
			/// so OnMainButton does not start vote selection for it.
			/// </summary>
			public bool is_contest_event
			{
				get
				{
					switch ( event_number_ )
					{
					case SpecialEventController.QueenContestEventNumber:
					case SpecialEventController.KnightContestEventNumber:
					case SpecialEventController.GuardianContestEventNumber:
						return true ;
					}
					return false ;
				}
			}
			/// <summary>
			/// Same numbers for which InitializeUniqueObject creates subscribe_obj_, so Setup can
			/// call that object whenever this is true.
			/// </summary>
			public bool is_dq_event
			{
				get
				{
					switch( event_number_ )
					{
					case SpecialEventController.v210DragonQuestPart2:
					case SpecialEventController.v240DragonQuestNumber:
						return true;
					}
					return false;
				}
			}
			/// <summary>
			/// Same four numbers for which InitializeUniqueObject creates invitation_obj_, so Setup
			/// can use that object whenever this is true.
			/// </summary>
			public bool is_invitation_event
			{
				get
				{
					switch( event_number_ )
					{
					case SpecialEventController.v135InvitationCampaign:
					case SpecialEventController.v230InvitationNumber:
					case SpecialEventController.v240InvitationNumber:
					case SpecialEventController.v306InvitationNumber:
						return true;
					}
					return false;
				}
			}

			/// <summary>
			/// Set by SetPopup and SetApiErrorPopup, and cleared by OnClosePopup when the popup
			/// closes.
			/// </summary>
			public bool active_event_popup { get; private set; }
			public bool active_webview { get { return ( web_view_obj_ != null ) ; } }

			// イベントバトル用
			public bool vs_metal_tanpora { get { return current_arcana_info_.arcanaId == MetalTanporaID; } }
			/// <summary>
			/// Read these only after a null check on current_arcana_info_, because they dereference
			/// it.
			/// </summary>
			public bool vs_metal_slime { get { return current_arcana_info_.arcanaId == MetalSlimeID; } }
			public bool vs_metal_enemy { get { return ( vs_metal_tanpora || vs_metal_slime ); } }

			public SpecialEventTextureManager manager { get { return manager_ ; } }
			public UIPanel main_button_panel { get { return main_button_panel_; } }
			public SpecialEventBalloonObject balloon_obj { get { return balloon_obj_; } }
			public SpecialEventTeachers teachers { get { return teachers_; } }
			public SpecialEventSelectables selectables { get { return selectables_; } }
			public SpecialEventYesnotables yesnotables { get { return yesnotables_; } }
			public SpecialEventBattleList battle_list { get { return battle_list_; } }
			public SpecialEventMainButton main_button { get { return main_button_; } }
			public GameObject button_effect { get { return button_effect_; } }

			public SpecialEventContestObject contest_obj { get { return contest_obj_; } }
			public SpecialEventInvitationObject invitation_obj { get { return invitation_obj_; } }
			public SpecialEventSubscribeObject subscribe_obj { get { return subscribe_obj_; } }
			public SpecialEventCosplayObject cosplay_obj { get { return cosplay_obj_; } }
			public SpecialEventLoneliness loneliness_obj { get { return loneliness_obj_; } }
			public SpecialEventExamineSortie examine_obj { get { return examine_obj_; } }
			public SpecialEventTotaling totaling_obj { get { return totaling_obj_; } }
			public SpecialEventExternalData savedata { get { return save_data_; } }
			public SpecialEventSettingData settings { get { return settings_; } }
			public ArcanaInfo arcana_info { get { return current_arcana_info_; } }
			/// <summary>
			/// Both URLs come from current_banner_info_, which stays null if no banner passed the
			/// filter in Initialize.
			/// </summary>
			public string rule_url { get { return current_banner_info_.url; } }
			public string banner_url { get { return current_banner_info_.small; } }

			/// <summary>
			/// These forward to state_.owner, so they work only while state_ is set; Final sets it
			/// to null.
			/// </summary>
			public bool is_active_main_button { get { return state_.owner.is_active_main_button_; } }
			public API.EventVoteRewards current_total_reward { get { return state_.owner.current_total_reward_data_; } }
			public List<Academy.Arcana.ArcanaData> vote_list { get { return state_.owner.vote_list_; } }
			public int vote_total_num
			{
				get { return state_.owner.vote_total_num_; }
				set { state_.owner.vote_total_num_ = value; }
			}
			/// <summary>
			/// Picks a ticket counter by event: mascot and guardian have their own, and every other
			/// number, knight included, reads and writes the queen counter.
			/// </summary>
			public int contest_ticket
			{
				get
				{
					if (event_number_ == SpecialEventController.MascotContestEventNumber )
					{
						return GameSystem.user.item_data.event_mascot_contest_ticket;
					}
					else if( event_number_ == GuardianContestEventNumber )
					{
						return GameSystem.user.item_data.event_guardian_contest_ticket;
					}
					else
					{
						return GameSystem.user.item_data.event_queen_contest_ticket;
					}
				}
				set
				{
					if (event_number_ == SpecialEventController.MascotContestEventNumber )
					{
						GameSystem.user.item_data.event_mascot_contest_ticket = value;
					}
					else if( event_number_ == SpecialEventController.GuardianContestEventNumber )
					{
						GameSystem.user.item_data.event_guardian_contest_ticket = value;
					}
					else
					{
						GameSystem.user.item_data.event_queen_contest_ticket = value;
					}
				}
			}
			public UInt32 solicitation_total_count { get { return state_.owner.solicitation_total_count_; } }
			public UInt32 today_fund_raiging_num { get { return state_.owner.today_fund_raiging_num_; } }

			public API.EventBRITENIAInfoAPI.ResponseParam britenia_info { get { return state_.owner.britenia_info_; } }
			public bool active_unique_button { get { return main_button_.active_button; } }

			// 初期動作
			public override void Initialize()
			{
				base.Initialize();

				event_number_ = 0;
				// Banners whose small image path starts with "?" are dropped, and the stored
				// banner index points into this filtered list, not the full one; Substring(0, 1)
				// needs each small path to be non-empty.
				var banners = GameSystem.user.banner_info;
				var filtered = banners.FindAll(p => p.small.Substring(0, 1) != "?");
				if (filtered.Count > 0)
				{
					current_banner_info_ = filtered[AppGameData.temporary.current_event_banner_index_];
					if (!string.IsNullOrEmpty(current_banner_info_.url))
					{
						// With no banner or an empty URL the number stays 0; the rest of
						// Initialize still runs, and LoadEventData then asks for
						// "setting_data_00.json".
						event_number_ = EventsReplaceList.GetEventNumber(current_banner_info_.url);
						Debug.LogFormat("EventNo.{0}, URL : {1}", event_number_, current_banner_info_.url);
					}
				}
				if (event_number_ == 0)
				{
					Debug.LogError("not found event number!");
				}

				// Captured once, so the arcana Setup picks from the settings does not change while
				// the scene stays open.
				now_date_ = DateTime.Now;

				CRI.AtomAudioPlayer.PlayBGM("BGM_SPECIAL_EVENT", true);

				// The back button goes to OnHeaderBackButton, which also resets the header button
				// after its animation.
				GameSystem.header.SetBackButton(OnHeaderBackButton);
				GameSystem.header.PageTitleDelete();
				GameSystem.launcher.time_line.ResetAll();
				if (is_season_event == true)
				{
					GameSystem.launcher.ChangeLauncherInformation(Academy.Launcher.Launcher.InfomationPage.SeasonEvents);
				}
				else
				{
					GameSystem.launcher.ChangeLauncherInformation(Academy.Launcher.Launcher.InfomationPage.SeasonEvents);
				}
				GameSystem.fade_controller.BackOff(UI.FadeController.BackType.kBlack);

				// These delegates are cleared again in ChangeScene before the button fields are
				// set to null.
				event_story_button_.SetDelegate(OnStoryButton);
				event_rule_button_.SetDelegate(OnRuleButton);
				event_battle_button_.SetDelegate(OnBattleButton);
				get_reward_button_.SetDelegate(OnGetRewardButton);
				special_print_button_.SetDelegate(OnSpPrintButton);
				
				PoolCreate(GetType().ToString(), gameObject, false);
				// Read before any per-event code changes the depth.
				default_main_button_depth_ = main_button_panel.depth;
				// Cached so ActiveMainButtonSprite can swap sprite names without looking up the
				// components each time.
				get_reward_sprite_ = get_reward_button_.GetComponent<UISprite>();
				special_print_sprite_ = special_print_button_.GetComponent<UISprite>();

				// The label's parent holds the whole ticket display, which Setup shows or hides as
				// one unit.
				ticket_game_object_ = ticket_num_.transform.parent.gameObject;
				
				// Save data is scoped to this event number before any sub-object initialises, and
				// Final saves it.
				save_data_ = SpecialEventExternalData.Instance;
				save_data_.SetupCurrentEventData(event_number_);

				manager_.Initialize();
				teachers_.Initialize();
				// The rule object gets this controller and the balloon gets the teachers, so
				// teachers_ is initialised first.
				special_rule_obj_.Initialize(this);
				balloon_obj_.Initialize(teachers_);
				selectables_.Initialize();
				yesnotables_.Initialize();

				InitializeUniqueObject();
				
				// Only the event number is known here; the engine gets the loaded settings later,
				// in Setup.
				lua_engine_.Initialize(event_number_);

				tweet_button_.cs_log_param = (int)API.CommonApiLogTypeEnum.kEventTweetButton;
			}

			/// <summary>
			/// Creates the extra object for the current event and applies its layout tweaks; events
			/// without a case, and HappyNewYear2017, which only moves the effect root, get no
			/// object.
			/// </summary>
			public void InitializeUniqueObject()
			{
				switch (event_number_)
				{
					case v135InvitationCampaign:
					case v230InvitationNumber:
					case v240InvitationNumber:
					case v306InvitationNumber:
					{
						// Each donation button carries its amount in return_flag (100, 1000,
						// 10000, or -1 for cancel), and OnDonationItemButton switches on exactly
						// these values, so changing one side means changing the other.
						CreateLimitationObject( prefab_invitation_obj_ ,ref invitation_obj_);
						
						invitation_obj_.print_open_button_.SetDelegate(OnNewPersonsPrintButton);
						invitation_obj_.donation_open_button_.SetDelegate(OnDonationButton);
						invitation_obj_.donation_item01_button_.return_flag = 100;
						invitation_obj_.donation_item01_button_.SetDelegate(OnDonationItemButton);
						invitation_obj_.donation_item02_button_.return_flag = 1000;
						invitation_obj_.donation_item02_button_.SetDelegate(OnDonationItemButton);
						invitation_obj_.donation_item03_button_.return_flag = 10000;
						invitation_obj_.donation_item03_button_.SetDelegate(OnDonationItemButton);
						invitation_obj_.donation_cancel_button_.return_flag = -1;
						invitation_obj_.donation_cancel_button_.SetDelegate(OnDonationItemButton);
						// The special reward button starts hidden; the effect root is moved onto
						// it so the button effect from LoadEffectAssetBundle appears over that
						// button.
						invitation_obj_.donation_sp_reward_button_.gameObject.SetActive( false );
						invitation_obj_.donation_sp_reward_button_.SetDelegate( OnDonationSpRewardButton );

						button_effect_root_.position = invitation_obj_.donation_sp_reward_button_.transform.position;
					}
					break;

					case v210DragonQuestPart2:
					case v240DragonQuestNumber:
					{
						CreateLimitationObject( prefab_subscribe_obj_ , ref subscribe_obj_);
					}
					break;

					case HappyNewYear2017:
					{
						button_effect_root_.transform.localPosition = new Vector3( 10.0f , -20.0f , 0.0f );
					}
					break;

					case ArcanaCostumeEventNumber:
					{
						CreateLimitationObject( prefab_cosplay_obj_ , ref cosplay_obj_);

						// Moves the reward button group, which Setup shows through
						// ActiveMainButton(Reward) for this event.
						get_reward_button_.transform.parent.localPosition = new Vector3(-100.0f, 130.0f, 0.0f);
					}
					break;

					case QueenContestEventNumber:
					case KnightContestEventNumber:
					case MascotContestEventNumber:
					case GuardianContestEventNumber:
					{
						CreateLimitationObject( prefab_contest_obj_ , ref contest_obj_ );
					}
					break;
					case LonelinessEventNumber:
					{
						CreateLimitationObject( prefab_loneliness_obj_, ref loneliness_obj_ );
						loneliness_obj_.Init( this );
						// One below the teachers' main panel, e.g. a teacher depth of 20 puts the
						// title at 19.
						title_panel_.depth = (teachers_.main_panel_depth - 1);	// 合流エフェクトの後ろ
					}
					break;
					case ExamineSortieArcanaNumber:
					{
						CreateLimitationObject( prefab_examine_obj_, ref examine_obj_ );
						examine_obj_.Init( this );
					}
					break;

					case TotalizationDamageNumber:
					{
						CreateLimitationObject( prefab_totaling_obj_, ref totaling_obj_ );
						totaling_obj_.Init( this );
					}
					break;
				}
			}

			/// <summary>
			/// Saves the event data, clears the Lua engine and drops references; OnDestroy calls
			/// it.
			/// </summary>
			public override void Final()
			{
				base.Final();

				manager_.Final();
				// Save runs only while save_data_ is set; later in this method it is set to null.
				if( save_data_ != null )
				{
					save_data_.Save();
				}
				lua_engine_.Clear();
				lua_engine_ = null;

				state_= null;
				manager_ = null;
				main_button_panel_ = null;
				ticket_num_ = null;
				button_effect_root_ = null;
				ticket_game_object_ = null;

				get_reward_sprite_ = null;
				special_print_sprite_ = null;

				save_data_ = null;
				settings_ = null;
				current_arcana_info_ = null;
				current_banner_info_ = null;
			}

			/// <summary>
			/// Tears down the UI before the scene changes: the webview closes, delegates are
			/// cleared, the sub-objects are released, then the effect is destroyed and its bundle
			/// unloaded.
			/// </summary>
			public override void ChangeScene()
			{
				base.ChangeScene();

				lua_engine_.ChangeScene();

				DeleteWebview();
				main_button_.Clear();

				event_story_button_.DelegateClear();
				event_rule_button_.DelegateClear();
				event_battle_button_.DelegateClear();
				get_reward_button_.DelegateClear();
				special_print_button_.DelegateClear();
				special_rule_obj_.Release();
				balloon_obj_.Release();
				teachers_.Release();
				selectables_.Release();
				yesnotables_.Release();
				
				if( button_effect_ != null )
				{
					// The effect instance is destroyed before the bundle is unloaded with true,
					// which also unloads the assets loaded from it.
					Destroy( button_effect_ );
				}

				if( asset_bundle_ != null )
				{
					asset_bundle_.Unload( true );
				}

				//Final() で破棄しちゃうと、古いシーンの終わりでEvent系が消えないので nullだけ入れておく
				main_button_ = null;
				event_story_button_ = null;
				event_rule_button_ = null;
				event_battle_button_ = null;
				get_reward_button_ = null;
				special_print_button_ = null;
				special_rule_obj_ = null;
				balloon_obj_ = null;
				teachers_ = null;
				selectables_ = null;
				yesnotables_ = null;
				button_effect_ = null;
				asset_bundle_ = null;
				
				AllDespown();
			}
			
			// コルーチン設定
			public IEnumerator Setup()
			{
				// LoadEventData must finish first, because the Lua setup, LoadAtlas and everything
				// below read settings_.
				yield return StartCoroutine( LoadEventData() );
				yield return StartCoroutine( lua_engine_.Setup( settings_ ) );

				yield return StartCoroutine( LoadAtlas() );

				// Coroutines started from here on run in parallel and are only awaited at the end,
				// so the total wait is the longest of them, not their sum.
				var col_list = new List<Coroutine>();

				// Special print events choose between the print and reward buttons in
				// SetupSpPrint; other events hide the recovery counter and show the unique main
				// button only when the settings name a button function.
				if( settings_.spPrintFlag == true )
				{
					SetupSpPrint();
				}
				else
				{
					rest_recovary_value_.transform.parent.gameObject.SetActive(false);

					if( settings_.buttonInfo.function != string.Empty )
					{
						ActiveMainButton( EventButtonType.kEventButtonTypeUnique );
						main_button_.SetDelegate( OnMainButton );
						col_list.Add( StartCoroutine( main_button_.Setup( this ) ) );
					}
					else
					{
						ActiveMainButton( EventButtonType.kEventButtonTypeNone );
						main_button_.SetDelegate( null );
					}
				}

				col_list.Add( StartCoroutine( LoadEffectAssetBundle() ) );

				decorate_sprite_.gameObject.SetActive(settings_.festivalFlag);
				event_story_button_.gameObject.SetActive( !settings_.sealedStory );

				// Null when no arcana is scheduled for the time taken in Initialize, which turns
				// the battle button off below.
				current_arcana_info_ = settings_.GetEventArcanaInfo( now_date_ );
				bool enabled_battle = (current_arcana_info_ != null);
				ticket_game_object_.SetActive( enabled_battle );
				if ( enabled_battle == true )
				{
					// The arcanaId becomes the flag that OnBattleButton receives as battle_id.
					event_battle_button_.return_flag = current_arcana_info_.arcanaId;
					if (event_number_ != SpecialEventController.HappyNewYear2017)
					{
						var ticket_format = "EVENT_METAL_TICKET_NUM";
						// If the text lookup returns the tag unchanged, the tag itself is shown;
						// otherwise the text is a format whose {0} becomes the metal ticket count,
						// e.g. 3 tickets.
						string title_text = GetEventTextBack(ticket_format);
						if (title_text != ticket_format)
						{
							int ticket_num = GameSystem.user.item_data.event_metal_ticket;
							title_text = string.Format(title_text, ticket_num);
						}
						ticket_num_.text = title_text;
						ticket_num_.MakePixelPerfect();
					}
					else
					{
						ticket_num_.transform.parent.gameObject.SetActive(false);
					}
					event_battle_button_.collider.enabled = true;
					GameSystem.button_controller.AddButtonList( event_battle_button_ );
					col_list.Add( StartCoroutine(
					event_button_tex_.LoadTexture(
						current_arcana_info_.banner ,
						( Academy.Common.SetBinderTexture p ) => {
							p.Apply() ;
						} ) ) );
				}
				else
				{
					// Without an arcana, event 5 hides the whole banner; every other event shows
					// the none banner, with its collider off and the button removed from the
					// button controller.
					if( event_number_ != SpecialEventController.v120SpPrintEventNumber )
					{
						event_battle_button_.return_flag = 0 ;
						event_battle_button_.collider.enabled = false;
						GameSystem.button_controller.RemoveButtonList( event_battle_button_ );
						col_list.Add( StartCoroutine(
						event_button_tex_.LoadTexture(
							NoneBannerFileName ,
							( Academy.Common.SetBinderTexture p ) => {
								p.Apply() ;
							} ) ) );
					}
					else
					{
						event_battle_button_.return_flag = 0 ;
						event_button_tex_.transform.parent.gameObject.SetActive( false );
					}
				}
				manager_.Setup();
				col_list.Add( StartCoroutine( teachers_.Setup( settings_.leftChara ,  settings_.rightChara ) ) );

                // The banner and ticket go to fixed default positions unless a decoration texture
                // is loaded, either the arcana's own decoration or, for event 7, the fixed logo
                // file.
                var adjust_banner_pos = true;
                if (current_arcana_info_ != null && enabled_battle)
                {
                    if (!string.IsNullOrEmpty(current_arcana_info_.decoration))
                    {
                        col_list.Add(StartCoroutine(
                        dq_decolate_tex_.LoadTexture(
                            current_arcana_info_.decoration,
                            (Academy.Common.SetBinderTexture p) =>
                            {
                                p.Apply();
                            })));
                        adjust_banner_pos = false;
                    }
                    else if (event_number_ == v135InvitationCampaign)
                    {
                        col_list.Add(StartCoroutine(
                        dq_decolate_tex_.LoadTexture(
                            "Events_banner_dqlogo.png",
                            (Academy.Common.SetBinderTexture p) =>
                            {
                                p.Apply();
                            })));
                        adjust_banner_pos = false;
                    }
                }
                
                if( adjust_banner_pos == true )
				{
					event_battle_button_.transform.parent.localPosition = new Vector3( 0.0f , -260.0f , 0.0f );
					ticket_num_.transform.parent.localPosition = new Vector3(-110.0f, -333.0f, 0.0f);
				}
				// Settings offsets are added on top of whatever position was chosen above, e.g. a
				// default y of -260 with position_y 20 gives -240 for the banner and -313 for the
				// ticket.
				if( settings_.bannerAdjust != null )
				{
					var pos = event_battle_button_.transform.parent.localPosition;
					pos.x += settings_.bannerAdjust.position_x;
					pos.y += settings_.bannerAdjust.position_y;
					event_battle_button_.transform.parent.localPosition = pos;

					pos = ticket_num_.transform.parent.localPosition;
					pos.x += settings_.bannerAdjust.position_x;
					pos.y += settings_.bannerAdjust.position_y;
					ticket_num_.transform.parent.localPosition = pos;
				}

				// The null check comes first because vs_metal_enemy dereferences
				// current_arcana_info_.
				if( current_arcana_info_ != null && vs_metal_enemy == true )
				{
					col_list.Add( StartCoroutine( SetupBattleList( vs_metal_slime ) ) );
				}
				else
				{
					battle_list_.gameObject.SetActive( false );
				}

				// At most one per-event setup runs; the costume event also switches the main area
				// to the reward button, overriding the choice made earlier.
				if( is_invitation_event == true )
				{
					col_list.Add( StartCoroutine( invitation_obj_.Setup( null , this ) ) );
				}
				else if( is_dq_event == true )
				{
					col_list.Add( StartCoroutine( subscribe_obj_.Setup( null , this ) ) );
				}
				else if( event_number_ == ArcanaCostumeEventNumber )
				{
					ActiveMainButton( EventButtonType.kEventButtonTypeReward );

					col_list.Add( StartCoroutine( cosplay_obj_.Setup( null , this ) ) );
				}
				else if ( event_number_ == LonelinessEventNumber )
				{
					col_list.Add( StartCoroutine( loneliness_obj_.Setup( this ) ) );
				}
				else if ( event_number_ == ExamineSortieArcanaNumber )
				{
					col_list.Add( StartCoroutine( examine_obj_.Setup( this ) ) );
				}
				else if ( event_number_ == TotalizationDamageNumber )
				{
					col_list.Add( StartCoroutine( totaling_obj_.Setup( this ) ) );
				}

				// The tweet button is placed from the settings, optionally corrected for aspect
				// ratio, and shown; one frame passes before OutLayer.
				if (settings_.tweetButton != null && settings_.tweetButton.visible)
				{
					tweet_panel_.depth = settings_.tweetButton.panelDepth;
					var pos = tweet_button_.transform.localPosition;
					pos.x = settings_.tweetButton.position_x;
					pos.y = settings_.tweetButton.position_y;
					tweet_button_.transform.localPosition = pos;
					if (settings_.tweetButton.adjustRatio)
					{
						var adjust = tweet_button_.GetComponent<Academy.Common.AdjustPositionByAspectRatio>();
						if( adjust != null )
						{
							adjust.SetupBasePosition();
					        adjust.Adjust();
						}
				    }
					tweet_panel_.gameObject.SetActive(true);
					yield return 0;
					// 初期表示のアニメがあるとログアウトしているので、なんとかやっていく作戦
					tweet_button_.OutLayer();
				}
				else
                {
                    tweet_panel_.gameObject.SetActive(false);
                }

				// Waits on every coroutine started above; ones that already finished return at
				// once.
				foreach( var c in col_list )
				{
					yield return c;
				}

			}

			/// <summary>
			/// Chooses the print or reward button for a special print event and whether it shows
			/// the active sprite.
			/// </summary>
			private void SetupSpPrint()
			{
				save_data_.CheckSpecialPrintParam( event_number_ );

				main_button_panel.depth = default_main_button_depth_;
				rest_recovary_value_.transform.parent.gameObject.SetActive(true);
				rest_recovary_01_.text = GetEventTextBack("EVENT_REST_SP_PRINT_RECOVERY01");
				rest_recovary_02_.text = GetEventTextBack("EVENT_REST_SP_PRINT_RECOVERY02");
				rest_recovary_value_.text = GameSystem.user.user_info.eventSpRecovaryRest.ToString();

				// Active only when every daily print entry has achieved == 1 and today's event
				// reward is not yet taken; TrueForAll on an empty list gives true.
				var daily_print = GameSystem.daily_print.api_print_data.print.TrueForAll( p => p.achieved == 1 );
				daily_print &= save_data_.current_event_data.gotTodayEventReward == false ;

				var sp_print_flag = save_data_.HasTodaySpecialPrint( event_number_ );
				// With a special print today, the reward button is active only once it has been
				// got; without one, the print button is active only while it has not been got.
				// Example: all prints achieved, reward not taken, no special print today and none
				// got, gives the print button with sprite Events_btn_02.
				if( sp_print_flag == true )
				{
					ActiveMainButton( EventButtonType.kEventButtonTypeReward );
					daily_print &= save_data_.IsGotTodaySpecialPrint( event_number_ );
				}
				else
				{
					ActiveMainButton( EventButtonType.kEventButtonTypePrint );
					daily_print &= save_data_.IsGotTodaySpecialPrint( event_number_ ) == false ;
				}

				ActiveMainButtonSprite( daily_print );
			}

			/// <summary>
			/// Instantiates the prefab under this controller at local origin and unit scale, and
			/// writes the instance into the caller's field through ref.
			/// </summary>
			private void CreateLimitationObject<T>(T prefab , ref T obj ) where T:MonoBehaviour
			{
				obj = Instantiate( prefab );
				obj.transform.parent = transform;
				obj.transform.localPosition = Vector3.zero;
				obj.transform.localScale = Vector3.one ;
			}

			// 戦闘リスト設定
			private IEnumerator SetupBattleList( bool is_slime )
			{
				// The list is initialised and given its callbacks only once; later calls just
				// refresh the ticket text.
				if( battle_list_.is_initialized == false )
				{
					battle_list_.Initialize( this , is_slime );
					battle_list_.SetCloseCallback( OnBRITENIABattleCancel );
					battle_list_.SetDelegateBattleButton( OnBRITENIABattleSelect );
				}

				var ticket_format = "EVENT_METAL_TICKET_NUM";
				string title_text = GetEventTextBack(ticket_format);
				// Same tag-or-format handling as in Setup: the tag is shown as is if the lookup
				// returns it unchanged.
				if (title_text != ticket_format)
				{
					int ticket_num = GameSystem.user.item_data.event_metal_ticket;
					title_text = string.Format(title_text, ticket_num);
				}
				battle_list_.SetTicketText(title_text);

				// Waits until the list reports ready, then closes it, so it starts hidden until
				// the battle button opens it.
				while( battle_list_.is_ready == false )
				{
					yield return 0;
				}

				battle_list_.Close();
			}

			// メインのボタンの表示
			private void ActiveMainButton( EventButtonType type )
			{
				var active_print = (type == EventButtonType.kEventButtonTypePrint)?true:false;
				var active_reward = (type == EventButtonType.kEventButtonTypeReward)?true:false;
				var active_unique = (type == EventButtonType.kEventButtonTypeUnique)?true:false;

				get_reward_button_.gameObject.SetActive( active_reward );
				special_print_button_.gameObject.SetActive( active_print );
				main_button_.gameObject.SetActive( active_unique );
			}

			// メインボタンのsprite設定
			public void ActiveMainButtonSprite( bool active )
			{
				get_reward_sprite_.spriteName = (active == false)?"Events_btn_05":"Events_btn_03";
				special_print_sprite_.spriteName = (active == false)?"Events_btn_04":"Events_btn_02";
			}

			// ユニークボタンのアクティブ設定
			public IEnumerator SetActiveUniqueButton( bool base_active )
			{
				yield return StartCoroutine( main_button_.SetActiveButton( base_active ) );
			}

			// WebView
			public void ShowWebview( string url , Action close_callback = null )
			{
				if( active_webview == false )
				{
					CreateWebview( close_callback );
					web_view_obj_.LoadURL( url );
				}
			}
			/// <summary>
			/// Loads the HTML string with a null base URL, and is likewise ignored while a webview
			/// is open.
			/// </summary>
			public void ShowWebview( string url , string html_code , Action close_callback = null )
			{
				if( active_webview == false )
				{
					CreateWebview( close_callback );
					web_view_obj_.LoadHTMLString( html_code , null );
				}
			}

			/// <summary>
			/// The view is created with a null on_close; closing goes through close_call_back
			/// instead, which deletes the view before calling the caller's callback.
			/// </summary>
			private void CreateWebview( Action close_callback = null )
			{
                if (active_webview == false)
                {
                    web_view_obj_ = GameSystem.CreateWebView();
                    web_view_obj_.Init( /*has_close_button:*/ true, /*on_close:*/ null,  /*has_move_button:*/ true,  /*has_tool_bar:*/ false);
					web_view_obj_.MoveButtonActive(true);
					web_view_obj_.close_call_back = ()=>{
						DeleteWebview() ;
						if( close_callback != null )
						{
							close_callback();
						}
					};
					web_view_obj_.Draw(true);
                }
			}
			/// <summary>
			/// Clears the callback before asking GameSystem to delete the view, then nulls the
			/// field so active_webview turns false.
			/// </summary>
			private void DeleteWebview()
			{
                if (active_webview)
                {
                    web_view_obj_.close_call_back = null;
                    GameSystem.DeleteWebView();
                    web_view_obj_ = null;
                }
			}

			// ツイートボタンチーム名設定
			public void SetTweetDefaultText(string text)
			{
				tweet_button_.SetText(text);
			}

			// エフェクトアセットバンドルの読み込み
			private IEnumerator LoadEffectAssetBundle()
			{
				if( button_effect_ != null )
				{
					yield break;
				}

				var cpk_name = "SpecialEventEffect_Android.cpk";
				var effect_name = "ef_events_button";
				// Repeats the load until the callback supplies a bundle; nothing else ends this
				// loop.
				while( asset_bundle_ == null )
				{
					yield return StartCoroutine( Academy.Common.EffectForAssetBundle.LoadAssetBundle( GameSystem.binder , this , cpk_name , effect_name , (AssetBundle ab) => {
						asset_bundle_ = ab;
					}));
				}

				var request_asset = asset_bundle_.LoadAssetAsync( effect_name + ".prefab" );
				while( (request_asset.isDone == false) )
				{
					yield return 0 ;
				}

				var obj = Instantiate( request_asset.asset ) as GameObject;
				request_asset = null ;
				obj.SetActive( false );
				var trans = obj.transform;
				trans.parent = button_effect_root_;
				trans.localPosition = Vector3.zero;
				trans.localRotation = Quaternion.identity;

				// Scaling by the inverse of the root's world scale gives the effect a world scale
				// of 1, e.g. a root lossyScale.x of 0.0025 gives a local scale of 400.
				float scale = 1.0f / button_effect_root_.lossyScale.x;
				trans.localScale = Vector3.one * scale;

				button_effect_ = obj;
			}

			// 設定ファイル読み込みコルーチン(CPK or ローカルファイル)
			private IEnumerator LoadEventData()
			{
				// Event 1 and event 5, which is v120SpPrintEventNumber, use the built-in data
				// without reading any file.
				if( ( is_season_event == false ) || (event_number_ == 5))
				{
					settings_ = SpecialEventSettingData.BeginnerData();
					yield break;
				}

				// Event 3 starts from BeginnerData and takes only arcanaInfo from its file; if the
				// file is missing it keeps BeginnerData unchanged.
				if( event_number_ == v116SpPrintEventNumber )
				{
					settings_ = SpecialEventSettingData.BeginnerData();

					var file116 = string.Format( SettingFileNameFmt, event_number_ );
				    yield return StartCoroutine( GameSystem.binder.LoadFile( this , file116 ) );
					if ( GameSystem.binder.load_files.ContainsKey( file116 ) == false )
					{
						Debug.LogError( "setting file is not found." );
						yield break;
					}

					string json116 = Encoding.UTF8.GetString( GameSystem.binder.load_files[ file116 ] );

					var temp_settings = LitJson.JsonMapper.ToObject<SpecialEventSettingData>( json116 );
					// The file is removed from the binder's cache once its bytes have been read.
					GameSystem.binder.RemoveFile( file116 );

					settings_.arcanaInfo = temp_settings.arcanaInfo;
					yield break;
				}

				var setting_filename = string.Format( SettingFileNameFmt, event_number_ );
				yield return StartCoroutine( GameSystem.binder.LoadFile( this , setting_filename ) );
				if ( GameSystem.binder.load_files.ContainsKey( setting_filename ) == false )
				{
					// A missing file still leaves settings_ non-null so Setup can go on, but with
					// default values.
					settings_ = new SpecialEventSettingData();
					Debug.LogError( "setting file is not found." );
					yield break;
				}

				string json = Encoding.UTF8.GetString( GameSystem.binder.load_files[ setting_filename ] );
				Debug.Log( json );

				settings_ = LitJson.JsonMapper.ToObject<SpecialEventSettingData>( json );

				// Setup reads buttonInfo.function, so a settings file without buttonInfo gets an
				// empty one.
				if( settings_.buttonInfo == null )
				{
					Debug.LogWarning( "buttonInfo param is null." );
					settings_.buttonInfo = new SettingButton();
				}

				GameSystem.binder.RemoveFile( setting_filename );
			}

			// 背景、タイトル画像をダウンロードし、貼り付ける
			private IEnumerator LoadAtlas()
			{
				var col_list = new List<Coroutine>();

				// A texture is loaded only if the widget has none yet and the settings name a
				// file.
				if( title_tex_.ui_tex.mainTexture == null )
				{
					if (!string.IsNullOrEmpty(settings_.title) )
					{
						col_list.Add(StartCoroutine(
							title_tex_.LoadTexture(
							settings_.title,
							(Academy.Common.SetBinderTexture p) =>
							{
								p.Apply();
							})));

						// アトラスファイルの場所が違うためオフセットする
						var pos = title_tex_.transform.localPosition;
						pos.x += settings_.titleAdjust.position_x;
						pos.y += settings_.titleAdjust.position_y;
						title_tex_.transform.localPosition = pos;
					}
				}
				
				if( background_tex_.ui_tex.mainTexture == null )
				{
					if (!string.IsNullOrEmpty(settings_.background) )
					{
						col_list.Add(StartCoroutine(
							background_tex_.LoadTexture(
							settings_.background,
							(Academy.Common.SetBinderTexture p) =>
							{
								p.Apply();
							})));
					}
				}

				// シーン固定ページ
				List<UISprite> active_ui_sprites = new List<UISprite>(FindObjectsOfType<UISprite>());
				// Every UISprite in the scene with no atlas gets one by name, before the texture
				// loads are awaited.
				foreach( var ui_sprite in active_ui_sprites.FindAll( p => p.atlas == null ) )
				{
					ui_sprite.SetAtlasFromName();
				}

				foreach( var c in col_list )
				{
					yield return c;
				}
			}
			
			// interface
			// ポップアップを作る
			public void SetPopup( string text , UI.ButtonTemplate.DelegateFlag close_delegate = null )
			{
				// The black back is turned on only if no fade is active; OnClosePopup uses the
				// same null check to undo only what this call did.
				fade_param_ = GameSystem.fade_controller.GetFadeParam();
				if ( fade_param_ == null )
				{
					GameSystem.fade_controller.BackOn( Academy.UI.FadeController.BackType.kBlack , 0 , 201 , 0.7f );
				}

				// The height grows 30 for each newline beyond 5, with the excess capped at
				// ArcanaCostumeEventNumber (10): 8 newlines give 3 and a height of 440, and 20
				// newlines are capped to 10 for a height of 650.
				var newline_count = text.Length - text.Replace( "\n" , string.Empty ).Length ;
				var newline_over = Mathf.Clamp( newline_count - 5 , 0 , SpecialEventController.ArcanaCostumeEventNumber );
				var offset_y = 30 * newline_over ;

				// Text containing "[-]" gets white as its base colour; any other text gets new
				// Color(), all components zero.
				var text_color = ( text.Contains( "[-]" ) == true )?Color.white:new Color();

				GameSystem.popup_manager.SetPopup( 0 , new Vector2( 600f, 350f + offset_y ) , true , false , text , null , null , null , true , 400 , ( int flag ) =>
					{
						OnClosePopup( flag );
						if( close_delegate != null ) close_delegate( flag );
					} , text_color );

				active_event_popup = true;
			}

			/// <summary>
			/// Same fade and flag handling as SetPopup, but the popup content comes from the error
			/// code.
			/// </summary>
			public void SetApiErrorPopup( int code , UI.ButtonTemplate.DelegateFlag close_delegate = null )
			{
				fade_param_ = GameSystem.fade_controller.GetFadeParam();
				if ( fade_param_ == null )
				{
					GameSystem.fade_controller.BackOn(Academy.UI.FadeController.BackType.kBlack, 0, 201, 0.7f);
				}

				API.ErrorCodeList.ErrorCodePopup( code , 400 , null , ( int flag ) =>
					{
						OnClosePopup( flag );
						if( close_delegate != null ) close_delegate( flag );
					} );
				
				active_event_popup = true;
			}

			/// <summary>
			/// Runs before the caller's close delegate, so the back is already off and the flag
			/// cleared when that delegate runs.
			/// </summary>
			private void OnClosePopup( int flag )
			{
				if ( fade_param_ == null )
				{
					GameSystem.fade_controller.BackOff( Academy.UI.FadeController.BackType.kBlack );
				}

				active_event_popup = false;
			}

			// luaファイルのデータを取得
			public string GetEventTextBack( string tag )
			{
				string text = string.Empty;
				text = GameTextBank.GameTextList.GetTable("Event", tag).text;
				return text;
			}

			// テクスチャの読み込みが終わっているか
			public bool IsMatchLoadEnd( Academy.Common.SetBinderTexture tex )
			{
				if( tex.Status == Academy.Common.SetBinderTexture.LoadStatus.End )
				{
					return true;
				}
				if( tex.Status == Academy.Common.SetBinderTexture.LoadStatus.Error )
				{
					return true;
				}

				return false;
			}

			// 投票選択
			public void OnVoteDicisionButton( int flag )
			{
				GameSystem.button_controller.NextLayer();
				state_.SetState<SpecialEventState.DecisionVoteSelectionState>();
			}
			public void OnVoteBackButton( int flag )
			{
				GameSystem.button_controller.OutButtonFlagAll();
				state_.SetState<SpecialEventState.ExitVoteSelectionState>();
			}
			public void OnVoteSpRewardDicisionIcon( int flag )
			{
				state_.SetState<SpecialEventState.DecisionVoteSpRewardState>();
			}
			public void OnVoteTotalRewardDicisionIcon( int flag )
			{
				state_.SetState<SpecialEventState.DecisionTotalVoteRewardSelectionState>();
			}

			// ドラクエ戦闘リスト
			public void OnBRITENIABattleCancel( int flag )
			{
				state_.SetState<SpecialEventState.CloseBRITENIABattleListState>();
			}
			/// <summary>
			/// The selected index is stored before the state switch so the new state can read it.
			/// </summary>
			public void OnBRITENIABattleSelect( int flag )
			{
				state_.britenia_battle_select_index_ = flag ;
				state_.SetState<SpecialEventState.BRITENIABattleListSelectState>();
			}

			// 仮装ガチャ
			public void OnCosplayMainButton( int flag )
			{
				GameSystem.button_controller.OutButtonFlagAll();
				state_.SetState<SpecialEventState.OpenCosplayBannerMainState>();
			}

			public void OnCosplaySelectBanner( int flag )
			{
				state_.SetState<SpecialEventState.OnCosplayBannerState>();
			}
			
			public void OnCosplayBannerCancel( int flag )
			{
				state_.SetState<SpecialEventState.ResetState>();
			}

			public void OnCosplayShopItemSelect( int flag )
			{
				state_.SetState<SpecialEventState.OnCosplayShopItemSelectState>();
			}

			public void OnCosplayShopMainCancel( int flag )
			{
				state_.SetState<SpecialEventState.OpenCosplayBannerMainState>();
			}

			public void OnCosplayFittingDecision( int flag )
			{
				state_.SetState<SpecialEventState.OnCosplayFittingDecisionState>();
			}

			public void OnCosplayFittingCancel( int flag )
			{
				state_.SetState<SpecialEventState.OnCosplayFittingCancelState>();
			}

			public void OnCosplayBuyDecision( int flag )
			{
				state_.SetState<SpecialEventState.OnCosplayBuyDecisionState>();
			}

			public void OnCosplayBuyCancel( int flag )
			{
				state_.SetState<SpecialEventState.OnCosplayBuyCancelState>();
			}

			public void OnBackToCosplayShopListState( int flag )
			{
				state_.SetState<SpecialEventState.BackToCosplayShopListState>();
			}
			public void OnCosplayUpdateAvaterSelect( int flag )
			{
				state_.SetState<SpecialEventState.OnUpdateAvaterSelectState>();
			}
			/// <summary>
			/// The avatar index is stored before the title update state reads it.
			/// </summary>
			public void OnCosplayUpdateAvater( int index )
			{
				state_.select_update_avater_type_ = index;
				state_.SetState<SpecialEventState.UpdateTitleAPIState>();
			}

			// ヘッダーのバックボタン選択時
			void OnHeaderBackButton(int flag)
			{
				// The back button animates out and resets when the animation ends.
				GameSystem.header.BackButtonAnimation(false, () => GameSystem.header.ResetBackButton());
				// The previous scene id is compared with event number constants. Those values, and
				// the event scene itself, send the player to the Event scene instead of
				// straight back.
				var to_scene_id = GameSystem.scene_manager.before_scene_id;

				if (to_scene_id == SpecialEventController.v240DragonQuestNumber)
				{
					GameSystem.scene_manager.NextScene( (int)Common.SceneName.SpecialEvent , /*force:*/ true , /*add_stack:*/ true );
				}
				else if (to_scene_id == SpecialEventController.MascotContestEventNumber)
				{
					GameSystem.scene_manager.NextScene((int)Common.SceneName.SpecialEvent, /*force:*/ true, /*add_stack:*/ true);
				}
				else if(to_scene_id == (int)Common.SceneName.SpecialEvent)
				{
					GameSystem.scene_manager.NextScene((int)Common.SceneName.SpecialEvent, /*force:*/ true, /*add_stack:*/ true);
				}
				else
				{
					GameSystem.scene_manager.NextScene(to_scene_id, /*force:*/ true, /*add_stack:*/ true);
				}
			}

			// Storyボタンが選択された
			void OnStoryButton( int flag )
			{
				GameSystem.button_controller.OutButtonFlagAll();
				Academy.Story.StoryManager.SetSpecialEventStory( this.event_number_ );
				GameSystem.scene_manager.NextScene( SpecialEventController.v240DragonQuestNumber , /*force:*/ true , /*add_stack:*/ true );
			}

			// Ruleボタンが選択された
			void OnRuleButton( int flag )
			{
				special_rule_obj_.Open();
			}

			// Battleボタンが選択された
			void OnBattleButton( int battle_id )
			{
				// Metal enemy battles open the battle list. The New Year event goes straight to
				// the battle select scene's stage list. All other events start the normal event battle.
				if( ( current_arcana_info_ != null ) && ( vs_metal_enemy == true ) )
				{
					// Button flags are cleared before the state switch, in this branch and in the
					// one below.
					GameSystem.button_controller.OutButtonFlagAll();
					state_.SetState<SpecialEventState.ProcessBRITENIABattleListState>();
				}
				else if( event_number_ == SpecialEventController.HappyNewYear2017 )
				{
					AppGameData.temporary.battle_returnPoint = 8 ;	//戻り先にシーンの指定
					GameSystem.scene_manager.NextScene( (int)Common.SceneName.BattleSelect , /*force:*/ true , /*add_stack:*/ true );
				}
				else
				{
					GameSystem.button_controller.OutButtonFlagAll();
					state_.SetState<SpecialEventState.ProcessEventBattleState>();
				}
			}

			// SpecialPrintボタンが選択された
			void OnSpPrintButton( int flag )
			{
				GameSystem.button_controller.OutButtonFlagAll();
				state_.SetState<SpecialEventState.ProcessAgainSpecialPrintState>();
			}

			// Get Rewardボタンが選択された
			void OnGetRewardButton( int flag )
			{
				GameSystem.button_controller.OutButtonFlagAll();

				if( event_number == ArcanaCostumeEventNumber )
				{
					state_.SetState<SpecialEventState.ProcessCosplaySpRewardState>();
				}
				else
				{
					state_.SetState<SpecialEventState.ProcessSpecialEventBonusState>();
				}
			}

			// メインボタンが選択された
			void OnMainButton( int flag )
			{
				if( is_contest_event == true )
				{
					GameSystem.button_controller.OutButtonFlagAll();
					state_.SetState<SpecialEventState.StartVoteSelectionState>();
				}
				else if( event_number == HappyNewYear2017 )
				{
					GameSystem.button_controller.OutButtonFlagAll();
					state_.SetState<SpecialEventState.StartNewYearDonationState>();
				}
				else
				{
					Debug.Log( "not setting OnMainButton Callback" );
				}
			}

			// 初来店ガイド表示
			void OnNewPersonsPrintButton( int flag )
			{
				GameSystem.button_controller.OutButtonFlagAll();
				state_.SetState<SpecialEventState.ProcessPrintState>();
			}

			// 募金ガイドボタン
			void OnDonationButton( int flag )
			{
				GameSystem.button_controller.OutButtonFlagAll();
				state_.SetState<SpecialEventState.ProcessDonationState>();
			}

			// 募金ボタン
			void OnDonationItemButton( int amount )
			{
				GameSystem.button_controller.OutButtonFlagAll();

				switch( amount )
				{
					case -1:
					{
						state_.SetState<SpecialEventState.ExitDonationSelectionState>();
					}
					break;
					case 100:
					case 1000:
					case 10000:
					{
						state_.donation_amount_ = amount;
						state_.SetState<SpecialEventState.DecisionDonationState>();
					}
					break;
				}
			}

			/// <summary>
			/// Acts only while the invitation object exists and is active, so presses are ignored
			/// for other events.
			/// </summary>
			public void OnDonationSpRewardButton( int flag )
			{
				if( invitation_obj_ != null && invitation_obj_.isActiveAndEnabled )
				{
					state_.SetState<SpecialEventState.DecisionDonationSpRewardState>();
				}
			}

			public void OnSubscribeButton( int flag )
			{
				state_.SetState<SpecialEventState.SubscribeMainState>();
			}

			public void OnOpenSortieRankingUser( int f )
			{
				state_.SetState<SpecialEventState.OpenSortieRankingUserState>();
			}
			public void OnOpenSortieRankingAll( int f )
			{
				state_.SetState<SpecialEventState.OpenSortieRankingAllState>();
			}
			public void OnCloseSortieRanking( int f )
			{
				state_.SetState<SpecialEventState.CloseSortieRankingState>();
			}
			public void OnCannonBattleButton( int f )
			{
				GameSystem.button_controller.OutButtonFlagAll();
				state_.SetState<SpecialEventState.ProcessCannonEventBattleState>();
			}
			public void OnOpenTotalDamageRanking( int f )
			{
				state_.SetState<SpecialEventState.OpenTotalingRankingState>();
			}
			public void OnCloseTotalDamageRanking( int f )
			{
				state_.SetState<SpecialEventState.CloseTotalingRankingState>();
			}
			public void OnJackmanBattleButton( int f )
			{
				GameSystem.button_controller.OutButtonFlagAll();
				state_.SetState<SpecialEventState.ProcessJackmanEventBattleState>();
			}

			/// <summary>
			/// Final runs before the base teardown, so the save and Lua cleanup still see this
			/// controller's fields.
			/// </summary>
			public override void OnDestroy()
			{
				Final();
				base.OnDestroy();
			}


		}
	}
}

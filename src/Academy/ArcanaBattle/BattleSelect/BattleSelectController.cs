/*
 * Runs the battle-selection screen. It loads textures, user info, event-battle settings and the
 * saved-battle list, then shows the main menu, and its button and animation callbacks move state_
 * to the next BattleSelectState. Server requests are retried from an error popup, and results are
 * kept in AppGameData.temporary, where later states and scenes read them. One character panel (the
 * jack_* fields) is shared by all sub-screens: it is slid in and out with jack_move_ and
 * re-layered through jack_panel_.sortingOrder, and button_controller NextLayer/BackLayer calls
 * bracket each animation to hold input until it ends. Choosing a stage runs a PP or ticket check
 * before yesFunc records the choice, and OnDestroy frees textures and returns pooled objects.
 */
namespace Academy.ArcanaBattle.BattleSelect
{
	using UnityEngine;
	using System.Collections;
	using System.Collections.Generic;
	using System;
	using Academy.Common;
	using Academy.UI;
	using Academy.MyRoom;
	
	/// <summary>
	/// Pools its helper objects through the SceneControllerBase methods PoolCreate,
	/// PoolObjectCreate and PoolDespown, and gives the ones it creates that way back in OnDestroy.
	/// </summary>
	public class BattleSelectController : SceneControllerBase
	{
		/// <summary>
		/// This class only drives the state machine forward, through SetState&lt;...&gt;() calls
		/// made from button and animation callbacks; it never reads the current state.
		/// </summary>
		[SerializeField]
		BattleSelectState	state_;
		/// <summary>
		/// Background textures. LoadBinder loads each one by resolving tag_ through TextureList,
		/// and OnDestroy destroys each binder's ui_tex.
		/// </summary>
		[SerializeField]
		private List<BinderFile> binders_;
		/// <summary>
		/// LoadBinder decodes each named file into a new texture, sets it as the material's main
		/// texture and then clears the material reference. Only atlas_texs_ keeps the textures for
		/// OnDestroy.
		/// </summary>
		[SerializeField]
		private AtlasInfo[] atlass_;

		/// <summary>
		/// Prefab for the alarm banner. bigarcana_checkBigarcana spawns it from the pool once and
		/// reuses that instance afterward.
		/// </summary>
		[SerializeField]
		Transform bigarcana_alarm_;
		/// <summary>
		/// Shared OK button. The present flow and the win flow each clear it and attach their own
		/// handler, and each handler clears and hides it again once pressed.
		/// </summary>
		[SerializeField]
		private ButtonTemplate bigarcana_alarm_ok_;
		/// <summary>
		/// Plays 1 to bring the main button list back and 0 to put it away when the reserve list or
		/// stage list opens.
		/// </summary>
		[SerializeField]
		public MoveCurveAnimation button_list_move_ ;
		[SerializeField]
		GameObject event_battle_button_obj_;
		[SerializeField]
		GameObject nonevent_battle_button_obj_;
		/// <summary>
		/// Receives the event banner texture, which viewselectdata_banner loads only when at least
		/// one event exists.
		/// </summary>
		[SerializeField]
		SetBinderTexture event_button_tex_;
		[SerializeField]
		DecisionButton event_battle_button_;
		[SerializeField]
		DecisionButton nonevent_battle_button_;
		[SerializeField]
		GameObject ticket_ ;
		[SerializeField]
		UILabel ticket_num_ ;
		/// <summary>
		/// Shows the battle-ticket count. Values above 999 are shown as "999+".
		/// </summary>
		[SerializeField]
		UILabel right_ticket_num_;
		[SerializeField]
		UILabel tarot_label_;
		[SerializeField]
		GameObject tarot_free_;
		[SerializeField]
		public TarotAmethyst tarot_amethyst_root_;
		/// <summary>
		/// Each button's return_flag is its array index, and onclick_selectButton uses that index
		/// to pick the screen.
		/// </summary>
		[SerializeField]
		ButtonTemplate[] select_buttons_ ;
		[SerializeField]
		GameObject reserve_battle_object_ ;
		[SerializeField]
		GameObject stage_ ;
		[SerializeField]
		BattleStage battlestage_ ;
		/// <summary>
		/// sortingOrder ranges from 0 to 3 across this class. It places the character panel
		/// relative to the black backdrop and to popups for each screen.
		/// </summary>
		[SerializeField]
		public UIPanel jack_panel_;
		/// <summary>
		/// Most waits in this class rely on the callback passed to StartAnimation, because it is
		/// the only signal that the slide has finished.
		/// </summary>
		[SerializeField]
		public MoveCurveAnimation jack_move_ ;
		[SerializeField]
		UILabel jack_label_;
		[SerializeField]
		public UISprite jack_blackback_;
		[SerializeField]
		public UISprite jack_baloon1_;
		[SerializeField]
		public UISprite jack_baloon2_;
		[SerializeField]
		public UISprite jack_baloon3_;
		[SerializeField]
		public UITexture jack_tex_ ;
		[SerializeField]
		public DecisionButton jack_ok_ ;
		[SerializeField]
		public GameObject jack_ok_bg_;
		
		/// <summary>
		/// Initialize sets these up, and they are exposed read-only through selectables,
		/// yesnotables and sp_arcana_popup.
		/// </summary>
		[SerializeField]
		SpArcana				spArcana_;
		
		/// <summary>
		/// Prefab pooled once in Initialize. Its MyRoomManager loads the title textures and owns
		/// the title popup that checkDegreeRelease uses.
		/// </summary>
		[SerializeField]
		GameObject				myroom_manager_obj_;
		[SerializeField]
		BadgeNum				badge_script_;
		/// <summary>
		/// Points at SpArcanaSelect_.back_ only while the event list is fully shown. Every
		/// transition away from that list points it at null.
		/// </summary>
		[SerializeField]
		public AndroidBackKey	android_back_key_;
		[SerializeField]
		public AndroidBackKey	jack_ok_android_back_key_;
		
		/// <summary>
		/// The event list screen. top_obj_ slides in and out with its TweenPosition, and grid_
		/// holds one row per event.
		/// </summary>
		[SerializeField]
		SpArcanaSelect			SpArcanaSelect_;
		
		[SerializeField]
		UILabel					tarot_level_label_;
		[SerializeField]
		UILabel					tarot_level_name_label_;
		
		[SerializeField]
		public FriendMajorBanner friendmajor_ ;
		[SerializeField]
		public FriendMajorPresentPopup friendmajor_popup_script_ ;
		/// <summary>
		/// Shows how many battles are saved. LoadSelectData hides it unless the list has at least
		/// one entry.
		/// </summary>
		[SerializeField]
		BadgeNum				reserve_badge_num_;
		
		/// <summary>
		/// Text table name used for the MYROOM_JACK_TEXT lookups in the select, reserve and stage
		/// screens.
		/// </summary>
		public string TextBankSceneName = "MyRoom" ;
		
		//定義類
		#region define class
		public class EventBattleSettingData {
			public List<API.EventBattleInfo> event_info ;
		}
		[Serializable]
		struct BinderFile
		{
			public string		tag_;
			public SetBinderTexture	binder_;
		}
		[Serializable]
		struct AtlasInfo
		{
			public string		name;
			public Material	material;
		}
		//應援バルーン
		[Serializable]
		public struct FriendMajorBanner
		{
			public API.BattleGetFriendMajorStatusData status_;

			public GameObject top_obj_;
			public GameObject freeticket_obj_;
			public DecisionButton top_button_;
			public GameObject balloon_obj_;
			public GameObject balloon_enter_;
			public GameObject balloon_ng_;
			
			public FriendMajorConfirm confirm_script_;
			public Transform prefab_FriendMajorCheckItemPopup_;
			public Transform use_trans_;
			public FriendMajorCheckItemPopup use_script_;

			public DecisionButton log_button_;
			public MoveCurveAnimation log_anime_;
			public GameObject log_new_icon_;
			public FriendMajorLog log_script_;
			public API.BattleGetFriendMajorLogData log_data_;
		}
		
		/// <summary>
		/// Only talk_data_ uses this type here, and talk_data_ starts at default values.
		/// </summary>
		public struct TalkSetting {
			public bool selectable_ ;
			public bool select_result_;
			public int show_use_amethyst_num_ ;
			public string talk_text_bank_base_ ;
			public bool is_useTicket;
		}
		#endregion
		
		[System.Serializable]
		public class PPData {
			public SpriteNumber curr_pp_ ;
			public SpriteNumber max_pp_ ;
			public SpriteNumber pp_time_0_;
			public SpriteNumber pp_time_1_;
			public GameObject pp_time_parent_ ;
			public UISlider pp_bar_;
		}
		[Serializable]
		struct SpArcana
		{
			public Academy.SpecialEvent.SpecialEventSelectables selectables_;
			public Academy.SpecialEvent.SpecialEventYesnotables yesnotables_;
			public SpArcanaPopup sp_arcana_popup_;
		}
		/// <summary>
		/// back_ closes the list. prefab_ is spawned once per event row into grid_, and
		/// SpArcanaSelect_destroy destroys those rows.
		/// </summary>
		[Serializable]
		struct SpArcanaSelect
		{
			public GameObject top_obj_;
			public Transform  prefab_;
			public DecisionButton back_;
			
			public UILabel amethyst_num_;
			public UILabel ticket_num_;
			
			public UIGrid grid_;
		}
		
		// フラグ関係 //////////
		public bool is_useTicket = false ;
		public bool is_FriendHelp = false ; // これはつかっていない

		private Texture[]		atlas_texs_;
		/// <summary>
		/// Set from the user level in Initialize. True leads to the full stage list (StageState);
		/// false leads to the single-stage flow (StageNoState) and changes how cancels unwind.
		/// </summary>
		public bool is_stageListView = true ;

		/// <summary>
		/// Holds -1 when no stage is chosen. choiceFunc and yesFunc set it, and noFunc resets it.
		/// </summary>
		private int				stage_index = -1;
		
		/// <summary>
		/// Stays null until LoadEventData succeeds or the local fallback runs.
		/// viewselectdata_banner and SpArcanaSelect_load read event_info from it.
		/// </summary>
		private EventBattleSettingData settings_ = null ;
		
		/// <summary>
		/// Created on the first visit to the reserve list and reused on later visits.
		/// </summary>
		private Academy.MyRoom.ReserveBattle reserve_battle_script_ = null;
		
		/// <summary>
		/// True while a popup from SetPopup or SetApiErrorPopup is open. OnClosePopup sets it back
		/// to false.
		/// </summary>
		public bool	active_event_popup = false ;
		
		/// <summary>
		/// Holds one row component per event, in event_info order. SpArcanaSelect_load polls them
		/// for banner_load.
		/// </summary>
		private List<EventBattleObject> event_battle_data = new List<EventBattleObject>();
		
		// 大アルカナのアラート系
		private Transform		bigarcana_alarm_trans_ = null ;

		/// <summary>
		/// Polled by bigarcana_checkPresent and bigarcana_checkWin. Only the end callbacks of the
		/// slide-out animations set them true.
		/// </summary>
		private bool			bigarcana_present_finish ;
		private bool			bigarcana_win_finish ;

		private int				user_level;

		// 称号
		private MyRoomManager	myroom_manager_script_ = null ;
		/// <summary>
		/// Transform of the pooled MyRoomManager instance. It is kept inactive except while
		/// textures load and while a title popup is shown.
		/// </summary>
		private Transform		degree_obj_ = null ;
		/// <summary>
		/// Result of ReleaseTitleAPI. ReleaseTitleButton rebuilds degree_list from userTitle, so
		/// loadDegreeRelease must have succeeded before the last title popup closes.
		/// </summary>
		private API.ReleaseTitleData degree_ = null ;
		public API.ReleaseTitleData	degree {
			set {
				degree_ = value;
			}
		}
		
		//タロットバトルかどうか
		public bool is_tarot_battle = false ;
		public bool is_tarot_free   = false ;

		//ランダム応援バナー
		private bool wait_loadbanner = false ;
		/// <summary>
		/// The event row the user clicked, exposed through event_info. SpArcanaSelect_load resets
		/// it to null.
		/// </summary>
		private API.EventBattleInfo current_eventInfo = null ;
		
		public bool friendmajor_isFreeTicket = false ;
		public TalkSetting talk_data_ = default(TalkSetting);
		/// <summary>
		/// Set true when entering the main support screen from the top button, and false when
		/// coming back from the item-use step.
		/// </summary>
		public bool confirm_load = true ;
		
		#region MonoBehaviourMethod
		/// <summary>
		/// Runs before any load coroutine. It resets the per-visit battle data, reads the level
		/// threshold for the stage list and pools the MyRoomManager used for titles.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();
			
			this.PoolCreate("BattleSelect", gameObject, false);
			
			is_useTicket = false;
			user_level = GameSystem.user.parameter.level;
			
			// SpArcana初期化
			spArcana_.selectables_.transform.localScale = Vector3.one;
			spArcana_.selectables_.Initialize();
			spArcana_.yesnotables_.transform.localScale = Vector3.one;
			spArcana_.yesnotables_.Initialize();
			spArcana_.sp_arcana_popup_.Initialize();

			//応援バナー情報初期化
			this.friendmajor_isFreeTicket = false;
			// Creates a fresh container on each setup. setReturnPoint and closeFunc write into its
			// battle_environment, so it must exist before a stage screen opens.
			AppGameData.temporary.arcana_battle_container = new Academy.GameData.ArcanaBattleContainer();
			AppGameData.temporary.battle_friendMajorBattle = 0;// 0だと応援隊バトルじゃない

			int stagelist_noview_userlevel = -1;
			// Any exception from the text lookup or from parsing falls back to 4. For example, a
			// level 3 user with threshold 4 gets is_stageListView false and takes the single-stage
			// flow, and a level 4 user gets the list.
			try {
				stagelist_noview_userlevel = int.Parse(GameTextBank.GameTextList.GetTable("Battle", "STAGELIST_NOVIEW_USERLEVEL").text);
			} catch {
				stagelist_noview_userlevel = 4;
			}
			this.is_stageListView = (user_level >= stagelist_noview_userlevel);
			
			//MyRoomManagerを作成
			PathologicalGames.PrefabPool poolobj = new PathologicalGames.PrefabPool(myroom_manager_obj_.transform);
			PrefabPoolCreate(poolobj);
			
			degree_obj_ = PoolObjectCreate(myroom_manager_obj_.transform);
			myroom_manager_script_ = degree_obj_.GetComponent<MyRoomManager>();
			
			degree_obj_.localScale = Vector3.one;
			myroom_manager_script_.transform.localScale = Vector3.one;
			
			// 戻る時用
			if(GameSystem.tutorial_contrller.previous_sequence == Tutorial.TutorialContrller.TutorialSequence.kBattle) {
				GameSystem.tutorial_contrller.previous_sequence = Tutorial.TutorialContrller.TutorialSequence.kNone; 
			}
		}

		/// <summary>
		/// Loads the background textures and title textures as one queued batch, then decodes the
		/// atlases one at a time. The three objects below are active only for the length of the
		/// load.
		/// </summary>
		public IEnumerator LoadBinder()
		{
			bigarcana_alarm_ok_.gameObject.SetActive(true);
			degree_obj_.gameObject.SetActive(true);
			jack_ok_bg_.gameObject.SetActive(true);

			// bg読み込み
			foreach(var file in binders_)
			{
				string filename = TextureList.GetFileName(file.tag_);
				// Each texture is queued as a task and applied in its own callback. LoadStart
				// below runs all the queued tasks.
				GameSystem.instance.resource_load_manager.AddTask(file.binder_.LoadTexture(filename, delegate(SetBinderTexture p){
					p.Apply();
				}), null);
			}
			//称号のurlリストをAPIで取得
			GameSystem.instance.resource_load_manager.AddTask(myroom_manager_script_.DegreeTextureLoad(), null);
			// The LoadStart callback clears is_loading. The loop yields once per frame until then,
			// so atlas decoding starts only after the whole queue has finished.
			bool is_loading = true;
			GameSystem.instance.resource_load_manager.LoadStart(() =>
			                                          {
				is_loading = false;
			});
			while(is_loading){
				yield return null;
			}
			
			//atlas読み込み
			atlas_texs_ = new Texture[atlass_.Length];
			for(int atlas_index = 0 ; atlas_index < atlass_.Length ; atlas_index ++)
			{
				// LoadImage resizes this 1x1 texture to the decoded image. The raw bytes are
				// removed from the binder cache straight after, and the texture lives on in
				// atlas_texs_ for OnDestroy to destroy.
				var tex = new Texture2D(1, 1, TextureFormat.ARGB32,false);
				string file_name = TextureList.GetFileName(atlass_[atlas_index].name);
				yield return StartCoroutine(GameSystem.binder.LoadFile(this, file_name));
				tex.LoadImage(GameSystem.binder.load_files[file_name]);
				GameSystem.binder.RemoveFile(file_name);
				atlas_texs_[atlas_index] = tex;
				atlass_[atlas_index].material.mainTexture = atlas_texs_[atlas_index];
				atlass_[atlas_index].material = null;
			}
			
			bigarcana_alarm_ok_.gameObject.SetActive(false);
			degree_obj_.gameObject.SetActive(false);
			jack_ok_bg_.gameObject.SetActive(false);
		}
		
		/// <summary>
		/// Loads user info, event settings and the saved-battle list in sequence, and selects the
		/// BGM in between.
		/// </summary>
		public IEnumerator LoadSelectData()
		{
			// loaddata_myroomInfo calls its callback only on success and restarts itself from the
			// error popup. The outer yield can therefore end early, and this loop keeps waiting
			// for is_end across retries.
			bool is_end = false;
			//称号読み込み
			yield return StartCoroutine(loaddata_myroomInfo(() =>
                                             {
				tarot_level_name_label_.text = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TAROT_TEXT_DIFFICULTY_NAME").text;
				tarot_level_label_.text = string.Format(GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TAROT_TEXT_DIFFICULTY").text, GameSystem.user.user_info.tarot_battle_max_stage_id);
				is_end = true;
			}));
			while(false == is_end){
				yield return null;
			}
			
			//BGM
			if(is_bigArcana()) {
				// BGMを大アルカナのに変える
				CRI.AtomAudioPlayer.PlayBGM("BGM_BATTLE_ENEMY_VIEW", true);
			} else {
				CRI.AtomAudioPlayer.PlayBGM("BGM_MYROOM", true);
			}

			//応援バナー情報読み込み
			yield return StartCoroutine(loaddata_battleBanner());
			
			//予約リストを読み込む
			yield return StartCoroutine(loaddata_reserveBattle());//->reserve_list（バッジに必要）
			// The badge stays hidden unless savedBattle has entries; for example, 2 saved battles
			// show 2. If the request is still in retry, battle_reserveList is null here and the
			// badge stays hidden.
			reserve_badge_num_.BadgeActiveSet(false);
			if(AppGameData.temporary.battle_reserveList != null && AppGameData.temporary.battle_reserveList.savedBattle != null) {
				reserve_badge_num_.BadgeNumSet(AppGameData.temporary.battle_reserveList.savedBattle.Count);
				if(AppGameData.temporary.battle_reserveList.savedBattle.Count > 0) {
					reserve_badge_num_.BadgeActiveSet(true);
				}
			}
		}

		/// <summary>
		/// Derives one error code from the response: data.code when data came back, error_data.code
		/// otherwise, or -1 when neither exists. Zero runs on_end. Any other code shows a popup
		/// whose OK starts a new attempt with the same callback, so on_end runs only after a
		/// successful request.
		/// </summary>
		private IEnumerator loaddata_myroomInfo(Action on_end) {
			var api = new API.UserInfoAPI(this);
			int error_code = 0;
			yield return StartCoroutine(api.RequestToPost());
			
			if (api == null) error_code = -1;
			else if (api.data != null) error_code = api.data.code;
			else if (api.error_data != null) error_code = api.error_data.code;
			else error_code = -1;
			
			if (error_code == 0) {
				on_end.Invoke();
			} else {
				ButtonTemplate.DelegateFlag ok = delegate(int in_error_code) {
					StartCoroutine(loaddata_myroomInfo(on_end));
				};
				API.ErrorCodeList.ErrorCodePopup(error_code, 550, null, ok);
			}
		}
		
		/// <summary>
		/// Waits on wait_loadbanner rather than on LoadEventData alone, because the error path
		/// finishes its work later, from the popup callback.
		/// </summary>
		private IEnumerator loaddata_battleBanner() {
			wait_loadbanner = true;
			
			//イベント適用判定込み
			yield return StartCoroutine(LoadEventData());
			while (wait_loadbanner) {
				yield return 0;
			}
		}
		
		/// <summary>
		/// Requests event info with type 0, on a coroutine owned by GameSystem.instance rather than
		/// this controller. On error, the popup's OK loads the local JSON settings instead of
		/// retrying the request.
		/// </summary>
		private IEnumerator LoadEventData() {
			var api = new API.GetEventTypeAPI(this);
			var post = new API.GetEventTypeAPIPost();
			post.type = 0;
			
			api.SetPostParam(post);
			yield return GameSystem.instance.StartCoroutine(api.RequestToPost());
			
			// エラーハンドル
			int error_code = 0;
			if (api == null) error_code = -1;
			else if (api.data != null) error_code = api.data.code;
			else if (api.error_data != null) error_code = api.error_data.code;
			else error_code = -1;
			
			if (error_code == 0) {
				settings_ = new EventBattleSettingData();
				settings_.event_info = api.data.event_info;
				
				wait_loadbanner = false;
			} else {
				ButtonTemplate.DelegateFlag ok = delegate(int in_error_code) {
					StartCoroutine(LoadEventData_local());
				};
				API.ErrorCodeList.ErrorCodePopup(error_code, 550, null, ok);
			}
		}
		
		/// <summary>
		/// Reads setting_data_eventbattle.json through the binder. If the binder did not load it,
		/// settings_ becomes an empty object whose null event_info viewselectdata_banner treats as
		/// no events.
		/// </summary>
		IEnumerator LoadEventData_local() {
			string setting_filename = "setting_data_eventbattle.json";
			yield return StartCoroutine(GameSystem.binder.LoadFile(this, setting_filename));
			if (GameSystem.binder.load_files.ContainsKey(setting_filename) == false) {
				// 設定ファイルが見つからなかった場合の処理
				settings_ = new EventBattleSettingData();
				Debug.LogError("setting file is not found.");
				yield break;
			}
			
			// Decodes the JSON bytes as UTF-8, maps them onto EventBattleSettingData, then drops
			// the raw bytes from the binder cache.
			string json = System.Text.Encoding.UTF8.GetString(GameSystem.binder.load_files[setting_filename]);
			Debug.Log(json);
			settings_ = LitJson.JsonMapper.ToObject<EventBattleSettingData>(json);
			GameSystem.binder.RemoveFile(setting_filename);

			wait_loadbanner = false;
		}
		
		//舞台予約リスト
		private IEnumerator loaddata_reserveBattle() {
			var api = new API.SavedBattleListAPI(this);
			int error_code = 0;
			yield return StartCoroutine(api.RequestToPost());
			
			if (api == null) error_code = -1;
			else if (api.data != null) error_code = api.data.code;
			else if (api.error_data != null) error_code = api.error_data.code;
			else error_code = -1;
			
			AppGameData.temporary.battle_reserveList = null;
			
			if (error_code == 0) {
				AppGameData.temporary.battle_reserveList = api.data;
				if(AppGameData.temporary.battle_reserveList == null) {
					AppGameData.temporary.battle_reserveList = new API.SavedBattle();
				}
			} else {
				ButtonTemplate.DelegateFlag ok = delegate(int in_error_code) {
					StartCoroutine(loaddata_reserveBattle());
				};
				API.ErrorCodeList.ErrorCodePopup(error_code, 550, null, ok);
			}
		}
		/////////////////////////////////////////////////
		
		public IEnumerator ViewSelectData()
		{
			while(AppGameData.temporary.battle_reserveList == null) {
				yield return 0;
			}

			yield return StartCoroutine( viewselectdata_banner()); // ランダム応援用
			viewselectdata_etc();
		}
		
		private IEnumerator viewselectdata_banner() {
			// The event button is shown only when settings_ lists at least one event. Otherwise
			// the non-event button is shown, and clicking it only opens an out-of-time popup.
			bool enabled_battle = (settings_.event_info != null && settings_.event_info.Count > 0);
			
			// Both delegates are set regardless of which button is visible.
			event_battle_button_.SetDelegate(onclick_eventbattle);
			nonevent_battle_button_.SetDelegate(onclick_noneventbattle);
			if (enabled_battle) {
				nonevent_battle_button_obj_.SetActive(false);
				event_battle_button_obj_.SetActive(true);
				
				string name = string.Format("Events_banner_top.png");
				yield return StartCoroutine(event_button_tex_.LoadTexture(name, delegate(SetBinderTexture p){ p.Apply(); }));

			} else {
				event_battle_button_obj_.SetActive(false);
				nonevent_battle_button_obj_.SetActive(true);
			}
			
			//コインを取得
			string text = GameTextBank.GameTextList.GetTable("Event", "EVENT_BATTLE_TICKET_NUM").text;
			int ticket_num = GameSystem.user.item_data.event_battle_ticket;
			text = string.Format(text, ticket_num);
			ticket_num_.text = text;
			ticket_.SetActive(true);
			yield return 0;
		}
		
		private void onclick_eventbattle(int flag)
		{
			state_.SetState<BattleSelectState.SpArcanaSelectState>();
		}
		/// <summary>
		/// Opens an informational popup over a black backdrop. Closing the popup removes the
		/// backdrop, and the state does not change.
		/// </summary>
		private void onclick_noneventbattle(int flag)
		{
			string text = GameTextBank.GameTextList.GetTable("Event", "EVENT_OUTSIDE_ARCANA_TIME").text;
			GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 1000, 0.7f, 5);
			GameSystem.popup_manager.SetPopup(0, new Vector2(600, 350), true, false, text, null, null, null, true, 400, (flag2) => {
				GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
			});
		}

		/// <summary>
		/// Fills the ticket, badge and tarot labels from the current user data, then wires the
		/// select buttons. It does no waiting, so ViewSelectData calls it directly.
		/// </summary>
		private void viewselectdata_etc()
		{
			//バトル券を読み込む
			GameTextBank.TextTable text = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_76");
			string file_txt = text.text;
			int ticket_num = GameSystem.user.item_data.battle_right;
			// For example, 1200 tickets show "999+" and 35 show "35".
			if(999 < ticket_num)
			{
				file_txt = string.Format(file_txt, "999+");
			}
			else
			{
				file_txt = string.Format(file_txt, ticket_num);
			}
			right_ticket_num_.text = file_txt;
			
			// The badge shows the count against spstudent_battle_right_max. A count of zero or
			// less hides it.
			if(0 < ticket_num)
			{
				int max_ticket_num = AppGameData.temporary.game_define_data.spstudent_battle_right_max;

				badge_script_.BadgeActiveSet(true);
				badge_script_.BadgeMaxSet(max_ticket_num);
				badge_script_.BadgeNumSet(ticket_num);
			}
			else
			{
				badge_script_.BadgeActiveSet(false);
			}
			
			//タロット
			var amethyst = GameSystem.user.user_info.tarot_battle_use_amethyst;
			// A tarot_battle_free value of 1 shows the free marker and hides the amethyst cost.
			// Any other value shows the cost label, formatted with tarot_battle_use_amethyst.
			bool is_free = GameSystem.user.user_info.tarot_battle_free == 1;
			
			tarot_free_.SetActive(is_free);
			tarot_label_.gameObject.SetActive(!is_free);
			
			if(false == is_free) {
				//タロットのラベルにつかう
				string tarot_label_text = string.Empty;
				tarot_label_text = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TAROT_TEXT_AMETHYST").text;
				tarot_label_text = string.Format(tarot_label_text, amethyst);
				tarot_label_.text = tarot_label_text;
			}
			
			for(int i = 0; i < select_buttons_.Length; i++) {
				select_buttons_[i].return_flag = i;
				select_buttons_[i].SetDelegate(onclick_selectButton);
			}
		}

		/// <summary>
		/// Sets up the support banner from friendmajor_.status_, which must already be filled in.
		/// It yields one frame at the end.
		/// </summary>
		public IEnumerator view_friendMajorLoadState()
		{
			//応援状態を取得したで画像を出す
			int status = friendmajor_.status_.status;

			//吹き出しを表示する
			if(API.GetFriendMajorStatusAPI.is_create(status)) {
				friendmajor_.balloon_obj_.SetActive(false);
			} else if(API.GetFriendMajorStatusAPI.is_enter(status)) {
				friendmajor_.balloon_obj_.SetActive(true);
				friendmajor_.balloon_enter_.SetActive(true);
				friendmajor_.balloon_ng_.SetActive(false);
			} else {
				friendmajor_.balloon_obj_.SetActive(true);
				friendmajor_.balloon_enter_.SetActive(false);
				friendmajor_.balloon_ng_.SetActive(true);
			}
			
			//無料チケットの判定
			friendmajor_.freeticket_obj_.SetActive(false);
			if(friendmajor_.status_.free_ticket == 1) {
				friendmajor_.freeticket_obj_.SetActive(true);
			}

			//トップへボタンを用意する
			friendmajor_.top_button_.DelegateClear();
			friendmajor_.top_button_.SetDelegate(delegate(int flag) {
				StartCoroutine(_goFriendMajorMainState());
			});
			
			//ログへボタンを用意する
			friendmajor_.log_button_.DelegateClear();
			friendmajor_.log_button_.SetDelegate( delegate(int flag) {
				state_.SetState<BattleSelectState.FriendMajorLogState>();
			});
			friendmajor_.log_new_icon_.SetActive(false);//とりあえず非表示をデフォルトに

			yield return 0;
		}
		
		///応援隊トップへ
		public IEnumerator _goFriendMajorMainState()
		{
			bool wait = true;

			GameSystem.button_controller.NextLayer();
			jack_move_.StartAnimation(0, delegate() {
				GameSystem.button_controller.BackLayer();
				wait = false;
			});
			
			while(wait){
				yield return 0;
			}
			confirm_load = true;
			state_.SetState<BattleSelectState.FriendMajorMainState>();
		}

		/// <summary>
		/// Opens the PP shortage popup over a black backdrop. The yes path re-applies the backdrop
		/// with different arguments before calling yes; the no path calls no without touching the
		/// backdrop.
		/// </summary>
		public void FriendMajorArcana_ppError(System.Action yes, System.Action no)
		{
			GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack
				, 0, 0, 0.7f, 5 );

			GameSystem.header.PpRecoverPopupStart(Header.Header.PpPopupType.ShortagePp, (i) =>
		    	{
					GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack
						, 0, 0, 0.7f, 20 );
					yes();
		       	},
		        (i) =>
		       	{
					no();
		        }
			);
		}
		/// <summary>
		/// Shows the not-enough-tickets text. Closing the popup removes the backdrop, then calls
		/// yes.
		/// </summary>
		public void FriendMajorArcana_rightError(System.Action yes)
		{
			GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack
				, 0, 0, 0.7f, 1 );
			string text = GameTextBank.GameTextList.GetTable("MyRoom", "MYROOM_BATTLE_TEXT_05").text;
			GameSystem.popup_manager.SetPopup(0, new Vector2(600, 350), true, false, text, (i) => {
				GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
				yes();
			 });
		}
		
		//キャンセルキー系
		//応援隊選択状態から戻る
		public IEnumerator FriendMajorArcanaState_cancel()
		{
			GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack
				, 0, 499, 0.7f, 2 );
			GameSystem.button_controller.NextLayer();
			yield return 0;
			
			friendmajor_.use_script_.gameObject.SetActive(false);
			PoolDespown(friendmajor_.use_trans_);
			friendmajor_.use_trans_ = null;
			friendmajor_.use_script_ = null;

			friendmajor_.confirm_script_.updatePP();

			GameSystem.button_controller.BackLayer();
			GameSystem.button_controller.BackLayer();
			confirm_load = false;
			state_.SetState<BattleSelectState.FriendMajorMainState>();
		}

		//応援隊選択状態からトップに戻る
		public IEnumerator FriendMajorArcanaState_top()
		{
			GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
			GameSystem.button_controller.NextLayer();

			//useウィンドウを消す
			friendmajor_.use_script_.gameObject.SetActive(false);
			PoolDespown(friendmajor_.use_trans_);
			friendmajor_.use_trans_ = null;
			friendmajor_.use_script_ = null;

			//応援confirmを消す
			int wait = 2;

			friendmajor_.confirm_script_.setEnd(delegate() {
				wait--;
			});
			friendmajor_.confirm_script_.close(true);

			//ジャックのやつを消す。
			jack_move_.StartAnimation(0, () =>
		                          {
				wait--;
				
			});
			while(0 != wait){
				yield return 0;
			}

			//ここから応援隊トップに導入する処理
			jack_baloon1_.gameObject.SetActive(false);//応援隊トップに行く時はfalseで
			jack_panel_.sortingOrder = 0;
			// Puts the character back at y 0. The raised y of 180 is set by the reserve and stage
			// screens.
			jack_tex_.transform.localPosition = new Vector3(jack_tex_.transform.localPosition.x, 0, 0) ;

			GameSystem.button_controller.BackLayer();
			GameSystem.button_controller.BackLayer();
			GameSystem.button_controller.BackLayer();
			
			state_.SetState<BattleSelectState.FriendMajorLoadState>();
		}

		/// <summary>
		/// Hides the loading icon and yields once per frame until the fade controller reports the
		/// fade is over.
		/// </summary>
		public IEnumerator Fadein()
		{
			GameSystem.scene_manager.ActiveLoadingIcon(false);
			GameSystem.fade_controller.FadeIn(0, 0.0f, 0.3f);
			while(GameSystem.fade_controller.IsFade()) {
				yield return 0;
			}
		}

		//称号外れ判定
		public IEnumerator loadDegreeRelease() {
			GameSystem.scene_manager.ActiveLoadingIcon(true);

			var api = new API.ReleaseTitleAPI(this);
			int error_code = 0;
			yield return StartCoroutine(api.RequestToPost());
			
			if (api == null) error_code = -1;
			else if (api.data != null) error_code = api.data.code;
			else if (api.error_data != null) error_code = api.error_data.code;
			else error_code = -1;

			GameSystem.scene_manager.ActiveLoadingIcon(false);
			if (error_code == 0) {
				//degree_には一応入れておく
				degree_ = api.data;
			} else {
				ButtonTemplate.DelegateFlag ok = delegate(int in_error_code) {
					StartCoroutine(loadDegreeRelease());
				};
				API.ErrorCodeList.ErrorCodePopup(error_code, 550, null, ok);
			}
		}

		/// <summary>
		/// 称号ポップアップが必要かどうか見る
		/// </summary>
		/// <returns>The degree release.</returns>
		public IEnumerator checkDegreeRelease() {
			if(AppGameData.temporary.release_degree_list.Count > 0) {
				API.DegreeListData l_data = AppGameData.temporary.release_degree_list[0];
				
				//解放称号のポップアップを出す
				degree_obj_.gameObject.SetActive(true);
				
				// Wraps the title name in NGUI bold and italic markup.
				string degree_text = string.Format("[b][i]{0}[/i][/b]",l_data.degreeName);
				string description_text =l_data.explanation;
				string bottom_text = string.Empty;
				if(l_data.reward) {
					bottom_text = GameTextBank.GameTextList.GetTable("Popup", "DEGREE_POP_TEXT_01").text;
				}else{
					bottom_text = string.Empty;
				}
				//リストから削除
				AppGameData.temporary.release_degree_list.RemoveAt(0);
				
				GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 199, 0.7f, 0);
				myroom_manager_script_.degree_pop.DegreePopupActive(200, description_text, degree_text, bottom_text, ReleaseTitleButton);
				while(myroom_manager_script_.degree_pop.PopupIsActive()) {
					yield return null;
				}
				
				//MyRoomより移植
				degree_obj_.gameObject.SetActive(false);
				
				//リストが0になるまで再帰
				while(AppGameData.temporary.release_degree_list.Count != 0) {
					yield return StartCoroutine(checkDegreeRelease());
				}
			}
			while (GameSystem.popup_manager.PopupIsActive()) {
				yield return null;
			}
		}
		//MyRoomコントローラより移植
		private void ReleaseTitleButton(int flag)
		{
			GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
			//全部消えたら外して再度リストを作る
			if(AppGameData.temporary.release_degree_list.Count == 0) {
				//再取得した称号リストを入れて置く
				AppGameData.temporary.degree_list.Clear();
				for(int i = 0; i < degree_.userTitle.Count ; i ++) {
					Academy.GameData.DegreeData title_data = new Academy.GameData.DegreeData();
					title_data.id = (int)(degree_.userTitle[i].degreeId);
					title_data.name = degree_.userTitle[i].degreeName;
					title_data.consonant_id = degree_.userTitle[i].page-1;
					title_data.sort_id = degree_.userTitle[i].sort-1;
					title_data.explanation = degree_.userTitle[i].explanation;
					AppGameData.temporary.degree_list.Add(title_data);
				}
			}
		}

		/// <summary>
		/// True whenever the user has a non-empty bigArcana value.
		/// </summary>
		public bool is_bigArcana()
		{
			return !string.IsNullOrEmpty(GameSystem.user.user_info.bigArcana);
		}
		
		//大アルカナのポップアップ
		//開始時（特典チェック）
		public IEnumerator bigarcana_checkPresent()
		{
			if(AppGameData.temporary.presentList != null && AppGameData.temporary.presentList.Count > 0)
			{
				GameSystem.MajorPopView view_data = null;
				view_data = GameSystem.instance.LoadMajorArcanaPop();
				if(view_data == null) {
					view_data = new GameSystem.MajorPopView();
				}

				bool visible_jackman = false ;
				var null_one = AppGameData.temporary.presentList.Find((API.SpecialBonusReward p)=>{return p.rewardType == 1;});
				if(null_one != null) {
					visible_jackman = true ;
				}
				MajorArcanaPresentPopup(visible_jackman, AppGameData.temporary.presentList) ;
				
				while(!bigarcana_present_finish)
				{
					yield return true;
				}
			}
			AppGameData.temporary.presentList = null;
		}
		//開始時（特典チェック）
		private void MajorArcanaPresentPopup(bool visible_jackman, List<API.SpecialBonusReward> presents) {
			ButtonTemplate.DelegateFlag ok_func = delegate(int f){
				System.Text.StringBuilder reward_text = new System.Text.StringBuilder();
				foreach(API.SpecialBonusReward reward in presents) {
					reward_text.AppendLine(reward.rewardName);
				}
				
				string popup_text = String.Format(GameTextBank.GameTextList.GetTable("Battle", "BATTLE_EVENT_BIGARCANA_ENTRY_REWARDS").text, reward_text.ToString());
				GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 499, 0.7f, 3);
				//ポップアップのサイズを人数に合わせる
				GameSystem.popup_manager.SetPopup(0, new Vector2(600, 350 + (30*reward_text.ToString().Split('\n').Length)), true, false, popup_text, null, null, null, true, 500, delegate(int flag) {
					bigarcana_alarm_ok_.DelegateClear();
					bigarcana_alarm_ok_.gameObject.SetActive(false);
					jack_ok_bg_.SetActive(false);
					
					//jackを消す演出
					GameSystem.button_controller.NextLayer();
					jack_move_.StartAnimation(0, () => {
						GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
						GameSystem.button_controller.BackLayer();
						jack_panel_.sortingOrder = 0;
						bigarcana_present_finish = true;
					});
				});
			};

			// With the character shown, ok_func waits for the OK button. Without it, ok_func is
			// called at once with the same layering set up.
			if(visible_jackman) {
				bigarcana_alarm_ok_.DelegateClear();
				bigarcana_alarm_ok_.SetDelegate(ok_func);

				bigarcana_alarm_ok_.gameObject.SetActive(true);
				this.gameObject.SetActive(true);
				jack_panel_.sortingOrder = 3;
				jack_ok_bg_.SetActive(true);
				jack_label_.text = GameTextBank.GameTextList.GetTable("MyRoom", "MYROOM_JACK_TEXT_06").text ;
				GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0,
				                                  0, 0.7f,
				                                  2);
				jack_move_.StartAnimation(1, null);
				button_list_move_.StartAnimation(1, null);
				friendmajor_.log_anime_.StartAnimation(1, null);//応援
			} else {
				jack_panel_.sortingOrder = 3;
				jack_ok_bg_.SetActive(true);
				//ジャック動かさずにボタンを押した処理
				ok_func(0);
			}
		}
		
		/// <summary>
		/// With false, the win flow is marked finished immediately. With true, the popup names the
		/// suit, degree and name of the arcana with id bigArcanaId, and closing it leads to
		/// MajorArcanaPopButton. Missing arcana data ends the flow after logging an error.
		/// </summary>
		private void MajorArcanaWinPopup(bool active) {
			if(active) {
				bigarcana_win_finish = false;
			} else {
				bigarcana_win_finish = true;
				return;
			}
			
			GameSystem.instance.SaveMajorArcanaPop(0, 1);//1に強制
			
			Academy.Arcana.ArcanaData data = GameSystem.arcana_manager.GetMajorArcanaData(GameSystem.user.user_info.bigArcanaId);
			if(data == null) {
				bigarcana_win_finish = true;
				Debug.LogError("arcana data is null.");
				return;
			}
			string popup_text = String.Format(GameTextBank.GameTextList.GetTable("MyRoom", "MAJOR_POP_TEXT_01").text,
			                                  GameSystem.arcana_manager.GetSuitData(data.suit).name, data.degree, data.name);
			GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0,
			                                  499, 0.7f,
			                                  2);
			GameSystem.popup_manager.SetPopup(0, new Vector2(600,300), true, false, popup_text, null, null, null, true, 500, MajorArcanaPopButton);
			jack_panel_.sortingOrder = 3;
		}
		
		//BigarcanaState側で使っているやつ
		public IEnumerator bigarcana_checkBigarcana()
		{
			//バナーを出す
			if(bigarcana_alarm_trans_ == null)
			{
				bigarcana_alarm_trans_ = PoolObjectCreate(bigarcana_alarm_);
				bigarcana_alarm_trans_.GetComponent<Academy.Common.EffectDepthSet>().ReSetSortingOrder(21);
				bigarcana_alarm_trans_.transform.parent = transform;
			}
			
			MajorArcanaAlert alert = GameSystem.instance.major_arcana_arert;
			if(alert.is_bigarcanaView) {
				if(alert.CheckAlert(true)) {
					bool wait = true;
					alert.OpenWindow(delegate() {
						wait = false;
					});
					while(wait)
					{
						yield return 0;
					}
				}
				//アラート画面に出現しても受けない場合もある
				if(alert.is_bigarcanaView) {
					bigarcana_alarm_trans_.gameObject.SetActive(true);
					jack_label_.text = GameTextBank.GameTextList.GetTable("MyRoom", "MYROOM_JACK_TEXT_03").text ;
				} else {
					alert.noBattle();
					bigarcana_alarm_trans_.gameObject.SetActive(false);
					CRI.AtomAudioPlayer.PlayBGM("BGM_MYROOM", true);//myroomではmyroombgmをさせる
				}
			} else {
				alert.noBattle();
				bigarcana_alarm_trans_.gameObject.SetActive(false);
			}
			
			yield return 0;
		}
		//トップに来たとき
		public IEnumerator bigarcana_checkWin(Action in_end)
		{
			GameSystem.MajorPopView view_data = null;
			view_data = GameSystem.instance.LoadMajorArcanaPop();
			if(view_data == null) {
				view_data = new GameSystem.MajorPopView();
			}
			if(GameSystem.user.user_info.bigArcanaHp == 0) {
				if(view_data.active_pop_ == 1) {
					MajorArcanaWinPopup(true);
				} else if(view_data.jack_active_pop_ == 1) {
					//ジャックのほうが前の版から残っていたら
					MajorArcanaPopButton(0);
				} else {
					bigarcana_win_finish = true;
				}
			} else {
				MajorArcanaWinPopup(false);
			}
			
			while(!bigarcana_win_finish)
			{
				yield return true;
			}
			in_end();
		}
		//終了時
		private void MajorArcanaPopButton(int flag) {
			GameSystem.instance.SaveMajorArcanaPop(0, 0);
			
			bigarcana_alarm_ok_.SetDelegate(delegate(int f){
				GameSystem.button_controller.NextLayer();
				bigarcana_alarm_ok_.DelegateClear();
				bigarcana_alarm_ok_.gameObject.SetActive(false);
				jack_ok_bg_.SetActive(false);
				
				//jackを消す演出
				jack_move_.StartAnimation(0, () => {
					GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
					GameSystem.button_controller.BackLayer();
					bigarcana_win_finish = true;
					jack_panel_.sortingOrder = 0;
				});
			});
			
			bigarcana_alarm_ok_.gameObject.SetActive(true);
			this.gameObject.SetActive(true);
			jack_panel_.sortingOrder = 3;
			jack_ok_bg_.SetActive(true);
			jack_label_.text = GameTextBank.GameTextList.GetTable("MyRoom", "MYROOM_JACK_TEXT_05").text ;
			GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0,
			                                  0, 0.7f,
			                                  2);
			jack_move_.StartAnimation(1, null);
			button_list_move_.StartAnimation(1, null);
			friendmajor_.log_anime_.StartAnimation(1, null);//応援
		}
		
		public IEnumerator SelectLoad()
		{
			yield return 0;
		}
		
		/// <summary>
		/// Restores the main menu: it chooses the character's line by whether a big arcana is set,
		/// slides the character, the button list and the log animation in, then waits half a
		/// second.
		/// </summary>
		public IEnumerator SelectView()
		{
			if(is_bigArcana()) {
				GameTextBank.TextTable text = GameTextBank.GameTextList.GetTable(TextBankSceneName, "MYROOM_JACK_TEXT_04");
				jack_label_.text = text.text;
			} else {
				jack_label_.text = GameTextBank.GameTextList.GetTable(TextBankSceneName, "MYROOM_JACK_TEXT_01").text;
			}
			jack_baloon1_.gameObject.SetActive(false);
			jack_panel_.sortingOrder = 0;
			jack_move_.StartAnimation(1, null);
			button_list_move_.StartAnimation(1, null);
			friendmajor_.log_anime_.StartAnimation(1, null);//応援
			yield return new WaitForSeconds(0.5f);
		}
		
		//バナー系
		public void onclick_selectButton(int index) {
			switch(index) {
				case 0 :
					is_tarot_battle = true;
					TarotBattle();
					break;
				case 1 :
					is_tarot_battle = false;
					Search();
					break;
				case 2:
					is_tarot_battle = false;
					ReserveBattle();
					break;
				case 3 :
					MemberSelect();
					break;
			}
		}
		//Select
		public void Tarot()
		{
			state_.SetState<BattleSelectState.TarotBattleState>();
		}
		/// <summary>
		/// Uses the flag set in Initialize to choose between the full stage list and the
		/// single-stage screen.
		/// </summary>
		private void Search()
		{
			if(this.is_stageListView) {
				state_.SetState<BattleSelectState.StageState>();
			} else {
				state_.SetState<BattleSelectState.StageNoState>();
			}
		}
		private void TarotBattle()
		{
			state_.SetState<BattleSelectState.TarotBattleState>();
		}
		private void ReserveBattle()
		{
			//予約リストの状態に行く
			state_.SetState<BattleSelectState.ReserveListState>();
		}
		private void MemberSelect()
		{
			GameSystem.scene_manager.NextScene(21, true);
		}
		
		//Reserveについては、functionをちまちま変えて再利用
		public IEnumerator ReserveLoad()
		{
			yield return 0;
		}
		/// <summary>
		/// Holds input while the character slides out. The slide's callback releases input and
		/// starts reserve_buttonCreate, and this coroutine itself returns after one frame without
		/// waiting.
		/// </summary>
		public IEnumerator ReserveView()
		{
			GameSystem.button_controller.NextLayer();
			//jack を消してからオブジェクトを作る
			jack_move_.StartAnimation(0, () =>
		                          {
				GameSystem.button_controller.BackLayer();
				StartCoroutine(reserve_buttonCreate());
				
				
			});
			yield return 0;
		}
		
		/// <summary>
		/// The pool is limited to one instance, created on the first visit and reused afterward.
		/// After OpenList it raises two input layers around the slide-in, and the slide-in callback
		/// lowers both.
		/// </summary>
		private IEnumerator reserve_buttonCreate() {
			if(reserve_battle_script_ == null) {
				PathologicalGames.PrefabPool poolobj = new PathologicalGames.PrefabPool(reserve_battle_object_.transform);
				poolobj.limitAmount = 1;
				PrefabPoolCreate(poolobj);
				
				Transform reserve_battle_trans = PoolObjectCreate(reserve_battle_object_.transform);
				reserve_battle_trans.localScale = Vector3.one;
				reserve_battle_script_ = reserve_battle_trans.GetComponent<ReserveBattle>();
				reserve_battle_script_.Initialize(this);
			}
			reserve_battle_script_.OpenList();
			
			GameSystem.button_controller.NextLayer();
			
			yield return 0;
			button_list_move_.StartAnimation(0, null);
			friendmajor_.log_anime_.StartAnimation(0, null);//応援
			
			jack_label_.text = GameTextBank.GameTextList.GetTable(TextBankSceneName, "MYROOM_JACK_TEXT_02").text;
			jack_baloon1_.gameObject.SetActive(true);
			jack_panel_.sortingOrder = 2;
			// SpArcanaSelect_view checks for this y of 180 to tell whether the character is
			// already raised.
			jack_tex_.transform.localPosition = new Vector3(jack_tex_.transform.localPosition.x, 180, 0) ;
			
			GameSystem.button_controller.NextLayer();
			jack_move_.StartAnimation(1, ()=> {
				GameSystem.button_controller.BackLayer();
				GameSystem.button_controller.BackLayer();
			});
		}
		
		/// <summary>
		/// Holds an input layer that ReserveBack_ releases only after the final slide-in, just
		/// before the state returns to SelectState.
		/// </summary>
		public void ReserveBack() {
			GameSystem.button_controller.NextLayer();
			
			jack_baloon1_.gameObject.SetActive(false);
			jack_move_.StartAnimation(0, ()=> {
				StartCoroutine(ReserveBack_());
			});
		}
		private IEnumerator ReserveBack_() {
			yield return 0;
			button_list_move_.StartAnimation(1, null);
			friendmajor_.log_anime_.StartAnimation(1, null);//応援
			
			
			yield return new WaitForSeconds(0.1f);
			jack_panel_.sortingOrder = 0;
			jack_tex_.transform.localPosition = new Vector3(jack_tex_.transform.localPosition.x, 0, 0) ;
			jack_move_.StartAnimation(1, ()=> {
				GameSystem.button_controller.BackLayer();
				state_.SetState<BattleSelectState.SelectState>();
			});
		}
		
		/// <summary>
		/// On the no path, the stage screen is unwound the same way useCancel does it: the list
		/// view returns to the list through noFunc with the backdrop re-applied, and the
		/// single-stage view sets return point 0 and closes the stage. no runs after that.
		/// </summary>
		public void BigArcana_ppError(System.Action yes, System.Action no) {
			GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack
				, 0, 0, 0.7f, 1 );
			
			GameSystem.header.PpRecoverPopupStart(Header.Header.PpPopupType.ShortagePp, (i) =>
		    	{
					GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack );
					yes();
					
		    	},
		        (i) =>
		    	{
					GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
					
					if(is_stageListView) {
						noFunc(0);
						GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 0, 0.7f
						                                  , 2);
					} else {
						backFunc(0);
						battlestage_.close();
						jack_panel_.sortingOrder = 1;
					}
					no();
		    	}
			);
			
		}
		/// <summary>
		/// Same unwinding as BigArcana_ppError, run from the shortage popup's close before yes.
		/// </summary>
		public void BigArcana_rightError(System.Action yes)
		{
			GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack
				, 0, 0, 0.7f, 1 );
			string text = GameTextBank.GameTextList.GetTable("MyRoom", "MYROOM_BATTLE_TEXT_05").text;
			GameSystem.popup_manager.SetPopup(0, new Vector2(600,350), true, false, text, (i) => {
				GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
				if(is_stageListView) {
					noFunc(0);
					GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 0, 0.7f, 2);
				} else {
					backFunc(0);
					battlestage_.close();
					jack_panel_.sortingOrder = 1;
				}
				yes();
			 });
		}
		/*****SELECT*********************************/
		
		
		//イベントリストの取得
		public IEnumerator SpArcanaSelect_load()
		{
			//ここでデータの取得をする
			current_eventInfo = null;
			GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 0, 0.7f, 1);
			SpArcanaSelect_.top_obj_.SetActive(true);
			event_battle_data = new List<EventBattleObject>();
			for(int i = 0; i < settings_.event_info.Count; i++) {
				Transform temp_trans = GameSystem.scene_controller.PoolObjectCreate(SpArcanaSelect_.prefab_);
				temp_trans.localScale = Vector3.one;
				temp_trans.localPosition = Vector3.zero;
				EventBattleObject temp_event = temp_trans.GetComponent<EventBattleObject>();
				yield return StartCoroutine(temp_event.setData(settings_.event_info[i], i, delegate(int flag){
					//選択されたイベントの情報をここから返す
					current_eventInfo = settings_.event_info[flag];
					StartCoroutine(sparcanaselect_next());
				}));
				SpArcanaSelect_.grid_.AddChild(temp_trans);
				event_battle_data.Add(temp_event);
			}

			//bannerLoadのすべての処理が終わるまで待つ
			bool wait = true;
			// Polls every frame until every row reports banner_load true. With no events the loop
			// runs once and ends.
			do {
				wait = false;
				for(int i = 0; i < settings_.event_info.Count; i++) {
					if(event_battle_data[i].banner_load != true) {
						wait = true;
					}
				}
				yield return 0;
			}while(wait);
			
			// The grid is switched off for a frame and back on before Reposition, so the newly
			// added rows are laid out and the scroll view starts from its reset position.
			SpArcanaSelect_.grid_.gameObject.SetActive(false);
			yield return 0;
			SpArcanaSelect_.grid_.gameObject.SetActive(true);
			SpArcanaSelect_.grid_.enabled = true;
			SpArcanaSelect_.grid_.Reposition();
			SpArcanaSelect_.grid_.gameObject.GetComponent<UIScrollView>().ResetPosition();
			
			SpArcanaSelect_.back_.DelegateClear();
			SpArcanaSelect_.back_.SetDelegate(SpArcanaSelect_back);
			// The Android back key is disabled here. SpArcanaSelect_view points it at back_ only
			// after the slide-in finishes.
			android_back_key_.SetSendMessageObject(null, "OnClick");
			
			//球数を表示する
			SpArcanaSelect_.amethyst_num_.text = string.Empty + GameSystem.user.header_data.user_item_.amethyst;
			
			string text = GameTextBank.GameTextList.GetTable("Event", "EVENT_BATTLE_TICKET_NUM").text;
			int ticket_num = GameSystem.user.item_data.event_battle_ticket;
			SpArcanaSelect_.ticket_num_.text = string.Format(text, ticket_num);
			yield return 0;
		}
		/// <summary>
		/// If the character is not already at the raised y of 180, it plays jack_move_ 0 and waits
		/// 0.3 seconds before moving the character up. The list then slides in while input is held.
		/// </summary>
		public IEnumerator SpArcanaSelect_view()
		{
			//ジャックが着てなかったら出す
			Vector3 position = jack_tex_.transform.localPosition;
			if((int)position.y != 180) {
				//これで出現
				jack_move_.StartAnimation(0, null);
				yield return new WaitForSeconds(0.3f);
			}
			//ジャックのフキダシ
			jack_baloon1_.gameObject.SetActive(true);
			jack_text_.text = GameTextBank.GameTextList.GetTable("Event", "EVENT_BATTLE_SELECT_JACK_TEXT").text;
			jack_panel_.sortingOrder = 2;
			jack_tex_.transform.localPosition = new Vector3(jack_tex_.transform.localPosition.x, 180, 0) ;
			jack_move_.StartAnimation(1, null);
			
			GameSystem.button_controller.NextLayer();
			TweenPosition top_tween = SpArcanaSelect_.top_obj_.GetComponent<TweenPosition>();
			top_tween.enabled = true;
			top_tween.PlayForward();
			bool event_move_wait = true;
			top_tween.SetOnFinished(new EventDelegate.Callback(()=>{
				event_move_wait = false;
			}));
			
			while(event_move_wait) {
				yield return 0;
			}
			GameSystem.button_controller.BackLayer();
			android_back_key_.SetSendMessageObject(SpArcanaSelect_.back_.gameObject, "OnClick");
			yield return 0;
		}
		
		private void SpArcanaSelect_back(int flag)
		{
			StartCoroutine(sparcanaselect_back_());
		}
		
		/// <summary>
		/// Reverses what SpArcanaSelect_view did: the balloon, the character position and the list
		/// slide. It then destroys the rows, removes the backdrop and returns to SelectState. It
		/// raises one input layer and lowers two.
		/// </summary>
		private IEnumerator sparcanaselect_back_()
		{
			GameSystem.button_controller.NextLayer();//3
			android_back_key_.SetSendMessageObject(null, "OnClick");
			jack_baloon1_.gameObject.SetActive(false);
			jack_move_.StartAnimation(0, null);
			yield return new WaitForSeconds(0.3f);
			jack_panel_.sortingOrder = 0;
			jack_tex_.transform.localPosition = new Vector3(jack_tex_.transform.localPosition.x, 0, 0) ;
			
			TweenPosition top_tween = SpArcanaSelect_.top_obj_.GetComponent<TweenPosition>();
			top_tween.enabled = true;
			top_tween.PlayReverse();
			bool event_move_wait = true;
			top_tween.SetOnFinished(new EventDelegate.Callback(()=>{
				event_move_wait = false;
			}));
			
			while(event_move_wait) {
				yield return 0;
			}
			GameSystem.button_controller.BackLayer();//4
			
			GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
			SpArcanaSelect_destroy();
			
			GameSystem.button_controller.BackLayer();//3
			state_.SetState<BattleSelectState.SelectState>();
		}
		
		/// <summary>
		/// Runs after a row click, with current_eventInfo already set. The list slides away and its
		/// rows are destroyed before SpArcanaState begins, and that state can still read the pick
		/// through event_info.
		/// </summary>
		private IEnumerator sparcanaselect_next()
		{
			android_back_key_.SetSendMessageObject(null, "OnClick");
			GameSystem.button_controller.NextLayer();

			TweenPosition top_tween = SpArcanaSelect_.top_obj_.GetComponent<TweenPosition>();
			top_tween.enabled = true;
			top_tween.PlayReverse();
			bool event_move_wait = true;
			top_tween.SetOnFinished(new EventDelegate.Callback(()=>{
				event_move_wait = false;
			}));
			while(event_move_wait) {
				yield return 0;
			}
			GameSystem.button_controller.BackLayer();

			SpArcanaSelect_destroy();
			
			GameSystem.button_controller.BackLayer();
			state_.SetState<BattleSelectState.SpArcanaState>();
		}
		
		/// <summary>
		/// Rows are destroyed with GameObject.Destroy after their own destroy() runs; they are not
		/// despawned. With no rows loaded it only hides top_obj_, and OnDestroy calls it on every
		/// teardown.
		/// </summary>
		private void SpArcanaSelect_destroy()
		{
			// バナー情報の初期化
			if(event_battle_data != null && event_battle_data.Count > 0) {
				List<Transform> grid_childs = SpArcanaSelect_.grid_.GetChildList();
				for(int i = 0; i < grid_childs.Count; i++) {
					SpArcanaSelect_.grid_.RemoveChild(grid_childs[i]);
					EventBattleObject event_battle = grid_childs[i].GetComponent<EventBattleObject>();
					event_battle.destroy();
					GameObject.Destroy(grid_childs[i].gameObject);
				}
				event_battle_data.Clear();
				SpArcanaSelect_.back_.DelegateClear();
			}
			//オブジェクトを消す
			SpArcanaSelect_.top_obj_.SetActive(false);
		}
		
		public Academy.SpecialEvent.SpecialEventSelectables selectables
		{
			get  { return spArcana_.selectables_; }
		}
		public Academy.SpecialEvent.SpecialEventYesnotables yesnotables
		{
			get  { return spArcana_.yesnotables_; }
		}
		public SpArcanaPopup sp_arcana_popup
		{
			get  { return spArcana_.sp_arcana_popup_; }
		}
		
		/// <summary>
		/// Another name for jack_label_, used by the event flow.
		/// </summary>
		public UILabel     jack_text_
		{
			get  {
				return jack_label_;
				}
		}

		public UITexture   jack_texture_
		{
			get {
				return jack_tex_;
			}
		}

		/// <summary>
		/// Null before a row is picked and after SpArcanaSelect_load resets it.
		/// </summary>
		public API.EventBattleInfo event_info
		{
			get  { return current_eventInfo; }
		}
		
		//4章Jack用
		public void SetSpArcanaJack(bool active) {
			jack_blackback_.gameObject.SetActive(active);
			if(active) {
				jack_blackback_.SendMessage("Start");
			}
			
			//depthを操作して上下を調節する
			if(active) {
				jack_texture_.depth = 21;
				jack_baloon1_.depth = 22;
				jack_baloon2_.depth = 23;
				jack_text_.depth = 24;
				jack_baloon3_.depth = 25;
				jack_panel_.sortingOrder = 2 ;
			} else {
				jack_texture_.depth = 0;
				jack_baloon1_.depth = 3;
				jack_baloon2_.depth = 4;
				jack_text_.depth = 5;
				jack_baloon3_.depth = 6;
				jack_panel_.sortingOrder = 0 ;
			}
		}
		
		
		/// <summary>
		/// Known event codes map to text entries, and 70000 uses a different message when is_battle
		/// is true. Any other code leaves the text empty and goes to the generic API error popup;
		/// for example, 70002 is not listed.
		/// </summary>
		public void ShowPopup(int error_code, bool is_battle = false)
		{
			string text = string.Empty;
			switch(error_code)
			{
				case 70000 :
					// アラート画面に出ているボタンが有効な時間外
					if(is_battle) {
						text =  GameTextBank.GameTextList.GetTable("Event", "EVENT_OUTSIDE_ARCANA_TIME").text ;
					} else {
						text =  GameTextBank.GameTextList.GetTable("Event", "EVENT_OUTSIDE_PERIOD_OF_TIME").text ;
					}
					break;
				case 70001 :
					// インデックス番号が存在していない
					text =  GameTextBank.GameTextList.GetTable("Event", "EVENT_DATA_EXCEPTION").text ;
					break;
				case 70003 :
					// 既に2回目のシナリオをもらっている
					text =  GameTextBank.GameTextList.GetTable("Event", "EVENT_ALREADY_AGAIN_SPECIAL_PRINT").text ;
					break;
				case 70004 :
					// プリントを入手していない
					text =  GameTextBank.GameTextList.GetTable("Event", "EVENT_NOT_YET_GET_SP_PRINT").text ;
					break;
				case 70005 :
					// イベント戦場挑戦権不足
					text =  GameTextBank.GameTextList.GetTable("Event", "EVENT_SHORTAGE_TICKET").text ;
					break;
				case 70006 :
					// 既にSP特典情報を他のデバイスから取得済みエラー
					text =  GameTextBank.GameTextList.GetTable("Event", "EVENT_ALREADY_SP_REWARD_INFO").text ;
					break;
				case 70007 :
					// 球数不足
					text =  GameTextBank.GameTextList.GetTable("Event", "EVENT_SHORTAGE_AMETHYST").text ;
					break;
				case 20120 :
					// 投票失敗
					text =  GameTextBank.GameTextList.GetTable("Event", "EVENT_VOTE_ERROR").text ;
					break;
				default :
					text = string.Empty;
					break;
			}

			if(text.Length > 0) {
				SetPopup(text);
			} else {
				SetApiErrorPopup(error_code);
			}
		}
		/// <summary>
		/// Opens the message over a black backdrop. OnClosePopup removes the backdrop and clears
		/// active_event_popup.
		/// </summary>
		public void SetPopup(string text)
		{
			GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 1000, 0.7f, 5);
			GameSystem.popup_manager.SetPopup(0, new Vector2(600,350), true, false, text, null, null, null, true, 400, OnClosePopup);
			active_event_popup = true;
		}

		public void SetApiErrorPopup(int code) {
			API.ErrorCodeList.ErrorCodePopup(code, 400, null, OnClosePopup);
			active_event_popup = true;
		}
		
		private void OnClosePopup(int flag)
		{
			GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
			active_event_popup = false;
		}
		
		//戦場選択
		public IEnumerator StageLoad(){
			stage_.SetActive(true);
			
			GameSystem.button_controller.NextLayer();
			int useTicket = 0;
			bool escapeBigArcana = false;
			if(AppGameData.temporary.battle_bigArcanaEscape == 1)
			{
				AppGameData.temporary.battle_bigArcanaEscape = 0;
				escapeBigArcana = true;
			}
			yield return StartCoroutine(battlestage_.loadStageData(useTicket, escapeBigArcana));
			
		}
		
		/// <summary>
		/// Slides the character out, then waits until battlestage_ has a list. It then raises the
		/// character, opens the stage list with the choice, back and close callbacks, and records
		/// the return point.
		/// </summary>
		public IEnumerator StageView(){
			jack_move_.StartAnimation(0, null);//jack消す演出
			yield return new WaitForSeconds(0.3f);
			
			while(battlestage_.getList() == null) {
				yield return 0;
			}
			
			button_list_move_.StartAnimation(0, null);
			friendmajor_.log_anime_.StartAnimation(0, null);//応援
			jack_baloon1_.gameObject.SetActive(true);
			jack_panel_.sortingOrder = 2;
			jack_tex_.transform.localPosition = new Vector3(jack_tex_.transform.localPosition.x, 180, 0) ;
			
			jack_move_.StartAnimation(1, null);//jack出す演出
			GameSystem.button_controller.BackLayer();
			
			GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 0, 0.7f, 2);
			battlestage_.open(true, choiceFunc, backFunc, closeFunc);
			// Stores 8 unless 3 is already stored (see setReturnPoint).
			setReturnPoint(8);
			
			string text = GameTextBank.GameTextList.GetTable(TextBankSceneName, "MYROOM_JACK_TEXT_07").text;
			jack_label_.text = text;

			yield return 0;
		}
		
		private IEnumerator StageLoadBigarcana()
		{
			state_.SetState<BattleSelectState.BigArcanaState>();
			yield return 0;
		}
		
		/// <summary>
		/// Every stage choice goes through viewPpRightCancel. Its three callbacks lead to the PP
		/// check, the ticket check or a cancel.
		/// </summary>
		private void choiceFunc(int index)
		{
			stage_index = index;
			stage_yes(stage_index);
		}

		private void stage_yes(int flag)
		{
			StartCoroutine(battlestage_.viewPpRightCancel(stage_index, usePP, useRight, useCancel, "Battle"));
		}
		private void usePP(int flag)
		{
			usePP_yes(0);
		}
		private void useRight(int flag)
		{
			useRight_yes(0);
		}
		/// <summary>
		/// The list view only resets the selection and keeps the list open. The single-stage view
		/// sets return point 0, closes the stage and lowers the character panel.
		/// </summary>
		private void useCancel(int flag)
		{
			if(is_stageListView) {
				noFunc(0);
			} else {
				backFunc(0);
				battlestage_.close();
				jack_panel_.sortingOrder = 1 ;
			}
		}

		private void stage_no(int flag)
		{
			GameTextBank.TextTable text = GameTextBank.GameTextList.GetTable(TextBankSceneName, "MYROOM_JACK_TEXT_07");
			jack_label_.text = text.text;
		}

		/// <summary>
		/// If current PP is below the stage's use_pp, the recovery popup opens and the raised input
		/// layer stays in place. Recovering leads back here to check again, and declining releases
		/// the layer and unwinds the stage screen. With enough PP, for example 30 PP against a cost
		/// of 10, the layer is released at once and yesFunc runs with is_useTicket false.
		/// </summary>
		private void usePP_yes(int flag)
		{
			API.BattleStageInfo info = battlestage_.getStageInfo(stage_index);
			GameSystem.button_controller.NextLayer();
			
			int current_pp = GameSystem.user.parameter.pp;
			
			if(current_pp < info.use_pp) {
				GameSystem.header.PpRecoverPopupStart(Header.Header.PpPopupType.ShortagePp, (i) => {
					pp_recovery_done();
				}, (i) => {
					GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 299, 0.7f, 0);
					GameSystem.button_controller.BackLayer();
					if(is_stageListView) {
						noFunc(0);
					} else {
						backFunc(0);
						battlestage_.close();
						jack_panel_.sortingOrder = 1;
					}
				});
				GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 299, 0.7f, 
				                                  3);
				return;
			}

			GameSystem.button_controller.BackLayer();
			
			is_useTicket = false;
			yesFunc(stage_index);
		}
		/// <summary>
		/// Releases the layer from the first attempt and holds a new one for a single frame.
		/// usePP_yes then re-checks PP with the same layer count as the first attempt.
		/// </summary>
		private void pp_recovery_done() {
			GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 299, 0.7f, 0);
			GameSystem.button_controller.BackLayer();
			GameSystem.button_controller.NextLayer();
			StartCoroutine(pp_recovery_wait());
		}
		private IEnumerator pp_recovery_wait() {
			yield return 0;
			GameSystem.button_controller.BackLayer();
			usePP_yes(0);
		}
		
		/// <summary>
		/// Puts the ticket cost into the character's text and asks whether to pay with tickets
		/// instead.
		/// </summary>
		private void usePP_no(int flag)
		{
			API.BattleStageInfo info = battlestage_.getStageInfo(stage_index);

			GameTextBank.TextTable text = GameTextBank.GameTextList.GetTable("Battle", "STAGESELECT_TEXT_02");
			string text_ = text.text;
			text_ = string.Format(text_, info.use_ticket);
			jack_label_.text = text_;
			
			StartCoroutine(battlestage_.viewYesNo(true, useRight_yes, useRight_no));
		}
		
		//yesに入る前にpp等を引いておく
		private void useRight_yes(int flag)
		{
			API.BattleStageInfo info = battlestage_.getStageInfo(stage_index);
			string text;
			int ticket_num = GameSystem.user.item_data.battle_right;
			if(ticket_num < info.use_ticket) {
				//「バトル券」が足りない時
				//不足のポップアップ
				text = GameTextBank.GameTextList.GetTable("Battle", "STAGESELECT_TEXT_03").text;
				
				GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 0, 0.7f, 4);
				GameSystem.popup_manager.SetPopup(0, new Vector2(600,350), true, false, text, (int flag2) => {
					
					GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 0, 0.7f, 2);
					if(is_stageListView) {
						noFunc(0);
					} else {
						backFunc(0);
						battlestage_.close();
						jack_panel_.sortingOrder = 1;
					}
				});
				return;
			}
			is_useTicket = true;
			yesFunc(stage_index);
		}
		
		private void useRight_no(int flag)
		{
			if(is_stageListView) {
				noFunc(0);
			} else {
				backFunc(0);
				battlestage_.close();
				jack_panel_.sortingOrder = 1;
			}
		}

		
		/// <summary>
		/// Stores the ticket flag and the chosen stage's info for the next state. When
		/// battlestage_.getErrorCode() returns 1, the flow goes to BigArcanaState instead of
		/// StageAPIState.
		/// </summary>
		private void yesFunc(int index)
		{
			stage_index = index;
			AppGameData.temporary.battle_useTicket = 0;
			if(is_useTicket) {
				AppGameData.temporary.battle_useTicket = 1;
			}
			
			AppGameData.temporary.battle_selectStageInfo = battlestage_.getStageInfo(stage_index);
			if(battlestage_.getErrorCode() == 1) {
				StartCoroutine(StageLoadBigarcana());
			} else {
				state_.SetState<BattleSelectState.StageAPIState>();
			}
		}
		/// <summary>
		/// Clears the selection back to -1 and restores the list's back button and prompt text,
		/// leaving the list open for another choice.
		/// </summary>
		private void noFunc(int index)
		{
			stage_index = -1;
			battlestage_.resetBackButton_List();
			GameTextBank.TextTable text = GameTextBank.GameTextList.GetTable(TextBankSceneName, "MYROOM_JACK_TEXT_07");
			jack_label_.text = text.text;
		}
		private void backFunc(int index)
		{
			setReturnPoint(0);
		}
		/// <summary>
		/// A stored return point of 3 is cleared and leads to scene 9. Otherwise, arriving from
		/// scene 19 returns there. Otherwise the stage panel closes and SelectState resumes, after
		/// the character slides out in list view or at once in the single-stage view.
		/// </summary>
		private void closeFunc(int index)
		{
			int return_point = AppGameData.temporary.battle_returnPoint;
			if(return_point == 3) {
				AppGameData.temporary.battle_returnPoint = 0;
				AppGameData.temporary.arcana_battle_container.battle_environment.return_point = 0;
				GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
				GameSystem.scene_manager.NextScene(9, true);
			
			} else if(GameSystem.scene_manager.before_scene_id == 19) {
				//19は応援隊
				AppGameData.temporary.battle_returnPoint = 0;
				AppGameData.temporary.arcana_battle_container.battle_environment.return_point = 0;
				GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
				GameSystem.scene_manager.NextScene(19, true);
				
			} else {
				//ジャック画像を表示するようにする
				GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
				jack_panel_.sortingOrder = 0 ;
				jack_tex_.transform.localPosition = new Vector3(jack_tex_.transform.localPosition.x, 0, 0) ;
				
				//Jackを消す演出
				if(is_stageListView) {
					jack_move_.StartAnimation(0, () => {

						state_.SetState<BattleSelectState.SelectState>();
						stage_.SetActive(false);
					});
					
				} else {
					state_.SetState<BattleSelectState.SelectState>();
					stage_.SetActive(false);
					
				}
			}
		}
		
		public bool getUseTicket()
		{
			return is_useTicket;
		}
		
		public int getStageIndex()
		{
			return stage_index;
		}
		public API.BattleStageInfo getStageInfo(int index) {
			return battlestage_.getStageInfo(index);
		}
		
		/// <summary>
		/// A stored 3 cannot be overwritten by later calls; only closeFunc clears it. For example,
		/// with 3 stored, setReturnPoint(8) leaves 3. With 0 stored, 8 is written both to the
		/// temporary value and to the battle container.
		/// </summary>
		private void setReturnPoint(int point)
		{
			if(AppGameData.temporary.battle_returnPoint == 3)
			{
				return;
			}
			AppGameData.temporary.battle_returnPoint = point;
			AppGameData.temporary.arcana_battle_container.battle_environment.return_point = point;//戦場
		}
		
		/// <summary>
		/// Same load as StageLoad. Its input layer is lowered by StageNoView.
		/// </summary>
		public IEnumerator StageNoLoad(){
			stage_.SetActive(true);
			
			GameSystem.button_controller.NextLayer();
			int useTicket = 0;
			bool escapeBigArcana = false;
			if(AppGameData.temporary.battle_bigArcanaEscape == 1)
			{
				AppGameData.temporary.battle_bigArcanaEscape = 0;
				escapeBigArcana = true;
			}
			yield return StartCoroutine(battlestage_.loadStageData(useTicket, escapeBigArcana));
		}
		/// <summary>
		/// Skips the character slide, opens the stage screen in yes/no-only form and chooses stage
		/// 0 at once, so the PP or ticket prompt appears without a list. It records return point 1.
		/// </summary>
		public IEnumerator StageNoView(){
			while(battlestage_.getList() == null) {
				yield return 0;
			}
			GameSystem.button_controller.BackLayer();
			
			GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 0, 0.7f, 2);
			jack_panel_.sortingOrder = 2;
			battlestage_.open(true, choiceFunc, backFunc, closeFunc);
			//選択肢は一つだから
			battlestage_.yesnoOnly();
			choiceFunc(0);
			setReturnPoint(1);
			yield return 0;
		}
		
		public override void ChangeScene()
		{
			base.ChangeScene();
		}
		
		/// <summary>
		/// Destroys the binder textures and the decoded atlases, clears the select-button
		/// delegates, despawns the pooled helpers, removes the event rows and any open item-use
		/// popup, and then drops its references.
		/// </summary>
		public override void OnDestroy()
		{
			base.OnDestroy();
			
			foreach(var file in binders_)
			{
				if(file.binder_ != null){
					// Only ui_tex is destroyed here, and only when the binder itself is set.
					UnityEngine.Object.Destroy(file.binder_.ui_tex);
				}
			}
			
			for(int i = 0; i < select_buttons_.Length; i++) {
				select_buttons_[i].DelegateClear();
			}
			
			if(reserve_battle_script_ != null) {
				PoolDespown(reserve_battle_script_.transform);
			}

			if(myroom_manager_script_ != null) {
				PoolDespown(myroom_manager_script_.transform);
			}
			
			if(degree_obj_ != null) {
				PoolDespown(degree_obj_);
			}
			
			if(bigarcana_alarm_trans_ != null) {
				PoolDespown(bigarcana_alarm_trans_);
			}
			
			if(atlas_texs_ != null) {
				for(int i = 0; i < atlas_texs_.Length ; i++) {
					UnityEngine.GameObject.Destroy(atlas_texs_[i]);
				}
				atlas_texs_ = null;
			}
			
			SpArcanaSelect_destroy();

			if(friendmajor_.use_script_ != null) {
				friendmajor_.use_script_.destroy();
				friendmajor_.use_script_.gameObject.SetActive(false);
				PoolDespown(friendmajor_.use_trans_);
				friendmajor_.use_trans_ = null;
				friendmajor_.use_script_ = null;
			}
			state_ = null;
			binders_ = null;
			button_list_move_ = null;
			event_battle_button_obj_ = null;
			nonevent_battle_button_obj_= null;
			event_button_tex_ = null;
			event_battle_button_ = null;
			nonevent_battle_button_ = null;
			ticket_ = null;
			ticket_num_ = null;
			right_ticket_num_ = null;
			select_buttons_ = null;
			
			stage_ = null;
			battlestage_ = null;
			
			jack_move_ = null;
			reserve_battle_script_ = null;
			myroom_manager_obj_ = null;
			atlass_ = null;
			
			bigarcana_alarm_ = null;
			bigarcana_alarm_ok_ = null;
			
			reserve_battle_object_ = null;
			
			jack_panel_ = null ;
			jack_label_ = null;
			jack_blackback_ = null;
			jack_baloon1_ = null;
			jack_baloon2_ = null;
			jack_baloon3_ = null;
			jack_tex_ = null ;
			jack_ok_ = null ;
			jack_ok_bg_ = null ;
			
			badge_script_ = null ;
			android_back_key_ = null ;
			jack_ok_android_back_key_ = null ;
			
			atlas_texs_ = null;
			settings_ = null;
			
			bigarcana_alarm_trans_ = null;
			myroom_manager_script_ = null ;
			degree_obj_ = null ;
			degree_ = null ;
		}
		
		#endregion
	}
}

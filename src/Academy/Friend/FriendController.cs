/*
 * Runs the friend scene. Initialize builds the list, search panel and search window from prefabs
 * and registers them in object_list_. It gives each one a rising panel depth and hides it, then
 * builds the detail view and popups outside that list and hooks up the tab, refresh and pulldown
 * delegates. A tab press goes through ChangeTab: it hides every registered panel, clears and
 * despawns the friend list, updates the tab visuals and badges, and hands control to friend_state_
 * by setting a connection state. ChangeScene despawns and destroys the pool and closes each
 * registered object, and OnDestroy frees the atlas texture that loadAtlas decoded.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Academy;
using Academy.UI;
using Academy.Common;
using Academy.Friend;
using Academy.CharacterDetail;

//---------------
//フレンドシーン全体を制御するクラス
namespace Academy.Friend{
	public class FriendController : Academy.Common.SceneControllerBase{
		/// <summary>
		/// Entries are indexed by the tab type cast to int, and TabSetUp reads indices 0 to 3, so
		/// this list and the two sprite lists below each need at least four entries in tab-type
		/// order.
		/// </summary>
		[SerializeField]List<TabData> tab_list_ = new List<TabData>();//タブのデータ達
		[SerializeField]List<UISprite> active_tab_list_ = new List<UISprite>();//アクティブ時の画像リスト
		[SerializeField]List<GameObject> inactive_tab_list_ = new List<GameObject>();//非アクティブ時の画像リスト
		[SerializeField]FriendListObject friend_list_object_prefab_;//フレンドリストのプレハブ
		[SerializeField]FriendSearchObject friend_search_object_prefab_;//フレンド検索対象のプレハブ
		[SerializeField]FriendSearchWindow friend_search_window_prefab_;//フレンド検索用ウィンドウのプレハブ
		[SerializeField]ButtonData sort_button_;//ソートボタンの取得
		[SerializeField]FriendState friend_state_;//フレンドシーンのステート管理
		[SerializeField]FriendAutoFriendListConnectionState auto_friend_list_state_;//フレンドリストの自動更新クラス
		[SerializeField]FriendTabBach approval_pending_list_num_;//承認待ち件数
		[SerializeField]FriendTabBach applying_list_num_;//申請中件数
		[SerializeField]MoveCurveAnimation offset_move_;//オフセット移動
		[SerializeField]Transform parent_;//生成物の親
		[SerializeField]Transform search_window_parend_;//生成物の親
		[SerializeField]GameObject friend_cnt_obj_;//1番上に出ているフレンドのカウントモノ
		[SerializeField]SpriteNumber friend_now_count_;//フレンドの現在数
		[SerializeField]SpriteNumber friend_max_count_;//フレンドの上限数
		[SerializeField]CharacterDetailController character_detail_controller_prefab_;//キャラ詳細のプレハブ
		[SerializeField]UITexture bg_texture_;//背景
		[SerializeField]SetBinderTexture binder_texture_;//テクスチャのバインダー
		[SerializeField]public FriendSelectBox selectbox_script_;//選択ボックス
		[SerializeField]PulldownButton pulldown_script_;//プルダウンボタン
		[SerializeField]UILabel partner_count_label;                                        //人出ラベルの制御
		[SerializeField]ArcanaBattle.BattleSelect.FriendMajorCheckItemPopup friend_major_check_item_popup_prefab_;//大アルプレゼントポップアップのプレハブ
		[SerializeField]MyRoom.MyRoomDegreePopup degree_pop_prefab_;// PARTNER_PAGE ドクロポップアッププレハブ
		[SerializeField]public ArcanaBattle.BattleSelect.FriendMajorPresentPopup friendmajor_present_popup_;
		[SerializeField]UI.DecisionButton update_list_button_;
		[SerializeField]InputKeyBoard input_key_board_;

		[SerializeField]MyselfBigArcanaConfirm myself_confirm_;
		[SerializeField]Material myself_confirm_material_;
		/// <summary>
		/// Set only in Initialize, yet most methods below use it directly, so Initialize must run
		/// before any of them.
		/// </summary>
		FriendListObject friend_list_object_;

		public FriendListObject friend_list_object { get{ return friend_list_object_; } private set{ friend_list_object_ = value; } }
		public FriendSearchObject friend_search_object { get; private set; }
		public FriendSearchWindow friend_search_window { get; private set; }
		public ButtonData sort_button {
			get{ return sort_button_; }
		}
		public FriendTabBach approval_pending_bach {
			get{ return approval_pending_list_num_; }
		}
		public FriendTabBach applying_list_bach {
			get{ return applying_list_num_; }
		}
		public MoveCurveAnimation offset_move {
			get{ return offset_move_; }
		}

		FriendTabButton.TabType current_tab_;
		public FriendTabButton.TabType current_tab{
			get{ return current_tab_; }
		}


		/// <summary>
		/// These cache the last values written to the label so that SetPartner can skip unchanged
		/// updates; both start at 0, so a first call with (0, 0) leaves the label as it is.
		/// </summary>
		uint partner_count_;
		uint partner_max_count_;
		string partner_count_format_;
		public SpriteNumber friend_now_count{
			get{ return friend_now_count_; }
		}
		public SpriteNumber friend_max_count{
			get{ return friend_max_count_; }
		}

		public UITexture bg_texture{
			get{ return bg_texture_; }
		}
		public CharacterDetailController character_detail_controller { get; private set; }
		public SetBinderTexture binder_texture{
			get{ return binder_texture_; }
		}


		/// <summary>
		/// Holds the texture that loadAtlas decodes, and OnDestroy destroys it.
		/// </summary>
		Texture atlas_texs_;


		//IE:大アルプレゼント
		public ArcanaBattle.BattleSelect.FriendMajorCheckItemPopup friend_major_check_item_popup { get; private set; }
		public MyRoom.MyRoomDegreePopup degree_pop { get; private set; }
		public int use_ticket_major_arcana { get; set; }
		public FriendAutoFriendListConnectionState auto_friend_list_state{
			get{ return auto_friend_list_state_; }
		}

		string introduction_temp_;
		/// <summary>
		/// 直前に編集していた自己紹介文
		/// </summary>
		public string introduction_text {
			get{ return introduction_temp_; }
			set{ introduction_temp_ = value; }
		}

		/// <summary>
		/// 大アルカナ 状態格納用
		/// </summary>
		public API.BattleGetFriendMajorStatusData myselfBigArcanaStatus {
			get;
			set;
		}
		/// <summary>
		/// 自分の大アル確認ポップ
		/// </summary>
		public MyselfBigArcanaConfirm myself_confirm { get{ return myself_confirm_; } }
			
		/// <summary>
		/// True only between StartEditIntroduction and EndEditIntroduction.
		/// </summary>
		public bool avoid_list_clear { get; set; }

		[Serializable]
		public class TabData{
			public UISprite sprite_;
			public FriendTabButton button_;
			public BoxCollider collider_;
		}

		[Serializable]
		public class ButtonData{
			public DecisionButton button_;
			public UISprite now_;
			public UISprite next_;
			public MoveCurveAnimation animation_;
		}

		[Serializable]
		public class MyselfBigArcanaConfirm{
			public GameObject top_;
			public GameObject jack_;
			public MoveCurveAnimation jack_move_;
			public UILabel jack_label_;
			public UITexture jack_tex_;
			public ArcanaBattle.BattleSelect.FriendMajorConfirm confirm_script_;

			public Transform prefab_FriendMajorCheckItemPopup_;
			public Transform use_trans_;
			public ArcanaBattle.BattleSelect.FriendMajorCheckItemPopup use_script_;

			public bool is_FriendHelp;
			public bool is_useTicket;
			public bool is_freeTicket;
		}

		public override void Initialize (){
			base.Initialize();
			PoolCreate("FriendController",gameObject,true);

			//フレンドリストの初期化
			friend_list_object = CreateObject<FriendListObject>(friend_list_object_prefab_, parent_);
			//フレンド検索対象の初期化
			friend_search_object = CreateObject<FriendSearchObject>(friend_search_object_prefab_, parent_);
			//フレンド検索対象の初期化
			friend_search_window = CreateObject<FriendSearchWindow>(friend_search_window_prefab_, search_window_parend_);
			// At zero scale the window is invisible until something scales it up.
			friend_search_window.transform.localScale = Vector3.zero;

			//フレンドリストのリストの深度調整
			int depth = 2;
			foreach(FriendObjectBase item in object_list_){
				item.Preparation(this);
				item.SetPanelDepth(depth);
				item.Hide(FriendObjectBase.HideStates.Hide);
				++depth;
			}

			//詳細控えるの作成
			character_detail_controller = DetailCreateObject<CharacterDetailController>(character_detail_controller_prefab_, transform);
			character_detail_controller.Initialize();

			//テクスチャの読み込み
			StartCoroutine(loadAtlas());

			//IE:大アルプレゼント
			degree_pop = DetailCreateObject<MyRoom.MyRoomDegreePopup>(degree_pop_prefab_, transform);
			degree_pop.gameObject.SetActive(false);

			friend_major_check_item_popup = DetailCreateObject<ArcanaBattle.BattleSelect.FriendMajorCheckItemPopup>(friend_major_check_item_popup_prefab_, transform);
			friend_major_check_item_popup.gameObject.SetActive(false);
			// The added panel gives the popup its own sorting order of 5.
			UIPanel check = friend_major_check_item_popup.gameObject.AddComponent<UIPanel>();
			check.sortingOrder = 5;

			//IE:フレンド検索はここで登録して良いボタンではないので、検索用ウィンドウの描画中は選択出来ないようにしておく
			GameSystem.button_controller.RemoveButtonList( friend_search_window.yes_button );
			GameSystem.button_controller.RemoveButtonList( friend_search_window.no_button );

			//タブの設定を変更する
			foreach(TabData item in tab_list_){
				// Every tab button routes its press to PushTab, which goes to ChangeTab.
				item.button_.SetTabDelegate(PushTab);
			}

			friend_list_object_.friend_list.controller = this;
			friend_list_object_.friend_list.friend_state = friend_state_;

			friend_state_.enabled = true;
			auto_friend_list_state_.enabled = true;
			// Both badges start at "0" and hidden; ChangeTab later shows at most one of them for
			// the selected tab.
			approval_pending_list_num_.back_count_label.text = "0";
			applying_list_num_.back_count_label.text = "0";
			approval_pending_list_num_.SetActiveTabBach(false);
			applying_list_num_.SetActiveTabBach(false);

			// An empty status object keeps the property non-null until MyselfBigArcana_getStatus
			// stores a successful response.
			myselfBigArcanaStatus = new API.BattleGetFriendMajorStatusData();

			update_list_button_.SetDelegate (PushUpdateListButton);
		}

		/// <summary>
		/// テクスチャの読み込み
		/// </summary>
		/// <returns>The atlas.</returns>
		IEnumerator loadAtlas(){
			atlas_texs_ = new Texture();
			Texture2D tex = new Texture2D(1,1,TextureFormat.ARGB32,false);
			string file_name = TextureList.GetFileName("BATTLE_MAIN");
			yield return StartCoroutine(GameSystem.binder.LoadFile(this,file_name));
			// LoadImage decodes the loaded image bytes and resizes the 1x1 placeholder to the
			// image's real size.
			tex.LoadImage(GameSystem.binder.load_files[file_name]);
			// The raw bytes are dropped from the binder once decoded, since the texture now holds
			// the image.
			GameSystem.binder.RemoveFile(file_name);
			atlas_texs_ = tex;
			// After assignment the field is nulled, so from then on only the material keeps a
			// reference to the texture.
			myself_confirm_material_.mainTexture = atlas_texs_;	myself_confirm_material_ = null;
		}

		/// <summary>
		/// シーンの切り替えを開始する
		/// </summary>
		public override void ChangeScene (){
			base.ChangeScene();
			//再生中のボスのおばけを止める
			if(spawn_pool_._spawned != null){	//MEMO:http://unity-spawnpoolmanager.wikidot.com/api_spawnpool_spawned
				AllDespown();
			}
			//オブジェクトプールの削除
			Destroy(spawn_pool_);
			spawn_pool_ = null;
			//各オブジェクトの終了処理を呼ぶ
			for(int i = 0; i < object_list_.Count; ++i){
				// Each registered object has its delegates cleared before Close is called.
				object_list_[i].AllDelegateClear();
				object_list_[i].Close();
			}
		}

		/// <summary>
		/// 背景の切り替え
		/// </summary>
		/// <param name="in_active">If set to <c>true</c> in_active.</param>
		public void ChangeBg(bool in_active){
			// Only alpha changes; the texture object stays active.
			if(in_active){
				bg_texture_.alpha = 1.0f;
			}
			else{
				bg_texture_.alpha = 0.0f;
			}
		}

		/// <summary>
		/// パートナーセット
		/// </summary>
		/// <param name="current">Current.</param>
		/// <param name="max">Max.</param>
		public void SetPartner(uint current, uint max){
			// The format text is looked up lazily and kept for later calls. Because && binds
			// tighter than ||, the method returns if the format is still empty or if both values
			// are unchanged. For example, SetPartner(12, 50) fills the format's two slots with
			// "12" and "50", and a second SetPartner(12, 50) returns early.
			if(string.IsNullOrEmpty(partner_count_format_)){
				GameTextBank.GameTextList.GetText("Friend", "FRIEND_PARTNER_COUNT", ref partner_count_format_);//フォーマット読み込み
			}
			if(String.IsNullOrEmpty(partner_count_format_) || partner_count_ == current && partner_max_count_ == max){
				return;//初期値nullか数値変化なしならreturn
			}
			partner_count_ = current;
			partner_max_count_ = max;
			partner_count_label.text = string.Format(partner_count_format_, partner_count_.ToString(), partner_max_count_.ToString());
		}

		//プルダウン初期化
		public void InitPullDown(){
			// The saved sort value defaults to 0 when absent. The sprite name pads the id to two
			// digits, so id 3 gives "friend_sort_03", and the list's sort_type is set to that same
			// id.
			int image_id = pulldown_script_.item_getImageInfoId(PlayerPrefs.GetInt("FriendListSortType", 0));
			PulldownButton.ImageInfo set = new PulldownButton.ImageInfo();
			set.atlas_ = "Friend";
			set.id_ = image_id;
			set.sprite_name_ = "friend_sort_" + image_id.ToString("D2");
			pulldown_script_.setButtonLabelImage( set ); //プルダウンボタンの表示切替

			friend_list_object_.sort_type = (int)image_id;
			pulldown_script_.init ( pulldown_yes, pulldown_no);
		}

		/// <summary>
		/// Registering in object_list_ is what brings the object into the depth, hide and close
		/// loops; the scale is reset to one after parenting.
		/// </summary>
		public T CreateObject<T>(T prefab, Transform root) where T : FriendObjectBase {
			T obj = Instantiate(prefab) as T;
			obj.transform.parent = root;
			obj.transform.localScale = Vector3.one;
			object_list_.Add(obj);
			return obj;
		}
		T DetailCreateObject<T>(T prefab, Transform root) where T : MonoBehaviour{
			T obj = Instantiate(prefab) as T;
			obj.transform.parent = root;
			obj.transform.localScale = Vector3.one;//大きさの初期化に失敗したのでscale1に
			return obj;
		}


		/// <summary>
		/// The initializer means the list exists before Initialize adds to it.
		/// </summary>
		List<FriendObjectBase> object_list_ = new List<FriendObjectBase>();
		void PushTab(FriendTabButton.TabType in_tab_type){
			ChangeTab(in_tab_type);
		}

		/// <summary>
		/// Refresh clears and despawns the list, resets its position and re-enters the connection
		/// state for the current tab. kSearch has no case here, so nothing restarts on that tab,
		/// where ChangeTab also hides this button.
		/// </summary>
		void PushUpdateListButton(int in_notUse){
			friend_list_object_.friend_list.ItemListClear();
			friend_list_object_.friend_list.AllDespown();
			friend_list_object_.friend_list.ResetPosition();

			switch (current_tab_) {
			case FriendTabButton.TabType.kList:
				friend_state_.SetState<FriendState.FriendListConnectionState> ();
				break;
			case FriendTabButton.TabType.kWait:
				friend_state_.SetState<FriendState.FriendApprovalListConnectionState> ();
				break;
			case FriendTabButton.TabType.kApplying:
				friend_state_.SetState<FriendState.FriendApplyingListConnectionState> ();
				break;
			}
		}
		void PushShowMessageButton( int in_notUse ){
		}

		/// <summary>
		/// タブの切り替えを実行する
		/// </summary>
		/// <param name="in_tab_type">In tab type.</param>
		void ChangeTab(FriendTabButton.TabType in_tab_type){
			// Choosing the tab that is already current does nothing; TabSetUp also disables that
			// tab's collider.
			if(current_tab_ == in_tab_type){
				return;
			}
			// Every registered panel is hidden first; the state set below decides what shows next.
			foreach(FriendObjectBase item in object_list_){
				item.Hide(FriendObjectBase.HideStates.Hide);
			}
			friend_list_object.no_friend_text_object.SetActive(false);
			friend_list_object_.friend_list.ItemListClear();
			friend_list_object_.friend_list.AllDespown();
			friend_list_object_.friend_list.ResetPosition();
			current_tab_ = in_tab_type;
			//タブの設定変更
			TabSetUp(in_tab_type);
			//ステートの切り替え
			friend_search_object.ActiveSNSButton( false );

			// The refresh button is shown for every tab and hidden again only in the kSearch case.
			update_list_button_.gameObject.SetActive ( true );
			switch(in_tab_type){
			case FriendTabButton.TabType.kList:
				// The friend count object sits at the origin on the list tab and at (-7, -8) on
				// the other three tabs.
				friend_cnt_obj_.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);

				approval_pending_list_num_.SetActiveTabBach( false );
				applying_list_num_.SetActiveTabBach( false );
				friend_state_.SetState<FriendState.FriendListConnectionState>();
				break;
			case FriendTabButton.TabType.kWait:
				friend_cnt_obj_.transform.localPosition = new Vector3(-7.0f, -8.0f, 0.0f);

				approval_pending_list_num_.SetActiveTabBach( true );
				applying_list_num_.SetActiveTabBach( false );
				friend_state_.SetState<FriendState.FriendApprovalListConnectionState>();
				break;
			case FriendTabButton.TabType.kApplying:
				friend_cnt_obj_.transform.localPosition = new Vector3(-7.0f, -8.0f, 0.0f);

				approval_pending_list_num_.SetActiveTabBach( false );
				applying_list_num_.SetActiveTabBach( true );
				friend_state_.SetState<FriendState.FriendApplyingListConnectionState>();
				break;
			case FriendTabButton.TabType.kSearch:
				update_list_button_.gameObject.SetActive ( false );
				friend_cnt_obj_.transform.localPosition = new Vector3(-7.0f, -8.0f, 0.0f);

				approval_pending_list_num_.SetActiveTabBach( false );
				applying_list_num_.SetActiveTabBach( false );
				friend_state_.SetState<FriendState.FriendSearchState>();
				break;
			}
		}
		/// <summary>
		/// タブの内容を切り替え後のものにセットする
		/// </summary>
		/// <param name="in_tab_type">In tab type.</param>
		void TabSetUp(FriendTabButton.TabType in_tab_type){
			// The loop bound of 4 assumes tab type values 0 to 3 match the list indices. The
			// chosen index has its collider off so it can't be pressed again, its active sprite on
			// and its inactive object hidden; each other index gets the opposite.
			for(int i = 0; i < 4; ++i){
				if(i == (int)in_tab_type){
					tab_list_[i].collider_.enabled = false;
					active_tab_list_[i].enabled = true;
					inactive_tab_list_[i].gameObject.SetActive(false);
				}
				else{
					inactive_tab_list_[i].gameObject.SetActive(true);
					tab_list_[i].collider_.enabled = true;
					active_tab_list_[i].enabled = false;
				}
			}
		}

		/// <summary>
		/// リストビューのモードをデフォルトインデックスにリセットする
		/// </summary>
		public void ResetViewModeIndex(){
			// Index 0 is the default view mode.
			friend_list_object_.SetViewModeIndex(0);
		}
		/// <summary>
		/// 次のリストビューモードに切り替える
		/// 所持中：メインビュー
		/// 所持中：スペックビュー
		/// 所持中：修行度ビュー
		/// 未所持：メインビュー
		/// </summary>
		public void SwitchNextViewMode(){
			friend_list_object_.SwitchNextViewMode();
		}

		/// <summary>
		/// 自己紹介文編集状態に入る時に呼ぶ
		/// </summary>
		/// <param name="introduction">直前に編集していた自己紹介文</param>
		public void StartEditIntroduction(string introduction){
			// These steps must be paired with EndEditIntroduction, which undoes them in reverse
			// order: BackLayer balances this NextLayer, FadeOff ends this fade, and auto update is
			// turned back on.
			GameSystem.fade_controller.FadeOn (0, 0.5f, default(Color));
			GameSystem.button_controller.NextLayer ();

			friend_list_object_.auto_update = false; // リスト表示情報の定期更新・リスト数確認を停止する

			introduction_temp_ = introduction;

			// The flag and the stored text stay set until EndEditIntroduction clears them.
			avoid_list_clear = true;	//配下ステートでリストをクリアさせない
			friend_state_.SetState<FriendState.StartMyIntroductionEditState>();
		}
		/// <summary>
		/// 自己紹介文の編集が終わったら呼ばれる
		/// </summary>
		public void EndEditIntroduction(){
			GameSystem.button_controller.BackLayer ();
			GameSystem.fade_controller.FadeOff ();

			friend_list_object_.auto_update = true;

			introduction_temp_ = null;
			avoid_list_clear  = false;
			// The flow always returns to the main list state, whichever tab was open before
			// editing.
			friend_state_.SetState<FriendState.FriendListMainState>();
		}

		//プルダウン処理[yes]
		void pulldown_yes(int index){
			// The saved preference is the image id, not the pulldown index. Ids 0 to 5 are copied
			// into sort_type; any other id leaves sort_type unchanged, but the list is still
			// rebuilt.
			int image_id = pulldown_script_.item_getImageInfoId(index);
			PlayerPrefs.SetInt("FriendListSortType", image_id);
			switch(image_id){
			case 0:
				friend_list_object_.sort_type = 0;
				break;
			case 1:
				//ふりがな1
				friend_list_object_.sort_type = 1;
				break;
			case 2:
				//ふりがな2
				friend_list_object_.sort_type = 2;
				break;
			case 3:
				//ダンジョンLV
				friend_list_object_.sort_type = 3;
				break;
			case 4:
				//ログイン日
				friend_list_object_.sort_type = 4;
				break;
			case 5:
				//登録日
				friend_list_object_.sort_type = 5;
				break;
			}
			// The list is rebuilt from its current item_list, so re-sorting uses the data already
			// received.
			friend_list_object.ClearList();
			friend_list_object.CreateFriendList( friend_list_object.friend_list.item_list );
		}

		//プルダウン処理[no]
		void pulldown_no(int flag){

		}


		//入力ボード
		public void StartEditIntroduction(InputKeyBoard.DelegateResult callback){
			// The keyboard is prefilled with introduction_temp_, which is null outside an edit
			// session.
			InputKeyBoard.InputKeyBoardData set = new InputKeyBoard.InputKeyBoardData ();
			set.messge_text_ = introduction_temp_;
			input_key_board_.InputStart ( set , callback , null ); //入力ボードの開始
		}

		public void ReflectionIntroduction(string new_introduction){
			friend_list_object.ReflectionIntroduction (new_introduction);
		}


		/// <summary>
		/// 自分の大アル情報を取得
		/// </summary>
		public IEnumerator MyselfBigArcana_getStatus(Action end){
			// NextLayer keeps buttons blocked during the request, and BackLayer runs before any
			// result handling.
			GameSystem.button_controller.NextLayer ();

			API.GetFriendMajorStatusAPI api = new API.GetFriendMajorStatusAPI (this);
			API.BattleGetFriendMajorStatusPost post_data = new API.BattleGetFriendMajorStatusPost ();
			api.SetPostParam (post_data);
			yield return StartCoroutine( api.RequestToPost () );
			// The code comes from data, then from error_data, and is -1 if neither exists; 0 means
			// success.
			int error_code = 0;
			if(api == null){
				error_code = -1;
			}else if(api.data != null){
				error_code = api.data.code;
			}else if(api.error_data != null){
				error_code = api.error_data.code;
			}else{
				error_code = -1;
			}
			GameSystem.button_controller.BackLayer ();

			if (error_code == 0) {
				// On success the response replaces the stored status, and only then is end
				// invoked.
				myselfBigArcanaStatus = api.data;
				end ();
			} else {
				//通信エラーメッセージ
				API.ErrorCodeList.ErrorCodePopup( error_code , 500 ,null , (int flag) => { StartCoroutine( MyselfBigArcana_getStatus ( end ) ); } , 100 , null, default(Color) );
			}
		}

		public void MyselfBigArcana_ppError(Action yes, Action no){
			// The backdrop is shown first; the yes path calls BackOn again with last argument 0
			// before yes runs, while the no path calls only no.
			GameSystem.fade_controller.BackOn (Academy.UI.FadeController.BackType.kBlack, 0, 200, 0.7f, 10);
			GameSystem.header.PpRecoverPopupStart ( Header.Header.PpPopupType.ShortagePp, (int flag)=>{ 
				GameSystem.fade_controller.BackOn (Academy.UI.FadeController.BackType.kBlack, 0, 200, 0.7f, 0); 
				yes();
			},(int flag)=>{no();} );
		}//PP不足が 0回 の時に呼ぶ処理

		public void MyselfBigArcana_rightError(Action yes){
			GameSystem.fade_controller.BackOn (Academy.UI.FadeController.BackType.kBlack, 0, 200, 0.7f, 10);

			// The message text comes from the text table and is shown in a 600 by 350 popup; its
			// callback calls BackOn again with last argument 0 before yes runs.
			string message = GameTextBank.GameTextList.GetTable( "MyRoom" , "MYROOM_BATTLE_TEXT_05" ).text;
			GameSystem.popup_manager.SetPopup (0, new Vector2 (600.0f, 350.0f), true, false, message, (int flag)=>{GameSystem.fade_controller.BackOn (Academy.UI.FadeController.BackType.kBlack, 0, 200, 0.7f, 0); yes();} );
		}//権限が 0回 の時に呼ぶ処理


		public override void OnDestroy (){
			base.OnDestroy ();
			// If loadAtlas never finished, the field still holds the placeholder Texture it
			// created, and that is destroyed instead.
			if(atlas_texs_ != null){
				GameObject.Destroy(atlas_texs_);
			}	atlas_texs_ = null;
		}

	}
}

/*
 * Drives a Unity screen for choosing which arcana fill each battle deck. Setup waits for a
 * background texture, wires the buttons, starts a background movie, shows the teacher's speech
 * line and starts load_members without waiting for it. load_members asks the server for the decks,
 * stores each arcana's stats and rest state in the arcana manager, and builds one row per deck.
 * Tapping a row runs SelectOpen, wait_OrderSelection and then start_ArcanaSelect, which opens
 * manual editing for that deck. Select, Sort and ResetSelect edit select_button_list_, whose
 * indices match the slot buttons; SelectEnd sends the result through wait_SetSelection, and
 * save_members writes it back into member_lists_ and refreshes the rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using CRI;
using UnityEngine;
using Academy.Arcana;
using Academy.UI;
using Academy.ArcanaBook;
using Academy.Popup;
using GameTextBank;

namespace Academy.ArcanaBattle
{
	/// <summary>
	/// Serialized fields hold scene references set in the inspector; the private fields after them
	/// hold runtime state.
	/// </summary>
	[AddComponentMenu("ArcanaBattle/BattleMemberSelect")]
	public class BattleMemberSelect : MonoBehaviour
	{
		[SerializeField]
		private Transform memberselectlist_prefab_;
		/// <summary>
		/// Slot buttons in the team strip; _init gives each one its list position as index and
		/// return_flag, so slot i here always pairs with entry i of select_button_list_.
		/// </summary>
		[SerializeField]
		private List<ArcanaBattleSelectButton> select_arcana_list_ = new List<ArcanaBattleSelectButton>();
		/// <summary>
		/// Scrollable pool of owned arcana; getButton hands out the pool buttons that get placed
		/// into slots.
		/// </summary>
		[SerializeField]
		private SelectArcanaList arcana_list_ = null;
		
		[SerializeField]
		private GameObject select_parent_;
		[SerializeField]
		private GameObject select_list_parent_;
		[SerializeField]
		private UIGrid grid_;
		[SerializeField]
		private UIScrollView grid_scrlView_;
		[SerializeField]
		private ButtonTemplate ok_button_;
		[SerializeField]
		private ButtonTemplate reset_button_;
		[SerializeField]
		private ButtonTemplate cancel_button_;
		[SerializeField]
		private ButtonTemplate back_button_;

		[SerializeField]
		private UITexture arcana_list_back_;
		[SerializeField]
		private UILabel jack_label_ = null;
		[SerializeField]
		private Academy.Common.SetBinderTexture jack_binder_ = null;
		[SerializeField]
		private UIGrid select_grid_;
		[SerializeField]
		private Transform arcana_detail_prefab_;
		[SerializeField]
		private ManualSelect manual_select_;
		[SerializeField]
		private List<ArcanaBattleSelectButton> manual_arcana_list_ = new List<ArcanaBattleSelectButton>();
		[SerializeField]
		private AndroidBackKey android_back_key_;
		[SerializeField]
		private Academy.Common.MoveCurveAnimation jack_move_;
		[SerializeField]
		private GameObject jack_ = null;
		[SerializeField]
		private MoviePlayer movie_player_prefab_;
		[SerializeField]
		private List<UIPanel> button_panels_ = new List<UIPanel>();
		[SerializeField]
		private List<UIScrollView> manual_scrollview_ = new List<UIScrollView>();
		[SerializeField]
		private GameObject manual_object_;
		/// <summary>
		/// Page roots of the manual list; position i in this list is page i, which OnCenterObject
		/// and the arrow handlers rely on.
		/// </summary>
		[SerializeField]
		private List<Transform> scroll_list_ = new List<Transform>();
		[SerializeField]
		private UICenterOnChild center_on_child_;
		[SerializeField]
		private Academy.Common.SetBinderTexture member_background_binder_;
		/// <summary>
		/// Its value is saved into cursor_ when a deck opens and put back after the rows are
		/// rebuilt or editing is cancelled.
		/// </summary>
		[SerializeField]
		private UISlider memberlist_bar_;
        [SerializeField]
        private Academy.Common.PageAncher pageancher_script_;

        public UIScrollView grid_scrlView
        {
            get { return grid_scrlView_; }
        }

        public Academy.Common.PageAncher pageancher_script
        {
            get { return pageancher_script_; }
        }

        /// <summary>
        /// Set on the first deck opening so SetArcanaList runs only once; later openings just
        /// reactivate the list. Close clears it.
        /// </summary>
        private bool create_list_;
		private ArcanaDetileView arcana_detail_;
		/// <summary>
		/// Counts open detail views; CreateArcanaDetail only opens one while this is zero or below.
		/// </summary>
		private int detail_count_;
		/// <summary>
		/// The Jackman texture load in progress, kept so a new load can stop the previous one.
		/// </summary>
		private IEnumerator loading_;
		private MoviePlayer movie_player;
		private BattleMemberSelectController _parent;
		/// <summary>
		/// One list per deck, in server order. Each entry is the value GetSuit returned for that
		/// slot's arcana, or -1 for an empty slot. Lists are padded with -1 up to four entries.
		/// </summary>
		private List<List<int>> member_lists_;
		/// <summary>
		/// Pool button placed in each slot, or null for an empty slot; _init adds one null per slot
		/// button so both lists have the same length.
		/// </summary>
		private List<ArcanaBattleSelectButton> select_button_list_ = new List<ArcanaBattleSelectButton>();
		/// <summary>
		/// Number of deck rows; load_members replaces the default with the server's deck count.
		/// </summary>
		private int max_waku_ = 5;
		private List<GameObject> list_ = new List<GameObject>();
		private MemberSelectInfo member_info = new MemberSelectInfo();
		/// <summary>
		/// True from SelectOpen until start_ArcanaSelect finishes, so a second tap cannot start a
		/// second request.
		/// </summary>
		private bool is_select_load_;
		private List<ArcanaAutoSelectButton> list_carddata_ = new List<ArcanaAutoSelectButton>();
		/// <summary>
		/// Highest page index; zero hides both arrows in PageChange.
		/// </summary>
		private int max_page_;
		private float cursor_;
		/// <summary>
		/// Index of the deck being edited, or -1 while the deck list is shown.
		/// </summary>
		private int active_select_index_ = -1;

		/// <summary>
		/// スクロールのページ数を変更する。
		/// </summary>
		public int max_page
		{
			set
			{
				max_page_ = value;
			}
		}

		/// <summary>
		/// メンバー選択画面をセットアップを行う。
		/// </summary>
		public IEnumerator Setup(BattleMemberSelectController parent)
		{
			member_background_binder_.Initialize();
			// The texture is loaded and applied before anything else runs, because the yield waits
			// for the coroutine started on GameSystem.instance.
			yield return GameSystem.instance.StartCoroutine(
				member_background_binder_.LoadTexture(
				"diversion_arcanalist_base.png",
				p => {
					p.Apply();
				},
				GameSystem.instance));
			this._parent = parent;

			// The loading icon stays on until Wait finishes the fade-in.
			GameSystem.scene_manager.ActiveLoadingIcon(true);
			// アカナセレクトスコロールの設定
			_init();
			// 背景動画の設定
			loadBG();
			// アカナメンバーをロード
			StartCoroutine(load_members());
			// ジャックマンの吹き出しのセットアップ
			viewJackmanWord();

			foreach (ArcanaBattleSelectButton arcana in select_arcana_list_) {
				arcana.list_ist_obj = false;
			}
		}

		/// <summary>
		/// スクロールリストから該当するスクロールページを削除する。
		/// </summary>
		/// <param name="in_index_list">非表示にするページのリスト。</param>
		public void RemoveAtScrollPage(List<int> in_index_list)
		{
			// Targets are collected first and destroyed afterwards, because removing by index
			// while looping would shift later indices. With pages [1, 3] out of five, removing
			// page 1 first would make old page 3 sit at index 2.
			List<Transform> remove = new List<Transform>();
			for (int i = 0; i < in_index_list.Count; i++)
			{
				remove.Add(scroll_list_[in_index_list[i]]);
			}

			for (int i = 0; i < remove.Count; i++)
			{
				Destroy(remove[i].gameObject);
				scroll_list_.Remove(remove[i]);
			}
		}

		/// <summary>
		/// Clamps the current page, updates the arrows, then restarts the arrow tweens, for example
		/// after max_page changed.
		/// </summary>
		public void UpdatArrow()
		{
			PageChange();
			ArrowAnimation();
		}

		/// <summary>
		/// Binds the OK and cancel handlers and hides the editing view until a deck is opened.
		/// </summary>
		void _init()
		{
			ok_button_.SetDelegate(SelectEnd);
			cancel_button_.SetDelegate(CancelSelect);
			cancel_button_.ui_sprite.enabled = false;
			arcana_list_back_.enabled = false;
			select_list_parent_.SetActive(false);

			arcana_list_.Preparation(null);
			// The return_flag values 0 and 1 tell the two arrow buttons apart.
			manual_select_.arrow_left.return_flag = 0;
			manual_select_.arrow_right.return_flag = 1;
			manual_select_.arrow_left.SetDelegate(OnClickLeftArrow);
			manual_select_.arrow_right.SetDelegate(OnClickRightArrow);
			center_on_child_.onCenter = OnCenterObject;
			// Each slot starts empty, learns its own index, and gets a matching null placeholder
			// in select_button_list_.
			for (int i = 0; i < select_arcana_list_.Count; ++i)
			{
				select_arcana_list_[i].SetData(null, false, false);
				select_arcana_list_[i].return_flag = i;
				select_arcana_list_[i].SetData((int)ArcanaBattleSelectButton.Type.TeamList);
				select_arcana_list_[i].SetSwipe();
				select_arcana_list_[i].index = i;
				select_button_list_.Add(null);
			}
			ArrowAnimation();
		}

		void loadBG()
		{
			// The movie sits under the centre anchor at z 1 with panel depth -1, so it draws
			// behind the UI. It is only prepared and played when SetFile returns true.
			movie_player = GameObject.Instantiate(movie_player_prefab_) as MoviePlayer;
			movie_player.transform.parent = GameSystem.center_anchor;
			movie_player.transform.localScale = Vector3.one;
			movie_player.transform.localPosition = new Vector3(0, 0, 1);
			string file_name = "leaf_B.usme";
			if (movie_player.SetFile(null, Path.Combine(BindModule.installTargetPath, file_name)))
			{
				movie_player.SetPanelDepth(-1);
				movie_player.Prepare(true);
				movie_player.Play();
				movie_player.SetReverse(false, false);
			}
		}

		IEnumerator load_members()
		{
			API.DeckGetSelectionAPI api = new API.DeckGetSelectionAPI(this);
			API.DeckGetSelectionPostData post_data = new API.DeckGetSelectionPostData();
			api.SetPostParam(post_data);
			yield return StartCoroutine(api.RequestToPost());
			// The code comes from the response data if present, otherwise from the error data, and
			// is -1 when neither exists.
			int error_code =
				(api == null) ? -1 :
				(api.data != null) ? api.data.code :
				(api.error_data != null) ? api.error_data.code : -1;

			if (error_code == 0)
			{
				API.DeckSelectionData api_data = api.data;
				List<RestData> rest_list = new List<RestData>();
				List<int> week_up_list = new List<int>();
				for (int cnt = 0; cnt < api_data.self.Count; cnt++)
				{
					// それぞれのアルカナの情報を取得
					int id = (int)api_data.self[cnt].arcanaId;
					int exp = (int)api_data.self[cnt].exp;
					int evp = (int)api_data.self[cnt].evp;
					int disp_arcanaId = api_data.self[cnt].dispRank;
					string all_disp_arcana = api_data.self[cnt].appearanceIds;

					GameSystem.arcana_manager.SetUserArcanaData(
						id, exp, evp, api_data.self[cnt].isNew, api_data.self[cnt].isEvolve, disp_arcanaId, all_disp_arcana, -1, api_data.self[cnt].garmentList);
					GameSystem.arcana_manager.SetUserArcanaParameter(
						id, (int)api_data.self[cnt].hp, (int)api_data.self[cnt].pow, (int)api_data.self[cnt].def, (int)api_data.self[cnt].beauty, (int)api_data.self[cnt].speed, (int)api_data.self[cnt].evalPoint);

					// 休憩中のアルカナか
					int rest_time = (int)api_data.self[cnt].restRecoverTime;
					// A resting arcana gets a RestData whose recover_time is now plus the
					// remaining seconds; 90 seconds left gives a time 90 seconds from now.
					if (rest_time > 0)
					{
						RestData reat = new RestData();
						DateTime date_time = DateTime.Now;
						date_time = date_time.AddSeconds(rest_time);
						reat.time = rest_time;
						reat.default_time = rest_time;
						reat.id = id;
						reat.recover_time = date_time;
						rest_list.Add(reat);
					}

					// 練習したアルカナか
					if ((int)api_data.self[cnt].weekFlag > 0) {
						week_up_list.Add(id);
					}
				}
				// The same rest list goes to the arcana manager and to the battle environment.
				GameSystem.arcana_manager.SetRestDataList(rest_list);
				GameSystem.arcana_manager.SetWeekUpList(week_up_list);
				AppGameData.temporary.arcana_battle_container.battle_environment.rest_list = rest_list;

				// member_lists_ is rebuilt, while member_info.decks is only appended to, so each
				// deck adds one entry to both.
				member_lists_ = new List<List<int>>();
				member_info.favour = api_data.favour;
				for (int cnt = 0; cnt < api_data.deck.Count; cnt++)
				{
					member_info.decks.Add(api_data.deck[cnt]);
					List<int> suits = new List<int>();
					for (int cnt2 = 0; cnt2 < member_info.decks[cnt].arcanas.Count; cnt2++) {
						int arcana_id = (int)member_info.decks[cnt].arcanas[cnt2].arcanaId;
						int suit = GameSystem.arcana_manager.GetSuit(arcana_id);
						suits.Add(suit);
					}
					// The pad count is computed once, before the loop. Three arcana get one -1
					// added; four or more get none.
					for (int i = 4 - suits.Count, cnt2 = 0; cnt2 < i; ++cnt2) {
						suits.Add(-1);
					}
					member_lists_.Add(suits);
				}

				// One row prefab per deck. Each row's card gets the parent controller and is kept
				// in list_ and list_carddata_ at the deck's index.
				max_waku_ = api_data.deck.Count;
				for (int i = 0; i < max_waku_; ++i)
				{
					GameObject obj = (Instantiate(memberselectlist_prefab_) as Transform).gameObject;
					grid_.AddChild(obj.transform);
					var card = obj.GetComponentInChildren<ArcanaAutoSelectButton>();
					card.memsel = _parent;
					list_.Add(obj);
					list_carddata_.Add(card);
				}
				refresh_memberLists();
			}
			else if (error_code == 20112)
			{
				// Error 20112 shows the server's message and moves to scene 3 when the popup is
				// closed; execution still falls through to _setup.
				GameSystem.button_controller.NextLayer();
				GameSystem.popup_manager.SetPopup((int)PopupManager.PopupID.Default, new Vector2(600, 350), true, false,
				API.ErrorCodeList.ErrorCodeMessage(error_code),
				null, null, null, true, 100,
				(flag) => {
					GameSystem.scene_manager.NextScene(3, true, true);
				});
			}
			else
			{
				// Other errors offer a retry that reruns load_members; yield break skips _setup
				// for this failed attempt.
				API.ErrorCodeList.ErrorCodePopup(error_code, 100, OnErrorUpdateUserArcanaData, null, 500);
				yield break;
			}
			_setup();
		}

		void OnErrorUpdateUserArcanaData(int flag) {
			StartCoroutine(load_members());
		}

		/// <summary>
		/// Called from outside the class. It polls every frame until the movie is playing, fades in
		/// over 0.3 seconds, and only then hides the loading icon.
		/// </summary>
		public IEnumerator Wait()
		{
			// ビデオの再生開始まで待機
			while (movie_player.status != CriManaPlayer.Status.Playing) {
				yield return new WaitForEndOfFrame();
			}
			yield return 0;

			// ビデオの再生が始まったら、フェードインを開始
			GameSystem.fade_controller.FadeIn(0, 0f, 0.3f, Color.clear, false);

			// フェードインが終了するまで待機
			while (GameSystem.fade_controller.IsFade())
				yield return new WaitForEndOfFrame();

			GameSystem.scene_manager.ActiveLoadingIcon(false);
		}

		IEnumerator JACK_LoadTexture()
		{
			// Any earlier load is stopped first, so only one texture callback can apply.
			if (loading_ != null) {
				StopCoroutine(loading_);
				loading_ = null;
			}
			// 取得したテクスチャを適用
			loading_ = jack_binder_.LoadTexture(TextureList.GetFileName("TEACHER_JACKMAN"),
				p =>
				{
					p.Apply();
					jack_move_.StartAnimation(1);
				}, null);
			yield return StartCoroutine(loading_);
			loading_ = null;
		}
		/// <summary>
		/// An exception from the text lookup is swallowed, so the label then shows no text.
		/// </summary>
		void viewJackmanWord()
		{
			string jack_word_text = string.Empty;
			try
			{
				jack_word_text = GameTextList.GetTable("Battle", "BATTLE_TEXT_74").text;
			}
			catch
			{
			}

			jack_.SetActive(true);
			StartCoroutine(JACK_LoadTexture());
			jack_label_.text = jack_word_text;
		}

		/// <summary>
		/// Rows are reset to unit scale and the grid is re-enabled so it lays them out again before
		/// the scroll position resets. The Android back key is routed to the back button's OnClick.
		/// </summary>
		void _setup()
		{
			for (int i = 0; i < max_waku_; ++i)
			{
				list_[i].transform.localScale = Vector3.one;
			}
			grid_.enabled = true;
			grid_scrlView_.ResetPosition();
			// 戻るボタンの処理を登録
			back_button_.SetDelegate(onBack);
			android_back_key_.SetSendMessageObject(back_button_.gameObject, "OnClick");
		}

		/// <summary>
		/// Handed to each row card as its tap callback in refresh_memberLists. NextLayer blocks
		/// lower buttons during the request; start_ArcanaSelect calls BackLayer.
		/// </summary>
		void SelectOpen(int index)
		{
			if (is_select_load_)
			{
				return;
			}
			is_select_load_ = true;
			cursor_ = memberlist_bar_.value;
			GameSystem.button_controller.NextLayer();
			GameSystem.scene_manager.ActiveLoadingIcon(true);
			StartCoroutine(wait_OrderSelection(index));
		}

        IEnumerator wait_OrderSelection(int index)
        {
			API.DeckOrderselectionAPI api = new API.DeckOrderselectionAPI(this);
			API.DeckOrderselectPostData post_data = new API.DeckOrderselectPostData();
			// The server identifies the deck by deck_no, not by its index in the list.
			post_data.number = member_info.decks[index].deck_no;
			api.SetPostParam(post_data);
			yield return StartCoroutine(api.RequestToPost());

			int error_code =
				(api == null) ? -1 :
				(api.data != null) ? api.data.code :
				(api.error_data != null) ? api.error_data.code : -1;

			// The loading icon goes off before the result is checked, so every branch runs without
			// it.
			GameSystem.scene_manager.ActiveLoadingIcon(false);
			if (error_code == 0)
			{
				start_ArcanaSelect(index);
			}
			else if(error_code == 20133 || error_code == 20134)
            {
				// Error 20133 or 20134 shows a fixed message and moves to scene 21 when the popup
				// is closed.
				string text = GameTextList.GetTable("Battle", "BATTLE_TEXT_80").text;
				GameSystem.popup_manager.SetPopup((int)PopupManager.PopupID.Default, new Vector2(600, 300), true, false, text,
					(flag) =>
					{
						GameSystem.scene_manager.NextScene(21, true, true);
					},
					null, null, true, 100
				);
			}
            else
			{
				// Retry reruns the same request for the same deck index.
				ButtonTemplate.DelegateFlag on_retry = (int in_code) =>
				{
					StartCoroutine(wait_OrderSelection(index));
				};
				API.ErrorCodeList.ErrorCodePopup(error_code, 550, null, on_retry, 100);
			}
		}

		/// <summary>
		/// Switches from the deck list to manual editing of one deck and routes the Android back
		/// key to the cancel button.
		/// </summary>
		void start_ArcanaSelect(int index)
		{
			GameSystem.button_controller.BackLayer();
			
            active_select_index_ = index;
			cancel_button_.ui_sprite.enabled = true;
			select_list_parent_.SetActive(true);
			arcana_list_back_.enabled = true;
			select_parent_.SetActive(false);
			manual_object_.SetActive(true);
			android_back_key_.SetSendMessageObject(cancel_button_.gameObject, "OnClick");

			// The pool is filled only on the first opening; later openings just show it again.
			if (!create_list_)
			{
				create_list_ = true;
				arcana_list_.SetArcanaList(new List<int>(), null);
			}
			else {
				arcana_list_.gameObject.SetActive(true);
			}
			for (int i = 0; i < manual_scrollview_.Count(); ++i)
			{
				manual_scrollview_[i].ResetPosition();
			}

			// Old selection marks are cleared before the deck's slots are loaded. A -1 entry
			// leaves arcana_data null and yields whatever getButton returns for -1; a null button
			// gets no batch mark.
			arcana_list_.OffSelectAll();
			for (int i = 0; i < member_lists_[index].Count; ++i)
			{
				int id = member_lists_[index][i];
				BattleArcanaData arcana_data = null;
				if (0 <= id) {
					arcana_data = GameSystem.arcana_manager.arcana_data[id];
				}
				ArcanaBattleSelectButton button = null;
				button = arcana_list_.getButton(id);
				select_button_list_[i] = button;
				select_arcana_list_[i].SetData(arcana_data, false, false);
				if (null != button) {
					button.SetBatch(true);
				}
			}
			// The reset button's state follows whether any slot was filled.
			UpdateResetButton();

			is_select_load_ = false;
		}

		/// <summary>
		/// Gives each row its slot values and the SelectOpen callback. Rows whose deck has is_open
		/// other than 1 show the closed frame.
		/// </summary>
		private void refresh_memberLists()
		{
			for (int i = 0; i < max_waku_; ++i)
			{
				var card = list_carddata_[i];
				card.SetData_MemberSelect(i, this, member_lists_[i], SelectOpen, false);
			}
			for (int i = 0; i < member_info.decks.Count; i++)
			{
				var card = list_carddata_[i];
				if (member_info.decks[i].is_open == 1)
				{
					card.visible_OffWaku(false);
				}
				else
				{
					card.visible_OffWaku(true);
				}
			}
			for (int i = 0; i < max_waku_; ++i)
			{
				list_[i].transform.localScale = Vector3.one;
			}
			grid_.enabled = true;
			// The scroll position resets before cursor_ is restored; done the other way round, the
			// reset would undo the saved bar position.
			grid_scrlView_.ResetPosition();
			memberlist_bar_move(cursor_);
		}

		void memberlist_bar_move(float cursor)
		{
			memberlist_bar_.value = cursor;
		}

		/// <summary>
		/// Runs when a swipe centres a page: the page index is synced from the page's position in
		/// scroll_list_, and then the arrows and page indicator are updated.
		/// </summary>
		void OnCenterObject(GameObject center_obj) {
			for (int i = 0; i < scroll_list_.Count; ++i) {
				if (scroll_list_[i].gameObject == center_obj) {
					manual_select_.page = i;
					PageChange();
                    pageancher_script_.active(i);
					break;
				}
			}
		}

		/// <summary>
		/// PageChange clamps the page before it is used as an index, so pressing left on page 0
		/// stays on page 0.
		/// </summary>
		void OnClickLeftArrow(int flag) {
			manual_select_.page--;
			PageChange();
			center_on_child_.CenterOn(scroll_list_[manual_select_.page]);
		}

		void OnClickRightArrow(int flag) {
			manual_select_.page ++ ;
			PageChange();
			center_on_child_.CenterOn(scroll_list_[manual_select_.page]);
		}

		/// <summary>
		/// Clamps page to 0..max_page_ and sets the arrows. With max_page_ 2, page 0 shows only the
		/// right arrow, page 2 only the left, and page 1 both.
		/// </summary>
		void PageChange()
		{
			if (max_page_ == 0)
			{
				manual_select_.page = max_page_;
				manual_select_.arrow_left.gameObject.SetActive(false);
				manual_select_.arrow_right.gameObject.SetActive(false);
			}
			else if (manual_select_.page <= 0)
			{
				manual_select_.page = 0;
				manual_select_.arrow_left.gameObject.SetActive(false);
				manual_select_.arrow_right.gameObject.SetActive(true);
			}
			else if (manual_select_.page >= max_page_)
			{
				manual_select_.page = max_page_;
				manual_select_.arrow_left.gameObject.SetActive(true);
				manual_select_.arrow_right.gameObject.SetActive(false);
			}
			else {
				manual_select_.arrow_left.gameObject.SetActive(true);
				manual_select_.arrow_right.gameObject.SetActive(true);
			}

			string sp_name = "diversion_arcanalist_titele_0";
			// The suffix is the page clamped to 0 or 1, so page 0 uses the sprite ending in 00 and
			// every later page the one ending in 01.
			manual_select_.title.spriteName = sp_name + Mathf.Clamp(manual_select_.page, 0, 1);
		}

		/// <summary>
		/// Collects the ids in slot order and skips empty slots, so the list is compacted: slots
		/// [A, empty, B, empty] send [A, B].
		/// </summary>
		void SelectEnd(int flag)
		{
			GameSystem.button_controller.NextLayer();
			List<int> arcana_ids = new List<int>();
			foreach (ArcanaBattleSelectButton block in select_button_list_){
				BattleArcanaData data = null;
				if (block != null) {
					data = GameSystem.arcana_manager.arcana_data[block.chara_id];
				}
				if (data != null)
				{
					arcana_ids.Add(data.id);
				}
			}
			GameSystem.scene_manager.ActiveLoadingIcon(true);
			// The layer raised by NextLayer above is lowered again in save_members after success.
			StartCoroutine(wait_SetSelection(active_select_index_, arcana_ids));
		}

		IEnumerator wait_SetSelection(int index, List<int> arcana_ids)
		{
			API.BattleSetSelectionAPI api = new API.BattleSetSelectionAPI(this);
			API.BattleSetSelectionPostData post_data = new API.BattleSetSelectionPostData();
			post_data.number = member_info.decks[index].deck_no;
			post_data.arcanaId = arcana_ids;
			api.SetPostParam(post_data);
			yield return StartCoroutine(api.RequestToPost());
			int error_code = 0;
			error_code =
				(api == null) ? -1 :
				(api.data != null) ? api.data.code :
				(api.error_data != null) ? api.error_data.code : -1;
			// On success the local deck is updated; on failure a retry sends the same ids again.
			if (error_code == 0)
			{
				save_members(index, arcana_ids);
			}
			else
			{
				ButtonTemplate.DelegateFlag on_retry = (int in_code) =>
				{
					StartCoroutine(wait_SetSelection(index, arcana_ids));
				};
				API.ErrorCodeList.ErrorCodePopup(error_code, 550, null, on_retry, 100);
			}
		}

		/// <summary>
		/// Converts the sent ids back to suits through GetHasArcanaData, pads them to four with -1,
		/// closes editing and rebuilds the rows.
		/// </summary>
		void save_members(int index, List<int> arcana_ids)
		{
			List<int> suits = new List<int>();
			for (int cnt = 0; cnt < arcana_ids.Count; cnt++)
			{
				int suit = GameSystem.arcana_manager.GetHasArcanaData(arcana_ids[cnt]).suit;
				suits.Add(suit);
			}
			int end = arcana_ids.Count;
			for (int i = 0; i < (4 - end); ++i) {
				suits.Add(-1);
			}

			member_lists_[index] = suits;
			GameSystem.scene_manager.ActiveLoadingIcon(false);
			GameSystem.button_controller.BackLayer();
			CancelSelect(0);
			refresh_memberLists();
		}

		/// <summary>
		/// Returns to the deck list, clears the active deck and points the Android back key at the
		/// back button again.
		/// </summary>
		void CancelSelect(int flag)
		{
			select_parent_.SetActive(true);
			manual_object_.SetActive(false);
            active_select_index_ = -1;
			memberlist_bar_move(cursor_);

			android_back_key_.SetSendMessageObject(back_button_.gameObject, "OnClick");
		}

		/// <summary>
		/// Empties every slot display and deselects each chosen pool button; after this
		/// UpdateResetButton disables the reset button, since no slot is filled.
		/// </summary>
		void ResetSelect(int flag)
		{
			for (int i = 0; i < select_arcana_list_.Count; i++)
			{
				if(null != select_arcana_list_[i]) {
					select_arcana_list_[i].SetData(null, false, false);
				}
			}
			for (int i = 0; i < select_button_list_.Count; i++)
			{
				if (null != select_button_list_[i]) {
					select_button_list_[i].SerectRemove();
					select_button_list_[i] = null;
				}
			}
			AtomAudioPlayer.Play("se_i_v1", "common_cansel", false, false);
			UpdateResetButton();
		}

		/// <summary>
		/// Builds 0.5 second ping-pong tweens starting at each arrow's current position. The left
		/// arrow moves right by arrow_move_pos and the right arrow moves left by the same amount, 8
		/// units by default.
		/// </summary>
		void ArrowAnimation()
		{
			manual_select_.left_pos_tween = UITweener.Begin<TweenPosition>(manual_select_.arrow_left_obj, 0.5f);
			manual_select_.left_pos_tween.from = new Vector3(
				manual_select_.arrow_left_obj.transform.localPosition.x,
				manual_select_.arrow_left_obj.transform.localPosition.y,
				manual_select_.arrow_left_obj.transform.localPosition.z);
			manual_select_.left_pos_tween.to = new Vector3(
				manual_select_.arrow_left_obj.transform.localPosition.x + manual_select_.arrow_move_pos,
				manual_select_.arrow_left_obj.transform.localPosition.y,
				manual_select_.arrow_left_obj.transform.localPosition.z);
			manual_select_.left_pos_tween.style = UITweener.Style.PingPong;
			manual_select_.left_pos_tween.animationCurve = manual_select_.arrow_curve;

			manual_select_.right_pos_tween = UITweener.Begin<TweenPosition>(manual_select_.arrow_right_obj, 0.5f);
			manual_select_.right_pos_tween.from = new Vector3(
				manual_select_.arrow_right_obj.transform.localPosition.x,
				manual_select_.arrow_right_obj.transform.localPosition.y,
				manual_select_.arrow_right_obj.transform.localPosition.z);
			manual_select_.right_pos_tween.to = new Vector3(
				manual_select_.arrow_right_obj.transform.localPosition.x - manual_select_.arrow_move_pos,
				manual_select_.arrow_right_obj.transform.localPosition.y,
				manual_select_.arrow_right_obj.transform.localPosition.z);
			manual_select_.right_pos_tween.style = UITweener.Style.PingPong;
			manual_select_.right_pos_tween.animationCurve = manual_select_.arrow_curve;
		}

		/// <summary>
		/// Toggles a pool button. If it is already in a slot, that slot empties and the result is
		/// false. Otherwise it fills the first empty slot and returns true: [A, empty, B, empty]
		/// plus C gives [A, C, B, empty]. When all slots are full, nothing changes and the result
		/// is false.
		/// </summary>
		public bool Select(ArcanaBattleSelectButton button) {
			bool result = false;
			if (select_button_list_.Exists(x => x == button))
			{
				int index = select_button_list_.IndexOf(button);
				select_button_list_[index] = null;
				select_arcana_list_[index].SetData(null, false, false);
			}
			else if (select_button_list_.Exists(x => x == null))
			{
				for (int i = 0; i < select_button_list_.Count; i++)
				{
					if (select_button_list_[i] == null)
					{
						select_button_list_[i] = button;
						select_arcana_list_[i].SetData(button.arcana_data, false, false);
						break;
					}
				}
				result = true;
			}
			UpdateResetButton();
			WarMembersWeekEffectUpdate(); //メンバーセレクト画面のメンバーリスト
			ArcanaWeekEffectUpdate();
			return result;
		}

		/// <summary>
		/// Public coroutine that asks the server to end an arcana's rest. On success the new stats
		/// are stored and 30 amethyst is deducted from the local count.
		/// </summary>
		public IEnumerator RestRecover(int rest_arcana_id)
		{
			API.ArcanaRestRecoverAPI rest_api = new API.ArcanaRestRecoverAPI(this);
			API.RestRecoverPost post_data = new API.RestRecoverPost();
			post_data.arcanaId = rest_arcana_id;
			rest_api.SetPostParam(post_data);
			yield return StartCoroutine(rest_api.RequestToPost());

			int error_code = 0;
			error_code =
				(rest_api == null) ? -1 :
				(rest_api.data != null) ? rest_api.data.code :
				(rest_api.error_data != null) ? rest_api.error_data.code : -1;
			if (error_code == 0)
			{
				// アルカナの休憩をキャンセルする
				GameSystem.arcana_manager.RestRecover(post_data.arcanaId);

				GameSystem.arcana_manager.SetUserArcanaParameter(post_data.arcanaId, (int)rest_api.data.arcanaRest.hp, (int)rest_api.data.arcanaRest.pow, (int)rest_api.data.arcanaRest.def, (int)rest_api.data.arcanaRest.beauty, (int)rest_api.data.arcanaRest.speed, 0);

				// アルカナの休憩をキャンセルする
				GameSystem.arcana_manager.RestRecover(post_data.arcanaId);

				// アメジストを減らす
				GameSystem.user.item_data.amethyst -= 30;
			}
			else if (error_code == 20006)
			{
				// アメジストが足りない場合
				string text = GameTextList.GetTable("Battle", "BATTLE_TEXT_36").text;
				// Error 20006 means too little amethyst; both popup buttons go to
				// BuyAmethystInButton.
				GameSystem.popup_manager.SetPopup((int)PopupManager.PopupID.Default, new Vector2(600, 300), true, true, text, BuyAmethystInButton, BuyAmethystInButton, null, false, 100);
			}
			else if (error_code == 20112)
			{
				GameSystem.button_controller.NextLayer();
				GameSystem.popup_manager.SetPopup((int)PopupManager.PopupID.Default, new Vector2(600, 350), true, false, API.ErrorCodeList.ErrorCodeMessage(error_code), null, null, null, true, 100,
					(flag) =>
					{
						GameSystem.scene_manager.NextScene(3, true, true);
					});
			}
			else
			{
				// Other errors offer a retry for the same arcana.
				API.ErrorCodeList.ErrorCodePopup(error_code, 100, flag =>
				{
					StartCoroutine(RestRecover(rest_arcana_id));
				}, null, 500);
			}
		}

		void BuyAmethystInButton(int flag)
		{
			// Only flag 1 acts: the method named BuyAmethystIn on this component is invoked after
			// 0.1 seconds. Other flags do nothing.
			if (flag == 1)
			{
				Invoke("BuyAmethystIn", 0.1f);
			}
		}

		/// <summary>
		/// カードを滑らせたときの描画優先順位を設定する。
		/// トランプ的な動き。
		/// </summary>
		/// <param name="index">カード配列の番号。</param>
		public void SwipeCard(int index)
		{
			// Raises the dragged card's panel by one so it draws over its neighbours; Sort lowers
			// it by one, so the two calls must pair up.
			button_panels_[index].depth ++;
		}

		/// <summary>
		/// スワイプを取りやめたときの並び替え処理。
		/// </summary>
		public void Sort(int index)
		{
			// Re-enabling the grid lays the slot cards out again after the drag.
			select_grid_.enabled = true;
			button_panels_[index].depth --;

			ArcanaBattleSelectButton target_card = select_arcana_list_[index];
			Vector3 pos = target_card.local_pos;

			// 上に外したら選択を解除する
			if (pos.y > 120)
			{
				target_card.SetData(null, false, false);
				select_button_list_[index].SerectRemove();
				select_button_list_[index] = null;
				UpdateResetButton();
				WarMembersWeekEffectUpdate();
				return;
			}

			List<ArcanaBattleSelectButton> sort_list = (select_arcana_list_.Where(a => a.index != index)).ToList();
			// The other slots are sorted by horizontal distance from the drop point. The
			// difference is cast to int, so distances less than one unit apart count as equal.
			sort_list.Sort((a, b) => (int)(Math.Abs(pos.x - a.local_pos.x) - Math.Abs(pos.x - b.local_pos.x)));
			ArcanaBattleSelectButton move_target = sort_list.First();
			// Swaps only when the nearest slot is within 80 units. A card dropped at x 150 with
			// slots at 0, 130 and 260 is 20 away from 130, so those two slots trade places.
			if (Math.Abs(target_card.local_pos.x - move_target.local_pos.x) < 80)
			{
				BattleArcanaData temp2 = target_card.arcana_data;
				ArcanaBattleSelectButton temp = select_button_list_[index];

				// An empty target makes the dragged slot empty; otherwise the dragged slot takes
				// the target's data and pool button.
				if (move_target.arcana_data == null)
				{
					target_card.SetData(null, false, false);
					select_button_list_[index] = null;
				}
				else
				{
					target_card.SetData(move_target.arcana_data, false, false);
					select_button_list_[index] = select_button_list_[move_target.index];
				}
				move_target.SetData(temp2, false, false);
				select_button_list_[move_target.index] = temp;
			}
			UpdateResetButton();
			WarMembersWeekEffectUpdate();
		}

		/// <summary>
		/// リセットボタンの表示変更
		/// </summary>
		void UpdateResetButton()
		{
			// With any slot filled, the reset button gets the active sprite and handler; otherwise
			// it gets the other sprite and a null delegate, so taps do nothing.
			if (select_button_list_.Any(a => a != null)) {
				reset_button_.ui_sprite.spriteName = "btlst_memberbtn_09";
				reset_button_.ActiveClickScale(true);
				reset_button_.SetDelegate(ResetSelect);
			}
			else {
				reset_button_.ui_sprite.spriteName = "btlst_memberbtn_10";
				reset_button_.ActiveClickScale(false);
				reset_button_.SetDelegate(null);
			}
		}

		/// <summary>
		/// アルカナの詳細画面を表示する。
		/// </summary>
		/// <param name="data">アルカナデータ</param>
		public void CreateArcanaDetail(ArcanaData data, System.Action end = null)
		{
			// Only one detail view can open at a time. Both scroll views stop while it is open,
			// and the view comes from the parent's pool and is placed under the UI root.
			if (detail_count_ <= 0)
			{
				detail_count_++;
                arcana_list_.SetActiveScroll(false);
				grid_scrlView_.enabled = false;
				Transform prefab = _parent.PoolObjectCreate(arcana_detail_prefab_);
				prefab.parent = GameSystem.ui_root;
				prefab.localScale = Vector3.one;
				prefab.localPosition = Vector3.zero;
				arcana_detail_ = prefab.GetComponent<ArcanaDetileView>();
				arcana_detail_.ArcanaDetileViewActve(data, CloseArcanaDetail, 100, 16, end, 17);
			}
		}

		/// <summary>
		/// アルカナの詳細画面を閉じる。
		/// </summary>
		/// <param name="flag">ボタンのフラグ。</param>
		private void CloseArcanaDetail(int flag)
		{
			// Returns the view to the pool and turns scrolling back on.
			_parent.PoolDespown(arcana_detail_.transform);
			detail_count_--;
            arcana_list_.SetActiveScroll(true);
            grid_scrlView_.enabled = true;
        }

		/// <summary>
		/// Runs every frame from Update. In manual mode the pool list handles the effects.
		/// Otherwise a row's y is the scroll view's y plus its parent's y, and effects are hidden
		/// outside -420..300 or when the deck is not open: scroll y 100 and parent y 250 give 350,
		/// which is hidden.
		/// </summary>
		void ArcanaWeekEffectUpdate()
		{
			float y = 0;
			if (manual_object_.activeSelf)
			{
				y = arcana_list_.GetParentY(manual_select_.page);
				arcana_list_.ArcanaWeekEffectUpdate();
			}
			else
			{
				y = grid_scrlView_.transform.localPosition.y;
				for (int i = 0; i < list_carddata_.Count; i++)
				{
					var item = list_carddata_[i];

					foreach (var card in item.arcanas_list)
					{
						float pos_y = y + item.transform.parent.localPosition.y;
						bool not_active = (pos_y > 300 || pos_y < -420);
						// Row i and deck i match, because load_members creates one row per deck in
						// deck order.
						if (member_info.decks[i].is_open != 1)
						{
							not_active = true;
						}

						if (not_active)
						{
							card.SetDisplayAttributeEffect(false);
						}
						else
						{
							card.SetDisplayAttributeEffect(card.IsWeekEffectActive());
						}
					}
				}
			}
		}

		/// <summary>
		/// メンバーセレクト画面のメンバーリストエフェクト更新
		/// </summary>
		void WarMembersWeekEffectUpdate()
		{
			// Each card is first switched off and then set from IsWeekEffectActive, and its
			// attribute display follows the same value.
			foreach (var card in manual_arcana_list_)
			{
				card.SetWeekEffectActive(false);
				card.SetWeekEffectActive(card.IsWeekEffectActive());
				card.SetDisplayAttributeEffect(card.IsWeekEffectActive());
			}
		}

		public void Update()
		{
			// Advances rest timers every frame so each slot's rest display stays current.
			GameSystem.arcana_manager.RestTimeUpdate();
			foreach(ArcanaButton card in select_arcana_list_) {
				card.SetRest();
			}
			ArcanaWeekEffectUpdate();
		}

		void onBack(int flag)
		{
			// The back button leaves for scene 23.
			GameSystem.scene_manager.NextScene(23, true, true);
		}

		/// <summary>
		/// シーンを閉じる。
		/// </summary>
		public void Close() {
			// After Close, list_, list_carddata_, select_button_list_ and manual_object_ are null,
			// so no method that touches them may run until they are set again. The movie is
			// destroyed and the detail counter is reset.
			if (list_ != null) {
				list_.Clear();
			}
			if (list_carddata_ != null) {
				list_carddata_.Clear();
			}
			pageancher_script_.destroy();

			select_button_list_ = null;
			create_list_ = false;
			arcana_detail_ = null;
			detail_count_ = 0;
			loading_ = null;
			if (movie_player != null) {
				Destroy(movie_player.gameObject);
			}
			movie_player = null;
			_parent = null;
			list_ = null;
			list_carddata_ = null;
			manual_object_ = null;
		}

		/// <summary>
		/// Server deck entries in server order; index i matches member_lists_[i] and row i.
		/// </summary>
		private class MemberSelectInfo
		{
			public bool favour;
			public List<API.SelectionDeck> decks = new List<API.SelectionDeck>();
		}

		/// <summary>
		/// Inspector group for the manual page controls. page holds the current page, which
		/// PageChange keeps within 0..max_page_, and arrow_move_pos is the tween distance.
		/// </summary>
		[System.Serializable]
		private class ManualSelect
		{
			public GameObject main_obj;
			public AnimationCurve arrow_curve;
			public ButtonTemplate arrow_left;
			public ButtonTemplate arrow_right;
			public GameObject arrow_left_obj;
			public GameObject arrow_right_obj;
			public TweenPosition left_pos_tween;
			public TweenPosition right_pos_tween;
			public float arrow_move_pos = 8;
			public UISprite title;
			public int page;
			public UIGrid page_grid;
		}
	}
}

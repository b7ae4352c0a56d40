/*
 * Builds and runs the answer-check screen. LoadAnswerEffect first loads effects and icons. It then
 * creates or reuses the pooled sub-panels in a fixed order and calls back when they are ready.
 * Each creator spawns its panel only while its field is null and re-initializes it on every load.
 * The next and skip buttons only write an event flag into scene_controller_.next_state, leaving
 * the screen's state machine to advance. Pressing an answer button builds a friend list from the
 * prediction data in AppGameData.temporary. JyanPopView opens a popup that may host a web view and
 * starts a texture load, and JyanPopClose tears both down.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PathologicalGames;
using GameTextBank;
using Academy.GameData;
using Academy.UI;
using Academy.Common;

namespace Academy.Answer {
	public class AnswerManager : ManagerBase<AnswerController> {
		//定数
		private const float cell_width_= 280f;		//CELLの幅
		private const float cell_height_= 110f;		//CELLの高さ

		//inspctor
		[SerializeField] private Transform answer_production_trans_;			//答え合わせ演出トランスフォーム
		[SerializeField] private Transform question_panel_trans_;				//問題文
		[SerializeField] private Transform answer_list_trans_;					//回答リストボタン
		[SerializeField] private Transform odds_result_trans_;					//オッズ結果
		[SerializeField] private Transform detail_trans_;						//選択内容の詳細
		[SerializeField] private Transform player_result_trans_;				//結果パネル
		[SerializeField] private Transform trans_clan_trans_;					//籤紹介
		[SerializeField] private Transform freeride_trans_;						//成功報告結果
		[SerializeField] private ButtonTemplate all_next_button_;				//次の演出へ行くボタン
		[SerializeField] private Transform friend_list_trans_;					//フレンドリスト
		[SerializeField] private ButtonTemplate all_skip_buttin_;				//全部スキップ

		[SerializeField] private ButtonTemplate detail_buttin_;					//詳細閲覧ボタン
		[SerializeField] private GameObject jyan_pop_obj_;						//籤紹介
		[SerializeField] private UILabel jyan_pop_label_;						//要領
		[SerializeField] private ButtonTemplate jyan_pop_button_;				//閉じるボタン
		[SerializeField] private UIPanel jyan_pop_panel_;						//籤紹介パネル
		[SerializeField] private Transform jyan_pop_sprite_;					//ジァンQスプライト
		[SerializeField] private UISlider jyan_pop_slider_;						//籤側面スライダー
		[SerializeField] private SetBinderTexture jean_binder_;					//テクスチャ
		[SerializeField] private CharacterIconBindLoad character_icon_bind_load_;	// キャラクターアイコン
		/// <summary>
		/// JyanPopView reads only entries 0 and 1 of this list, so it needs at least two points:
		/// entry 0 marks the web view's top-left corner and entry 1 its bottom-right corner.
		/// </summary>
		[SerializeField] private List<Transform> web_view_point_ = new List<Transform>();	//3612ページリンク用
		[SerializeField] private Transform web_view_parent_;					//webview親トランスフォーム

		private AnswerProduction answer_production_;			//答え合わせ演出
		private AnswerPanel question_panel_;					//問題文
		private AnswerOddsResult odds_result_;					//オッズ結果
		private AnswerPlayerResult player_result_;				//結果表示用
		private AnswerTransProduction trans_production_;		//籤演出用
		private AnswerDetail detail_;							//答えの詳細
		private AnswerFriendList friend_list_;					//答えが同じフレンドリスト
		private AnswerSuccessFreeRide freeride_;				//成功報告結果
		private WebViewController web_view_controller_;
		/// <summary>
		/// Handle of the running popup texture load, kept so JyanPopClose or a later LoadTexture
		/// can stop it; null when no load is in progress.
		/// </summary>
		private IEnumerator loading_;							//ロード管理

		/// <summary>
		/// Set only when PrintClearApi gets code 0 or 50001, so until then every consult press
		/// sends the request again.
		/// </summary>
		private bool called_clear_api_;							// 追加クリア連絡API呼び出し済み

		private ProphecyData question_data_ = new ProphecyData();	//問題データ
		private List<ProphecyAnswerData> answer_data_ = new List<ProphecyAnswerData>();		//回答データ
		/// <summary>
		/// Holds eight slots after AnswerOnListCreate, but only the first answer_num slots are
		/// initialized with answer data.
		/// </summary>
		private AnswerList[] answer_button_;					//ボタンリスト
		private Transform[] answer_list_trans_list_;			//ボタンリストトランスフォーム格納変数

		// プロパティ =================================================================
		public AnswerProduction answer_production {
			get { return answer_production_; }
		}
		public AnswerPanel question_panel {
			get { return question_panel_; }
		}
		public AnswerOddsResult odds_result {
			get { return odds_result_; }
		}
		public AnswerPlayerResult player_result {
			get { return player_result_; }
		}
		public AnswerTransProduction trans_production {
			get { return trans_production_; }
		}
		public AnswerSuccessFreeRide freeride {
			get { return freeride_; }
		}
		public AnswerList[] answer_button_list {
			get { return answer_button_; }
		}
		/// <summary>
		/// Counts answers, not buttons, so it can be smaller than the eight button slots.
		/// </summary>
		public int answer_num {
			get { return answer_data_.Count; }
		}
		public ProphecyData question_data {
			get { return question_data_; }
		}


		// メソッド =================================================================
		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="controller">コントローラ</param>
		public override void Initialize(AnswerController controller) {
			base.Initialize(controller);
			// The popup close button is not wired here; JyanPopView sets its delegate on each
			// opening.
			this.all_next_button_.SetDelegate(NextAllButton);
			this.all_skip_buttin_.SetDelegate(SkipAllButton);
			this.detail_buttin_.SetDelegate(ShowDetail);
		}
		/// <summary>
		/// リストビューを表示します
		/// </summary>
		/// <param name="active">有効無効</param>
		public void AnswerListActive(bool active) {
			// Bounded by the answer data count, so before AnswerOnListCreate runs the list is
			// empty and nothing is toggled.
			for (int i = 0; i < answer_data_.Count; ++i) {
				answer_button_[i].ListViewSet(active);
			}
		}
		/// <summary>
		/// NextStateButtonのパネルの深度を変更します
		/// </summary>
		/// <param name="depth">深度</param>
		public void SetDepthForNextStateButtonPanel(int depth) {
			all_next_button_.ui_sprite.panel.depth = depth;
		}
		/// <summary>
		/// NextStateButtonの表示状態を変更します
		/// </summary>
		/// <param name="active">有効無効</param>
		public void NextStateButtonActive(bool active) {
			all_next_button_.gameObject.SetActive(active);
		}
		/// <summary>
		/// SkipStateButtonの表示状態を変更します
		/// </summary>
		/// <param name="active">有効無効</param>
		public void SkipStateButtonActive(bool active) {
			all_skip_buttin_.gameObject.SetActive(active);
		}
		/// <summary>
		/// DetailButtonの表示状態を変更します
		/// </summary>
		/// <param name="active">有効無効</param>
		public void DetailButtonActive(bool active) {
			detail_buttin_.gameObject.SetActive(active);
		}
		/// <summary>
		/// オッズの結果を表示します
		/// </summary>
		/// <param name="data">預言者詳細データ</param>
		public void AnswerOddsResultStart(API.PredictionAnswerList data) {
			// Totals and hit counts are computed inside AnswerOddsResultSet; a null list there
			// makes all three totals zero.
			odds_result_.AnswerOddsResultSet(
					data.prediction.correctList,
					data.prediction.userAnsList);
		}
		/// <summary>
		/// 演出用のエフェクトをデスポーンします
		/// </summary>
		public void DespownCreateEffect() {
			// Only the first answer_num buttons are visited, matching the slots that received
			// answer data.
			for (int i = 0; i < answer_num; ++i) {
				answer_button_list[i].DespownCreateEffect();
			}
			odds_result_.DespownCreateEffect();
			player_result_.DespownCreateEffect();
			answer_production_.DespownCreateEffect();
			trans_production_.DespownCreateEffect();
		}
		/// <summary>
		/// ぎあんポップを表示します
		/// </summary>
		/// <param name="text">表示するテキスト</param>
		public void JyanPopView(string text, ButtonTemplate.DelegateFlag button_end) {
			jyan_pop_obj_.SetActive(true);

			// A null text skips the web view, leaving only the popup, its animation and the
			// texture load.
			if (text != null) {
				//ページリンク取得
				web_view_controller_ = GameSystem.CreateWebView();
				web_view_controller_.transform.parent = web_view_parent_;

				// World anchors become screen pixels, where Unity puts y = 0 at the bottom. For
				// example, on a 1080x1920 screen with point1 at (100,1500) and point2 at
				// (980,300), the margins are left 100, top 420, right 100 and bottom 300.
				Vector3 scr_point1 = scene_controller_.main_camera.WorldToScreenPoint(web_view_point_[0].position);
				Vector3 scr_point2 = scene_controller_.main_camera.WorldToScreenPoint(web_view_point_[1].position);

				// The close callback given to the web view forwards flag 0 to button_end when
				// button_end is not null, so closing the page can run the same handler as the
				// close button.
				web_view_controller_.Init(false, () => { if (button_end != null) { button_end(0); } }, true, true);
				web_view_controller_.auto_fade = false;
				web_view_controller_.SetMargins(
						(int)scr_point1.x,			//左
						Screen.height - (int)scr_point1.y,	//上
						Screen.width - (int)scr_point2.x,	//右
						(int)scr_point2.y);			//下
				web_view_controller_.LoadURL(text);
				web_view_controller_.Draw(true);
			}

			//ジャンアニメーション開始
			jyan_pop_sprite_.localPosition = new Vector3(jyan_pop_sprite_.localPosition.x, 0.0f, jyan_pop_sprite_.localPosition.y);
			// The same handler is attached to the popup's own close button.
			jyan_pop_button_.SetDelegate(button_end);
			// LoadTexture waits until the popup object is active, which is already true here.
			StartCoroutine(LoadTexture());
		}
		/// <summary>
		/// ジャンポップを閉じます
		/// </summary>
		public void JyanPopClose() {
			// The texture load is stopped before teardown so its callback cannot run on a closed
			// popup.
			if (loading_ != null) {
				StopCoroutine(loading_);
				loading_ = null;
			}
			// The web view exists only if some earlier JyanPopView call received a non-null text.
			if (web_view_controller_ != null) {
				web_view_controller_.Draw(false);
				web_view_controller_.Stop();
				GameSystem.DeleteWebView();
			}
			jyan_pop_obj_.SetActive(false);
		}
		/// <summary>
		/// ロード
		/// </summary>
		/// <param name="in_end">終了時関数</param>
		/// <returns>IEnumerator</returns>
		public IEnumerator LoadAnswerEffect(Action in_end) {
			// Effects must be loaded first because later creators spawn from effect_manager;
			// OddsResultCreate, for example, spawns the gold effect.
			yield return StartCoroutine(scene_controller_.effect_manager.LoadEffectCri(this.scene_controller_));
			yield return StartCoroutine(character_icon_bind_load_.SetCRI());

			//さっさとでる
			yield return StartCoroutine(ProductionCreate());

			//問題パネル生成
			QuestionCreate();

			//選択肢生成
			AnswerOnListCreate();

			//オッズリザルト作成
			OddsResultCreate();

			//結果パネル
			PlayerResultCreate();

			//籤紹介
			TransClanCreate();

			//答え詳細
			CreateDetail();

			//フレンドリスト
			CreateFriendList();

			//成功報告
			FreeRideListCreate();
			//ロード
			yield return StartCoroutine(question_panel_.LoadBackTexture());

			// Called only after every panel is built and the back texture has loaded; the caller
			// must pass a non-null action.
			in_end();

			yield break;
		}

		/// <summary>
		/// 詳細をセットします
		/// </summary>
		/// <param name="data">APIデータ</param>
		public void SetDetail(API.PredictionAnswerList data) {
			detail_.SetResultData(
					data.prediction.correctList,
					data.prediction.userAnsList);
		}

		/// <summary>
		/// フレンドリストをセットします。
		/// </summary>
		/// <param name="data">APIデータ</param>
		/// <param name="answer">自分の回答</param>
		public void SetFriendList(API.PredictionAnswerList data, int answer) {
			// With no friends the method returns early and the friend list keeps whatever it
			// showed before.
			if (data.prediction.friend == null || data.prediction.friend.Count <= 0) {
				return;
			}
			// The user's id is needed twice below: to find the user's own entries for this answer
			// and to test whether a friend's free ride targets the user.
			int my_id = GameSystem.user.parameter.user_id;
			// 回答者リスト
			List<API.UserAnsList> answerd_list = data.prediction.userAnsList
				.Where(x => x.userId == my_id && x.number == answer).ToList();
			// 回答者リストから自分を抽出
			// フレンドを追加
			List<AnswerFriendData> list = new List<AnswerFriendData> ();
			foreach (var friend in data.prediction.friend) {
				// Only the friend's answers with the chosen number are kept; friends for whom
				// GetLargestFriendAnswerData returns null are left out of the list.
				var answers = friend.friendAnswers
						.Where(da => da.friendAnserId == answer);
				var max_answer = AnswerUtil.GetLargestFriendAnswerData(answers);
				if (max_answer != null) {
					list.Add (new AnswerFriendData () {
						friend_ = friend,
						answer_ = max_answer,
						free_ride_me_ = max_answer.freeRideTo == my_id,
						free_ride_to_ = answerd_list.Exists (da => friend.friendId == da.freeRideTo),
					});
				}
			}
			// 最も心配されているを上にしてソート
			if (list.Count > 0) {
				// The list is sorted by AnswerUtil and shown only when at least one friend
				// matched.
				list = AnswerUtil.SortFriendAnswerData (list, true)
					.ToList ();
				friend_list_.FriendListView (list, true);
			}
		}

		/// <summary>
		/// 回答ボタンのコライダーのオンオフ
		/// </summary>
		/// <param name="active">有効無効</param>
		public void SetAnswerButtonCollider(bool active) {
			for (int i = 0; i < this.answer_button_.Length; ++i) {
				this.answer_button_ [i].SetButtonCollider (active);
			}
		}

		/// <summary>
		/// フレンドリストのタッチ可不可
		/// </summary>
		/// <param name="active">有効無効</param>
		public void SetFriendListTouchable(bool active) {
			// Colliders on all eight answer buttons are switched, together with the next button.
			SetAnswerButtonCollider (active);
			all_next_button_.gameObject.SetActive (active);
		}

		/// <summary>
		/// フレンドボタンのオンオフ
		/// </summary>
		/// <param name="active">有効無効</param>
		public void SetFriendButtonActive(bool active) {
			question_panel_.friend_button.gameObject.SetActive (active);
		}

		/// <summary>
		/// フレンドボタン押下
		/// </summary>
		private void FriendButton(int flag) {
			// Flag 0 shows the friend balloons; any other flag hides them, advances the friend
			// button's layer and may send the clear request.
			var to_list_active = (flag == 0);
			AnswerFrendBalloonActive (to_list_active);

			//フレンドに相談する場合のみレイヤー切り替え
			//かつ、初回のみクリア宣言performance APIを呼ぶ
			if (!to_list_active) {
				question_panel_.friend_button.NextLayer ();
				// The request is skipped once a call has returned an accepted code.
				if (!called_clear_api_) {
					StartCoroutine (PrintClearApi());
				}
			}
		}


		/// <summary>
		/// 回答ボタンフレンド吹き出しの表示非表示切替
		/// </summary>
		private void AnswerFrendBalloonActive (bool active) {
			// The friend list is read from the shared temporary prediction data, not passed in.
			var friendlist = AppGameData.temporary.prediction_answer_data.prediction.friend;
			// With no friends a single no-friend popup on the question panel is animated;
			// otherwise every answer button's balloon is toggled.
			if (friendlist == null || friendlist.Count == 0) {			//フレンド不在
				question_panel_.friend_button_balloon.NonFriendPopAnima (active);
			} else if (friendlist.Count > 0) {							//一人以上フレンド
				for (int i = 0; i < answer_button_.Length; ++i) {
					answer_button_ [i].friend_balloon.BalloonActive (active);
				}
			}
		}

		/// <summary>
		/// performance APIへのコネクションを行う処理
		/// </summary>
		private IEnumerator PrintClearApi() {
			//button_controllerの操作ロックをONにする。
			GameSystem.button_controller.NextLayer();
			
			//コネクションを行う
			yield return StartCoroutine(GameSystem.daily_print.PrintClearApi(32));

			// コネクション中のエラーハンドリング
			int code = GameSystem.daily_print.clear_api_code;
			// Codes 0 and 50001 both count as done; any other code leaves the flag false so the
			// next consult press retries the request.
			called_clear_api_ = (code == 0 || code == 50001);

			//connectionが終わったので、button_controllerの操作ロックを解除する.
			GameSystem.button_controller.ResetButtonFlagAll();
		}

		/// <summary>
		/// テクスチャを読み込みます
		/// </summary>
		private IEnumerator LoadTexture() {
			// Waits at least one frame, then keeps waiting until the popup object is active.
			do {
				yield return 0;
			} while (!jyan_pop_obj_.activeSelf);
			// Any earlier load is stopped so only one load writes into the binder at a time.
			if (loading_ != null) {
				StopCoroutine(loading_);
				loading_ = null;
			}

			// Apply is run on the loaded texture through the callback.
			loading_ = jean_binder_.LoadTexture(TextureList.GetFileName("TEACHER_JEAN"), (p)=>{p.Apply();});
			yield return StartCoroutine(loading_);
			loading_ = null;
		}
		/// <summary>
        ///　生成演出の生成
		/// </summary>
		private IEnumerator ProductionCreate() {
  			// A pool limited to one object is built on each call, but it is registered only when
  			// the production does not exist yet.
  			PrefabPool prefab_pool= new PrefabPool(answer_production_trans_);
			prefab_pool.limitAmount = 1;
			// プレハブプールの生成
			if (answer_production_ == null) {
				scene_controller_.PrefabPoolCreate(prefab_pool);
				Transform trans = scene_controller_.PoolObjectCreate(answer_production_trans_);
				trans.localScale = Vector3.one;
				answer_production_ = trans.GetComponent<AnswerProduction>();
			}
			// The production is re-initialized on every load, including the first.
			yield return StartCoroutine(answer_production_.Initialize(this));
		}

		/// <summary>
		/// 回答看板生成
		/// </summary>
		private void AnswerOnListCreate() {
			// The slot count is fixed. With 3 answers, slots 0 to 2 are initialized with data
			// while slots 3 to 7 only get the delegate and stay hidden. Answers beyond the eighth
			// get no button.
			const int list_max = 8;		//リストの最大個数
			answer_data_ = scene_controller_.GetAnswerData();

			ProphecyData question = scene_controller_.GetQuestionData();

			PrefabPool prefab_pool = null;
			//生成
			if (answer_button_ == null) {
				answer_button_ = new AnswerList[list_max];
				answer_list_trans_list_ = new Transform[list_max];
				// The pool is registered only when the arrays are first allocated, ahead of the
				// first spawn.
				prefab_pool = new PrefabPool(answer_list_trans_);		//先に生成
				scene_controller_.PrefabPoolCreate(prefab_pool);
			}

			for (int i = 0; i < list_max; ++i) {
				// Each slot is spawned once and parented under the question panel's list, so
				// QuestionCreate must already have run.
				if (answer_list_trans_list_[i] == null) {
					answer_list_trans_list_[i] = scene_controller_.PoolObjectCreate(answer_list_trans_);
					answer_list_trans_list_[i].parent = question_panel_.answer_list_trans;
					answer_list_trans_list_[i].localScale = Vector3.one;

					answer_button_[i] = answer_list_trans_list_[i].GetComponent<AnswerList>();
				}
				if (i < answer_data_.Count) {
					answer_button_[i].Initialize(this, answer_data_[i], i, question.category);
				}

				// Each press passes the chosen answer number as its flag to OnAnswerButton, which
				// rebuilds the friend list.
				answer_button_[i].button.SetDelegate(OnAnswerButton);
				// All slots start hidden; AnswerListActive(true) shows only the ones holding
				// answer data.
				answer_button_[i].ListViewSet(false);
			}

			//答え生成後にはポジション指定をする
			question_panel_.AnswerListGridSet();

			//最後に終了状態にする
			scene_controller_.next_state = AnswerState.EventFlag.FINISH;
		}

		/// <summary>
		/// 問題生成
		/// </summary>
		private void QuestionCreate() {
			// The question data is fetched again on every load, so the question_data property
			// reflects the latest question.
			question_data_ = scene_controller_.GetQuestionData();

			//プレハブ演出生成
			PrefabPool prefab_pool = new PrefabPool(question_panel_trans_);
			prefab_pool.limitAmount = 1;
			if (question_panel_ == null) {
				scene_controller_.PrefabPoolCreate(prefab_pool);
				Transform trans = scene_controller_.PoolObjectCreate(question_panel_trans_);
				trans.localScale = Vector3.one;
				// The question panel sits 30 units below center.
				trans.localPosition = new Vector3(0, -30, 0);
				question_panel_ = trans.GetComponent<AnswerPanel>();
			}
			question_panel_.Initialize(question_data_);

			//一度回答生成されて設定し直してるので
			question_panel_.AnswerPanelActiveSet(false);

			// 相談ボタン
			question_panel_.friend_button.SetDelegate(FriendButton);
		}

		/// <summary>
		/// オッズ結果生成
		/// </summary>
		private void OddsResultCreate() {
			PrefabPool prefab_pool = new PrefabPool(odds_result_trans_);
			prefab_pool.limitAmount = 1;
			if (odds_result_ == null) {
				scene_controller_.PrefabPoolCreate(prefab_pool);
				Transform trans = scene_controller_.PoolObjectCreate(odds_result_trans_);
				trans.localScale = Vector3.one;
				trans.localPosition = Vector3.zero;
				odds_result_ = trans.GetComponent<AnswerOddsResult>();
			}
			// Initialize hides the panel and spawns the gold effect, which is why the effects must
			// already be loaded.
			odds_result_.Initialize(this);
		}

		/// <summary>
		/// 詳細作成
		/// </summary>
		private void CreateDetail() {
			// Unlike the other creators, no prefab pool is registered here before spawning.
			if (null == detail_) {
				Transform t = scene_controller_.PoolObjectCreate(detail_trans_);
				t.localScale = Vector3.one;
				t.localPosition = Vector3.zero;
				detail_ = t.GetComponent<AnswerDetail>();
			}
			detail_.Initialize();
		}
		/// <summary>
		/// 友達リスト作成
		/// </summary>
		private void CreateFriendList () {
			if (null == friend_list_) {
				Transform t = scene_controller_.PoolObjectCreate(friend_list_trans_);
				t.localScale = Vector3.one;
				t.localPosition = Vector3.zero;
				friend_list_ = t.GetComponent<AnswerFriendList>();
			}
			friend_list_.Initialize();
		}

		/// <summary>
		/// プレイヤー結果生成
		/// </summary>
		private void PlayerResultCreate () {
			PrefabPool prefab_pool = new PrefabPool(player_result_trans_);
			prefab_pool.limitAmount = 1;
			if (player_result_ == null) {
				scene_controller_.PrefabPoolCreate (prefab_pool);
				Transform trans = scene_controller_.PoolObjectCreate (player_result_trans_);
				trans.localScale = Vector3.one;
				player_result_ = trans.GetComponent<AnswerPlayerResult> ();
			}
			player_result_.Initialize (this);
		}

		/// <summary>
		/// 籤紹介
		/// </summary>
		private void TransClanCreate () {
			PrefabPool prefab_pool = new PrefabPool(trans_clan_trans_);
			prefab_pool.limitAmount = 1;
			if (trans_production_ == null) {
				scene_controller_.PrefabPoolCreate (prefab_pool);
				Transform trans = scene_controller_.PoolObjectCreate (trans_clan_trans_);
				trans.localScale = Vector3.one;
				trans_production_ = trans.GetComponent<AnswerTransProduction> ();
			}
			trans_production_.Initialize (this);
		}
		/// <summary>
		/// 成功報告表示
		/// </summary>
		private void FreeRideListCreate () {
			// With no free-ride friends the panel is neither created nor re-initialized, so the
			// freeride property can be null.
			if (scene_controller_.free_ride_friends.Count > 0) {
				PrefabPool prefab_pool = new PrefabPool(freeride_trans_);
				prefab_pool.limitAmount = 1;
				if (freeride_ == null) {
					scene_controller_.PrefabPoolCreate (prefab_pool);
					Transform trans = scene_controller_.PoolObjectCreate (freeride_trans_);
					trans.localScale = Vector3.one;
					freeride_ = trans.GetComponent<AnswerSuccessFreeRide> ();
				}		
				// The panel receives friend_list_, so CreateFriendList must run before this
				// method.
				freeride_.Initialize (this, friend_list_);
			} 
		}
		/// <summary>
		/// 全ての演出を進めます
		/// </summary>
		/// <param name="flag">フラグ</param>
		private void NextAllButton(int flag) {
			// The flag is ignored; the state machine picks up the NEXT event from next_state.
			scene_controller_.next_state = AnswerState.EventFlag.NEXT;
		}
		/// <summary>
		/// 演出をスキップします
		/// </summary>
		/// <param name="flag">フラグ</param>
		private void SkipAllButton(int flag) {
			scene_controller_.next_state = AnswerState.EventFlag.SKIP;
		}
		/// <summary>
		/// 詳細を表示します
		/// </summary>
		/// <param name="flag">フラグ</param>
		private void ShowDetail(int flag) {
			// The odds panel and both buttons are hidden while the detail is open; the close and
			// next callbacks restore them.
			this.odds_result_.gameObject.SetActive (false);
			NextStateButtonActive (false);
			DetailButtonActive (false);
			detail_.Show (OnCloseDetail, OnNextDetail);
		}
		/// <summary>
		/// 詳細を閉じます
		/// </summary>
		private void OnCloseDetail () {
			NextStateButtonActive (true);
			DetailButtonActive (true);
			// Replays the bar slide without stagger. Because the count is already at its target,
			// the count-up ends on the next frame and turns the buttons on again.
			this.odds_result_.OddsResultAnimation (false);
			this.odds_result_.gameObject.SetActive (true);
		}
		private void OnNextDetail () {
			this.odds_result_.gameObject.SetActive (true);
			// Continuing from the detail advances the screen exactly like the next button.
			NextAllButton (0);
		}
		/// <summary>
		/// 回答ボタンが押されたときの処理です。
		/// </summary>
		/// <param name="flag">選んだ答えの数字です</param>
		private void OnAnswerButton(int flag) {
			SetFriendList (AppGameData.temporary.prediction_answer_data, flag);
		}
		// 予言的中プレゼント表示用文字列生成
		public string GetCorrectPresentText(List<API.SpecialQuestionPresent> present_list) {
			// A null or empty list returns an empty string without using the text template.
			if (present_list == null || present_list.Count <= 0) {
				return string.Empty;
			}
			string text = string.Empty;
			foreach (var present in present_list) {
				// Null entries are skipped without leaving blank lines. For example, names A, null
				// and B become "A\nB" before being inserted into the template.
				if (present == null) {
					continue;
				}
				if (!string.IsNullOrEmpty(text)) {
					text += "\n";
				}
				text +=	 present.rewardName;
			}
			return string.Format(GameTextList.GetTable ("Prophecy", "PROPHECY_POP_CORRECT_PRESENT").text, text);
		}
		/// <summary>
		/// 終了
		/// </summary>
		void OnDestroy() {
			// Delegates are cleared so the buttons stop calling into this destroyed manager.
			this.all_next_button_.DelegateClear();
			this.all_skip_buttin_.DelegateClear();
			this.detail_buttin_.DelegateClear();
			this.jyan_pop_button_.DelegateClear();
		}
	} //class AnswerManager
}	//namespace Academy.Answer

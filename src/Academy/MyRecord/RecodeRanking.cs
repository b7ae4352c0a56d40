using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Academy.UI;

namespace Academy.MyRecord
{
	/// <summary>
	/// Runs a paged ranking list backed by GetRecordRankingAPI. InitList wires the list and sets
	/// the first page range. LoadRecodeList fetches begin_rank and rank_count, then rebuilds the
	/// list. While the list is idle, Update watches the list offset. Pulling past the top loads
	/// higher ranks and inserts them above. Pulling past the bottom loads lower ranks and appends
	/// them. is_load_ stops a second fetch from starting while one is running. Tapping a row stores
	/// that row's user id and moves the controller toward the profile state.
	/// </summary>
	public class RecodeRanking : MonoBehaviour
	{
		[SerializeField]
		private RecodeRankingList ranking_list_;

		[SerializeField]
		private RecodeRankingItem ranking_item_prefab_;

		//1位へ戻るボタン
		[SerializeField]
		private Academy.UI.DecisionButton firest_button_;

		//自分のランキングへ移動ボタン
		[SerializeField]
		private Academy.UI.DecisionButton my_button_;

		//集計日ラベル
		[SerializeField]
		private UILabel summary_time_label_;

		//リストのオブジェクト
		[SerializeField]
		private Transform list_offset_;

		//スライダー
		[SerializeField]
		private UISlider ui_slider_;

		//下矢印
		[SerializeField]
		private GameObject arrow_down_;

		//上矢印
		[SerializeField]
		private GameObject arrow_up_;

		//警告ラベル
		[SerializeField]
		private UILabel warning_label_;
	
		//リスト内に一度に送るアイテム数
		[SerializeField]
		private int load_list_item_max_ = 20;

		//記録画面のCtrl
		[SerializeField]
		private MyRecordManager recode_manager_;


		//登録ユーザーのマイレコード
		private API.MyRecodeData my_recode_data_;

		//ランキング開始
		public int begin_rank { get; set; }

		//ランキング取得数
		public int rank_count { get; set; }

		//ユーザーID
		public int user_id { get; set; }

		//ロード中かどうか
		private bool is_load_;

		//ロード完了のデリゲート
		private Action load_end_;

		/// <summary>
		/// PushMyButton reads this record's id, so it must be assigned before that button can be
		/// pressed.
		/// </summary>
		public API.MyRecodeData my_recode_data
		{
			get { return my_recode_data_; }
			set { my_recode_data_ = value; }
		}
		
		// ロード中かセット
		public bool is_load { set { this.is_load_ = value; } }
		
		public MyRecordManager recode_manager { get { return this.recode_manager_; } }



		//--------------------------------------------
		//				初期化
		//--------------------------------------------
		public void InitList()
		{
			// push_item routes row taps to PushListItem. Rank 1 and a count of 50 are the defaults
			// for the first LoadRecodeList. The warning text is loaded here but stays hidden until
			// an empty list arrives.
			ranking_list_.Init<RecodeRankingItem>(ranking_item_prefab_);
			ranking_list_.push_item = PushListItem;
			begin_rank = 1;
			rank_count = 50;
			warning_label_.text = GameTextBank.GameTextList.GetTable("MyRecord", "MY_RECORD_TEXT_10").text;
			warning_label_.gameObject.SetActive(false);
		}

		//---------------------------------------
		// ランキングリストを生成する
		//---------------------------------------
		public void CreateRecodeList(List<API.RecodeRankingData.RecodeData> in_data_list)
		{
			if (in_data_list == null || in_data_list.Count <= 0)
			{
				warning_label_.gameObject.SetActive(true);
			}
			else
			{
				warning_label_.gameObject.SetActive(false);
			}

			// The button delegates are set again every time the list is rebuilt.
			firest_button_.SetDelegate(PushFirestButton);
			my_button_.SetDelegate(PushMyButton);

			ranking_list_.CreateList(in_data_list);
			// Applies the same position and clip reset as CloseRecodeList.
			ranking_list_.transform.localPosition = Vector2.zero;
			ranking_list_.ui_panel.clipOffset = new Vector2(0, -50f);
		}

		/// <summary>
		/// Shifts the offset up and the clip offset down by 150 per new row, so the rows already on
		/// screen keep their place. For 20 rows, offset.y rises by 3000 and clipOffset.y falls by
		/// 3000.
		/// </summary>
		public void CreateInsertRecodeList(List<API.RecodeRankingData.RecodeData> in_data_list)
		{
			if (in_data_list == null || in_data_list.Count <= 0)
			{
				return;
			}

			ranking_list_.AllDespown();

			Vector3 l_off_pos = list_offset_.localPosition;
			list_offset_.localPosition = new Vector3(l_off_pos.x, (l_off_pos.y + (150 * in_data_list.Count)), l_off_pos.z);
			ranking_list_.ui_panel.clipOffset = new Vector2(0, (ranking_list_.ui_panel.clipOffset.y - (150 * in_data_list.Count)));
			
			ranking_list_.InsertList(0, in_data_list);

			is_load_ = false;
		}

		/// <summary>
		/// Returns on empty input without clearing is_load_. LoadLowRankList clears it after this
		/// call.
		/// </summary>
		public void CreateAddRecodeList(List<API.RecodeRankingData.RecodeData> in_data_list)
		{
			if (in_data_list == null || in_data_list.Count <= 0)
			{
				return;
			}

			ranking_list_.AddList(in_data_list);

			is_load_ = false;
		}

		//全て消す
		public void CloseRecodeList()
		{
			ranking_list_.AllDespown();
			ranking_list_.transform.localPosition = Vector2.zero;
			ranking_list_.ui_panel.clipOffset = new Vector2(0, -50f);
		}

		//-------------------------------------------
		//			ランキングをロードをする
		//-------------------------------------------
		public IEnumerator LoadRecodeList(Action in_end)
		{
			// Stored so that CloseErrorPopup can also call it, which means in_end runs on both the
			// success path and the error path.
			load_end_ = in_end;

			GameSystem.scene_manager.ActiveLoadingIcon(true);
			// Raises the button layer while the request runs, and the BackLayer after the yield
			// undoes it.
			GameSystem.button_controller.NextLayer();
			recode_manager_.ActiveScrollArrow(false);

			API.GetRecordRankingAPI l_api = new API.GetRecordRankingAPI(this);

			API.GetRecordRankingAPI.PostParam l_post = new API.GetRecordRankingAPI.PostParam();
			l_post.beginRank = this.begin_rank;
			l_post.rankingCount = this.rank_count;

			l_api.SetPostParam(l_post);

			yield return StartCoroutine(l_api.RequestToPost());

			GameSystem.button_controller.BackLayer();
			GameSystem.scene_manager.ActiveLoadingIcon(false);

			// Success means data exists and its code is 0. For the button handlers, which call
			// NextLayer before starting this coroutine, the extra BackLayer here undoes that
			// layer.
			if (l_api.data != null && l_api.data.code == 0)
			{
				GameSystem.button_controller.BackLayer();
				recode_manager_.ActiveScrollArrow(false);

				CloseRecodeList();

				if (l_api.data != null)
				{
					this.SetSummaryTime(l_api.data.summaryTime);
					if (l_api.data.ranks != null && l_api.data.ranks.Count > 0)
					{
						this.CreateRecodeList(l_api.data.ranks);
					}
				}

				is_load_ = false;

				//ロード完了
				load_end_();
			}
			else
			{
				// On failure the layer is raised again and the error popup opens. is_load_ stays
				// as it was, and CloseErrorPopup later resets all button flags.
				GameSystem.button_controller.NextLayer();
				GameSystem.fade_controller.FadeOn();
				API.ErrorCodeList.ErrorCodePopup(l_api.error_data.code, 100, null,
					CloseErrorPopup, 100, null);
			}
		}

		//リストアイテムを押した時
		public void PushListItem(API.RecodeRankingData.RecodeData in_data)
		{
			// The reward button animates and then hides. user_id keeps the tapped row's id, and
			// next_state is set before the fade-out state is entered.
			MyRecordController l_controller = this.recode_manager.scene_controller_;

			l_controller.reward_button_move.StartAnimation(1, () =>

			{
				l_controller.reward_button.gameObject.SetActive(false);
			});

			user_id = in_data.userId;

			l_controller.state.owner.next_state = "ProfileConnectionState";

			l_controller.state.SetState<MyRecordState.ProfileStartFadeOut>();
		}

		//エラーポップアップ閉じる
		private void CloseErrorPopup(int in_code)
		{
			// Ends the load on the error path by calling the callback LoadRecodeList stored.
			GameSystem.button_controller.ResetButtonFlagAll();
			GameSystem.fade_controller.FadeOff();

			//エラーがあった場合は、ロード終了させる
			load_end_();
		}

		//---------------------------------------
		//  firestボタンを押した時の処理
		//---------------------------------------
		private void PushFirestButton(int in_flag)
		{
			// Reloads from rank 1 with 30 rows, which differs from the 50 that InitList sets.
			GameSystem.button_controller.NextLayer();

			this.begin_rank = 1;
			this.rank_count = 30;

			StartCoroutine(LoadRecodeList(() =>
			{						
				recode_manager_.ActiveScrollArrow(false);
			}));
		}

		//-----------------------------------------
		//  自分のランキングへ移動ボタンを押した時の処理
		//----------------------------------------
		private void PushMyButton(int in_flag)
		{
			GameSystem.button_controller.NextLayer();

			// Starts two ranks above the user's own id. For id 10, begin is 8 and 20 rows are
			// requested. An id of 0 or 1 gives 0.
			begin_rank = my_recode_data_.id;

			if (my_recode_data_.id - 2 < 0)
			{
				begin_rank = 0;
			}
			else
			{
				begin_rank = my_recode_data_.id - 2;
			}
			rank_count = 20;

			StartCoroutine(LoadRecodeList(() =>
			{
				recode_manager_.ActiveScrollArrow(false);
			}));
		}

		//上下に引っ張った時にリストを増やす
		void Update()
		{

			// The arrows are refreshed every frame, even while a load is running.
			ArrowChangeActive();

			// A negative scroll_max skips the edge checks, just as a running load does.
			if (is_load_ || ranking_list_.scroll_max < 0)
			{
				return;
			}

			// Pulling at least 10 past either end starts a load. With scroll_max 2000, the bottom
			// load starts at y >= 2010. is_load_ is set before the coroutine starts, so the next
			// frame returns early.
			float l_list_pos = list_offset_.localPosition.y;

			//上方向
			if (l_list_pos <= -10.0f)
			{
				is_load_ = true;
				StartCoroutine(LoadHitRankList());
			}
			//下
			else if (l_list_pos >= ranking_list_.scroll_max + 10.0f)
			{
				is_load_ = true;
				StartCoroutine(LoadLowRankList());
			}
			else
			{
				is_load_ = false;
			}
		}

		//----------------------------
		//			破棄
		//----------------------------
		void OnDestroy()
		{

			// Unhooks the row callback so the list can no longer call back into this object.
			if (ranking_list_ != null)
			{
				ranking_list_.push_item = null;
			}

			ranking_list_ = null;
			ranking_item_prefab_ = null;
			firest_button_ = null;
			my_button_ = null;
			summary_time_label_ = null;
			list_offset_ = null;
			recode_manager_ = null;
			my_recode_data_ = null;
			load_end_ = null;
		}

		//----------------------------
		//		矢印の切り替え
		//----------------------------
		void ArrowChangeActive()
		{
			// Slider value 1 shows only the up arrow, 0 shows only the down arrow, and values in
			// between show both. When the list cannot scroll, both arrows are hidden.
			if (!ranking_list_.is_possible_to_scrolling)
			{
				UpArrowActive(false);
				DownArrowActive(false);
			}
			else if (ui_slider_.value >= 1.0f)
			{
				UpArrowActive(true);
				DownArrowActive(false);
			}
			else if (ui_slider_.value <= 0.0f)
			{
				UpArrowActive(false);
				DownArrowActive(true);
			}
			else
			{
				UpArrowActive(true);
				DownArrowActive(true);
			}
		}

		//上の矢印
		void UpArrowActive(bool in_active)
		{
			// Calls SetActive only when the state actually changes.
			if (arrow_up_.activeSelf == in_active) { return; }

			arrow_up_.SetActive(in_active);
		}

		//下の矢印
		void DownArrowActive(bool in_active)
		{
			if (arrow_down_.activeSelf == in_active) { return; }

			arrow_down_.SetActive(in_active);
		}

		//-----------------------------
		//   順位の上位側のリストを読み込む
		//-----------------------------
		public IEnumerator LoadHitRankList()
		{
			// Needs at least one row. If the first row is already rank 1, there is nothing above
			// it to load.
			if (ranking_list_.item_list[0].id == 1)
			{
				is_load_ = false;
				yield break;
			}

			GameSystem.scene_manager.ActiveLoadingIcon(true);
			GameSystem.button_controller.NextLayer();
			recode_manager_.ActiveScrollArrow(false);

			API.GetRecordRankingAPI l_api = new API.GetRecordRankingAPI(this);

			API.GetRecordRankingAPI.PostParam l_post = new API.GetRecordRankingAPI.PostParam();
			// If the first id is 50 and the max is 20, this requests 30 to 49. If the first id is
			// 15, it requests 1 to 14.
			l_post.beginRank = Math.Max(1, ranking_list_.item_list[0].id - load_list_item_max_);
			l_post.rankingCount = ranking_list_.item_list[0].id - l_post.beginRank;

			l_api.SetPostParam(l_post);

			yield return StartCoroutine(l_api.RequestToPost());

			GameSystem.button_controller.BackLayer();
			GameSystem.scene_manager.ActiveLoadingIcon(false);

			// This path inserts rows whenever data is non-null and does not check data.code.
			if (l_api.data != null)
			{
				this.SetSummaryTime(l_api.data.summaryTime);
				if (l_api.data.ranks != null && l_api.data.ranks.Count > 0)
				{
					CreateInsertRecodeList(new List<API.RecodeRankingData.RecodeData>(l_api.data.ranks));
				}
			}

			// is_load_ is cleared at the end whether or not any rows arrived.
			recode_manager_.ActiveScrollArrow(false);

			is_load_ = false;
		}

		//-----------------------------------------
		//順位の下位側のリストを読み込む
		//------------------------------------------
		public IEnumerator LoadLowRankList()
		{
			GameSystem.scene_manager.ActiveLoadingIcon(true);
			GameSystem.button_controller.NextLayer();
			recode_manager_.ActiveScrollArrow(false);

			API.GetRecordRankingAPI l_api = new API.GetRecordRankingAPI(this);

			API.GetRecordRankingAPI.PostParam l_post = new API.GetRecordRankingAPI.PostParam();
			// Continues from the id after the last row, so a last id of 70 requests 71 to 90.
			l_post.beginRank = ranking_list_.item_list[ranking_list_.item_list.Count - 1].id + 1;
			l_post.rankingCount = load_list_item_max_;

			l_api.SetPostParam(l_post);

			yield return StartCoroutine(l_api.RequestToPost());

			GameSystem.button_controller.BackLayer();
			GameSystem.scene_manager.ActiveLoadingIcon(false);

			if (l_api.data != null)
			{
				this.SetSummaryTime(l_api.data.summaryTime);
				if (l_api.data.ranks != null && l_api.data.ranks.Count > 0)
				{
					CreateAddRecodeList(new List<API.RecodeRankingData.RecodeData>(l_api.data.ranks));
				}
			}

			recode_manager_.ActiveScrollArrow(false);

			is_load_ = false;
		}

		/// <summary>
		/// All three loaders call this after every response that has data.
		/// </summary>
		public void SetSummaryTime(string in_summary_time)
		{
			summary_time_label_.text = GameTextBank.GameTextList.GetTable("MyRecord", "MY_RECORD_TEXT_08").text;
		}
	}
}

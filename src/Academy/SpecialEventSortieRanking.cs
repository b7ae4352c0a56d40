/*
 * Shows a sortie-ranking pop-up. Init wires the close buttons, points the back key at nothing and
 * creates the row list. Setup loads the background and hides the root. SetupCanonData fills the
 * titles, info, empty-state and period labels, builds the rank rows, and waits until each row
 * reports ready before invoking the callback. Rows ranked 3 or better go into one grid, the rest
 * into a second grid placed below it. Open and Close toggle the root, push or pop a button layer
 * and retarget the Android back key. Update applies a slider reset requested through InitSlider
 * and keeps the up/down arrows in step with the slider.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Academy
{
	namespace SpecialEvent
	{
		public class SpecialEventSortieRanking : MonoBehaviour
		{
			/// <summary>
			/// ルートオブジェクト.
			/// </summary>
			[SerializeField]
			GameObject root_;
			
			/// <summary>
			/// リスト項目.
			/// </summary>
			[SerializeField]
			Transform item_prefab_;

			/// <summary>
			/// 背景.
			/// </summary>
			[SerializeField]
			Common.SetBinderTexture bg_tex_;
			
			/// <summary>
			/// 閉じるボタン.
			/// </summary>
			[SerializeField]
			List<UI.DecisionButton> close_btns_;
			
			/// <summary>
			/// リストパネル.
			/// </summary>
			[SerializeField]
			UIPanel list_panel_;

			/// <summary>
			/// タイトルラベル.
			/// </summary>
			[SerializeField]
			UILabel title_label_;
			
			/// <summary>
			/// 集計期限ラベル.
			/// </summary>
			[SerializeField]
			UILabel limit_label_;

			/// <summary>
			/// 説明ラベル.
			/// </summary>
			[SerializeField]
			UILabel info_label_;
			
			/// <summary>
			/// 空文字ラベル.
			/// </summary>
			[SerializeField]
			UILabel empty_label_;

			/// <summary>
			/// Top3.
			/// </summary>
			[SerializeField]
			UIGrid top3_grid_;

			/// <summary>
			/// Top5.
			/// </summary>
			[SerializeField]
			UIGrid less_or_4_grid_;

			/// <summary>
			/// スライダー.
			/// </summary>
			[SerializeField]
			UISlider slider_;

			/// <summary>
			/// スクロールビュー.
			/// </summary>
			[SerializeField]
			UIScrollView scrollview_;
			
			/// <summary>
			/// アップボタン.
			/// </summary>
			[SerializeField]
			GameObject up_obj_;

			/// <summary>
			/// ダウンボタン.
			/// </summary>
			[SerializeField]
			GameObject down_obj_;

			/// <summary>
			/// 戻るキー.
			/// </summary>
			[SerializeField]
			AndroidBackKey android_back_key_;

			/// <summary>
			/// Holds the rows CreateList instantiates. It is only created in Init, so Init must run
			/// before SetupCanonData, DeleteList or destruction.
			/// </summary>
			List<SpecialEventRankingItemBase> item_list_;

			/// <summary>
			/// Set by InitSlider and cleared by the next Update once the reset is applied.
			/// </summary>
			bool init_slider_;

			/// <summary>
			/// 初期化.
			/// </summary>
			public void Init(UI.ButtonTemplate.DelegateFlag close_callback)
			{
				SetCloseButton(close_callback);
				// The back key has no target until Open points it at a close button.
				android_back_key_.SetSendMessageObject(null, "OnClick");
				item_list_ = new List<SpecialEventRankingItemBase>();
			}
			
			/// <summary>
			/// セットアップ.
			/// </summary>
			public IEnumerator Setup(MonoBehaviour mono)
			{
				// The background load is awaited before the root is hidden, so the texture is
				// ready by the time Open shows it.
				yield return mono.StartCoroutine(bg_tex_.LoadTexture(TextureList.GetFileName("PARCHMENT_02"), 
				                                                     (p) =>
				{
					p.Apply();
				}));
				root_.SetActive(false);
				yield return 0;
			}

			/// <summary>
			/// 集計済みデータをセットアップ.
			/// </summary>
			public IEnumerator SetupCanonData(API.SortieRankingResponse response, bool is_all, System.Action callback)
			{
				// A scene controller of any other type yields null here, and the label lookups
				// below would then fail.
				SpecialEventController controller = GameSystem.scene_controller as SpecialEventController;

				string title_tag = is_all ? "EVENT_EXAMINE_SORTIE_ALL_TITLE" : "EVENT_EXAMINE_SORTIE_USER_TITLE";
				title_label_.text = controller.GetEventTextBack(title_tag);

				string info_tag = is_all ? "EVENT_EXAMINE_SORTIE_ALL_INFO_FMT" : "EVENT_EXAMINE_SORTIE_USER_INFO_FMT";
				info_label_.text = controller.GetEventTextBack(info_tag);

				// CreateList also toggles the empty label's visibility from the list count, so the
				// text set below only shows when there are no rows.
				CreateList(response.rankingInfo);

				// 集計状態/リソリ状態からみて正常にランキングを表示できる状況か
				string empty = null;
				// dispFlag 0 always gives the totaling text. Flag 1 or 2 gives it only when the
				// list is empty. Flag 3 or 4 gives the waiting text. Anything else leaves null;
				// for example, flag 2 with four rows clears the label.
				if (response.dispFlag == 0)
				{
					empty = controller.GetEventTextBack("EVENT_EXAMINE_SORTIE_LIST_TOTALING_FMT");
				}
				else
				{
					bool top_five_empty = (response.rankingInfo.Count == 0);
					if ((top_five_empty == true) && 
					    (response.dispFlag == 1 ||
					 	 response.dispFlag == 2))
					{
						// 集計中で、ランキングが0で訪れた（=まだ集計してないのでしょうがない）
						empty = controller.GetEventTextBack("EVENT_EXAMINE_SORTIE_LIST_TOTALING_FMT");
					}
					else if (response.dispFlag == 3 ||
					 	 	 response.dispFlag == 4)
					{
						// リソリ中なので表示できない
						empty = controller.GetEventTextBack("EVENT_EXAMINE_SORTIE_LIST_WAITING_FMT");
					}
				}

				empty_label_.text = empty;

				string period_fmt = controller.GetEventTextBack("EVENT_EXAMINE_SORTIE_RANKING_PERIOD");
				// The period format receives response.count as {0} and response.period as {1}.
				limit_label_.text = string.Format(period_fmt, response.count, response.period);

				// Polls every 0.1 seconds until each row's is_ready is true; an empty list passes
				// at once. The callback is invoked without a null check.
				while (!item_list_.TrueForAll((p) => p.is_ready))
				{
					yield return new WaitForSeconds(0.1f);
				}
				callback.Invoke();
			}
			
			/// <summary>
			/// アニメーション開始.
			/// </summary>
			public void Open()
			{
				// メッセージウィンドウ表示
				GameSystem.button_controller.NextLayer();
				root_.SetActive(true);
				// The back key now sends OnClick to the first close button, so close_btns_ needs
				// at least one entry.
				android_back_key_.SetSendMessageObject(close_btns_[0].gameObject, "OnClick");
			}
			
			/// <summary>
			/// アニメーション終了.
			/// </summary>
			public void Close()
			{
				root_.SetActive(false);
				GameSystem.button_controller.BackLayer();
				android_back_key_.SetSendMessageObject(null, "OnClick");
			}
			
			public void InitSlider()
			{
				// The reset itself is deferred to the next Update.
				init_slider_ = true;
			}

			/// <summary>
			/// リストを生成.
			/// </summary>
			void CreateList(List<API.SortieRankingInfo> list)
			{
				// Starts at the existing row count, so rows already built are kept unchanged and
				// only entries past that index get new rows. For example, 3 existing rows and a
				// list of 5 add rows for indices 3 and 4. DeleteList must run first for a full
				// rebuild.
				int total_count = item_list_.Count;
				for (int i = total_count; 
				     i < list.Count; ++i)
				{
					// 子要素生成
					Transform item_transform = Instantiate(item_prefab_);
					SpecialEventSortieRankingItem li = item_transform.GetComponent<SpecialEventSortieRankingItem>();
					// Ranks 1 to 3 go to the top grid with the icon flag set; every other rank
					// goes to the lower grid.
					bool is_top_three = list[i].rank <= 3;
					li.Setup(GameSystem.instance, is_top_three, list[i].arcanaId, list[i].useRate, list[i].rank);
					if (is_top_three)
					{
						top3_grid_.AddChild(item_transform);
					}
					else
					{
						less_or_4_grid_.AddChild(item_transform);
					}

					item_transform.localScale = Vector3.one;
					item_list_.Add(li);
				}
				empty_label_.gameObject.SetActive(list.Count == 0);

				// リポジション
				top3_grid_.Reposition();
				less_or_4_grid_.Reposition();

				// The lower grid is pushed down by the top grid's height; for example, cellHeight
				// 100 with 3 children puts it at y = -300. Scrolling is enabled only when both
				// grids together are taller than the panel's view height.
				float top = top3_grid_.cellHeight * top3_grid_.GetChildList().Count;
				Vector3 less = less_or_4_grid_.transform.localPosition;
				less.y = top * -1.0f;
				less_or_4_grid_.transform.localPosition = less;
				float less_height = less_or_4_grid_.cellHeight * less_or_4_grid_.GetChildList().Count;
				Vector2 canvas = list_panel_.GetViewSize();
				scrollview_.enabled = ((top + less_height) > canvas.y);
			}
			
			/// <summary>
			/// リストを削除.
			/// </summary>
			public void DeleteList()
			{
				// The null check skips rows whose objects Unity has already destroyed, and Clear
				// then empties the list either way.
				for (int i = 0; i < item_list_.Count; ++i)
				{
					if (item_list_[i] != null)
					{
						Destroy(item_list_[i].gameObject);
					}
				}
				item_list_.Clear();
			}
			
			/// <summary>
			/// 閉じるボタンの挙動をセット.
			/// </summary>
			void SetCloseButton(UI.ButtonTemplate.DelegateFlag method)
			{
				for (int i = 0; i < close_btns_.Count; ++i)
				{
					close_btns_[i].SetDelegate(method);
				}
			}
			
			void Start()
			{
			}
			
			void Update()
			{
				if (init_slider_ == true)
				{
					// The scroll view is enabled just for the ResetPosition call, then restored.
					// The slider is hidden when scrolling is off and moved back to value 0.
					bool slider_alpha = scrollview_.enabled;
					scrollview_.enabled = true;
					scrollview_.ResetPosition();
					scrollview_.enabled = slider_alpha;
					slider_.alpha = slider_alpha ? 1f : 0f;
					slider_.value = 0f;
					init_slider_ = false;
				}
				UpdateArrow();
			}

			/// <summary>
			/// 矢印表示更新.
			/// </summary>
			void UpdateArrow()
			{
				// Arrows stay hidden while the slider is invisible. Otherwise up shows when value
				// is above 0 and down when it is below 1, so 0.5 shows both. Active states change
				// only when they differ, avoiding redundant SetActive calls.
				if (slider_.alpha == 0.0f)
				{
					if (up_obj_.activeSelf)
						up_obj_.SetActive(false);
					if (down_obj_.activeSelf)
						down_obj_.SetActive(false);
					return;
				}

				if (slider_.value > 0.0f)
				{
					if (!up_obj_.activeSelf)
						up_obj_.SetActive(true);
				}
				else
				{
					if (up_obj_.activeSelf)
						up_obj_.SetActive(false);
				}

				if (slider_.value < 1.0f)
				{
					if (!down_obj_.activeSelf)
						down_obj_.SetActive(true);
				}
				else
				{
					if (down_obj_.activeSelf)
						down_obj_.SetActive(false);
				}

			}

			/// <summary>
			/// 終了.
			/// </summary>
			void OnDestroy()
			{
				// Relies on item_list_ from Init; destroying the object before Init ran makes
				// DeleteList throw.
				DeleteList();
			}
		}
	}
}

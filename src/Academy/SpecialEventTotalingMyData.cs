/*
 * Contribution ranking panel for the totaling page. Init binds the close buttons, clears the
 * back-key target, creates the row list and sets the column headers. Setup starts the background
 * load, waits on five textures through the controller, waits for the background load, then hides
 * the root. SetupJackmanData writes the damage label, builds the rows and invokes the callback one
 * frame later. Open and Close show or hide the root, push or pop a button layer and retarget the
 * back key.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Academy
{
	namespace SpecialEvent
	{
		public class SpecialEventTotalingMyData : MonoBehaviour
		{
			/// <summary>
			/// The number of rows CreateList builds, regardless of entry count. One entry gives one
			/// filled row and two placeholder rows.
			/// </summary>
			const int RANK_VIEW_COUNTER = 3;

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

			[SerializeField]
			Common.SetBinderTexture bg_tex_;
			[SerializeField]
			List<UI.DecisionButton> close_btns_;

			[SerializeField]
			Common.SetBinderTexture title_tex_;
			[SerializeField]
			Common.SetBinderTexture top3_tex_;
			[SerializeField]
			Common.SetBinderTexture max_damage_tex_;
			[SerializeField]
			Common.SetBinderTexture frame_tex_;
			[SerializeField]
			Common.SetBinderTexture frame2_tex_;
			[SerializeField]
			UIGrid grid_;
			[SerializeField]
			UILabel arcana_column_label_;
			[SerializeField]
			UILabel damage_column_label_;
			[SerializeField]
			UILabel max_damage_label_;
			
			/// <summary>
			/// 戻るキー.
			/// </summary>
			[SerializeField]
			AndroidBackKey android_back_key_;
			
			List<SpecialEventTotalingRankingItem> item_list_;		// リスト項目
			
			
			/// <summary>
			/// 初期化.
			/// </summary>
			public void Init(UI.ButtonTemplate.DelegateFlag close_callback)
			{
				SetCloseButton(close_callback);
				android_back_key_.SetSendMessageObject(null, "OnClick");
				item_list_ = new List<SpecialEventTotalingRankingItem>();

				// A scene controller of any other type yields null here, and the header lookups
				// below would then fail.
				SpecialEventController controller = GameSystem.scene_controller as SpecialEventController;
				
				arcana_column_label_.text = controller.GetEventTextBack("EVENT_TOTALING_ARCANA_COLUMN");
				damage_column_label_.text = controller.GetEventTextBack("EVENT_TOTALING_MAX_DAMAGE_COLUMN");
			}

			/// <summary>
			/// セットアップ.
			/// </summary>
			public IEnumerator Setup(MonoBehaviour mono, SpecialEventController ctrl)
			{
				List<Coroutine> col_list = new List<Coroutine>();
				
				// The background load is started before the texture polling, so it proceeds while
				// those checks wait each frame.
				col_list.Add(mono.StartCoroutine(bg_tex_.LoadTexture(TextureList.GetFileName("PARCHMENT_04"), 
				                                                     (p) =>
				                                                     {
					p.Apply();
				})));
				
				while (ctrl.IsMatchLoadEnd(title_tex_) == false) yield return 0;
				while (ctrl.IsMatchLoadEnd(top3_tex_) == false) yield return 0;
				while (ctrl.IsMatchLoadEnd(max_damage_tex_) == false) yield return 0;
				while (ctrl.IsMatchLoadEnd(frame_tex_) == false) yield return 0;
				while (ctrl.IsMatchLoadEnd(frame2_tex_) == false) yield return 0;

				foreach (var col in col_list)
				{
					yield return col;
				}
				
				// 非表示
				root_.SetActive(false);
				
				yield break;
			}
			
			/// <summary>
			/// 集計済みデータをセットアップ.
			/// </summary>
			public IEnumerator SetupJackmanData(API.EventJackmanRankingUserAPI.Response response, System.Action callback)
			{
				if (response.rankingInfo.Count > 0)
				{
					// This label shows totalDamage with digit grouping, for example "1,234,567",
					// or "----" when there are no entries.
					max_damage_label_.text = response.totalDamage.ToString("#,0");
				}
				else
				{
					max_damage_label_.text = "----";
				}
				// Rows are built before the one-frame yield, so the callback, which opens the
				// panel, runs after the grid has its children.
				CreateList(response.rankingInfo);
				yield return 0;
				callback();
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

			/// <summary>
			/// リストを生成.
			/// </summary>
			void CreateList(List<API.EventJackmanRankingUserAPI.TotalingRankingInfo> list)
			{
				// Only fills up to RANK_VIEW_COUNTER rows in total. Once three rows exist, later
				// calls add none and leave existing rows showing their earlier data.
				int total_count = item_list_.Count;
				for (int i = total_count; 
					i < RANK_VIEW_COUNTER; ++i)
				{
					// 子要素生成
					Transform item_transform = Instantiate(item_prefab_);
					SpecialEventTotalingRankingItem li = item_transform.GetComponent<SpecialEventTotalingRankingItem>();
					// Indices past the response list pass null, which makes the row a placeholder
					// ranked index + 1.
					li.Setup(GameSystem.instance, (i >= list.Count) ? null : list[i], i);
					grid_.AddChild(item_transform);
					item_transform.localScale = Vector3.one;
					item_list_.Add(li);
				}
			}
		}
	}
}

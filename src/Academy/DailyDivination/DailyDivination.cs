/*
 * Drives the daily tarot popup from AppGameData.temporary.daily_fortune. Open marks the flow
 * finished at once if there is no fortune. Otherwise it pushes a button layer, takes a pooled
 * instance of create_prefab_ and hides it, and starts Display. Display loads the card and title
 * textures, then fills in the fortune and shows the popup. Close is handed over as push_close; it
 * sets is_finish for callers polling it and returns the object to the pool.
 */
using System.Collections;
using System.Collections.Generic;
using API;
using Academy.Common;
using Academy.UI;
using UnityEngine;

namespace Academy.DailyDivination
{
	/// <summary>
	///  デイリー占い用の実行クラス.
	/// </summary>
	public class DailyDivination {
		/// <summary>
		/// 占い本体の表示クラス.
		/// </summary>
		private DailyDivinationObject divination_obj_;
		/// <summary>
		/// 閉じるまでtrueのフラグ.
		/// </summary>
		public bool is_finish { get; set; }
		/// <summary>
		/// Prefab spawned by Open; it must be set before Open runs.
		/// </summary>
		public UnityEngine.Transform create_prefab_ { get; set ;}

		///奥行きのコントロール用.
		private int depth_;
		private int id_;

		/// <summary>
		/// 表示奥行きの指定.
		/// </summary>
		/// <param name="depth">Depth.</param>
		public void SetDepth(int depth)
		{
			depth_ = depth;
			// The depth is also kept in depth_, so it can be reapplied once Display has finished.
			if (divination_obj_ != null) {
				divination_obj_.SetPanelDepth (depth);
			}
		}

		/// <summary>
		/// デイリー占い開始.
		/// </summary>
		public void Open()
		{
			if (AppGameData.temporary.daily_fortune != null) {
				is_finish = false;
				GameSystem.button_controller.NextLayer ();
				var temp=GameSystem.scene_controller.PoolObjectCreate (create_prefab_);
				temp.localScale = Vector3.one;
				divination_obj_ = temp.GetComponent<DailyDivinationObject> ();
				divination_obj_.Preparation ();
				divination_obj_.push_close = Close;
				// Kept hidden until Display has loaded its textures.
				divination_obj_.gameObject.SetActive (false);
				GameSystem.scene_controller.StartCoroutine (Display ());
			} else {
				is_finish = true;
				divination_obj_ = null;
			}
		}

		/// <summary>
		/// タロット用画像を読み込み設定を行う.
		/// </summary>
		/// <returns>The display.</returns>
		private IEnumerator Display()
		{
			// IDから位置情報を抜く
			id_ = ((AppGameData.temporary.daily_fortune.id - AppGameData.temporary.daily_fortune.position - 1) / 2);

			// id_ is (id - position - 1) / 2 with integer division. For example, id 10 at position
			// 1 gives 4, and at position 0 gives (10 - 0 - 1) / 2 = 4. Each load is awaited in
			// turn before the object is shown.
			yield return GameSystem.scene_controller.StartCoroutine(divination_obj_.LoadCard (id_, GameSystem.scene_controller));

			yield return GameSystem.scene_controller.StartCoroutine (divination_obj_.LoadTexture (GameSystem.scene_controller));

			divination_obj_.gameObject.SetActive (true);
			var name = AppGameData.temporary.daily_fortune.number + " " + AppGameData.temporary.daily_fortune.arcanaName; 
			// Position 1 labels the card reversed (逆位置); any other value labels it upright (正位置).
			if (AppGameData.temporary.daily_fortune.position == 1) {
				name += "\n(逆位置)";
			} else {
				name += "\n(正位置)";
			}

			var bonus_num = 0;
			// rewardRank 7–11 picks bonus sprite 1 and 12 or more picks 2; otherwise 0, giving
			// names "fortune_bonus_00" to "fortune_bonus_02".
			if (AppGameData.temporary.daily_fortune.rewardRank >= 7 &&
			    AppGameData.temporary.daily_fortune.rewardRank <= 11) {
				bonus_num = 1;
			} else if (AppGameData.temporary.daily_fortune.rewardRank >= 12) {
				bonus_num = 2;
			}
			var bonus_name = string.Format ("fortune_bonus_0{0}", bonus_num);

			divination_obj_.SetData ( 
				AppGameData.temporary.daily_fortune.detail,
				AppGameData.temporary.daily_fortune.poComment,
				id_,
				AppGameData.temporary.daily_fortune.position,
				name,
				bonus_name
			);
			// Reapplies a depth set with SetDepth while loading was still running.
			divination_obj_.SetPanelDepth (depth_);
		}

		private void Close()
		{
			is_finish = true;
			if (divination_obj_ != null) {
				// Returns the popup to the pool instead of destroying it.
				GameSystem.scene_controller.PoolDespown (divination_obj_.transform);
			}
			divination_obj_ = null;
		}
	}
}

/*
 * Shows the player's saved arcana battles as a scrollable list and starts the one they pick.
 * ReserveBattleApi fetches the list from the server and builds one pooled button per entry.
 * OpenList then dims the screen, pushes a button layer and shows those buttons; CloseList reverses
 * this and calls push_back. Picking a button runs BattleStartApi, which loads enemy data for that
 * saved battle, saves the battle that was current before, and switches scenes through NextScene.
 * Every frame, Update shows the weekday effect on cards whose week_type matches the login day.
 */
using UnityEngine;
using System.Collections;
using Academy;
using API;
using Academy.MyRoom;

namespace Academy.ArcanaBattle
{
	public class BattleReserveList : BattleObjectBase {
		#region delegate
		/// <summary>
		/// Invoked by NextScene after the scene change is requested, and only if it is set.
		/// </summary>
		public PushDelegate push_list { get; set; }

		/// <summary>
		/// CloseList calls this without a null check, so it must be assigned before the list can be
		/// closed.
		/// </summary>
		public PushDelegate push_back { get; set; }
		#endregion

		#region serialize member

		[SerializeField]
		private GameObject reserve_button_obuject_ = null;

		[SerializeField]
		private Transform list_base_ = null;

		[SerializeField]
		private GameObject list_base_sprite_ = null;

		[SerializeField]
		private UIGrid grid_ = null;

		[SerializeField]
		private UISlider slider_ = null;

		[SerializeField]
		private Academy.UI.DecisionButton back_button_ = null;

		[SerializeField]
		private UILabel reserve_count_label_ = null;

		[SerializeField]
		private UIPanel list_base_panel_ = null;

		[SerializeField]
		private Transform anchor_ = null;

		#endregion

		public int error_code { get; set; }

		private bool error_popup_ = false;

		/// <summary>
		/// Starts empty, so OpenList and ButtonCreate see a null savedBattle until ReserveBattleApi
		/// stores a server response here.
		/// </summary>
		private SavedBattle saved_battle_data_ = new SavedBattle();

		public int save_count { get; set; }

		/// <summary>
		/// Each button's index matches its entry in savedBattle, because return_flag is set to that
		/// index and SelectBattle looks up savedBattle with it.
		/// </summary>
		private ReserveBattleButton[] list_button_ = null;

		/// <summary>
		/// Compared with each button's week_type in CheckAttributeEffect to decide whether the
		/// weekday effect applies.
		/// </summary>
		private System.DayOfWeek week_ = System.DayOfWeek.Monday;

		/// <summary>
		/// The weekday effect shows only while an item's y, measured from the panel base, lies
		/// within this top limit and the bottom limit below.
		/// </summary>
		[SerializeField]
		private float DISP_TOP_LIMIT_ATTRIBUTE_EFFECT = 110.0f;

		[SerializeField]
		private float DISP_BOTTOM_LIMIT_ATTRIBUTE_EFFECT = -600.0f;

		public override void Preparation(ArcanaBattleController in_controller) {
			base.Preparation (in_controller);

			back_button_.SetDelegate (CloseList);

			// The list panel draws one depth above this object's panel, and OpenList places the
			// black backdrop two below the list, under both panels.
			list_base_panel_.depth = GetComponent<UIPanel>().depth + 1;
			
			list_base_sprite_.SetActive (false);
			
			error_code = 0;

			save_count = 0;

			week_ = System.DateTime.Parse(AppGameData.temporary.login_date_).DayOfWeek;
		}

		public void OpenList() {
			GameSystem.fade_controller.BackOn (Academy.UI.FadeController.BackType.kBlack, 0, list_base_panel_.depth - 2, 0.7f);

			GameSystem.button_controller.NextLayer ();

			if (saved_battle_data_.savedBattle != null) {
				// The default cap is 10; special students use the limit from the game define data
				// instead.
				int max_count = 10;
				if (GameSystem.user.user_info.is_spStudent) {
					max_count = AppGameData.temporary.game_define_data.spstudent_battle_waku_max;
				}
				// For example, 3 saved battles shown as "3/10".
				reserve_count_label_.text = saved_battle_data_.savedBattle.Count + "/" + max_count;
			}
			list_base_.gameObject.SetActive (true);
			list_base_sprite_.SetActive (true);

			// Buttons exist only after ButtonCreate has run, and the loop relies on list_button_
			// having one entry per saved battle.
			for (int i = 0; saved_battle_data_.savedBattle != null && i < saved_battle_data_.savedBattle.Count; i++) {
				list_button_[i].ButtonActive(true);
			}
			
			// Re-lays out the grid and scrolls back to the top each time the list opens.
			grid_.Reposition();
			slider_.value = 0.0f;

			StartCoroutine (OnButton ());
		}

		private void ButtonCreate() {
			if (saved_battle_data_.savedBattle == null) {
				return;
			}

			// The pool is capped at exactly the number of saved battles, one object per button.
			PathologicalGames.PrefabPool pool_data = new PathologicalGames.PrefabPool (reserve_button_obuject_.transform);
			pool_data.limitAmount = saved_battle_data_.savedBattle.Count;
			GameSystem.scene_controller.PrefabPoolCreate (pool_data);

			list_button_ = new ReserveBattleButton[saved_battle_data_.savedBattle.Count];
			for (int i = 0; i < saved_battle_data_.savedBattle.Count; ++i) {
				Transform transform = GameSystem.scene_controller.PoolObjectCreate(reserve_button_obuject_.transform);
				// Parenting under list_base_ lets the grid arrange the buttons; scale is reset to
				// one after reparenting.
				transform.parent = list_base_;
				transform.localScale = Vector3.one;
				
				list_button_[i] = transform.GetComponent<ReserveBattleButton>();
				list_button_[i].return_flag	= i;
				list_button_[i].SetDelegate(SelectBattle);
				list_button_[i].Initialize(saved_battle_data_.savedBattle[i]);
				list_button_[i].ButtonActive(true);
			}
		}

		private IEnumerator OnButton() {
			for (int i = 0; i < 10; ++i) { //数フレーム待機させています。スクロールビューの外に出てるアイテムを非表示にする処理がStart()で行われるため。
				yield return true;
			}
			for(int i = 0; list_button_ != null && i < list_button_.Length; ++i ) {
				list_button_[i].ResetLayer();
			}
			back_button_.ResetLayer();
		}
		
		/// <summary>
		/// Clears the flag when the error popup closes, so BattleStartApi stops waiting and retries
		/// the save.
		/// </summary>
		private void ErrorPopupClose (int f) {
			error_popup_ = false;
		}


		private void SelectBattle(int flag) {
			StartCoroutine (BattleStartApi(saved_battle_data_.savedBattle[flag].id));
		}

		private IEnumerator BattleStartApi(int battle_id) {

			// Pops the button layer that OpenList pushed before loading begins.
			GameSystem.button_controller.BackLayer();

			// 現在行っている勝負を無視して新しい勝負でアリーナバトル開始
			int before_battle_id = AppGameData.temporary.arcana_battle_container.battle_environment.battle_id;
			
			// Retries LoadEnemyData with no limit until the arcana manager reports code 0, waiting
			// while its own error popup is open.
			do {
				GameSystem.scene_manager.ActiveLoadingIcon(true);
				yield return StartCoroutine(GameSystem.arcana_manager.LoadEnemyData(is_major: true, saved_battle_id: battle_id));
				if (GameSystem.arcana_manager.is_active_error_popup) {
					GameSystem.scene_manager.ActiveLoadingIcon(false);
					for (;GameSystem.arcana_manager.is_active_error_popup;) {
						yield return 0;
					}
				}
			} while(GameSystem.arcana_manager.error_code != 0);
			yield return 0;
			
			// Saves the battle that was current before this one with returnFlag 1, and repeats
			// until the server answers with code 0.
			do {
				GameSystem.scene_manager.ActiveLoadingIcon(true);
				SavedBattleSaveAPI saved = new SavedBattleSaveAPI (this);
				saved.SetPostParam (new BattleSavePost () {
					id = before_battle_id,
					returnFlag = 1,
				});
				
				yield return StartCoroutine (saved.RequestToPost ());

				// The code comes from the success response, else from the error response; if
				// neither exists it is -1.
				error_code = 0;
				if (saved == null) {
					error_code = -1;
				} else if (saved.data != null) {
					error_code = saved.data.code;
				} else if (saved.error_data != null) {
					error_code = saved.error_data.code;
				} else {
					error_code = -1;
				}

				if (error_code != 0) {
					error_popup_ = true;
					GameSystem.scene_manager.ActiveLoadingIcon(false);
					API.ErrorCodeList.ErrorCodePopup(error_code, 100, null, ErrorPopupClose);
					for (; error_popup_;) {
						yield return 0;
					}
				} else {
					// Records in the shared battle environment that the earlier battle was saved,
					// along with its id, before fading out.
					AppGameData.temporary.arcana_battle_container.battle_environment.saved = true;
					AppGameData.temporary.arcana_battle_container.battle_environment.battole_to_saved = true;
					AppGameData.temporary.arcana_battle_container.battle_environment.before_battle_id = before_battle_id;
					GameSystem.fade_controller.FadeOut(100, alpha: 1.0f, fade_time: 0.3f);
					StartCoroutine ("NextScene");
				}
			} while (error_code != 0);
		}

		private IEnumerator NextScene() {
			// Waits for the FadeOut started in BattleStartApi to finish before changing scenes.
			for (; GameSystem.fade_controller.IsFade();) {
				yield return null;
			}
			
			//ここでの背景が必要.../02.MasterBlack/Prefabs/ArcanaBattle/BattleScreen.prefab
			GameSystem.fade_controller.BackOn (Academy.UI.FadeController.BackType.kBlack, 0, 8, 0.7f);
			GameSystem.scene_manager.NextScene ((int)Academy.Common.SceneName.ArcanaBattle, true, true, null);
			
			if (push_list != null) {
				push_list();
			}
			// Keeps the black backdrop up for one second after the scene change is requested, then
			// removes it.
			yield return new WaitForSeconds(1.0f);
			GameSystem.fade_controller.BackOff(Academy.UI.FadeController.BackType.kBlack);
		}

		/// <summary>
		/// The flag is unused; this undoes OpenList's backdrop, button layer and visible buttons.
		/// </summary>
		private void CloseList(int flag) {
			GameSystem.fade_controller.BackOff (Academy.UI.FadeController.BackType.kBlack);
			
			GameSystem.button_controller.BackLayer ();
			
			list_base_.gameObject.SetActive (false);
			list_base_sprite_.SetActive (false);
			
			if (list_button_ != null) {
				for (int i = 0; i < list_button_.Length; ++i ) {
					list_button_[i].ButtonActive(false);
				}
			}

			push_back ();
		}

		/// <summary>
		/// Sets error_code to -1 until a response arrives. On success it stores the list, builds
		/// the buttons, sets save_count and calls in_complete.
		/// </summary>
		public IEnumerator ReserveBattleApi(System.Action in_complete) {

			error_code = -1;
			
			SavedBattleListAPI saved_battle_list_api = new SavedBattleListAPI (this);
			yield return StartCoroutine (saved_battle_list_api.RequestToPost ());
			
			if (saved_battle_list_api == null) {
				error_code = -1;
			} else if (saved_battle_list_api.data != null) {
				error_code = saved_battle_list_api.data.code;
			} else if (saved_battle_list_api.error_data != null) {
				error_code = saved_battle_list_api.error_data.code;
			} else {
				error_code = -1; //通信エラー
			}

			if(error_code == 0){
				saved_battle_data_ = saved_battle_list_api.data;
				ButtonCreate ();
				
				if (saved_battle_data_.savedBattle != null) {
					save_count = saved_battle_data_.savedBattle.Count;
				}
				if (in_complete != null) {
					in_complete();
				}
			}
			else{
				// On failure the popup callback restarts this coroutine with the same callback, so
				// in_complete runs only after a successful fetch.
				API.ErrorCodeList.ErrorCodePopup(error_code, 100, (int notUse) => {StartCoroutine (ReserveBattleApi (in_complete));}, null, 500);
			}
		}

		private void CheckAttributeEffect() {
			if (list_button_ == null) {
				return;
			}

			float base_y = CalcBaseYReserveBattleItem();
			foreach (ReserveBattleButton button in list_button_) {
				// Cards for other weekdays always have the effect off. Matching cards have it on,
				// and their visibility then depends on their position in the scroll view.
				if (button.arcana_battle_data.week_type != (int)week_) {
					button.arcana_card.WeekEffctActive(false);
				} else {
					button.arcana_card.WeekEffctActive(true);
					button.SetDisplayAttributeEffect(IsActiveAttributeEffect(button, base_y));
				}
			}
		}

		private bool IsActiveAttributeEffect(ReserveBattleButton data, float base_y) {
			Vector3 position = data.transform.localPosition;
			// Example: base_y -200 plus an item y of 350 gives 150, which is above 110, so the
			// effect is hidden.
			if (base_y + position.y > DISP_TOP_LIMIT_ATTRIBUTE_EFFECT || base_y + position.y < DISP_BOTTOM_LIMIT_ATTRIBUTE_EFFECT) {
				return false;
			}
			return true;
		}

		private float CalcBaseYReserveBattleItem() {
			Vector3 panel_position = list_base_panel_.cachedTransform.localPosition;
			// Scrolling moves the panel, so this base shifts with it and each item's on-screen y
			// is base_y plus its local y.
			return panel_position.y + anchor_.transform.localPosition.y;
		}

		private void Update() {
			CheckAttributeEffect();
		}

		/// <summary>
		/// Clears the back button delegate and drops references so nothing keeps the destroyed list
		/// alive.
		/// </summary>
		protected override void OnDestroy() {
			base.OnDestroy ();
			back_button_.DelegateClear ();

			push_list = null;
			push_back = null;
			reserve_button_obuject_ = null;
			list_base_ = null;
			list_base_sprite_ = null;
			grid_ = null;
			slider_ = null;
			back_button_ = null;
			reserve_count_label_ = null;
			list_base_panel_ = null;
			list_button_ = null;
			saved_battle_data_ = null;
		}
	}
}

/*
 * Shows up to four arcana cards for one preset deck on a button. A click either hands that deck to
 * the battle arcana selection to confirm it, or reports the button's id to a member-select
 * callback. SetData or SetData_MemberSelect must run first: each stores the suit index list and
 * rebuilds the card grid from pooled prefabs. SetData also supplies the arcana selector, and
 * whether that selector is present decides which path Click takes. Update refreshes every card's
 * rest state each frame, visible_OffWaku turns the button into an unpressable back-side display,
 * and OnDestroy drops the held references.
 */
namespace Academy.ArcanaBattle {

	using UnityEngine;
	using System.Collections.Generic;

	public class ArcanaAutoSelectButton : Academy.UI.ButtonTemplate {

		private const int select_num_ = 4;

		public int id_;

		[SerializeField]
		private UIGrid grid_;

		[SerializeField]
		private CreatePrefab create_prefab_;

		[SerializeField]
		private List<ArcanaBattleSelectButton>	arcanas_= new List<ArcanaBattleSelectButton>();

		/// <summary>
		/// Set only by SetData; while non-null, Click confirms the deck through it, and while null,
		/// Click uses select_func_ instead.
		/// </summary>
		private BattleArcanaSelect			arcana_select_;

		private BattleMemberSelect			member_select_;

		private List<Academy.Arcana.BattleArcanaData>	select_arcana_list_ = new List<Academy.Arcana.BattleArcanaData>();

		/// <summary>
		/// Indices into GameSystem.arcana_manager.arcana_data, kept by reference from the caller,
		/// so the Clear in OnDestroy also empties the caller's list.
		/// </summary>
		private List<int>				select_arcana_suit_ = new List<int>();

		[SerializeField]
		private GameObject  off_waku_;

		private Academy.UI.ButtonTemplate.DelegateFlag select_func_;

		[SerializeField]
		private UISprite	label_spr_;

		[SerializeField]
		private GameObject  favorite_obj_;

		[SerializeField]
		private GameObject	button_;
		
		[SerializeField]
		private GameObject	arcana_list_obj_;
		
		[System.Serializable]
		private class CreatePrefab{
			public Transform	arcana_card;
		}

		public ArcanaBattleController battle { get; set; }

		public GrimoireMemberSelectController grimoire { get; set; }

		public BattleMemberSelectController memsel { get; set; }

		public GameObject button{
			get { return button_; }
		}

		public List<ArcanaBattleSelectButton> arcanas_list { get { return arcanas_; } }

		// クリック時に呼ばれる規定関数
		public override void Click() {

			if (arcana_select_ != null) {
				// カードのロード中は選択できない
				if (arcana_select_.is_card_loading) {
					// Ignore the click entirely until the selector has finished loading cards.
					return;
				}

				// The same list object is refilled on every click and re-assigned, so the selector
				// always sees the current suits resolved to arcana data.
				select_arcana_list_.Clear();
				for (int i = 0; i < select_arcana_suit_.Count; i++) {
					select_arcana_list_.Add(GameSystem.arcana_manager.arcana_data[select_arcana_suit_[i]]);
				}
				arcana_select_.select_arcana_list = select_arcana_list_;

				// In tarot battle or tarot select, the arcanaId of each tarot member is gathered
				// and checked against the displayed cards; otherwise the deck goes straight to
				// DeckDecision.
				if (AppGameData.temporary.arcana_battle_container.battle_environment.isTarotBattle() ||
					AppGameData.temporary.arcana_battle_container.battle_environment.isTarotSelect()) {
					List<API.BattleArcana> list = AppGameData.temporary.arcana_battle_container.battle_environment.tarot_members;
					List<int> member_arcana_ids = new List<int>();
					for (int i = 0; i < list.Count; i++) {
						member_arcana_ids.Add(((int)list[i].arcanaId));
					}
					StartCoroutine(arcana_select_.checkRinsenAndGo(member_arcana_ids, arcanas_list, 0, 0, 0, 1));
				} else {
					StartCoroutine(arcana_select_.DeckDecision(0, true, 0, 0));
				}

			} else {
				// Member-select path; nothing happens once visible_OffWaku(true) has cleared the
				// callback.
				if(select_func_ != null)
					select_func_(id_);
			}
		}

		public void SetData(BattleArcanaSelect arcana_select, List<int> suits, List<int> pickupSuits, bool onClickSound = true ) {
			arcana_select_ = arcana_select;
			select_arcana_suit_ = suits;

			bool is_onClickSound = onClickSound;
			SetArcanaIcon( pickupSuits, false, is_onClickSound );
		}

		// メンバー選択　引数
		public void SetData_MemberSelect(int id, BattleMemberSelect _parent, List<int> suits, Academy.UI.ButtonTemplate.DelegateFlag func, bool onClickSound = true) {
			

			id_ = id;
			member_select_ = _parent;
			select_arcana_suit_ = suits;
		
			// An empty pickup list means no card in member select shows a pickup effect.
			SetArcanaIcon( new List<int>(), true, onClickSound );
			select_func_ = func;
			// The title sprite is one-based and two digits wide, so id 0 gives
			// "my_battle_title_01" and id 2 gives "my_battle_title_03".
			label_spr_.spriteName = string.Format("my_battle_title_{0:D2}", 1 + id);

			// Only the first preset, id 0, shows the favorite marker.
			if (id == 0)
				favorite_obj_.SetActive(true);
			else
				favorite_obj_.SetActive(false);
		}

		/**
		 *	アルカナ一覧表示 の ボタン シールド張り 排他のため
		 */
		public void SelectButtonLock(  bool is_lock ){
			for (int i = 0; i < arcanas_.Count; i++) {
				arcanas_[i].button_lock = is_lock;
			}
		}

		/**
		 *	アルカナのアイコンをセットする
		 */
		private void SetArcanaIcon( List<int> pickupSuits, bool is_memberSelect = false, bool onClickSound = true ) {

			// The old cards are removed and destroyed before new ones are built, so calling
			// SetData again does not stack cards in the grid.
			arcanas_.Clear();

			// gridの子供をすべて削除
			List<Transform> childA = grid_.GetChildList();
			foreach (Transform t in childA) {
				grid_.RemoveChild(t);
				t.parent = null;
				t.gameObject.SetActive(false);
				Object.Destroy(t.gameObject);
			}

			for( int i = 0; i < select_arcana_suit_.Count; i++ ){

				Transform arcana_card = GameSystem.scene_controller.PoolObjectCreate(create_prefab_.arcana_card);
				arcana_card.parent = grid_.transform;
				arcana_card.localScale = Vector3.one;

				ArcanaBattleSelectButton card_button = arcana_card.GetComponent<ArcanaBattleSelectButton>();
				card_button.is_auto = true;

				Academy.Arcana.BattleArcanaData arcana;

				// A negative suit leaves the slot as an empty card with null arcana.
				if (0 <= select_arcana_suit_[i]) {
					arcana = GameSystem.arcana_manager.arcana_data[select_arcana_suit_[i]];
				} else {
					arcana = null;
				}

				if( !is_memberSelect ){

					// With no battle controller this is the formation screen and cards use
					// TeamList; inside a battle they use Select.
					if( battle == null ){
						// 編成画面
						card_button.SetData( (int)ArcanaBattleSelectButton.Type.TeamList );
					}else{
						// バトル画面
						card_button.SetData( (int)ArcanaBattleSelectButton.Type.Select );
					}
				}else{
					card_button.SetData( (int)ArcanaBattleSelectButton.Type.TeamList );

					// Only slots holding a real arcana are tied to the member-select scroll view.
					if (arcana != null) {
						card_button.list_ist_obj = true;
						card_button.list_parent = member_select_.grid_scrlView.transform;
					}
				}

				card_button.SetRest();
				card_button.SetData( arcana, false, false );


				// appearタグがあるアルカナはピックアップエフェクトを表示する
				card_button.CheckPickupEffect( pickupSuits );

				// 編成補助カードの効果音の有無を設定する
				card_button.on_click_sound = onClickSound;
				arcanas_.Add( card_button );

				// Stops after index 3, so six suits yield cards for indices 0 through 3 only.
				if( i >= 3 )
					break;
			}

			// The grid is enabled only when neither tarot mode is active.
			if ((!AppGameData.temporary.arcana_battle_container.battle_environment.isTarotBattle()) &&
				(!AppGameData.temporary.arcana_battle_container.battle_environment.isTarotSelect()))
				grid_.enabled = true;
		}

		/**
		 *	裏表示するやつの調整
		 */
		public void visible_OffWaku(bool flag){
			off_waku_.SetActive(flag);

			UISprite spr = button_.GetComponent<UISprite>();
			if( spr != null ){
				if(flag){
					// Back-side sprite when flag is true, normal sprite when false.
					spr.spriteName = "my_battle_08";
				}else{
					spr.spriteName = "my_battle_07";
				}
			}
			
			BoxCollider button_collider = button_.GetComponent<BoxCollider>();
			if (flag) {
				// Clearing select_func_ is not undone when flag is false, so a callback needs
				// SetData_MemberSelect to be called again.
				button_collider.enabled = false;
				// 裏表示は当たり判定は無し つーか押せなくする
				select_func_ = null;
			} else {
				button_collider.enabled = true;
			}

			UILabel label = off_waku_.GetComponentInChildren<UILabel>();
			if (label != null) {
				label.text = GameTextBank.GameTextList.GetTable("Battle","BATTLE_TEXT_81").text;
			}

		}

		/**
		 * アルカナリストの表示管理設定　in_activeがtrueで　リストが表示される
		 */
		public void ActiveArcanaList(bool in_active){
			arcana_list_obj_.SetActive (in_active);
		}
		
		/**
		 * アルカナアイコンボタンの表示だけ管理する in_activeがtrueで　表示される　有効無効を切り替える場合は別の関数を切る
		 */
		public void ActiveArcanaIconButton(bool in_active, int in_index){
			// An index past the last card is ignored instead of throwing.
			if (arcanas_ == null || arcanas_.Count <= in_index) {
				return;
			}

			Debug.Log (in_index);
			arcanas_ [in_index].gameObject.SetActive (in_active);
		}
	
		/**
		 * アルカナアイコンボタンの表示だけ全管理する
		 */
		public void ActiveAllArcanaIconButton(bool in_active){
			if (arcanas_ == null) {
				return;
			}
			
			for (int i = 0; i < arcanas_.Count; i++) {
				arcanas_ [i].gameObject.SetActive (in_active);
			}
		}
		
		private void Update() {
			for( int i = 0; i < arcanas_.Count; i++ ){
				// Runs every frame, keeping each card's rest display current.
				arcanas_[i].SetRest();
			}
		}

		public override void OnDestroy() {
			base.OnDestroy();

			ResetLayer();
			grid_ = null;
			create_prefab_ = null;
			arcanas_.Clear();
			arcana_select_ = null; 
			member_select_ = null;
			select_arcana_list_.Clear();
			// This also clears the list the caller passed to SetData or SetData_MemberSelect.
			select_arcana_suit_.Clear();
			off_waku_ = null;
			select_func_ = null;
			label_spr_ = null;
			favorite_obj_ = null;
			button_ = null;
		}
	}
}

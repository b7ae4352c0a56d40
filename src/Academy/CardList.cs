/*
 * Builds and manages a scrollable NGUI list of voting cards for a special event, as either arcana
 * icons or mascot icons depending on a flag. CardListActive is the entry point: it shows or hides
 * the object according to whether a vote list is passed, copies the data once, builds pooled icons
 * only when the matching icon list is empty, applies panel depth, then runs a coroutine that
 * resets grid and scroll position once the object is active. The data, transform and button lists
 * are shared by both icon kinds, and DespownArcanaList empties them all, which is needed before a
 * different vote list can take effect. Vote counts, colliders and button delegates are later
 * pushed to icons by index into the data list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Academy;
using Academy.Arcana;
using Academy.Sound;
using Academy.ArcanaBook;
using Academy.UI;

namespace Academy {
	namespace SpecialEvent {
		public class CardList : MonoBehaviour {
			[SerializeField] GameObject scroll_bar_object_								= null; 
			[SerializeField] UIPanel ui_panel_											= null;	
			[SerializeField] UIPanel arcana_ui_panel_									= null;	
			[SerializeField] Transform card_icon_                                       = null;
			[SerializeField] SpecialEventContestMascot mascot_card_icon_				= null;
			[SerializeField] Transform arcana_											= null;
			[SerializeField] Transform number_											= null;
			[SerializeField] UIScrollView scroll_view_ 									= null;
			[SerializeField] UIPanel arcana_list_panel_ 								= null;
			[SerializeField] UISlider slider_ 											= null;
			[SerializeField] Transform line_trans_ 										= null;
			
			UIGrid arcana_grid_ = null;
			UIGrid number_grid_ = null;
			/// <summary>
			/// Applied to both panels on every CardListActive; SetDepth replaces it and applies it
			/// at once.
			/// </summary>
			int depth_ = 5;
			/// <summary>
			/// Set from is_mascot on each CardListActive; decides which icon kind gets built and
			/// where ResetScrollPos puts the slider.
			/// </summary>
			bool view_mascot_ = false;

			/// <summary>
			/// Copied from the first non-null vote list; its order is the index SetVote and
			/// ArcanaSetDelegate use to reach icons and buttons.
			/// </summary>
			List<ArcanaData> arcana_data_list_ = new List<ArcanaData>();
			/// <summary>
			/// Card objects created by CreateArcana or CreateMascot and parented under line_trans_;
			/// DespownArcanaList destroys them.
			/// </summary>
			List<Transform> arcana_trans_list_ = new List<Transform>(); 
			List<Transform> arcana_num_list_ = new List<Transform>(); 
			List<ArcanaBook.ArcanaIcon> arcana_icon_list_ = new List<ArcanaBook.ArcanaIcon>();
			List<SpecialEventContestMascot> mascot_icon_list_ = new List<SpecialEventContestMascot>();
			/// <summary>
			/// The button of each built icon, appended in data list order.
			/// </summary>
			List<ButtonTemplate> arcana_icon_button_list_ = new List<ButtonTemplate>();

			//================================================================================
			// アクセサ
			//================================================================================
			public List<ArcanaData> arcana_data_list {
				get {
					//参照渡しを回避する為、リストを作り直す。ArcanaDataのインスタンス作ってるので、参照は保ったまま。
					return new List<ArcanaData> ( arcana_data_list_ ); 
				}
			}
			//================================================================================
			// SETUP
			//================================================================================
			public void CardListActive( List<ArcanaData> vote_list, Texture vote_bg, bool visible_vote, bool is_mascot ){
				// Stored before anything is built so CreateArcanaList and the coroutine see the
				// requested kind.
				view_mascot_ = is_mascot;
				// Read before SetActive so ResetScrollPos can tell whether this call made the list
				// visible; only then are grid and slider reset.
				bool last_active = isActiveAndEnabled;

				// A null vote list hides the list and skips all of the setup below.
				gameObject.SetActive( vote_list != null );

				if (gameObject.activeSelf){
					ArcanaListView (true, vote_list, vote_bg);
					UiPanelDepthSet (depth_);
					ArcanaCardReset ();
					// Started on GameSystem.instance, so it can start even before this object is
					// active and enabled; the coroutine waits for that itself.
					GameSystem.instance.StartCoroutine (ResetScrollPos( last_active, visible_vote ) );
				}
			}

			//デフォルトの黄色い枠の表示切り替え
			public void SetEventUI( bool active ){
				for(int i = 0; i < arcana_icon_list_.Count; i++){
					arcana_icon_list_[i].SetEventUI( active );
				}
			}

			public void SetVote(int arcana_id, int num){
				// An unknown id gives -1, and nothing changes. Example: data ids [7, 3, 9] and
				// SetVote(3, 12) give index 1, so icon 1 shows 12.
				int index = arcana_data_list_.FindIndex(p_=>p_.id == arcana_id );
				if(index > -1){
					// Only one kind of icon list is normally filled, so each list is
					// bounds-checked on its own.
					if(arcana_icon_list_.Count > index){
						arcana_icon_list_[index].SetVoteNum( num );
					}
					if(mascot_icon_list_.Count > index){
						mascot_icon_list_[index].SetVoteNum( num );
					}
				}
			}

			public void ResetVote(){
				for(int i = 0; i < arcana_icon_list_.Count; i++){
					arcana_icon_list_[i].SetVoteNum( 0 );
				}
				for(int i = 0; i < mascot_icon_list_.Count; i++){
					mascot_icon_list_[i].SetVoteNum( 0 );					
				}
			}

			/// <summary>
			/// Rebinds every button to the given handler and refreshes its return_flag from the
			/// data list, with -1 for a null entry.
			/// </summary>
			public void ArcanaSetDelegate( ButtonTemplate.DelegateFlag mathod ){
				for( int i = 0; i < arcana_icon_button_list_.Count; i++ ){
					// Buttons follow the data list order, repeated once for each kind built.
					var data = arcana_data_list_[i % arcana_data_list_.Count];
					arcana_icon_button_list_[i].return_flag = (data != null) ? data.id : -1;
					arcana_icon_button_list_[i].SetDelegate(mathod);
				}
			}

			//リストのアクティブ状態
			public void ActiveList(){
				// Only hides the scroll bar object; nothing else changes.
				scroll_bar_object_.SetActive ( false );
			}


			public void SetActiveCollider(bool active){

				// Skipped while inactive, so a hidden list keeps its current collider state.
				if (gameObject.activeSelf) {
					for (int i = 0; i < arcana_icon_list_.Count; i++) {
						arcana_icon_list_[i].SetActiveCollider (active);
						arcana_icon_list_[i].SetActiveClickScale (active);
					}
					foreach (var m in mascot_icon_list_) {
						m.SetActiveCollider (active);
					}
					//スクロールバー
					foreach( var c in slider_.GetComponentsInChildren<Collider>(true) ){
						c.enabled = active;
					}
				}

			}

			/// <summary>
			/// After this, the next CardListActive copies its vote list again and rebuilds the
			/// icons.
			/// </summary>
			public void DespownArcanaList(){	
				for( int i = 0; i < arcana_trans_list_.Count; i++ ){
					Destroy(arcana_trans_list_[i].gameObject);
				}

				arcana_data_list_.Clear();
				arcana_trans_list_.Clear();

					arcana_icon_list_.Clear();
					mascot_icon_list_.Clear();

				arcana_icon_button_list_.Clear();

				// Null checks are needed because the grid is fetched lazily in CreateArcanaList
				// and is missing if nothing was ever built.
				if (arcana_grid_ != null)
					arcana_grid_.Reposition ();
				if (scroll_view_ != null)
					scroll_view_.ResetPosition ();

			}

			public void SetDepth( int depth ){
				depth_ = depth;
				UiPanelDepthSet( depth_ );
			}

			void UiPanelDepthSet( int depth ){
				ui_panel_.depth = depth;
				arcana_ui_panel_.depth = depth;
			}

			void ArcanaListView( bool visible, List<ArcanaData> vote_list, Texture vote_bg_tex ){
				CreateArcanaList(vote_list, vote_bg_tex);
				scroll_bar_object_.SetActive(visible);
			}

			IEnumerator ResetScrollPos( bool last_active, bool visible_vote ){
				// Waits one frame, then until the object is active and enabled, so grid layout and
				// scroll bounds are computed on a visible list.
				yield return 0;
				while( !isActiveAndEnabled ) yield return 0;

			//アクティブなりたて
				if(!last_active){
					arcana_grid_.Reposition ();
					scroll_view_.ResetPosition ();
					if(view_mascot_){
						// Mascot lists start with the slider at 1; arcana lists start at 0, or at
						// a random point in 0..1 when visible_vote is set.
						slider_.value = 1.0f;
					}else{
						if (visible_vote) {
							slider_.value = Mathf.Clamp01 (UnityEngine.Random.value);
						} else {
							slider_.value = 0f;
						}
					}
				}
				// Colliders are turned back on every time, whether or not the position was reset.
				SetActiveCollider(true);
			}

			/// <summary>
			/// Only arcana icons are refreshed; mascot icons are left as they are.
			/// </summary>
			void ArcanaCardReset(){
				for( int i = 0; i < arcana_icon_list_.Count; i++ ){
					arcana_icon_list_[i].ArcanaCardSet();
				}
			}

			/// <summary>
			/// アルカナリストの作成
			/// </summary>
			void CreateArcanaList( List<ArcanaData> vote_list, Texture vote_bg_tex ){
				// Copied only when empty, so a later call with another list keeps the first data
				// until DespownArcanaList clears it.
				if(arcana_data_list_.Count == 0){
					if(vote_list != null){
						arcana_data_list_ = new List<ArcanaData>( vote_list );
					}
				}

				// Falls back to components on arcana_, number_ and this object for references left
				// unassigned.
				if(arcana_grid_ == null){arcana_grid_ = arcana_.GetComponent<UIGrid>();}
				if(number_grid_ == null){number_grid_ = number_.GetComponent<UIGrid>();}
				if(scroll_view_ == null){scroll_view_ = transform.GetComponent<UIScrollView>();}
				if(arcana_list_panel_ == null){arcana_list_panel_ = transform.GetComponent<UIPanel>();}

				// Builds only when the icon list for the current kind is empty; switching kinds
				// without despawning builds the second kind as well and appends to the shared
				// transform and button lists.
				if ((!view_mascot_ && arcana_icon_list_.Count == 0) ||
				    (view_mascot_ && mascot_icon_list_.Count == 0) 
				   ){
					ArcanaList( vote_bg_tex );
				} 
			}
				
			void ArcanaList( Texture vote_bg_tex ){

				// Scale is reset before the icons are added and the grid is laid out.
				gameObject.transform.localScale = Vector3.one;


				if (view_mascot_) {
					CreateMascot (vote_bg_tex);
				} else {
					CreateArcana (vote_bg_tex);
				}

				arcana_grid_.Reposition ();
				scroll_view_.ResetPosition ();
			}

			void CreateArcana( Texture vote_bg_tex ){
				//カード
				for( int i = 0; i < arcana_data_list_.Count; i++ ){
					var obj = GameSystem.system_pool_manager.PoolObjectCreate ( card_icon_ );

					obj.parent = line_trans_;
					obj.localScale = Vector3.one;

					arcana_trans_list_.Add( obj );

					var icon = obj.GetComponent<ArcanaBook.ArcanaIcon>();
					// With no vote background, the third argument is true and no vote count is
					// set.
					icon.Initialize( arcana_data_list_[i], true, vote_bg_tex == null, false, null );

					if(vote_bg_tex != null){
						icon.SetVoteBackground( vote_bg_tex );
						icon.SetVoteNum( 0 );
					}
					arcana_icon_list_.Add( icon );

					// A null data entry still gets a card, but its button returns -1 instead of an
					// id.
					bool is_invalid = (arcana_data_list_[i] != null);
					var button = obj.GetComponent<ButtonTemplate>();
					if (is_invalid) {
						button.return_flag = arcana_data_list_[i].id;
					} else {
						button.return_flag = -1;
					}
					arcana_icon_button_list_.Add( button );
				}

				// Arcana layout uses 130 by 210 cells, shifts the scroll view to x -20 and shows
				// the vertical bar; the mascot layout uses 240-wide cells, x 0 and no bar.
				arcana_grid_.cellWidth = 130f;
				arcana_grid_.cellHeight = 210f;

				var local_pos = scroll_view_.transform.localPosition;
				local_pos.x = -20f;
				scroll_view_.transform.localPosition = local_pos;
				scroll_view_.verticalScrollBar.gameObject.SetActive (true);
			}
			void CreateMascot( Texture vote_bg_tex ){
				for(int i = 0; i < arcana_data_list_.Count; i++){
					// Each mascot card gets the arcana's name and id plus the name of its suit
					// from arcana_manager; a null entry gets no character, but it still takes a
					// slot and returns -1.
					var obj = GameSystem.system_pool_manager.PoolObjectCreate ( mascot_card_icon_.transform );

					obj.parent = line_trans_;
					obj.localScale = Vector3.one;

					arcana_trans_list_.Add( obj );


					var sp_c = obj.GetComponent<SpecialEventContestMascot>();
					sp_c.SetVoteNum( 0 );
					if (arcana_data_list_[i] != null) {
						string name = arcana_data_list_[i].name;
						int id = arcana_data_list_[i].id;
						string id_name = GameSystem.arcana_manager.GetSuitData(arcana_data_list_[i].suit).name;

						sp_c.LoadMascotCharacter( name, id , id_name);
					}

					mascot_icon_list_.Add( sp_c );

					bool is_invalid = (arcana_data_list_[i] != null);
					if (is_invalid) {
						sp_c.SetReturnValue(arcana_data_list_[i].id);
					} else {
						sp_c.SetReturnValue(-1);
					}
					arcana_icon_button_list_.Add( sp_c.button );
				}

				arcana_grid_.cellWidth = 240f;
				arcana_grid_.cellHeight = 210f;

				//垂直スクロールバーを使用しない、特に意味は無い
				var local_pos = scroll_view_.transform.localPosition;
				local_pos.x = 0;
				scroll_view_.transform.localPosition = local_pos;
				scroll_view_.verticalScrollBar.gameObject.SetActive (false);

			}

			/// <summary>
			/// Only drops references and clears lists; no objects are destroyed here.
			/// </summary>
			void OnDestroy(){
				scroll_bar_object_ = null;
				ui_panel_ = null;
				arcana_ui_panel_ = null;
				card_icon_ = null;
				arcana_ = null;
				number_ = null;
				scroll_view_ = null;
				arcana_list_panel_ = null;
				arcana_grid_ = null;
				number_grid_ = null;
				line_trans_ = null;
				slider_ = null;

				arcana_data_list_.Clear();
				arcana_trans_list_.Clear();
				arcana_num_list_.Clear();
				arcana_icon_list_.Clear();
				arcana_icon_button_list_.Clear();
			}
		}
	}
}

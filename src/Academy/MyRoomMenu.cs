/*
 * Drives a two-page horizontal menu: Initialize wires the page indicator, the arrows and the
 * present, profile and avatar buttons, and Update then runs two passes every frame. CameraRotate
 * derives the current page from this object's x position and, once the scroll view is at rest,
 * pushes a changed page to the indicator and to the profile button's layer. When drag_check_flag
 * is set, DragAvaterState turns the surrounding buttons and avatar zoom off while the view is
 * dragged or re-centering, and back on once it settles. center_finish_ is shared: drags and arrow
 * presses set it, and the centering callback clears it. TitleBackButton opens a back-to-title
 * popup whose flag is cleared by cancel, or by OnDestroy removing the black back.
 */
using UnityEngine;
using Academy;
using Academy.Common;
using Academy.UI;
using GameTextBank;

namespace Academy
{
	namespace MyRoom
	{
		public class MyRoomMenu : MonoBehaviour
		{
			/// <summary>
			/// The menu's pages: the profile page first, then the information page.
			/// </summary>
			public enum ScrollMode
			{
				PROFILE = 0,
				INFO = 1,
			}

			[SerializeField] Transform scroll_count_obj_ = null;
			[SerializeField] MyRoomButton myroom_button_script_ = null;
			[SerializeField] BoxCollider[] scroll_collider_ = null;
			[SerializeField] int page_count_ = 0;
			[SerializeField] MyRoomCoordination myroom_coordination_ = null;
			[SerializeField] ButtonTemplate[] scroll_button_ = null;
			[SerializeField] NoticeInfo notice_info_ = null;
			[SerializeField]	ButtonTemplate present_button_ = null;
			[SerializeField]	DecisionButton profile_button_ = null;
			[SerializeField]	DecisionButton information_button_ = null;
			[SerializeField]	DecisionButton title_back_button_ = null;
			[SerializeField]	UIScrollView scroll_view_ = null;
			[SerializeField]	UICenterOnChild center_ = null;

			/// <summary>
			/// Width of one page in local units; CameraRotate divides the x position by it to get
			/// the page index.
			/// </summary>
			float scroll_width_ = 400.0f;

			public MyRoomButton myroom_button_	{get{return myroom_button_script_;}}
			public MyRoomCoordination myroom_coordination	{get{return myroom_coordination_;}}
			public NoticeInfo notice_info	{get{return notice_info_;}}

			PageNumList page_count_obj_ = null;
			/// <summary>
			/// Starts at 0, so if the first settled frame computes page 1, that counts as a change
			/// and page 1's layer handling runs.
			/// </summary>
			int old_view_count_	= 0;
			int current_page_	= 0;

			MyRoomManager manager_ = null;
			
			/// <summary>
			/// True from a drag or arrow press until center_'s onFinished callback; while true, the
			/// buttons stay off and Escape is ignored.
			/// </summary>
			bool center_finish_	= false;
			bool drag_check_flag_	= false;
			/// <summary>
			/// Records whether the buttons are in their enabled state, so DragAvaterState switches
			/// them only on transitions and not every frame.
			/// </summary>
			bool drag_change_flag_	= false;
			/// <summary>
			/// Set while the back-to-title popup is open; it blocks a second popup and tells
			/// OnDestroy to remove the black back.
			/// </summary>
			bool title_back_pop_flag_	= false;
			/// <summary>
			/// True between press and release on an avatar button; it blocks the title popup.
			/// </summary>
			bool on_press_flag_	= false;

			public PageNumList page_num_list{get{return page_count_obj_;}}
			public bool	drag_check_flag{set{drag_check_flag_ = value;}}

			public int current_page{get{return current_page_;}}
			public DecisionButton information_button{get{return information_button_;}}
			public DecisionButton title_back_button{get{return title_back_button_;}}

			public void Initialize(MyRoomManager manager)
			{
				myroom_button_script_.Initialize(manager);
				myroom_coordination.Initialize(manager, this);

				manager_ = manager;
				// The indicator is a pooled instance placed under this object's parent, so it does
				// not inherit this object's scrolling movement; its local transform is reset after
				// reparenting.
				Transform work = GameSystem.scene_controller.PoolObjectCreate(scroll_count_obj_);
				work.parent = transform.parent;
				work.localPosition = Vector3.zero;
				work.localScale = Vector3.one;
				page_count_obj_ = work.GetComponent<PageNumList>();
				page_count_obj_.Initialize(page_count_);
				page_count_obj_.SetPageNum(1, false);
				// Starts on page 1, matching the indicator page set just above.
				current_page_ = 1;
				page_count_obj_.SetArrowDelegate(LeftArrowButton, RightArrowButton);
				page_count_obj_.IconSpriteSet(3);

				present_button_.SetDelegate(PresentButton);
				// onFinished clears center_finish_, which re-enables the buttons once a drag or
				// arrow slide settles.
				center_.onFinished = CenterFinish;

				profile_button_.SetDelegate(PushProfileButton);
				profile_button_.ui_sprite.MakePixelPerfect();

				for(int i = 0; i < scroll_button_.Length; i++) {
					scroll_button_[i].SetDelegate(AvaterZoomButton);
					scroll_button_[i].SetPressDelegate(AvaterOnPress);
					scroll_button_[i].SetReleaseDelegate(AvaterOnRelease);
				}

				UIPanel panel = GetComponent<UIPanel>();
				if(panel != null) {
					// The panel's clip rect spans the full game width and is 200 units high.
					panel.SetRect(0.0f, 0.0f, GameSystem.GetGameWidth(), 200.0f);
				}
			}

			public void ScrollObjectActiveSet(bool active)
			{
				for(int i = 0; i < scroll_button_.Length; i++) {
					scroll_button_[i].gameObject.SetActive(active);
				}
			}

			public void SetInformationButton(ButtonTemplate.DelegateFlag in_push)
			{
				information_button_.SetDelegate(in_push);
				information_button_.ui_sprite.MakePixelPerfect();
			}

			public void OpenBattleList()
			{
				if(GameSystem.scene_manager.before_scene_id == (int)SceneName.ArcanaBattle && AppGameData.temporary.arcana_battle_container != null) {
					// 処理がない
				}
			}

			public void ResetBattlePosition()
			{
				// Centers on the first collider, the same target RightArrowButton uses.
				center_.CenterOn(scroll_collider_[0].transform);
			}

			void PushProfileButton(int in_flag)
			{
				// Only page 0 (PROFILE) opens the profile scene, and MyRoom is passed in the relay
				// data.
				if(current_page_ != 0) {
					return;
				}

				Academy.SceneManager scene = GameSystem.scene_manager;
				ProfileRelayData relay = new ProfileRelayData(SceneName.MyRoom);
				scene.NextScene((int)SceneName.Profile, true, true, relay);
			}

			void AvaterOnPress()
			{
				on_press_flag_ = true;
			}

			void AvaterOnRelease()
			{
				on_press_flag_ = false;
			}

			void LeftArrowButton(int flag)
			{
				// Marks centering as in progress before the move, so DragAvaterState keeps the
				// buttons off until onFinished fires.
				center_finish_ = true;
				center_.CenterOn(scroll_collider_[1].transform);
			}

			void RightArrowButton(int flag)
			{
				center_finish_ = true;
				center_.CenterOn(scroll_collider_[0].transform);
			}

			public void TitleBackButton(int in_not_use)
			{
				// Acts only in the frame Escape goes down, and only when no title popup is open,
				// the view is not dragging and no centering is running.
				if(Input.GetKeyDown(KeyCode.Escape)) {
					if(title_back_pop_flag_ == false && scroll_view_.isDragging == false && center_finish_ == false) {
						bool is_active = true;
						// The first button checked decides: if its collider is enabled and no
						// avatar press is held, the popup opens and the loop breaks; otherwise
						// is_active stays false for the rest of the loop and nothing opens.
						for(int i = 0; i < scroll_button_.Length; i++) {
							if(scroll_button_[i].collider.enabled == false || on_press_flag_ == true) {
								is_active = false;
							}
							if(is_active == true) {
								title_back_pop_flag_ = true;
								GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 699, 0.7f, 0);
								GameSystem.popup_manager.SetPopup(0, new Vector2(600,300), true, true,	GameTextList.GetTable("MyRoom", "BACK_TITLE_TEXT").text, BackTitleButton, BackTitleCancelButton, null, false, 700 );
								break;
							}
						}
					}
				}
			}

			void Update()
			{
				CameraRotate();
				DragAvaterState();
			}

			void DragAvaterState()
			{
				// Does nothing until another class sets drag_check_flag.
				if(drag_check_flag_ == false) {
					return;
				}
				if(scroll_view_.isDragging == true) {
					center_finish_ = true;
				}
				// Idle means not dragging and not centering; for example, after an arrow press
				// center_finish_ stays true until CenterFinish runs, so the buttons stay off
				// through the whole slide.
				if(scroll_view_.isDragging == false && center_finish_ == false) {
					if(drag_change_flag_ == false) {
						myroom_button_.ButtonEnableActive(true);
						myroom_coordination_.ButtonEnableActive(true);
						notice_info_.ButtonEnableActive(true);
						// The profile button's layer is restored only on page 0; on other pages it
						// stays as PageNumDelegate left it.
						if(current_page_ == 0) {
							profile_button_.ResetLayer();
						}
						for(int i = 0; i < scroll_button_.Length; i++) {
							scroll_button_[i].SetDelegate(AvaterZoomButton);
						}
						drag_change_flag_ = true;
					}
				} else {
					if(drag_change_flag_ == true) {
						myroom_button_.ButtonEnableActive(false);
						myroom_coordination_.ButtonEnableActive(false);
						notice_info_.ButtonEnableActive(false);
						profile_button_.BackLayer();
						for(int i = 0; i < scroll_button_.Length; i++) {
							// Clearing the avatar delegates blocks zoom taps while the view moves;
							// the idle branch puts AvaterZoomButton back.
							scroll_button_[i].SetDelegate(null);
						}
						drag_change_flag_ = false;
					}
				}
			}

			void BackTitleButton(int flag)
			{
				GameSystem.scene_manager.NextScene((int)SceneName.Title, true, false, null);
			}

			void BackTitleCancelButton(int flag)
			{
				// Clearing the flag lets Escape open the popup again; the confirm path leaves it
				// set because the scene changes.
				title_back_pop_flag_ = false;
				GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
			}

			void OnDestroy()
			{
				present_button_.DelegateClear();

				// Removes the black back if the object is destroyed while the popup is still open.
				if(title_back_pop_flag_ == true) {
					GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
				}
			}

			void CenterFinish()
			{
				center_finish_ = false;
			}

			void CameraRotate()
			{
				// The cast truncates toward zero; with page_count_ 2, x 0 gives page 1, x 400
				// gives page 0, x 200 gives (int)0.5 = 0 and so page 1, and x -200 gives (int)-0.5
				// = 0 and so also page 1.
				current_page_ = page_count_ - 1 - (int)(transform.localPosition.x / scroll_width_);
				// current_page_ changes every frame, but the indicator and the profile layer
				// update only once dragging stops.
				if(scroll_view_.isDragging == false) {
					if(current_page_ != old_view_count_ && page_count_obj_ != null) {
						page_count_obj_.SetPageNum(current_page_, false);
						old_view_count_ = current_page_;
						PageNumDelegate(current_page_);
					}
				}
			}

			void PageNumDelegate(int in_current_page)
			{
				int flag = in_current_page;
				// Pages other than 0 and 1 match no case and leave the profile layer unchanged.
				switch((ScrollMode)flag) {
				case ScrollMode.PROFILE:
					profile_button_.ResetLayer();
					break;
				case ScrollMode.INFO:
					profile_button_.OutLayer();
					break;
				}
			}

			void AvaterZoomButton(int flag)
			{
				// Zooms whatever texture the manager's avatar view holds at the time of the tap.
				manager_.zoom_avater_.ZoomAvaterActive(manager_.avater_view_.avater_tex);
			}

			void PresentButton(int flag)
			{
				// Sets a flag in the shared temporary data before moving to the Other scene.
				AppGameData.temporary.is_present_button = true;
				GameSystem.scene_manager.NextScene((int)SceneName.Other, true, true, null);
			}
		}
	}
}

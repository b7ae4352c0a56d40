/*
 * Drives the character art of a special event: a left and a right character on the main panel and
 * the jackman_binder_ character on the battle panel, each moved between two points of a
 * MoveCurveAnimation. Initialize must run first, because it saves the default panel depths,
 * fetches the animation components and places the battle character off-screen. Setup then loads
 * the textures for a scene and positions the main characters. The animation start methods count
 * running animations for is_busy_animation, and the teacher and balloon properties switch on
 * whether the battle panel is enabled.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Academy.Common;

namespace Academy.SpecialEvent
{
	public class SpecialEventTeachers : MonoBehaviour 
	{
		//--------------------------------------------------------------------------------
		// UITexture /UI/panel/SpecialEvent/EventCharaTexture(mask)/TextureLeft
		// UITexture /UI/panel/SpecialEvent/EventCharaTexture(mask)/TextureRight
		[SerializeField]	private UIPanel			main_panel_;
		[SerializeField]	private	UIPanel			battle_panel_;
		[SerializeField]	private SetBinderTexture	left_chara_binder_;
		[SerializeField]	private SetBinderTexture	right_chara_binder_;
		[SerializeField]	private SetBinderTexture	jackman_binder_;
		private	MoveCurveAnimation	left_chara_animation_;
		private	MoveCurveAnimation	right_chara_animation_;
		private	MoveCurveAnimation	jackman_animation_;
		/// <summary>
		/// Count of started animations whose completion callback has not run yet; each start adds
		/// one and its callback subtracts one.
		/// </summary>
		private	int					busy_animation_counter_;

		//--------------------------------------------------------------------------------
		private	SpecialEventSettingData		settings_;

		//--------------------------------------------------------------------------------
		private	int	default_main_panel_depth_;
		/// <summary>
		/// Saved in Initialize; the priority methods only hand these two saved values to the panels
		/// and never compute new ones.
		/// </summary>
		private	int	default_battle_panel_depth_;
		
		//--------------------------------------------------------------------------------
		public UITexture current_left_teacher {
			get {
				// While the battle panel is enabled there is no left teacher, so callers get null.
				if (battle_panel_enabled) return null;
				return left_chara_binder_.ui_tex;
			}
		}
		
		public UITexture current_right_teacher {
			get {
				if (battle_panel_enabled) return jackman_binder_.ui_tex;
				return right_chara_binder_.ui_tex;
			}
		}
		
		public string left_balloon_sprite_name {
			get {
				if (battle_panel_enabled) {
					if (settings_.leftCharaBattle != null)
						return EventsReplaceList.GetFileName(settings_.leftCharaBattle.balloonTag);
					// Without a battle setting for the left character this returns the literal
					// string "null", not a null reference.
					return "null";
				}
				// These reads dereference settings_, which is only assigned in Setup, so Setup
				// must have run first.
				return EventsReplaceList.GetFileName(settings_.leftChara.balloonTag);
			}
		}
		
		public string right_balloon_sprite_name {
			get {
				if (battle_panel_enabled) {
					if (settings_.rightCharaBattle != null)
						return EventsReplaceList.GetFileName(settings_.rightCharaBattle.balloonTag);
					// With no battle setting for the right character, the balloon falls back to
					// the BalloonJackman tag.
					return EventsReplaceList.GetFileName("BalloonJackman");
				}
				return EventsReplaceList.GetFileName(settings_.rightChara.balloonTag);
			}
		}
		
		public int main_panel_depth {
			get { return main_panel_.depth; }
		}
		
		public bool is_busy_animation {
			// True while at least one animation started by StartAnimationMain or
			// StartAnimationBattle has not reported completion.
			get { return busy_animation_counter_ > 0; }
		}
		
		public bool battle_panel_enabled {
			get { return battle_panel_.enabled; }
			set { battle_panel_.enabled = value; }
		}

		//--------------------------------------------------------------------------------
		public void Initialize()
		{
			// デフォルトのパネル深度を保存しておく。
			default_main_panel_depth_	= main_panel_.depth;
			default_battle_panel_depth_	= battle_panel_.depth;

			// キャラのアニメーションを取得する。
			left_chara_animation_		= left_chara_binder_.GetComponent<MoveCurveAnimation>();
			right_chara_animation_		= right_chara_binder_.GetComponent<MoveCurveAnimation>();
			jackman_animation_			= jackman_binder_.GetComponent<MoveCurveAnimation>();

			// アニメーションのビジーカウンタを初期化。
			busy_animation_counter_		= 0;

			// ストーリー上で使用されるキャラの位置を設定しておく。
			float ori_x, screen_out_x;
			ori_x			= jackman_binder_.transform.localPosition.x;
			// The off-screen x is half the game width plus half the texture width; for example, a
			// width of 1280 and a 400-pixel texture give 640 + 200 = 840.
			screen_out_x	= GameSystem.GetGameWidth() / 2f + jackman_binder_.ui_tex.width / 2f;

			// 初期設定用に座標、移動しておく。
			jackman_binder_.transform.parent		= battle_panel_.cachedTransform;
			jackman_binder_.transform.localPosition	= new Vector3( screen_out_x, jackman_binder_.transform.localPosition.y, 0f);
			// Point 0 holds the off-screen x and point 1 the x read before the move, with y at 0
			// in both.
			jackman_animation_.SetPoint( 0, new Vector3( screen_out_x, 0f, 0f));
			jackman_animation_.SetPoint( 1, new Vector3(	   ori_x, 0f, 0f));
		}

		public void Release()
		{
			// 解放処理をしておく。
			main_panel_				= null;
			// Nothing is destroyed here; only references are dropped, so any later call that
			// reaches a panel, binder or settings_ would dereference null.
			battle_panel_			= null;
			left_chara_binder_		= null;
			right_chara_binder_		= null;
			jackman_binder_			= null;
			left_chara_animation_	= null;
			right_chara_animation_	= null;
			jackman_animation_		= null;
			settings_				= null;
		}

		//--------------------------------------------------------------------------------
		public IEnumerator Setup(SettingCharaData in_left, SettingCharaData in_right)
		{
			// The current scene controller must be a SpecialEventController, or this cast throws
			// InvalidCastException.
			settings_			= ((SpecialEventController)GameSystem.scene_controller).settings;
			// Starts at 0 so that, when only the right character is used, Mathf.Max below yields
			// the right character's own value.
			float screen_out_x	= 0;

			// 左側のキャラを使用するかどうか。
			if (in_left != null) {
				// 使用する。
				left_chara_binder_.gameObject.SetActive(true);
				// The coroutine waits for the load, and the callback's MakePixelPerfect sizes the
				// UITexture to the loaded image before its width is read.
				yield return StartCoroutine(left_chara_binder_.LoadTexture( in_left.bodyFile, (SetBinderTexture p) => { p.Apply(); p.ui_tex.MakePixelPerfect(); }));
				screen_out_x = GameSystem.GetGameWidth() / 2f + left_chara_binder_.ui_tex.width / 2f;
				// Two specific teacher files are drawn at 80 percent in x and y.
				if ( in_left.bodyFile == TextureList.GetFileName("TEACHER_CAITLYN") ) left_chara_binder_.transform.localScale = new Vector3(0.8f, 0.8f, 1f);
				if ( in_left.bodyFile == TextureList.GetFileName("TEACHER_JEAN") ) left_chara_binder_.transform.localScale = new Vector3(0.8f, 0.8f, 1.0f);
			}
			else {
				// 使用しない。
				left_chara_binder_.gameObject.SetActive(false);
			}

			
			// 右キャラを使用するかどうか。
			if (in_right != null) {
				// 使用する。
				right_chara_binder_.gameObject.SetActive(true);
				yield return StartCoroutine(right_chara_binder_.LoadTexture( in_right.bodyFile, (SetBinderTexture p) => { p.Apply(); p.ui_tex.MakePixelPerfect(); }));
				float r_screen_out_x = GameSystem.GetGameWidth() / 2f + right_chara_binder_.ui_tex.width / 2f;
				// Both characters share the larger distance; for example, width 1280 with a 500
				// left and a 300 right texture gives 890 and 790, so the left starts at -890 and
				// the right at +890.
				screen_out_x = Mathf.Max( r_screen_out_x, screen_out_x);
				if ( in_right.bodyFile == TextureList.GetFileName("TEACHER_CAITLYN") ) right_chara_binder_.transform.localScale = new Vector3(0.8f, 0.8f, 1f);
				if ( in_right.bodyFile == TextureList.GetFileName("TEACHER_JEAN") ) right_chara_binder_.transform.localScale = new Vector3(0.8f, 0.8f, 1.0f);
			}
			else {
				// 使用しない。
				right_chara_binder_.gameObject.SetActive(false);
			}

			// 設定項目を適応させておく。
			if (in_left != null) {
				// Placement waits until both textures are loaded, because it needs the shared
				// screen_out_x.
				left_chara_binder_.transform.parent			= main_panel_.cachedTransform;
				left_chara_binder_.transform.localPosition	= new Vector3( -screen_out_x, in_left.position_y, 0f);
				left_chara_animation_.SetPoint( 0, new Vector3( -screen_out_x, 0f, 0f));
				left_chara_animation_.SetPoint( 1, new Vector3( (float)in_left.position_x,  0f, 0f));
			}

			if (in_right != null) {
				right_chara_binder_.transform.parent		= main_panel_.cachedTransform;
				right_chara_binder_.transform.localPosition	= new Vector3( screen_out_x, in_right.position_y, 0f);
				right_chara_animation_.SetPoint( 0, new Vector3( screen_out_x, 0f, 0f));
				right_chara_animation_.SetPoint( 1, new Vector3( (float)in_right.position_x,  0f, 0f));
			}

			// メインのパネルを表示する。
			battle_panel_enabled	= false;
			SetMainPanelPriority(false);
			SetBattlePanelPriority(true);

			yield return 0;
		}

		//--------------------------------------------------------
		public void StartAnimationMain( int index, System.Action in_end = null)
		{
			// A character animates only if its object is active and its animation component is not
			// already enabled; otherwise the counter is left alone.
			if (left_chara_binder_.gameObject.activeSelf  &&  !left_chara_animation_.enabled) {
				++busy_animation_counter_;
				left_chara_animation_.StartAnimation( index, () => { --busy_animation_counter_; } );
			}
			
			if (right_chara_binder_.gameObject.activeSelf  &&  !right_chara_animation_.enabled) {
				++busy_animation_counter_;
				// in_end is attached only to the right character's callback, so it does not run
				// when the right character is inactive or already animating, even if the left one
				// starts.
				right_chara_animation_.StartAnimation( index, () => { --busy_animation_counter_; if (in_end != null) in_end(); } );
			}
		}

		public void StartAnimationBattle( int index, System.Action in_end = null)
		{
			if (jackman_binder_.gameObject.activeSelf  &&  !jackman_animation_.enabled) {
				++busy_animation_counter_;
				jackman_animation_.StartAnimation( index, () => { --busy_animation_counter_; if (in_end != null) in_end(); } );
			}
		}

		//--------------------------------------------------------
		public void SetMainPanelPriority(bool high = false)
		{
			// With high, the main panel takes the battle panel's saved default depth; without it,
			// the main panel gets its own default back.
			main_panel_.depth = (high)? default_battle_panel_depth_ : default_main_panel_depth_;
		}
		public void SetMainPanelPriority(int depth)
		{
			// Sets any depth directly; the saved defaults are not updated.
			main_panel_.depth = depth;
		}

		public void SetBattlePanelPriority(bool high = true)
		{
			// Mirror of the main version: high restores the battle panel's own default, and low
			// drops it to the main panel's default.
			battle_panel_.depth = (high)? default_battle_panel_depth_ : default_main_panel_depth_;
		}
	}
}	// Academy.SpecialEvent

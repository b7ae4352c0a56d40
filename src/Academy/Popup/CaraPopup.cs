/*
 * Shows a character balloon that holds a web page. SetData stores the request, shrinks the balloon
 * to scale zero and loads the character texture for the tag. The chain then runs slide-in,
 * scale-up and DataSetting, which places the web view inside the balloon and loads the URL. Click
 * comes from the close collider or from the web view's own close callback, and it runs the chain
 * in reverse: scale-down, web view teardown, slide-out, then the stored delegate and despawn.
 * Close despawns at once, with no animation and no delegate.
 */
using UnityEngine;
using System.Collections;
using Academy;
using Academy.Common;
using System.Collections.Generic;

namespace Academy.Popup
{

	//------------------------------------------
	// キャラクター吹き出しHTML自動処理のクラス
	//------------------------------------------
	public class CaraPopup : Academy.UI.ButtonTemplate
	{
		[System.Serializable]
		public class DataParam
		{
			public string url;              // URLパス
			public DelegateFlag method;    // ブリッジAPIのデリゲート
			public int panel_depth;        // パネルの深度
			public Camera scene_camera;    // シーンのカメラの参照
			public string tag;              // WebViewの吹き孔しデータタグ名
		}
		
		[SerializeField]	private UIPanel					popup_panel_;             //このクラスがアタッチしているpopup_panel_の参照
		[SerializeField]	private BoxCollider             button_collider_;           //　閉じるボタンの参照
		[SerializeField]	private SetBinderTexture		binder_chara_;              //　キャラのバインダーの参照
		[SerializeField]	private List<Transform> 		web_view_point_ = new List<Transform>();            //　web-viewに設定する座標ポイントの参照
		
		private DataParam                        data_param_ = new DataParam();

		
		[SerializeField] private WebViewController web_view_controller_;
		[SerializeField] private MoveCurveAnimation move_anima_;
		[SerializeField] private ScaleCurveAnimation scale_anima_;

		[SerializeField] private AndroidBackKey android_back_key_;

		private bool auto_fade_;
		
		//---------------------------------------------
		// ボタンがタップされた時のオーバーライド関数
		//---------------------------------------------
		public override void Click()
		{
			// Turning off the collider keeps further taps from reaching Click while the close
			// animations play.
			button_collider_.enabled = false;
			scale_anima_.PlayScaleAimation( 1, EndCloseBallonAnimation, 0.0f);
			android_back_key_.SetSendMessageObject(null);
		}
		
		//-----------------------------------------
		//　Web-View表示のデータ構造初期化
		//-----------------------------------------
		public void SetData(string url , DelegateFlag method, int panel_depth, Camera scene_camera, bool auto_fade, string tag = "TEACHER_JEAN")
		{
			android_back_key_.SetSendMessageObject(null);
			// The close collider stays off until DataSetting turns it back on, after the open
			// animations.
			button_collider_.enabled = false;
			data_param_.url = url;
			data_param_.method = method;
			data_param_.panel_depth = panel_depth;
			data_param_.scene_camera = scene_camera;
			data_param_.tag = tag;
			
			popup_panel_.depth = panel_depth;
			
			// 初期座標、初期スケールの設定
			scale_anima_.transform.localScale =  Vector3.zero;
			// Start pose is scale zero at offset (910, -295), and move animation 0 plays from
			// here.
			move_anima_.transform.localPosition = new Vector3(910f, -295f, 0f);

			this.auto_fade_ = auto_fade;
			StartCoroutine(WaitLoadTexture());
		}
		
		IEnumerator WaitLoadTexture()
		{
			// TextureList picks the texture file from the tag, and Apply runs on the result before
			// the slide-in begins.
			yield return StartCoroutine(binder_chara_.LoadTexture(TextureList.GetFileName(data_param_.tag),  (p) => p.Apply()));
			// アニメーションスタート
			move_anima_.StartAnimation(0, BallonAnimation);
		}
		
		void BallonAnimation()
		{
			scale_anima_.PlayScaleAimation(0, EndBallonAnimation, 0.0f);
		}

		private void EndBallonAnimation(){
			DataSetting(data_param_.url, data_param_.method, data_param_.panel_depth, data_param_.scene_camera, data_param_.tag);
		}

		private void EndCloseBallonAnimation(){
			DeleteWebview();
			move_anima_.StartAnimation(1, EndCloseMoveAnimation );
		}
		
		private void EndCloseMoveAnimation(){
			CallDelegate();
			GameSystem.popup_manager.Despawn(this.transform, PopupManager.PopupID.Jan);
		}

		private void DataSetting(string url , DelegateFlag method, int panel_depth, Camera scene_camera, string tag = "TEACHER_JEAN")
		{
			SetDelegate(method);
			popup_panel_.depth = panel_depth;
			button_collider_.enabled = true;
			
			// web_view_point_ needs at least two entries. Index 0 marks the top-left corner of the
			// page area and index 1 the bottom-right, both converted to screen pixels.
			Vector3 view_top = scene_camera.WorldToScreenPoint(web_view_point_[0].position);
			Vector3 view_bottom = scene_camera.WorldToScreenPoint(web_view_point_[1].position);
			
			web_view_controller_ = GameSystem.CreateWebView();
			web_view_controller_.transform.parent = scale_anima_.transform;

			// With a null url the web view is still created and parented, but it is never
			// initialized or shown.
			if (null != url)
			{
				web_view_controller_.Init(false, Click, true, true);
				web_view_controller_.SetBackgroundColor(Color.clear);
				web_view_controller_.auto_fade = auto_fade_;
				// Screen y grows upward, so the top margin is Screen.height minus the top point's
				// y. Example on 1920x1080 with the top point at (200, 900) and the bottom point at
				// (1700, 100): the arguments are 200, 180, 220, 100.
				web_view_controller_.SetMargins((int)view_top.x, Screen.height - (int)view_top.y, Screen.width - (int)view_bottom.x, (int)view_bottom.y);
				web_view_controller_.LoadURL(url);
				web_view_controller_.Draw(true);
			}
		}
		
		private void DeleteWebview(){
			if (null != web_view_controller_)
			{
				web_view_controller_.Draw(false);
				web_view_controller_.CleanCache();
				web_view_controller_.RemoveAllCookies();
				web_view_controller_.Stop();
				
				GameSystem.DeleteWebView();
				
			}
			// The field is cleared even when already null, so a repeated call skips the teardown.
			web_view_controller_ = null;
		}

		/// <summary>
		/// 終了ボタンの処理
		/// </summary>
		public void Close(){
			GameSystem.popup_manager.Despawn(this.transform, PopupManager.PopupID.Jan);
			button_collider_.enabled = false;
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			
			popup_panel_ = null;
			button_collider_ = null;

		}
	}
	
}

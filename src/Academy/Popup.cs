/*
 * General pooled dialog with OK and cancel buttons and text that scrolls when it is too long.
 * SetData puts the buttons in use into the grid and parks unused ones under the popup root. It
 * also picks the OK sprite, sets depths, color and text, then calls Optimization to size the
 * window, text panel, scrollbar and button row from window_size. Each button delegate clears the
 * error flag before running the caller's method. A PopupButton click then calls Close, which hides
 * the parts and despawns through PopupManager as Default. While the error flag is set, Update
 * resets both buttons' layers every frame.
 */
using UnityEngine;

namespace Academy
{
	namespace Popup
	{
		public class Popup : MonoBehaviour
		{
			[SerializeField]
			private UISprite					sprite_;

            [SerializeField]
            private PopupButton                 ok_button_;
            [SerializeField]
            private PopupButton                 cancel_button_;
			[SerializeField]
			private UISprite					ok_button_sprite_;
			
			[SerializeField]
			private UIGrid						grid_;
			[SerializeField]
			private UILabel						text_;
			[SerializeField]
			private UIPanel						text_panel_;
			[SerializeField]
			private Transform					slider_;
			[SerializeField]
			private UISprite					slider_scroll_;
			[SerializeField]
			private UIPanel						pop_panel_;
			[SerializeField]
			private AndroidBackKey				android_back_key_;
			
			private GameObject	prefab_ = null;

			private bool is_error_popup_ = false;

            public void SetData(Vector2 window_size, bool use_ok, bool use_cancel ,
			                    string text = null, Academy.UI.ButtonTemplate.DelegateFlag ok_method = null,
			                    Academy.UI.ButtonTemplate.DelegateFlag cancel_method = null, Object prefab_obj = null, bool ok_button_text = false,
				                int panel_depth = 100, Color font_color = default(Color), Vector3 in_window_position = default(Vector3), bool in_is_error_popup = false)
            {
				is_error_popup_ = in_is_error_popup;
				// The back key goes to cancel when cancel is shown, otherwise to OK.
				if( !use_cancel ){
					android_back_key_.SetSendMessageObject(ok_button_.gameObject, "OnClick");
					// Moving an unused button out of the grid keeps it out of the grid's
					// Reposition in Optimization.
					cancel_button_.transform.parent = this.transform;
				} else {
					android_back_key_.SetSendMessageObject(cancel_button_.gameObject, "OnClick");
					cancel_button_.transform.parent = grid_.transform;
					// Sets y to 0 and keeps x and z as they were.
					cancel_button_.transform.localPosition = new Vector3(cancel_button_.transform.localPosition.x, 0, cancel_button_.transform.localPosition.z);
				}
				if( !use_ok ){
					ok_button_.transform.parent = this.transform;
				} else {
					ok_button_.transform.parent = grid_.transform;
					ok_button_.transform.localPosition = new Vector3(ok_button_.transform.localPosition.x, 0, ok_button_.transform.localPosition.z);
				}
				// MakePixelPerfect resizes the sprite to the chosen image's native size.
				if (ok_button_text) {
					ok_button_sprite_.spriteName = "button_ok";
					ok_button_sprite_.MakePixelPerfect();
				} else {
					ok_button_sprite_.spriteName = "yes";
					ok_button_sprite_.MakePixelPerfect();
				}
				// An omitted font_color is default(Color), which equals Color.clear, so the text
				// becomes black.
				if (font_color == Color.clear) {
					font_color = Color.black;
				}
				sprite_.transform.localPosition = in_window_position;
				pop_panel_.depth = panel_depth;
				// The text panel is one depth above the window panel so the text draws over it.
				text_panel_.depth = panel_depth + 1;
				text_.color = font_color;
				text_.text = text;
				
				// Must run after the text is set, because the layout counts the text's lines.
				Optimization(window_size);

				// Clearing is_error_popup_ first stops Update's per-frame layer reset once a
				// button is pressed, even when ok_method is null.
				Academy.UI.ButtonTemplate.DelegateFlag ok_btn = (n) => {
					is_error_popup_ = false;
					if (ok_method != null){
						ok_method(n);
					}
				};
				ok_button_.gameObject.SetActive(use_ok);
				ok_button_.SetDelegate(ok_btn);
				ok_button_.return_flag = 1;

				Academy.UI.ButtonTemplate.DelegateFlag cancel_btn = (n) => {
					is_error_popup_ = false;
					if (cancel_method != null){
						cancel_method(n);
					}
				};
				cancel_button_.gameObject.SetActive(use_cancel);
				cancel_button_.SetDelegate(cancel_btn);
				cancel_button_.return_flag = 0;

				sprite_.gameObject.SetActive(true);

				cancel_button_.ui_sprite.MakePixelPerfect();
			    ok_button_.ui_sprite.MakePixelPerfect();
            }
			
			void Optimization(Vector2 window_size)
			{
				UISlider slider = slider_.GetComponent<UISlider>();
				UIScrollView scroll = text_panel_.GetComponent<UIScrollView>();
				
				//大きさを設定
				sprite_.width = (int)window_size.x;
				sprite_.height = (int)window_size.y;
				text_.width = (int)window_size.x - 40;
				// Text height is fontSize times the line count. For example, 24 × 3 lines = 72.
				text_.height = text_.fontSize * LineCount(text_.text);
				// 何気に毎回ずれるので、それは修正したよ
				text_.transform.localPosition = Vector3.zero;
				float panel_height;
				// The text fits if it is shorter than the window minus 150. For a 600×400 window
				// the limit is 250, so 72 fits and the panel becomes 92 with no scrollbar.
				if (text_.height < window_size.y - 150)
				{
					panel_height = text_.height + 20;
					
					//スクロールバーを非表示にする。（イラスト用）
					slider_.gameObject.SetActive(false);
					slider.enabled = false;
					scroll.enabled = false;
				}
				else
				{
					// Longer text is clipped to window height minus 150, and the slider and scroll
					// view are turned on.
					panel_height = (int)window_size.y - 150;
					
					//スクロールバーを表示する。
					slider_.gameObject.SetActive(true);
					slider.enabled = true;
					scroll.enabled = true;
				}
				text_panel_.SetRect(0, 0, text_.width, panel_height);
				// Resets the clip origin and offset so new text starts unscrolled.
				text_panel_.baseClipRegion = new Vector4(0, 0, text_panel_.baseClipRegion.z, text_panel_.baseClipRegion.w); 
				text_panel_.clipOffset = Vector2.zero;
				text_panel_.transform.localPosition = new Vector3(0, 50, 0);
				slider_scroll_.height = (int)window_size.y - 150;
				// Puts the scrollbar 20 in from the right edge at the panel's height. For a width
				// of 600 that is x = 280, y = 50.
				slider_.localPosition = new Vector3((int)window_size.x / 2 - 20, text_panel_.transform.localPosition.y, 0);
				slider.value = 0;
				
				// The button row sits 60 above the bottom edge. For 600×400 the row is at y = -140
				// and cellWidth is -280.
				grid_.transform.localPosition = new Vector3(0, -window_size.y / 2 + 60, 0);
				grid_.cellWidth = -(window_size.x / 2 - 20);
				grid_.Reposition();
				grid_.enabled = true;
				
				if (prefab_ != null)	prefab_.transform.localPosition = new Vector3(0, 50, 0);
			}
			
			/// <summary>
			/// Uses the same one-above offset for depth and sortingOrder, so the text stays above
			/// the window.
			/// </summary>
			public void	SetDepth( int depth, int sort_order ){
				pop_panel_.depth = depth;
				text_panel_.depth = depth + 1;

				pop_panel_.sortingOrder = sort_order;
				text_panel_.sortingOrder = sort_order + 1;
			}
			
			public void Close()
			{
                ok_button_.gameObject.SetActive(false);
                cancel_button_.gameObject.SetActive(false);
                sprite_.gameObject.SetActive(false);
                ok_button_.SetDelegate(null);
                cancel_button_.SetDelegate(null);
                GameSystem.popup_manager.Despawn(transform, PopupManager.PopupID.Default);
			}

			/// <summary>
			/// Counts lines by removing the text from its last "\n" onward until none remains past
			/// index 0. For example, "a\nb\nc" gives 3. A newline at index 0 is not counted.
			/// </summary>
			int LineCount(string  str)
			{
				int count = 1;

				while (str.LastIndexOf("\n") > 0)
				{
					int pos = 0;
					pos = str.LastIndexOf("\n");
					str = str.Remove(pos);
					count++;
				}

				return count;
			}

			/// <summary>
			/// Update
			/// </summary>
			void Update() {
				if (is_error_popup_) {
					ok_button_.ResetLayer();
					cancel_button_.ResetLayer();
				}
			}

			void OnDestory() {
				sprite_ = null;
				ok_button_ = null;
				cancel_button_ = null;
				ok_button_sprite_ = null;
				grid_ = null;
				text_ = null;
				text_panel_ = null;
				slider_ = null;
				slider_scroll_ = null;
				pop_panel_ = null;
				prefab_ = null;
			}
        }
    }
}

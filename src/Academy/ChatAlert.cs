/*
 * An alert dialog pairs a character speech window with text-bank strings, a link to a usage-rules
 * page, and OK and cancel buttons. Awake runs Init, which creates the CharaWindow from its prefab
 * (inactive, under this object), layers it above the parent panel, sizes it, and places it 640
 * units to the right. OnEnable activates the window, wires the link button and the Android back
 * key, starts the texture loads, and slides the window in from x=640 to the origin. The owner
 * supplies the OK and cancel actions through SetButtonDelegate. OnDisable clears those delegates,
 * so they must be set again before the dialog is reopened.
 */
using UnityEngine;
using Academy.Common;

namespace Academy
{
	public class ChatAlert : MonoBehaviour
	{
		// テキストバンクシーン名.
		private const string	TextBankSceneName_ = "Chat";
		
		/// <summary>
		/// 吹き出しウィンドウ.
		/// </summary>
		[SerializeField]
		private	CharaWindow			chara_window_prefab_ = null;

		/// <summary>
		/// アラートメッセージ.
		/// </summary>
		[SerializeField]
		private	UILabel				alert_text_label_ = null;

		/// <summary>
		/// リンクテキスト.
		/// </summary>
		[SerializeField]
		private	UILabel				link_label_ = null;
		
		/// <summary>
		/// リンクボタン.
		/// </summary>
		[SerializeField]
		private	Academy.UI.ButtonTemplate	link_button_ = null;
		
		/// <summary>
		/// OKボタン.
		/// </summary>
		[SerializeField]
		private	Academy.UI.ButtonTemplate	ok_button_ = null;
		
		/// <summary>
		/// キャンセルボタン.
		/// </summary>
		[SerializeField]
		private	Academy.UI.ButtonTemplate	cancel_button_ = null;

		/// <summary>
		/// Androidのバックキーの処理
		/// </summary>
		[SerializeField]
		private AndroidBackKey				back_key_ = null;
		
		// 実体.
		private CharaWindow		chara_window_			= null;
		private UIPanel			panel_					= null;
		private WebViewController webview;

		public void SetButtonDelegate(System.Action ok_button, System.Action cancel_button)
		{
			ok_button_.SetDelegate( p =>
				{
					// The user flag is set before the caller's OK action runs.
					GameSystem.user.is_board_degree = true;
					ok_button();
				}
			);
			cancel_button_.SetDelegate( p =>
			    {
					cancel_button();
				}
			);
		}

		/// <summary>
		/// 初期化.
		/// </summary>
		public void Init()
		{
			panel_ = GetComponentInParent<UIPanel>();
			
			chara_window_ = this.CreateObject( chara_window_prefab_ );
			chara_window_.SetSortOrder( 1000 );
			// One depth above the parent panel, so the bubble draws over the dialog. The
			// sortingOrder of 1000 also feeds the fade order in OpenWebview.
			chara_window_.panel.depth = panel_.depth + 1;		

			chara_window_.default_window_size = new Vector2( 385f, 140f );
			
			// This matches curve point 0 set in OnEnable, so the window starts offscreen to the
			// right.
			chara_window_.transform.localPosition = new Vector3( 640f, 0f, 0f );

			// An empty message hides the window sprite through SetMsg; the next call makes that
			// explicit.
			chara_window_.SetMsg( string.Empty );
			chara_window_.SetWindow( false );
			
			{
				var tmp = string.Empty;
				// GetText writes into tmp through ref; the label receives whatever tmp holds
				// afterwards, starting from empty.
				GameTextBank.GameTextList.GetText(TextBankSceneName_, "CHAT_ALERT_TEXT", ref tmp);
				alert_text_label_.text = tmp;
			}

			{
				var tmp = string.Empty;
				GameTextBank.GameTextList.GetText(TextBankSceneName_, "CHAT_ALERT_LINK_TEXT", ref tmp);
				link_label_.text = tmp;
			}
		}
		
		/// <summary>
		/// 閉じる.
		/// </summary>
		/// <param name="in_finish">Out終了時に呼ばれる.</param>
		public void Close(System.Action in_finish)
		{
			// Only animates the window out; this object stays enabled, and in_finish runs when the
			// curve reaches point 0.
			chara_window_.Out(in_finish);
		}

		#region MonoBehaviour function...

		/// <summary>
		/// 初期化.
		/// </summary>
		void Awake()
		{
			// Init runs in Awake, which comes before OnEnable, so chara_window_ exists before
			// OnEnable first uses it.
			Init();
		}

		/// <summary>
		/// 開いた時.
		/// </summary>
		void OnEnable()
		{
			link_button_.SetDelegate( p =>
				{
					OpenWebview();
				}
			);
			link_button_.ResetLayer();

			chara_window_.gameObject.SetActive( true );
			
			// The back key sends OnClick to the cancel button's object, so it behaves like
			// pressing cancel.
			back_key_.SetSendMessageObject(cancel_button_.gameObject, "OnClick");
			// The loads run as separate coroutines; In below starts without waiting for the
			// textures.
			StartCoroutine(chara_window_.SetCharaTex( "classroom_visconti.png" ));
			StartCoroutine(chara_window_.SetCharaNameplateTex("classroom_visconti_name.png"));
			
			// Point 0 is 640 to the right and point 1 is the origin; In moves to point 1 and Out
			// moves to point 0.
			chara_window_.move_animation.SetPoint( 0, Vector3.right * 640f );
			chara_window_.move_animation.SetPoint( 1, Vector3.zero);
			
			chara_window_.In( () =>
				{
				}
			);
		}
		
		/// <summary>
		/// 閉じた時.
		/// </summary>
		void OnDisable()
		{ 
			// Detaching the target stops the back key from clicking cancel while the dialog is
			// closed.
			back_key_.SetSendMessageObject(null, "OnClick");
 			
 			if(ok_button_ != null)
			{
				ok_button_.DelegateClear();
			}
			
			if(cancel_button_ != null)
			{
				cancel_button_.DelegateClear();
			}
		}

		
		/// <summary>
		/// WEBviewを開く.
		/// </summary>
		void OpenWebview()
		{
			var url = URLList.GetUrl("ChatUseRule");
 			var result = url.GetURL(string.Empty);
    		// The URL's view type picks an in-app web view; any other type opens the address in
    		// the external browser.
    		if(url.GetViewType() == URL.ViewType.Webview)
    		{
 				webview = GameSystem.CreateWebView();
				webview.Init(true, null, true, false);
				webview.LoadURL(result);
				webview.Draw(true);
				webview.close_call_back = () =>
					{
						// On close, a black backdrop is drawn one order below the window, clamped
						// to 0..1000; with sortingOrder 1000 that gives 999.
						GameSystem.fade_controller.BackOn(Academy.UI.FadeController.BackType.kBlack, 0, 0, 0.7f,Mathf.Clamp(chara_window_.panel.sortingOrder - 1, 0, 1000));
						GameSystem.DeleteWebView();
						webview.close_call_back = null;
					};
			}		
			else
			{
				Application.OpenURL(result);
			}
		}

		#endregion
		
		/// <summary>
		///  ゲームオブジェクトを複製するコードを省略.
		/// </summary>
		/// <param name="in_prefab">ゲームオブジェクト(必ずPrefabを使う).</param>
		/// <typeparam name="T">The 1st type parameter.</typeparam>
		private T CreateObject<T>( T in_prefab ) where T : Behaviour
		{
			// The clone is deactivated, parented to this object, and given scale 1; OnEnable
			// activates it later.
			var obj = Object.Instantiate( in_prefab ) as T;
			obj.gameObject.SetActive( false ); 
			obj.transform.parent = this.transform;
			obj.transform.localScale = Vector3.one;
			return obj;
		}
	}
}

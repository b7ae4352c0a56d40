/*
 * Runs the chat popup, a web view that posts the user's identity and class details to the chat
 * page. SetData reads the chat URL and parks the panel off-screen. It then either goes straight on
 * or first shows chat_alert_ for the user to accept, and both paths call the daily-print clear API
 * before the slide-in. The slide-in ends in DataSetting, which wires the buttons, builds the web
 * view and sends the first Request. The update button resends that request after a five-second
 * cooldown. ClosePopup tears down the web view and slides the panel out, and the end of the
 * slide-out reports to on_end and despawns the popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using Academy.Common;
using Academy.UI;

namespace Academy.Popup
{
	public class ChatPopup : MonoBehaviour
	{
		private const string ViewType = "";

		[System.Serializable]
		public class PopupParam
		{
			public string url;              // URLパス
			public Academy.UI.ButtonTemplate.DelegateFlag on_end;    // ブリッジAPIのデリゲート
			public int panel_depth;        // パネルの深度
			public Camera scene_camera;    // シーンのカメラの参照
			public ChatKind chat_kind;
			/// <summary>
			/// Sent as qno only for ChatKind.Question, and -1 when not given.
			/// </summary>
			public int question_index;
		}
		
		public enum ChatKind
		{
			Class,
			Question
		}
		
		[SerializeField]
		private UIPanel popup_panel_;
		[SerializeField]
		private Academy.UI.DecisionButton popup_button_;
		[SerializeField]
		private BoxCollider button_collider_;
		[SerializeField]
		private BoxCollider block_layer_collider_;

		[SerializeField] private UISprite base_sprite_;
		[SerializeField]    private List<Transform>    web_view_point_ = new List<Transform>();            //　web-viewに設定する座標ポイントの参照

		private PopupParam						popup_param_ = new PopupParam();
		
		[SerializeField] private WebViewController web_view_controller_;

		[SerializeField] private Academy.UI.DecisionButton update_button_;
		[SerializeField] private Academy.UI.DecisionButton close_button_;
		[SerializeField] private MoveCurveAnimation move_anima_;
		[SerializeField] private AndroidBackKey android_back_key_;
		[SerializeField] private ChatAlert chat_alert_;

		public const float TIMEOUTWAITMAX = 60.0f;

		/// <summary>
		/// Values sent in the kind field: C for Class, T for Question.
		/// </summary>
		public const string ValueChatKindClass		= "C";
		public const string ValueChatKindQuestion		= "T";
		
		/// <summary>
		/// Holds the running cooldown coroutine so that ClosePopup can stop it.
		/// </summary>
		private Coroutine update_wait_ = null;
		
		private WaitForSeconds wait_time_ = new WaitForSeconds(5);
		private bool update_enabled_ = true; // 更新ボタンを押せるかどうか
		
		private const string ChatSALT = "CHAT_SALT_PLACEHOLDER";
		
		public void SetData(Academy.UI.ButtonTemplate.DelegateFlag on_end, int panel_depth, Camera scene_camera, ChatKind chat_kind, int question_index = -1)
		{
			android_back_key_.SetSendMessageObject(null);
			android_back_key_.gameObject.SetActive(false);
			button_collider_.enabled = false;
			
			URL url = URLList.GetUrl("ChatLink");
			string full_url = url.GetURL(string.Empty);
			
			// A fresh PopupParam is made on each call, so nothing from an earlier opening carries
			// over.
			popup_param_ = new PopupParam();
			popup_param_.url = full_url;
			popup_param_.on_end = on_end;
			popup_param_.panel_depth = panel_depth;
			popup_param_.scene_camera = scene_camera;
			popup_param_.chat_kind = chat_kind;
			popup_param_.question_index = question_index;
			
			popup_panel_.depth = panel_depth;
			
			// 初期位置、初期スケールの設定
			base_sprite_.alpha = 0.6f;
			// The panel starts at x = 1000. Point 0, the slide-in target, is x = 0, and point 1,
			// the slide-out target, is the starting position, with y and z kept.
			move_anima_.transform.localPosition = new Vector3(1000, move_anima_.transform.localPosition.y, move_anima_.transform.localPosition.z);
			move_anima_.SetPoint(0, new Vector3(0, move_anima_.transform.localPosition.y, move_anima_.transform.localPosition.z));
			move_anima_.SetPoint(1, move_anima_.transform.localPosition);
			// The block layer collider stays on until an accepted open path turns it off after the
			// clear API returns.
			block_layer_collider_.enabled = true;

			// Users with is_board_degree skip the alert. The others must accept it, and declining
			// closes the popup before any web view exists.
			if (GameSystem.user.is_board_degree)
			{
				StartCoroutine(CallPrintClearAPI(() => {
					this.OpenMoveAnimation();
					chat_alert_.gameObject.SetActive(false);
					block_layer_collider_.enabled = false;
				}));
			}
			else
			{
				chat_alert_.SetButtonDelegate(
					() =>
					{
						StartCoroutine(CallPrintClearAPI(
															() => { OpenMoveAnimation();
																		chat_alert_.Close(() =>
																		{
																			chat_alert_.gameObject.SetActive(false);
																			block_layer_collider_.enabled = false;
																		});
														}));
					},
					() =>
					{
						ClosePopup(0);
						chat_alert_.Close(() =>
						{
							chat_alert_.gameObject.SetActive(false);
						});
					});
				chat_alert_.gameObject.SetActive(true);
			}
		}

		private void OpenMoveAnimation()
		{
			move_anima_.StartAnimation(0, this.EndOpenMoveAnimation);
		}

		private void EndOpenMoveAnimation()
		{
			this.DataSetting();
		}
		
		private void EndCloseMoveAnimation(){
			GameSystem.button_controller.NextLayer();
			// Input stays on the next layer while daily_print.InScene runs. on_end and despawn
			// happen only in its callback, so the caller hears of the close after that step.
			GameSystem.daily_print.InScene( (int code) => {
				GameSystem.button_controller.BackLayer();
				
				if (null != popup_param_ && null != popup_param_.on_end)
				{
					popup_param_.on_end(0);
				}
				GameSystem.popup_manager.Despawn(this.transform, PopupManager.PopupID.Chat);
			}, null, 1);
		}
		
		IEnumerator CallPrintClearAPI(System.Action on_end_callback)
		{
			GameSystem.button_controller.NextLayer();
			// PrintClearApi runs with input moved to the next button layer, and the callback runs
			// only after it finishes.
			yield return StartCoroutine(GameSystem.daily_print.PrintClearApi(75));
			GameSystem.button_controller.BackLayer();
			
			on_end_callback();
		}
		
		void DataSetting()
		{
			// Both the popup button and the close button lead to ClosePopup, and the update button
			// resends Request.
			popup_button_.SetDelegate(ClosePopup);
			close_button_.SetDelegate(ClosePopup);
			update_button_.SetDelegate((int p) => { StartCoroutine(Request()); });
			
			popup_panel_.depth = popup_param_.panel_depth;
			button_collider_.enabled = true;
			// From here on, the Android back key forwards to the close button.
			android_back_key_.SetSendMessageObject(close_button_.gameObject);
			
			Vector3 view_top = popup_param_.scene_camera.WorldToScreenPoint(web_view_point_[0].position);
			Vector3 view_bottom = popup_param_.scene_camera.WorldToScreenPoint(web_view_point_[1].position);
			
			web_view_controller_ = GameSystem.CreateWebView();
			web_view_controller_.transform.parent = base_sprite_.transform;
			
			OpenWebView(view_top, view_bottom);

			android_back_key_.gameObject.SetActive(true);
		}

		private void OpenWebView(Vector3 view_top, Vector3 view_bottom)
		{
			// URLが無い場合は特にロード処理は行わない
			if (string.IsNullOrEmpty(popup_param_.url))
			{
				Debug.LogWarning("Not set url.");
				return;
			}
			
			// The web view's own close callback also goes through ClosePopup.
			web_view_controller_.Init(false, () => {ClosePopup(0);}, false, false);
			web_view_controller_.SetMargins((int)view_top.x, Screen.height - (int)view_top.y, Screen.width - (int)view_bottom.x, (int)view_bottom.y);
			web_view_controller_.OnLoadBegin += OnLoadBegin;
			web_view_controller_.OnLoadComplete += OnLoadComplete;

			web_view_controller_.SetUseWideViewPort(true);

			web_view_controller_.CleanCache();

			// 最初にブランクをロードしておく
			web_view_controller_.LoadHTMLString("", null);

			web_view_controller_.Reload();

			// Request runs on the web view controller's behaviour, so it stops if that object is
			// destroyed. update_enabled_ is true here, so the post goes out and the cooldown
			// starts.
			web_view_controller_.StartCoroutine( Request() );
		}
		
		void OnLoadBegin(UniWebView webView, string loadingUrl)
		{

		}
		
		string GetChatToken(int user_id, string unixtime)
		{
			// The user id is zero-padded to nine digits, so 12345 becomes 000012345. It is joined
			// with the unixtime string and the salt, and the SHA-512 digest is written as
			// lowercase hex, 128 characters.
			string converted_user_id = string.Format("{0:D9}", user_id);
			string source_sentence = converted_user_id + unixtime + ChatSALT;
			byte[] sentence_byte = System.Text.Encoding.UTF8.GetBytes(source_sentence);

			byte[] hashValue;
			using (SHA512Managed TH = new SHA512Managed())
			{
				hashValue = TH.ComputeHash(sentence_byte);
			}
			StringBuilder strBuilder = new System.Text.StringBuilder();
			
			foreach (byte b in hashValue)
			{
				strBuilder.Append(b.ToString("x2"));
			}
			return strBuilder.ToString();
		}
		
		IEnumerator Request()
		{
			// While the cooldown runs, update taps do nothing.
			if (!update_enabled_) yield break;

			string unixtime = TimeUtility.Now().ToString();

			System.Collections.Specialized.NameValueCollection form = new System.Collections.Specialized.NameValueCollection();
			form.Add("ut"			, unixtime);
			form.Add("uid"			, GameSystem.user.parameter.user_id.ToString());
			// The token is hashed from the same unixtime string sent as ut and the same user id
			// sent as uid.
			form.Add("token"		, GetChatToken(GameSystem.user.parameter.user_id, unixtime));
			
			switch(popup_param_.chat_kind)
			{
			case ChatKind.Class:
				form.Add("kind"		, ValueChatKindClass);
				break;
			case ChatKind.Question:
				form.Add("kind"		, ValueChatKindQuestion);
				form.Add("qno"		, popup_param_.question_index.ToString());
				break;
			}
			
			form.Add("uname"		, GameSystem.user.parameter.user_name);
			form.Add("period"		, GameSystem.user.user_info.graduatingClass.ToString());
			// The class name is sent with the 組 character removed and trimmed, so "3組" becomes
			// "3".
			form.Add("class"		, GameSystem.user.parameter.class_name.Replace("組", string.Empty).Trim());

			// classRankId 3 maps to 10, 2 to 20 and 1 to 30, and any other id also sends 10.
			switch(GameSystem.user.user_info.classRankId)
			{
			case 3:
				form.Add("rank"		, "10");
				break;
			case 2:
				form.Add("rank"		, "20");
				break;
			case 1:
				form.Add("rank"		, "30");
				break;
			default:
				form.Add("rank"		, "10");
				break;
			}
			
			StringBuilder post_data = new StringBuilder();
			foreach (string key in form.AllKeys)
			{
				// Each value is XML-escaped so that quotes and angle brackets in it cannot break
				// the hidden input.
				post_data.AppendFormat("<input type='hidden' name='{0}' value='{1}'>", key, System.Security.SecurityElement.Escape(form.Get(key)));
				post_data.AppendLine();
			}
			
			// Doubled braces become literal braces under string.Format. The page submits the form
			// on load, so the web view makes the post itself and shows the response as its page.
			string msg = string.Format("<html>\n" +
			                           "    <head>\n" +
			                           "    <script>\n" +
			                           "        function goPost()\n" +
			                           "        {{\n" +
			                           "            frm.submit();\n" +
			                           "        }}\n" +
			                           "    </script>\n" +
			                           "    </head>\n" +
			                           "    <body onLoad='javascript:goPost();'>\n" +
			                           "    <form method='post' action={0} id='frm'>\n" +
			                           "\t\t{1}\n" +
			                           "        <input type='submit'  value='submit' style='visibility:hidden'>\n" +
			                           "    </form>\n" +
			                           "    </body>\n" +
			                           "</html>",
			                           this.popup_param_.url, post_data.ToString());
			
			// The page is loaded with a null base URL.
			this.LoadHTMLUploadValues(null, msg);

			// Updates are disabled only after the page is handed over. WaitUpdateButtonInput turns
			// them back on after wait_time_, five seconds.
			update_enabled_ = false;
			update_wait_ = StartCoroutine(WaitUpdateButtonInput());
		}
		
		private void LoadHTMLUploadValues(string url, byte[] res)
		{
			// A null byte array becomes an empty string, which the string overload logs as an
			// error but still loads.
			string res_text = ((null == res) ? (string.Empty) : (System.Text.Encoding.UTF8.GetString(res)));
			this.LoadHTMLUploadValues(url, res_text);
		}
		
		private void LoadHTMLUploadValues(string url, string res_text) {
			if (null == res_text || res_text.Length == 0)
			{
				Debug.LogErrorFormat("Failed to request url:{0}", url);
			}
			
			// レスポンスをWebViewの元データとする
	
			this.web_view_controller_.LoadHTMLString(res_text, url);
		}
		private void OnLoadComplete(UniWebView webView, bool success, string errorMessage)
		{
			// The view is drawn after every finished load, whether or not it succeeded, including
			// the first blank page.
			this.web_view_controller_.Draw(true);
		}

		private bool OnRemoteCertificateValidationCallback(object sender, X509Certificate cert, X509Chain chain, System.Net.Security.SslPolicyErrors sll_policy_errors)
		{
			// Accepts a certificate only when no SSL policy error was reported.
			return sll_policy_errors == System.Net.Security.SslPolicyErrors.None;
		}
		
		private void CloseWebView(){
			if (null != web_view_controller_)
			{
				// Handlers are detached first so later load events no longer reach this popup.
				this.web_view_controller_.OnLoadComplete -= OnLoadComplete;
				this.web_view_controller_.OnLoadBegin -= OnLoadBegin;


				web_view_controller_.Draw(false);
				web_view_controller_.CleanCache();
				web_view_controller_.RemoveAllCookies();
				web_view_controller_.Stop();
				this.web_view_controller_.OnLoadComplete -= OnLoadComplete;
				
				GameSystem.DeleteWebView();
				
			}
			web_view_controller_ = null;
		}
		
		private void ClosePopup(int flag)
		{
			// The pending cooldown is stopped here and update_enabled_ is reset below, so a
			// reopened popup can request at once.
			if (update_wait_ != null)
			{
				StopCoroutine(update_wait_);
				update_wait_ = null;
			}

			CloseWebView();
			
			button_collider_.enabled = false;
			
			move_anima_.StartAnimation(1, this.EndCloseMoveAnimation);
			
			android_back_key_.SetSendMessageObject(null);
			update_enabled_ = true;
		}
		
		/// <summary>
		/// 終了ボタンの処理
		/// </summary>
		public void Close(){
			// Despawns at once, with no slide-out, no InScene step and no on_end call.
			GameSystem.popup_manager.Despawn(this.transform, PopupManager.PopupID.Chat);
			button_collider_.enabled = false;
		}
		
		IEnumerator WaitUpdateButtonInput()
		{
			yield return wait_time_;
			update_enabled_ = true;
			update_wait_ = null;
			yield break;
		}
	}
}

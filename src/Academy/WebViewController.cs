/*
 * Wraps a UniWebView in a screen with a header bar and close, reload, forward and back buttons,
 * and routes messages that the page sends through the custom aca URL scheme. Init lays out the
 * header, sets the web view's margins from screen positions and configures the view, LoadURL
 * starts a load, and Draw shows or hides the view. In full-screen mode, Draw also pushes or pops a
 * button-controller layer, and on hide it fires the close callback once. OnEnable wires the button
 * and UniWebView events, and OnDisable unwires them and clears the public callbacks. Reload is
 * throttled by a coroutine that re-enables the button kInputUpdateButtonInterval seconds after the
 * view opens or reloads.
 */
using System.Collections;
using UnityEngine;

namespace Academy
{
    /// Class WebViewController.
    public class WebViewController : UniWebView
    {
        /// <summary>
        /// Seconds the reload button stays disabled after the view opens or a reload is issued;
        /// read once to build wait_time_.
        /// </summary>
        public const float kInputUpdateButtonInterval = 5f;
        /// <summary>コールバック</summary>
        public delegate void PushCallback();
        /// <summary>
        /// Signature of received_message, which gets page messages whose path is neither browser
        /// nor scene; campaign messages reach it only after their API requests have been started.
        /// </summary>
        public delegate void ReceivedMessageCallback(UniWebView webView ,UniWebViewMessage message);
        /// <summary>アップデートボタンコールバック</summary>
        public PushCallback update_call_back;
        /// <summary>フォワードコールバック</summary>
        public PushCallback forward_call_back;
        /// <summary>バックコールバック</summary>
        public PushCallback back_call_back;
        public ReceivedMessageCallback received_message;
        /// <summary>
        /// Its sortingOrder places the black fade background one order beneath the view in Open.
        /// </summary>
        [SerializeField]
        private UIPanel panel;
        /// <summary>
        /// onClose clears its send-message target, and the close_call_back setter logs a warning
        /// when it is unassigned.
        /// </summary>
        [SerializeField]
        private AndroidBackKey android_back_key_;
        #region Setting

        /// <summary>
        /// Overwritten by every Init call. The parameterless Init reuses the last value, and Draw
        /// reads it to decide whether to push or pop the layer and fire the close callback.
        /// </summary>
        [SerializeField] private bool isFullScreen = true;

        #endregion

        #region Static
        /// <summary>
        /// Fallback top and bottom insets, used by Init when top_ or bottom_ is unset. They are
        /// computed with integer division when the component is created, so a 1280-pixel-high
        /// screen gives 1280/120 = 10 and 1280/15 = 85.
        /// </summary>
        int HeaderSize = Screen.height / 120;
        int FotterSize = Screen.height / 15;
        #endregion

        #region Wait Time
        /// <summary>
        /// A single WaitForSeconds instance that every WaitUpdateButtonInput run reuses instead of
        /// allocating a new one.
        /// </summary>
        WaitForSeconds wait_time_ = new WaitForSeconds(kInputUpdateButtonInterval);
        #endregion

        #region Control
        /// <summary>
        /// False while the reload throttle runs. onUpdate ignores presses until
        /// WaitUpdateButtonInput or Close sets it back to true.
        /// </summary>
        bool update_enabled_ = true;
        /// <summary>Header width before Init changes it.</summary>
        int header_base_width_ = -1;
        #endregion

        #region UI Parts
        [SerializeField]
        private UISprite header;
        [SerializeField]
        private Academy.UI.DecisionButton close;
        [SerializeField]
        private Academy.UI.DecisionButton update;
        [SerializeField]
        private Academy.UI.DecisionButton forward;
        [SerializeField]
        private Academy.UI.DecisionButton back;
        #endregion

        #region Position
        [SerializeField]
        private Transform top_;
        [SerializeField]
        private Transform bottom_;
        #endregion

        #region WebView Controll

        /// <summary>ヘッダーのコールバック.</summary>
        /// <value>The close call back.</value>
        public PushCallback close_call_back
        {
            // Write-only setter. The stored callback is the one Draw(false) fires once in
            // full-screen mode, and the value is stored even when the warning below is logged.
            set
            {
                close_call_back_ = value;
                if (android_back_key_ == null)
                {
                    Debug.LogWarning("android_back_key_ is null.");
                }
            }
        }
        private PushCallback close_call_back_;

        /// <summary>コールバック保存.</summary>
        private System.Action callback_;
        #endregion

        /// <summary>アクティブ状態.</summary>
        public bool activity { get; private set; }
        /// <summary>フェードフラグ.</summary>
        public bool auto_fade { get; set; }

        /// <summary>更新ボタンを押しっぱなしで高負荷用コルーチン.</summary>
        Coroutine update_wait_ = null;

        /// <summary>Web開く.</summary>
        public void OpenWebView(string in_web_url, bool in_draw_active, PushCallback in_close_callback)
        {
            // Init runs with fullScreen true, so a later Draw(false) pops the layer pushed here
            // and fires in_close_callback. That callback is written to the field directly, so the
            // setter's back-key warning is skipped.
            this.Init(true, null, true);
            this.LoadURL(in_web_url);
            this.Draw(in_draw_active);
            this.MoveButtonActive(true);
            this.close_call_back_ = in_close_callback;
        }

        /// <summary>初期化.</summary>
        public void Init(bool fullScreen = true, System.Action callback = null, bool in_openLinksInExternalBrowserATS = true, bool in_openLinksInExternalBrowser = false)
        {
            isFullScreen = fullScreen;
            // header_base_width_ starts at -1 as an unset marker, so only the first Init records
            // the header width.
            if (header_base_width_ < 0)
            {
                header_base_width_ = header.width;
            }

            if (isFullScreen)
            {
                // The header is set 40 narrower than its original width, so calling Init again
                // gives the same width.
                header.width = header_base_width_ - 40;
                // Screen position of the header's corner at worldCorners index 1. Its x is the
                // base of both side insets, plus 13 on the left and 12 on the right, so an x of 20
                // gives a left inset of 33 and a right inset of 32.
                Vector3 pos = UICamera.mainCamera.WorldToScreenPoint(header.worldCorners[1]);
                //サイズが指定されていない時は余白調整する
                if (null != top_ && null != bottom_)
                {
                    Vector3 top_pos = UICamera.mainCamera.WorldToScreenPoint(top_.position);
                    Vector3 bottom_pos = UICamera.mainCamera.WorldToScreenPoint(bottom_.position);
                    // Screen y grows upward, so the top inset is Screen.height minus top_'s y, and
                    // the bottom inset is bottom_'s height above the screen bottom. For example, a
                    // 1280-high screen with top_ at y 1180 gives a top inset of 100.
                    this.SetMargins((int)pos.x + 3 + 10, (int)(Screen.height - top_pos.y), (int)pos.x + 2 + 10, (int)bottom_pos.y);
                }
                else
                {
                    this.SetMargins((int)pos.x + 3 + 10, this.HeaderSize, (int)pos.x + 2 + 10, this.FotterSize);
                }
            }
            else
            {
                // Outside full-screen mode the insets are left as they were, and only a fixed
                // header width is set.
                header.width = 640;
            }

            this.zoomEnable = true;
            this.backButtonEnable = true;
            this.openLinksInExternalBrowser = in_openLinksInExternalBrowser;

            this.SetUseWideViewPort(true);
            this.SetShowSpinnerWhenLoading(true);
            this.auto_fade = true;

            this.header.color = new Color(0.95703125f, 0.9296875f, 0.859375f);
            this.SetBackgroundColor(new Color(1f, 1f, 1f, 1f));

            // After tinting, the header's alpha is set to 153/255 (0.6), so it is drawn
            // semi-transparent.
            Color temp = this.header.color;
            temp.a = 153 / 255f;

            this.header.color = temp;

            // onClose runs this once and then clears it. The parameterless Init passes null and so
            // drops any earlier action.
            this.callback_ = callback;

            // Registers the aca scheme, so links using it reach onReceivedMessage as messages.
            this.AddUrlScheme("aca");
            //除外ドメイン追加
            if (GameSystem.webview_exclude_domains != null &&
                GameSystem.webview_exclude_domains.domains != null)
            {
                // Each entry of GameSystem.webview_exclude_domains.domains is registered for
                // opening in the external browser, and this happens on every Init call.
                foreach (string tmp in GameSystem.webview_exclude_domains.domains)
                {
                    this.AddOpenLinksInExternalBrowserDomain(tmp);
                }
            }

        }

        /// <summary>初期化.</summary>
        public void Init()
        {
            this.Init(isFullScreen, null, true);
            this.MoveButtonActive();
        }

        /// <summary>表示位置を変更.</summary>
        public void SetMargins(int left, int top, int right, int bottom)
        {
            // The arguments are passed in top, left, bottom, right order, which differs from this
            // method's own left, top, right, bottom parameter order.
            insets = new UniWebViewEdgeInsets(top, left, bottom, right);

            Debug.Log(insets.ToString());
        }

        /// <summary>該当WebページでJavaScriptを評価する.</summary>
        public void EvaluateJS(string javaScript)
        {
            this.EvaluatingJavaScript(javaScript);
        }

        /// <summary>クッキー全削除.</summary>
        public void RemoveAllCookies()
        {
            this.CleanCookie(null);
        }

        /// <summary>ロード.</summary>
        public void LoadURL(string url)
        {
            this.Load(url);
            this.url = url;
        }

        /// <summary>描画のON/OFF.</summary>
        public void Draw(bool isActive)
        {
            // Show or hide comes first. Then, in full-screen mode only, the button layer is pushed
            // on show and popped on hide, so each full-screen Draw(true) needs a matching
            // Draw(false).
            if (isActive)
            {
                this.activity = true;
                this.Open();
            } else {
                this.activity = false;
                this.Close();
            }

            if (isFullScreen)
            {
                if (isActive)
                {
                    GameSystem.button_controller.NextLayer();
				}
				else
				{
                    GameSystem.button_controller.BackLayer();
					if(close_call_back_ != null){
                        // The callback is copied and the field cleared before the call, so it runs
                        // at most once per assignment, even if it reopens the view or sets a new
                        // close callback.
                        PushCallback tmp = close_call_back_;
						close_call_back = null;
						tmp();
					}
                }
            }

            // All four buttons reset their layer on every Draw, after the layer push or pop above.
            close.ResetLayer();
            update.ResetLayer();
            forward.ResetLayer();
            back.ResetLayer();

        }

        /// <summary>OnLoadBegin.</summary>
        protected virtual void onLoadBegin(UniWebView webView, string load_url)
        {
            Debug.Log("OnLoadBegin : URL\n" + load_url);
        }

        /// <summary>OnReceivedMessage.</summary>
        protected virtual void onReceivedMessage(UniWebView webView, UniWebViewMessage message)
        {
            // Query keeps its leading '?', which the browser branch strips with Substring(1).
            System.Uri uri = new System.Uri(message.rawMessage);
            Debug.Log(message.rawMessage);
            Debug.Log(message.path);
            Debug.Log(uri.Query);

            if (string.Equals(message.path, "browser"))
            {
				//ブラウザを立ち上げてurlを開く
                string url = uri.Query.Substring(1);
				url = url.Replace("url=http","http");
                if (IsWebUrl(url))
                {
                    Application.OpenURL(url);
                }
            }else if(string.Equals(message.path, "scene")){
                // Missing type, index or chapter arguments become empty strings, so the Length
                // checks below treat absent and empty values alike.
                string type_ = null;
                message.args.TryGetValue("type", out type_);

                string index_ = null;
                message.args.TryGetValue("index", out index_);

                string chapter_ = null;
                message.args.TryGetValue("chapter", out chapter_);

                type_ = type_ ?? string.Empty;
                index_ = index_ ?? string.Empty;
                chapter_ = chapter_ ?? string.Empty;

                if (type_.Length > 0)
                {
                    //指定したイベント号外にする
                    if (index_.Length > 0)
                    {
                        try
                        {

                            // Banners whose small value starts with '?' are left out, so i below
                            // counts only the remaining banners, and that is the value
                            // current_event_banner_index_ receives.
                            var banner_list_tmp = GameSystem.user.banner_info.FindAll((p) =>
                            {
                                return p.small.Substring(0, 1) != "?";
                            });

                            for (int i = 0; i < banner_list_tmp.Count; i++)
                            {

                                if (banner_list_tmp[i].url.Contains(index_))
                                {
                                    System.Uri connect_uri = new System.Uri(banner_list_tmp[i].url);
                                    // A banner matches only when its URL's last path segment
                                    // equals index exactly. Contains above is just a filter: index
                                    // "12" passes Contains for ".../120", but the segment "120"
                                    // fails here.
                                    if (connect_uri.AbsolutePath.Substring(connect_uri.AbsolutePath.LastIndexOf('/')).Trim(new char[] { '/' }).Equals(index_))
                                    {
                                        AppGameData.temporary.current_event_banner_index_ = i;
                                        uri = null;
                                        break;
                                    }
                                    else
                                    {
                                        uri = null;
                                    }
                                }
                            }
                            banner_list_tmp = null;

                        }
                        catch (System.Exception exception)
                        {
                            Debug.LogException(exception);
                        }
                    }

                    // A numeric chapter stores TemporaryLastBookData for that chapter, with 1 as
                    // the second argument, and sets both scroll flags. A non-numeric chapter
                    // throws in Parse and is only logged.
                    if (chapter_.Length > 0)
                    {
                        try
                        {
                            int chapter_id = System.Int32.Parse(chapter_);
                            AppGameData.temporary.last_select_book_data_ = new Academy.BookShelf.TemporaryLastBookData(chapter_id, 1);
                            AppGameData.temporary.fix_book_shelf_scroll_ = true;
                            AppGameData.temporary.fix_book_shelf_header_scroll_ = true;
                        }
                        catch (System.Exception exception)
                        {
                            Debug.LogException(exception);
                        }
						
                    }

                    try
                    {
                        // A non-numeric type throws in Parse, so neither the scene change nor the
                        // close callback runs and the exception is only logged. Unlike Draw, this
                        // call does not clear close_call_back_.
                        GameSystem.scene_manager.NextScene(System.Int32.Parse(type_));
                        this.close_call_back_();
                    }
                    catch (System.Exception exception)
                    {
                        Debug.LogException(exception);
                    }
                }
                // Scene messages never reach received_message, even when type is empty.
                return;

			}else if(string.Equals(message.path, "campaign")){
                // The coroutine starts the API requests and forwards the message itself, so this
                // method returns without calling received_message.
                StartCoroutine(this.CampaignNewsRewardAPI(webView, message, uri));
                return;
            }

            if (received_message != null)
            {
                received_message(webView, message);
            }
        }

        /// <summary>http/httpsの絶対URLか.</summary>
        private static bool IsWebUrl(string url)
        {
            System.Uri target;
            // Relative strings and other schemes such as aca or file fail this check, so only
            // absolute http and https URLs reach Application.OpenURL.
            return System.Uri.TryCreate(url, System.UriKind.Absolute, out target) &&
                (target.Scheme == System.Uri.UriSchemeHttp || target.Scheme == System.Uri.UriSchemeHttps);
        }

        /// <summary>コールバッククリア.</summary>
        public void ClearDelegate()
        {
            // Goes through the close_call_back setter, which logs a warning when android_back_key_
            // is null.
            this.close_call_back = null;
            this.update_call_back = null;
            this.forward_call_back = null;
            this.back_call_back = null;
            this.received_message = null;
        }

        /// <summary>ヘッダー部の表示切替.</summary>
        public void SetHeaderActive(bool active) { this.header.gameObject.SetActive(active); }

        /// <summary>進むボタンの表示切り替え.</summary>
        public void MoveButtonActive(bool active = false)
        {
            this.forward.gameObject.SetActive(true);
            this.back.gameObject.SetActive(true);
        }

        /// <summary>画面をタップしてもナビゲーションバーを非表示にしない.</summary>
        public void HideSystemUI()
        {
            UniWebViewPlugin.HideSystemUI(this.gameObject.name);
        }

        //閉じるを行うか
        private bool onWebViewShouldClose(UniWebView webView)
        {
            // Handles the web view's own close request through onClose, then returns false so the
            // closing is left to this class.
            this.onClose(0);
            return false;
        }

        #region Mono

        private void OnEnable()
        {
            // Every subscription here has a matching removal in OnDisable. The buttons get
            // handlers that take an index argument.
            this.OnReceivedMessage += onReceivedMessage;
            this.OnLoadBegin += this.onLoadBegin;

            close.SetDelegate(onClose);

            this.OnWebViewShouldClose += this.onWebViewShouldClose;

            update.SetDelegate(onUpdate);
            forward.SetDelegate(onForward);
            back.SetDelegate(onBack);
        }

        private void OnDisable()
        {
            this.OnReceivedMessage -= onReceivedMessage;
            this.OnLoadBegin -= this.onLoadBegin;

            close.DelegateClear();
            this.OnWebViewShouldClose -= this.onWebViewShouldClose;
            update.DelegateClear();
            this.forward.DelegateClear();
            this.back.DelegateClear();
            // ClearDelegate also drops all public callbacks, so owners must set them again after
            // the component is re-enabled.
            this.ClearDelegate();

            // Asks Unity to free assets that are no longer referenced once the view is disabled.
            Resources.UnloadUnusedAssets();
        }

        #endregion

        #region UI Buttons

        /// <summary>一覧に戻る.</summary>
        private void onClose(int index)
        {
            // callback_ from Init runs at most once per Init. After it, the Android back-key
            // target is cleared and the view is hidden.
            if (this.callback_ != null)
            {
                this.callback_();
                this.callback_ = null;
            }
            android_back_key_.SetSendMessageObject(null, "OnClick");
            // The buttons leave their layer before Draw(false) pops the button-controller layer
            // and resets them.
            this.close.OutLayer();
            this.update.OutLayer();
            this.forward.OutLayer();
            this.back.OutLayer();
            this.Draw(false);
        }

        /// <summary>アップデート.</summary>
        private void onUpdate(int index)
        {
            // Presses are ignored while the throttle runs. An accepted press reloads the page
            // through JavaScript, calls update_call_back and restarts the throttle.
            if (!this.update_enabled_)
            {
                return;
            }
            this.EvaluatingJavaScript("location.reload(true);");
            if (this.update_call_back != null)
            {
                this.update_call_back();
            }

            this.update_enabled_ = false;
            this.update_wait_ = StartCoroutine(WaitUpdateButtonInput());
        }

        /// <summary>フォワード.</summary>
        private void onForward(int index)
        {
            // Navigation runs in page JavaScript through the history object, and the callback
            // fires right after the script is sent.
            this.EvaluatingJavaScript("history.forward();");
            if (this.forward_call_back != null)
            {
                this.forward_call_back();
            }
        }

        /// <summary>バック.</summary>
        private void onBack(int index)
        {
            this.EvaluatingJavaScript("history.back();");
            if (this.back_call_back != null)
            {
                this.back_call_back();
            }
        }

        #endregion

        #region Display Controll

        /// <summary>開く.</summary>
        private void Open()
        {
            // auto_fade is set true by Init and false by Close, so a Draw(true) without a fresh
            // Init shows no fade. The fade's order is the panel order minus 1, clamped to 0..1000,
            // so 20 gives 19 and 0 stays 0.
            if (auto_fade)
            {
                GameSystem.fade_controller.BackOn(UI.FadeController.BackType.kBlack, 0, 0, 0.7f, Mathf.Clamp(this.panel.sortingOrder - 1, 0, 1000));
            }
            this.Show(false, UniWebViewTransitionEdge.None, 0.4f);

            // Opening starts the throttle, so reload is unavailable for the first
            // kInputUpdateButtonInterval seconds.
            this.update_enabled_ = false;
            this.update_wait_ = StartCoroutine(WaitUpdateButtonInput());
        }

        /// <summary>閉じる.</summary>
        private void Close()
        {
            this.Hide(false, UniWebViewTransitionEdge.None, 0.4f);
            // Stopping the pending throttle and resetting update_enabled_ leaves no coroutine
            // running after the view is hidden.
            if (this.update_wait_ != null)
            {
                StopCoroutine(this.update_wait_);
                this.update_wait_ = null;
            }
            
            //フラグをリセット
            this.update_enabled_ = true;
            this.auto_fade = false;

            // BackOff runs on every close, including when no fade was shown on open.
            GameSystem.fade_controller.BackOff(UI.FadeController.BackType.kBlack);
        }


        /// <summary>
        /// Clears update_wait_ itself, so Close never stops a coroutine that has already finished.
        /// </summary>
        private IEnumerator WaitUpdateButtonInput()
        {
            yield return this.wait_time_;
            this.update_enabled_ = true;
            this.update_wait_ = null;
        }

        #endregion

        /// <summary>ニュース閲覧報酬API実行.</summary>
        IEnumerator CampaignNewsRewardAPI(UniWebView webView, UniWebViewMessage message, System.Uri uri)
        {
            API.CampaignNewsRewardAPI campaign_api = new API.CampaignNewsRewardAPI(this);
            API.CampaignInfoRequest post = new API.CampaignInfoRequest();
            string type_ = null;
            message.args.TryGetValue("camp_type", out type_);

            string close = null;
            message.args.TryGetValue("close", out close);

            type_ = type_ ?? string.Empty;
            close = close ?? string.Empty;
            // camp_type must parse as an int, which becomes campaignId. If it does not parse, no
            // request is made, but the url and received_message steps below still run.
            if (int.TryParse(type_, out post.campaignId))
            {
                //アチーブ条件を達成していないなら挑戦状態にしてから実行
                campaign_api.SetPostParam(post);

                const int challenge_id = 76; //ミッション記入

                // For campaign 1, while challenge_id is held but not yet achieved, the campaign
                // request is awaited before the challenge-clear request is sent. Otherwise the
                // campaign request is only started.
                bool is_request_achieve = (GameSystem.daily_print.HasChallengeId(challenge_id) && !GameSystem.daily_print.HasAchievedChallengeId(challenge_id));
                    if (post.campaignId == 1 && is_request_achieve == true)
                {
                    yield return this.StartCoroutine(campaign_api.RequestToPost());

                    API.DailyPrintClear clear_api = new API.DailyPrintClear(this);
					API.DailyPrintClear.PostParam param = new API.DailyPrintClear.PostParam();

					param.challengeId = challenge_id;
					clear_api.SetPostParam(param);
                    // Started without being awaited, so the code below runs while this request is
                    // in flight.
                    StartCoroutine(clear_api.RequestToPost());
                }
                else
                {
                    StartCoroutine(campaign_api.RequestToPost());
                }
            }

            try
            {
                if (message.args.ContainsKey("url"))
                {
                    string l_url = uri.Query.Substring(uri.Query.LastIndexOf("url=http"));
                    l_url = l_url.Replace("url=http", "http");
					Debug.Log(l_url);
                    if (IsWebUrl(l_url))
                    {
                        Application.OpenURL(l_url);
                    }
                }
            }
            catch (System.Exception exception)
            {
                Debug.LogException(exception);
            }

			// The message is forwarded whether or not camp_type parsed, after any requests have
			// been started.
			if (received_message != null)
			{
				received_message(webView, message);
			}


            yield return 0;
        }
    }

}

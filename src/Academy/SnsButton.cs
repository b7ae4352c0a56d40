/*
 * Share button that, on click, first runs a CsLogController connection, then an optional caller
 * hook, then the share action for its SNSType: a Facebook link share, a tweet or retweet URL, or a
 * Line URL. Click takes a button-controller layer, and each share path gives it back once. Twitter
 * paths first await the daily print clear API and set twitter_print_; the follow-up InScene call
 * runs at once when runInBackground is set, or else when OnApplicationPause reports the app
 * unpaused.
 */
using Academy.UI;
using System.Collections;
using UnityEngine;

namespace Academy
{
    public class SNSButton : ButtonTemplate
    {
        public enum SNSType
        {
            Facebook = 0,
            Twitter = 1,
            Line = 2,
            Twitter_Retweet = 3
        }

        /// <summary>
        /// Serialized default share type, replaceable through snsType.
        /// </summary>
        [SerializeField] SNSType type = SNSType.Twitter;

        [SerializeField] string tweetId = string.Empty;

        [SerializeField] string text = string.Empty;

        [SerializeField] Academy.CsLog.CsLogController cs_log_controller_ = null;
        private int cs_log_param_; // 引き数に見せかけて引き継いでる


        /// <summary>
        /// Optional hook set by SetBeforeCallback; it receives the share continuation and must
        /// invoke it for the share to happen.
        /// </summary>
        private System.Action<System.Action> on_complete_cslog_;

		public SNSButton()
		{
		}

        public SNSType snsType
		{
			set
			{
				type = value;
			}

			get
			{
				return type;
			}
		}


        /// <summary>
        /// Write-only; the value is passed to every CsLogConnectionStart call.
        /// </summary>
        public int cs_log_param { set { this.cs_log_param_ = value; } }

        public void SetTweetID(string id) { tweetId = id; }

        public void SetText(string msg) { text = msg; }

        public void SetBeforeCallback(System.Action<System.Action> callback) 
        {
            on_complete_cslog_ = callback;
        }


        /// <summary>
        /// twitter_print_ marks a finished Twitter share awaiting InScene; conecting_print_api_
        /// blocks a second InScene while one is in flight.
        /// </summary>
        private bool twitter_print_ = false;
        private bool conecting_print_api_ = false;

        public override void Click()
        {
            base.Click();
            // Each share branch calls BackLayer once when it reaches its action, balancing this
            // NextLayer.
            GameSystem.button_controller.NextLayer();
            switch (type)
            {
                case Academy.SNSButton.SNSType.Facebook:
                    // Facebook gives its layer back before starting the SDK, not after the share.
                    cs_log_controller_.CsLogConnectionStart(() => {OnCompleteCsLogConnect(()=>{
                        GameSystem.button_controller.BackLayer();
                        StartCoroutine(StartUpFacebook());
                    });}, 77, cs_log_param_);
                    break;
                case Academy.SNSButton.SNSType.Twitter:
                    cs_log_controller_.CsLogConnectionStart(() => { OnCompleteCsLogConnect(() => {
                        StartCoroutine(CallTwitterPrintClearAPI(() => 
                        {
                            var url = URLList.GetUrl("Twitter_Tweet");
                            GameSystem.button_controller.BackLayer();
                            // Text is URL-escaped as UTF-8 before it goes into the tweet URL.
                            string url_info = WWW.EscapeURL(text, System.Text.Encoding.UTF8);
					        var openUrl = url.GetURL(url_info);
					        // Both view types open the URL the same way.
					        if (url.GetViewType() == URL.ViewType.Browser)
					        {
						        Application.OpenURL(openUrl);
					        }
					        else
					        {
						        Application.OpenURL(openUrl);
					        }
                        }));
                    }); }, 76, cs_log_param_);
                    break;
                case Academy.SNSButton.SNSType.Twitter_Retweet:
                    cs_log_controller_.CsLogConnectionStart(() => { OnCompleteCsLogConnect(() => {
                        StartCoroutine(CallTwitterPrintClearAPI(() =>
                        {
                            GameSystem.button_controller.BackLayer();
                            var url = URLList.GetUrl("Twitter_Retweet");
                            // The retweet URL gets the tweet id and text as given, with no
                            // escaping here.
                            var openUrl = url.GetURL(tweetId, text);
                            if (url.GetViewType() == URL.ViewType.Browser)
                            {
                                Application.OpenURL(openUrl);
                            }
                            else
                            {
                                Application.OpenURL(openUrl);
                            }
                        }));
                    });}, 76, cs_log_param_);
                    break;
                case Academy.SNSButton.SNSType.Line:
                    cs_log_controller_.CsLogConnectionStart(() => { OnCompleteCsLogConnect(() => {
                        GameSystem.button_controller.BackLayer();
                        var url = URLList.GetUrl("Line");
                        var openUrl = url.GetURL(text);
                    	if (url.GetViewType() == URL.ViewType.Browser)
			            {
				            // Line text is not escaped beforehand; System.Uri's AbsoluteUri gives
				            // the escaped form of the whole URL.
				            Application.OpenURL(new System.Uri(openUrl).AbsoluteUri);
			            }
			            else
			            {
                            Application.OpenURL(new System.Uri(openUrl).AbsoluteUri);
			            }
                    });}, 78, cs_log_param_);
                    break;
            }
        }

        private IEnumerator StartUpFacebook()
        {
            // Initializes the Facebook SDK only when needed; either path ends in OnInitComplete,
            // which shares the link.
            if (!Facebook.Unity.FB.IsInitialized)
            {
                Facebook.Unity.FB.Init(this.OnInitComplete);
            }
            else
            {
                this.OnInitComplete();
            }
            yield return null;
        }

        private void OnInitComplete()
        {
            var url = URLList.GetUrl("FaceBookShareLink");
	        var uri = new System.Uri(url.GetURL());
            // ShareCallback resets the screen to portrait whatever the share result.
            Facebook.Unity.FB.ShareLink(uri, text,string.Empty, null, ShareCallback);
        }

        //------------------------------------------------------------------------------
        private void OnCompleteCsLogConnect( System.Action callback)
        {
            if (on_complete_cslog_ == null)
            {
                callback();
            }
            else
            {
                on_complete_cslog_(callback);
            }
        }

        private void LoginCallback(Facebook.Unity.ILoginResult result)
        {
            Debug.Log("Error:" + result.Error);
            if (!Facebook.Unity.FB.IsLoggedIn)
            {
                Facebook.Unity.FB.Mobile.ShareDialogMode = Facebook.Unity.ShareDialogMode.WEB;
            }
            // Returns on cancel or error; otherwise forces web share mode and posts a feed share
            // with the text.
            if (result.Cancelled || result.Error != null)
            {
                return;
            }
            Facebook.Unity.FB.Mobile.ShareDialogMode = Facebook.Unity.ShareDialogMode.WEB;
	
	        var uri = new System.Uri("http://www.sample-publisher.example/");
            Facebook.Unity.FB.FeedShare(
                string.Empty,
                uri,
                string.Empty,
                string.Empty,
                text,
                null,
                string.Empty,
                ShareCallback);
        }
        
        private void AppCallback(Facebook.Unity.IGraphResult result)
        {
            Screen.orientation = ScreenOrientation.Portrait;
        }

        private void AppRequestCallback(Facebook.Unity.IAppRequestResult result)
        {
            Screen.orientation = ScreenOrientation.Portrait;
        }

        private void ShareCallback(Facebook.Unity.IShareResult result)
        {
            Screen.orientation = ScreenOrientation.Portrait;
        }


        private IEnumerator CallTwitterPrintClearAPI(System.Action callback)
        {
            // Waits for the daily print clear request to finish before opening the tweet URL.
            yield return StartCoroutine(GameSystem.daily_print.PrintClearApi(DailyPrint.DailyPrint.DailyClearKey.Daily_Clear_Twitter));
            twitter_print_ = true;

            callback();

            // When runInBackground is set, InScene is requested right away instead of waiting for
            // OnApplicationPause(false).
            if(Application.runInBackground) 
            {
                OnCallbackFromTwitter(false);
            }
        }

        private void OnCallbackFromTwitter(bool pauseStatus)
        {
            if(twitter_print_ && !conecting_print_api_ && !pauseStatus)
            {
                twitter_print_ = false;
                // Both flags change before the request, so a pause event arriving meanwhile does
                // nothing.
                conecting_print_api_ = true;

                GameSystem.button_controller.NextLayer();
                GameSystem.scene_manager.ActiveLoadingIcon(true);
                // The loading icon and layer are released only when InScene's callback runs.
                GameSystem.daily_print.InScene((code) => {
                    conecting_print_api_ = false;
                    GameSystem.scene_manager.ActiveLoadingIcon(false);
                    GameSystem.button_controller.BackLayer();
                });

            }
        }



		private void Start()
		{
            if(cs_log_controller_ == null)
            {
                // Falls back to an active CsLogController found in the scene when none is
                // assigned.
                cs_log_controller_ = FindObjectOfType<Academy.CsLog.CsLogController>();
            }

		}

        public override void OnDestroy()
        {
            base.OnDestroy();
            on_complete_cslog_ = null;

        }

        private void OnApplicationPause(bool pauseStatus)
        {
            // Unpausing with a pending Twitter share triggers InScene.
            if (twitter_print_ && !conecting_print_api_ && !pauseStatus)
            {
                OnCallbackFromTwitter(pauseStatus);
            }
        }
    }
}

// Stand-in for the UniWebView plug-in's UniWebView component and UniWebViewPlugin: shows nothing, keeps its settings, and finishes every load at once (OnLoadBegin, then OnLoadComplete with success).
using UnityEngine;

public class UniWebView : MonoBehaviour
{
	public delegate void LoadBeginDelegate(UniWebView webView, string loadingUrl);
	public delegate void LoadCompleteDelegate(UniWebView webView, bool success, string errorMessage);
	public delegate void ReceivedMessageDelegate(UniWebView webView, UniWebViewMessage message);
	public delegate bool WebViewShouldCloseDelegate(UniWebView webView);

	public event LoadBeginDelegate OnLoadBegin;
	public event LoadCompleteDelegate OnLoadComplete;
	public event ReceivedMessageDelegate OnReceivedMessage;
	public event WebViewShouldCloseDelegate OnWebViewShouldClose;

	public UniWebViewEdgeInsets insets = new UniWebViewEdgeInsets(0, 0, 0, 0);
	public string url;
	public bool zoomEnable;
	public bool backButtonEnable = true;
	public bool openLinksInExternalBrowser;

	public void Load(string aUrl)
	{
		url = aUrl;
		FinishLoad(aUrl);
	}

	public void LoadHTMLString(string htmlString, string baseUrl)
	{
		FinishLoad(baseUrl);
	}

	public void Reload()
	{
		FinishLoad(url);
	}

	public void Stop()
	{
	}

	void FinishLoad(string loadingUrl)
	{
		if (OnLoadBegin != null)
		{
			OnLoadBegin(this, loadingUrl);
		}
		if (OnLoadComplete != null)
		{
			OnLoadComplete(this, true, null);
		}
	}

	public void Show(bool fade = false, UniWebViewTransitionEdge direction = UniWebViewTransitionEdge.None, float duration = 0.4f, System.Action finishAction = null)
	{
		if (finishAction != null)
		{
			finishAction();
		}
	}

	public void Hide(bool fade = false, UniWebViewTransitionEdge direction = UniWebViewTransitionEdge.None, float duration = 0.4f, System.Action finishAction = null)
	{
		if (finishAction != null)
		{
			finishAction();
		}
	}

	public void EvaluatingJavaScript(string javaScript)
	{
	}

	public void AddUrlScheme(string scheme)
	{
	}

	public void AddOpenLinksInExternalBrowserDomain(string domain)
	{
	}

	public void CleanCache()
	{
	}

	public void CleanCookie(string key = null)
	{
	}

	public void SetUseWideViewPort(bool use)
	{
	}

	public void SetShowSpinnerWhenLoading(bool show)
	{
	}

	public void SetBackgroundColor(Color color)
	{
	}
}

public static class UniWebViewPlugin
{
	public static void HideSystemUI(string name)
	{
	}
}

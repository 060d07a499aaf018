/*
 * Receives the web view's load start, finish and failure notifications and writes each URL to the
 * Unity console, keeping no state.
 */
using UnityEngine;
using Valtatra.WebView;

class WebViewCallbackTest : IWebViewCallback
{

    public WebViewCallbackTest()
    {
    }

    public void onLoadStart(string url)
    {
        Debug.Log("call onLoadStart : " + url);
    }

    public void onLoadFinish(string url)
    {
        Debug.Log("call onLoadFinish : " + url);
    }

    public void onLoadFail(string url)
    {
        Debug.Log("call onLoadFail : " + url);
    }
}

using UnityEngine;

namespace Valtatra.WebView
{
    /// <summary>
    /// Owns the web view of its object and hands the native side's load messages, sent to this
    /// object by name, to the callback set with setCallback. Off the phone the view is WebViewNull.
    /// </summary>
    public class WebViewBehavior : MonoBehaviour
    {
        private IWebView m_webView = new WebViewNull();
        private IWebViewCallback m_callback;

        void Awake()
        {
            m_webView.Init(name);
        }

        void OnDestroy()
        {
            m_webView.Term();
        }

        public void setCallback(IWebViewCallback callback)
        {
            m_callback = callback;
        }

        // Off the phone nothing shows a page, so the margins and address are logged.
        public void SetMargins(int left, int top, int right, int bottom)
        {
            Debug.Log(string.Format("WebView {0}: margins {1},{2},{3},{4}", name, left, top, right, bottom));
            m_webView.SetMargins(left, top, right, bottom);
        }

        public void SetVisibility(bool state)
        {
            m_webView.SetVisibility(state);
        }

        public void LoadURL(string url)
        {
            Debug.Log("WebView " + name + ": load " + url);
            m_webView.LoadURL(url);
        }

        // Messages from the native side.
        public void onLoadStart(string url)
        {
            if (m_callback != null)
            {
                m_callback.onLoadStart(url);
            }
        }

        public void onLoadFinish(string url)
        {
            if (m_callback != null)
            {
                m_callback.onLoadFinish(url);
            }
        }

        public void onLoadFail(string url)
        {
            if (m_callback != null)
            {
                m_callback.onLoadFail(url);
            }
        }
    }
}

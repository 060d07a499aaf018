/*
 * Implements IWebView with every method left empty, so code that drives a web view can run where
 * no native view exists and nothing is shown.
 */
using UnityEngine;
using Valtatra.WebView;

namespace Valtatra.WebView
{
    /// <summary>
    /// WebViewモック
    /// </summary>
    public class WebViewNull : IWebView
    {
        public WebViewNull()
        {
        }

        //------------------------------
        // メンバ関数
        //------------------------------
        public void Init(string name)
        {
        }

        public void Term()
        {
        }

        public void SetMargins(int left, int top, int right, int bottom)
        {
        }

        public void SetVisibility(bool state)
        {
        }

        public void LoadURL(string url)
        {
        }

        public void EvaluateJS(string js)
        {
        }
    }
}

namespace Valtatra.WebView
{
    /// <summary>
    /// Receives the web view's page load events.
    /// </summary>
    public interface IWebViewCallback
    {
        void onLoadStart(string url);
        void onLoadFinish(string url);
        void onLoadFail(string url);
    }
}

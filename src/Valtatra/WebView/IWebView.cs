namespace Valtatra.WebView
{
    /// <summary>
    /// A native web view laid over the game screen: margins in screen pixels.
    /// </summary>
    public interface IWebView
    {
        void Init(string name);
        void Term();
        void SetMargins(int left, int top, int right, int bottom);
        void SetVisibility(bool state);
        void LoadURL(string url);
        void EvaluateJS(string js);
    }
}

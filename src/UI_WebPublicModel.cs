/*
 * Shows a page in a WebViewBehavior and shows the waiting overlay while the page loads. The
 * callback shows the overlay under the name "UI_WebPublicModel" with no timeout and hides it on
 * finish or failure. setDisplay and loadUrl pick the page by m_webtype and set margins for a menu
 * bar; showQHView loads any URL full screen.
 */
using UnityEngine;
using Valtatra.WebView;

class WebPublicModelCallback : IWebViewCallback
{
   private  GameObject m_wait;
   public WebPublicModelCallback(GameObject wait)
   {
	   m_wait = wait;
   }
    public void onLoadStart(string url)
    {
		if (m_wait != null) {
			// 0 seconds sets no auto-hide timer, so only onLoadFinish or onLoadFail hides it.
			WaitingManager.Instance ().DisplayWaiting (m_wait, "UI_WebPublicModel", 0);
		}

        Debug.Log("call onLoadStart : " + url);
    }

    public void onLoadFinish(string url)
    {
		if (m_wait != null) {
			WaitingManager.Instance ().HiddenWaiting (m_wait, "UI_WebPublicModel");
		}
        Debug.Log("call onLoadFinish : " + url);
    }

    public void onLoadFail(string url)
    {
		if (m_wait != null) {
			WaitingManager.Instance ().HiddenWaiting (m_wait, "UI_WebPublicModel");
		}
        Debug.Log("call onLoadFail : " + url);
    }
}

public class UI_WebPublicModel : MonoBehaviour
{
    public WebType m_webtype;

    private WebPublicModelCallback m_callback;
	 private WebViewBehavior m_webView;
	public GameObject m_waitingObj;
    private bool m_isInit;
    private int menuHeight ;
    private float m_scale = 1;

	private string m_ARUrl = "http://www.showcase.example/shop/products/mobile/0/1.jhtml";

    private string m_ExhibUrl = "http://www.showcase.example/car/vr/VR-PC3.html";

/// <summary>
/// Counts loadUrl calls: 2 marks the first, and showWebView lowers it again.
/// </summary>
int openTime = 2;
    void Awake()
    {


	    m_webView = GetComponent<WebViewBehavior>();
		if (m_webView == null) {
			m_webView = gameObject.AddComponent<WebViewBehavior>();
		}
    }



    void OnEnable()
    {
        


        // Only an object named "PublicModel" loads by itself, and only on its first enable.
        if (this.name == "PublicModel"&&!m_isInit)
        {
			setDisplay(true);
			m_isInit = true;
        }
    }

    void OnDisable()
    {
        if (m_webView != null)
        {
            m_webView.SetVisibility(false);
        }
    }

    public void setDisplay(bool display)
    {
        m_webView.SetVisibility(display);
        if (display)
        {
            loadUrl();
        }


    }

    public enum WebType
    {
        AR_Model,
        VR_Exhibition
    }

	public void loadUrl()
    {
		GameObject root = GameObject.Find("UI_Main");
		// e.g. an adjustment of 0.5 gives m_scale 2 and menuHeight 200.
		m_scale = 1 / UIRoot.GetPixelSizeAdjustment(root);
		menuHeight = (int)(100 * m_scale);

        int pl = 0;
        int pr = 0;

        m_callback = new WebPublicModelCallback(m_waitingObj);

        string url = m_ARUrl;
        switch (m_webtype)
        {
            case WebType.AR_Model:
                url = m_ARUrl;
                break;
            case WebType.VR_Exhibition:
                url = m_ExhibUrl;
				// The VR page gets no top or bottom margin.
				menuHeight = 0;
                break;
            default:
                break;
        }
        int top = menuHeight;
        int bottom = menuHeight;
 
		if (m_webView != null)
		{
			// The first AR load starts with half-screen margins, and 1.5 s later showWebView
			// widens the view to the menu margins.
			if (openTime == 2 && m_webtype == WebType.AR_Model)
			{
				m_webView.SetMargins(Screen.width/2, Screen.width/2, Screen.height / 2,  Screen.height / 2);
				ServerTime.Instance().RegisterTriggerTime(1.5f, showWebView);
			}
			else
			{
				// Margins are given in the order left, top, right, bottom.
				m_webView.SetMargins(pl, top, pr, bottom); 
			}
			openTime--;
			m_webView.LoadURL(url);
			m_webView.SetVisibility(true);							
			m_webView.setCallback(m_callback);
		}
    }

    public void webBack()
    {
        m_webView.LoadURL(string.Empty);
    }

    public void showQHView(string url)
	{
        Debug.LogError(url);
		GameObject root = GameObject.Find("UI_Main");
		m_scale = 1 / UIRoot.GetPixelSizeAdjustment(root);
		menuHeight = (int)(100 * m_scale);
		m_callback = new WebPublicModelCallback(m_waitingObj);
		// Gets or adds the view again, so this works even if Awake has not run.
		m_webView = GetComponent<WebViewBehavior>();
		if (m_webView == null) {
			m_webView = gameObject.AddComponent<WebViewBehavior>();
		}

		m_webView.SetMargins(0, 0, 0, 0);
        m_webView.LoadURL(url);
		m_webView.SetVisibility(true);								
        m_webView.setCallback(m_callback);
	}

	void showWebView()
	{
		// Unregisters itself so the 1.5 s trigger fires only once.
		ServerTime.Instance ().UnRegisterTriggerTime (showWebView);
		m_webView.SetMargins (0, menuHeight, 0, menuHeight);
		openTime--;
	}
}

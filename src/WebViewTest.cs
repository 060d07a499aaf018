/*
 * On start, reserves a band at the top and bottom of the screen, then reuses or adds a
 * WebViewBehavior on this object, opens a fixed page and registers the logging callback.
 */
using UnityEngine;
using Valtatra.WebView;

/// <summary>
/// WebView 測試類
/// </summary>
public class WebViewTest : MonoBehaviour
{
    //------------------------------
    // メンバ変数
    //------------------------------
    private WebViewCallbackTest m_callback;//webview回调
    private float m_scale = 1.0f;//画布大小

    //------------------------------
    // メンバ関数
    //------------------------------
    void Start()
    {
        //GENERAL
        GameObject go = GameObject.Find("UI_Main");
        // The band is 100 UI units scaled by the inverse of the root's pixel size adjustment: an
        // adjustment of 0.5 gives an offset of 200 pixels.
        m_scale = 1.0f / UIRoot.GetPixelSizeAdjustment(go);
        int offset = (int)(100 * m_scale);

        int ML = 0;
        int MT = offset;
        int MR = 0;
        int MB = offset;
        Debug.LogError(offset);

        m_callback = new WebViewCallbackTest(); //web 回调

        WebViewBehavior behavior = GetComponent<WebViewBehavior>();
        if (behavior == null)
        {
            behavior = gameObject.AddComponent<WebViewBehavior>();
        }

        if (behavior != null)
        {
            behavior.SetMargins(ML, MT, MR, MB);
            behavior.LoadURL("http://www.shop.example/shop/model/mobile/0/1.jhtml");
            behavior.SetVisibility(true);
            behavior.setCallback(m_callback);
        }
    }
}

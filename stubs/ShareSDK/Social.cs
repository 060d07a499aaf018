// Stand-in for the ShareSDK social-share package (Social, Platform): calls are logged, nothing is shared.
using UnityEngine;

public enum Platform { WEIXIN, WEIXIN_CIRCLE, QQ, QZONE, SINA }

public static class Social
{
    public delegate void ShareDelegate(Platform platform, int stCode, string errorMsg);

    public static void OpenInstagram() { Debug.Log("ShareSDK: OpenInstagram"); }
    public static void SetQQAppIdAndAppKey(string appId, string appKey) { Debug.Log("ShareSDK: SetQQAppIdAndAppKey " + appId); }
    public static void SetWechatAppIdAndSecret(string appId, string secret) { Debug.Log("ShareSDK: SetWechatAppIdAndSecret " + appId); }
    public static void SetTargetUrl(string url) { Debug.Log("ShareSDK: SetTargetUrl " + url); }

    public static void OpenShareWithImagePath(Platform[] platforms, string text, string imagePath, ShareDelegate callback)
    {
        Debug.Log("ShareSDK: OpenShareWithImagePath [" + string.Join(",", platforms) + "] " + text + " " + imagePath);
    }
}

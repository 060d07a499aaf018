using UnityEngine;

/// <summary>
/// Questions to the Android side of the app (its Java activity), reached as GameSDK's
/// AndriodApplication reaches it.
/// </summary>
public static class TWAndroidInterface
{
    private static AndroidJavaObject m_unityActivity;

    private static AndroidJavaObject Activity()
    {
        if (m_unityActivity == null)
        {
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            m_unityActivity = jc.GetStatic<AndroidJavaObject>("currentActivity");
        }
        return m_unityActivity;
    }

    /// <summary>
    /// The external storage folder, without a trailing slash.
    /// </summary>
    public static string getSDCardPath()
    {
        return Activity().Call<string>("getSDCardPath");
    }

    /// <summary>
    /// The app's package name, used as its folder on the SD card.
    /// </summary>
    public static string GetAppId()
    {
        return Activity().Call<string>("getPackageName");
    }
}

/*
 * Forwards the game's SDK requests to the Android activity. Most overrides fetch the current Unity
 * activity through the UnityPlayer Java class once, keep it in m_unityActivity and then call a
 * Java method on it by name, passing their arguments unchanged. Several overrides do nothing or
 * return a fixed value, and Version, UpdateBagIP and SetVersion pass straight through to the base
 * class. getPictureURL saves a local image path and starts GetTexture, which loads the file after
 * a short delay and sets it as a UI icon's texture. PingNet keeps the shared Config.m_NetReliable
 * flag in step with reachability and shows a prompt only when the flag changes.
 */
using UnityEngine;
using GameSDK;

namespace GameSDK
{
public class AndriodApplication : GameApplication
{
	private string url = string.Empty;

	private UnityEngine.AndroidJavaObject m_unityActivity = null;

	private string m_picturePath = string.Empty;

	void Awake()
	{

	}

    override public void doSDKLogin()
    {
        // The activity is looked up only while the field is null and then reused by every later
        // call. Each forwarding method repeats this check, so any of them can safely be the first
        // one called.
        if (m_unityActivity == null)
        {
            UnityEngine.AndroidJavaClass jc = new UnityEngine.AndroidJavaClass("com.unity3d.player.UnityPlayer");
            m_unityActivity = jc.GetStatic<UnityEngine.AndroidJavaObject>("currentActivity");
        }
        
        // AndroidJavaObject.Call finds the Java method by name and argument types at runtime, so a
        // renamed or mistyped method is only noticed when the call is made.
        m_unityActivity.Call("doSdkLogin");
    }

    override public void RotateScreen(int rotate)
    {
        if (m_unityActivity == null)
        {
            UnityEngine.AndroidJavaClass jc = new UnityEngine.AndroidJavaClass("com.unity3d.player.UnityPlayer");
            m_unityActivity = jc.GetStatic<UnityEngine.AndroidJavaObject>("currentActivity");
        }

        m_unityActivity.Call("RotateScreen", rotate);
    }

    //登陆回调
    public void LoginCallBack(string accessToken)
    {
    }

    public override void FaceBookShareLink()
    {
        if (m_unityActivity == null)
        {
            UnityEngine.AndroidJavaClass jc = new UnityEngine.AndroidJavaClass("com.unity3d.player.UnityPlayer");
            m_unityActivity = jc.GetStatic<UnityEngine.AndroidJavaObject>("currentActivity");
        }

        m_unityActivity.Call("onFacebookShareLink");
    }
    
	override public void LoginOut()
	{
        if( m_unityActivity == null )
        {
            UnityEngine.AndroidJavaClass jc = new UnityEngine.AndroidJavaClass("com.unity3d.player.UnityPlayer");
            m_unityActivity = jc.GetStatic<UnityEngine.AndroidJavaObject>("currentActivity");
        }
        
        // Logging out is sent to the Java side as its account-switch method. No separate logout
        // call is made here.
        m_unityActivity.Call("doSdkSwitchAccount");
	}
    //支付
    override public void doSDKPay( string  money ,  string userName , string userId, string level , string productName, string productId)
    {
    }
	
	override public void clickBackKey()
	{
		
	}
	
	override public void returnSdkUserInfo( string id , string name )
	{

        if (m_unityActivity == null)
        {
            UnityEngine.AndroidJavaClass jc = new UnityEngine.AndroidJavaClass("com.unity3d.player.UnityPlayer");
            m_unityActivity = jc.GetStatic<UnityEngine.AndroidJavaObject>("currentActivity");
        }

        // The id and name go to the Java side as two string arguments, in that order.
        m_unityActivity.Call("returnSdkUserInfo", id, name );
	}

	public override string Channel()
    {
        // This constant is returned on every call and does not depend on any SDK state.
        return "android";
    }

    public override string Version()
    {
        return base.Version();
    }

    public override string UpdateBagIP()
    {
        return base.UpdateBagIP();
    }

    public override void SetVersion(string version)
    {
        base.SetVersion(version);
    }

    public override bool setLocalNotify( int notifyId ,string title , string content , string extras , string triggerTime )
    {
		// Nothing is scheduled here; the method always returns false.
		return false;
	}

    //移除本地推送 
    public override bool removeLocalNotify( int notifyId )
    {
		return false;      
	}

    public override void shareInSDK(string uri)
    {
        if (m_unityActivity == null)
        {
            UnityEngine.AndroidJavaClass jc = new UnityEngine.AndroidJavaClass("com.unity3d.player.UnityPlayer");
            m_unityActivity = jc.GetStatic<UnityEngine.AndroidJavaObject>("currentActivity");
        }

        // This method and shareUrl call the same Java method with four arguments. This one passes
        // 0 and two empty strings, while shareUrl passes 1, an image URL and a name.
        m_unityActivity.Call("shareInSDK", uri, 0, string.Empty,string.Empty );
    }

    public override void shareUrl(string _url,string _imgUrl,string name)
    {
        // The link is also kept in the url field, which is the value actually passed to the Java
        // call below.
        url = _url;

        if (m_unityActivity == null)
        {
            UnityEngine.AndroidJavaClass jc = new UnityEngine.AndroidJavaClass("com.unity3d.player.UnityPlayer");
            m_unityActivity = jc.GetStatic<UnityEngine.AndroidJavaObject>("currentActivity");
        }

        m_unityActivity.Call("shareInSDK", url, 1 ,_imgUrl , name);

    }

    //拍照
    public override void takePhoto()
    {
        if (m_unityActivity == null)
        {
            UnityEngine.AndroidJavaClass jc = new UnityEngine.AndroidJavaClass("com.unity3d.player.UnityPlayer");
            m_unityActivity = jc.GetStatic<UnityEngine.AndroidJavaObject>("currentActivity");
        }

        // The only argument the Java side receives is the save path from ResourceManager.
        m_unityActivity.Call("takePhoto", ResourceManager.Instance().GetSavePath());
    }


    public override void CompressPict(string url)
    {
        if( m_unityActivity == null )
        {
            UnityEngine.AndroidJavaClass jc = new UnityEngine.AndroidJavaClass("com.unity3d.player.UnityPlayer");
            m_unityActivity = jc.GetStatic<UnityEngine.AndroidJavaObject>("currentActivity");
        }
        
        m_unityActivity.Call("CompressPict",url);
    }

    public override void getPictureURL( string url )
    {
        // The coroutine takes no arguments, so the path travels through this field. If two calls
        // come within GetTexture's 0.5 s wait, both runs load the later path.
        m_picturePath = url;
        StartCoroutine(GetTexture());
    }

    public override void UpdateVersion(string uri , string mask)
    {
        if( m_unityActivity == null )
        {
            UnityEngine.AndroidJavaClass jc = new UnityEngine.AndroidJavaClass("com.unity3d.player.UnityPlayer");
            m_unityActivity = jc.GetStatic<UnityEngine.AndroidJavaObject>("currentActivity");
        }
        
        m_unityActivity.Call("UpdateVersion", uri , mask);                        
    }

    public override void InstallApk(string filePath)
    {
        if( m_unityActivity == null )
        {
            UnityEngine.AndroidJavaClass jc = new UnityEngine.AndroidJavaClass("com.unity3d.player.UnityPlayer");
            m_unityActivity = jc.GetStatic<UnityEngine.AndroidJavaObject>("currentActivity");
        }
        
        m_unityActivity.Call("InstallApk", filePath);
    }

	public override void RequestNetType()
	{
		if (m_unityActivity == null)
        {
            UnityEngine.AndroidJavaClass jc = new UnityEngine.AndroidJavaClass("com.unity3d.player.UnityPlayer");
            m_unityActivity = jc.GetStatic<UnityEngine.AndroidJavaObject>("currentActivity");
        }
        
        // The Java method name differs from the C# name.
        m_unityActivity.Call("UnityGetNetType");
	}

    public override void PingNet()
    {
        // Application.internetReachability only reports whether a network route exists. It does
        // not show that any server answers.
        if(Application.internetReachability != NetworkReachability.NotReachable )
        {
            // A prompt appears only on a change: two reachable checks in a row show "available"
            // once at most, and only if the flag was false before.
            if(!Config.m_NetReliable)
            {
                PromptManager.Instance().AddPrompt("网络可用");
            }
            Config.m_NetReliable = true;
        }
        else
        {
            if(Config.m_NetReliable)
            {
                PromptManager.Instance().AddPrompt("网络已离线");
            }
            Config.m_NetReliable = false;
        }
    }

    private void showMethod(string uri)
    {
        // showMethod shares to these five platforms through the Social plugin.
        Platform[] platforms = new Platform[] { Platform.WEIXIN, Platform.WEIXIN_CIRCLE, Platform.QQ, Platform.QZONE, Platform.SINA };

        Social.OpenInstagram();
        Social.SetQQAppIdAndAppKey("YOUR_QQ_APP_ID", "YOUR_QQ_APP_KEY");
        Social.SetWechatAppIdAndSecret("YOUR_WECHAT_APP_ID", "YOUR_WECHAT_APP_SECRET");

        Social.ShareDelegate callback = (Platform platform, int stCode, string errorMsg) =>
        {
            // A status code of 200 counts as success; any other code logs the error message.
            if (stCode == 200)
            {
                Debug.Log("分享成功");
            }
            else
            {
                Debug.Log("分享失败" + errorMsg);
            }
        };

        Social.SetTargetUrl(uri);
        // The share text comes from the localization table under the key "3vshow".
        Social.OpenShareWithImagePath(platforms, Localization.Get("3vshow"), uri, callback);
    }

    private System.Collections.IEnumerator GetTexture()
    {
        // The file is read 0.5 s after getPictureURL, so the run uses whatever m_picturePath holds
        // at that moment.
        yield return new WaitForSeconds(0.5f);

        WWW www = new WWW("file:///" + m_picturePath);
        yield return www;

        if (www.isDone && www.error == null)
        {
            Debug.LogError("you=---------------------------------------------------");

            Texture2D texure = www.texture;
            // If no object named "UI" exists, the loaded texture is not used anywhere.
            GameObject uiRoot = GameObject.Find("UI");
            if (uiRoot != null)
            {
                // Find returns null if any part of this path is missing, as before the user view
                // is made; then there is no icon to set.
                Transform iconTrans = uiRoot.transform.Find("UI_Main/UserView/button_list/offset/head_btn/icon");
                UITexture icon = iconTrans != null ? iconTrans.GetComponent<UITexture>() : null;
                if (icon != null)
                {
                    icon.mainTexture = texure;
                }
            }
        }
        else
        {
            Debug.LogError("error" + www.isDone.ToString());
            if (www.error != null)
            {
                Debug.LogError(www.error);
            }
        }
        // The WWW is disposed on both the success path and the error path.
        www.Dispose();
    }
}
}

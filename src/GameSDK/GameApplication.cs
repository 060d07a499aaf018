/*
 * Holds one platform adapter per process and supplies desktop defaults that platform subclasses
 * override. Initialize creates it lazily as a child of the manager object. Update polls Escape
 * every frame and passes it to clickBackKey. Version and UpdateBagIP read Version.tw under
 * Application.dataPath as comma-separated fields, with the version first and the update IP second,
 * and SetVersion rewrites it. Most SDK hooks are empty or just return true. GetNetState and
 * ResponseNetType turn status strings from the platform into Config flags, prompts and NetType
 * events.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;

namespace GameSDK
{
    public class GameApplication : MonoBehaviour
    {
        private static GameApplication m_app;

        public static GameApplication Initialize()
        {
            // Unity's overloaded == treats a destroyed component as null, so a destroyed adapter
            // is created again on the next call.
            if (m_app == null)
            {
                GameObject gameObj = new GameObject("GameApplication");
                // ApplicationMain.GetManager() must already return a live object, or this line
                // fails before anything is stored.
                Transform manager = ApplicationMain.GetManager().transform;
                gameObj.transform.parent = manager;
                // The component added is AndriodApplication; callers get it as the base type and
                // reach platform behaviour through the virtual methods.
                m_app = gameObj.AddComponent<AndriodApplication>();
            }
            return m_app;
        }

        private void Update()
        {
            // Unity also reports the Android back button as KeyCode.Escape.
            if( Input.GetKeyDown( KeyCode.Escape ) )
                clickBackKey();
        }

        #region 子类实现

        /// <summary>
        /// 获取渠道
        /// </summary>
        /// <returns></returns>
        public virtual string Channel()
        {
            return "win32";
        }

        public virtual string UpdateBagIP()
        {
            StringBuilder file = new StringBuilder();
            file.AppendFormat("{0}/{1}", Application.dataPath, "Version.tw");

            // A missing file gives an empty string rather than an error.
            if (!File.Exists(file.ToString()))
                return string.Empty;

            string content = File.ReadAllText(file.ToString());
            string[] fields = content.Split(',');
            // Needs at least two comma-separated fields: content "a,b" returns "b". Nothing is
            // trimmed, so a trailing newline in the file stays in the result.
            string ipString = fields[1];
            return ipString;
        }

        /// <summary>
        /// 屏幕旋转
        /// </summary>
        public virtual void RotateScreen(int rotate)
        {

        }

        /// <summary>
        /// 渠道是否需要登录
        /// </summary>
        public virtual void doSDKLogin()
        {

        }

        /// <summary>
        /// 注销账户
        /// </summary>
        public virtual void LoginOut()
        {

        }

        /// <summary>
        /// 支付
        /// </summary>
        /// <param name="money">商品价格</param>
        /// <param name="userName">玩家名</param>
        /// <param name="userId">玩家Id</param>
        /// <param name="level">玩家级别</param>
        /// <param name="productName">商品名</param>
        /// <param name="productId">商品Id</param>
        public virtual void doSDKPay(string money, string userName, string userId, string level, string productName, string productId)
        {

        }

        public virtual void FaceBookShareLink()
        {
        }
        /// <summary>
        /// ar功能
        /// </summary>
        public virtual void SwitchAr()
        {

        }
        /// <summary>
        /// 返回按键
        /// </summary>
        public virtual void clickBackKey()
        {

        }

        public virtual void returnSdkUserInfo(string id, string name)
        {
        }

        public virtual string Version()
        {
            StringBuilder file = new StringBuilder();
            file.AppendFormat("{0}/{1}", Application.dataPath, "Version.tw");

            if (!File.Exists(file.ToString()))
                return string.Empty;

            string content = File.ReadAllText(file.ToString());
            string[] fields = content.Split(',');
            // Field 0 is the version: content "1.0,x" returns "1.0".
            string version = fields[0];
            return version;
        }

        public virtual void SetVersion(string version)
        {
            StringBuilder file = new StringBuilder();
            file.AppendFormat("{0}/{1}", Application.dataPath, "Version.tw");

            // A missing file is left missing; SetVersion never creates Version.tw.
            if (!File.Exists(file.ToString()))
                return;

            string content = File.ReadAllText(file.ToString());
            string[] fields = content.Split(',');
            string newContent = string.Empty;
            // Replaces only field 0 and copies the rest in order: "1.0,x,y" with version "1.1"
            // becomes "1.1,x,y".
            for (int i = 0; i < fields.Length; i++)
            {
                if (i == 0)
                {
                    newContent += version;
                    continue;
                }
                newContent += ",";
                newContent += fields[i];
            }

            File.WriteAllText(file.ToString(), newContent);
        }

        public virtual string MacAddress()
        {
            return string.Empty;
        }

        public virtual bool setLocalNotify(int notifyId, string title, string content, string extras, string triggerTime)
        {
            return true;
        }
        public virtual bool removeLocalNotify(int notifyId)
        {
            return true;
        }
        public virtual void shareInSDK(string _uri)
        {
        }

        public virtual void shareUrl(string _url, string _imgUrl,string name)
        {

        }
        public virtual void takePhoto()
        {

        }
        public virtual void CompressPict(string url)
        {

        }
        public virtual void getPictureURL(string url)
        {

        }

        /// <summary>
        /// 更新
        /// </summary>
        /// <returns></returns>
        public virtual void UpdateVersion(string uri, string mask)
        {

        }

        /// <summary>
        /// 安装APK包
        /// </summary>
        /// <param name="filePath"></param>
        public virtual void InstallApk(string filePath)
        {

        }

        #region 网络回调
        /// <summary>
        /// 获取网络类型
        /// </summary>
        public virtual void RequestNetType()
        {

        }

        /// <summary>
        /// 通知获取是否可用
        /// </summary>
        public virtual void PingNet()
        {

        }

        /// <summary>
        /// 网络ping值的返回
        /// </summary>
        /// <param name="stat"></param>
        public virtual void GetNetState(string stat)
        {
            // "0" means reachable. A prompt appears only when the state flips, so repeated reports
            // of the same state show nothing.
            if (stat == "0")
            {
                if (!Config.m_NetReliable)
                    PromptManager.Instance().AddPrompt("网络可用");
                Config.m_NetReliable = true;
            }
            else
            {
                if (Config.m_NetReliable)
                {
                    PromptManager.Instance().AddPrompt("网络已离线");
                }
                Config.m_NetReliable = false;
            }
        }

        /// <summary>
        /// 网络类型的返回
        /// </summary>
        /// <param name="type"></param>
        public virtual void ResponseNetType(string type)
        {
            // Lowercased, then split on ":". "WIFI:Home" gives ["wifi", "home"].
            string[] netType = type.ToLower().Split(new string[]{":"}, StringSplitOptions.None);

			if(netType.Length > 1)
			{
				// The name is stored lowercased. Input without a colon leaves the previous
				// m_wifiName in place.
				Config.m_wifiName = netType[1];
			}

            // Any first part other than "wifi", such as "4g", sends false.
            if (netType[0] == "wifi")
            {
                EventDispatcher.TriggerEvent<bool>(Events.CommonEvent.NetType, true);
            }
            else
            {
                EventDispatcher.TriggerEvent<bool>(Events.CommonEvent.NetType, false);
            }
        }

        #endregion

        #endregion

        #region sdk分享
        private void showMethod(string _uri)
        {

            // Passed to the image-share call below as its target platforms.
            Platform[] platforms = new Platform[] { Platform.WEIXIN, Platform.WEIXIN_CIRCLE, Platform.QQ, Platform.QZONE, Platform.SINA };
            
            Social.OpenInstagram();

            //设置AppID和Appkey
            Social.SetQQAppIdAndAppKey("YOUR_QQ_APP_ID", "YOUR_QQ_APP_KEY");
            Social.SetWechatAppIdAndSecret("YOUR_WECHAT_APP_ID", "YOUR_WECHAT_APP_SECRET");

            //实现分享回调代理
            Social.ShareDelegate callback = (Platform platform, int stCode, string errorMsg) => {
                // Status code 200 is taken as success; any other code is logged with its error
                // message.
                if(stCode == 200)
                {
                    Debug.Log("分享成功");
                }
                else
                {
                    Debug.Log("分享失败"+errorMsg);
                }
            };
            //设置分享链接
            Social.SetTargetUrl(_uri);
            //图片分享
            Social.OpenShareWithImagePath(platforms, Localization.Get("3vshow"), _uri, callback);
        }
        #endregion
    }
}

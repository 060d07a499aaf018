/*
 * Plays a video across up to four square UITexture panels, arranged by an angle setting stored in
 * PlayerPrefs and rotated by a stored direction. Awake lays out the panels once. OnEnable reads
 * the optional background audio and effect handed over by SwitchSceneManager and runs LoadModel on
 * the ApplicationMain manager. LoadModel loads the effect asset bundle from the local cache, or
 * downloads it first and loads it through EffectDownCallBack. The back key restores phone
 * orientation and the main UI, then destroys the QHVideo object.
 */
using UnityEngine;
using System.Collections;
using System;
using System.IO;
using CYDAVIK_Json;

public class UI_HQVideos : MonoBehaviour
{

    // Use this for initialization  
    void Awake()
    {
        // m_scale converts screen pixels into UIRoot units, so every size and offset below is in
        // those units.
        m_scale = UIRoot.GetPixelSizeAdjustment(gameObject);
        string inputValue = PlayerPrefs.GetString("QH_Angle", "360");
        // int.Parse throws on a non-numeric stored value. Only 360, 270 and 180 choose a layout;
        // any other number leaves the panels as set up in the scene.
        int value = int.Parse(inputValue);
        // The stored rotation is applied before any layout, so all panels share it.
        SetReverse();
        if (value == 360)
        {
            m_starIndex = 0;
            HQ360();
        }
        else if (value == 270)
        {
            m_starIndex = 1;
            HQ270();
        }
        else if (value == 180)
        {
            m_starIndex = 2;
            HQ180();
        }
    }

    void OnEnable()
    {
        // Read on every enable; either value may be null, which LoadModel checks.
        m_Effect = SwitchSceneManager.Instance().m_localEffect;
        m_audio = SwitchSceneManager.Instance().m_localAudio;
        ApplicationMain.GetManager().StartCoroutine(LoadModel());
    }
    /// <summary>
    /// 360度全开
    /// </summary>
    void HQ360()
    {
        // Worked example at width 1080 and scale 1: side is 360 and the offset is 540 - 180 = 360.
        // Each panel is centred 360 from the middle, so it spans 180 to 540 and its outer edge
        // meets the screen edge. Up and down use the same offset vertically.
        float width = Screen.width * m_scale;
        float side = width / 3;
        float offsetLeft = width / 2 - side / 2;
        float offsetLeft2 = width / 2 - side / 2;
        float offsetRight = width / 2 + side / 2;
        float offsetRight2 = width / 2 + side / 2;
        int Len = (int)side;
        m_Obj_left.SetDimensions(Len, Len);
        m_Obj_right.SetDimensions(Len, Len);
        m_Obj_up.SetDimensions(Len, Len);
        m_Obj_down.SetDimensions(Len, Len);
        Vector3 vLeft = new Vector3(-offsetLeft, 0, 0);
        Vector3 vRight = new Vector3(offsetLeft, 0, 0);
        Vector3 vUp = new Vector3(0, offsetLeft2, 0);
        Vector3 vDown = new Vector3(0, -offsetLeft2, 0);
        Vector3 vLeft2 = new Vector3(-offsetRight, 0, 0);
        Vector3 vRight2 = new Vector3(offsetRight, 0, 0);
        Vector3 vUp2 = new Vector3(0, offsetRight2, 0);
        Vector3 vDown2 = new Vector3(0, -offsetRight2, 0);
        m_Obj_left.transform.localPosition = vLeft;
        m_Obj_right.transform.localPosition = vRight;
        m_Obj_up.transform.localPosition = vUp;
        m_Obj_down.transform.localPosition = vDown;
        MoveAnimationManager.Instance().EnterScale(m_Obj_left.gameObject, new Vector3(0, 0, 0), Vector3.one, 1, 0);
        MoveAnimationManager.Instance().EnterScale(m_Obj_right.gameObject, new Vector3(0, 0, 0), Vector3.one, 1, 0);
        MoveAnimationManager.Instance().EnterScale(m_Obj_up.gameObject, new Vector3(0, 0, 0), Vector3.one, 1, 0);
        MoveAnimationManager.Instance().EnterScale(m_Obj_down.gameObject, new Vector3(0, 0, 0), Vector3.one, 1, 0);
    }
    /// <summary>
    /// 270度
    /// </summary>
    void HQ270()
    {
        // Awake sets m_starIndex to 1 before this call, so the left panel is hidden; it is also
        // shrunk below.
        if (m_starIndex == 1)
        {
            m_Obj_left.gameObject.SetActive(false);
        }
        float x = Screen.width;
        float y = Screen.height;

        // Len fits two panels across and three down. For example, at 1920x1080 and scale 1,
        // min(960, 360) gives 360.
        int Len = (int)(Mathf.Min(x / 2, y / 3) * m_scale);
        m_Obj_right.SetDimensions(Len, Len);
        m_Obj_up.SetDimensions(Len, Len);
        m_Obj_down.SetDimensions(Len, Len);

        float offsetX = Len / 2f;
        float offsetY = Len;

        // With Len 360, right is at (180, 0), up at (-180, 360) and down at (-180, -360). Up and
        // down form a column on the left, with the right panel beside its middle.
        Vector3 vRight = new Vector3(offsetX, 0, 0);
        Vector3 vUp = new Vector3(-offsetX, offsetY, 0);
        Vector3 vDown = new Vector3(-offsetX, -offsetY, 0);

        m_Obj_left.transform.localScale = new Vector3(0.001f, 0.001f, 0.001f);
        m_Obj_right.transform.localPosition = vRight;
        m_Obj_up.transform.localPosition = vUp;
        m_Obj_down.transform.localPosition = vDown;
        MoveAnimationManager.Instance().EnterScale(m_Obj_right.gameObject, new Vector3(0, 0, 0), Vector3.one, 1, 0);
        MoveAnimationManager.Instance().EnterScale(m_Obj_up.gameObject, new Vector3(0, 0, 0), Vector3.one, 1, 0);
        MoveAnimationManager.Instance().EnterScale(m_Obj_down.gameObject, new Vector3(0, 0, 0), Vector3.one, 1, 0);
    }
    /// <summary>
    /// 180度
    /// </summary>
    void HQ180()
    {
        if (m_starIndex == 2)
        {
            m_Obj_left.gameObject.SetActive(false);
            m_Obj_right.gameObject.SetActive(false);
            m_Obj_up.gameObject.SetActive(false);
        }
        // Uses the shorter screen side, so the single panel is a square that fits the screen,
        // centred at the origin; 1920x1080 gives 1080.
        float x = Screen.width > Screen.height ? Screen.height : Screen.width;
        int Len = (int)(x * m_scale);
        m_Obj_down.SetDimensions(Len, Len);

        Vector3 vDown = new Vector3(0, 0, 0);

        m_Obj_down.transform.localPosition = vDown;
        m_Obj_left.transform.localScale = new Vector3(0.001f, 0.001f, 0.001f);
        m_Obj_right.transform.localScale = new Vector3(0.001f, 0.001f, 0.001f);
        m_Obj_up.transform.localScale = new Vector3(0.001f, 0.001f, 0.001f);
        MoveAnimationManager.Instance().EnterScale(m_Obj_down.gameObject, new Vector3(0, 0, 0), Vector3.one, 1, 0);
    }
    /// <summary>
    /// 设置图片左右角度
    /// </summary>
    private void SetReverse()
    {
        float angle = 0;
        // QH_Dir is read as degrees and added to each panel's z rotation. A value that fails to
        // parse skips the rotation, and the default "0" leaves it unchanged.
        if (float.TryParse(PlayerPrefs.GetString("QH_Dir", "0"), out angle))
        {
            m_Obj_left.transform.localEulerAngles += new Vector3(0, 0, angle);
            m_Obj_right.transform.localEulerAngles += new Vector3(0, 0, angle);
            m_Obj_up.transform.localEulerAngles += new Vector3(0, 0, angle);
            m_Obj_down.transform.localEulerAngles += new Vector3(0, 0, angle);
        }
    }
    public UITexture m_Obj_left;
    public UITexture m_Obj_right;
    public UITexture m_Obj_up;
    public UITexture m_Obj_down;
    /// <summary>
    /// Muted while separate background audio plays, and unmuted when there is none.
    /// </summary>
    public RenderHeads.Media.AVProVideo.MediaPlayer m_MediaPlayer;

    public Transform m_EffectPar;

    float m_scale;

    float m_starIndex;


    void Update()
    {
        if ((Application.platform == RuntimePlatform.Android && Input.GetKeyDown(KeyCode.Escape)) || Input.GetKeyDown(KeyCode.A))
        {
            // Pending HTTP requests are dropped before leaving, so their replies do not arrive
            // after this view is gone.
            HttpClient.Instance().ClearAllRequest();
            ClickBack();
        }
    }
    /// <summary>
    /// 点击返回
    /// </summary>
    void ClickBack()
    {
        if (Application.platform != RuntimePlatform.WindowsEditor)
        {
            // Orientation is switched back to phone only on devices, not in the Windows editor.
            GameSDK.GameApplication.Initialize().RotateScreen((int)GameSDK.RotateScreenType.PHONE);
        }
        GameObject managerObj = GameObject.Find("ApplicationMain");
        DontDestroyOnLoad(managerObj);

        GameObject mainUI = UI_LoadingManager.Instance().GetGameObject("UI_Main");
        DontDestroyOnLoad(mainUI);
        if (mainUI != null)
        {
            mainUI.SetActive(true);
        }
        GameObject qhVideo = GameObject.Find("QHVideo");
        if (qhVideo != null)
        {
            // Leaving works by destroying the QHVideo object rather than loading a scene; UI_Main
            // is reactivated instead.
            Destroy(qhVideo);
        }
    }
    CYDAVIK_Json.CYDAVIK_Component m_Effect;
    CYDAVIK_Json.CYDAVIK_Component m_audio;
    IEnumerator LoadModel()
    {
        // With background audio, it is requested by path and size and the video is muted;
        // otherwise the video plays its own sound and any background audio is cleared.
        if (m_audio != null)
        {
            AudioManager.Instance().requestBgAudio(m_audio.path, (int)m_audio.fileSize);
            m_MediaPlayer.SetVolume(0);
        }
        else
        {
            m_MediaPlayer.SetVolume(1);
            AudioManager.Instance().clearBgAudio();
        }
        #region 123
        if (m_Effect != null)
        {
            string url = m_Effect.path;
            // Takes the text after the last '/', for example ".../fx/glow.unity3d" gives
            // "glow.unity3d". A URL without '/' gives the whole URL.
            string fileName = url.Substring(url.LastIndexOf('/') + 1, url.Length - url.LastIndexOf('/') - 1);

            string filePath = string.Format("{0}res/{1}/{2}", ResourceManager.Instance().GetSavePath(), "Effect", fileName);
            // A file already cached under res/Effect is loaded directly, so no download is made.
            if (File.Exists(filePath))
            {
                string loadPath = string.Format("Effect/{0}", fileName);
                yield return ApplicationMain.GetManager().StartCoroutine(LoadEffect(loadPath));
            }
            else
            {
                // A .temp file holds a partial download. Its length becomes the start offset, so
                // the download resumes; for example, 40000 bytes of 100000 gives start 40000 and
                // end 100000.
                string tempPath = string.Format("{0}res/{1}/{2}.temp", ResourceManager.Instance().GetSavePath(), "Effect", fileName);


                int star = 0;
                int end = (int)m_Effect.fileSize;

                if (File.Exists(tempPath))
                {
                    FileStream fs = new FileStream(tempPath, FileMode.Open);
                    star = (int)fs.Length;
                    fs.Close();
                }

                FileDownManager.Instance().requestModelDown(m_Effect.path, star, end, "Effect", string.Empty, EffectDownCallBack);
            }
        }
        #endregion
    }
    /// <summary>
    /// Derives the same file name from the finished URL, so the load path matches the file stored
    /// under Effect.
    /// </summary>
    void EffectDownCallBack(string url)
    {
        string fileName = url.Substring(url.LastIndexOf("/") + 1, url.Length - url.LastIndexOf("/") - 1);
        string loadPath = string.Format("Effect/{0}", fileName);
        ApplicationMain.GetManager().StartCoroutine(LoadEffect(loadPath));
    }
    IEnumerator LoadEffect(string path)
    {
        ResourceManager.GameObjectHolder effectHolder = new ResourceManager.GameObjectHolder();

        // The holder is filled by the asset bundle loader; a null object ends the coroutine with
        // nothing shown.
        yield return ApplicationMain.GetManager().StartCoroutine(ResourceManager.Instance().CreateGameObjectAsyncAssetBundle(effectHolder, path, typeof(GameObject), null));
        if (effectHolder.obj == null)
        {
            yield break;
        }

        int index = 0;
        GameObject effect = null;
        if (m_EffectPar.Find("effect") != null)
        {
            // Any earlier "effect" child is destroyed, so only one effect sits under m_EffectPar.
            Destroy(m_EffectPar.Find("effect").gameObject);
        }
        if (index == 0)
        {
            effect = effectHolder.obj;
        }
        else
        {
            effect = Instantiate(effectHolder.obj);
        }
        index++;
        effect.SetActive(true);
        // The effect is moved to the AR layer and placed at the parent's origin at half scale.
        Helper.SetGameObjectLayer(effect, LAYER.AR);
        effect.name = "effect";
        effect.transform.parent = m_EffectPar;
        effect.transform.localPosition = Vector3.zero;
        effect.transform.localEulerAngles = Vector3.zero;
        effect.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
        yield return 0;
    }
    void OnDisable()
    {
        // Stops audio whenever the view is disabled, including on the way back.
        AudioManager.Instance().Stop();

    }
}

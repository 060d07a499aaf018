/*
 * Shows the model data handed over by SwitchSceneManager, with a camera that orbits it, and lets
 * the user take a screenshot, preview it and share it. Start builds the model under this object
 * and hands it to the camera's RotateScale. TakePhoto hides the buttons and schedules
 * CaptureScreenshot2 through ServerTime; the capture writes a PNG to uri, shows it with a scale
 * tween and restores the buttons when the tween ends. ClickShare passes that same file path to the
 * SDK and closes the preview, while ClickBack hands the model data back and loads the ModelShow
 * scene.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using System;
using System.IO;
using CYDAVIK_Json;

public class UI_ARModelWindows : MonoBehaviour {

	// Use this for initialization
	void Start () {
        // Every capture overwrites this one file, and ClickShare and CompressPict both read from
        // this path.
        uri = ResourceManager.Instance().GetSavePath() + "Sceenshot.png";
        m_sharePict = transform.Find("pict/Texture").GetComponent<UITexture>();
        m_return_btn = transform.Find("Sprite").gameObject;
        m_takephone_btn = transform.Find("TakePhone").gameObject;
        m_shareBtn = transform.Find("pict/share").gameObject;

        // The model is built only when the scene switcher holds model data; otherwise nothing
        // loads and the camera gets no RotateScale target.
        m_currentModelData = SwitchSceneManager.Instance().m_localModelData;
        if (m_currentModelData != null)
        {
            Load();
        }
	}
    void Update()
    {
        // Escape is the Android back key; the A key below triggers the same action on any
        // platform.
        if (Application.platform == RuntimePlatform.Android && Input.GetKeyDown(KeyCode.Escape))
        {
            ClickBack();
        }
        if (Input.GetKeyDown(KeyCode.A))
        {
            ClickBack();
        }
    }
    void ClickBack()
    {
        GameObject managerObj = GameObject.Find("ApplicationMain");
        // LoadScene replaces the current scene, so ApplicationMain must be marked here to survive
        // the switch.
        DontDestroyOnLoad(managerObj);

        GameObject mainUI = UI_LoadingManager.Instance().GetGameObject("UI_Main");
        if (mainUI != null)
        {
            // UI_Main is hidden but kept alive, and UI_ModelShow is shown and kept alive, so both
            // are in place in the ModelShow scene.
            mainUI.SetActive(false);
            DontDestroyOnLoad(mainUI);
        }

        GameObject uiModelShow = UI_LoadingManager.Instance().GetGameObject("UI_ModelShow");
        if (uiModelShow != null)
        {
            uiModelShow.SetActive(true);
            DontDestroyOnLoad(uiModelShow);
        }

        // The model data is written back so the ModelShow scene shows the same model.
        SwitchSceneManager.Instance().m_localModelData = m_currentModelData;
        SceneManager.LoadScene("ModelShow");
    }
    void Load()
    {

        GameObject parent = new GameObject("parent");
        parent.transform.parent = transform;
        // The model's parent sits 3 units along this object's local z axis.
        parent.transform.localPosition = new Vector3(0, 0, 3);
        parent.transform.localEulerAngles = new Vector3(0, 0, 0);

        // The "effect" child is used as a template: a copy goes into a new wrapper object, which
        // then gets the LoadModelZip component, and the template stays where it is.
        Transform effectTemplate = transform.Find("effect");
        GameObject effectObj = new GameObject();
        Transform effect = Instantiate(effectTemplate);
        effect.parent = effectObj.transform;
        effect.name = "effect";
        effect.localPosition = Vector3.zero;
        effectObj.transform.parent = parent.transform;
        effectObj.transform.localPosition = Vector3.zero;
        effectObj.transform.localEulerAngles = Vector3.zero;    
        effectObj.transform.localScale = new Vector3(1, 1, 1);
        LoadModelZip loadmodel = effectObj.AddComponent<LoadModelZip>();
        // LoadModelZip calls m_finish when loading completes, which starts the show audio.
        loadmodel.m_finish = PlayShowAudio;

        loadmodel.m_currentModel = m_currentModelData;

        // An existing RotateScale is reused, so repeated loads do not stack components; its target
        // is the wrapper holding the model.
        RotateScale rotateScale = m_cameraParent.GetComponent<RotateScale>();
        if (rotateScale == null)
        {
            rotateScale = m_cameraParent.AddComponent<RotateScale>();
        }
        rotateScale.Distance = 4;
        rotateScale.MaxDistance = 15;
        rotateScale.MinDistance = 1.5f;
        rotateScale.Target = effectObj.transform;
    }
    public GameObject m_cameraParent;
    CYDAVIK_Json.CYDAVIK_ModelData m_currentModelData;
    GameObject m_return_btn;
    GameObject m_takephone_btn;
    float m_couontTime;
    float addtime;

    void TakePhoto()
    {
        // The buttons are hidden first so they do not appear in the capture, and the 0.5 s delay
        // gives the UI time to redraw without them.
        m_return_btn.SetActive(false);
        m_takephone_btn.SetActive(false);
        ServerTime.Instance().RegisterTriggerTime(0.5f, CaptureScreenshot2);

    }
    string uri = string.Empty;
    GameObject m_shareBtn;
    UITexture m_sharePict;
    /// <summary>
    /// Loads an image from a URL after 0.5 s and shows it with the same tween as
    /// CaptureScreenshot2. If the request fails, nothing is shown and the buttons stay as they
    /// were.
    /// </summary>
    IEnumerator GetTexture(string url)
    {
        yield return new WaitForSeconds(0.5f);
        WWW www = new WWW(url);
        yield return www;
        if (www.isDone && www.error == null)
        {
            m_sharePict.mainTexture = www.texture;
            TweenScale ts = m_sharePict.gameObject.GetComponent<TweenScale>();
            if (ts != null) Destroy(ts);
            ts = m_sharePict.gameObject.AddComponent<TweenScale>();
            ts.from = Vector3.one * 0.3f;
            ts.to = Vector3.one;
            ts.duration = 0.6f;
            ts.AddOnFinished(delegate
            {
                m_sharePict.gameObject.SetActive(true);
                m_return_btn.SetActive(true);
                m_takephone_btn.SetActive(true);
                m_shareBtn.SetActive(true);
                UIButtonMessage btnMessage = transform.Find("pict").GetComponent<UIButtonMessage>();
                if (btnMessage != null)
                {
                    btnMessage.enabled = true;
                }
            });
            ts.Play();
        }
    }
    /// <summary>
    /// 分享图片
    /// </summary>
    void ClickShare()
    {
        GameSDK.GameApplication.Initialize().shareInSDK(uri);
        ClosePict();
    }
    void CallBack(string msg)
    {
        // Parses the reply as a message package: a "success" type shares the returned data, and
        // any other type shows an upload-failed prompt.
        CYDAVIK_Json.CYDAVIK_MessagePackage package = SolJSON.Convert.JsonConverter.ToObject<CYDAVIK_Json.CYDAVIK_MessagePackage>(msg);
        Debug.LogError(package.data);
        if (package.message.type.Equals("success"))
        {
            GameSDK.GameApplication.Initialize().shareInSDK(package.data);
        }
        else
        {
            PromptManager.Instance().AddPrompt("图片上传失败!");
        }
    }
    void OnDisable()
    {
        if (AudioManager.Instance() != null)
        {
            AudioManager.Instance().Stop();
        }
        // Hiding the preview here is why CaptureScreenshot2 turns it back on.
        m_sharePict.gameObject.SetActive(false);
    }

    void PlayShowAudio(GameObject obj)
    {
        AudioManager.Instance().PlayShowAudio();
    }
    void ClosePict()
    {
        transform.Find("pict").gameObject.SetActive(false);
        // The preview texture is created at runtime, so it is destroyed here to free its memory
        // before the reference is cleared.
        if (m_sharePict.mainTexture != null) Destroy(m_sharePict.mainTexture);
        m_sharePict.mainTexture = null;
        m_shareBtn.SetActive(false);
    }

    void CaptureScreenshot2()
    {
        if (File.Exists(uri))
        {
            // The previous capture is removed before the new one is written to the same path.
            File.Delete(uri);
        }
        // The trigger removes itself from ServerTime so it does not stay registered after the
        // capture.
        ServerTime.Instance().UnRegisterTriggerTime(CaptureScreenshot2);
        Texture2D tex = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        // Copies the whole screen from the current render target into the texture. RGB24 drops
        // alpha, and Apply uploads the pixels.
        tex.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        tex.Apply();

        byte[] photoBytes = tex.EncodeToPNG();

      
        // Writes the PNG to uri, the file that CompressPict and ClickShare later use.
        File.WriteAllBytes(uri, photoBytes);
        Debug.Log(string.Format("截屏了一张图片: {0}", uri));

        transform.Find("pict").gameObject.SetActive(true);
        // OnDisable hides the preview texture; the tween below only runs while it is active.
        m_sharePict.gameObject.SetActive(true);

        // The in-memory texture is shown directly, so the preview does not wait for the file to be
        // read back. A capture still shown is released first.
        if (m_sharePict.mainTexture != null) Destroy(m_sharePict.mainTexture);
        m_sharePict.mainTexture = tex;
        TweenScale ts = m_sharePict.gameObject.GetComponent<TweenScale>();
        if (ts != null) Destroy(ts);
        ts = m_sharePict.gameObject.AddComponent<TweenScale>();
        ts.from = Vector3.one * 0.3f;
        ts.to = Vector3.one;
        ts.duration = 0.6f;
        ts.AddOnFinished(delegate
        {
            // The file is compressed only after the tween ends, and the hidden buttons come back
            // at the same point.
            GameSDK.GameApplication.Initialize().CompressPict(uri);
            m_sharePict.gameObject.SetActive(true);
            m_return_btn.SetActive(true);
            m_takephone_btn.SetActive(true);
            m_shareBtn.SetActive(true);
            UIButtonMessage btnMessage = transform.Find("pict").GetComponent<UIButtonMessage>();
            if (btnMessage != null)
            {
                btnMessage.enabled = true;
            }
        });
        ts.Play();
    }
}

/*
 * Shows the model stored in SwitchSceneManager through its own camera and lets the user switch to
 * AR, VR or an HQ view, or go back to the main screen. Start fills the feature popup and calls
 * LoadMdoel. LoadMdoel builds a root object in front of the camera with a copy of the "effect"
 * child, aims RotateScale at it and attaches LoadModelZip to download and load the model. OnEnable
 * and OnDisable switch the model camera on and off and set the UI camera's clear flags to match.
 * Scene changes keep ApplicationMain alive with DontDestroyOnLoad and hand the model over through
 * SwitchSceneManager.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using CYDAVIK_Json;

public class UI_ModelShow : MonoBehaviour
{
    public GameObject m_Camera;
    public UI_HQWindows m_HQShowView;

    public string URL;
    public GameObject m_waitingObj;

    private CYDAVIK_ModelData m_currentModel;
    private UIPopupList m_popupList;

    private string m_localModelPath;

    private Transform m_effect;

    private UILabel m_modelName;

    /// <summary>
    /// Runs before Start, so the name label exists when LoadMdoel writes the model name.
    /// </summary>
    void Awake()
    {
        m_modelName = transform.Find("btnList/name/value").GetComponent<UILabel>();
    }

    void Start()
    {
        // m_effect must be found before LoadMdoel, which instantiates a copy of it.
        m_effect = transform.Find("effect");

        m_popupList = transform.Find("btnList/featrue_list").GetComponent<UIPopupList>();
        m_popupList.AddItem("AR");
        m_popupList.AddItem("VR");
        EventDelegate del = new EventDelegate(SetCurrentSelection);
        m_popupList.m_offset = Vector3.down * 15f;
        m_popupList.onChange.Add(del);

        // Model chosen on the previous screen; a null value loads nothing.
        m_currentModel = SwitchSceneManager.Instance().m_localModelData;
        LoadMdoel(m_currentModel);
    }


    /// <summary>
    /// A localized popup compares the translated text, so the HQ entry matches through its hq_name
    /// translation while AR and VR match literally.
    /// </summary>
    void SetCurrentSelection()
    {
        if (UIPopupList.current != null)
        {
            string value = (UIPopupList.current.isLocalized) ? Localization.Get(UIPopupList.current.value) : UIPopupList.current.value;
            if (value.Equals(Localization.Get("hq_name")))
            {
                ClickHQ();
            }
            else if (value.Equals("AR"))
            {
                ClickAR();
            }
            else if (value.Equals("VR"))
            {
                ClickVR();
            }
        }
    }

    /// <summary>
    /// Flips the arrow icon: a z angle above 180 becomes 90 and anything else becomes -90, e.g. 270
    /// turns to 90 and 90 turns to -90.
    /// </summary>
    void ClickPuspList()
    {
        if (UIPopupList.current != null)
        {
            Transform icon = UIPopupList.current.transform.Find("icon");
            if (icon != null)
            {
                float angle = icon.localEulerAngles.z;
                angle = angle > 180 ? 90 : -90;
                icon.localEulerAngles = new Vector3(0, 0, angle);
            }
        }
    }

    void OnEnable()
    {
        // With clear flags set to Nothing the UI camera does not wipe the model camera's image, so
        // the UI is drawn over it.
        UICamera.mainCamera.clearFlags = CameraClearFlags.Nothing;
        m_Camera.SetActive(true);
    }

    void OnDisable()
    {
        // Null checks let this run after these objects are already destroyed.
        if (m_Camera != null)
        {
            m_Camera.SetActive(false);
        }
        if (UICamera.mainCamera != null)
        {
            UICamera.mainCamera.clearFlags = CameraClearFlags.SolidColor;
        }
    }

    /// <summary>
    /// Needs m_modelName and m_effect, so it works only after Awake and Start have found them.
    /// </summary>
    public void LoadMdoel(CYDAVIK_ModelData model)
    {
        if (model == null)
            return;
        m_currentModel = model;
        m_modelName.text = model.name;
        GameObject modelRoot = new GameObject();
        Transform effectCopy = Instantiate(m_effect);
        effectCopy.parent = modelRoot.transform;
        effectCopy.name = "effect";
        effectCopy.localPosition = Vector3.zero;
        effectCopy.localScale = Vector3.one;

        modelRoot.transform.parent = m_Camera.transform.parent;
        // Placed 3 units forward, matching the RotateScale Distance below.
        modelRoot.transform.localPosition = new Vector3(0F, 0, 3);
        modelRoot.transform.localEulerAngles = Vector3.zero;
        modelRoot.transform.localScale = new Vector3(1, 1, 1);
        
        // Reuses an existing RotateScale on the camera, so repeated loads do not stack components.
        RotateScale rotate = m_Camera.GetComponent<RotateScale>();
        if (rotate == null)
        {
            rotate = m_Camera.AddComponent<RotateScale>();
        }
        rotate.Distance = 3f;
        rotate.MaxDistance = 15f;
        rotate.MinDistance = 1.5f;
        rotate.Target = modelRoot.transform;

        // AddComponent runs Start only later, so these fields are set before LoadModelZip.Start
        // reads m_currentModel and calls Load.
        LoadModelZip localModelZip = modelRoot.AddComponent<LoadModelZip>();
        localModelZip.m_currentModel = model;
        localModelZip.m_waitingObj = m_waitingObj;
    }

    void Update()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // Pending HttpClient requests are dropped before leaving the screen.
                HttpClient.Instance().ClearAllRequest();
                ClickBack();
            }
        }
    }

    /// <summary>
    /// Clears the shared model, keeps ApplicationMain and UI_Main alive across scene loads and
    /// shows UI_Main, then destroys the model view, taken from UI_LoadingManager when registered
    /// there and otherwise found by the name "ModelShow".
    /// </summary>
    void ClickBack()
    {
        SwitchSceneManager.Instance().m_localModelData = null;
        GameObject managerObj = GameObject.Find("ApplicationMain");
        DontDestroyOnLoad(managerObj);
        GameObject mainView = UI_LoadingManager.Instance().GetGameObject("UI_Main");
        DontDestroyOnLoad(mainView);
        mainView.SetActive(true);
        GameObject modelView = UI_LoadingManager.Instance().GetGameObject("UI_ModelShow");
        if (modelView == null)
        {
            modelView = GameObject.Find("ModelShow");
            if (modelView != null)
            {
                Destroy(modelView);
            }
        }
        else
        {
            UI_LoadingManager.Instance().RemoveGameObject("UI_ModelShow");
        }
        if (modelView != null)
        {
            Destroy(modelView);
        }
    }

    void ClickHQ()
    {
        if (m_HQShowView != null)
        {
            // This object is deactivated first, so the HQ coroutine runs on the application
            // manager; the HQ view receives this object as m_switchObj.
            gameObject.SetActive(false);
            ApplicationMain.GetManager().StartCoroutine(m_HQShowView.LoadModel(m_currentModel, null, null));
            m_HQShowView.gameObject.SetActive(true);
            m_HQShowView.m_switchObj = gameObject;
        }
    }

    void ClickVR()
    {
        GameObject managerObj = GameObject.Find("ApplicationMain");
        DontDestroyOnLoad(managerObj);
        // The model reaches the next scene through SwitchSceneManager.
        SwitchSceneManager.Instance().m_localModelData = m_currentModel;
        ApplicationMain.GetManager().StartCoroutine(LoadScene());
    }

    private IEnumerator LoadScene()
    {
        // Waits for the end of the frame, then rotates the screen to landscape (skipped in the
        // Windows editor) and loads the VR scene.
        yield return new WaitForEndOfFrame();

        if (Application.platform != RuntimePlatform.WindowsEditor)
        {
            GameSDK.GameApplication.Initialize().RotateScreen((int)GameSDK.RotateScreenType.LANDSCAPE);
        }
        UnityEngine.SceneManagement.SceneManager.LoadScene("VR");
    }

    void ClickAR()
    {
        GameObject managerObj = GameObject.Find("ApplicationMain");
        DontDestroyOnLoad(managerObj);
        SwitchSceneManager.Instance().m_localModelData = m_currentModel;
        // Loads LocalAR at once, without the landscape rotation that VR uses.
        UnityEngine.SceneManagement.SceneManager.LoadScene("LocalAR");
    }

    void HiddenView()
    {
        this.gameObject.SetActive(false);
    }

    void ShowView()
    {
        this.gameObject.SetActive(true);
    }
    void ClickShare()
    {
        // Product page url built from the model's sn; the share call also gets the image url and
        // the name shown on screen.
        string url = string.Format("{0}/shop/products/view/{1}.jhtml", Config.URL, m_currentModel.sn);
        GameSDK.GameApplication.Initialize().shareUrl(url, m_currentModel.image,m_modelName.text);
    }

}

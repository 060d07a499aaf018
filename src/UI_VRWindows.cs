/*
 * Shows the model chosen before this scene on a rotating holder and goes back to the ModelShow
 * scene on Back. Start sets 60 fps and, if SwitchSceneManager holds model data, Load builds the
 * holder. Escape on Android, or A on any platform, calls ClickBack, which sets 30 fps and runs
 * LoadScene.
 */
using UnityEngine;
using System.Collections;
using GameSDK;
using UnityEngine.SceneManagement;
using CYDAVIK_Json;

public class UI_VRWindows : MonoBehaviour
{
    private GameObject m_modelObj;
    private CYDAVIK_ModelData m_currentModelData;

    //start=====================
    void Start()
    {
        Application.targetFrameRate = 60;
        m_currentModelData = SwitchSceneManager.Instance().m_localModelData;

		if (m_currentModelData != null)
        {
            Load();
        }
    }

    void Update()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                ClickBack();
            }
        }
        if (Input.GetKeyDown(KeyCode.A))
        {
            ClickBack();
        }
    }

    //back=========================
    void ClickBack()
    {
        if (Application.platform != RuntimePlatform.WindowsEditor)
        {
            // Outside the Windows editor the screen is turned back to phone orientation first.
            GameApplication.Initialize().RotateScreen((int)RotateScreenType.PHONE);
        }
         Application.targetFrameRate = 30;
         // The coroutine runs on the manager's object, which LoadScene marks to survive the scene
         // change; this window's object gets no such mark.
         ApplicationMain.GetManager().StartCoroutine(LoadScene());
    }

    IEnumerator LoadScene()
    {
        yield return new WaitForEndOfFrame();

        // ApplicationMain, the hidden UI_Main and the shown UI_ModelShow are all kept across the
        // load.
        GameObject main = GameObject.Find("ApplicationMain");
        DontDestroyOnLoad(main);

        GameObject mainUI = UI_LoadingManager.Instance().GetGameObject("UI_Main");
        if (mainUI != null)
        {
            mainUI.SetActive(false);
            DontDestroyOnLoad(mainUI);
        }


        GameObject modelShow = UI_LoadingManager.Instance().GetGameObject("UI_ModelShow");
        if (modelShow != null)
        {
            modelShow.SetActive(true);
            DontDestroyOnLoad(modelShow);
        }

        // Writes the data back so the next scene finds the same model.
        SwitchSceneManager.Instance().m_localModelData = m_currentModelData;

        SceneManager.LoadScene("ModelShow");
    }

    //load===============
    void Load()
    {
        Transform cube = transform.Find("Cube");

        GameObject newObj = new GameObject();
      
        Transform effectTemplate = transform.Find("effect");
        // The holder carries its own copy of the "effect" child, reset to the holder's origin.
        Transform copyEffect = Transform.Instantiate(effectTemplate);
        copyEffect.parent = newObj.transform;
        copyEffect.name = "effect";
        copyEffect.localPosition = Vector3.zero;
        newObj.transform.parent = cube;
        newObj.transform.localPosition = Vector3.zero;
        newObj.transform.localEulerAngles = Vector3.zero;
        // The holder sits at Cube's origin with no rotation, scaled 3 times.
        newObj.transform.localScale = Vector3.one * 3;

        newObj.AddComponent<Rotate360>();
        LoadModelZip loadModel = newObj.AddComponent<LoadModelZip>();
        // Start of a component added this way runs later, so this value is already set by then.
        loadModel.m_currentModel = m_currentModelData;
    }
}

/*
 * Downloads one model bundle through FileDownManager, shows percent progress on a waiting label,
 * then loads it as an asset bundle and attaches it under this object. Start calls Load, which
 * builds the server url and local paths, removes an older archive and starts fileDown. While the
 * download runs, Update polls FileDownManager for progress, and the completion callback starts
 * LoadModel on the application manager. LoadModel places and scales the model, shows the "effect"
 * child and calls m_finish, and one second later ShowGameobject hides the effect and removes this
 * component.
 */
using UnityEngine;
using System.Collections;
using System;
using System.IO;

using Ionic.Zip;

using CYDAVIK_Json;

public class LoadFBXZip : MonoBehaviour
{
    public CYDAVIK_ModelData m_currentModel;
    public GameObject m_waitingObj;

    public delegate void LoadMoelZipFinish(GameObject gameobject);

    public LoadMoelZipFinish m_finish;
    public Transform m_reflectProbe;

    private UILabel m_progressLabel;

    private string URL = string.Empty;

    private string[] dependencies = new string[1];

    private string objfile = string.Empty;

    /// <summary>
    /// Cleared once progress reaches 100%, which stops Update's polling.
    /// </summary>
    private bool m_downLoading = true;

    private int m_fileSize = 0;
    private string zipName = string.Empty;

    private Transform m_effect;


    /// <summary>
    /// Both the downward offset and the scale of the model; stays 0 (scale 1) unless the archive
    /// name is numeric.
    /// </summary>
    private float m_modelOffset = 0f;

    /// <summary>
    /// Nothing is loaded if m_currentModel is still null when Start runs.
    /// </summary>
    void Start()
    {
        dependencies[0] = string.Empty;
        objfile = string.Empty;
        if (m_waitingObj != null)
        {
            // The waiting object needs a child "Box/Label" carrying a UILabel.
            m_progressLabel = m_waitingObj.transform.Find("Box/Label").GetComponent<UILabel>();
        }
        if (m_currentModel != null)
        {
            Load(m_currentModel.path);
        }
    }

    void checkLoadOver()
    {
        if (dependencies[0] == string.Empty)
            return;

        if (objfile == string.Empty)
            return;
        ApplicationMain.GetManager().StartCoroutine(LoadModel(objfile, dependencies));
    }

    // Update is called once per frame
    void Update()
    {
        // Polls only while the waiting object is shown and the download is still marked as
        // running.
        if (m_waitingObj != null && m_waitingObj.activeSelf && m_downLoading)
        {
            // Replaces the 1024 set by fileDown with the content length FileDownManager last saw
            // from any request.
            m_fileSize = FileDownManager.Instance().getCurrentLength();
            if (m_progressLabel != null && m_fileSize > 0)
            {
                int size = FileDownManager.Instance().getCurrentDownSize(URL);
                // Nothing has been written for this url yet, so the label keeps its previous text.
                if (size <= 0)
                {
                    return;
                }
                // E.g. 512 of 2048 bytes gives 25; the float casts keep the division from
                // truncating to 0.
                int progress = (int)((float)(size) / (float)m_fileSize * 100f);
                if (progress >= 100)
                {
                    m_fileSize = 0;
                    m_downLoading = false;
                }
                m_progressLabel.text = string.Format("{0}%", progress);
            }
        }
    }

    public void Load(string url)
    {
        // Builds "<Config.URL>/FileDownload?uri=<path>", then turns every backslash in the whole
        // url into '/'.
        url = string.Format("{0}/FileDownload?uri={1}", Config.URL, url);
        url = url.Replace('\\', '/');
        URL = url;
        if (m_waitingObj != null)
        {
            WaitingManager.Instance().DisplayWaiting(m_waitingObj, "LoadModelZip", 0f);
        }
        // Last url segment, e.g. path "m/12.zip" gives zipName "12.zip".
        zipName = url.Substring(url.LastIndexOf("/") + 1, url.Length - url.LastIndexOf("/") - 1);
        string zipFilePath = string.Format("{0}res/{1}/{2}", ResourceManager.Instance().GetSavePath(), "Model", zipName);
        string zipTempPath = string.Format("{0}res/{1}/{2}.temp", ResourceManager.Instance().GetSavePath(), "Model", zipName);

        // The archive name needs a '.'; without one LastIndexOf returns -1 and Substring throws.
        string dicName = zipName.Substring(0, zipName.LastIndexOf('.'));
        string dicPath = string.Format("{0}res/{1}/{2}", ResourceManager.Instance().GetSavePath(), "Model", dicName);

        // GetFileNameWithoutExtension drops one more extension: dicName "12" stays "12", parses,
        // and sets the offset to 0.5, while "car.v2" gives "car" and keeps 0.
        string stem = Path.GetFileNameWithoutExtension(dicName);
        int stemNumber = 0;
        if (int.TryParse(stem, out stemNumber))
        {
            m_modelOffset = 0.5f;
        }
        // A finished archive left by an earlier run is deleted before anything is loaded.
        if (File.Exists(zipFilePath))
        {
            deleteOldZip(url, dicPath, zipFilePath, zipTempPath);
        }
        // Only an existing file at the folder path skips the download; otherwise fileDown starts
        // it.
        if (File.Exists(dicPath))
        {
            return;
        }
        else
        {
            fileDown(url, zipTempPath);
        }
    }

    /// <summary>
    /// 删除旧的zip文件.
    /// </summary>
    private void deleteOldZip(string url, string dicPath, string zipFilePath, string zipTempPath)
    {
        if (File.Exists(zipFilePath))
        {
            File.Delete(zipFilePath);
        }
        else
        {
            fileDown(url, zipTempPath);
        }
    }

    /// <summary>
    /// begin is the length of any partial .temp file, which the write handler appends to; end is
    /// passed as 1024, and m_fileSize holds 1024 until Update reads the real content length.
    /// </summary>
    private void fileDown(string url, string zipTempPath)
    {
        int begin = 0;
        int end = 1024;
        m_fileSize = end;
        if (File.Exists(zipTempPath))
        {
            FileStream stream = new FileStream(zipTempPath, FileMode.Open);
            begin = (int)stream.Length;
            stream.Close();
        }
        // "Model" becomes the res/ subfolder of the .temp file; an empty md5 is passed.
        FileDownManager.Instance().requestModelDown(url, begin, end, "Model", string.Empty, fileDownCallBack);
    }

    /// <summary>
    /// Ignores the url and loads the bundle "Model/&lt;zipName&gt;" with no dependencies; the
    /// coroutine runs on the application manager rather than on this component.
    /// </summary>
    private void fileDownCallBack(string url)
    {
        m_fileSize = 0;
        ApplicationMain.GetManager().StartCoroutine(LoadModel("Model/" + zipName, null));
    }


    /// <summary>
    /// The waiting UI is hidden whether or not loading succeeds; on failure a prompt is shown and
    /// this component stays in place.
    /// </summary>
    private IEnumerator LoadModel(string path, string[] dependencies)
    {
        if (m_progressLabel != null)
        {
            m_progressLabel.text = Localization.Get("loading_center");
        }
        ResourceManager.GameObjectHolder holder = new ResourceManager.GameObjectHolder();
        // Waits for ResourceManager to fill holder.obj, which stays null when loading fails.
        yield return ApplicationMain.GetManager().StartCoroutine(ResourceManager.Instance().CreateGameObjectAsyncAssetBundle(holder, path, typeof(GameObject), dependencies));
        if (m_waitingObj != null)
        {
            WaitingManager.Instance().HiddenWaiting(m_waitingObj, "LoadModelZip");
        }
        if (holder.obj == null)
        {
            PromptManager.Instance().AddPrompt(Localization.Get("load_model_error"));
            yield break;
        }

        GameObject modelObj = holder.obj;

        modelObj.name = path;
        Helper.SetGameObjectLayer(modelObj, LAYER.ModelShow);

        // Parented to this object, lowered by m_modelOffset, with its rotation reset; a numeric
        // archive name gives a drop of 0.5 and a scale of 0.5.
        modelObj.transform.parent = transform;
        modelObj.transform.localPosition = new Vector3(0f, -m_modelOffset, 0f);
        modelObj.transform.localEulerAngles = new Vector3(0f, 0f, 0);
        // With the default offset of 0 the model keeps its own scale.
        modelObj.transform.localScale = m_modelOffset > 0f ? Vector3.one * m_modelOffset : Vector3.one;

        m_effect = transform.Find("effect");
        if (m_effect != null)
        {
            m_effect.gameObject.SetActive(true);
        }

        // The model needs a child named "body"; Find returns null otherwise and AddComponent
        // throws.
        Transform body = modelObj.transform.Find("body");
        body.gameObject.AddComponent<PlayAction>();

        if (m_finish != null)
        {
            // m_finish receives this root object, not the loaded model.
            m_finish(gameObject);
        }
        // ShowGameobject runs once, about one second later.
        ServerTime.Instance().RegisterTriggerTime(1f, ShowGameobject);
    }
    /// <summary>
    /// Unregisters itself first so the timer does not fire again, then hides the effect and
    /// destroys only this component, leaving the model under the root.
    /// </summary>
    private void ShowGameobject()
    {
        ServerTime.Instance().UnRegisterTriggerTime(ShowGameobject);
        if (m_effect != null)
        {
            m_effect.gameObject.SetActive(false);
        }
        Destroy(this);
    }
}

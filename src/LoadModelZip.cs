/*
 * Downloads a zipped model through FileDownManager, unpacks it into res/Model/<archive name>, and
 * loads the model file inside as an asset bundle with one texture dependency. Load picks the path:
 * an archive on disk is unpacked, an unpacked folder is scanned for a .swx or .obj model and a
 * "_d" diffuse image, and a missing folder starts a download whose completion calls Load again.
 * The model path fills objfile and the texture path fills dependencies[0]; checkLoadOver starts
 * LoadModel only once both are set, with the model's icon image fetched through HttpClient as the
 * fallback texture. LoadModel scales small meshes, unifies materials, places a shadow, calls
 * m_finish and later removes this component.
 */
using UnityEngine;
using System.Collections;
using System;
using System.IO;
using System.Text;

using Ionic.Zip;

using CYDAVIK_Json;

public class LoadModelZip : MonoBehaviour
{
    public CYDAVIK_ModelData m_currentModel;
    public GameObject m_waitingObj;

    public delegate void LoadMoelZipFinish(GameObject gameobject);

    public LoadMoelZipFinish m_finish;

    private UILabel m_progressLabel;

    private string URL = string.Empty;

    /// <summary>
    /// One slot holding the texture bundle path; empty means not known yet and holds back
    /// checkLoadOver.
    /// </summary>
    private string[] dependencies = new string[1];

    /// <summary>
    /// Model bundle path; empty means not known yet.
    /// </summary>
    private string objfile = string.Empty;

    /// <summary>
    /// Cleared once progress reaches 100%, which ends Update's polling.
    /// </summary>
    private bool m_downLoading = true;

    private int m_fileSize = 0;

    private Transform m_effect;

    // Use this for initialization
    void Start()
    {
        // Load runs only if m_currentModel was assigned before Start; UI_ModelShow sets it right
        // after AddComponent.
        dependencies[0] = string.Empty;
        objfile = string.Empty;
        if (m_waitingObj != null)
        {
            m_progressLabel = m_waitingObj.transform.Find("Box/Label").GetComponent<UILabel>();
        }
        if (m_currentModel != null)
        {
            Load(m_currentModel.path);
        }
    }

    /// <summary>
    /// The icon is cached under res/Icon with the url's extension replaced by Config.iconExtension.
    /// </summary>
    private void LoadImage()
    {
        string imgUrl = string.Empty;
        if (m_currentModel != null && m_currentModel.image != null)
        {
            imgUrl = m_currentModel.image;
        }
        string imgName = imgUrl.Substring(imgUrl.LastIndexOf("/") + 1, imgUrl.Length - imgUrl.LastIndexOf("/") - 1);
        imgName = Path.ChangeExtension(imgName, Config.iconExtension);
        string pngName = string.Format("{0}res/Icon/{1}", ResourceManager.Instance().GetSavePath(), imgName);
        // A cached icon becomes the dependency at once; otherwise requestImage fills it in when
        // HttpClient delivers the bytes.
        if (File.Exists(pngName))
        {
            dependencies[0] = string.Format("{0}/{1}", "Icon", imgName);
            this.checkLoadOver();
        }
        else
        {
            HttpClient.Instance().RegisterEvent(imgUrl, requestImage);
            HttpClient.Instance().AsyncHttpGetFile(imgUrl);
        }
    }

    /// <summary>
    /// Writes the received bytes to res/Icon under the same renamed file name LoadImage checks, so
    /// a later load finds it cached, then retries checkLoadOver.
    /// </summary>
    void requestImage(HttpClient.Message msg)
    {
        string url = msg.url;
        string imgName = url.Substring(url.LastIndexOf("/") + 1, url.Length - url.LastIndexOf("/") - 1);
        imgName = Path.ChangeExtension(imgName, Config.iconExtension);
        string path = string.Format("{0}res/{1}", ResourceManager.Instance().GetSavePath(), "Icon");
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        path += "/" + imgName;
        dependencies[0] = string.Format("{0}/{1}", "Icon", imgName);
        File.WriteAllBytes(path, msg.b_result);

        this.checkLoadOver();
    }

    /// <summary>
    /// Called from both the folder scan and the icon paths; starts LoadModel only when objfile and
    /// dependencies[0] are both set.
    /// </summary>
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
        if (m_waitingObj != null && m_downLoading)
        {
            m_fileSize = FileDownManager.Instance().getCurrentLength();
            if (m_progressLabel != null && m_fileSize > 0)
            {
                int size = FileDownManager.Instance().getCurrentDownSize(URL);
                // A url with nothing written yet gives a size of 0 and shows 0%; e.g. 300 of 1200
                // bytes shows 25%.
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

    void Load(string url)
    {
        // Backslashes are replaced in the model path before it is appended to
        // "<Config.URL>/upload/".
        url = url.Replace('\\', '/');
        url = string.Format("{0}/upload/{1}", Config.URL, url);
        URL = url;
        string zipName = url.Substring(url.LastIndexOf("/") + 1, url.Length - url.LastIndexOf("/") - 1);
        string zipFilePath = string.Format("{0}res/{1}/{2}", ResourceManager.Instance().GetSavePath(), "Model", zipName);
        string zipTempPath = string.Format("{0}res/{1}/{2}.temp", ResourceManager.Instance().GetSavePath(), "Model", zipName);

        // The archive name needs a '.'; e.g. "car.zip" gives the folder res/Model/car.
        string dicName = zipName.Substring(0, zipName.LastIndexOf('.'));
        string dicPath = string.Format("{0}res/{1}/{2}", ResourceManager.Instance().GetSavePath(), "Model", dicName);
        // An archive on disk, left by an earlier run or just renamed from .temp, is unpacked and
        // deleted before the folder check below.
        if (File.Exists(zipFilePath))
        {
            unzipFile(url, dicPath, zipFilePath, zipTempPath);
        }
        if (Directory.Exists(dicPath))
        {
            // Each file name is cut to the text after its last '/'; matching uses Contains, and
            // when several files match, the last one in GetFiles order wins.
            string[] files = Directory.GetFiles(dicPath, "*.*");
            string objPath = string.Empty;
            for (int i = 0; i < files.Length; i++)
            {
                string file = files[i];
                file = file.Replace('\\', '/');
                file = file.Substring(file.LastIndexOf("/") + 1, file.Length - file.LastIndexOf("/") - 1);
                if (file.Contains(".swx") || file.Contains(".obj"))
                {
                    objfile = file;
                }
                else if (file.Contains("_d.jpg") || file.Contains("_d.png"))
                {
                    // E.g. files car.obj and car_d.png give objfile "car.obj" and dependencies[0]
                    // "Model/car/car_d.png".
                    dependencies[0] = string.Format("{0}/{1}/{2}", "Model", dicName, file);
                }
            }
            if (objfile != string.Empty)
            {
                // Turns the bare file name into a bundle path relative to res/, e.g.
                // "Model/car/car.obj".
                objfile = string.Format("Model/{0}/{1}", dicName, objfile);
                // With no diffuse file in the folder the model's icon is the texture.
                if (dependencies[0] == string.Empty)
                    LoadImage();
                else
                    this.checkLoadOver();
            }
            else
            {
                // No model file in the folder: the waiting UI is hidden, a prompt is shown and
                // nothing is loaded.
                WaitingManager.Instance().HiddenWaiting(m_waitingObj, "LoadModelZip");
                PromptManager.Instance().AddPrompt("当前状态不支持改类型");
            }
        }
        else
        {
            // No folder yet, so the archive is downloaded; fileDownCallBack calls Load again when
            // it completes.
            fileDown(url, zipTempPath);
        }
    }

    /// <summary>
    /// 解压zipFile.
    /// </summary>
    private void unzipFile(string url, string dicPath, string zipFilePath, string zipTempPath)
    {
        //若已存在文件夹则删除
        if (Directory.Exists(dicPath))
        {
            // An earlier unpacked folder is removed so files from an older archive do not mix with
            // this one.
            Directory.Delete(dicPath, true);
        }

        if (File.Exists(zipFilePath))
        {
            try
            {
                if (!Directory.Exists(dicPath))
                {
                    Directory.CreateDirectory(dicPath);
                }
                ReadOptions options = new ReadOptions();
                // Entry names are read as UTF-8.
                options.Encoding = Encoding.UTF8;
                using (ZipFile zip = ZipFile.Read(zipFilePath, options))
                {
                    float allSize = new FileInfo(zipFilePath).Length;
                    foreach (ZipEntry e in zip)
                    {
                        if (e.IsDirectory)
                        {
                            string folderPath = dicPath + "/" + e.FileName;
                            // Entries whose resolved path falls outside the target folder, such as
                            // names with "../", are skipped.
                            if (!IsInsideFolder(dicPath, folderPath))
                            {
                                continue;
                            }
                            if (!Directory.Exists(folderPath))
                            {
                                Directory.CreateDirectory(folderPath);
                            }
                        }
                        else
                        {
                            string path = dicPath + "/" + e.FileName;
                            if (!IsInsideFolder(dicPath, path))
                            {
                                continue;
                            }
                            if (File.Exists(path))
                            {
                                // The old file is deleted first because File.OpenWrite does not
                                // truncate, so a shorter new file would keep the old trailing
                                // bytes.
                                File.Delete(path);
                            }
                            using (FileStream fs = File.OpenWrite(path))
                            {
                                e.Extract(fs);
                            }
                            System.Threading.Thread.Sleep(1);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Extraction errors are only logged; the archive is still deleted below, and the
                // folder may hold only some of the entries.
                Helper.LogError(e.ToString());
            }
            File.Delete(zipFilePath);
        }
        else
        {
            fileDown(url, zipTempPath);
        }
    }

    /// <summary>
    /// Resolves both paths and compares with a trailing separator: base /s/Model/car rejects
    /// /s/Model/car/../x.obj (resolved to /s/Model/x.obj) and /s/Model/car2/a, and accepts
    /// /s/Model/car/a.obj; the comparison is ordinal, so case must match.
    /// </summary>
    private static bool IsInsideFolder(string baseDir, string path)
    {
        string root = Path.GetFullPath(baseDir).TrimEnd('/', '\\') + Path.DirectorySeparatorChar;
        string full = Path.GetFullPath(path);
        return full.StartsWith(root, StringComparison.Ordinal);
    }

    /// <summary>
    /// begin is the size of any partial .temp file, which the write handler appends to; m_fileSize
    /// holds the 1024 passed as end until Update reads the real content length.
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
        FileDownManager.Instance().requestModelDown(url, begin, end, "Model", string.Empty, fileDownCallBack);
    }

    /// <summary>
    /// Calls Load with the url it was given; Load takes the local paths from its last segment, and
    /// by now the .temp has been renamed to the archive, so this pass unpacks and scans it.
    /// </summary>
    private void fileDownCallBack(string url)
    {
        m_fileSize = 0;
        Load(url);
    }

    /// <summary>
    /// The waiting UI is hidden whatever the result; a null object ends with a prompt, and a model
    /// without a MeshFilter ends early, so m_finish never runs and the component is not removed.
    /// </summary>
    IEnumerator LoadModel(string path, string[] dependencies)
    {
        if (m_progressLabel != null)
        {
            m_progressLabel.text = Localization.Get("loading_center");
        }
        ResourceManager.GameObjectHolder holder = new ResourceManager.GameObjectHolder();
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

        modelObj.transform.parent = transform;
        modelObj.transform.localPosition = new Vector3(0f, 0f, 0f);
        modelObj.transform.localEulerAngles = new Vector3(0f, 0f, 0);
        MeshFilter meshFilter = modelObj.GetComponentInChildren<MeshFilter>();
        if (meshFilter == null)
            yield break;
        // Reading .mesh gives the filter its own mesh copy; bounds are divided by 100, so the 0.7
        // below means 70 mesh units.
        Vector3 meshSize = meshFilter.mesh.bounds.size;
        meshSize /= 100f;

        m_effect = transform.Find("effect");
        if (m_effect != null)
        {
            m_effect.gameObject.SetActive(true);
        }

        float appliedScale = 1;
        // Only meshes under 70 units on every axis are enlarged: bounds 20 x 40 x 10 give 0.2, 0.4
        // and 0.1, reciprocals 5, 2.5 and 10, and scale 2.5, bringing the longest side to 1.0 in
        // these units.
        if (meshSize.x < 0.7f && meshSize.y < 0.7f && meshSize.z < 0.7f)
        {
            float x = 1 / meshSize.x;
            float y = 1 / meshSize.y;
            float z = 1 / meshSize.z;
            float scale = Math.Min(x, y);
            scale = Math.Min(scale, z);
            // The applied scale, z included; it is used for the shadow offset.
            appliedScale = scale;

            modelObj.transform.localScale = new Vector3(scale, scale, scale);
        }

        // Searches from this root, so it takes the first MeshRenderer under it; every material
        // slot is then given the first material, e.g. [a, b, c] becomes [a, a, a].
        MeshRenderer mr = transform.GetComponentInChildren<MeshRenderer>();
        if (mr.materials.Length > 1)
        {
            Material[] materia = new Material[mr.materials.Length];
            for (int i = 0; i < materia.Length; i++)
            {
                materia[i] = mr.materials[0];
            }
            mr.materials = materia;
        }
        Transform shadowControl = null;
        // A scene object with this name takes priority over this object's parent as the holder of
        // ShadowController/shadow.
        GameObject arStartup = GameObject.Find("EasyAR_Startup");
        if (arStartup != null)
        {
            shadowControl = arStartup.transform;
        }
        else if (transform.parent != null)
        {
            shadowControl = transform.parent;
        }
        if (shadowControl != null)
        {
            Transform shadow = shadowControl.Find("ShadowController/shadow");
            if (shadow != null)
            {
                shadow.position = transform.position;
                // Drops the shadow half the scaled height below this object, e.g. meshSize.y 0.4
                // at scale 2.5 gives 0.5.
                shadow.localPosition -= new Vector3(0, meshSize.y * appliedScale / 2f, 0);
            }
        }
        if (m_finish != null)
        {
            // m_finish receives this root object, not the model.
            m_finish(gameObject);
        }
        // ShowGameobject runs once, about one second later.
        ServerTime.Instance().RegisterTriggerTime(1f, ShowGameobject);
    }
    /// <summary>
    /// Unregisters itself so it runs once, hides the effect and destroys only this component,
    /// leaving the model in place.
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

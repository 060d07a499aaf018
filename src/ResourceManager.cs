/*
 * Resolves per-platform data and save folders and loads assets through coroutines that write their
 * results into holder objects instead of returning them. CreateGameObjectAsyncAssetBundle runs
 * AssetBundleLoadAsync, which runs LoadAssetBundle on the coroutine host from
 * ApplicationMain.GetManager(). LoadAssetBundle either parses a local .obj/.swx text model into a
 * GameObject with an optional texture, or loads an asset bundle after its dependency bundles.
 * Dependency bundles stay loaded and recorded in mCachedResource until ClearCachedResource unloads
 * them. CreateGameObjectAsyncResource loads through Resources instead and instantiates the result.
 * Callers must wait for the coroutine to finish before reading holder.obj.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class ResourceManager
{

    /// <summary>
    /// Lets a coroutine hand a GameObject back, since an iterator cannot return a value; the caller
    /// reads obj after yielding on the coroutine.
    /// </summary>
    public class GameObjectHolder
    {
        public GameObject obj;
    }

    /// <summary>
    /// Same hand-back for any Unity object; obj left null after the coroutine ends means nothing
    /// was loaded.
    /// </summary>
    public class ObjectHolder
    {
        public UnityEngine.Object obj;
    }

    /// <summary>
    /// Cache entry; entries added for dependency bundles carry a null obj, so only their key's
    /// presence matters.
    /// </summary>
    private class Resource
    {
        public UnityEngine.Object obj;
    }

    private static ResourceManager m_manager;
    /// <summary>
    /// Dependency keys are full paths built from GetDataPath(); a present key stops that bundle
    /// being fetched again.
    /// </summary>
    private Dictionary<string, Resource> mCachedResource = new Dictionary<string, Resource>();
    /// <summary>
    /// Dependency bundles are kept loaded so main assets that reference them can resolve;
    /// ClearCachedResource unloads them.
    /// </summary>
    private List<AssetBundle> m_dependBundle = new List<AssetBundle>();
    /// <summary>
    /// Static and empty until an instance is constructed on Android, so the Android branches of
    /// GetDataPath and GetSavePath depend on the constructor having run.
    /// </summary>
    private static String m_AndroidSDKPath = string.Empty;

    public ResourceManager()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            m_AndroidSDKPath = TWAndroidInterface.getSDCardPath() + "/" + TWAndroidInterface.GetAppId();
        }
    }

    public static ResourceManager Instance()
    {
        if (m_manager == null)
        {
            m_manager = new ResourceManager();
        }
        return m_manager;
    }

    /// <summary>
    /// Root for bundles, models and textures; the result always ends in "/res/", so callers pass
    /// relative names such as "models/a.unity3d".
    /// </summary>
    public string GetDataPath()
    {
        string path = string.Empty;
        switch (Application.platform)
        {
            case RuntimePlatform.OSXEditor:
            case RuntimePlatform.WindowsEditor:
                path = Application.dataPath;
                break;
            case RuntimePlatform.OSXPlayer:
            case RuntimePlatform.WindowsPlayer:
                // In a standalone player dataPath is the data folder, and "/.." moves up to the
                // folder that holds the executable.
                path = Application.dataPath + "/..";
                break;
            case RuntimePlatform.Android:
                path = m_AndroidSDKPath;
                break;
            case RuntimePlatform.IPhonePlayer:
                path = Application.persistentDataPath;
                break;
            default:
                path = Application.dataPath;
                break;
        }
        return path + "/res/";
    }

    //获取数据保存路径
    public string GetSavePath()
    {
        // Unlike GetDataPath, the editors use a Documents folder beside Assets, there is no res
        // subfolder, and OSXPlayer falls to the default branch.
        string path = string.Empty;
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            path = Application.persistentDataPath;
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            path = m_AndroidSDKPath;
        }
        else if (Application.platform == RuntimePlatform.WindowsEditor)
        {
            path = Application.dataPath + "/../Documents";
        }
        else if (Application.platform == RuntimePlatform.OSXEditor)
        {
            path = Application.dataPath + "/../Documents";
        }
        else if (Application.platform == RuntimePlatform.WindowsPlayer)
        {
            path = Application.dataPath + "/..";
        }
        else
        {
            path = Application.dataPath;
        }
        return path + "/";
    }

    //加载assetbundle
    private IEnumerator LoadAssetBundle(ObjectHolder holder, string name, System.Type type, string[] dependencies)
    {
        // The suffix keeps its dot: "models/chair.swx" gives ".swx". A name with no '.' makes
        // LastIndexOf return -1 and Substring throw.
        string suffix = name.Substring(name.LastIndexOf('.'), name.Length - name.LastIndexOf('.'));
        string bundlePath = GetDataPath() + name;

        // A missing model file ends the coroutine with holder.obj untouched.
        if (suffix.Equals(".obj")|| suffix.Equals(".swx"))//加载存储在本地的模型obj
        {
            if (!File.Exists(bundlePath))
            {
                yield break;
            }

            bundlePath = string.Format("file:///{0}", bundlePath);
            WWW wwwBundle = new WWW(bundlePath);
            // Download errors are only logged; parsing still goes ahead on whatever text was
            // returned.
            yield return wwwBundle;
            if (wwwBundle.error != null)
            {
                Helper.Log("load faild :" + wwwBundle.error);
            }

            if (!wwwBundle.isDone)
            {
                Helper.Log("www.progress = " + wwwBundle.progress);
            }

            if (wwwBundle.text == null)
            {
                Helper.LogError("Load Faild");
            }

            // The caller gets the root before parsing, so it receives an empty root even when
            // ConvertString returns null.
            GameObject obj = Helper.createGameObject("OBJ");
            holder.obj = obj;

            string objText = SetScrectInfo(wwwBundle.text);

            GameObject[] objs = ObjReader.use.ConvertString(objText);


            if (objs != null)
            {
                for (int i = 0; i < objs.Length; i++)
                {
                    if (objs[i] != null)
                    {
                        objs[i].transform.parent = obj.transform;
                        objs[i].transform.position = Vector3.zero;
                        // Each part is reset to the origin and scaled to one hundredth, so a
                        // vertex 250 units out ends 2.5 units out.
                        objs[i].transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
                        objs[i].transform.localEulerAngles = Vector3.zero;
                    }
                }
            }

            // The model stays inactive unless dependencies is non-null with a non-null first
            // entry, which is the only case that reaches SetActive(true).
            obj.SetActive(false);
            // Only the first dependency is used, as the texture; an empty array throws on
            // dependencies[0].
            if (dependencies != null && dependencies[0] != null)//加载外部有贴图
            {
                Texture2D texture2d = null;
                string localPath = string.Format("{0}{1}", GetDataPath(), dependencies[0]);
                if (File.Exists(localPath))
                {
                    string wwwPath = string.Format("file:///{0}", localPath);
                    WWW www = new WWW(wwwPath);
                    yield return www;
                    if (www.error != null)
                    {
                        Helper.Log("load faild :" + www.error);
                    }

                    if (!www.isDone)
                    {
                        Helper.Log("www.progress = " + www.progress);
                    }

                    if ((texture2d = www.texture) == null)
                    {
                        Helper.LogError("Load Faild");
                    }

                }

                obj.SetActive(true);

                //设置材质
                MeshRenderer render = obj.GetComponentInChildren<MeshRenderer>();


                // Only the first MeshRenderer among the children gets the new Custom/Mirror
                // material; if the texture file is missing, no material is set but the model is
                // still shown.
                if (render != null && texture2d != null)
                {
                    Shader shader = Shader.Find("Custom/Mirror");
                    Material material = new Material(shader);
                    material.mainTexture = texture2d;
                    render.material = material;
                }
            }

        }

        // .obj ends here, while .swx goes on to be opened again as an asset bundle from the same
        // path.
        if (suffix.Equals(".obj"))
        {
            yield break;
        }

        //从assetbundle中加载
        string[] depend = null;
        if (dependencies != null)
        {
            depend = new string[dependencies.Length];
            for (int i = 0; i < depend.Length; i++)
            {
                depend[i] = GetDataPath() + dependencies[i];
            }
        }

        AssetBundle assetBundle = null;
        // A cache hit hands back the stored object without touching disk.
        if (mCachedResource.ContainsKey(name))
        {
            Resource res;
            mCachedResource.TryGetValue(name, out res);
            holder.obj = res.obj;
            yield break;
        }

        // Dependencies load one at a time before the main bundle. Failed ones are logged and not
        // cached, so a later call retries them.
        if (File.Exists(bundlePath) && dependencies != null)//包含依赖关系,先加载依赖项
        {
            for (int i = 0; i < depend.Length; i++)
            {
                if (!mCachedResource.ContainsKey(depend[i]))
                {
                    string dependpath = "file:///" + depend[i];
                    WWW www = new WWW(dependpath);
                    yield return www;
                    if (www.error != null) Helper.Log("load faild :" + www.error);
                    if (!www.isDone) Helper.Log("www.progress = " + www.progress);
                    if (www.assetBundle == null) Helper.LogError("Load Faild");
                    assetBundle = www.assetBundle;
                    if (assetBundle == null)
                    {
                        Helper.LogError("load depend assetbundle error:" + depend[i]);
                        continue;
                    }
                    else
                    {
                        Resource res = new Resource();
                        mCachedResource.Add(depend[i], res);
                        m_dependBundle.Add(assetBundle);
                    }
                }
            }
        }

        if (!File.Exists(bundlePath))
        {
            yield break;
        }

        string path = "file:///" + bundlePath;
        WWW mainWww = new WWW(path);
        yield return mainWww;
        if (mainWww.error != null)
        {
            Helper.Log("load faild :" + mainWww.error);
        }

        if (!mainWww.isDone)
        {
            Helper.Log("www.progress = " + mainWww.progress);
        }

        if (mainWww.assetBundle == null)
        {
            yield break;
        }

        assetBundle = mainWww.assetBundle;
        if (assetBundle != null)
        {
            string assetName = name.Substring(name.LastIndexOf("/") + 1);
            assetName = assetName.Substring(0, assetName.IndexOf("."));

            // Unload(false) frees the bundle data but keeps the loaded main asset alive, so
            // holder.obj stays valid.
            UnityEngine.Object assetObject = assetBundle.mainAsset;
            if (assetObject != null)
            {
                Resource res = new Resource();
                res.obj = assetObject;
                holder.obj = assetObject;
                assetBundle.Unload(false);
                yield break;
            }
            else
            {
                assetBundle.Unload(false);
                yield break;
            }
        }

        Helper.LogError("load fialed " + bundlePath);
        holder.obj = null;
    }

    /// <summary>
    /// 本地加载texture
    /// </summary>
    /// <param name="path"></param>
    /// <param name="texture2d"></param>
    /// <returns></returns>
    public IEnumerator LoadTextureAsync(string path, Texture2D texture2d)
    {
        // Reads the file in 4096-byte chunks, one per frame, then LoadImage decodes the bytes into
        // the caller's texture and resizes it to the image.
        path = GetDataPath() + path;
        if (!File.Exists(path))
        {
            yield break;
        }

        FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
        MemoryStream ms = new MemoryStream();
        byte[] data = new byte[fs.Length];
        int bytesRead = 4096;
        byte[] buff = new byte[bytesRead];
        // bytesRead starts at 4096 only to enter the loop, which ends when Read returns 0. It yields once
        // per chunk, so a 1 MiB file takes 257 frames.
        while (bytesRead > 0)
        {
            bytesRead = fs.Read(buff, 0, 4096);
            ms.Write(buff, 0, bytesRead);
            yield return ms;
        }
        data = ms.GetBuffer();
        ms.Close();
        fs.Close();
        texture2d.LoadImage(data);
    }


    /// <summary>
    /// Unload(false) keeps objects already loaded from the dependency bundles. Call this only when
    /// nothing needs those bundles again, since the cache is emptied too.
    /// </summary>
    public void ClearCachedResource()
    {
        foreach (AssetBundle assetBundle in m_dependBundle)
        {
            assetBundle.Unload(false);
        }
        m_dependBundle.Clear();
        mCachedResource.Clear();
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }


    /// <summary>
    /// "prefabs/hero.prefab" loads Resources path "prefabs/hero" and is instantiated; a null load
    /// leaves holder.obj unchanged.
    /// </summary>
    public IEnumerator CreateGameObjectAsyncResource(GameObjectHolder holder, string assetBundleName)
    {
        ObjectHolder objHolder = new ObjectHolder();
        // ResourceManager is not a MonoBehaviour, so coroutines must be started on the manager
        // object from ApplicationMain.
        yield return ApplicationMain.GetManager().StartCoroutine(LoadResources(objHolder, assetBundleName, typeof(GameObject)));
        if (objHolder.obj != null)
        {
            holder.obj = UnityEngine.Object.Instantiate(objHolder.obj) as GameObject;
        }
    }

    public IEnumerator CreateGameObjectAsyncAssetBundle(ObjectHolder holder, string assetBundleName, Type type)
    {
        yield return ApplicationMain.GetManager().StartCoroutine(AssetBundleLoadAsync(holder, assetBundleName, type, null));
    }

    /// <summary>
    /// A .unity3d main asset is a prefab and is instantiated, while .obj/.swx results are already
    /// scene objects and are handed over as they are.
    /// </summary>
    public IEnumerator CreateGameObjectAsyncAssetBundle(GameObjectHolder holder, string assetBundleName, Type type, string[] dependencies)
    {
        ObjectHolder objHolder = new ObjectHolder();
        yield return ApplicationMain.GetManager().StartCoroutine(AssetBundleLoadAsync(objHolder, assetBundleName, type, dependencies));
        string suffix = assetBundleName.Substring(assetBundleName.LastIndexOf('.'), assetBundleName.Length - assetBundleName.LastIndexOf('.'));
        if (suffix.Equals(".unity3d"))
        {
            if (objHolder.obj != null)
            {
                holder.obj = UnityEngine.Object.Instantiate(objHolder.obj) as GameObject;
            }
            else
            {
                holder.obj = null;
            }
        }
        else
        {
            if (objHolder.obj != null)
            {
                // The as cast yields null when the loaded object is not a GameObject.
                holder.obj = objHolder.obj as GameObject;
            }
            else
            {
                holder.obj = null;
            }
        }
    }

    private IEnumerator AssetBundleLoadAsync(ObjectHolder holder, string assetBundleName, System.Type type, string[] dependencies)
    {
        yield return ApplicationMain.GetManager().StartCoroutine(LoadAssetBundle(holder, assetBundleName, type, dependencies));
    }

    private IEnumerator LoadResources(ObjectHolder holder, string name, System.Type type)
    {
        // The name must contain '.', or Substring(0, -1) throws.
        string asset = name.Substring(0, name.LastIndexOf('.'));
        holder.obj = Resources.Load(asset, type);
        // Yields one frame so callers can treat the synchronous load like the other coroutines.
        yield return 0;
    }

    private void FindShard(GameObject obj)
    {
    }

    private string SetScrectInfo(string data)
    {
        return data;
    }
}

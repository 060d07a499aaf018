/*
 * Shows a vertically scrolling list of products fetched page by page from the server's products
 * endpoint, with one row cloned from a template per item. Start, OnEnable and drag gestures call
 * requestModelData, and its reply lands in ModelListCallBack. That callback merges the page into
 * CYDAVIK_JsonDataManager and lays out rows for every stored item, reusing the rows kept in
 * m_allModels. Each new row's icon comes either from a cached file through the LoadTexture
 * coroutine or from a download handled by requestImage, which also writes the cache. Clicking a
 * row opens the web view on an index page in the same folder as the item's image.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using CYDAVIK_Json;

public class UI_ModelListView : MonoBehaviour
{

    /// <summary>
    /// 请求URL
    /// </summary>
    private string URL;
    /// <summary>
    /// 模型简介模板
    /// </summary>
    private GameObject m_template;
    /// <summary>
    /// 模板容器
    /// </summary>
    private UIGrid m_grid;

    /// <summary>
    /// 等待提示对象
    /// </summary>
    public GameObject m_waitingObj;
    /// <summary>
    /// 滚动面板
    /// </summary>
    private UIScrollView m_scrollView;
    /// <summary>
    /// 所有显示的模型项
    /// </summary>
    private Dictionary<string, GameObject> m_allModels = new Dictionary<string, GameObject>();

    /// <summary>
    /// 最外层view
    /// </summary>
    public GameObject m_MainView;

    /// <summary>
    /// Set when the server reports nothing new; while true, pulling past the end of the list
    /// requests nothing more.
    /// </summary>
    private bool m_isRquestEnd = false;

    private Vector3 m_starPos;
    private float m_scale = 1f;

    private UIScrollBar m_modelBar;
    /// <summary>
    /// Item total reported by the server; when the row count equals it, every item is shown.
    /// </summary>
    private int m_totalNum = 0;
    private bool is_request;

    /// <summary>
    /// 等待提示显示位置
    /// </summary>
    public GameObject m_wait_pos;
    public UI_ExbitionHall m_webQhWin;

    /// <summary>
    /// Where the scrollbar lands after a page-1 layout: 0 after a page-1 request, 1 after a later
    /// page.
    /// </summary>
    private float m_barValue = 1f;
    private int m_page;
    /// <summary>
    /// Count of full pages loaded, recomputed after each reply as stored items divided by
    /// Config.pageSize; the next page requested is this plus one.
    /// </summary>
    private int pageNumber=1;
    // Use this for initialization
    void Start()
    {
        m_scale = 1f / UIRoot.GetPixelSizeAdjustment(gameObject);
        URL = string.Format("{0}/api/member/products/page.jhtml", Config.URL);
        m_template = transform.Find("ModelList/Template").gameObject;
        m_grid = transform.Find("ModelList/UIGride").GetComponent<UIGrid>();
        m_grid.sorting = UIGrid.Sorting.None;
        m_scrollView = transform.Find("ModelList").GetComponent<UIScrollView>();
        m_modelBar= transform.Find("ModelScollBar").GetComponent<UIScrollBar>();
        m_grid.repositionNow = true;
        m_scrollView.verticalScrollBar.value = 0f;
        m_scrollView.onDragFinished = onDragFinished;
        requestModelData(1);
        // is_request is set only after the first request, so OnEnable, which Unity runs before
        // Start, does not send a second one.
        is_request = true;
		WaitingManager.Instance ().DisplayWaiting (m_waitingObj, 
			"UI_Main_http", 10, m_wait_pos.transform.position);
    }

    void OnEnable()
    {
        // Re-enabling the view reloads page 1 only when no rows exist yet.
        if(is_request)
        {
            if(m_allModels==null||m_allModels.Count==0)
                requestModelData(1);
        }
    }

    void onDragFinished()
    {
        if (m_allModels.Count == 0)
            return;
        // Measures how far the content's bounds overshoot the panel's visible clip area. The clip
        // height is rounded down to an even number, halved, and reduced by the soft-clip border,
        // so cy and cw are the visible bottom and top edges. Example: clip.w 801, clip.y 0 and
        // softness 4 give vy 396, cy -396 and cw 396.
        Bounds b = m_scrollView.bounds;
        Vector2 co = b.min;
        Vector2 cm = b.max;

        Vector4 clip = m_scrollView.panel.finalClipRegion;
        int intHeight = Mathf.RoundToInt(clip.w);
        if ((intHeight & 1) != 0) intHeight -= 1;
        float vy = intHeight * 0.5f;
        vy = Mathf.Round(vy);
        if (m_scrollView.panel.clipping == UIDrawCall.Clipping.SoftClip) vy -= m_scrollView.panel.clipSoftness.y;


        float top = co.y;
        float bottom = cm.y;
        float cy = clip.y - vy;
        float cw = clip.y + vy;
        // top is negative when the content's lower edge sits above the visible bottom, and bottom
        // is negative when its upper edge sits below the visible top. With cw 396 and bounds.max.y
        // 300, bottom is -96, which is past the 80-unit threshold, so page 1 is reloaded.
        top = cy - top;
        bottom -= cw;

        if (bottom < -80f)
        {
            requestModelData(1);
        }
        if (top < -80f)
        {
            if (!m_isRquestEnd)
            {
				// Once every reported item has a row, only a no-more-items prompt is shown.
				if (m_allModels.Count == m_totalNum) {
					PromptManager.Instance().AddPrompt ("已无更多商品");
                    return;
                }
                requestModelData(pageNumber + 1);
            }
        }
    }

    void RequestItem()
    {
        string request = string.Format("{0}?pageNumber={1}&pageSize={2}&type=1", URL, pageNumber + 1, Config.pageSize);
        HttpClient.Instance().RegisterEvent(request, ModelListCallBack);
        HttpClient.Instance().AsyncHttpGet(request);
    }
    void requestModelData(int page)
    {
        if (page == 1)
        {
            m_barValue = 0f;
        }
        else
        {
            m_barValue = 1f;
        }
		WaitingManager.Instance ().DisplayWaiting (m_waitingObj, 
			"UI_Main_http", 10, m_wait_pos.transform.position);
        // The callback is registered under the same string that is requested, so each page's reply
        // reaches ModelListCallBack.
        string request = string.Format("{0}?pageNumber={1}&pageSize={2}&type=1", URL, page, Config.pageSize);
        HttpClient.Instance().RegisterEvent(request, ModelListCallBack);
        HttpClient.Instance().AsyncHttpGet(request);
    }

    void ClickDisplay(GameObject obj)
    {
        UI_ClickModelIcon cmi = obj.GetComponent<UI_ClickModelIcon>();
        if (cmi == null)
            return;
        string url = cmi.m_model.image;
        // Replaces the image's file name with index.html, so ".../items/a1/m.png" becomes
        // ".../items/a1/index.html". With no slash, the result is just "index.html".
        m_webQhWin.m_uri = url.Substring(0, url.LastIndexOf("/") + 1) + "index.html";
        SwitchUIAnimation.Instance().SwitchUIAlpha(m_MainView.gameObject, m_webQhWin.gameObject);
    }

    void ModelListCallBack(HttpClient.Message msg)
    {
        m_starPos = UICamera.mainCamera.WorldToScreenPoint(m_scrollView.transform.position);
		WaitingManager.Instance().HiddenWaiting (m_waitingObj, "UI_Main_http");
        if (msg.s_result == null || msg.s_result == string.Empty)
            return;
        CYDAVIK_ModelPackage package = SolJSON.Convert.JsonConverter.ToObject<CYDAVIK_ModelPackage>(msg.s_result);
        // A failed reply, a zero total, or a total the row count already matches ends paging and
        // gives the scroll view a small vertical momentum.
        if (package == null || package.code != 1 || package.total == m_allModels.Count || package.total == 0)
        {
            m_isRquestEnd = true;
            m_scrollView.currentMomentum = new Vector3(0f, 0.01f, 0f);
            return;
        }
        // An empty page returns without touching the end flag.
        if (package.page == null || package.page.Count == 0)
        {
            return;
        }
        m_totalNum = package.total;
        // Rows are rebuilt from every stored item, not just this page, so rows already shown are
        // repositioned in the same pass.
        CYDAVIK_JsonDataManager.Instance().AddModelData(package.page);

        Dictionary<int, CYDAVIK_ModelData> v_datas = CYDAVIK_JsonDataManager.Instance().GetModelDatas();
        // The enumerator is advanced once before the loop and once at the end of each pass, so
        // Current tracks index i and the i-th item is placed i*270 units down.
        var v_data = v_datas.GetEnumerator();
        v_data.MoveNext();
        for (int i = 0; i < v_datas.Count; i++)
        {
            CYDAVIK_ModelData md = v_data.Current.Value;
            string image = md.mediumImage;
            string path = string.Format("{0}res/{1}/{2}", ResourceManager.Instance().GetSavePath(), "Icon",md.sn+".xht");
            string bundle = md.bundle;
            string key = string.Format("{0}/Picture?uri={1}&width={2}&height={3}", Config.URL, image, Config.imageWidth, Config.imageHight);
            GameObject obj = null;
            // Rows are keyed by the sized picture URL; an item whose key already exists reuses its
            // row and does not load its icon again.
            if (m_allModels.ContainsKey(key))
            {
                m_allModels.TryGetValue(key,out obj);
            }
            else
            {
                obj = GameObject.Instantiate(m_template);
                m_allModels.Add(key, obj);
                // A cached icon named after the item's sn is read from disk. Otherwise the picture
                // is downloaded, and requestImage matches the reply to this row by the same key.
                if (System.IO.File.Exists(path))
                {
                    ApplicationMain.GetManager().StartCoroutine(LoadTexture(obj, null, path));
                }
                else
                {
                    md.image = image;
                    HttpClient.Instance().RegisterEvent(key, requestImage);
                    HttpClient.Instance().AsyncHttpGetFile(key);
                }
                // Backslashes in the bundle path become forward slashes, only when the row is
                // first created.
                if(bundle!=null&&!bundle.Equals(string.Empty))
                {
                    bundle = bundle.Replace('\\','/');
                    md.bundle=bundle;
                }
            }
            obj.SetActive(true);
            obj.name = md.id.ToString();
            obj.transform.parent = m_grid.transform;
            obj.transform.localPosition = Vector3.down * i * 270f;
            obj.transform.localScale = Vector3.one;
            UI_ClickModelIcon cmi = obj.GetComponent<UI_ClickModelIcon>();
            if (cmi == null)
            {
                cmi = obj.AddComponent<UI_ClickModelIcon>();
            }
            cmi.m_model = md;
            v_data.MoveNext();
        }
        // Example: 25 stored items with a page size of 10 give 2, so the next pull asks for page
        // 3; fewer than ten give 0, so page 1 is asked for again.
        pageNumber = v_datas.Count / Config.pageSize;
        // The scrollbar is reset only while fewer than two full pages are loaded.
        if(pageNumber<2)
        {
            //修改滚动条Value上限
            m_scrollView.UpdateScrollbars(true);
            m_scrollView.verticalScrollBar.Set(m_barValue, true);
        }
    }

    void requestImage(HttpClient.Message msg)
    {
        // The cache name comes from the second-to-last slash-separated segment after double
        // slashes are collapsed: for ".../img/ab12/m.jpg&width=..." it is "ab12" plus
        // Config.iconExtension.
        string url = msg.url;
        url = url.Replace("//","/");
        string fileName =url.Substring(0,url.LastIndexOf("/"));
        fileName = url.Substring(fileName.LastIndexOf("/")+1,fileName.Length- fileName.LastIndexOf("/")-1);
        fileName =fileName+ '.' + Config.iconExtension;
        string path = string.Format("{0}res/{1}/", ResourceManager.Instance().GetSavePath(), "Icon");
        if (!System.IO.Directory.Exists(path))
        {
            System.IO.Directory.CreateDirectory(path);
        }
        GameObject obj = null;
        // The row is looked up by the raw URL, because that is its key; the normalized copy is
        // used only for the file name.
        m_allModels.TryGetValue(msg.url, out obj);
        if (obj != null)
        {
            // The row's texture is built from the downloaded bytes, and the same bytes are saved
            // for later runs.
            ApplicationMain.GetManager().StartCoroutine(LoadTexture(obj,msg.b_result,string.Empty));
        }
        string file = string.Format("{0}{1}", path, fileName);
        System.IO.File.WriteAllBytes(file, msg.b_result);
        msg=null;
    }
    IEnumerator LoadTexture(GameObject obj,byte[] data,string path)
    {
        // A non-empty path means the bytes come from the cache file. The file is read 1024 bytes
        // at a time, with a yield after each chunk, so a large file is spread over several frames.
        if(!path.Equals(string.Empty))
        {
            FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
            MemoryStream ms = new MemoryStream();
            int length = 1024;
            byte[] buff = new byte[length];
            do
            {
                length = fs.Read(buff, 0, 1024);
                ms.Write(buff, 0, length);
                yield return ms;
            }
            while (length > 0);
            data = ms.GetBuffer();
            ms.Close();
            fs.Close();
        }

        UITexture texture = obj.transform.Find("icon").GetComponent<UITexture>();
        // LoadImage resizes the texture to fit the image, so the 40x40 starting size does not
        // matter; the widget is then set to the configured icon size.
        Texture2D texture2d = new Texture2D(40, 40, TextureFormat.ARGB32, true);
        texture2d.LoadImage(data);
        texture.mainTexture = texture2d;
        texture.width = Config.imageWidth;
        texture.height = Config.imageHight;
        // While at most one page is loaded, each finished icon nudges the scroll view.
        if(pageNumber<=1)
        {
            m_scrollView.currentMomentum = new Vector3(0f, 0.01f,0f);
        }
    }
    void HiddenView()
    {
		WaitingManager.Instance ().HiddenWaiting (m_waitingObj, "UI_Main_http");
    }
    void ShowView()
    {
    }
}

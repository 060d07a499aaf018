/*
 * Shows the paged list of playlist items from the playListItem endpoint, with one row per item id
 * cloned from a template. requestQHData and RequestAll send page requests whose replies reach
 * QHListCallBack. That callback merges items into m_allPlayList by id, re-sorts it by id
 * descending and lays out rows held in m_allQHObjs. Icons are downloaded for new items and matched
 * to rows in requestImage by picture URL. Rows and their buttons are named with the item id, which
 * the click handlers parse to open the item in the web view or the editor; DeleteQHItem removes
 * both the row and its data.
 */
using UnityEngine;
using System.Collections.Generic;
using CYDAVIK_Json;

public class UI_QHListView : MonoBehaviour {
    public GameObject m_waitObj;
    private GameObject m_editor_btn;
    /// <summary>
    /// 请求URL
    /// </summary>
    private string URL;
    /// <summary>
    /// 每页数量
    /// </summary>
    private int pageSize=10;
    /// <summary>
    /// 请求页码
    /// </summary>
    private int pageNumber=0;
    /// <summary>
    /// 列表项模板
    /// </summary>
    private GameObject m_template;
    /// <summary>
    /// 模板容器
    /// </summary>
    private UIGrid m_grid;

    /// <summary>
    /// 容器,面板
    /// </summary>
    private UIScrollView m_scrollView;

    public UI_EditorView m_editorView;
    public GameObject UI_RemoteObj;
    public UI_Main m_MainView;

    public GameObject m_waitingObj;

    public UI_ExbitionHall m_webQhWin;

    /// <summary>
    /// 广场数据
    /// </summary>
    private Dictionary<int, CYDAVIK_PlayListItem> m_allPlayList = new Dictionary<int, CYDAVIK_PlayListItem>();
    /// <summary>
    /// 模板对象
    /// </summary>
    private Dictionary<int, GameObject> m_allQHObjs = new Dictionary<int, GameObject>();

    /// <summary>
    /// 是否已经加载完成
    /// </summary>
    private bool m_isRquestEnd = false;
    /// <summary>
    /// Set when the view is re-enabled with rows already present; after that, enabling no longer
    /// requests a page.
    /// </summary>
    public bool m_is_update=false;
    private string m_qh_dic_path;
    private CYDAVIK_QHPackage m_localData;
    /// <summary>
    /// 滚动条位置
    /// </summary>
    private float m_barValue = 1f;
    private int m_totalNum = 0;

    /// <summary>
    /// Copied from the currentPlayList of each successful reply.
    /// </summary>
    public long m_currentPlayList=6;
    /// <summary>
    /// Id of the first row after sorting, which is the highest id.
    /// </summary>
    private int m_currentKey = -1;

    // Use this for initialization
    void Awake()
    {
        m_qh_dic_path = string.Format("{0}{1}", ResourceManager.Instance().GetSavePath(), "res");
        m_editor_btn = transform.Find("editor_btn").gameObject;
        m_template = transform.Find("QHList/Template").gameObject;
        m_scrollView = transform.Find("QHList").GetComponent<UIScrollView>();
        m_grid = transform.Find("QHList/UIGride").GetComponent<UIGrid>();
        m_grid.sorting = UIGrid.Sorting.None;
        m_scrollView.onDragFinished = onDragFinished;
        // Page 1 is requested in Awake; the saved rotation settings default to "360" and "0" when
        // nothing was stored.
        requestQHData(1);
        //转动个数和方向
        Config.m_angle = PlayerPrefs.GetString("QH_Angle", "360");
        Config.m_direction = PlayerPrefs.GetString("QH_Dir", "0");
    }

   


    /// <summary>
    /// Uses the same overshoot test as the product list. bottom below -80 means the content was
    /// pulled down past its top edge, so page 1 is reloaded. top below -80 means it was pulled up
    /// past its end, so the next page is requested unless paging has ended.
    /// </summary>
    void onDragFinished()
    {
        if (m_allQHObjs.Count == 0)
            return;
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
        top = cy - top;
        bottom -= cw;

        //上拉
        if (bottom < -80f)
        {
            requestQHData(1);
        }
        //下拉
        if (top < -80f)
        {
            if (!m_isRquestEnd)
            {
                if (m_allQHObjs.Count == m_totalNum)
                {
                    PromptManager.Instance().AddPrompt("已无更多商品");
                    return;
                }
                requestQHData(pageNumber + 1);
            }
        }
    }

    void requestQHData(int page)
    {
        if (page == 1)
        {
            m_barValue = 0f;
        }
        else
        {
            m_barValue = 1f;
        }
        // The page size here is this class's own pageSize of 10, not Config.pageSize.
        string url = string.Format("{0}/api/member/playListItem/page.jhtml?pageNumber={1}&pageSize={2}&type=1",Config.URL,page,pageSize);
        HttpClient.Instance().RegisterEvent(url, QHListCallBack);
        HttpClient.Instance().AsyncHttpGet(url);
        WaitingManager.Instance().DisplayWaiting(m_waitingObj, "UI_QH_http", 10f, m_waitObj.transform.position);
    }
    /// <summary>
    /// Requests the page after pageNumber without showing the waiting indicator; OnEnable uses it
    /// when no rows exist.
    /// </summary>
    public void RequestAll()
    {
        string url = string.Format("{0}/api/member/playListItem/page.jhtml?pageNumber={1}&pageSize={2}&type=1", Config.URL, pageNumber + 1, pageSize);
        HttpClient.Instance().RegisterEvent(url, QHListCallBack);
        HttpClient.Instance().AsyncHttpGet(url);
    }

    void QHListCallBack(HttpClient.Message msg)
    {
		WaitingManager.Instance().HiddenWaiting(m_waitingObj, "UI_QH_http");
        // An empty reply body is ignored.
        if (msg.s_result.Equals(string.Empty))
        {
            return;
        }
        CYDAVIK_QHPackage package = SolJSON.Convert.JsonConverter.ToObject<CYDAVIK_QHPackage>(msg.s_result);
        // A missing or empty page, or a message type other than success, stops here; when the
        // server sent a message, its content is shown as a prompt.
        if (package == null || package.page == null || package.page.Count == 0 ||package.message==null||!package.message.type.Equals("success"))
        {
            if (package != null && package.message != null)
                PromptManager.Instance().AddPrompt(package.message.content);
            return;
        }
        m_currentPlayList = package.currentPlayList;
        // When the server's total equals the rows shown, paging is marked ended and nothing is
        // rebuilt, except on a page-1 reload, which still takes the changed items.
        if (package.total == m_allQHObjs.Count)
        {
            m_isRquestEnd = true;
            if (m_barValue != 0f)
                return;
        }
			
        m_totalNum = package.total;
        List<CYDAVIK_PlayListItem> list = package.page;
        for(int i=0;i<list.Count;i++)
        {
            CYDAVIK_PlayListItem p_item =list[i];
            if (p_item == null)
                continue;
            // A new id is stored and marked for an icon download; a known id is refreshed in place
            // through Update.
            if (!m_allPlayList.ContainsKey(p_item.id))
            {
                p_item.is_update = true;
                m_allPlayList.Add(p_item.id, p_item);
            }
            else
            {
                CYDAVIK_PlayListItem p_li = null;
                m_allPlayList.TryGetValue(p_item.id,out p_li);
                p_li.Update(p_item);
            }
            CYDAVIK_PlayListItem item = null;
            m_allPlayList.TryGetValue(p_item.id,out item);

            if (item == null)
                continue;
            // Backslashes in every product's bundle path become forward slashes on each reply.
            if (item != null && item.product != null && item.product.Count > 0)
            {
                for(int j=0;j<item.product.Count;j++)
                {
                    CYDAVIK_Product p= item.product[j];
                    string model_bundle = p.bundle;
                    if (model_bundle != null && !model_bundle.Equals(string.Empty))
                    {
                        model_bundle = model_bundle.Replace('\\','/');
                        p.bundle = model_bundle;
                    }
                }
            }
        }

        // Sorting before layout puts the highest id in row 0.
        m_allPlayList = SortDictionary_Desc(m_allPlayList);
        var v_data =m_allPlayList.GetEnumerator();
        v_data.MoveNext();
        // The enumerator advances on every pass, including skipped null items, so Current matches
        // index i; rows sit 145 units apart.
        for (int i = 0; i < m_allPlayList.Count; i++)
        {
			CYDAVIK_PlayListItem md = v_data.Current.Value;
            if(md==null)
            {
                v_data.MoveNext();
                continue;
            }
            if(i==0)
                m_currentKey=md.id;

            GameObject obj = null;
            if (m_allQHObjs.ContainsKey(md.id))
            {
                m_allQHObjs.TryGetValue(md.id,out obj);
            }
            else
            {
                obj = GameObject.Instantiate(m_template);
                m_allQHObjs.Add(md.id, obj);
            }
            obj.SetActive(true);
            obj.name = md.id.ToString();
            obj.transform.parent = m_grid.transform;
            obj.transform.localPosition = Vector3.down * i*145;
            obj.transform.localScale = Vector3.one;
            UILabel title = obj.transform.Find("name").GetComponent<UILabel>();

            title.text = md.name;

            // The editor button is renamed to the item id so ClickEditorSelf can parse it back.
            Transform editor_btn =obj.transform.Find("editor_btn");
            if(editor_btn!=null)
            {
                editor_btn.gameObject.name = md.id.ToString();
            }
            // Only items marked for update download their first product's picture; requestImage
            // finds the row by comparing that URL.
            if(md.product!=null&&md.is_update)
            {
                if(md.product!=null&&md.product.Count>0)
                {
                    CYDAVIK_Product p = md.product[0];
                    string key = string.Format("{0}/Picture?uri={1}&width={2}&height={3}", Config.URL, p.image, Config.imageWidth, Config.imageHight);
                    HttpClient.Instance().RegisterEvent(key, requestImage);
                    HttpClient.Instance().AsyncHttpGetFile(key);
                }
            }
            v_data.MoveNext();
        }
        // Example: 23 rows with a pageSize of 10 give 2, so the next pull asks for page 3.
        pageNumber = m_allQHObjs.Count / pageSize;
        // The scrollbar is reset only after a page-1 request.
        if(m_barValue==0f)
        {
            m_scrollView.UpdateScrollbars(true);
            m_scrollView.verticalScrollBar.Set(m_barValue, true);
        }
    }
    //桌面上有图片修改后的回调
    public void UpdateImage(string image)
    {
        // Fetches the sized picture for a changed image; requestImage applies it to every row
        // whose item has a product with that image.
        string key = string.Format("{0}/Picture?uri={1}&width={2}&height={3}", Config.URL, image, Config.imageWidth, Config.imageHight);
        HttpClient.Instance().RegisterEvent(key, requestImage);
        HttpClient.Instance().AsyncHttpGetFile(key);
    }
    /// <summary>
    /// 展示桌面
    /// </summary>
    /// <param name="obj"></param>
    void ClickDisplay(GameObject obj)
    {
        // Row objects are named with the item id, so the name parses back to the key; a
        // non-numeric name throws.
        int key = int.Parse(obj.name);
        DisplayQH(key);
    }
    /// <summary>
    /// 展示桌面
    /// </summary>
    /// <param name="obj"></param>
    void DisplayQH(int key)
    {
        CYDAVIK_PlayListItem md = null;
        m_allPlayList.TryGetValue(key,out md);
        if (md == null || md.product == null || md.product.Count == 0)
            return;
        int angle = 180;
        // TryParse leaves angle at 0 when Config.m_angle is not a number. The angle is sent in
        // quarter turns, so 360 becomes 4.
        int.TryParse(Config.m_angle, out angle);
        // Uses the first product's sn; a playlist with no product opens nothing.
        string url = string.Format("{0}/test/parse.html?id={1}&angle={2}&direction={3}", Config.URL, md.product[0].sn, angle / 90, Config.m_direction);
        m_webQhWin.m_uri = url;
        SwitchUIAnimation.Instance().SwitchUIAlpha(m_MainView.gameObject, m_webQhWin.gameObject);
    }
    void OnEnable()
    {
        // The editor button is visible only while this list is enabled.
        m_editor_btn.SetActive(true);
        // On the first enable with rows already present, only m_is_update is set; with no rows,
        // the next page is requested.
        if (!m_is_update)
        {
            if (m_allQHObjs.Count > 0)
            {
                m_is_update = true;
                return;
            }
            RequestAll();
        }
    }

    void OnDisable()//使网络加载界面消失
    {
		WaitingManager.Instance().HiddenWaiting(m_waitingObj, "UI_QH_http");
		// Clearing the end flag lets paging try again the next time the list is shown.
		m_isRquestEnd = false;
		m_editor_btn.SetActive(false);
    }

    void ClickEditor()
    {
        SwitchUIAnimation.Instance().SwitchUIAlpha(m_MainView.gameObject, m_editorView.gameObject);
    }
    void ClickEditorSelf(GameObject obj)
    {
        // Hands the stored item to the editor view before switching to it; an unknown id does
        // nothing.
        int key = int.Parse(obj.name);
        CYDAVIK_PlayListItem md = null;
        m_allPlayList.TryGetValue(key,out md);
        if (md != null)
        {
            m_editorView.m_updateItem = md;
            SwitchUIAnimation.Instance().SwitchUIAlpha(m_MainView.gameObject, m_editorView.gameObject);
        }
    }
    // Update is called once per frame
    void Update()
    {
    }
    void HiddenView()
    {
		WaitingManager.Instance().HiddenWaiting();
        gameObject.SetActive(false);
    }
    void ShowView()
    {
        gameObject.SetActive(true);
    }

    void requestImage(HttpClient.Message msg)
    {
        // Checks every row against every product of its item, so a picture shared by several items
        // fills each of their icons.
        foreach(var vd in m_allQHObjs)
        {
            GameObject obj = vd.Value;
            int id = int.Parse(obj.name);
            CYDAVIK_PlayListItem md = null;
            m_allPlayList.TryGetValue(id,out md);
            if (md == null)
            {
                continue;
            }
            if( md.product==null||md.product.Count==0)
            {
                continue;
            }
            for(int i=0;i<md.product.Count;i++)
            {
                CYDAVIK_Product p = md.product[i];
                string key = string.Format("{0}/Picture?uri={1}&width={2}&height={3}", Config.URL, p.image, Config.imageWidth, Config.imageHight);
                if (msg.url.Equals(key))
                {
                    UITexture texture = obj.transform.Find("icon").GetComponent<UITexture>();
                    // LoadImage resizes the 2x2 texture to fit the downloaded image.
                    Texture2D texture2d = new Texture2D(2, 2, TextureFormat.ARGB32, false);
                    texture2d.LoadImage(msg.b_result);
                    texture.mainTexture = texture2d;
                    texture.width = Config.imageWidth;
                    texture.height = Config.imageHight;
                }
            }
        }
    }

    /// <summary>
    /// 删除广场item
    /// </summary>
    public void DeleteQHItem(int id)
    {
        // Destroys the row and drops its data, then tells the grid to reposition.
        if (m_allQHObjs.ContainsKey(id))
        {
            GameObject obj = null;
            m_allQHObjs.TryGetValue(id,out obj);
            m_allQHObjs.Remove(id);
            GameObject.Destroy(obj);
        }
        if(m_allPlayList.ContainsKey(id))
        {
            m_allPlayList.Remove(id);
        }
        m_grid.repositionNow = true;
    }
    /// <summary>
    /// Copies the pairs, sorts them by item id descending, then clears the same dictionary, refills
    /// it in that order and returns it. QHListCallBack enumerates the result expecting this
    /// insertion order. Example: ids 3, 9 and 5 are re-added as 9, 5 and 3.
    /// </summary>
    protected Dictionary<int, CYDAVIK_PlayListItem> SortDictionary_Desc(Dictionary<int, CYDAVIK_PlayListItem> dic)
    {
        //定义一个List集合，存储键值对数据
        List<KeyValuePair<int, CYDAVIK_PlayListItem>> i_list =
            new List<KeyValuePair<int, CYDAVIK_PlayListItem>>(dic);
        //默认Key升序，所有改为Value.CompareTo
        i_list.Sort(delegate(KeyValuePair<int, CYDAVIK_PlayListItem> s1, KeyValuePair<int, CYDAVIK_PlayListItem> s2)
        {
            return s2.Value.id.CompareTo(s1.Value.id);
        }); //用匿名委托比较大小
        dic.Clear();
        foreach (KeyValuePair<int, CYDAVIK_PlayListItem> x in i_list)
        {
            dic.Add(x.Key, x.Value);
        }
        return dic;
    }

    void clickRemote()
    {
        SwitchUIAnimation.Instance().SwitchUIAlpha(m_MainView.gameObject, UI_RemoteObj.gameObject);
    }
}

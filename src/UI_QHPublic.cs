/*
 * Shows playlist items from a paged server list as rows in a scrollable NGUI grid, keeping one
 * merged item and one row object per item id. Awake finds the template, grid and scroll view and
 * requests page 1. A drag that pulls the list more than 80 units past its top reloads page 1, and
 * one past its bottom asks for the next page. QHListCallBack merges each reply into m_allPlayList,
 * re-sorts it by id descending, lays out the rows and starts icon downloads, which requestImage
 * matches back to rows by URL. Rows and their editor buttons carry the item id as their name, and
 * ClickDisplay and requestImage parse it back.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using SolJSON.Convert;
using CYDAVIK_Json;
using GameSDK;

public class UI_QHPublic : MonoBehaviour
{
	public GameObject m_waitObj;

    /// <summary>
    /// Found in Awake; the template is cloned once per new item id.
    /// </summary>
    private GameObject m_template;
    private UIGrid m_grid;
    private UIScrollView m_scrollView;

    public UI_Main m_MainView;
    public GameObject m_waitingObj;
    public UI_ExbitionHall m_webQhWin;

    private string URL;
    /// <summary>
    /// Derived after every reply as row count divided by pageSize in integer division: 25 rows give
    /// 2, so the next page asked for is 3.
    /// </summary>
    private int pageNumber;
    private int pageSize = 10;
    /// <summary>
    /// Set when the server's total equals the row count, and cleared on disable.
    /// </summary>
    private bool m_isRquestEnd;

    private string m_qh_dic_path;

    /// <summary>
    /// Merged items keyed by id, rebuilt in descending id order after each reply; the keys match
    /// the ones in m_allQHObjs.
    /// </summary>
    private Dictionary<int,CYDAVIK_PlayListItem> m_allPlayList = new Dictionary<int, CYDAVIK_PlayListItem>();
    private Dictionary<int, GameObject> m_allQHObjs = new Dictionary<int, GameObject>();
    /// <summary>
    /// The first successful package kept as is; later replies refill its page list with every
    /// merged item.
    /// </summary>
    private CYDAVIK_QHPackage m_localData;
    /// <summary>
    /// 0 while a page-1 reload is pending and 1 for later pages; the callback reads it to decide
    /// whether to keep merging a complete list and whether to reset the scroll bar.
    /// </summary>
    private float m_barValue = 1f;

    public long m_currentPlayList = 6;
    public bool m_is_update = true;

    private int m_totalNum = 0;
    /// <summary>
    /// Id of the first row in the first sorted layout; -1 until that layout runs.
    /// </summary>
    private int m_currentKey = -1;

    private void Awake()
	{
        m_qh_dic_path = string.Format("{0}{1}",ResourceManager.Instance().GetSavePath(),"res");
        m_template = transform.Find("QHList/Template").gameObject;
        m_scrollView = transform.Find("QHList").GetComponent<UIScrollView>();
        m_grid = transform.Find("QHList/UIGride").GetComponent<UIGrid>();
        // With no sorting, a reposition (as DeleteQHItem requests) keeps the child order instead
        // of sorting rows by name.
        m_grid.sorting = UIGrid.Sorting.None;

        m_scrollView.onDragFinished = onDragFinished;

        requestQHData(1);
    }

    /// <summary>
    /// Measures how far the content reaches past the visible band. Example: a clip height of 601
    /// becomes 600, half is 300, a softness of 10 leaves 290, and with a centre at 0 the band is
    /// -290..290. Content whose top is at 200 gives b_max_y = -90, under -80, so page 1 is
    /// reloaded. The top is tested first, so when both ends are pulled in, the reload wins.
    /// </summary>
    private void onDragFinished()
    {
        // With no rows there is nothing to measure; the first page comes from Awake.
        if (m_allQHObjs.Count == 0)
        {
            return;
        }

        Bounds b = m_scrollView.bounds;
        Vector2 min = b.min;
        Vector2 max = b.max;
        Vector4 final_clip_region = m_scrollView.panel.finalClipRegion;
        int clip_height = Mathf.RoundToInt(final_clip_region.w);
        // An odd height loses one unit, so that half of it is a whole number.
        if ((clip_height & 1) != 0) clip_height -= 1;
        float extra_y = clip_height * 0.5f;
        extra_y = Mathf.Round(extra_y);

        if (m_scrollView.panel.clipping == UIDrawCall.Clipping.SoftClip)
        {
            extra_y -= m_scrollView.panel.clipSoftness.y;
        }

        float b_min_y = min.y;
        float b_max_y = max.y;
        float center_min_y = final_clip_region.y - extra_y;
        float center_max_y = final_clip_region.y + extra_y;

        b_min_y = center_min_y - b_min_y;
        b_max_y = b_max_y - center_max_y;
        if (b_max_y < -80f)
        {
            requestQHData(1);
        }
        else if (b_min_y < -80f)
        {
            requestQHData(pageNumber + 1);
        }
    }

    /// <summary>
    /// Records whether this is a reload, registers QHListCallBack under the exact request URL,
    /// starts the GET and shows a waiting indicator for up to 10 seconds under the "UI_QH_http"
    /// key, which the callback hides.
    /// </summary>
    private void requestQHData(int page)
    {
        if (page == 1) 
        {
            m_barValue = 0f;
        }
        else 
        {
            m_barValue = 1f;
        }
        string type = "UI_QH_http";
        string fullUrl = string.Format("{0}/api/playListItem/page.jhtml?pageNumber={1}&pageSize={2}", Config.URL, page, pageSize);
        HttpClient.Instance().RegisterEvent(fullUrl, QHListCallBack);
        HttpClient.Instance().AsyncHttpGet(fullUrl);

        WaitingManager.Instance().DisplayWaiting(m_waitingObj, type, 10f,m_waitObj.transform.position);
    }

    /// <summary>
    /// Asks for the page after pageNumber without touching m_barValue or showing the waiting
    /// indicator.
    /// </summary>
    private void ContinueRequestData()
    {
        string fullUrl = string.Format("{0}/api/playListItem/page.jhtml?pageNumber={1}&pageSize={2}", Config.URL, (pageNumber + 1), pageSize);
        HttpClient.Instance().RegisterEvent(fullUrl, QHListCallBack);
        HttpClient.Instance().AsyncHttpGet(fullUrl);
    }

    private void QHListCallBack(HttpClient.Message msg)
    {
        string type = "UI_QH_http";
        // Hidden before any check, so the indicator also clears on an empty or failing reply.
        WaitingManager.Instance().HiddenWaiting(m_waitingObj, type);

        if (msg.s_result.Equals(string.Empty))
        {
            return;
        }

        CYDAVIK_QHPackage data = JsonConverter.ToObject<CYDAVIK_QHPackage>(msg.s_result);
        // Any failure, including an empty page, only shows the server's message, if any; the rows
        // already loaded stay as they are.
        if (data == null || data.page == null || data.page.Count == 0 || data.message == null || !data.message.type.Equals("success"))
        {
            if (data != null && data.message != null)
                PromptManager.Instance().AddPrompt(data.message.content);
            return;
        }

        m_currentPlayList = data.currentPlayList;

        // Once every playlist the server reports already has a row, the rest of the merge is
        // skipped, except on a page-1 reload, which still takes the changed items.
        if (data.total == m_allQHObjs.Count)
        {
            m_isRquestEnd = true;
            if (m_barValue != 0f)
                return;
        }

        m_totalNum = data.total;

        List<CYDAVIK_PlayListItem> packData = data.page;
        for (int i = 0; i < packData.Count; i++)
        {
            CYDAVIK_PlayListItem item = packData[i];
            if (item == null)
                continue;

            // A new id is stored and flagged is_update, which makes the layout below request its
            // icon; a known id is updated through the stored item's own Update.
            if (!m_allPlayList.ContainsKey(item.id))
            {
                item.is_update = true;
                m_allPlayList.Add(item.id, item);
            }
            else
            {
                CYDAVIK_PlayListItem _existing = null;
                m_allPlayList.TryGetValue(item.id, out _existing);
                _existing.Update(item);
            }

            CYDAVIK_PlayListItem _merged = null;
            m_allPlayList.TryGetValue(item.id, out _merged);
            if (_merged == null)
                continue;

            if (_merged != null)
            {
                // Turns backslashes into forward slashes in each product's bundle path, e.g. "a\b"
                // becomes "a/b"; empty and null paths are left alone.
                if (_merged.product != null && _merged.product.Count > 0)
                {
                    for (int j = 0; j < _merged.product.Count; j++)
                    {
                        CYDAVIK_Product product = _merged.product[j];
                        var bundle_name = product.bundle;
                        if (bundle_name != null && bundle_name.Equals(string.Empty))
                        {
                            continue;
                        }
                        if (bundle_name != null && !bundle_name.Equals(string.Empty))
                        {
                            bundle_name = bundle_name.Replace('\\', '/');
                            product.bundle = bundle_name;
                        }
                    }
                }
            }
        }

        // The first package is kept; after that its page is refilled from the merged items in
        // dictionary order, before the sort below.
        if (m_localData == null)
        {
            m_localData = data;
        }
        else
        {
            m_localData.page.Clear();
            var _iter = m_allPlayList.GetEnumerator();
            _iter.MoveNext();
            for (int i = 0; i < m_allPlayList.Count; i++)
            {
                m_localData.page.Add(_iter.Current.Value);
                _iter.MoveNext();
            }
        }

        // SortDictionary_Desc refills the same dictionary in descending id order, and the loop
        // below places rows in that order.
        m_allPlayList = SortDictionary_Desc(m_allPlayList);

        var _sortedIter = m_allPlayList.GetEnumerator();
        _sortedIter.MoveNext();
        // i is the row index, and the enumerator advances together with it.
        for (int i = 0; i < m_allPlayList.Count; i++, _sortedIter.MoveNext())
        {
            CYDAVIK_PlayListItem packItem = _sortedIter.Current.Value;
            if (packItem == null)
            {
                continue;
            }
            
            if(i == 0 && m_currentKey == -1)
            {
                m_currentKey = packItem.id;
            }
            
            GameObject btn_item = null;
            // Reuses the row for a known id, otherwise clones the template and records it.
            if (m_allQHObjs.ContainsKey(packItem.id))
            {
                m_allQHObjs.TryGetValue(packItem.id, out btn_item);
            }
            else
            {
                btn_item = Instantiate(m_template);
                m_allQHObjs.Add(packItem.id, btn_item);
            }
            btn_item.SetActive(true);

			btn_item.name = packItem.id.ToString();
			btn_item.transform.parent = m_grid.transform;
			// Rows sit 145 units apart from the grid origin downward: row 0 at 0, row 3 at -435.
			btn_item.transform.localPosition = Vector3.down * i * 145f;
			btn_item.transform.localScale = Vector3.one;

			UILabel name_label = btn_item.transform.Find("name").GetComponent<UILabel>();
			name_label.text = packItem.name;

            Transform _editorBtn = btn_item.transform.Find("editor_btn");
            if (_editorBtn != null)
            {
                _editorBtn.gameObject.name = packItem.id.ToString();
            }

			// An icon is requested only for items flagged is_update, using the first product's
			// image, and requestImage handles the reply.
			if (packItem.product != null && packItem.is_update && packItem.product != null && packItem.product.Count > 0)
			{
                CYDAVIK_Product _product = packItem.product[0];

                string url = string.Format("{0}/Picture?uri={1}&width={2}&height={3}", Config.URL, _product.image, Config.imageWidth, Config.imageHight);
                HttpClient.Instance().RegisterEvent(url, requestImage);
                HttpClient.Instance().AsyncHttpGetFile(url);
            }
		}

        pageNumber = m_allQHObjs.Count / pageSize;
        // After a page-1 reload the scroll bounds are refreshed and the vertical bar is set back
        // to 0.
        if (m_barValue == 0f)
        {
            m_scrollView.UpdateScrollbars(true);
            m_scrollView.verticalScrollBar.Set(m_barValue, true);
        }
    }

    /// <summary>
    /// Builds the URL in the same form the rows use, so requestImage can match the reply to a row.
    /// </summary>
    public void UpdateImage(string image)
    {
		string url = string.Format("{0}/Picture?uri={1}&width={2}&height={3}", Config.URL, image, Config.imageWidth, Config.imageHight);
		HttpClient.Instance().RegisterEvent(url, requestImage);
		HttpClient.Instance().AsyncHttpGetFile(url);
    }

    /// <summary>
    /// The clicked object's name must be an integer id; int.Parse throws otherwise.
    /// </summary>
    private void ClickDisplay(GameObject obj)
    {
        int _key = int.Parse(obj.name);
        DisplayQH(_key);
    }

    /// <summary>
    /// Needs an item with at least one product. It builds the page URL from the first product's sn,
    /// the angle in quarter turns and the direction, hands it to the exhibition window and switches
    /// the main view to that window.
    /// </summary>
    private void DisplayQH(int key)
    {
        CYDAVIK_PlayListItem _item = null;
        m_allPlayList.TryGetValue(key, out _item);
        if(_item == null || _item.product == null || _item.product.Count == 0)
        {
            return;
        }
        int _angle = 180;
        // The angle is divided by 90 in integers: "270" sends 3 and "45" sends 0. TryParse writes
        // 0 when the setting is not an integer, so 0 is then sent.
        int.TryParse(Config.m_angle,out _angle);
        string url = string.Format("{0}/test/parse.html?id={1}&angle={2}&direction={3}", Config.URL, _item.product[0].sn, (_angle/90),Config.m_direction);
        m_webQhWin.m_uri = url;
		SwitchUIAnimation.Instance().SwitchUIAlpha(m_MainView.gameObject, m_webQhWin.gameObject);
    }

    /// <summary>
    /// Runs only when m_is_update has been cleared elsewhere: existing rows just set the flag back,
    /// and with no rows the next page is requested.
    /// </summary>
    private void OnEnable()
    {
        if (!m_is_update)
        {
            if (m_allQHObjs.Count > 0)
            {
                m_is_update = true;
            }
            else
            {
                ContinueRequestData();
            }
        }
    }
    private void OnDisable()
    {
        m_isRquestEnd = false;
    }

	void HiddenView()
	{
		gameObject.SetActive(false);
	}
	void ShowView()
	{

		gameObject.SetActive(true);
	}

	/// <summary>
	/// For each downloaded file it scans every row and rebuilds the picture URL of each product.
	/// Every product whose URL equals the reply's gets the image bytes loaded into a new texture,
	/// and the texture is shown at the configured size.
	/// </summary>
	private void requestImage(HttpClient.Message msg)
	{
		var _iter = m_allQHObjs.GetEnumerator();
		_iter.MoveNext();
		for (int i = 0; i < m_allQHObjs.Count; i++, _iter.MoveNext())
		{
			GameObject gameObj = _iter.Current.Value;
			int id = int.Parse(gameObj.name);
			CYDAVIK_PlayListItem item = null;
			m_allPlayList.TryGetValue(id, out item);
			if (item == null)
			{
				continue;
			}

			if (item.product == null || item.product.Count == 0)
			{
				continue;
			}

			for (int j = 0; j < item.product.Count; j++)
			{
				CYDAVIK_Product product = item.product[j];

				string url = string.Format("{0}/Picture?uri={1}&width={2}&height={3}", Config.URL, product.image, Config.imageWidth, Config.imageHight);
				if (msg.url.Equals(url))
				{
					UITexture _texture = gameObj.transform.Find("icon").transform.GetComponent<UITexture>();
					Texture2D _iconTexture = new Texture2D(256, 256, TextureFormat.ARGB32, false);
					_iconTexture.LoadImage(msg.b_result);
					_texture.mainTexture = _iconTexture;
					_texture.width = Config.imageWidth;
					_texture.height = Config.imageHight;
				}
				else
				{
					continue;
				}
			}
		}
	}

	/// <summary>
	/// Removes and destroys the row and forgets the item, then asks the grid to reposition;
	/// pageNumber is recomputed only on the next reply.
	/// </summary>
	public void DeleteQHItem(int id)
	{
		if (m_allQHObjs.ContainsKey(id))
		{
            GameObject _row = null;
            m_allQHObjs.TryGetValue(id,out _row);
            m_allQHObjs.Remove(id);
            Destroy(_row);
		}

		if (m_allPlayList.ContainsKey(id))
		{
			m_allPlayList.Remove(id);
		}
        m_grid.repositionNow = true;
	}

    /// <summary>
    /// Copies the pairs to a list, sorts them by the item's id descending and refills and returns
    /// the same dictionary; ids 3, 12, 7 come back as 12, 7, 3. Every value must be non-null.
    /// </summary>
    protected Dictionary<int, CYDAVIK_PlayListItem> SortDictionary_Desc(Dictionary<int, CYDAVIK_PlayListItem> dic)
	{
		List<KeyValuePair<int, CYDAVIK_PlayListItem>> myList = new List<KeyValuePair<int, CYDAVIK_PlayListItem>>(dic);


		myList.Sort(delegate(KeyValuePair<int, CYDAVIK_PlayListItem> s1, KeyValuePair<int, CYDAVIK_PlayListItem> s2)
		{
			return s2.Value.id.CompareTo(s1.Value.id);
		});
		dic.Clear();

		foreach (KeyValuePair<int, CYDAVIK_PlayListItem> myItem in myList)
		{
			dic.Add(myItem.Key, myItem.Value);
		}
		return dic;
	}
}

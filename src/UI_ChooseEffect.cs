/*
 * Lists server materials page by page and lets the user pick one for the editor view. Enabling the
 * view sends a page request. requestAllEffects merges the page into CYDAVIK_JsonDataManager under
 * m_key, then lays out one reused or cloned template row per stored component. requestLoadEffect
 * asks for another page when the list is dragged past its end. Clicking a row sets
 * m_chooseComponent and shows only that row's "gou" marker through setGou. ClickYes hands the
 * choice to m_editorView, and ClickBack clears it.
 */
using UnityEngine;
using System.Collections.Generic;
using SolJSON.Convert;
using CYDAVIK_Json;

public class UI_ChooseEffect : MonoBehaviour {

    public UI_EditorView m_editorView;
    GameObject m_template;
    UIScrollView m_scrollView;
    UIGrid m_grid;
    string m_key = "special";
    UILabel m_currentChooseLabel;
    public CYDAVIK_Component m_chooseComponent;
    List<GameObject> m_allEffectObjs = new List<GameObject>();
    /// <summary>
    /// Maps each component id to its row's "gou" object. setGou relies on this map to show one
    /// marker and hide the rest.
    /// </summary>
    Dictionary<int, GameObject> m_allGous = new Dictionary<int, GameObject>();
    public GameObject m_waitingObj;
    /// <summary>
    /// Counts the full pages already held. Requests send pageNumber + 1, so the first request asks
    /// for page 1.
    /// </summary>
    int pageNumber = 0;
    int pageSize = 30;

    void Awake()
    {
        m_template = gameObject.transform.Find("Effect/EffectList/Template").gameObject;
        m_scrollView = gameObject.transform.Find("Effect/EffectList").GetComponent<UIScrollView>();
        m_grid = gameObject.transform.Find("Effect/EffectList/UIGrid").GetComponent<UIGrid>();
        m_currentChooseLabel = gameObject.transform.Find("currentUse/text").GetComponent<UILabel>();
        m_grid.sorting = UIGrid.Sorting.None;
        // Registers the grid's existing "-1" row marker under key -1. This way setGou(-1) in
        // OnDisable shows that marker and hides every component marker.
        m_allGous.Add(-1, m_grid.transform.Find("-1/gou").gameObject);
    }

    void OnEnable()
    {
        httpRequest();
    }

    void OnDisable()
    {
        setGou(-1);
    }

    void httpRequest()
    {
        string url = string.Format("{0}/api/material/page.jhtml?pageNumber={1}&pageSize={2}&type={3}", Config.URL, this.pageNumber + 1, pageSize, m_key);
        HttpClient.Instance().RegisterEvent(url, requestAllEffects);
        HttpClient.Instance().AsyncHttpGet(url);
        WaitingManager.Instance().DisplayWaiting(m_waitingObj,"UI_Effect_http", 10f);
    }

    void requestLoadEffect(UIScrollView view,Vector2 dragDis)
    {
        UIWidget window = gameObject.transform.Find("Effect").GetComponent<UIWidget>();
        float contentHeight = m_allEffectObjs.Count * 81;
        bool isReloadData = false;

        if (contentHeight > window.height)
        {
            // With content 810 and a window 600, remaining = 210 + dragDis.y, so it needs a pull of y <
            // -290 to trigger.
            float remaining = contentHeight - window.height + dragDis.y;
            if (remaining < -80)
            {
                view.mShouldMove = false;
                isReloadData = true;
                httpRequest();
            }
            else 
            {
                view.mShouldMove = true;
            }
        }

        // When the list is shorter than the window, a downward drag of more than 80 requests the
        // next page. isReloadData keeps one call from sending two requests.
        if (!isReloadData && dragDis.y > 80 && contentHeight < window.height)
        {
            view.mShouldMove = false;
            httpRequest();
        }
    }

    void requestAllEffects(HttpClient.Message msg)
    {
        CYDAVIK_ComponentPackage cp = JsonConverter.ToObject<CYDAVIK_ComponentPackage>(msg.s_result);

        // A missing part, a non-success type or an empty page leaves the rows unchanged.
        if (cp == null || cp.message == null || !cp.message.type.Equals("success") || cp.page == null || cp.page.Count == 0)
        {
            return;
        }

        CYDAVIK_JsonDataManager.Instance().AddComonpents(m_key, cp.page);
        // Reading back the whole stored dictionary rebuilds rows for every page loaded so far, not
        // only the new one.
        Dictionary<int, CYDAVIK_Component> dictionary = CYDAVIK_JsonDataManager.Instance().GetComonpents(m_key);
        if (dictionary == null)
        {
            return;
        }

        WaitingManager.Instance().HiddenWaiting(m_waitingObj,"UI_Effect_http");
        Dictionary<int, CYDAVIK_Component>.Enumerator iter = dictionary.GetEnumerator();
        // The enumerator is advanced once here and at the end of each pass, including the skip
        // path. This keeps i aligned with dictionary order, and i also picks row i.
        iter.MoveNext();
        for (int i = 0; i < dictionary.Count; i++)
        {
            CYDAVIK_Component effect = iter.Current.Value;

            if (effect == null)
            {
                iter.MoveNext();
                continue;
            }

            GameObject ui = null;
            // Existing rows are reused by index. A clone is made only once i passes the rows
            // already built.
            if (i <= m_allEffectObjs.Count - 1)
            {
                ui = m_allEffectObjs[i];
                
            }
            else
            {
                ui = Instantiate(m_template);
                m_allEffectObjs.Add(ui);

                if (!m_allGous.ContainsKey(effect.id))
                {
                    GameObject gou = ui.transform.Find("gou").gameObject;
                    m_allGous.Add(effect.id, gou);
                }
            }
            // The row name holds the id that ClickChoose parses back with int.Parse, which throws
            // on a non-numeric name.
            ui.name = effect.id.ToString();
            ui.SetActive(true);
            ui.transform.parent = m_grid.transform;          
            // Each row sits 81 units below the previous one, so row 3 is placed at y = -243. The
            // same 81 is the row height used in requestLoadEffect.
            ui.transform.localPosition = Vector3.down * 81 * i;
            ui.transform.localScale = Vector3.one;
            UILabel name = ui.transform.Find("title").GetComponent<UILabel>();
            name.text = effect.name;
            UILabel des = ui.transform.Find("text").GetComponent<UILabel>();
            des.text = string.Empty;
            
            iter.MoveNext();
        }
        // Integer division counts full pages. With 45 rows, 45 / 30 = 1, so the next request asks
        // for page 2.
        pageNumber = m_allEffectObjs.Count / pageSize;
        m_grid.repositionNow = true;
        m_scrollView.verticalScrollBar.value = 0; 
        // Restores the label and marker for a choice made before this load.
        if (m_chooseComponent != null)
        {
            m_currentChooseLabel.text = m_chooseComponent.name;
            setGou(m_chooseComponent.id);
        }
    }

    void ClickChoose(GameObject obj)
    {
        int id = int.Parse(obj.name);
        m_chooseComponent = CYDAVIK_JsonDataManager.Instance().GetComonpent(m_key, id);

        if (m_chooseComponent != null)
        {
            m_currentChooseLabel.text = m_chooseComponent.name;    
        }
        else
        {
            m_currentChooseLabel.text = Localization.Get("not_have");
        }
        setGou(id);
    }

    void ClickBack()
    {
        m_currentChooseLabel.text = Localization.Get("not_have");
        m_editorView.m_effectCom = null;
        m_chooseComponent = null;
        SwitchUIAnimation.Instance().SwitchUIAlpha(this.gameObject, m_editorView.gameObject);
    }

    void ClickYes()
    {   
        m_currentChooseLabel.text = Localization.Get("not_have");
        m_editorView.m_effectCom = null;
        // The choice is stored on the editor and passed to SetComponent under "special". It is
        // then cleared, so the next opening starts without a choice.
        m_editorView.m_effectCom = m_chooseComponent;
        m_editorView.SetComponent("special", m_chooseComponent);       
        m_chooseComponent = null;
        SwitchUIAnimation.Instance().SwitchUIAlpha(this.gameObject, m_editorView.gameObject);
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
    }

    void HiddenView()
    {
        gameObject.SetActive(false);
    }
    void ShowView()
    {
        gameObject.SetActive(true);
    }

    void setGou(int id)
    {
        // Walks every entry with one manual MoveNext per pass. Only the entry whose key equals id
        // is shown, so an unknown id hides all markers.
        Dictionary<int, GameObject>.Enumerator iter = m_allGous.GetEnumerator();
        iter.MoveNext();
        for(int i = 0; i < m_allGous.Count; i++)
        {
            if(iter.Current.Key == id)
            {
                iter.Current.Value.SetActive(true);
            }
            else
            {
                iter.Current.Value.SetActive(false);
            }
            iter.MoveNext();
        }
    }
}

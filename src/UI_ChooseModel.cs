using System.Collections.Generic;
using System;
using CYDAVIK_Json;
using SolJSON.Convert;
using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

public class UI_ChooseModel : MonoBehaviour
{
    public UI_EditorView m_editorView;
    GameObject m_template;
    UIScrollView m_scrollView;
    UIGrid m_grid;
    UILabel m_currentChooseLabel;
    public CYDAVIK_Product m_modelData;

    List<GameObject> m_allModelObjs = new List<GameObject>();
    int pageSize = 30;

    string URL;

    int pageNumber;

    public GameObject m_waitingObj;

    private bool m_isRquestEnd;

    Dictionary<int, CYDAVIK_Product> m_allModels = new Dictionary<int, CYDAVIK_Product>();
    Dictionary<int, GameObject> m_allGous = new Dictionary<int, GameObject>();
    void Awake()
    {
        m_template = transform.Find("Model/ModelList/Template").gameObject;
        m_scrollView = transform.Find("Model/ModelList").GetComponent<UIScrollView>();
        m_grid = transform.Find("Model/ModelList/UIGrid").GetComponent<UIGrid>();
        m_currentChooseLabel = transform.Find("currentUse/text").GetComponent<UILabel>();

        m_grid.sorting = UIGrid.Sorting.None;
    }
    void OnEnable()
    {
        UrlRequest();

        WaitingManager.Instance().DisplayWaiting(m_waitingObj, "UI_ChooseMusic_http", 10f);
    }

    void OnDisable()
    {
        setGou(-1);
    }
    void UrlRequest()
    {
       URL = string.Format("{0}/api/member/products/page.jhtml",Config.URL);

        string request = string.Format("{0}?pageNumber={1}&pageSize={2}", URL, pageNumber + 1, pageSize);

        HttpClient.Instance().RegisterEvent(request, requestAllMdoels);
        HttpClient.Instance().AsyncHttpGet(request);
    }

    void requestLoadModel(UIScrollView view, Vector2 dragDis)
    {
        UIWidget widget = transform.Find("Model").GetComponent<UIWidget>();
        float height = m_allModelObjs.Count * 81;
        bool isReloadData = false;

        if (height > widget.height)
        {
           float disy =  height - widget.height+dragDis.y;
           if (disy < -80)
           {
               view.mShouldMove = false;
               isReloadData = true;

               UrlRequest();
           }
           else
           {
               view.mShouldMove = true;
           }
        }

        if (!isReloadData && dragDis.y > 80 && height < widget.height)
        {
            view.mShouldMove = false;
            UrlRequest();
        }
    }
    void requestAllMdoels(HttpClient.Message msg)
    {
        WaitingManager.Instance().HiddenWaiting(m_waitingObj, "UI_ChooseMusic_http");

        CYDAVIK_ProductsPackage package = JsonConverter.ToObject<CYDAVIK_ProductsPackage>(msg.s_result);
       if(package == null || package.code != 1)
       {
           m_scrollView.currentMomentum = new Vector3(0, 0.01f, 0f);
           return;
       }

        if (package.page == null || package.page.Count == 0)
            return;
       for(int i =0;i<package.page.Count;i++)
       {
           CYDAVIK_Product pro = package.page[i];
           if (!m_allModels.ContainsKey(pro.id))
               m_allModels.Add(pro.id, pro);
       }
        #region 生成
        //生成控件
        var enums = m_allModels.GetEnumerator();
        enums.MoveNext();
        for (int i = 0; i < m_allModels.Count; i++)
        {
            CYDAVIK_Product model = enums.Current.Value;
            if (model == null)
            {
                enums.MoveNext();

                continue;
            }

            GameObject obj = null;
            if (i <= m_allModelObjs.Count - 1)
            {
                obj = m_allModelObjs[i];
            }
            else
            {
                obj = GameObject.Instantiate(m_template);
                m_allModelObjs.Add(obj);

                if (!m_allGous.ContainsKey(model.id))
                {
                    GameObject gou = obj.transform.Find("gou").gameObject;
                    m_allGous.Add(model.id, gou);
                }
            }

            obj.name = model.id.ToString();
            obj.SetActive(true);
            obj.transform.parent = m_grid.transform;
            obj.transform.localPosition = Vector3.down * 81 * i;
            obj.transform.localScale = Vector3.one;

            UILabel name = obj.transform.Find("title").GetComponent<UILabel>();
            name.text = model.name;
            UILabel describe = obj.transform.Find("text").GetComponent<UILabel>();
            describe.text = string.Empty;

            enums.MoveNext();
        }
        #endregion

        pageNumber = m_allModelObjs.Count / pageSize;
        m_grid.repositionNow = true;
        m_scrollView.verticalScrollBar.value = 0f;

        if (package.page.Count == pageSize)
            UrlRequest();

        // 编辑另存为后,选择之前的模型
        if (m_modelData != null)
        {
            m_currentChooseLabel.text = m_modelData.name;
            setGou(m_modelData.id);
        }
    }
    void ClickChoose(GameObject obj)
    {
        int id = Int32.Parse(obj.name);
        m_allModels.TryGetValue(id, out m_modelData);

        if(m_modelData != null)
        {
            m_currentChooseLabel.text = m_modelData.name;

            setGou(m_modelData.id);
        }
    }

    void ClickBack()
    {
        m_currentChooseLabel.text = Localization.Get("not_have");
        m_editorView.m_modelData = null;

        SwitchUIAnimation.Instance().SwitchUIAlpha(gameObject, m_editorView.gameObject);
    }


    void ClickYes()
    {
        if(m_modelData == null)
        {
            PromptManager.Instance().AddPrompt(Localization.Get("choose_one_model"));

            return;
        }
        m_currentChooseLabel.text = Localization.Get("not_have");

        m_editorView.m_modelData = null;
        m_editorView.m_modelData = m_modelData;

        SwitchUIAnimation.Instance().SwitchUIAlpha(gameObject, m_editorView.gameObject);
    }


    void Update()
    {
        if(Application.platform == RuntimePlatform.Android)
        {
            if(Input.GetKeyDown(KeyCode.Escape))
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
        var enums = m_allGous.GetEnumerator();

        enums.MoveNext();
        for (int i = 0; i < m_allGous.Count; i++)
        {
            if(enums.Current.Key == id)
            {
                enums.Current.Value.SetActive(true);
            }
            else
            {
                enums.Current.Value.SetActive(false);
            }

            enums.MoveNext();
        }
    }
}

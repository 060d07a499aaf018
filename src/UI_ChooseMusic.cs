using System.Collections.Generic;
using System;
using CYDAVIK_Json;
using SolJSON.Convert;
using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

public class UI_ChooseMusic : MonoBehaviour 
{
    public UI_EditorView m_editorView;
    GameObject m_template;
    UIScrollView m_scrollView;
    UIGrid m_grid;
    UILabel m_currentChooseLabel;
    public CYDAVIK_Component m_chooseComponent;

    string m_key = "sound";

    List<GameObject> m_allMusicObjs = new List<GameObject>();
    int pageSize = 30;

    int pageNumber;

    public GameObject m_waitingObj;
    Dictionary<int, GameObject> m_allGous = new Dictionary<int, GameObject>();

	void Awake() 
    {
        m_template = transform.Find("Music/musicList/Template").gameObject;
        m_scrollView = transform.Find("Music/musicList").GetComponent<UIScrollView>();
        m_grid = transform.Find("Music/musicList/UIGrid").GetComponent<UIGrid>();
        m_currentChooseLabel = transform.Find("currentUse/text").GetComponent<UILabel>();

        m_grid.sorting = UIGrid.Sorting.None;

        m_allGous.Add(-1,m_grid.transform.Find("-1/gou").gameObject);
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
        string url = string.Format("{0}/api/material/page.jhtml?pageNumber={1}&pageSize={2}&type={3}", Config.URL, pageNumber + 1, pageSize, m_key);

        HttpClient.Instance().RegisterEvent(url, requestAllMusics);
        HttpClient.Instance().AsyncHttpGet(url);

        WaitingManager.Instance().DisplayWaiting(m_waitingObj, "UI_Music_http", 10f);
    }

    void requestLoadMusic(UIScrollView view, Vector2 dragDis)
    {
        UIWidget widget = transform.Find("Music").GetComponent<UIWidget>();
        float height = m_allMusicObjs.Count * 81;
        bool isReloadData = false;

        if (height > widget.height)
        {
            float disy = height - widget.height + dragDis.y;
            if (disy < -80)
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

        if (!isReloadData && dragDis.y > 80 && height < widget.height)
        {
            view.mShouldMove = false;
            httpRequest();
        }
    }
    void requestAllMusics(HttpClient.Message msg)
    {
        WaitingManager.Instance().HiddenWaiting(m_waitingObj, "UI_Music_http");

        CYDAVIK_ComponentPackage package = JsonConverter.ToObject<CYDAVIK_ComponentPackage>(msg.s_result);

        if (package == null || package.message == null || !package.message.type.Equals("success") ||
            package.page == null || package.page.Count == 0)
            return;

        CYDAVIK_JsonDataManager.Instance().AddComonpents(m_key, package.page);
        Dictionary<int, CYDAVIK_Component> musics = CYDAVIK_JsonDataManager.Instance().GetComonpents(m_key);
        if (musics == null)
            return;

        #region 生成
        //生成控件
        var musicEnums = musics.GetEnumerator();
        musicEnums.MoveNext();
        for (int i = 0; i < musics.Count; i++)
        {
            CYDAVIK_Component music = musicEnums.Current.Value;
            if (music == null)
            {
                musicEnums.MoveNext();

                continue;
            }

            GameObject obj = null;
            if (i <= m_allMusicObjs.Count - 1)
            {
                obj = m_allMusicObjs[i];
            }
            else
            {
                obj = GameObject.Instantiate(m_template);
                m_allMusicObjs.Add(obj);

                if(!m_allGous.ContainsKey(music.id))
                {
                    GameObject gou = obj.transform.Find("gou").gameObject;
                    m_allGous.Add(music.id, gou);
                }
            }

            obj.name = music.id.ToString();
            obj.SetActive(true);
            obj.transform.parent = m_grid.transform;
            obj.transform.localPosition = Vector3.down * 81 * i;
            obj.transform.localScale = Vector3.one;

            UILabel name = obj.transform.Find("title").GetComponent<UILabel>();
            name.text = music.name;
            UILabel describe = obj.transform.Find("text").GetComponent<UILabel>();
            describe.text = string.Empty;

            musicEnums.MoveNext();
        }
        #endregion

        pageNumber = m_allMusicObjs.Count / pageSize;
        m_grid.repositionNow = true;
        m_scrollView.verticalScrollBar.value = 0f;

        // 编辑另存为后,选择之前的音乐
        if (m_chooseComponent != null)
        {
            m_currentChooseLabel.text = m_chooseComponent.name;
            setGou(m_chooseComponent.id);
        }
    }
    void ClickChoose(GameObject obj)
    {
        int id = Int32.Parse(obj.name);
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
        m_editorView.m_musicCom = null;
        m_chooseComponent = null;

        SwitchUIAnimation.Instance().SwitchUIAlpha(gameObject, m_editorView.gameObject);
    }


    void ClickYes()
    {
        m_currentChooseLabel.text = Localization.Get("not_have");
        m_editorView.m_musicCom = null;

        m_editorView.m_musicCom = m_chooseComponent;
        m_editorView.SetComponent(m_key , m_chooseComponent);
        m_chooseComponent = null;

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

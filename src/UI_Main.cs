using UnityEngine;
using System;
using SolJSON.Convert;
using System.Collections;
using UnityEngine.SceneManagement;

public class UI_Main : MonoBehaviour {
    GameObject m_ModelListView = null;
    GameObject m_QhListView = null;

    GameObject m_settingView = null;

    UILabel m_tileLabel = null;

    GameObject m_webViewObj = null;
    GameObject m_modelViewObj = null;

    GameObject m_currentDisplayObj = null;

    UILabel m_qhbtnLabel = null;
    UILabel m_modelbtnLabel = null;
    UILabel m_selfbtnLabel = null;

    public GameObject m_ui_MainView = null;

    public CYDAVIK_Json.CYDAVIK_Member m_member = null;

    GameObject m_ar_btnObj = null;

    GameObject m_switchBtn = null;

    UILabel m_webBtnLabel = null;
    UILabel m_myBtnLabel = null;

    UI_WebPublicModel m_webModel = null;
    UISprite m_mybtnsp;

    public GameObject ar_btn_object;
    public GameObject m_backWaitObj;

    UISprite m_webBtn;

    void Awake() {
        if (UI_LoadingManager.Instance().AddGameObject("UI_Main", m_ui_MainView)) {
        }

        m_ar_btnObj = transform.Find("Top/ar_btn").gameObject;

        m_qhbtnLabel = transform.Find("Top/Menu_down/btn_list/qh_btn/Label").GetComponent<UILabel>();
        m_modelbtnLabel = transform.Find("Top/Menu_down/btn_list/model_btn/Label").GetComponent<UILabel>();
        m_selfbtnLabel = transform.Find("Top/Menu_down/btn_list/self_btn/Label").GetComponent<UILabel>();
        m_tileLabel = transform.Find("Top/Title/name").GetComponent<UILabel>();

        m_switchBtn = transform.Find("Top/Title/switchBtn").gameObject;

        UILabel tile_label = transform.Find("Top/Title/switchBtn/web_btn/Label").GetComponent<UILabel>();
        tile_label.text = Localization.Get("model_tile_name");

        UILabel tile_model_label = transform.Find("Top/Title/switchBtn/my_btn/Label").GetComponent<UILabel>();
        tile_model_label.text = Localization.Get("mymodel");

       
        m_webBtn = transform.Find("Top/Title/switchBtn/web_btn/Sprite").GetComponent<UISprite>();

        m_webBtnLabel = transform.Find("Top/Title/switchBtn/web_btn/Label").GetComponent<UILabel>();
        m_myBtnLabel = transform.Find("Top/Title/switchBtn/my_btn/Label").GetComponent<UILabel>();

        m_ModelListView = transform.Find("Top/scrollView/page").gameObject;
        m_modelViewObj = transform.Find("Top/scrollView/page/Model").gameObject;

        m_modelViewObj.SetActive(false);

        m_webModel = transform.Find("Top/scrollView/page/PublicModel").GetComponent<UI_WebPublicModel>();
        m_webViewObj = transform.Find("Top/scrollView/page/PublicModel").gameObject;
        
        m_webViewObj.SetActive(true);

        m_QhListView = transform.Find("Top/scrollView/QH").gameObject;
        m_QhListView.SetActive(false);

        m_settingView = transform.Find("setting").gameObject;
        m_mybtnsp = transform.Find("Top/Title/switchBtn/my_btn/Sprite").GetComponent<UISprite>();

        m_settingView.SetActive(false);

        m_currentDisplayObj = m_ModelListView;


        string _Url = string.Format("{0}/api/member/profile/query.jhtml", Config.URL);

        HttpClient.Instance().RegisterEvent(_Url, MemberCallBack);

        HttpClient.Instance().AsyncHttpGet(_Url);

        _Url = string.Format("{0}/api/version/query.jhtml", Config.URL);
        HttpClient.Instance().RegisterEvent(_Url, VersionCallBack);
        HttpClient.Instance().AsyncHttpGet(_Url);

        m_qhbtnLabel.text = Localization.Get("qh_tile_name");
        m_modelbtnLabel.text = Localization.Get("model_tile_name");
        m_selfbtnLabel.text = Localization.Get("setting_tile_name");

        ClickWebModel();
	}

    void OnEnable() {
    }

    void MemberCallBack(HttpClient.Message msg) {
        if (msg == null || msg.s_result == string.Empty ||  msg.s_result == null) {
            return;
        }

        CYDAVIK_Json.CYDAVIK_MemberPackage _node = JsonConverter.ToObject<CYDAVIK_Json.CYDAVIK_MemberPackage>(msg.s_result);

        if (_node == null || _node.code != 1 || _node.data == null) {
            return;
        }

        m_member = _node.data;

        PlayerPrefs.SetString("username", m_member.username);

        UILabel _nameLabel = m_settingView.transform.Find("userDeatil/offset/Label").GetComponent<UILabel>();

        if (_node.data.nick != null && !_node.data.nick.Equals(string.Empty)) {
            _nameLabel.text = _node.data.nick;
        }

        if (_node.data.head != null && !_node.data.head.Equals(string.Empty)) {
            HttpClient.Instance().RegisterEvent(_node.data.head, requestHeadImage);
            HttpClient.Instance().AsyncHttpGetFile(_node.data.head);
        }
    }

    void requestHeadImage(HttpClient.Message msg) {

        UITexture _texture = m_settingView.transform.Find("userDeatil/offset/head").GetComponent<UITexture>();
        Texture2D _tex = new Texture2D(2, 2, TextureFormat.ARGB32, false);
        _tex.LoadImage(msg.b_result);
        
        _texture.mainTexture = _tex;
        _texture.width = 100;
        _texture.height = 100;
    }

    void Update() {
#if UNITY_ANDROID
        if (Application.platform == RuntimePlatform.Android &&
            Input.GetKeyDown(KeyCode.Escape)) {

            if (m_webViewObj.activeSelf) {
                m_webModel.loadUrl();
                return;
            }
            Application.Quit();
        }
#endif
    }

    void ClickDisplaySetting() {
        m_webViewObj.SetActive(false);
        m_webModel.setDisplay(false);
        m_backWaitObj.SetActive(false);
        m_ar_btnObj.SetActive(false);

        m_qhbtnLabel.text = Localization.Get("qh_tile_name");
        m_modelbtnLabel.text = Localization.Get("model_tile_name");
        m_selfbtnLabel.text = Localization.Get("setting_tile_name");
        m_tileLabel.text = Localization.Get("setting_tile_name");

        SwitchUIAnimation.Instance().SwitchUIAlpha(m_currentDisplayObj, m_settingView);
        m_currentDisplayObj = m_settingView;

        m_switchBtn.SetActive(false);
    }

    void ClickDisplayModel() {
        m_ar_btnObj.SetActive(true);

        m_qhbtnLabel.text = Localization.Get("qh_tile_name");
        m_modelbtnLabel.text = Localization.Get("model_tile_name");
        m_selfbtnLabel.text = Localization.Get("setting_tile_name");
        m_tileLabel.text = string.Empty;

        SwitchUIAnimation.Instance().SwitchUIAlpha(m_currentDisplayObj, m_ModelListView);
        m_currentDisplayObj = m_ModelListView;

        m_switchBtn.SetActive(true);

        bool isState = false;
        isState =  m_webBtn.alpha > 0.5f ? true : false;
        
        m_webViewObj.SetActive(isState);
        m_webModel.setDisplay(isState);
        m_backWaitObj.SetActive(false);
    }

    void ClickDisplayQHList() {
        m_backWaitObj.SetActive(false);

        m_webViewObj.SetActive(false);
        m_webModel.setDisplay(false);

        if (!ApplicationMain.GetManager().m_islogin) {
            PromptManager.Instance().AddDialog(Localization.Get("ReturnToLoginWin"), new DiagLogEvent(ReturnToLoginView), null);
            return;
        }

        m_ar_btnObj.SetActive(false);

        m_qhbtnLabel.text = Localization.Get("qh_tile_name");
        m_modelbtnLabel.text = Localization.Get("model_tile_name");
        m_selfbtnLabel.text = Localization.Get("setting_tile_name");
        m_tileLabel.text = string.Empty;

        SwitchUIAnimation.Instance().SwitchUIAlpha(m_currentDisplayObj, m_QhListView);
        m_currentDisplayObj = m_QhListView;

        m_switchBtn.SetActive(false);
    }

    void ClickWebModel() {
        m_backWaitObj.SetActive(false);

        ar_btn_object.SetActive(true);

        m_modelViewObj.SetActive(false);
        m_webViewObj.SetActive(true);

        m_webModel.setDisplay(true);


        m_webBtnLabel.color = new Color(80 / 255f, 80 / 255f, 80 / 255f);
        m_myBtnLabel.color = new Color(255, 255, 255);
    }

    void ClickModelView() {
        m_backWaitObj.SetActive(false);

        m_webViewObj.SetActive(false);
        m_webModel.setDisplay(false);

        m_webBtnLabel.color = new Color(255, 255, 255);
        m_myBtnLabel.color = new Color(80 / 255f, 80 / 255f, 80 / 255f);

        if (!ApplicationMain.GetManager().m_islogin) {
            m_mybtnsp.alpha = 1f;
            PromptManager.Instance().AddDialog(Localization.Get("ReturnToLoginWin"), new DiagLogEvent(ReturnToLoginView), null);
            return;
        }

        ar_btn_object.SetActive(true);

        m_modelViewObj.SetActive(true);
        m_webViewObj.SetActive(false);
    }

    void HiddenView() { gameObject.SetActive(false); }
    void ShowView() { gameObject.SetActive(true); }

    void ClickAR() {
        GameObject managerObj = GameObject.Find("ApplicationMain");
        DontDestroyOnLoad(managerObj);
        DontDestroyOnLoad(m_ui_MainView);
        m_ui_MainView.SetActive(false);
        UI_LoadingManager.Instance().AddGameObject("UI_Main", m_ui_MainView);
        SceneManager.LoadScene("AR");
        m_webModel.setDisplay(false);

        m_backWaitObj.SetActive(false);
    }

    public void displayWeb() {
        if (m_webViewObj.activeSelf) {
            m_webModel.setDisplay(true);
        }
    }

    void ClickVR() {
        m_backWaitObj.SetActive(false);

        m_webModel.setDisplay(false);
        GameObject managerObj = GameObject.Find("ApplicationMain");
        DontDestroyOnLoad(managerObj);
        DontDestroyOnLoad(m_ui_MainView);
        m_ui_MainView.SetActive(false);
        UI_LoadingManager.Instance().AddGameObject("UI_Main", m_ui_MainView);
        ApplicationMain.GetManager().StartCoroutine(LoadScene());
    }

    IEnumerator LoadScene() {
        yield return new WaitForEndOfFrame(); // 解决部分机型在横屏模式下化身照片分辨率大小自动调节时越界问题
        if (Application.platform != RuntimePlatform.WindowsEditor)
        {
            GameSDK.GameApplication.Initialize().RotateScreen((int)GameSDK.RotateScreenType.LANDSCAPE);
        }
        SceneManager.LoadScene("VR");
    }

    public void SetNickName(string nickName) {
        UI_MainSetting _mainSetting = m_settingView.GetComponent<UI_MainSetting>();
        if (_mainSetting != null) {
            _mainSetting.m_nickName.text = nickName;
        }

    }

    void ReturnToLoginView() {
        Destroy(gameObject);
        SceneManager.LoadScene("UI_Login");
    }

    void VersionCallBack(HttpClient.Message msg) {
        if (msg == null || msg.s_result == string.Empty || msg.s_result == null) {
            return;
        }

        CYDAVIK_Json.CYDAVIK_VersionPackage _node = JsonConverter.ToObject<CYDAVIK_Json.CYDAVIK_VersionPackage>(msg.s_result);
        if (_node == null || _node.code != 1 || _node.data == null) {
            return;
        }

        CYDAVIK_Json.CYDAVIK_VersionData _data = _node.data;

        Config.updateURL = _data.uri;

        if (Config.nowVersion < _data.number) {
            Config.canUpdate = true;
        }

        Config.nowVersion = _data.number;

        Config.mask = _data.mask;

        if (Config.canUpdate && _data.mask == "1") {
            m_webViewObj.SetActive(false);
            m_webModel.setDisplay(false);
            PromptManager.Instance().AddDownload("ss");
        }


    }
}

/*
 * Runs the settings panel that opens feedback, about, user, exhibition and remote panels by fading
 * from m_mainView to them. The user and remote panels need a login first. Start restores the saved
 * view angle into the popup and then hooks SetCurrentSelection, which saves later choices to
 * PlayerPrefs and Config.m_angle. OnEnable keeps the nickname label in step with the user window.
 */
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

public class UI_MainSetting : MonoBehaviour {

    public GameObject m_mainView;

    public GameObject m_aboutView;
    public GameObject m_fankuiView;
    public GameObject m_userView = null;
    public GameObject m_QHView = null;
    public GameObject m_webexhibObj = null;

    public  UIPopupList m_popupList=null;

    public UI_UserViewWIndows m_userViewWins;

    public GameObject m_remoteObj = null;

    public UILabel m_nickName=null;

    public UI_WebPublicModel m_webview;
    void Start() {
        UIGrid _grid = transform.Find("btn_list/offset").GetComponent<UIGrid>();
        _grid.Reposition();
        UISprite _sprite = transform.Find("btn_list/back").GetComponent<UISprite>();
        _sprite.height = 270;


        // A missing key defaults to "360". This restore runs before the handler is added, so it
        // cannot call SetCurrentSelection.
        m_popupList.value = PlayerPrefs.GetString("QH_Angle", "360");

        EventDelegate _evt = new EventDelegate(SetCurrentSelection);
        m_popupList.onChange.Add(_evt);
    }

    public void SetCurrentSelection() {
         // Reads the popup that raised the change. With no current popup, nothing is saved or
         // copied to Config.
         if(UIPopupList.current != null) {
            // Stores the item's key (not its localized text), the value Start feeds back and readers parse.
            string angle = UIPopupList.current.value;

            PlayerPrefs.SetString("QH_Angle", angle);
            Config.m_angle = angle;
        }
    }

	void OnEnable () {
        // Looked up by path on the first enable when the field is unassigned. UI_Main uses the
        // same path for the nickname.
        if (m_nickName == null) {
            m_nickName = transform.Find("userDeatil/offset/Label").GetComponent<UILabel>();            
        }
        // An empty m_update_befor leaves the label as it is. Any other value replaces the nickname
        // on each enable.
        if (m_userViewWins != null && m_userViewWins.m_update_befor != string.Empty) {
            m_nickName.text = m_userViewWins.m_update_befor;
        }
	}

    void OnDisable() {

    }

    void ClickBack() {
        SwitchUIAnimation.Instance().SwitchUIAlpha(m_mainView, m_mainView);
    }

    void ClickCheckUpdate() {
        // canUpdate, updateURL and mask are set by UI_Main's version query. Until that query
        // succeeds, only the prompt appears.
        if (Config.canUpdate) {
            GameSDK.GameApplication.Initialize().UpdateVersion(Config.updateURL, Config.mask);
        } else {
            PromptManager.Instance().AddPrompt(Localization.Get("version_prompt"));
        }
    }

    void ClickFankui() {
        SwitchUIAnimation.Instance().SwitchUIAlpha(m_mainView, m_fankuiView);
    }

    void ClickAbout() {
        SwitchUIAnimation.Instance().SwitchUIAlpha(m_mainView, m_aboutView);
    }

    void ClickUser() {
        // Without a login, a dialog offers the login scene, and the user panel stays closed.
        if (!ApplicationMain.GetManager().m_islogin) {
            PromptManager.Instance().AddDialog(Localization.Get("ReturnToLoginWin"), new DiagLogEvent(ReturnToLoginView), null);
            return;
        }

        UITexture _texture = transform.Find("userDeatil/offset/head").GetComponent<UITexture>();
        // Hands the head image shown here to the user window before it fades in.
        m_userViewWins.m_texture = _texture.mainTexture;
        SwitchUIAnimation.Instance().SwitchUIAlpha(m_mainView, m_userView);
    }

    void ClickQHView() {
        SwitchUIAnimation.Instance().SwitchUIAlpha(m_mainView, m_QHView);
    }

    void ClickExhib() {
        SwitchUIAnimation.Instance().SwitchUIAlpha(m_mainView, m_webexhibObj);        
        // The exhibition panel's own back hides this web view again.
        m_webview.setDisplay(true);
    }
	
	// Update is called once per frame
	void Update () {
        if (Application.platform == RuntimePlatform.Android &&
            Input.GetKeyDown(KeyCode.Escape)) {
            ClickBack();
        }
	}

    void HiddenView() { gameObject.SetActive(false); }
    void ShowView() { gameObject.SetActive(true); }

    void ReturnToLoginView() {
        Destroy(gameObject);
        SceneManager.LoadScene("UI_Login");
    }

    void MyRemote() {
        // Unlike ClickUser, a user who is not logged in gets only a prompt, not the login dialog.
        if (ApplicationMain.GetManager().m_islogin) {
            SwitchUIAnimation.Instance().SwitchUIAlpha(m_mainView, m_remoteObj);
        } else {
            PromptManager.Instance().AddPrompt(Localization.Get("needLogin"));
        }
    }
}

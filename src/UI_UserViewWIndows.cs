/*
 * Runs the profile window: it shows the username and nickname, sends a changed nickname, uploads a
 * new head photo and signs out. Start fills the fields from m_mainView.m_member, and
 * m_update_befor keeps the last accepted nickname, which is restored on empty input, on failure or
 * by No. changeIcon sets isChangeIcon and calls takePhoto. Yes uploads head.jpg from the save path
 * only while that flag is set, and HiddenView clears it.
 */
using UnityEngine;
using System;
using System.IO;


using GameSDK;

public class UI_UserViewWIndows : MonoBehaviour
{
    public GameObject m_waitObj;
    public GameObject m_userHead;

    public UI_Main m_mainView;

    private UILabel nick_lable;
    private UILabel username_label;

    public Texture m_texture;

    public GameObject m_updatePassViw;
    /// <summary>
    /// Last nickname accepted by the server, or the one loaded at Start; compared with the input to
    /// decide whether to send.
    /// </summary>
    public string m_update_befor = string.Empty;
    private UIInput m_inputNick;

    private UITexture icon;

    private bool is_waiting;
    private bool isChangeIcon;

	// Use this for initialization
	void Start () {
        username_label = transform.Find("button_list/offset/userName_btn/name").GetComponent<UILabel>();
        m_inputNick = transform.Find("button_list/offset/nick_btn/input").GetComponent<UIInput>();
        if (m_mainView.m_member != null)
        {
            username_label.text = m_mainView.m_member.username;
            if (m_mainView.m_member.nick != null && !m_mainView.m_member.nick.Equals(string.Empty))
            {
                m_inputNick.value = m_mainView.m_member.nick;
            }
        }

        m_update_befor = m_inputNick.value.Trim();
        icon = transform.Find("button_list/offset/head_btn/icon").GetComponent<UITexture>();
        if (m_texture != null && icon != null)
        {
            icon.mainTexture = m_texture;
        }
	}

    /// <summary>
    /// Closes right after starting the requests; the replies arrive after the window has switched.
    /// </summary>
    public void submitNick()
    {
        Yes();

        ClickBack();
    }

    /// <summary>
    /// On success the window's icon texture is copied to m_userHead; otherwise a fixed
    /// upload-failed prompt is shown.
    /// </summary>
    private void submitCallback(string msg)
    {
        CYDAVIK_Json.CYDAVIK_MessagePackage package = SolJSON.Convert.JsonConverter.ToObject<CYDAVIK_Json.CYDAVIK_MessagePackage>(msg);
        Debug.LogError(package.data + "--------------------------");
        if (is_waiting)
        {
            is_waiting = false;
        }
        if (package.message.type.Equals("success"))
        {
            UITexture _texture = m_userHead.GetComponent<UITexture>();
            if (_texture != null && icon != null)
            {
                _texture.mainTexture = icon.mainTexture;
            }
        }
        else
        {
            PromptManager.Instance().AddPrompt("图片上传失败!");
        }
    }

    /// <summary>
    /// Blank or whitespace input restores the saved nickname, and an unchanged trimmed nickname
    /// sends nothing. The photo upload is decided separately and does not depend on the nickname.
    /// </summary>
    private void Yes()
    {
        if (m_inputNick.value.Trim().Equals(string.Empty))
        {
            m_inputNick.value = m_update_befor;
        }
        else if (!m_inputNick.value.Trim().Equals(m_update_befor))
        {
            is_waiting = true;
            string url = string.Format("{0}/api/member/profile/update.jhtml", Config.URL);
            string param = string.Format("nick={0}", Uri.EscapeDataString(m_inputNick.value.Trim()));

            HttpClient.Instance().RegisterEvent(string.Format("{0}?{1}", url, param), requestUpdateNick);
            HttpClient.Instance().AsyncHttpPost(url, param);
        }

        if (!isChangeIcon)
        {
            return;
        }

        // Uploads only when a photo was requested in this visit and head.jpg exists under the save
        // path.
        string _path = ResourceManager.Instance().GetSavePath() + "head.jpg";

        if (!File.Exists(_path))
        {
            return;
        }

        is_waiting = true;
        HttpClient.Instance().HttpUpLoad("http://www.showroom.example/api/member/profile/head.jhtml", new string[] { _path },null,submitCallback);
    }

    /// <summary>
    /// On failure, or on an unreadable reply, it restores the saved nickname in the input. On
    /// success it makes the trimmed input the new baseline and copies it to the member record and
    /// the main view.
    /// </summary>
    private void requestUpdateNick(HttpClient.Message msg)
    {
        if (is_waiting)
        {
            is_waiting = false;
        }

        CYDAVIK_Json.CYDAVIK_MessagePackage _package = SolJSON.Convert.JsonConverter.ToObject<CYDAVIK_Json.CYDAVIK_MessagePackage>(msg.s_result);
        if (_package == null || !_package.message.type.Equals("success"))
        {
            PromptManager.Instance().AddPrompt(Localization.Get("is_update_error"));
            m_inputNick.value = m_update_befor;
            return;
        }
        PromptManager.Instance().AddPrompt(_package.message.content);

        m_update_befor = m_inputNick.value.Trim();
        m_mainView.m_member.nick = m_update_befor;
        m_mainView.SetNickName(m_update_befor);
    }

    private void No()
    {
        m_inputNick.value = m_update_befor;
    }

	// Update is called once per frame
	void Update () {
        if (Application.platform == RuntimePlatform.WindowsEditor && Input.GetKeyDown(KeyCode.Escape))
        {
            ClickBack();
        }
	}

	private void ClickBack()
	{
		SwitchUIAnimation.Instance().SwitchUIAlpha(gameObject, m_mainView.gameObject);
    }

    private void ClickUpdatePass()
    {
        SwitchUIAnimation.Instance().SwitchUIAlpha(gameObject, m_updatePassViw);
    }

    /// <summary>
    /// Empties both stored cookie sets and cancels pending requests. It then destroys the UI root,
    /// clears model data and loads the login scene, keeping ApplicationMain alive across the load
    /// and marking the user logged out.
    /// </summary>
    private void ClickExit()
    {
        //退出登录状态时候，需要清楚cookie信息
        PlayerPrefs.SetString("cookieName_1", string.Empty);
        PlayerPrefs.SetString("cookieValue_1", string.Empty);
        PlayerPrefs.SetString("cookiePath_1", string.Empty);
        PlayerPrefs.SetString("cookieDomain_1", string.Empty);

        PlayerPrefs.SetString("cookieName_2", string.Empty);
        PlayerPrefs.SetString("cookieValue_2", string.Empty);
        PlayerPrefs.SetString("cookiePath_2", string.Empty);
        PlayerPrefs.SetString("cookieDomain_2", string.Empty);
		HttpClient.Instance().ClearAllRequest();
        //清理内存
        GameObject _uiRoot = UI_LoadingManager.Instance().GetGameObject("UI");
        if (_uiRoot != null)
        {
            Destroy(_uiRoot);
        }

        CYDAVIK_Json.CYDAVIK_JsonDataManager.Instance().ClearModelData();

        GameObject _manager = GameObject.Find("ApplicationMain");
        // Marked before LoadScene, so the manager that GetManager returns below survives the scene
        // switch.
        DontDestroyOnLoad(_manager);

        UnityEngine.SceneManagement.SceneManager.LoadScene("UI_Login");

        ApplicationMain.GetManager().m_islogin = false;
    }

	/// <summary>
	/// Clears the photo flag, so an upload needs a new changeIcon on the next visit.
	/// </summary>
	void HiddenView()
	{
        isChangeIcon = false;
		gameObject.SetActive(false);
	}
	void ShowView()
	{

		gameObject.SetActive(true);
	}

    private void changeIcon()
    {
        isChangeIcon = true;
        GameApplication.Initialize().takePhoto();
    }

    /// <summary>
    /// OnEnable runs before Start, so on the first enable icon is still null and nothing is copied;
    /// later enables copy the head texture into the window's icon.
    /// </summary>
    private void OnEnable()
    {
            UITexture _texture = m_userHead.GetComponent<UITexture>();
            if (_texture != null && icon != null)
            {
                icon.mainTexture = _texture.mainTexture;
            }
    }
}

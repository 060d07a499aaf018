/*
 * Logs in with an account and password. After the same checks used by the register and reset
 * views, OnClickLogin posts the form and LoginCallBack prompts the server message. On a "success"
 * type it clears UI_LoadingManager and copies the cookies held by HttpClient into PlayerPrefs. It
 * then marks ApplicationMain's manager as logged in and loads the UI_Main scene while keeping the
 * ApplicationMain object. Other handlers switch to the register or reset views or toggle how the
 * password is shown.
 */
using UnityEngine;
using System.Net;
using SolJSON.Convert;
using CYDAVIK_Json;
using UnityEngine.SceneManagement;

public class UI_Login : MonoBehaviour {

    string URL;
    UIInput m_account_input;
    UIInput m_password_input;
    UITexture m_background;
    public GameObject m_waitingObj;
    public GameObject m_registerView;
    public GameObject m_findPassView;

    /// <summary>
    /// Holds the type of the last login reply; only "success" leads to the scene change.
    /// </summary>
    string success = string.Empty;

    public void Start()
    {
        // The URL is built in Start, so OnClickLogin relies on Start having run.
        URL = string.Format("{0}/api/login/submit.jhtml", Config.URL);
        m_account_input = gameObject.transform.Find("Login/Input/account_input").GetComponent<UIInput>();
        m_password_input = gameObject.transform.Find("Login/Input/password_input").GetComponent<UIInput>();

        if (m_password_input.label == null || m_password_input.label == null)
        {
            Debug.LogError("m_password_input is null...........");
        } 

    }

    void OnDestroy()
    {
        
    }

    void OnClickLogin()
    {
        // The form is built before validation but is only sent if the inputs pass.
        string data = string.Format("username={0}&password={1}", System.Uri.EscapeDataString(m_account_input.value), System.Uri.EscapeDataString(m_password_input.value));
        if (CheckAccountPass())
        {
            HttpClient.Instance().RegisterEvent(string.Format("{0}?{1}", URL, data), LoginCallBack);
            HttpClient.Instance().AsyncHttpPost(URL, data);
            WaitingManager.Instance().DisplayWaiting(m_waitingObj, "UI_Login", 10f);
        }
    }

    void LoginCallBack(HttpClient.Message state)
    {
        WaitingManager.Instance().HiddenWaiting(m_waitingObj, "UI_Login");
        CYDAVIK_Message m = JsonConverter.ToObject<CYDAVIK_Message>(state.s_result);
        if (m == null) return;
        success = m.type;
        // The server message is prompted whether or not the login succeeded.
        PromptManager.Instance().AddPrompt(m.content);
        if (success.Equals("success"))
        {
            UI_LoadingManager.Instance().Clear();
            if (null != HttpClient.Instance().m_userName)
            {
                // Each cookie's name, value, path and domain are stored under keys ending in _1
                // for m_userName and _2 for m_passWord.
                Cookie cookie1 = HttpClient.Instance().m_userName;
                PlayerPrefs.SetString("cookieName_1", cookie1.Name);
                PlayerPrefs.SetString("cookieValue_1", cookie1.Value);
                PlayerPrefs.SetString("cookiePath_1", cookie1.Path);
                PlayerPrefs.SetString("cookieDomain_1", cookie1.Domain);
            }

            if (null != HttpClient.Instance().m_passWord)
            {
                Cookie cookie2 = HttpClient.Instance().m_passWord;
                PlayerPrefs.SetString("cookieName_2", cookie2.Name);
                PlayerPrefs.SetString("cookieValue_2", cookie2.Value);
                PlayerPrefs.SetString("cookiePath_2", cookie2.Path);
                PlayerPrefs.SetString("cookieDomain_2", cookie2.Domain);
            }
            ApplicationMain.GetManager().m_islogin = true;
            GameObject hMainApp = GameObject.Find("ApplicationMain");
            // Keeps the ApplicationMain object alive through LoadScene, which would otherwise
            // destroy it along with the login scene.
            DontDestroyOnLoad(hMainApp);
            SceneManager.LoadScene("UI_Main");
        }
    }


    void ClickRegister()
    {
        SwitchUIAnimation.Instance().SwitchUIAlpha(gameObject,m_registerView);
    }

    void ClickFindPass()
    {
        SwitchUIAnimation.Instance().SwitchUIAlpha(gameObject,m_findPassView);
    }

    /// <summary>
    /// Toggles between plain and masked display. Masking writes one x per character, so "abc123"
    /// shows as xxxxxx.
    /// </summary>
    void ClickDisplayPass()
    {
        if (m_password_input.inputType == UIInput.InputType.Password)
        {
            m_password_input.inputType = UIInput.InputType.Standard;
            m_password_input.label.text = m_password_input.value;
        }
        else
        {
            m_password_input.inputType = UIInput.InputType.Password;

            string hidePass = string.Empty;
            for (int i = 0; i < m_password_input.value.Length; i++)
            {
                hidePass += "x";
            }

            m_password_input.label.text = string.Empty;
            m_password_input.label.text = hidePass;
        }
    }

    void Update()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // On Android the back key quits the app from this view instead of switching views.
                Application.Quit();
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

    bool CheckAccountPass()
    {
        if (m_account_input.value.Equals(string.Empty))
        {
            PromptManager.Instance().AddPrompt(Localization.Get("regsiter_accout_error_1"));
            return false;
        }
        else if (!System.Text.RegularExpressions.Regex.IsMatch(m_account_input.value, @"^0?1[3458][0-9]\d{8}$"))
        {
           PromptManager.Instance().AddPrompt(Localization.Get("regsiter_accout_error_2"));
           return false;
        }
        else if (m_password_input.value.Equals(string.Empty))
        {
           PromptManager.Instance().AddPrompt(Localization.Get("regsiter_accout_error_3"));
           return false;
        }
        else if(m_password_input.value.Length < 6)
        {
           PromptManager.Instance().AddPrompt(Localization.Get("regsiter_accout_error_4"));
           return false;
        }
        return true;
    }
}

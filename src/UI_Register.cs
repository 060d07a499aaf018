/*
 * Registers a new account through an SMS code and then logs in. clickSendMessage validates the
 * inputs and posts a send request with model memberRegister. On success, AuthCodeCallBack sets
 * m_excuteTime to 60 and registers CountDownTime with ServerTime, and further sends are blocked
 * while the count is nonzero. ClickRegister posts the account, password and code. On a success
 * reply, RegisterCallBack stores HttpClient's cookies, marks the user logged in and loads UI_Main,
 * just as a successful login does. The inputs are found in Start, which the handlers depend on.
 */
using UnityEngine;
using SolJSON.Convert;
using CYDAVIK_Json;
using System;
using System.IO;
using System.Net;
using UnityEngine.SceneManagement;

public class UI_Register : MonoBehaviour {

    public GameObject m_loginView;
    public GameObject m_Waitingobj;
    UIInput m_account_input;
    UIInput m_pass_input;
    UIInput m_authcode_input;
    UISprite send_btn_sprite;
    /// <summary>
    /// Counts the steps until another code may be requested; CountDownTime brings it back to 0.
    /// </summary>
    int m_excuteTime = 0;
    UILabel m_countDownLabel;

	// Use this for initialization
	void Start () {
        m_account_input = gameObject.transform.Find("Register/Input/account_input").GetComponent<UIInput>();
        m_pass_input = gameObject.transform.Find("Register/Input/password_input").GetComponent<UIInput>();
        m_authcode_input = gameObject.transform.Find("Register/Input/authcode_input").GetComponent<UIInput>();
        send_btn_sprite = gameObject.transform.Find("Register/Input/send_btn").GetComponent<UISprite>();
        m_countDownLabel = gameObject.transform.Find("Register/Input/send_btn/Label").GetComponent<UILabel>();
    }
	
	// Update is called once per frame
	void Update () {
	    if (Application.platform == RuntimePlatform.Android) 
	    {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                ClickBack();
            }
	    }
	}

    void clickSendMessage(GameObject obj)
    {
        // Requesting a code validates the password too, so both fields must be filled first.
        if (CheckAccountPass())
        {
            if (m_excuteTime == 0)
            {
                string url = string.Format("{0}/sms/send.jhtml", Config.URL);
                // The account is not escaped here, but it has passed the digits-only pattern in
                // CheckAccountPass.
                string data = string.Format("target={0}&model=memberRegister", m_account_input.value);
                // The callback is registered under the URL joined with the form data, the key
                // format used by every request in these views.
                HttpClient.Instance().RegisterEvent(string.Format("{0}?{1}", url, data), AuthCodeCallBack);
                HttpClient.Instance().AsyncHttpPost(url, data);
                WaitingManager.Instance().DisplayWaiting(m_Waitingobj, "UI_Register", 10f);
            }
        }
    }

    void AuthCodeCallBack(HttpClient.Message msg)
    {
        WaitingManager.Instance().HiddenWaiting(m_Waitingobj, "UI_Register");
        CYDAVIK_MessagePackage message = JsonConverter.ToObject<CYDAVIK_MessagePackage>(msg.s_result);
        if (message == null) return;
        // Success requires code 1 with a message; a failure prompts the message when there is
        // one.
        if (message.message != null && message.code == 1)
        {
            // Starts at 60. The send button is refused until CountDownTime has lowered this back
            // to 0.
            m_excuteTime = 60;
            m_countDownLabel.text = string.Format("{0}:{1}",Localization.Get("count_down"), m_excuteTime);
            send_btn_sprite.color = new Color(0, 255, 255, 255);
            ServerTime.Instance().RegisterTriggerTime(1.0f, true, CountDownTime);
        }
        else if (message.message != null)
        {
           PromptManager.Instance().AddPrompt((message.message).content);
        }
    }
    
    void CountDownTime()
    {
        // Each call lowers the count by one, so from 60 the label shows 59, then 58 and down. At 0
        // the trigger is removed, the label is reset and the button color is restored.
        m_excuteTime -= 1;
        m_countDownLabel.text = string.Format("{0}:{1}",Localization.Get("count_down"), m_excuteTime);
        if (m_excuteTime <= 0)
        {
            m_excuteTime = 0;
            ServerTime.Instance().UnRegisterTriggerTime(CountDownTime);
            m_countDownLabel.text = Localization.Get("get_authcode");
            send_btn_sprite.color = new Color(255, 255, 255, 255);
        }
    }

    void ClickRegister()
    {
        if (CheckAccountPass() && CheckAuthCode())
        {
            string url = string.Format("{0}/api/register/submit.jhtml", Config.URL);
            // The one password input fills both password and enPassword, and each value is
            // URL-escaped.
            string data = string.Format("username={0}&password={1}&enPassword={2}&captcha={3}",Uri.EscapeDataString(m_account_input.value),Uri.EscapeDataString(m_pass_input.value),Uri.EscapeDataString(m_pass_input.value),Uri.EscapeDataString(m_authcode_input.value));
            HttpClient.Instance().RegisterEvent(string.Format("{0}?{1}", url, data), RegisterCallBack);
            HttpClient.Instance().AsyncHttpPost(url, data);
            WaitingManager.Instance().DisplayWaiting(m_Waitingobj, "UI_Register", 10f);
        }
    }
    
    void RegisterCallBack(HttpClient.Message msg)
    {
        WaitingManager.Instance().HiddenWaiting(m_Waitingobj,"UI_Register");
        CYDAVIK_MessagePackage message = JsonConverter.ToObject<CYDAVIK_MessagePackage>(msg.s_result);
        if (message == null) return;
        // Code 1 with a message means success; any other reply only leads to the prompt below.
        if (message.message != null && message.code == 1)
        {
            UI_LoadingManager.Instance().Clear();
           
            // The cookies go under the same PlayerPrefs keys the login view writes: name, value,
            // path and domain for each.
            if (null != HttpClient.Instance().m_userName)
            {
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
            // Keeps ApplicationMain alive through the scene load that replaces the register view's
            // scene.
            DontDestroyOnLoad(hMainApp);
            SceneManager.LoadScene("UI_Main");
        }
        // Shown after the scene load is requested as well as on failure, when the reply has a
        // message.
        if (message.message != null)
            PromptManager.Instance().AddPrompt((message.message).content);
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
        else if (m_pass_input.value.Equals(string.Empty))
        {
            PromptManager.Instance().AddPrompt(Localization.Get("regsiter_accout_error_3"));
            return false;
        }
        else if (m_pass_input.value.Length < 6)
        {
            // A five-character password is rejected; six passes.
            PromptManager.Instance().AddPrompt(Localization.Get("regsiter_accout_error_4"));
            return false;
        }
        return true;
    }

    bool CheckAuthCode()
    {
        // Only emptiness is checked here.
        if (m_authcode_input.value.Equals(string.Empty))
        {
            PromptManager.Instance().AddPrompt(Localization.Get("regsiter_accout_error_5"));
            return false;
        }
        return true;
    }

    void ClickBack()
    {
        // Switches from this view to the login view; the Android back key also lands here.
        SwitchUIAnimation.Instance().SwitchUIAlpha(gameObject,m_loginView);
    }

    void HiddenView()
    {
        gameObject.SetActive(false);
    }
    void ShowView()
    {
        gameObject.SetActive(true);
    }
}

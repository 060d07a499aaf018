/*
 * Resets a password through an SMS code. clickSendMessage validates the inputs and posts a send
 * request. On success, AuthCodeCallBack sets m_excuteTime to 60 and registers CountDownTime with
 * ServerTime. While m_excuteTime is nonzero, further sends are refused. ClickFindPass posts the
 * new password with the code, and RegisterCallBack returns to the login view on success. The
 * inputs are found in Start, so the click handlers depend on it having run.
 */
using UnityEngine;
using CYDAVIK_Json;
using SolJSON.Convert;

public class UI_FindPass : MonoBehaviour {

    public GameObject m_loginView;
    public GameObject m_Waitingobj;
    UIInput m_account_input;
    UIInput m_pass_input;
    UIInput m_authcode_input;
    UISprite send_btn_sprite;
    /// <summary>
    /// Counts the steps left before another code may be requested; 0 means sending is allowed.
    /// </summary>
    int m_excuteTime = 0;
    UILabel m_countDownLabel;

    // Use this for initialization
    void Start () {
        m_account_input = gameObject.transform.Find("FindPass/Input/account_input").GetComponent<UIInput>();
        m_pass_input = gameObject.transform.Find("FindPass/Input/password_input").GetComponent<UIInput>();
        m_authcode_input = gameObject.transform.Find("FindPass/Input/authcode_input").GetComponent<UIInput>();
        send_btn_sprite = gameObject.transform.Find("FindPass/Input/send_btn").GetComponent<UISprite>();
        m_countDownLabel = gameObject.transform.Find("FindPass/Input/send_btn/Label").GetComponent<UILabel>();
    }
	
	// Update is called once per frame
	void Update () 
    {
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
        // Sending a code checks the password fields too, not only the account.
        if (CheckAccountPass())
        {
            if (m_excuteTime == 0)
            {
                string url = string.Format("{0}/sms/send.jhtml", Config.URL);
                // The account is not escaped here, but it has already passed the digits-only
                // pattern in CheckAccountPass.
                string data = string.Format("target={0}&model=findPassword", m_account_input.value);
                // The callback is registered under the URL joined with the form data, the same key
                // format every request in these views uses.
                HttpClient.Instance().RegisterEvent(string.Format("{0}?{1}", url, data), AuthCodeCallBack);
                HttpClient.Instance().AsyncHttpPost(url, data);

                WaitingManager.Instance().DisplayWaiting(m_Waitingobj, "UI_FindPass", 10f);
            }
        }
    }

    void AuthCodeCallBack(HttpClient.Message msg)
    {
        WaitingManager.Instance().HiddenWaiting(m_Waitingobj, "UI_FindPass");
        CYDAVIK_MessagePackage message = JsonConverter.ToObject<CYDAVIK_MessagePackage>(msg.s_result);
        if (message == null) return;
        // Success needs both a message object and code 1; a failure prompts the message when
        // there is one.
        if (message.message != null && message.code == 1)
        {
            m_excuteTime = 60;
            m_countDownLabel.text = string.Format("{0}:{1}", Localization.Get("count_down"), m_excuteTime);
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
        // Each call lowers the count by one, so from 60 the label reads 59, then 58, and so on. At
        // 0 the trigger is removed and the label returns to the send text.
        m_excuteTime -= 1;
        m_countDownLabel.text = string.Format("{0}:{1}", Localization.Get("count_down"), m_excuteTime);
        if (m_excuteTime <= 0)
        {
            m_excuteTime = 0;
            ServerTime.Instance().UnRegisterTriggerTime(CountDownTime);
            m_countDownLabel.text = Localization.Get("get_authcode");
            send_btn_sprite.color = new Color(255, 255, 255, 255);
        }
    }

    void ClickFindPass()
    {

        if (CheckAccountPass() && CheckAuthCode())
        {
            string url = string.Format("{0}/api/password/reset.jhtml", Config.URL);
            // Both password fields are filled from the one input, and every value is URL-escaped.
            string data = string.Format("username={0}&password={1}&confirmPassword={2}&captcha={3}",System.Uri.EscapeDataString(m_account_input.value),System.Uri.EscapeDataString(m_pass_input.value),System.Uri.EscapeDataString(m_pass_input.value),System.Uri.EscapeDataString(m_authcode_input.value));
            HttpClient.Instance().RegisterEvent(string.Format("{0}?{1}", url, data), RegisterCallBack);
            HttpClient.Instance().AsyncHttpPost(url, data);
            WaitingManager.Instance().DisplayWaiting(m_Waitingobj, "UI_FindPass", 10f);
        }
    }

    void RegisterCallBack(HttpClient.Message msg)
    {
        WaitingManager.Instance().HiddenWaiting(m_Waitingobj, "UI_FindPass");
        CYDAVIK_MessagePackage message = JsonConverter.ToObject<CYDAVIK_MessagePackage>(msg.s_result);
        if (message == null) return;
        // Success switches back to login, and the server message is prompted in both cases.
        if (message.message != null && message.code == 1)
        {
            ClickBack();
        }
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
            PromptManager.Instance().AddPrompt(Localization.Get("regsiter_accout_error_4"));
            return false;
        }
        return true;
    }

    bool CheckAuthCode()
    {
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

/*
 * Runs the password-reset window: it checks the account and password, posts a request for an SMS
 * code with a 60-second cooldown shown on the send button, and then posts the reset with that
 * code. Both requests register their callback under "url?param" and show a waiting indicator keyed
 * "UI_FindPass", which each callback hides. A successful reset returns to the user view.
 */
using UnityEngine;
using System;
using SolJSON.Convert;
using System.Text.RegularExpressions;

public class UI_UpdatePassWindows : MonoBehaviour
{
	public GameObject m_Waitingobj;
	public GameObject m_userViewObj;

	private UIInput m_account_input;
	private UIInput m_pass_input;
	private UIInput m_authcode_input;

	private UISprite send_btn_sprite;

	/// <summary>
	/// Seconds left before another code may be sent; 0 allows sending.
	/// </summary>
	private int m_excuteTime ;

	private UILabel m_countDownLabel;
	// Use this for initialization
	void Start () {
		m_account_input = transform.Find("FindPass/Input/account_input").GetComponent<UIInput>();
		m_pass_input = transform.Find("FindPass/Input/password_input").GetComponent<UIInput>();
		m_authcode_input = transform.Find("FindPass/Input/authcode_input").GetComponent<UIInput>();

		send_btn_sprite = transform.Find("FindPass/Input/send_btn").GetComponent<UISprite>();

		m_countDownLabel = transform.Find("FindPass/Input/send_btn/Label").GetComponent<UILabel>();
	}

	private void Update()
	{
		if (Application.platform == RuntimePlatform.WindowsEditor && Input.GetKeyDown(KeyCode.Escape))
		{
			ClickBack();
		}
	}

	private void clickSendMessage(GameObject obj)
	{
		// The password is checked here too, so a code can be sent only with a valid account and
		// password.
		if (CheckAccountPass() && m_excuteTime == 0)
		{
			string url = string.Format("{0}/sms/send.jhtml", Config.URL);
			string param = string.Format("target={0}&model=resetPassword",Uri.EscapeDataString(m_account_input.value));
			
			HttpClient.Instance().RegisterEvent(string.Format("{0}?{1}", url, param), AuthCodeCallBack);
			HttpClient.Instance().AsyncHttpPost(url, param);
			
			WaitingManager.Instance().DisplayWaiting(m_Waitingobj, "UI_FindPass", 10f);
		}
	}
	
	private void AuthCodeCallBack(HttpClient.Message msg)
	{
		WaitingManager.Instance().HiddenWaiting(m_Waitingobj, "UI_FindPass");
		
		CYDAVIK_Json.CYDAVIK_MessagePackage _package = JsonConverter.ToObject<CYDAVIK_Json.CYDAVIK_MessagePackage>(msg.s_result);
		if (_package == null) return;
		if (_package.message != null && _package.code == 1)
		{
			// Starts the cooldown: the label shows 60 and CountDownTime runs once a second through
			// ServerTime.
			m_excuteTime = 60;
			
			m_countDownLabel.text = string.Format("{0}:{1}",Localization.Get("count_down"),m_excuteTime);
			
			send_btn_sprite.color = new Color(0,255,255,255);
			
			ServerTime.Instance().RegisterTriggerTime(1f, true, CountDownTime);
		}
		else if (_package.message != null)
		{	
			PromptManager.Instance().AddPrompt(_package.message.content);
		}
	}

	/// <summary>
	/// Counts down one second per call, so after 60 calls it unregisters itself, restores the send
	/// label and colour, and leaves the counter at 0 so sending is allowed again.
	/// </summary>
	private void CountDownTime()
	{
		m_excuteTime --;
		
		m_countDownLabel.text = string.Format("{0}:{1}",Localization.Get("count_down"),m_excuteTime);
		
		if(m_excuteTime <= 0)
		{
			
			m_excuteTime = 0;
			
			ServerTime.Instance().UnRegisterTriggerTime(CountDownTime);
			
			m_countDownLabel.text = Localization.Get("get_authcode");
			
			send_btn_sprite.color = new Color(255,255,255,255);
		}
	}

	private void ClickFindPass()
	{

		if (CheckAccountPass() && CheckAuthCode())
		{
			string url = string.Format("{0}/api/password/reset.jhtml", Config.URL);
			
			// confirmPassword is sent with the same value as password.
			string param = string.Format("username={0}&password={1}&confirmPassword={2}&captcha={3}", Uri.EscapeDataString(m_account_input.value), Uri.EscapeDataString(m_pass_input.value),Uri.EscapeDataString(m_pass_input.value),Uri.EscapeDataString(m_authcode_input.value));
			
			HttpClient.Instance().RegisterEvent(string.Format("{0}?{1}", url, param), RegisterCallBack);
			HttpClient.Instance().AsyncHttpPost(url, param);
			WaitingManager.Instance().DisplayWaiting(m_Waitingobj, "UI_FindPass", 10f);
		}
	}
	private void RegisterCallBack(HttpClient.Message msg)
	{
		WaitingManager.Instance().HiddenWaiting(m_Waitingobj, "UI_FindPass");
		
		CYDAVIK_Json.CYDAVIK_MessagePackage _package = JsonConverter.ToObject<CYDAVIK_Json.CYDAVIK_MessagePackage>(msg.s_result);
		if (_package == null) return;
		// On success the window closes, and the server's message is still shown by the separate
		// check below.
		if (_package.message != null && _package.code == 1)
		{
			ClickBack();
		}
		if (_package.message != null)
			PromptManager.Instance().AddPrompt(_package.message.content);
	}

	/// <summary>
	/// Checks run in order, and the first failure shows its prompt and returns false. For example,
	/// "13812345678" passes the pattern and "12812345678" does not.
	/// </summary>
	private bool CheckAccountPass()
	{
		if (m_account_input.value.Equals(string.Empty))
		{
			PromptManager.Instance().AddPrompt(Localization.Get("regsiter_accout_error_1"));
			return false;
		}
		
		// The account must be a mobile number, an optional 0 then 1 and an allowed second digit,
		// and nothing after it.
		if (!Regex.IsMatch(m_account_input.value, @"^0?1[3458][0-9]\d{8}$"))
		{
			PromptManager.Instance().AddPrompt(Localization.Get("regsiter_accout_error_2"));
			return false;
		}
		
		if (m_pass_input.value.Equals(string.Empty))
		{
			PromptManager.Instance().AddPrompt(Localization.Get("regsiter_accout_error_3"));
			return false;
		}
		
		// Passwords must be at least 6 characters long.
		if (m_pass_input.value.Length < 6)
		{
			PromptManager.Instance().AddPrompt(Localization.Get("regsiter_accout_error_4"));
			return false;
		}
		return true;
	}
	
	private bool CheckAuthCode()
	{
		if (m_authcode_input.value.Equals(string.Empty))
		{
			PromptManager.Instance().AddPrompt(Localization.Get("regsiter_accout_error_5"));
			return false;
		}
		
		return true;
	}
	
	private void ClickBack()
	{
		SwitchUIAnimation.Instance().SwitchUIAlpha(gameObject, m_userViewObj);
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

using UnityEngine;
using SolJSON.Convert;

public class UI_Feedback : MonoBehaviour {

    public GameObject m_mainMainView = null;
    UIInput m_content_input = null;

	// Use this for initialization
	void Start () {
        m_content_input = transform.Find("Top/content").GetComponent<UIInput>();
	}
	
    void ClickBack() {
        SwitchUIAnimation.Instance().SwitchUIAlpha(gameObject, m_mainMainView);
    }

	// Update is called once per frame
	void Update () {
	    if(Application.platform == RuntimePlatform.Android && 
            Input.GetKeyDown(KeyCode.Escape)) {
            ClickBack();
        }
	}

    void HiddenView() { gameObject.SetActive(false); }
    void ShowView() { gameObject.SetActive(true); }

    void ClickSend() {
        // Feedback shorter than 10 characters is refused with a prompt and nothing is sent.
        if (m_content_input.value.Length < 10) {
            PromptManager.Instance().AddPrompt(Localization.Get("feedback_error_1"));
            return;
        }

        string _Url = string.Format("{0}/api/member/feedback/add.jhtml", Config.URL);

        // The text is escaped, so a typed '&' or '=' stays part of the question.
        string _parameter = string.Format("question={0}&application={1}",
            System.Uri.EscapeDataString(m_content_input.value), "svshow");

        // The callback is registered under the URL plus query string, matching the key the post is
        // made with.
        HttpClient.Instance().RegisterEvent(_Url + "?" + _parameter, requestHttp);
        HttpClient.Instance().AsyncHttpPost(_Url, _parameter);
    }

    void requestHttp(HttpClient.Message msg) {
        CYDAVIK_Json.CYDAVIK_MessagePackage _pack = JsonConverter.ToObject<CYDAVIK_Json.CYDAVIK_MessagePackage>(msg.s_result);

        // A reply that fails to parse leaves the screen open with no prompt; any parsed reply
        // shows its message, when it has one, and goes back.
        if (_pack != null) {
            if (_pack.message != null)
                PromptManager.Instance().AddPrompt(_pack.message.content);
            ClickBack();
        }   
    }
}

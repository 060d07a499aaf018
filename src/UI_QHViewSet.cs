/*
 * Lets the user pick a viewing angle and direction from two popup lists. OnEnable shows the saved
 * PlayerPrefs values, with "360" and "0" as defaults. ClickYes saves both, copies them into
 * Config, where UI_QHPublic.DisplayQH reads the angle and direction for its page URL, and returns
 * to the main view.
 */
using UnityEngine;

public class UI_QHViewSet : MonoBehaviour {

    public UI_EditorView m_editorView;

    public GameObject m_mainMainView;

	private UIPopupList m_angle;
	private UIPopupList m_direct;

    private string m_ang;
    private string m_dir;
	// Use this for initialization
	void Awake()
	{
		m_angle = transform.Find("offset/QH_Angle").GetComponent<UIPopupList>();
		m_direct = transform.Find("offset/QH_Dir").GetComponent<UIPopupList>();
	}

    void OnEnable()
    {
        m_angle.value = PlayerPrefs.GetString("QH_Angle","360");
        m_direct.value = PlayerPrefs.GetString("QH_Dir","0");
    }

    private void ClickBack()
    {
        SwitchUIAnimation.Instance().SwitchUIAlpha(gameObject, m_mainMainView);
    }

	// Update is called once per frame
	void Update () {
		// Escape in the Windows editor goes back without saving.
		if (Application.platform == RuntimePlatform.WindowsEditor && Input.GetKeyDown(KeyCode.Escape))
		{
			ClickBack();
        }
    }

    private void ClickYes()
    {
        PlayerPrefs.SetString("QH_Angle",m_angle.value);
        PlayerPrefs.SetString("QH_Dir",m_direct.value);

        Config.m_angle = m_angle.value;
        Config.m_direction = m_direct.value;

        ClickBack();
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

/*
 * Shows the page at m_uri in the shared web view each time this panel is enabled. Going back hides
 * that view, fades to the main panel and deactivates this one.
 */
using UnityEngine;

public class UI_ExbitionHall : MonoBehaviour {

    public GameObject m_mainView = null;
    public UI_WebPublicModel m_userViewWins;

    public string m_uri = string.Empty;

    void OnEnable() {
        m_userViewWins.showQHView(m_uri);
    }
	
	void ClickBack () {
        m_userViewWins.setDisplay(false);
        SwitchUIAnimation.Instance().SwitchUIAlpha(gameObject, m_mainView);
        gameObject.SetActive(false);
	}

     void Update () {
        if (Application.platform == RuntimePlatform.Android &&
            Input.GetKeyDown(KeyCode.Escape)) {
            ClickBack();
        }
        // The A key also goes back, on any platform.
        if (Input.GetKeyDown(KeyCode.A)) {
            ClickBack();
        }
    }
}

/*
 * While enabled, hides m_arObj and, when m_url is set, shows the web view on that URL; disabling
 * brings m_arObj back and hides the web view.
 */
using UnityEngine;

public class UI_ARShowView : MonoBehaviour {

	public GameObject m_arObj;
    public UI_WebPublicModel m_webMode;
    public string m_url=string.Empty;

    void OnEnable()
    {
        if (m_url != string.Empty)
        {
            m_webMode.setDisplay(true);
            m_webMode.showQHView(m_url);
        }
		m_arObj.SetActive (false);
			

    }

    void OnDisable()
    {
        m_arObj.SetActive(true);
        m_webMode.setDisplay(false);

    }

}

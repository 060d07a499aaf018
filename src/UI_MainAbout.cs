/*
 * A static about panel whose only behaviour is going back: the back button or the Android Escape
 * key fades it out and fades the main panel in.
 */
using UnityEngine;

public class UI_MainAbout : MonoBehaviour {

    public GameObject m_mainMainView = null;

	// Use this for initialization
	void Start () {
	    
	}

    void ClickBack() {
        SwitchUIAnimation.Instance().SwitchUIAlpha(gameObject, m_mainMainView);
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
}

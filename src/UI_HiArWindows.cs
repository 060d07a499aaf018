/*
 * Handles back navigation for a view with a "webview" child. Escape on Android, or the A key
 * anywhere, first closes an open webview. Otherwise it returns to UI_Main, through the cached
 * object or a scene load, and destroys the EasyAR_Startup and UI Root objects.
 */
using UnityEngine;
using UnityEngine.SceneManagement;


public class UI_HiArWindows : MonoBehaviour {

	private GameObject m_webObj;
	// Use this for initialization
	void Start () 
	{
		m_webObj = transform.Find("webview").gameObject;
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(Application.platform == RuntimePlatform.Android)
		{
			if (Input.GetKeyDown(KeyCode.Escape))
			{ 
				ClickBack();
			}
		}
		if(Input.GetKeyDown(KeyCode.A))
		{
			ClickBack();
		}
	}



	void ClickBack()
	{
		if(m_webObj.activeSelf)
		{
			m_webObj.SetActive(false);
			return ;
		}
		GameObject appMain = GameObject.Find("ApplicationMain");
		Object.DontDestroyOnLoad(appMain);
		GameObject main = UI_LoadingManager.Instance().GetGameObject("UI_Main");
		if(main != null)
		{
			main.SetActive(true);
			UI_Main ui_main = main.GetComponentInChildren<UI_Main>();
			if(ui_main != null)
			{
				ui_main.displayWeb();
			}
			Object.DontDestroyOnLoad(main);
		}
		else
		{
			SceneManager.LoadScene("UI_Main");
		}
		// Runs after either branch above.
		GameObject easyAr = GameObject.Find("EasyAR_Startup") ;
		if(easyAr != null)
		{
			Destroy(easyAr);
		}
		easyAr = GameObject.Find("UI Root") ;
		if(easyAr != null)
		{
			Destroy(easyAr);
		}
	}
}

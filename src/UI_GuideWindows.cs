/*
 * Shows the guide view until ClickSkip stores "yes" under "guide_value" in PlayerPrefs; after
 * that, Start hides this object and enables the main app object instead.
 */
using UnityEngine;

public class UI_GuideWindows : MonoBehaviour
{

	public GameObject m_appMain;

	public GameObject m_guidView;
	// Use this for initialization
	void Start()
	{
		string guideValue = PlayerPrefs.GetString("guide_value", "no");
		if(guideValue.Equals("yes"))
		{
			gameObject.SetActive(false);
			m_appMain.SetActive(true);
		}
		else
		{
			m_guidView.SetActive(true);
		}
		
	}
	
	// Update is called once per frame
	void Update()
	{
		
	}
	
	void ClickSkip()
	{
		PlayerPrefs.SetString("guide_value", "yes");
		gameObject.SetActive(false);
		m_appMain.SetActive(true);
	}
}

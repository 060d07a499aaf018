using UnityEngine;

public class UI_ResizeLine : MonoBehaviour {

	private UISprite m_linesp;
	// Use this for initialization
	void Awake () 
	{
		m_linesp = GetComponent<UISprite>();
		// Stretches the line across the screen and sweeps it from the top edge to the bottom edge.
		m_linesp.width = Screen.width;
		TweenPosition tp = GetComponent<TweenPosition>();
		tp.from = new Vector3(0,Screen.height/2,0);
		tp.to = new Vector3(0,-Screen.height/2,0);
		tp.Play();
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}

using UnityEngine;

/// <summary>
/// Cycles a sprite through the five web-waiting frames, one every m_interval seconds; at 0.1 s the
/// loop takes 0.5 s.
/// </summary>
public class UI_waitingWeb : MonoBehaviour {

   public UISprite m_currentSprite;
   public float m_waitTime=10;
   public float m_currentTime;
   public float m_interval=0.1f;
   private int index;
   public string[] m_playLists = new string[] {"web1", "web2", "web3", "web4", "web5"};

	void Start () {
	
	}
	
	void Update () {
        m_waitTime -= Time.deltaTime;
        m_currentTime += Time.deltaTime;
        if (m_currentTime >= m_interval)
        {
            m_currentTime = 0;
            index++;
            // Wraps after index 4, so m_playLists must hold at least five names.
            if (index > 4)
            {
                index = 0;
            }
            m_currentSprite.spriteName = m_playLists[index];
        }
	}
}

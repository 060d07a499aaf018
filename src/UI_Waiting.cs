/*
 * Cycles a sprite through the six waiting frames, one every m_interval seconds; at 0.1 s the loop
 * takes 0.6 s.
 */
using UnityEngine;

public class UI_Waiting : MonoBehaviour {

	public UISprite m_currentSprite;
   public float m_waitTime=9;
   public float m_currentTime;
   public float m_interval=0.1f;
   private int index;
   public string[] m_playLists = new string[] { "waiting_1", "waiting_2", "waiting_3", "waiting_4", "waiting_5", "waiting_6" };

	void Start () {
	
	}
	
	void Update () {
        m_waitTime -= Time.deltaTime;
        m_currentTime += Time.deltaTime;
        if (m_currentTime >= m_interval)
        {
            m_currentTime = 0;
            index++;
            // Wraps after index 5, so m_playLists must hold at least six names.
            if (index > 5)
            {
                index = 0;
            }
            m_currentSprite.spriteName = m_playLists[index];
        }
	}
}

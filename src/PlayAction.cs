/*
 * Plays the "attack1" clip every 3 seconds and returns to "idle" when it ends. It does this
 * through an animation event placed at the clip's full length, which calls FinishCallback.
 */
using UnityEngine;

public class PlayAction : MonoBehaviour {

   Animation m_animates;
   bool m_canPlay;
   float m_time;
   float m_interval=3;

    void Awake()
    {
        m_animates = transform.GetComponent<Animation>();
    }

	void OnEnable () 
    {
        if (m_animates != null)
        {
            m_canPlay = true;
            m_time = m_interval;
        }
        else
        {
            // Without an Animation, m_canPlay stays false and Update does nothing.
            return;
        }
        AnimationEvent anim = new AnimationEvent();
        anim.time = m_animates.GetClip("attack1").length;
        anim.functionName = "FinishCallback";
        m_animates.GetClip("attack1").AddEvent(anim);
	}	
	
	// Update is called once per frame
	void Update () 
    {
        if (m_canPlay)
        {
            m_time -= Time.deltaTime;
            // Counts down from m_interval, so the first attack comes 3 s after enabling.
            if (m_time<0)
	        {
                m_animates.Play("attack1");
                m_time = m_interval;
	        }
        }
	}
    void FinishCallback()
    {
        m_animates.Play("idle");
    }
}

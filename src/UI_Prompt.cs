/*
 * Makes a toast float upward and fade out over one second, then destroys it.
 */
using UnityEngine;

public class UI_Prompt : MonoBehaviour
{
    private TweenPosition m_position;
    private TweenAlpha m_alpha;

    void Awake()
    {
        float height = 150;
        // The 150-pixel rise is divided by NGUI's pixel size adjustment, so with an adjustment of
        // 2 the object moves 75 local units.
        float pos = height / UIRoot.GetPixelSizeAdjustment(gameObject);
        m_position= gameObject.AddComponent<TweenPosition>();
        m_position.from = new Vector3(0, 0, 0);
        m_position.to = new Vector3(0, pos, 0);
        m_position.duration = 1;
	
        m_alpha = gameObject.AddComponent<TweenAlpha>();
        m_alpha.from = 1;
        m_alpha.to = 0.01f;
        m_alpha.duration = 1;
	
		// Both tweens last one second, so cleanup hangs off the alpha tween alone.
		m_alpha.onFinished.Add( new EventDelegate( OnFinish ));
    }

    /// <summary>
    /// Callback triggered when the animation finishes.
    /// </summary>
    void OnFinish()
    {
        Destroy(m_position);
        Destroy(m_alpha);
        Destroy(gameObject);
    }

}

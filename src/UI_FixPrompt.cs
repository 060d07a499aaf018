/*
 * Fades its object from full to near-zero alpha over one second, then destroys the added tween and
 * the object itself.
 */
using UnityEngine;

public class UI_FixPrompt : MonoBehaviour {
    private TweenAlpha m_alpha;


    void Awake() {
        m_alpha = gameObject.AddComponent<TweenAlpha>();
        m_alpha.from = 1;
        m_alpha.to = 0.01f;
        m_alpha.duration = 1f;
        m_alpha.onFinished.Add(new EventDelegate(OnFinish));
    }

    void OnFinish()
    {
        Destroy(m_alpha);
        Destroy(gameObject);
    }
}

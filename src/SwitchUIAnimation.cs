using UnityEngine;

/// <summary>
/// Switches between two screens: the old one is told HiddenView and hidden, the new one shown,
/// told ShowView and faded in. Both the same object: it ends shown, with the fade run again.
/// </summary>
public class SwitchUIAnimation
{
    private const float FADE_TIME = 0.3f;

    private static SwitchUIAnimation m_instance;

    public static SwitchUIAnimation Instance()
    {
        if (m_instance == null)
        {
            m_instance = new SwitchUIAnimation();
        }
        return m_instance;
    }

    public void SwitchUIAlpha(GameObject from, GameObject to)
    {
        if (from != null)
        {
            from.SendMessage("HiddenView", SendMessageOptions.DontRequireReceiver);
            from.SetActive(false);
        }
        if (to == null)
        {
            return;
        }
        to.SetActive(true);
        to.SendMessage("ShowView", SendMessageOptions.DontRequireReceiver);

        TweenAlpha old = to.GetComponent<TweenAlpha>();
        if (old != null)
        {
            Object.Destroy(old);
        }
        TweenAlpha fade = to.AddComponent<TweenAlpha>();
        fade.from = 0f;
        fade.to = 1f;
        fade.duration = FADE_TIME;
    }
}

using UnityEngine;

/// <summary>
/// Button click sound, played from the object "ApplicationMain".
/// </summary>
public class BtnAudioManager : MonoBehaviour
{
    private static BtnAudioManager m_instance;

    // The click sound, set on the object in the scene.
    public AudioClip m_clickClip;

    private AudioSource m_source;

    public static BtnAudioManager Instance()
    {
        if (m_instance == null)
        {
            ApplicationMain manager = ApplicationMain.GetManager();
            if (manager == null)
            {
                return null;
            }
            m_instance = manager.GetComponent<BtnAudioManager>();
            if (m_instance == null)
            {
                m_instance = manager.gameObject.AddComponent<BtnAudioManager>();
            }
        }
        return m_instance;
    }

    void Awake()
    {
        m_source = gameObject.AddComponent<AudioSource>();
    }

    /// <summary>
    /// Plays the click sound.
    /// </summary>
    public void setAudioListener()
    {
        if (m_clickClip != null)
        {
            m_source.clip = m_clickClip;
            m_source.Play();
        }
    }
}

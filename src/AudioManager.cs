using UnityEngine;
using System.Collections;
using System.IO;

/// <summary>
/// Sound on the object "ApplicationMain": the hologram list's background music, downloaded once
/// with FileDownManager into res/Audio/ and played looped, and the sound of a model shown in AR.
/// </summary>
public class AudioManager : MonoBehaviour
{
    private static AudioManager m_instance;

    // The model-shown sound, set on the object in the scene.
    public AudioClip m_showClip;

    private AudioSource m_bgSource;
    private AudioSource m_showSource;
    private string m_bgUrl = string.Empty;

    public static AudioManager Instance()
    {
        if (m_instance == null)
        {
            ApplicationMain manager = ApplicationMain.GetManager();
            if (manager == null)
            {
                return null;
            }
            m_instance = manager.GetComponent<AudioManager>();
            if (m_instance == null)
            {
                m_instance = manager.gameObject.AddComponent<AudioManager>();
            }
        }
        return m_instance;
    }

    void Awake()
    {
        m_bgSource = gameObject.AddComponent<AudioSource>();
        m_bgSource.loop = true;
        m_showSource = gameObject.AddComponent<AudioSource>();
    }

    /// <summary>
    /// Plays the file of url, downloading it first (resuming a partial .temp) when not yet saved.
    /// </summary>
    public void requestBgAudio(string url, int size)
    {
        // The same music again (playing or still downloading) just goes on.
        if (url == m_bgUrl)
        {
            Play();
            return;
        }
        clearBgAudio();
        m_bgUrl = url;
        string filePath = GetFilePath(url);
        if (File.Exists(filePath))
        {
            StartCoroutine(PlayBg(url));
            return;
        }
        int begin = 0;
        if (File.Exists(filePath + ".temp"))
        {
            begin = (int)new FileInfo(filePath + ".temp").Length;
        }
        FileDownManager.Instance().requestModelDown(url, begin, size, "Audio", string.Empty, BgAudioDownCallBack);
    }

    public void clearBgAudio()
    {
        m_bgUrl = string.Empty;
        m_bgSource.Stop();
        m_bgSource.clip = null;
    }

    public void Play()
    {
        if (m_bgSource.clip != null && !m_bgSource.isPlaying)
        {
            m_bgSource.Play();
        }
    }

    public void Stop()
    {
        m_bgSource.Stop();
        m_showSource.Stop();
    }

    public void PlayShowAudio()
    {
        if (m_showClip != null)
        {
            m_showSource.clip = m_showClip;
            m_showSource.Play();
        }
    }

    private void BgAudioDownCallBack(string url)
    {
        // A download finishing after another music was chosen is kept but not played.
        if (url == m_bgUrl)
        {
            StartCoroutine(PlayBg(url));
        }
    }

    private IEnumerator PlayBg(string url)
    {
        WWW www = new WWW("file://" + GetFilePath(url));
        yield return www;
        if (url != m_bgUrl || www.error != null)
        {
            yield break;
        }
        m_bgSource.clip = www.GetAudioClip(false, false);
        m_bgSource.Play();
    }

    private string GetFilePath(string url)
    {
        string fileName = url.Substring(url.LastIndexOf('/') + 1);
        return string.Format("{0}res/{1}/{2}", ResourceManager.Instance().GetSavePath(), "Audio", fileName);
    }
}

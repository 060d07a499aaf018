// Stand-in for the AVProVideo package (RenderHeads.Media.AVProVideo): the MediaPlayer component, volume only (no video decoding here).
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
    public class MediaPlayer : MonoBehaviour
    {
        public float m_Volume = 1f;

        public void SetVolume(float volume)
        {
            m_Volume = Mathf.Clamp01(volume);
        }
    }
}

/*
 * On click, calls the audio manager's setAudioListener, then alpha-switches from the main object
 * to the remote object.
 */
using UnityEngine;

public class UI_ClickRemote : MonoBehaviour 
{
    public GameObject m_RemoteObj;
    public GameObject m_MainObj;

    void OnClick()
    {
        BtnAudioManager.Instance().setAudioListener();

        SwitchUIAnimation.Instance().SwitchUIAlpha(m_MainObj, m_RemoteObj);
    }
}

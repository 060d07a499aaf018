/*
 * Singleton that shows one waiting overlay at a time and remembers the last object and name it
 * showed. A positive seconds registers HiddenWaiting with ServerTime to hide the overlay after
 * that delay. Both HiddenWaiting forms unregister that trigger, and the two-argument form hides
 * only when the name matches.
 */
using UnityEngine;

public class WaitingManager  {

    private static WaitingManager m_manager;
    private GameObject m_waitingObj;
    private string m_waitingName = string.Empty;

    public WaitingManager()
    {

    }

    public static WaitingManager Instance()
    {
        if (m_manager == null)
        {
            m_manager = new WaitingManager();
        }
        return m_manager;
    }

    public void DisplayWaiting(GameObject wait, string name, float seconds)
    {
        DisplayWaiting(wait,name,seconds,Vector3.zero);
    }

    public void DisplayWaiting(GameObject wait, string name, float seconds,Vector3 pos)
    {
        // An empty name or null object shows nothing and keeps the remembered overlay.
        if (name.Equals(string.Empty) || wait == null)
        {
            return;
        }

        // Sets the icon's world position; the shorter overload puts it at the world origin.
        wait.transform.Find("Box/icon").position = pos;

        m_waitingName = name;
        m_waitingObj = wait;
        if (seconds > 0)
        {
            ServerTime.Instance().RegisterTriggerTime(seconds, HiddenWaiting);
        }
        wait.SetActive(true);
    }

    public void HiddenWaiting()
    {
        if (m_waitingObj != null)
        {
            m_waitingObj.SetActive(false);
        }
        ServerTime.Instance().UnRegisterTriggerTime(HiddenWaiting);
    }

    public void HiddenWaiting(GameObject wait, string name)
    {
        if (m_waitingName.Equals(name))
        {
            // Hides the remembered overlay, not the wait argument.
            m_waitingObj.SetActive(false);
        }

        ServerTime.Instance().UnRegisterTriggerTime(HiddenWaiting);
    }
}

/*
 * Base for UI windows: depth is the layer's enum value plus m_upDepth, and an adapted window sets
 * its camera's orthographic size to the shared screen scale on Start.
 */
using UnityEngine;

public class WindowsBase : MonoBehaviour
{
    public int m_upDepth;

    public int WinDepth
    {
        get
        {
            return (int)m_Layer + m_upDepth;
        }
    }

    public WindowsLayer m_Layer;
    public WindowsBase nextWin;
    public float m_scale;
    public UICamera m_uiCamera;
    public bool m_isAdapter;

    public virtual void Start()
    {
        if (m_isAdapter)
        {
            m_scale = WindowsManager.getManager().m_screenScale;
            // An adapted window needs a child named "Camera" with a UICamera, or Find returns null
            // and this line throws.
            m_uiCamera = transform.Find("Camera").GetComponent<UICamera>();
            m_uiCamera.cachedCamera.orthographicSize = m_scale;
        }
    }

    public virtual bool WinClose()
    {
        return true;
    }
}

/*
 * Works as an on-screen joystick. Pressing sends "10" and releasing sends "11" and recentres the
 * knob. While held, the knob follows the pointer, clamped to a circle of radius m_rang, and its
 * scaled, negated offset is sent at most about every 0.1 seconds.
 */
using UnityEngine;

public class UI_DragControl : MonoBehaviour 
{
    private bool m_mouseDown;
    public float m_rang = 105f;
    public Transform m_test;
    private Vector3 m_testPos;
    public Camera m_camera;
    void Awake()
    {


    }
    void OnPress(bool stat)
    {
        m_mouseDown = stat;
        if (!stat)
        {
            transform.localPosition = Vector3.zero;
            Client.Instance().SendMessage("11");
        }
        else
        {
            Client.Instance().SendMessage("10");
        }
    }
    float m_timeCount;
    
    void Update()
    {
        m_timeCount += Time.deltaTime;
        if (m_mouseDown)
        {
            float x = 0;
            float y = 0;

            // The pointer is turned into world space through m_camera, and m_test's local position
            // is then clamped around its parent's origin.
            m_test.position = m_camera.ScreenToWorldPoint(Input.mousePosition);
            m_testPos = m_test.localPosition;
            float distance = Vector3.Distance(m_testPos, Vector3.zero);

            if ( distance > m_rang)
            {
                // Beyond the radius, the offset is scaled back onto the circle. For example, with
                // m_rang 105, a point at (210, 0) becomes (105, 0).
                x = m_rang * m_testPos.x / distance;
                y = m_rang * m_testPos.y / distance;
            }
            else
            {
                x = m_testPos.x;
                y = m_testPos.y;
            }

            transform.localPosition = new Vector3(x, y, 0f);

            // The timer runs every frame, even when not pressed, so the first send after a press
            // can happen at once.
            if (m_timeCount > 0.1f)
            {
                m_timeCount = 0;
            }
            else
            {
                return;
            }
            // A knob at (105, 0) sends "-5.25,0".
            Client.Instance().SendMessage(string.Format("{0},{1}" , -x/20 , -y/20));

        }
    }

    private float ClampPos(float x , float range)
    {
       return Mathf.Clamp(x , -range , range);
    }
}

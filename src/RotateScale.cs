/*
 * Each frame, a left-button drag turns this camera and the camera is placed on a sphere around
 * Target. The yaw and pitch are kept in fields and read from the transform only in Start. They
 * give the rotation, and Distance, changed by the scroll wheel and clamped, gives the sphere's
 * radius.
 */
using UnityEngine;

/// <summary>
/// Orbit camera: dragging turns it around Target at Distance, zoom changes Distance between
/// MinDistance and MaxDistance.
/// </summary>
public class RotateScale : MonoBehaviour
{
    public Transform Target;
    public float Distance = 4f;
    public float MinDistance = 1.5f;
    public float MaxDistance = 15f;

    // Degrees per pixel dragged, and the up/down limit.
    public float Speed = 0.3f;
    public float PitchLimit = 80f;

    private float m_yaw;
    private float m_pitch;
    private bool m_dragging;
    private Vector3 m_lastMouse;

    void Start()
    {
        Vector3 angles = transform.eulerAngles;
        m_yaw = angles.y;
        // Euler x comes back between 0 and 360, so a tilt of 350 becomes -10 and fits the
        // ±PitchLimit clamp.
        m_pitch = angles.x > 180f ? angles.x - 360f : angles.x;
    }

    void Update()
    {
        if (Target == null)
        {
            return;
        }
        if (Input.GetMouseButtonDown(0))
        {
            m_dragging = true;
            m_lastMouse = Input.mousePosition;
        }
        if (Input.GetMouseButtonUp(0))
        {
            m_dragging = false;
        }
        if (m_dragging)
        {
            Vector3 delta = Input.mousePosition - m_lastMouse;
            m_lastMouse = Input.mousePosition;
            m_yaw += delta.x * Speed;
            // Dragging up lowers the pitch; with Speed 0.3, a 100-pixel drag changes it by 30
            // degrees.
            m_pitch = Mathf.Clamp(m_pitch - delta.y * Speed, -PitchLimit, PitchLimit);
        }
        // A positive scroll value brings the camera closer: with Distance 4, a value of 0.1 gives
        // 3.5 before the clamp.
        Distance = Mathf.Clamp(Distance - Input.GetAxis("Mouse ScrollWheel") * 5f, MinDistance, MaxDistance);

        Quaternion rotation = Quaternion.Euler(m_pitch, m_yaw, 0f);
        transform.rotation = rotation;
        // The camera backs off from Target along its own forward axis, so it always faces Target.
        transform.position = Target.position + rotation * new Vector3(0f, 0f, -Distance);
    }
}

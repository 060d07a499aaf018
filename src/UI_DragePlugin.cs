/*
 * Drives a horizontal slide-out panel from mouse input. A press only counts if it starts inside
 * m_dragLeftRect (in screen coordinates). While it is held, nearly horizontal mouse movement
 * shifts m_UI between x = 0 and m_MaxDragDis. On release, a SpringPosition springs m_UI fully open
 * or closed, and when the spring finishes, "DrageFinished" is sent to m_acceptObj.
 */
using UnityEngine;

public class UI_DragePlugin : MonoBehaviour 
{
    public GameObject m_UI;
    public float m_MaxDragDis = 560f;
    public float m_MaxDragDot = 0.95f;

    public Rect m_dragLeftRect;
    private bool m_isPress;

    private Vector3 m_firstPos;
    private Vector3 m_lastPos;

    public GameObject m_acceptObj;
    public int m_posDir = 1;

    /// <summary>
    /// This adds up the raw drag movement since the last release, not the panel's position.
    /// </summary>
    private float m_dragLength;

    /// <summary>
    /// It stays true until the pointer is inside the rect during a held press, and is set back to
    /// true on every release.
    /// </summary>
    private bool m_isStopCalculate = true;

	void Awake () 
    {
	
	}

    void Update()
    {
        if(Input.GetMouseButtonDown(0))
        {
            m_firstPos = Input.mousePosition;
            m_isPress = true;
            if(!m_dragLeftRect.Contains(m_firstPos))
            {
                m_isPress = false;
            }
        }
        if(Input.GetMouseButtonUp(0))
        {
            m_isStopCalculate = true;

            if(!m_isPress)
                return;

            m_isPress = false;

            SpringPosition sp = m_UI.GetComponent<SpringPosition>();
            if(sp != null)
            {
                // Any earlier spring is removed, so only one spring moves m_UI.
                Destroy(sp);
            }

            sp = m_UI.AddComponent<SpringPosition>();

            Vector3 v = Vector3.zero;
            // The choice rests on the summed drag, not on the position. Dragging right by 300 from
            // closed gives 300 > 280 (with 560 as the maximum) and opens the panel. Dragging left
            // by 100 from open gives -100 and closes it.
            if (m_dragLength > m_MaxDragDis / 2f)
            {
                v = new Vector3(m_MaxDragDis, 0, 0);
                m_posDir = 1;
            }
            else
            {
                v = new Vector3(0, 0, 0);
                m_posDir = 0;
            }

            m_dragLength = 0;
            sp.target = v;
            sp.onFinished = onFinished;
        }
        if(m_isPress)
        {
            Vector3 newpos = Input.mousePosition;
            if(m_dragLeftRect.Contains(newpos))
            {
                m_isStopCalculate = false;
            }

            if(!m_isStopCalculate)
            {
                m_lastPos = Input.mousePosition;
                Vector3 dir = m_lastPos - m_firstPos;

                float dot = Vector3.Dot(dir.normalized , Vector3.right);
                float dotabs = Mathf.Abs(dot);

                // With 0.95, only movement within about 18 degrees of horizontal, left or right,
                // moves the panel.
                if(dotabs > m_MaxDragDot)
                {
                    DragLeftBackX(dir.x);
                }

                // Resetting the start point each frame makes dir the movement for that frame only.
                m_firstPos = m_lastPos;
            }
        }
    }

    private void DragLeftBackX(float x)
    {
        Vector3 pos = m_UI.transform.localPosition;
        pos += x * Vector3.right;

        // Clamping also sets y and z to zero.
        if(pos.x > m_MaxDragDis)
        {
            pos = new Vector3(m_MaxDragDis , 0 , 0);
        }
        if (pos.x < 0)
        {
            pos = new Vector3(0, 0, 0);
        }

        m_dragLength += x;
        m_UI.transform.localPosition = pos;
    }

    private void onFinished()
    {
        m_acceptObj.SendMessage("DrageFinished");
    }
}

/*
 * Drags a target transform along one chosen axis by the raw drag delta NGUI reports. It also
 * records whether the pointer is down and half the size of a reference widget.
 */
using UnityEngine;

public class UI_PullRefreshClick : MonoBehaviour {
    private bool isDrag;
    public DragDir m_dir;
    public GameObject m_rangleObj;
    public Transform m_target;
    private float m_Width;
    private float m_Height;
    public float m_gridHeight = 800f;

    public enum DragDir
    {
        Horizontal,
        Vertical
    }

	// Use this for initialization
	void Start () 
    {
        // Half extents of the reference widget, taken once at Start.
        UIWidget widget = m_rangleObj.GetComponent<UIWidget>();
        m_Width = widget.width / 2f;
        m_Height = widget.height / 2f;
	}
	
	// Update is called once per frame
	void Update () {
	}

    private void OnPress(bool press)
    {
        if(press)
        {
            isDrag = true;
        }
        else
        {
            isDrag = false;
        }
    }

    /// <summary>
    /// 点击拖动
    /// </summary>
    void OnDrag(Vector2 val)
    {
       Debug.LogError(isDrag + " " + val.ToString());
        // Only the chosen axis changes: with Vertical, a delta of (5, -12) moves the target 12
        // units down and leaves x alone.
        Vector3 v = m_target.localPosition;
        if(m_dir==DragDir.Horizontal)
        {
            v.x += val.x;
        }
        else if(m_dir==DragDir.Vertical)
        {
            v.y += val.y;
        }
        m_target.localPosition = v;
    }
}

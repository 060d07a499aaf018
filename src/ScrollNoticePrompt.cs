/*
 * Scrolls this label from right to left in an endlessly looping position tween whose distance and
 * duration follow the label's width.
 */
using UnityEngine;
using GameSDK;

public class ScrollNoticePrompt : MonoBehaviour
{
    UILabel m_labNotice;
    TweenPosition m_pos;
    private Vector3 labelStartposition;
    float speed = 10;
    private int m_PanelLength=100;

    void Awake()
    {
        m_labNotice = GetComponent<UILabel>();

    }

    // Use this for initialization
    void OnEnable()
    {
        int length = m_labNotice.width;


        m_pos = transform.GetComponent<TweenPosition>();
        if (m_pos != null)
        {
            Destroy(m_pos);
        }
        m_pos = gameObject.AddComponent<TweenPosition>();
        // For a 200-wide label, from is 200 right of the current spot and to is 200 left; the
        // duration is 200 / 10 = 20 s.
        m_pos.from = transform.localPosition - new Vector3(-(length / 2+m_PanelLength), 0);
        m_pos.to = transform.localPosition - new Vector3(length / 2 + m_PanelLength, 0);
        m_pos.style = UITweener.Style.Loop;
        m_pos.duration = length / speed;
        m_pos.delay = 0;
        m_pos.PlayForward();


    }
}

/*
 * Switches between a personal panel and a public panel. Each button turns its own label grey,
 * turns the other label white, and cross-fades from the other panel to its own.
 */
using UnityEngine;

public class UI_QHMain : MonoBehaviour
{
    public GameObject m_qhPerson;
    public GameObject m_qhPublic;

    private UILabel m_publicBtnLab;
    private UILabel m_PersonBtnLab;
    // Use this for initialization
    void Awake()
    {
         // The two tab labels are found once in Awake so both click handlers can recolor them.
         m_publicBtnLab=transform.Find("switchBtn/public_btn/Label").GetComponent<UILabel>();
        m_PersonBtnLab= transform.Find("switchBtn/my_btn/Label").GetComponent<UILabel>();
    }
    void clickPublic()
    {
        m_publicBtnLab.color = new Color(0.3137255f, 0.3137255f, 0.3137255f);
        m_PersonBtnLab.color = Color.white;
        SwitchUIAnimation.Instance().SwitchUIAlpha(m_qhPerson, m_qhPublic);
    }
    void clickPerson()
    {
        m_PersonBtnLab.color = new Color(0.3137255f, 0.3137255f, 0.3137255f);
        m_publicBtnLab.color =Color.white;
        SwitchUIAnimation.Instance().SwitchUIAlpha(m_qhPublic, m_qhPerson);
    }
    void HiddenView()
    {
        gameObject.SetActive(false);
    }
    void ShowView()
    {
        gameObject.SetActive(true);
    }
}

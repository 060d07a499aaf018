/*
 * Runs a search screen. Search hides the pressed button, starts the Client's network scan and a
 * repeating expanding-ring animation. Update then shows progress from Client's m_ipNumber until it
 * reaches 210; at that point the button returns and no more rings are spawned.
 */
using UnityEngine;

public class UI_Researching : MonoBehaviour {

    public UILabel m_search;
    public UILabel m_searchHint;
    public UILabel m_percentLab;
    public Transform m_circleTran;
    public Transform m_btntran;

    private bool m_isRearching;

	// Use this for initialization
	void Awake () {
        // Replaces any label assigned in the Inspector with this object's own UILabel.
        m_search = GetComponent<UILabel>();
    }

	void Start () {
	    
	}

    void Search(GameObject button)
    {
        button.SetActive(false);

        Client.Instance().m_BreadcastStart = true;
        m_searchHint.text = Localization.Get("RemoteReseatching");
        Client.Instance().InitNet();

        playAnimout();

        m_isRearching = true;
    }

	// Update is called once per frame
	void Update () {

        if (!m_isRearching)
        {
            return;
        }

        int ipNumber = Client.Instance().m_ipNumber;
        // 210 ends the scan, and values from 100 up map to a percentage.
        if (ipNumber >= 210)
        {
           //searach end
			m_btntran.gameObject.SetActive(true);
            m_isRearching = false;
            m_percentLab.text = string.Empty;
        }
        else
        {
              // e.g. ipNumber 155 gives 55 * 100 / 110 = 50%; 100 gives 0% and 209 gives 99%,
              // using integer division.
              m_percentLab.text =string.Format("{0}%",(ipNumber-100)*100/110);
        }
	}

    void playAnimout()
    {
        // m_circleTran is only a template; each ring is a copy placed at its parent's origin.
        Transform circle = Instantiate(m_circleTran);
        circle.parent = m_circleTran.parent;
        circle.localScale = Vector3.one;
        circle.localPosition = Vector3.zero;
        circle.gameObject.SetActive(true);

        TweenAlpha alpha = circle.GetComponent<TweenAlpha>();
        if (alpha != null)
        {
            Destroy(alpha);
        }
        alpha = circle.gameObject.AddComponent<TweenAlpha>();
        alpha.from = 1;
        alpha.to = 0;
        alpha.duration = 1.2f;

        TweenScale scale = circle.GetComponent<TweenScale>();
        if (scale != null)
        {
            Destroy(scale);
        }
        scale = circle.gameObject.AddComponent<TweenScale>();
        scale.from = new Vector3(0.7f, 0.7f, 0.7f);
        scale.to = Vector3.one;
        scale.duration = 1.0f;

        alpha.PlayForward();
        scale.PlayForward();
        // The copy is destroyed once faded (1.2 s), after the 1 s scale tween ends and starts the next ring.
        Destroy(circle.gameObject, 1.2f);
        // Keeps spawning while m_isRearching is true; after Update clears it, the last ring fades
        // out and no new one starts.
        scale.AddOnFinished(() => 
        {
            if (!m_isRearching)
            {
                return;
            }
            playAnimout();
        });
        

    }

}

/*
 * Makes a list item that can be swiped sideways to send a command. Dragging moves the item right
 * and turns off the parent scroll view. On release, the scroll view comes back on, the item slides
 * back to x = 0 over the next frames, and a long, nearly horizontal swipe sends this item's
 * numeric name plus 1000 to the client.
 */
using UnityEngine;

public class UI_DragQH : MonoBehaviour 
{
    Vector3 first;
    Vector3 second ;

    public Transform m_labelObj;
    float m_length;

    public GameObject hint_Obj;

    public QHType m_type;

    UIScrollView m_scroll;
    bool isLastTouch;
    bool needGetback;
    float offsetx;

	void Start () 
    {
        // The scroll view is expected on this object's grandparent.
        m_scroll = transform.parent.parent.GetComponent<UIScrollView>();
        // The width of the "back" sprite is used only by setLabelPos to place the label.
        m_length = transform.Find("back").GetComponent<UISprite>().width;
	}

    void OnPress(bool isPressed)
    {
        if(isPressed)
        {
            isLastTouch = true;
            first = Input.mousePosition;
        }
        else
        {
            needGetback = true;
            m_scroll.enabled = true;
            hint_Obj.SetActive(false);
            // The release position is kept so that Update can slide the item back by a fixed step
            // per second.
            offsetx = transform.localPosition.x;
            isLastTouch = false;
            second = Input.mousePosition;

            // Swipe distances are measured in screen pixels between press and release. A vertical
            // travel over 80 is treated as scrolling, so nothing is sent.
            if (Mathf.Abs(second.y - first.y) > 80)
            {
                return;
            }
            
            if (Mathf.Abs(second.x - first.x) > 100)
            {
                if (Client.Instance().ipaddress != null)
                {
                    int caseId = 0;
                    // A name of "7" sends "1007". A name that is not a number sends nothing and
                    // shows no prompt.
                    if ( int.TryParse(gameObject.name ,out caseId))
                    {
                        Client.Instance().m_qhType = (int)m_type;
                        Client.Instance().SendMessage((caseId + 1000).ToString());

                        PromptManager.Instance().AddPrompt("发送成功");
                    }
                }
                else
                {
                    PromptManager.Instance().AddPrompt("遥控器未连接!");
                }
               
            }
        }
    }

    /// <summary>
    /// Shows the label at the item, shifted left by value plus half the back width minus 15, then
    /// fades it from 1 to 0 over 0.8 seconds and hides it. Any earlier TweenAlpha is destroyed
    /// first so fades do not stack.
    /// </summary>
    void setLabelPos(float value)
    {
        m_labelObj.gameObject.SetActive(true);
        m_labelObj.GetComponent<UILabel>().text = "已发送";
        m_labelObj.position = transform.position;
        m_labelObj.localPosition += new Vector3(-value - m_length / 2+15, 0, 0);

        var tween = m_labelObj.GetComponent<TweenAlpha>();
        if(tween != null)
            Destroy(tween);

        tween = m_labelObj.gameObject.AddComponent<TweenAlpha>();
        tween.from = 1;
        tween.to = 0;
        tween.duration = 0.8f;
        tween.AddOnFinished(
            delegate()
            {
                m_labelObj.gameObject.SetActive(false);
            }
            );
    }
    void OnDrag(Vector2 delta)
    {

        // Only delta.y above 3 is rejected, so downward steps still pass. After that, only steps
        // with delta.x over 5 move the item, so it moves rightward only.
        if (delta.y > 3)
            return;

        if(delta.x > 5)
        {

        if(isLastTouch)
        {
            m_scroll.enabled = false;
            transform.localPosition += new Vector3(delta.x , 0 , 0) ;
        }
        }
    }


    // Update is called once per frame
    void Update()
    {
        if(needGetback)
        {
            {
                Vector3 now = transform.localPosition;
                // Each frame subtracts offsetx × 4 × deltaTime, so the return takes about a
                // quarter second whatever the distance.
                transform.localPosition -= new Vector3(offsetx,0,0) * Time.deltaTime*4;

                float nowx = Mathf.Abs(now.x);
                float nextx = Mathf.Abs(offsetx* Time.deltaTime * 4);

                // This snaps to zero once within one step plus 1 unit. For example, with offsetx
                // 200 and a 0.02-second frame, the step is 16, so it snaps when |x| drops below
                // 17.
                if(nowx < nextx + 1)
                {
                    transform.localPosition -= new Vector3(transform.localPosition.x , 0 , 0);
                    needGetback = false;
                    offsetx = 0;
                }

            }
        }
	}
}

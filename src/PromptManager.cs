/*
 * Spawns transient UI popups (toast messages, two-button and one-button dialogs) by cloning
 * template objects held on this component, and shows a download panel. Awake stores the hosting
 * GameObject in a static field, and other code reaches the component through Instance. Each spawn
 * clones a template, names it, moves it under the parent of m_PromptObj, resets its local
 * transform and writes the text into a child label. Dialogs then get their callbacks through
 * UI_Dialog or UI_SureDialog. Empty text makes every Add method return without creating anything.
 */
using UnityEngine;

public class PromptManager : MonoBehaviour {
    private static GameObject m_prompt = null;
    public GameObject m_PromptObj;
    public GameObject m_DialogObj;
    public GameObject m_SingButtonObj;
    public GameObject m_DownloadNew;

    /// <summary>
    /// Reads the component off the GameObject captured in Awake, so it needs some PromptManager to
    /// have woken first; with several instances the last one to wake is returned.
    /// </summary>
    public static PromptManager Instance()
    {
        if (m_prompt == null)
        {
            m_prompt = null;
        }
        return m_prompt.GetComponent<PromptManager>();
    }

    void Awake()
    {
        m_prompt = gameObject;
    }
        
    public void AddPrompt(string text)
    {
        if (text == string.Empty)
        {
            return;
        }

        GameObject _newprompt = GameObject.Instantiate(m_PromptObj) as GameObject;
        _newprompt.SetActive(true);
        _newprompt.name = "prompt";
        // Setting parent keeps the world position, which is why local position and scale are reset
        // right after, centering the popup at unit scale under the shared parent.
        _newprompt.transform.parent = m_PromptObj.transform.parent;
        // The template needs a child named "text" carrying a UILabel; otherwise Find returns null
        // and this line throws.
        UILabel label = _newprompt.transform.Find("text").GetComponent<UILabel>();
        label.text = text;
        _newprompt.transform.localPosition = Vector3.zero;
        _newprompt.transform.localScale = Vector3.one;
    }

    public void AddDialog(string text, DiagLogEvent yes,DiagLogEvent no)
    {
        if (text == string.Empty)
        {
            return;
        }
        GameObject _newprompt = GameObject.Instantiate(m_DialogObj) as GameObject;
        _newprompt.SetActive(true);
        _newprompt.name = "prompt";
        _newprompt.transform.parent = m_PromptObj.transform.parent;
        UILabel label = _newprompt.transform.Find("box/content").GetComponent<UILabel>();
        label.text = text;
        _newprompt.transform.localPosition = Vector3.zero;
        _newprompt.transform.localScale = Vector3.one;
        // Callbacks are attached only if the template carries UI_Dialog; without it the dialog
        // shows but has no handlers.
        UI_Dialog dialog = _newprompt.GetComponent<UI_Dialog>();
        if (dialog != null) {
            dialog.setEvent(yes, no);
        }
    }

    public void AddSingButton(string text, DiagLogEvent sure)
    {
        if (text == string.Empty)
        {
            return;
        }
        GameObject _newprompt = GameObject.Instantiate(m_SingButtonObj) as GameObject;
        _newprompt.SetActive(true);
        _newprompt.name = "prompt";
        _newprompt.transform.parent = m_PromptObj.transform.parent;
        UILabel label = _newprompt.transform.Find("box/content").GetComponent<UILabel>();
        label.text = text;
        _newprompt.transform.localPosition = Vector3.zero;
        _newprompt.transform.localScale = Vector3.one;
        // Same rule as the two-button case: the callback is wired only when UI_SureDialog is
        // present on the clone.
        UI_SureDialog dialog = _newprompt.GetComponent<UI_SureDialog>();
        if (dialog != null)
        {
            dialog.setEvent(sure);
        }
    }


    public void AddDownload(string text)
    {
        if (text == string.Empty)
        {
            return;
        }
        // This reuses the assigned object instead of cloning it, so repeated calls move and
        // re-enable the same panel; text is only checked for emptiness and is not shown.
        GameObject _newprompt = m_DownloadNew;
        _newprompt.SetActive(true);
        _newprompt.name = "download";
        _newprompt.transform.parent = m_PromptObj.transform.parent;
        _newprompt.transform.localPosition = Vector3.zero;
        _newprompt.transform.localScale = Vector3.one;
        _newprompt.SetActive(true);
    }
}

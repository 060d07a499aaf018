/*
 * Holds the yes and no callbacks of a two-button dialog; either click handler calls its callback
 * if set, then destroys the dialog and drops both references.
 */
using UnityEngine;

public class UI_Dialog : MonoBehaviour {
    private DiagLogEvent yes;
    private DiagLogEvent no;



    public void setEvent(DiagLogEvent yes, DiagLogEvent no) {
        this.yes = yes;
        this.no = no;
    }

    private void ClickYes() {
        if (yes != null)
        {
            yes();
        }
        // Destroy takes effect at the end of the frame, so the field clears below still run.
        Destroy(gameObject);
        yes = null;
        no = null;
    }

    private void ClickNo()
    {
        if (no != null)
        {
            no();
        }
        Destroy(gameObject);
        yes = null;
        no = null;
    }
}

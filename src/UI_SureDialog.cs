/*
 * Holds the single callback of a one-button dialog; the click runs it if set, then destroys the
 * dialog and drops the reference.
 */
using UnityEngine;

public class UI_SureDialog : MonoBehaviour {
    private DiagLogEvent sure;

    public void setEvent(DiagLogEvent _sure) {
        sure = _sure;
    }

    private void ClickYes() {
        if (sure != null)
        {
            sure();
        }
        Destroy(gameObject);
        sure = null;
    }
}

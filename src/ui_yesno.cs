/*
 * Yes/no prompt that shows the panel only when at least one button is requested. Clicks only set
 * flags for the caller to poll and do not close the panel, while Show and Close reset both flags.
 */
using UnityEngine;
using UnityEngine.UI;

public class ui_yesno : MonoBehaviour {

    public Button m_btnyes;
    public Button m_btnno;

    public bool YesClicked;
    public bool NoClicked;

    public void Show (bool yes, bool no)
    {
        gameObject.SetActive (yes || no);
        m_btnyes.gameObject.SetActive (yes);
        m_btnno.gameObject.SetActive (no);

        YesClicked = false;
        NoClicked = false;
    }

    public void Close()
    {
        Show (false, false);
    }


    public void OnYesClicked()
    {
        SoundManager.instance.PlayEF(EFFECT.BTN);
        YesClicked = true;
    }

    public void OnNoClicked()
    {
        SoundManager.instance.PlayEF(EFFECT.CANCEL);
        NoClicked = true;
    }

}

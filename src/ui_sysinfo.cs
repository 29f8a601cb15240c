/*
 * Shows a one-line notice whose board widens to fit the text, optionally hiding itself after a
 * timeout through Invoke.
 */
using UnityEngine;
using UnityEngine.UI;

public class ui_sysinfo : MonoBehaviour {

    public Image m_board;
    public Text m_text;

    public void ShowSysInfo(string content, int timeout=0)
    {
        gameObject.SetActive(true);

        m_text.text = content;
        // Board width is the text width plus 40, and at least 100: text 30 wide gives 100, and
        // text 200 wide gives 240.
        float width = m_text.preferredWidth;
        if (width + 40 > 100)
        {
            m_board.rectTransform.sizeDelta = new Vector2(width + 40, m_board.rectTransform.sizeDelta.y);
        }
        else
        {
            m_board.rectTransform.sizeDelta = new Vector2(100, m_board.rectTransform.sizeDelta.y);
        }

        // Any pending timeout is cancelled first, so a new message restarts the timer; timeout 0
        // keeps the notice up until CloseSysInfo.
        if (IsInvoking("ShowSysInfoTimeout"))
        {
            CancelInvoke("ShowSysInfoTimeout");
        }
        if (timeout != 0)
        {
            Invoke("ShowSysInfoTimeout", timeout);
        }
    }

    private void ShowSysInfoTimeout()
    {
        CloseSysInfo();
    }

    public void CloseSysInfo()
    {
        if (IsInvoking("ShowSysInfoTimeout"))
        {
            CancelInvoke("ShowSysInfoTimeout");
        }
        gameObject.SetActive(false);
    }
}

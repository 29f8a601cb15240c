/*
 * Shows an event picture chosen by the EVENT_ID's numeric value. The coroutine overload also shows
 * the text in ui_sysinfo and closes everything after eight seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ui_event : MonoBehaviour
{
    public ui_sysinfo m_uisysinfo;
    public Image m_eventimage;
    public Sprite[] m_eventsprites;

    public IEnumerator Show(EVENT_ID eventid, string str)
    {
        // An id outside the sprite array leaves the image unchanged, but the text is still shown.
        if ((int)eventid < m_eventsprites.Length)
        {
            this.m_eventimage.sprite = m_eventsprites[(int)eventid];
            this.m_eventimage.gameObject.SetActive(true);
        }
        else
        {
            Debug.LogError(string.Empty);
        }
        m_uisysinfo.ShowSysInfo(str, 8);
        yield return new WaitForSeconds(8);
        Close();
    }

    public void Show(EVENT_ID eventid)
    {
        if ((int)eventid < m_eventsprites.Length)
        {
            this.m_eventimage.sprite = m_eventsprites[(int)eventid];
            this.m_eventimage.gameObject.SetActive(true);
        }
        else
        {
            Debug.LogError(string.Empty);
        }
    }

    public void Close()
    {
        // Stopping coroutines keeps an earlier timed Show from closing a later one.
        StopAllCoroutines();
        m_uisysinfo.CloseSysInfo();
        this.m_eventimage.gameObject.SetActive(false);
    }
}

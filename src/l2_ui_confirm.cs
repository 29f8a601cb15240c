/*
 * A dialog with optional OK and Cancel buttons. Open resets both click flags and stores an
 * optional callback. Each button plays a sound, sets its flag, calls the callback with true or
 * false, and closes the dialog, so callers can either poll the flags or pass a delegate.
 */
using UnityEngine.UI;
using UnityEngine;

public class l2_ui_confirm : ui_base 
{
    public delegate void OnClicked(bool isok);
    public bool OnOkClicked = false;
    public bool OnBackClicked = false;
    public Button m_btnOk;
    public Button m_btnCancel;
    
    OnClicked m_onclicked;


    public void Open(bool ok, bool cancel, OnClicked clickdelegate = null)
    {
        OnOkClicked = false;
        OnBackClicked = false;
        base.Open(false);

        m_btnOk.gameObject.SetActive(ok);
        m_btnCancel.gameObject.SetActive(cancel);
        // A null delegate is allowed, and then only the flags report the choice.
        m_onclicked = clickdelegate;
    }
    public void Close()
    {
        base.Close(false);
    }
    public void OnOkClick()
    {
		SoundManager.instance.PlayEF (EFFECT.BTN);
        OnOkClicked = true;
        if (m_onclicked != null)
        {
            m_onclicked.Invoke(true);
        }
        Close();
    }
    public void OnCancelClick()
    {
		SoundManager.instance.PlayEF (EFFECT.BTN);
        OnBackClicked = true;
        if (m_onclicked != null)
        {
            m_onclicked.Invoke(false);
        }
        Close();
    }
}

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// Reports the result in two ways: the Yes/No flags for polling coroutines and optional one-shot
/// callbacks.
/// </summary>
public class ui_confirm : MonoBehaviour
{
  public Text m_content;
  public Button m_ok;
  public Button m_back;
  public System.Action OnBtnOkClicked = null;
  public System.Action OnBtnBackClicked = null;
  public bool YesClicked = false;
  public bool NoClicked = false;
  
  /// <summary>
  /// Show resets both flags, so a caller that polls sees only the clicks from this showing.
  /// </summary>
  public void Show( string content )
  {
    YesClicked = false;
    NoClicked = false;
    m_content.text = content;
    gameObject.SetActive(true);
  }

  public void Close()
  {
    gameObject.SetActive(false);
  }

  public void OnBtnOkInternal()
  {
    SoundManager.instance.PlayEF(EFFECT.BTN,0.0f);
    YesClicked = true;
    if (OnBtnOkClicked != null)
    {
      OnBtnOkClicked();
    }
    // Both callbacks are cleared after a click, so each fires at most once and each Show needs
    // new ones.
    OnBtnOkClicked = null;
    OnBtnBackClicked = null;
    Close();

  }
  public void OnBtnBackInternal()
  {
    SoundManager.instance.PlayEF(EFFECT.CANCEL,0.0f);
    NoClicked = true;
    if (OnBtnBackClicked != null)
    {
      OnBtnBackClicked();
    }
    OnBtnBackClicked = null;
    OnBtnOkClicked = null;
    Close();
  }
}

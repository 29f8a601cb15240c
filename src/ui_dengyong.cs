/*
 * Shows a message with OK, back and change buttons. Each handler plays a sound, sets its flag and
 * hides the panel, and Show clears all three flags so that callers can poll them after each
 * showing.
 */
using UnityEngine;
using UnityEngine.UI;

public class ui_dengyong : MonoBehaviour
{
  public Text m_content;
  public Button m_ok;
  public Button m_back;
  public Button m_change;
  public bool YesClicked = false;
  public bool NoClicked = false;
  public bool ChangeClicked = false;
  
  public void Show( string content )
  {
    YesClicked = false;
    NoClicked = false;
    ChangeClicked = false;
    m_content.text = content;
    gameObject.SetActive(true);
  }

  public void Close()
  {
    gameObject.SetActive(false);
  }
  
  public void OnBtnOkInternal()
  {
      SoundManager.instance.PlayEF(EFFECT.BTN, 0.0f);
    YesClicked = true;
    Close();
  }
  public void OnBtnBackInternal()
  {
      SoundManager.instance.PlayEF(EFFECT.CANCEL, 0.0f);
    NoClicked = true;
    Close();
  }
  public void OnBtnChangeInternal()
  {
      SoundManager.instance.PlayEF(EFFECT.BTN, 0.0f);
    ChangeClicked = true;
    Close();
  }
}

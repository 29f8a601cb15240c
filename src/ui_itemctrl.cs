/*
 * Shows a three-choice panel and reports the choice through public flags. Show clears them, and
 * each button plays a click sound, hides the panel and sets its own flag for a polling caller.
 */
using UnityEngine;
using UnityEngine.UI;

public class ui_itemctrl : MonoBehaviour {

    public Button m_btnmoshou;
    public Button m_btnshouyu;
    public Button m_btncancel;

    public bool MoshouClicked;
    public bool ShouyuClicked;
    public bool CancelClicked;

    void Awake()
    {
        m_btnmoshou.onClick.AddListener(()=>{
            SoundManager.instance.PlayEF(EFFECT.BTN);
            Close();
            MoshouClicked = true;
        });
        m_btnshouyu.onClick.AddListener(()=>{
            SoundManager.instance.PlayEF(EFFECT.BTN);
            Close();
            ShouyuClicked = true;
        });
        m_btncancel.onClick.AddListener(()=>{
            SoundManager.instance.PlayEF(EFFECT.BTN);
            Close();
            CancelClicked = true;
        });
    }

    public void Show()
    {
        gameObject.SetActive(true);
        // Reset here so a caller polling after Show never sees a choice from an earlier opening.
        MoshouClicked = false;
        ShouyuClicked = false;
        CancelClicked = false;
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }
}

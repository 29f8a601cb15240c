/*
 * Battle result panel: Show picks the win or lose sprite and background music, then activates the
 * panel; the OK button hides it and raises Clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class ui_mp_battlers : MonoBehaviour {
    public Button m_btn_ok;
    public Image m_image_rs;
    public Sprite m_sprite_win;
    public Sprite m_sprite_lose;
    /// <summary>
    /// Polled flag, reset on each Show and set true only after OK closes the panel.
    /// </summary>
    public bool Clicked;

    void Start()
    {
        Clicked = false;
        m_btn_ok.onClick.AddListener(() =>
        {
            Close();
            Clicked = true;
        });
    }

    public void Show(bool win)
    {
        Clicked = false;
        if (win)
        {
            m_image_rs.sprite = m_sprite_win;
            SoundManager.instance.PlayBG(BGM.BATTLE_WIN);
        }
        else
        {
            m_image_rs.sprite = m_sprite_lose;
            SoundManager.instance.PlayBG(BGM.BATTLE_LOSE);
        }
        gameObject.SetActive(true);
    }
    public void Close()
    {
        gameObject.SetActive(false);
    }
}

/*
 * Pops up the terrain name and picture for a given L2Terrian, using its enum value as the sprite
 * index, and hides itself two seconds after the latest Show.
 */
using UnityEngine;
using UnityEngine.UI;

public class ui_mp_terrian : MonoBehaviour {
    public Image m_image_terrian;
    public Text m_text_terrian;
    public Sprite[] m_sprites_terrians;

    public void Show(L2Terrian te)
    {
        gameObject.SetActive(true);
        m_text_terrian.text = Datacenter.Instance.GetTerrianName(te);
        m_image_terrian.sprite = m_sprites_terrians[(int)te];

        if (IsInvoking("Close"))
            CancelInvoke("Close");
        Invoke("Close", 2f);
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }
}

/*
 * Displays a given string in the bottom info text element.
 */
using UnityEngine;
using UnityEngine.UI;

public class ui_bottom_info : MonoBehaviour {
    public Text m_text;

    public void Show(string txt)
    {
        m_text.text = txt;
    }
}

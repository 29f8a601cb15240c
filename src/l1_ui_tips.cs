/*
 * Puts a given string into its assigned Text component.
 */
using UnityEngine;
using UnityEngine.UI;

public class l1_ui_tips : MonoBehaviour {
	public Text m_text;
	public void SetText(string content)
	{
		m_text.text = content;
	}
}

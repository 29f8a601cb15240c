/*
 * One table row view. SetCell writes entry 0 into slot 0 and, for slots 1 onward, the entries
 * shifted by act_col, blanking slots that run past the row's end. Selected swaps the Image sprite,
 * and the flag resets when the object is disabled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ui_listv2_cell : MonoBehaviour {
	//绑定资源
	public Sprite m_unselected_sprite;
	public Sprite m_selected_sprite;
	
	public Text[] m_texts;

	//选中状态
	private bool m_selected;

	private void Awake() {
		m_selected = false;
	}

	private void OnDisable() {
		m_selected = false;
	}

	public void SetCell(List<listv2_atom> cell, int act_col) {
		m_texts[0].text = cell[0].m_text;
		for (int i = 1; i < m_texts.Length; ++i) {
			// Example: act_col 2 with 5 entries shows entry 3 in slot 1 and entry 4 in slot 2, and
			// blanks slot 3.
			if (i + act_col < cell.Count) {
				m_texts[i].text = cell[act_col + i].m_text;
			} else {
				m_texts[i].text = string.Empty;
			}
		}
	}

	public bool Selected { 
		get {
			return m_selected;
		} 
	
		set {
			m_selected = value;
			if (m_selected) {
				this.GetComponent<Image>().sprite = m_selected_sprite;
			} else {
				this.GetComponent<Image>().sprite = m_unselected_sprite;
			}
		}
	}
}

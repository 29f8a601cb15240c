/*
 * A popup that shows either one string or an array of pages. Each OnClicked advances a page, and a
 * click on the last page (or on a single message) sets Clicked and closes. A null single string
 * closes at once.
 */
using UnityEngine;
using UnityEngine.UI;

public class ui_msgbox : MonoBehaviour {
	public ui_anim m_anim;

	//绑定
	public Text m_content;

	private string[] m_contents;
	private int m_content_idx;
	
	public bool Clicked;

	private void Clear() {
		m_contents = null;
		m_content_idx = 0;
	}

	public void Show(string content) {
		Clear();

		Clicked = false;
		if (content != null) {
			m_content.text = content;
			gameObject.SetActive(true);
			//开启动画
			m_anim.Play();
		} else {
			Close();
		}
	}

	public void Show(string[] contents) {
		Clear();

		Clicked = false;
		m_contents = contents;
		m_content_idx = 0;

		// The array must be non-null and non-empty, since its first page is read directly.
		m_content.text = m_contents[m_content_idx];
		gameObject.SetActive(true);
		m_anim.enabled = true;
		m_anim.Play();
	}

	public void Close() {
		gameObject.SetActive(false);
		//关闭动画
		m_anim.Stop();
		m_anim.enabled = false;
	}

	public void OnClicked() {
		//播放音效
		SoundManager.instance.PlayEF(EFFECT.BTN);

		if (m_contents != null) {
			// Clicked stays false while pages remain, so a caller polling it waits for the final
			// page.
			if (m_content_idx < m_contents.Length - 1) {
				Clicked = false;
				m_content_idx ++;
				m_content.text = m_contents[m_content_idx];
			} else {
				Clicked = true;
			}
		} else {
			this.Clicked = true;
		}

		if (Clicked) { Close(); }
	}
}

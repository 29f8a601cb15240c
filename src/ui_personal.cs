/*
 * A paged info window, reachable through a static instance set in Awake. Open stores a
 * string-keyed dictionary and shows page 0 of five, and the prev/next buttons clamp the page to
 * 0..4 before redrawing. showPage builds rich text with a name header and one section per page,
 * resizes the scroll content to the text's preferred height and scrolls back to the top.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ui_personal : MonoBehaviour {
	//绑定按钮
	public Button m_btn_ok;
	public RectTransform m_rect_content;
	public Text m_txt_content;
	public Button m_btn_prev;
	public Button m_btn_next;
	public Text m_text_pages;

	//实现单例
	private static ui_personal _instance;
	public static ui_personal Instance {
		get {
			return _instance;
		}
	}

	private int m_page;
	private int m_max_page;

	private Dictionary<string, object> m_info;

	private void Awake() {
		// The instance is whichever copy ran Awake last, and stays null until one has.
		_instance = this;

		m_btn_ok.onClick.AddListener(() => {
			this.Close();
		});

		m_btn_next.onClick.AddListener(() => {
			m_page ++;
			if (m_page >= m_max_page) {
				m_page = m_max_page - 1;
			}
			this.showPage(m_page);
		});

		m_btn_prev.onClick.AddListener(() => {
			m_page --;
			if (m_page< 0) {
				m_page = 0;
			}
			this.showPage(m_page);
		});
	}

	public void Open(Dictionary<string, object> info) {
		gameObject.SetActive(true);

		m_info = info;
		// Fixed at five to match the branches in showPage; page 4 falls to the last branch.
		m_max_page = 5;
		m_page = 0;

		showPage(m_page);
	}

	private void showPage(int page) {
		// Every key read here must be in the dictionary, since its indexer throws
		// KeyNotFoundException for a missing key.
		var content = "\n<size=16>" + m_info["XingMing"].ToString() + "</size>\n\n";
		if (page == 0) {
			content += "演义:\n";
			content += m_info["YanYi"].ToString() + "\n\n";
		} else if (page == 1) {
			content += "历史:\n";
			content += m_info["LiShi"].ToString() + "\n\n";
		} else if (page == 2) {
			content += "评价:\n";
			content += m_info["PingJia"].ToString() + "\n\n";
		} else if (page == 3) {
			content += "年表:\n";
			content += m_info["NianBiao"].ToString() + "\n\n";
		} else {
			content += "其它:\n";
			content += m_info["Qita"].ToString() + "\n\n";
		}

		// The verbatim pattern matches a literal backslash-r-backslash-n sequence in the text, not
		// real line breaks.
		content = content.Replace(@"\r\n", "\n");
		
		this.m_txt_content.text = content;
		// Sizing the content to the text's preferred height gives the scroll view the right range;
		// the position then resets to 1, the top.
		var new_size = new Vector2(this.m_txt_content.rectTransform.sizeDelta.x, this.m_txt_content.preferredHeight);
		this.m_rect_content.sizeDelta = new_size;
		this.m_rect_content.GetComponentInParent<ScrollRect>().CalculateLayoutInputVertical();
		this.m_rect_content.GetComponentInParent<ScrollRect>().verticalNormalizedPosition = 1;

		m_text_pages.text = (page + 1).ToString() + "/" + m_max_page.ToString();
	}


	public void Close() {
		gameObject.SetActive(false);
	}

}

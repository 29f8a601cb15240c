/*
 * An exchange dialog. Show takes a rate from Datacenter, sets the slider range to the group's
 * total expressed in 金 and starts the slider at the current 金. The slider listener shows the value
 * as 金 and the remainder times the rate as 米. OK and Back close the window and set flags for the
 * caller to poll.
 */
using UnityEngine;
using UnityEngine.UI;

public class ui_maimai : MonoBehaviour {
	//绑定组件
	public Text m_text_jiage;
	public Button m_btn_ok;
	public Button m_btn_back;
	public Slider m_slider;
	public Text m_text_cur_jin;
	public Text m_text_cur_mi;

	public bool YesClicked;
	public bool NoClicked;

	private int m_mierjin;

	private void Awake() {
		YesClicked = false;
		NoClicked = false;

		m_btn_ok.onClick.AddListener(() => {
			this.Close();
			this.YesClicked = true;
		});
		m_btn_back.onClick.AddListener(() => {
			this.Close();
			this.NoClicked = true;
		});

		m_slider.onValueChanged.AddListener((float arg0) => {
			m_text_cur_jin.text = string.Format("金:{0}", (int)m_slider.value);
			m_text_cur_mi.text = string.Format("米:{0}", ((int)(m_slider.maxValue - m_slider.value)) * m_mierjin);
		});
	}

	public void Show(DataGroup group) {
		//计算 金米比
		m_mierjin = Datacenter.Instance.CalcMiPerJin(group);

		YesClicked = false;
		NoClicked = false;
		gameObject.SetActive(true);

		//单价
		m_text_jiage.text = string.Format("金:米={0}:{1}", 1, m_mierjin);

		//参数
		//总的价值
		int v_sum = group.m_jin + group.m_liang / m_mierjin;
		m_slider.maxValue = v_sum;
		m_slider.minValue = 0;
		//现在的金
		m_slider.value = group.m_jin;
		m_slider.wholeNumbers = true;
		// Fires the listener so both labels show the starting split before any drag.
		m_slider.onValueChanged.Invoke(m_slider.value);
	}

	private void OnSliderChange() {
		m_text_cur_jin.text = string.Format("金:{0}", (int)m_slider.value);
		m_text_cur_mi.text = string.Format("米:{0}", (int)(m_slider.maxValue - m_slider.value));
	}

	public void Close() {
		gameObject.SetActive(false);
	}
}

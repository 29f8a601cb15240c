/*
 * Settings panel. Awake binds the sliders and the toggle to Preference values and marks the panel
 * dirty on any change, and the close button saves Preference only when something is dirty.
 */
using UnityEngine;
using UnityEngine.UI;

public class ui_setting : MonoBehaviour {

    public Button m_btn_close;

    public Slider m_slider_bgm;
    public Slider m_slider_effect;

    public Toggle m_toggle_gametips_enable;

    private bool m_dirty;

    private void Awake()
    {
        m_dirty = false;
        m_btn_close.onClick.AddListener(delegate {
            SoundManager.instance.PlayEF(EFFECT.BTN);
            Close();
            if (m_dirty)
            {
                m_dirty = false;
                Preference.Save();
            }
        });

        m_slider_bgm.maxValue = 100;
        m_slider_bgm.minValue = 0;
        m_slider_bgm.wholeNumbers = true;
        // The slider works in whole steps from 0 to 100 and is stored as a fraction, so 35 becomes
        // 0.35.
        m_slider_bgm.onValueChanged.AddListener(delegate(float arg0) {
            Preference.BGM_volume = arg0 / 100.0f;
            m_dirty = true;
        });

        m_slider_effect.maxValue = 100;
        m_slider_effect.minValue = 0;
        m_slider_effect.wholeNumbers = true;
        m_slider_effect.onValueChanged.AddListener(delegate(float arg0) {
            Preference.EFF_volume = arg0 / 100.0f;
            m_dirty = true;
        });

        m_toggle_gametips_enable.onValueChanged.AddListener(delegate(bool arg0) {
            Preference.GameTipsEnable = arg0;
            m_dirty = true;
        });
    }

    public void Show()
    {
        gameObject.SetActive(true);
        // Assigning value and isOn here can raise the listeners from Awake when the stored setting
        // differs from the control, which sets m_dirty as well.
        m_slider_bgm.value = Preference.BGM_volume * 100;
        m_slider_effect.value = Preference.EFF_volume * 100;

        m_toggle_gametips_enable.isOn = Preference.GameTipsEnable;
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

}

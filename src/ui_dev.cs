/*
 * Shows a city's shangye, nongye, fangzhai and chengfang values on sliders, along with the hero
 * assigned to each slot in the CityDev given through DevCfg. Show resets the click flags and fills
 * the sliders from the DataCity, then RefreshUI writes the hero names. The buttons only set flags,
 * which the caller polls before acting. Only OK and back hide the panel; clear, auto and the four
 * hero buttons leave it open.
 */
using UnityEngine;
using UnityEngine.UI;

public class ui_dev : MonoBehaviour {
    public Color HeroNameColor;
    public Text m_cityname;
    public Slider m_slider_shangye;
    public Text m_shangye_value;
    public Button m_btn_shangye_hero;
    public Slider m_slider_nongye;
    public Text m_nongye_value;
    public Button m_btn_nongye_hero;
    public Slider m_slider_fangzhai;
    public Text m_fangzhai_value;
    public Button m_btn_fangzhai_hero;
    public Slider m_slider_chengfang;
    public Text m_chengfang_value;
    public Button m_btn_chengfang_hero;
    public Button m_btn_clear;

    /// <summary>
    /// Must be set through DevCfg before Show, because RefreshUI reads its four hero fields without
    /// a null check.
    /// </summary>
    private CityDev m_devcfg;

    public bool ShangyeClicked = false;
    public bool NongyeClicked = false;
    public bool FangzhaiClicked = false;
    public bool ChengfangClicked = false;
    public bool OkClicked = false;
    public bool BackClicked = false;
    public bool AutoClicked = false;
    public bool ClearClicked = false;
    /// <summary>
    /// Setting DevCfg does not redraw anything; the hero buttons change only at the next Show.
    /// </summary>
    public CityDev DevCfg
    {
        get { return m_devcfg; }
        set { m_devcfg = value; }
    }

    void Awake()
    {
        // Sliders start at zero and snap to whole numbers; Awake runs once, when the object first
        // becomes active.
        m_slider_shangye.minValue = 0;
        m_slider_shangye.wholeNumbers = true;
        m_slider_nongye.minValue = 0;
        m_slider_nongye.wholeNumbers = true;
        m_slider_fangzhai.minValue = 0;
        m_slider_fangzhai.wholeNumbers = true;
        m_slider_chengfang.minValue = 0;
        m_slider_chengfang.wholeNumbers = true;
        
        // Clear is wired here; like the other handlers, it only sets a flag and does not close the
        // panel.
        m_btn_clear.onClick.AddListener(() =>
        {
            SoundManager.instance.PlayEF(EFFECT.BTN,0.0f);
            ClearClicked = true;
        });
    }

    
    public void Show(DataCity city)
    {
        ShangyeClicked = false;
        NongyeClicked = false;
        FangzhaiClicked = false;
        ChengfangClicked = false;
        OkClicked = false;
        BackClicked = false;
        AutoClicked = false;
        ClearClicked = false;
        
        // The object is activated before the sliders are set, so on first use Awake has already
        // applied minValue and wholeNumbers.
        gameObject.SetActive(true);
        m_cityname.text = city.ToColorStr();
        // maxValue is set before value because the slider clamps value to its range: with an old
        // max of 100 and a new value of 150, setting value first would leave it at 100.
        m_slider_shangye.maxValue = city.ShangyeMax;
        m_slider_shangye.value = city.Shangye;
        m_shangye_value.text = string.Format("{0}/{1}", city.Shangye, city.ShangyeMax);
        m_slider_nongye.maxValue = city.NongyeMax;
        m_slider_nongye.value = city.Nongye;
        m_nongye_value.text = string.Format("{0}/{1}", city.Nongye, city.NongyeMax);
        // The fangzhai row shows city.Zhishui against DataCity.ZhishuiMax, and chengfang uses
        // DataCity.ChengfangMax. Both limits are read from the type, so they are the same for
        // every city, unlike the shangye and nongye limits.
        m_slider_fangzhai.maxValue = DataCity.ZhishuiMax;
        m_slider_fangzhai.value = city.Zhishui;
        m_fangzhai_value.text = string.Format("{0}/{1}", city.Zhishui, DataCity.ZhishuiMax);
        m_slider_chengfang.maxValue = DataCity.ChengfangMax;
        m_slider_chengfang.value = city.Chengfang;
        m_chengfang_value.text = string.Format("{0}/{1}", city.Chengfang, DataCity.ChengfangMax);
        RefreshUI();
    }

    
    /// <summary>
    /// Each of the four slots shows its hero's name in HeroNameColor, or a fixed placeholder in
    /// white when no hero is assigned.
    /// </summary>
    void RefreshUI()
    {
        if (m_devcfg.m_shangye != null)
        {
            m_btn_shangye_hero.GetComponentInChildren<Text>().text = m_devcfg.m_shangye.m_name_t;
            m_btn_shangye_hero.GetComponentInChildren<Text>().color = HeroNameColor;
        }
        else
        {
            m_btn_shangye_hero.GetComponentInChildren<Text>().text = "空缺";
            m_btn_shangye_hero.GetComponentInChildren<Text>().color = Color.white;
        }

        if (m_devcfg.m_nongye != null)
        {
            m_btn_nongye_hero.GetComponentInChildren<Text>().text = m_devcfg.m_nongye.m_name_t;
            m_btn_nongye_hero.GetComponentInChildren<Text>().color = HeroNameColor;
        }
        else
        {
            m_btn_nongye_hero.GetComponentInChildren<Text>().text = "空缺";
            m_btn_nongye_hero.GetComponentInChildren<Text>().color = Color.white;
        }

        if (m_devcfg.m_fangzhai != null)
        {
            m_btn_fangzhai_hero.GetComponentInChildren<Text>().text = m_devcfg.m_fangzhai.m_name_t;
            m_btn_fangzhai_hero.GetComponentInChildren<Text>().color = HeroNameColor;
        }
        else
        {
            m_btn_fangzhai_hero.GetComponentInChildren<Text>().text = "空缺";
            m_btn_fangzhai_hero.GetComponentInChildren<Text>().color = Color.white;
        }

        if (m_devcfg.m_chengfang != null)
        {
            m_btn_chengfang_hero.GetComponentInChildren<Text>().text = m_devcfg.m_chengfang.m_name_t;
            m_btn_chengfang_hero.GetComponentInChildren<Text>().color = HeroNameColor;
        }
        else
        {
            m_btn_chengfang_hero.GetComponentInChildren<Text>().text = "空缺";
            m_btn_chengfang_hero.GetComponentInChildren<Text>().color = Color.white;
        }
    }

    public void OnShangyeClicked()
    {
        SoundManager.instance.PlayEF(EFFECT.BTN,0.0f);
        ShangyeClicked = true;
    }
    public void OnNongyeClicked()
    {
        SoundManager.instance.PlayEF(EFFECT.BTN,0.0f);
        NongyeClicked = true;
    }
    public void OnFangzhaiClicked()
    {
        SoundManager.instance.PlayEF(EFFECT.BTN,0.0f);
        FangzhaiClicked = true;
    }
    public void OnChengfangClicked()
    {
        SoundManager.instance.PlayEF(EFFECT.BTN,0.0f);
        ChengfangClicked = true;
    }
    
    public void onAutoClicked()
    {
        SoundManager.instance.PlayEF(EFFECT.BTN,0.0f);
        AutoClicked = true;
    }

    /// <summary>
    /// OK and back hide the panel after setting their flag, and the caller sees the flag on its
    /// next check.
    /// </summary>
    public void OnOkClicked()
    {
        SoundManager.instance.PlayEF(EFFECT.BTN,0.0f);
        OkClicked = true;
        Close();
    }
    public void OnBackClicked()
    {
        SoundManager.instance.PlayEF(EFFECT.CANCEL,0.0f);
        BackClicked = true;
        Close();
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }
}

/*
 * Runs a numeric entry panel. Show fixes a slider range and a total; the slider and the keypad in
 * OnBtn edit the chosen amount; RefreshUI writes the amount, the rest of the total and the range
 * into three labels. The caller polls YesClicked or NoClicked and then reads CurValue and
 * RemainValue. Show clears both flags, and the OK and back handlers set one of them after closing
 * the panel.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using System.Collections.Generic;

public class l1_ui_calc : MonoBehaviour {

    public Text m_shibing1;
    public Text m_yubei1;
    public Text m_shibing2;
    public Text m_title_cur;
    public Text m_title_remain;

    public Button m_btnmax;
    public Button m_btnmin;
    public Slider m_slider;
    public Button m_ok;
    public Button m_cancel;

    /// <summary>
    /// Sum of the starting amount and what was left over, fixed in Show. The remaining figure is
    /// always this minus the slider value.
    /// </summary>
    private int m_total;

    public bool YesClicked;
    public bool NoClicked;

    public enum CALCTYPE
    {
        SHIBING,
        JIN,
        LIANG,
        YUE
    }

    private static Dictionary<string, int> wy;

    

    /// <summary>
    /// The upper bound is the smaller of max_value and initvalue+remain. Example: initvalue 200,
    /// remain 300 and max_value 1000 give a range up to 500 and m_total 500, and moving the slider
    /// to 350 shows 150 remaining.
    /// </summary>
    public void Show (int initvalue, int min_value, int max_value, int remain, CALCTYPE type)
    {
        YesClicked = false;
        NoClicked = false;

        gameObject.SetActive (true);

        m_slider.wholeNumbers = true;
        m_slider.minValue = min_value;
        m_slider.maxValue = Mathf.Min(max_value, initvalue+remain);
        m_slider.value = initvalue;
        m_total = initvalue + remain;

        // Both remaining widgets are re-enabled on every call because the YUE case hides them and
        // the panel is reused.
        m_title_remain.enabled = true;
        m_yubei1.enabled = true;

        switch (type)
        {
            case CALCTYPE.YUE:
                m_title_cur.text = "月";
                m_title_remain.enabled = false;
                m_yubei1.enabled = false;
                break;
            case CALCTYPE.JIN:
                m_title_cur.text = "金";
                m_title_remain.text = "剩余";
                break;
            case CALCTYPE.LIANG:
                m_title_cur.text = "米";
                m_title_remain.text = "剩余";
                break;
            case CALCTYPE.SHIBING:
                m_title_cur.text = "士兵";
                m_title_remain.text = "剩余";
                break;
            default:
                break;
        }
        
        RefreshUI();
    }

    private void RefreshUI()
    {
        m_shibing1.text = m_slider.value.ToString();
        m_yubei1.text = (m_total - m_slider.value).ToString();
        m_shibing2.text = string.Format("{0} ({1}-{2})", (int)m_slider.value, (int)m_slider.minValue, (int)m_slider.maxValue);
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    public void OnSliderChange()
    {
        RefreshUI();
    }

    public void OnBtnOk()
    {
        Close ();
        YesClicked = true;
    }

    public void OnBtnBack()
    {
        Close ();
        NoClicked = true;
    }

    /// <summary>
    /// Slider value truncated to int; the wholeNumbers flag set in Show keeps it integral anyway.
    /// </summary>
    public int CurValue
    {
        get
        {
            return (int)m_slider.value;
        }
    }

    public int RemainValue
    {
        get
        {
            return m_total - (int)m_slider.value;
        }
    }

    /// <summary>
    /// Keypad handler. Digits append to the current amount (value 12 and key 3 give 123), back
    /// drops the last digit by integer division (123 gives 12), and 10 or 100 multiply the amount.
    /// A result above maxValue plays the failure sound and returns before RefreshUI, leaving the
    /// amount unchanged.
    /// </summary>
    public void OnBtn (string type)
    {
        switch (type)
        {
        case "max":
            SoundManager.instance.PlayEF(EFFECT.BTN);
            m_slider.value = m_slider.maxValue;
            break;
        case "min":
        case "clear":
            SoundManager.instance.PlayEF(EFFECT.BTN);
            m_slider.value = m_slider.minValue;
            break;
        case "back":
            SoundManager.instance.PlayEF(EFFECT.BTN);
            m_slider.value = (int)m_slider.value / 10;
            break;
        case "1":
        case "2":
        case "3":
        case "4":
        case "5":
        case "6":
        case "7":
        case "8":
        case "9":
            {
                int digit1 = Convert.ToInt32(type);
                int digit2 = ((int)m_slider.value) * 10 + digit1;
                if (digit2 > m_slider.maxValue)
                {
                    SoundManager.instance.PlayEF(EFFECT.FAILD);
                    return;
                }
                SoundManager.instance.PlayEF(EFFECT.BTN);
                m_slider.value = digit2;                
            }
            break;
        case "100":
        case "10":
            {
                int digit1 = Convert.ToInt32(type);
                int digit2 = ((int)m_slider.value) * digit1;
                if (digit2 > m_slider.maxValue)
                {
                    SoundManager.instance.PlayEF(EFFECT.FAILD);
                    return;
                }
                SoundManager.instance.PlayEF(EFFECT.BTN);
                m_slider.value = digit2;
            }
            break;
        default:
            Debug.LogError(string.Empty);
            break;
        }
        RefreshUI();
    }
}

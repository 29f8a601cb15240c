/*
 * A panel for choosing one of twelve ZHENXING values for a hero. Open clears the result flags and
 * shows the panel. It then enables only the buttons whose bit is set in the hero's m_zhengbits and
 * preselects the hero's current value. Each value button goes through OnSelect, which outlines
 * that button, records the choice and fills the text fields from Datacenter. The OK and back
 * buttons each set their own public flag and hide the panel, leaving the flags and
 * ZhenxingSelected for outside code to read.
 */
using UnityEngine.UI;
using UnityEngine;

public class ui_mp_zhenxing : MonoBehaviour {
    public Button	m_zhuixing = null;
    public Button	m_gouxing = null;
    public Button	m_jixing = null;
    public Button	m_heyi = null;
    public Button	m_yulin = null;
    public Button	m_yanyue = null;
    public Button	m_fengshi = null;
    public Button	m_henge = null;
    public Button	m_changshe = null;
    public Button	m_fangyuan = null;
    public Button	m_yanxing = null;
    public Button	m_shuizhen = null;

    public Button	m_btn_ok = null;
    public Button	m_btn_back = null;

    public Text	m_zhenxing_info = null;

    public Text	m_gongji = null;
    public Text	m_fangyu = null;
    public Text	m_jidong = null;
    public Text	m_shecheng = null;
    public Text	m_gonggong = null;
    public Text	m_gongfang = null;
    public Text	m_zhenxing_content = null;

    /// <summary>
    /// Both flags are set only by OnOk or OnCancel and cleared only at the start of Open, so after
    /// the panel hides they tell how the latest opening ended.
    /// </summary>
    public bool OnOkClicked = false;
    public bool OnCancelClicked = false;

    /// <summary>
    /// Holds the last value passed to OnSelect. Cancelling does not restore the hero's original
    /// value, so callers should check OnOkClicked before using ZhenxingSelected.
    /// </summary>
    private ZHENXING m_zhenxing;
    public ZHENXING ZhenxingSelected{
        get{return this.m_zhenxing;}
    }

    /// <summary>
    /// Listeners are added once here; each lambda captures a fixed ZHENXING constant, so the
    /// buttons need no per-opening wiring.
    /// </summary>
    void Awake(){
        m_zhuixing.onClick.AddListener(() => { OnSelect(ZHENXING.ZHUIXING); });
        m_gouxing.onClick.AddListener(() => { OnSelect(ZHENXING.GOUXING); });
        m_jixing.onClick.AddListener(() => { OnSelect(ZHENXING.JIXING); });
        m_heyi.onClick.AddListener(() => { OnSelect(ZHENXING.HEYI); });

        m_yulin.onClick.AddListener(() => { OnSelect(ZHENXING.YULIN); });
        m_yanyue.onClick.AddListener(() => { OnSelect(ZHENXING.YANYUE); });
        m_fengshi.onClick.AddListener(() => { OnSelect(ZHENXING.FENGSHI); });
        m_henge.onClick.AddListener(() => { OnSelect(ZHENXING.HENGE); });

        m_changshe.onClick.AddListener(() => { OnSelect(ZHENXING.CHANGSHE); });
        m_fangyuan.onClick.AddListener(() => { OnSelect(ZHENXING.FANGYUAN); });
        m_yanxing.onClick.AddListener(() => { OnSelect(ZHENXING.YANXING); });
        m_shuizhen.onClick.AddListener(() => { OnSelect(ZHENXING.SHUIZHEN); });

        m_btn_ok.onClick.AddListener(() => { OnOk(); });
        m_btn_back.onClick.AddListener(()=> { OnCancel(); });
    }

    public void Open(DataHero hero){

        // Flags are cleared before the panel becomes active so a result left from an earlier
        // opening cannot be read as this one's.
        this.OnOkClicked = false;
        this.OnCancelClicked = false;

        this.gameObject.SetActive(true);

        SetSelectionEnable(m_zhuixing, hero.m_zhengbits, ZHENXING.ZHUIXING);
        SetSelectionEnable(m_gouxing, hero.m_zhengbits, ZHENXING.GOUXING);
        SetSelectionEnable(m_jixing, hero.m_zhengbits, ZHENXING.JIXING);
        SetSelectionEnable(m_heyi, hero.m_zhengbits, ZHENXING.HEYI);

        SetSelectionEnable(m_yulin, hero.m_zhengbits,ZHENXING.YULIN);
        SetSelectionEnable(m_yanyue, hero.m_zhengbits, ZHENXING.YANYUE);
        SetSelectionEnable(m_fengshi, hero.m_zhengbits, ZHENXING.FENGSHI);
        SetSelectionEnable(m_henge, hero.m_zhengbits, ZHENXING.HENGE);

        SetSelectionEnable(m_changshe, hero.m_zhengbits, ZHENXING.CHANGSHE);
        SetSelectionEnable(m_fangyuan, hero.m_zhengbits, ZHENXING.FANGYUAN);
        SetSelectionEnable(m_yanxing, hero.m_zhengbits, ZHENXING.YANXING);
        SetSelectionEnable(m_shuizhen, hero.m_zhengbits, ZHENXING.SHUIZHEN);

        // The preselection runs OnSelect for the hero's value even if that button was just
        // disabled, and it also plays the button sound.
        OnSelect(hero.Zhengxing);
    }

    /// <summary>
    /// ZHENXING members are tested as bit flags against the mask. If a member's value were 4, a
    /// mask of 5 gives 5 &amp; 4 = 4, so the button is enabled and white; a mask of 1 gives 1 &amp;
    /// 4 = 0, so it is disabled and grey.
    /// </summary>
    void SetSelectionEnable(Button btn, int selections, ZHENXING zhenxing){
        if((selections & (int)zhenxing) != 0){
            btn.interactable = true;
            btn.image.color = UnityEngine.Color.white;
        }else{
            btn.interactable = false;
            btn.image.color = UnityEngine.Color.gray;
        }
    }

    /// <summary>
    /// Turns off the Outline on all twelve buttons and then turns it back on for btn, so exactly
    /// one button stays highlighted. Every one of these buttons must carry an Outline component.
    /// </summary>
    void Flash(Button btn){
        m_zhuixing.GetComponent<Outline>().enabled = false;
        m_gouxing.GetComponent<Outline>().enabled = false;
        m_jixing.GetComponent<Outline>().enabled = false;
        m_heyi.GetComponent<Outline>().enabled = false;

        m_yulin.GetComponent<Outline>().enabled = false;
        m_yanyue.GetComponent<Outline>().enabled = false;
        m_fengshi.GetComponent<Outline>().enabled = false;
        m_henge.GetComponent<Outline>().enabled = false;

        m_changshe.GetComponent<Outline>().enabled = false;
        m_fangyuan.GetComponent<Outline>().enabled = false;
        m_yanxing.GetComponent<Outline>().enabled = false;
        m_shuizhen.GetComponent<Outline>().enabled = false;

        btn.GetComponent<Outline>().enabled = true;
    }

    private void OnSelect(ZHENXING zhenxing){
        SoundManager.instance.PlayEF(EFFECT.BTN);

        // Maps the value to its button; the default branch only logs the value it does not
        // recognise.
        Button selected = null;
        switch(zhenxing) {
        case ZHENXING.ZHUIXING:
            selected = m_zhuixing;
            break;
        case ZHENXING.GOUXING:
            selected = m_gouxing;
            break; 
        case ZHENXING.JIXING:
            selected = m_jixing;
            break;
        case ZHENXING.HEYI:
            selected = m_heyi;
            break;
        case ZHENXING.YULIN:
            selected = m_yulin;
            break;
        case ZHENXING.YANYUE:
            selected = m_yanyue;
            break;
        case ZHENXING.FENGSHI:
            selected = m_fengshi;
            break;
        case ZHENXING.HENGE:
            selected = m_henge;
            break;
        case ZHENXING.CHANGSHE:
            selected = m_changshe;
            break;
        case ZHENXING.FANGYUAN:
            selected = m_fangyuan;
            break;
        case ZHENXING.YANXING:
            selected = m_yanxing;
            break;
        case ZHENXING.SHUIZHEN:
            selected = m_shuizhen;
            break;
        default:
            Debug.LogError("zhenxing err:"+zhenxing.ToString());
            break;
        }
        Flash(selected);

        // The choice is stored before the texts are filled, so ZhenxingSelected always matches the
        // last button pressed.
        this.m_zhenxing = zhenxing;

        ZhenxingInfo info = Datacenter.Instance.GetZhenxingInfo(zhenxing);
        // The title is built as "name(type)" from Datacenter's name string and the type string of
        // info.m_type.
        m_zhenxing_info.text = string.Format("{0}({1})", Datacenter.Instance.GetZhenxingString(zhenxing), Datacenter.Instance.GetZhenxingTypeString(info.m_type));
        m_gongji.text = info.UIGongji(null);
        m_fangyu.text = info.UIFangyu(null);
        m_jidong.text = info.UIJidong(null);
        m_shecheng.text = info.UIShecheng(null);
        m_gonggong.text = info.UIGonggong(null);
        m_gongfang.text = info.UIGongfang(null);

        m_zhenxing_content.text = info.m_description;
    }   

    public void Close(){
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// OnOk and OnCancel differ only in which flag they set; both play the click sound and hide the
    /// panel.
    /// </summary>
    private void OnOk(){
        SoundManager.instance.PlayEF(EFFECT.BTN);

        this.OnOkClicked = true;
        Close();
    }
    private void OnCancel(){
        SoundManager.instance.PlayEF(EFFECT.BTN);

        this.OnCancelClicked = true;
        Close();
    }
} // ui_mp_zhenxing

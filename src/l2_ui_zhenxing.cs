/*
 * Formation picker dialog for one hero: Open enables only the formation buttons whose bit is set
 * in the hero's m_zhengbits, then preselects the hero's current formation. Selecting a button
 * outlines it, stores the choice and fills the stat, weapon and description texts from
 * Datacenter's ZhenxingInfo for the hero's m_datagroup. OK and Cancel each set a flag and close
 * the dialog, so callers poll OnOkClicked or OnCancelClicked and read ZhenxingSelected afterwards.
 */
using UnityEngine;
using UnityEngine.UI;

public class l2_ui_zhenxing : ui_base
{
    public Button m_zhuixing;
    public Button m_gouxing;
    public Button m_jixing;
    public Button m_heyi;
    public Button m_yulin;
    public Button m_yanyue;
    public Button m_fengshi;
    public Button m_henge;
    public Button m_changshe;
    public Button m_fangyuan;
    public Button m_yanxing;
    public Button m_shuizhen;

    public Text m_zhenxing_info;
    public Text m_gongji;
    public Text m_fangyu;
    public Text m_jidong;
    public Text m_shecheng;
    public Text m_gonggong;
    public Text m_gongfang;
    public Text m_wuqi;
    public Text m_wuqi_has;

    public Text m_zhenxing_content;

	/// <summary>
	/// Both flags are cleared on each Open; one is set, by OnOk or OnCancel, just before the dialog
	/// closes.
	/// </summary>
	public bool OnOkClicked;
	public bool OnCancelClicked;
	private ZHENXING m_zhenxing;
	private DataHero m_hero;

	public ZHENXING ZhenxingSelected {
		get { return m_zhenxing; }
	}

	public void Open(DataHero hero)
	{
		// m_hero must be assigned before OnSelect runs, since OnSelect reads its m_datagroup.
		m_hero = hero;
		OnOkClicked = false;
		OnCancelClicked = false;
		Open(true);
		SetSelectionEnable (m_zhuixing, hero.m_zhengbits, ZHENXING.ZHUIXING);
		SetSelectionEnable (m_gouxing, hero.m_zhengbits, ZHENXING.GOUXING);
		SetSelectionEnable (m_jixing, hero.m_zhengbits, ZHENXING.JIXING);
		SetSelectionEnable (m_heyi, hero.m_zhengbits, ZHENXING.HEYI);
		SetSelectionEnable (m_yulin, hero.m_zhengbits, ZHENXING.YULIN);
		SetSelectionEnable (m_yanyue, hero.m_zhengbits, ZHENXING.YANYUE);
		SetSelectionEnable (m_fengshi, hero.m_zhengbits, ZHENXING.FENGSHI);
		SetSelectionEnable (m_henge, hero.m_zhengbits, ZHENXING.HENGE);
        SetSelectionEnable(m_changshe, hero.m_zhengbits, ZHENXING.CHANGSHE);
        SetSelectionEnable(m_fangyuan, hero.m_zhengbits, ZHENXING.FANGYUAN);
        SetSelectionEnable(m_yanxing, hero.m_zhengbits, ZHENXING.YANXING);
        SetSelectionEnable(m_shuizhen, hero.m_zhengbits, ZHENXING.SHUIZHEN);
		// Preselects the hero's current formation, which also plays the button sound and fills the
		// details on opening.
		OnSelect (hero.Zhengxing);
	}

	/// <summary>
	/// Each ZHENXING value is used as a bit mask against the hero's flags; a set bit makes the
	/// button clickable and white, otherwise disabled and gray.
	/// </summary>
	private void SetSelectionEnable(Button btn, int selections, ZHENXING zhenxing)
	{
		if ((selections & (int)zhenxing) != 0) {
			btn.interactable = true;
			btn.image.color = Color.white;
		} else {
			btn.interactable = false;
			btn.image.color = Color.gray;
		}
	}

	/// <summary>
	/// Clears the Outline on all twelve formation buttons, then enables it on btn alone, so exactly
	/// one button appears highlighted; every button needs an Outline component.
	/// </summary>
	private void Flash(Button btn)
	{
		m_zhuixing.GetComponent<Outline> ().enabled = false;
		m_gouxing.GetComponent<Outline> ().enabled = false;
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
		btn.GetComponent<Outline> ().enabled = true;
	}

	private void OnSelect(ZHENXING zhenxing)
	{
		SoundManager.instance.PlayEF (EFFECT.BTN);
		Button btn = null;
		switch(zhenxing) {
		case ZHENXING.ZHUIXING:
			btn = m_zhuixing;
			break;
		case ZHENXING.GOUXING:
			btn = m_gouxing;
			break;
		case ZHENXING.JIXING:
			btn = m_jixing;
			break;
		case ZHENXING.HEYI:
			btn = m_heyi;
			break;
		case ZHENXING.YULIN:
			btn = m_yulin;
			break;
		case ZHENXING.YANYUE:
			btn = m_yanyue;
			break;
		case ZHENXING.FENGSHI:
			btn = m_fengshi;
			break;
		case ZHENXING.HENGE:
			btn = m_henge;
			break;
        case ZHENXING.CHANGSHE:
            btn = m_changshe;
            break;
        case ZHENXING.FANGYUAN:
            btn = m_fangyuan;
            break;
        case ZHENXING.YANXING:
            btn = m_yanxing;
            break;
        case ZHENXING.SHUIZHEN:
            btn = m_shuizhen;
            break;
		default:
			Debug.LogError("zhenxing err:" + zhenxing.ToString());
			break;
		}
		Flash (btn);
		// m_zhenxing is updated on every click, so ZhenxingSelected reflects the last button
		// pressed even when the dialog is then cancelled.
		m_zhenxing = zhenxing;
		ZhenxingInfo info = Datacenter.Instance.GetZhenxingInfo (zhenxing);
		m_zhenxing_info.text = string.Format ("{0}({1})", Datacenter.Instance.GetZhenxingString(zhenxing), 
                                              Datacenter.Instance.GetZhenxingTypeString(info.m_type));
		// Stat strings come from ZhenxingInfo given the hero's m_datagroup, which also decides
		// below whether the required weapon tech is marked developed.
		m_gongji.text = info.UIGongji (m_hero.m_datagroup);
		m_fangyu.text = info.UIFangyu (m_hero.m_datagroup);
		m_jidong.text = info.UIJidong (m_hero.m_datagroup);
		m_shecheng.text = info.UIShecheng (m_hero.m_datagroup);
		m_gonggong.text = info.UIGonggong (m_hero.m_datagroup);
		m_gongfang.text = info.UIGongfang (m_hero.m_datagroup);
		// TECH_ITEM.NONE means the formation needs no weapon, so both weapon texts are blanked.
		if (info.m_need_weapon != TECH_ITEM.NONE) {
			m_wuqi.text = TechData.GetItemName (info.m_need_weapon);
			if (m_hero.m_datagroup.HasTech (info.m_need_weapon)) {
				m_wuqi_has.text = "已開發";
			} else {
				m_wuqi_has.text = "未开发";
			}
		} else {
			m_wuqi.text = string.Empty;
			m_wuqi_has.text = string.Empty;
		}

		m_zhenxing_content.text = info.m_description;
	}
	
	/// <summary>
	/// Passes true to the base Close, matching the Open(true) call made in Open.
	/// </summary>
	public void Close() {
		base.Close (true);
	}

	/// <summary>
	/// One handler per formation button, each forwarding its own ZHENXING value to OnSelect.
	/// </summary>
	public void OnzhuixingClicked()
	{
		OnSelect (ZHENXING.ZHUIXING);
	}

	public void OngouxingClicked()
	{
		OnSelect (ZHENXING.GOUXING);
	}

	public void OnjixingClicked()
	{
		OnSelect (ZHENXING.JIXING);
	}

	public void OnheyiClicked()
	{
		OnSelect (ZHENXING.HEYI);
	}

	public void OnyulinClicked()
	{
		OnSelect (ZHENXING.YULIN);
	}

	public void OnyanyueClicked()
	{
		OnSelect (ZHENXING.YANYUE);
	}

	public void OnfengshiClicked()
	{
		OnSelect (ZHENXING.FENGSHI);
	}

	public void OnhengeClicked()
	{
		OnSelect (ZHENXING.HENGE);
	}

    public void OnchangsheClicked()
    {
        OnSelect(ZHENXING.CHANGSHE);
    }

    public void OnfangyuanClicked()
    {
        OnSelect(ZHENXING.FANGYUAN);
    }

    public void OnyanxingClicked()
    {
        OnSelect(ZHENXING.YANXING);
    }

    public void OnshuizhenClicked()
    {
        OnSelect(ZHENXING.SHUIZHEN);
    }

	/// <summary>
	/// Sets OnOkClicked before closing so a caller polling the flag sees it together with the
	/// closed dialog.
	/// </summary>
	public void OnOk() {
		SoundManager.instance.PlayEF (EFFECT.BTN);
		OnOkClicked = true;
		Close ();
	}
	
	/// <summary>
	/// Cancel also closes after setting its flag; ZhenxingSelected still holds the last selection,
	/// so callers must check which flag is set.
	/// </summary>
	public void OnCancel() {
		SoundManager.instance.PlayEF (EFFECT.BTN);
		OnCancelClicked = true;
		Close ();
	}
}

/*
 * Shows the details of one hero. Show stores the hero, looks up its personal info and fills every
 * label, then lights the usable formations and lists the skills. Awake wires the personal button
 * to open ui_personal with the info saved by the most recent Show. Close and OnClick hide the
 * panel, and l1_ui_herolist calls Show and Close on it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class l1_ui_heroinfo : MonoBehaviour
{
	public ui_headimg	m_herohead;
	public Text			m_name;
	public Text			m_cityname;
	public Text 		m_groupname;
	public Text 		m_state;
	public Text			m_zhong;
	public Text 		m_nianling;
	public Text 		m_qili;
	public Text			m_dandang;
	public Text 		m_level;
	public Text 		m_wu;
	public Text 		m_zhi;
	public Text 		m_zheng;
	public Text			m_meili;
	public Text 		m_shibing;
	public Text 		m_xunlian;
	public Text 		m_shiqi;
	public Text 		m_yongming;
	public Text 		m_jinyan;
	public Image		m_has_item;

	public Image[]		m_zhenxings;

	public Image[]		m_skills;

	// 私人页面
	public Button		m_btn_personal;
	public ui_personal	m_ui_personal;

	private DataHero	m_hero;
	private Dictionary<string, object> m_personalinfo;

	void Awake()
	{
		// The listener reads m_personalinfo when it is clicked, not when it is added, so it opens
		// the info of the hero shown last.
		m_btn_personal.onClick.AddListener(()=>{
			if (m_ui_personal != null && m_personalinfo != null)
			{
				m_ui_personal.Open(m_personalinfo);
			}

		});
	}
	public void Show(DataHero hero)
	{
		m_hero = hero;

		// The hero must not be null, because its m_id is read here. The button is visible only
		// when a ui_personal panel is linked and the lookup returned info.
		m_personalinfo = Datacenter.Instance.GetPersonal(m_hero.m_id);
		m_btn_personal.gameObject.SetActive(m_ui_personal != null && m_personalinfo != null);
		
		gameObject.SetActive(true);
		m_herohead.HeroId = hero.m_id;
		m_name.text = hero.m_name_t;
		m_cityname.text = hero.m_datacity.m_name;
		if (hero.m_datagroup != null && hero.m_datagroup.Master != null)
		{
			m_groupname.text = hero.m_datagroup.m_master.m_name_t;
		}
		else
		{
			m_groupname.text = string.Empty;
		}
		m_state.text = Datacenter.Instance.GetStateString(hero.m_state);
		
		// Heroes with no group, and masters, show "-" instead of m_zhong.
		if (hero.m_datagroup == null || hero.isMaster)
		{
			m_zhong.text = "-";
		}
		else
		{
			m_zhong.text = hero.m_zhong.ToString();
		}
		
		// Age is the current Datacenter year minus m_birth; for example, year 200 and birth 180
		// show 20.
		m_nianling.text = (Datacenter.Instance.Year - hero.m_birth).ToString();
		m_qili.text = hero.m_qili.ToString();
		m_dandang.text = Datacenter.Instance.GetDandangString(hero.m_dandang);
		// The level label is always cleared.
		m_level.text = string.Empty;
		m_wu.text = hero.WU_UI;
		m_zhi.text = hero.ZHI_UI;
		m_zheng.text = hero.ZHENG_UI;
		m_meili.text = hero.MEI_UI;
		m_shibing.text = hero.m_shibing.ToString();
		m_xunlian.text = hero.m_xunlian.ToString();
		m_shiqi.text = hero.m_shiqi.ToString();
		m_yongming.text = hero.m_yongming.ToString();
		m_jinyan.text = hero.m_exp.ToString();

		if (hero.m_items.Count > 0)
		{
			m_has_item.gameObject.SetActive(true);
		}
		else
		{
			m_has_item.gameObject.SetActive(false);
		}

		SetZhengxing(hero);
		SetSkills(hero);
	}

	public void Close()
	{
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Every child Graphic of every formation icon is first grayed to 0.5, then those returned by
	/// GetZhenxingAvalied are set back to white. The graying pass is needed because the panel is
	/// reused, and without it a previous hero's formations would stay lit.
	/// </summary>
	private void SetZhengxing(DataHero hero)
	{
		foreach (Image image in m_zhenxings) {
			Graphic[] graphics = image.GetComponentsInChildren<Graphic>();
			foreach(Graphic g in graphics)
			{
				g.color = new Color(0.5f, 0.5f, 0.5f, 1f);
			}
		}

		List<ZHENXING> vaildzhenxing = hero.GetZhenxingAvalied(null);
		foreach (ZHENXING zx in vaildzhenxing) {
			Image image = m_zhenxings[ZhenxingToIdx(zx)];
			Graphic[] graphics = image.GetComponentsInChildren<Graphic>();
			foreach(Graphic g in graphics)
			{
				g.color = new Color(1f, 1f, 1f, 1f);
			}
		}
	}

	/// <summary>
	/// Maps each ZHENXING to a fixed slot from 0 to 11, so m_zhenxings must hold twelve images in
	/// this order. Unlisted values fall back to slot 0.
	/// </summary>
	private int ZhenxingToIdx(ZHENXING zx)
	{
		switch(zx)
		{
		case ZHENXING.ZHUIXING:
			return 0;
		case ZHENXING.GOUXING:
			return 1;
		case ZHENXING.JIXING:
			return 2;
		case ZHENXING.HEYI:
			return 3;		
		case ZHENXING.YULIN:
			return 4;
		case ZHENXING.YANYUE:
			return 5;
		case ZHENXING.FENGSHI:
			return 6;		
		case ZHENXING.HENGE:
			return 7;
		case ZHENXING.CHANGSHE:
			return 8;			
		case ZHENXING.FANGYUAN:
			return 9;
		case ZHENXING.YANXING:
			return 10;
		case ZHENXING.SHUIZHEN:
			return 11;
		default:
			return 0;
		}
	}

	/// <summary>
	/// Slots below m_skill_valid show the name of m_skills[i], and the rest show "??". For example,
	/// with m_skill_valid 2 and four slots, slots 0–1 are named and 2–3 read "??". Each slot image
	/// needs a Text child.
	/// </summary>
	private void SetSkills(DataHero hero)
	{
		for (int i = 0; i < m_skills.Length; i++)
		{
			Text skill_text = m_skills[i].GetComponentInChildren<Text>();
			if (i < hero.m_skill_valid)
			{
				skill_text.text = Datacenter.Instance.GetSkillString(hero.m_skills[i]);
			}
			else
			{
				skill_text.text = "??";
			}
		}
	}

	/// <summary>
	/// OnClick does the same as Close.
	/// </summary>
	public void OnClick()
	{
		Close();
	}
}

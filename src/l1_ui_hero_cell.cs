/*
 * Shows one hero as a row in a hero list. Setting Hero copies the hero's name, master name, city,
 * stats and strings into the row's labels. Selected swaps the background sprite. AttachScrollbar
 * hands the row's ScrollRect a horizontal scrollbar, and l1_ui_herolist gives the same scrollbar
 * to every cell.
 */
using UnityEngine;
using UnityEngine.UI;

public class l1_ui_hero_cell : MonoBehaviour {
	public Image		m_bgimage;
	public Text			m_name;
	public Text			m_group;
	public Text			m_city;
	public Text			m_wu;
	public Text			m_zhi;
	public Text			m_zheng;
	public Text			m_meili;
	public Text			m_zhong;
	public Text			m_zhen;
	public Text			m_shibing;
	public Text			m_shiqi;
	public Text			m_xunlian;
	public Text			m_dandang;

	public Sprite		m_select_normal;
	public Sprite		m_select_highlight;

    public ScrollRect m_scrollrect;

	private DataHero	m_datahero;
	public DataHero Hero
	{
		get { return m_datahero; }
		set
		{
			m_datahero = value;
			// Assigning null stores null but leaves the labels showing the previous hero.
			if (m_datahero != null)
			{
				m_name.text = m_datahero.m_name_t;
				if (m_datahero.m_datagroup != null && m_datahero.m_datagroup.m_master != null)
				{
					// m_datagroup.m_master is checked for null, like the heroinfo
					// panel, which checks Master first.
					m_group.text = m_datahero.m_datagroup.m_master.m_name_t;
				}
				else
				{
					// Heroes without a group or a master show "-".
					m_group.text = "-";
				}
				
				// m_datacity is read without a check, so each hero set here needs a city.
				m_city.text = m_datahero.m_datacity.m_name;
				m_wu.text = m_datahero.WU_UI;
				m_zhi.text = m_datahero.ZHI_UI;
				m_zheng.text = m_datahero.ZHENG_UI;
				m_meili.text = m_datahero.MEI_UI;
				m_zhong.text = m_datahero.m_zhong.ToString();
				m_zhen.text = Datacenter.Instance.GetZhenxingString(m_datahero.m_zhenxing);
				m_shibing.text = m_datahero.m_shibing.ToString();
				m_shiqi.text = m_datahero.m_shiqi.ToString();
				m_xunlian.text = m_datahero.m_xunlian.ToString();
				m_dandang.text = Datacenter.Instance.GetDandangString(m_datahero.m_dandang);
			}
		}
	}

	/// <summary>
	/// Selected is write-only; the selection state lives in the list that owns the cells.
	/// </summary>
	public bool Selected
	{
		set 
		{
			if (value)
			{
				m_bgimage.sprite = m_select_highlight;
			}
			else
			{
				m_bgimage.sprite = m_select_normal;
			}
		}
	}

    /// <summary>
    /// A single Scrollbar assigned to many rows drives each row's horizontal scroll.
    /// </summary>
    public Scrollbar AttachScrollbar { set { m_scrollrect.horizontalScrollbar = value; } }
}

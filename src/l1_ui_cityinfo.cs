/*
 * Fills a city panel from a DataCity, or hides the panel when the city is null. It writes the name
 * of the city's group master, the city name, the taishou's head and name, and the city's numeric
 * stats. The last five labels each hold a count of the city's heroes with one HERO_DANDANG value.
 * The counts come from five static filters passed to city.GetHeroByFilter, and only the Count of
 * each result is shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class l1_ui_cityinfo : MonoBehaviour
{
	public ui_headimg	m_taishou_image;
	public Text			m_master;
	public Text 		m_cityname;
	public Text 		m_taishouname;
	
	public Text 		m_nongye;
	public Text 		m_shangye;
	public Text 		m_zhishui;
	public Text 		m_fangyu;
	public Text 		m_minzhng;
	public Text 		m_renkou;
	public Text 		m_wujiangshu;
	public Text 		m_zaiyeshu;
	public Text 		m_shibing;
	public Text 		m_yubei;
	
	public Text 		m_neizhengdandang;
	public Text			m_junshidandang;
	public Text 		m_renshidandang;
	public Text 		m_jiluedandang;
	public Text			m_waijiaodandang;

	public void Show(DataCity city)
	{
		// A null city only hides the GameObject, so the labels keep the text of the last city
		// shown until Show gets a non-null city again.
		if (city == null)
		{
			this.gameObject.SetActive(false);
		}
		else
		{
			this.gameObject.SetActive(true);

			// The master is found through the city's m_groupid; when no master comes back, the
			// label is blanked instead of keeping the old name.
			var master = Datacenter.Instance.GetMasterByGroup(city.m_groupid);
			if (master != null)
			{
				m_master.text = master.m_name_t;
			}
			else
			{
				m_master.text = string.Empty;
			}

			m_cityname.text = city.m_name;

			// When there is a taishou, the head is tinted white and given the hero id. Without
			// one, HeroId is set to -1, the head is tinted black and the name is blanked.
			if (city.m_taishou != null)
			{
				m_taishou_image.Head.color = Color.white;
				m_taishou_image.HeroId = city.m_taishou.m_id;
				m_taishouname.text = city.m_taishou.m_name_t;
			}
			else
			{
				m_taishou_image.HeroId = -1;
				m_taishou_image.Head.color = Color.black;
				m_taishouname.text = string.Empty;
			}
		
			m_nongye.text = city.m_nongye.ToString();
			m_zhishui.text = city.m_zhishui.ToString();
			m_shangye.text = city.m_shangye.ToString();
			m_fangyu.text = city.m_chengfang.ToString();
			m_minzhng.text = city.m_minzhong.ToString();
			m_renkou.text = city.m_renkou.ToString();
			// m_wujiangshu counts m_herolist and m_zaiyeshu counts m_herolistWide, so the two
			// labels read from different lists.
			m_wujiangshu.text = city.m_herolist.Count.ToString();
			m_zaiyeshu.text = city.m_herolistWide.Count.ToString();
			m_shibing.text = city.GetShibing(false).ToString();
			m_yubei.text = city.m_yubeishibing.ToString();

			// Each line runs GetHeroByFilter with one filter and shows only the size of the
			// result.
			m_neizhengdandang.text = city.GetHeroByFilter(s_filter_neizheng).Count.ToString();
			m_junshidandang.text = city.GetHeroByFilter(s_filter_junshi).Count.ToString();
			m_renshidandang.text = city.GetHeroByFilter(s_filter_renshi).Count.ToString();
			m_jiluedandang.text = city.GetHeroByFilter(s_filter_jimou).Count.ToString();
			m_waijiaodandang.text = city.GetHeroByFilter(s_filter_waijiao).Count.ToString();
		}
	}
	
	/// <summary>
	/// The filters are static, so they are built once and shared by every panel instance. Each one
	/// returns true only when the hero's m_dandang equals its single HERO_DANDANG value.
	/// </summary>
	private static DataCity.HeroFilter s_filter_neizheng = new DataCity.HeroFilter(delegate(DataHero hero) {
		if (hero.m_dandang == HERO_DANDANG.NEIZHENG)
		{
			return true;
		}
		return false;
	});
	private static DataCity.HeroFilter s_filter_junshi = new DataCity.HeroFilter(delegate(DataHero hero) {
		if (hero.m_dandang == HERO_DANDANG.JUNSHI)
		{
			return true;
		}
		return false;
	});
	private static DataCity.HeroFilter s_filter_renshi = new DataCity.HeroFilter(delegate(DataHero hero) {
		if (hero.m_dandang == HERO_DANDANG.RENSHI)
		{
			return true;
		}
		return false;
	});
	private static DataCity.HeroFilter s_filter_jimou = new DataCity.HeroFilter(delegate(DataHero hero) {
		if (hero.m_dandang == HERO_DANDANG.JIMOU)
		{
			return true;
		}
		return false;
	});
	private static DataCity.HeroFilter s_filter_waijiao = new DataCity.HeroFilter(delegate(DataHero hero) {
		if (hero.m_dandang == HERO_DANDANG.WAIJIAO)
		{
			return true;
		}
		return false;
	});
	
	
}

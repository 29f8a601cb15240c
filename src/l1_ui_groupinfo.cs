/*
 * Drives the group status bar through three setters that share no state, so they can be called in
 * any order. SetTime turns a month into a season sprite and a date label. SetGroupInfo fills the
 * master and the resource numbers from a MetaGroup, or blanks them for null. SetCmdNum shows,
 * hides and dims the command icons.
 */
using UnityEngine;
using UnityEngine.UI;

public class l1_ui_groupinfo : MonoBehaviour
{
	public Text m_time;
	public Image m_season;
	public Text m_mastername;
	public ui_headimg m_masterhead;
	public Text m_minsheng;
	public GridLayoutGroup m_cmdgrid;
	public Text m_jin;
	public Text m_mi;
	public Text m_shibing;
	public Sprite[] m_seasons;
	public Image[] m_cmdnum;
	public Image m_flag;

	public void SetTime(int year, int month)
	{
		string season = "err";
		// Months 1–3, 4–6, 7–9 and 10–12 pick m_seasons[0] to [3], so m_seasons needs at least
		// four sprites. For a month outside 1–12 the label ends in "err" and the sprite is left
		// unchanged. For example, year 190 and month 5 use m_seasons[1].
		if (month >= 1 && month <= 3)
		{
			season = "春";
			m_season.sprite = m_seasons[0];
		}
		else if (month >= 4 && month <= 6)
		{
			season = "夏";
			m_season.sprite = m_seasons[1];
		}
		else if (month >= 7 && month <= 9)
		{
			season = "秋";
			m_season.sprite = m_seasons[2];
		}
		else if (month >= 10 && month <= 12)
		{
			season = "冬";
			m_season.sprite = m_seasons[3];
		}
		
		m_time.text = string.Format("{0}年{1}月 {2}", year, month, season);
	}

	public void SetGroupInfo(MetaGroup group)
	{
		if (group == null)
		{
			m_mastername.text = string.Empty;
			m_masterhead.HeroId = -1;
			m_minsheng.text = string.Empty;
			m_jin.text = string.Empty;
			m_mi.text = string.Empty;
			m_shibing.text = string.Empty;
			m_flag.color = Color.white;
		}
		else
		{
			// The hero lookup is used without a null check, so group.m_masterid must resolve to a
			// hero.
			var master = Datacenter.Instance.GetDataHero(group.m_masterid);
			m_mastername.text = master.m_name_t;
			m_masterhead.HeroId = master.m_id;
			m_minsheng.text = group.m_shengwang.ToString();
			m_jin.text = group.m_jin.ToString();
			m_mi.text = group.m_liang.ToString();
			m_shibing.text = group.m_shibing.ToString();
			m_flag.color = group.m_color;
		}
	}

	public void SetCmdNum(int curnum, int maxnum)
	{
		// The loop touches seven entries, so m_cmdnum needs at least seven images. Icons below
		// maxnum are shown, and those at or above curnum are drawn at half alpha. For example,
		// curnum 2 and maxnum 5 give icons 0–1 opaque, 2–4 faded and 5–6 hidden.
		const int MAX_CMD = 7;

		for (int i = 0; i < MAX_CMD; i++)
		{
			if (i < maxnum)
			{
				m_cmdnum[i].gameObject.SetActive(true);
			}
			else
			{
				m_cmdnum[i].gameObject.SetActive(false);
			}

			if (i >= curnum)
			{
				m_cmdnum[i].color = new Color(1f, 1f, 1f, 0.5f);
			}
			else
			{
				m_cmdnum[i].color = new Color(1f, 1f, 1f, 1f);
			}
		}
	}
}

/*
 * Holds the data records for formations, heroes, items and battle players, and works out the
 * values shown on screen from them. A formation keeps a pair of values for each stat: the first is
 * used by default, and the second is used when a group owns the formation's required tech. A
 * hero's effective martial, political, intelligence and charm values are its base values plus
 * bonuses from items it holds. Its list of held items also grants extra skills. AddItem and
 * RemoveItem keep the hero's item list and the item's cur_heroid in step through Datacenter. Many
 * values are returned wrapped in rich-text color tags, and the color tells whether a bonus changed
 * the number.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Each stat has a pair of fields. Field 1 is the value used by default, and field 2 replaces it
/// only when m_need_weapon is not NONE and the given group has that tech. Only the ten stat fields
/// are set by the constructor; the public fields are filled in by the caller afterwards.
/// </summary>
public class ZhenxingInfo
{
	const string FormatNormal = "<color=#ffffffff>{0}</color>";
	const string FormatEnhance = "<color=#00ffffff>{0}</color>";
	
	public ZHENXING m_zhenxing;
	public ZHENXING_TYPE m_type;
	public int m_jidong1;
	public int m_jidong2;
	int m_gongji1;
	int m_gongji2;
	int m_fangyu1;
	int m_fangyu2;
	int m_shecheng1;
	int m_shecheng2;
	int m_gonggong1;
	int m_gonggong2;
	int m_gongfang1;
	int m_gongfang2;
	public TECH_ITEM m_need_weapon;
	public int[] m_kdir;
	public int m_aliverate;
	public string m_description;
	public ZhenxingTypeDetail m_ztd;
	
	public ZhenxingInfo(int gongji1, int gongji2, int fangyu1, int fangyu2, int shecheng1, int shecheng2, int gonggong1, int gonggong2, int gongfang1, int gongfang2 )
	{
		m_gongji1 = gongji1;
		m_gongji2 = gongji2;
		m_fangyu1 = fangyu1;
		m_fangyu2 = fangyu2;
		m_shecheng1 = shecheng1;
		m_shecheng2 = shecheng2;
		m_gonggong1 = gonggong1;
		m_gonggong2 = gonggong2;
		m_gongfang1 = gongfang1;
		m_gongfang2 = gongfang2;		
	}
	
    /// <summary>
    /// Returns m_gongji2 only when a weapon tech is required, the group is non-null and the group
    /// has that tech. A null group always gives m_gongji1.
    /// </summary>
    public int Gongji(DataGroup group)
    {
		if(m_need_weapon != TECH_ITEM.NONE)
		{
			if(group != null)
			{
				if(group.HasTech(m_need_weapon))
				{
		  			return m_gongji2;
				}
			}
		}
		return m_gongji1;
	}
		
    /// <summary>
    /// Picks the value in the same way as Gongji, then shows it in the enhance color only if it
    /// differs from m_gongji1. If both fields hold the same number, the text stays in the normal
    /// color even when the tech applies.
    /// </summary>
    public string UIGongji(DataGroup group)
    {
		int cc = m_gongji1;
		if(m_need_weapon != TECH_ITEM.NONE)
		{
			if(group != null)
			{
				if(group.HasTech(m_need_weapon))
				{
					cc = m_gongji2;
				}
			}
		}
		
		// Compares values, not which branch ran; for example, with gongji1 = 50 and gongji2 = 50
		// the tech still gives normal color.
		if(cc == m_gongji1)
		{
			return String.Format(FormatNormal, cc.ToString());
		}
		else
		{
			return String.Format(FormatEnhance, cc.ToString());
		}
    }
	
    /// <summary>
    /// Uses the same tech-gated choice as Gongji, applied to the fangyu pair.
    /// </summary>
    public int Fangyu(DataGroup group)
    {
		if(m_need_weapon != TECH_ITEM.NONE)
		{
			if(group != null)
			{
				if(group.HasTech(m_need_weapon))
				{
					return m_fangyu2;
				}
			}
		}
		return m_fangyu1;
    }
		
    /// <summary>
    /// Colors the result by comparing it with m_fangyu1, just as UIGongji does.
    /// </summary>
    public string UIFangyu(DataGroup group)
    {
		int cc = m_fangyu1;
		if(m_need_weapon != TECH_ITEM.NONE)
		{
			if(group != null)
			{
				if(group.HasTech(m_need_weapon))
				{
					cc = m_fangyu2;
				}
			}
		}

		if(cc == m_fangyu1)
		{
			return String.Format(FormatNormal, cc.ToString());
		}
		else
		{
			return String.Format(FormatEnhance, cc.ToString());
		}
	}
	
    /// <summary>
    /// Uses the same tech-gated choice as Gongji, applied to the gonggong pair.
    /// </summary>
    public int Gonggong(DataGroup group)
    {
		if(m_need_weapon != TECH_ITEM.NONE)
		{
			if(group != null)
			{
				if(group.HasTech(m_need_weapon))
				{
					return m_gonggong2;
				}
			}
		}
		return m_gonggong1;
    }
		
    /// <summary>
    /// Colors the result by comparing it with m_gonggong1, just as UIGongji does.
    /// </summary>
    public string UIGonggong(DataGroup group)
    {
		int cc = m_gonggong1;
		if(m_need_weapon != TECH_ITEM.NONE)
		{
			if(group != null)
			{
				if(group.HasTech(m_need_weapon))
				{
					cc = m_gonggong2;
				}
			}
		}
		
		if(cc == m_gonggong1)
		{
			return String.Format(FormatNormal, cc.ToString());
		}
		else
		{
			return String.Format(FormatEnhance, cc.ToString());
		}
    }

    /// <summary>
    /// Uses the same tech-gated choice as Gongji, applied to the gongfang pair.
    /// </summary>
    public int Gongfang(DataGroup group)
    {
		if(m_need_weapon != TECH_ITEM.NONE)
		{
			if(group != null)
			{
				if(group.HasTech(m_need_weapon))
				{
					return m_gongfang2;
				}
			}
		}
		return m_gongfang1;
    }

    /// <summary>
    /// Colors the result by comparing it with m_gongfang1, just as UIGongji does.
    /// </summary>
    public string UIGongfang(DataGroup group)
    {
		int cc = m_gongfang1;
		if(m_need_weapon != TECH_ITEM.NONE)
		{
			if(group != null)
			{
				if(group.HasTech(m_need_weapon))
				{
					cc = m_gongfang2;
				}
			}
		}
		
		if(cc == m_gongfang1)
		{
			return String.Format(FormatNormal, cc.ToString());
		}
		else
		{
			return String.Format(FormatEnhance, cc.ToString());
		}
    }

    /// <summary>
    /// Uses the same tech-gated choice as Gongji, applied to the shecheng pair.
    /// </summary>
    public int Shecheng(DataGroup group)
    {
		if(m_need_weapon != TECH_ITEM.NONE)
		{
			if(group != null)
			{
				if(group.HasTech(m_need_weapon))
				{
					return m_shecheng2;
				}
			}
		}
		return m_shecheng1;
    }
		
    /// <summary>
    /// Calls Shecheng again to get the value instead of repeating the tech check, so any change to
    /// Shecheng's rule flows through here.
    /// </summary>
    public string UIShecheng(DataGroup group)
    {
		if(m_shecheng1==Shecheng(group))
		{
			return String.Format(FormatNormal, Shecheng(group).ToString());
		}
		else
		{
			return String.Format(FormatEnhance, Shecheng(group).ToString());
		}
	}
	
    /// <summary>
    /// Uses the same tech-gated choice as Gongji, applied to the public jidong pair.
    /// </summary>
    public int Jidong(DataGroup group)
    {
		if(m_need_weapon != TECH_ITEM.NONE)
		{
			if(group != null)
			{
				if(group.HasTech(m_need_weapon))
				{
					return m_jidong2;
				}
			}
		}
		return m_jidong1;
    }
		
    /// <summary>
    /// Builds its text from Jidong(group), just as UIShecheng does with Shecheng.
    /// </summary>
    public string UIJidong(DataGroup group)
    {
		if(m_jidong1==Jidong(group))
		{
			return String.Format(FormatNormal, Jidong(group).ToString());
		}
		else
		{
			return String.Format(FormatEnhance, Jidong(group).ToString());
		}
	}	
}

public class ZhenxingTypeDetail
{
	public ZHENXING_TYPE m_type;
	public int[] m_jidong_cost;
	public int[] m_attack_value;
}

public class DataHero{
	/// <summary>
	/// Callback that GetZhenxingAvalied invokes once for each formation the hero can use.
	/// </summary>
	public delegate void zhengxingSort(ZHENXING zx);

	const string FormatNormal = "<color=#ffffffff>{0}</color>";
	const string FormatEnhance = "<color=#00ffffff>{0}</color>";
	const string FormatHighlight = "<color=#ffb900ff>{0}</color>";
	
	/// <summary>
	/// Marks an unset id; used for hero ids, parent ids and the holder ids of items.
	/// </summary>
	public const int ID_INVALID=-1;
	public const int ZhongMax=100;
	public const int YongmengMax=7;
	public const int ExpMax=60000;
	public const int YongmingMax=10000;
	public const int XunlianMax=100;
	public const int ShiqiMax=100;
	
	public int m_id;
	public string m_name_t;
	public int m_groupid;
	public int m_year_appear;
	public int m_birth;
	public int m_life_val;
	public int m_parentid;
	public int m_familygroup;
	public bool m_female;
	public int m_grow;
	public int m_like;
	public int m_kind;
	int m_wu;
	int m_zhi;
	int m_zheng;
	int m_mei;
	public int m_zhong;
	public int m_yiqi;
	public int m_yexin;
	public int m_yongmeng;
	public int m_lenjing;
	public bool m_bshaoshuminzu;
	public int m_exp;
	public int m_yongming;
	public int m_city;
	public HERO_DANDANG m_dandang;
	public ZHENXING m_zhenxing;
	public int m_zhengbits;
	public int m_shibing;
	public int m_shiqi;
	public int m_xunlian;
	public HEROSTATE m_state;
	public List<SKILL> m_skills;
	public int m_skill_valid;
	public bool m_acted;
	public bool m_taishou;
	public bool m_panluan;
	public List<ITEM> m_items;
	public int m_faceid;

	public int m_qili;
	public int m_tili;

	public DataGroup m_datagroup;
	public DataCity m_datacity;
	public bool m_AIWar;

	/// <summary>
	/// The state starts as DEAD, so a new record counts as dead and not live until a state is
	/// assigned. With m_zhengbits at 0 the Zhengxing setter rejects every value until
	/// SetZhenxingAvalid adds bits.
	/// </summary>
	public DataHero()
	{
		m_skills = new List<SKILL>();
		m_items = new List<ITEM>();
		
		m_parentid = DataHero.ID_INVALID;
		
		m_id = DataHero.ID_INVALID;
		m_groupid = 0;
		m_year_appear = 0;
		m_birth = 0;
		m_life_val = 0;
		m_familygroup = 0;
		m_grow = 0;
		m_like = 0;
		m_kind = 0;
		m_wu = 0;
		m_zhi = 0;
		m_zheng = 0;
	
		m_zhong = 0;
		m_yiqi = 0;
		m_yexin = 0;
		m_yongmeng = 0;
		m_lenjing = 0;
		m_bshaoshuminzu = false;
		m_exp = 0;
		m_yongming = 0;
		m_city = 0;
		m_dandang = HERO_DANDANG.TESHU;
		m_zhenxing = ZHENXING.NONE;
		m_zhengbits = 0;	// 没有可用的
		m_shibing = 0;
		m_shiqi = 0;
		m_xunlian = 0;		
		m_state = HEROSTATE.DEAD;
		m_skill_valid = 0;
		m_acted = false;
		m_taishou = false;
		m_panluan = false;
		
		m_faceid = -1;
	}
	
	/// <summary>
	/// Builds a fresh hero and then copies field values into it, so the clone starts with its own
	/// empty item list.
	/// </summary>
	public DataHero Clone()
	{
		DataHero data = new DataHero();
		data.Copy(this);
		return data;
	}
	/// <summary>
	/// Fields it does not assign keep the target's own values; these include m_items, m_datagroup,
	/// m_datacity, m_qili, m_tili and m_AIWar. Formation and skill values are copied as stored,
	/// without any check.
	/// </summary>
	public void Copy(DataHero hero)
	{
		m_id = hero.m_id;
		m_name_t = hero.m_name_t;
		m_groupid = hero.m_groupid;
		m_year_appear = hero.m_year_appear;
		m_birth = hero.m_birth;
		m_life_val = hero.m_life_val;
		m_parentid = hero.m_parentid;
		m_familygroup = hero.m_familygroup;
		m_female = hero.m_female;
		m_grow = hero.m_grow;
		m_like = hero.m_like;
		m_kind = hero.m_kind;
		m_wu = hero.m_wu;
		m_zhi = hero.m_zhi;
		m_zheng = hero.m_zheng;
		m_mei = hero.m_mei;
		
		m_zhong = hero.m_zhong;
		m_yiqi = hero.m_yiqi;
		m_yexin = hero.m_yexin;
		m_yongmeng = hero.m_yongmeng;
		m_lenjing = hero.m_lenjing;
		m_bshaoshuminzu = hero.m_bshaoshuminzu;
		m_exp = hero.m_exp;
		m_yongming = hero.m_yongming;
		m_city = hero.m_city;
		m_dandang = hero.m_dandang;
		m_zhenxing = hero.Zhengxing;
		m_zhengbits = hero.m_zhengbits;
		m_shibing = hero.m_shibing;
		m_shiqi = hero.m_shiqi;
		m_xunlian = hero.m_xunlian;
		m_state = hero.m_state;
		// Copies the skills into a new list, so adding or removing a skill on one hero leaves the
		// other hero's list unchanged.
		SKILL [] skillarray = hero.m_skills.ToArray();
		m_skills = new List<SKILL>(skillarray);
		m_skill_valid = hero.m_skill_valid;
		m_acted = hero.m_acted;
		m_taishou = hero.m_taishou;
		m_panluan = hero.m_panluan;
		m_faceid = hero.m_faceid;
	}

	public bool Dead()
	{
		return m_state == HEROSTATE.DEAD;
	}
	/// <summary>
	/// True for the three serving states JUNZHU, JUNSHI and YIBAN.
	/// </summary>
	public bool isWork()
	{
		return m_state == HEROSTATE.JUNZHU || m_state == HEROSTATE.JUNSHI || m_state == HEROSTATE.YIBAN;
	}
	/// <summary>
	/// Same as isWork, but ZAIYE also counts as live.
	/// </summary>
	public bool isLive()
	{
		return m_state == HEROSTATE.JUNZHU || m_state == HEROSTATE.JUNSHI || m_state == HEROSTATE.YIBAN || m_state == HEROSTATE.ZAIYE;
	}
	/// <summary>
	/// A serving hero that has not yet acted.
	/// </summary>
	public bool isFree()
	{
		return (m_state == HEROSTATE.JUNZHU || m_state == HEROSTATE.JUNSHI || m_state == HEROSTATE.YIBAN) && m_acted == false;
	}
	
	/// <summary>
	/// Same as isFree(), and the hero's duty must also match the one given.
	/// </summary>
	public bool isFree(HERO_DANDANG dandang)
	{
		return (m_state == HEROSTATE.JUNZHU || m_state == HEROSTATE.JUNSHI || m_state == HEROSTATE.YIBAN) && m_acted == false && m_dandang == dandang;
	}
	
	/// <summary>
	/// Compares by object reference, so a cloned copy of the group's master does not count as
	/// master even with the same id.
	/// </summary>
	public bool isMaster
	{
		get
		{
			if(m_datagroup!=null)
			{
				if(m_datagroup.m_master!=null)
				{
					if(System.Object.ReferenceEquals(this, m_datagroup.m_master))
					{
						return true;
					}
				}
			}
			return false;
		}
	}
	
	/// <summary>
	/// The getter returns the stored formation. The setter only stores a formation whose bit is set
	/// in m_zhengbits; otherwise it logs an error and keeps the old value.
	/// </summary>
	public ZHENXING Zhengxing
	{
		get
		{
			return m_zhenxing;
		}
		set
		{
			if(((int)value & m_zhengbits) > 0)
			{
				m_zhenxing = value;
			}
			else
			{
				Debug.LogError("zxbits:"+m_zhengbits+" not support:"+value);
			}			
		}
	}
	
	/// <summary>
	/// Adds the formation's bit to the mask; calling it twice with the same formation changes
	/// nothing.
	/// </summary>
	public void SetZhenxingAvalid(ZHENXING zx)
	{
		m_zhengbits |= (int)zx;
	}

	public bool CheckZhenxingAvalid(ZHENXING zx)
	{
		return (m_zhengbits & ((int)zx)) > 0;
	}

	/// <summary>
	/// Returns the usable formations in a fixed order, ZHUIXING first and SHUIZHEN last, no matter
	/// the order the bits were set. The callback, if given, is called once per entry in that same
	/// order before the list is returned.
	/// </summary>
	public List<ZHENXING> GetZhenxingAvalied(zhengxingSort zhxingsort)
	{
		List<ZHENXING> list = new List<ZHENXING>();
		if((m_zhengbits&((int)ZHENXING.ZHUIXING))>0)
		{
			list.Add(ZHENXING.ZHUIXING);
		}
		if((m_zhengbits&((int)ZHENXING.GOUXING))>0)
		{
			list.Add(ZHENXING.GOUXING);
		}
		if((m_zhengbits&((int)ZHENXING.JIXING))>0)
		{
			list.Add(ZHENXING.JIXING);
		}
		if((m_zhengbits&((int)ZHENXING.HEYI))>0)
		{
			list.Add(ZHENXING.HEYI);
		}
		if((m_zhengbits&((int)ZHENXING.YULIN))>0)
		{
			list.Add(ZHENXING.YULIN);
		}
		if((m_zhengbits&((int)ZHENXING.YANYUE))>0)
		{
			list.Add(ZHENXING.YANYUE);
		}
		if((m_zhengbits&((int)ZHENXING.FENGSHI))>0)
		{
			list.Add(ZHENXING.FENGSHI);
		}
		
		
		if((m_zhengbits&((int)ZHENXING.HENGE))>0)
		{
			list.Add(ZHENXING.HENGE);
		}
		if((m_zhengbits&((int)ZHENXING.CHANGSHE))>0)
		{
			list.Add(ZHENXING.CHANGSHE);
		}
		if((m_zhengbits&((int)ZHENXING.FANGYUAN))>0)
		{
			list.Add(ZHENXING.FANGYUAN);
		}
		if((m_zhengbits&((int)ZHENXING.YANXING))>0)
		{
			list.Add(ZHENXING.YANXING);
		}
		if((m_zhengbits&((int)ZHENXING.SHUIZHEN))>0)
		{
			list.Add(ZHENXING.SHUIZHEN);
		}
		
		if(zhxingsort!=null)
		{
			foreach(ZHENXING zx in list)
			{
				if(zhxingsort!=null)
				{
					zhxingsort(zx);
				}
			}
		}
		return list;
	}
	
	/// <summary>
	/// First scans only the first m_skill_valid entries of m_skills, so that count must not exceed
	/// the list's length. After that, a held item can grant the skill.
	/// </summary>
	public bool isSkill(SKILL skill)
	{
		for(int i=0; i<m_skill_valid; i++)
		{
			if(m_skills[i]==skill)
			{
				return true;
			}
		}
		// With no items there is nothing left that can grant a skill, so the check ends here.
		if(m_items.Count == 0)
			return false;
        // Each item grants a fixed set of skills. The checks are independent, so the skill counts
        // as present as soon as any held item grants it.
        if (HasItem(ITEM.HS_CHITUMA))
        {
            if (skill == SKILL.SUGONG || skill == SKILL.QIANGXING || skill == SKILL.QISHE)
            {
                return true;
            }
        }
        if (HasItem(ITEM.HS_DILU))
        {
            if (skill == SKILL.SUGONG || skill == SKILL.QIANGXING)
            {
                return true;
            }
        }
        if (HasItem(ITEM.HS_ZHUAHUANGFEIDIAN))
        {
            if (skill == SKILL.SUGONG)
            {
                return true;
            }
        }
        if (HasItem(ITEM.HS_JUEYING))
        {
            if (skill == SKILL.QIANGXING)
            {
                return true;
            }
        }

        if (HasItem(ITEM.BK_SUNZIBINGFA))
        {
            if (skill == SKILL.FANJI || skill == SKILL.CHENZHUO || skill == SKILL.SHUISHEN)
            {
                return true;
            }
        }
        if (HasItem(ITEM.BK_LIUTAO))
        {
            if (skill == SKILL.FANJI)
            {
                return true;
            }
        }
        if (HasItem(ITEM.BK_MENGDEXINSHU))
        {
            if (skill == SKILL.CHENZHUO)
            {
                return true;
            }
        }
        if (HasItem(ITEM.BK_BINGFAERSHISIPIAN))
        {
            if (skill == SKILL.BUZHEN)
            {
                return true;
            }
        }
        if (HasItem(ITEM.BK_QINGNANGSHU))
        {
            if (skill == SKILL.ZHILIAO)
            {
                return true;
            }
        }
        if (HasItem(ITEM.BK_TAIPINGQINGLINGDAO))
        {
            if (skill == SKILL.XIANSHU)
            {
                return true;
            }
        }
        if (HasItem(ITEM.BK_DUNJIATIANSHU))
        {
            if (skill == SKILL.HUANSHU)
            {
                return true;
            }
        }
        if (HasItem(ITEM.BK_TAIPINGYAOSHU))
        {
            if (skill == SKILL.YAOSHU)
            {
                return true;
            }
        }
        if (HasItem(ITEM.BK_XISHUDIXINGTU))//地形图
        {
            if (skill == SKILL.QIANGXING || skill == SKILL.SUGONG)
            {
                return true;
            }       
        }
        if (HasItem(ITEM.BK_PINGMANZHIZHANG))//平蛮
        {
            if (skill == SKILL.QIANGXING || skill == SKILL.SUGONG)
            {
                return true;
            }
        }
        if (HasItem(ITEM.HS_DAWANMA))
        {
            if (skill == SKILL.QIANGXING)
            {
                return true;
            }
        }
        if (HasItem(ITEM.SW_LIGUANGGONG))
        {
            if (skill == SKILL.YUANJIAN || skill == SKILL.LUANSHE)
            {
                return true;
            }
        }
        if (HasItem(ITEM.SW_YANGYOUJIGONG))
        {
            if (skill == SKILL.QISHE || skill == SKILL.HUISHE)
            {
                return true;
            }
        }
        if (HasItem(ITEM.BK_SANLUE))
        {
            if (skill == SKILL.HUNLUAN)
            {
                return true;
            }
        }
        if (HasItem(ITEM.BK_WUZI))
        {
            if (skill == SKILL.SHUIJI)
            {
                return true;
            }            
        }        
        if (HasItem(ITEM.BK_MOZI))
        {
            if (skill == SKILL.LUOSHI)
            {
                return true;
            }            
        }        
        if (HasItem(ITEM.BK_HUAINANZI))
        {
            if (skill == SKILL.QIANGXING)
            {
                return true;
            }
        }
        if (HasItem(ITEM.BK_SHANHAIJING))
        {
            if (skill == SKILL.TIANBIAN || skill == SKILL.ZHANBU)
            {
                return true;
            }
        }
        
		return false;
	}
	
	/// <summary>
	/// The name is drawn in ff8080ff by default, or in 008000ff when inbox is true.
	/// </summary>
	public string ToColorStr(bool inbox=false)
	{
		string strcolor = "ff8080ff";
		if(inbox)
		{
			strcolor = "008000ff";
		}
		return string.Format("<color=#{0}>{1}</color>", strcolor, m_name_t);
	}
	
	public string DebugName
	{
		get
		{
			return m_name_t+"["+m_id+"] -";
		}
	}
	
	/// <summary>
	/// Adds a per-id bonus and m_yongmeng to the item-boosted WU. For example, id 2 with WU 90 and
	/// m_yongmeng 5 gives 90 + 32 + 5 = 127. Ids not listed get no id bonus.
	/// </summary>
	public int WU_PK
	{
		get
		{
			int wubonus = 0;
			switch(m_id)
			{
			case 0: wubonus = 20; break;
			case 1: wubonus = 16; break;
			case 2: wubonus = 32; break;
			case 3: wubonus = 16; break;
			case 8: wubonus = 20; break;
			case 22: wubonus = 16; break;
			}
			return WU + wubonus + m_yongmeng;
		}
	}
	/// <summary>
	/// Only the highest-tier weapon held counts, because the else-if chain stops at the first
	/// match. For example, m_wu 85 holding both SW_QINGGANGJIAN and SW_FEIDAO gives 85 + 11 = 96,
	/// not 98.
	/// </summary>
	public int WU
	{
		get
		{
			int wubonus = 0;
			if(m_items.Count != 0)
			{
				if(HasItem(ITEM.SW_YITIANJIAN))
				{
					wubonus=12;
				}
				else if(HasItem(ITEM.SW_QINGGANGJIAN))
				{
					wubonus=11;
				}
				else if(HasItem(ITEM.SW_FANGTIANHUAJI))
				{
					wubonus=10;
				}
				else if(HasItem(ITEM.SW_QINGLONGYANYUEDAO) || HasItem(ITEM.SW_SHEMAO) || HasItem(ITEM.SW_TIEJISHEMAO))
				{
					wubonus=9;
				}
				else if(HasItem(ITEM.SW_CHIXIONGJIAN) || HasItem(ITEM.SW_GUDINGDAO))
				{
					wubonus=8;
				}
				else if(HasItem(ITEM.SW_SANJIANDAO) || HasItem(ITEM.SW_SHUANGTIEJI) || HasItem(ITEM.SW_QIXINGBAODAO) || HasItem(ITEM.SW_LIGUANGGONG))
				{
					wubonus=7;
				}
				else if(HasItem(ITEM.SW_TIEBIAN) || HasItem(ITEM.SW_DAFU))
				{
					wubonus=6;
				}
				else if(HasItem(ITEM.SW_LIUXINGCHUI) || HasItem(ITEM.SW_TIEJILIGUDUO) || HasItem(ITEM.SW_TIESUO))
				{
					wubonus=5;
				}
				else if(HasItem(ITEM.SW_YANGYOUJIGONG))
				{
					wubonus=4;
				}
				else if(HasItem(ITEM.SW_FEIDAO))
				{
					wubonus=2;
				}
				else if(HasItem(ITEM.SW_DUANJI))
				{
					wubonus=1;
				}
			}
			return m_wu + wubonus;
		}
	}
	public int WU_base
	{
		get
		{
			return m_wu;
		}
		set
		{
			m_wu = value;
		}
	}
	
	/// <summary>
	/// Highlight color means there is no item bonus and the base is 90 or more. Any item bonus
	/// switches the text to the enhance color, even when the total is below 90.
	/// </summary>
	public string WU_UI
	{
		get
		{
			int wu = WU;
			if(m_wu == wu)
			{
				if(m_wu >= 90)
				{
					return String.Format(FormatHighlight, wu.ToString());
				}
				else
				{
					return String.Format(FormatNormal, wu.ToString());
				}
			}
			else
			{
				return String.Format(FormatEnhance, wu.ToString());
			}
		}
	}	
	
	/// <summary>
	/// Holding IT_YUXI replaces the base charm with 100 instead of adding to it.
	/// </summary>
	public int Mei
	{
		get
		{
			if(HasItem(ITEM.IT_YUXI))
			{
				return 100;
			}
			return m_mei;
		}
		set
		{
			m_mei = value;
		}
	}
	public string MEI_UI
	{
		get
		{
			// If the base is already 100, IT_YUXI changes nothing, so the value is shown
			// highlighted rather than enhanced.
			int mei = Mei;
			if(m_mei == mei)
			{
				if(mei >= 90)
				{
					return String.Format(FormatHighlight, mei.ToString());
				}
				else
				{
					return String.Format(FormatNormal, mei.ToString());
				}
			}
			else
			{
				return String.Format(FormatEnhance, mei.ToString());
			}
		}
	}
	public int Mei_base
	{
		get
		{
			return m_mei;
		}
		set
		{
			m_mei = value;
		}
	}
	/// <summary>
	/// The bonus closes part of the gap to a ceiling: one third of the gap to 102, one quarter of
	/// the gap to 103, or one fifth of the gap to 104, depending on the book tier. Only the first
	/// tier that matches applies. For example, m_zheng 60 with BK_SHIJI gives 60 + (102-60)/3 = 74.
	/// </summary>
	public int Zheng
	{
		get
		{
			int zhengbonus = 0;
			if(m_items.Count != 0)
			{
				if(HasItem(ITEM.BK_SHIJI))
				{
					zhengbonus = (102-m_zheng)/3;
				}
				else if(HasItem(ITEM.BK_CHUNQIUZUOSHIZHUAN) || HasItem(ITEM.BK_HANSHU) || HasItem(ITEM.BK_ZHANGUOCHE))
				{
					zhengbonus = (103-m_zheng)/4;
				}
				else if(HasItem(ITEM.BK_XISHUDIXINGTU) || HasItem(ITEM.BK_HUAINANZI) || HasItem(ITEM.BK_PINGMANZHIZHANG))
				{
					zhengbonus = (104-m_zheng)/5;
				}
			}
			return m_zheng + zhengbonus;
		}
		set
		{
			m_zheng = value;
		}
	}
	/// <summary>
	/// Uses the same coloring rule as WU_UI: highlight at 90 or more when there is no bonus,
	/// otherwise the enhance color whenever a bonus changed the value.
	/// </summary>
	public string ZHENG_UI
	{
		get
		{
			int zheng = Zheng;
			if(m_zheng == zheng)
			{
				if(zheng >= 90)
				{
					return String.Format(FormatHighlight, zheng.ToString());
				}
				else
				{
					return String.Format(FormatNormal, zheng.ToString());
				}
			}
			else
			{
				return String.Format(FormatEnhance, zheng.ToString());
			}
		}
	}	
	public int Zheng_base
	{
		get
		{
			return m_zheng;
		}
		set
		{
			m_zheng = value;
		}
	}
	/// <summary>
	/// Uses the same gap-closing tiers as Zheng, with different books. For example, m_zhi 70 with
	/// BK_LIUTAO gives 70 + (103-70)/4 = 78. With no items, none of the checks match and the base
	/// is returned.
	/// </summary>
	public int Zhi
	{
		get
		{
			int zhibonus = 0;
			if(HasItem(ITEM.BK_SUNZIBINGFA) || HasItem(ITEM.BK_WUZI))
			{
				zhibonus = (102-m_zhi)/3;
			}
			else if(HasItem(ITEM.BK_LIUTAO) || HasItem(ITEM.BK_BINGFAERSHISIPIAN) || HasItem(ITEM.BK_DUNJIATIANSHU) ||
				HasItem(ITEM.BK_TAIPINGYAOSHU) || HasItem(ITEM.BK_SANLUE) || HasItem(ITEM.BK_MOZI))
			{
				zhibonus = (103-m_zhi)/4;
			}
			else if(HasItem(ITEM.BK_MENGDEXINSHU) || HasItem(ITEM.BK_SHANHAIJING))
			{
				zhibonus = (104-m_zhi)/5;
			}
			
			return m_zhi + zhibonus;
		}
		set
		{
			m_zhi = value;
		}
	}
	/// <summary>
	/// Colors the value with the same rule as ZHENG_UI.
	/// </summary>
	public string ZHI_UI
	{
		get
		{
			int zhi = Zhi;
			if(m_zhi == zhi)
			{
				if(zhi >= 90)
				{
					return String.Format(FormatHighlight, zhi.ToString());
				}
				else
				{
					return String.Format(FormatNormal, zhi.ToString());
				}
			}
			else
			{
				return String.Format(FormatEnhance, zhi.ToString());
			}
		}
	}	
	public int Zhi_base
	{
		get
		{
			return m_zhi;
		}
		set
		{
			m_zhi = value;
		}
	}
	
	/// <summary>
	/// Adding an item the hero already holds only logs an error. A new item is recorded on the hero
	/// and also marked as held by this hero's id. The entry returned by Datacenter is used
	/// directly, so it must exist.
	/// </summary>
	public void AddItem(ITEM item)
	{
		if(!m_items.Contains(item))
		{
			m_items.Add(item);
			DataItem data_item = Datacenter.Instance.GetDataItem(item);
			data_item.cur_heroid = m_id;
		}
		else
		{
			Debug.LogError("add item err:"+item);
		}
	}
	
	/// <summary>
	/// Removing an item that is not held only logs an error. Otherwise the item's holder is reset
	/// to ID_INVALID.
	/// </summary>
	public void RemoveItem(ITEM item)
	{
		if(m_items.Contains(item))
		{
			m_items.Remove(item);
			DataItem data_item = Datacenter.Instance.GetDataItem(item);
			data_item.cur_heroid = DataHero.ID_INVALID;
		}
		else
		{
			Debug.LogError("remove item err:"+item);
		}
	}
	
	public bool HasItem(ITEM item)
	{
		return m_items.Contains(item);
	}
}

/// <summary>
/// df_heroid and cur_heroid start as ID_INVALID. cur_heroid is kept up to date by DataHero.AddItem
/// and RemoveItem.
/// </summary>
public class DataItem{
	public string Name;
	public string Attribute;
	public string AddOn;
	public ITEM ItemID;
	public int df_heroid;
	public int cur_heroid;
	public int cityid;
	
	public DataItem(ITEM id)
	{
		ItemID = id;
		df_heroid = DataHero.ID_INVALID;
		cur_heroid = DataHero.ID_INVALID;
		cityid = 0;
	}
}

public class DataPlayer
{
	public int m_pos;
	public string m_nickname;
	public string m_username;
	/// <summary>
	/// Both flags start false in the constructor.
	/// </summary>
	public bool m_attacker; // 进攻方还是防御方
	public bool m_assist;	// 是否是援助方
	public List<DataArmy> m_armys;
	public bool m_online;
	public DataPlayer()
	{
		m_armys = new List<DataArmy>();
		m_attacker = false;
		m_assist = false;
		m_online = false;
	}
	/// <summary>
	/// Skips dead armies and adds up each live army's hero soldiers, plus its m_shangbing when
	/// asked. For example, live armies with 3000+500 and 2000+100 give 5600 with shangbing and 5000
	/// without. Each live army must have a hero.
	/// </summary>
	public int GetShibing(bool includeshangbing)
	{
		int shibing_sum = 0;
		foreach(DataArmy army in m_armys)
		{
			if(army.m_dead)
			{
				continue;
			}
			shibing_sum += army.m_hero.m_shibing;
			if(includeshangbing)
			{
				shibing_sum += army.m_shangbing;		
			}
		}
		return shibing_sum;
	}
}

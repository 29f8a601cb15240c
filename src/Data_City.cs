/*
 * Models a city: its economy figures, reserve troops, links to neighbouring cities, and the heroes
 * present, which are split into serving, unemployed and hermit lists. CityDev records which hero
 * develops each of commerce, farming, disaster defence and walls. DataCity's setters keep each
 * hero's m_dandang duty and m_taishou flag in step with these slots. Query methods total troops or
 * filter linked cities and heroes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CityDev
{
    public DataHero m_shangye;
    public DataHero m_nongye;
    public DataHero m_fangzhai;
    public DataHero m_chengfang;

    public CityDev()
    {
        m_shangye = null;
        m_nongye = null;
        m_fangzhai = null;
        m_chengfang = null;
    }

    /// <summary>
    /// A shallow copy: the new CityDev points to the same hero objects, so changing a hero through
    /// either one affects both.
    /// </summary>
    public CityDev Clone()
    {
        CityDev newCityDev = new CityDev();
        newCityDev.m_shangye = m_shangye;
        newCityDev.m_nongye = m_nongye;
        newCityDev.m_fangzhai = m_fangzhai;
        newCityDev.m_chengfang = m_chengfang;
        return newCityDev;
    }
}

public class DataCity
{
    public const int ID_INVALID = 0;

    /// <summary>
    /// These caps are static and writable, so they are shared by every city. isRenkouMax and
    /// isYubeiMax compare against them.
    /// </summary>
    public static int m_yubeishibing_max = 100000;
    public static int Renkoumax = 1000000;
    public static int MinzhongMax = 100;
    public static int ZhishuiMax = 100;
    public static int ChengfangMax = 1000;

    public int m_id;
    public string m_name;
    public int m_yubeishibing;
    public int m_shangye;
    public int ShangyeMax;
    public int m_nongye;
    public int NongyeMax;
    public bool m_bshangcheng;
    public int m_renkou;
    public int m_minzhong;
    public int m_zhishui;
    public int m_chengfang;
    /// <summary>
    /// Zero matches DataGroup.GROUP_NULL, meaning the city belongs to no group.
    /// </summary>
    public int m_groupid = 0;
    public DataGroup m_group;
    public Dictionary<int, DataHero> m_herolist;
    public List<DataHero> m_herolistWide;
    public List<DataHero> m_herolistYinshi;
    public DataHero m_taishou;
    public List<DataCity> m_citylink;
    public CityDev m_citydev;
    public float m_vpos_normalize = 0;
    public bool m_hasbattle;
    public int m_risk;
    public float m_riskrate;

    public DataCity()
    {
        m_herolist = new Dictionary<int, DataHero>();
        m_herolistWide = new List<DataHero>();
        m_herolistYinshi = new List<DataHero>();
        m_taishou = null;
        m_citylink = new List<DataCity>();
        m_citydev = new CityDev();
        m_hasbattle = false;
    }

    /// <summary>
    /// The setter keeps each hero's m_dandang in step: the old officer, unless he has taken another
    /// duty meanwhile, returns to NEIZHENG and the new one gets DEV_SHANGYE.
    /// </summary>
    public DataHero DevShangye
    {
        get
        {
            return m_citydev.m_shangye;
        }
        set
        {
            if (m_citydev.m_shangye == value)
            {
                return;
            }
            if (m_citydev.m_shangye != null && m_citydev.m_shangye.m_dandang == HERO_DANDANG.DEV_SHANGYE)
            {
                m_citydev.m_shangye.m_dandang = HERO_DANDANG.NEIZHENG;
            }
            m_citydev.m_shangye = value;
            if (m_citydev.m_shangye != null)
            {
                m_citydev.m_shangye.m_dandang = HERO_DANDANG.DEV_SHANGYE;
            }
        }
    }

    /// <summary>
    /// Works the same way as DevShangye with the DEV_NONGYE duty. An old officer who has already
    /// switched to another duty keeps that duty.
    /// </summary>
    public DataHero DevNongye
    {
        get
        {
            return m_citydev.m_nongye;
        }
        set
        {
            if (m_citydev.m_nongye == value)
            {
                return;
            }
            if (m_citydev.m_nongye != null && m_citydev.m_nongye.m_dandang == HERO_DANDANG.DEV_NONGYE)
            {
                m_citydev.m_nongye.m_dandang = HERO_DANDANG.NEIZHENG;
            }
            m_citydev.m_nongye = value;
            if (m_citydev.m_nongye != null)
            {
                m_citydev.m_nongye.m_dandang = HERO_DANDANG.DEV_NONGYE;
            }
        }
    }

    public DataHero DevFangzai
    {
        get
        {
            return m_citydev.m_fangzhai;
        }
        set
        {
            if (m_citydev.m_fangzhai == value)
            {
                return;
            }
            if (m_citydev.m_fangzhai != null && m_citydev.m_fangzhai.m_dandang == HERO_DANDANG.DEV_FANGZAI)
            {
                m_citydev.m_fangzhai.m_dandang = HERO_DANDANG.NEIZHENG;
            }
            m_citydev.m_fangzhai = value;
            if (m_citydev.m_fangzhai != null)
            {
                m_citydev.m_fangzhai.m_dandang = HERO_DANDANG.DEV_FANGZAI;
            }
        }
    }

    public DataHero DevChengfang
    {
        get
        {
            return m_citydev.m_chengfang;
        }
        set
        {
            if (m_citydev.m_chengfang == value)
            {
                return;
            }
            if (m_citydev.m_chengfang != null && m_citydev.m_chengfang.m_dandang == HERO_DANDANG.DEV_CHENGFANG)
            {
                m_citydev.m_chengfang.m_dandang = HERO_DANDANG.NEIZHENG;
            }
            m_citydev.m_chengfang = value;
            if (m_citydev.m_chengfang != null)
            {
                m_citydev.m_chengfang.m_dandang = HERO_DANDANG.DEV_CHENGFANG;
            }
        }
    }

    /// <summary>
    /// This property and the matching ones below pass values straight through. Nothing here clamps
    /// them to ShangyeMax or to the static maxima.
    /// </summary>
    public int Shangye
    {
        get
        {
            return m_shangye;
        }
        set
        {
            this.m_shangye = value;
        }
    }
    public int Nongye
    {
        get
        {
            return m_nongye;
        }
        set
        {
            this.m_nongye = value;
        }
    }

    public int Zhishui
    {
        get
        {
            return m_zhishui;
        }
        set
        {
            this.m_zhishui = value;
        }
    }

    public int Chengfang
    {
        get
        {
            return m_chengfang;
        }
        set
        {
            this.m_chengfang = value;
        }
    }

    public int Minzhong
    {
        get
        {
            return m_minzhong;
        }
        set
        {
            this.m_minzhong = value;
        }
    }

    /// <summary>
    /// Adds up m_shibing over the heroes in m_herolist. Unemployed and hermit heroes are not
    /// counted. Example: heroes with 3000 and 2000 soldiers and 1000 reserves give 5000, or 6000
    /// when yubei is true.
    /// </summary>
    public int GetShibing(bool yubei)
    {
        int shibingnum = 0;
        foreach (DataHero hero in m_herolist.Values)
        {
            shibingnum += hero.m_shibing;
        }
        if (yubei)
        {
            return shibingnum + m_yubeishibing;
        }
        else
        {
            return shibingnum;
        }
    }

    public delegate bool CityLinkFilter(DataCity city);
    public delegate bool HeroFilter(DataHero hero);

    /// <summary>
    /// A null filter returns every linked city. A new list is built on each call, so callers may
    /// change it freely.
    /// </summary>
    public List<DataCity> GetCityLinkByFilter(CityLinkFilter filter)
    {
        List<DataCity> rets = new List<DataCity>();
        foreach (DataCity city in m_citylink)
        {
            if (filter == null || filter(city))
            {
                rets.Add(city);
            }
        }
        return rets;
    }

    public List<DataHero> GetHeroByFilter(HeroFilter filter)
    {
        List<DataHero> rets = new List<DataHero>();
        foreach (DataHero hero in m_herolist.Values)
        {
            if (filter == null || filter(hero))
            {
                rets.Add(hero);
            }
        }
        return rets;
    }

    /// <summary>
    /// Returns the city's own list rather than a copy, so callers that modify it change the city.
    /// The same holds for GetYinshiHeroList.
    /// </summary>
    public List<DataHero> GetZaiyeHeroList()
    {
        return m_herolistWide;
    }

    public List<DataHero> GetYinshiHeroList()
    {
        return m_herolistYinshi;
    }

    public DataHero Taishou 
    {
        get
        {
            return m_taishou;
        }
        // There is no equality check. Assigning the current governor clears his flag and then sets
        // it again, so he stays flagged.
        set
        {
            if (m_taishou != null)
            {
                m_taishou.m_taishou = false;
            }
            m_taishou = value;
            if (value != null)
            {
                value.m_taishou = true;
            }
        }
    }

    public string DebugName
    {
        get
        {
            return m_id.ToString() + ":" + m_name;
        }
    }

    public string ToColorStr()
    {
        // Wraps the name in a Unity rich-text color tag for display in UI text.
        return String.Format("<color=#006cd6ff>{0}</color>", m_name);
    }

    public bool isRenkouMax()
    {
        // Uses >=, so reaching the cap exactly already counts as full. isYubeiMax works the same
        // way.
        return m_renkou >= DataCity.Renkoumax;
    }

    public bool isYubeiMax()
    {
        return m_yubeishibing >= DataCity.m_yubeishibing_max;
    }
}

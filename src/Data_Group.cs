/*
 * Defines a faction and the relation between two factions. GroupRelation stores hatred and
 * alliance months for a pair of group ids. DataGroup holds money, food, tech and command slots,
 * and owns the ruler and advisor slots. Its setters keep hero state, ids and city governorship
 * consistent. Prestige is cached: Datacenter recalculates it when the base value is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GroupRelation
{
    public static int HateMax = 100;
    public static int JieMengMonthMax = 60;

    public int m_groupA;
    public int m_groupB;
    public int m_hate;
    public int m_jiemeng_month;

    /// <summary>
    /// Returns the other side of the pair. Example: for the pair (3, 7), 3 gives 7 and 7 gives 3,
    /// while 5 logs an error and returns -1.
    /// </summary>
    public int GetAnotherGroup(int groupid)
    {
        if (groupid == m_groupA)
        {
            return m_groupB;
        } 
        else if (groupid == m_groupB)
        {
            return m_groupA;
        }
        else
        {
            Debug.LogError("groupid err:" + groupid);
            return -1;
        }
    }
}

public class DataGroup
{
    public const int GROUP_NULL = 0;

    public int m_id;
    public int m_masterid;
    public int m_canmouid;
    public bool m_isdead = false;
    public int m_shengwangbase;
    private int m_shengwang_total;
    public int m_jin;
    public int m_liang;
    public Color32 m_color32;
    public TechData m_techdata;
    public int m_cmdnum;
    public int m_cmdnum_max;
    public DataHero m_master;
    public DataHero m_canmou;
    public bool m_isplayer;
    public int m_marketmask = 0;

    public DataGroup()
    {
        m_canmouid = -1;
        m_masterid = -1;
        m_isdead = false;
        m_techdata = new TechData();
        m_marketmask = 0;
    }

    public int ShengwangBase
    {
        get
        {
            return m_shengwangbase;
        }
        // The cached total is refreshed only here, so any other change that affects prestige shows
        // up only after this setter is assigned again.
        set
        {
            m_shengwangbase = value;
            m_shengwang_total = Datacenter.Instance.CalcShengwang(this);
        }
    }

    public int Shengwang
    {
        get
        {
            // Adds a flat 100 on each read when the ruler holds IT_YUXI. The bonus is never stored
            // in the cached total.
            int addSw = 0;
            if (this.Master != null && this.Master.HasItem(ITEM.IT_YUXI))
            {
                addSw = 100;
            }
            return m_shengwang_total + addSw;
        }
    }

    public List<DataCity> GetCities()
    {
        return Datacenter.Instance.GetCitiesByGroup(m_id);
    }

    /// <summary>
    /// Collects only the heroes serving in the group's cities, as held in m_herolist. The
    /// unemployed and hermit lists are left out.
    /// </summary>
    public List<DataHero> GetDataHeros()
    {
        List<DataHero> heros = new List<DataHero>();
        List<DataCity> cities = GetCities();
        foreach (DataCity city in cities)
        {
            foreach (DataHero hero in city.m_herolist.Values)
            {
                heros.Add(hero);
            }
        }
        return heros;
    }

    public DataHero Master
    {
        get
        {
            return m_master;
        }
        // Demotes the old ruler to YIBAN and promotes the new one to JUNZHU. It also makes the new
        // ruler governor of his own city, so his m_datacity must be set. m_masterid becomes -1
        // when the slot is cleared.
        set
        {
            if (m_master != value)
            {
                m_masterid = -1;
                if (m_master != null)
                {
                    m_master.m_state = HEROSTATE.YIBAN;
                }
                m_master = value;
                if (m_master != null)
                {
                    m_master.m_state = HEROSTATE.JUNZHU;
                    m_masterid = m_master.m_id;
                    m_master.m_datacity.Taishou = m_master;
                }
            }
        }
    }

    public DataHero Canmou
    {
        get
        {
            return m_canmou;
        }
        // Only the id is kept in step here. Unlike Master, the hero's state is left unchanged.
        set
        {
            if (m_canmou != value)
            {
                m_canmouid = -1;
                m_canmou = value;
                if (m_canmou != null)
                {
                    m_canmouid = m_canmou.m_id;
                }
            }
        }
    }

    public bool HasTech(TECH_ITEM item)
    {
        return m_techdata.m_item_valid.Contains(item);
    }
}

/*
 * Holds one battle between side A, the attacker, and side B, the defender. Each side has a main
 * army list and an ally list, along with provisions and ally costs. Each army's m_daystowar is
 * compared with the days elapsed, 30 - m_remaintime, to split armies into the first wave (already
 * arrived) and the second wave (still coming). GetShibing and GetArmyCount select and total armies
 * by that split. RecordInitData keeps the starting troop totals, and Dump writes a debug report.
 */
using System.Collections.Generic;
using UnityEngine;

public class DataBattle
{
    public BATTLETYPE m_battletype;
    public DataCity m_defend_city;
    public int m_remaintime;
    public WEATHER m_weather;
    public WIND_DIR m_wind_dir;
    public int m_groupa_bingliang;
    public int m_groupb_bingliang;
    public int m_groupida;
    public List<DataArmy> m_groupa;
    public int m_groupidb;
    public List<DataArmy> m_groupb;
    public int m_groupa_total_shibing;
    public int m_groupb_total_shibing;
    public int m_groupida_allies;
    public List<DataArmy> m_groupa_allies;
    public int m_groupidb_allies;
    public List<DataArmy> m_groupb_allies;

    public int m_alliesa_need_gold;
    public int m_alliesa_need_liang;
    public int m_alliesb_need_gold;
    public int m_alliesb_need_liang;
    public bool m_win;

    public DataBattle()
    {
        this.m_groupida = 0;
        this.m_groupa = new List<DataArmy>();
        this.m_groupidb = 0;
        this.m_groupb = new List<DataArmy>();
        this.m_groupa_bingliang = 0;
        this.m_groupb_bingliang = 0;
        // The battle lasts 30 days. Elapsed days are always computed as 30 - m_remaintime, so this
        // value and that constant must stay in step.
        this.m_remaintime = 30;
        this.m_groupida_allies = 0;
        this.m_groupidb_allies = 0;
        this.m_groupa_allies = new List<DataArmy>();
        this.m_groupb_allies = new List<DataArmy>();
        this.m_alliesa_need_gold = 0;
        this.m_alliesa_need_liang = 0;
        this.m_alliesb_need_gold = 0;
        this.m_alliesb_need_liang = 0;
    }

    public void RecordInitData()
    {
        // Takes both waves from the main groups only. Allies are left out of these starting
        // totals.
        this.m_groupa_total_shibing = this.GetShibing(true, true, true, false);
        this.m_groupb_total_shibing = this.GetShibing(false, true, true, false);
    }

    /// <summary>
    /// Sums the soldiers of armies that are neither dead nor have left. Example: with m_remaintime
    /// 25, 5 days have elapsed. An army with m_daystowar 3 counts when first is set, and one with 8
    /// counts when second is set. Setting both counts each army exactly once.
    /// </summary>
    public int GetShibing(bool attacker, bool first, bool second, bool allies)
    {
        List<DataArmy> heros = new List<DataArmy>();
        if (attacker)
        {
            heros.AddRange(m_groupa);
            // Allies are added only when asked for and when the side's ally group id is not zero.
            if (allies && m_groupa_allies != null && m_groupida_allies != 0)
            {
                heros.AddRange(m_groupa_allies);
            }
        }
        else
        {
            heros.AddRange(m_groupb);
            if (allies && m_groupb_allies != null && m_groupidb_allies != 0)
            {
                heros.AddRange(m_groupb_allies);
            }
        }
        if (heros == null) return 0;
        int ret = 0;
        foreach (DataArmy army in heros)
        {
            if (army.m_dead)
            {
                continue;
            }
            if (army.m_leave)
            {
                continue;
            }
            if (first && (army.m_daystowar <= 30 - m_remaintime))
            {
                ret += army.m_hero.m_shibing;
            }
            if (second && (army.m_daystowar > 30 - m_remaintime))
            {
                ret += army.m_hero.m_shibing;
            }
        }
        return ret;
    }

    /// <summary>
    /// Unlike GetShibing, this counts dead and departed armies too, and always includes allies
    /// whenever the ally group id is not zero.
    /// </summary>
    public int GetArmyCount(bool attacker, bool first, bool second)
    {
        List<DataArmy> heros = new List<DataArmy>();
        if (attacker)
        {
            heros.AddRange(m_groupa);
            if (m_groupa_allies != null && m_groupida_allies != 0)
            {
                heros.AddRange(m_groupa_allies);
            }
        }
        else
        {
            heros.AddRange(m_groupb);
            if (m_groupb_allies != null && m_groupidb_allies != 0)
            {
                heros.AddRange(m_groupb_allies);
            }
        }
        if (heros == null) return 0;
        int ret = 0;
        foreach (DataArmy army in heros)
        {
 
            if (first && (army.m_daystowar <= 30 - m_remaintime))
            {
                ret++;
            }
            if (second && (army.m_daystowar > 30 - m_remaintime))
            {
                ret++;
            }
        }
        return ret;
    }

    /// <summary>
    /// Lists only the main groups, not the allies, and needs m_defend_city to be set.
    /// </summary>
    public string Dump()
    {
        string str = string.Empty;
        str += m_defend_city.DebugName + "\n";
        str += m_win.ToString() + "\n";
        str += m_battletype.ToString() + "\n";
        str += m_remaintime.ToString() + "\n";
        str += m_groupa_bingliang.ToString() + "," + m_groupb_bingliang.ToString() + "\n";
        str += "groupa:\n";
        foreach (DataArmy army in m_groupa)
        {
            str += army.Dump() + "\n";
        }
        str += "groupb:\n";
        foreach (DataArmy army in m_groupb)
        {
            str += army.Dump() + "\n";
        }
        return str;
    }
}

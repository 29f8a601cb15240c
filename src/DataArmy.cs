/*
 * Holds the state of one army in a battle for a single hero. It records grid position, facing,
 * whether the army has acted or moved, status flags, and the days it needs to reach the battle.
 * Dump writes all of this as one comma-separated line for debugging.
 */
using UnityEngine;

public class DataArmy
{
    public DataHero m_hero;
    public DIR m_dir;
    public GRIDXY m_gridxy;
    public bool m_acted;
    public bool m_moved;
    public bool m_attacker;
    public int m_shangbing;
    public bool m_hunluan = false;
    public bool m_sugong = false;
    public bool m_underarrest = false;
    public int m_daystowar;
    public DataCity m_citytowar;
    public ZHANFU_STATE m_zhanfustate;
    public bool m_dead;
    public bool m_leave;
    public bool m_assis;
    public DataPlayer m_player;

    public DataArmy(DataHero hero)
    {
        this.m_hero = hero;
        this.m_dir = DIR.DOWN;
        // Starts at (-1, -1), which is not a grid cell, until a position is set.
        this.m_gridxy = new GRIDXY(-1, -1);
        this.m_acted = false;
        this.m_moved = false;
        // Every army starts as an attacker. The caller must clear this flag for defenders.
        this.m_attacker = true;
        this.m_shangbing = 0;
        this.m_hunluan = false;
        this.m_sugong = false;
        this.m_underarrest = false;
        this.m_daystowar = 0;
        // Starts out as the hero's own city. Dump reads its DebugName, so this field must not
        // become null.
        this.m_citytowar = hero.m_datacity;
        this.m_zhanfustate = ZHANFU_STATE.RELEASE;
        this.m_dead = false;
        this.m_leave = false;
        this.m_assis = false;
    }

    public bool Attacker
    {
        get
        {
            return m_attacker;
        }
    }

    /// <summary>
    /// Fields are written in a fixed order and the line ends with "\n". The method also
    /// dereferences the hero's m_datacity, which must be set.
    /// </summary>
    public string Dump()
    {
        string str = string.Empty;
        str += m_hero.DebugName + ",";
        str += m_hero.m_shibing.ToString() + ",";
        str += m_hero.m_datacity.DebugName + ",";
        str += m_citytowar.DebugName + ",";
        str += m_daystowar.ToString() + ",";
        str += m_dead.ToString() + ",";
        str += m_hunluan.ToString() + ",";
        str += m_sugong.ToString() + ",";
        str += m_acted.ToString() + ",";
        str += m_moved.ToString() + ",";
        str += m_gridxy.ToString() + ",";
        str += m_underarrest.ToString() + ",";
        str += m_zhanfustate.ToString() + ",";
        str += m_leave.ToString() + ",";
        str += this.m_hero.m_state.ToString() + "\n";
        return str;
    }
}

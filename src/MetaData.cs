/*
 * Plain data holders for a story, a group and a save slot's summary, with public fields and no
 * behaviour beyond constructor defaults.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MetaStory
{
    public bool Enable;
    public string Title;
    public int Year;
    public int Month;
    public string Content;
    public string Index;
    public List<string> MasterList;

    public MetaStory()
    {
        // A new story starts enabled, with an empty master list that is never null.
        Enable = true;
        MasterList = new List<string>();
    }
}

public class MetaGroup
{
    public int m_groupid;
    public int m_masterid;
    public int m_shengwang;
    public Color32 m_color;
    public int m_jin;
    public int m_liang;
    public int m_shibing;
    public int m_heronum;
    public int m_junshi;
    public List<DataCity> m_cities;

    public MetaGroup()
    {
        // m_junshi starts at -1, and cities start as an empty list.
        m_junshi = -1;
        m_cities = new List<DataCity>();
    }
}

public class MetaSave
{
    public int Groupid;
    public string MasterName;
    public string Stroyid;
    public int Year;
    public int Month;
    public StoryDifficult Diff;
    public DateTime Data;
}

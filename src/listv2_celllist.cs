/*
 * Builds table data: a list of heading atoms plus one list of atoms per row, filled by static
 * factories from heroes, armies, groups, cities, tech items and items. Each factory fills its
 * headings, appends one row per source object in source order, then calls CopyIdx so
 * m_celllist_idx records that build order. SortBy later reorders only m_celllist. GetOrgIdx and
 * GetNewIdx translate between a row's displayed position and its build position by finding the
 * same row list object in both lists. Heading lists often end with empty-text headings, and rows
 * can hold fewer cells than there are headings.
 */
using UnityEngine;
using System.Collections.Generic;

public class listv2_celllist
{
    /// <summary>
    /// Sort direction for SortBy: RAISE puts smaller values first and SET puts larger values first;
    /// text comparison is reversed the same way.
    /// </summary>
    public enum SORT_METHO
    {
        RAISE = 0,
        SET
    }
    /// <summary>
    /// Column headings. Its Count bounds the column index SortBy accepts, and it may be longer than
    /// any row.
    /// </summary>
    public List<listv2_atom> m_title;
    /// <summary>
    /// Rows in display order. Each row is its own list, and SortBy reorders these references in
    /// place.
    /// </summary>
    public List<List<listv2_atom>> m_celllist;
    /// <summary>
    /// The same row references in build order, filled once by CopyIdx and never sorted, so a row's
    /// position here is its original index.
    /// </summary>
    public List<List<listv2_atom>> m_celllist_idx;

    /// <summary>
    /// Starts with three empty lists; each factory swaps m_title for the heading list it fills.
    /// </summary>
    public listv2_celllist()
    {
        m_title = new List<listv2_atom>();
        m_celllist = new List<List<listv2_atom>>();
        m_celllist_idx = new List<List<listv2_atom>>();
    }

    //call after init
    void CopyIdx()
    {
        // Appends rather than replaces, so a second call would repeat every row; each factory
        // calls it once after its last row is added. A row added to m_celllist afterwards has no
        // original index, and GetOrgIdx logs an error and returns -1 for it.
        foreach (List<listv2_atom> l in m_celllist)
        {
            m_celllist_idx.Add(l);
        }
    }
    /// <summary>
    /// org id from new idx
    /// </summary>
    /// <param name="newidx">new idx.use unity idx</param>
    public int GetOrgIdx(int newidx)
    {
        // Rows are matched by reference, not content: == on List compares references, and every
        // factory builds a fresh list per row. Example: rows A, B, C are built in that order and
        // sorted to C, A, B. GetOrgIdx(0) takes C, finds it at position 2 of m_celllist_idx and
        // returns 2. Returns -1 with a logged error when newidx is too large or the row is absent.
        if (newidx >= m_celllist.Count)
        {
            Debug.LogError(newidx.ToString() + "out of" + m_celllist.Count.ToString());
            return -1;
        }

        for (int i = 0; i < m_celllist_idx.Count; i++)
        {
            if (m_celllist[newidx] == m_celllist_idx[i])
                return i;
        }
        Debug.LogError("cant find newindex:" + newidx.ToString());
        return -1;
    }

    public int GetNewIdx(int orgidx)
    {
        // Inverse of GetOrgIdx. With the same C, A, B order, GetNewIdx(2) takes C from
        // m_celllist_idx and finds it at display position 0. -1 signals an out-of-range orgidx or
        // a row no longer in m_celllist.
        if (orgidx >= m_celllist_idx.Count)
        {
            Debug.LogError(orgidx.ToString() + "out of(n->o)" + m_celllist_idx.Count.ToString());
            return -1;
        }
        for (int i = 0; i < m_celllist.Count; i++)
        {
            if (m_celllist_idx[orgidx] == m_celllist[i])
                return i;
        }
        Debug.LogError("cant find orgidx:" + orgidx.ToString());
        return -1;
    }
    /// <summary>
    /// Parses message as a 32-bit integer. Convert.ToInt32 returns 0 for a null string and throws
    /// for text such as "12件", "3/5" or "--", or for values beyond int range. Any exception is
    /// caught and turned into false, with result left at -1; "70" yields true and 70.
    /// </summary>
    protected bool isNumberic(string message, out int result)
    {
        result = -1;
        try
        {
            result = System.Convert.ToInt32(message);
            return true;
        }
        catch
        {
            return false;
        }
    }
    /// <summary>
    /// Sorts the rows in place by column idx; m_celllist_idx keeps the original order, so GetOrgIdx
    /// and GetNewIdx stay valid after any number of sorts. An idx at or past the heading count is
    /// ignored. Rows with fewer than idx+1 cells sort before the others. List.Sort is not stable,
    /// so rows with equal keys may swap on each sort.
    /// </summary>
    public void SortBy(int idx, SORT_METHO sm)
    {
        // An out-of-range idx leaves the order unchanged without logging. A column that exists in
        // m_title but lies past every row's cells makes every comparison return 0; an example is
        // the two trailing empty headings of FromHerolist, whose rows have 18 cells.
        if (idx >= m_title.Count)
            return;

        m_celllist.Sort(
            delegate(List<listv2_atom> x, List<listv2_atom> y)
            {
                // Rows missing column idx compare by whether they have it. False sorts before
                // true, so short rows come first in both directions, and two short rows compare
                // equal. Example with idx 15: a 14-cell row against a 17-cell row gives
                // false.CompareTo(true) = -1.
                if (x.Count <= idx || y.Count <= idx)
                    return (x.Count > idx).CompareTo(y.Count > idx);
                listv2_atom xx = x[idx];
                listv2_atom yy = y[idx];

                // m_num is used only when neither cell holds -1 there; otherwise the pair falls to
                // the text path below.
                if (xx.m_num != -1 && yy.m_num != -1)
                {
                    if (sm == SORT_METHO.RAISE)
                    {
                        if (xx.m_num > yy.m_num)
                            return 1;
                        else if (xx.m_num < yy.m_num)
                            return -1;
                        else
                            return 0;
                    }
                    else
                    {
                        if (xx.m_num > yy.m_num)
                            return -1;
                        else if (xx.m_num < yy.m_num)
                            return 1;
                        else
                            return 0;
                    }
                }
                else
                {
                    //convert text compare
                    int xxn = 0;
                    int yyn = 0;
                    // Text path: when both texts parse as integers they compare as numbers, so
                    // "10" sorts after "9". If either fails, including one numeric text against
                    // "-", the pair compares as strings with string.CompareTo, which uses the
                    // current culture. SET swaps the operands instead of negating the result.
                    if (isNumberic(xx.m_text, out xxn) &&
                        isNumberic(yy.m_text, out yyn))
                    {
                        if (sm == SORT_METHO.RAISE)
                        {
                            if (xxn > yyn)
                                return 1;
                            else if (xxn < yyn)
                                return -1;
                            else
                                return 0;
                        }
                        else
                        {
                            if (xxn > yyn)
                                return -1;
                            else if (xxn < yyn)
                                return 1;
                            else
                                return 0;
                        }
                    }
                    else
                        return sm == SORT_METHO.RAISE ? xx.m_text.CompareTo(yy.m_text) : yy.m_text.CompareTo(xx.m_text);
                }

            }
        );
    }
    /// <summary>
    /// Hero table with 20 headings, the last two empty. HeroToAtomList supplies 18 cells per hero,
    /// one per non-empty heading in the same order, so column k of a row sits under heading k. Rows
    /// keep herolist order, which becomes their original index.
    /// </summary>
    public static listv2_celllist FromHerolist(List<DataHero> herolist)
    {
        listv2_celllist cl = new listv2_celllist();
        List<listv2_atom> title = new List<listv2_atom>();
        cl.m_title = title;


        title.Add(listv2_atom.Create("姓名", 48, -1));
        title.Add(listv2_atom.Create("勢力", 48, -1));

        title.Add(listv2_atom.Create("所在", 32, -1));
        title.Add(listv2_atom.Create("太守", 32, -1)); 
        title.Add(listv2_atom.Create("身份", 32, -1));

        title.Add(listv2_atom.Create("武力", 32, -1)); 
        title.Add(listv2_atom.Create("智力", 32, -1));
        title.Add(listv2_atom.Create("政治", 32, -1)); 
        title.Add(listv2_atom.Create("魅力", 32, -1));
        title.Add(listv2_atom.Create("相性", 32, -1));

        title.Add(listv2_atom.Create("勇猛", 32, -1)); 
        title.Add(listv2_atom.Create("忠誠", 32, -1));

        title.Add(listv2_atom.Create("士氣", 32, -1)); 
        title.Add(listv2_atom.Create("訓練", 32, -1));
        title.Add(listv2_atom.Create("士兵", 52, -1));
        title.Add(listv2_atom.Create("擔當", 32, -1));

        title.Add(listv2_atom.Create("行動", 32, -1)); 
        title.Add(listv2_atom.Create("寶物", 32, -1));
        title.Add(listv2_atom.Create(string.Empty, 32, -1));
        title.Add(listv2_atom.Create(string.Empty, 32, -1));

        foreach (DataHero hero in herolist)
        {
            List<listv2_atom> cell = HeroToAtomList(hero);
            cl.m_celllist.Add(cell);
        }


        cl.CopyIdx();
        return cl;
    }

    /// <summary>
    /// Builds one hero row. Every optional value adds exactly one cell, with a placeholder such as
    /// "--" or "-" when the value is absent, so later cells never shift column. The four main
    /// stats, m_like and m_yongmeng pass a number as Create's last argument. Most other cells pass
    /// -1 and sort through text parsing.
    /// </summary>
    static List<listv2_atom> HeroToAtomList(DataHero hero)
    {
        List<listv2_atom> cell = new List<listv2_atom>();

        cell.Add(listv2_atom.Create(hero.m_name_t, 32, -1)); 
        // The faction cell needs both m_datagroup and its m_master; if either is null it shows
        // "--".
        if (hero.m_datagroup != null && hero.m_datagroup.m_master != null)
        {
            cell.Add(listv2_atom.Create(hero.m_datagroup.m_master.m_name_t, 32, -1));
        }
        else
        {
            cell.Add(listv2_atom.Create("--", 32, -1));
        }
        if (hero.m_datacity != null)
        {
            cell.Add(listv2_atom.Create(hero.m_datacity.m_name, 32, -1));
        }
        else
        {
            cell.Add(listv2_atom.Create("--", 32, -1));
        }
        // Yes/no flags render as "是" or "-", a pattern repeated for m_acted below.
        if (hero.m_taishou)
        {
            cell.Add(listv2_atom.Create("是", 32, -1));
        }
        else
        {
            cell.Add(listv2_atom.Create("-", 32, -1));
        }
        cell.Add(listv2_atom.Create(Datacenter.Instance.GetStateString(hero.m_state), 32, -1));
        
        cell.Add(listv2_atom.Create(hero.WU_UI, 32, hero.WU));
        cell.Add(listv2_atom.Create(hero.ZHI_UI, 32, hero.Zhi));
        cell.Add(listv2_atom.Create(hero.ZHENG_UI, 32, hero.Zheng));
        cell.Add(listv2_atom.Create(hero.MEI_UI, 32, hero.Mei));

        cell.Add(listv2_atom.Create(hero.m_like.ToString(), 32, hero.m_like));
        cell.Add(listv2_atom.Create(hero.m_yongmeng.ToString(), 32, hero.m_yongmeng));
        // Loyalty is hidden as "-" for a group master and for heroes in the ZAIYE state. Otherwise
        // it is shown as text with -1, so it sorts by parsing that text.
        if (hero.isMaster || hero.m_state == HEROSTATE.ZAIYE)
        {
            cell.Add(listv2_atom.Create("-", 32, -1));
        }
        else
        {
            cell.Add(listv2_atom.Create(hero.m_zhong.ToString(), 32, -1));
        }
        cell.Add(listv2_atom.Create(hero.m_shiqi, 32));
        cell.Add(listv2_atom.Create(hero.m_xunlian, 32));
        cell.Add(listv2_atom.Create(hero.m_shibing, 32));
        cell.Add(listv2_atom.Create(Datacenter.Instance.GetDandangString(hero.m_dandang), 32, -1));
        if (hero.m_acted)
        {
            cell.Add(listv2_atom.Create("是", 32, -1));
        }
        else
        {
            cell.Add(listv2_atom.Create("-", 32, -1));
        }
        // The item count carries the 件 suffix and passes -1. Its text never parses as an integer,
        // so SortBy compares these cells as strings.
        cell.Add(listv2_atom.Create(hero.m_items.Count.ToString()+"件", 32, -1));
        return cell;
    }

    /// <summary>
    /// Uses the same hero row layout as FromHerolist, taken from each army's hero, under 19
    /// headings that omit 寶物. Each entry needs m_dataarmy and its m_hero set.
    /// </summary>
    public static listv2_celllist FromL2Armylist(List<l2_ui_army> armylist)
    {
        listv2_celllist cl = new listv2_celllist();
        List<listv2_atom> title = new List<listv2_atom>();
        cl.m_title = title;


        title.Add(listv2_atom.Create("姓名", 48, -1));
        title.Add(listv2_atom.Create("勢力", 48, -1));

        title.Add(listv2_atom.Create("所在", 32, -1));
        title.Add(listv2_atom.Create("太守", 32, -1));
        title.Add(listv2_atom.Create("身份", 32, -1));

        title.Add(listv2_atom.Create("武力", 32, -1));
        title.Add(listv2_atom.Create("智力", 32, -1));
        title.Add(listv2_atom.Create("政治", 32, -1));
        title.Add(listv2_atom.Create("魅力", 32, -1));
        title.Add(listv2_atom.Create("相性", 32, -1));

        title.Add(listv2_atom.Create("勇猛", 32, -1));
        title.Add(listv2_atom.Create("忠誠", 32, -1));

        title.Add(listv2_atom.Create("士氣", 32, -1));
        title.Add(listv2_atom.Create("訓練", 32, -1));
        title.Add(listv2_atom.Create("士兵", 52, -1));
        title.Add(listv2_atom.Create("擔當", 32, -1));

        title.Add(listv2_atom.Create("行動", 32, -1));
        title.Add(listv2_atom.Create(string.Empty, 32, -1));
        title.Add(listv2_atom.Create(string.Empty, 32, -1));

        foreach (l2_ui_army army in armylist)
        {
            List<listv2_atom> cell = HeroToAtomList(army.m_dataarmy.m_hero);
            cl.m_celllist.Add(cell);
        }


        cl.CopyIdx();
        return cl;
    }

    /// <summary>
    /// Army table with 11 headings and 9 cells per army, in heading order. Unlike HeroToAtomList,
    /// it reads the hero's city without a null check, so each army's hero needs m_datacity.
    /// </summary>
    public static listv2_celllist FromDataArmylist(List<DataArmy> armylist)
    {
        listv2_celllist cl = new listv2_celllist();

        List<listv2_atom> title = new List<listv2_atom>();
        cl.m_title = title;

        title.Add(listv2_atom.Create("姓名", 48, -1));

        title.Add(listv2_atom.Create("所在", 32, -1));
        title.Add(listv2_atom.Create("太守", 32, -1));
        title.Add(listv2_atom.Create("士兵", 52, -1));
        title.Add(listv2_atom.Create("士氣", 32, -1));
        title.Add(listv2_atom.Create("訓練", 32, -1));
        title.Add(listv2_atom.Create("到達", 32, -1)); 
        title.Add(listv2_atom.Create("武力", 32, -1));
        title.Add(listv2_atom.Create("智力", 32, -1));
        title.Add(listv2_atom.Create(string.Empty, 32, -1));
        title.Add(listv2_atom.Create(string.Empty, 32, -1));

        foreach (DataArmy a in armylist)
        {
            List<listv2_atom> cell = new List<listv2_atom>();

            cell.Add(listv2_atom.Create(a.m_hero.m_name_t, 32, -1));
            cell.Add(listv2_atom.Create(a.m_hero.m_datacity.m_name, 32, -1));
            if (a.m_hero.m_taishou)
            {
                cell.Add(listv2_atom.Create("是", 32, -1));
            }
            else
            {
                cell.Add(listv2_atom.Create("-", 32, -1));
            }
            cell.Add(listv2_atom.Create(a.m_hero.m_shibing, 32));
            cell.Add(listv2_atom.Create(a.m_hero.m_shiqi, 32));
            cell.Add(listv2_atom.Create(a.m_hero.m_xunlian, 32));
            // Days to arrival carry the 日 suffix and -1, so this column sorts as text.
            cell.Add(listv2_atom.Create(a.m_daystowar.ToString()+"日", 32, -1));
            cell.Add(listv2_atom.Create(a.m_hero.WU_UI, 32, a.m_hero.WU));
            cell.Add(listv2_atom.Create(a.m_hero.ZHI_UI, 32, a.m_hero.Zhi));
            cl.m_celllist.Add(cell);
        }
        cl.CopyIdx();
        return cl;
    }

    /// <summary>
    /// Group table with 17 headings, the last six empty, and 11 cells per living group. Groups with
    /// m_isdead set get no row, so original indices count only the rows kept, not positions in
    /// grouplist.
    /// </summary>
    public static listv2_celllist FromGrouplist(List<DataGroup> grouplist)
    {
        listv2_celllist cl = new listv2_celllist();

        List<listv2_atom> title = new List<listv2_atom>();
        cl.m_title = title;
        title.Add(listv2_atom.Create("勢力", 48, -1));
        title.Add(listv2_atom.Create("聲望", 32, -1));

        title.Add(listv2_atom.Create("參謀", 48, -1));
        title.Add(listv2_atom.Create("武將", 32, -1));
        title.Add(listv2_atom.Create("都市", 32, -1));
        title.Add(listv2_atom.Create("士兵", 52, -1));
        title.Add(listv2_atom.Create("金", 52, -1));
        title.Add(listv2_atom.Create("兵糧", 52, -1));
        title.Add(listv2_atom.Create("敵對", 32, -1));
        title.Add(listv2_atom.Create("同盟", 32, -1));

        title.Add(listv2_atom.Create("科技", 128, -1));

        title.Add(listv2_atom.Create(string.Empty, 32, -1));
        title.Add(listv2_atom.Create(string.Empty, 32, -1));
        title.Add(listv2_atom.Create(string.Empty, 32, -1));
        title.Add(listv2_atom.Create(string.Empty, 32, -1));
        title.Add(listv2_atom.Create(string.Empty, 32, -1));
        title.Add(listv2_atom.Create(string.Empty, 32, -1));

        foreach (DataGroup g in grouplist)
        {
            if (g.m_isdead)
                continue;

            List<listv2_atom> cell = new List<listv2_atom>();

            cell.Add(listv2_atom.Create(g.m_master.m_name_t, 32, -1));
            cell.Add(listv2_atom.Create(g.Shengwang.ToString(), 32, -1));
            // A missing advisor still adds a "-" cell, so the counts after it stay in their
            // columns.
            if (g.Canmou != null)
            {
                cell.Add(listv2_atom.Create(g.Canmou.m_name_t, 32, -1));
            }
            else
            {
                cell.Add(listv2_atom.Create("-", 32, -1));
            }
            // A missing entry is only logged; the lookup on the next line still indexes
            // m_metagroup with g.m_id.
            if (!Datacenter.Instance.m_metagroup.ContainsKey(g.m_id))
            {
                Debug.LogError("metagroup err:" + g.m_id.ToString());
            }
            MetaGroup mg = Datacenter.Instance.m_metagroup[g.m_id];
            cell.Add(listv2_atom.Create(mg.m_heronum, 32));
            cell.Add(listv2_atom.Create(mg.m_cities.Count, 32));
            cell.Add(listv2_atom.Create(mg.m_shibing, 32));
            cell.Add(listv2_atom.Create(g.m_jin, 32));
            cell.Add(listv2_atom.Create(g.m_liang, 32));
            // The relation is looked up between the player's group and this one. Without one, two
            // "-" cells stand in for hostility and alliance, keeping the tech list at index 10.
            GroupRelation gr = Datacenter.Instance.GetRelation(Datacenter.Instance.PlayerGroup, g.m_id);
            if (gr != null)
            {
                cell.Add(listv2_atom.Create(gr.m_hate.ToString(), 32, -1));
                // An alliance month count of 0 shows "-". Otherwise a value such as 3 becomes
                // "3個月", which sorts as text.
                if (gr.m_jiemeng_month == 0)
                {
                    cell.Add(listv2_atom.Create("-", 32, -1));
                }
                else
                {
                    cell.Add(listv2_atom.Create(gr.m_jiemeng_month.ToString() + "個月", 32, -1));
                }
            }
            else
            {
                cell.Add(listv2_atom.Create("-", 32, -1));
                cell.Add(listv2_atom.Create("-", 32, -1));
            }
            cell.Add(listv2_atom.Create(g.m_techdata.GetTechListUI(), 128, -1));


            cl.m_celllist.Add(cell);
        }

        cl.CopyIdx();
        return cl;
    }
    /// <summary>
    /// City table with 17 headings and 15 cells per city. Counts and stats become digit strings
    /// with -1, so sorting them goes through isNumberic and still orders numerically, e.g. "1200"
    /// after "950".
    /// </summary>
    public static listv2_celllist FromCitylist(List<DataCity> citylist)
    {
        listv2_celllist cl = new listv2_celllist();

        List<listv2_atom> title = new List<listv2_atom>();
        cl.m_title = title;

        title.Add(listv2_atom.Create("都市", 32, -1));
        title.Add(listv2_atom.Create("勢力", 48, -1));
        title.Add(listv2_atom.Create("太守", 48, -1));
        title.Add(listv2_atom.Create("武將", 32, -1));
        title.Add(listv2_atom.Create("士兵", 52, -1));
        title.Add(listv2_atom.Create("預備", 52, -1));
        title.Add(listv2_atom.Create("民忠", 32, -1));
        title.Add(listv2_atom.Create("人口", 52, -1));
        title.Add(listv2_atom.Create("農業", 32, -1));
        title.Add(listv2_atom.Create("治水", 32, -1));
        title.Add(listv2_atom.Create("商業", 32, -1));
        title.Add(listv2_atom.Create("防禦", 32, -1));
        title.Add(listv2_atom.Create("在野", 32, -1));
        title.Add(listv2_atom.Create("災害", 32, -1));
        title.Add(listv2_atom.Create(string.Empty, 32, -1));
        title.Add(listv2_atom.Create(string.Empty, 32, -1));
        title.Add(listv2_atom.Create(string.Empty, 32, -1));


        foreach (DataCity city in citylist)
        {
            List<listv2_atom> cell = new List<listv2_atom>();

            cell.Add(listv2_atom.Create(city.m_name, 32, -1));
            // The faction and governor cells fall back to "--" so columns stay aligned when a city
            // has no group or governor.
            if (city.m_group != null)
            {
                cell.Add(listv2_atom.Create(city.m_group.m_master.m_name_t, 32, -1));
            }
            else
            {
                cell.Add(listv2_atom.Create("--", 32, -1));
            }
            if (city.Taishou != null)
            {
                cell.Add(listv2_atom.Create(city.Taishou.m_name_t, 32, -1));
            }
            else
            {
                cell.Add(listv2_atom.Create("--", 32, -1));
            }
            cell.Add(listv2_atom.Create(city.m_herolist.Count.ToString(), 32, -1));
            cell.Add(listv2_atom.Create(city.GetShibing(false).ToString(), 32, -1));
            cell.Add(listv2_atom.Create(city.m_yubeishibing.ToString(), 32, -1)); 
            cell.Add(listv2_atom.Create(city.Minzhong.ToString(), 32, -1));
            cell.Add(listv2_atom.Create(city.m_renkou.ToString(), 32, -1));
            cell.Add(listv2_atom.Create(city.Nongye.ToString(), 32, -1));
            cell.Add(listv2_atom.Create(city.Zhishui.ToString(), 32, -1));
            cell.Add(listv2_atom.Create(city.Shangye.ToString(), 32, -1));
            cell.Add(listv2_atom.Create(city.Chengfang.ToString(), 32, -1));
            cell.Add(listv2_atom.Create(city.m_herolistWide.Count.ToString(), 32, -1));
            cell.Add(listv2_atom.Create("?", 32, -1)); 
            cell.Add(listv2_atom.Create("?", 32, -1));
            
            cl.m_celllist.Add(cell);
        }
        cl.CopyIdx();
        return cl;
    }
    /// <summary>
    /// Tech table for one group with 11 headings, and a row for every entry of TechData.ItemList
    /// whether or not the group has it. GOLD and SHENGWANG items each add price, time, reputation
    /// and description cells, 5 cells in all. An item of any other need type gets only its name and
    /// description, so its description sits in column 1.
    /// </summary>
    public static listv2_celllist FromTechlist(DataGroup group)
    {
        listv2_celllist cl = new listv2_celllist();

        List<listv2_atom> title = new List<listv2_atom>();
        cl.m_title = title;

        title.Add(listv2_atom.Create("項目", 48, -1)); 
        title.Add(listv2_atom.Create("金", 48, -1));
        title.Add(listv2_atom.Create("耗時", 48, -1)); 
        title.Add(listv2_atom.Create("聲望", 64, -1));
        title.Add(listv2_atom.Create("說明", 128, -1)); 

        title.Add(listv2_atom.Create(string.Empty, 32, -1)); 
        title.Add(listv2_atom.Create(string.Empty, 32, -1));
        title.Add(listv2_atom.Create(string.Empty, 32, -1));
        title.Add(listv2_atom.Create(string.Empty, 32, -1));
        title.Add(listv2_atom.Create(string.Empty, 32, -1));
        title.Add(listv2_atom.Create(string.Empty, 32, -1));

        foreach (TECH_ITEM ti in TechData.ItemList)
        {
            List<listv2_atom> cell = new List<listv2_atom>();

            cell.Add(listv2_atom.Create(TechData.GetItemName(ti), 32, -1));

            TechData.NeedType type = TechData.GetNeedType(ti);
            if (type == TechData.NeedType.GOLD)
            {
                // Time column: "完成" once the item is in m_item_valid. The item under research
                // shows months used over months needed, so 2 of 6 shows "2/6"; any other item
                // shows "-/6". The reputation column gets "-".
                int num = TechData.GetMonthNeed(ti);
                cell.Add(listv2_atom.Create(TechData.GetPriceNeed(ti).ToString(), 32, -1));
                if (group.m_techdata.m_item_valid.Contains(ti))
                {
                    cell.Add(listv2_atom.Create("完成", 32, -1));
                }
                else if (ti == group.m_techdata.m_cur_research_item)
                {
                    cell.Add(listv2_atom.Create(string.Format("{0}/{1}",group.m_techdata.m_used_month, num), 32, -1));
                }
                else
                {
                    cell.Add(listv2_atom.Create(string.Format("-/{0}", num), 32, -1));
                }
                cell.Add(listv2_atom.Create("-", 32, -1));
            }
            else if(type == TechData.NeedType.SHENGWANG)
            {
                // Reputation-priced items put "-" in the time column. Until the item is complete,
                // they show the group's current reputation over the requirement, so 40 of 100
                // shows "40/100".
                int num = TechData.GetShengwangNeed(ti);
                cell.Add(listv2_atom.Create(TechData.GetPriceNeed(ti).ToString(), 32, -1));
                cell.Add(listv2_atom.Create("-", 32, -1));
                if (group.m_techdata.m_item_valid.Contains(ti))
                {
                    cell.Add(listv2_atom.Create("完成", 32, -1));
                }
                else
                {
                    cell.Add(listv2_atom.Create(string.Format("{0}/{1}",group.Shengwang, num), 32, -1));
                }
                
            }

            cell.Add(listv2_atom.Create(TechData.GetContext(ti), 32, -1));

            cl.m_celllist.Add(cell);
        }
        cl.CopyIdx();
        return cl;
    }

    /// <summary>
    /// Item table with 14 headings, the first three filled. Each ITEM is resolved through
    /// Datacenter.GetDataItem into name, attribute and add-on cells.
    /// </summary>
    public static listv2_celllist FromItemlist(List<ITEM> itemlist)
    {
        listv2_celllist cl = new listv2_celllist();

        List<listv2_atom> title = new List<listv2_atom>();
        cl.m_title = title;

        title.Add(listv2_atom.Create("寶物", 64, -1));
        title.Add(listv2_atom.Create("屬性", 48, -1));
        title.Add(listv2_atom.Create("追加", 256, -1)); 

        title.Add(listv2_atom.Create(string.Empty, 32, -1)); 
        title.Add(listv2_atom.Create(string.Empty, 32, -1));
        title.Add(listv2_atom.Create(string.Empty, 32, -1));
        title.Add(listv2_atom.Create(string.Empty, 32, -1));
        title.Add(listv2_atom.Create(string.Empty, 32, -1));
        title.Add(listv2_atom.Create(string.Empty, 32, -1));
        title.Add(listv2_atom.Create(string.Empty, 32, -1));
        title.Add(listv2_atom.Create(string.Empty, 32, -1));
        title.Add(listv2_atom.Create(string.Empty, 32, -1));
        title.Add(listv2_atom.Create(string.Empty, 32, -1));
        title.Add(listv2_atom.Create(string.Empty, 32, -1));


        foreach (ITEM item in itemlist)
        {
            List<listv2_atom> cell = new List<listv2_atom>();

            DataItem di = Datacenter.Instance.GetDataItem(item);
            cell.Add(listv2_atom.Create(di.Name, 32, -1)); 
            cell.Add(listv2_atom.Create(di.Attribute, 32, -1));
            cell.Add(listv2_atom.Create(di.AddOn, 32, -1));

            cl.m_celllist.Add(cell);
        }
        cl.CopyIdx();
        return cl;
    }

    /// <summary>
    /// Editor hero table with 22 headings. Each row has 14 fixed cells, then one cell per entry in
    /// m_skills, then one per formation from GetZhenxingAvalied(null), appended back to back. A
    /// formation's column therefore depends on how many skills come before it, and row lengths
    /// differ, which SortBy handles by putting short rows first.
    /// </summary>
    public static listv2_celllist FromEditHerolist(List<DataHero> herolist)
    {
        listv2_celllist cl = new listv2_celllist();
        List<listv2_atom> title = new List<listv2_atom>();
        cl.m_title = title;

        title.Add(listv2_atom.Create("姓名", 48, -1));
        title.Add(listv2_atom.Create("城市", 32, -1));
        title.Add(listv2_atom.Create("年齡", 32, -1)); 
        title.Add(listv2_atom.Create("登場", 32, -1));
        title.Add(listv2_atom.Create("壽命", 32, -1));

        title.Add(listv2_atom.Create("善惡", 32, -1));
        title.Add(listv2_atom.Create("義氣", 32, -1));
        title.Add(listv2_atom.Create("野心", 32, -1));
        title.Add(listv2_atom.Create("冷靜", 32, -1));
        title.Add(listv2_atom.Create("勇猛", 32, -1));

        title.Add(listv2_atom.Create("武力", 32, -1));
        title.Add(listv2_atom.Create("智力", 32, -1));
        title.Add(listv2_atom.Create("政治", 32, -1));
        title.Add(listv2_atom.Create("魅力", 32, -1));

        title.Add(listv2_atom.Create("技能1", 32, -1));
        title.Add(listv2_atom.Create("技能2", 32, -1));
        title.Add(listv2_atom.Create("技能3", 32, -1));
        title.Add(listv2_atom.Create("技能4", 32, -1));
        title.Add(listv2_atom.Create("技能5", 32, -1));
        title.Add(listv2_atom.Create("技能6", 32, -1));

        title.Add(listv2_atom.Create("陣型1", 32, -1));
        title.Add(listv2_atom.Create("陣型2", 32, -1));

        foreach (DataHero hero in herolist)
        {
            List<listv2_atom> cell = new List<listv2_atom>();

            cell.Add(listv2_atom.Create(hero.m_name_t, 32, -1)); 
            string city = ui_heroeditor.HeroEditorCity(hero.m_city);
            cell.Add(listv2_atom.Create(city, 32, -1));
            // The age column shows m_birth as stored.
            int age = hero.m_birth;
            cell.Add(listv2_atom.Create(age.ToString(), 32, -1));
            cell.Add(listv2_atom.Create(hero.m_year_appear.ToString(), 32, -1));
            // Lifespan is derived as 40 + m_life_val * 5, so m_life_val 6 shows "70".
            cell.Add(listv2_atom.Create((40+(hero.m_life_val*5)).ToString(), 32, -1));
            cell.Add(listv2_atom.Create(hero.m_kind.ToString(), 32, -1));
            cell.Add(listv2_atom.Create(hero.m_yiqi.ToString(), 32, -1));
            cell.Add(listv2_atom.Create(hero.m_yexin.ToString(), 32, -1)); 
            cell.Add(listv2_atom.Create(hero.m_lenjing.ToString(), 32, -1));
            cell.Add(listv2_atom.Create(hero.m_yongmeng.ToString(), 32, -1));
            // Base stat values appear here, not the WU/Zhi/Zheng/Mei values used in the other hero
            // tables.
            cell.Add(listv2_atom.Create(hero.WU_base.ToString(), 32, -1));
            cell.Add(listv2_atom.Create(hero.Zhi_base.ToString(), 32, -1));
            cell.Add(listv2_atom.Create(hero.Zheng_base.ToString(), 32, -1));
            cell.Add(listv2_atom.Create(hero.Mei_base.ToString(), 32, -1));

            foreach (SKILL s in hero.m_skills)
            {
                string news= Datacenter.Instance.GetSkillString(s);
                cell.Add(listv2_atom.Create(news, 32, -1));
            }
            foreach(ZHENXING s in hero.GetZhenxingAvalied(null))
            {
                string news = Datacenter.Instance.GetZhenxingString(s);
                cell.Add(listv2_atom.Create(news, 32, -1));
            }
            cl.m_celllist.Add(cell);
        }
        cl.CopyIdx();
        return cl;
    }
}
